// The engine stand-in: an orthographic Camera that answers viewport/world conversions from its
// position, orthographicSize and the stand-in's Screen size.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		internal static readonly List<Camera> All = new List<Camera>();

		public Camera()
		{
			All.Add(this);
		}

		public float orthographicSize = 5f;
		public bool orthographic = true;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				All.RemoveAll(c => c == null);
				foreach (Camera camera in All)
				{
					if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		public float aspect
		{
			get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
		}

		/// <summary>
		/// This works for orthographic cameras only and ignores the camera's rotation, while Unity
		/// also handles perspective and rotated cameras.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 center = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * aspect;
			return new Vector3(center.x + (position.x * 2f - 1f) * halfWidth, center.y + (position.y * 2f - 1f) * halfHeight, center.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 center = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = halfHeight * aspect;
			return new Vector3((position.x - center.x) / halfWidth * 0.5f + 0.5f, (position.y - center.y) / halfHeight * 0.5f + 0.5f, position.z - center.z);
		}
	}
}
