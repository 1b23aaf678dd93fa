/*
 * Tests UserPreferences storage, the share texts of TwitterMessageHelper, the date, minute and
 * score display of Match and Event, and the image URLs and request hash of Configuration. Start
 * gives an initialised UserPreferences bound to a Context. Reusing a Context lets a later instance
 * read what an earlier one saved, while a new Context starts with nothing saved. Tests that change
 * Configuration.useNewApi or CurrentCulture put them back in finally. The Process-wide settings
 * collection keeps these tests from running alongside the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using MyFootballData;
using Xunit;

namespace MyFootballData.Tests
{
	[Collection("Process-wide settings")]
	public class LocalJobsTests
	{
		static UserPreferences Start(Context context)
		{
			// ApplicationContext is set before InitSettings, so two Starts on one Context share
			// their saved preferences, as PreferencesAreKeptAcrossStarts checks.
			var prefs = new UserPreferences("MyFootball", "android") { ApplicationContext = context };
			prefs.InitSettings();
			return prefs;
		}

		static Team NewTeam(string id, string name = "Ajax")
		{
			return new Team { TeamId = id, ClubName = name };
		}

		/// <summary>
		/// With nothing saved, each API has its own nine default leagues, checked in this order.
		/// </summary>
		[Theory]
		[InlineData(true, "2,6,8,3,17,4,20,400,401")]
		[InlineData(false, "8,7,13,9,1,16,63,10,18")]
		public void PreferencesFirstStartGivesTheDefaultLeaguesOfEachApi(bool newApi, string ids)
		{
			// The flag is set before Start because the defaults checked depend on it. The finally
			// block puts back true, the value the other tests expect.
			Configuration.useNewApi = newApi;
			try
			{
				var prefs = Start(new Context());
				Assert.Equal(ids, string.Join(",", prefs.UserLeagues.Select(l => l.LeagueId)));
				Assert.Empty(prefs.UserTeams);
				Assert.Null(prefs.FavouriteTeam);
			}
			finally
			{
				Configuration.useNewApi = true;
			}
		}

		[Fact]
		public void PreferencesAreKeptAcrossStarts()
		{
			var context = new Context();
			var first = Start(context);
			// This drops the first default league, "2", so the second start must give the
			// remaining eight in their order.
			first.UserLeagues.RemoveAt(0);
			first.SetFavouriteTeam(NewTeam("25", "Feyenoord"));
			// SetFavouriteTeam has already put "25" in the user teams (UserTeamsAndFavourite
			// checks this), so "26" comes after it.
			first.AddTeamToUserTeams(NewTeam("26"));
			first.AllLeagues = new List<League> { new League { LeagueId = "99", LeagueName = "Cup", AreaName = "Wales" } };
			first.SaveAllLeagues();
			first.SaveAll();

			var second = Start(context);
			// ReadAllLeagues loads the list that SaveAllLeagues stored for this context.
			second.ReadAllLeagues();
			Assert.Equal("6,8,3,17,4,20,400,401", string.Join(",", second.UserLeagues.Select(l => l.LeagueId)));
			Assert.Equal(new[] { "25", "26" }, second.UserTeams.Select(t => t.TeamId));
			Assert.Equal("Feyenoord", second.FavouriteTeam.ClubName);
			Assert.Equal("Cup", second.AllLeagues.Single().LeagueName);
			// Exactly two cache keys exist, in the order their steps ran: SetFavouriteTeam wrote
			// FavTeamUpdate and SaveAllLeagues wrote AllLeaguesUpdate. The league removal and the
			// team add wrote none.
			Assert.Equal(new[] { "FavTeamUpdate", "AllLeaguesUpdate" }, second.CacheSettings.Select(c => c.Key));

			// A fresh Context has no saved AllLeagues, so the list is null rather than empty.
			Assert.Null(Start(new Context()).AllLeagues);

			// Made with the app name alone, the preferences live in the application's context.
			var app = new UserPreferences("MyFootball");
			app.SetFavouriteTeam(NewTeam("25", "Feyenoord"));
			app.SaveAll();
			Assert.Equal("Feyenoord", new UserPreferences("MyFootball").FavouriteTeam.ClubName);
		}

		[Fact]
		public void UserTeamsAndFavourite()
		{
			var prefs = Start(new Context());
			var ajax = NewTeam("7");
			prefs.AddTeamToUserTeams(ajax);
			// A second team with the same TeamId is not added, although its name differs. Teams
			// are matched by TeamId, as the checks below with new instances also show.
			prefs.AddTeamToUserTeams(NewTeam("7", "Ajax again"));
			Assert.Single(prefs.UserTeams);
			Assert.True(prefs.UserTeamExists(NewTeam("7")));
			// Adding a team to the user teams does not make it the favourite.
			Assert.False(prefs.IsFavouriteTeam(ajax));

			var psv = NewTeam("8", "PSV");
			prefs.SetFavouriteTeam(psv);
			Assert.True(prefs.IsFavouriteTeam(NewTeam("8")));
			Assert.False(prefs.IsFavouriteTeam(ajax));
			// Setting a favourite also adds it to the user teams.
			Assert.True(prefs.UserTeamExists(psv));
			var stamp = prefs.GetCacheSetting("FavTeamUpdate").Date;
			// Setting the same favourite again keeps a single FavTeamUpdate entry, and its Date is
			// not moved back.
			prefs.SetFavouriteTeam(psv);
			Assert.Single(prefs.CacheSettings);
			Assert.True(prefs.GetCacheSetting("FavTeamUpdate").Date >= stamp);

			prefs.RemoveTeamFromUserTeams(NewTeam("7"));
			// Removing a team that is not in the list changes nothing.
			prefs.RemoveTeamFromUserTeams(NewTeam("404"));
			Assert.Equal(new[] { "8" }, prefs.UserTeams.Select(t => t.TeamId));
			prefs.RemoveFavouriteTeam(psv);
			Assert.False(prefs.IsFavouriteTeam(psv));
		}

		[Fact]
		public void StoredOldIdsAreMovedToNewIdsOnce()
		{
			var context = new Context();
			// Saved without InitSettings, so no ids are moved at save time; the next Start on this
			// context does the move.
			var old = new UserPreferences("MyFootball", "android") { ApplicationContext = context };
			old.UserLeagues = new List<League> { new League { LeagueId = "8" }, new League { LeagueId = "5000" } };
			old.UserTeams = new List<Team> { NewTeam("8") };
			old.FavouriteTeam = NewTeam("8");
			old.SaveUserLeagues();
			old.SaveUserTeams();

			var moved = Start(context);
			// League "8" becomes "2", while "5000", which has no mapping, stays as it is. Team
			// ids, the favourite's included, are not changed.
			Assert.Equal(new[] { "2", "5000" }, moved.UserLeagues.Select(l => l.LeagueId));
			Assert.Equal("8", moved.UserTeams.Single().TeamId);
			Assert.Equal("8", moved.FavouriteTeam.TeamId);

			// After "8" is put back and saved, a later Start leaves it alone, so the move runs
			// once for a context's stored data and not on every start.
			moved.UserLeagues[0].LeagueId = "8";
			moved.SaveUserLeagues();
			Assert.Equal("8", Start(context).UserLeagues[0].LeagueId);
		}

		[Fact]
		public void ShareTexts()
		{
			var played = new Match { TeamA = "Real Madrid", TeamB = "FC Barcelona", Status = "Played", TeamAScore = "2", TeamBScore = "1" };
			// Each hashtag is the team name lower-cased with its spaces removed.
			Assert.Equal("#realmadrid #fcbarcelona 2 - 1", TwitterMessageHelper.GetMatchDetailTwitter(played));
			// Once the extra-time scores are set, they replace the regular ones in the text.
			played.TeamAETScore = "3";
			played.TeamBETScore = "1";
			Assert.Equal("#realmadrid #fcbarcelona 3 - 1", TwitterMessageHelper.GetMatchDetailTwitter(played));

			var fixture = new Match { TeamA = "Ajax", TeamB = "PSV", Status = "Fixture", MatchDate = "2026-12-13", MatchTime = "15:00:00" };
			// A fixture shows its date and time instead of a score, built with the same helpers
			// Match uses for display.
			Assert.Equal("#ajax #psv " + fixture.MatchDateDisplay() + " " + fixture.MatchTimeText(), TwitterMessageHelper.GetMatchDetailTwitter(fixture));

			var team = new Team { ClubName = "Go Ahead Eagles" };
			Assert.Equal("I'm checking #goaheadeagles", TwitterMessageHelper.GetTeamDetailTwitter(team));
			team.CompetitionTitle = "Eredivisie 2026";
			// The competition title becomes a second hashtag in the same way as the team name.
			Assert.Equal("I'm checking #goaheadeagles playing in #eredivisie2026", TwitterMessageHelper.GetTeamDetailTwitter(team));
			Assert.Equal("My favourite team is #goaheadeagles", TwitterMessageHelper.GetFavTeamTwitter(team));
			var league = new League { LeagueName = "Premier League", AreaName = "England" };
			Assert.Equal("I'm checking the tables of #premierleague in #england", TwitterMessageHelper.GetTablesTwitter(league));
			Assert.Equal("I'm checking the matches of #premierleague in #england", TwitterMessageHelper.GetMatchesTwitter(league));
			Assert.Equal("There are 4 matches #live in ", TwitterMessageHelper.GetLiveTwitter("4"));
			Assert.Equal("I'm reading Derby day in ", TwitterMessageHelper.GetNewsTwitter(new NewsItem { Title = "Derby day" }));
		}

		[Fact]
		public void DisplayTexts()
		{
			var culture = CultureInfo.CurrentCulture;
			// Invariant culture fixes the expected formats; the caller's culture is put back in
			// finally.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				var m = new Match { MatchDate = "2026-12-13", MatchTime = "15:30:00", Minute = "45", MinuteExtra = "2", TeamAScore = "1", TeamBScore = "1" };
				// MatchDate and MatchTime are read as UTC and shown in local time. The expected
				// texts go through the same conversion, so the test passes in any time zone.
				var local = new DateTime(2026, 12, 13, 15, 30, 0, DateTimeKind.Utc).ToLocalTime();
				Assert.Equal(local.ToString("HH:mm"), m.MatchTimeText());
				Assert.Equal(local.ToString("ddd d MMM"), m.MatchDateDisplay());
				Assert.Equal(local.ToString("ddd d-M"), m.MatchDateDisplayShort());
				// MinuteExtra is appended after a plus sign; an empty extra gives only the minute,
				// and "Break" gives "HT".
				Assert.Equal("45'+2", m.MatchMinute());
				m.MinuteExtra = "";
				Assert.Equal("45'", m.MatchMinute());
				m.Minute = "Break";
				Assert.Equal("HT", m.MatchMinute());

				Assert.Equal("1", m.TeamAScoreDisplay());
				// An extra-time score is shown when it reads as a number: "02" shows as "2". "n/a"
				// falls back to the regular score "1".
				m.TeamAETScore = "02";
				m.TeamBETScore = "n/a";
				Assert.Equal("2", m.TeamAScoreDisplay());
				Assert.Equal("1", m.TeamBScoreDisplay());

				// A culture with another calendar still reads the feed's date.
				CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
				// Both sides are formatted under ar-SA here, so only the reading of the date is
				// under test.
				Assert.Equal(local.ToString("ddd d MMM"), m.MatchDateDisplay());
				Assert.Equal(local.ToString("ddd d-M"), m.MatchDateDisplayShort());
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

				// An unreadable time gives empty time and date texts rather than an exception.
				m.MatchTime = "not a time";
				Assert.Equal("", m.MatchTimeText());
				Assert.Equal("", m.MatchDateDisplay());

				// GetMinute adds the extra minutes: 45 + 2 gives "47", and an empty extra leaves
				// "12" as it is.
				Assert.Equal("47", new Event { Minute = "45", MinuteExtra = "2" }.GetMinute());
				Assert.Equal("12", new Event { Minute = "12", MinuteExtra = "" }.GetMinute());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ImageUrlsAndRequestHash()
		{
			// Image URLs depend on useNewApi. Under the new API both team and player images are
			// .png, with teams in a 200x200 folder. Under the old API both are in 150x150 folders,
			// and player images are .jpg.
			Assert.Equal("http://www.datasportsgroup.com/images/clubs/200x200/25.png", Configuration.GetImageUrl("25"));
			Assert.Equal("http://www.datasportsgroup.com/images/players/150x150/9.png", Configuration.GetPlayerImageUrl("9"));
			Configuration.useNewApi = false;
			try
			{
				Assert.Equal("http://cache.images.globalsportsmedia.com/soccer/teams/150x150/25.png", Configuration.GetImageUrl("25"));
				Assert.Equal("http://cache.images.globalsportsmedia.com/soccer/players/150x150/9.jpg", Configuration.GetPlayerImageUrl("9"));
			}
			finally
			{
				Configuration.useNewApi = true;
			}
			// GetPasswordHash gives a fixed 32-character lower-case hex string for each method
			// name; these values are simply pinned.
			Assert.Equal("079bab28ff301c045d75f356a5a7a2d0", Configuration.GetPasswordHash("get_competitions"));
			Assert.Equal("712e23df46170786f2d9fd3b125cea0f", Configuration.GetPasswordHash("get_news"));
		}
	}
}
