/*
 * Reads and writes numbered MilchMobil parameters over the BTwo protocol: eight switch positions
 * and a calibration value, selected by Parameter. The base class holds Parameter, Quantity and
 * Status. The get command sends 0x15 and reads a 32-bit value from the reply; the set command
 * sends 0x14 with Quantity and accepts only acknowledges.
 */
using System;
using System.Text;

namespace SyteLix.Communication.BTwo
{
    public abstract class MilchMobilParametersCommandBase : ISerialCommand
    {
        /// <summary>
        /// Each enum value is the byte sent right after the command code.
        /// </summary>
        public enum MilchMobilParameter
        {
            SwitchPosition1 = 0,
            SwitchPosition2 = 1,
            SwitchPosition3 = 2,
            SwitchPosition4 = 3,
            SwitchPosition5 = 4,
            SwitchPosition6 = 5,
            SwitchPosition7 = 6,
            SwitchPosition8 = 7,
            CalibrationValue = 8
        }

        #region ISerialCommand Member

        public abstract int Create(byte[] data);

        public abstract bool Parse(byte[] data);

        public int Quantity { get; set; }
        public MilchMobilParameter Parameter { get; set; }

        public BTwoCommandStatus Status
        {
            get;
            set;
        }

        #endregion
    }

    public class MilchMobilGetParametersCommand : MilchMobilParametersCommandBase
    {
        public override int Create(byte[] data)
        {
            data[0] = 0x15;
            data[1] = (byte)Parameter;
            return 2;
        }

        public override bool Parse(byte[] data)
        {
            byte result = data[0];

            switch (result)
            {
                case 0x02: // POS_ACK
                    Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
                    return true;

                case 0x03: // NEG_ACK
                    Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
                    return true;

                case 0x15: // MILCHM_GET
                    // Reply bytes 2 to 5 are big-endian. Reversing them suits BitConverter, which
                    // reads in host byte order, so this relies on a little-endian host; for
                    // example, 00 00 01 2C gives 300.
                    Quantity = BitConverter.ToInt32(new byte[] { data[5], data[4], data[3], data[2] }, 0);
                    Status = BTwoCommandStatus.SUCCESS;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    break;
            }

            return false;
        }
    }

    public class MilchMobilSetParametersCommand : MilchMobilParametersCommandBase
    {
        public override int Create(byte[] data)
        {
            data[0] = 0x14;
            data[1] = (byte)Parameter;
            // Quantity goes out most significant byte first, taken in reverse from BitConverter's
            // little-endian bytes; 300 is sent as 00 00 01 2C.
            data[2] = BitConverter.GetBytes(Quantity)[3];
            data[3] = BitConverter.GetBytes(Quantity)[2];
            data[4] = BitConverter.GetBytes(Quantity)[1];
            data[5] = BitConverter.GetBytes(Quantity)[0];
            return 6;
        }

        public override bool Parse(byte[] data)
        {
            switch (data[0])
            {
                case 0x02: // POS_ACK
                    Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
                    return true;

                case 0x03: // NEG_ACK
                    Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    break;
            }

            return false;
        }
    }
}
