// Stand-in for Unity's Joint, FixedJoint, HingeJoint and JointLimits (UnityEngine): links are not simulated (a body jointed to one it hangs under rides with it, see Physics.Step); a joint whose break force is zero breaks at the next physics step.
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
		/// <summary>No motion is simulated: the hinge stays at rest.</summary>
		public float angle { get { return 0f; } }
		public float velocity { get { return 0f; } }
	}

	public struct JointLimits
	{
		public float min { get; set; }
		public float max { get; set; }
	}
}
