/*
 * Tests the firmware file handling: Intel HEX images read into BinMemoryFile, written to and read
 * back from binary form, converted back to HEX, split into numbered memory areas, merged from
 * several firmware files and split again. Other tests cover the machine code record inside a
 * firmware image, the microcontroller sector table, the zip firmware container and the terminal
 * settings file. Helpers from TestData (Pattern, ReadHex, Bytes, WriteHex, WriteSectorTable) build
 * inputs and read results, and every file is written under a per-test temp folder that Dispose
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SyteLix.Collections;
using SyteLix.Exceptions;
using SyteLix.File.FileContainer;
using SyteLix.File.IntelHexFile;
using SyteLix.File.MemoryTable;
using SyteLix.NetTerminal;
using Xunit;
using static SyteLix.Tests.TestData;

namespace SyteLix.Tests
{
    public class FileTests : IDisposable
    {
        private readonly TempDir dir = new TempDir();

        public void Dispose()
        {
            dir.Dispose();
        }

        /// <summary>
        /// Writes the given address and data blocks as a HEX file inside the temp folder and
        /// returns its path.
        /// </summary>
        private string WriteHex(string name, params Tuple<uint, byte[]>[] blocks)
        {
            return TestData.WriteHex(dir.File(name), blocks);
        }


        [Fact]
        public void HexImageGoesThroughBinFileAndBackUnchanged()
        {
            // The second block starts 17 bytes before the end of a 64 KB page and crosses it.
            byte[] low = Pattern(48, 1), high = Pattern(40, 3);
            // 0xFFEF plus 17 is 0x10000, so the 40-byte block needs an extended address change
            // part way through.
            string hex = WriteHex("in.hex", Tuple.Create(0x1000u, low), Tuple.Create(0xFFEFu, high));
            BinMemoryFile image = ReadHex(hex);
            Assert.Equal(2, image.CountOfSections);

            string bin = dir.File("image.bin");
            // The binary file is written and read back before the HEX conversion, so the round
            // trip covers both formats.
            using (var w = new BinaryWriter(new FileStream(bin, FileMode.Create))) image.WriteBinFile(w);
            BinMemoryFile fromBin = new BinMemoryFile(new FileInfo(bin));

            string hexOut = dir.File("out.hex");
            var writer = new IntelHexFileWriter(new FileStream(hexOut, FileMode.Create));
            fromBin.ConvertToHex(writer);
            writer.WriteEndOfFileRecord();
            writer.Close();
            // Each output line holds at most 43 characters: the colon plus two hex digits for each
            // of 5 bytes of count, address, type and checksum and up to 16 data bytes.
            Assert.All(System.IO.File.ReadAllLines(hexOut), line => Assert.True(line.Length <= 1 + 2 * (5 + 16)));

            BinMemoryFile again = ReadHex(hexOut);
            MemoryDataArea[] sections = again.ToList();
            Assert.Equal(0x1000u, sections[0].StartAddress);
            Assert.Equal(low, Bytes(sections[0]));
            Assert.Equal(0xFFEFu, sections[1].StartAddress);
            Assert.Equal(high, Bytes(sections[1]));
            // After HEX, binary and HEX again, the page-crossing section keeps both its bytes and
            // its checksum.
            Assert.Equal(image.ToList()[1].Checksum, sections[1].Checksum);
        }

        [Fact]
        public void GapsBelowFillCountArePaddedAndOthersStartSections()
        {
            var a = Pattern(16, 0);
            // Three 16-byte blocks at 0, 115 and 231 leave gaps of 99 bytes (16 to 115) and 100
            // bytes (131 to 231).
            string hex = WriteHex("gaps.hex", Tuple.Create(0u, a), Tuple.Create(16u + 99, a), Tuple.Create(131u + 100, a));
            BinMemoryFile file = ReadHex(hex);

            MemoryDataArea[] sections = file.ToList();
            Assert.Equal(2, sections.Length);
            // The 99-byte gap is filled, so the first section spans 16 + 99 + 16 = 131 bytes. The
            // 100-byte gap is not filled and starts a new section at 231.
            Assert.Equal(16u + 99 + 16, sections[0].Size);
            // Index 16 is the first padding byte, and padding is 0xFF.
            Assert.Equal(0xFF, Bytes(sections[0])[16]);
            Assert.Equal(231u, sections[1].StartAddress);
            Assert.Equal(16u, sections[1].Size);
        }

        [Fact]
        public void BadRecordsAndBadBinChecksumAreRejected()
        {
            string hex = dir.File("bad.hex");
            // The data bytes 04, 00, 00, 00, 01, 02, 03, 04 sum to 0x0E, so the right checksum is
            // 0xF2 and F1 fails on the first line.
            System.IO.File.WriteAllLines(hex, new[] { ":0400000001020304F1", ":00000001FF" });
            var reader = new IntelHexFileReader(new FileStream(hex, FileMode.Open));
            var ex = Assert.Throws<IOException>(() => new BinMemoryFile().ConvertToBin(reader));
            Assert.Contains("Checksum error at line 1", ex.Message);
            // The reader is not in a using block, so it is closed by hand after the exception.
            reader.Close();

            BinMemoryFile image = ReadHex(WriteHex("ok.hex", Tuple.Create(0u, Pattern(20, 5))));
            string bin = dir.File("image.bin");
            using (var w = new BinaryWriter(new FileStream(bin, FileMode.Create))) image.WriteBinFile(w);
            byte[] raw = System.IO.File.ReadAllBytes(bin);
            // Flipping all bits of a single byte is enough for loading the binary file to fail its
            // checksum check.
            raw[10] ^= 0xFF;
            System.IO.File.WriteAllBytes(bin, raw);
            Assert.Throws<InvalidChecksumOfBinMemoryFileException>(() => new BinMemoryFile(new FileInfo(bin)));
        }

        [Fact]
        public void PartitionSplitsTheImageIntoNumberedAreas()
        {
            byte[] data = Pattern(0x300, 9);
            BinMemoryFile image = ReadHex(WriteHex("p.hex", Tuple.Create(0x100u, data)));

            // The 0x300 bytes at 0x100 cover 0x100 to 0x3FF. Area 1 (0x000 to 0x1FF) takes the
            // first 0x100 bytes, area 2 (0x200 to 0x2FF) the next 0x100, and area 3 at 0x1000 gets
            // nothing.
            Assert.True(image.Partition(new[] { new MemoryArea(1, 0x000, 0x200), new MemoryArea(2, 0x200, 0x100), new MemoryArea(3, 0x1000, 0x100) }, true));

            MemoryDataArea[] first = image.GetSectionByNumber(1);
            MemoryDataArea[] second = image.GetSectionByNumber(2);
            Assert.Single(first);
            Assert.Equal(0x100u, first[0].StartAddress);
            Assert.Equal(data.Take(0x100), Bytes(first[0]));
            Assert.Equal(0x200u, second[0].StartAddress);
            Assert.Equal(data.Skip(0x100).Take(0x100), Bytes(second[0]));
            // The area with no data yields an empty array, and the template list holds only the
            // two areas that received data.
            Assert.Empty(image.GetSectionByNumber(3));
            Assert.Equal(2, image.PartitionTemplateList.Length);
        }

        /// <summary>
        /// Builds a 0x400-byte image with a machine code record written at offset 256, so the
        /// merged file can show which program each part holds.
        /// </summary>
        private static byte[] Firmware(string description, int seed)
        {
            byte[] data = Pattern(0x400, seed);
            var info = new MachineCodeInfo { Maschinentyp = "FT40", ProgramDescription = description, SoftwareVersion = "2.04", DataVersion = "1.10", DataManagement = "DM1" };
            Assert.True(info.Write(data, 256));
            return data;
        }

        [Fact]
        public void SeveralFirmwareFilesAreMergedAndSplitAgain()
        {
            // The first file has two sections, the 0x400-byte image and a 32-byte block at 0x800.
            // The second has one section at 0x4000.
            string first = WriteHex("a.hex", Tuple.Create(0x0000u, Firmware("Main program", 1)), Tuple.Create(0x0800u, Pattern(32, 2)));
            string second = WriteHex("b.hex", Tuple.Create(0x4000u, Firmware("Boot loader", 3)));

            var writer = new MultipleHexFileWriter { LastStartAddress = 0xFFFFFFFF };
            writer.Create(new[] { new FileInfo(first), new FileInfo(second) }, dir.File("all.hex"));
            Assert.Equal("Main program", writer.GetMachineCodeInfo(1).ProgramDescription);

            var reader = new MultipleHexFileReader();
            // The reader numbers the merged files from 1 in the order they were given to the
            // writer.
            Assert.True(reader.ReadHexFile(dir.File("all.hex")));
            Assert.Equal(2, reader.FileCount);
            Assert.Equal(2, reader.GetFileSectionList(1).Length);
            Assert.Equal(0x4000u, reader.GetFileSectionList(2)[0].StartAddress);

            MachineCodeInfo info = reader.GetMachineCodeInfo(2);
            Assert.Equal("FT40", info.Maschinentyp);
            Assert.Equal("Boot loader", info.ProgramDescription);
            Assert.Equal("DM1", info.DataManagement);

            Tuple<uint, uint, uint>[] table = reader.GetChecksumTable(1);
            Assert.Equal(3, table.Length);
            // Entries hold start, length and checksum. The 0x400-byte section is split into two
            // 0x200 parts, so entry 1 covers 0x200 to 0x3FF, and entry 2 is the whole 32-byte
            // tail.
            Assert.Equal(Tuple.Create(0x200u, 0x200u, reader.GetFileSectionList(1)[0].ComputeChecksum(512, 0x200)), table[1]);
            MemoryDataArea tail = reader.GetFileSectionList(1)[1];
            Assert.Equal(Tuple.Create(0x800u, 32u, tail.Checksum), table[2]);
            // Only two files were merged, so file 3 has no machine code info.
            Assert.Null(reader.GetMachineCodeInfo(3));
        }

        [Fact]
        public void MachineCodeInfoReadsAtItsOffsetAndChecksLength()
        {
            byte[] exact = new byte[40];
            var info = new MachineCodeInfo { Maschinentyp = "FT40", ProgramDescription = "P", SoftwareVersion = "1", DataVersion = "2", DataManagement = "3" };
            // The record fills the 40-byte buffer exactly at offset 0 and reads back the same.
            Assert.True(info.Write(exact, 0));
            var back = new MachineCodeInfo();
            Assert.True(back.Read(exact, 0));
            Assert.Equal("FT40", back.Maschinentyp);
            // From offset 21 the same record would end at byte 61, past the 60-byte buffer, so
            // both reading and writing return false rather than throwing.
            Assert.False(back.Read(new byte[60], 21));
            Assert.False(info.Write(new byte[60], 21));
        }

        [Fact]
        public void SectorTableIsLookedUpByMicrocontrollerID()
        {
            string xml = WriteSectorTable(dir.File("Memory.xml"));
            var file = new MemorySectionFile(new FileInfo(xml));

            // Entries are found by microcontroller ID and hold the free RAM area and a sector
            // table.
            MemorySectionItem item = file.GetMicrocontroller(0x402FF25);
            Assert.Equal("LPC", item.Name);
            Assert.Equal(0x40000200u, item.FreeRAM.StartAddress);
            MemoryArea[] sectors = file.GetMemorySectorTable(0x402FF25);
            Assert.Equal(3, sectors.Length);
            Assert.Equal(0x1000u, sectors[1].StartAddress);
            // The end address is inclusive: a 0x1000-byte sector from 0x1000 ends at 0x1FFF.
            Assert.Equal(0x1FFFu, sectors[1].EndAddress);
            Assert.Equal("LPC2", file.GetMicrocontroller(0x8F00FF35).Name);
            Assert.Equal(3, file.GetMemorySectorTable(0x8F00FF35).Length);

            // An unknown ID gives null from both lookups, while a missing XML file already fails
            // in the constructor.
            Assert.Null(file.GetMicrocontroller(0x1234));
            Assert.Null(file.GetMemorySectorTable(0x1234));
            Assert.Throws<ZentevikMemoryXmlNotFoundException>(() => new MemorySectionFile(new FileInfo(dir.File("none.xml"))));
        }

        [Fact]
        public void FirmwareContainerIsPackedListedAndUnpacked()
        {
            // The working folder must hold the contents file next to the files it lists before
            // Create can pack it.
            string work = Directory.CreateDirectory(dir.File("work")).FullName;
            var contents = new ContentsFile();
            contents.SetFileList(new[] { new ContentsFileListItem { Name = "main.hex", Type = "HEX", FileVersion = new Version(1, 2, 5), Description = "Main" } });
            contents.Save(Path.Combine(work, ContentsFile.DefaultFileName));
            System.IO.File.WriteAllText(Path.Combine(work, "main.hex"), ":00000001FF");

            var container = new FileContainer { WorkingDirectory = work };
            string packages = Directory.CreateDirectory(dir.File("packages")).FullName;
            container.Create(Path.Combine(packages, "firmware_1-2-5.zip"));
            // A zip without a contents file is built to show that listing and extracting pass over
            // it.
            using (var zip = new Ionic.Zip.ZipFile()) { zip.AddEntry("readme.txt", "no contents"); zip.Save(Path.Combine(packages, "other_1-0.zip")); }

            // Only the package with a contents file is listed, with its version 1.2.5.
            Tuple<string, Version>[] list = container.GetContainerList(packages);
            Assert.Single(list);
            Assert.Equal(new Version(1, 2, 5), list[0].Item2);

            string target = Directory.CreateDirectory(dir.File("target")).FullName;
            System.IO.File.WriteAllText(Path.Combine(target, "old.txt"), "old");
            var unpack = new FileContainer { WorkingDirectory = target };
            // A failed extract leaves the target folder untouched, while a successful one clears
            // old.txt before unpacking.
            Assert.False(unpack.Extract(Path.Combine(packages, "other_1-0.zip")));
            Assert.True(System.IO.File.Exists(Path.Combine(target, "old.txt")));
            Assert.True(unpack.Extract(list[0].Item1));
            Assert.False(System.IO.File.Exists(Path.Combine(target, "old.txt")));

            var loaded = new ContentsFile();
            Assert.True(loaded.Load(Path.Combine(target, ContentsFile.DefaultFileName)));
            ContentsFileListItem item = loaded.FileList().Single();
            Assert.Equal("main.hex", item.Name);
            Assert.Equal(new Version(1, 2, 5), item.FileVersion);
            // AliasName was never set, so it stays null after the save and load.
            Assert.Null(item.AliasName);
        }

        [Fact]
        public void TerminalSettingsAreSavedAndLoaded()
        {
            var config = new ConfigFile();
            config.SetSettingsData(new[]
            {
                new SettingsData("127.0.0.1", 30002, 26, "Station Łódź", 1),
                new SettingsData("127.0.0.2", 30001, 3, "Second", 0),
                new SettingsData("127.0.0.1", 30002, 27, "Station 2", 1),
            });
            config.SetWindowFrame(new Rectangle(5, 6, 700, 400));
            string path = dir.File("NetTerminal.xml");
            config.Save(path);
            // The file is read back with code page 1250 to find the encoding it declares. The
            // Polish station name below must survive this encoding.
            Assert.Contains("windows-1250", System.IO.File.ReadAllText(path, System.Text.Encoding.GetEncoding(1250)));

            var loaded = new ConfigFile();
            Assert.True(loaded.Load(path));
            Assert.Equal(new Rectangle(5, 6, 700, 400), loaded.WindowFrame);
            ConfigFileServer[] servers = loaded.GetServer();
            // Servers are listed in the order they first appear, and each is given once.
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, servers.Select(s => s.IPAddress));
            Assert.Equal(new[] { 30002, 30001 }, servers.Select(s => s.PortNumber));
            // The two displays of the first server keep their names, Łódź included.
            Assert.Equal(new[] { "Station Łódź", "Station 2" }, loaded.GetDisplayProperty(servers[0].ID).Select(d => d.Name));

            SettingsData[] settings = loaded.GetSettingsData();
            Assert.Equal(3, settings.Length);
            // The settings come back grouped by server: both 30002 entries first, then the 30001
            // entry last, even though it was second on input.
            Assert.Equal(30001, settings[2].PortNumber);
            Assert.Equal(26, settings[0].DisplayAddress);
        }
    }
}
