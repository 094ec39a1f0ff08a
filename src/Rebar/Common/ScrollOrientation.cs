/*
 * Two scroll directions: along the horizontal or the vertical axis.
 */
namespace Rebar.Common
{
	public enum ScrollOrientation
	{
		horizontal,
		vertical
	}
}
