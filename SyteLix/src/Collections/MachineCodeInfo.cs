/*
 * Holds the five text fields of a fixed 40-byte machine code record and converts them between a
 * byte array and strings. Read and Write use the same layout relative to offset. The fields sit in
 * the 1-based columns 1–6, 8–23, 25–29, 31–35 and 37–40, and columns 7, 24, 30 and 36 are
 * separators. Each byte maps to one char and back by plain casting, so only characters up to
 * U+00FF survive a round trip unchanged. Clone copies the five string references into a new
 * object.
 */
using System;

namespace SyteLix.Collections
{
    /// <summary>
    /// Enthält Informationen zu einem Maschinencode.
    /// </summary>
    /// <remarks>Die Informationen werden direkt aus dem Maschinencodes 
    /// herausgelesen.</remarks>
    public class MachineCodeInfo : ICloneable
    {
        #region Public Methodes/Eigenschaften
        /// <summary>
        /// Maschienentyp.
        /// </summary>
        public string Maschinentyp { get; set; }

        /// <summary>
        /// Mikroprozessorprogram-Beschreibung.
        /// </summary>
        public string ProgramDescription { get; set; }
        
        /// <summary>
        /// Version der ausführbaren Mikroprozessorsoftware.
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Version der Maschinen-Daten.
        /// </summary>
        public string DataVersion { get; set; }
        
        /// <summary>
        /// Datenmanagement
        /// </summary>
        public string DataManagement { get; set; }

        /// <summary>
        /// Ausleser aus einem byte Array.
        /// </summary>
        /// <param name="data">Byte Array.</param>
        /// <param name="offset">Offset, ab wo die Daten im Byte Array 
        /// beginnen.</param>
        /// <returns>False, wenn das Byte Array zu kurz ist.</returns>
        public bool Read(Byte[] data, int offset)
        {
            // The record needs 40 bytes from offset. For example, a 40-byte array accepts offset 0
            // but rejects offset 1. On false, no property has been changed.
            if (offset + 40 > data.Length)
            {
                return false;
            }

            int index = offset;
            Maschinentyp = string.Empty;            
            // The loop bounds are the field's 1-based columns, so the byte count is end − start +
            // 1, here 6. Only index walks the array.
            for (int i = 1; i <= 6; i++)
            {
                // A zero byte becomes a space so that Trim below removes zero padding along with
                // space padding. A zero inside a field stays as a space.
                if (data[index] == 0)
                {
                    Maschinentyp += ' ';
                }
                else
                {
                    // The cast maps byte values 0–255 one to one onto chars U+0000–U+00FF.
                    Maschinentyp += (char)data[index];
                }
                index++;
            }
            // Trim also removes leading spaces, so a field written with leading blanks reads back
            // shorter.
            Maschinentyp = Maschinentyp.Trim();
            // Skips the separator in column 7 without looking at its content.
            index += 1;

            ProgramDescription = string.Empty; 
            for (int i = 8; i <= 23; i++)
            {
                if (data[index] == 0)
                {
                    ProgramDescription += ' ';
                }
                else
                {
                    ProgramDescription += (char)data[index];
                }
                index++;
            }
            ProgramDescription = ProgramDescription.Trim();
            index++;

            SoftwareVersion = string.Empty; 
            for (int i = 25; i <= 29; i++)
            {
                if (data[index] == 0)
                {
                    SoftwareVersion += ' ';
                }
                else
                {
                    SoftwareVersion += (char)data[index];
                }
                index++;
            }
            SoftwareVersion = SoftwareVersion.Trim();
            index++;

            DataVersion = string.Empty; 
            for (int i = 31; i <= 35; i++)
            {
                if (data[index] == 0)
                {
                    DataVersion += ' ';
                }
                else
                {
                    DataVersion += (char)data[index];
                }
                index++;
            }
            DataVersion = DataVersion.Trim();
            index++;

            DataManagement = string.Empty; 
            for (int i = 37; i <= 40; i++)
            {
                if (data[index] == 0)
                {
                    DataManagement += ' ';
                }
                else
                {
                    DataManagement += (char)data[index];
                }
                index++;
            }
            // No separator follows the last field: 6+1+16+1+5+1+5+1+4 = 40 bytes, matching the
            // length check.
            DataManagement = DataManagement.Trim();

            return true;
        }

        /// <summary>
        /// Schreiben in ein byte Array.
        /// </summary>
        /// <param name="data">Byte Array.</param>
        /// <param name="offset">Offset im Byte Array beginnen.</param>
        /// <returns>True beim Erfolg.</returns>
        public bool Write(Byte[] data, int offset)
        {
            int index = offset;

            //Überprüfung, ob genügend platz vorhanden ist
            if (offset + 40 > data.Length)
            {
                // This is the same 40-byte check as in Read. On false, the array is left
                // untouched.
                return false;
            }

            // Each property must be non-null here, since its Length is read. Shorter strings are
            // padded with spaces and longer ones are cut, so an 8-char Maschinentyp writes only
            // its first 6 chars.
            for (int i = 1; i <= 6; i++)
            {
                if (Maschinentyp.Length > i - 1)
                {
                    // The byte cast keeps only the low 8 bits of the char, so a char above U+00FF
                    // is not written as it is.
                    data[index] = (byte)Maschinentyp[i - 1];
                }
                else
                {
                    data[index] = (byte)' ';
                }
                index++;
            }
            // Separators are written as spaces, while Read skips them.
            data[index] = (byte)' ';
            index++;

            for (int i = 8; i <= 23; i++)
            {
                if (ProgramDescription.Length > i - 8)
                {
                    data[index] = (byte)ProgramDescription[i - 8];
                }
                else
                {
                    data[index] = (byte)' ';
                }
                index++;
            }
            data[index] = (byte)' ';
            index++;

            for (int i = 25; i <= 29; i++)
            {
                if (SoftwareVersion.Length > i - 25)
                {
                    data[index] = (byte)SoftwareVersion[i - 25];
                }
                else
                {
                    data[index] = (byte)' ';
                }
                index++;
            }
            data[index] = (byte)' ';
            index++;

            for (int i = 31; i <= 35; i++)
            {
                if (DataVersion.Length > i - 31)
                {
                    data[index] = (byte)DataVersion[i - 31];
                }
                else
                {
                    data[index] = (byte)' ';
                }
                index++;
            }
            data[index] = (byte)' ';
            index++;

            for (int i = 37; i <= 40; i++)
            {
                if (DataManagement.Length > i - 37)
                {
                    data[index] = (byte)DataManagement[i - 37];
                }
                else
                {
                    data[index] = (byte)' ';
                }
                index++;
            }

            return true;
        }

        /// <summary>
        /// Erstellt eine Kopie dieses Objekt.
        /// </summary>
        /// <returns>Kopie dieses Objektes.</returns>
        public virtual Object Clone()
        {
            // The strings are shared, not duplicated. Strings cannot change in place, so setting a
            // property on the clone leaves this object as it was.
            MachineCodeInfo clone = new MachineCodeInfo(); 
            clone.DataManagement = this.DataManagement;
            clone.DataVersion = this.DataVersion;
            clone.Maschinentyp = this.Maschinentyp;
            clone.ProgramDescription = this.ProgramDescription;
            clone.SoftwareVersion = this.SoftwareVersion;

            return clone;
        }
        #endregion
    }
}
