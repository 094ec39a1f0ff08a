/*
 * Holds one shared SocialManager, which stays null until Initialize is called; every call replaces
 * it with a fresh instance.
 */
using UnityEngine;
using ProtoBuf;
using UnityEngine.SocialPlatforms;

namespace Rebar.Sauron
{
	public class SocialManager
	{
		private SocialManager ()
		{
		}

		public static SocialManager Instance { get; private set; }

		internal static void Initialize ()
		{
			Instance = new SocialManager ();
		}
	}

}
