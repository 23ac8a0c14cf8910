/*
 * Converts between bytes and single uuencoded text lines of at most 45 bytes. Encode walks the
 * input in groups of three bytes, splits each 24-bit group into four six-bit values mapped to
 * printable characters, and puts a length character in front. Decode reverses the mapping four
 * characters at a time into the caller's array. Both methods reuse the instance's char buffer,
 * index field and indexer, so calls on one instance must not overlap.
 */
namespace SyteLix.Math
{
    using System;
    using SyteLix.Core;

    public class UUCoder
    {
        #region Konstruktor
        public UUCoder()
        {
            buffer = new char[255];
            indexer = new ArrayIndexer();
        }
        #endregion

        #region oeffentliche Eigenschaft
        public int MaxCount { get { return MAX_LENGTH; } }
        #endregion


        #region oeffentliche Methoden
        /// <summary>
        /// Encodes at most 45 bytes into one UU line: a length character, then four characters for
        /// every three bytes.
        /// </summary>
        public String Encode(byte[] data, int offset, int count)
        {
            Int32 byteGroup = 0;
            Int32 sixBitGroup = 0;
            int j = offset;

            // A count above 45 returns null, since one line holds at most 1 + 60 characters.
            if (count > MAX_LENGTH)
            {
                // Fehler
                return null;
            }

            // Slot 0 is kept for the length character, written after the loop once every group is
            // done.
            bufferIndex = 1;

            indexer.Init(offset, count, 3);

            // An empty range returns null, not an empty line.
            if (indexer.Size == 0)
            {
                // Fehler
                return null;
            }

            while (true)
            {
                // The branches handle a current group of one, two or three bytes; a Size of zero
                // ends the loop.
                if (indexer.Size == 0)
                {
                    break;
                }
                else if (indexer.Size == 1)
                {
                    // A short group is padded with zero low bits but still gives four characters;
                    // one byte 0x41 becomes 0x410000, six-bit values 16, 16, 0, 0, and with its
                    // length character the line "!00``".
                    byteGroup = data[j];
                    byteGroup <<= 16;
                }
                else if (indexer.Size == 2)
                {
                    byteGroup = data[j];
                    byteGroup <<= 8;
                    j++;

                    byteGroup |= data[j];
                    byteGroup <<= 8;
                }
                else if (indexer.Size == 3)
                {
                    byteGroup = data[j];
                    byteGroup <<= 8;
                    j++;

                    byteGroup |= data[j];
                    byteGroup <<= 8;
                    j++;

                    byteGroup |= data[j];
                    j++;
                }

                // EncodeByte maps each six-bit value 1 to 63 to 0x21 to 0x5F.
                sixBitGroup = (byteGroup & 0xfc0000) >> 18;
                buffer[bufferIndex] = (char)EncodeByte((byte)sixBitGroup);
                bufferIndex++;

                sixBitGroup = (byteGroup & 0x3f000) >> 12;
                buffer[bufferIndex] = (char)EncodeByte((byte)sixBitGroup);
                bufferIndex++;

                sixBitGroup = (byteGroup & 0xfc0) >> 6;
                buffer[bufferIndex] = (char)EncodeByte((byte)sixBitGroup);
                bufferIndex++;

                sixBitGroup = (byteGroup & 0x3f);
                buffer[bufferIndex] = (char)EncodeByte((byte)sixBitGroup);
                bufferIndex++;

                indexer.Next();
            }

            // The length character is count plus 0x20; for 45 bytes it is 'M'.
            buffer[0] = (char)(count + 0x20);

            // The result has 1 + 4 × groups characters, so 4 input bytes give 9.
            return new String(buffer, 0, bufferIndex);
        }
        #endregion

        #region oeffentliche Methoden
        /// <summary>
        /// The leading length character is never read; the byte count comes from the string length,
        /// so padding bytes of a short last group are written too: "!00``" gives 3 bytes, 0x41, 0
        /// and 0.
        /// </summary>
        public bool Decode(string str, byte[] data, int offset, int count)
        {
            Int32 byteGroup = 0;
            Int32 decodedByte = 0;
            Int32 j = offset;

            // Starts at 1 to skip the length character.
            int strIndex = 1;

            if (str == null)
            {
                // Fehler.
                return false;
            }

            // Four characters carry three bytes, so 60 characters after the length give 45 bytes.
            int dataLength = (str.Length - 1) * 3 / 4;

            // Writing starts at offset, so the array needs room for offset plus dataLength bytes.
            if (dataLength > count)
            {
                // Fehler
                return false;
            }

            indexer.Init(1, (str.Length - 1), 4);

            while (true)
            {
                // Characters left over after the last complete group of four are ignored.
                if (indexer.Size < 4)
                {
                    break;
                }

                // The four six-bit values are put back together high first into one 24-bit group.
                byteGroup = DecodeByte ((byte)str[strIndex]);
                byteGroup <<= 6;
                strIndex++;

                byteGroup |= DecodeByte((byte)str[strIndex]);
                byteGroup <<= 6;
                strIndex++;

                byteGroup |= DecodeByte((byte)str[strIndex]);
                byteGroup <<= 6;
                strIndex++;

                byteGroup |= DecodeByte((byte)str[strIndex]);
                strIndex++;

                // The bytes come out high first, matching the order Encode packed them.
                decodedByte = (byteGroup & 0xff0000) >> 16;
                data[j] = (byte)decodedByte;
                j++;

                decodedByte = (byteGroup & 0xff00) >> 8;
                data[j] = (byte)decodedByte;
                j++;

                decodedByte = (byteGroup & 0xff);
                data[j] = (byte)decodedByte;
                j++;

                indexer.Next();
            }

            return true;
        }
        #endregion

        #region private Methoden
        private byte EncodeByte(byte b)
        {
            // Zero is written as 0x60 instead of a space, so lines do not end in blanks.
            if (b == 0)
            {
                return 0x60;
            }

            return (byte)(b + 0x20);
        }
        #endregion

        #region private Methoden
        /// <summary>
        /// Both 0x60 and a space decode to 0, so lines that use spaces for zero also decode.
        /// </summary>
        private byte DecodeByte(byte b)
        {
            if (b == 0x60)
            {
                return 0;   
            }

            return (byte)(b - 0x20);
        }
        #endregion

        #region private Konstanten
        /// <summary>
        /// Also exposed as MaxCount; at this length the length character is 'M'.
        /// </summary>
        private const int MAX_LENGTH = 45;
        #endregion

        #region private Variablen
        /// <summary>
        /// 255 characters leave room for the 61 of the longest line.
        /// </summary>
        private char[] buffer;
        private int bufferIndex;
        private ArrayIndexer indexer;
        #endregion
    }
}
