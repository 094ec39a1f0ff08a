using System;

namespace Rebar.Saving
{
	/// <summary>
	/// One purchase, redeemed promo code or trust fund, kept in the save under its identifier (the
	/// store's purchase ID or the code) so that it is counted once, even across merged saves.
	/// </summary>
	[Serializable]
	public class TransactionData : ReflectionSerializable
	{
		public string Identifier;
		public DateTime Date;

		/// <summary>
		/// Where it came from: the store product ID, or the promo code's category.
		/// </summary>
		[Optional]
		public string Source;

		[Optional]
		private AwardData contents;

		public TransactionData(ISaveGameBase game, string identifier, DateTime date)
		{
			Identifier = identifier;
			Date = date;
		}

		private TransactionData()
		{
		}

		/// <summary>
		/// The transaction keeps its own copy of what it is given, with any trust fund starting on
		/// the transaction's date, so that withdrawals never change the catalog's award.
		/// </summary>
		public AwardData Contents
		{
			get { return contents; }
			set
			{
				contents = value == null ? null : value.Copy();
				if (contents != null)
				{
					foreach (AwardEntry entry in contents)
					{
						AwardEntryTrustFund trustFund = entry as AwardEntryTrustFund;
						if (trustFund != null)
						{
							trustFund.StartDate = Date;
						}
					}
				}
			}
		}
	}
}
