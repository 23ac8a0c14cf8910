using System.Linq;

namespace SyteLix.Communication.MCNet
{
    /// <summary>
    /// Communication client via the MC-NET protocol wrapping a FT232R.
    /// </summary>
    public interface IMCNetClient
    {
        /// <summary>
        /// Gets or sets the target address of the server.
        /// </summary>
        /// <value>The target address.</value>
        int TargetAddress { get; set; }

        /// <summary>
        /// Gets or sets the size of the buffer.
        /// </summary>
        /// <value>The size of the buffer.</value>
        int BufferSize { get; set; }

        /// <summary>
        /// Gets or sets the duration in microseconds it waits after
        /// writing a package to answer again.
        /// </summary>
        /// <value>The delay.</value>
        int SendMessageDelay { get; set; }

        /// <summary>
        /// Gets or sets the milliseconds of the acknowledge timeout.
        /// </summary>
        /// <value>The timer acknowledge.</value>
        int TimerAcknowledge { get; set; }
        
        /// <summary>
        /// Gets or sets the milliseconds of the receive timeout.
        /// </summary>
        /// <value>The timer receive.</value>
        int TimerReceive { get; set; }

        /// <summary>
        /// Gets the length of the byte array received from the server.
        /// </summary>
        /// <value>The length of the answer.</value>
        int AnswerLength { get; }

        /// <summary>
        /// Gets the last status.
        /// </summary>
        /// <value>The status.</value>
        MCNetClientStatus Status { get; }

        /// <summary>
        /// Sets a command.
        /// </summary>
        /// <param name="command">The command.</param>
        void SetCommand(IInstructionSet command);        

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <returns></returns>
        MCNetClientStatus Connect();

        /// <summary>
        /// Writes the data.
        /// </summary>
        /// <returns></returns>
        MCNetClientStatus WriteData();

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <returns></returns>
        MCNetClientStatus ReadData();

        /// <summary>
        /// Directly processes a MC-NET command.
        /// </summary>
        void ProcessCommand();
    }
}
