/*
 * Persistent singleton over the Facebook SDK. Awake initializes the SDK if it isn't already, and
 * each return to the foreground logs an app launch event. Login goes through OnLoginComplete,
 * which asks for friends permission and fetches player info and invitable friends. GetScores
 * merges friends' scores from ScoresBackEnd with the local high score. LogOut wipes cached
 * Facebook data from GameData and asks whichever menu exists to redraw.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public class FaceBookManager : MonoBehaviour {
	private static FaceBookManager facebookManager;
	private static ScoresBackEnd.ScoresHandlerDelegate aco;

	public FaceBookManager () {
	}

	void Awake () {
		DontDestroyOnLoad (gameObject);
		facebookManager = this;
		if (!FB.IsInitialized) {
			FB.Init (InitCallback, null);
		}
	}

	public static FaceBookManager Instance () {
		return facebookManager;
	}

	void OnApplicationPause (bool pauseStatus) {
		if (Application.isEditor) {
			return;
		}
		// Only a resume (pauseStatus false) acts: it logs a launch event, or initializes the SDK
		// if that has not happened yet. The editor is skipped entirely.
		if (!pauseStatus) {
			// Check the pauseStatus to see if we are in the foreground or background
			if (FB.IsInitialized) {
				FBAppEvents.LaunchEvent ();
			}
			else {
				FB.Init (InitCallback, null);
			}
		}
	}

	private void InitCallback () {
		Debug.Log ("InitCallback");
		FBAppEvents.LaunchEvent ();
		if (FB.IsLoggedIn) {
			Debug.Log ("Already logged in");
			OnLoginComplete ();
		}
	}

	public void OnLoginClick () {
		Debug.Log ("OnLoginClick");
		FBLogin.PromptForLogin (OnLoginComplete);
	}

	/// <summary>
	/// Returns early when login did not succeed. If friends permission is still missing after its
	/// prompt, the callback logs out. GetPlayerInfo and GetInvitableFriends run right away rather
	/// than after that prompt answers.
	/// </summary>
	private void OnLoginComplete () {
        Debug.Log("WIZ: OnLoginComplete");

        if (!FB.IsLoggedIn) {
            return;
        }

        if (!FBLogin.HaveFriendsPermission) {
            FBLogin.PromptForFriends (() => {
                if (!FBLogin.HaveFriendsPermission) {
                    LogOut ();
                }
            });
        }

        FBGraph.GetPlayerInfo ();
        FBGraph.GetInvitableFriends ();
	}

	public void GetScores () {
		List<string> friendIds = new List<string> ();

		Debug.Log("\nWIZ: In GetScores\n");
		// Each fbFriends item is cast to a string-keyed dictionary and its "id" is read. The
		// player's own id is added afterwards so their score comes back too.
		foreach (object obj in GameData.fbFriends) {
            Dictionary<string, object> data = 
                (Dictionary<string, object>) obj;
            friendIds.Add ((string)data["id"]);
            Debug.Log("\nWIZ: Adding friendId: " + data["id"]);
        }
        friendIds.Add (GameData.fbUserId);

        ScoresBackEnd.Instance ().GetScores (friendIds, scores => {
			bool hasSelfScore = false;
			bool postSelfScore = false;

			// update local scores
            Debug.Log("WIZ: Returned scores count: " + scores.Count);
            foreach (KeyValuePair <string, int> pair in scores) {
                Debug.Log("\nWIZ: Returned key: " +
                    pair.Key + " , value: " + pair.Value);
                // Reconciles the player's own score. A server value at or above the local one
                // replaces the local high score; a lower server value is overwritten by posting
                // the local one. For example, a local 120 against a server 90 posts 120.
                if (pair.Key == GameData.fbUserId) {
                    Debug.Log ("WIZ: Is user ID");
                    hasSelfScore = true;
                    if (GameData.highScore <= pair.Value) {
                        GameData.highScore = pair.Value;
                    } else {
                        postSelfScore = true;
                    }
                } 
            }

            if (postSelfScore) {
                ScoresBackEnd.Instance().PostScore(
                    GameData.fbUserId, GameData.highScore);
                Debug.Log("WIZ: trying!");
                scores[GameData.fbUserId] = GameData.highScore;
                Debug.Log("WIZ: success!");
            }
			
			// With no server entry for the player, the local high score is posted and added to the
			// results.
			if (!hasSelfScore) {
				Debug.Log ("WIZ: No score for player. Will post score");
				// post the highest score!
				ScoresBackEnd.Instance().PostScore(
                    GameData.fbUserId, GameData.highScore);
                scores [GameData.fbUserId] = GameData.highScore;
			}

            // Results are merged into GameData.scores, replacing existing keys and keeping others,
            // before the UI redraw.
            foreach (KeyValuePair <string, int> pair in scores) {
                Debug.Log("WIZ: Trying this");
                GameData.scores[pair.Key] = pair.Value;
                Debug.Log("WIZ: Succeeded this");
            }
            
            Debug.Log("WIZ:  scores count " + GameData.scores.Count);
            GameData.CallUIRedraw ();
		});
	}

	/// <summary>
	/// Clears friends, images and scores, destroys the profile texture, empties the user id and
	/// resets the display name to "Me".
	/// </summary>
	public void LogOut () {
		FBLogin.LogOut ();
		GameData.fbFriends.Clear ();
		Destroy (GameData.fbUserTexture);
		GameData.fbUserTexture = null;
		GameData.FriendImages.Clear ();
		GameData.fbUserId = string.Empty;
		GameData.scores.Clear ();
		GameData.fbUserName = "Me";
		RedrawUI ();
	}

	/// <summary>
	/// MenusManager is used when it exists; otherwise the DeathMenu instance is updated.
	/// </summary>
	public void RedrawUI () {
		Debug.Log ("\n\nCalling UpdateFbUi\n\n");
		if (MenusManager.Instance () != null) {
			MenusManager.Instance ().UpdateFbUi ();
		} else {
			DeathMenu.Instance().UpdateFbUi ();
		}
	}

	public void OnChallengeClicked () {
		Debug.Log ("OnChallengeClicked");

		FBRequest.RequestChallenge ();
	}

	public bool IsLoggedIn () {
		return FB.IsLoggedIn;
	}
}
