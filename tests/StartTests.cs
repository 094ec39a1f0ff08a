using System;
using System.IO;
using System.Reflection;
using DaveyM69.Components;
using Rebar.Saving;
using Stubs.Ntp;
using Rebar.Util;
using UnityEngine;
using Xunit;

public class StartTests
{
	static void StartGame(string data)
	{
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Engine.DataPath = data;
		Engine.Reset();
		Scenes.Register();
		Engine.LoadScene(Scenes.First);
		Engine.Frames(5);
	}

	// The first scene runs every start-up step, as the host builds it; a second start with the
	// same data folder reads the first one's save.
	[Fact]
	public void FirstSceneStartsTheGameAndASecondStartFindsTheSave()
	{
		string data = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
		// The host starts the NTP replacement before the first scene; so does this test.
		using var ntp = new NtpResponder(0);
		ntp.Start();
		SNTPClient.ServerOverride = "127.0.0.1:" + ntp.Port;
		TimeManager.UnitTestResetInstance();
		StartGame(data);
		Assert.True(EvaluatorVariables.Instance.HasVariable("OutingsSinceLastBoost"));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainSceneController>().SaveGame);
		var coins = ObleViaSaveManager.Instance.CurrentSaveGame.Currency.GetCurrency(CurrencyType.Premium);
		coins.AwardInGame(123, "test");
		int balance = coins.Balance;
		ObleViaSaveManager.Instance.SaveData(false);
		Engine.Quit();

		StartGame(data);
		Assert.Equal(balance, ObleViaSaveManager.Instance.CurrentSaveGame.Currency.GetCurrency(CurrencyType.Premium).Balance);
		Engine.Quit();
	}
}
