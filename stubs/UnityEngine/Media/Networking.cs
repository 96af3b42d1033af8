// Stand-in for Unity's web requests (UnityEngine.Networking): a real GET through .NET's HttpClient; done when the answer (or the
// failure: no host, nothing listening, an HTTP error) is in. Textures stay blank.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequest webRequest { get; set; }
	}

	public class DownloadHandler : IDisposable
	{
		public string text { get; internal set; }
		internal bool isDone { get; set; }

		/// <summary>
		/// This is empty here, while in Unity Dispose frees the handler's native memory.
		/// </summary>
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		internal DownloadHandlerTexture(bool readable) { }

		/// <summary>
		/// Always null here, while Unity gives the downloaded Texture2D.
		/// </summary>
		internal Texture2D texture => null;

		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError,
		}

		internal const string kHttpVerbGET = "GET";

		internal UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		internal string url { get; set; }
		internal string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get; private set; }
		internal Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

		static readonly HttpClient s_http = new HttpClient();

		/// <summary>
		/// The request is sent as a GET whatever the method, and a second call is not refused as it
		/// is in Unity.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			// The result is set on a thread-pool thread, while Unity finishes a request on the
			// main thread.
			System.Threading.Tasks.Task.Run(() => s_http.GetAsync(url)).ContinueWith(t =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					result = Result.ConnectionError;
					error = "Cannot connect to destination host";
				}
				else
				{
					result = t.Result.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
					error = t.Result.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)t.Result.StatusCode + " " + t.Result.ReasonPhrase;
					if (downloadHandler != null)
						downloadHandler.text = t.Result.Content.ReadAsStringAsync().Result;
				}
				if (downloadHandler != null)
					downloadHandler.isDone = true;
				isDone = true;
				op.Complete();
			});
			return op;
		}

		public void Dispose() => downloadHandler?.Dispose();
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture(!nonReadable) };
	}
}
