/*
 * Turns each PromoCodeResult into user-facing text through two extension methods, one for the
 * message and one for the title. Both switches list the same named results, and any other value
 * falls back to a generic error string.
 */
namespace Rebar.Saving {
	/// <summary>
	/// Helper functions for processing a PromoCodeResult
	/// </summary>
	public static class PromoCodeResultExtensions {
		/// <summary>
		/// Get an error message related to a specified promoCodeResult
		/// </summary>
		public static string GetErrorMessage(this PromoCodeResult result) {
			switch (result) {
				case PromoCodeResult.AlreadyRedeemedLocally:
					return "You already redeemed this code.";
				case PromoCodeResult.AlreadyRedeemedRemote:
					return "This code has already been redeemed.";
				case PromoCodeResult.Unavailable:
					return "The code could not be redeemed. Check your internet connection and try again.";
				case PromoCodeResult.InvalidCode:
					return "The code is invalid. Check spelling and try again.";
				case PromoCodeResult.Inactive:
					return "This code is currently inactive, but will activate soon.";
				case PromoCodeResult.Expired:
					return "This code has passed its expiration date.";
				case PromoCodeResult.Success:
					return "Success";
				// Catches any value not named above, such as an integer cast to PromoCodeResult.
				default:
					return "An unknown error occurred trying to redeem the code.";
			}
		}

		/// <summary>
		/// Get the recommended title for the specified promoCodeResult
		/// </summary>
		public static string GetErrorTitle(this PromoCodeResult result) {
			switch (result) {
				// Both redeemed cases share one title; only the message tells a local redemption
				// from a remote one.
				case PromoCodeResult.AlreadyRedeemedLocally:
				case PromoCodeResult.AlreadyRedeemedRemote:
					return "Code Used";
				case PromoCodeResult.Unavailable:
					return "Connection Error";
				case PromoCodeResult.InvalidCode:
					return "Invalid Code";
				case PromoCodeResult.Inactive:
					return "Inactive Code";
				case PromoCodeResult.Expired:
					return "Expired Code";
				case PromoCodeResult.Success:
					// Success has no title, though its message is "Success", so callers can check
					// for an empty title.
					return string.Empty;
				default:
					return "Error";
			}
		}
	}
}
