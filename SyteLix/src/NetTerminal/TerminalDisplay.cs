namespace SyteLix.NetTerminal
{
    using SyteLix.Communication;
    using System;
    using System.Drawing;

    /// <summary>
    /// This is the representation of a terminal display with all its properties.
    /// </summary>
    public class TerminalDisplay
    {

        /// <summary>Picture constants.</summary>
        private const int PictureHeight = 8;
        private const int PictureWidth = 8;
        private const int PictureCount = 31;

        /// <summary>The ascii code for space.</summary>
        private const byte SpaceAsciiCode = 0x20;

        /// <summary>Definitions of the terminals width and height.</summary>
        private const int DisplayWidth = 0x15;
        private const int DisplayHeight = 0x08;

        /// <summary> Time in milliseconds after which a terminal without communication is timed out. </summary>
        private const int IsAliveTime = 60000; /* 60 second time-out, in milliseconds */

        /// <summary>
        /// String representation of the display.
        /// </summary>
        private byte[,] display;
        private NetTerminalEncoder terminalEncoder;
        private int rowCount;
        private int columnCount;
        private int indexX;
        private int indexY;
        private Bitmap[] specialLetter;
        private string text;
        private string[] rows;
        private bool isLEDOn;
        private int startTimer;
        private TerminalDisplayStatus status;

        private TerminalButtonName buttonName;
        private TerminalButtonState buttonStatus;

        private int aktKeyboardType;

        public TerminalDisplay()
        {
            this.Initialize();
        }

        public TerminalDisplay(Guid guid, int address, System.Drawing.Color foreGroundColor, System.Drawing.Color backGroundColor, int aktKeyboardType)
        {
            // Initialize runs first because it sets TerminalAddress to 0, which the lines after it
            // overwrite.
            this.Initialize();
            this.Guid = guid;
            this.TerminalAddress = address;
            this.text = string.Empty;
            this.rows = new string[] { string.Empty };
            this.Foreground = foreGroundColor;
            this.Background = backGroundColor;
            this.AktKeyboardType = aktKeyboardType;
        }

        /// <summary>
        /// Gets or sets the display Guid.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the foreground color.
        /// </summary>
        public System.Drawing.Color Foreground { get; set; }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        public System.Drawing.Color Background { get; set; }


        public int TerminalAddress { get; set; }

        /// <summary>
        /// Anzeige welcle Tastatur dargestellt wird. Muss bei Sedez Modus umgeschaltet werden!!
        /// </summary>
        public int AktKeyboardType
        {
            get
            {
                return this.aktKeyboardType;
            }
            set
            {
                this.aktKeyboardType = value;
            }
        }

        /// <summary>
        /// Gets count the terminals display row.
        /// </summary>
        public int RowCount
        {
            get { return this.rowCount; }
        } //end property RowCount

        /// <summary>
        /// Gets count the terminals displays columns.
        /// </summary>
        public int ColumnCount
        {
            get { return this.columnCount; }
        } //end property ColumnCount

        /// <summary>
        /// Gets the display as string.
        /// </summary>
        public string Text
        {
            get
            {
                this.text = string.Empty;
                foreach (string row in this.Rows)
                {
                    this.text += row + Environment.NewLine;
                }
                return this.text;
            }
        } //end property Text

        /// <summary>
        /// Gets the display as array of strings.
        /// </summary>
        public string[] Rows
        {
            get
            {
                return this.GetRows();
            }
        } //end property Rows

        /// <summary>
        /// Gets a value indicating whether the display text is empty.
        /// </summary>
        public bool IsTextEmpty
        {
            get
            {
                for (int charIndex = 0; charIndex < text.Length; charIndex++)
                {
                    if (text[charIndex] != ' ' && text[charIndex] != '\r' && text[charIndex] != '\n')
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gets if an LED (upper right corner on display) is on or off.
        /// </summary>
        public bool IsLEDOn
        {
            get
            {
                return this.isLEDOn;
            }
        }

        /// <summary>
        /// Gets the terminals display status.
        /// </summary>
        public TerminalDisplayStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Gets the terminals special letters.
        /// </summary>
        public Bitmap[] SpecialLetter
        {
            get
            {
                // Array Clone is shallow: callers get their own array, but it holds the same
                // Bitmap objects this terminal draws into.
                return (Bitmap[])this.specialLetter.Clone();
            }
        }

        public TerminalButtonName ButtonName
        {
            get { return this.buttonName; }
        }

        public TerminalButtonState ButtonState
        {
            get { return this.buttonStatus; }
        }

        /// <summary> Test the timeout counter, returns true if more than the
		/// 60 second timeout has passed since the last activity.
		/// </summary>
		/// <returns> true if we are more than a full minute from last activity
		/// </returns>
		/// <description>
		///	 using "Environment.TickCount" to determine differenze, as "DateTime.Now" sometimes is
		///	 adjusted by Windows. "DateTime" is absolut, "Environment.TickCount" is not.
		/// </description>
		public bool IsTimeout
		{
			get
			{
				// TickCount is an int that wraps about every 24.9 days. In the default unchecked
				// context the subtraction wraps too, so the difference stays correct across the
				// wrap. For example, with startTimer = int.MaxValue - 1000 and TickCount =
				// int.MinValue + 59000, the difference is 60001, which counts as a timeout.
				return ((Environment.TickCount - this.startTimer) > IsAliveTime);
			}
		}

        /// <summary>
        /// Sets a new alive timestamp.
        /// </summary>
        public void ResetTimeout()
        {
            this.startTimer = Environment.TickCount;
        } //end method ResetTimeout

        /// <summary>
        /// Verwerten der Terminal-Message.
        /// </summary>
        /// <param name="message">Eingehende Message</param>
        public void SetMessage(CANMessage message)
        {
            // Status is reset before the address check, so after each call it describes only this
            // message, and it is NONE for messages addressed to other terminals.
            this.status = TerminalDisplayStatus.NONE;
            if (message.Address != this.TerminalAddress)
            {
                return;
            }
            // The timer is refreshed for every message at this address, before processing, so a
            // message that later throws still keeps the terminal alive.
            this.startTimer = Environment.TickCount; // Zeit auffrischen
            if (message.Direction == CANDirection.MasterToSlave)
            {
                try
                {
                    // An exception from a short Data array is logged and dropped. Flags already
                    // or-ed into status before the throw are kept, and only this monitoring path
                    // is guarded.
                    this.ProcessMessage(message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SetMessage: Exception source: {0} row: {1}", ex.Source, message);
                }
            }
            else if (message.Direction == CANDirection.SlaveToMaster)
            {
                this.ReceiveTerminal(message);
            }
        } //end SetMessage

        /// <summary>
        /// Converts the output display to a array of strings for displaying it.
        /// </summary>
        /// <returns>Array of display rows.</returns>
        private string[] GetRows()
        {
            string row = string.Empty;
            // The clamp is written back to rowCount so that the loop stays inside the 8-row
            // display array.
            if (this.rowCount > DisplayHeight)
            {
                Console.WriteLine("GetRows -> rowCount: {0} ", this.rowCount);
                this.rowCount = DisplayHeight;
            }
            // One string is returned per visible row, each with columnCount characters. For
            // example, after a size of 4 by 16, there are 4 strings of 16 characters.
            string[] rows = new string[this.rowCount];
            for (int rowIndex = 0; rowIndex < this.rowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < this.columnCount; columnIndex++)
                {
                    row += this.terminalEncoder.AsciiToUnicode(this.display[rowIndex, columnIndex]);
                }
                rows[rowIndex] = row;
                row = string.Empty;
            }
            return rows;
        } //end function GetRows

        /// <summary>
        /// Zeichnet eine Zeile eines 8 * 8 (8 Punkte breit und 8 hoch) Bitmaps fuer ein Sonderzeichen/Grafik
        /// </summary>
        /// <param name="letterCode">Index der Grafik / Sonderzeichen</param>
        /// <param name="columnIndex">Aktuelle Spalte der Grafik / Sonderzeichen</param>
        /// <param name="data">Dot Telegramm-Daten</param>
        private void DrawLine(int letterCode, int columnIndex, byte data)
        {
            try
            {
                for (int i = 0; i < 8; ++i)
                {
                    // Bit 0 is drawn at x = 7 and bit 7 at x = 0, so the most significant bit is
                    // the leftmost pixel. For example, data 0x81 lights x = 0 and x = 7.
                    int pixel = (data >> i) & 1;
                    if (pixel == 0)
                    {
                        // columnIndex is used as the y coordinate, so each data byte fills one
                        // horizontal pixel row of the glyph. Colors are read at draw time, so
                        // changing Foreground or Background later does not recolor glyphs already
                        // drawn.
                        this.specialLetter[letterCode].SetPixel(7 - i, columnIndex, this.Background);
                    }
                    else
                    {
                        this.specialLetter[letterCode].SetPixel(7 - i, columnIndex, this.Foreground);
                    }
                }
            }
            catch (Exception ex)
            {
                // A letterCode of 31 or more falls outside specialLetter; the exception is caught
                // and logged here and the glyph is left unchanged.
                Console.WriteLine("DrawLine: Exception source: {0} letterCode: {1} )", ex.Source, letterCode);
            }
        }

        /// <summary>
        /// Clear the complete terminals display with space character.
        /// </summary>
        private void ClearDisplay()
        {
            for (int rowIndex = 0; rowIndex < this.rowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < this.columnCount; columnIndex++)
                {
                    this.display[rowIndex, columnIndex] = TerminalDisplay.SpaceAsciiCode;
                }
            }
            // A full clear homes the cursor, while ClearDisplayLine leaves the cursor where it is.
            this.indexX = 0;
            this.indexY = 0;
        } //end method ClearDisplay

        /// <summary>
        /// Clear a single row of the display.
        /// </summary>
        /// <param name="rowIndex">The index of the row to clear.</param>
        private void ClearDisplayLine(int rowIndex)
        {
            int charIndex = 0;
            try
            {
                for (charIndex = 0; charIndex < this.columnCount; charIndex++)
                {
                    this.display[rowIndex, charIndex] = TerminalDisplay.SpaceAsciiCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ClearDisplayLine: Exception source: {0} row: {1} columnCount: {2}  i: {3})",ex.Source, rowIndex, this.columnCount, charIndex);
            }
         
        } //end method ClearDisplayLine

        /// <summary>
        /// Sets the number of terminals display rows and columns.
        /// </summary>
        /// <param name="row">Count the terminals rows.</param>
        /// <param name="column">Count the terminals columns.</param>
        private void SetDisplaySize(int row, int column)
        {
            if (row >= 0)
            {
                Console.WriteLine("SetDisplaySize -> TerminalAddress: {0} Guid: {1} rowCount: {2}  = row: {3}", this.TerminalAddress, this.Guid, this.rowCount, row);
                // Rows are capped at the 8 rows the display array holds.
                if (row > DisplayHeight)
                {
                    row = DisplayHeight;
                }
                this.rowCount = row;
            }

            // The width is accepted up to the 21 columns that the display array holds.
            if (column >= 0 && column <= DisplayWidth)
            {
                this.columnCount = column;
            }
        } //end method SetDisplaySize

        /// <summary>
        /// Sets a character into the terminals display.
        /// </summary>
        /// <param name="letterCode">The character for display.</param>
        private void SetLetter(byte letterCode)
        {
            //if no display instance exists or the letter is empty, cancel
            if (this.display == null || letterCode == 0x0)
            {
                // A zero byte is skipped without advancing the cursor, so zero padding in a text
                // message does not move it.
                return;
            }
            // The bounds come from the array dimensions, not from rowCount and columnCount, so
            // text may be written into rows beyond a reduced rowCount.
            if (this.indexX >= this.display.GetLength(0) || this.indexY >= this.display.GetLength(1))
            {
                return;
            }
            this.display[this.indexX, this.indexY] = letterCode;
            this.indexY++;
            // The cursor wraps at the current columnCount. For example, with 16 columns, the 17th
            // letter lands at column 0 of the next row.
            if (this.indexY >= this.columnCount)
            {
                this.indexX++;
                this.indexY = 0;
            }

        } //end method SetLetter

        /// <summary>
        /// Helper method to initialize member variables.
        /// </summary>
        private void Initialize()
        {
            this.terminalEncoder = new NetTerminalEncoder();
            // The display starts as zero bytes rather than spaces until the first clear message
            // fills it with 0x20.
            this.display = new byte[DisplayHeight, DisplayWidth];
            this.columnCount = DisplayWidth;
            this.rowCount = DisplayHeight;
            this.status = TerminalDisplayStatus.NONE;
            this.isLEDOn = false;
            this.specialLetter = new Bitmap[PictureCount];
            for (int idx = 0; idx < PictureCount; idx++)
            {
                this.specialLetter[idx] = new Bitmap(PictureWidth, PictureHeight);
            }

            this.TerminalAddress = 0;
            this.startTimer = Environment.TickCount;
            this.text = string.Empty;
        } //end method Initialize

        /// <summary>
        /// Bearbeiten der eingehenden Message, wenn an den Terminal im Monitoring Mode
        /// gesendet wird.
        /// </summary>
        /// <param name="message">Eigehende Message.</param>
        private void ProcessMessage(CANMessage message)
        {
            switch (message.Data[0])
            {
                case 0x0A: // turn on or off leds, if applicable
                    byte led = message.Data[1];
                    // Values other than 0 and 1 are ignored and raise no flag.
                    switch (led)
                    {
                        case 0x0: // turn of led
                            this.isLEDOn = false;
                            this.status |= TerminalDisplayStatus.LED_CHANGED;
                            break;
                        case 0x1: // turn on led
                            this.isLEDOn = true;
                            this.status |= TerminalDisplayStatus.LED_CHANGED;
                            break;
                    } //end switch
                    break;
                case 0x14: // 0001 0100 change functionality
                    byte subFunctionCode = message.Data[1];
                    switch (subFunctionCode)
                    {
                        case 0x00: // 0000 0000
                            // Data[2] selects what to clear: 0 clears everything, 1 to 8 clears
                            // that row counting from 1, and larger values clear everything and are
                            // logged.
                            if (message.Data[2] == 0)
                            {
                                this.ClearDisplay();
                            }
                            else
                            {
                                if (message.Data[2] > DisplayHeight)
                                {
                                    this.ClearDisplay();
                                    // This value is used only for the log output.
                                    int row = message.Data[2];
                                    --row;
                                    Console.WriteLine("ProcessMessage Error: Display Zeile > 8 !!: {0}", row);
                                }
                                else
                                {
                                    this.ClearDisplayLine(message.Data[2] - 1);
                                }
                            }
                            break;
                        case 0x01: // 0000 0001
                            // indexX is the row and indexY is the column, both zero-based, unlike
                            // the one-based row used for clearing. If Data[3] is absent, the
                            // column is left unchanged.
                            this.indexX = message.Data[2];
                            if (message.Length > 3)
                            {
                                this.indexY = message.Data[3];
                            }
                            break;
                        case 0x02: // 0000 0010
                            for (int index = 2; index < message.Length; index++)
                            {
                                this.SetLetter(message.Data[index]);
                            }
                            break;
                        case 0x03: // 0000 0011
                            // Glyph rows arrive in two messages: sub-function 3 carries rows 0 to
                            // 3 and sub-function 4 carries rows 4 to 7. Both need at least 8 data
                            // bytes, and Data[3] is not read.
                            this.DrawLine(message.Data[2], 0, message.Data[4]);
                            this.DrawLine(message.Data[2], 1, message.Data[5]);
                            this.DrawLine(message.Data[2], 2, message.Data[6]);
                            this.DrawLine(message.Data[2], 3, message.Data[7]);
                            break;
                        case 0x04: // 0000 0100
                            this.DrawLine(message.Data[2], 4, message.Data[4]);
                            this.DrawLine(message.Data[2], 5, message.Data[5]);
                            this.DrawLine(message.Data[2], 6, message.Data[6]);
                            this.DrawLine(message.Data[2], 7, message.Data[7]);
                            // This is flagged only after the second half, so listeners see a glyph
                            // once all 8 rows have been drawn.
                            this.status |= TerminalDisplayStatus.BITMAP_CHANGED;
                            break;
                        case 0x05: // 0000 0101
                            this.SetDisplaySize(message.Data[2], message.Data[3]);
                            this.status |= TerminalDisplayStatus.RESOLUTION_DISPLAY_CHANGED;
                            break;
                        case 0x06: // CodePage 
                            this.terminalEncoder.CodePage = message.Data[2];
                            break;
                    }
                    // Every 0x14 message is flagged as a text change, whatever its sub-function,
                    // including unknown ones.
                    this.status |= TerminalDisplayStatus.TEXT_CHANGED;
                    break;
            }
        } //end method ProcessMessage

        /// <summary>
        /// Bearbeiten der eingehenden Message, wenn sie vom Terminal
        /// empfangen wird.
        /// </summary>
        /// <param name="message">Eigehende Message.</param>
        private void ReceiveTerminal(CANMessage message)
        {

            switch (message.Data[0])
            {
                case 0x14:  // 0001 0100
                    // Data[2] carries the button and Data[1] its state, and they overwrite the
                    // previous key.
                    this.buttonName = (TerminalButtonName)message.Data[2];
                    this.buttonStatus = (TerminalButtonState)message.Data[1];
                    this.status |= TerminalDisplayStatus.KEY_CHANGED;
                    break;
            } //end switch for function code
        } //end method ReceiveTerminal
    } //end class
} //end namespace
