/*
 * Route kinds, numbered in declaration order from None = 0 to Name = 4.
 */
namespace Apollo
{

	public enum RouteType
	{
		None,
		Zone,
		Server,
		LoginPosition,
		Name
	}
}
