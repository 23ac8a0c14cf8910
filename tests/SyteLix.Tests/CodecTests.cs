/*
 * Checks the checksum, UU coding, LZO compression, command-line parsing, validator,
 * block-indexing, dynamic-struct and ring-buffer code with known inputs and round trips. Every
 * test builds fresh objects. The only shared value is the check string, and Crc builds a
 * CRCChecksum from an order, a polynomial, a start value, one flag for both reflections, and a
 * final XOR, always with Direct set. The CRC values are checked for every member of
 * CRCChecksum.Method, so each algorithm must give the same result, whether computed in one pass or
 * in pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyteLix.Collections;
using SyteLix.Core;
using SyteLix.Math;
using Xunit;

namespace SyteLix.Tests
{
    public class CodecTests
    {
        /// <summary>
        /// The usual CRC check string: the nine ASCII bytes "123456789".
        /// </summary>
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        private static CRCChecksum Crc(int order, uint polynom, uint init, bool reflected, uint xor, CRCChecksum.Method method)
        {
            return new CRCChecksum { CRCMethod = method, Order = order, Polynom = polynom, InitValue = init, Direct = true, RefIn = reflected, RefOut = reflected, XORValue = xor };
        }

        [Fact]
        public void ChecksumsGiveTheKnownValuesWithEveryAlgorithm()
        {
            foreach (CRCChecksum.Method method in Enum.GetValues(typeof(CRCChecksum.Method)))
            {
                // Polynomial 1021 with start 0 is tried reflected and not. Reflected CRC-32 with
                // no final XOR gives the bitwise complement of the common CRC-32 check value
                // CBF43926.
                Assert.Equal(0x2189u, Crc(16, 0x1021, 0, true, 0, method).ComputeChecksum(Check, 0, Check.Length));
                Assert.Equal(0x340BC6D9u, Crc(32, 0x04C11DB7, 0xFFFFFFFF, true, 0, method).ComputeChecksum(Check, 0, Check.Length));
                Assert.Equal(0x31C3u, Crc(16, 0x1021, 0, false, 0, method).ComputeChecksum(Check, 0, Check.Length));
                // The defaults: order 32, polynomial 04C11DB7, non-direct start value and final XOR FFFFFFFF, not reflected.
                Assert.Equal(0xC8C3A78Fu, new CRCChecksum { CRCMethod = method }.ComputeChecksum(Check, 0, Check.Length));

                CRCChecksum stream = Crc(32, 0x04C11DB7, 0xFFFFFFFF, true, 0, method);
                // The nine bytes are split 4 + 5; StartChecksum, ContinueChecksum and EndChecksum,
                // called in that order, must give the one-pass value.
                stream.StartChecksum();
                stream.ContinueChecksum(Check, 0, 4);
                stream.ContinueChecksum(Check, 4, 5);
                Assert.Equal(0x340BC6D9u, stream.EndChecksum());
            }
        }

        [Fact]
        public void UULinesCarryDataAndAByteSum()
        {
            // One hundred bytes of i * 5, which wrap past 255 when cast to byte.
            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)(i * 5)).ToArray();
            var reader = new UUCodeReader();
            reader.SetData(data, 0, data.Length);
            var lines = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null) lines.Add(line);
            // ReadLine returns null once all the data is coded, and Ready is then true.
            Assert.True(reader.Ready);
            // The lines hold 45 + 45 + 10 bytes; a length character of 32 + n gives 'M' for 45 and
            // '*' for 10, and a full line is 1 + 60 characters, four for every three bytes.
            Assert.Equal(new[] { 'M', 'M', '*' }, lines.Select(l => l[0]));
            Assert.Equal(61, lines[0].Length);
            // No space appears, not even for the leading zero byte, so zero six-bit groups are
            // written with another character.
            Assert.DoesNotContain(' ', string.Concat(lines));

            byte[] back = new byte[100];
            var writer = new UUCodeWriter();
            writer.SetData(back, 0, back.Length);
            foreach (string l in lines) writer.WriteLine(l);
            Assert.True(writer.Ready);
            Assert.Equal(data, back);
            // ComputeChecksum is a plain byte sum over the given range: the reader's covers all
            // 100 bytes and the writer's the first 45.
            Assert.Equal(data.Sum(b => b), reader.ComputeChecksum(0, 100));
            Assert.Equal(data.Take(45).Sum(b => b), writer.ComputeChecksum(0, 45));
        }

        [Fact]
        public void UUCoderRejectsLinesThatDoNotFit()
        {
            var coder = new UUCoder();
            // A line holds 1 to 45 bytes, so 46 bytes or 0 bytes give null.
            Assert.Null(coder.Encode(new byte[46], 0, 46));
            Assert.Null(coder.Encode(new byte[4], 0, 0));
            string line = coder.Encode(new byte[45], 0, 45);
            // Decoding fails when the line's 45 bytes do not fit the 30 asked for, and when the
            // line is null.
            Assert.False(coder.Decode(line, new byte[30], 0, 30));
            Assert.False(coder.Decode(null, new byte[45], 0, 45));
        }

        [Fact]
        public void LZOCompressesAndDecompressesThroughTheNativeLibrary()
        {
            var lzo = new LZOCompress();
            Assert.Equal(LZOCompress.LZOReturnCode.OK, lzo.Init());
            Assert.Equal(2, lzo.Version.Major);

            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("feeder station 0815;", 50)));
            // The input is 1000 bytes, and the output array leaves room for input that grows
            // instead of shrinking: 1000 + 62 + 64 + 3 = 1129.
            byte[] packed = new byte[data.Length + data.Length / 16 + 64 + 3];
            Assert.Equal(LZOCompress.LZOReturnCode.OK, lzo.Compress(data, 0, packed, 0, data.Length));
            // ReturnLength gives the packed size; the repeated text must shrink below a quarter of
            // its length, 250 bytes.
            int packedLength = (int)lzo.ReturnLength;
            Assert.True(packedLength < data.Length / 4);

            byte[] unpacked = new byte[data.Length];
            Assert.Equal(LZOCompress.LZOReturnCode.OK, lzo.DecompressSafe(packed, 0, unpacked, 0, packedLength));
            Assert.Equal(data, unpacked);
            Assert.Equal(LZOCompress.LZOReturnCode.OK, lzo.Decompress(packed, 0, unpacked, 0, packedLength));

            // From index 4 on, an array of the data's length has 4 bytes too few.
            Assert.Equal(LZOCompress.LZOReturnCode.OUTPUT_OVERRUN, lzo.DecompressSafe(packed, 0, new byte[data.Length], 4, packedLength));
        }

        [Fact]
        public void CommandLineOptionsAreParsed()
        {
            var parser = new CommandLineParser();
            // Options start with '/', and a value follows ':' and may be quoted to keep its
            // spaces; a repeated option collects its values in order, and '/?' stands alone.
            Assert.True(parser.Init("app.exe /port:COM3 /file:\"C:\\my files\\fw.hex\" /id:1 /id:2 /?"));
            Assert.Equal("COM3", parser.GetValue("/port"));
            Assert.Equal("C:\\my files\\fw.hex", parser.GetValue("/file"));
            Assert.Equal(new[] { "1", "2" }, parser.GetArray("/id"));
            Assert.True(parser.HasOption("/?"));
            Assert.False(parser.HasOption("/baud"));
            // An option that was not given returns null from both GetValue and GetArray.
            Assert.Null(parser.GetValue("/baud"));
            Assert.Null(parser.GetArray("/baud"));

            // A word without '/' fails and is named in ErrorMessage; '/port' with no value and
            // '/port:' with an empty value fail as well.
            Assert.False(parser.Init("app.exe port:COM3"));
            Assert.Contains("port:COM3", parser.ErrorMessage);
            Assert.False(parser.Init("app.exe /port"));
            Assert.False(parser.Init("app.exe /port:"));

            var parts = new List<string>();
            // Split skips the extra spaces between words, strips the quotes, and drops the
            // unterminated quoted word at the end.
            StringAlgorithm.Split("a \"b c\"  d \"open", parts);
            Assert.Equal(new[] { "a", "b c", "d" }, parts);
        }

        [Fact]
        public void ValidatorsAndArrayIndexerKeepTheirRanges()
        {
            // An address needs four dotted parts, each from 0 to 255; 256, three parts or an empty
            // part are rejected.
            Assert.True(new ValidatorIPAddress("127.0.0.1").IsValid);
            Assert.False(new ValidatorIPAddress("127.0.0.256").IsValid);
            Assert.False(new ValidatorIPAddress("127.0.1").IsValid);
            Assert.False(new ValidatorIPAddress("127.0..1").IsValid);

            var integer = new ValidatorInteger(1, 255);
            // The integer validator is invalid before a value is set, and its upper bound of 255
            // is inclusive.
            Assert.False(integer.IsValid);
            integer.Value = 255;
            Assert.True(integer.IsValid);
            integer.Value = 256;
            Assert.False(integer.IsValid);

            var indexer = new ArrayIndexer();
            // Start index 3, 10 items, blocks of 4 give three blocks: (3,4), (7,4) and the 2 left
            // at 11; Size becomes 0 after the last Next.
            indexer.Init(3, 10, 4);
            Assert.Equal(3, indexer.BlockCount);
            var blocks = new List<Tuple<int, int>>();
            while (indexer.Size != 0) { blocks.Add(Tuple.Create(indexer.Index, indexer.Size)); indexer.Next(); }
            Assert.Equal(new[] { Tuple.Create(3, 4), Tuple.Create(7, 4), Tuple.Create(11, 2) }, blocks);
        }

        private static DynamicStruct Animals()
        {
            var s = new DynamicStruct();
            s.SetBlockSize(16);
            // Each 16-byte block holds Number in bytes 0-1, Ration in bytes 2-7 and Name in bytes
            // 8-15; Length sets the stored width, whatever the INT32 or INT64 type.
            s.AddElement(new DynamicStructEntry { Name = "Number", Type = DynamicStructEntryType.INT32, Begin = 0, Length = 2 });
            s.AddElement(new DynamicStructEntry { Name = "Ration", Type = DynamicStructEntryType.INT64, Begin = 2, Length = 6 });
            s.AddElement(new DynamicStructEntry { Name = "Name", Type = DynamicStructEntryType.STRING, Begin = 8, Length = 8 });
            return s;
        }

        [Fact]
        public void DynamicStructHoldsNamedFieldsInBlocks()
        {
            DynamicStruct s = Animals();
            s.AddBlock(1, new byte[16], 0);
            Assert.True(s.SetValue(1, "Number", 815));
            // 123456789012 fits the 6-byte field, since it is below 2^47.
            Assert.True(s.SetValue(1, "Ration", 123456789012L));
            Assert.True(s.SetValue(1, Tuple.Create<string, object>("Name", "Berta")));
            Assert.Equal(815, s.GetValue(1, "Number").Item2);

            // A block added after a read is appended, not written over the read block.
            s.AddBlock(3, new byte[16], 0);
            s.AddBlock(-1, new byte[16], 0);
            Assert.Equal(new[] { 1, 3, -1 }, s.GetBlockIDList());
            Assert.Equal(123456789012L, s.GetValue(1, "Ration").Item2);
            // The name is padded with spaces to fill its 8 bytes.
            Assert.Equal("Berta   ", s.GetValue(1, "Name").Item2);

            byte[] block = new byte[16];
            s.GetBlock(1, block, 0);
            // 815 is 0x032F and is stored high byte first.
            Assert.Equal(new byte[] { 0x03, 0x2F }, block.Take(2));

            // An unknown block or field changes nothing.
            Assert.False(s.SetValue(7, "Number", 1));
            Assert.False(s.SetValue(1, "Weight", 1));
            Assert.Equal(815, s.GetValue(1, "Number").Item2);
            // Block -1 was added zero-filled, so its Number reads 0.
            Assert.Equal(0, s.GetValue(-1, "Number").Item2);
            Assert.Equal(new[] { "Number", "Ration", "Name" }, s.GetElementNameList());
        }

        [Fact]
        public void RingBuffersWrapAround()
        {
            var ring = new RingBuffer<int>(3);
            for (int i = 1; i <= 4; i++) ring.Write(i);
            // With capacity 3, the fourth write puts 4 over 1 in slot 0, leaving 4, 2, 3;
            // ReadFromWritePosition gives the oldest value, 2.
            Assert.Equal(2, ring.ReadFromWritePosition());
            // Read keeps its own position, starting at slot 0 and wrapping after slot 2.
            Assert.Equal(new[] { 4, 2, 3, 4 }, new[] { ring.Read(), ring.Read(), ring.Read(), ring.Read() });

            var blocks = new RingBlockBuffer(2, 2);
            byte[] data = { 1, 2, 3, 4, 5, 6 };
            blocks.WriteBlock(data, 0);
            blocks.WriteBlock(data, 2);
            // With two blocks of 2 bytes, the third write overwrites the first, leaving {5,6} and
            // {3,4}; ReadBlock returns 2 and reads slot 0 first.
            blocks.WriteBlock(data, 4);
            byte[] read = new byte[4];
            Assert.Equal(2, blocks.ReadBlock(read, 0));
            blocks.ReadBlock(read, 2);
            Assert.Equal(new byte[] { 5, 6, 3, 4 }, read);

            var area = new MemoryArea(1, 0x100, 0x10);
            // EndAddress is the last byte inside the area: 0x100 + 0x10 - 1 = 0x10F.
            Assert.Equal(0x10Fu, area.EndAddress);
            Assert.True(area.IsAddressInside(0x10F));
            Assert.False(area.IsAddressInside(0x110));
        }
    }
}
