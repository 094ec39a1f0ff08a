/*
 * Entry point for the Facebook account dialog. It reads the Facebook provider's authentication
 * state and the save game's linked identity, then starts the matching sign-in, sign-out or
 * sign-in-error flow. States that are mid-transition only queue an informational dialog and invoke
 * the completion callback at once. The callback is passed down to each flow, which calls it
 * through DoCallback when it finishes.
 */
using Rebar.Saving;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;
using Time = UnityEngine.Time;

public static class FacebookSigninDialogManager {

	public delegate void FacebookDialogCompleteCallback();
	
	public static void DisplayFacebookDialog(SaveGame saveGame, MessageQueue queue, 
		FacebookDialogCompleteCallback runWhenFlowCompletes)
	{
		// What is our type of Facebook profile?
		switch (IdentityProviderFacebook.Instance.AuthenticationState) {
			case IdentityProvider.State.Authenticated:
				// Get the appropriate profile card.
				if (SignedIntoWrongAccount(saveGame)) {
					Debug.Log("Signed into the wrong account.");
					// switchAccount is true here, so the error flow offers to switch accounts
					// instead of continuing without saving.
					new FacebookSigninErrorFlow(saveGame, true, queue, runWhenFlowCompletes).StartFlow();
				} else {
					new FacebookSignoutFlow(saveGame, queue, runWhenFlowCompletes).StartFlow();
				}
				break;
			case IdentityProvider.State.NotAuthenticated:
				// Comparing provider keys detects a save that is already tied to Facebook while
				// the session is signed out.
				if (saveGame.Identity.Provider == IdentityProviderFacebook.Instance.ProviderKey)
				{
					Debug.Log("Not signed in, but game data is linked to Facebook");
					new FacebookSigninErrorFlow(saveGame, true, queue, runWhenFlowCompletes).StartFlow();
				} else {				
					new FacebookSigninFlow(saveGame, queue, runWhenFlowCompletes).StartFlow();
				}
				break;
			case IdentityProvider.State.PreviouslyAuthenticated:
				queue.QueueMessage(
					new DialogMessage("Unexpected error. Try again later."), null);
				DoCallback(runWhenFlowCompletes);
				break;
			case IdentityProvider.State.RestoringSession:
				queue.QueueMessage(
					new DialogMessage("Still trying to restore your last session. Try again later.", "Restoring session"), null);
				DoCallback(runWhenFlowCompletes);
				break;
			case IdentityProvider.State.SigningIn:
				queue.QueueMessage(
					new DialogMessage("Still signing in. Try again later", "Signing in"), null);
				DoCallback(runWhenFlowCompletes);
				break;
			case IdentityProvider.State.SigningOut:
				queue.QueueMessage(
					new DialogMessage("Still signing out. Try again later", "Signing out"), null);
				DoCallback(runWhenFlowCompletes);
				break;
		}
	}
	
	/// <summary>
	/// True when the save's identity ID differs from the signed-in Facebook identity.
	/// </summary>
	private static bool SignedIntoWrongAccount(SaveGame saveGame) {
		var facebookAccountID = IdentityProviderFacebook.Instance.Identity;
		var localProfileID = saveGame.Identity.ID;
		return localProfileID != facebookAccountID;		
	}
	
	public static void DoCallback(FacebookDialogCompleteCallback callback)
	{
		if (callback != null)
		{
			callback ();
		}
	}
}
