using System;

namespace SyteLix.Exceptions
{
    /// <summary>
    /// The machine code of a feeder does not have the form that its version is read from.
    /// </summary>
    public class InvalidMachineCodeException : FTApplicationException
    {
        public InvalidMachineCodeException(string machineCode)
            : base("Invalid machine code: " + machineCode, null)
        {
            Data.Add("MachineCode", machineCode);
        }
    }
}
