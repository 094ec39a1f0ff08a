/*
 * Looks up the device's ANDROID_ID through the current Unity activity's content resolver and
 * Settings.Secure, then uses Unity's own device identifier when that lookup gives null or an empty
 * string.
 */
using UnityEngine;

namespace Rebar.Util
{
	public static class DeviceUID
	{
		/// <summary>
		/// The device's ANDROID_ID. Off Android, Unity's device identifier.
		/// </summary>
		public static string GetAndroidID()
		{
			string id = null;
			using ( AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
			using ( AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
			{
				// Without a current activity, id stays null, so the fallback below supplies the
				// result.
				if ( activity != null )
				{
					using ( AndroidJavaObject resolver = activity.Call<AndroidJavaObject>( "getContentResolver" ) )
					using ( AndroidJavaClass secure = new AndroidJavaClass( "android.provider.Settings$Secure" ) )
					{
						id = secure.CallStatic<string>( "getString", resolver, "android_id" );
					}
				}
			}

			if ( string.IsNullOrEmpty( id ) )
			{
				id = SystemInfo.deviceUniqueIdentifier;
			}
			return id;
		}
	}
}
