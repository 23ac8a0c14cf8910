// Base of the CAN node stand-ins on the PCANLight stand-in bus (stubs/PCANLight). A node answers the
// frames addressed to it; the identifier carries priority, address and direction as
// SyteLix.Communication.CANMessage packs them. Every node answers the identifier request 01 with
// its type code and software version, as the bus scan and CANCommand.GetCanIdentifier read it.
using System;
using System.Collections.Generic;
using System.Linq;
using PCANLight;
using SyteLix.Communication;

namespace Devices
{
    public abstract class CANNode : ICANNode
    {
        protected CANNode(int address, byte type, Version version)
        {
            Address = address;
            Type = type;
            Version = version;
        }

        public int Address { get; private set; }
        public byte Type { get; private set; }
        public Version Version { get; private set; }

        /// <summary>When set, the node answers nothing.</summary>
        public bool Silent { get; set; }

        /// <summary>Puts the node on the stand-in bus.</summary>
        public T Attach<T>() where T : CANNode
        {
            CANLight.Attach(this);
            return (T)this;
        }

        public void Receive(TCLightMsg frame)
        {
            CANMessage message = new CANMessage { ID = frame.ID, Length = frame.Len };
            Array.Copy(frame.Data, message.Data, 8);
            if (Silent || message.Address != Address || message.Direction != CANDirection.MasterToSlave || message.Length < 1)
            {
                return;
            }
            if (message.Priority != 3 && message.Data[0] == 0x01 && message.Length == 1)
            {
                Send(CANPriority.Low, 0x01, Type, 0x00, (byte)Version.Major, (byte)Version.Minor, 0x00, (byte)Version.Build);
                return;
            }
            Handle(message);
        }

        protected abstract void Handle(CANMessage message);

        /// <summary>Puts a reply from this node on the bus.</summary>
        protected void Send(int priority, params byte[] data)
        {
            CANMessage message = new CANMessage { Address = Address, Priority = priority, Direction = CANDirection.SlaveToMaster, Length = data.Length };
            Array.Copy(data, message.Data, data.Length);
            TCLightMsg frame = new TCLightMsg { ID = message.ID, Len = (byte)data.Length };
            Array.Copy(message.Data, frame.Data, 8);
            CANLight.Send(frame);
        }

        /// <summary>Sends data as CCD fragments: command, fragment number counting down to 0, up to 6 bytes.</summary>
        protected void SendCCD(byte command, byte[] data)
        {
            int fragments = Math.Max(1, (data.Length + 5) / 6);
            for (int i = 0; i < fragments; i++)
            {
                byte[] part = data.Skip(i * 6).Take(6).ToArray();
                Send(CANPriority.Low, new byte[] { command, (byte)(fragments - 1 - i) }.Concat(part).ToArray());
            }
        }

        /// <summary>Collects CCD fragments; returns the data once fragment 0 has arrived, else null.</summary>
        protected byte[] CollectCCD(CANMessage message, List<byte> collected)
        {
            collected.AddRange(message.Data.Skip(2).Take(message.Length - 2));
            if (message.Data[1] != 0) return null;
            byte[] data = collected.ToArray();
            collected.Clear();
            return data;
        }
    }
}
