// Stand-in for PEAK's PCANLight wrapper (the PCAN card and its driver), which no registry serves.
// It has only the members that SyteLix.Communication.PeakCanCard calls, and it is the card and the
// CAN bus at once: a frame that the card writes reaches every node attached to the bus, and the
// frames that the nodes put on the bus are what the card reads back.
using System.Collections.Generic;

namespace PCANLight
{
    public enum HardwareType { PCI_1CH }

    public enum Baudrates { BAUD_100K }

    public enum FramesType { INIT_TYPE_ST }

    public enum CANResult { ERR_OK = 0, ERR_QRCVEMPTY = 0x20, ERR_ILLHW = 0x1400 }

    /// <summary>One CAN frame: identifier, length and 8 data bytes.</summary>
    public class TCLightMsg
    {
        public uint ID;
        public byte Len;
        public byte[] Data = new byte[8];

        public TCLightMsg Copy()
        {
            TCLightMsg copy = new TCLightMsg { ID = ID, Len = Len };
            Data.CopyTo(copy.Data, 0);
            return copy;
        }
    }

    /// <summary>A device on the bus. It is handed each frame that the card writes.</summary>
    public interface ICANNode
    {
        void Receive(TCLightMsg frame);
    }

    public static class CANLight
    {
        private static readonly object sync = new object();
        private static readonly Queue<TCLightMsg> received = new Queue<TCLightMsg>();
        private static readonly List<ICANNode> nodes = new List<ICANNode>();
        private static bool open;

        /// <summary>Attaches a device to the bus.</summary>
        public static void Attach(ICANNode node)
        {
            lock (sync) { nodes.Add(node); }
        }

        /// <summary>Removes every device and every frame from the bus.</summary>
        public static void Detach()
        {
            lock (sync) { nodes.Clear(); received.Clear(); }
        }

        /// <summary>A device puts a frame on the bus; the card reads it.</summary>
        public static void Send(TCLightMsg frame)
        {
            lock (sync) { received.Enqueue(frame.Copy()); }
        }

        public static CANResult Init(HardwareType hardware, Baudrates baudrate, FramesType frames)
        {
            lock (sync) { open = true; received.Clear(); }
            return CANResult.ERR_OK;
        }

        public static CANResult ResetClient(HardwareType hardware)
        {
            lock (sync) { received.Clear(); }
            return CANResult.ERR_OK;
        }

        public static CANResult Close(HardwareType hardware)
        {
            lock (sync) { open = false; received.Clear(); }
            return CANResult.ERR_OK;
        }

        public static CANResult Read(HardwareType hardware, ref TCLightMsg message)
        {
            lock (sync)
            {
                if (!open) return CANResult.ERR_ILLHW;
                if (received.Count == 0) return CANResult.ERR_QRCVEMPTY;
                TCLightMsg frame = received.Dequeue();
                message.ID = frame.ID;
                message.Len = frame.Len;
                frame.Data.CopyTo(message.Data, 0);
                return CANResult.ERR_OK;
            }
        }

        public static CANResult Write(HardwareType hardware, TCLightMsg message)
        {
            ICANNode[] listeners;
            lock (sync)
            {
                if (!open) return CANResult.ERR_ILLHW;
                listeners = nodes.ToArray();
            }
            foreach (ICANNode node in listeners)
            {
                node.Receive(message.Copy());
            }
            return CANResult.ERR_OK;
        }
    }
}
