// The engine stand-in: 2D joints, kept as data (the stand-in's bodies are not held by them).
namespace UnityEngine
{
	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		/// <summary>No constraint is solved: the joint holds up the weight of its body and of the bodies in
		/// contact with its object (the collisions begun and not ended).</summary>
		public Vector2 GetReactionForce(float timeStep)
		{
			Rigidbody2D body = GetComponent<Rigidbody2D>();
			float mass = body != null ? body.mass : 0f;
			foreach (Physics2D.Contact contact in Physics2D.Held)
			{
				if (contact.Target == gameObject && contact.Collision != null && contact.Collision.rigidbody != null)
					mass += contact.Collision.rigidbody.mass;
			}
			return -Physics2D.gravity * mass;
		}
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor;
		public Vector2 connectedAnchor;
		public bool autoConfigureConnectedAnchor = true;
	}

	public class SliderJoint2D : AnchoredJoint2D
	{
		public bool autoConfigureAngle = true;
		public float angle;
		public bool useMotor;
		public bool useLimits;
		public JointMotor2D motor;
		public JointTranslationLimits2D limits;

		/// <summary>How far the body has slid from the connected anchor along the joint's axis.</summary>
		public float jointTranslation
		{
			get
			{
				Vector2 anchorWorld = connectedBody != null
					? (Vector2)connectedBody.transform.TransformPoint(connectedAnchor)
					: connectedAnchor;
				Vector2 here = transform.TransformPoint(anchor);
				float radians = angle * Mathf.Deg2Rad;
				return Vector2.Dot(here - anchorWorld, new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)));
			}
		}
	}

	public class HingeJoint2D : AnchoredJoint2D
	{
		public bool useMotor;
	}

	public struct JointMotor2D
	{
		public float maxMotorTorque { get; set; }
	}

	public struct JointTranslationLimits2D
	{
		public float max { get; set; }
	}
}
