/*
 * Checks that MissingDefFileException builds its message and Data entries from the DEF file and
 * version it is given: the message holds the file name and folder, and Data holds the header text
 * and the feeder version.
 */
using System;
using System.IO;
using SyteLix.Exceptions;
using SyteLix.FeederDatabase;
using Xunit;

namespace SyteLix.Tests
{
    public class ExceptionTests
    {
        [Fact]
        public void MissingDefFileCarriesTextsFromResources()
        {
            FileInfo defFile = new FileInfo(Path.Combine(Path.GetTempPath(), "V0204.DEF"));
            MissingDefFileException ex = new MissingDefFileException(defFile, new Version(2, 4));

            Assert.Equal("The DEF file V0204.DEF is missing in the folder " + defFile.DirectoryName + ".", ex.Message);
            Assert.Equal("Missing DEF file V0204.DEF", ex.Data["HeaderText"]);
            Assert.Equal(new Version(2, 4), ex.Data["FeederVersion"]);
        }
    }
}
