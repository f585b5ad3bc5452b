// Stand-in for the Facebook SDK for Unity's result types (Facebook.Unity: IResult, ILoginResult, IGraphResult, IAppRequestResult): what the SDK hands its callbacks.
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	internal class FBResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public Texture2D Texture { get; set; }

		public FBResult(string raw)
		{
			RawResult = raw;
			ResultDictionary = Json.Deserialize(raw) as Dictionary<string, object>;
		}
	}
}
