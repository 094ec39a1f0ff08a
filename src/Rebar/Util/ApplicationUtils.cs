/*
 * Resolves and caches the app's writable data directory, gives network reachability with an
 * optional configured override, and reports StoppingEditor as false.
 */
using System;

using UnityEngine;

namespace Rebar.Util
{
	public static class ApplicationUtils
	{
		/// <summary>
		/// Holds the cached result; once it is non-empty it is returned without asking Unity or
		/// Java again.
		/// </summary>
		private static string path;

		public static string PersistentDataPath 
		{
			get 
			{
				if ( string.IsNullOrEmpty( path ) )
				{
					path = Application.persistentDataPath;
					if ( string.IsNullOrEmpty( path ) )
					{
						try
						{
							// Used when Unity returns no path: it asks the current Android
							// activity for a file path inside its files directory and keeps the
							// directory part. Any Java failure is logged, and the fixed path below
							// is used instead.
							using ( AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
							{
								if ( unityPlayer != null )
								{
									using ( AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
									{
										if ( currentActivity != null )
										{
											using ( AndroidJavaObject filesDir = currentActivity.Call<AndroidJavaObject>( "getFileStreamPath", "placeholderfile" ) )
											{
												if ( filesDir != null )
												{
													// This local shadows the static field, hence the
													// qualified assignment below.
													var path = filesDir.Call<string>( "getAbsolutePath" );
													if ( path != null )
													{
														ApplicationUtils.path = System.IO.Path.GetDirectoryName( path );
													}
												}
											}
										}
									}
								}
							}
						}
						catch ( Exception e )
						{
							Debug.LogError( "Exception getting path: " + e + ". Will use final backup method." );
						}
					}

					// If none of that worked to get the path, just go with something we know should work for these backup methods
					if ( string.IsNullOrEmpty( path ) )
					{
						path = "/data/data/com.valdarel.oblevia/files";
					}
				}
				return path;
			}
		}

		public static NetworkReachability InternetReachability
		{
			get
			{
				// A configured value, when present, replaces the platform's reachability.
				NetworkReachability? overrideReachability = GameplayConfigurationConstantsManager.Instance.OverrideReachability;
				return overrideReachability.HasValue ? overrideReachability.Value : Application.internetReachability;
			}
		}

		public static bool StoppingEditor
		{
			get
			{
				return false;
			}
		}
	}
}
