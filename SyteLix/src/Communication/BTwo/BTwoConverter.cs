/*
 * Converts between raw payload bytes and BTwo serial frames. SetData loads bytes into an internal
 * buffer. ToData then unwraps and checks a received frame held there, while ToSerialFrame and
 * ToSerialDataFrame wrap the loaded bytes for sending. Every conversion reads the bytes stored by
 * the most recent SetData call, so SetData must come first. A 16-bit CRC configured once in the
 * constructor covers both directions, and ToData records its outcome in Status.
 */
namespace SyteLix.Communication.BTwo {
  
  using System;
  using SyteLix.Math;
  using NLog;
  
  public class BTwoConverter {

    /// <summary>
    /// Holds the bytes passed to SetData; its 1024-byte size bounds the count SetData may copy.
    /// </summary>
    private byte[] dataIn;
    /// <summary>
    /// Number of valid bytes in dataIn; the rest of the buffer may still hold bytes from earlier
    /// calls.
    /// </summary>
    private int dataInLength;
    
    /// <summary>
    /// Scratch buffer where ToSerialFrame assembles header, payload and checksum before escaping
    /// them into the caller's array.
    /// </summary>
    private byte[] dataOut;
    
    private CRCChecksum crc;
    
    /// <summary>
    /// Result of the last ToData call; ToSerialFrame and ToSerialDataFrame leave it unchanged.
    /// </summary>
    private BTwoCommandStatus returnCode;
    
    private Logger logger;
    
    public BTwoConverter() {
      dataIn = new byte[1024];
      dataOut = new byte[1024];
      
      Type = MessageType.SERIAL_MESSAGE;

      // CRC-16 with polynomial 0x1021, zero initial value, reflected input and output and no final
      // XOR, the same settings the feeder database commands use.
      crc = new CRCChecksum();
      crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
      crc.Order = 16;
      crc.Polynom = 0x1021;
      crc.InitValue = 0x00000000;
      crc.Direct = true;
      crc.RefIn = true;
      crc.RefOut = true;
      crc.XORValue = 0x00000000;
     
      logger = LogManager.GetLogger("SyteLix.Communication.BTwo");
    }
    
    public BTwoCommandStatus Status {
      get { return returnCode; }
    }
    
    public MessageType Type {
      set;
      get;
    }
    
    public int TargetAddress {
      set;
      get;
    }
    
    public int Sender {
      set;
      get;
    }
   
    /// <summary>
    /// Copies count bytes starting at offset; a count over 1024 makes Array.Copy throw because
    /// dataIn has that size.
    /// </summary>
    public void SetData(byte[] data, int offset, int count) {
      Array.Copy(data, offset, dataIn, 0, count);
      dataInLength = count;
    }
    
    /// <summary>
    /// Returns the payload length and writes the payload into data, or returns 0 with Status naming
    /// the first failed check. The expected layout is 0x0B 0x02, three header bytes, the payload,
    /// two CRC bytes high first, then 0x0B 0x03. With 12 bytes in, the payload is bytes 5 to 7, so
    /// 3 bytes.
    /// </summary>
    public int ToData(byte[] data) {
      if (dataInLength < 10) {
        returnCode = BTwoCommandStatus.WRONG_MESSAGE_LENGTH;
        return 0;
      }
      if (dataIn[0] != 0xB || dataIn[1] != 0x2) {
        returnCode = BTwoCommandStatus.WRONG_MESSAGE_FRAME;
        return 0;
      }
      if (dataIn[dataInLength - 2] != 0xB || dataIn[dataInLength - 1] != 0x3) {
        returnCode = BTwoCommandStatus.WRONG_MESSAGE_FRAME;
        return 0;
      }
      // Check crc.
      uint checksumFromData = dataIn[dataInLength - 4];
      checksumFromData <<= 8;
      checksumFromData |= dataIn[dataInLength - 3];
      // The CRC covers everything between the opening 0x0B 0x02 and the checksum, that is the
      // header and payload, dataInLength - 6 bytes.
      uint computedChecksum = crc.ComputeChecksum(dataIn, 2, dataInLength - 6);
      if (computedChecksum != checksumFromData) {
        returnCode = BTwoCommandStatus.WRONG_CHECKSUM;
        if (dataIn.Length > 5) {
          Console.WriteLine("DataInLength: {0}", dataInLength);          
          Console.WriteLine("Length: {0}", (int)dataIn[3]);
          // A frame whose byte 5 is 0x08 and whose length byte plus 9 equals the received length
          // is accepted despite the checksum mismatch; any other mismatch returns 0.
          if ((dataIn[5] == 0x8) && ((dataIn[3] + 9) == dataInLength)) {
            // In case of machine code.
            logger.Trace("Falsche Checksumme im Maschinencode wurde erkannt.");
          }
          else {
            return 0;
          }
        }
        else {
          return 0;
        }
      }

      // Copy data.
      Array.Copy(dataIn, 5, data, 0, dataInLength - 9);      
      
      returnCode = BTwoCommandStatus.SUCCESS;
      
      return dataInLength - 9;
    } 

    /// <summary>
    /// Builds a sendable frame in data and returns its length. The frame is two 0x00 bytes and 0x0B
    /// 0x02, then target address, payload length, sender, payload and CRC with every 0x0B in that
    /// part doubled, then 0x0B 0x03. A one-byte payload without 0x0B gives 4 + 6 + 2 = 12 bytes,
    /// and each doubled byte adds one.
    /// </summary>
    public int ToSerialFrame(byte[] data) {
      // Create data-frame for message.
      int i = 0;
      int c = 0;
      
      // Fill target address.
      dataOut[i] = (byte)TargetAddress;
      i++;

      // Fill length.
      dataOut[i] = (byte)dataInLength;
      i++;

      // Fill sender.
      dataOut[i] = (byte)Sender;
      i++;
      
      for (int j = 0; j < dataInLength; j++) {
        dataOut[i] = dataIn[j];
        i++;
      }
      
      // Fill the checksum.
      uint checksum = crc.ComputeChecksum(dataOut, 0, i);
      // The checksum is stored high byte first and is computed over the unescaped header and
      // payload.
      dataOut[i] = (byte)((checksum & 0xFF00) >> 8);
      i++;
      dataOut[i] = (byte)(checksum & 0x00FF);
      i++;
      
      // Wrap data into a BTwo-frame.
      data[c] = 0x00;
      c++;
      data[c] = 0x00;
      c++;
      data[c] = 0x0b;
      c++;
      data[c] = 0x02;
      c++;
      // Doubling 0x0B means a single 0x0B followed by 0x03 can only be the end marker.
      for (int j = 0; j < i; j++) {
        if (dataOut[j] == 0x0b) {
          data[c] = dataOut[j];
          c++;
          data[c] = dataOut[j];
          c++;
        }
        else {
          data[c] = dataOut[j];
          c++;
        }
      }
      data[c] = 0x0b;
      c++;
      data[c] = 0x03;
      c++;
      
      return c;     
    }
    
    /// <summary>
    /// Returns the loaded bytes followed by their CRC high byte first, with no header, frame
    /// markers or 0x0B doubling; three loaded bytes give a length of 5.
    /// </summary>
    public int ToSerialDataFrame(byte[] data) {     
      // Fill data.
      Array.Copy(dataIn, 0, data, 0, dataInLength);

      // Fill the checksum.
      uint checksum = crc.ComputeChecksum(dataIn, 0, dataInLength);
      data[dataInLength] = (byte)((checksum & 0xFF00) >> 8);
      data[dataInLength + 1] = (byte)(checksum & 0x00FF);

      return dataInLength + 2;     
    }
  }
  
}
