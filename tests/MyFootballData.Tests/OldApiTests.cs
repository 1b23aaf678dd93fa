/*
 * Runs each loader's old-API branch against the server shared by the "Process-wide settings"
 * collection, and checks what the loader exposes once its completion event arrives. xUnit builds a
 * new instance for each test, so the constructor and Dispose bracket every test. They turn the
 * process-wide Configuration.useNewApi off for the test and back on afterwards. The collection
 * disables parallel runs, so no other test sees the flag while it is off. Each test starts a job
 * through Raised, which waits up to ten seconds for the event. Only then does it read the loader's
 * properties.
 */
using System;
using System.Linq;
using MyFootballData;
using Xunit;
using static MyFootballData.Tests.NewApiTests;
using static MyFootballData.Tests.ServicesFixture;

namespace MyFootballData.Tests
{
	/// <summary>The jobs that have an old-API branch, with Configuration.useNewApi = false.</summary>
	[Collection("Process-wide settings")]
	public class OldApiTests : IDisposable
	{
		public OldApiTests()
		{
			// Static and process-wide, so the value holds for every loader created during this
			// test.
			Configuration.useNewApi = false;
		}

		public void Dispose()
		{
			// Restores true so tests outside this class run the new-API branch again.
			Configuration.useNewApi = true;
		}

		[Fact]
		public void Competitions()
		{
			var loader = new LeaguesLoader();
			// Raised returns false when the event does not arrive in time, so the test fails
			// instead of reading a half-filled Leagues list.
			Assert.True(Raised(h => loader.OnLeaguesDownloaded += h, loader.GetLeagues));
			Assert.Equal(new[] { "8", "10", "1", "7" }, loader.Leagues.Select(l => l.LeagueId));
			Assert.Equal("club", loader.Leagues[0].SoccerType);
		}

		[Fact]
		public void LiveMatches()
		{
			var loader = new MatchesLoader();
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, loader.GetMatchesLive));
			// The nested Assert.Single calls require exactly one league group holding exactly one
			// live match, and return that match.
			var match = Assert.Single(Assert.Single(loader.GroupMatches).Matches);
			Assert.Equal(("3009", "67'", "1", "Regular Season"), (match.MatchId, match.MatchMinute(), match.TeamAHTScore, match.Round.Name));
			Assert.Equal("B. Okoye", match.GoalEvents.Single().Person);
		}

		[Fact]
		public void DayMatches()
		{
			var loader = new MatchesLoader();
			// A fixed date keeps the result independent of the machine's clock.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesToday(new DateTime(2026, 10, 17))));
			Assert.Equal(new[] { "8", "10" }, loader.GroupMatches.Select(g => g.LeagueId));
			Assert.Equal(new[] { "3005,3006", "3104" }, loader.GroupMatches.Select(g => Ids(g.Matches)));
		}

		[Fact]
		public void SeasonAndTeamMatchesBetweenTwoDates()
		{
			var loader = new MatchesLoader();
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesBetween("9001", "2026-09-01", "2026-10-31")));
			Assert.Equal("3003,3004,3005,3006", Ids(loader.Matches));
			Assert.Equal("2", loader.Matches[0].TeamAHTScore);
			// A fresh loader keeps the first call's Matches from carrying over into the team
			// query.
			loader = new MatchesLoader();
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesForTeam("501", "2026-09-01", "2026-10-31")));
			Assert.Equal("3101,3004,3005,3103", Ids(loader.Matches));
		}

		[Fact]
		public void MatchDetailHeadToHeadAndStatistics()
		{
			var loader = LoadMatchDetail();
			var match = Assert.Single(loader.MatchDetail);
			Assert.Equal(new[] { "G", "G", "PG" }, match.GoalEvents.Select(e => e.Code));
			Assert.Equal(new[] { "YC", "RC" }, match.BookingEvents.Select(e => e.Code));
			Assert.Equal(8, match.LineUps.Count);
			// Attendance is read through .Value, and its text is compared in the same tuple as the
			// venue and referee names.
			Assert.Equal(("Etihad Stadium", "G. Fenwick", "53400"), (match.Venue.Name, match.Referee.Name, match.Attendance.Value));

			// Rows are compared in order as tuples of type, match count and the three percentages,
			// all as strings.
			Assert.Equal(new[] { ("total", "3", "33", "33", "33"), ("team_1_home", "1", "100", "0", "0"), ("team_2_home", "2", "0", "50", "50") },
				loader.Head2HeadData.Select(d => (d.Type, d.Matches, d.TeamAPercent, d.TeamBPercent, d.DrawPercent)));
			Assert.Equal("3001,3103,3007,3108", Ids(loader.Head2HeadMatches));
			Assert.Equal(new[] { "shots_target 6-3", "shots_wide 4-5", "corners 7-2", "fouls 9-12" },
				loader.MatchStats.Select(s => s.Type + " " + s.TeamAValue + "-" + s.TeamBValue));

			// A match in play goes through the live method.
			loader = new MatchDetailLoader();
			Assert.True(Raised(h => loader.OnMatchDetailDownloaded += h,
				() => loader.GetMatchDetail(new Match { MatchId = "3009", TeamAId = "503", TeamBId = "502", Status = "Playing" })));
			match = Assert.Single(loader.MatchDetail);
			Assert.Equal(("3009", "B. Okoye"), (match.MatchId, match.GoalEvents.Single().Person));
		}

		[Fact]
		public void TablesWithOldZoneCodes()
		{
			var loader = new TablesLoader();
			// A single OnTablesDownloaded event follows GetActiveSeason, and by then both
			// ActiveSeason and Rounds are filled.
			Assert.True(Raised(h => loader.OnTablesDownloaded += h, () => loader.GetActiveSeason(new League { LeagueId = "8" })));
			Assert.Equal("9001", loader.ActiveSeason);
			var round = Assert.Single(loader.Rounds);
			Assert.Equal(new[] { "Manchester City", "Liverpool", "Arsenal", "Chelsea" }, round.Rankings.Select(r => r.ClubName));
			Assert.Equal(new[] { "2", "1", "4", "6" }, round.Rankings.Select(r => r.RankId));

			// A zone spanning two rows; the rows after its end get no code.
			Assert.True(Raised(h => loader.OnTablesDownloaded += h, () => loader.GetTables("9002")));
			// Rounds.Single on the reused loader shows that the second call replaced the first
			// season's rounds instead of appending to them.
			Assert.Equal(new[] { "Liverpool", "Real Madrid", "Manchester City", "Ajax" }, loader.Rounds.Single().Rankings.Select(r => r.ClubName));
			Assert.Equal(new[] { "2", "2", null, null }, loader.Rounds.Single().Rankings.Select(r => r.RankId));
		}

		[Fact]
		public void Team()
		{
			var loader = new TeamLoader();
			Assert.True(Raised(h => loader.OnTeamDownloaded += h, () => loader.GetTeam("501")));
			Assert.Equal(("Manchester City", "Manchester", "England", "www.mancity.example"), (loader.Team.ClubName, loader.Team.City, loader.Team.Country, loader.Team.Url));
		}

		[Fact]
		public void SquadWithStatistics()
		{
			var loader = new SquadLoader();
			Assert.True(Raised(h => loader.OnSquadLoaded += h, () => loader.GetSquad("501")));
			Assert.Equal(5, loader.Players.Count);
			var lund = loader.Players.Single(p => p.Name == "T. Lund");
			Assert.Equal(("2026/2027", "5", "left", "40"), (lund.SeasonName, lund.Goals, lund.Foot, lund.InternationalCaps));
			// Goals is a string, so a player with no goals carries "0" rather than null.
			Assert.Equal("0", loader.Players[0].Goals);
			// A coach without a statistics child: the squad event comes, the players stay.
			var players = loader.Players;
			Assert.True(Raised(h => loader.OnSquadLoaded += h, () => loader.ParseSquadXML(Xml("<r><person person_id='1110' name='E. Lindqvist' type='coach'/></r>"))));
			// Assert.Same checks reference identity, so the list object must not have been
			// replaced or rebuilt.
			Assert.Same(players, loader.Players);
		}

		[Fact]
		public void PlayerCareer()
		{
			var loader = new PlayerCareerLoader();
			Assert.True(Raised(h => loader.OnPlayerCareerDownloaded += h, () => loader.GetPlayerCareer(new Player { PersonId = "1204" })));
			Assert.Equal("R. Vale", loader.PlayerCareer.Player.Name);
			Assert.Equal(new[] { "Ajax", "Liverpool" }, loader.PlayerCareer.Memberships.Select(m => m.ClubName));
			var season = loader.PlayerCareer.Memberships[1].PlayerStats.Single();
			Assert.Equal(("2025/2026", "22", "3010"), (season.SeasonName, season.Goals, season.MinutesDisplay()));
		}

		[Fact]
		public void RoundsThenPlayerStatisticsPerRound()
		{
			var loader = new StatisticsLoader();
			// GetStatistics takes no argument and works from the Rounds that GetRounds filled, so
			// this call has to come first.
			Assert.True(Raised(h => loader.OnRoundsDownloaded += h, () => loader.GetRounds("9001")));
			Assert.Equal("7001", loader.Rounds.Single().Id);
			Assert.True(Raised(h => loader.OnStatisticsDownloaded += h, loader.GetStatistics));
			var round = loader.Rounds.Single();
			// Names and counts are compared in the order the loader keeps them.
			Assert.Equal(new[] { "S. Kerr 2", "G. Saliou 1", "L. Brooks 1" }, round.YellowCards.Select(g => g.Name + " " + g.Count));
			Assert.Equal(new[] { "D. Moss", "W. Fofana" }, round.RedCards.Select(g => g.Name));
			Assert.Equal(new[] { "M. Hale", "P. Nash", "R. Vale" }, round.Assists.Select(g => g.Name));
			Assert.Equal("5", round.Goals.Single(g => g.Name == "T. Lund").Count);
		}

		[Fact]
		public void VenueOfATeam()
		{
			var loader = new VenueLoader();
			Assert.True(Raised(h => loader.OnVenueLoaded += h, () => loader.GetVenue("501")));
			Assert.Equal(("Etihad Stadium", "Manchester", "Arup", "53.4831"), (loader.Venue.Name, loader.Venue.City, loader.Venue.Architect, loader.Venue.Latitude));
			// A venue without one of the read attributes raises the event once.
			int events = 0;
			// The handler Raised added earlier is still attached, but its wait is already over, so
			// only this counter shows how many events follow.
			loader.OnVenueLoaded += (s, e) => events++;
			// The assertion comes right after this call with no waiting, so the event is expected
			// to be raised synchronously inside ParseVenueXML.
			loader.ParseVenueXML("<r><venue venue_id='601' name='Etihad Stadium'/></r>");
			// The architect is still the value from the earlier load, so a missing attribute
			// leaves the previous venue field untouched.
			Assert.Equal((1, "Arup"), (events, loader.Venue.Architect));
		}
	}
}
