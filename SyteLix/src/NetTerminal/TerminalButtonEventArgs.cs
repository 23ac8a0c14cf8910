namespace SyteLix.NetTerminal
{
    using System;

    /// <summary>
    /// Defines the TerminalButtonEventArgs type.
    /// </summary>
    public class TerminalButtonEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the button.
        /// </summary>
        /// <value>The name of the button.</value>
        public TerminalButtonName ButtonName { get; set; }

        /// <summary>
        /// Gets or sets the button status.
        /// </summary>
        /// <value>The button status.</value>
        public TerminalButtonState ButtonStatus { get; set; }

        /// <summary>
        /// Gets or sets the GUID terminal.
        /// </summary>
        /// <value>The GUID terminal.</value>
        public Guid GuidTerminal { get; set; }
    }
}
