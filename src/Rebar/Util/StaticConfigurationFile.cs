using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// The configuration shipped inside the app: the JSON text asset "StaticConfig" in Resources,
	/// read once. StaticConfig is null when the app ships none or it does not parse.
	/// </summary>
	public static class StaticConfigurationFile
	{
		public const string ResourceName = "StaticConfig";

		private static bool loaded;
		private static Dictionary<string, object> staticConfig;

		public static Dictionary<string, object> StaticConfig
		{
			get
			{
				if ( !loaded )
				{
					loaded = true;
					TextAsset asset = Resources.Load<TextAsset>( ResourceName );
					JSONObject json = asset != null ? JSONObject.Parse( asset.text ) : null;
					staticConfig = json != null ? json.ToDictionary() : null;
				}
				return staticConfig;
			}
		}
	}
}
