using Facebook.Unity;
using UnityEngine;

/// <summary>
/// App requests: challenges the player's friends to beat the high score.
/// </summary>
public static class FBRequest {

	public static void RequestChallenge () {
		FB.AppRequest ("Can you beat my high score of " + GameData.highScore + "?", title: "Challenge your friends", callback: result => {
			Debug.Log ("FBRequest: " + (result.Error ?? result.RawResult));
		});
	}
}
