/*
 * Builds the shared firmware inputs for the tests: repeatable byte patterns, Intel HEX files
 * written and parsed with the library's own writer and reader, and a sector table XML file. Small
 * helpers copy an area's bytes out of a BinMemoryFile or list its areas. The HEX round trip means
 * flashed memory is compared against exactly what the library parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyteLix.Collections;
using SyteLix.File.IntelHexFile;
using Xunit;

namespace SyteLix.Tests
{
    /// <summary>Firmware images for the tests, written and read through the library's HEX classes.</summary>
    internal static class TestData
    {
        public static byte[] Pattern(int length, int seed)
        {
            // Byte i is (i * 7 + seed) truncated to 8 bits; for example length 3 with seed 2 gives
            // 2, 9, 16.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        /// <summary>Writes records of up to 16 bytes for each (address, data) block.</summary>
        public static string WriteHex(string path, params Tuple<uint, byte[]>[] blocks)
        {
            var writer = new IntelHexFileWriter(new FileStream(path, FileMode.Create));
            foreach (var block in blocks)
            {
                for (int i = 0; i < block.Item2.Length; i += 16)
                {
                    // Absolute address of each 16-byte chunk; for a block at 0x2000 with i = 32
                    // this is 0x2020.
                    uint address = block.Item1 + (uint)i;
                    // An extended linear address record is written before every data record, so
                    // the data record's offset only needs the low 16 bits.
                    writer.WriteExtendedLinearAddressRecord(address);
                    writer.WriteRecord(new IntelHexRecord
                    {
                        RecordType = IntelHexRecordType.DATA_RECORD,
                        Offset = (int)(address & 0xFFFF),
                        Data = block.Item2.Skip(i).Take(16).ToArray()
                    });
                }
            }
            writer.WriteEndOfFileRecord();
            // Closed before ReadHex opens the same path.
            writer.Close();
            return path;
        }

        public static BinMemoryFile ReadHex(string path)
        {
            var file = new BinMemoryFile();
            var reader = new IntelHexFileReader(new FileStream(path, FileMode.Open));
            // A failed conversion fails the calling test at once.
            Assert.True(file.ConvertToBin(reader));
            reader.Close();
            return file;
        }

        public static byte[] Bytes(MemoryDataArea area)
        {
            byte[] data = new byte[area.Size];
            // Rewinds first so that earlier reads of the same area do not shift the copy.
            area.Seek(0, SeekOrigin.Begin);
            area.Read(data, 0, data.Length);
            return data;
        }

        /// <summary>Writes a sector table for two microcontrollers (IDs 402FF25 and 8F00FF35) with the same three 4 KB sectors.</summary>
        public static string WriteSectorTable(string path)
        {
            System.IO.File.WriteAllText(path,
                "<MemoryDescription><MicrocontrollerTable><Microcontroller><Name>LPC</Name><SectorTableID>1</SectorTableID><SectorCount>3</SectorCount>" +
                "<IDCode>402FF25</IDCode><FreeRAMSize><StartAddress>40000200</StartAddress><Size>1000</Size></FreeRAMSize></Microcontroller>" +
                "<Microcontroller><Name>LPC2</Name><SectorTableID>1</SectorTableID><SectorCount>3</SectorCount><IDCode>8F00FF35</IDCode></Microcontroller></MicrocontrollerTable>" +
                "<SectorTable><Table><ID>1</ID>" +
                "<Sector><Number>0</Number><StartAddress>0</StartAddress><Size>1000</Size></Sector>" +
                "<Sector><Number>1</Number><StartAddress>1000</StartAddress><Size>1000</Size></Sector>" +
                "<Sector><Number>2</Number><StartAddress>2000</StartAddress><Size>1000</Size></Sector>" +
                "</Table></SectorTable></MemoryDescription>");
            return path;
        }

        public static MemoryDataArea[] ToList(this BinMemoryFile file)
        {
            var list = new List<MemoryDataArea>();
            // Areas are collected in the file's enumeration order, which tests use when they pick
            // [0] and [1].
            var it = file.GetEnumerator();
            while (it.MoveNext()) list.Add(it.Current);
            return list.ToArray();
        }
    }
}
