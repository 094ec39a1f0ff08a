using System;

namespace Rebar
{
	/// <summary>
	/// The end of a store purchase: either the purchase (Success), or a cancel or an error.
	/// </summary>
	public class IAPCompletionEventArgs : EventArgs
	{
		public IAPCompletionEventArgs( IAPPurchase purchase )
		{
			Success = true;
			Purchase = purchase;
		}

		/// <summary>
		/// mightHaveSucceeded is set when the store lost track of a purchase that may still go
		/// through (and arrive later as a success).
		/// </summary>
		public IAPCompletionEventArgs( bool canceled, string error, bool mightHaveSucceeded )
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
