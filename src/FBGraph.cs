using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Graph API reads: the player's name, id and picture, and the friends with their pictures.
/// </summary>
public static class FBGraph {

	public static void GetPlayerInfo () {
		FB.API ("/me?fields=id,first_name", HttpMethod.GET, result => {
			if (result.Error != null) {
				Debug.Log ("FBGraph: GetPlayerInfo failed: " + result.Error);
				return;
			}
			GameData.fbUserId = (string)result.ResultDictionary["id"];
			GameData.fbUserName = (string)result.ResultDictionary["first_name"];
			GetPicture ("me", texture => {
				GameData.fbUserTexture = texture;
				GameData.CallUIRedraw ();
			});
		});
	}

	/// <summary>
	/// Fills GameData.fbFriends with each friend's dictionary ("id", "first_name"), then their pictures,
	/// and asks for the scores once every picture has come back.
	/// </summary>
	public static void GetInvitableFriends () {
		FB.API ("/me/friends?fields=id,first_name", HttpMethod.GET, result => {
			if (result.Error != null) {
				Debug.Log ("FBGraph: GetInvitableFriends failed: " + result.Error);
				return;
			}
			List<object> friends = (List<object>)result.ResultDictionary["data"];
			GameData.fbFriends = friends;
			int waiting = friends.Count;
			if (waiting == 0) {
				FaceBookManager.Instance ().GetScores ();
			}
			foreach (object obj in friends) {
				string id = (string)((Dictionary<string, object>)obj)["id"];
				GetPicture (id, texture => {
					if (texture != null) {
						GameData.FriendImages[id] = texture;
					}
					if (--waiting == 0) {
						FaceBookManager.Instance ().GetScores ();
					}
				});
			}
		});
	}

	// Calls back with the square picture of that id, or null when it could not be had.
	private static void GetPicture (string id, Action<Texture> callback) {
		FB.API ("/" + id + "/picture?type=square&width=128&height=128", HttpMethod.GET, result => {
			if (result.Error != null) {
				Debug.Log ("FBGraph: picture of " + id + " failed: " + result.Error);
			}
			callback (result.Texture);
		});
	}
}
