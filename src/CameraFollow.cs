/*
 * Moves a camera rig after a followed object, usually a Car, keeping an offset that swings round
 * to the static forward direction. It also eases the inner cameraParent back to a captured pose.
 * Static fields share the direction, side planes, light and locked flag with other code. Start
 * stores the instance that static Reset uses, so Reset needs Start and SetFollowObject to have run
 * first. Clearing locked starts the death animations once and turns the view toward
 * TrackNode.forward.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {		
	[SerializeField] Transform skyboxCameraParent;
	[SerializeField] Transform skyboxCamera;
	[SerializeField] Transform cameraParent;
	[SerializeField] Transform tornadoCarTarget;
	Vector3 skyboxCameraPos;
	Quaternion skyboxCameraRot;
	
	Vector3 offset;
	public static Vector3 forward;
	public static Plane leftPlane, rightPlane;
	public static Light metalLight;
	[SerializeField] GameObject deathScene;
	
	public static Transform endCarTarget;
	
	Transform objectToFollow;
	
	public static bool locked = true;
	Vector3 cameraTargetPos;
	Quaternion cameraTargetRot;
	
	[SerializeField] Transform screenshotTrans;
	
	public void SetFollowObject(Transform followObject) {
		// The current local poses are captured before cameraParent moves to the car's start pose,
		// so LateUpdate eases back to them and reset restores them.
		cameraTargetPos = cameraParent.localPosition;
		cameraTargetRot = cameraParent.transform.localRotation;
		
		skyboxCameraPos = skyboxCamera.localPosition;
		skyboxCameraRot = skyboxCamera.localRotation;
		
		objectToFollow = followObject;
		if (objectToFollow != null) {
			Car car = objectToFollow.gameObject.GetComponent<Car>();
			if (car != null) {
				
				offset = car.CameraFollowPosition() - objectToFollow.position;
				curOffset = offset;
				
				cameraParent.position = car.CameraStartPosition();
				cameraParent.rotation = car.CameraStartRotation();
				
				screenshotTrans.SetParent(car.transform);
			}
		}
	}	
	
	private static CameraFollow cameraFollow;
	
	public static void MetalLight(bool on) {
		if (metalLight != null) {
			metalLight.enabled = on;
		}
	}
	
	public static void Reset() {
		cameraFollow.reset();
	}
	void reset() {
		Car car = objectToFollow.gameObject.GetComponent<Car>();
		if (car == null) {
			return;
		}
		// Stop then Rewind returns the death animations to their first frame before the saved
		// poses are reapplied.
		cameraParent.GetComponent<Animation>().Stop();
		cameraParent.GetComponent<Animation>().Rewind();
		skyboxCameraParent.GetComponent<Animation>().Stop();
		skyboxCameraParent.GetComponent<Animation>().Rewind();
		
		skyboxCamera.localPosition = skyboxCameraPos;
		skyboxCamera.localRotation = skyboxCameraRot;
		
		transform.position = car.transform.position + offset;
		transform.rotation = Quaternion.LookRotation(car.transform.forward);
		curOffset = offset;
		
		cameraParent.localPosition = cameraTargetPos;
		cameraParent.localRotation = cameraTargetRot;
		
		//reset cam to normal position
		Camera camera = cameraParent.GetComponentInChildren<Camera>();
		if (camera != null) {
			camera.transform.localPosition = Vector3.zero;
			camera.transform.localRotation = Quaternion.identity;
		}
		// Cleared so that the next unlock plays the death scene again.
		didDeathAnim = false;
	}
	
	void Start () {
		cameraFollow = this;
		locked = true;
		
		forward = Vector3.forward;
		// Both planes face inward, 100 units on either side of the origin along x.
		leftPlane = new Plane(Vector3.right, Vector3.left * 100);
		rightPlane = new Plane(Vector3.left, Vector3.right * 100);
		
		metalLight = cameraParent.GetComponentInChildren<Camera>().GetComponent<Light>();
		MetalLight(false);
		
		endCarTarget = tornadoCarTarget;
	}

	float rotSpeed;
	Vector3 curOffset;
	bool didDeathAnim;
	void LateUpdate() {
		if (objectToFollow == null) {
			return;
		}
		
		if (!locked) {
			// didDeathAnim makes the activation and playback happen only once per unlock.
			if (didDeathAnim == false) {
				deathScene.SetActive(true);
				if (cameraParent.GetComponent<Animation>() != null) {
					cameraParent.GetComponent<Animation>().Play();
				}
				if (skyboxCameraParent.GetComponent<Animation>() != null) {
					skyboxCameraParent.GetComponent<Animation>().Play();
				}
				didDeathAnim = true;
			}
			// After death the rig turns at 4 degrees per second toward the track's forward, tilted
			// 24 degrees about its horizontal side axis.
			cameraParent.rotation = Quaternion.RotateTowards(cameraParent.rotation, Quaternion.AngleAxis(-24, Vector3.Cross(TrackNode.forward, Vector3.up)) * Quaternion.LookRotation(TrackNode.forward), 4f * Time.deltaTime);
			return;
		}
		
		if (forward.magnitude > 0.1f) {
			Quaternion forwardRot = Quaternion.LookRotation(forward);
			// The turn rate grows with the square of the error: 45 degrees or more off gives 100
			// degrees per second, and 22.5 degrees gives 25, so small corrections stay gentle.
			float slerpValue = Mathf.Clamp(Quaternion.Angle(transform.rotation, forwardRot) / 45f, 0, 1);
			slerpValue *= slerpValue;
			slerpValue *= 100;
			transform.rotation = Quaternion.RotateTowards(transform.rotation, forwardRot, Time.deltaTime * slerpValue);
		}
		
		// The offset swings toward forward at 1 unit per second instead of snapping.
		curOffset = Vector3.MoveTowards(curOffset, Quaternion.LookRotation(forward) * offset, Time.deltaTime);
		
		if (objectToFollow != null) {
			transform.position = objectToFollow.transform.position + curOffset;	
		}
		
		if (cameraParent.localPosition != cameraTargetPos) {
			// Eases back to the captured pose at 4 units per second and 45 degrees per second.
			cameraParent.localPosition = Vector3.MoveTowards(cameraParent.localPosition, cameraTargetPos, 4f*Time.deltaTime);
		}
		if (cameraParent.localRotation != cameraTargetRot) {
			cameraParent.localRotation = Quaternion.RotateTowards(cameraParent.localRotation, cameraTargetRot, 3 * 15f*Time.deltaTime);
		}
		
	}
}
