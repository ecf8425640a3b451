// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// 2D physics: colliders for point queries, and rigid bodies that fall and take forces in fixed steps.
// There are no collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	public class Collider2D : Behaviour
	{
		internal virtual bool OverlapPoint(Vector2 point) { return false; }
	}

	// Centred on the transform's world position; the radius grows with the larger of |lossy scale x|
	// and |lossy scale y|, so a zero-scaled circle contains nothing.
	public class CircleCollider2D : Collider2D
	{
		float m_Radius = 0.5f;

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		internal override bool OverlapPoint(Vector2 point)
		{
			Vector3 s = transform.lossyScale;
			float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			Vector3 c = transform.position;
			float dx = point.x - c.x, dy = point.y - c.y;
			return r > 0f && dx * dx + dy * dy <= r * r;
		}
	}

	// An edge has no area, so it never contains a point.
	public class EdgeCollider2D : Collider2D { }

	// Bodies start awake (as in Unity); Sleep stops them, WakeUp and AddForce wake them. Each fixed
	// step: velocity += (gravity * gravityScale + force / mass) * dt, position += velocity * dt, and
	// the force is cleared. Mass is 1. angularVelocity is stored only.
	public class Rigidbody2D : Component
	{
		static readonly Vector2 gravity = new Vector2(0f, -9.81f);

		float m_GravityScale = 1f;
		[NonSerialized] Vector2 m_Velocity;
		[NonSerialized] float m_AngularVelocity;
		[NonSerialized] Vector2 force;
		[NonSerialized] bool sleeping;

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		public float angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}

		public float gravityScale
		{
			get { return m_GravityScale; }
			set { m_GravityScale = value; }
		}

		public void WakeUp() { sleeping = false; }
		public void Sleep() { sleeping = true; }

		public void AddForce(Vector2 force)
		{
			this.force = new Vector2(this.force.x + force.x, this.force.y + force.y);
			sleeping = false;
		}

		internal void Step(float dt)
		{
			if (sleeping || !gameObject.activeInHierarchy)
				return;
			float ax = gravity.x * m_GravityScale + force.x;
			float ay = gravity.y * m_GravityScale + force.y;
			m_Velocity = new Vector2(m_Velocity.x + ax * dt, m_Velocity.y + ay * dt);
			force = Vector2.zero;
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x + m_Velocity.x * dt, p.y + m_Velocity.y * dt, p.z);
		}
	}

	public static class Physics2D
	{
		// Enabled colliders of active objects that contain the point, in the order they were created.
		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			var hits = new List<Collider2D>();
			foreach (Component c in Engine.components)
				if (c is Collider2D col && !col.destroyed && col.enabled && col.gameObject.activeInHierarchy && col.OverlapPoint(point))
					hits.Add(col);
			return hits.ToArray();
		}

		internal static void Step(float dt)
		{
			foreach (Component c in Engine.components.ToArray())
				if (c is Rigidbody2D body && !body.destroyed)
					body.Step(dt);
		}
	}
}
