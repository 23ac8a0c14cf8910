/*
 * Listens on a CAN gateway for a set time after a broadcast request and collects the distinct
 * nodes that answer. Afterwards it offers lookups of address, type, software name, version and
 * reply count per node. Scan fills three lists kept parallel by index: one cloned reply per CAN
 * ID, how often that ID answered, and a name derived from the reply. The getters only read those
 * lists, so they return empty results before Scan has run, and each Scan clears the results of the
 * previous run. Progress, if set, is called synchronously from inside Scan's loop.
 */
namespace SyteLix.Communication {
  
  using System;
  using System.Collections.Generic;
  using SyteLix.Communication.MCNet;
  using SyteLix.Communication.MCNet.BL32;
  
  public class CANBusScanner {
    
    /// <summary>
    /// Holds one reply per distinct CAN ID, in order of first arrival; index i matches
    /// frequencyList[i] and machineNameList[i].
    /// </summary>
    private List<CANMessage> canIdentifierList;
    private List<int> frequencyList;
    private List<string> machineNameList;
    private IGateway client;
    
    /// <summary>
    /// Receives the percentage of ScanTime elapsed, from 0 up to about 100, once per loop pass.
    /// </summary>
    public Action<int> Progress;
    
    public CANBusScanner(IGateway client) {
      this.client = client;
      // Scan duration in milliseconds; 60000 gives a one-minute scan.
      ScanTime = 60000;
      canIdentifierList = new List<CANMessage>();
      frequencyList = new List<int>();
      machineNameList = new List<string>();
    }
    
    public int ScanTime {
      set;
      get;
    }
    
    public int[] GetCANAddressList() {
      int[] array = new int[canIdentifierList.Count];
      for (int i = 0; i < array.Length; i++) {
        array[i] = canIdentifierList[i].Address;
      }
      return array;
    }
    
    /// <summary>
    /// Each row holds the address and reply byte 1, the value GetSoftwareName maps to a name.
    /// </summary>
    public int[ , ] GetCANTypeList() {
      int[ , ] array = new int[canIdentifierList.Count, 2];
      for (int i = 0; i < array.GetLength(0); i++) {
        array[i, 0] = canIdentifierList[i].Address;
        array[i, 1] = canIdentifierList[i].Data[1];
      }
      return array;
    }
    
    /// <summary>
    /// Returns the name for the first listed reply with this address. The result is null when no
    /// reply has that address and empty when its type byte is not one of the listed codes.
    /// </summary>
    public string GetSoftwareName(int canAddress) {
      foreach (CANMessage message in canIdentifierList) {
        if (canAddress == message.Address) {
          switch (message.Data[1]) {
            case 0x03:
              return "BL32";
            case 0x04:
              return "CT32";
            case 0x14:
              return "IFS";
            case 0x15:
              return "H";
            case 0x16:
              return "IFS";
            case 0x17:
              return "IFS 4x";
            default:
              return string.Empty;
          }
        }
      }
      return null;
    }
    
    /// <summary>
    /// Reads the name cached by Scan at the matching index; an unknown address gives an empty
    /// string, unlike GetSoftwareName's null.
    /// </summary>
    public string GetMachineName(int canAddress) {
      for (int i = 0; i < canIdentifierList.Count; i++) {
        if (canAddress == canIdentifierList[i].Address) {
          return machineNameList[i];
        }
      }
        
      return string.Empty;
    }
    
    /// <summary>
    /// Builds the version from reply bytes 3 and 4. A 7-byte reply adds byte 6 as build, so 01 02
    /// at bytes 3-4 and 05 at byte 6 gives 1.2.5.0. A 6-byte reply gives build 0, other lengths
    /// give 0.0, and an unknown address gives null.
    /// </summary>
    public Version GetVersion(int canAddress) {
      foreach (CANMessage message in canIdentifierList) {
        if (canAddress == message.Address) {
          switch(message.Length) {
            case 0x07:
              byte major = message.Data[3];
              byte minor = message.Data[4];
              int build;
              if (message.Data[6] != 0x00) {
                build = message.Data[6];
              } else {
                build = 0;
              }
              return new Version(major, minor, build, 0);
            case 0x06:
              return new Version(message.Data[3], message.Data[4], 0, 0);            
            default:
              return new Version();
          }
        }
      }
      return null;      
    }
    
    /// <summary>
    /// Number of replies counted for the address, or 0 if it never answered.
    /// </summary>
    public int GetFrequency(int canAddress) {
      for (int i = 0; i < canIdentifierList.Count; i++) {
        if (canAddress == canIdentifierList[i].Address) {
          return frequencyList[i];
        }
      }
      return 0;      
    }
    
    public void Scan() {
      CANCommand cmdCAN = new CANCommand(client);
      CANMessage tempMsg = new CANMessage();
      
      canIdentifierList.Clear();
      frequencyList.Clear();
      machineNameList.Clear();
      
      // Drops queued messages so that replies received before the request are not counted.
      client.DiscardInBuffer();
  
      // Scan CAN-Bus for SoftwareVersionCommands of other client applications;
      cmdCAN.RequestAllCanIdentifiers();
      int startTick = Environment.TickCount;
      
      // TickCount subtraction stays correct when TickCount wraps to negative, because the
      // difference is computed in unchecked int arithmetic.
      while((Environment.TickCount - startTick) < ScanTime) {
        if (client.ReadCANMessage(tempMsg)) {
          // Only low-priority slave-to-master messages whose first data byte is 0x01 count as
          // replies.
          if ((tempMsg.Priority == CANPriority.Low) && (tempMsg.Data[0] == 0x01) && (tempMsg.Direction == CANDirection.SlaveToMaster)) {
            bool messageAlreadyListed = false;
            // Duplicates are matched by full ID, so an ID that answers repeatedly raises its count
            // instead of adding an entry.
            for (int i = 0; i < canIdentifierList.Count; i++) {
              if (canIdentifierList[i].ID == tempMsg.ID) {
                messageAlreadyListed = true;
                frequencyList[i]++;
              }
            }
            if (messageAlreadyListed == false) {
              // The message is cloned because tempMsg is reused for every read and would otherwise
              // overwrite the stored reply.
              canIdentifierList.Add((CANMessage)tempMsg.Clone());
              frequencyList.Add(1);
            }
          }
        }
        else {
          // Sleeps only when nothing was read, so queued messages are drained without delay.
          System.Threading.Thread.Sleep(10);
        }
        if (Progress != null) { 
          // The elapsed fraction is scaled to percent; 30000 ms of 60000 reports 50.
          double progress = ((double)(Environment.TickCount - startTick) / (double)ScanTime);
          Progress((int)(progress * 100));
        }
      }
      
      // Names are computed after listening, so machineNameList ends with the same count and order
      // as canIdentifierList.
      int[] canAdresses = GetCANAddressList();
      for(int i = 0; i < canAdresses.Length; i++) {
        string name = GetSoftwareName(canAdresses[i]);
        machineNameList.Add(name);
      }
      
    }

    /// <summary>
    /// Returns the node's hardware type, or an empty string if either the client or the command
    /// reports a status other than OK.
    /// </summary>
    private string GetHardwareType(MCNetProtocolClient client) {
      // Get Hardwaretype
      var reqHardwaretype = new RequestHardwareTypeCommand();
      client.SetCommand(reqHardwaretype);
      client.ProcessCommand();
      if (client.Status != MCNetClientStatus.OK) {
        return string.Empty;
      }
      if (reqHardwaretype.Status != MCNetCommandStatus.OK) {
        return string.Empty;
      }
      return reqHardwaretype.HardwareType;
    }
  }
  
}
