using System;

namespace SyteLix.NetTerminal
{
    /// <summary>
    /// Delegate for LED changed events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The arguments of the event.</param>
    public delegate void LEDChangedEventHandler(object sender, TerminalLEDEventArgs args);
}
