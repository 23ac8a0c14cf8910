/*
 * Requests the version string of one numbered software part over the BTwo serial protocol and
 * turns the reply into a Version. Create builds the two-byte request, and Parse interprets the
 * reply by its first byte, setting Status for acknowledges, rejections and the version answer.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteLix.Communication.BTwo
{
    public class AllSoftwareVersionCommand : ISerialCommand
    {
        public AllSoftwareVersionCommand(int softwareID)
        {
            SoftwareID = softwareID;
        }

        public Version SoftwareVersion { get; private set; }
        public String SoftwareName { get; private set; }
        public int SoftwareID { get; set; }
        public BTwoCommandStatus Status { get; set; }


        /// <summary>
        /// The request is the command code followed by the low byte of SoftwareID; the return value
        /// is the number of bytes used.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x16; // ALL_SW_VERSION
            data[1] = (byte)SoftwareID;
            return 2;
        }

        public bool Parse(byte[] data)
        {
            switch (data[0])
            {
                case 0x02: // POS_ACK
                    Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
                    return true;

                case 0x03: // NEG_ACK
                    Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
                    return true;

                case 0x16: // ALL_SW_VERSION
                    // The reply must echo the requested ID and carry 0x01 in the next byte;
                    // otherwise it is rejected as a wrong parameter.
                    if (data[1] != SoftwareID)
                    {
                        Status = BTwoCommandStatus.WRONG_PARAMETER;
                        return false;
                    }

                    if (data[2] != 0x01)
                    {
                        Status = BTwoCommandStatus.WRONG_PARAMETER;
                        return false;
                    }

                    StringBuilder version = new StringBuilder(15);
                    version.Append(Encoding.ASCII.GetString(data, 3, 15));
                    
                    // Skips any prefix and takes the first pair of two-digit groups, plus an
                    // optional three-digit build or three spaces. For example, "V01.02.003" yields
                    // 1.2.3, while "01.02.   " leaves the build at 0 because TryParse fails on
                    // spaces; with no match the version becomes 0.0.0.0.
                    Regex regex = new Regex(@"^.*?(\d{2})\.(\d{2})(\.(\d{3}|   ))?");
                    Match match = regex.Match(version.ToString());

                    int major = 0;
                    int minor = 0;
                    int build = 0;

                    if (match.Success)
                    {
                        if (!String.IsNullOrEmpty(match.Groups[1].Value))
                            Int32.TryParse(match.Groups[1].Value, out major);

                        if (!String.IsNullOrEmpty(match.Groups[2].Value))
                            Int32.TryParse(match.Groups[2].Value, out minor);

                        if (!String.IsNullOrEmpty(match.Groups[4].Value))
                            Int32.TryParse(match.Groups[4].Value, out build);
                    }

                    SoftwareVersion = new Version(major, minor, build, 0);

                    Status = BTwoCommandStatus.SUCCESS;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    // Unlike the other reply codes, this one falls through and returns false after
                    // recording the status.
                    SoftwareVersion = new Version("0.0.0.0");
                    break;
            }

            return false;
        }
    }
}
