// Stand-in for UnityEngine.Networking.UnityWebRequest and WWWForm (Unity engine): HTTP through System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
	}

	public class WWW
	{
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s ?? "");
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		private byte[] _data;

		public byte[] data => _data;
		public string text => _data == null ? null : Encoding.UTF8.GetString(_data);
		public bool isDone { get; private set; }

		internal void Receive(byte[] bytes)
		{
			_data = bytes;
			isDone = true;
		}

		/// <summary>
		/// Empty here, so disposing frees nothing, whereas Unity's download handlers release their
		/// native buffer on Dispose.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }

		/// <summary>
		/// Empty here, so disposing frees nothing, whereas Unity's upload handlers release their
		/// native buffer on Dispose.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }

		internal override void Poll()
		{
			if (webRequest.Finish())
			{
				Complete();
			}
		}
	}

	// SendWebRequest starts the request on HttpClient; the results are taken in (and isDone becomes true) on the thread that next
	// looks at the request or its operation once the HTTP task has finished, which for a coroutine is the game loop.
	// Cookies are kept between requests (a shared cookie jar, as Unity's); redirects are followed.
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbDELETE = "DELETE";

		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		private sealed class Response
		{
			public long Code;
			public Dictionary<string, string> Headers;
			public byte[] Body;
			public string Error;
		}

		/// <summary>
		/// Redirects are followed up to SocketsHttpHandler's default limit of 50, and there is no
		/// redirectLimit property to change it; Unity's requests expose redirectLimit, which
		/// defaults to 32.
		/// </summary>
		private static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { CookieContainer = new CookieContainer(), UseCookies = true })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
		private Dictionary<string, string> _responseHeaders;
		private Task<Response> _task;
		private bool _done;

		public UnityWebRequest()
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }

		// Seconds; 0 waits for ever.
		public int timeout { get; set; }

		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; } = Result.InProgress;

		public bool isDone => Finish();
		public bool isNetworkError => isDone && result == Result.ConnectionError;
		public bool isHttpError => isDone && result == Result.ProtocolError;

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest(uri, kHttpVerbPOST)
			{
				uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" },
				downloadHandler = new DownloadHandlerBuffer()
			};
		}

		public void SetRequestHeader(string name, string value)
		{
			_requestHeaders[name] = value;
		}

		public string GetResponseHeader(string name)
		{
			return _responseHeaders != null && _responseHeaders.TryGetValue(name, out string value) ? value : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (_task != null)
			{
				throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
			}
			string contentType = _requestHeaders.FirstOrDefault(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).Value
				?? uploadHandler?.contentType ?? "application/octet-stream";
			List<KeyValuePair<string, string>> headers = _requestHeaders.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).ToList();
			string verb = method;
			string uri = url;
			byte[] body = uploadHandler?.data;
			int seconds = timeout;
			_task = Task.Run(() => Send(verb, uri, headers, body, contentType, seconds));
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		public void Dispose()
		{
			downloadHandler?.Dispose();
			uploadHandler?.Dispose();
		}

		// Takes in the results once the HTTP task has finished; true when the request is done.
		internal bool Finish()
		{
			if (_done || _task == null || !_task.IsCompleted)
			{
				return _done;
			}
			Response r = _task.Status == TaskStatus.RanToCompletion ? _task.Result : new Response { Error = _task.Exception?.GetBaseException().Message ?? "Request failed" };
			responseCode = r.Code;
			_responseHeaders = r.Headers;
			error = r.Error;
			result = r.Error != null && r.Code == 0 ? Result.ConnectionError : r.Code >= 400 ? Result.ProtocolError : Result.Success;
			downloadHandler?.Receive(r.Body ?? new byte[0]);
			_done = true;
			return true;
		}

		private static async Task<Response> Send(string method, string url, List<KeyValuePair<string, string>> headers, byte[] body, string contentType, int timeoutSeconds)
		{
			using (CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
			{
				try
				{
					HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
					foreach (KeyValuePair<string, string> h in headers)
					{
						message.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					if (body != null)
					{
						message.Content = new ByteArrayContent(body);
						message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					using (HttpResponseMessage response = await s_client.SendAsync(message, cts.Token).ConfigureAwait(false))
					{
						Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
						{
							received[h.Key] = h.Value.First();
						}
						byte[] data = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
						long code = (long)response.StatusCode;
						return new Response { Code = code, Headers = received, Body = data, Error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null };
					}
				}
				catch (OperationCanceledException)
				{
					return new Response { Error = "Request timeout" };
				}
				catch (HttpRequestException e)
				{
					return new Response { Error = e.InnerException?.Message ?? e.Message };
				}
			}
		}
	}
}
