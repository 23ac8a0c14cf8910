using SyteLix.Collections;

namespace SyteLix.File.MemoryTable
{
    /// <summary>
    /// Informationen zum Maschinen-Sektoren-Speicher-Bereich.
    /// </summary>
    public class MemorySectionItem : System.ICloneable
    {
        #region Private Felder
        /// <summary>
        /// Name der Maschine
        /// </summary>
        private string name;

        /// <summary>
        /// ID für die Sektoren-Tabelle.
        /// </summary>
        private int sectorTableID;

        /// <summary>
        /// Anzahl der Sektoren.
        /// </summary>
        private int sectorCount;

        /// <summary>
        /// ID des Maschinen-Mikro-Controllers
        /// </summary>
        private int idCode;

        /// <summary>
        /// Gibt die Speicher-Parameter des verfügbaren Memorys in den SRAM an
        /// </summary>
        private MemoryArea freeRAM;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Konstruktor für ein MemorySectionItem-Objekt.
        /// </summary>
        /// <param name="name">Name der Maschine.</param>
        /// <param name="sectorTableID">ID für die Sektoren-Tabelle.</param>
        /// <param name="sectorCount">Anzahl der Sektoren.</param>
        /// <param name="idCode">ID des Maschinen-Mikro-Controllers</param>
        /// <param name="freeRAM">Verfügbarer Speicherbereich im SRAM.</param>
        public MemorySectionItem(string name, int sectorTableID, int sectorCount, int idCode, MemoryArea freeRAM)
        {
            // All values are fixed after construction, since the properties have only getters.
            this.name = name;
	        this.sectorTableID = sectorTableID;
            this.sectorCount = sectorCount;
            this.idCode = idCode;
            this.freeRAM = freeRAM;
        }

        /// <summary>
        /// Konstruktor für ein MemorySectionItem-Objekt.
        /// </summary>
        public MemorySectionItem()
        {
            // -1 marks a number as not set; name stays null.
            this.sectorTableID = -1;
            this.sectorCount = -1;
            this.idCode = -1;
            this.freeRAM = null;
        }
        #endregion

        #region Public Felder
        /// <summary>
        /// Name der Maschine
        /// </summary>
        public string Name
        {
            get
            {
                return this.name; 
            }
        }

        /// <summary>
        /// ID für die Sektoren-Tabelle.
        /// </summary>
        public int SectorTableID
        {
            get
            {              
                // MemorySectionFile uses this value to find the sector table. A value of 0 or
                // below yields no table.
                return this.sectorTableID; 
            }
        }

        /// <summary>
        /// Anzahl der Sektoren.
        /// </summary>
        public int SectorCount
        {
            get
            { 
                return this.sectorCount; 
            }
        }

        /// <summary>
        /// ID des Maschinen-Mikro-Controllers
        /// </summary>
        public int IDCode
        {
            get
            {                
                return this.idCode; 
            }
        }

        /// <summary>
        /// Gibt die Speicherparameter des RAM an.
        /// </summary>
        public MemoryArea FreeRAM
        {
            get
            {                
                return this.freeRAM;
            }
        }

        /// <summary>
        /// Erzeugt eine Kopie dieses Objektes.
        /// </summary>
        public virtual object Clone()
        {
            // The copy shares the same MemoryArea instance for FreeRAM, so changing StartAddress
            // or Size through either item changes both.
            MemorySectionItem item = new MemorySectionItem(this.name, this.sectorTableID, this.sectorCount, this.idCode, this.freeRAM);
            return item;
        }
        #endregion
    }
}
