// Stands in for Unity's 2D bodies and contacts (UnityEngine.Rigidbody2D, RigidbodyConstraints2D, DistanceJoint2D,
// Collision2D, ContactPoint2D) and the 3D CharacterController the game only looks up. Bodies are moved by
// Physics2D.Simulate each fixed step, after Unity's documented defaults (mass 1, gravity scale 1, angular drag 0.05).
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePositionX = 1,
		FreezePositionY = 2,
		FreezePosition = 3,
		FreezeRotation = 4,
		FreezeAll = 7,
	}

	public sealed class Rigidbody2D : Component
	{
		float _mass = 1f;
		internal Vector2 _force;
		internal float _torque;
		internal bool _hasMove;
		internal Vector2 _moveTo;

		public Vector2 velocity { get; set; }
		/// <summary>Degrees per second.</summary>
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float mass { get { return _mass; } set { _mass = Math.Max(value, 0.0001f); } }
		public RigidbodyConstraints2D constraints { get; set; }

		/// <summary>Old name for freezing rotation.</summary>
		public bool fixedAngle
		{
			get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
			set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
		}

		/// <summary>The body's position is its transform's (x, y); setting it moves the transform at once.</summary>
		public Vector2 position
		{
			get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>A continuous force (ForceMode2D.Force): applied over the next step.</summary>
		public void AddForce(Vector2 force) { _force = new Vector2(_force.x + force.x, _force.y + force.y); }
		public void AddTorque(float torque) { _torque += torque; }

		/// <summary>Moves the body to the position during the next physics step.</summary>
		public void MovePosition(Vector2 position) { _moveTo = position; _hasMove = true; }

		internal override void OnAttached()
		{
			_force = Vector2.zero; _torque = 0f; _hasMove = false;
			if (!gameObject._isAsset) { Physics2D.Register(this); }
		}
		internal override void OnDetached() { Physics2D.Unregister(this); }
	}

	/// <summary>
	/// Keeps the body's origin within distance of connectedAnchor (a world point: no connected body is used),
	/// or at exactly that distance unless maxDistanceOnly.
	/// </summary>
	public class DistanceJoint2D : Behaviour
	{
		public Vector2 connectedAnchor { get; set; }
		public float distance { get; set; } = 1f;
		public bool maxDistanceOnly { get; set; }

		internal override void OnAttached() { if (!gameObject._isAsset) { Physics2D.Register(this); } }
		internal override void OnDetached() { Physics2D.Unregister(this); }
	}

	public struct ContactPoint2D
	{
		internal Vector2 _point;
		public Vector2 point => _point;
	}

	/// <summary>What OnCollisionEnter2D/Stay2D/Exit2D receive: "collider" is the other object's collider.</summary>
	public class Collision2D
	{
		internal Collider2D _collider;
		internal ContactPoint2D[] _contacts;
		public GameObject gameObject => _collider.gameObject;
		public ContactPoint2D[] contacts => _contacts;
	}

	/// <summary>Unity's 3D character controller; the game only looks it up, so it has no behaviour here.</summary>
	public class CharacterController : Component
	{
	}
}
