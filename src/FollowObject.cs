/*
 * Moves this object after Followed, with smoothing stepped in FixedUpdate and interpolated in
 * Update, and can zoom SpeedZoomCamera by how far the smoothing lags. FixedUpdate advances
 * followPosition by a Speed fraction of the gap on the axes Mask selects and keeps the previous
 * value. Update blends the two by the time since the last fixed step, then applies Offset or lead,
 * local bounds and zoom.
 */
using UnityEngine;
using Rebar.Util;

	public class FollowObject : MonoBehaviour
	{
		public Transform Followed;
		private Vector3 previousFollowPosition;
		private Vector3 followPosition;

		private float previousZoom;
		private float zoom;

		[Range(0, 1)]
		public float Speed = 1f;
		public Vector3 Mask;
		public Vector3 Offset;
		public bool Lead = false;

		public Camera SpeedZoomCamera;
		public float ZoomFactor;
		public bool LocalBounds;
		public Vector3 LocalMin, LocalMax;

		public float CameraInitialZoom;

		public bool ForceObjectOnScreen;
		public Vector2 ObjectSize;

		void Awake () 
		{
			previousFollowPosition = followPosition = transform.position;
		}
		
		void Update ()
		{
			// E.g. Time.time 1.05, fixedTime 1.04 and fixedDeltaTime 0.02 give 0.5.
			float t = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
			Vector3 delta = Vector3.Lerp(previousFollowPosition, followPosition, t);
			if (Lead)
			{
				// Mirrors the smoothed position around the target on masked axes, so the object
				// sits ahead by the same lag; e.g. target x 10 and smoothed x 8 give 12.
				transform.position = Offset + (Vector3.Scale(Followed.position, Mask) + Vector3.Scale(delta, Vector3.one - Mask)) * 2 - delta;
			}
			else
			{
				transform.position = Offset + delta;
			}

			if (LocalBounds)
			{
				var currentLocalPosition = transform.localPosition;
				var distanceTop = LocalMax - currentLocalPosition;
				var distanceDown = LocalMin - currentLocalPosition;
				// Pushes localPosition back inside LocalMin to LocalMax, on masked axes only.
				var overflowVector = Vector3.Scale(Mask, Vector3.Max(distanceDown, Vector3.zero) + Vector3.Min(distanceTop, Vector3.zero));
				transform.localPosition = currentLocalPosition + overflowVector;
			}

			if (SpeedZoomCamera != null)
			{
				float zoomDelta = Mathf.Lerp(previousZoom, zoom, t);
				if (SpeedZoomCamera.orthographic)
				{
					float newSize = CameraInitialZoom + zoomDelta;
					// Eases a quarter of the way to the new size each frame; e.g. 10 toward 14
					// gives 11.
					float blend = (SpeedZoomCamera.orthographicSize * 3 + newSize) / 4;
					SpeedZoomCamera.orthographicSize = blend;
				}
				else
				{
					var currentCameraPosition = SpeedZoomCamera.transform.position;
					SpeedZoomCamera.transform.position = new Vector3(currentCameraPosition.x, currentCameraPosition.y, CameraInitialZoom - zoomDelta);
				}

				if (ForceObjectOnScreen)
				{
					float cameraZoom = SpeedZoomCamera.orthographicSize;
					float cameraWidth = cameraZoom * SpeedZoomCamera.aspect;
					var cameraPos = transform.position;
					var target = Followed.position;

					// Shifts this object so the target plus ObjectSize stays within the
					// half-extents; e.g. x 0, width 10, target 12 and size 1 give 3.
					cameraPos.x = Mathf.Min(cameraPos.x - cameraWidth, target.x - ObjectSize.x) + cameraWidth;
					cameraPos.x = Mathf.Max(cameraPos.x + cameraWidth, target.x + ObjectSize.x) - cameraWidth;

					cameraPos.y = Mathf.Min(cameraPos.y - cameraZoom, target.y - ObjectSize.y) + cameraZoom;
					cameraPos.y = Mathf.Max(cameraPos.y + cameraZoom, target.y + ObjectSize.y) - cameraZoom;

					transform.position = cameraPos;
				}
			}
		}

		void FixedUpdate()
		{
			if (Followed == null)
			{
				return;
			}
			Vector3 offsetFromTarget = Vector3.Scale(Followed.position - followPosition, Mask);
			previousFollowPosition = followPosition;
			// Speed 1 reaches the target in one step, while 0.1 covers a tenth of the gap per
			// step.
			followPosition = followPosition + offsetFromTarget * Speed;

			if (SpeedZoomCamera != null)
			{
				previousZoom = zoom;
				zoom = offsetFromTarget.magnitude * ZoomFactor;
			}
		}

		/// <summary>
		/// Snaps x and y of both smoothed positions and of the transform to the target, keeping z,
		/// so interpolation doesn't glide over from the old spot.
		/// </summary>
		public void ResetFollowPosition()
		{
			var followedPosition = Followed.position;
			followPosition.x = followedPosition.x;
			followPosition.y = followedPosition.y;
			previousFollowPosition = followPosition;

			var position = transform.position;
			position.x = followedPosition.x;
			position.y = followedPosition.y;
			transform.position = position;
		}
	}
