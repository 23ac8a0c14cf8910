/*
 * Walks a range in fixed-size blocks: Init sets the start, total and block size, then Index and
 * Size give the current block and Next moves on.
 */
namespace SyteLix.Core {
  
  using System;
  
  public class ArrayIndexer {
    
    private int currentIndex;
    private int currentSize;
    
    private int blockSize;
    private int len;

    private int blockCount;
    
    /// <summary>
    /// Size 10 with blockSize 4 gives blocks of 4, 4 and 2, and BlockCount 3 because the division
    /// is rounded up.
    /// </summary>
    public void Init(int offset, int size, int blockSize) {   
      currentIndex = offset;
      currentSize = size;
      this.blockSize = blockSize;
      
      if (currentSize < this.blockSize) {
        len = currentSize;
      }
      else {
        len = this.blockSize;
      }
      blockCount = (int)Math.Ceiling(((double)size / blockSize));
    }
    
    public int Size {
      get { return len; }
    }
    
    public int Index {
      get { return currentIndex; }
    }
    
    public int BlockCount {
      get { return blockCount; }
    }
    
    /// <summary>
    /// Advances past the current block; after the last one Size becomes 0 and Index points just
    /// past the range.
    /// </summary>
    public void Next() {
      currentSize = (currentSize - len);
      currentIndex = (currentIndex + len);
      if (currentSize >= blockSize) {
        len = blockSize;
      }
      else {
        len = currentSize;
      }  
    }    
  }
  
}
