/*
 * Drives the CAN command, bus-scan and BL32 bootloader code against node objects attached to
 * CANLight, checking both the answers and the state each node records. Each test class clears the
 * bus with CANLight.Detach, attaches its nodes, then opens a PeakCanCard; Dispose closes the card
 * and detaches again, so no node outlives its test. Both classes join the "CAN bus" collection, so
 * their tests run one at a time. The BL32 tests send commands through MCNetProtocolClient and set
 * node flags to inject refusals, lost acknowledges, misnumbered replies and silence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devices;
using PCANLight;
using SyteLix.Collections;
using SyteLix.Communication;
using SyteLix.Communication.CCD;
using SyteLix.Communication.MCNet;
using SyteLix.Communication.MCNet.BL32;
using SyteLix.File.IntelHexFile;
using Xunit;
using static SyteLix.Tests.TestData;

namespace SyteLix.Tests
{
    /// <summary>The tests that share the PCANLight stand-in bus run one after another.</summary>
    [CollectionDefinition("CAN bus", DisableParallelization = true)]
    public class CANBusCollection { }

    [Collection("CAN bus")]
    public class CANCommandTests : IDisposable
    {
        private readonly PeakCanCard card;
        /// <summary>
        /// The node objects are kept so tests can set their failure flags and read what each node
        /// recorded.
        /// </summary>
        private readonly FeederNode feeder;
        private readonly BL32Node bootloader;

        public CANCommandTests()
        {
            // Clears any node an earlier test left attached before this test attaches the feeder
            // at 5 and the bootloader node at 3.
            CANLight.Detach();
            feeder = new FeederNode(5).Attach<FeederNode>();
            bootloader = new BL32Node(3).Attach<BL32Node>();
            card = new PeakCanCard();
        }

        public void Dispose()
        {
            card.Close();
            CANLight.Detach();
        }

        [Fact]
        public void NodeCommandsReachTheNode()
        {
            var command = new CANCommand(card) { CANTargetAddress = 5 };
            Assert.True(command.StartFTBootloader());
            // StartFTBootloader leaves the feeder reporting bootloader 0; StartZentevikBootloader
            // further down expects 4.
            Assert.Equal(0, feeder.Bootloader);

            Assert.True(command.GetCanIdentifier());
            // GetCanIdentifier fills the node type and software version from the node's answer:
            // type 0x16, version 2.4.7.
            Assert.Equal(0x16, command.IdentifierNodeType);
            Assert.Equal(new Version(2, 4, 7, 0), command.IdentifierSoftwareVersion);

            // 16 bytes come back as CCD fragments 2, 1 and 0.
            Assert.True(command.ReceiveIdentifier(1));
            // The same version in text form, zero-padded as V02.04.007 for 2.4.7.
            Assert.Equal("IFS V02.04.007", command.SoftwareIdentifier);

            // A read of 6 bytes at offset 4 leaves the rest of a larger buffer alone.
            var request = new CANMessage { Address = 5, Priority = CANPriority.High, Direction = CANDirection.MasterToSlave, Length = 2 };
            request.Data[0] = 0x32;
            request.Data[1] = 1;
            // A raw request for command 0x32 with the same argument 1 as ReceiveIdentifier is sent
            // on the card first, so the CCDProtocol below only reads the reply.
            card.WriteCANMessage(request);
            byte[] buffer = Enumerable.Repeat((byte)0xEE, 32).ToArray();
            // ReadData returns the count it wrote, 6, and places the bytes at buffer[4] to
            // buffer[9]; the reply starts with the bytes 1 and 0 before the identifier text.
            Assert.Equal(6, new CCDProtocol(card) { CommandNumber = 0x32, TargetAddress = 5, Timeout = 2000 }.ReadData(buffer, 4, 6));
            Assert.Equal(new byte[] { 1, 0, (byte)'I', (byte)'F', (byte)'S', (byte)' ' }, buffer.Skip(4).Take(6));
            // Bytes 10 to 31 must keep their 0xEE fill, which shows the 6-byte limit was kept.
            Assert.All(buffer.Skip(10), b => Assert.Equal(0xEE, b));

            var progress = new List<int>();
            // Progress receives each reported percentage; the list keeps them so the test can look
            // for an intermediate 50 and a final 100.
            command.Progress = progress.Add;
            Assert.True(command.FeederStartBackup());
            Assert.Equal(100, feeder.BackupProgress);
            Assert.Contains(50, progress);
            Assert.True(command.FeederDeleteBackup());
            // Deleting the backup resets the node's backup progress to -1.
            Assert.Equal(-1, feeder.BackupProgress);

            // Cleared so that Last only sees the reports from starting the bootloader.
            progress.Clear();
            Assert.True(command.StartZentevikBootloader());
            Assert.Equal(4, feeder.Bootloader);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void RefusalsFailuresAndSilenceAreReported()
        {
            var command = new CANCommand(card) { CANTargetAddress = 5 };
            // Flags set here stay set, so each later call also faces the earlier failures: the
            // backup and delete calls run with the bootloader still refused.
            feeder.RefuseBootloader = true;
            Assert.False(command.StartZentevikBootloader());
            Assert.False(command.StartFTBootloader());
            Assert.False(command.ReceiveIdentifier(9));

            feeder.BackupFails = true;
            Assert.False(command.FeederStartBackup());

            // With Silent set, the node no longer answers and the call must return false.
            feeder.Silent = true;
            Assert.False(command.FeederDeleteBackup());
        }

        [Fact]
        public void BusScanListsTheNodesWithTypeAndVersion()
        {
            var scanner = new CANBusScanner(card) { ScanTime = 300 };
            scanner.Scan();
            // The addresses are sorted before comparing, because the order in which nodes answer
            // is not part of the check.
            Assert.Equal(new[] { 3, 5 }, scanner.GetCANAddressList().OrderBy(a => a));
            // Names and versions come from each node's answer: BL32 with 1.5.2 at address 3, IFS
            // at address 5.
            Assert.Equal("BL32", scanner.GetMachineName(3));
            Assert.Equal("IFS", scanner.GetSoftwareName(5));
            Assert.Equal(new Version(1, 5, 2, 0), scanner.GetVersion(3));
            Assert.Equal(1, scanner.GetFrequency(5));
            // An address that no node answered from gives null.
            Assert.Null(scanner.GetVersion(7));
        }
    }

    [Collection("CAN bus")]
    public class BL32Tests : IDisposable
    {
        /// <summary>
        /// Temporary folder for the hex files written by Image and by the staging test; it is
        /// removed in Dispose.
        /// </summary>
        private readonly TempDir dir = new TempDir();
        private readonly PeakCanCard card;
        private readonly BL32Node node;
        private readonly MCNetProtocolClient client;

        public BL32Tests()
        {
            CANLight.Detach();
            node = new BL32Node(3).Attach<BL32Node>();
            card = new PeakCanCard();
            client = new MCNetProtocolClient(card) { TargetAddress = 3 };
        }

        public void Dispose()
        {
            card.Close();
            CANLight.Detach();
            dir.Dispose();
        }

        /// <summary>
        /// Runs one command and asserts only that the client status is OK; the command's own Status
        /// can still be an error, which lets tests read refusals such as COMPRESS_NOT_SUPPORT. The
        /// command is returned so its parsed fields can be read inline.
        /// </summary>
        private T Run<T>(T command) where T : IInstructionSet
        {
            client.SetCommand(command);
            client.ProcessCommand();
            Assert.Equal(MCNetClientStatus.OK, client.Status);
            return command;
        }

        [Fact]
        public void BootloaderCommandsAreAnswered()
        {
            Assert.Equal(MCNetClientStatus.OK, client.Connect());
            Assert.Equal("BL32", Run(new RequestHardwareTypeCommand()).HardwareType);
            Assert.Equal(new Version(1, 5, 2), Run(new ProgramVersionCommand { ProgramNumber = 1 }).Version);
            var noVersion = new ProgramVersionCommand();
            // Parses a hand-built 9-byte reply without the client; the test expects
            // INVALID_LENGTH_BYTE instead of a version.
            noVersion.Parse(new byte[] { 0x01, 0x00, 0x01, 0x03, 0x40, (byte)'B', (byte)'L', (byte)'3', (byte)'2' }, 9);
            Assert.Equal(MCNetCommandStatus.INVALID_LENGTH_BYTE, noVersion.Status);
            var cpu = Run(new CPUTypeCommand());
            Assert.Equal("LPC2378", cpu.CPUName);
            Assert.Equal(0x1700FF35u, cpu.CPUID);
            Assert.Equal(12000, cpu.XTALFrequency);
            Assert.Equal(MCNetCommandStatus.OK, Run(new MemoryTypeExternCommand()).Status);
            Assert.Equal(MCNetCommandStatus.OK, Run(new SetMailboxCommand { Receiver = 2, Message = 0x1A5C }).Status);
            // The node records the mailbox message it received.
            Assert.Equal(0x1A5C, node.MailboxMessage);

            var utility = new BLUtility(client);
            Assert.True(utility.GetFlashMemory());
            // The node reports two flash areas, at 0 and at 0x8000, and the second one is 0x8000
            // bytes long.
            Assert.Equal(new uint[] { 0, 0x8000 }, utility.FlashMemory.Select(a => a.StartAddress));
            Assert.Equal(0x8000u, utility.FlashMemory[1].Size);
            Assert.True(utility.GetRAMMemory());
            Assert.Equal(0x40000000u, utility.FreeRAMBlockAddress);
            Assert.Equal(0x2000u, utility.FreeRAMBlockSize);

            // A download of 600 bytes into RAM, in two blocks, then programmed into flash.
            byte[] data = Pattern(600, 4);
            // Data is first loaded into the free RAM block at 0x40000000; the node answers with a
            // block size of 0x200 (512).
            var request = Run(new RequestDownloadCommand { Address = 0x40000000, Length = 600 });
            Assert.Equal(0x200, request.BlockSize);
            var block = new TransferDataCommand { Type = TransferDataCommand.TransferDataType.SEND };
            for (uint b = 0; b < 2; b++)
            {
                block.BlockNumber = b;
                // Block 0 carries bytes 0 to 504, and block 1 carries the last 95 bytes from
                // offset 505: 505 + 95 = 600. The reply to each block echoes its block number.
                block.SetData(data, (int)b * 505, b == 0 ? 505 : 95);
                Assert.Equal(b, Run(block).BlockNumber);
            }
            // Reflected CRC-32 with polynomial 04C11DB7, start FFFFFFFF and no final XOR; the exit
            // reply and the later CRC command over the flash must both match it over the 600
            // bytes.
            var crc = new SyteLix.Math.CRCChecksum { CRCMethod = SyteLix.Math.CRCChecksum.Method.TABLE_FAST, Order = 32, Polynom = 0x04C11DB7, InitValue = 0xFFFFFFFF, Direct = true, RefIn = true, RefOut = true, XORValue = 0 };
            Assert.Equal(crc.ComputeChecksum(data, 0, 600), Run(new TransferExitCommand()).Checksum);

            // Protection is lifted and the area at 0x8000 is erased before programming; the blank
            // checks before and after programming show that the program step wrote to flash.
            Assert.Equal(MCNetCommandStatus.OK, Run(new WriteProtectCommand { Address = 0x8000, Length = 0x8000, WriteProtect = 0 }).Status);
            Assert.Equal(MCNetCommandStatus.OK, Run(new EraseCommand { Address = 0x8000, Length = 0x8000 }).Status);
            Assert.True(Run(new BlankCheckCommand { Address = 0x8000, Length = 600 }).IsFlashSectorEmpty);
            // Copies the 600 bytes from RAM at 0x40000000 to flash at 0x8000.
            Assert.Equal(MCNetCommandStatus.OK, Run(new ProgramCommand { TargetAddress = 0x8000, SourceAddress = 0x40000000, Length = 600 }).Status);
            Assert.False(Run(new BlankCheckCommand { Address = 0x8000, Length = 600 }).IsFlashSectorEmpty);
            Assert.Equal(crc.ComputeChecksum(data, 0, 600), Run(new CRCCommand { Address = 0x8000, Length = 600 }).Checksum);

            Assert.Equal(MCNetCommandStatus.OK, Run(new RequestUploadCommand { Address = 0x8000, Length = 600 }).Status);
            byte[] back = new byte[4096];
            var upload = new TransferDataCommand { Type = TransferDataCommand.TransferDataType.RECEIVE, BlockNumber = 0 };
            upload.SetData(back, 0, back.Length);
            // Asked for up to 4096 bytes, the first upload block answers with 504 data bytes plus
            // 8 other bytes, 512 in all.
            Assert.Equal(8 + 504, Run(upload).AnswerLength);
            Assert.Equal(data.Take(504), back.Take(504));

            Assert.Equal(MCNetCommandStatus.OK, Run(new GoCommand { Address = 0x8000 }).Status);
            // The node records the address it was told to jump to, and the reset below raises its
            // reset count to 1.
            Assert.Equal(0x8000u, node.GoAddress);
            Assert.Equal(MCNetCommandStatus.OK, Run(new HardwareResetCommand()).Status);
            Assert.Equal(1, node.Resets);
        }

        [Fact]
        public void ErrorRepliesLostAcknowledgesAndSilenceAreHandled()
        {
            Assert.Equal(MCNetClientStatus.OK, client.Connect());
            BinMemoryFile image = Image();
            // The client status stays OK while the command reports COMPRESS_NOT_SUPPORT, because
            // this node has not had SupportsCompression set.
            Assert.Equal(MCNetCommandStatus.COMPRESS_NOT_SUPPORT, Run(new RequestDownloadCommand { Address = 0x40000000, Length = 600, Compress = true }).Status);
            // Clearing one byte inside 0x8000 to 0x8003 makes that range not blank, so a 4-byte
            // program there is refused.
            node.Memory[0x8002] = 0x00;
            Assert.Equal(MCNetCommandStatus.FLASH_MEMORY_NOT_ERASED, Run(new ProgramCommand { TargetAddress = 0x8000, SourceAddress = 0x40000000, Length = 4 }).Status);
            Assert.Equal(MCNetCommandStatus.INVALID_PROGRAM_NUMBER, Run(new ProgramVersionCommand { ProgramNumber = 9 }).Status);

            // A node that keeps refusing to erase ends a flash with Failed.
            node.RefuseErase = true;
            Assert.Equal(FlashResult.Failed, new BLTransferFile(client) { File = image, FreeRAMBlockAddress = 0x40000000, FreeRAMBlockSize = 0x1200 }.Flash());
            node.RefuseErase = false;

            // The acknowledge of message 31 of this 512-byte request is lost; the client sends it again.
            Run(new RequestDownloadCommand { Address = 0x40000000, Length = 505 });
            // One acknowledge is dropped; the counter falling back to 0 shows that the drop
            // happened, and the block still ends OK.
            node.DropAcknowledges = 1;
            var block = new TransferDataCommand { Type = TransferDataCommand.TransferDataType.SEND };
            block.SetData(Pattern(505, 1), 0, 505);
            Assert.Equal(MCNetCommandStatus.OK, Run(block).Status);
            Assert.Equal(0, node.DropAcknowledges);
            Assert.Equal(MCNetCommandStatus.OK, Run(new TransferExitCommand()).Status);
            // RAM holds exactly the 505 bytes, so the resend neither duplicated nor shifted any
            // data.
            Assert.Equal(Pattern(505, 1), Enumerable.Range(0, 505).Select(i => node[0x40000000u + (uint)i]));

            // Three messages of one reply come with sequence numbers the client does not expect.
            node.MisnumberReplies = 1;
            // A shorter receive timer keeps the wait brief. ProcessCommand is called directly here
            // because Run would assert an OK status.
            client.TimerReceive = 300;
            client.SetCommand(new CPUTypeCommand());
            client.ProcessCommand();
            Assert.Equal(MCNetClientStatus.DISCONNECT, client.Status);

            node.Silent = true;
            Assert.Equal(MCNetClientStatus.TIMEOUT, client.Connect());
        }

        private BinMemoryFile Image()
        {
            // Two sections, 5000 bytes at 0x100 and 700 bytes at 0x8000, fall one in each flash
            // area the node reports; they are written to a hex file and read back.
            BinMemoryFile image = ReadHex(WriteHex(dir.File("bl.hex"), Tuple.Create(0x0100u, Pattern(5000, 7)), Tuple.Create(0x8000u, Pattern(700, 8))));
            var utility = new BLUtility(client);
            Assert.True(utility.GetFlashMemory());
            // Partition splits the image along those flash areas and must succeed before
            // BLTransferFile uses the image.
            Assert.True(image.Partition(utility.FlashMemory, false));
            return image;
        }

        [Fact]
        public void ImageIsFlashedVerifiedAndReadBack()
        {
            Assert.Equal(MCNetClientStatus.OK, client.Connect());
            BinMemoryFile image = Image();
            // Compression is on, one download will be spoiled and flash area 1 is protected; Flash
            // must still end Programmed, using up the spoiled download and lifting the protection.
            node.SupportsCompression = true;
            node.SpoilDownloads = 1;
            node.Protected.Add(1);
            var transfer = new BLTransferFile(client) { File = image, FreeRAMBlockAddress = 0x40000000, FreeRAMBlockSize = 0x1200, Compress = true };

            Assert.Equal(FlashResult.Programmed, transfer.Flash());
            // No single download was larger than the 0x1200-byte RAM block given to the transfer.
            Assert.Equal(0x1200, node.LargestDownload);
            Assert.Equal(0, node.SpoilDownloads);
            Assert.Empty(node.Protected);
            // Every section of the image must be in the node's memory byte for byte.
            foreach (MemoryDataArea area in image.ToList())
            {
                Assert.Equal(Bytes(area), Enumerable.Range(0, (int)area.Size).Select(i => node[area.StartAddress + (uint)i]));
            }
            Assert.Equal(new[] { true, true }, transfer.CheckMemorySections());
            // A second Flash of the same image returns Verified instead of Programmed, because the
            // sections already match.
            Assert.Equal(FlashResult.Verified, transfer.Flash());

            var readBack = new BLTransferFile(client) { File = new BinMemoryFile(), FreeRAMBlockAddress = 0x40000000, FreeRAMBlockSize = 0x2000 };
            Assert.True(readBack.ReadMemory(0x0100, 5000));
            Assert.Equal(Pattern(5000, 7), Bytes(readBack.File.ToList()[0]));
            // Three refused transfers make ReadMemory fail; ReadWriteBinData is then expected to
            // succeed.
            node.RefuseTransfers = 3;
            Assert.False(readBack.ReadMemory(0x0100, 5000));
            Assert.True(readBack.ReadWriteBinData());
        }

        [Fact]
        public void ImageIsStagedInRAMSectionAfterSection()
        {
            Assert.Equal(MCNetClientStatus.OK, client.Connect());
            BinMemoryFile image = ReadHex(WriteHex(dir.File("ram.hex"), Tuple.Create(0x0u, Pattern(700, 1)), Tuple.Create(0x9000u, Pattern(300, 2))));
            node.RAM = new MemoryArea(1, 0x40000000, 0x4000);
            // The 0x4000-byte RAM holds both sections, and WriteFileToRAM packs them back to back
            // from 0x40000000, 700 bytes then 300 bytes, whatever their flash addresses of 0 and
            // 0x9000.
            var transfer = new BLTransferFile(client) { File = image, FreeRAMBlockAddress = 0x40000000, FreeRAMBlockSize = 0x4000 };
            Assert.True(transfer.WriteFileToRAM());
            Assert.Equal(Pattern(700, 1).Concat(Pattern(300, 2)), Enumerable.Range(0, 1000).Select(i => node[0x40000000u + (uint)i]));

            // A refused first section is not hidden by a later one that is written.
            node.RefuseTransfers = 1;
            Assert.False(transfer.WriteFileToRAM());
        }
    }
}
