/*
 * Builds and animates one barn section: the barn rises into place after spawning, and Populate
 * fills the area in front of it with a random fence layout, a matching line of coins, hay or
 * animals, an optional pickup and side ramps. Fences sit on a 3x3 grid of preplaced option
 * transforms (left, middle and right columns, rows 0 to 2); posts for chosen grid points are
 * stored in per-column arrays so boards can be attached between two of them. A coin-side marker
 * set by the fence layout later keeps hay and wagons out of the cells beside the coin line.
 * BlowRoof plays a one-time animation, and Shift stops the door hinges' motion.
 */
using UnityEngine;

public class Barn : MonoBehaviour
{
	/// <summary>
	/// Fence layouts Populate picks from; COUNT is not a layout but the exclusive upper bound for
	/// the random pick, so only values 0 to 3 are ever drawn.
	/// </summary>
	private enum BarnConfiguration
	{
		S_OR_T = 0,
		I_OR_L = 1,
		PENS = 2,
		JUMP = 3,
		COUNT = 4,
	}

	/// <summary>
	/// Visual barn body that Start drops below its placed position and Update eases back up.
	/// </summary>
	[SerializeField]
	private Transform barnTransform = null;
	/// <summary>
	/// Each hinge's GameObject needs a Rigidbody, because Shift reads one through GetComponent and
	/// would throw on null.
	/// </summary>
	[SerializeField]
	private HingeJoint[] doorHinges = null;
	/// <summary>
	/// Grid points for the left column, indexed by row; Populate reads indices 0, 1 and 2, so each
	/// of the three option arrays needs at least three entries.
	/// </summary>
	[SerializeField]
	private Transform[] fencePostOptions_left = null;
	[SerializeField]
	private Transform[] fencePostOptions_middle = null;
	[SerializeField]
	private Transform[] fencePostOptions_right = null;
	/// <summary>
	/// One post prefab and one board prefab are picked at random for every piece spawned, so mixed
	/// styles can appear within one fence.
	/// </summary>
	[SerializeField]
	private FencePost[] fencePostPrefabs = null;
	[SerializeField]
	private FenceBoard[] fenceBoardPrefabs = null;
	[SerializeField]
	private GameObject coinPrefab = null;

	/// <summary>
	/// Inactive until the JUMP layout enables it and moves it.
	/// </summary>
	[SerializeField]
	private GameObject jump = null;

	/// <summary>
	/// Spawned with Instantiate rather than through the pool, at pickupPosition, in roughly one of
	/// three Populate calls.
	/// </summary>
	[SerializeField]
	private GameObject[] pickupPrefabs = null;
	[SerializeField]
	private Transform pickupPosition = null;
	
	[SerializeField]
	private GameObject chickenPrefab = null;
	[SerializeField]
	private GameObject pigPrefab = null;
	[SerializeField]
	private GameObject cowPrefab = null;
	[SerializeField]
	private GameObject sheepPrefab = null;
	[SerializeField]
	private GameObject hayPrefab = null;
	[SerializeField]
	private GameObject wagonPrefab = null;

	/// <summary>
	/// At most one ramp per side ends up active after Populate; all others are deactivated.
	/// </summary>
	[SerializeField]
	private GameObject[] sideRamps_left = null;
	[SerializeField]
	private GameObject[] sideRamps_right = null;

	/// <summary>
	/// Spawned posts per column, indexed by the same row as the option transforms; entries are
	/// overwritten only where a layout places a post and are not cleared between Populate calls.
	/// </summary>
	private FencePost[] fencePosts_left = new FencePost[3];
	private FencePost[] fencePosts_middle = new FencePost[3];
	private FencePost[] fencePosts_right = new FencePost[3];

	/// <summary>
	/// Resting local position captured in Start, which Update converges toward.
	/// </summary>
	private Vector3 targetBarnLocalPosition;

	/// <summary>
	/// Set by BlowRoof so the roof animation plays only once; nothing in this class clears it.
	/// </summary>
	private bool blew;

	/// <summary>
	/// Records the placed position first, then sinks the barn 25 units along its own up axis so
	/// Update can raise it; the order matters, since reversing it would make the sunken position
	/// the target.
	/// </summary>
	void Start()
	{
		targetBarnLocalPosition = barnTransform.localPosition;

		barnTransform.localPosition -= barnTransform.up * 25f;
	}

	/// <summary>
	/// Eases the barn toward its target each frame by a fraction of the remaining distance, 2 *
	/// deltaTime; at 60 fps that is about 3.3%, so the first frame closes roughly 0.83 of the 25
	/// units and later frames cover less and less.
	/// </summary>
	void Update()
	{
		if(barnTransform.localPosition != targetBarnLocalPosition)
		{
			// Unity's Vector3 inequality uses an approximate comparison, so once the barn is
			// within a tiny distance of the target the check fails and the lerping stops.
			barnTransform.localPosition = Vector3.Lerp(barnTransform.localPosition, targetBarnLocalPosition, 2f * Time.deltaTime);
		}
	}

	/// <summary>
	/// Zeroes linear and angular velocity on every door hinge's Rigidbody; the shift vector itself
	/// does not affect anything here.
	/// </summary>
	public void Shift(Vector3 shift)
	{
		for(int i = 0; i < doorHinges.Length; i++)
		{
			doorHinges[i].GetComponent<Rigidbody>().velocity = Vector3.zero;
			doorHinges[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Randomizes the whole section in a fixed order: jitter the grid, pick and build a fence
	/// layout with its coins, maybe add a pickup, fill grid cells with hay or animals, then toggle
	/// side ramps. The later steps read the jittered option positions, so the jitter has to happen
	/// first.
	/// </summary>
	public void Populate()
	{
		// Unity's float Random.Range includes both ends, so the grid moves between 1 back and 3
		// forward, and the middle column can also slide up to 1 to either side.
		float forwardVariance = Random.Range(-1f, 3f);
		float rightVariance = Random.Range(-1f, 1f);

		// The option transforms themselves are moved, so offsets add up if Populate runs more than
		// once on the same barn.
		for(int i = 0; i < fencePostOptions_left.Length; i++)
		{
			fencePostOptions_left[i].position += transform.forward*forwardVariance;
		}

		for(int i = 0; i < fencePostOptions_middle.Length; i++)
		{
			fencePostOptions_middle[i].position += transform.forward*forwardVariance + transform.right*rightVariance;
		}

		for(int i = 0; i < fencePostOptions_right.Length; i++)
		{
			fencePostOptions_right[i].position += transform.forward*forwardVariance;
		}

		// Integer Random.Range excludes the upper bound, giving S_OR_T, I_OR_L, PENS or JUMP with
		// equal chance.
		BarnConfiguration newConfig = (BarnConfiguration)Random.Range(0, (int)BarnConfiguration.COUNT);

		FencePost post;
		FenceBoard board1, board2;
		Vector3 pos1, pos2;

		// Marks which side the coin line runs on for the hay step: -1 means coins in the
		// middle-right gap, +1 in the left-middle gap, 0 means no restriction.
		int coinRampCorrection = 0;

		switch(newConfig)
		{
			// Builds one fence span in row 0 and one in row 2, each on a coin-flip side
			// (left-middle or middle-right), and records which side was used in placedPost0 and
			// placedPost2.
			case BarnConfiguration.S_OR_T:
			bool placedPost0;
			if(Random.Range(0, 2) == 0)
			{
				// Every post is spawned 3 units above its grid point and reparented to this
				// object's parent, so it is not a child of the barn.
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[0] = post;

				// Each span gets two boards between the same pair of posts, one set up with true
				// and one with false as the third argument; boards spawn at the barn's position,
				// and Setup receives both posts.
				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_left[0], fencePosts_middle[0], true, false);

				// The board is registered with both of its posts, so each post knows every board
				// attached to it.
				fencePosts_left[0].AddBoard(board1);
				fencePosts_middle[0].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_left[0], fencePosts_middle[0], false, false);

				fencePosts_left[0].AddBoard(board2);
				fencePosts_middle[0].AddBoard(board2);

				placedPost0 = true;
			}
			else
			{
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[0] = post;

				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_middle[0], fencePosts_right[0], true, false);

				fencePosts_middle[0].AddBoard(board1);
				fencePosts_right[0].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_middle[0], fencePosts_right[0], false, false);

				fencePosts_middle[0].AddBoard(board2);
				fencePosts_right[0].AddBoard(board2);

				placedPost0 = false;
			}

			bool placedPost2;
			if(Random.Range(0, 2) == 0)
			{
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[2] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[2] = post;

				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_left[2], fencePosts_middle[2], true, false);

				fencePosts_left[2].AddBoard(board1);
				fencePosts_middle[2].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_left[2], fencePosts_middle[2], false, false);

				fencePosts_left[2].AddBoard(board2);
				fencePosts_middle[2].AddBoard(board2);

				placedPost2 = true;
			}
			else
			{
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[2] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[2] = post;

				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_middle[2], fencePosts_right[2], true, false);

				fencePosts_middle[2].AddBoard(board1);
				fencePosts_right[2].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_middle[2], fencePosts_right[2], false, false);

				fencePosts_middle[2].AddBoard(board2);
				fencePosts_right[2].AddBoard(board2);

				placedPost2 = false;
			}

			GameObject coin;
			// Coins go through the open gaps. When the rows chose different sides the gap switches
			// sides, so the coin line runs diagonally; when they match, it runs straight down the
			// opposite gap.
			if(placedPost0 ^ placedPost2)
			{
				if(placedPost0)
				{
					// Example: row 0 fenced left-middle leaves middle-right open, and row 2 fenced
					// middle-right leaves left-middle open, so coins run from the middle-right
					// midpoint of row 0 to the left-middle midpoint of row 2.
					pos1 = Vector3.Lerp(fencePostOptions_middle[0].position, fencePostOptions_right[0].position, 0.5f);
					pos2 = Vector3.Lerp(fencePostOptions_left[2].position, fencePostOptions_middle[2].position, 0.5f);

					// i from 1 to 5 gives t = 1/6 to 5/6, so five evenly spaced coins lie strictly
					// between the two endpoints, lifted 3 units like the posts.
					for(int i = 1; i < 6; i++)
					{
						coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
						coin.transform.SetParent(transform.parent);
					}
				}
				else
				{
					pos1 = Vector3.Lerp(fencePostOptions_left[0].position, fencePostOptions_middle[0].position, 0.5f);
					pos2 = Vector3.Lerp(fencePostOptions_middle[2].position, fencePostOptions_right[2].position, 0.5f);

					for(int i = 1; i < 6; i++)
					{
						coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
						coin.transform.SetParent(transform.parent);
					}
				}
			}
			else if(!placedPost0)
			{
				// Both rows fenced on the middle-right side, so the coins follow the left-middle
				// gap.
				pos1 = Vector3.Lerp(fencePostOptions_left[0].position, fencePostOptions_middle[0].position, 0.5f);
				pos2 = Vector3.Lerp(fencePostOptions_left[2].position, fencePostOptions_middle[2].position, 0.5f);

				for(int i = 1; i < 6; i++)
				{
					coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
					coin.transform.SetParent(transform.parent);
				}
			}
			else
			{
				// Both rows fenced on the left-middle side, so the coins follow the middle-right
				// gap.
				pos1 = Vector3.Lerp(fencePostOptions_middle[0].position, fencePostOptions_right[0].position, 0.5f);
				pos2 = Vector3.Lerp(fencePostOptions_middle[2].position, fencePostOptions_right[2].position, 0.5f);

				for(int i = 1; i < 6; i++)
				{
					coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
					coin.transform.SetParent(transform.parent);
				}
			}
			break;

			// Builds a full middle-column fence of three posts joined row 0 to row 1 and row 1 to
			// row 2, then maybe one cross span to one side at a random row; coins run along the
			// other side.
			case BarnConfiguration.I_OR_L:
			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_middle[0] = post;

			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[1].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_middle[1] = post;

			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_middle[2] = post;

			// Boards here join posts within the middle column, two per segment, rather than across
			// columns.
			board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board1.Setup(fencePosts_middle[0], fencePosts_middle[1], true, false);

			fencePosts_middle[0].AddBoard(board1);
			fencePosts_middle[1].AddBoard(board1);

			board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board2.Setup(fencePosts_middle[0], fencePosts_middle[1], false, false);

			fencePosts_middle[0].AddBoard(board2);
			fencePosts_middle[1].AddBoard(board2);

			board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board1.Setup(fencePosts_middle[1], fencePosts_middle[2], true, false);

			fencePosts_middle[1].AddBoard(board1);
			fencePosts_middle[2].AddBoard(board1);

			board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board2.Setup(fencePosts_middle[1], fencePosts_middle[2], false, false);

			fencePosts_middle[1].AddBoard(board2);
			fencePosts_middle[2].AddBoard(board2);

			bool useRight;

			// Draws 0, 1 or 2: 0 adds a cross span on the left, 1 on the right, 2 adds none and
			// picks the coin side by coin flip.
			switch(Random.Range(0, 3))
			{
				// Left
				case 0:
				// placeIndex is declared in this section but also assigned in case 1, since both
				// sections share one switch block scope.
				int placeIndex = Random.Range(0, 3);

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[placeIndex].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[placeIndex] = post;

				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_left[placeIndex], fencePosts_middle[placeIndex], true, false);

				fencePosts_left[placeIndex].AddBoard(board1);
				fencePosts_middle[placeIndex].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_left[placeIndex], fencePosts_middle[placeIndex], false, false);

				fencePosts_left[placeIndex].AddBoard(board2);
				fencePosts_middle[placeIndex].AddBoard(board2);

				useRight = true;

				// A left cross span pushes coins to the right gap, recorded as -1; the right case
				// mirrors this with +1.
				coinRampCorrection = -1;
				break;

				// Right
				case 1:
				placeIndex = Random.Range(0, 3);

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[placeIndex].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[placeIndex] = post;

				board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board1.Setup(fencePosts_middle[placeIndex], fencePosts_right[placeIndex], true, false);

				fencePosts_middle[placeIndex].AddBoard(board1);
				fencePosts_right[placeIndex].AddBoard(board1);

				board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
				board2.Setup(fencePosts_middle[placeIndex], fencePosts_right[placeIndex], false, false);

				fencePosts_middle[placeIndex].AddBoard(board2);
				fencePosts_right[placeIndex].AddBoard(board2);

				useRight = false;

				coinRampCorrection = 1;
				break;

				// Both (none)
				default:
				// No cross span, so coinRampCorrection stays 0 and hay may land in any cell.
				useRight = Random.Range(0, 2) == 0;
				break;
			}

			// useRight picks which outer column the coin line pairs with the middle column,
			// running from the row 0 midpoint to the row 2 midpoint.
			pos1 = Vector3.Lerp(fencePostOptions_middle[0].position, useRight ? fencePostOptions_right[0].position : fencePostOptions_left[0].position, 0.5f);
			pos2 = Vector3.Lerp(fencePostOptions_middle[2].position, useRight ? fencePostOptions_right[2].position : fencePostOptions_left[2].position, 0.5f);
		
			for(int i = 1; i < 6; i++)
			{
				coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
				coin.transform.SetParent(transform.parent);
			}
			break;

			// Fences in one half of the grid: six posts in the middle column plus either the left
			// or the right column, with a span across each of the three rows, and coins down the
			// opposite gap.
			case BarnConfiguration.PENS:
			if(Random.Range(0, 2) == 0)
			{
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[1].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[1] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[2] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[1].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[1] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_left[2] = post;

				// Spans connect left and middle at each row; the middle column posts are not
				// joined to each other in this layout.
				for(int i = 0; i < 3; i++)
				{
					board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
					board1.Setup(fencePosts_left[i], fencePosts_middle[i], true, false);

					fencePosts_left[i].AddBoard(board1);
					fencePosts_middle[i].AddBoard(board1);

					board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
					board2.Setup(fencePosts_left[i], fencePosts_middle[i], false, false);

					fencePosts_left[i].AddBoard(board2);
					fencePosts_middle[i].AddBoard(board2);
				}
					
				// Left half fenced, so the coins follow the middle-right gap, and the marker is
				// -1.
				pos1 = Vector3.Lerp(fencePostOptions_middle[0].position, fencePostOptions_right[0].position, 0.5f);
				pos2 = Vector3.Lerp(fencePostOptions_middle[2].position, fencePostOptions_right[2].position, 0.5f);

				for(int i = 1; i < 6; i++)
				{
					coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
					coin.transform.SetParent(transform.parent);
				}

				coinRampCorrection = -1;
			}
			else
			{
				// Mirror of the branch above: right half fenced, coins in the left-middle gap,
				// marker +1.
				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[1].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[1] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_middle[2] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[0].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[0] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[1].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[1] = post;

				post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
				post.transform.SetParent(transform.parent);

				fencePosts_right[2] = post;

				for(int i = 0; i < 3; i++)
				{
					board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
					board1.Setup(fencePosts_middle[i], fencePosts_right[i], true, false);

					fencePosts_middle[i].AddBoard(board1);
					fencePosts_right[i].AddBoard(board1);

					board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
					board2.Setup(fencePosts_middle[i], fencePosts_right[i], false, false);

					fencePosts_middle[i].AddBoard(board2);
					fencePosts_right[i].AddBoard(board2);
				}
					
				pos1 = Vector3.Lerp(fencePostOptions_middle[0].position, fencePostOptions_left[0].position, 0.5f);
				pos2 = Vector3.Lerp(fencePostOptions_middle[2].position, fencePostOptions_left[2].position, 0.5f);

				for(int i = 1; i < 6; i++)
				{
					coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
					coin.transform.SetParent(transform.parent);
				}

				coinRampCorrection = 1;
			}
			break;
			
			// Enables the jump object and fences the whole of row 2, with spans left-middle and
			// middle-right.
			case BarnConfiguration.JUMP:
			jump.SetActive(true);

			// The jump is moved by the same forward jitter as the grid plus its own sideways draw
			// from -2 to 2; like the grid, these moves add up if Populate runs again.
			jump.transform.position += transform.forward*forwardVariance;
			jump.transform.position += transform.right*Random.Range(-2f, 2f);

			// All three row 2 posts are placed here, so every middle-column post used by the
			// boards below has already been assigned.
			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_left[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_left[2] = post;

			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_middle[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_middle[2] = post;

			post = ObjectPoolManager.CreatePooled(fencePostPrefabs[Random.Range(0, fencePostPrefabs.Length)].gameObject, fencePostOptions_right[2].position + Vector3.up*3f, transform.rotation).GetComponent<FencePost>();
			post.transform.SetParent(transform.parent);

			fencePosts_right[2] = post;

			board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board1.Setup(fencePosts_left[2], fencePosts_middle[2], true, false);

			fencePosts_left[2].AddBoard(board1);
			fencePosts_middle[2].AddBoard(board1);

			board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board2.Setup(fencePosts_left[2], fencePosts_middle[2], false, false);

			fencePosts_left[2].AddBoard(board2);
			fencePosts_middle[2].AddBoard(board2);

			board1 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board1.Setup(fencePosts_middle[2], fencePosts_right[2], true, false);

			fencePosts_middle[2].AddBoard(board1);
			fencePosts_right[2].AddBoard(board1);

			board2 = ObjectPoolManager.CreatePooled(fenceBoardPrefabs[Random.Range(0, fenceBoardPrefabs.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
			board2.Setup(fencePosts_middle[2], fencePosts_right[2], false, false);

			fencePosts_middle[2].AddBoard(board2);
			fencePosts_right[2].AddBoard(board2);

			pos2 = jump.transform.position;
			// The coin line ends at the jump and starts one grid length away, offset by the middle
			// column's row 2 to row 0 vector, so it runs parallel to the middle column; with t
			// from 1/6 to 5/6 no coin sits on the jump itself.
			pos1 = jump.transform.position + fencePostOptions_middle[0].position - fencePostOptions_middle[2].position;

			for(int i = 1; i < 6; i++)
			{
				coin = ObjectPoolManager.CreatePooled(coinPrefab, Vector3.Lerp(pos1, pos2, i/6f) + Vector3.up*3f, transform.rotation);
				coin.transform.SetParent(transform.parent);
			}
			break;
		}

		// One chance in three for a pickup.
		if(Random.Range(0, 3) == 0)
		{
			GameObject pickup = Instantiate(pickupPrefabs[Random.Range(0, pickupPrefabs.Length)], pickupPosition.position + Vector3.up*3f, Quaternion.identity);
			pickup.transform.SetParent(transform.parent);

			// Set after spawning so it faces against the barn's forward direction; the identity
			// rotation passed to Instantiate is discarded.
			pickup.transform.rotation = Quaternion.LookRotation(-transform.forward);
		}

		GameObject animalPrefab;
		int maxAnimals;

		// Each Populate uses a single animal kind for all cells; the cap per cell shrinks as the
		// kind changes: 4 chickens, 2 pigs, 3 sheep, 1 cow.
		switch(Random.Range(0, 4))
		{
			case 0:
			animalPrefab = chickenPrefab;
			maxAnimals = 4;
			break;

			case 1:
			animalPrefab = pigPrefab;
			maxAnimals = 2;
			break;

			case 2:
			animalPrefab = sheepPrefab;
			maxAnimals = 3;
			break;

			case 3:
			default:
			animalPrefab = cowPrefab;
			maxAnimals = 1;
			break;
		}

		// Centers of four grid cells, each the midpoint of two row midpoints: 0 is left-middle
		// rows 0-1, 1 is middle-right rows 0-1, 2 is middle-right rows 1-2, 3 is left-middle rows
		// 1-2.
		Vector3[] placePositions = new Vector3[4];
		placePositions[0] = Vector3.Lerp(Vector3.Lerp(fencePostOptions_left[0].position, fencePostOptions_middle[0].position, 0.5f), Vector3.Lerp(fencePostOptions_left[1].position, fencePostOptions_middle[1].position, 0.5f), 0.5f);
		placePositions[1] = Vector3.Lerp(Vector3.Lerp(fencePostOptions_middle[0].position, fencePostOptions_right[0].position, 0.5f), Vector3.Lerp(fencePostOptions_middle[1].position, fencePostOptions_right[1].position, 0.5f), 0.5f);
		placePositions[2] = Vector3.Lerp(Vector3.Lerp(fencePostOptions_middle[1].position, fencePostOptions_right[1].position, 0.5f), Vector3.Lerp(fencePostOptions_middle[2].position, fencePostOptions_right[2].position, 0.5f), 0.5f);
		placePositions[3] = Vector3.Lerp(Vector3.Lerp(fencePostOptions_left[1].position, fencePostOptions_middle[1].position, 0.5f), Vector3.Lerp(fencePostOptions_left[2].position, fencePostOptions_middle[2].position, 0.5f), 0.5f);
		
		// JUMP fills only cells 0 and 1, those between rows 0 and 1; other layouts fill all four.
		for(int i = 0; i < (newConfig == BarnConfiguration.JUMP ? 2 : placePositions.Length); i++)
		{
			// Hay
			if(Random.Range(0, 4) == 0)
			{
				// One cell in four gets hay. Cells 0 and 3 are on the left-middle side and cells 1
				// and 2 on the middle-right side, so hay is skipped where the marker puts the coin
				// line; a skipped cell gets nothing, not animals.
				bool badRamp = false;
				switch(i)
				{
					case 0:
					case 3:
					if(coinRampCorrection > 0)
					{
						badRamp = true;
					}
					break;

					case 1:
					case 2:
					if(coinRampCorrection < 0)
					{
						badRamp = true;
					}
					break;
				}

				if(!badRamp)
				{
					// A third of hay picks spawn a wagon instead. The spot is the cell center
					// raised 3 units plus forward turned by a random yaw and scaled 0.5 to 1.5, a
					// random point in a ring; the spawned object also gets a random yaw.
					GameObject hay = ObjectPoolManager.CreatePooled(Random.Range(0, 3) == 0 ? wagonPrefab : hayPrefab, placePositions[i] + Vector3.up*3f + (Quaternion.Euler(Vector3.up*Random.Range(0f, 360f)))*transform.forward*Random.Range(0.5f, 1.5f), (Quaternion.Euler(Vector3.up*Random.Range(0f, 360f)))*Quaternion.identity);
					// Hay and wagons are parented to the barn itself, unlike posts, coins and
					// animals, which go to the barn's parent.
					hay.transform.SetParent(transform);
				}
			}
			// Animals
			else
			{
				// The truncating cast turns the float draw into a whole count; for chickens a draw
				// of 3.7 becomes 3, so counts land from 1 to the cap, with the cap plus one only
				// on an exact upper-bound draw. For cows, Range(1, 2) gives 1.
				int amount = (int)Mathf.Max(1f, Random.Range(1f, maxAnimals + 1));
				for(int j = 0; j < amount; j++)
				{
					// Each animal is scattered in a ring 0.5 to 2 units from the cell center with
					// its own random facing.
					GameObject animal = ObjectPoolManager.CreatePooled(animalPrefab, placePositions[i] + Vector3.up*3f + (Quaternion.Euler(Random.Range(0f, 360f)*Vector3.up))*transform.forward*Random.Range(0.5f, 2f), (Quaternion.Euler(Vector3.up*Random.Range(0f, 360f)))*Quaternion.identity);
					animal.transform.SetParent(transform.parent);

					Animal creature = animal.GetComponent<Animal>();
					// The animal prefab must carry an Animal component. GetComponentInParent
					// searches this object first and then its ancestors for the TrackNode.
					creature.creatorNode = GetComponentInParent<TrackNode>();
				}
			}
		}

		// Half the time status becomes -1 and no left ramp is enabled; otherwise exactly the drawn
		// one is, so with n ramps each has a 1 in 2n chance.
		int status = Random.Range(0, sideRamps_left.Length);
		if(Random.Range(0, 2) == 0)
		{
			status = -1;
		}

		// Every ramp is explicitly set, so ramps left active by an earlier Populate are switched
		// off.
		for(int i = 0; i < sideRamps_left.Length; i++)
		{
			if(i == status)
			{
				sideRamps_left[i].SetActive(true);
			}
			else
			{
				sideRamps_left[i].SetActive(false);
			}
		}

		status = Random.Range(0, sideRamps_right.Length);
		if(Random.Range(0, 2) == 0)
		{
			status = -1;
		}

		for(int i = 0; i < sideRamps_right.Length; i++)
		{
			if(i == status)
			{
				sideRamps_right[i].SetActive(true);
			}
			else
			{
				sideRamps_right[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Runs the roof animation at most once per barn; later calls return early.
	/// </summary>
	public void BlowRoof()
	{
		if(blew)
		{
			return;
		}

		Animator anim = GetComponent<Animator>();
		// Restarts the Blow_Barn state on layer 0 from normalized time 0; this needs an Animator
		// on the same GameObject.
		anim.Play("Blow_Barn", 0, 0f);

		// Set only after the animation starts, so a missing Animator throws before the barn is
		// marked and a later call tries again.
		blew = true;
	}
}
