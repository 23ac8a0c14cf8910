/*
 * Shared base for feeder database commands; it holds the CRC setup and the state that Create
 * writes and Parse reads back.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol {

  using SyteLix.Math;
  
  public abstract class FeederDatabaseCommandBase {
    
    protected CRCChecksum crc;
    /// <summary>
    /// Expected reply length in bytes, set by Create.
    /// </summary>
    protected int countOfReadBytes;
    protected int errorCode;
    protected FeederDatabaseCommandStatus result;
    /// <summary>
    /// Set by each subclass's Create and compared with the first reply byte in Parse, so Parse
    /// before any Create compares against 0.
    /// </summary>
    protected byte command;
    
    public FeederDatabaseCommandBase() {
      // Uses the same CRC-16 settings as BTwoConverter.
      crc = new CRCChecksum();
      crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
      crc.Order = 16;
      crc.Polynom = 0x1021;
      crc.InitValue = 0x00000000;
      crc.Direct = true;
      crc.RefIn = true;
      crc.RefOut = true;
      crc.XORValue = 0x00000000;
    }
    
    public abstract int Create(byte[] data);
    public abstract void Parse(byte[] data, int count);
    
    public int CountOfReadBytes {
      get { return countOfReadBytes; }
    }
    
    public FeederDatabaseCommandStatus Status {
      get { return result; }
    }
    
    public int ErrorCode {
      get { return errorCode; }
    }
    
    public byte Command {
      get { return command; }
    }
  }
  
}
