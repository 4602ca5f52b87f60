// Stand-in for the game's server (game server and accounts service in one program): HTTP on 127.0.0.1 only, answering what
// the game's GameServer, AuthenticationManager, InternetDiscovery and BugReporter send (see README.md).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace MIMELIO.GameServerStandIn
{
	// One request as the routes see it.
	internal sealed class Request
	{
		public string Method;
		public string Path;
		public NameValueCollection Query;
		public string Body;
		public NameValueCollection Form;
		public CookieCollection Cookies;
		public string RemoteAddress;

		public string Cookie(string name)
		{
			return Cookies[name]?.Value;
		}
	}

	// A status, a body written as JSON, and a cookie to set (name=value), if any.
	internal sealed class Reply
	{
		public int Status = 200;
		public object Body;
		public string SetCookie;

		public static Reply Json(object body, string setCookie = null)
		{
			return new Reply { Body = body, SetCookie = setCookie };
		}

		public static Reply Error(int status)
		{
			return new Reply { Status = status, Body = new { ok = false } };
		}
	}

	public sealed class StandInServer : IDisposable
	{
		public const int DefaultPort = 8470;

		internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

		private readonly object _gate = new object();
		private readonly HttpListener _listener = new HttpListener();
		private readonly Action<string> _print;
		private readonly Accounts _accounts;
		private readonly SignIn _signIn;
		private readonly Staging _staging = new Staging();
		private readonly BugReports _bugReports;

		// The root the game's gameServerURLRoot names, e.g. http://127.0.0.1:8470 (no trailing slash).
		public string Url { get; }

		private StandInServer(int port, string accountsFile, string dataDir, Action<string> print)
		{
			Url = "http://127.0.0.1:" + port;
			_print = print ?? (line => { });
			_accounts = new Accounts(accountsFile, Url + "/accounts", _print);
			_signIn = new SignIn(_accounts);
			_bugReports = new BugReports(Path.Combine(dataDir, "bug_reports"), _print);
			_listener.Prefixes.Add(Url + "/");
		}

		// Starts serving on 127.0.0.1:port; the accounts come from accountsFile, bug reports are kept under dataDir; each request,
		// "emailed" code and kept report is a line given to print (the console), from the threads that serve requests.
		public static StandInServer Start(int port, string accountsFile, string dataDir, Action<string> print = null)
		{
			var server = new StandInServer(port, accountsFile, dataDir, print);
			server._listener.Start();
			Task.Run(server.Serve);
			return server;
		}

		public void Dispose()
		{
			_listener.Close();
		}

		internal static string NewToken(int bytes)
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest http = context.Request;
			var request = new Request
			{
				Method = http.HttpMethod,
				Path = http.Url.AbsolutePath.TrimEnd('/'),
				Query = http.QueryString,
				Cookies = http.Cookies,
				RemoteAddress = http.RemoteEndPoint.Address.ToString(),
			};
			using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
			{
				request.Body = reader.ReadToEnd();
			}
			request.Form = HttpUtility.ParseQueryString(http.ContentType != null && http.ContentType.StartsWith("application/x-www-form-urlencoded") ? request.Body : "");

			Reply reply;
			try
			{
				lock (_gate)
				{
					reply = Route(request);
				}
			}
			catch (Exception e)
			{
				reply = Reply.Error(e is JsonException ? 400 : 500);
			}
			_print(request.Method + " " + request.Path + " -> " + reply.Status);

			HttpListenerResponse response = context.Response;
			response.StatusCode = reply.Status;
			if (reply.SetCookie != null)
			{
				response.AddHeader("Set-Cookie", reply.SetCookie + "; Path=/; HttpOnly");
			}
			byte[] body = JsonSerializer.SerializeToUtf8Bytes(reply.Body, JsonOptions);
			response.ContentType = "application/json";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		private Reply Route(Request r)
		{
			switch (r.Method + " " + r.Path)
			{
				case "GET /code": return _signIn.Code();
				case "POST /accounts/v1/authorize": return _accounts.Authorize(r);
				case "POST /accounts/v1/2fa": return _accounts.CheckTwoFactor(r);
				case "POST /accounts/v1/2fa_email": return _accounts.EmailTwoFactor(r);
				case "POST /login": return _signIn.Login(r.Form["code"], r.Form["state"]);
				case "POST /refresh": return _signIn.Refresh(r.Form["user"], r.Form["token"]);
				case "GET /logout": return _signIn.Logout(r);
				case "POST /staging/advertise/1": return _staging.Advertise(JsonSerializer.Deserialize<Staging.Advert>(r.Body, JsonOptions), r.RemoteAddress);
				case "DELETE /staging/advertise/1": return _staging.Remove(JsonSerializer.Deserialize<Staging.Advert>(r.Body, JsonOptions));
				case "POST /staging/find/1": return _staging.Find(JsonSerializer.Deserialize<Staging.Search>(r.Body, JsonOptions));
				case "POST /bug_report/1": return _bugReports.Keep(r.Body);
				default: return Reply.Error(404);
			}
		}
	}
}
