/*
 * Stages the character's death sequence. On enable it resets the twister's rotation and fades out
 * the HUD. ParentCharacterToCamera moves the character onto the splat pose, attaches it to the
 * camera and opens the continue menu with sound. UnparentCharacter returns it to the original
 * parent and the local position cached in Start.
 */
using UnityEngine;
using System.Collections;

public class DeathScene : MonoBehaviour {
    [SerializeField]
    private Transform characterTransform, cameraTransform;
    [SerializeField]
    private Transform characterSplat;
    [SerializeField]
    private GameObject continueMenu;
    [SerializeField]
    private Transform twister;
    [SerializeField]
    private Animation playerHud;
    [SerializeField]
    private GameObject character;
    [SerializeField]
    private AudioClip splatNoise, wooshNoise;
    [SerializeField]
    private AudioClip musicHit;
    private Transform charParent;
    private Vector3 characterLocalPos;

    void Start () {
        charParent = characterTransform.parent;
        characterLocalPos = characterTransform.localPosition;
    }

    void OnEnable () {
        twister.localRotation = Quaternion.identity;
        playerHud.Play("FadeOut");
    }

    /// <summary>
    /// Hides the character whenever this scene object is disabled.
    /// </summary>
    void OnDisable () {
    	if (character != null) {
    	    character.SetActive(false);
    	}
    }

    public void PlayWooshNoise () {
        AudioSource2D.PlayClip(wooshNoise, 1f);
    }

    public void PlayMusicHit2 () {
        AudioSource2D.PlayClip(musicHit, 0.4f);
    }

    /// <summary>
    /// The splat pose is copied first; SetParent with true then keeps that world pose while the
    /// character follows the camera.
    /// </summary>
    public void ParentCharacterToCamera () {
    	characterTransform.position = characterSplat.position;
    	characterTransform.rotation = characterSplat.rotation;
    	characterTransform.localScale = characterSplat.localScale;
        if (characterTransform != null && cameraTransform != null) {
        	characterTransform.SetParent(cameraTransform, true);
        }
        
        continueMenu.SetActive(true);
        AudioSource2D.PlayClip(splatNoise, 1f);
        AudioSource2D.PlayClip(musicHit, 0.4f);

        // Asking for the NONE track stops the music under the splat.
        MusicManager.Instance().PlayTrack(
			MusicManager.MusicTrack.NONE, true);

        StartCoroutine(WaitThenPlayOutro(1f));
    }

    IEnumerator WaitThenPlayOutro (float waitTime) {
        yield return new WaitForSeconds(waitTime);
    }

    public void UnparentCharacter () {
        characterTransform.SetParent(charParent);
        // After reparenting, the parent of charParent is deactivated. Sample then reapplies this
        // object's animation at its current state.
        characterTransform.parent.transform.parent.gameObject.SetActive(false);
        characterTransform.localPosition = characterLocalPos;
        GetComponent<Animation>().Sample();
    }
}
