using System.Linq;

namespace SyteLix.Communication.MCNet
{
    /// <summary>
    /// Represents a MC-NET instruction set.
    /// </summary>
    public interface IInstructionSet
    {
        /// <summary>
        /// Gets the length of the byte array received from the server.
        /// </summary>
        /// <value>The length of the answer.</value>
        int AnswerLength { get; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        MCNetCommandStatus Status { get; }

        /// <summary>
        /// Creates a byte array from the commands.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        int Create(byte[] data);

        /// <summary>
        /// Parse the byte array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="count">The count.</param>
        void Parse(byte[] data, int count);
    }
}
