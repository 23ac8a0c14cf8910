/*
 * Tests the feeder database backup, convert and restore path, both over a serial-style device and
 * over a CAN node. Each test fills an in-memory feeder store with block, animal (T) and food (C)
 * records, then reads them into a backup file using the old DEF layout. The backup is parsed,
 * rewritten for the new DEF layout with a new machine number, and sent back. Block data must be
 * read first, because the animal number and status lists it yields decide which animal and food
 * records are fetched. The tests also check the failure paths: missing DEF files, bad machine
 * codes, a locked feeder and a feeder that does not answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Devices;
using PCANLight;
using SyteLix.Communication;
using SyteLix.Communication.CCD;
using SyteLix.Communication.FeederDatabaseProtocol;
using SyteLix.Exceptions;
using SyteLix.FeederDatabase;
using SyteLix.FeederDatabase.DefFiles;
using Xunit;

namespace SyteLix.Tests
{
    /// <summary>
    /// Tests that attach a CAN node share one bus, so the collection keeps them apart.
    /// </summary>
    [Collection("CAN bus")]
    public class FeederDatabaseTests : IDisposable
    {
        private const string MachineCode = "KH8-250-MEGZ## 02.04.003001";
        private readonly TempDir dir = new TempDir();
        private readonly string oldDef, newDef;

        public FeederDatabaseTests()
        {
            // Animal 7 is inactive, 5 and 9 are active. Two firmware layouts that differ in one field: the animal's name moves from byte 7 to 11.
            const string common =
                "# Satz\tFeld\tTyp\tBeginn\tLaenge\n" +
                "Blockdaten01\tMaschinenNummer\tN\t1\t2\n" +
                "Blockdaten01\tTierNummer\tN\t3\t2\t1\t4\n" +
                "Blockdaten02\tMaschinenNummer\tN\t1\t2\n" +
                "Blockdaten02\tStatus und Gruppe\tN\t3\t1\t1\t4\n" +
                "TraenkeDaten\tMaschinenNummer\tN\t1\t2\n" +
                "TraenkeDaten\tMenge\tN\t3\t4\n" +
                "Kraftfutter\tMaschinenNummer\tN\t1\t2\n" +
                "Kraftfutter\tRation\tN\t3\t2\n";
            const string send = "[PC-SA]\nb\t0\t1\nb\t0\t2\n";
            // The two DEF files take their names from their versions, so the code under test can
            // find them by version in the temp folder.
            oldDef = Path.Combine(dir.Path, DatabaseHelper.GetDefFileName(new Version(2, 4, 3, 1)));
            newDef = Path.Combine(dir.Path, DatabaseHelper.GetDefFileName(new Version(2, 5, 0, 0)));
            // Start positions in the DEF file count from 1. The name at 7 in the old layout is
            // record offset 6, and at 11 in the new one it is offset 10.
            System.IO.File.WriteAllText(oldDef, common + "TraenkeDaten\tName\tA\t7\t8\n" + send);
            System.IO.File.WriteAllText(newDef, common + "TraenkeDaten\tName\tA\t11\t8\n" + send);
        }

        public void Dispose()
        {
            dir.Dispose();
            CANLight.Detach();
        }

        /// <summary>
        /// Builds a zero-filled 128-byte record and copies each field's bytes in at its 0-based
        /// offset.
        /// </summary>
        private static byte[] Record(params Tuple<int, byte[]>[] fields)
        {
            byte[] record = new byte[128];
            foreach (var f in fields) f.Item2.CopyTo(record, f.Item1);
            return record;
        }

        /// <summary>
        /// Most significant byte comes first. For example, 1200 with length 4 gives 0, 0, 4, 176,
        /// because 1200 &gt;&gt; 8 is 4 and 1200 &amp; 0xFF is 176.
        /// </summary>
        private static byte[] BigEndian(int value, int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(value >> (8 * (length - 1 - i)))).ToArray();
        }

        private static void Fill(FeederDatabaseStore db)
        {
            // Block 1 lists animal numbers as 2-byte values 7, 5, 9 and 0. Block 2 gives their
            // status bytes 0, 1, 1, 0, so only 5 and 9 are active.
            db['B', 1] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, new byte[] { 0, 7, 0, 5, 0, 9, 0, 0 }));
            db['B', 2] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, new byte[] { 0, 1, 1, 0 }));
            // Animal and food records exist only for active animals 5 and 9. The names sit at
            // offset 6, the old layout's position.
            db['T', 5] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, BigEndian(1200, 4)), Tuple.Create(6, Encoding.ASCII.GetBytes("Berta   ")));
            db['C', 5] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, BigEndian(2500, 2)));
            db['C', 9] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, BigEndian(1800, 2)));
            db['T', 9] = Record(Tuple.Create(0, BigEndian(3, 2)), Tuple.Create(2, BigEndian(800, 4)), Tuple.Create(6, Encoding.ASCII.GetBytes("Emma    ")));
        }

        /// <summary>Reads block and animal data from the feeder into a backup file.</summary>
        private string Backup(FeederDatabaseClient client, BlockData blocks, AnimalData animals, FoodData food = null)
        {
            // All records go through one writer, so the backup holds blocks, then animals, then
            // food, in the order they are received.
            string backup = dir.File("backup.bin");
            using (var writer = new BinaryWriter(new FileStream(backup, FileMode.Create)))
            {
                blocks.ReadOldDefFile(oldDef);
                blocks.ReceiveFromFeederDatabase(client, writer);
                // The animal lists must come from blocks that have already been received, or
                // AnimalData would not know which animals to request.
                animals.SetAnimalNumberList(blocks.GetAnimalNumberList());
                animals.SetAnimalStatusList(blocks.GetAnimalStatusList());
                animals.ReadOldDefFile(oldDef);
                animals.ReceiveFromFeederDatabase(client, writer);
                if (food != null)
                {
                    food.SetAnimalNumberList(blocks.GetAnimalNumberList());
                    food.SetAnimalStatusList(blocks.GetAnimalStatusList());
                    food.ReadOldDefFile(oldDef);
                    food.ReceiveFromFeederDatabase(client, writer);
                }
            }
            return backup;
        }

        [Fact]
        public void BackupIsReadConvertedAndWrittenBackOverSerial()
        {
            var feeder = new FeederDatabaseDevice();
            Fill(feeder.Database);
            var client = new FeederDatabaseClient(feeder) { Timeout = 500 };
            var blocks = new BlockData();
            var animals = new AnimalData();
            string backup = Backup(client, blocks, animals, new FoodData());
            // Six records (B1, B2, T5, T9, C5, C9) at 131 bytes each, three bytes more than a
            // 128-byte record. Animal 7 is inactive, so nothing was fetched for it.
            Assert.Equal(6 * 131, new FileInfo(backup).Length);
            Assert.Equal(new[] { 7, 5, 9, 0 }, blocks.GetAnimalNumberList());

            var file = new FeederDataBaseFile();
            Assert.True(file.Read(backup));
            string text = dir.File("backup.txt");
            using (var writer = new StreamWriter(text)) animals.WriteTextFile(file, writer);
            Assert.Contains("Berta", System.IO.File.ReadAllText(text));

            // A fresh AnimalData needs both layouts: the old one to read the backup and the new
            // one to place fields when converting.
            var newAnimals = new AnimalData();
            newAnimals.SetAnimalNumberList(blocks.GetAnimalNumberList());
            newAnimals.SetAnimalStatusList(blocks.GetAnimalStatusList());
            newAnimals.ReadOldDefFile(oldDef);
            newAnimals.ReadNewDefFile(newDef);
            // Every converted record gets machine number 4 in its first two bytes instead of the
            // backup's 3.
            newAnimals.SetMachineNumber(4);
            blocks.ReadNewDefFile(newDef);
            blocks.SetMachineNumber(4);
            var food = new FoodData();
            food.SetAnimalNumberList(blocks.GetAnimalNumberList());
            food.SetAnimalStatusList(blocks.GetAnimalStatusList());
            food.ReadOldDefFile(oldDef);
            food.ReadNewDefFile(newDef);
            food.SetMachineNumber(4);
            string converted = dir.File("converted.bin");
            using (var writer = new BinaryWriter(new FileStream(converted, FileMode.Create)))
            {
                // Conversion follows the backup's order of blocks, animals and food, writing into
                // one converted file.
                blocks.Convert(file, writer);
                newAnimals.Convert(file, writer);
                food.Convert(file, writer);
            }

            blocks.SendToFeederDatabase(client, converted);
            newAnimals.SendToFeederDatabase(client, converted);
            // Food record C9 is removed before the send, and the assert after it shows the send
            // creates the record anew with ration 1800.
            feeder.Database.Records.Remove(Tuple.Create('C', 9));
            food.SendToFeederDatabase(client, converted);
            Assert.Equal(BigEndian(4, 2).Concat(BigEndian(1800, 2)), feeder.Database['C', 9].Take(4));
            // The send closes the feeder session when it finishes.
            Assert.False(feeder.Database.Connected);
            Assert.Equal(BigEndian(4, 2), feeder.Database['B', 2].Take(2));
            // The animal numbers in block 1 survive the conversion unchanged.
            Assert.Equal(new byte[] { 0, 7, 0, 5, 0, 9 }, feeder.Database['B', 1].Skip(2).Take(6));
            byte[] berta = feeder.Database['T', 5];
            Assert.Equal(BigEndian(4, 2).Concat(BigEndian(1200, 4)), berta.Take(6));
            // Berta's name now sits at offset 10, the new layout's position, while machine number
            // and amount are at the front.
            Assert.Equal("Berta   ", Encoding.ASCII.GetString(berta, 10, 8));
            Assert.Equal("Emma    ", Encoding.ASCII.GetString(feeder.Database['T', 9], 10, 8));

            // A block that the file lacks is reported, not sent.
            string empty = dir.File("empty.bin");
            System.IO.File.WriteAllBytes(empty, new byte[0]);
            // A file with no block data makes the send throw ArgumentException before anything is
            // sent.
            Assert.Throws<ArgumentException>(() => blocks.SendToFeederDatabase(client, empty));

            // A write frame is built from the given part of a longer buffer.
            var send = new SendDataCommand();
            byte[] source = Enumerable.Range(0, 140).Select(i => (byte)i).ToArray();
            // Takes 128 bytes starting at index 3 of a 140-byte buffer, so the frame starts with
            // bytes 3 to 130.
            send.SetData(source, 3, 128);
            byte[] frame = new byte[130];
            // Create reports 130 bytes written. Only the first 128 are compared with the source.
            Assert.Equal(130, send.Create(frame));
            Assert.Equal(source.Skip(3).Take(128), frame.Take(128));
        }

        [Fact]
        public void BackupIsReadAndWrittenOverCAN()
        {
            // Detaching first removes any node left attached by an earlier test, so only node 5
            // answers on the bus.
            CANLight.Detach();
            var node = new FeederNode(5).Attach<FeederNode>();
            Fill(node.Database);
            var card = new PeakCanCard();
            try
            {
                // TargetAddress must match the node number 5, or no frame reaches the feeder.
                var client = new FeederDatabaseClient(new CCDProtocol(card) { TargetAddress = 5 }) { Timeout = 1000 };
                var blocks = new BlockData();
                string backup = Backup(client, blocks, new AnimalData());
                // Without food data the backup holds only four records: B1, B2, T5 and T9.
                Assert.Equal(4 * 131, new FileInfo(backup).Length);

                node.Database.Records.Remove(Tuple.Create('T', 5));
                // A single command outside the data helpers needs its own connection start first.
                client.ProcessCommand(new ConnectionStartCommand());
                var missing = new ReceiveDataCommand { Type = DataSetType.TRAENKE_DATEN, Number = 5 };
                client.ProcessCommand(missing);
                // The transport succeeded, so the client status is SUCCESS. The feeder's refusal
                // shows only on the command, with the NoRecord error code.
                Assert.Equal(FeederClientStatus.SUCCESS, client.Status);
                Assert.Equal(FeederDatabaseCommandStatus.ERROR_MESSAGE, missing.Status);
                Assert.Equal(FeederDatabaseStore.NoRecord, missing.ErrorCode);
                var animals = new AnimalData();
                animals.SetAnimalNumberList(blocks.GetAnimalNumberList());
                animals.SetAnimalStatusList(blocks.GetAnimalStatusList());
                animals.ReadOldDefFile(oldDef);
                // Restoring with only the old layout writes T5 back with the name at offset 6, as
                // it was before the removal.
                animals.SendToFeederDatabase(client, backup);
                Assert.Equal("Berta   ", Encoding.ASCII.GetString(node.Database['T', 5], 6, 8));
            }
            finally
            {
                card.Close();
            }
        }

        [Fact]
        public void MissingDefFilesBadMachineCodesAndFeederErrorsAreReported()
        {
            // The version is taken from the part after the space; "FT40 02.04" has too few parts
            // and is refused below.
            Version version = DatabaseHelper.GetVersion(MachineCode);
            Assert.Equal(new Version(2, 4, 3, 1), version);
            var helper = new FilesystemDefFileHelper(new DirectoryInfo(dir.Path));
            helper.CheckDefFileAvailablility(version);
            Assert.True(helper.ExistsDefFile(version));
            var missing = Assert.Throws<MissingDefFileException>(() => helper.CheckDefFileAvailablility(new Version(4, 1, 0, 0)));
            Assert.Equal(new Version(4, 1, 0, 0), missing.Data["FeederVersion"]);
            Assert.Throws<InvalidMachineCodeException>(() => DatabaseHelper.GetVersion("FT40 02.04"));

            var feeder = new FeederDatabaseDevice();
            Fill(feeder.Database);
            // A locked store answers the connection start with an error message carrying the
            // Locked code, rather than staying silent.
            feeder.Database.IsLocked = true;
            var client = new FeederDatabaseClient(feeder) { Timeout = 200 };
            var command = new ConnectionStartCommand();
            client.ProcessCommand(command);
            Assert.Equal(FeederDatabaseCommandStatus.ERROR_MESSAGE, command.Status);
            Assert.Equal(FeederDatabaseStore.Locked, command.ErrorCode);
            var blocks = new BlockData();
            blocks.ReadOldDefFile(oldDef);
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                // The locked feeder makes the block read throw ArgumentException. Once the feeder
                // stops answering, the client gives up after the 200 ms timeout and throws
                // ConnectionToDeviceFailedException instead.
                Assert.Throws<ArgumentException>(() => blocks.ReceiveFromFeederDatabase(client, writer));
                feeder.Silent = true;
                Assert.Throws<ConnectionToDeviceFailedException>(() => blocks.ReceiveFromFeederDatabase(client, writer));
            }
        }
    }
}
