/*
 * Encodes a byte range into successive uuencoded text lines with UUCoder, LineLength bytes per
 * line (45 by default). SetData fixes the range and resets the position, and ReadLine is then
 * called until it returns null.
 */
namespace SyteLix.Math
{
    using System;
    using SyteLix.Core;

    public class UUCodeReader
    {
        #region Konstruktor
        public UUCodeReader()
        {
            coder = new UUCoder();
            indexer = new ArrayIndexer();
            LineLength = 45;
        }
        #endregion

        #region oeffentliche Eigenschaft
        public int Position { get; set; }
        #endregion

        #region oeffentliche Eigenschaft
        public int LineLength { get; set; }
        #endregion

        #region oeffentliche Eigenschaft
        public bool Ready { get { return isReady; } }
        #endregion

        #region oeffentliche Methoden
        public void SetData(byte[] data, int offset, int count)
        {
            this.data = data;
            this.offset = offset;
            this.count = count;

            endPosition = this.offset + this.count;
            Position = this.offset;
            isReady = false;
            readBytesCount = 0;
        }
        #endregion
        #region oeffentliche Methoden
        public string ReadLine()
        {
            int count;

            // Takes a full line while more than LineLength bytes remain and the rest otherwise, so
            // 100 bytes give lines of 45, 45 and 10, then null.
            if ((endPosition - Position) > LineLength)
            {
                count = LineLength;
            }
            else
            {
                count = endPosition - Position;
            }

            // Ready becomes true only on the call that finds nothing left, not on the call that
            // encodes the last bytes.
            if (count <= 0)
            {
                isReady = true;
                return null;
            }

            string line = coder.Encode(data, Position, count);

            readBytesCount += count;
            Position += count;

            return line;
        }
        #endregion

        #region oeffentliche Methoden
        /// <summary>
        /// offset is an absolute index into data, not one relative to the SetData range, and bytes
        /// at or past the range end are skipped. Each byte adds its value, 0 to 255, to the sum.
        /// </summary>
        public int ComputeChecksum(int offset, int count)
        {
            int endPos = offset + count;

            int checksum = 0;

            // Compute checksum.
            for (int i = offset; i < endPos; i++)
            {
                if (i >= endPosition)
                {
                    break;
                }

                checksum += Convert.ToInt32(data[i]);
            }

            return checksum;
        }
        #endregion

        #region private Variablen
        private byte[] data;
        private int offset;
        private int count;
        private int endPosition;
        private UUCoder coder;
        private bool isReady;
        private int readBytesCount;
        private ArrayIndexer indexer;
        #endregion
    }
}
