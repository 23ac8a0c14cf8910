/*
 * Runs the BTwo and Zentevik serial protocol clients against the BTwoDevice and ZentevikDevice
 * objects, and checks two things: the answers the clients parse into each command, and the state
 * the devices record in properties such as Memory, BaudrateIndex and GoAddress. Each test class
 * gets a fresh device, client and TempDir. Firmware images are written as Intel HEX into the temp
 * folder and read back into a BinMemoryFile through TestData, then sent by BTwoTransferFile or
 * ZentevikTransferFile. BTwo flashing first needs the bootloader entered with FlashUpdateCommand
 * followed by SynchronizeCommand. Zentevik tests synchronize first, and erasing needs an unlock
 * and a prepared sector in that order.
 */
using System;
using System.IO;
using System.Linq;
using Devices;
using SyteLix.Collections;
using SyteLix.Communication.BTwo;
using SyteLix.Communication.Zentevik;
using SyteLix.File.IntelHexFile;
using SyteLix.File.MemoryTable;
using Xunit;
using static SyteLix.Tests.TestData;

namespace SyteLix.Tests
{
    public class BTwoTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder for HEX files, deleted in Dispose.
        /// </summary>
        private readonly TempDir dir = new TempDir();
        private readonly BTwoDevice device = new BTwoDevice();
        private readonly BTwoClient client;

        public BTwoTests()
        {
            // A short timeout keeps the silent-device case quick.
            client = new BTwoClient(device) { Timeout = 300 };
        }

        public void Dispose()
        {
            dir.Dispose();
        }

        /// <summary>
        /// Checks only the client-level status (the exchange completed) and hands back the same
        /// command, so callers can assert the command-level Status; for example a
        /// NEGATIVE_ACKNOWLEDGE answer still passes here.
        /// </summary>
        private T Run<T>(T command) where T : ISerialCommand
        {
            client.ProcessCommand(command);
            Assert.Equal(BTwoClientStatus.SUCCESS, client.Status);
            return command;
        }

        [Fact]
        public void DeviceCommandsAreAnswered()
        {
            Assert.Equal(BTwoCommandStatus.SUCCESS, Run(new InterfaceCommand()).Status);
            Assert.Equal("V1.23", Run(new SoftwareVersionCommand()).SoftwareVersion);
            Assert.Equal(new Version(2, 15, 3, 0), Run(new AllSoftwareVersionCommand(1)).SoftwareVersion);
            Assert.Equal(new Version(1, 2, 0, 0), Run(new AllSoftwareVersionCommand(2)).SoftwareVersion);
            Assert.Equal(device.MachineCode, Run(new MachineCodeCommand()).MachineCode);
            Assert.Equal(BTwoCommandStatus.SUCCESS, Run(new BaudrateCommand { Baudrate = 115200 }).Status);
            // The device stores the baud rate as an index; 115200 must map to index 4.
            Assert.Equal(4, device.BaudrateIndex);
            Assert.Equal(128, Run(new ReceiveBufferSizeCommand()).BufferSize);
            Assert.Equal(BTwoCommandStatus.SUCCESS, Run(new SetMailboxCommand { Receiver = 3, Message = 0x0A5C }).Status);
            Assert.Equal(0x0A5C, device.MailboxMessage);

            // The set/get pair round-trips one calibration quantity through the device, so the
            // value read back equals the value written.
            var set = Run(new MilchMobilSetParametersCommand { Parameter = MilchMobilParametersCommandBase.MilchMobilParameter.CalibrationValue, Quantity = 0x0B120B0B });
            Assert.Equal(BTwoCommandStatus.POSITIVE_ACKNOWLEDGE, set.Status);
            var get = Run(new MilchMobilGetParametersCommand { Parameter = MilchMobilParametersCommandBase.MilchMobilParameter.CalibrationValue });
            Assert.Equal(0x0B120B0B, get.Quantity);
            // A frame without data bytes has no escapes to remove.
            Assert.Equal("", BTwoProtocol.Remove0BDuplications(""));

            // Start a backup, poll its progress twice (25, then 50), then delete; after the delete
            // the device reports progress -1.
            Assert.Equal(BTwoCommandStatus.POSITIVE_ACKNOWLEDGE, Run(new FeederDatabaseCommand { DatabaseTask = FeederDatabaseCommand.Task.StartBackup }).Status);
            Assert.Equal(25, Run(new FeederDatabaseCommand { DatabaseTask = FeederDatabaseCommand.Task.ReceiveProgress }).Progress);
            Assert.Equal(50, Run(new FeederDatabaseCommand { DatabaseTask = FeederDatabaseCommand.Task.ReceiveProgress }).Progress);
            Assert.Equal(BTwoCommandStatus.POSITIVE_ACKNOWLEDGE, Run(new FeederDatabaseCommand { DatabaseTask = FeederDatabaseCommand.Task.Delete }).Status);
            Assert.Equal(-1, device.BackupProgress);

            Assert.Equal(BTwoCommandStatus.POSITIVE_ACKNOWLEDGE, Run(new DataTransferEndCommmand()).Status);
            Assert.True(device.TransferEnded);
        }

        [Fact]
        public void RefusedUnknownAndUnansweredCommandsAreReported()
        {
            // Component 9 is refused: the client completes the exchange but the command reports
            // NEGATIVE_ACKNOWLEDGE.
            Assert.Equal(BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE, Run(new AllSoftwareVersionCommand(9)).Status);
            // Marking command code 0x19 unsupported makes the next SetMailboxCommand come back as
            // UNKNOWN_COMMAND.
            device.Unsupported.Add(0x19);
            Assert.Equal(BTwoCommandStatus.UNKNOWN_COMMAND, Run(new SetMailboxCommand { Receiver = 1, Message = 1 }).Status);

            device.Silent = true;
            var silent = new InterfaceCommand();
            // Processed without Run because the client status is TIMEOUT here; the command keeps
            // its initial NONE status.
            client.ProcessCommand(silent);
            Assert.Equal(BTwoClientStatus.TIMEOUT, client.Status);
            Assert.Equal(BTwoCommandStatus.NONE, silent.Status);
        }

        private BinMemoryFile Image()
        {
            // Two areas, 200 bytes at 0x1000 and 37 bytes at 0x2000, 237 bytes in all.
            return ReadHex(WriteHex(dir.File("fw.hex"), Tuple.Create(0x1000u, Pattern(200, 1)), Tuple.Create(0x2000u, Pattern(37, 2))));
        }

        private void EnterBootloader()
        {
            Assert.Equal(BTwoCommandStatus.SUCCESS, Run(new FlashUpdateCommand { Bootloader = FlashUpdateCommand.BootloaderType.SYTELIX }).Status);
            // Only the command status is asserted for the synchronize step, not the client status;
            // the device must then hold block size 16.
            var sync = new SynchronizeCommand { BlockSize = 16 };
            client.ProcessCommand(sync);
            Assert.Equal(BTwoCommandStatus.SUCCESS, sync.Status);
            Assert.Equal(16, device.BlockSize);
        }

        [Fact]
        public void FirmwareIsFlashedAndTheResultReported()
        {
            BinMemoryFile image = Image();
            EnterBootloader();
            // The device rejects one block, so Flash must recover from it; RejectBlocks back at 0
            // shows the rejection was consumed.
            device.RejectBlocks = 1;

            var transfer = new BTwoTransferFile(client) { File = image, BlockSize = 16 };
            int progress = -1;
            transfer.ProgressTransferFile = p => progress = p;
            Assert.True(transfer.Flash());
            // The progress callback keeps only the last value it was given, which must be 100.
            Assert.Equal(100, progress);
            Assert.Equal(0, device.RejectBlocks);

            var end = new FlashEndCommand();
            client.ProcessCommand(end);
            Assert.Equal(BTwoCommandStatus.SUCCESS, end.Status);
            Assert.Equal(BTwoCommandStatus.FLASH_SUCCESS, Run(new FlashResultCommmand()).Status);

            foreach (MemoryDataArea area in image.ToList())
            {
                // Each area is compared against device memory at its own start address, so the
                // areas keep their HEX addresses.
                byte[] flashed = Enumerable.Range(0, (int)area.Size).Select(i => device.Memory[area.StartAddress + (uint)i]).ToArray();
                Assert.Equal(Bytes(area), flashed);
            }
            // 200 + 37 = 237, so nothing outside the two areas was written.
            Assert.Equal(237, device.Memory.Count);
        }

        [Fact]
        public void ImageIsWrittenToOneAddressAndRefusalsStopTheTransfer()
        {
            BinMemoryFile image = Image();
            var transfer = new BTwoTransferFile(client) { File = image, BlockSize = 16 };
            // Without the bootloader the write fails and the refusal is kept in transfer.Status.
            Assert.False(transfer.WriteFileToMemory(0x8000));
            Assert.Equal(BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE, transfer.Status);

            EnterBootloader();
            Assert.True(transfer.WriteFileToMemory(0x8000));
            // The areas are written one after the other from 0x8000, in image order, ignoring
            // their own addresses.
            Assert.Equal(Bytes(image.ToList()[0]).Concat(Bytes(image.ToList()[1])), device.Memory.Values);
            Assert.Equal(0x8000u, device.Memory.Keys.First());
        }
    }

    public class ZentevikTests : IDisposable
    {
        /// <summary>
        /// The device reports this ID, and the same value selects the controller and sector rows in
        /// the sector table.
        /// </summary>
        private const uint PartID = 0x0402FF25;
        /// <summary>
        /// RAM address used as the staging buffer for data sent before a copy to flash.
        /// </summary>
        private const uint RAM = 0x40000200;
        private readonly TempDir dir = new TempDir();
        /// <summary>
        /// Three sectors of 0x1000 bytes at 0x0000, 0x1000 and 0x2000; sector 3 does not exist,
        /// which the INVALID_SECTOR case relies on.
        /// </summary>
        private readonly ZentevikDevice device = new ZentevikDevice(PartID,
            Tuple.Create(0x0000u, 0x1000u), Tuple.Create(0x1000u, 0x1000u), Tuple.Create(0x2000u, 0x1000u));
        private readonly ZentevikProtocolClient client;

        public ZentevikTests()
        {
            client = new ZentevikProtocolClient(device);
        }

        public void Dispose()
        {
            dir.Dispose();
        }

        /// <summary>
        /// Reads the public ReturnCode property by reflection after processing, so any command type
        /// with that property works; a type without it fails with a NullReferenceException.
        /// </summary>
        private ISPReturnCode Code(IZentevikCommand command)
        {
            client.ProcessCommand(command);
            return (ISPReturnCode)command.GetType().GetProperty("ReturnCode").GetValue(command);
        }

        private void Synchronize()
        {
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new SynchronCommand()));
        }

        [Fact]
        public void ISPCommandsAreAnswered()
        {
            Synchronize();
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new SynchronCommand()));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new EchoCommand { Echo = false }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new UnlockCommand()));

            var part = new ReadPartIDCommand();
            client.ProcessCommand(part);
            Assert.Equal(PartID, part.PartIDNumber);
            var boot = new ReadBootCodeVersionCommand();
            client.ProcessCommand(boot);
            Assert.Equal(new Version(2, 12, 0, 0), boot.BootCodeVersionNumber);
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new SetBaudrateCommand { Baudrate = 115200, StopBit = 1 }));
            Assert.Equal(115200, device.BaudRateSet);
            Assert.Equal(ISPReturnCode.INVALID_BAUD_RATE, Code(new SetBaudrateCommand { Baudrate = 1234, StopBit = 1 }));

            // 900 bytes are exactly 20 UU lines: one check line, accepted once.
            byte[] data = Pattern(900, 3).Concat(Enumerable.Repeat((byte)0xFF, 124)).ToArray();
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new WriteRAMCommand { Address = RAM, Size = 900 }));
            var send = new SendDataCommand { Address = RAM };
            send.SetDataBlock(data, 0, 900);
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(send));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new EchoCommand { Echo = false }));

            // Erase and copy each get their own PrepareSectorCommand on sector 1 just before them.
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new PrepareSectorCommand { StartSector = 1, EndSector = 1 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new EraseSectorCommand { StartSector = 1, EndSector = 1 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new BlankCheckCommand { StartSector = 1, EndSector = 1 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new PrepareSectorCommand { StartSector = 1, EndSector = 1 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new CopyRAMToFlashCommand { FlashAddress = 0x1000, RAMAddress = RAM, Length = 1024 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new CompareCommand { SourceAddress = RAM, TargetAddress = 0x1000, Count = 1024 }));

            // ReadMemoryCommand announces the read and ReceiveDataCommand fills the buffer; the
            // result must equal the RAM data copied to flash.
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new ReadMemoryCommand { Address = 0x1000, Length = 1024 }));
            byte[] back = new byte[1024];
            var receive = new ReceiveDataCommand { Address = 0x1000 };
            receive.SetDataBlock(back, 0, 1024);
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(receive));
            Assert.Equal(data, back);

            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new GoCommand { StartAddress = 0x1000, Modus = GoCommand.Mode.THUMB_MODE }));
            Assert.Equal(0x1000u, device.GoAddress);
        }

        [Fact]
        public void ISPErrorCodesAreReported()
        {
            Synchronize();
            // Erasing fails as CMD_LOCKED before the unlock and as not-prepared after it, which
            // shows the order unlock, prepare, erase.
            Assert.Equal(ISPReturnCode.CMD_LOCKED, Code(new EraseSectorCommand { StartSector = 0, EndSector = 0 }));
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new UnlockCommand()));
            Assert.Equal(ISPReturnCode.SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION, Code(new EraseSectorCommand { StartSector = 0, EndSector = 0 }));
            Assert.Equal(ISPReturnCode.INVALID_SECTOR, Code(new PrepareSectorCommand { StartSector = 2, EndSector = 3 }));

            // One non-blank byte at offset 0x10 of sector 2; the reported value is the 32-bit word
            // there, with 0x5A in the low byte and 0xFF in the other three.
            device.Memory[0x2010] = 0x5A;
            var blank = new BlankCheckCommand { StartSector = 2, EndSector = 2 };
            Assert.Equal(ISPReturnCode.SECTOR_NOT_BLANK, Code(blank));
            Assert.Equal(0x10u, blank.Offset);
            Assert.Equal(0xFFFFFF5Au, blank.Value);

            // Sectors 2 and 0 are identical except for the byte at 0x2010, so the first mismatch
            // is at offset 0x10.
            var compare = new CompareCommand { SourceAddress = 0x2000, TargetAddress = 0x0000, Count = 64 };
            Assert.Equal(ISPReturnCode.COMPARE_ERROR, Code(compare));
            Assert.Equal(0x10, compare.OffsetOfMismatch);

            // With echo on, the echoed command line is no return code.
            Assert.Equal(ISPReturnCode.CMD_SUCCESS, Code(new EchoCommand { Echo = true }));
            Assert.Equal(ISPReturnCode.UNKNOWN_ERROR, Code(new ReadMemoryCommand { Address = 0x1000, Length = 4 }));
        }

        private MemorySectionFile SectorTable()
        {
            return new MemorySectionFile(new FileInfo(WriteSectorTable(dir.File("Memory.xml"))));
        }

        [Fact]
        public void FirmwareIsFlashedSectorBySectorAndReadBack()
        {
            // A non-0xFF byte in sector 2 before flashing; 0xFF right after the image shows the
            // whole sector was erased.
            device.Memory[0x2000] = 0x00;
            // The low image is 0x1100 bytes, filling sector 0 and the first 0x100 bytes of sector
            // 1; the high image lies in sector 2.
            byte[] low = Pattern(0x1100, 5), high = Pattern(100, 6);
            BinMemoryFile image = ReadHex(WriteHex(dir.File("fw.hex"), Tuple.Create(0x0000u, low), Tuple.Create(0x2000u, high)));
            MemorySectionFile table = SectorTable();
            // Splits the image along the sector table rows selected by PartID.
            Assert.True(image.Partition(table.GetMemorySectorTable(PartID), false));

            MemorySectionItem controller = table.GetMicrocontroller(PartID);
            Synchronize();
            // Free RAM start and size come from the sector table entry for this part ID.
            var transfer = new ZentevikTransferFile(client) { File = image, FreeRAMBlockAddress = controller.FreeRAM.StartAddress, FreeRAMBlockSize = controller.FreeRAM.Size };
            Assert.True(transfer.Flash());

            Assert.Equal(low, Enumerable.Range(0, low.Length).Select(i => device[(uint)i]));
            Assert.Equal(high, Enumerable.Range(0, high.Length).Select(i => device[0x2000u + (uint)i]));
            Assert.Equal(0xFF, device[0x2000u + 100]);

            var readBack = new ZentevikTransferFile(client) { File = new BinMemoryFile(), FreeRAMBlockAddress = RAM, FreeRAMBlockSize = 0x1000 };
            // Reads 6 bytes across the sector 0/1 boundary at 0x1000: 2 from sector 0 and 4 from
            // sector 1.
            Assert.True(readBack.ReadMemory(0x0FFE, 6));
            Assert.Equal(low.Skip(0xFFE).Take(6), Bytes(readBack.File.ToList()[0]));
            Assert.True(readBack.ReadWriteBinData());
        }

        [Fact]
        public void ImagesAndRestartProgramAreWrittenToRAM()
        {
            Synchronize();
            byte[] a = Pattern(0x1200, 1), b = Pattern(64, 2);
            BinMemoryFile image = ReadHex(WriteHex(dir.File("ram.hex"), Tuple.Create(0x0u, a), Tuple.Create(0x8000u, b)));
            var transfer = new ZentevikTransferFile(client) { File = image, FreeRAMBlockAddress = RAM, FreeRAMBlockSize = 0x4000 };
            // Areas are packed back to back from FreeRAMBlockAddress, so b lands at RAM + 0x1200
            // even though its image address is 0x8000.
            Assert.True(transfer.WriteFileToRAM());
            Assert.Equal(a, Enumerable.Range(0, a.Length).Select(i => device[RAM + (uint)i]));
            Assert.Equal(b, Enumerable.Range(0, b.Length).Select(i => device[RAM + (uint)a.Length + (uint)i]));

            string restart = dir.File("restart.bin");
            System.IO.File.WriteAllBytes(restart, Pattern(48, 9));
            Assert.True(transfer.WriteRestartProgram(new FileInfo(restart), 0x40001000));
            Assert.Equal(Pattern(48, 9), Enumerable.Range(0, 48).Select(i => device[0x40001000u + (uint)i]));
            // A restart program file that does not exist throws instead of returning false.
            Assert.Throws<SyteLix.Exceptions.ZentevikRestartProgramNotFoundException>(() => transfer.WriteRestartProgram(new FileInfo(dir.File("none.bin")), 0));

            device.Memory.Clear();
            var noRam = new ZentevikTransferFile(client) { File = image, FreeRAMBlockAddress = RAM, FreeRAMBlockSize = 0 };
            // With a free RAM size of 0 there is no room, so the write reports false.
            Assert.False(noRam.WriteFileToRAM());
        }
    }
}
