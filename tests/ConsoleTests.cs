// The design console. It stays locked behind ClickableLogo's password check; screens are
// driven here as the toggler would show them once enabled, through IMGUI clicks and entries.
using System;
using System.IO;
using Rebar.Util.DesignConsole;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class ConsoleTests
{
	[Fact]
	public void ConsoleStaysLockedWhateverPasswordIsSaved()
	{
		// A fresh data path and engine reset keep preferences saved by another test from unlocking
		// or shaping this one.
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "console-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		Assert.False(ClickableLogo.CheckSavedPassword());
		PlayerPrefs.SetString("DesignConsolePassword", "password");
		// Even with a password saved, the check stays false, so ShowConsole creates no displayer.
		DesignConsoleToggler.DesignConsoleEnabled = ClickableLogo.CheckSavedPassword();
		DesignConsoleToggler.ShowConsole();
		Assert.False(DesignConsoleToggler.DesignConsoleEnabled);
		Assert.Null(UnityEngine.Object.FindObjectOfType<DesignConsoleDisplayer>());
	}

	[Fact]
	public void MainScreenOpensSoundsAndMovesTheMasterVolume()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "console-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		var mixer = new AudioMixer();
		SoundManager.Initialize(mixer);
		// Chooses the main screen the displayer opens with; the later Back click expects this
		// type.
		DesignConsoleDisplayer.SetMainScreenType<DesignConsoleObleViaMainScreen>();
		var displayer = new GameObject("DesignConsole").AddComponent<DesignConsoleDisplayer>();
		displayer.ShowConsole();
		Engine.Frame();
		Assert.Contains(new GUIRecord("Window", "Design Console"), GUI.Recorded);

		GUI.ClickNext("Sounds");
		// Two frames pass before checking, so the click's screen change has applied.
		Engine.Frames(2);
		Assert.IsType<DesignConsoleSoundsScreen>(displayer.CurrentScreen);

		GUI.EnterNext("Master Volume", "0.5");
		Engine.Frame();
		// The entered 0.5 shows up as -6 both in the configuration and in the mixer's SFXVolume,
		// to three decimal places.
		Assert.Equal(-6f, GameplayConfigurationConstants.Instance.MasterVolume, 3);
		float sfx;
		Assert.True(mixer.GetFloat("SFXVolume", out sfx));
		Assert.Equal(-6f, sfx, 3);

		GUI.ClickNext("Back");
		Engine.Frames(2);
		Assert.IsType<DesignConsoleObleViaMainScreen>(displayer.CurrentScreen);
		// The configuration instance is shared, so the volume is put back to keep later tests
		// unaffected.
		GameplayConfigurationConstants.Instance.MasterVolume = 0f;
	}

	// The date-time editor built from a by-ref callback writes the saved game's own field.
	[Fact]
	public void ScheduleScreenEditsTheNextFreeGiftTimeInPlace()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "console-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		var game = new SaveGame(new GameData(), new PreferencesData(), new Rebar.Saving.IdentityData(), new Rebar.Saving.MergedTransactionDataBase());
		var displayer = new GameObject("DesignConsole").AddComponent<DesignConsoleDisplayer>();
		// The schedule screen is pushed directly, without any main screen.
		displayer.PushScreen(new DesignConsoleBrowseScheduleDataScreen(game));

		GUI.ClickNext("Edit Next Free Gift Time");
		Engine.Frames(2);
		GUI.ClickNext("Set to 1 day from now");
		Engine.Frames(2);
		// The one-minute tolerance absorbs the time between the click and this check.
		Assert.Equal(Rebar.Util.GameTime.Now.AddDays(1), game.GameData.ScheduleData.NextFreeGiftTime, TimeSpan.FromMinutes(1));
	}
}
