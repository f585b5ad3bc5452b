using UnityEngine;

/// <summary>
/// A fence rail spanning two posts. Its mesh runs one unit along its local z, so it is stretched to
/// the gap between the posts.
/// </summary>
public class FenceBoard : Obstacle
{
	[SerializeField]
	private float lowerHeight = 0.4f;

	[SerializeField]
	private float upperHeight = 0.9f;

	/// <summary>
	/// Spans the board from one post to the other at the lower or upper rail height, turned to face
	/// the other side when flip is set, and parents it to the second post so it moves when that post
	/// snaps to the track. The first post may already stand on the track (the last post of the
	/// previous node), so it is taken at the second post's height.
	/// </summary>
	public void Setup(FencePost from, FencePost to, bool upper, bool flip)
	{
		Vector3 up = to.transform.up;
		Vector3 end = to.transform.position;
		Vector3 start = from.transform.position + up * Vector3.Dot(end - from.transform.position, up);
		Vector3 span = end - start;

		transform.SetParent(null);
		transform.position = (start + end) * 0.5f + up * (upper ? upperHeight : lowerHeight);
		transform.rotation = Quaternion.LookRotation(span, up);
		if (flip)
		{
			transform.Rotate(0f, 180f, 0f);
		}
		transform.localScale = new Vector3(1f, 1f, span.magnitude);
		transform.SetParent(to.transform, true);
	}
}
