/*
 * Settings packs the two saves and the resolution key into a dictionary under private keys, and
 * LoadScene reads them back by the same keys, so a scene's user info should come from Settings.
 * KeepLocal and KeepRemote pass on the key that LoadScene stored.
 */
using System.Collections.Generic;
using Rebar.Saving;

/// <summary>
/// Shows a save conflict between this device and the cloud, and hands the player's choice back to
/// the save manager under the conflict's resolution key.
/// </summary>
public class ConflictSceneController : SceneController
{
	public const string ConflictSceneLoadedNotification = "ConflictSceneLoaded";
	private const string LocalKey = "local";
	private const string RemoteKey = "remote";
	private const string ResolutionKeyKey = "resolutionKey";

	public MainData Local { get; private set; }
	public MainData Remote { get; private set; }
	private string resolutionKey;

	protected override string NotificationName
	{
		get { return ConflictSceneLoadedNotification; }
	}

	public static Dictionary<string, object> Settings(MainData local, MainData remote, string resolutionKey)
	{
		return new Dictionary<string, object>
		{
			{ LocalKey, local },
			{ RemoteKey, remote },
			{ ResolutionKeyKey, resolutionKey },
		};
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
		// A missing key throws KeyNotFoundException, and a value of another type throws
		// InvalidCastException.
		Local = (MainData)userInfo[LocalKey];
		Remote = (MainData)userInfo[RemoteKey];
		resolutionKey = (string)userInfo[ResolutionKeyKey];
	}

	/// <summary>
	/// Until LoadScene has run, resolutionKey is still null.
	/// </summary>
	public void KeepLocal()
	{
		ObleViaSaveManager.Instance.ResolveConflict(resolutionKey, ConflictResolution.LocalResolution);
	}

	public void KeepRemote()
	{
		ObleViaSaveManager.Instance.ResolveConflict(resolutionKey, ConflictResolution.RemoteResolution);
	}
}
