using System;

namespace SyteLix.NetTerminal
{
    /// <summary>
    /// Delegate for bitmap changed events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The arguments of the event.</param>
    public delegate void BitmapChangedEventHandler(object sender, TerminalDisplayEventArgs args);

    /// <summary>
    /// Delegate for text changed events.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The arguments of the event.</param>
    public delegate void DisplayTextChangedEventHandler(object sender, TerminalDisplayEventArgs args);

    /// <summary>
    /// Interface for a net terminal control.
    /// </summary>
    public interface ITerminalClient
    {
        /// <summary>
        /// Occurs when a LED status was changed.
        /// </summary>
        event LEDChangedEventHandler LEDChanged;

        /// <summary>
        /// Occurs when a text message was changed.
        /// </summary>
        event DisplayTextChangedEventHandler TextChanged;

        /// <summary>
        /// Occurs when a bitmap was changed.
        /// </summary>
        event BitmapChangedEventHandler BitmapChanged;

        /// <summary>
        /// Occurs when the resolution (TerminalVarioProg 4090) was changed.
        /// </summary>
        event ResolutionDisplayChangedEventHandler ResolutionDisplayChanged;

        /// <summary>
        /// Sets the state of a key.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="TerminalButtonEventArgs"/> instance containing the event data.</param>
        void SetButton(object sender, TerminalButtonEventArgs args);

        /// <summary>
        /// Adds the display.
        /// </summary>
        /// <param name="terminalDisplay">The terminal display.</param>
        void AddDisplay(TerminalDisplay terminalDisplay);

        /// <summary>
        /// Removes the display.
        /// </summary>
        /// <param name="display">The display.</param>
        void RemoveDisplay(TerminalDisplay display);

        /// <summary>
        /// Clears the displays.
        /// </summary>
        void ClearDisplays();

        /// <summary>
        /// Redraws a single display, where RefreshAllTerminals redraws all of them.
        /// </summary>
        void RefreshTerminal(TerminalDisplay display);

        /// <summary>
        /// Refreshes all terminal.
        /// </summary>
        void RefreshAllTerminals();
    }
}
