namespace SyteLix.Communication
{
    using System;

    /// <summary>
    /// Defines the message in the format of the CAN protocol
    /// </summary>
    public class CANMessage : ICloneable
    {
        private byte[] data;
        private int priority;
        private int address;
        private int direction;
        private uint identifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessage"/> class.
        /// </summary>
        public CANMessage()
        {
            // Always 8 bytes, the CAN data maximum. Length says how many of them are used.
            this.data = new byte[8];
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data 
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get
            {
                return this.priority;
            }

            set  
            { 
                this.priority = value;
                // Setting Priority, Address or Direction rebuilds the identifier at once, so the
                // fields and ID always agree.
                this.CreateIdentifier();
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public int Address 
        {
            get
            {
                return this.address;
            }

            set
            {
                this.address = value;
                this.CreateIdentifier();
            }
        }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public int Direction
        {
            get
            {
                return this.direction;
            }

            set
            {
                this.direction = value;
                this.CreateIdentifier();
            }
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public uint ID
        {
            get
            {
                return this.identifier;
            }

            set
            {
                this.identifier = value;
                // Setting ID splits it back into direction, priority and address. This is the
                // inverse of CreateIdentifier.
                this.SetIdentifier(this.identifier);
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            CANMessage canMessage = new CANMessage();
            // Setting ID here also restores priority, address and direction, so those fields need
            // no copy of their own.
            canMessage.ID = this.ID;
            canMessage.Data[0] = this.Data[0];
            canMessage.Data[1] = this.Data[1];
            canMessage.Data[2] = this.Data[2];
            canMessage.Data[3] = this.Data[3];
            canMessage.Data[4] = this.Data[4];
            canMessage.Data[5] = this.Data[5];
            canMessage.Data[6] = this.Data[6];
            canMessage.Data[7] = this.Data[7];
            canMessage.Length = this.Length;

            return canMessage;
        }

        /// <summary>
        /// Sets the identifier to the specified value.
        /// </summary>
        /// <param name="id">The id.</param>
        private void SetIdentifier(uint id)
        {
            // Identifier layout: bit 0 is direction, bits 8..1 hold the address in reversed bit
            // order, and bits 10..9 hold priority.
            this.identifier = id;
            this.direction = (int)this.identifier & 0x0001;
            this.priority = ((int)this.identifier & 0x0600) >> 9;
            // Bit 0 of low is identifier bit 1, which holds address bit 7. It is shifted in first,
            // so it ends up as the top address bit.
            int low = ((int)this.identifier & 0x01fe) >> 1;
            this.address = low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
            this.address <<= 1;
            low >>= 1;
            this.address |= low & 1;
        }

        /// <summary>
        /// Creates the identifier.
        /// </summary>
        private void CreateIdentifier()
        {
            // Only the low 8 address bits and the low 2 priority bits are encoded. Higher bits are
            // dropped without notice.
            uint low = (uint)this.address;

            this.identifier = 0;
            // Priority goes 9 places up in total: one shift here, seven between the address bits,
            // and one before direction.
            this.identifier |= (uint)(this.priority & 3);
            this.identifier <<= 1;

            // Address bit 0 is placed first and lands at identifier bit 8, which reverses the
            // order. For example, priority 2, address 1 and direction 0 give 0x500.
            this.identifier |= low & 1;
            this.identifier <<= 1;
            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;
            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;
            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;

            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;
            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;
            low >>= 1;
            this.identifier |= low & 1;
            this.identifier <<= 1;

            low >>= 1;
            this.identifier |= low & 1;

            this.identifier <<= 1;
            // Direction fills bit 0, after the last shift.
            this.identifier |= (uint)(this.direction & 1);
        }
    }
}
