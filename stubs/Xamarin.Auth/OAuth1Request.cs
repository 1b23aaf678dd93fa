// Stand-in of the Xamarin.Auth OAuth sign-in library: only what TwitterFeed calls. It sends the
// request with HttpWebRequest, the parameters in the query string and the account's
// oauth_consumer_key and oauth_token in an "Authorization: OAuth ..." header. No signature is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account(string username, IDictionary<string, string> properties)
		{
			Username = username;
			Properties = new Dictionary<string, string>(properties);
		}

		public string Username { get; }

		public Dictionary<string, string> Properties { get; }
	}

	public class Response
	{
		readonly string text;

		internal Response(string text)
		{
			this.text = text;
		}

		public string GetResponseText()
		{
			return text;
		}
	}

	public class OAuth1Request
	{
		readonly string method;
		readonly Uri url;
		readonly IDictionary<string, string> parameters;
		readonly Account account;

		public OAuth1Request(string method, Uri url, IDictionary<string, string> parameters, Account account, bool includeMultipartsInSignature)
		{
			this.method = method;
			this.url = url;
			this.parameters = parameters;
			this.account = account;
		}

		public async Task<Response> GetResponseAsync()
		{
			var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
			var request = (HttpWebRequest)WebRequest.Create(new UriBuilder(url) { Query = query }.Uri);
			request.Method = method;
			request.Headers.Add("Authorization", "OAuth " + string.Join(", ", new[] { "oauth_consumer_key", "oauth_token" }
				.Select(k => k + "=\"" + Uri.EscapeDataString(account.Properties.TryGetValue(k, out var v) ? v : "") + "\"")));
			using (var response = await request.GetResponseAsync())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return new Response(await reader.ReadToEndAsync());
		}
	}
}
