using UnityEngine;

/// <summary>
/// A ski or the track: a spring between the chassis and the ground under it. Each physics step it
/// casts down RestLength from its own position onto the ground and snow layers; while it reaches
/// ground it pushes the chassis body up by Stiffness times the compression, damped by Damping,
/// and reports TouchingGround.
/// </summary>
public class SnowmobileSuspension : MonoBehaviour
{
	public const int GroundLayers = (1 << 9) | (1 << 10);

	public Rigidbody2D Chassis;
	public float RestLength = 1.5f;
	public float Stiffness = 60f;
	public float Damping = 8f;

	public bool TouchingGround { get; private set; }
	public Vector2 GroundNormal { get; private set; }
	public Vector2 GroundPoint { get; private set; }
	public PhysicsMaterial2D GroundMaterial { get; private set; }

	void FixedUpdate()
	{
		Vector2 origin = transform.position;
		RaycastHit2D hit = Physics2D.Raycast(origin, Vector2.down, RestLength, GroundLayers);
		TouchingGround = hit.collider != null;
		if(!TouchingGround || Chassis == null)
			return;

		GroundNormal = hit.normal;
		GroundPoint = hit.point;
		GroundMaterial = hit.collider.sharedMaterial;
		float compression = RestLength - hit.distance;
		Vector2 velocity = Chassis.velocity;
		float push = Stiffness * compression - Damping * Mathf.Min(velocity.y, 0f);
		// A spring pushes, never pulls.
		if(push > 0)
			Chassis.AddForce(Vector2.up * push * Chassis.mass);
		// The chassis never sinks into the ground.
		if(hit.distance < RestLength * 0.25f && velocity.y < 0)
			Chassis.velocity = new Vector2(velocity.x, 0);
	}
}
