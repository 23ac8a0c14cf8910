/*
 * Decodes uuencoded text lines with UUCoder and stores the bytes in a caller-supplied array range,
 * working as the counterpart of UUCodeReader. After SetData, each WriteLine fills the next
 * LineLength bytes, or whatever remains, and Ready turns true once the range is full.
 */
namespace SyteLix.Math
{
    using SyteLix.Core;
    using System;

    public class UUCodeWriter
    {
        #region Konstruktor
        public UUCodeWriter()
        {
            coder = new UUCoder();
            LineLength = 45;
            register = new byte[100];
            indexer = new ArrayIndexer();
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
            writeBytesCount = 0;
        }
        #endregion

        #region oeffentliche Methoden
        public void WriteLine(string str)
        {
            int count;

            // The byte count comes from the space left, not from the line, so every line but the
            // last must carry exactly LineLength bytes to keep Position in step.
            if ((endPosition - Position) > LineLength)
            {
                count = LineLength;
            }
            else
            {
                count = endPosition - Position;
            }

            // register holds the decoded line, and its 100 bytes cover the default 45-byte line.
            coder.Decode(str, register, 0, register.Length);
            Array.Copy(register, 0, data, Position, count);

            writeBytesCount += count;
            Position += count;

            // Unlike in UUCodeReader, Ready is set by the call that writes the last bytes.
            if (Position >= endPosition)
            {
                isReady = true;
            }
        }
        #endregion

        #region oeffentliche Methoden
        /// <summary>
        /// Follows the same rule as UUCodeReader.ComputeChecksum: an absolute offset, clipped at
        /// the range end, summing byte values.
        /// </summary>
        public int ComputeChecksum(int offset, int count)
        {
            int endPos = offset + count;

            int checksum = 0;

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
        private int writeBytesCount;
        private ArrayIndexer indexer;
        private byte[] register;
        #endregion
    }
}
