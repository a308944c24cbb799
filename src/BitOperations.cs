namespace System.Numerics
{
	/// <summary>
	/// The one member of .NET's BitOperations that net48 lacks and the plug-in calls.
	/// </summary>
	internal static class BitOperations
	{
		public static int LeadingZeroCount(uint value)
		{
			var count = 32;
			while (value != 0)
			{
				value >>= 1;
				count--;
			}
			return count;
		}
	}
}
