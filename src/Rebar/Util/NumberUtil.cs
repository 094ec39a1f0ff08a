namespace Rebar.Util
{
	public static class NumberUtil
	{
		/// <summary>
		/// True for any value other than 0 (expression results used as booleans).
		/// </summary>
		public static bool IsNonZero( this double value )
		{
			return value != 0.0;
		}
	}
}
