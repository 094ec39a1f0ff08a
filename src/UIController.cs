using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// The game scene's interface: where sub-menus go, and the currency awards that coin animators
/// show. The Award… calls add to the balance; the Awarded… calls only show an amount that is
/// already in it.
/// </summary>
public class UIController : MonoBehaviour
{
	public const string AwardCurrencyDuringPlayNotification = "UIControllerAwardCurrencyDuringPlayNotification";
	public const string AwardCurrencyDuringUINotification = "UIControllerAwardCurrencyDuringUINotification";
	public const string GameSpaceKey = "UIControllerGameSpaceKey";
	public const string CurrencyAmountKey = "UIControllerCurrencyAmountKey";
	public const string SourceKey = "UIControllerSourceKey";
	public const string PositionKey = "UIControllerPositionKey";

	public RectTransform SubmenuRoot;
	public Camera GameCamera;

	public static void AwardCurrencyDuringGameplay(int amount, string source = "designConsole")
	{
		Premium.AwardInGame(amount, source);
		AwardedCurrencyDuringGameplay(amount, source);
	}

	public static void AwardedCurrencyDuringGameplay(int amount, string source)
	{
		NotificationCenter.DefaultCenter.PostNotification(AwardCurrencyDuringPlayNotification, null, new Dictionary<string, object>
		{
			{ GameSpaceKey, true },
			{ CurrencyAmountKey, amount },
			{ SourceKey, source },
		});
	}

	public static void AwardCurrencyDuringUI(int amount, Vector3 position)
	{
		Premium.AwardInGame(amount, "designConsole");
		AwardedCurrencyDuringUI(amount, position);
	}

	/// <summary>
	/// The finished callback runs once the coins have been shown.
	/// </summary>
	public static void AwardedCurrencyDuringUI(int amount, Vector3 position, Action finished = null)
	{
		NotificationCenter.DefaultCenter.PostNotification(AwardCurrencyDuringUINotification, null, new Dictionary<string, object>
		{
			{ GameSpaceKey, false },
			{ CurrencyAmountKey, amount },
			{ PositionKey, position },
		});
		if (finished != null)
		{
			finished();
		}
	}

	/// <summary>
	/// Maps a point in the game world to the interface's viewport space (0 to 1 on each axis).
	/// </summary>
	public Vector2 GamePositionToUIPosition(Vector2 gamePosition)
	{
		var camera = GameCamera ? GameCamera : Camera.main;
		return camera ? (Vector2)camera.WorldToViewportPoint(gamePosition) : gamePosition;
	}

	private static Rebar.Saving.Currency Premium
	{
		get { return ObleViaSaveManager.Instance.CurrentSaveGame.Currency.GetCurrency(CurrencyType.Premium); }
	}
}
