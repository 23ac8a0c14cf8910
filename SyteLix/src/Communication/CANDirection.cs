namespace SyteLix.Communication
{
    /// <summary>
    /// Values of CANMessage.Direction: a command to a node is 1, a node's reply is 0.
    /// </summary>
    public static class CANDirection
    {
        public const int SlaveToMaster = 0;
        public const int MasterToSlave = 1;
    }

    /// <summary>
    /// Values of CANMessage.Priority: commands go out with 1, replies come back with 2.
    /// </summary>
    public static class CANPriority
    {
        public const int High = 1;
        public const int Low = 2;
    }
}
