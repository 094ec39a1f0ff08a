// The engine stand-in: Rigidbody2D. A body carries position, rotation and velocity; on each physics
// step it moves by its velocity, and a dynamic body also falls by Physics2D.gravity * gravityScale.
// Joints and contacts do not act on it; a kinematic body at rest under another body reports that one's velocity.
namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		Vector2 m_Velocity;
		bool m_Sleeping;

		public Rigidbody2D()
		{
			Physics2D.Bodies.Add(this);
		}

		public float angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1f;
		public bool isKinematic;

		// A kinematic body at rest on an object that another body carries (the stand-in keeps a rider as a child of
		// the chassis it would be jointed to) moves with that body, at its velocity.
		public Vector2 velocity
		{
			get
			{
				Rigidbody2D carrier = isKinematic && m_Velocity == Vector2.zero && transform.parent != null ? transform.parent.GetComponentInParent<Rigidbody2D>() : null;
				return carrier != null ? carrier.velocity : m_Velocity;
			}
			set { m_Velocity = value; m_Sleeping = false; }
		}

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
		}

		public void Sleep() { m_Sleeping = true; }
		public bool IsSleeping() { return m_Sleeping; }

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic)
				return;
			float m = mass > 0f ? mass : 1f;
			velocity += mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m);
		}

		internal void Step(float dt)
		{
			if (!gameObject.activeInHierarchy)
				return;
			if (m_Sleeping)
				return;
			if (!isKinematic)
			{
				m_Velocity += Physics2D.gravity * (gravityScale * dt);
				if (drag > 0f)
					m_Velocity *= 1f / (1f + drag * dt);
				if (angularDrag > 0f)
					angularVelocity *= 1f / (1f + angularDrag * dt);
			}
			if (m_Velocity != Vector2.zero)
				position = position + m_Velocity * dt;
			if (angularVelocity != 0f)
				rotation = rotation + angularVelocity * dt;
		}
	}
}
