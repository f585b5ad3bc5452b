// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB, AccessToken, HttpMethod, delegates): answers from the one account FBAccount holds, a Graph call a frame later, a dialog (login, app request) ten frames later, as the SDK answers asynchronously and a player takes a while over a dialog.
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(List<string> permissions) { Permissions = permissions; }
	}

	public static class FB
	{
		const int DialogFrames = 10;

		public static bool IsInitialized { get; internal set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			FBAccount.Answer(1, () => { IsInitialized = true; if (onInitComplete != null) onInitComplete(); });
		}

		/// <summary>The login dialog: refused, it answers cancelled; accepted, the token holds the requested permissions the account grants (added to any it held).</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FBAccount.Answer(DialogFrames, () =>
			{
				FBResult result;
				if (!FBAccount.AcceptsLogin)
					result = new FBResult("{\"cancelled\":true}");
				else
				{
					List<string> granted = IsLoggedIn ? new List<string>(AccessToken.CurrentAccessToken.Permissions) : new List<string>();
					foreach (string p in permissions ?? new string[0])
						if (FBAccount.GrantedPermissions.Contains(p) && !granted.Contains(p)) granted.Add(p);
					AccessToken.CurrentAccessToken = new AccessToken(granted);
					result = new FBResult(Json.Serialize(new Dictionary<string, object> { { "user_id", FBAccount.UserId }, { "granted_permissions", granted } }));
				}
				if (callback != null) callback(result);
			});
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		/// <summary>Graph reads: "/me", "/me/picture" or "/{id}/picture" (a blank texture), "/me/friends" or "/me/invitable_friends".</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			FBAccount.Answer(1, () =>
			{
				FBResult result = FBAccount.Graph(query);
				if (callback != null) callback(result);
			});
		}

		/// <summary>The request dialog: with no recipients given, the player picks all the account's friends. Sent requests are kept in FBAccount.AppRequests.</summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FBAccount.Answer(DialogFrames, () =>
			{
				FBResult result;
				if (!IsLoggedIn)
					result = new FBResult(null) { Error = "Not logged in" };
				else
				{
					FBAccount.SentAppRequest sent = new FBAccount.SentAppRequest { Message = message, To = new List<string>(to ?? FBAccount.Friends.Keys) };
					FBAccount.AppRequests.Add(sent);
					result = new FBResult(Json.Serialize(new Dictionary<string, object> { { "request", FBAccount.AppRequests.Count.ToString() }, { "to", sent.To } }));
				}
				if (callback != null) callback(result);
			});
		}

		/// <summary>Logs the app's activation with the SDK's analytics: no analytics are kept here.</summary>
		public static void ActivateApp() { }
	}
}
