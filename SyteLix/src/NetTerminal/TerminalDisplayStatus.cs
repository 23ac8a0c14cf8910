using System;

namespace SyteLix.NetTerminal
{
    /// <summary>
    /// Delegate for resolution display changed events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The <see cref="TerminalDisplayEventArgs"/> instance containing the event data.</param>
    public delegate void ResolutionDisplayChangedEventHandler(object sender, TerminalDisplayEventArgs args);

    /// <summary>
    /// Describes the status of the terminal.
    /// </summary>
    [Flags]
    public enum TerminalDisplayStatus
    {
	    /// <summary>
	    /// Flags can combine, e.g. text and LED changed give 0x05.
	    /// </summary>
	    NONE =                      0x00,
	    TEXT_CHANGED =		        0x01,
	    BITMAP_CHANGED =		    0x02,
	    LED_CHANGED =				0x04,
	    KEY_CHANGED =				0x08,
        RESOLUTION_DISPLAY_CHANGED = 0x10
    }

}
