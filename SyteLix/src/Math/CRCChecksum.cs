/*
 * Computes a configurable CRC of up to 32 bits over a byte range, described by order, polynomial,
 * start value, final xor and input/output reflection. Four algorithms are available: an augmented
 * bit-by-bit loop, a direct bit-by-bit loop, and table forms of both that handle one byte per step
 * through crctab. ComputeChecksum handles one range using only local state. StartChecksum, any
 * number of ContinueChecksum calls and a final EndChecksum build one checksum over several ranges
 * in the shared field check. These streaming calls read the settings on every step, so the
 * settings must be final before StartChecksum.
 */
using System;

namespace SyteLix.Math
{
    /// <summary>
    /// Berechnet eine Kontroll-Summe aus einem Byte-Array
    /// </summary>
    public class CRCChecksum
    {
        /// <summary>
        /// Anzahl der Bits für den Kontroll-Wert.
        /// </summary>
        private int order;

        /// <summary>
        /// Polynom.
        /// </summary>
        private UInt32 polynom;

        /// <summary>
        /// Direkte oder indirekte Methode.
        /// </summary>
        private bool direct;

        /// <summary>
        /// Start-Wert.
        /// </summary>
        private UInt32 crcinit;

        /// <summary>
        /// Xor-Wert.
        /// </summary>
        private UInt32 crcxor;

        /// <summary>
        /// Eingabedaten spiegeln.
        /// </summary>
        private bool refin;

        /// <summary>
        /// Ausgabedaten spiegeln.
        /// </summary>
        private bool refout;

        /// <summary>
        /// Maske für die gültigen Bits.
        /// </summary>
        private UInt32 crcmask;

        /// <summary>
        /// Höchstwertiges Bit.
        /// </summary>
        private UInt32 crchighbit;

        /// <summary>
        /// Start-Wert für die direkte Methode.
        /// </summary>
        private UInt32 crcinit_direct;

        /// <summary>
        /// Start-Wert für die indirekte Methode.
        /// </summary>
        private UInt32 crcinit_nondirect;

        /// <summary>
        /// CRC-Tabelle.
        /// </summary>
        private UInt32[] crctab;

        /// <summary>
        /// Verwendeter Algorithmus.
        /// </summary>
        private Method crcMethod;

        /// <summary>
        /// Laufender Kontroll-Wert eines Datenblocks.
        /// </summary>
        private UInt32 check;

        /// <summary>
        /// Contructor.
        /// </summary>
        public CRCChecksum()
        {
            // The constructor sets the parameters, then builds crctab and the derived start values
            // from them, as every property setter does.
            this.order = 32;
            this.polynom = 0x04C11DB7;
            // direct keeps its default of false here, so this start value is taken as the
            // non-direct one and ComputeInitValue derives the direct value from it.
            this.crcinit = 0xFFFFFFFF;
            this.crcxor = 0xFFFFFFFF;
            this.refin = false;
            this.refout = false;
            this.crctab = new UInt32[256];
            this.crcMethod = Method.BIT_BY_BIT_FAST;
            // The mask is built in two steps because C# takes a uint shift count modulo 32, so 1U
            // << 32 would give 1. For order 32, ((1 << 31) − 1) << 1 is 0xFFFFFFFE, and | 1 gives
            // 0xFFFFFFFF. For order 16 the same steps give 0xFFFF.
            this.crcmask = (((1U << (this.order - 1)) - 1U) << 1) | 1U;
            // This is bit order − 1, the register bit shifted out next, e.g. 0x80000000 for order
            // 32.
            this.crchighbit = (1U << (this.order - 1));
            generate_crc_table();
            ComputeInitValue();
        }


        /// <summary>
        /// Gibt die Methode an.
        /// </summary>
        public Method CRCMethod
        {
            get
            {
                return this.crcMethod;
            }

            // This changes only which algorithm runs; the table and start values stay as they are.
            // Start, Continue and End each branch on it, so a change between them mixes two
            // algorithms on one register.
            set
            {
                this.crcMethod = value;
            }
        }


        /// <summary>
        /// Methoden, die den Algorithmus beschreiben.
        /// </summary>
        public enum Method
        {
            /// <summary>
            /// Algo.
            /// </summary>
            TABLE_FAST = 0,

            /// <summary>
            /// Algo.
            /// </summary>
            TABLE_NORMAL = 1,

            /// <summary>
            /// Algo.
            /// </summary>
            BIT_BY_BIT_FAST = 2,

            /// <summary>
            /// Algo.
            /// </summary>
            BIT_BYY_BIT_NORMAL = 3
        }


        /// <summary>
        /// Gibt die Anzahl der erzeugten Bits an.
        /// </summary>
        /// <value>Anzahl der Bits für den Kontroll-Wert.</value>
        public int Order
        {
            get
            {
                return this.order;
            }

            set
            {
                this.order = value;
                
                // crcmask and crchighbit must be updated before the two calls below, because the
                // table and the start values are both computed with them. The table shifts by
                // order − 8, so the table methods assume an order of at least 8.
                this.crcmask = (((1U << (this.order - 1)) - 1U) << 1) 
                    | 1U;
                this.crchighbit = (1U << (this.order - 1));
                generate_crc_table();
                ComputeInitValue();
            }
        }


        /// <summary>
        /// Gibt das Polynom an.
        /// </summary>
        /// <value>Polynom.</value>
        public UInt32 Polynom
        {
            get
            {
                return polynom;
            }

            set
            {
                polynom = value;
                generate_crc_table();
                ComputeInitValue();
            }
        }


        /// <summary>
        /// Gibt das direkt oder indirekt methode an.
        /// </summary>
        /// <value>True bei der direkten und false bei der indirekten Methode</value>
        public bool Direct
        {
            get
            {
                return direct;
            }

            set
            {
                // Only ComputeInitValue reads direct. It decides whether InitValue is the start
                // value of the direct or the non-direct algorithms, and the other start value is
                // derived from it.
                direct = value;
                generate_crc_table();
                ComputeInitValue();
            }
        }

        /// <summary>
        /// Gibt den Start-Wert vor.
        /// </summary>
        /// <value>Start-Wert.</value>
        public UInt32 InitValue
        {
            get
            {
                return crcinit;
            }

            set
            {
                // The getter returns this value unchanged. The algorithms use crcinit_direct or
                // crcinit_nondirect, which are derived from it.
                crcinit = value;
                generate_crc_table();
                ComputeInitValue();
            }
        }


        /// <summary>
        /// Gibt den Xor-Wert.
        /// </summary>
        /// <value>Xor-Wert.</value>
        public UInt32 XORValue
        {
            get
            {
                return crcxor;
            }

            set
            {
                crcxor = value;
                generate_crc_table();
                ComputeInitValue();
            }
        }


        /// <summary>
        /// Gibt an, ob die Eingabedaten gespiegelt werden sollen.
        /// </summary>
        public bool RefIn
        {
            get
            {
                return refin;
            }

            set
            {
                refin = value;
                this.generate_crc_table();
                this.ComputeInitValue();
            }
        }

        /// <summary>
        /// Gibt an, ob die Ausgabedaten gespiegelt werden sollen.
        /// </summary>
        public bool RefOut
        {
            get
            {
                return this.refout;
            }

            set
            {
                this.refout = value;
                this.generate_crc_table();
                this.ComputeInitValue();
            }
        }


        /// <summary>
        /// Berechnung der Checksumme
        /// </summary>
        /// <param name="data">Daten.</param>
        /// <param name="offset">Offset in den Daten.</param>
        /// <param name="count">Anzahl der abzuarbeitenden Bytes.</param>
        /// <returns>Berechnete checksumme.</returns>
        public UInt32 ComputeChecksum(byte[] data, int offset, int count)
        {
            // Each branch hands off to a private method that keeps its register in a local
            // variable. A one-shot call therefore does not disturb a checksum being built with
            // StartChecksum and ContinueChecksum.
            if (this.crcMethod == Method.BIT_BYY_BIT_NORMAL)
            {
                return this.crcbitbybit(data, offset, count);
            }
            else if (this.crcMethod == Method.TABLE_FAST)
            {
                return this.crctablefast(data, offset, count);
            }
            else if (this.crcMethod == Method.TABLE_NORMAL)
            {
                return this.crctable(data, offset, count);
            }
            else
            {
                // BIT_BY_BIT_FAST and any value outside the four names both end here.
                return this.crcbitbybitfast(data, offset, count);
            }
        }


        /// <summary>
        /// Startet den Datenblock für die berechnung der Checksumme.
        /// </summary>
        public void StartChecksum()
        {
            // Loads the shared register with the start value each algorithm expects. The augmented
            // ones (BIT_BYY_BIT_NORMAL, TABLE_NORMAL) use crcinit_nondirect, the direct ones use
            // crcinit_direct. With refin, the table algorithms keep the register bit-reversed, so
            // their start value is reversed too.
            if (this.crcMethod == Method.BIT_BYY_BIT_NORMAL)
            {
                check = crcinit_nondirect;
            }
            else if (this.crcMethod == Method.TABLE_FAST)
            {
                check = crcinit_direct;
                if (refin)
                {
                    check = reflect(check, order);
                }
            }
            else if (this.crcMethod == Method.TABLE_NORMAL)
            {
                check = crcinit_nondirect;
                if (refin)
                {
                    check = reflect(check, order);
                }
            }
            else if (this.crcMethod == Method.BIT_BY_BIT_FAST)
            {
                check = crcinit_direct;
            }
        }
        

        /// <summary>
        /// Fortfahren der Checksumme für den Datenblock.
        /// </summary>
        /// <param name="data">Datenarray.</param>
        /// <param name="offset">Start-Offset.</param>
        /// <param name="count">Anzahl der Daten.</param>
        public void ContinueChecksum(byte[] data, int offset, int count)
        {
            // Adds data[offset] through data[offset + count − 1] to the running register. The
            // steps are those of the matching one-shot method below, applied to check instead of a
            // local.
            if (this.crcMethod == Method.BIT_BYY_BIT_NORMAL)
            {
                UInt32 c;

                for (int i = offset; i < offset + count; i++)
                {
                    UInt32 b = data[i];
                    if (refin)
                    {
                        b = reflect(b, 8);
                    }
                    // j runs 0x80, 0x40, …, 1, giving eight steps per byte with the most
                    // significant bit first.
                    for (int j = 0x80; j != 0; j >>= 1)
                    {
                        c = check & crchighbit;
                        check <<= 1;
                        if ((b & j) != 0)
                        {
                            check |= 1;
                        }

                        if (c != 0)
                        {
                            check ^= polynom;
                        }
                    }
                }
            }
            else if (this.crcMethod == Method.TABLE_FAST)
            {
                if (!refin)
                {
                    for (int i = offset; i < offset + count; i++)
                    {
                        check = (check << 8) ^ crctab[((check >> (order - 8)) & 0xff) ^ data[i]];
                    }
                }
                else
                {
                    for (int i = offset; i < offset + count; i++)
                    {
                        check = (check >> 8) ^ crctab[(check & 0xff) ^ data[i]];
                    }
                }
            }
            else if (this.crcMethod == Method.TABLE_NORMAL)
            {
                if (!refin)
                {
                    for (int i = offset; i < offset + count; i++)
                    {
                        check = ((check << 8) | (data[i]))
                            ^ crctab[(check >> (order - 8)) & 0xff];
                    }
                }
                else
                {
                    for (int i = offset; i < offset + count; i++)
                    {
                        check = ((check >> 8) | (((UInt32)data[i]) << (order - 8)))
                            ^ crctab[(check & 0xff)];
                    }
                }
            }
            else if (this.crcMethod == Method.BIT_BY_BIT_FAST)
            {
                UInt32 c1;

                for (int i = offset; i < offset+count; i++)
                {
                    UInt32 b = data[i];
                    if (refin)
                    {
                        b = reflect(b, 8);
                    }
                    for (int j = 0x80; j != 0; j >>= 1)
                    {
                        c1 = check & crchighbit;
                        check <<= 1;
                        if ((b & j) != 0)
                        {
                            c1 ^= crchighbit;
                        }

                        if (c1 != 0)
                        {
                            check ^= polynom;
                        }
                    }
                }
            }
        }  
        

        /// <summary>
        /// Beendet den Datenblock für die berechnung der Checksumme.
        /// </summary>
        /// <returns>Checksumme.</returns>
        public UInt32 EndChecksum()
        {  
            // Finishes the register in place, so check does not keep its value and each new block
            // needs StartChecksum again. The augmented algorithms first flush zeros through the
            // register: order bits for bit-by-bit, order / 8 bytes for the table form. Then the
            // output reflection, the final xor and the mask are applied.
            if (this.crcMethod == Method.BIT_BYY_BIT_NORMAL)
            {
                for (int i = 0; i < order; i++)
                {
                    UInt32 c = check & crchighbit;
                    check <<= 1;
                    if (c != 0)
                    {
                        check ^= polynom;
                    }
                }

                if (refout)
                {
                    check = reflect(check, order);
                }
                
                check ^= crcxor;
                // Masking removes the bits above order that left shifts leave behind when order is
                // below 32. For order 32 it changes nothing.
                check &= crcmask;
                return check;
            }
            else if (this.crcMethod == Method.TABLE_FAST)
            {
                if (((refout) && (!refin)) || ((!refout) && (refin)))
                {
                    check = reflect(check, order);
                }

                check ^= crcxor;
                check &= crcmask;

                return check;
            }
            else if (this.crcMethod == Method.TABLE_NORMAL)
            {
                
                if (!refin)
                {
                    for (int i = 0; i < (order / 8); i++)
                    {
                        check = ((check << 8)
                            ^ crctab[(check >> (order - 8)) & 0xff]);
                    }
                }
                else
                {
                    for (int i = 0; i < (order / 8); i++)
                    {
                        check = ((check >> 8)
                            ^ crctab[(check & 0xff)]);
                    }
                }
                if (((refout) && (!refin)) || ((!refout) && (refin)))
                {
                    check = reflect(check, order);
                }
                
                check ^= crcxor;
                check &= crcmask;

                return check;                
            }
            else if (this.crcMethod == Method.BIT_BY_BIT_FAST)
            {
                if (refout)
                {
                    check = reflect(check, order);
                }
                check ^= crcxor;
                check &= crcmask;

                return check;                
            }
            // Reached only for a CRCMethod value outside the four names.
            return 0;
        }  
        

        /// <summary>
        /// Erzeugt eine Kontrollsumme in einem Datenblock.
        /// </summary>
        /// <param name="data">Datenblock.</param>
        /// <param name="offset">Offset innerhalb der Daten.</param>
        /// <param name="count">Anzahl der Daten die beachtet werden.</param>
        /// <returns>Kontrollsumme.</returns>
        private UInt32 crctablefast(byte[] data, int offset, int count)
        {
            // Direct table algorithm. The data byte is xored into the top byte of the register,
            // and the table entry for that index gives the effect of the next 8 shift steps. With
            // refin, the register, start value and table are all bit-reversed, so the loop shifts
            // right and indexes by the low byte.
            UInt32 local_check = crcinit_direct;
            if (refin)
            {
                local_check = reflect(local_check, order);
            }
            
            if (!refin)
            {
                for (int i = offset; i < offset + count; i++)
                {
                    // For order 32 the index is ((local_check >> 24) & 0xff) ^ data[i]. When order
                    // is below 32, bits pushed above order are ignored by the index and cleared by
                    // the final mask.
                    local_check = (local_check << 8)
                        ^ crctab[((local_check >> (order - 8)) & 0xff) ^ data[i]];
                }
            }
            else
            {
                for (int i = offset; i < offset + count; i++)
                {
                    local_check = (local_check >> 8)
                        ^ crctab[(local_check & 0xff) ^ data[i]];
                }
            }
            // This is true exactly when refout and refin differ. A reflected-input register
            // already holds the reversed CRC, so it is reversed again only when the other output
            // form is wanted.
            if (((refout) && (!refin)) || ((!refout) && (refin)))
            {
                local_check = reflect(local_check, order);
            }
            
            local_check ^= crcxor;
            local_check &= crcmask;
            
            return local_check;
        }


        /// <summary>
        /// Erzeugt eine Kontrollsume in einem Datenblock.
        /// </summary>
        /// <param name="data">Datenblock.</param>
        /// <param name="offset">Offset innerhalb der Daten.</param>
        /// <param name="count">Anzahl der Daten die beachtet werden.</param>
        /// <returns>Kontrollsumme.</returns>
        private UInt32 crctable(byte[] data, int offset, int count)
        {
            // Augmented table algorithm. Each data byte is shifted in at the bottom, and the byte
            // shifted out at the top selects the table entry, so the register starts from
            // crcinit_nondirect. With refin everything is mirrored: bytes enter at bit order − 8
            // and the register moves right.
            UInt32 local_check = crcinit_nondirect;
            if (refin)
            {
                local_check = reflect(local_check, order);
            }
            
            if (!refin)
            {
                for (int i = offset; i < offset + count; i++)
                {
                    local_check = ((local_check << 8) | data[i])
                        ^ crctab[(local_check >> (order - 8)) & 0xff];
                }
            }
            else
            {
                for (int i = offset; i < offset + count; i++)
                {
                    local_check = ((local_check >> 8) | (((UInt32)data[i]) << (order - 8)))
                        ^ crctab[local_check & 0xff];
                }
            }
            
            // The last bytes shifted in are still inside the register. Shifting in order / 8 zero
            // bytes (4 for order 32) passes them through the division before the result is read.
            if (!refin)
            {
                for (int i = 0; i < (order / 8); i++)
                {
                    local_check = ((local_check << 8)
                        ^ crctab[(local_check >> (order - 8)) & 0xff]);
                }
            }
            else
            {
                for (int i = 0; i < (order / 8); i++)
                {
                    local_check = ((local_check >> 8)
                        ^ crctab[(local_check & 0xff)]);
                }
            }

            if (((refout) && (!refin)) || ((!refout) && (refin)))
            {
                local_check = reflect(local_check, order);
            }
           
            local_check ^= crcxor;
            local_check &= crcmask;
            
            return local_check;
        }


        /// <summary>
        /// Erzeugt eine Kontrollsume in einem Datenblock.
        /// </summary>
        /// <param name="data">Datenblock.</param>
        /// <param name="offset">Offset innerhalb der Daten.</param>
        /// <param name="count">Anzahl der Daten die beachtet werden.</param>
        /// <returns>Kontrollsumme.</returns>
        private UInt32 crcbitbybit(byte[] data, int offset, int count)
        {       
            // Bit-level form of the augmented algorithm. Bits enter at bit 0, MSB first (LSB first
            // when refin reverses the byte), and the polynomial is xored in whenever the bit
            // shifted out at the top was 1.
            UInt32 c;
            UInt32 local_check = crcinit_nondirect;

            for (int i = offset; i < offset + count; i++)
            {
                UInt32 b = data[i];
                if (refin)
                {
                    b = reflect(b, 8);
                }

                for (int j = 0x80; j != 0; j >>= 1)
                {
                    c = local_check & crchighbit;
                    local_check <<= 1;
                    if ((b & j) != 0)
                    {
                        local_check |= 1;
                    }

                    if (c != 0)
                    {
                        local_check ^= polynom;
                    }
                }
            }

            // Shifts order zero bits through the register, the bit-level counterpart of the zero
            // bytes in crctable.
            for (int i = 0; i < order; i++)
            {
                c = local_check & crchighbit;
                local_check <<= 1;
                if (c != 0)
                {
                    local_check ^= polynom;
                }
            }

            if (refout)
            {
                local_check = reflect(local_check, order);
            }

            local_check ^= crcxor;
            local_check &= crcmask;
            
            return local_check;
        }


        /// <summary>
        /// Erzeugt eine Kontrollsume in einem Datenblock.
        /// </summary>
        /// <param name="data">Datenblock.</param>
        /// <param name="offset">Offset innerhalb der Daten.</param>
        /// <param name="count">Anzahl der Daten die beachtet werden.</param>
        /// <returns>Kontrollsumme.</returns>
        private UInt32 crcbitbybitfast(byte[] data, int offset, int count)
        {
            // Direct bit-level algorithm. Instead of entering at bit 0, each data bit is combined
            // with the bit leaving the top, and the polynomial is applied when exactly one of them
            // is 1. The data acts at once and no zero bits need flushing, so the register starts
            // from crcinit_direct.
            UInt32 local_check = crcinit_direct;

            for (int i = offset; i < offset + count; i++)
            {
                UInt32 b = data[i];
                if (refin)
                {
                    b = reflect(b, 8);
                }

                for (int j = 0x80; j != 0; j >>= 1)
                {
                    UInt32 c = local_check & crchighbit;
                    local_check <<= 1;
                    if ((b & j) != 0)
                    {
                        // Toggling c flips the decision. An outgoing 1 with a data 1 gives no xor,
                        // and either one alone gives an xor.
                        c ^= crchighbit;
                    }
                    if (c != 0)
                    {
                        local_check ^= polynom;
                    }
                }
            }
            
            if (refout) 
            {
                local_check = reflect(local_check, order);
            }

            local_check ^= crcxor;
            local_check &= crcmask;
            
            return local_check;
        }


        /// <summary>
        /// Bearbeitet den Initial-Wert.
        /// </summary>
        private void ComputeInitValue()
        {
            // Derives the start value of the other algorithm family. The non-direct register
            // shifts order bits before data reaches the top, so the direct start value is crcinit
            // run through order zero steps. For example, a crcinit of 0 gives 0 for both.
            if (!this.direct)
            {
                crcinit_nondirect = crcinit;
                UInt32 c = crcinit;
                for (int i = 0; i < order; i++)
                {
                    UInt32 b = c & crchighbit;
                    c <<= 1;
                    if (b != 0)
                    {
                        c ^= polynom;
                    }
                }
                c &= crcmask;
                crcinit_direct = c;
            }
            else
            {
                // Direct to non-direct runs the same steps backwards. A lowest bit of 1 shows that
                // the forward step xored the polynomial, which is undone before shifting right and
                // restoring the top bit. Reading bit 0 this way relies on the polynomial having
                // its lowest bit set.
                crcinit_direct = crcinit;
                UInt32 c = crcinit;
                for (int i = 0; i < order; i++)
                {
                    UInt32 b = c & 1;
                    if (b != 0)
                    {
                        c ^= polynom;
                    }
                    c >>= 1;
                    if (b != 0)
                    {
                        c |= crchighbit;
                    }
                }
                crcinit_nondirect = c;
            }
        }


        /// <summary>
        /// Erzeugt einen neuen Kontroll-Wert aus den Daten.
        /// </summary>
        /// <param name="crc">Daten.</param>
        /// <param name="bitnum">Anzahl der zu verwendenden Bits.</param>
        /// <returns>Kontroll-Wert.</returns>
        private static UInt32 reflect(UInt32 crc, int bitnum)
        {
            UInt32 i;
            UInt32 j = 1;
            UInt32 value = 0;
            
            // 1 << (bitnum − 1) is an int; for bitnum 32 it is int.MinValue, which the cast turns
            // into 0x80000000. i walks down from the top bit of the field while j walks up from
            // bit 0, mirroring the bits, e.g. reflect(0x06, 8) gives 0x60. Bits at or above bitnum
            // are dropped.
            for (i = (UInt32) (1 << (bitnum - 1)); i != 0; i >>= 1)
            {
                if ((crc & i) > 0)
                {
                    value |= j;
                }
                j <<= 1;
            }
            
            return value;
        }


        /// <summary>
        /// Erzeugt die CRC-Tabelle.
        /// </summary>
        /// <remarks>
        /// Wird für den crctable- und den crctablefast-Algorithmus benötigt.
        /// </remarks>
        private void generate_crc_table()
        {
            // Entry i is the register change caused by byte i leaving the top. The byte is placed
            // at the top (shift by order − 8), pushed through 8 shift steps and masked. For order
            // 32, the default polynomial and refin false, i = 1 starts as 0x01000000, reaches
            // 0x80000000 after 7 steps and ends as 0x04C11DB7. Entry 0 is always 0.
            for (int i = 0; i < 256; i++)
            {
                UInt32 r = (UInt32)i;
                if (refin)
                {
                    r = reflect(r, 8);
                }
                
                r <<= (order - 8);
                for (int j = 0; j < 8; j++)
                {
                    UInt32 b = r & crchighbit;
                    r <<= 1;
                    if (b != 0)
                    {
                        r ^= polynom;
                    }
                }
                
                // With refin, the finished entry is reversed over order bits to fit the reversed
                // register of the reflected table loops. The index byte was reversed above for the
                // same reason.
                if (refin)
                {
                    r = reflect(r, order);
                }
                
                r &= crcmask;
                crctab[i] = r;
            }
        }
    }
}
