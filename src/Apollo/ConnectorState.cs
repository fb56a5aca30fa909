namespace Apollo
{
	/// <summary>
	/// The connector's state, as ResultEventOnStateChanged reports it.
	/// </summary>
	public enum ConnectorState
	{
	}
}
