namespace Apollo
{
	/// <summary>
	/// The outcome of a connector operation, as the connector events carry it.
	/// </summary>
	public class ConnectorResult
	{
	}
}
