namespace Apollo
{
	/// <summary>
	/// Settings that a caller hands to ITdir.Initialize.
	/// </summary>
	public class TdirInitInfo
	{
	}
}
