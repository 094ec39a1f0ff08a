using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Loads the asset bundles shipped with the app (by default from Application.streamingAssetsPath)
	/// and hands them to PrefabLoader. The manifest is the AssetBundleManifest asset of the bundle
	/// named ManifestBundleName in the same folder.
	/// </summary>
	public static class AssetBundleLoader
	{
		public const string ManifestBundleName = "AssetBundles";

		private static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
		private static AssetBundleManifest manifest;

		/// <summary>
		/// Loads the bundle at once (a bundle already loaded is reused) and adds it to PrefabLoader.
		/// The returned coroutine, when run, passes the bundle (null if it could not be loaded) to
		/// callback.
		/// </summary>
		public static IEnumerator LoadAssetBundle( string name, string directory = null, Action<AssetBundle> callback = null )
		{
			AssetBundle bundle;
			string path = Path.Combine( directory ?? Application.streamingAssetsPath, name );
			if ( !loaded.TryGetValue( path, out bundle ) || bundle == null )
			{
				bundle = AssetBundle.LoadFromFile( path );
				if ( bundle != null )
				{
					loaded[path] = bundle;
					PrefabLoader.AddAssetBundle( bundle );
				}
				else
				{
					Debug.LogWarning( "Asset bundle " + path + " could not be loaded" );
				}
			}
			return Deliver( bundle, callback );
		}

		/// <summary>
		/// The manifest of the shipped bundles, or null when there is none.
		/// </summary>
		public static AssetBundleManifest GetAssetBundleManifest()
		{
			if ( manifest == null )
			{
				AssetBundle bundle = AssetBundle.LoadFromFile( Path.Combine( Application.streamingAssetsPath, ManifestBundleName ) );
				if ( bundle != null )
				{
					manifest = bundle.LoadAsset<AssetBundleManifest>( "AssetBundleManifest" );
				}
			}
			return manifest;
		}

		private static IEnumerator Deliver( AssetBundle bundle, Action<AssetBundle> callback )
		{
			if ( callback != null )
			{
				callback( bundle );
			}
			yield break;
		}
	}
}
