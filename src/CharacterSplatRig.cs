/*
 * Builds the figure used in the death sequence by cloning the current tornado character, squashing
 * it and fitting it onto this object's own rig.
 */
using UnityEngine;

public class CharacterSplatRig : MonoBehaviour
{
    bool once = false;

	private void OnEnable()
    {
        // The flag makes re-enabling this object reuse the first clone rather than spawning
        // another.
        if (once) {
            return;
        }

        Character c = (GameObject.Instantiate(GameData.tornadoCharacter) as LoadedObject).GetComponent<Character>();
        c.ApplySquashMaterial();
        // The clone's Animator is turned off and it is moved onto the DeathSequence layer before
        // being parented here.
        c.GetComponent<Animator>().enabled = false;
        Util.SetLayerRecursively(c.gameObject, LayerMask.NameToLayer("DeathSequence"));
        c.transform.SetParent(transform);
        RigCharacter(c);

        once = true;
	}

    void RigCharacter(Character c)
    {
        Transform ourRig = Util.FindChildRecursive(transform, "Main_CTRL");
        Transform theirRig = Util.FindChildRecursive(c.transform, "Main_CTRL");

        // The clone's "Main_CTRL" takes the parent, local pose and scale of this object's own,
        // which is then destroyed; if either is missing nothing is moved.
        if (ourRig != null && theirRig != null) {
            theirRig.SetParent(ourRig.parent);
            theirRig.localPosition = ourRig.localPosition;
            theirRig.localRotation = ourRig.localRotation;
            theirRig.localScale = ourRig.localScale;
            Destroy(ourRig.gameObject);
        }
    }
}
