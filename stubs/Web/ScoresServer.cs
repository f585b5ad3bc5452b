// Stand-in for the game's scores service (host side, not Unity API): an HttpListener on 127.0.0.1 that keeps each id's best score in memory. POST /score {"id","score"} keeps the better one; POST /scores {"ids":[...]} answers {id: best} for the ids that have one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Facebook.MiniJSON;

public class ScoresServer
{
	readonly Dictionary<string, int> best = new Dictionary<string, int>();
	HttpListener listener;

	/// <summary>Starts listening on a free port and returns the base URL (no trailing slash), e.g. http://127.0.0.1:50123.</summary>
	public string Start()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string url = "http://127.0.0.1:" + port;
		listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		Task.Run(Serve);
		return url;
	}

	public void Stop()
	{
		listener.Close();
	}

	/// <summary>Keeps the score if it beats the id's best.</summary>
	public void Post(string id, int score)
	{
		lock (best)
			if (!best.ContainsKey(id) || best[id] < score)
				best[id] = score;
	}

	/// <summary>The best score of each id that has one.</summary>
	public Dictionary<string, int> Get(IEnumerable<string> ids)
	{
		Dictionary<string, int> scores = new Dictionary<string, int>();
		lock (best)
			foreach (string id in ids)
				if (id != null && best.ContainsKey(id))
					scores[id] = best[id];
		return scores;
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			Handle(context);
		}
	}

	void Handle(HttpListenerContext context)
	{
		int status = 200;
		string reply = "{}";
		try
		{
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			Dictionary<string, object> request = Json.Deserialize(body) as Dictionary<string, object>;
			string path = context.Request.Url.AbsolutePath;
			if (context.Request.HttpMethod != "POST" || request == null)
				status = 400;
			else if (path == "/score")
				Post((string)request["id"], Convert.ToInt32(request["score"]));
			else if (path == "/scores")
				reply = Json.Serialize(Get(((List<object>)request["ids"]).ConvertAll(id => id as string)));
			else
				status = 404;
		}
		catch (Exception)
		{
			status = 400;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(status == 200 ? reply : "{\"error\":" + status + "}");
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}
}
