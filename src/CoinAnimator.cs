using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows currency awards as they arrive. Subclasses choose which awards they show and how.
/// </summary>
public class CoinAnimator : MonoBehaviour
{
	public Text BalanceText;

	/// <summary>
	/// The amount shown so far by this animator.
	/// </summary>
	public int Awarded { get; private set; }

	public void AnimateCurrency(int delta)
	{
		Awarded += delta;
		var saveGame = ObleViaSaveManager.Instance.CurrentSaveGame;
		int balance = saveGame == null ? 0 : saveGame.Currency.GetCurrency(CurrencyType.Premium).DisplayBalance;
		if (BalanceText)
		{
			BalanceText.text = balance.ToString();
		}
		UpdateCurrency(delta, balance, true);
	}

	protected virtual void UpdateCurrency(int awarded, int balance, bool animating)
	{
	}
}
