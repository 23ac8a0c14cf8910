/*
 * Bridges terminal displays to a remote application over TCP, carrying CAN messages through a
 * GatewayEvent wrapped around the socket. Received CAN messages arrive through ReceiveMessage and
 * are queued. Each call to ProcessMessage takes at most one received message, hands it to every
 * registered TerminalDisplay and raises events for whatever each display reports as changed. The
 * same call sends at most one queued outgoing message, built by SetButton or the Refresh methods.
 * A small state machine then checks displays for timeouts and probes the gateway with a version
 * request. Connect must run before ProcessMessage or the send methods are used, because it creates
 * the socket and the gateway that both of them need.
 */
namespace SyteLix.NetTerminal
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using SyteLix.Communication;
    using SyteLix.Properties;

    /// <summary>
    /// Defines the client object to communicate with the FenlaTix application.
    /// </summary>
    public class TerminalClient : ITerminalClient
    {
        /// <summary>
        /// Socket.SendTimeout and Socket.ReceiveTimeout take milliseconds, so each blocking send or
        /// receive on the socket gives up after 50 ms.
        /// </summary>
        private const int TIMEOUT_SEND = 50;
        private const int TIMEOUT_RECEIVE = 50;

        private Socket socket;
        private List<TerminalDisplay> display;
        private GatewayEvent gateway;
        private bool isGatewayAlive;

        /// <summary>
        /// Guards the display list against changes from AddDisplay, RemoveDisplay and ClearDisplays
        /// while ProcessMessage walks it under a read lock.
        /// </summary>
        private ReaderWriterLockSlim displayLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Scratch slot for the message most recently taken from either queue. The receive path and
        /// the send path in ProcessMessage both overwrite it.
        /// </summary>
        private CANMessage register;
        private Queue<CANMessage> sendMessage;
        private Queue<CANMessage> receiveMessage;

        /// <summary>
        /// Counts ProcessMessage calls while the gateway probe waits for a reply. It starts at 500
        /// for each probe, and -1 marks it inactive.
        /// </summary>
        private int startGatewayTimer;
        private bool gatewayVersionReceived;

        /// <summary>
        /// 0 means displays are watched for timeouts, 1 means a gateway version reply is awaited,
        /// and 2 means the gateway answered. Nothing happens in state 2 until ReceiveMessage gets a
        /// CAN message and sets the state back to 0.
        /// </summary>
        private int state;

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalClient"/> class.
        /// </summary>
        /// <param name="ipAddress">The IP address of the FenlaTix application.</param>
        /// <param name="portNumber">The port number of the FenlaTix application. The default port is 30000.</param>
        public TerminalClient(IPAddress ipAddress, int portNumber = 30000)
        {
            // Initialize must run first, because it creates the display list and both queues that
            // every other method uses.
            this.Initialize();
            this.IPAddress = ipAddress;
            this.PortNumber = portNumber;
        }

        /// <summary>
        /// Occurs when the display text changes.
        /// </summary>
        public event DisplayTextChangedEventHandler TextChanged;

        /// <summary>
        /// Occurs when the special letter pictures change.
        /// </summary>
        public event BitmapChangedEventHandler BitmapChanged;

        /// <summary>
        /// Occurs when the LED changes.
        /// </summary>
        public event LEDChangedEventHandler LEDChanged;

        /// <summary>
        /// Occurs when a button state changes.
        /// </summary>
        public event KeyChangedEventHandler KeyChanged;

        /// <summary>
        /// The display resolution changes.
        /// </summary>
        public event ResolutionDisplayChangedEventHandler ResolutionDisplayChanged;

        /// <summary>
        /// Gets or sets the IP address of the FenlaTix application.
        /// </summary>
        /// <value>The IP address on which the FenlaTix application runs.</value>
        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the port number of the FenlaTix application.
        /// </summary>
        /// <value>The Port number, which listens to FenlaTix application.</value>
        public int PortNumber { get; set; }

        /// <summary>
        /// Adds the specified display.
        /// </summary>
        /// <param name="display">The display.</param>
        public void AddDisplay(TerminalDisplay display)
        {
            // Every change to the display list takes the write lock and releases it in finally, so
            // an exception from the list cannot leave the lock held.
            this.displayLock.EnterWriteLock();
            try
            {
                this.display.Add(display);
            }
            finally
            {
                this.displayLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the specified display.
        /// </summary>
        /// <param name="display">The display.</param>
        public void RemoveDisplay(TerminalDisplay display)
        {
            this.displayLock.EnterWriteLock();
            try
            {
                this.display.Remove(display);
            }
            finally
            {
                this.displayLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears the displays.
        /// </summary>
        public void ClearDisplays()
        {
            this.displayLock.EnterWriteLock();
            try
            {
                this.display.Clear();
            }
            finally
            {
                this.displayLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <returns>
        /// Returns true, if connected. Otherwise, false.
        /// </returns>
        public bool Connect()
        {
            // Each display shows the wait text before the socket connects, because Connect blocks
            // until the connection is made or fails.
            foreach (TerminalDisplay disp in this.display)
            {
                var eventArgs = new TerminalDisplayEventArgs();
                eventArgs.Text = Resources.SyteLix_NetTerminal_TerminalClient_WaitMessage;
                eventArgs.Rows = new string[] { Resources.SyteLix_NetTerminal_TerminalClient_WaitMessage };
                eventArgs.SpecialLetter = null;
                Console.WriteLine("Connect RowCount ->  args: {0} display: {1}", eventArgs.RowCount, disp.RowCount);
                eventArgs.RowCount = disp.RowCount;
                eventArgs.ColumnCount = disp.ColumnCount;
                eventArgs.GuidTerminal = disp.Guid;
                if (this.TextChanged != null)
                {
                    this.TextChanged(this, eventArgs);
                }
            }

            // CreateSocket stores the new socket in the field and returns only the endpoint to
            // connect to.
            IPEndPoint ipEndPoint = this.CreateSocket();
            this.isGatewayAlive = true;
            // Socket.Connect throws when the connection fails, so Connect never returns false.
            // Reaching the return means the socket is connected.
            this.socket.Connect(ipEndPoint);
            this.gateway = new GatewayEvent(this.socket);
            this.gateway.Message += this.ReceiveMessage;
            // The first gateway version request goes out here, but state is set to 0 below, so the
            // reply is only counted down once a display times out.
            this.gateway.WriteGatewayVersionMessage();
            this.startGatewayTimer = 500;
            this.gatewayVersionReceived = false;
            this.isGatewayAlive = true;

            // Resetting each display's timeout after connecting gives the terminals a fresh
            // interval before state 0 reports them as not connected.
            this.state = 0;
            foreach (TerminalDisplay disp in this.display)
            {
                disp.ResetTimeout();
            }

            return true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // The gateway exists only after Connect, so Close may be called on a client that never
            // connected the gateway.
            if (this.gateway != null)
            {
                this.gateway.Close();
            }

            try
            {
                this.socket.Disconnect(false);
            }
            catch (SocketException ex)
            {
                var errorCode = ex.ErrorCode;
                // A SocketException with ErrorCode 10057 is swallowed. Any other error code is
                // shown to the user and then rethrown.
                if (errorCode != 10057)
                {
                    ShowSocketError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows a socket error in a message box. The WPF call stays in a method of its own, so
        /// that Close runs where WPF is missing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowSocketError(SocketException ex)
        {
            System.Windows.MessageBox.Show(string.Format("Errorcode: {0}, ErrorMessage: {1}", ex.ErrorCode, ex.Message));
        }

        /// <summary>
        /// Receives the message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        public void ReceiveMessage(object sender, GatewayEventArgs args)
        {
            // Handler for GatewayEvent.Message, which Connect subscribes. One event may carry a
            // CAN message, a version notice, or both.
            if (args.IsCANMessageAvailable)
            {
                // The queue is locked because ProcessMessage dequeues from it.
                Monitor.Enter(this.receiveMessage);
                this.receiveMessage.Enqueue(args.CANMessage);
                Monitor.Exit(this.receiveMessage);
                // Any incoming CAN message returns the state machine to timeout watching. That
                // includes a state 1 wait for a version reply.
                this.state = 0;
            }

            // This flag is what state 1 in ProcessMessage polls to decide whether the gateway is
            // alive.
            if (args.IsGatewayVersionAvailable)
            {
                this.gatewayVersionReceived = true;
            }
        }

        /// <summary>
        /// Processes the message.
        /// </summary>
        /// <returns>
        /// Returns, true, if Gateway connected; otherwise, false.
        /// </returns>
        public bool ProcessMessage()
        {
            // Only one received message is handled per call, so a backlog drains over several
            // calls.
            if (this.receiveMessage.Count > 0)
            {
                Monitor.Enter(this.receiveMessage);
                this.register = this.receiveMessage.Dequeue();
                Monitor.Exit(this.receiveMessage);
                this.displayLock.EnterReadLock();
                try
                {
                    foreach (TerminalDisplay disp in this.display)
                    {
                        // The display decodes the message first, and ProcessDisplayChanged then
                        // reads the status flags that the message set.
                        disp.SetMessage(this.register);
                        this.ProcessDisplayChanged(disp);
                    }

                }
                finally
                {
                    this.displayLock.ExitReadLock();
                }
            }
            else
            {
                // With nothing received, the 10 ms sleep paces the caller's loop. It also fixes
                // the real time behind the 500-call gateway countdown.
                Thread.Sleep(10);
            }

            // At most one outgoing message is written per call, so the gateway sees messages in
            // the order SetButton and the Refresh methods queued them.
            if (this.sendMessage.Count > 0)
            {
                Monitor.Enter(this.sendMessage);
                this.register = this.sendMessage.Dequeue();
                Monitor.Exit(this.sendMessage);
                this.gateway.WriteCANMessage(this.register);
            }

            // In state 0 every timed-out display gets the not-connected text. A gateway version
            // request is written once for each such display, and the state moves to 1.
            if (this.state == 0)
            {
                this.displayLock.EnterReadLock();
                try
                {
                    foreach (TerminalDisplay disp in this.display)
                    {
                        if (disp.IsTimeout)
                        {
                            // The text depends on isGatewayAlive from the previous probe. If the
                            // gateway answered last time, the terminal is reported as not
                            // connected; otherwise the gateway is.
                            this.ViewMessageText(disp);

                            this.startGatewayTimer = 500;
                            this.gatewayVersionReceived = false;
                            this.gateway.WriteGatewayVersionMessage();
                            this.state = 1;
                        }
                    }
                }
                finally
                {
                    this.displayLock.ExitReadLock();
                }
            }
            else if (this.state == 1)
            {
                // The counter drops on every call in state 1, whether or not a message was
                // received. When idle, each call sleeps 10 ms, so 500 calls take at least about
                // five seconds.
                this.startGatewayTimer--;
                // A version reply within the countdown marks the gateway alive. It also stops the
                // counter at -1 and moves to state 2.
                if (this.gatewayVersionReceived)
                {
                    this.isGatewayAlive = true;
                    this.startGatewayTimer = -1;
                    this.state = 2;
                }
                else
                {
                    // The test is for exactly 0, so the gateway-not-connected text is shown once
                    // per probe. After that the counter keeps falling below zero without effect
                    // until the state changes.
                    if (this.startGatewayTimer == 0)
                    {
                        this.isGatewayAlive = false;

                        this.displayLock.EnterReadLock();
                        try
                        {
                            foreach (TerminalDisplay disp in this.display)
                            {
                                if (disp.IsTimeout)
                                {
                                    this.ViewMessageText(disp);
                                }
                            }
                        }
                        finally
                        {
                            this.displayLock.ExitReadLock();
                        }
                    }
                }
            }

            // The result is the alive flag as it stands after this call. It stays true while a
            // probe is still counting down.
            return this.isGatewayAlive;
        }

        /// <summary>
        /// Sets the button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        public void SetButton(object sender, TerminalButtonEventArgs args)
        {
            foreach (TerminalDisplay disp in this.display)
            {
                if (disp.Guid == args.GuidTerminal)
                {
                    CANMessage message = null;
                    // The UPDATE button sends a terminal reset instead of a key message. It uses
                    // the same reset message that RefreshTerminal builds.
                    if (args.ButtonName == TerminalButtonName.UPDATE)
                    {
                        message = this.CreateResetMessage(disp.TerminalAddress, disp.AktKeyboardType);
                    }
                    else
                    {
                        message = this.CreateSendKeyMessage(disp.TerminalAddress, args.ButtonStatus, args.ButtonName);
                    }

                    // The message is only queued here. ProcessMessage writes it to the gateway on
                    // a later call.
                    Monitor.Enter(this.sendMessage);
                    this.sendMessage.Enqueue(message);
                    Monitor.Exit(this.sendMessage);
                }
            }
        }

        /// <summary>
        /// Refreshes the terminal.
        /// </summary>
        /// <param name="display">The display.</param>
        public void RefreshTerminal(TerminalDisplay display)
        {
            // Reset messages use the display's keyboard type, which CreateResetMessage uses to
            // pick two of the data bytes.
            CANMessage message = this.CreateResetMessage(display.TerminalAddress, display.AktKeyboardType);

            Monitor.Enter(this.sendMessage);
            this.sendMessage.Enqueue(message);
            Monitor.Exit(this.sendMessage);
        }

        /// <summary>
        /// Refreshes all terminals.
        /// </summary>
        public void RefreshAllTerminals()
        {
            // One reset message is queued for each registered display, and they are sent one per
            // ProcessMessage call.
            foreach (TerminalDisplay disp in this.display)
            {
                CANMessage message = this.CreateResetMessage(disp.TerminalAddress, disp.AktKeyboardType);

                Monitor.Enter(this.sendMessage);
                this.sendMessage.Enqueue(message);
                Monitor.Exit(this.sendMessage);
            }
        }

        /// <summary>
        /// Creates the socket.
        /// </summary>
        /// <returns>Returns the created socket.</returns>
        private IPEndPoint CreateSocket()
        {
            var ep = new IPEndPoint(this.IPAddress, this.PortNumber);
            // The socket is IPv4 TCP, so IPAddress must be an IPv4 address for Connect to work.
            this.socket = new Socket(
                                AddressFamily.InterNetwork,
                                SocketType.Stream,
                                ProtocolType.Tcp);
            this.socket.SendTimeout = TIMEOUT_SEND;
            this.socket.ReceiveTimeout = TIMEOUT_RECEIVE;
            return ep;
        }

        /// <summary>
        /// Creates the reset message.
        /// </summary>
        /// <param name="address">The address of the terminal, which should be reseted.</param>
        /// <param name="boardType">Type of the board.</param>
        /// <returns>Returns a the created reset message.</returns>
        private CANMessage CreateResetMessage(int address, int boardType)
        {
            CANMessage registerMessage = new CANMessage();

            // The Address, Priority and Direction setters each rebuild the CAN identifier from all
            // three fields, so the order of these assignments does not matter. For example,
            // address 1 with priority 0 and direction 0 gives identifier 0x100, because the
            // address bits are stored in reverse order in bits 1 to 8.
            registerMessage.Address = address;
            registerMessage.Data[0] = 0x01;
            registerMessage.Data[1] = 0x04;
            registerMessage.Data[2] = 0x00;
            // Keyboard type 2 selects one pair of values for bytes 3 and 4. Any other type selects
            // the other pair.
            if (boardType == 2)
            {
                registerMessage.Data[3] = 0x07;
                registerMessage.Data[4] = 0x08;
            }
            else
            {
                registerMessage.Data[3] = 0x06;
                registerMessage.Data[4] = 0x01;
            }

            registerMessage.Data[5] = 0x01;
            // Length counts the meaningful bytes in the fixed 8-byte Data array. Here these are
            // bytes 0 to 5.
            registerMessage.Length = 6;
            registerMessage.Priority = CANPriority.Low;
            registerMessage.Direction = CANDirection.SlaveToMaster;

            return registerMessage;
        }

        /// <summary>
        /// Creates the send key message.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="state">The state.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// Returns the message to set the key state.
        /// </returns>
        private CANMessage CreateSendKeyMessage(int address, TerminalButtonState state, TerminalButtonName name)
        {
            CANMessage keyMessage = new CANMessage();

            keyMessage.Address = address;
            keyMessage.Data[0] = 0x14;
            // Convert.ToByte takes the enum's underlying value and throws OverflowException if
            // that value is outside 0 to 255.
            keyMessage.Data[1] = Convert.ToByte(state);
            keyMessage.Data[2] = Convert.ToByte(name);
            keyMessage.Length = 3;
            // Key messages use the high priority, while reset messages use the low one.
            keyMessage.Priority = CANPriority.High;
            keyMessage.Direction = CANDirection.SlaveToMaster;

            return keyMessage;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            this.display = new List<TerminalDisplay>();
            this.sendMessage = new Queue<CANMessage>();
            this.receiveMessage = new Queue<CANMessage>();
            // -1 keeps the gateway countdown inactive until Connect or a display timeout starts a
            // probe.
            this.startGatewayTimer = -1;
        }

        /// <summary>
        /// Processes the display changed.
        /// </summary>
        /// <param name="display">The display.</param>
        private void ProcessDisplayChanged(TerminalDisplay display)
        {
            // Status is a flag set, so one message can raise several of the events below in this
            // order: text, LED, key, bitmap, then resolution.
            TerminalDisplayStatus status = display.Status;
            // Each event is raised only when its flag is set and it has at least one subscriber,
            // so flags for unsubscribed events are skipped without notice.
            if ((status & TerminalDisplayStatus.TEXT_CHANGED) > 0 && this.TextChanged != null)
            {
                var args = new TerminalDisplayEventArgs();
                args.Text = display.Text;
                args.Rows = display.Rows;
                args.ColumnCount = display.ColumnCount;
                if ((args.RowCount != 0) && (args.RowCount != display.RowCount))
                {
                    Console.WriteLine("ProcessDisplayChanged display ->  TerminalAddress: {0} Guid : {1} RowCount: {2}", display.TerminalAddress, display.Guid, display.RowCount);
                    Console.WriteLine("                         args ->                GuidTerminal: {0} RowCount: {2}", args.GuidTerminal, args.RowCount);
                }

                args.RowCount = display.RowCount;                
                args.SpecialLetter = null;
                args.GuidTerminal = display.Guid;
                this.TextChanged(this, args);
            }

            if ((status & TerminalDisplayStatus.LED_CHANGED) > 0 && this.LEDChanged != null)
            {
                var args = new TerminalLEDEventArgs();

                args.IsLEDOn = display.IsLEDOn;
                args.GuidTerminal = display.Guid;
                this.LEDChanged(this, args);
            }

            if ((status & TerminalDisplayStatus.KEY_CHANGED) > 0 && this.KeyChanged != null)
            {
                var args = new TerminalButtonEventArgs();

                args.ButtonName = display.ButtonName;
                args.ButtonStatus = display.ButtonState;
                args.GuidTerminal = display.Guid;
                this.KeyChanged(this, args);
            }

            // Bitmap changes reuse TerminalDisplayEventArgs but fill only SpecialLetter and the
            // terminal GUID. Text and the row and column counts stay at their defaults.
            if ((status & TerminalDisplayStatus.BITMAP_CHANGED) > 0 && this.BitmapChanged != null)
            {
                var args = new TerminalDisplayEventArgs();

                args.SpecialLetter = display.SpecialLetter;
                args.GuidTerminal = display.Guid;
                this.BitmapChanged(this, args);
            }

            // Resolution changes carry only the row count, the column count and the GUID.
            if ((status & TerminalDisplayStatus.RESOLUTION_DISPLAY_CHANGED) > 0 && this.ResolutionDisplayChanged != null)
            {
                var args = new TerminalDisplayEventArgs();

                args.ColumnCount = display.ColumnCount;
                Console.WriteLine("ProcessDisplayChanged + RDC display ->  TerminalAddress: {0} Guid : {1} RowCount: {2}", display.TerminalAddress, display.Guid, display.RowCount);
                Console.WriteLine("                               args ->                GuidTerminal: {0} RowCount: {1}", args.GuidTerminal, args.RowCount);
                args.RowCount = display.RowCount;
                args.GuidTerminal = display.Guid;
                this.ResolutionDisplayChanged(this, args);
            }
        }

        /// <summary>
        /// Views the message text.
        /// </summary>
        /// <param name="display">The display.</param>
        private void ViewMessageText(TerminalDisplay display)
        {
            // With no TextChanged subscriber there is nobody to show the status text, so nothing
            // is built.
            if (this.TextChanged == null)
            {
                return;
            }

            var eventArgs = new TerminalDisplayEventArgs();

            if (!this.isGatewayAlive)
            {
                eventArgs.Text = Resources.SyteLix_NetTerminal_TerminalClient_GatewayNotConnect;
            }
            else
            {
                eventArgs.Text = Resources.SyteLix_NetTerminal_TerminalClient_TerminalNotConnect;
            }

            eventArgs.Rows = new string[] { eventArgs.Text };
            // A single blank 10x10 bitmap is passed in place of special letters, so SpecialLetter
            // is not null for this status text.
            eventArgs.SpecialLetter = new Bitmap[] { new Bitmap(10, 10) };
            Console.WriteLine("ViewMessageText display ->  TerminalAddress: {0} Guid : {1} RowCount: {2}", display.TerminalAddress, display.Guid, display.RowCount);
            Console.WriteLine("                   args ->                GuidTerminal: {0} RowCount: {1}", eventArgs.GuidTerminal, eventArgs.RowCount);
            // Row and column counts come from the display, so subscribers can lay out the one-row
            // status message for that terminal's size.
            eventArgs.RowCount = display.RowCount;
            eventArgs.ColumnCount = display.ColumnCount;
            eventArgs.GuidTerminal = display.Guid;
            this.TextChanged(this, eventArgs);

        }
    }
}
