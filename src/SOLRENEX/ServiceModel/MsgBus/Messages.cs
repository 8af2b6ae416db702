namespace SOLRENEX.ServiceModel.MsgBus
{
	/// <summary>
	/// Error code of a plain reply to a command that went well
	/// </summary>
	public static class Messages
	{
		/// <summary>
		/// As a const, its value is compiled into every caller.
		/// </summary>
		public const int Response = ErrorCode.OK;
	}
}
