// Mirrors one handheld terminal as NetTerminal Plus does: TerminalClient and TerminalDisplay,
// connected by TerminalClientThread. Prints the rows on every TextChanged, presses a key, exits.
//
// Usage: mono NetTerminalExample.exe HOST PORT CANADDRESS KEYCODE
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using SyteLix.NetTerminal;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("Usage: NetTerminalExample HOST PORT CANADDRESS KEYCODE");
            return 2;
        }

        // Malformed HOST, PORT or CANADDRESS arguments make IPAddress.Parse or int.Parse throw, so
        // the program ends before it connects.
        var client = new TerminalClient(IPAddress.Parse(args[0]), int.Parse(args[1]));
        // The display gets a new Guid, and the key presses below must carry that Guid as
        // GuidTerminal to reach it.
        var display = new TerminalDisplay(Guid.NewGuid(), int.Parse(args[2]), Color.Black, Color.White, 0);
        client.AddDisplay(display);

        var screen = new AutoResetEvent(false);
        string last = null;
        client.TextChanged += (sender, e) =>
        {
            string text = string.Join(Environment.NewLine, e.Rows);
            // Only a screen whose rows differ from the last one printed is shown, so a repeated
            // TextChanged prints nothing.
            if (text == last) return;
            last = text;
            Console.WriteLine("--- screen ---");
            Console.WriteLine(text);
            screen.Set();
        };

        var thread = new TerminalClientThread();
        thread.Connect(client);
        client.RefreshTerminal(display);
        Thread.Sleep(1000);

        // The cast takes any integer, whether or not TerminalButtonName defines it.
        var key = (TerminalButtonName)int.Parse(args[3]);
        Console.WriteLine("--- press key {0} ---", (int)key);
        // One key press is a PRESSED event followed by a RELEASED event for the same key and
        // terminal.
        client.SetButton(null, new TerminalButtonEventArgs { GuidTerminal = display.Guid, ButtonName = key, ButtonStatus = TerminalButtonState.PRESSED });
        client.SetButton(null, new TerminalButtonEventArgs { GuidTerminal = display.Guid, ButtonName = key, ButtonStatus = TerminalButtonState.RELEASED });
        Thread.Sleep(1000);

        thread.Close();
        Thread.Sleep(100);
        return 0;
    }
}
