using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Helper class for checking if the app is running under the Android Monkey tool. 
	/// Android Monkey: http://developer.android.com/tools/help/monkey.html
	/// </summary>
	public static class AndroidMonkeyToolHelper
	{
		public static bool CheckIfUserIsMonkey()
		{
			// ActivityManager exists only on Android; elsewhere report false without touching
			// Java.
			if ( Application.platform == RuntimePlatform.Android )
			{
				AndroidJavaClass activityManager = new AndroidJavaClass( "android.app.ActivityManager" );
				return activityManager.CallStatic<bool>( "isUserAMonkey" );
			}
			else
			{
				return false;
			}
		}
	}
}
