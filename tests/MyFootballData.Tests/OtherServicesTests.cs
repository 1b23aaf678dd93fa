/*
 * Exercises the news, team-post, remote-log and push-settings calls against the server held by the
 * shared ServicesFixture. When a call raises an event, the test waits for it with Raised. Remote
 * logging and push saves raise no event on success, so their tests poll the server's recorded
 * state with Eventually. The push tests read server.Push.Devices, keyed by app name and device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using MyFootballData;
using Xunit;
using static MyFootballData.Tests.ServicesFixture;

namespace MyFootballData.Tests
{
	/// <summary>The jobs that call the news feed, Twitter, the log server and the push server.</summary>
	[Collection("Process-wide settings")]
	public class OtherServicesTests
	{
		/// <summary>
		/// The collection fixture is shared across the collection, and this field is used to read
		/// what the server has recorded.
		/// </summary>
		readonly ServicesFixture services;

		public OtherServicesTests(ServicesFixture services)
		{
			this.services = services;
		}

		static bool Eventually(Func<bool> condition)
		{
			// Polls up to 100 times with 100 ms sleeps, about ten seconds, then evaluates once
			// more and returns that last result. Because the condition can run many times, it must
			// be safe to repeat.
			for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
			return condition();
		}

		[Fact]
		public void NewsWithZoneTags()
		{
			var loader = new NewsLoader();
			Assert.True(Raised(h => loader.OnNewsDownloaded += h, loader.GetNews));
			Assert.Equal(new[] { "Champions League draw made", "Arsenal lead Liverpool at the break", "Lund scores twice at Stamford Bridge" },
				loader.NewsItems.Select(n => n.Title));
			var first = loader.NewsItems[0];
			Assert.Equal(("Mon, 14 Dec 2026 12:00:00 GMT", "http://images.newsfeed.example/draw.jpg"), (first.Date, first.ImageUrl));
			Assert.Equal(new[] { "Premier League EPL", "Manchester City MCI" }, loader.NewsItems[2].ZoneTags.Select(z => z.Name + " " + z.Acronym));
		}

		[Fact]
		public void TeamPostsSignedRequest()
		{
			var feed = new TwitterFeed();
			Assert.Equal("MCFC", feed.GetTwitterName("Manchester City"));
			Assert.True(Raised(h => feed.OnTwitterDownloaded += h, () => feed.GetTwitterFeed("Manchester City")));
			Assert.Equal(new[] { "Matchday tomorrow at the Etihad!", "Training done, Chelsea next." }, feed.TwitterItems.Select(t => t.Text));
			// The expected text is built from UTC converted to local time, so the check passes in
			// any time zone.
			Assert.Equal(new DateTime(2026, 12, 12, 18, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd MMM yyyy HH:mm"), feed.TwitterItems[0].CreatedAt);
			Assert.Equal("http://images.twitter.example/mcfc.png", feed.TwitterItems[0].Image);

			Assert.Equal("", feed.GetTwitterName("Unknown Rovers"));
			// The 1500 ms timeout keeps this negative check short; an unknown team yields an empty
			// name and no event.
			Assert.False(Raised(h => feed.OnTwitterDownloaded += h, () => feed.GetTwitterFeed("Unknown Rovers"), 1500));
		}

		[Fact]
		public void TeamPostsOldFeed()
		{
			var feed = new TwitterFeed();
			Assert.True(Raised(h => feed.OnTwitterDownloaded += h, () => feed.GetTwitterFeedOld("Liverpool")));
			Assert.Equal(new[] { "Team news is in.", "Back to work at the training ground." }, feed.TwitterItems.Select(t => t.Text));
			// Unlike the newer feed, the old feed leaves CreatedAt in its raw form.
			Assert.Equal(("LFC", "Sun Dec 13 13:00:00 +0000 2026"), (feed.TwitterItems[0].ScreenName, feed.TwitterItems[0].CreatedAt));
		}

		[Fact]
		public void RemoteLogReachesTheLogServer()
		{
			Configuration.RemoteLog("tables opened");
			Assert.True(Eventually(() => services.Server.Log.Lines.Contains(("device", "tables opened"))));
		}

		static UserPreferences Preferences()
		{
			// InitSettings runs before the preferences are returned, so every test sends from an
			// initialised object.
			var prefs = new UserPreferences("MyFootball", "android") { ApplicationContext = new Context() };
			prefs.InitSettings();
			return prefs;
		}

		[Fact]
		public void PushTokenAndSettingsSaved()
		{
			var prefs = Preferences();
			prefs.UserTeams = new List<Team> { new Team { TeamId = "501", PushEnabled = true }, new Team { TeamId = "502" }, new Team { TeamId = "503", PushEnabled = true } };
			prefs.FavouriteTeam = prefs.UserTeams[0];
			// Holding the dictionary reference lets the later checks see entries the server adds.
			var devices = services.Server.Push.Devices;
			prefs.SendWebserviceUpdateToken("device-1", "token-1");
			Assert.True(Eventually(() => devices.TryGetValue("MyFootball/device-1", out var d) && d["device_token"] == "token-1"));
			// No error event within 1500 ms counts as a successful save, and the stored token then
			// changes to token-2.
			Assert.False(Raised(h => prefs.OnErrorSaveSettings += h, () => prefs.SendWebserviceSaveSettings("device-1", "token-2"), 1500));
			Assert.True(Eventually(() => devices["MyFootball/device-1"]["device_token"] == "token-2"));
			// Only the teams with PushEnabled appear, joined and wrapped with colons, while
			// teams_fav comes from FavouriteTeam.
			Assert.Equal((":501:503:", "501"), (devices["MyFootball/device-1"]["teams_prefs"], devices["MyFootball/device-1"]["teams_fav"]));
		}

		[Fact]
		public void PushErrorCodesRaiseErrorSaveSettings()
		{
			var prefs = Preferences();
			// An empty device id makes the update raise the error event.
			Assert.True(Raised(h => prefs.OnErrorSaveSettings += h, () => prefs.SendWebserviceUpdateToken("", "token-1")));
			var push = services.Server.Push;
			// A different salt makes the server refuse the request. The finally block restores it
			// so the other tests in the collection are not affected.
			push.Salt = "another salt";
			try
			{
				Assert.True(Raised(h => prefs.OnErrorSaveSettings += h, () => prefs.SendWebserviceSaveSettings("device-2", "token-1")));
			}
			finally
			{
				push.Salt = "YOUR_HASH_SALT";
			}
			Assert.False(push.Devices.ContainsKey("MyFootball/device-2"));
		}

		[Fact]
		public void MatchPushSettingsSetThenRead()
		{
			var prefs = Preferences();
			prefs.SendWebserviceSetMatchPushSettings("device-3", "token-3", "goals,cards", "whistle", "3001");
			var expected = "push_settings=goals,cards&pushsound_settings=whistle";
			// The set call raises no event, so each poll sends a fresh get request until the
			// stored settings come back.
			Assert.True(Eventually(() => Raised(h => prefs.OnGetMatchPushSettings += h, () => prefs.SendWebserviceGetMatchPushSettings("device-3", "3001"))
				&& prefs.LastPushSettings == expected));
			Assert.True(Raised(h => prefs.OnGetMatchPushSettings += h, () => prefs.SendWebserviceGetMatchPushSettings("device-3", "3002")));
			// A match with no saved settings still raises the event, with an empty settings
			// string.
			Assert.Equal("", prefs.LastPushSettings);
		}

		[Fact]
		public void GeneralPushSettingsSetThenRead()
		{
			var prefs = Preferences();
			prefs.SendWebserviceSetGeneralPushSettings("device-4", "token-4", "news", "none");
			// Same pattern as the match test: the get request repeats until the general settings
			// just set are returned.
			Assert.True(Eventually(() => Raised(h => prefs.OnGetGeneralPushSettings += h, () => prefs.SendWebserviceGetGeneralPushSettings("device-4"))
				&& prefs.GeneralPushSettings == "push_settings=news&pushsound_settings=none"));
		}
	}
}
