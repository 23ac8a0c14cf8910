namespace SyteLix.NetTerminal
{
    using System;

    /// <summary>
    /// Defines the TerminalLEDEventArgs type.
    /// </summary>
    public class TerminalLEDEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is LED on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is LED on; otherwise, <c>false</c>.
        /// </value>
        public bool IsLEDOn { get; set; }

        /// <summary>
        /// Gets or sets the GUID terminal.
        /// </summary>
        /// <value>The GUID terminal.</value>
        public Guid GuidTerminal { get; set; }
    }
}
