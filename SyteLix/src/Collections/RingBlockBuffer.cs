/*
 * Stores blockCount fixed-size byte blocks in one array and copies whole blocks in and out.
 * Reading and writing each advance their own position one block at a time and wrap to zero after
 * the last block. No fill count is kept, so callers must pair reads with writes themselves.
 */
namespace SyteLix.Collections
{
    using System;

    public class RingBlockBuffer
    {
        #region Konstruktor
        public RingBlockBuffer(int blockSize, int blockCount)
        {
            this.blockCount = blockCount;
            this.blockSize = blockSize;

            // Both positions step by blockSize, which divides bufferSize exactly, so the equality
            // checks always hit. For example, blockSize 4 and blockCount 3 give positions 0, 4, 8,
            // then 0.
            bufferSize = this.blockCount * this.blockSize;

            buffer = new byte[bufferSize];

            writePosition = 0;
        }
        #endregion

        #region oeffentliche Eigenschaft
        public int BlockSize { get { return blockSize; } }
        #endregion

        #region oeffentliche Eigenschaft
        public int BlockCount { get { return blockCount; } }
        #endregion

        #region oeffentliche Methode
        public int ReadBlock(byte[] data, int offset)
        {
            // data needs blockSize bytes from offset, or Array.Copy throws.
            Array.Copy(buffer, readPosition, data, offset, blockSize);
            readPosition = readPosition + blockSize;

            if (readPosition == bufferSize)
            {
                readPosition = 0;
            }

            return blockSize;
        }
        #endregion

        #region oeffentliche Methode
        public int WriteBlock(byte[] data, int offset)
        {
            Array.Copy(data, offset, buffer, writePosition, blockSize);
            writePosition += blockSize;

            if (writePosition == bufferSize)
            {
                writePosition = 0;
            }

            return blockSize;
        }
        #endregion

        #region private Variablen
        private byte[] buffer;
        private int blockSize;
        private int blockCount;
        private int readPosition;
        private int writePosition;
        private int bufferSize;
        #endregion
    }
}
