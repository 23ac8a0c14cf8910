namespace SyteLix.NetTerminal
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Defines the TerminalDisplayEventArgs type.
    /// </summary>
    public class TerminalDisplayEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the special letter.
        /// </summary>
        /// <value>The special letter.</value>
        public Bitmap[] SpecialLetter { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>The rows.</value>
        public string[] Rows { get; set; }

        /// <summary>
        /// Gets or sets the row count.
        /// </summary>
        /// <value>The row count.</value>
        public int RowCount { get; set; }

        /// <summary>
        /// Gets or sets the column count.
        /// </summary>
        /// <value>The column count.</value>
        public int ColumnCount { get; set; }

        /// <summary>
        /// Gets or sets the GUID terminal.
        /// </summary>
        /// <value>The GUID terminal.</value>
        public Guid GuidTerminal { get; set; }
    }
}
