// Stand-in for Unity's Rigidbody, ForceMode and RigidbodyConstraints (UnityEngine): a body that Physics.Step moves by its velocity; forces change the velocity at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112
	}

	public sealed class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> all = new List<Rigidbody>();
		public Rigidbody() { all.Add(this); }

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		// Unity's default limit on the spin, in radians per second.
		internal const float maxAngularVelocity = 7f;
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public Vector3 centerOfMass { get; set; }
		public RigidbodyConstraints constraints { get; set; }

		// Unity applies a force over one fixed step (0.02 s by default).
		const float FixedStep = 0.02f;
		Vector3 Change(Vector3 f, ForceMode mode)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: return f * FixedStep / m;
				case ForceMode.Acceleration: return f * FixedStep;
				case ForceMode.Impulse: return f / m;
				default: return f;
			}
		}
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
		/// <summary>Linear part only: the torque about the centre of mass is not applied.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }
		/// <summary>Treats the inertia as the mass about every axis.</summary>
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(transform.TransformDirection(torque), mode); }
		public void MovePosition(Vector3 position) { transform.position = position; }
	}
}
