using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ai
{
	/// <summary>A set of ordinal values, as the sets of the original code.</summary>
	[ComVisible(true)]
	public sealed class Set<T>
	{
		private readonly HashSet<T> FItems;

		public Set(params T[] Items)
		{
			FItems = new HashSet<T>(Items);
		}

		public static bool op_In(T Value, Set<T> Set)
		{
			return Set != null && Set.FItems.Contains(Value);
		}
	}
}
