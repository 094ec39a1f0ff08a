using UnityEngine;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Util.DesignConsole;


public class InitializeAssetBundles : MonoBehaviour
{
	void DoInitialization()
	{
		// Loads the asset bundle named "local".
		AssetBundleLoader.LoadAssetBundle("local");
	}
}
