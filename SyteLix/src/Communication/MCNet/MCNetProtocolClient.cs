/*
 * Runs one request and answer exchange with a single CAN bus node through an IGateway.
 * ProcessCommand has the current IInstructionSet write a request into sendData. WriteData sends it
 * as 9-byte records built by StaticProtocolFunctions and waits for an acknowledge wherever a
 * record asks for one. ReadData then collects the answer record by record, acknowledges it and
 * passes the rebuilt bytes to the command's Parse. StaticProtocolFunctions holds the state both
 * directions share: sequence numbers, timers and one record stream. Connect is a separate
 * handshake, and SetCommand must come before ProcessCommand.
 */
using System.IO;
using System.Threading;
using NLog;

namespace SyteLix.Communication.MCNet
{
    public class MCNetProtocolClient : IMCNetClient
    {
        private IGateway gateway;
        /// <summary>
        /// Holds the timers, sequence numbers and record stream; every protocol setting of this
        /// client except SendMessageDelay forwards to it.
        /// </summary>
        private StaticProtocolFunctions staticProtocol;

        /// <summary>
        /// Milliseconds slept before each CAN write in WriteData; it defaults to 0, where
        /// Thread.Sleep(0) only yields the rest of the time slice.
        /// </summary>
        private int sendMessageDelay;

        /// <summary>
        /// Byte count of the answer rebuilt by the last successful ReadData; ReadData resets it to
        /// 0 when it starts.
        /// </summary>
        private int answerLength;
        /// <summary>
        /// MAX_BUFFER_SIZE (4096) bytes; it receives the rebuilt answer that is passed to
        /// command.Parse.
        /// </summary>
        private byte[] receiveData;
        private int receiveDataLength;
        private int sendDataLength;
        /// <summary>
        /// MAX_BUFFER_SIZE (4096) bytes; command.Create fills it with the request.
        /// </summary>
        private byte[] sendData;
        /// <summary>
        /// Set only by SetCommand; WriteData and ReadData call Create and Parse on it without a
        /// null check.
        /// </summary>
        private IInstructionSet command;

        /// <summary>
        /// Result of the last ProcessCommand: WriteData's status, or ReadData's when writing
        /// returned OK.
        /// </summary>
        private MCNetClientStatus status;

        /// <summary>
        /// Erzeugt ein MCNet-Objekt. Benötigt wird eine Kommando-Klassen, welche die auszufürende
        /// Protokoll-Funktionen vorgeben zu können. Mit Settern der Kommando-Klassen werden ein- und
        /// ausgehende Daten für die Kommunikationsschnittstelle zugänglich gemacht. Über Properties
        /// werden die Settings des Clients gesetzt.
        /// </summary>
        /// <param name="gateway">Eine bestimmte Kommunikationsschnittstelle (Physikalischen Anbindung) 
        /// zu einem CAN-Bus</param>
        public MCNetProtocolClient(IGateway gateway)
        {
            this.gateway = gateway;

            sendData = new byte[MCNetSettings.MAX_BUFFER_SIZE];
            receiveData = new byte[MCNetSettings.MAX_BUFFER_SIZE];

            staticProtocol = new StaticProtocolFunctions();

            // Default timings in milliseconds: 100 for each acknowledge wait and 1000 for the
            // receive timeout in Connect and ReadData.
            staticProtocol.TimerAcknowledge = 100;
            staticProtocol.TimerReceive = 1000;
        }

        /// <summary>
        /// Liefert die Ziel-Adresse des Busteilnehmers. Die von der Schnittstelle heranzuziehenden CAN-Messages
        /// werden gefiltert und Messages mit der im Objekt vorgegebenen Adresse, zur Bearbeitung herangezogen. 
        /// </summary>
        public int TargetAddress
        {
            get
            {
                return staticProtocol.TargetAddress;
            }
            set
            {
                staticProtocol.TargetAddress = value;

                // Minimum and maximum of the gateway filter are both set to the address, so the
                // filter range covers only this one node.
                gateway.Filter.MinTargetAddress = value;
                gateway.Filter.MaxTargetAddress = value;
            }
        }

        /// <summary>
        /// Liefert die Anzahl der CAN-Messages, die ohne Acknowlegde auf einmal gesendet werden dürfen.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return staticProtocol.BufferSize;
            }
            set
            {
                // CreateSendMessage asks for an acknowledge on every BufferSize-th record, and
                // Connect sends only the low 5 bits of this value, so the default of 31 fits.
                staticProtocol.BufferSize = value;
            }
        }

        /// <summary>
        /// Liefert eine Verzögerungszeit in ms, bei der die CAN-Messages gesendet werden.
        /// </summary>
        public int SendMessageDelay
        {
            get
            {
                return sendMessageDelay;
            }
            set
            {
                sendMessageDelay = value;
            }
        }

        /// <summary>
        /// Liefert die Verzögerungszeit in ms, bei welcher ein Acknowledge auf CAN-Messages vom Server erwartet wird.
        /// </summary>
        public int TimerAcknowledge
        {
            get
            {
                return staticProtocol.TimerAcknowledge;
            }
            set
            {
                // Used by WriteData for each acknowledge-requesting record, and by ReadData as the
                // wait for repeats after the last acknowledge.
                staticProtocol.TimerAcknowledge = value;
            }
        }

        /// <summary>
        /// Liefert die Aufrufzeit des Data-Callbacks in ms. Die Zeitschleife für die Receive-Funktion.
        /// Während einem Durchlauf der Zeitschleife wird nach neuen Empängen abgefragt. 
        /// </summary>
        public int TimerReceive
        {
            get
            {
                return staticProtocol.TimerReceive;
            }
            set
            {
                // ReadData may change this while it runs; it restores the value it found when it
                // returns.
                staticProtocol.TimerReceive = value;
            }
        }

        /// <summary>
        /// Liefert die Datenlänge der Antwort des Busteilnehmers.
        /// </summary>
        public int AnswerLength
        {
            get
            {
                return answerLength;
            }
        }

        /// <summary>
        /// Liefert den Status des IMCNetClients.
        /// </summary>
        public MCNetClientStatus Status
        {
            get
            {
                return status;
            }
        }

        /// <summary>
        /// Setzt die Klasse von welcher die auszuführenden Protokoll-Funktionen des Client zu beziehen.
        /// Die Kommando-Klasse setzt die Parametrierung des Aufrufs. Anhand der im 
        /// MCNetCommandType zugelässigen Kommandotypen sind das Erzeugen von Client-Instanzen zu bestimmen, 
        /// welche die Interpretation der Anforderung und Antwort des Servers zugewiesen bekommen.
        /// </summary>
        /// <param name="command">ein von der IInstructionSet abgeleitetes Anforderungsobjekt</param>
        public void SetCommand(IInstructionSet command)
        {
            // Only the reference is kept; the next WriteData and ReadData use this command.
            this.command = command;
        }

        /// <summary>
        /// Baut die Verbindung zum Busteilnehmer auf.
        /// </summary>
        /// <returns>den Status des Verbindungsaufbaus</returns>
        public MCNetClientStatus Connect()
        {
            // Send and receive numbering restart at 0; CreateSendMessage and CopyToBuffer take
            // their first numbers from these counters.
            staticProtocol.ResetSequenceNumber();

            CANMessage sendMessage = new CANMessage();
            // The setup message is two bytes: 0xC0, then the low 5 bits of BufferSize.
            staticProtocol.CreateConnectionSetupMessage(sendMessage);

            gateway.WriteCANMessage(sendMessage);
            // The timer starts after the write, so TimerReceive (1000 ms by default) covers only
            // the wait for the reply.
            staticProtocol.ResetReceiveTimeout();

            CANMessage receiveMessage = new CANMessage();
            // Messages that don't match are skipped; an empty read sleeps 10 ms before polling
            // again, until a reply matches or the timer runs out.
            while (true)
            {
                if (staticProtocol.IsReceiveTimeout())
                {
                    return MCNetClientStatus.TIMEOUT;
                }

                if (gateway.ReadCANMessage(receiveMessage))
                {
                    // Only a node-to-master, priority-3 message shaped as a connection acknowledge
                    // ends the wait: top bits 0xC0, the echoed buffer size, length 2.
                    if (receiveMessage.Direction != CANDirection.SlaveToMaster)
                        continue;
                    if (receiveMessage.Priority != 3)
                        continue;
                    if (!staticProtocol.IsConnectionAcknowledgeMessage(receiveMessage))
                        continue;
                    // Bit 0 of the first data byte decides the result: set gives OK, clear gives
                    // DISCONNECT.
                    if (staticProtocol.IsServerConnected(receiveMessage))
                    {
                        return MCNetClientStatus.OK;
                    }
                    else
                    {
                        return MCNetClientStatus.DISCONNECT;
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Sends the request through a state machine. State 1 fetches the next record, 2 writes it
        /// after SendMessageDelay, 3 checks whether the record asked for an acknowledge, and 4
        /// waits for it. Returns OK once the end-of-message record is acknowledged, or DISCONNECT
        /// after three acknowledge timeouts on one record.
        /// </summary>
        public MCNetClientStatus WriteData()
        {
            // count is the number of writes left for the current acknowledge-requesting record.
            int state = 1;
            int count = 3;

            CANMessage sendMessage = new CANMessage();
            CANMessage receiveMessage = new CANMessage();

            // Create fills sendData and returns its length. SetData points the protocol at those
            // bytes, and CreateSendMessage splits them into records before any is sent.
            sendDataLength = command.Create(sendData);

            staticProtocol.SetData(sendData, 0, sendDataLength);
            staticProtocol.CreateSendMessage();

            while (true)
            {
                switch (state)
                {
                    case 1:
                        staticProtocol.GetNextMessage(sendMessage);
                        // Each newly fetched record gets three writes.
                        count = 3;
                        state = 2;
                        continue;
                    case 2:
                        Thread.Sleep(sendMessageDelay);
                        gateway.WriteCANMessage(sendMessage);
                        state = 3;
                        continue;
                    case 3:
                        // A record without an acknowledge request goes straight back to state 1.
                        // The last record built by CreateSendMessage always requests one, so this
                        // loop can only end in state 4.
                        state = staticProtocol.IsAcknowledgeRequestMessage(sendMessage) ? 4 : 1 ;
                        continue;
                    case 4:
                        staticProtocol.ResetAcknowledgeTimeout();
                        // Inside this loop, continue skips a message that doesn't match and keeps
                        // waiting; break leaves for the state chosen.
                        while (true)
                        {
                            if (staticProtocol.IsAcknowledgeTimeout())
                            {
                                // Example: the record is written once, then again after the first
                                // and the second timeout; the third timeout returns DISCONNECT, so
                                // there are at most three writes.
                                count--;
                                if (count == 0)
                                {
                                    return MCNetClientStatus.DISCONNECT;
                                }
                                staticProtocol.ResetAcknowledgeTimeout();
                                state = 2;
                                break;
                            }

                            if (gateway.ReadCANMessage(receiveMessage))
                            {
                                if (receiveMessage.Direction != CANDirection.SlaveToMaster)
                                    continue;
                                if (receiveMessage.Priority != 3)
                                    continue;

                                // 0 means the node acknowledged up to the expected next number. 1
                                // means it named an earlier number and the record stream was
                                // rewound, so state 1 resends from there. 2 means the message was
                                // no acknowledge, so the wait goes on.
                                int result = staticProtocol.AnalyseAcknowledgeMessage(receiveMessage);
                                if (result == 0)
                                {
                                    // OK only when the acknowledged record carries the
                                    // end-of-message bit; otherwise the next block of records
                                    // follows.
                                    if (staticProtocol.IsEndOfMessage(sendMessage))
                                    {
                                        return MCNetClientStatus.OK;
                                    }
                                    else
                                    {
                                        state = 1;
                                        break;
                                    }
                                }
                                else if (result == 1)
                                { 
                                    state = 1;
                                    break;
                                }

                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        continue;
                }
            }       
        }

        /// <summary>
        /// Receives the answer through a state machine. State 0 waits for a message, 1 stores it, 2
        /// and 3 build and send an acknowledge, 4 waits after the final acknowledge for a repeat,
        /// and 5 waits for the next record. Returns OK after command.Parse, NO_RECEIVE when no
        /// message arrives within TimerReceive, or DISCONNECT.
        /// </summary>
        public MCNetClientStatus ReadData()
        {
            MCNetClientStatus returnCode = MCNetClientStatus.NO_RECEIVE;

            CANMessage sendMessage = new CANMessage();
            CANMessage receiveMessage = new CANMessage();

            int state = 0;
            int counter = 3;
            answerLength = 0;

            // State 4 can change TimerReceive, so its value is saved here and restored on every
            // return.
            int startTimer = staticProtocol.TimerReceive;

            receiveDataLength = MCNetSettings.MAX_BUFFER_SIZE;
            // Rewinds the record stream to position 0 so it can collect incoming records, and
            // makes receiveData the target for the rebuilt bytes.
            staticProtocol.SetData(receiveData, 0, receiveDataLength);

            staticProtocol.ResetReceiveTimeout();

            while (true)
            {
                // Checked once per pass of the outer loop. Each accepted message restarts the
                // timer, so this fires after TimerReceive ms without a message, not after the
                // answer as a whole.
                if (staticProtocol.IsReceiveTimeout())
                {
                    returnCode = MCNetClientStatus.NO_RECEIVE;
                    break;
                }

                switch (state)
                {
                    case 0:
                        if (gateway.ReadCANMessage(receiveMessage))
                        {
                            // The out-of-sequence counter restarts for any message read in this
                            // state, whether it passes the filters or not.
                            counter = 3;

                            if (receiveMessage.Direction != CANDirection.SlaveToMaster)
                                continue;
                            if (receiveMessage.Priority != 3)
                                continue;

                            staticProtocol.ResetReceiveTimeout();
                            state = 1;
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                    case 1:
                        // CopyToBuffer stores the message only when its sequence number is the
                        // expected one, and records the outcome for state 3. A message with no
                        // acknowledge request goes back to state 0 either way.
                        staticProtocol.CopyToBuffer(receiveMessage);
                        if (staticProtocol.IsAcknowledgeRequestMessage(receiveMessage))
                        {
                            state = 2;
                            continue;
                        }
                        else
                        {
                            state = 0;
                            continue;
                        }
                    case 2:
                        // The acknowledge carries receiveSequenceNumber, which CopyToBuffer
                        // advances only on a match, so it names the next number still expected.
                        staticProtocol.CreateAcknowledgeMessage(sendMessage);
                        state = 3;
                        continue;
                    case 3:
                        gateway.WriteCANMessage(sendMessage);

                        // An in-sequence end-of-message record leads to state 4; any other
                        // acknowledged record leads to state 5.
                        if (staticProtocol.IsReceiveSequenceNumberIsOk())
                        {
                            if (staticProtocol.IsEndOfMessage(receiveMessage))
                            {
                                state = 4;
                                continue;
                            }
                            else
                            {
                                state = 5;
                                continue;
                            }
                        }
                        else
                        {
                            // After three out-of-sequence messages the read ends with DISCONNECT.
                            counter--;
                            if (counter == 0)
                            {
                                returnCode = MCNetClientStatus.DISCONNECT;
                                staticProtocol.TimerReceive = startTimer;
                                return returnCode;
                            }
                            else
                            {
                                Thread.Sleep(10);
                                state = 5;
                                continue;
                            }
                        }
                    case 4:
                        // After the final acknowledge, waits one TimerAcknowledge window. If the
                        // last record arrives again, state 3 writes the acknowledge again and
                        // returns here.
                        staticProtocol.ResetAcknowledgeTimeout();
                        while (true)
                        {
                            if (staticProtocol.IsAcknowledgeTimeout())
                            {
                                // Rebuilds receiveData from the stored records; answerLength is
                                // the payload byte count.
                                answerLength = staticProtocol.CopyBufferToData();
                                // An answer whose first three bytes are 1, 2, 1 is not parsed. Its
                                // fourth byte times 1000 becomes the receive timeout, and reading
                                // restarts at state 0 with an empty record stream; a fourth byte
                                // of 5, for example, gives 5000 ms for the next answer.
                                if (receiveData[0] == 1 &&
                                    receiveData[1] == 2 &&
                                    receiveData[2] == 1)
                                {
                                    staticProtocol.TimerReceive = receiveData[3] * 1000;
                                    state = 0;
                                    staticProtocol.SetData(receiveData, 0, receiveDataLength);
                                    staticProtocol.ResetReceiveTimeout();
                                    break;
                                }

                                // This is the only place where the command receives answer data;
                                // on DISCONNECT or NO_RECEIVE, Parse is not called.
                                command.Parse(receiveData, answerLength);

                                staticProtocol.TimerReceive = startTimer;

                                return MCNetClientStatus.OK;
                            }

                            if (gateway.ReadCANMessage(receiveMessage))
                            {
                                if (receiveMessage.Direction != CANDirection.SlaveToMaster)
                                    continue;
                                if (receiveMessage.Priority != 3)
                                    continue;

                                staticProtocol.ResetReceiveTimeout();

                                // register still holds the last stored record, so an identical
                                // message is a repeat of the final record.
                                if (staticProtocol.CompareWithLastMessage(receiveMessage))
                                {
                                    state = 3;
                                    break;
                                }
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        continue;
                    case 5:
                        // After an acknowledge, waits for the next record. Here break leaves the
                        // switch and loops back into state 5, the same as continue. A repeat of
                        // the last stored record is acknowledged again through state 3; anything
                        // else goes to state 1 to be stored.
                        if (gateway.ReadCANMessage(receiveMessage))
                        {
                            if (receiveMessage.Direction != CANDirection.SlaveToMaster)
                                break;
                            if (receiveMessage.Priority != 3)
                                break;

                            staticProtocol.ResetReceiveTimeout();

                            if (staticProtocol.CompareWithLastMessage(receiveMessage))
                            {
                                state = 3;
                                continue;
                            }
                            else
                            {
                                state = 1;
                                continue;
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                }
            }
            // Reached only through the receive-timeout break; restores the saved TimerReceive.
            staticProtocol.TimerReceive = startTimer;

            return returnCode;
        }

        /// <summary>
        /// Bearbeitet das angeforderte Kommando. Nach Abschluss der Bearbeitung steht
        /// der Resultatsstatus in der Property Status bereit.
        /// </summary>
        public void ProcessCommand()
        {
            // ReadData runs only when the whole request was acknowledged, and Status keeps the
            // result of the last step run.
            status = WriteData();
            if (status == MCNetClientStatus.OK)
            {
                status = ReadData();
            }
        }
    }
}
