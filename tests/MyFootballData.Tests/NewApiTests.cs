/*
 * Runs the loaders of the new API and checks what each one parsed: competitions, matches by day,
 * date window, gameweek, round and team, match detail, formations, injuries, tables, team, squad,
 * career, scorers, transfers, trophies and venue. Each load goes through ServicesFixture's Raised,
 * which is given a way to attach a handler and the call to make. The test asserts that Raised
 * returns true before reading the loader's properties. Many tests repeat the call through
 * RaisedWhenRefused and use Assert.Same to check that the earlier result object is kept. Some
 * tests feed XML straight into parse methods to reach cases such as missing attributes. The rounds
 * chain tests set the ActiveGameWeek, LastCupRoundId and MatchesGoUp settings and read them back
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MyFootballData;
using Xunit;
using static MyFootballData.Tests.ServicesFixture;

namespace MyFootballData.Tests
{
	/// <summary>The jobs that call the sports data service, under the new API (the default).</summary>
	[Collection("Process-wide settings")]
	public class NewApiTests
	{
		/// <summary>
		/// Only the ids of the match and its two teams and its status are filled. The detail,
		/// formation, injury and suspension tests all load from this one instance.
		/// </summary>
		internal static readonly Match CityLiverpool = new Match { MatchId = "3001", TeamAId = "501", TeamBId = "502", Status = "Played" };

		/// <summary>
		/// Joins the ids with commas, so one string comparison checks both the matches and their
		/// order.
		/// </summary>
		internal static string Ids(System.Collections.Generic.IEnumerable<Match> matches) => string.Join(",", matches.Select(m => m.MatchId));

		/// <summary>
		/// Wraps the text as UTF-8 bytes in a memory stream, for the parse methods that take a
		/// Stream.
		/// </summary>
		internal static Stream Xml(string xml) => new MemoryStream(Encoding.UTF8.GetBytes(xml));

		[Fact]
		public void CompetitionsSortedByArea()
		{
			var loader = new LeaguesLoader();
			Assert.True(Raised(h => loader.OnLeaguesDownloaded += h, loader.GetLeagues));
			// The list is ordered by area name, not by id, so the ids come out as 2, 400, 17, 6.
			Assert.Equal(new[] { "England", "Europe", "Netherlands", "Spain" }, loader.Leagues.Select(l => l.AreaName));
			Assert.Equal(new[] { "2", "400", "17", "6" }, loader.Leagues.Select(l => l.LeagueId));
			Assert.Equal("Premier League", loader.Leagues[0].LeagueName);
			Assert.Equal("club", loader.Leagues[0].SoccerType);
		}

		[Fact]
		public void LiveMatchesAreThosePlaying()
		{
			var loader = new MatchesLoader();
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, loader.GetMatchesLive));
			// Only the one match in play is kept, in a single competition group.
			var group = Assert.Single(loader.GroupMatches);
			Assert.Equal("Premier League", group.LeagueName);
			var match = Assert.Single(group.Matches);
			Assert.Equal(("3009", "Arsenal", "Liverpool", "1", "67'"), (match.MatchId, match.TeamA, match.TeamB, match.TeamAScore, match.MatchMinute()));
		}

		[Fact]
		public void DayMatchesGroupedByCompetition()
		{
			var loader = new MatchesLoader();
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesToday(new DateTime(2026, 10, 17))));
			// A day's matches are grouped per competition, with the groups in order "2" then
			// "400". Each match also carries its League, including AreaName.
			Assert.Equal(new[] { "Premier League", "UEFA Champions League" }, loader.GroupMatches.Select(g => g.LeagueName));
			Assert.Equal(new[] { "2", "400" }, loader.GroupMatches.Select(g => g.LeagueId));
			Assert.Equal(new[] { "3005,3006", "3104" }, loader.GroupMatches.Select(g => Ids(g.Matches)));
			Assert.Equal("Europe", loader.GroupMatches[1].Matches[0].League.AreaName);
		}

		[Fact]
		public void SeasonMatchesBetweenTwoDates()
		{
			var loader = new MatchesLoader();
			// The season id and the two dates are passed as strings in year-month-day form.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesBetween("9001", "2026-09-01", "2026-10-31")));
			Assert.Equal("3003,3004,3005,3006", Ids(loader.Matches));
			Assert.Equal("Regular Season", loader.Matches[0].Round.Name);
			// The feed's kick-off, 14:00 UTC, is turned into local time.
			Assert.Equal(new DateTime(2026, 9, 19, 14, 0, 0, DateTimeKind.Utc).ToLocalTime(), loader.Matches[0].MatchDateTime);
		}

		/// <summary>Runs the rounds chain and gives the matches loaded and how many replies came.</summary>
		static (string Ids, int Events, MatchesLoader Loader) Week(string season, DateTime from, DateTime to, string lastCupRound = "", bool goUp = false)
		{
			// ActiveGameWeek is reset to 0, and the cup round and direction are set before
			// loading, because the chain reads them and writes them back; each test then asserts
			// the values left behind.
			MatchSettings.I.ActiveGameWeek = 0;
			MatchSettings.I.LastCupRoundId = lastCupRound;
			MatchSettings.I.MatchesGoUp = goUp;
			var loader = new MatchesLoader();
			int events = 0;
			// The counting wrapper is attached in the same += that Raised asks for, so every
			// OnMatchesDownloaded is counted, not only the first. Interlocked keeps the count
			// exact if events come from other threads.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += (s, e) => { Interlocked.Increment(ref events); h(s, e); },
				() => loader.GetMatchesBetweenNew(season, 0, from, to)));
			// The wait gives any further event of the chain a second to arrive before events is
			// read, so a count of 1 means no second reply came in that time.
			Thread.Sleep(1000);
			return (Ids(loader.Matches), events, loader);
		}

		[Fact]
		public void WeekThroughRoundsTableRoundGivesCurrentGameweek()
		{
			// A league season picks its round by the table round's current gameweek:
			// ActiveGameWeek becomes 5, and no cup round id is written.
			Assert.Equal("3009,3010", Week("9001", new DateTime(2026, 12, 10), new DateTime(2026, 12, 16)).Ids);
			Assert.Equal(5, MatchSettings.I.ActiveGameWeek);
			Assert.Equal("", MatchSettings.I.LastCupRoundId);
		}

		[Fact]
		public void WeekThroughRoundsCupStepsUpAndDown()
		{
			// The window is today only, so the chain steps on from the given round 7102 to the
			// next one, 7103, whose match is 3107.
			Assert.Equal("3107", Week("9002", DateTime.Today, DateTime.Today, "7102", goUp: true).Ids);
			Assert.Equal("7103", MatchSettings.I.LastCupRoundId);

			// Stepping down onto the group stage (a table round) loads its current gameweek only.
			var week = Week("9002", DateTime.Today, DateTime.Today, "7102", goUp: false);
			// The group stage gives gameweek 2's matches, 3104 then 3103, from one reply, and
			// moves the stored round back to 7101.
			Assert.Equal(("3104,3103", 1), (week.Ids, week.Events));
			Assert.Equal(2, MatchSettings.I.ActiveGameWeek);
			Assert.Equal("7101", MatchSettings.I.LastCupRoundId);
		}

		[Fact]
		public void WeekThroughRoundsFallsBackToTheDateWindow()
		{
			// With no round id given, the round whose dates fall in this window (7102) is chosen.
			Assert.Equal("3105,3106", Week("9002", new DateTime(2027, 2, 10), new DateTime(2027, 2, 16)).Ids);
			Assert.Equal("7102", MatchSettings.I.LastCupRoundId);
			// A one-day round lying wholly inside the window.
			Assert.Equal("3108", Week("9002", new DateTime(2027, 4, 25), new DateTime(2027, 5, 1)).Ids);
			Assert.Equal("7104", MatchSettings.I.LastCupRoundId);
		}

		[Fact]
		public void WeekThroughRoundsFallsBackToTheLastRound()
		{
			var week = Week("9002", new DateTime(2026, 1, 1), new DateTime(2026, 1, 7));
			// A window before every round falls back to the last round, 7105. The loader's
			// startDate and endDate become that round's dates, 28 May to 4 June 2027.
			Assert.Equal("3109", week.Ids);
			Assert.Equal(("7105", new DateTime(2027, 5, 28), new DateTime(2027, 6, 4)), (MatchSettings.I.LastCupRoundId, week.Loader.startDate, week.Loader.endDate));
			// Set back to empty after the check, so no cup round id is left for later tests.
			MatchSettings.I.LastCupRoundId = "";
		}

		[Fact]
		public void OneGameweekAndOneRound()
		{
			var loader = new MatchesLoader();
			// GetMatchesGameWeek takes a season and a gameweek number.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesGameWeek("9001", 2)));
			Assert.Equal("3003,3004", Ids(loader.Matches));
			loader = new MatchesLoader();
			// GetMatchesRound takes a round id, and each match keeps that round's name.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesRound("7102")));
			Assert.Equal("3105,3106", Ids(loader.Matches));
			Assert.Equal("Round of 16", loader.Matches[0].Round.Name);
		}

		[Fact]
		public void TeamMatchesBetweenTwoDates()
		{
			var loader = new MatchesLoader();
			// The team's matches from both of its competitions come back, and they are not ordered
			// by id.
			Assert.True(Raised(h => loader.OnMatchesDownloaded += h, () => loader.GetMatchesForTeam("501", "2026-09-01", "2026-10-31")));
			Assert.Equal("3101,3004,3005,3103", Ids(loader.Matches));
		}

		/// <summary>Loads the detail of CityLiverpool and waits for its detail, head-to-head and statistics events.</summary>
		internal static MatchDetailLoader LoadMatchDetail()
		{
			var loader = new MatchDetailLoader();
			// Head-to-head and statistics arrive as their own events, possibly after the detail
			// event Raised waits for. Each gets a reset event, attached before the load starts so
			// that neither is missed.
			var headToHead = new ManualResetEventSlim();
			var stats = new ManualResetEventSlim();
			loader.OnHead2HeadDownloaded += (s, e) => headToHead.Set();
			loader.OnMatchStatsDownloaded += (s, e) => stats.Set();
			Assert.True(Raised(h => loader.OnMatchDetailDownloaded += h, () => loader.GetMatchDetail(CityLiverpool)));
			// Each event is given up to ten seconds.
			Assert.True(headToHead.Wait(10000) && stats.Wait(10000));
			return loader;
		}

		[Fact]
		public void MatchDetailWithHeadToHead()
		{
			var loader = LoadMatchDetail();
			var match = Assert.Single(loader.MatchDetail);
			// Goals include a penalty goal "PG", and the second goal carries an extra minute of
			// "2".
			Assert.Equal(new[] { "G", "G", "PG" }, match.GoalEvents.Select(e => e.Code));
			Assert.Equal("2", match.GoalEvents[1].MinuteExtra);
			Assert.Equal(new[] { "YC", "RC" }, match.BookingEvents.Select(e => e.Code));
			Assert.Equal(new[] { "SO", "SI" }, match.SubEvents.Select(e => e.Code));
			Assert.Equal("AS", match.AssistEvents.Single().Code);
			Assert.Equal(new[] { "Goalkeeper", "Goalkeeper", "Defender", "Defender", "Midfielder", "Midfielder", "Attacker", "Attacker" },
				match.LineUps.Select(l => l.Position));
			Assert.Equal(new[] { "1105", "1205" }, match.SubsBench.Select(l => l.PersonId));
			Assert.Equal(new[] { "E. Lindqvist", "H. Baptiste" }, match.Coaches.Select(c => c.Name));
			// The referee and attendance are single objects read from the detail.
			Assert.Equal(("G. Fenwick", "53400"), (match.Referee.Name, match.Attendance.Value));
			var shots = loader.MatchStats.Single(s => s.Type == "shots_target");
			Assert.Equal(("6", "3"), (shots.TeamAValue, shots.TeamBValue));
			Assert.Contains(loader.MatchStats, s => s.Type == "shots_wide");

			// The fixture of the two teams is left out; the meetings come oldest first.
			Assert.Equal("3001,3103,3007", Ids(loader.Head2HeadMatches));
			// Each tuple is one row of Head2HeadData, compared field by field in the order shown.
			Assert.Equal(new[] { ("1", "1", "0", "2", "1"), ("2", "1", "1", "3", "1") },
				loader.Head2HeadData.Select(d => (d.Matches, d.Wins, d.Draws, d.GoalsFor, d.GoalsAgainst)));
		}

		[Fact]
		public void Formations()
		{
			var loader = new MatchDetailLoader();
			Assert.True(Raised(h => loader.OnFormationDownloaded += h, () => loader.GetFormations(CityLiverpool)));
			// FormationA keeps the feed's order, which is not id order, and positions are strings.
			Assert.Equal(new[] { "1104", "1101", "1103", "1102" }, loader.FormationA.Select(f => f.PersonId));
			Assert.Equal(("T. Lund", "50", "85"), (loader.FormationA[0].Person, loader.FormationA[0].PosX, loader.FormationA[0].PosY));
			// FormationB holds the second team, 502, with four entries.
			Assert.All(loader.FormationB, f => Assert.Equal("502", f.TeamId));
			Assert.Equal(4, loader.FormationB.Count);
		}

		[Fact]
		public void InjuriesAndSuspensions()
		{
			var loader = new MatchDetailLoader();
			Assert.True(Raised(h => loader.OnInjuriesDownloaded += h, () => loader.GetInjuries(CityLiverpool)));
			var injury = Assert.Single(loader.Injuries);
			// The injury and the suspension each carry the team id of the player's side.
			Assert.Equal(("1103", "M. Hale", "501"), (injury.PersonId, injury.Name, injury.TeamId));
			Assert.True(Raised(h => loader.OnSuspensionsDownloaded += h, () => loader.GetSuspensions(CityLiverpool)));
			var suspension = Assert.Single(loader.Suspensions);
			Assert.Equal(("1203", "S. Kerr", "502"), (suspension.PersonId, suspension.Name, suspension.TeamId));
		}

		[Fact]
		public void TablesOfTheActiveSeasonWithZones()
		{
			// ActiveSeason starts as "previous" so the handler can show it was already replaced by
			// "9001" when OnActiveSeasonDownloaded came, before the tables loaded.
			var loader = new TablesLoader { ActiveSeason = "previous" };
			string seasonAtEvent = null;
			loader.OnActiveSeasonDownloaded += (s, e) => seasonAtEvent = loader.ActiveSeason;
			Assert.True(Raised(h => loader.OnTablesDownloaded += h, () => loader.GetActiveSeason(new League { LeagueId = "2" })));
			Assert.Equal("9001", seasonAtEvent);
			var round = Assert.Single(loader.Rounds);
			// Rows are ordered by points, while the RankId values (2, 1, 4, 6) do not follow that
			// order.
			Assert.Equal(new[] { "Manchester City", "Liverpool", "Arsenal", "Chelsea" }, round.Rankings.Select(r => r.ClubName));
			Assert.Equal(new[] { "8", "7", "5", "1" }, round.Rankings.Select(r => r.Points));
			Assert.Equal(new[] { "2", "1", "4", "6" }, round.Rankings.Select(r => r.RankId));

			var rounds = loader.Rounds;
			// A refused tables request keeps the same Rounds list object.
			Assert.True(RaisedWhenRefused(h => loader.OnTablesDownloaded += h, () => loader.GetTables("9001")));
			Assert.Same(rounds, loader.Rounds);
			// A competition with no season: the season event comes, the active season stays.
			Assert.True(Raised(h => loader.OnActiveSeasonDownloaded += h, () => loader.GetActiveSeason(new League { LeagueId = "999" })));
			Assert.Equal("9001", loader.ActiveSeason);
		}

		[Fact]
		public void TeamWithLastAndNextMatches()
		{
			var loader = new TeamLoader();
			Assert.True(Raised(h => loader.OnTeamDownloaded += h, () => loader.GetTeam("501")));
			Assert.Equal(("Manchester City", "Manchester City Football Club", "601"), (loader.Team.ClubName, loader.Team.OfficialName, loader.Team.VenueId));
			// LastMatches runs in reverse of the order GetMatchesForTeam gave (3101, 3004, 3005,
			// 3103 there becomes 3103, 3005, 3004, 3101 here). NextMatches has its own five.
			Assert.Equal("3007,3103,3005,3004,3101,3001", Ids(loader.Team.LastMatches));
			Assert.Equal("3010,3011,3105,3107,3108", Ids(loader.Team.NextMatches));
			var team = loader.Team;
			Assert.True(RaisedWhenRefused(h => loader.OnTeamDownloaded += h, () => loader.GetTeam("501")));
			Assert.Same(team, loader.Team);
		}

		[Fact]
		public void TeamStatistics()
		{
			var loader = new TeamLoader();
			Assert.True(Raised(h => loader.OnTeamStatsDownloaded += h, () => loader.GetTeamStatistics("501")));
			var stats = loader.TeamStats;
			// With 6 matches, the percentages fit 2 won, 3 drawn and 1 lost rounded to whole
			// numbers: 33.3 to 33, 50, and 16.7 to 17.
			Assert.Equal(("6", "33", "50", "17", "0"), (stats.FormTotalMatches, stats.FormWonPercent, stats.FormDrawPercent, stats.FormLostPercent, stats.FormCleanSheets));
			Assert.True(RaisedWhenRefused(h => loader.OnTeamStatsDownloaded += h, () => loader.GetTeamStatistics("501")));
			Assert.Same(stats, loader.TeamStats);
		}

		[Fact]
		public void Squad()
		{
			var loader = new SquadLoader();
			Assert.True(Raised(h => loader.OnSquadLoaded += h, () => loader.GetSquad("501")));
			Assert.Equal(new[] { "J. Carter", "L. Brooks", "M. Hale", "T. Lund", "P. Nash" }, loader.Players.Select(p => p.Name));
			// The fourth player's position, nationality and birthplace are read as well as the
			// name.
			Assert.Equal(("Attacker", "Norway", "Bergen"), (loader.Players[3].Position, loader.Players[3].Nationality, loader.Players[3].BirthPlace));
			var players = loader.Players;
			Assert.True(RaisedWhenRefused(h => loader.OnSquadLoaded += h, () => loader.GetSquad("501")));
			// A person without one of the read attributes: the squad event comes, the players stay.
			Assert.True(Raised(h => loader.OnSquadLoaded += h, () => loader.ParseSquadXMLNew(Xml("<r><people people_id='1109' match_name='K. Ames'/></r>"))));
			// The failed parse left the list from GetSquad in place, and so did the refused
			// request before it.
			Assert.Same(players, loader.Players);
		}

		[Fact]
		public void PlayerCareer()
		{
			var loader = new PlayerCareerLoader();
			Assert.True(Raised(h => loader.OnPlayerCareerDownloaded += h, () => loader.GetPlayerCareer(new Player { PersonId = "1104" })));
			var player = loader.PlayerCareer.Player;
			// BirthDateDisplay gives day-month-year with dashes.
			Assert.Equal(("T. Lund", "21-07-2000"), (player.Name, player.BirthDateDisplay()));
			Assert.Equal(new[] { "Borussia Dortmund", "Manchester City" }, loader.PlayerCareer.Memberships.Select(m => m.ClubName));
			// This is the second season row of the first membership, read through the display
			// helpers.
			var season = loader.PlayerCareer.Memberships[0].PlayerStats[1];
			Assert.Equal(("27", "32"), (season.GoalsDisplay(), season.GamesPlayedDisplay()));
			// An empty number is shown as "-".
			Assert.Equal("-", season.GenericNumberDisplay(""));
			var career = loader.PlayerCareer;
			Assert.True(RaisedWhenRefused(h => loader.OnPlayerCareerDownloaded += h, () => loader.GetPlayerCareer(new Player { PersonId = "1104" })));
			Assert.Same(career, loader.PlayerCareer);

			// The current club has no end date.
			loader.ParseCareerXMLNew(Xml("<r><membership team_id='501' team_name='Manchester City' team_area='England' start_date='2026-07-01'/></r>"));
			Assert.Equal(("Manchester City", ""), (loader.PlayerCareer.Memberships.Single().ClubName, loader.PlayerCareer.Memberships[0].EndDate));
		}

		[Fact]
		public void TopScorers()
		{
			var loader = new StatisticsLoader();
			Assert.True(Raised(h => loader.OnStatisticsDownloaded += h, () => loader.GetStatisticsNew("9001")));
			var season = Assert.Single(loader.Rounds);
			// The season's Id is its title, and its Name is the competition's name followed by
			// that title.
			Assert.Equal(("2026/2027", "Premier League 2026/2027"), (season.Id, season.Name));
			// Scorers are ordered by goals, most first, and ties are ordered by name.
			Assert.Equal(new[] { "R. Vale 5", "T. Lund 5", "B. Okoye 3", "C. Palm 1", "K. Obi 1", "L. Brooks 1", "S. Kerr 1" },
				season.Goals.Select(g => g.Name + " " + g.Count));
			var rounds = loader.Rounds;
			Assert.True(RaisedWhenRefused(h => loader.OnStatisticsDownloaded += h, () => loader.GetStatisticsNew("9001")));
			Assert.Same(rounds, loader.Rounds);
		}

		[Fact]
		public void TopScorersOfEachSeasonAreItsOwn()
		{
			var loader = new StatisticsLoader();
			// Two seasons with one scorer each: every season must hold only its own scorer, not
			// those of earlier seasons.
			var xml = "<r><season title='A' original_name='A'><people people_id='1' position='p' nationality='n' match_name='X' team_id='t' team='T' goals='3'/></season>"
				+ "<season title='B' original_name='B'><people people_id='2' position='p' nationality='n' match_name='Y' team_id='t' team='T' goals='1'/></season></r>";
			loader.ParseStatisticsXMLNew(Xml(xml));
			Assert.Equal(new[] { "X", "Y" }, loader.Rounds.Select(r => r.Goals.Single().Name));
		}

		[Fact]
		public void RoundsThenPlayerStatisticsPerRound()
		{
			var loader = new StatisticsLoader();
			Assert.True(Raised(h => loader.OnRoundsDownloaded += h, () => loader.GetRounds("9002")));
			Assert.Equal(new[] { "7101", "7102", "7103", "7104", "7105" }, loader.Rounds.Select(r => r.Id));
			// GetStatistics takes no argument and works from the Rounds already loaded, so
			// trimming them to 7101 leaves a single round to fetch.
			loader.Rounds.RemoveRange(1, 4);
			Assert.True(Raised(h => loader.OnStatisticsDownloaded += h, loader.GetStatistics));
			var round = loader.Rounds.Single();
			Assert.Equal(new[] { "R. Vale 3", "K. Obi 1", "M. Hale 1", "S. Kerr 1", "T. Lund 1" }, round.Goals.Select(g => g.Name + " " + g.Count));
			// A round with no yellow cards gives an empty list, not null.
			Assert.Empty(round.YellowCards);
		}

		[Fact]
		public void TransfersWithFormattedValues()
		{
			var loader = new TransfersLoader();
			Assert.True(Raised(h => loader.OnTransfersLoaded += h, () => loader.GetTransfers("2")));
			Assert.Equal(new[] { "T. Lund", "P. Nash", "R. Vale" }, loader.Transfers.Select(t => t.PersonName));
			// GetFormattedValue shortens millions to "M" and thousands to "K" ("250000.00" gives
			// "250K"), and gives an empty text when there is no value.
			Assert.Equal(new[] { "60M", "", "35M" }, loader.Transfers.Select(t => t.GetFormattedValue()));
			Assert.Equal(("Manchester City", "Borussia Dortmund"), (loader.Transfers[0].ToClubName, loader.Transfers[0].FromClubName));
			Assert.Equal("250K", new Transfer { FromValue = "250000.00" }.GetFormattedValue());
			var transfers = loader.Transfers;
			Assert.True(RaisedWhenRefused(h => loader.OnTransfersLoaded += h, () => loader.GetTransfers("2")));
			Assert.Same(transfers, loader.Transfers);
		}

		[Fact]
		public void Trophies()
		{
			var loader = new TrophyLoader();
			Assert.True(Raised(h => loader.OnTrophiesLoaded += h, () => loader.GetTrophies("2")));
			Assert.Equal(new[] { "Arsenal", "Liverpool", "Manchester City" }, loader.Trophies.Select(t => t.WinnerTeamName));
			Assert.Equal("Manchester City", loader.Trophies[0].RunnerUpTeamName);
			Assert.Equal("First Division 1936/1937", loader.Trophies[2].SeasonName);

			// A competition without trophies still raises the event, with an empty list. That
			// empty list object is then kept through the refused request.
			Assert.True(Raised(h => loader.OnTrophiesLoaded += h, () => loader.GetTrophies("999")));
			Assert.Empty(loader.Trophies);
			var trophies = loader.Trophies;
			Assert.True(RaisedWhenRefused(h => loader.OnTrophiesLoaded += h, () => loader.GetTrophies("2")));
			Assert.Same(trophies, loader.Trophies);
		}

		[Fact]
		public void Venue()
		{
			var loader = new VenueLoader();
			Assert.True(Raised(h => loader.OnVenueLoaded += h, () => loader.GetVenue("601")));
			// All venue fields are strings, the longitude "-2.2004" included.
			Assert.Equal(("Etihad Stadium", "53400", "2002", "-2.2004"), (loader.Venue.Name, loader.Venue.Capacity, loader.Venue.Opened, loader.Venue.Longitude));
			// A venue without one of the read attributes raises the event once.
			int events = 0;
			loader.OnVenueLoaded += (s, e) => events++;
			// ParseVenueXMLNew takes the text directly, not a stream. Capacity staying "53400"
			// shows that the venue is not replaced.
			loader.ParseVenueXMLNew("<r><venue venue_id='601' name='Etihad Stadium'/></r>");
			Assert.Equal((1, "53400"), (events, loader.Venue.Capacity));
		}

		[Fact]
		public void RefusedRequestRaisesTheEventAndKeepsThePreviousResult()
		{
			var loader = new LeaguesLoader();
			Assert.True(Raised(h => loader.OnLeaguesDownloaded += h, loader.GetLeagues));
			var previous = loader.Leagues;
			Assert.True(RaisedWhenRefused(h => loader.OnLeaguesDownloaded += h, loader.GetLeagues));
			Assert.Same(previous, loader.Leagues);
		}

		[Fact]
		public void IsoWeekNumber()
		{
			// 2026 starts on a Thursday and so has 53 ISO weeks. Sunday 13 December ends week 50,
			// Friday 1 January 2027 still falls in week 53 of 2026, and Monday 4 January 2027
			// starts week 1.
			Assert.Equal(50, MatchesLoader.GetIso8601WeekOfYear(new DateTime(2026, 12, 13)));
			Assert.Equal(53, MatchesLoader.GetIso8601WeekOfYear(new DateTime(2027, 1, 1)));
			Assert.Equal(1, MatchesLoader.GetIso8601WeekOfYear(new DateTime(2027, 1, 4)));
		}
	}
}
