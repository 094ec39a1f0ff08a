using System;
using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// Start-up component for the first scene: starts Sauron (and through it ads, analytics and
	/// social services) and decides who gets each press of the back key.
	/// </summary>
	public class SauronBehaviour : MonoBehaviour
	{
		private static Func<bool> backButtonOverride;
		private static int lastEscapeFrame = -1;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			var sauron = Sauron.Instance;
		}

		/// <summary>
		/// The override is asked first on each back press; returning false keeps the press for
		/// itself (e.g. an ad on screen).
		/// </summary>
		public static void AssignBackButtonOverride(Func<bool> overrideListener)
		{
			backButtonOverride = overrideListener;
		}

		/// <summary>
		/// True for the first caller in a frame when no override keeps the press; later callers in
		/// the same frame get false, so one press closes one thing.
		/// </summary>
		public static bool EscapePressedCanContinue()
		{
			if (lastEscapeFrame == Time.frameCount)
			{
				return false;
			}
			lastEscapeFrame = Time.frameCount;
			if (backButtonOverride != null && !backButtonOverride())
			{
				return false;
			}
			return true;
		}
	}
}
