using System;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// Expirable items of a save (e.g. a boost that lasts a day): started with a date, active until
	/// the date their catalog entry works out from it.
	/// </summary>
	public class ExpirablesManager
	{
		private readonly ISaveGameBase game;

		public ExpirablesManager(ISaveGameBase game)
		{
			this.game = game;
		}

		/// <summary>
		/// Starting an item that is still active extends it from its current expiration date.
		/// </summary>
		public void Start(string id, DateTime startDate)
		{
			ExpirableItem item = ConfigurationFile.Instance.Expirables.Get(id);
			if (item == null)
			{
				UnityEngine.Debug.LogError("Unknown expirable item " + id);
				return;
			}
			DateTime current = GetExpirationDate(id);
			game.GameDataBase.Expirables[id] = item.CalculateExpirationDate(current > startDate ? current : startDate);
		}

		public bool IsActive(string id)
		{
			return GetExpirationDate(id) > GameTime.Now;
		}

		/// <summary>
		/// DateTime.MinValue for an item never started.
		/// </summary>
		public DateTime GetExpirationDate(string id)
		{
			DateTime date;
			return game.GameDataBase.Expirables.TryGetValue(id, out date) ? date : DateTime.MinValue;
		}
	}
}
