// The engine stand-in: 2D colliders. They keep their shapes (in the object's local space) so that
// Physics2D.Raycast can be answered; they collide with nothing by themselves.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Collider2D()
		{
			Physics2D.Colliders.Add(this);
		}

		public bool isTrigger;
		public PhysicsMaterial2D sharedMaterial;
		public Vector2 offset;

		/// <summary>The body on this object or its nearest parent.</summary>
		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody2D>(); }
		}

		// The shape's outline in world space, and whether it encloses an area.
		internal virtual List<Vector2> WorldOutline(out bool closed)
		{
			closed = false;
			return null;
		}

		internal Vector2 ToWorld(Vector2 local)
		{
			return transform.TransformPoint(local + offset);
		}

		internal virtual bool RaycastShape(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal)
		{
			distance = 0f;
			normal = Vector2.zero;
			bool closed;
			List<Vector2> outline = WorldOutline(out closed);
			if (outline == null || outline.Count < 2)
				return false;
			if (closed && Physics2D.queriesStartInColliders && Physics2D.InsidePolygon(origin, outline))
			{
				normal = -dir;
				return true;
			}
			float best = float.PositiveInfinity;
			int count = closed ? outline.Count : outline.Count - 1;
			for (int i = 0; i < count; i++)
			{
				Vector2 n;
				float t = Physics2D.RaySegment(origin, dir, outline[i], outline[(i + 1) % outline.Count], out n);
				if (t >= 0f && t < best)
				{
					best = t;
					normal = n;
				}
			}
			distance = best;
			return !float.IsPositiveInfinity(best);
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override bool RaycastShape(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal)
		{
			Vector2 center = ToWorld(Vector2.zero);
			Vector3 scale = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
			Vector2 m = origin - center;
			distance = 0f;
			normal = -dir;
			float c = Vector2.Dot(m, m) - r * r;
			if (c <= 0f)
				return Physics2D.queriesStartInColliders;
			float b = Vector2.Dot(m, dir);
			float disc = b * b - c;
			if (b > 0f || disc < 0f)
				return false;
			distance = -b - Mathf.Sqrt(disc);
			normal = (origin + dir * distance - center).normalized;
			return true;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override List<Vector2> WorldOutline(out bool closed)
		{
			closed = true;
			Vector2 h = size * 0.5f;
			return new List<Vector2> {
				ToWorld(new Vector2(-h.x, -h.y)), ToWorld(new Vector2(h.x, -h.y)),
				ToWorld(new Vector2(h.x, h.y)), ToWorld(new Vector2(-h.x, h.y)) };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		/// <summary>
		/// Starts empty, so the collider is hit by no ray until points are set; Unity gives a new
		/// PolygonCollider2D a default shape.
		/// </summary>
		public Vector2[] points = new Vector2[0];

		internal override List<Vector2> WorldOutline(out bool closed)
		{
			closed = true;
			List<Vector2> outline = new List<Vector2>();
			foreach (Vector2 p in points)
				outline.Add(ToWorld(p));
			return outline;
		}
	}

	public class EdgeCollider2D : Collider2D
	{
		/// <summary>
		/// Starts empty, so no ray hits the edge until points are set; Unity's EdgeCollider2D
		/// starts with two points.
		/// </summary>
		public Vector2[] points = new Vector2[0];

		internal override List<Vector2> WorldOutline(out bool closed)
		{
			closed = false;
			List<Vector2> outline = new List<Vector2>();
			foreach (Vector2 p in points)
				outline.Add(ToWorld(p));
			return outline;
		}
	}

	/// <summary>
	/// Unlike Unity's PhysicsMaterial2D, this one has no friction or bounciness.
	/// </summary>
	public class PhysicsMaterial2D : Object
	{
		public PhysicsMaterial2D() { }
	}

	/// <summary>The 3D collider base: the 2D game has none, but code looks for it on components.</summary>
	public class Collider : Component
	{
		/// <summary>
		/// A plain field here that nothing reads; in Unity enabled is a property that switches the
		/// collider on and off.
		/// </summary>
		public bool enabled = true;
	}
}
