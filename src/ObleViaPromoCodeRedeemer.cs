using UnityEngine;
using Rebar.Saving;

/// <summary>
/// Promo codes specific to this game.
/// </summary>
public class ObleViaPromoCodeRedeemer : PromoCodeRedeemer
{
    protected override string PromoCodeURLPrefix
    {
        get
        {
            // Promo-code links for this game start with this scheme and path.
            return "oblevia://codes?";
        }
    }

    protected override void ClaimPromoCodes()
    {
        RedeemCodeDialog.ClaimUnclaimedTransactions((SaveGame)SaveGame);
    }

    protected override void DisplayErrorMesssage(PromoCodeResult result)
    {
        // The error is shown as a system alert with one "OK" button.
        MessageQueue.SystemMessages.QueueAlert(result.GetErrorMessage(),
                                               result.GetErrorTitle(),
                                               null,
                                               "OK");
    }
}
