/*
 * Wraps a loaded character prefab, which can be loaded by id, switched to a squash material on all
 * its child renderers, and made to play its intro flyby clip through the shared 2D audio player.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    [SerializeField]
    private Material squashMaterial;
    [SerializeField]
    private AudioClip introFlybyClip;

    [SerializeField]
    public string baseCharacterId;

    public static Character Load(string id)
    {
        LoadedObject lo = LoadedObject.Create("Prefabs/Characters", id);
        Character character = lo.GetComponent<Character>();
        return character;
    }

    public void ApplySquashMaterial()
    {
        // With no squash material assigned the character keeps its own materials.
        if (squashMaterial == null)
        {
            return;
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            r.material = squashMaterial;
        }
    }

    public void PlayIntroFlyby()
    {
        AudioSource2D.PlayClip(introFlybyClip);
    }
}
