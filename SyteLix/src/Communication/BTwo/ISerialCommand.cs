namespace SyteLix.Communication.BTwo
{
    /// <summary>
    /// Defines the interface of the serial command.
    /// </summary>
    public interface ISerialCommand
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        BTwoCommandStatus Status { get; set; }

        /// <summary>
        /// Creates the specified byte array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        int Create(byte[] data);

        /// <summary>
        /// Parse the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        bool Parse(byte[] data);
    }
}
