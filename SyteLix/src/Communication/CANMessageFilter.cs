/*
 * Holds inclusive ranges for a CAN message's target address, priority and direction, and decides
 * whether a message lies inside all three. The ranges are public settable properties that
 * PassMessage reads fresh on every call, so whoever holds the filter can narrow them at any time.
 * The two byte properties each pack a min/max pair into one byte.
 */
namespace SyteLix.Communication
{
    public class CANMessageFilter
    {
        /// <summary>
        /// The default ranges cover addresses 0–255, priorities 0–3 and directions 0–1.
        /// </summary>
        public CANMessageFilter()
        {
            this.MinTargetAddress = 0;
            this.MaxTargetAddress = 255;
            this.MinPriority = 0;
            this.MaxPriority = 3;
            this.MinDirection = 0;
            this.MaxDirection = 1;
        }

        public CANMessageFilter(int minTargetAddress, int maxTargetAddress, int minPriority, int maxPriority, int minDirection, int maxDirection)
        {
            this.MinTargetAddress = minTargetAddress;
            this.MaxTargetAddress = maxTargetAddress;
            this.MinPriority = minPriority;
            this.MaxPriority = maxPriority;
            this.MinDirection = minDirection;
            this.MaxDirection = maxDirection;
        }

        public int MinTargetAddress { get; set; }
        public int MaxTargetAddress { get; set; }
        public int MinPriority { get; set; }
        public int MaxPriority { get; set; }
        public int MinDirection { get; set; }
        public int MaxDirection { get; set; }

        public byte Priority
        {
            get
            {
                // The low two bits of MinPriority go to bits 4–5 and those of MaxPriority to bits
                // 0–1. For example, Min 1 and Max 3 give (1 << 4) | 3 = 0x13, and values above 3
                // lose their upper bits.
                int priority = ((this.MinPriority & 0x03) << 4);
                priority |= (this.MaxPriority& 0x03);

                return (byte)priority;
            }
        }
        public byte Direction
        {
            get
            {
                int direction = ((this.MinDirection & 0x03) << 4);
                direction |= (this.MaxDirection & 0x03);

                return (byte)direction;
            }
        }

        public bool PassMessage(CANMessage message)
        {
            // All bounds are inclusive, and the first range a message misses rejects it.
            if (message.Address < this.MinTargetAddress || message.Address > this.MaxTargetAddress)
            {
                return false;
            }
            if (message.Direction < this.MinDirection || message.Direction > this.MaxDirection)
            {
                return false;
            }
            if (message.Priority < this.MinPriority || message.Priority > this.MaxPriority)
            {
                return false;
            }
            return true;
        }
    }
}
