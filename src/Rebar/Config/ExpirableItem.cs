using System;
using System.Collections.Generic;

namespace Rebar.Config
{
	/// <summary>
	/// An item that is owned for a while, from a start date to the date this item works out.
	/// </summary>
	public abstract class ExpirableItem : Item
	{
		protected ExpirableItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) { }

		public abstract DateTime CalculateExpirationDate(DateTime startDate);
	}
}
