/*
 * Drives a TerminalClient against a local Gateway over loopback TCP and checks what reaches the
 * display through the client's events. Each test gets a fresh gateway, client and display from the
 * constructor, and a TextChanged handler appends every TerminalDisplayEventArgs to a shared list.
 * Most tests connect through TerminalClientThread, request a refresh, then poll with WaitFor until
 * the latest recorded screen has the expected bottom row. One test calls ProcessMessage directly
 * with no thread. Two tests bypass the client and talk to the gateway through a raw socket with
 * GatewayReader/GatewayWriter and CANBusScanner. Dispose closes the thread before it disposes the
 * gateway.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GatewayStandIn;
using SyteLix.Communication;
using SyteLix.NetTerminal;
using Xunit;

namespace SyteLix.Tests
{
    public class NetTerminalTests : IDisposable
    {
        /// <summary>
        /// Passed both to the Gateway and to the TerminalDisplay, so both sides refer to the same
        /// terminal; the bus scan test expects exactly this address back.
        /// </summary>
        private const int Address = 5;
        private readonly Gateway gateway = new Gateway(0, Address);
        private readonly TerminalClient client;
        private readonly TerminalDisplay display;
        private readonly TerminalClientThread thread = new TerminalClientThread();
        /// <summary>
        /// Every text event in arrival order; it is only touched under lock (texts) because the
        /// handler and the polling test can run on different threads.
        /// </summary>
        private readonly List<TerminalDisplayEventArgs> texts = new List<TerminalDisplayEventArgs>();

        public NetTerminalTests()
        {
            client = new TerminalClient(IPAddress.Loopback, gateway.Port);
            // Press targets this display through its Guid, so key events reach this display.
            display = new TerminalDisplay(Guid.NewGuid(), Address, Color.Black, Color.White, 0);
            client.AddDisplay(display);
            client.TextChanged += (s, e) => { lock (texts) texts.Add(e); };
        }

        public void Dispose()
        {
            thread.Close();
            gateway.Dispose();
        }

        /// <summary>
        /// Polls every 20 ms and returns false once more than the given time has passed, so a
        /// missing screen fails its Assert.True instead of hanging the test run.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            int start = Environment.TickCount;
            while (!condition())
            {
                if (Environment.TickCount - start > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Only the newest event counts: it must have exactly 4 rows and its fourth row, with
        /// trailing padding trimmed, must equal lastRow, so earlier screens such as the wait
        /// message never match.
        /// </summary>
        private bool ScreenShows(string lastRow)
        {
            lock (texts)
            {
                return texts.Count > 0 && texts.Last().Rows.Length == 4 && texts.Last().Rows[3].TrimEnd() == lastRow;
            }
        }

        private void Press(TerminalButtonName key)
        {
            client.SetButton(this, new TerminalButtonEventArgs { GuidTerminal = display.Guid, ButtonName = key, ButtonStatus = TerminalButtonState.PRESSED });
        }

        [Fact]
        public void ConnectShowsTheTerminalRows()
        {
            thread.Connect(client);
            client.RefreshTerminal(display);

            Assert.True(WaitFor(() => ScreenShows("No key")));
            TerminalDisplayEventArgs last;
            lock (texts) last = texts.Last();
            // The 0x04 character marks the selected menu line; after BUTTON_07 it moves to the
            // second row, as KeyPressChangesTheRows checks.
            Assert.Equal("\x04" + "Feeding", last.Rows[0].TrimEnd());
            Assert.Equal(" Animals", last.Rows[1].TrimEnd());
            Assert.Equal(16, last.ColumnCount);
            Assert.Equal(4, last.RowCount);
            // Text is each row followed by Environment.NewLine, so four rows give four line
            // breaks, including one after the last row.
            Assert.Equal(string.Join("", last.Rows.Select(r => r + Environment.NewLine)), last.Text);
            // The very first event carries the client's wait message, raised before any gateway
            // data arrives.
            Assert.Equal(Resources(), texts[0].Text);
            Assert.True(new TerminalDisplay().IsTextEmpty);
        }

        private static string Resources()
        {
            return SyteLix.Properties.Resources.SyteLix_NetTerminal_TerminalClient_WaitMessage;
        }

        [Fact]
        public void KeyPressChangesTheRows()
        {
            thread.Connect(client);
            client.RefreshTerminal(display);
            Assert.True(WaitFor(() => ScreenShows("No key")));

            Press(TerminalButtonName.BUTTON_07);

            Assert.True(WaitFor(() => ScreenShows("Key 07")));
            lock (texts)
            {
                Assert.Equal(" Feeding", texts.Last().Rows[0].TrimEnd());
                Assert.Equal("\x04" + "Animals", texts.Last().Rows[1].TrimEnd());
            }
            // The key press also reaches the gateway, which records menu index 1 as selected.
            Assert.Equal(1, gateway.Terminals[0].Selected);
        }

        [Fact]
        public void ConnectAfterCloseShowsTheScreenAgain()
        {
            // Closing before any connection, and twice in a row later, checks that Close tolerates
            // having nothing to close.
            thread.Close();
            thread.Connect(client);
            client.RefreshTerminal(display);
            Assert.True(WaitFor(() => ScreenShows("No key")));

            thread.Close();
            thread.Close();
            // Cleared so the next wait can only succeed on a screen from the second connection.
            lock (texts) texts.Clear();
            thread.Connect(client);
            client.RefreshTerminal(display);
            Assert.True(WaitFor(() => ScreenShows("No key")));
            Assert.True(thread.IsConnected);
        }

        [Fact]
        public void LEDSpecialLetterAndResolutionAreRaised()
        {
            // Nullable so that "not raised yet" differs from "LED off".
            bool? led = null;
            Bitmap glyph = null;
            int rows = 0, columns = 0;
            client.LEDChanged += (s, e) => led = e.IsLEDOn;
            client.BitmapChanged += (s, e) => glyph = e.SpecialLetter[1];
            client.ResolutionDisplayChanged += (s, e) => { rows = e.RowCount; columns = e.ColumnCount; };
            thread.Connect(client);
            client.RefreshTerminal(display);
            // Both values are awaited together because glyph and LED state can arrive in separate
            // events.
            Assert.True(WaitFor(() => glyph != null && led == false));
            Assert.Equal(4, rows);
            Assert.Equal(16, columns);
            // Menu item 0 selected: each glyph row is 0x80, so only the leftmost pixel is lit.
            Assert.Equal(Color.Black.ToArgb(), glyph.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), glyph.GetPixel(1, 0).ToArgb());

            glyph = null;
            Press(TerminalButtonName.BUTTON_07);
            Assert.True(WaitFor(() => glyph != null && led == true));
            Assert.Equal(Color.White.ToArgb(), glyph.GetPixel(0, 7).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), glyph.GetPixel(1, 7).ToArgb());
        }

        [Fact]
        public void SilentGatewayEndsProcessingWithGatewayNotConnected()
        {
            // The gateway stops answering version requests.
            gateway.AnswersVersion = false;
            Assert.True(client.Connect());
            // The terminal has been silent for more than its 60 second alive time.
            typeof(TerminalDisplay).GetField("startTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(display, Environment.TickCount - 61000);

            int calls = 0;
            // Processes messages one at a time on the test thread until ProcessMessage returns
            // false; the cap of 2000 calls fails the test instead of looping forever.
            while (client.ProcessMessage())
            {
                Assert.True(++calls < 2000);
            }

            // Exactly two unanswered version requests happen before the client gives up and shows
            // the not-connected text.
            Assert.Equal(2, gateway.VersionRequests);
            Assert.Equal(SyteLix.Properties.Resources.SyteLix_NetTerminal_TerminalClient_GatewayNotConnect, texts.Last().Text);
            client.Close();
        }

        [Fact]
        public void ReaderGetsVersionAndMACFromTheGateway()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Connect(IPAddress.Loopback, gateway.Port);
                var writer = new GatewayWriter(socket);
                var reader = new GatewayReader(socket);

                writer.WriteGatewayVersionMessage();
                Assert.Equal(Gateway.Version, reader.ReadGatewayVersion());

                writer.WriteGatewayMACMessage();
                // The reader returns the MAC as a long that must equal the gateway's configured
                // value.
                Assert.Equal(0x0050C2123456L, reader.ReadMACAddress());
            }
        }

        [Fact]
        public void BusScanThroughTheGatewayFindsTheHandhelds()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Connect(IPAddress.Loopback, gateway.Port);
                var scanner = new CANBusScanner(new SocketGateway(socket)) { ScanTime = 500 };
                scanner.Scan();
                // The scan must find exactly one handheld, at Address, with its software name and
                // version.
                Assert.Equal(new[] { Address }, scanner.GetCANAddressList());
                Assert.Equal("H", scanner.GetSoftwareName(Address));
                Assert.Equal(new Version(2, 4, 7, 0), scanner.GetVersion(Address));
            }
        }
    }
}
