// The engine stand-in: joins the non-core parts (physics, GUI, cameras, records) to the engine's
// frame and reset hooks when the assembly loads.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Hooks
	{
#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Join()
		{
			Engine.PhysicsStep += Physics2D.Step;
			Engine.Resetting += () =>
			{
				Physics2D.Bodies.Clear();
				Physics2D.Colliders.Clear();
				Physics2D.Held.Clear();
				Physics2D.gravity = new Vector2(0f, -9.81f);
				Camera.All.Clear();
				GUI.ResetState();
				Analytics.Analytics.CustomEvents.Clear();
				Analytics.Analytics.Transactions.Clear();
				Advertisements.Advertisement.Shown.Clear();
				Advertisements.Advertisement.Ready = true;
				Advertisements.Advertisement.NextResult = Advertisements.ShowResult.Finished;
			};
		}
	}
}
