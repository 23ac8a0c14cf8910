using System;
using System.Collections;
using System.Collections.Generic;


namespace SyteLix.Collections
{
    /// <summary>
    /// MemoryArea enthält Angaben zum Speicher
    /// </summary>
    public class MemoryArea : ICloneable, IComparer, IComparer<MemoryArea>
        , IComparable, IComparable<MemoryArea>
    {
        #region Konstruktor
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="areaNumber">Nummer des Bereichs.</param>
        /// <param name="startAddress">Beginn-Adresse.</param>
        /// <param name="size">Größe des Bereichs.</param>
        public MemoryArea(int areaNumber, uint startAddress, uint size)
        {
            // Size counts addresses, so the area covers StartAddress up to StartAddress + Size -
            // 1.
            this.AreaNumber = areaNumber;
            this.StartAddress = startAddress;
            this.Size = size;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="areaNumber">Nummer des Bereichs.</param>
        public MemoryArea(int areaNumber)
        {
            this.AreaNumber = areaNumber;
            this.StartAddress = 0;
            this.Size = 0;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public MemoryArea()
        {
            this.AreaNumber = -1;
            this.StartAddress = 0;
            this.Size = 0;
        }
        #endregion

        #region Public Eigenschaften/Methoden
        /// <summary>
        /// Nummer des Bereichs.
        /// </summary>
        public int AreaNumber { get; set; }

        /// <summary>
        /// Anfangs-Adresse des Bereichs.
        /// </summary>
        public uint StartAddress { get; set; }

        /// <summary>
        /// End-Adresse des Bereichs.
        /// </summary>
        public uint EndAddress
        {
            get
            {
                // The end is inclusive and unchecked: start 0x1000 and size 0x100 give 0x10FF.
                // With Size 0 the end lies one below the start, and at start 0 it wraps to
                // 0xFFFFFFFF.
                return this.StartAddress + this.Size - 1;
            }
        }

        /// <summary>
        /// Größe des Bereichs.
        /// </summary>
        public uint Size { get; set; }

        /// <summary>
        /// Überprüft, ob die Adresse innerhalb des Speicherbereichs
        /// verläuft.
        /// </summary>
        /// <param name="address">Adresse.</param>
        /// <returns>True wenn die Adresse im Bereich ist.</returns>
        public bool IsAddressInside(uint address)
        {
            // Both bounds are inclusive. With Size 0 no address is inside, except at StartAddress
            // 0, where the wrapped end takes in every address.
            return ((address >= this.StartAddress) && (address <= this.EndAddress));
        }

        /// <summary>
        /// Erstellt von diesem Objekte ein Kopie. 
        /// </summary>
        /// <returns>Kopie des Objekts.</returns>
        public virtual Object Clone()
        {
            MemoryArea item = new MemoryArea(this.AreaNumber,
                this.StartAddress, this.Size);
            return item;
        }
        #endregion

        #region Öffentlichen IComparer Methoden
        /// <summary>
        /// Vergleicht zwei MemoryAreas.
        /// </summary>
        /// <param name="x">Erstes Objekt.</param>
        /// <param name="y">Zweites Objekt.</param>
        /// <returns>-1, wenn x kleiner y, 0 wenn gleich und 1 wenn x größer y.</returns>
        public int Compare(Object x, Object y)
        {
            // Both comparers order by StartAddress alone, so areas with the same start compare as
            // 0 whatever their size or number. Any argument that is not a MemoryArea throws on the
            // cast.
            MemoryArea xArea = (MemoryArea)x;
            MemoryArea yArea = (MemoryArea)y;

            if (xArea.StartAddress < yArea.StartAddress)
            {
                return -1;
            }
            else if (xArea.StartAddress <= yArea.StartAddress)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region Öffentlichen IComparer<MemoryArea> Methoden
        /// <summary>
        /// Vergleicht zwei MemoryAreas.
        /// </summary>
        /// <param name="x">Erstes Objekt.</param>
        /// <param name="y">Zweites Objekt.</param>
        /// <returns>-1, wenn x kleiner y, 0 wenn gleich und 1 wenn x größer y.</returns>
        public int Compare(MemoryArea x, MemoryArea y)
        {
            if (x.StartAddress < y.StartAddress)
            {
                return -1;
            }
            else if (x.StartAddress <= y.StartAddress)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region Öffentlichen IComparable Methoden
        /// <summary>
        /// Vergleicht zwei MemoryArea-Objekte.
        /// </summary>
        /// <param name="other">Vergleichs-Objekt.</param>
        /// <returns>-1, wenn x kleiner y, 0 wenn gleich und 1 wenn x größer y.</returns>
        public int CompareTo(MemoryArea other)
        {
            // Gives the same order as Compare, so sorting through any of the interfaces gives the
            // same result. A null argument throws.
            int returnValue = this.StartAddress.CompareTo(other.StartAddress);
            return returnValue;
        }

        /// <summary>
        /// Vergleicht zwei MemoryArea-Objekte.
        /// </summary>
        /// <param name="other">Vergleichs-Objekt.</param>
        /// <returns>-1, wenn x kleiner y, 0 wenn gleich und 1 wenn x größer y.</returns>
        public int CompareTo(Object other)
        {
            MemoryArea otherArea = (MemoryArea)other;
            int returnValue = this.StartAddress.CompareTo(otherArea.StartAddress);
            return returnValue;
        }
        #endregion
    }
}
