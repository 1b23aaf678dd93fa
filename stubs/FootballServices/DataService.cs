// Stand-in of the sports data service (service.example, GetDataNew.aspx and the old GetData.aspx):
// every answer is computed from the data set, selected and shaped by the request's parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace FootballServices
{
	public class DataService
	{
		readonly DataSet data;
		readonly Dictionary<string, Func<Request, object>> newApi, oldApi;
		bool isNew;

		/// <summary>The secret that the `h` header is checked with.</summary>
		public string Secret { get; set; } = "YOUR_API_SECRET";

		public DataService(DataSet data)
		{
			this.data = data;
			var shared = new Dictionary<string, Func<Request, object>>
			{
				["get_competitions"] = r => data.Competitions.Select(c => new XElement("competition", A("competition_id", CompetitionId(c)), A("name", c.Name),
					A(isNew ? "teamtype" : "soccertype", c.Teamtype), A("area_name", c.Area))),
				["get_matches"] = GetMatches,
				["get_rounds"] = GetRounds,
				["get_seasons"] = r => GetSeasons(r.Param(isNew ? "comp_id" : "id"), !isNew),
				["get_tables"] = r => Tables(data.Season(r.Param("id"))),
				["get_match_formations"] = r => MatchById(r.Param("id")).Select(m => new XElement("lineups", m.LineUps.Select(l => new XElement("event",
					A("person", data.Player(l.Player).Name), A("person_id", l.Player), A("team_id", data.Player(l.Player).TeamId),
					new XElement("pitch_position", A("position_x", l.X), A("position_y", l.Y)))))),
				["get_topscorers"] = r => TopScorers(data.Season(r.Param("id"))),
				["get_player_statistics"] = r => PlayerStatistics(r.Param("round_id")),
				["get_team_statistics"] = r => TeamStatistics(data.Team(r.Param("team_id"))),
				["get_transfers"] = r => Transfers(r.Param("id"), r.Param("start_date")),
				["get_trophies"] = r => Competition(r.Param("comp_id"))?.Trophies.Select(t => new XElement("season", A("title", t.Title), A("original_name", t.OriginalName),
					t.Winner == null ? null : new XElement("winner", A("team_id", t.Winner), A("current_name", data.Team(t.Winner)?.Name)),
					t.Runnerup == null ? null : new XElement("runnerup", A("team_id", t.Runnerup), A("current_name", data.Team(t.Runnerup)?.Name)))),
				["get_injuries"] = r => Absent(r.Param("id"), "injury", p => p.Injured),
				["get_suspensions"] = r => Absent(r.Param("id"), "suspension", p => p.Suspended),
			};
			newApi = new Dictionary<string, Func<Request, object>>(shared)
			{
				["get_matches_day"] = r => Competitions(r.Optional("playing") == "yes" ? data.Matches.Where(m => m.Status == "Playing")
					: data.Matches.Where(m => m.Date == r.Param("day")), false),
				["get_head2head"] = r => MatchById(r.Param("id")).Select(m => Head2Head(m.A, m.B)),
				["get_squad"] = r => Squad(r.Param("team")),
				["get_peoples"] = r => Career(data.Player(r.Param("id"))),
				["get_team"] = r => Team(data.Team(r.Param("team")), int.Parse(r.Param("limit"))),
				["get_venue"] = r => Venue(data.Venues.FirstOrDefault(v => v.Id == r.Param("id"))),
			};
			oldApi = new Dictionary<string, Func<Request, object>>(shared)
			{
				["get_matches_live"] = r => Competitions(r.Optional("type") == "match" ? MatchById(r.Param("id"))
					: r.Param("now_playing") == "yes" ? data.Matches.Where(m => m.Status == "Playing")
					: data.Matches.Where(m => m.Date == r.Param("date")), r.Optional("detailed") == "yes"),
				["get_head_2_head_statistics"] = r => Head2Head(r.Param("team_1_id"), r.Param("team_2_id")),
				["get_match_statistics"] = r => MatchById(r.Param("id")).SelectMany(m => m.Stats.Select(s =>
					new XElement("data", A("type", s.Key == "shots_on_target" ? "shots_target" : s.Key == "shots_off_target" ? "shots_wide" : s.Key), A("value_team_A", s.Value[0]), A("value_team_B", s.Value[1])))),
				["get_squads"] = r => Squad(r.Param("id")),
				["get_career"] = r => Career(data.Player(r.Param("id"))),
				["get_teams"] = r => Team(data.Team(r.Param("id")), 0),
				["get_venues"] = r => Venue(data.Venues.FirstOrDefault(v => v.Id == data.Team(r.Param("id"))?.VenueId)),
			};
		}

		public Reply Answer(bool useNewApi, Request r)
		{
			var method = r.Header("method") ?? "";
			if (!(useNewApi ? newApi : oldApi).TryGetValue(method, out var handler)) return Reply.Error(400, "unknown method " + method);
			if (r.Header("h") != Hash(method + Secret)) return Reply.Error(403, "wrong h");
			lock (this)
			{
				isNew = useNewApi;
				return new Reply { ContentType = "text/xml; charset=utf-8", Body = new XElement("datasports", handler(r)).ToString() };
			}
		}

		public static string Hash(string text) => Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();

		static XAttribute A(string name, object value) => new XAttribute(name, value ?? "");

		string CompetitionId(Competition c) => isNew ? c.Id : c.OldId;

		Competition Competition(string id) => data.Competitions.FirstOrDefault(c => CompetitionId(c) == id);

		IEnumerable<Match> MatchById(string id) => data.Matches.Where(m => m.Id == id);

		static DateTime Day(string date) => DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

		static DateTime Kickoff(Match m) => DateTime.ParseExact(m.Date + " " + m.Time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

		static string Percent(int n, int total) => total == 0 ? "0" : Math.Round(100.0 * n / total).ToString(CultureInfo.InvariantCulture);

		static bool Finished(Match m) => m.Status == "Played";

		static string Score(int[] score, int i) => score == null ? "" : score[i].ToString();

		object GetMatches(Request r)
		{
			IEnumerable<Match> matches;
			var id = r.Param("id");
			var type = r.Param("type");
			if (type == "match") return Competitions(MatchById(id), r.Optional("detailed") == "yes");
			if (type == "round") matches = data.Matches.Where(m => m.RoundId == id);
			else if (type == "season" && r.Optional("gameweek") != null) matches = data.Matches.Where(m => m.SeasonId == id && m.Gameweek.ToString() == r.Param("gameweek"));
			else
			{
				var from = Day(r.Param(isNew ? "startdate" : "start_date"));
				var to = Day(r.Param(isNew ? "enddate" : "end_date"));
				matches = data.Matches.Where(m => (type == "team" ? m.A == id || m.B == id : m.SeasonId == id) && Day(m.Date) >= from && Day(m.Date) <= to);
			}
			return Competitions(matches, false);
		}

		/// <summary>Matches grouped by competition, then by round, in kickoff order.</summary>
		IEnumerable<XElement> Competitions(IEnumerable<Match> matches, bool detailed)
		{
			return matches.OrderBy(Kickoff).GroupBy(m => data.CompetitionOf(data.Season(m.SeasonId))).Select(c =>
				new XElement("competition", A("competition_id", CompetitionId(c.Key)), A("name", c.Key.Name), A("competition_name", c.Key.Name),
					A("area_name", c.Key.Area), A("season_title", data.Season(c.First().SeasonId).Title),
					c.GroupBy(m => data.Round(m.RoundId)).Select(g => { var round = RoundElement(g.Key); round.Add(g.Select(m => MatchElement(m, detailed))); return round; })));
		}

		XElement RoundElement(RoundInfo r) => new XElement(isNew ? "rounds" : "round", A("round_id", r.Id), A("name", r.Name), A("type", r.Type),
			A("start_date", r.Start), A("end_date", r.End), isNew ? A("current_gameweek", r.CurrentGameweek) : null);

		XElement MatchElement(Match m, bool detailed)
		{
			var a = data.Team(m.A);
			var b = data.Team(m.B);
			var e = isNew
				? new XElement("match", A("match_id", m.Id), A("team_a_id", m.A), A("team_b_id", m.B), A("team_a_name", a.Name), A("team_b_name", b.Name),
					A("team_a_current_name", a.Name), A("team_b_current_name", b.Name), A("score_a", Score(m.Score, 0)), A("score_b", Score(m.Score, 1)),
					A("score_pen_a", Score(m.Penalties, 0)), A("score_pen_b", Score(m.Penalties, 1)), A("status", m.Status), A("game_minute", m.Minute),
					A("date_utc", m.Date), A("time_utc", m.Time), m.Attendance == null ? null : A("attendance", m.Attendance))
				: new XElement("match", A("match_id", m.Id), A("team_A_id", m.A), A("team_B_id", m.B), A("team_A_name", a.Name), A("team_B_name", b.Name),
					A("team_A", a.Name), A("team_B", b.Name), A("fs_A", Score(m.Score, 0)), A("fs_B", Score(m.Score, 1)),
					A("hts_A", Score(m.HalfTime, 0)), A("hts_B", Score(m.HalfTime, 1)), A("ets_A", Score(m.ExtraTime, 0)), A("ets_B", Score(m.ExtraTime, 1)),
					A("ps_A", Score(m.Penalties, 0)), A("ps_B", Score(m.Penalties, 1)), A("status", m.Status), A("minute", m.Minute),
					A("minute_extra", m.MinuteExtra), A("date_utc", m.Date), A("time_utc", m.Time), A("date", m.Date), A("time", m.Time));
			if (detailed) e.Add(isNew ? DetailNew(m) : DetailOld(m));
			return e;
		}

		static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
		{
			["goal"] = "G", ["penalty_goal"] = "PG", ["own_goal"] = "OG", ["assist"] = "AS", ["substitute_in"] = "SI", ["substitute_out"] = "SO",
			["yellow_card"] = "YC", ["yellow_red_card"] = "Y2C", ["red_card"] = "RC", ["penalty_miss"] = "PM", ["penalty_save"] = "PS",
			["penalty_shootout_goal"] = "PSG", ["penalty_shootout_miss"] = "PSM",
		};

		static string Category(string type)
		{
			switch (type)
			{
				case "goal": case "penalty_goal": case "own_goal": return "goals";
				case "assist": return "assists";
				case "substitute_in": case "substitute_out": return "substitutions";
				case "yellow_card": case "yellow_red_card": case "red_card": return "bookings";
				case "penalty_shootout_goal": case "penalty_shootout_miss": return "penalty_shootout";
				default: return "others";
			}
		}

		IEnumerable<XElement> DetailNew(Match m)
		{
			var teams = new[] { data.Team(m.A), data.Team(m.B) };
			if (m.Referee != null) yield return new XElement("referees", new XElement("main_referee", A("people_id", m.Referee.Id), A("matchname", m.Referee.Name)));
			foreach (var category in m.Events.GroupBy(e => Category(e.Type)))
				yield return new XElement(category.Key, category.Select(e => new XElement("event", A("type", e.Type), A("matchname", data.Player(e.Player).Name),
					A("game_minute", e.Minute), A("game_minute_extra", e.Extra == 0 ? "" : e.Extra.ToString()), A("player_id", e.Player),
					A("event_id", m.Id + "-" + m.Events.IndexOf(e)), A("team_id", data.Player(e.Player).TeamId))));
			yield return new XElement("coaches", teams.Where(t => t.Coach != null).Select(t => new XElement("coach",
				A("people_id", t.Coach.Id), A("matchname", t.Coach.Name), A("team_id", t.Id), A("team", t.Name))));
			yield return new XElement("lineups", m.LineUps.Select(l => new XElement("event", A("matchname", data.Player(l.Player).Name),
				A("player_id", l.Player), A("position", l.Position), A("team_id", data.Player(l.Player).TeamId))));
			yield return new XElement("subs_on_bench", m.Bench.Select(p => new XElement("event", A("matchname", data.Player(p).Name),
				A("player_id", p), A("team_id", data.Player(p).TeamId))));
			yield return new XElement("team_stats", m.Stats.Select(s => new XElement(s.Key, A("team_a", s.Value[0]), A("team_b", s.Value[1]))));
		}

		IEnumerable<XElement> DetailOld(Match m)
		{
			var venue = data.Venues.FirstOrDefault(v => v.Id == data.Team(m.A).VenueId);
			yield return new XElement("matchinfo",
				venue == null ? null : new XElement("venue", A("venue_id", venue.Id), A("name", venue.Name), A("city", venue.City)),
				m.Referee == null ? null : new XElement("referee", A("person_id", m.Referee.Id), A("name", m.Referee.Name)),
				m.Attendance == null ? null : new XElement("attendance", A("value", m.Attendance)));
			XElement Person(string p) => new XElement("event", A("person", data.Player(p).Name), A("person_id", p), A("team_id", data.Player(p).TeamId));
			yield return new XElement("lineups", m.LineUps.Select(l => Person(l.Player)));
			yield return new XElement("lineups_bench", m.Bench.Select(Person));
			foreach (var category in m.Events.Where(e => Category(e.Type) != "assists" && Category(e.Type) != "others").GroupBy(e => Category(e.Type)))
				yield return new XElement(category.Key, category.Select(e => new XElement("event", A("code", Codes[e.Type]), A("name", e.Type),
					A("minute", e.Minute), A("minute_extra", e.Extra == 0 ? "" : e.Extra.ToString()), A("person", data.Player(e.Player).Name),
					A("person_id", e.Player), A("team_id", data.Player(e.Player).TeamId))));
		}

		object GetRounds(Request r)
		{
			var season = data.Season(r.Param("season_id"));
			if (season == null) return null;
			return new XElement("season", A("season_id", season.Id), A("title", season.Title),
				season.Rounds.OrderBy(x => x.Start).Select(RoundElement));
		}

		object GetSeasons(string competitionId, bool activeOnly)
		{
			var c = Competition(competitionId);
			if (c == null) return null;
			return new XElement("competition", A("competition_id", CompetitionId(c)), A("name", c.Name),
				c.Seasons.Take(activeOnly ? 1 : c.Seasons.Count).Select(s => new XElement("season", A("season_id", s.Id), A("title", s.Title), A("original_name", s.OriginalName))));
		}

		class Row
		{
			public Team Team;
			public int Played, Won, Drawn, Lost, For, Against;
			public int Points => 3 * Won + Drawn;
		}

		/// <summary>The standings of a table round, counted from its finished matches.</summary>
		List<Row> Standings(RoundInfo round)
		{
			var matches = data.Matches.Where(m => m.RoundId == round.Id).ToList();
			var rows = matches.SelectMany(m => new[] { m.A, m.B }).Distinct().ToDictionary(t => t, t => new Row { Team = data.Team(t) });
			foreach (var m in matches.Where(Finished))
			{
				for (int side = 0; side < 2; side++)
				{
					var row = rows[side == 0 ? m.A : m.B];
					int own = m.Score[side], other = m.Score[1 - side];
					row.Played++;
					row.For += own;
					row.Against += other;
					if (own > other) row.Won++;
					else if (own == other) row.Drawn++;
					else row.Lost++;
				}
			}
			return rows.Values.OrderByDescending(x => x.Points).ThenByDescending(x => x.For - x.Against).ThenByDescending(x => x.For).ThenBy(x => x.Team.Name).ToList();
		}

		object Tables(Season season)
		{
			if (season == null) return null;
			return new XElement("season", A("season_id", season.Id), season.Rounds.Select(round =>
			{
				if (round.Type != "table") return isNew ? RoundElement(round) : null;
				var rows = Standings(round).Select((row, i) =>
				{
					int position = i + 1;
					var zone = season.Zones.FirstOrDefault(z => z.From <= position && position <= z.To);
					var t = row.Team;
					return isNew
						? new XElement("table", A("current_team_name", t.Name), A("team_id", t.Id), A("matches_total", row.Played), A("matches_won", row.Won),
							A("matches_draw", row.Drawn), A("matches_lost", row.Lost), A("points", row.Points), A("score_for", row.For),
							A("score_against", row.Against), A("position", position), zone == null ? null : A("zone", zone.Name))
						: new XElement("ranking", A("club_name", t.Name), A("team_id", t.Id), A("matches_total", row.Played), A("matches_won", row.Won),
							A("matches_draw", row.Drawn), A("matches_lost", row.Lost), A("points", row.Points), A("goals_pro", row.For),
							A("goals_against", row.Against), A("rank", position), zone?.From == position ? A("zone_start", zone.Code) : null,
							zone?.To == position ? A("zone_end", zone.Code) : null);
				});
				var element = RoundElement(round);
				element.Add(isNew ? new XElement("total", rows) : rows);
				return element;
			}));
		}

		object Team(Team t, int limit)
		{
			if (t == null) return null;
			if (!isNew)
				return new XElement("team", A("team_id", t.Id), A("club_name", t.Name), A("official_name", t.OfficialName), A("city", t.City),
					A("country", t.Area), A("address", t.Address), A("address_zip", t.Zip), A("url", t.Website), A("email", t.Email), A("club_colors", t.Colors));
			var matches = data.Matches.Where(m => m.A == t.Id || m.B == t.Id).OrderBy(Kickoff).ToList();
			return new XElement("team", A("team_id", t.Id), A("current_team_name", t.Name), A("area_name", t.Area),
				new XElement("team_extra", A("adress", t.Address), A("official_name", t.OfficialName), A("adress_city", t.City), A("adress_zip", t.Zip),
					A("website", t.Website), A("email", t.Email), A("club_colors", t.Colors), A("primary_venue_id", t.VenueId)),
				new XElement("last_matches", matches.Where(Finished).Reverse().Take(limit).Select(m => MatchElement(m, false))),
				new XElement("next_matches", matches.Where(m => m.Status == "Fixture").Take(limit).Select(m => MatchElement(m, false))));
		}

		object TeamStatistics(Team t)
		{
			if (t == null) return null;
			var matches = data.Matches.Where(m => Finished(m) && (m.A == t.Id || m.B == t.Id)).ToList();
			int Count(Func<int, int, bool> test) => matches.Count(m => m.A == t.Id ? test(m.Score[0], m.Score[1]) : test(m.Score[1], m.Score[0]));
			string Percent(int n) => DataService.Percent(n, matches.Count);
			return new XElement("team", A("team_id", t.Id), A("club_name", t.Name),
				new XElement("data", A("type", "total"), A("matches", matches.Count), A("won_percent", Percent(Count((own, other) => own > other))),
					A("lost_percent", Percent(Count((own, other) => own < other))), A("draw_percent", Percent(Count((own, other) => own == other))),
					A("clean_sheets", Count((own, other) => other == 0))));
		}

		object Squad(string teamId)
		{
			return new XElement("team", A("team_id", teamId), data.Players.Where(p => p.TeamId == teamId).Select(p =>
			{
				if (isNew)
					return new XElement("people", A("people_id", p.Id), A("match_name", p.Name), A("position", p.Position), A("nationality", p.Nationality),
						A("date_of_birth", p.DateOfBirth), A("place_of_birth", p.PlaceOfBirth), A("country_of_birth", p.CountryOfBirth));
				var s = p.Memberships.SelectMany(x => x.Statistics).LastOrDefault() ?? new SeasonStatistic();
				return new XElement("person", A("person_id", p.Id), A("name", p.Name), A("type", "player"), A("position", p.Position),
					A("nationality", p.Nationality), A("date_of_birth", p.DateOfBirth), A("place_of_birth", p.PlaceOfBirth),
					A("country_of_birth", p.CountryOfBirth), A("height", p.Height), A("weight", p.Weight), A("foot", p.Foot),
					A("international_caps", p.Caps), A("international_goals", p.InternationalGoals),
					new XElement("statistics", A("season_name", s.Title), A("goals", s.Goals), A("penalty_goals", s.PenaltyGoals), A("appearances", s.Appearances),
						A("yellow_cards", s.YellowCards), A("red_cards", s.RedCards), A("minutes_played", s.Minutes)));
			}));
		}

		object Career(Player p)
		{
			if (p == null) return null;
			var memberships = p.Memberships.Count > 0 ? p.Memberships
				: new List<Membership> { new Membership { TeamId = p.TeamId, TeamName = data.Team(p.TeamId)?.Name, TeamArea = data.Team(p.TeamId)?.Area } };
			if (isNew)
				return new XElement("people", A("people_id", p.Id), A("match_name", p.Name), A("position", p.Position), A("date_of_birth", p.DateOfBirth),
					A("country_of_birth", p.CountryOfBirth), A("nationality", p.Nationality), A("height", p.Height), A("weight", p.Weight),
					memberships.Select(m => new XElement("membership", A("team_id", m.TeamId), A("team_name", m.TeamName), A("team_area", m.TeamArea),
						A("start_date", m.Start), A("end_date", m.End), m.Statistics.Select(s => new XElement("season_statistic", A("title", s.Title),
							A("original_name", s.OriginalName), A("goals", s.Goals), A("appearances", s.Appearances), A("yellow_cards", s.YellowCards),
							A("red_cards", s.RedCards))))));
			return new XElement("person", A("person_id", p.Id), A("name", p.Name), A("position", p.Position), A("date_of_birth", p.DateOfBirth),
				A("country_of_birth", p.CountryOfBirth), A("nationality", p.Nationality), A("height", p.Height), A("weight", p.Weight),
				memberships.Select(m => new XElement("membership", A("team_id", m.TeamId), A("club_name", m.TeamName), m.Statistics.Select(s =>
					new XElement("statistics", A("competition_name", s.Competition), A("season_name", s.Title), A("goals", s.Goals),
						A("appearances", s.Appearances), A("yellow_cards", s.YellowCards), A("red_cards", s.RedCards), A("minutes_played", s.Minutes))))));
		}

		object Venue(Venue v)
		{
			if (v == null) return null;
			return isNew
				? new XElement("venue", A("venue_id", v.Id), A("name", v.Name), A("adress", v.Address), A("capacity", v.Capacity), A("surface", v.Surface),
					A("geo_latitude", v.Latitude), A("geo_longtitude", v.Longitude), A("oepened", v.Opened))
				: new XElement("venue", A("venue_id", v.Id), A("name", v.Name), A("city", v.City), A("address", v.Address), A("phone", v.Phone),
					A("email", v.Email), A("url", v.Url), A("opened", v.Opened), A("architect", v.Architect), A("capacity", v.Capacity),
					A("surface", v.Surface), A("facts", v.Facts), A("maps_geocode_latitude", v.Latitude), A("maps_geocode_longitude", v.Longitude));
		}

		/// <summary>Players of the events of these matches, counted per kind of event, most first.</summary>
		IEnumerable<(Player Player, int Count)> Count(IEnumerable<Match> matches, params string[] types)
		{
			return matches.SelectMany(m => m.Events).Where(e => types.Contains(e.Type)).GroupBy(e => e.Player)
				.Select(g => (data.Player(g.Key), g.Count())).OrderByDescending(x => x.Item2).ThenBy(x => x.Item1.Name);
		}

		object TopScorers(Season season)
		{
			if (season == null) return null;
			return new XElement("season", A("title", season.Title), A("original_name", season.OriginalName),
				Count(data.Matches.Where(m => m.SeasonId == season.Id), "goal", "penalty_goal").Select(x => new XElement("people",
					A("people_id", x.Player.Id), A("position", x.Player.Position), A("nationality", x.Player.Nationality), A("match_name", x.Player.Name),
					A("team_id", x.Player.TeamId), A("team", data.Team(x.Player.TeamId).Name), A("goals", x.Count))));
		}

		object PlayerStatistics(string roundId)
		{
			var matches = data.Matches.Where(m => m.RoundId == roundId).ToList();
			XElement Category(string name, params string[] types) => new XElement(name, Count(matches, types).Select(x => new XElement("person",
				A("person_id", x.Player.Id), A("name", x.Player.Name), A("team_id", x.Player.TeamId), A("team_name", data.Team(x.Player.TeamId).Name),
				A("count", x.Count))));
			return new[] { Category("yellow_cards", "yellow_card"), Category("red_cards", "red_card", "yellow_red_card"),
				Category("goals", "goal", "penalty_goal"), Category("assists", "assist") };
		}

		object Head2Head(string team1, string team2)
		{
			var meetings = data.Matches.Where(m => (m.A == team1 && m.B == team2) || (m.A == team2 && m.B == team1)).OrderBy(Kickoff).ToList();
			var finished = meetings.Where(Finished).ToList();
			object Summary(string name, string home)
			{
				var games = finished.Where(m => m.A == home).ToList();
				int won = games.Count(m => m.Score[0] > m.Score[1]), drawn = games.Count(m => m.Score[0] == m.Score[1]);
				return new XElement(name, A("matches", games.Count), A("wins", won), A("draws", drawn), A("losses", games.Count - won - drawn),
					A("goals_for", games.Sum(m => m.Score[0])), A("goals_against", games.Sum(m => m.Score[1])));
			}
			object Percentages(string type, List<Match> games)
			{
				string Percent(int n) => DataService.Percent(n, games.Count);
				int wins1 = games.Count(m => m.A == team1 ? m.Score[0] > m.Score[1] : m.Score[1] > m.Score[0]);
				int draws = games.Count(m => m.Score[0] == m.Score[1]);
				return new XElement("data", A("type", type), A("matches", games.Count), A("team_1_percent", Percent(wins1)),
					A("team_2_percent", Percent(games.Count - wins1 - draws)), A("draw_percent", Percent(draws)));
			}
			var summaries = isNew
				? new[] { Summary("team_1_home", team1), Summary("team_2_home", team2) }
				: new[] { Percentages("total", finished), Percentages("team_1_home", finished.Where(m => m.A == team1).ToList()),
					Percentages("team_2_home", finished.Where(m => m.A == team2).ToList()) };
			return new XElement("head2head", summaries, new XElement("matches", meetings.Select(m => MatchElement(m, false))));
		}

		/// <summary>Moves to clubs of a competition (those that play a match in one of its seasons), newest first.</summary>
		object Transfers(string competitionId, string startDate)
		{
			var c = Competition(competitionId);
			if (c == null) return null;
			var seasons = c.Seasons.Select(s => s.Id).ToList();
			var clubs = data.Matches.Where(m => seasons.Contains(m.SeasonId)).SelectMany(m => new[] { m.A, m.B }).ToHashSet();
			return data.Transfers.Where(t => clubs.Contains(t.TeamId) && Day(t.Start) >= Day(startDate)).OrderByDescending(t => Day(t.Start)).Select(t =>
			{
				var p = data.Player(t.PersonId);
				return new XElement("person", A("name", p.Name), A("person_id", p.Id), A("position", p.Position),
					new XElement("membership", A("team_id", t.TeamId), A("club_name", data.Team(t.TeamId).Name), A("start_date", t.Start),
						new XElement("transfer", A("type", t.Type), A("value", t.Value), A("currency", t.Currency),
							A("from_club_name", t.FromTeamName), A("from_team_id", t.FromTeamId))));
			});
		}

		object Absent(string matchId, string element, Func<Player, bool> absent)
		{
			return MatchById(matchId).SelectMany(m => data.Players.Where(p => (p.TeamId == m.A || p.TeamId == m.B) && absent(p)))
				.Select(p => new XElement(element, A("people_id", p.Id), A("matchname", p.Name), A("team_id", p.TeamId)));
		}
	}
}
