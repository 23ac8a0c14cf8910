/*
 * Holds count items of T in a fixed array. Write and Read each walk their own index and wrap to 0
 * after the last slot. A write overwrites whatever its slot held, whether or not it was read.
 */
namespace SyteLix.Collections
{
    public class RingBuffer<T>
    {
        #region Konstruktor
        public RingBuffer(int count)
        {
            this.blockCount = count;
            buffer = new T[this.blockCount];

            readPosition = 0;
            writePosition = 0;
        }
        #endregion

        #region oeffentliche Eigenschaft
        public int Count
        {
            // This is the capacity, not the number of items stored.
            get { return blockCount; }
        }
        #endregion

        #region oeffentliche Methoden
        public T Read()
        {
            T value = buffer[readPosition];
            readPosition++;

            if (readPosition == blockCount)
            {
                readPosition = 0;
            }

            return value;
        }
        #endregion

        #region oeffentliche Methoden
        public void Write(T data)
        {
            buffer[writePosition] = data;
            writePosition++;

            if (writePosition == blockCount)
            {
                writePosition = 0;
            }
        }
        #endregion

        #region oeffentliche Methoden
        /// <summary>
        /// Peeks at the slot the next Write will overwrite and moves neither index. It holds
        /// default(T) until writes first wrap, and the oldest stored value after that.
        /// </summary>
        public T ReadFromWritePosition()
        {
            return buffer[writePosition];
        }
        #endregion

        #region private Variablen
        private T[] buffer;
        private int blockCount;
        private int readPosition;
        private int writePosition;
        #endregion
    }
}
