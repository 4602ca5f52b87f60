// Stand-in for the game server's sign-in: hands out login codes signed for the accounts service, redeems the code that service
// grants for a refresh token, refreshes tokens (401 for a stale one) and signs out (the session cookie names the token).
using System;
using System.Collections.Generic;

namespace MIMELIO.GameServerStandIn
{
	internal sealed class SignIn
	{
		private const string CookieName = "mimelio_session";
		private const string ResponseType = "code";
		private const string Scope = "game";

		private readonly Accounts _accounts;
		// Refresh token to account.
		private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

		public SignIn(Accounts accounts)
		{
			_accounts = accounts;
		}

		public Reply Code()
		{
			string expires = DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds().ToString();
			string loginCode = StandInServer.NewToken(16);
			string state = StandInServer.NewToken(8);
			return Reply.Json(new
			{
				redirectURI = _accounts.Uri + "/v1/authorize",
				response_type = ResponseType,
				client_id = Accounts.ClientId,
				expires,
				scope = Scope,
				state,
				login_code = loginCode,
				signature = _accounts.Sign(Accounts.ClientId, expires, loginCode, ResponseType, Scope, state),
				authServerURI = _accounts.Uri,
			});
		}

		public Reply Login(string code, string state)
		{
			string account = _accounts.Redeem(code, state);
			return account == null ? Reply.Json(new { ok = false, error = "invalid_grant" }) : Issue(account);
		}

		public Reply Refresh(string user, string token)
		{
			string account;
			if (token == null || !_tokens.TryGetValue(token, out account) || account != user)
			{
				return Reply.Error(401);
			}
			_tokens.Remove(token);
			return Issue(account);
		}

		public Reply Logout(Request r)
		{
			_tokens.Remove(r.Cookie(CookieName) ?? "");
			return Reply.Json(new { ok = true }, CookieName + "=");
		}

		private Reply Issue(string account)
		{
			string token = StandInServer.NewToken(24);
			_tokens[token] = account;
			return Reply.Json(new { ok = true, error = "", token, user = new { id = account, name = account }, entitlements = new object[0] }, CookieName + "=" + token);
		}
	}
}
