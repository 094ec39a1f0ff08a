using UnityEngine;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Util.DesignConsole;


public class InitializeAssetBundles : MonoBehaviour
{
	// Unity calls Awake when the first scene loads; that is when the start-up steps run.
	void Awake() { DoInitialization(); }

	void DoInitialization()
	{
		// Loads the asset bundle named "local".
		AssetBundleLoader.LoadAssetBundle("local");
	}
}
