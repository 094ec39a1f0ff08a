using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Loads prefabs and other assets by name from the asset bundles added so far (latest first), then
	/// from Resources. The callback gets the asset itself (null when there is none); callers
	/// instantiate it.
	/// </summary>
	public static class PrefabLoader
	{
		public delegate void LoadCallback<T>( T loaded );

		private static readonly List<AssetBundle> bundles = new List<AssetBundle>();

		public static void AddAssetBundle( AssetBundle bundle )
		{
			if ( bundle != null && !bundles.Contains( bundle ) )
			{
				bundles.Add( bundle );
			}
		}

		/// <summary>
		/// Loads name and calls callback with it: at once, or with async on the main thread's next frame.
		/// </summary>
		public static void Load( string name, LoadCallback<GameObject> callback, bool async = false )
		{
			Load<GameObject>( name, callback, async );
		}

		public static void Load<T>( string name, LoadCallback<T> callback, bool async = false ) where T : Object
		{
			if ( async )
			{
				ThreadingUtil.Instance.RunLater( () => callback( LoadAsset<T>( name ) ) );
			}
			else
			{
				callback( LoadAsset<T>( name ) );
			}
		}

		/// <summary>
		/// The component T on the prefab called name, or null.
		/// </summary>
		public static T GetPrefabComponent<T>( this string name ) where T : Component
		{
			GameObject prefab = LoadAsset<GameObject>( name );
			return prefab != null ? prefab.GetComponent<T>() : null;
		}

		/// <summary>
		/// The scene paths in the added bundles (lower case, as bundles list them).
		/// </summary>
		public static IEnumerable<string> GetScenes()
		{
			List<string> scenes = new List<string>();
			foreach ( AssetBundle bundle in LiveBundles() )
			{
				scenes.AddRange( bundle.GetAllScenePaths() );
			}
			return scenes;
		}

		/// <summary>
		/// The asset paths in the added bundles (lower case, as bundles list them).
		/// </summary>
		public static IEnumerable<string> GetPrefabs()
		{
			List<string> prefabs = new List<string>();
			foreach ( AssetBundle bundle in LiveBundles() )
			{
				prefabs.AddRange( bundle.GetAllAssetNames() );
			}
			return prefabs;
		}

		private static T LoadAsset<T>( string name ) where T : Object
		{
			if ( string.IsNullOrEmpty( name ) )
			{
				return null;
			}
			List<AssetBundle> live = LiveBundles();
			for ( int i = live.Count - 1; i >= 0; i-- )
			{
				if ( live[i].Contains( name ) )
				{
					T asset = live[i].LoadAsset<T>( name );
					if ( asset != null )
					{
						return asset;
					}
				}
			}
			return Resources.Load<T>( name );
		}

		private static List<AssetBundle> LiveBundles()
		{
			bundles.RemoveAll( b => b == null );
			return bundles;
		}
	}
}
