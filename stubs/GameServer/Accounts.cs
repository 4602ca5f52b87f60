// Stand-in for the game's accounts service: checks an account's password and, for accounts with two-factor on, a six-digit
// code that it "emails" by printing it; then grants a one-time code that the game server redeems. The accounts come from a
// text file, one a line: name, password, two-factor on or off.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MIMELIO.GameServerStandIn
{
	internal sealed class Accounts
	{
		public const string ClientId = "mimelio-game";
		private const string CookieName = "mimelio_auth";

		private sealed class Account
		{
			public string Name;
			public string Password;
			public bool TwoFactor;
		}

		// A login whose password was right, waiting for its two-factor code; found by the cookie set with the password's answer.
		private sealed class Pending
		{
			public string Account;
			public string State;
			public string Code;
		}

		private sealed class Grant
		{
			public string Account;
			public string State;
		}

		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Pending> _pending = new Dictionary<string, Pending>();
		private readonly Dictionary<string, Grant> _grants = new Dictionary<string, Grant>();
		// Shared by the game server, which signs the login codes it hands out, and this service, which checks them.
		private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
		private readonly Action<string> _print;

		public string Uri { get; }

		public Accounts(string file, string uri, Action<string> print)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 3 && !fields[0].StartsWith("#"))
				{
					_accounts[fields[0]] = new Account { Name = fields[0], Password = fields[1], TwoFactor = fields[2] == "on" };
				}
			}
			Uri = uri;
			_print = print;
		}

		public string Sign(params string[] fields)
		{
			return Convert.ToHexString(HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(string.Join("\n", fields))));
		}

		// The login form (client_id, expires, login_code, response_type, scope, signature, state, account, pass).
		public Reply Authorize(Request r)
		{
			NameValueCollection f = r.Form;
			long expires;
			if (f["signature"] != Sign(f["client_id"], f["expires"], f["login_code"], f["response_type"], f["scope"], f["state"])
				|| !long.TryParse(f["expires"], out expires) || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
			{
				return Reply.Json(new { error = "invalid_request", twofactor = false, code = "", state = f["state"] });
			}
			Account account;
			if (!_accounts.TryGetValue(f["account"] ?? "", out account) || account.Password != f["pass"])
			{
				return Reply.Json(new { error = "access_denied", twofactor = false, code = "", state = f["state"] });
			}
			if (!account.TwoFactor)
			{
				return Reply.Json(new { error = "", twofactor = false, code = GrantCode(account.Name, f["state"]), state = f["state"] });
			}
			string cookie = StandInServer.NewToken(16);
			var pending = new Pending { Account = account.Name, State = f["state"] };
			_pending[cookie] = pending;
			Email(pending);
			return Reply.Json(new { error = "", twofactor = true, code = "", state = f["state"] }, CookieName + "=" + cookie);
		}

		public Reply EmailTwoFactor(Request r)
		{
			Pending pending;
			if (!_pending.TryGetValue(r.Cookie(CookieName) ?? "", out pending))
			{
				return Reply.Error(401);
			}
			Email(pending);
			return Reply.Json(new { ok = true });
		}

		// POST v1/2fa?token=NNNNNN; a wrong code answers invalid_request and the login may try again.
		public Reply CheckTwoFactor(Request r)
		{
			string cookie = r.Cookie(CookieName) ?? "";
			Pending pending;
			if (!_pending.TryGetValue(cookie, out pending))
			{
				return Reply.Json(new { error = "access_denied", code = "", state = "" });
			}
			if (r.Query["token"] != pending.Code)
			{
				return Reply.Json(new { error = "invalid_request", code = "", state = pending.State });
			}
			_pending.Remove(cookie);
			return Reply.Json(new { error = "", code = GrantCode(pending.Account, pending.State), state = pending.State });
		}

		// The game server redeems a granted code once; the account, or null.
		public string Redeem(string code, string state)
		{
			Grant grant;
			return code != null && _grants.Remove(code, out grant) && grant.State == state ? grant.Account : null;
		}

		private string GrantCode(string account, string state)
		{
			string code = StandInServer.NewToken(16);
			_grants[code] = new Grant { Account = account, State = state };
			return code;
		}

		private void Email(Pending pending)
		{
			pending.Code = pending.Code ?? RandomNumberGenerator.GetInt32(1000000).ToString("D6");
			_print("Email to " + pending.Account + ": your sign-in code is " + pending.Code);
		}
	}
}
