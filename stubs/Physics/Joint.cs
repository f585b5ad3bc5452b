// Stand-in for Unity's Joint, FixedJoint, HingeJoint and JointLimits (UnityEngine): links are not simulated (a body jointed to one it hangs under rides with it, see Physics.Step); a hinge measures the turn it is given; a joint whose break force is zero breaks at the next physics step.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Joint : Component
	{
		internal static readonly List<Joint> all = new List<Joint>();
		public Joint() { all.Add(this); }
		public Rigidbody connectedBody { get; set; }
		public float breakForce { get; set; } = float.PositiveInfinity;
	}

	public class FixedJoint : Joint { }

	public class HingeJoint : Joint
	{
		public JointLimits limits { get; set; }
		/// <summary>The body's turn about its local x (the hinge's axis) against the connected body, in degrees from where it
		/// stood at its first physics step, and that angle's change over the last step in degrees per second. No swing is
		/// simulated: the hinge turns only when something turns the body.</summary>
		public float angle { get; private set; }
		public float velocity { get; private set; }
		Quaternion rest;
		bool measured;

		internal void Measure(float dt)
		{
			Quaternion relative = Quaternion.Inverse(connectedBody != null ? connectedBody.transform.rotation : Quaternion.identity) * transform.rotation;
			if (!measured) { rest = relative; measured = true; }
			Quaternion turn = Quaternion.Inverse(rest) * relative;
			float a = 2f * (float)System.Math.Atan2(turn.x, turn.w) * Mathf.Rad2Deg;
			if (a > 180f) a -= 360f;
			else if (a < -180f) a += 360f;
			velocity = dt > 0f ? (a - angle) / dt : 0f;
			angle = a;
		}
	}

	public struct JointLimits
	{
		public float min { get; set; }
		public float max { get; set; }
	}
}
