// Stand-in for Unity Ads (UnityEngine.Advertisements): Advertisement, ShowOptions, ShowResult; ads "play" for one frame and answer what AdsStandIn says.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static AdPlayer player;

		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
		}

		/// <summary>Ready once initialised, unless AdsStandIn.Ready says otherwise.</summary>
		public static bool IsReady(string placementId)
		{
			return isInitialized && AdsStandIn.Ready;
		}

		/// <summary>The ad ends on the next frame, as a real one ends after Show has returned; then resultCallback gets AdsStandIn.Result.</summary>
		public static void Show(string placementId, ShowOptions showOptions)
		{
			AdsStandIn.Shown.Add(placementId);
			if (player == null)
			{
				var g = new GameObject("Advertisement");
				Object.DontDestroyOnLoad(g);
				player = g.AddComponent<AdPlayer>();
			}
			player.StartCoroutine(Play(showOptions));
		}

		static IEnumerator Play(ShowOptions showOptions)
		{
			yield return null;
			if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(AdsStandIn.Result);
		}
	}

	internal class AdPlayer : MonoBehaviour { }

	/// <summary>Host and test side (not Unity's API): what the ad service answers.</summary>
	public static class AdsStandIn
	{
		/// <summary>Whether IsReady answers true once initialised (true unless set).</summary>
		public static bool Ready = true;
		/// <summary>The result every shown ad reports (Finished unless set).</summary>
		public static ShowResult Result = ShowResult.Finished;
		/// <summary>The placements shown, in order, for the host to print and clear.</summary>
		public static readonly List<string> Shown = new List<string>();
	}
}
