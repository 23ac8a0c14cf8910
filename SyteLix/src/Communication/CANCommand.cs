/*
 * Drives the device at CANTargetAddress through an IGateway with single CAN messages: it starts
 * either of two bootloaders, reads the node type and version, reads a software identifier string,
 * and starts or deletes a feeder backup. Most methods write one request and then poll
 * ReadCANMessage against an Environment.TickCount deadline, sleeping 10 ms when nothing arrives
 * and ignoring messages that do not match the expected address and command byte. Long waits report
 * percent progress through Progress. CANTargetAddress must be set before any method other than
 * RequestAllCanIdentifiers.
 */
using System;
using System.Text;
using System.Threading;
using NLog;
using SyteLix.Communication.CCD;

namespace SyteLix.Communication
{
    public class CANCommand
    {
        IGateway gateway;
        string identifier;

        /// <summary>
        /// Optional percent callback used by the backup loop and the bootloader wait; when null, no
        /// progress is reported.
        /// </summary>
        public Action<int> Progress;

        public CANCommand(IGateway gateway)
        {
            this.gateway = gateway;

        }

        public int CANTargetAddress { get; set; }
        public string SoftwareIdentifier { get { return identifier; } }
        public Version IdentifierSoftwareVersion { get; set; }
        public int IdentifierNodeType { get; set; }

        public bool StartFTBootloader()
        {
            CANMessage sendMsg = new CANMessage();
            CANMessage recvMsg = new CANMessage();

            // >>> CCD message 16 00 00
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x16;
            sendMsg.Data[1] = 0x00;
            sendMsg.Data[2] = 0x00;
            sendMsg.Length = 2;

            gateway.WriteCANMessage(sendMsg);

            // ReadData
            int startTick = Environment.TickCount;
            // The subtraction stays correct when TickCount wraps around, because int arithmetic is
            // unchecked by default.
            while ((Environment.TickCount - startTick) < 2000)
            {
                if (gateway.ReadCANMessage(recvMsg))
                {
                    if (recvMsg.Address == CANTargetAddress)
                    {
                        if (recvMsg.Data[0] == 0x16)
                        {
                            // Status byte 0 means the bootloader started; any other value ends the
                            // wait early with false.
                            if (recvMsg.Data[1] == 0)
                                return true;
                            else
                                break;
                        }
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            return false;
        }

        public bool StartZentevikBootloader()
        {
            CANMessage sendMsg = new CANMessage();
            CANMessage recvMsg = new CANMessage();

            // >>> CCD message 16 04 00
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x16;
            sendMsg.Data[1] = 0x04;
            sendMsg.Data[2] = 0x00;
            sendMsg.Length = 3;

            gateway.WriteCANMessage(sendMsg);

            // ReadData
            int startTick = Environment.TickCount;
            while ((Environment.TickCount - startTick) < 2000)
            {
                if (gateway.ReadCANMessage(recvMsg))
                {
                    if (recvMsg.Address == CANTargetAddress)
                    {
                        if (recvMsg.Data[0] == 0x16)
                        {
                            if (recvMsg.Data[1] == 0)
                            {
                                // After the acknowledge, waits another five seconds with progress
                                // reporting before returning.
                                Sleep(5000);
                                return true;
                            }
                            else
                                break;
                        }
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            return false;
        }

        /// <summary>
        /// Waits up to 60 s for a low-priority, slave-to-master reply from the target whose first
        /// byte is 0x01. Byte 1 gives the node type, and bytes 3, 4 and 6 give major, minor and
        /// build; for example, 03 and 02 at bytes 3 and 4 with 05 at byte 6 give 3.2.5.0.
        /// </summary>
        public bool GetCanIdentifier()
        {
            CANMessage sendMsg = new CANMessage();
            CANMessage recvMsg = new CANMessage();

            // >>> CANOpen message 01
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x01;
            sendMsg.Length = 1;

            // Clears pending input first, so an older reply is not taken as the answer.
            gateway.DiscardInBuffer();
            gateway.WriteCANMessage(sendMsg);

            // ReadData
            int startTick = Environment.TickCount;
            while ((Environment.TickCount - startTick) < 60000)
            {
                if (gateway.ReadCANMessage(recvMsg))
                {
                    if ((recvMsg.Priority == CANPriority.Low) && 
                        (recvMsg.Address == CANTargetAddress) && 
                        (recvMsg.Data[0] == 0x01) && 
                        (recvMsg.Direction == CANDirection.SlaveToMaster))
                    {
                        IdentifierNodeType = recvMsg.Data[1];

                        byte major = recvMsg.Data[3];
                        byte minor = recvMsg.Data[4];

                        int build = 0;
                        if (recvMsg.Data[6] != 0x00)
                            build = (recvMsg.Data[6]);

                        IdentifierSoftwareVersion = new Version(major, minor, build, 0);

                        return true;
                    }

                    Thread.Sleep(10);
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the identifier request to every address from 1 to 254, 10 ms apart (about 2.5 s in
        /// total), and reads no answers.
        /// </summary>
        public void RequestAllCanIdentifiers()
        {
            CANMessage sendMsg = new CANMessage();

            // >>> CANOpen message 01
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x01;
            sendMsg.Length = 1;

            for (int adr = 1; adr < 0xff; ++adr)
            {
                sendMsg.Address = adr;

                gateway.WriteCANMessage(sendMsg);

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Sends 0x32 followed by the software number and reads the answer through CCDProtocol with
        /// a 2 s timeout. The first two received bytes are skipped and the rest is decoded as
        /// ASCII. A two-byte answer gives an empty identifier but still returns true, and on
        /// failure the identifier stays empty.
        /// </summary>
        public bool ReceiveIdentifier(int softwareID)
        {

            CANMessage sendMsg = new CANMessage();
            CCDProtocol reader = new CCDProtocol(gateway) { CommandNumber = 0x32, TargetAddress = CANTargetAddress, Timeout = 2000 };

            // >>> CCD message 32 xx
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x32;
            sendMsg.Data[1] = (byte)softwareID;
            sendMsg.Length = 2;

            identifier = String.Empty;

            byte[] receiveData = new byte[100];
            gateway.WriteCANMessage(sendMsg);

            int readLength = reader.ReadData(receiveData, 0, 100);
            if (readLength >= 2)
            {
                identifier = Encoding.ASCII.GetString(receiveData, 2, readLength - 2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts the backup and then polls for up to 120 s. Each matching reply carries progress
        /// in byte 1: 0xFF means failure, 100 or more means completion, and any other value is
        /// forwarded to Progress.
        /// </summary>
        public bool FeederStartBackup()
        {
            CANMessage sendMsg = new CANMessage();
            CANMessage recvMsg = new CANMessage();

            // >>> CCD message 33 00
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x33;
            sendMsg.Data[1] = 0x00;
            sendMsg.Length = 2;

            gateway.WriteCANMessage(sendMsg);

            // ReadData
            int startTick = Environment.TickCount;
            int resendTick = Environment.TickCount; 
            while ((Environment.TickCount - startTick) < 120000)
            {
                if (gateway.ReadCANMessage(recvMsg))
                {
                    if (recvMsg.Address == CANTargetAddress && 
                        recvMsg.Data[0] == 0x33 && 
                        recvMsg.Direction == CANDirection.SlaveToMaster)
                    {
                        if (recvMsg.Data[1] == 0xff)
                        {
                            return false;
                        }
                        else if (recvMsg.Data[1] >= 100)
                        {
                            return true;
                        }
                        else
                        {
                            SetProgress(recvMsg.Data[1]);
                        }
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }

                // After more than a second since the last request, asks again with sub-command 01
                // (progress query); Data then stays 33 01 for every later resend.
                if ((Environment.TickCount - resendTick) > 1000)
                {
                    sendMsg.Data[0] = 0x33;
                    sendMsg.Data[1] = 0x01;

                    gateway.WriteCANMessage(sendMsg);

                    resendTick = Environment.TickCount;
                }
            }

            return false;
        }

        /// <summary>
        /// Any matching 0x33 reply within 5 s counts as success; its content is not checked.
        /// </summary>
        public bool FeederDeleteBackup()
        {
            CANMessage sendMsg = new CANMessage();
            CANMessage recvMsg = new CANMessage();

            // >>> CCD message 33 02
            sendMsg.Direction = CANDirection.MasterToSlave;
            sendMsg.Address = CANTargetAddress;
            sendMsg.Priority = CANPriority.High;

            sendMsg.Data[0] = 0x33;
            sendMsg.Data[1] = 0x02;
            sendMsg.Length = 2;

            gateway.WriteCANMessage(sendMsg);

            // ReadData
            int startTick = Environment.TickCount;
            while ((Environment.TickCount - startTick) < 5000)
            {
                if (gateway.ReadCANMessage(recvMsg))
                {
                    if (recvMsg.Address == CANTargetAddress && 
                        recvMsg.Data[0] == 0x33 && 
                        recvMsg.Direction == CANDirection.SlaveToMaster)
                    {
                        return true;
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            return false;
        }

        

        private void SetProgress(int value)
        {
            if (Progress != null)
                Progress(value);
        }

        /// <summary>
        /// Blocks for value milliseconds and raises progress once a second; for example, 5000 ms
        /// adds 20 per step. The value is not capped inside the loop, and 100 is sent at the end.
        /// </summary>
        private void Sleep(int value)
        {
            SetProgress(0);

            int startTick = Environment.TickCount;
            double stepsUp = 0.0;
            double seconds = value / 1000.0;
            double stepUp = 100.0 / seconds;
            while ((Environment.TickCount - startTick) < value)
            {
                stepsUp += stepUp;

                SetProgress((int)stepsUp);

                Thread.Sleep(1000);
            }

            SetProgress(100);
        }

    }
}
