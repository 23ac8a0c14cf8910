namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    using SyteLix.Collections;
    using SyteLix.Math;

    /// <summary>
    /// Externer Speichertyp
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x000D</description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Antwort:
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x000D</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Längenbytes Vendor Code, Hardware Code</term>
    ///         <description>0x0000 0003</description>
    ///         <description>High: Vendor Code; Low: Hardware Code</description>
    ///     </item>
    ///     <item>
    ///         <term>Vendor Code</term>
    ///         <description>0x0000 0004</description>
    ///         <description>Big Endian</description>
    ///     </item>
    ///     <item>
    ///         <term>Hardware Code</term>
    ///         <description></description>
    ///         <description>Big Endian</description>
    ///     </item>
    ///     <item>
    ///         <term>Anzahl der Chips</term>
    ///         <description></description>
    ///         <description></description>
    ///     </item>
    ///     <item>
    ///         <term>Byte of Memory organization</term>
    ///         <description></description>
    ///         <description></description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class MemoryTypeExternCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private int vendorCode;
        private int hardwareCode;
        private int chipCount;
        private int memoryOrganisation;

        private int answerLength;

        #region Implementierung von IInstructionSet

        public MCNetCommandStatus Status
        {
            get
            {
                return errorCode;
            }
        }

        public int AnswerLength
        {
            get
            {
                return answerLength;
            }
        }

        #endregion

        public int VendorCode
        {
            get
            {
                return vendorCode;
            }
        }

        public int HardwareCode
        {
            get
            {
                return hardwareCode;
            }
        }

        public int ChipCount
        {
            get
            {
                return chipCount;
            }
        }

        public int MemoryOrganisation
        {
            get
            {
                return memoryOrganisation;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Only the command value 0x000D is sent.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x0D;

            return 2;
        }

        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x0D))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // Byte 3 gives the field widths: high nibble for the vendor code and low nibble for
            // the hardware code. For example, 0x12 means one vendor byte at 4 and two hardware
            // bytes at 5 and 6.
            int offset = 4;
            uint numberOfBytes = (uint)((data[3] & 0xF0) >> 4);
            // A width of 0 skips the field and keeps its previous value. Unlike the CPU ID, no
            // byte is consumed.
            if (numberOfBytes > 0)
            {
                vendorCode = data[offset];
                offset++;
                for (int i = 1; i < numberOfBytes; i++)
                {
                    vendorCode <<= 8;
                    vendorCode |= data[offset];
                    offset++;
                }
            }


            numberOfBytes = (uint)(data[3] & 0x0F);
            if (numberOfBytes > 0)
            {
                hardwareCode = data[offset];
                offset++;
                for (int i = 1; i < numberOfBytes; i++)
                {
                    hardwareCode <<= 8;
                    hardwareCode |= data[offset];
                    offset++;
                }
            }

            // The chip count and the memory organization are single bytes that follow the codes
            // directly, so their offsets depend on both widths.
            chipCount = data[offset];
            offset++;

            memoryOrganisation = data[offset];

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion

    }
}
