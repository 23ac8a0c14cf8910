/*
 * Exercises FTDIDriver against a single adapter that loops its line back. The tests cover listing
 * and opening by serial number, refusing bad settings, sending bytes, characters and lines round
 * the loop, clearing buffers, and sorting ports of both driver kinds. xUnit builds a new instance,
 * and so a new driver, for each test. Dispose closes the port so the next test can open it, and
 * the collection attribute keeps these tests from running in parallel on the one adapter.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using SyteLix.Communication;
using Xunit;

namespace SyteLix.Tests
{
    /// <summary>Through FTDIDriver on the D2XX stand-in, whose one adapter loops its line back.</summary>
    [Collection("FTDI adapter")]
    public class FTDITests : IDisposable
    {
        /// <summary>
        /// The short read timeout keeps a ReadLine on an empty loop from holding up the test.
        /// </summary>
        private readonly FTDIDriver driver = new FTDIDriver { ReadTimeout = 200 };

        public void Dispose()
        {
            if (driver.IsOpen) driver.Close();
        }

        /// <summary>
        /// Fails the test unless exactly one adapter is listed, then returns that adapter's entry.
        /// </summary>
        private FTDIDriver.DEVICE_LIST_INFO_NODE Adapter()
        {
            FTDIDriver.DEVICE_LIST_INFO_NODE[] list = driver.GetDeviceInfoList();
            Assert.Single(list);
            return list[0];
        }

        [Fact]
        public void AdaptersAreListedAndOpenedBySerialNumber()
        {
            FTDIDriver.DEVICE_LIST_INFO_NODE adapter = Adapter();
            Assert.Equal("FT4A2B3C", adapter.SerialNumber);
            Assert.Equal("US232R", adapter.Description);
            Assert.Equal(1, driver.NumDevice);

            // Serial number and line settings are set before Open, and the asserts below show they
            // are still in force after it.
            driver.SerialNumber = adapter.SerialNumber;
            driver.BaudRate = 115200;
            driver.DataBits = 7;
            driver.Parity = Parity.Even;
            driver.StopBits = StopBits.Two;
            driver.Open();
            Assert.True(driver.IsOpen);
            // Changing the baud rate while the port is open is read back as the new value.
            driver.BaudRate = 57600;
            Assert.Equal(57600, driver.BaudRate);
            Assert.Equal(7, driver.DataBits);
            Assert.Equal(Parity.Even, driver.Parity);
            Assert.Equal(StopBits.Two, driver.StopBits);
            Assert.Equal(new Version(2, 18, 8, 0), driver.DriverVersion);
            Assert.Equal(new Version(3, 1, 21, 0), driver.LibraryVersion);
            Assert.Equal(1u, driver.GetDeviceInfoList()[0].Flags);
            driver.Close();
            Assert.False(driver.IsOpen);
            Assert.Equal(new Version(0, 0, 0, 0), driver.DriverVersion);
        }

        [Fact]
        public void UnknownSerialNumbersAndBadSettingsLeaveThePortClosed()
        {
            // An unknown serial number makes Open fail quietly rather than throw, so IsOpen is the
            // only signal.
            driver.SerialNumber = "FT000000";
            driver.Open();
            Assert.False(driver.IsOpen);

            driver.SerialNumber = Adapter().SerialNumber;
            // With a valid adapter, a baud rate of 100 is still refused and the port stays closed.
            driver.BaudRate = 100;
            driver.Open();
            Assert.False(driver.IsOpen);
        }

        [Fact]
        public void BytesTextAndLinesGoRoundTheLoop()
        {
            driver.SerialNumber = Adapter().SerialNumber;
            driver.Encoding = Encoding.ASCII;
            driver.NewLine = "\r\n";
            driver.Open();

            // Offset 1 and count 2 send 0x20 and 0x30, then "AB", then "CD" from the middle of
            // "xCDx", so 6 bytes come back.
            driver.Write(new byte[] { 0x10, 0x20, 0x30, 0x40 }, 1, 2);
            driver.Write("AB");
            driver.Write("xCDx".ToCharArray(), 1, 2);
            Assert.Equal(6, driver.BytesToRead);
            byte[] read = new byte[8];
            // Reading at offset 1 with room for 7 returns the 6 waiting bytes and leaves read[0]
            // and read[7] at zero.
            Assert.Equal(6, driver.Read(read, 1, 8 - 1));
            Assert.Equal(new byte[] { 0, 0x20, 0x30, (byte)'A', (byte)'B', (byte)'C', (byte)'D', 0 }, read);

            driver.WriteLine("?");
            driver.WriteLine("Synchronized");
            Assert.Equal("?", driver.ReadLine());
            Assert.Equal("Synchronized", driver.ReadLine());
            // With nothing left on the loop, ReadLine returns an empty string once the 200 ms
            // timeout runs out.
            Assert.Equal(string.Empty, driver.ReadLine());

            // With no time limit ReadLine still returns a line that is on the line.
            driver.ReadTimeout = 0;
            driver.WriteLine("12000");
            Assert.Equal("12000", driver.ReadLine());

            driver.Write("rest");
            // The loop may already have moved "rest" into the input side, so both buffers are
            // cleared before the count is checked.
            driver.DiscardOutBuffer();
            driver.DiscardInBuffer();
            Assert.Equal(0, driver.BytesToRead);

            driver.Write("before reset");
            // Reset reports FT_OK and also empties the input that "before reset" filled.
            Assert.Equal(FTDIDriver.FT_STATUS.FT_OK, driver.Reset());
            Assert.Equal(0, driver.BytesToRead);
        }

        [Fact]
        public void PortsOfBothKindsSortByNameAndShowTheirName()
        {
            var ports = new List<ISerialPort> { new FTDIDriver { PortName = "US232R", SerialNumber = "FT4A2B3C" }, new NetSerialPort("COM3"), new FTDIDriver { PortName = "COM1" } };
            // Sort orders the mixed FTDIDriver and NetSerialPort items by PortName: COM1, COM3,
            // US232R.
            ports.Sort();
            Assert.Equal(new[] { "COM1", "COM3", "US232R" }, ports.Select(p => p.PortName));
            // With no friendly name, DisplayName keeps a space before the period. With a friendly
            // name set, the name follows a colon.
            Assert.Equal("US232R . Serial number: FT4A2B3C", ports[2].DisplayName);
            ports[2].FriendlyName = "FTDI USB Serial Converter";
            Assert.Equal("US232R: FTDI USB Serial Converter. Serial number: FT4A2B3C", ports[2].DisplayName);
        }
    }
}
