namespace SyteLix.Communication.BTwo
{
	/// <summary>
	///  Client-Status.
	/// </summary>
	public enum BTwoClientStatus
	{
        /// <summary>
        /// NONE is the state before any result exists.
        /// </summary>
        NONE,
		SUCCESS,
		TIMEOUT
	}
}
