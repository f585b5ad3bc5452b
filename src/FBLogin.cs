using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Facebook login with read permissions: the public profile, and the friends list the scores board needs.
/// </summary>
public static class FBLogin {
	private const string FRIENDS_PERMISSION = "user_friends";

	public static void PromptForLogin (Action callback) {
		FB.LogInWithReadPermissions (new List<string> () { "public_profile", FRIENDS_PERMISSION }, result => {
			Debug.Log ("FBLogin: " + (result.Error ?? result.RawResult));
			callback ();
		});
	}

	public static bool HaveFriendsPermission {
		get {
			return FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains (FRIENDS_PERMISSION);
		}
	}

	/// <summary>
	/// Asks again for the friends permission only; the callback checks whether it was granted.
	/// </summary>
	public static void PromptForFriends (Action callback) {
		FB.LogInWithReadPermissions (new List<string> () { FRIENDS_PERMISSION }, result => {
			callback ();
		});
	}

	public static void LogOut () {
		FB.LogOut ();
	}
}
