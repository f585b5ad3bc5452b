using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Persistent singleton that keeps each player's best score on the scores service, keyed by
/// Facebook id. Requests are JSON posts; a failed one is logged and its callback not called.
/// </summary>
public class ScoresBackEnd : MonoBehaviour {
	public delegate void ScoresHandlerDelegate (Dictionary<string, int> scores);

	[SerializeField]
	private string serverUrl;

	private static ScoresBackEnd scoresBackEnd;

	public static ScoresBackEnd Instance () {
		return scoresBackEnd;
	}

	void Awake () {
		DontDestroyOnLoad (gameObject);
		scoresBackEnd = this;
	}

	public void PostScore (string id, int score) {
		StartCoroutine (Send ("/score", new Dictionary<string, object> () { { "id", id }, { "score", score } }, null));
	}

	/// <summary>
	/// Calls back with each id's best score; ids with none are left out.
	/// </summary>
	public void GetScores (List<string> ids, ScoresHandlerDelegate handler) {
		StartCoroutine (Send ("/scores", new Dictionary<string, object> () { { "ids", ids } }, text => {
			Dictionary<string, int> scores = new Dictionary<string, int> ();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)Json.Deserialize (text)) {
				scores[pair.Key] = Convert.ToInt32 (pair.Value);
			}
			handler (scores);
		}));
	}

	private IEnumerator Send (string path, object body, Action<string> onResponse) {
		UnityWebRequest request = new UnityWebRequest (serverUrl + path, "POST", new DownloadHandlerBuffer (),
			new UploadHandlerRaw (Encoding.UTF8.GetBytes (Json.Serialize (body))));
		request.SetRequestHeader ("Content-Type", "application/json");
		yield return request.SendWebRequest ();

		if (request.isNetworkError || request.isHttpError) {
			Debug.Log ("ScoresBackEnd: " + path + " failed: " + request.error);
		} else if (onResponse != null) {
			onResponse (request.downloadHandler.text);
		}
	}
}
