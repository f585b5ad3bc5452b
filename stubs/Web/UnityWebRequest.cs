// Stand-in for Unity's UnityWebRequest and its handlers (UnityEngine.Networking): the request is sent through System.Net.Http on a task; a coroutine yielding SendWebRequest() goes on once the response has arrived.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		readonly string url, method;
		readonly UploadHandler uploadHandler;

		public DownloadHandler downloadHandler { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public void SetRequestHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			return new UnityWebRequestAsyncOperation(Send());
		}

		async Task Send()
		{
			try
			{
				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
				if (uploadHandler != null)
					message.Content = new ByteArrayContent(uploadHandler.data);
				foreach (KeyValuePair<string, string> header in headers)
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				using (HttpResponseMessage response = await client.SendAsync(message))
				{
					int responseCode = (int)response.StatusCode;
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null)
						downloadHandler.data = body;
					if (responseCode >= 400)
					{
						isHttpError = true;
						error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				isNetworkError = true;
				error = e.Message;
			}
		}
	}

	/// <summary>
	/// The frame that first checks it waits for the response (up to 10 s), so a request to a local
	/// server answers on the next frame whatever the speed of the host's frames.
	/// </summary>
	public class UnityWebRequestAsyncOperation : CustomYieldInstruction
	{
		readonly Task task;

		public override bool keepWaiting { get { return !task.Wait(TimeSpan.FromSeconds(10)); } }

		internal UnityWebRequestAsyncOperation(Task task) { this.task = task; }
	}

	public class UploadHandler
	{
		internal byte[] data;
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public class DownloadHandler
	{
		internal byte[] data;
		public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }
}
