/*
 * Holds the store source label that coin pack purchases report.
 */
using UnityEngine;
using Rebar;
using Rebar.Config;
using Rebar.Analytics;
using Rebar.Util;

public class CoinPacksMenuController : SceneOverlay
{
	public string StoreSource;
}
