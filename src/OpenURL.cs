/*
 * Opens a configured link. For Facebook it first tries the app scheme, waits one second, and opens
 * the web page only if the app was not paused in that time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpenURL : MonoBehaviour
{
	[SerializeField]
	private string url;

	[SerializeField]
	private string url_and;

	[SerializeField]
	private bool isFacebook;

	bool leftApp;

	/// <summary>
	/// Always returns url_and.
	/// </summary>
	private string platformUrl
	{
		get {
			return url_and;
		}
	}

	public void OpenUrl()
	{
		if (isFacebook) {
			StartCoroutine (OpenFacebookPage ());
		} else {
			Application.OpenURL (platformUrl);
		}
	}

	IEnumerator OpenFacebookPage()
	{
		Application.OpenURL ("fb://profile/" + platformUrl);

		yield return new WaitForSeconds (1f);
		if (leftApp)
		{
			leftApp = false;
		}
		else
		{
			Application.OpenURL ("https://www.facebook.com/" + platformUrl);
		}
	}

	private void OnApplicationPause()
	{
		leftApp = true;
	}
}
