// Stand-in for the Facebook account behind the SDK (host side, not the SDK's API): the one account FB answers from, set by the host or a test, and what the SDK sent.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FBAccount
	{
		public class SentAppRequest
		{
			public string Message;
			public List<string> To;
		}

		public static string UserId { get; private set; }
		public static string FirstName { get; private set; }
		/// <summary>Friend id to first name.</summary>
		public static Dictionary<string, string> Friends { get; private set; } = new Dictionary<string, string>();
		public static bool AcceptsLogin { get; private set; }
		public static List<string> GrantedPermissions { get; private set; } = new List<string>();
		public static readonly List<SentAppRequest> AppRequests = new List<SentAppRequest>();

		static readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();
		static Dispatcher dispatcher;

		/// <summary>Sets the account and starts afresh: logged out, not initialised, no answers pending, no requests kept. Call it before loading the scene that holds FaceBookManager.</summary>
		public static void Set(string userId, string firstName, Dictionary<string, string> friends, bool acceptsLogin, params string[] grantedPermissions)
		{
			UserId = userId;
			FirstName = firstName;
			Friends = new Dictionary<string, string>(friends ?? new Dictionary<string, string>());
			AcceptsLogin = acceptsLogin;
			GrantedPermissions = new List<string>(grantedPermissions);
			AccessToken.CurrentAccessToken = null;
			FB.IsInitialized = false;
			answers.Clear();
			AppRequests.Clear();
		}

		internal static void Answer(int frames, Action answer)
		{
			if (dispatcher == null)
			{
				GameObject go = new GameObject("Facebook SDK");
				UnityEngine.Object.DontDestroyOnLoad(go);
				dispatcher = go.AddComponent<Dispatcher>();
			}
			answers.Add(new KeyValuePair<int, Action>(Time.frameCount + frames, answer));
		}

		internal static FBResult Graph(string query)
		{
			string[] path = query.Split('?')[0].Trim('/').Split('/');
			string id = path[0] == "me" ? UserId : path[0];
			if (AccessToken.CurrentAccessToken == null)
				return new FBResult(null) { Error = "Not logged in" };
			if (path.Length == 1 && id == UserId)
				return new FBResult(Json.Serialize(new Dictionary<string, object> { { "id", UserId }, { "first_name", FirstName } }));
			if (path.Length == 2 && path[1] == "picture" && (id == UserId || Friends.ContainsKey(id)))
				return new FBResult(null) { Texture = new Texture2D(50, 50) };
			if (path.Length == 2 && id == UserId && (path[1] == "friends" || path[1] == "invitable_friends"))
			{
				List<object> data = new List<object>();
				if (new List<string>(AccessToken.CurrentAccessToken.Permissions).Contains("user_friends"))
					foreach (KeyValuePair<string, string> friend in Friends)
						data.Add(new Dictionary<string, object> { { "id", friend.Key }, { "first_name", friend.Value } });
				return new FBResult(Json.Serialize(new Dictionary<string, object> { { "data", data } }));
			}
			return new FBResult(null) { Error = "Unsupported Graph request: " + query };
		}

		// Runs the answers that are due, each frame.
		class Dispatcher : MonoBehaviour
		{
			void Update()
			{
				List<KeyValuePair<int, Action>> due = answers.FindAll(a => a.Key <= Time.frameCount);
				answers.RemoveAll(a => a.Key <= Time.frameCount);
				foreach (KeyValuePair<int, Action> answer in due)
					answer.Value();
			}
		}
	}
}
