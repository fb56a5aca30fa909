namespace Apollo
{
	/// <summary>
	/// Outcome code carried by a Result; gcloud_init returns one of these as an int.
	/// </summary>
	public enum ErrorCode
	{
		Success = 0,
		InvalidArgument = 1,
		Unknown = 2,
		InnerError = 3
	}
}
