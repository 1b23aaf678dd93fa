// Stand-in of the football servers: the data set that every answer is computed from, read from the
// JSON files of a data folder (stubs/FootballServices/data by default).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FootballServices
{
	public class Zone { public int From { get; set; } public int To { get; set; } public string Name { get; set; } public string Code { get; set; } }

	public class RoundInfo
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string Start { get; set; }
		public string End { get; set; }
		public string CurrentGameweek { get; set; }
	}

	public class Season
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string OriginalName { get; set; }
		public List<Zone> Zones { get; set; } = new List<Zone>();
		public List<RoundInfo> Rounds { get; set; } = new List<RoundInfo>();
	}

	public class Trophy { public string Title { get; set; } public string OriginalName { get; set; } public string Winner { get; set; } public string Runnerup { get; set; } }

	public class Competition
	{
		public string Id { get; set; }
		public string OldId { get; set; }
		public string Name { get; set; }
		public string Area { get; set; }
		public string Teamtype { get; set; }
		/// <summary>The active season first.</summary>
		public List<Season> Seasons { get; set; } = new List<Season>();
		public List<Trophy> Trophies { get; set; } = new List<Trophy>();
	}

	public class Person { public string Id { get; set; } public string Name { get; set; } }

	public class Team
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string OfficialName { get; set; }
		public string Area { get; set; }
		public string City { get; set; }
		public string Address { get; set; }
		public string Zip { get; set; }
		public string Website { get; set; }
		public string Email { get; set; }
		public string Colors { get; set; }
		public string VenueId { get; set; }
		public Person Coach { get; set; }
	}

	public class Venue
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string City { get; set; }
		public string Address { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Url { get; set; }
		public string Opened { get; set; }
		public string Architect { get; set; }
		public string Capacity { get; set; }
		public string Surface { get; set; }
		public string Facts { get; set; }
		public string Latitude { get; set; }
		public string Longitude { get; set; }
	}

	public class SeasonStatistic
	{
		public string Title { get; set; }
		public string OriginalName { get; set; }
		public string Competition { get; set; }
		public int Goals { get; set; }
		public int PenaltyGoals { get; set; }
		public int Appearances { get; set; }
		public int YellowCards { get; set; }
		public int RedCards { get; set; }
		public int Minutes { get; set; }
	}

	public class Membership
	{
		public string TeamId { get; set; }
		public string TeamName { get; set; }
		public string TeamArea { get; set; }
		public string Start { get; set; }
		public string End { get; set; }
		public List<SeasonStatistic> Statistics { get; set; } = new List<SeasonStatistic>();
	}

	public class Player
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string TeamId { get; set; }
		public string Position { get; set; }
		public string Nationality { get; set; }
		public string DateOfBirth { get; set; }
		public string PlaceOfBirth { get; set; }
		public string CountryOfBirth { get; set; }
		public string Height { get; set; }
		public string Weight { get; set; }
		public string Foot { get; set; }
		public int Caps { get; set; }
		public int InternationalGoals { get; set; }
		public bool Injured { get; set; }
		public bool Suspended { get; set; }
		/// <summary>Oldest first; the current club is the last.</summary>
		public List<Membership> Memberships { get; set; } = new List<Membership>();
	}

	public class MatchEvent { public string Type { get; set; } public string Player { get; set; } public int Minute { get; set; } public int Extra { get; set; } }

	public class LineUp { public string Player { get; set; } public string Position { get; set; } public int X { get; set; } public int Y { get; set; } }

	public class Match
	{
		public string Id { get; set; }
		public string SeasonId { get; set; }
		public string RoundId { get; set; }
		public int Gameweek { get; set; }
		public string A { get; set; }
		public string B { get; set; }
		public string Date { get; set; }
		public string Time { get; set; }
		/// <summary>Played, Playing or Fixture.</summary>
		public string Status { get; set; }
		public string Minute { get; set; } = "";
		public string MinuteExtra { get; set; } = "";
		/// <summary>Goals of team A and team B; empty for a fixture.</summary>
		public int[] Score { get; set; }
		public int[] HalfTime { get; set; }
		public int[] ExtraTime { get; set; }
		public int[] Penalties { get; set; }
		public string Attendance { get; set; }
		public Person Referee { get; set; }
		public List<MatchEvent> Events { get; set; } = new List<MatchEvent>();
		public List<LineUp> LineUps { get; set; } = new List<LineUp>();
		public List<string> Bench { get; set; } = new List<string>();
		/// <summary>Statistic name to the values of team A and team B.</summary>
		public Dictionary<string, int[]> Stats { get; set; } = new Dictionary<string, int[]>();
	}

	public class Transfer
	{
		public string PersonId { get; set; }
		public string TeamId { get; set; }
		public string Start { get; set; }
		public string Type { get; set; }
		public string Value { get; set; }
		public string Currency { get; set; }
		public string FromTeamId { get; set; }
		public string FromTeamName { get; set; }
	}

	public class NewsItem
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Published { get; set; }
		public string Image { get; set; }
		public List<string[]> Zones { get; set; } = new List<string[]>();
	}

	public class Post
	{
		public string ScreenName { get; set; }
		public string Created { get; set; }
		public string Text { get; set; }
		public bool Reply { get; set; }
		public bool Retweet { get; set; }
		public string Image { get; set; }
	}

	public class DataSet
	{
		public List<Competition> Competitions { get; private set; }
		public List<Team> Teams { get; private set; }
		public List<Venue> Venues { get; private set; }
		public List<Player> Players { get; private set; }
		public List<Match> Matches { get; private set; }
		public List<Transfer> Transfers { get; private set; }
		public List<NewsItem> News { get; private set; }
		public List<Post> Posts { get; private set; }

		public static string DefaultFolder => Path.Combine(System.AppContext.BaseDirectory, "data");

		public static DataSet Load(string folder)
		{
			var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
			List<T> Read<T>(string name) => JsonSerializer.Deserialize<List<T>>(File.ReadAllText(Path.Combine(folder, name + ".json")), options);
			return new DataSet
			{
				Competitions = Read<Competition>("competitions"),
				Teams = Read<Team>("teams"),
				Venues = Read<Venue>("venues"),
				Players = Read<Player>("players"),
				Matches = Read<Match>("matches"),
				Transfers = Read<Transfer>("transfers"),
				News = Read<NewsItem>("news"),
				Posts = Read<Post>("posts"),
			};
		}

		public Team Team(string id) => Teams.FirstOrDefault(t => t.Id == id);
		public Player Player(string id) => Players.FirstOrDefault(p => p.Id == id);

		public Season Season(string id) => Competitions.SelectMany(c => c.Seasons).FirstOrDefault(s => s.Id == id);

		public Competition CompetitionOf(Season season) => Competitions.First(c => c.Seasons.Contains(season));

		public RoundInfo Round(string id) => Competitions.SelectMany(c => c.Seasons).SelectMany(s => s.Rounds).FirstOrDefault(r => r.Id == id);
	}
}
