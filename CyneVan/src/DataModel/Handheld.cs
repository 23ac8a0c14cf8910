using System;
using CyneVan.Logic;
using CyneVan.Keyboards;
namespace CyneVan.DataModel
{
    /// <summary>
    /// Leaf node of the device tree.
    /// </summary>
    public class Handheld : NodeBase
    {
        public Handheld(string handheldName = "Handheld", int canAddress = 0x01, KeyboardType keyboardType = KeyboardType.FIFTEEN_KEYS) : base(handheldName)
        {
            // Children is null rather than empty, so tree code has to check for null before
            // iterating.
            Children = null; // Handheld does not have any children
            Guid = System.Guid.NewGuid();
            CanAddress = canAddress; 
            KeyboardType = keyboardType; 
        }

        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the CAN address of the handheld. Address format is a single Byte.
        /// Where LowNibble defines the id and HighNibble is the group number.
        /// </summary>
        public int CanAddress { get; set; }

        /// <summary>
        /// Gets or sets the keyboard type of the handheld.
        /// </summary>
        public KeyboardType KeyboardType { get; set; }
    }
}
