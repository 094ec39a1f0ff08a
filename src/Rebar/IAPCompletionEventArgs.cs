using System;

namespace Rebar
{
	/// <summary>
	/// The outcome of a purchase: the purchase when it succeeded, else whether the player canceled,
	/// the error, and whether it might have gone through after all.
	/// </summary>
	public class IAPCompletionEventArgs : EventArgs
	{
		public IAPCompletionEventArgs(IAPPurchase purchase)
		{
			Success = true;
			Purchase = purchase;
		}

		public IAPCompletionEventArgs(bool canceled, string error, bool mightHaveSucceeded)
		{
			Success = false;
			Canceled = canceled;
			Error = error;
			MightHaveSucceeded = mightHaveSucceeded;
		}

		public bool Success { get; private set; }
		public bool Canceled { get; private set; }
		public string Error { get; private set; }
		public bool MightHaveSucceeded { get; private set; }
		public IAPPurchase Purchase { get; private set; }
	}
}
