// Stand-ins of the news feed (newsfeed.example), the push server (www.pushserver.example), Twitter's
// two timelines (api.twitter.com) and the log server (logs.example), answering from the data set
// and from what they were sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace FootballServices
{
	public class NewsService
	{
		readonly DataSet data;
		readonly DataService service;

		public NewsService(DataSet data, DataService service)
		{
			this.data = data;
			this.service = service;
		}

		public Reply Answer(Request r)
		{
			if (r.Header("method") != "get_news") return Reply.Error(400, "unknown method");
			if (r.Header("h") != DataService.Hash("get_news" + service.Secret)) return Reply.Error(403, "wrong h");
			var items = data.News.OrderByDescending(n => DateTime.Parse(n.Published, CultureInfo.InvariantCulture)).Select(n => new XElement("item",
				new XElement("title", n.Title), new XElement("description", n.Description), new XElement("pubDate", n.Published),
				n.Image == null ? null : new XElement("enclosure", new XAttribute("url", n.Image), new XAttribute("type", "image/jpeg")),
				n.Zones.Select(z => new XElement("zonetag", new XAttribute("name", z[0]), new XAttribute("acronym", z[1])))));
			return new Reply { ContentType = "text/xml; charset=utf-8", Body = new XElement("rss", new XElement("channel", items)).ToString() };
		}
	}

	/// <summary>
	/// Keeps each app and device's settings in memory. The hash must be the upper-case SHA-1 of the
	/// same concatenation that the client hashes, with the salt; a wrong hash answers 101, a missing
	/// device 102, otherwise OK.
	/// </summary>
	public class PushService
	{
		public string Salt { get; set; } = "YOUR_HASH_SALT";

		/// <summary>Per "app/device": the saved token, teams and favourite.</summary>
		public ConcurrentDictionary<string, Dictionary<string, string>> Devices { get; } = new ConcurrentDictionary<string, Dictionary<string, string>>();
		readonly ConcurrentDictionary<string, string> settings = new ConcurrentDictionary<string, string>();

		static readonly Dictionary<string, string[]> Hashed = new Dictionary<string, string[]>
		{
			["myfootball_savesettings_new.php"] = new[] { "unique_device_id", "device_token", "date", "teams_prefs", "teams_fav" },
			["get_matchpushsettings.php"] = new[] { "unique_device_id", "match_id", "date" },
			["set_matchpushsettings.php"] = new[] { "unique_device_id", "device_token", "match_id", "date", "push_settings", "pushsound_settings" },
			["get_generalpushsettings.php"] = new[] { "unique_device_id", "date" },
			["set_generalpushsettings.php"] = new[] { "unique_device_id", "device_token", "date", "push_settings", "pushsound_settings" },
		};

		public Reply Answer(string page, Request r)
		{
			if (!Hashed.TryGetValue(page, out var fields)) return Reply.Error(404, "no such page");
			var device = r.Optional("unique_device_id");
			if (string.IsNullOrEmpty(device)) return new Reply { Body = "102" };
			var text = string.Concat(fields.Select(r.Param)) + Salt;
			if (r.Param("hash") != Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text)))) return new Reply { Body = "101" };
			var key = r.Param("app") + "/" + device;
			switch (page)
			{
				case "myfootball_savesettings_new.php":
					var saved = Devices.GetOrAdd(key, _ => new Dictionary<string, string>());
					lock (saved)
					{
						saved["device_token"] = r.Param("device_token");
						if (r.Param("action") != "updatetoken")
						{
							saved["teams_prefs"] = r.Param("teams_prefs");
							saved["teams_fav"] = r.Param("teams_fav");
						}
					}
					break;
				case "set_matchpushsettings.php":
					settings[key + "/" + r.Param("match_id")] = "push_settings=" + r.Param("push_settings") + "&pushsound_settings=" + r.Param("pushsound_settings");
					break;
				case "set_generalpushsettings.php":
					settings[key] = "push_settings=" + r.Param("push_settings") + "&pushsound_settings=" + r.Param("pushsound_settings");
					break;
				case "get_matchpushsettings.php":
					return new Reply { Body = settings.TryGetValue(key + "/" + r.Param("match_id"), out var match) ? match : "" };
				default:
					return new Reply { Body = settings.TryGetValue(key, out var general) ? general : "" };
			}
			return new Reply { Body = "OK" };
		}
	}

	public class TwitterService
	{
		readonly DataSet data;

		public TwitterService(DataSet data)
		{
			this.data = data;
		}

		IEnumerable<Post> Posts(Request r, bool filter)
		{
			var name = r.Param("screen_name");
			// Replies and retweets are dropped before Take applies count, so up to count matching
			// posts come back. Twitter applies count first and drops them afterwards, which can
			// give fewer than count.
			return data.Posts.Where(p => p.ScreenName == name).OrderByDescending(p => DateTime.Parse(p.Created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal))
				.Where(p => !filter || !(r.Optional("exclude_replies") == "true" && p.Reply) && !(r.Optional("include_rts") == "false" && p.Retweet))
				.Take(int.Parse(r.Optional("count") ?? "20"));
		}

		static string Created(Post p) => DateTime.Parse(p.Created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
			.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);

		public Reply AnswerJson(Request r)
		{
			var auth = r.Header("Authorization") ?? "";
			// Only the OAuth prefix and the two key names are looked for; no signature or token
			// value is checked here, whereas Twitter rejects a request whose OAuth signature does
			// not verify.
			if (!auth.StartsWith("OAuth ") || !auth.Contains("oauth_consumer_key=") || !auth.Contains("oauth_token=")) return Reply.Error(401, "not signed");
			var array = new JsonArray(Posts(r, true).Select(p => (JsonNode)new JsonObject
			{
				["text"] = p.Text, ["created_at"] = Created(p), ["user"] = new JsonObject { ["profile_image_url"] = p.Image, ["screen_name"] = p.ScreenName },
			}).ToArray());
			return new Reply { ContentType = "application/json; charset=utf-8", Body = array.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) };
		}

		public Reply AnswerXml(Request r)
		{
			var statuses = new XElement("statuses", Posts(r, false).Select(p => new XElement("status", new XElement("text", p.Text),
				new XElement("created_at", Created(p)), new XElement("user", new XElement("profile_image_url", p.Image), new XElement("screen_name", p.ScreenName)))));
			return new Reply { ContentType = "text/xml; charset=utf-8", Body = statuses.ToString() };
		}
	}

	public class LogService
	{
		/// <summary>Each device and log line received, in order.</summary>
		public ConcurrentQueue<(string Device, string Log)> Lines { get; } = new ConcurrentQueue<(string, string)>();

		public Reply Answer(Request r)
		{
			var line = (r.Param("device"), r.Param("log"));
			Lines.Enqueue(line);
			Console.WriteLine("log " + line.Item1 + ": " + line.Item2);
			return new Reply { Body = "OK" };
		}
	}
}
