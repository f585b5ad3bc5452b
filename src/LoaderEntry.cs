using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One carousel entry. The scene holds an inactive prototype; MakeCopy makes the shown entries
/// beside it, each holding its object as a child.
/// </summary>
public class LoaderEntry : MonoBehaviour
{
	[SerializeField]
	private Text title;
	[SerializeField]
	private GameObject lockIcon;
	[SerializeField]
	private GameObject focusFrame;
	[SerializeField]
	private AudioClip focusClip;

	public LoadedObject obj;

	public LoaderEntry MakeCopy(LoadedObject o)
	{
		LoaderEntry entry = Instantiate(this, transform.parent);
		entry.gameObject.SetActive(true);
		entry.obj = o;
		o.transform.SetParent(entry.transform, false);
		o.transform.localPosition = Vector3.zero;
		o.transform.localRotation = Quaternion.identity;
		entry.title.text = o.title;
		entry.ResetUI();
		return entry;
	}

	/// <summary>
	/// The carousel focuses silently (false) when it opens on the selected entry.
	/// </summary>
	public void Focus(bool playSound = true)
	{
		focusFrame.SetActive(true);
		if (playSound)
		{
			AudioSource2D.PlayClip(focusClip);
		}
	}

	public void UnFocus()
	{
		focusFrame.SetActive(false);
	}

	public void SetUIUnlocked()
	{
		lockIcon.SetActive(false);
	}

	/// <summary>
	/// Back to the unfocused look, locked or not as the object is.
	/// </summary>
	public void ResetUI()
	{
		focusFrame.SetActive(false);
		lockIcon.SetActive(!obj.IsUnlocked());
	}
}
