// A short example of the library as an app uses it: run it with the proxy settings that the
// services stand-in prints. The one argument is the day of the matches (yyyy-MM-dd, default today).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MyFootballData;

// Subscribes the handler before calling start, so an event raised while start runs is still
// caught. The event stays set once set, so Wait returns at once if it already fired. After 15
// seconds without it, only a note is printed, and the caller goes on to read whatever the loader
// holds.
static void Wait(Action<EventHandler> subscribe, Action start)
{
	var done = new ManualResetEventSlim();
	subscribe((sender, e) => done.Set());
	start();
	if (!done.Wait(15000)) Console.WriteLine("  (no answer)");
}

// ParseExact rejects any other layout with a FormatException, including a month or day written
// without its leading zero.
var day = args.Length > 0 ? DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.Today;

var leagues = new LeaguesLoader();
Wait(h => leagues.OnLeaguesDownloaded += h, leagues.GetLeagues);
Console.WriteLine("Competitions:");
// A null Leagues becomes an empty collection, so nothing is listed.
foreach (var league in leagues.Leagues ?? new())
	Console.WriteLine("  " + league.AreaName + ": " + league.LeagueName);

var matches = new MatchesLoader();
Wait(h => matches.OnMatchesDownloaded += h, () => matches.GetMatchesToday(day));
Console.WriteLine("Matches of " + day.ToString("yyyy-MM-dd") + ":");
// A match whose Status is Fixture shows its kickoff time; every other status shows the two scores.
foreach (var group in matches.GroupMatches ?? new())
	foreach (var m in group.Matches)
		Console.WriteLine("  " + group.LeagueName + ": " + m.TeamA + " - " + m.TeamB + "  " + (m.Status == "Fixture" ? m.MatchTimeText() : m.TeamAScoreDisplay() + "-" + m.TeamBScoreDisplay()));

// The first competition loaded is used, whatever its name; the fixed League is only the fallback
// when Leagues is null or empty.
var premierLeague = leagues.Leagues?.FirstOrDefault() ?? new League { LeagueId = "2", LeagueName = "Premier League" };
var tables = new TablesLoader();
Wait(h => tables.OnTablesDownloaded += h, () => tables.GetActiveSeason(premierLeague));
Console.WriteLine("Table of " + premierLeague.LeagueName + ":");
// Only the rankings of the first round are printed.
foreach (var row in tables.Rounds?.FirstOrDefault()?.Rankings ?? new())
	Console.WriteLine("  " + row.Rank + ". " + row.ClubName + "  " + row.Points + " pts");

var team = new TeamLoader();
Wait(h => team.OnTeamDownloaded += h, () => team.GetTeam("501"));
Console.WriteLine("Next matches of " + team.Team?.ClubName + ":");
foreach (var m in team.Team?.NextMatches ?? new())
	Console.WriteLine("  " + m.MatchDateDisplay() + " " + m.MatchTimeText() + "  " + m.TeamA + " - " + m.TeamB);

var news = new NewsLoader();
Wait(h => news.OnNewsDownloaded += h, news.GetNews);
Console.WriteLine("News:");
foreach (var item in news.NewsItems ?? new())
	Console.WriteLine("  " + item.Title);

var feed = new TwitterFeed();
// Falls back to the fixed club name when the team or its ClubName is null.
Wait(h => feed.OnTwitterDownloaded += h, () => feed.GetTwitterFeed(team.Team?.ClubName ?? "Manchester City"));
Console.WriteLine("Posts of " + team.Team?.ClubName + ":");
foreach (var post in feed.TwitterItems ?? new())
	Console.WriteLine("  " + post.CreatedAt + "  " + post.Text);
