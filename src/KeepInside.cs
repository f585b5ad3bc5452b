/*
 * Keeps an object between the left and right planes exposed by CameraFollow. It snaps the object
 * back onto whichever plane it has crossed, and otherwise eases it back toward its starting local
 * position.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class KeepInside : MonoBehaviour {

    Vector3 origPosition;
    void Start () {
		origPosition = transform.localPosition;
	}

	void LateUpdate()
	{
		// GetSide is false behind a plane, so a ray along the normal reaches it and the offset
		// moves the object onto it. The else-if means only one plane is corrected per frame.
		if( !CameraFollow.leftPlane.GetSide(transform.position) ){
			float distanceToPlane;
			if(CameraFollow.leftPlane.Raycast(new Ray(transform.position, CameraFollow.leftPlane.normal), out distanceToPlane))
			{
				transform.position += CameraFollow.leftPlane.normal * distanceToPlane;
			}
		}
		else if(!CameraFollow.rightPlane.GetSide(transform.position)){
			float distanceToPlane;
			if(CameraFollow.rightPlane.Raycast(new Ray(transform.position, CameraFollow.rightPlane.normal), out distanceToPlane))
			{
				transform.position += CameraFollow.rightPlane.normal * distanceToPlane;
			}
		}
		else 
		{
			// Eases back in local space at 2 units per second, and only while neither plane is
			// crossed.
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, origPosition, Time.deltaTime * 2.0f);
		}
	}
}
