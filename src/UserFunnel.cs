/*
 * Defines the onboarding funnel for analytics and feeds events into it. Initialize must run before
 * the other calls. It builds the ordered funnel of screen, tutorial-step and tutorial events,
 * creates the shared tutorial-completion parameters, hands the order to UserFunnelLogger and
 * subscribes to tutorial and save-reload notifications. Handlers and public methods then activate
 * funnel events by name, and the funnel is exited once the sign-in tutorial has been seen.
 */
using System.Collections.Generic;
using Rebar.Analytics;
using Rebar.Util;

public static class UserFunnel
{
	private const string LoadingScreenShownEvent = "Loading Screen Shown";
	private const string MainMenuScreenShownEvent = "Main Menu Shown";
	/// <summary>
	/// Set in Initialize and changed by TutorialFinished, so TutorialFinished needs Initialize to
	/// have run.
	/// </summary>
	private static EventParameters TutorialFinishedParameters;
	/// <summary>
	/// Only tutorials in this list are forwarded to the funnel, and they match the names added to
	/// the order.
	/// </summary>
	private static List<Tutorial> LoggedTutorials = new List<Tutorial>()
	{
		Tutorial.Controls,
		Tutorial.FreeGift,
		Tutorial.SledShopUpgrades,
		Tutorial.GoToNextLevel,
		Tutorial.SledShopSleds
	};
	private static List<TutorialStep> LoggedTutorialSteps = new List<TutorialStep>()
	{
		TutorialStep.ControlStart,
		TutorialStep.ControlForward,
		TutorialStep.ControlReverse,
		TutorialStep.ControlSpinCCW,
		TutorialStep.ControlSpinCW,
		TutorialStep.ControlTrick,
		TutorialStep.ControlTrickHold,
		TutorialStep.ControlLand,
		TutorialStep.ControlSmash,
		TutorialStep.ControlHop,
		TutorialStep.ControlAvoid,
		TutorialStep.ControlEnd
	};
	public static void Initialize()
	{
		var order = new UserFunnelLogger.UserFunnelOrder();
		order.Add(LoadingScreenShownEvent);
		// Event names are enum ToString values and must match the names the notification handlers
		// activate.
		order.AddTutorial(TutorialStep.ControlStart.ToString());
		order.AddTutorial(TutorialStep.ControlForward.ToString());
		order.AddTutorial(TutorialStep.ControlReverse.ToString());
		order.AddTutorial(TutorialStep.ControlSpinCCW.ToString());
		order.AddTutorial(TutorialStep.ControlSpinCW.ToString());
		order.AddTutorial(TutorialStep.ControlTrick.ToString());
		order.AddTutorial(TutorialStep.ControlTrickHold.ToString());
		order.AddTutorial(TutorialStep.ControlLand.ToString());
		order.AddTutorial(TutorialStep.ControlSmash.ToString());
		order.AddTutorial(TutorialStep.ControlHop.ToString());
		order.AddTutorial(TutorialStep.ControlAvoid.ToString());
		order.AddTutorial(TutorialStep.ControlEnd.ToString());
		order.AddTutorial(Tutorial.Controls.ToString());
		order.Add(MainMenuScreenShownEvent);
		// The Controls completion comes before the main menu event, and the remaining tutorials
		// follow it.
		order.AddTutorial(Tutorial.FreeGift.ToString());
		order.AddTutorial(Tutorial.SledShopUpgrades.ToString());
		order.AddTutorial(Tutorial.GoToNextLevel.ToString());
		order.AddTutorial(Tutorial.SledShopSleds.ToString());
		TutorialFinishedParameters = new EventParameters(AnalyticsTarget.UnityFacebook, "fb_mobile_tutorial_completion");
		order.Add("fb_mobile_tutorial_completion", TutorialFinishedParameters);
		
		UserFunnelLogger.SetUserFunnelOrder(order);
		
		NotificationCenter.DefaultCenter.AddObserver(TutorialEnded, "TutorialEnded");
		NotificationCenter.DefaultCenter.AddObserver(TutorialProgressed, "TutorialProgressed");
		NotificationCenter.DefaultCenter.AddObserver(NewCognitoDataLoaded, "SaveManagerDataDidReload");
	}
	
	private static void TutorialEnded(Notification note)
	{
		// The notification must carry a Tutorial under "tutorial"; tutorials not in the list are
		// ignored.
		Tutorial tutorial = (Tutorial)note.UserInfo["tutorial"];
		if(LoggedTutorials.Contains(tutorial))
		{
			UserFunnelLogger.ActivateFunnelEvent(tutorial.ToString());
		}
	}
	private static void TutorialProgressed(Notification note)
	{
		// Uses the same key as TutorialEnded, but the value is a TutorialStep.
		TutorialStep tutorial = (TutorialStep)note.UserInfo["tutorial"];
		if(LoggedTutorialSteps.Contains(tutorial))
		{
			UserFunnelLogger.ActivateFunnelEvent(tutorial.ToString());
		}
	}
	public static void LoadingScreenShown()
	{
		UserFunnelLogger.ActivateFunnelEvent(LoadingScreenShownEvent);
	}
	public static void MainMenuShown()
	{
		UserFunnelLogger.ActivateFunnelEvent(MainMenuScreenShownEvent);
	}
	public static void TutorialFinished(bool loggedInToFacebook)
	{
		// The flag is written into the shared parameters before activation, so the completion
		// event carries it as 1 or 0.
		TutorialFinishedParameters["usedFacebook"] = loggedInToFacebook ? 1 : 0;
		
		UserFunnelLogger.ActivateFunnelEvent("fb_mobile_tutorial_completion");
	}
	public static void ExitFunnel()
	{
		UserFunnelLogger.ExitFunnel();
	}
	public static void ExitFunnelIfCompleteInGame(SaveGame saveGame)
	{
		// Once the sign-in tutorial has been seen, onboarding is treated as finished and the
		// funnel is exited.
		if(saveGame.Tutorials.HasSeenTutorial(Tutorial.SignIn))
		{
			ExitFunnel();
		}
	}
	public static void NewCognitoDataLoaded(Rebar.Util.Notification note)
	{
		ExitFunnelIfCompleteInGame(ObleViaSaveManager.Instance.CurrentSaveGame);
	}
}

internal static class UserFunnelOrderAdditions
{
	private const string TutorialShownEvent = "Tutorial Message Shown";
	private const string MessageKey = "message";
	/// <summary>
	/// Registers message as a funnel event whose parameters carry it under "message" with the event
	/// name "Tutorial Message Shown", and returns those parameters.
	/// </summary>
	public static EventParameters AddTutorial(this UserFunnelLogger.UserFunnelOrder order, string message)
	{
		EventParameters tutorialMessagePopupParameters = new EventParameters(AnalyticsTarget.UnityFacebook, TutorialShownEvent);
		tutorialMessagePopupParameters.Add(MessageKey, message);
		order.Add(message, tutorialMessagePopupParameters);
		return tutorialMessagePopupParameters;
	}
}
