/*
 * Rolls a physics ball with the arrow keys along the camera's horizontal heading, then casts a ray
 * straight down to find the track piece beneath it. When the ball reaches a different piece, the
 * code asks that piece for up to five following pieces, one after another, and calls its CleanUp.
 * Every frame that a piece is found, its Forward result steers the camera and sets the score.
 */
using UnityEngine;

public class TestSphere : MonoBehaviour
{
    [SerializeField]
    private ScoreTicker st;

    private TrackNode curNode;

	// Use this for initialization
	void Start ()
	{
	}

    void Update()
    {
        float pushForce = 8000f;
        Vector3 forward = new Vector3(CameraFollow.forward.x, 0, CameraFollow.forward.z).normalized;
        // Negated cross with up gives the right-hand side; forward (0,0,1) yields (1,0,0).
        Vector3 right = -Vector3.Cross(forward, Vector3.up);
        if (Input.GetKey(KeyCode.UpArrow))
        {
            GetComponent<Rigidbody>().AddForce(forward * pushForce * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            GetComponent<Rigidbody>().AddForce(-forward * pushForce * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            GetComponent<Rigidbody>().AddForce(-right * pushForce * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            GetComponent<Rigidbody>().AddForce(right * pushForce * Time.deltaTime);
        }

        TrackNode target = null;
        // Hits both track layers at any depth below the ball.
        RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, float.PositiveInfinity, LayerMask.GetMask("Track", "InactiveTrack"));
        foreach (RaycastHit hitI in hits)
        {
            GameObject cur = hitI.collider.gameObject;
            TrackNode tn = cur.GetComponent<TrackNode>();
            if (tn != null)
            {
                // Where pieces overlap, the lowest number wins.
                if (target == null || tn.number < target.number)
                {
                    target = tn;
                }
            }
        }
        if (target != null)
        {
            HandleTrackNode(target);
        }
    }

    private void HandleTrackNode(TrackNode tn)
    {
        // Runs once per new node, so the track ahead is not rebuilt every frame.
        if (curNode != tn && tn != null)
        {
            // Each call extends from the previous result, stopping at the first null.
            TrackNode tn1 = tn.CreateNext();
            if (tn1 != null)
            {
                tn1 = tn1.CreateNext();
            }
            if (tn1 != null)
            {
                tn1 = tn1.CreateNext();
            }
            if (tn1 != null)
            {
                tn1 = tn1.CreateNext();
            }
            if (tn1 != null)
            {
                tn1 = tn1.CreateNext();
            }
            tn.CleanUp();
        }

        float score;
        CameraFollow.forward = tn.Forward(transform.position, out score);

        st.SetScore(score);
        // Stored so the next frame sees the same node and skips the rebuild.
        curNode = tn;
    }
}
