// The engine stand-in: a plain replacement for Unity's UnityEngine.Object.
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
	}
}
