/*
 * Fetches league tables in two steps and turns the XML replies into Round, Group and Ranking
 * objects. The completion handler set up in GetActiveSeason picks a season id, stores it in
 * ActiveSeason, raises OnActiveSeasonDownloaded and then calls GetTables, whose async response
 * lands in LoadTables. Configuration.useNewApi picks the query string and is read again in
 * LoadTables to pick the parser, so changing it between request and response pairs a reply with
 * the other format's parser. Each parser builds a fresh list, publishes it through Rounds in
 * reverse document order, gives rankings zone numbers and raises OnTablesDownloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.IO;

namespace MyFootballData
{
    public class TablesLoader
    {
        /// <summary>
        /// Raised after a tables load succeeds and also after it fails; a failure leaves Rounds as
        /// it was, so the event alone does not tell subscribers which one happened.
        /// </summary>
        public event EventHandler OnTablesDownloaded;

        /// <summary>
        /// Replaced as a whole by each successful parse, and null until the first one.
        /// </summary>
        public List<Round> Rounds { get; set; }

        /// <summary>
        /// Set only when the season reply parses, and left unchanged on error.
        /// </summary>
        public string ActiveSeason { get; set; }

        public event EventHandler OnActiveSeasonDownloaded;

        public void GetActiveSeason(League comp)
        {
            WebClient webClient = null;
			if (Configuration.useNewApi)
			{
				webClient = Configuration.GetWebClient (Configuration.methodGetSeasons, "comp_id="+comp.LeagueId);
		    } else {
				webClient = Configuration.GetWebClient (Configuration.methodGetSeasons, "id="+comp.LeagueId+"&type=competition&active=yes");
            }
			string seasonid = string.Empty;


			// The handler raises OnActiveSeasonDownloaded on every path, but only the success path
			// goes on to GetTables, after ActiveSeason is set, so subscribers see the new season
			// before the tables request is made.
			webClient.DownloadStringCompleted += (sender, e) => {
				if(e.Error != null) {
					if(OnActiveSeasonDownloaded != null)
					{
						OnActiveSeasonDownloaded(this,new EventArgs());
					}
					return;
				}

				try {
					var root = XElement.Parse(e.Result);

					// Select is lazy, so a season element without season_id throws inside
					// FirstOrDefault below and ends up in the catch.
					var allSeasons = root.Descendants("season").Select(l => new { SeasonId = l.Attribute("season_id").Value }); 

					// Only the first season element in document order is taken.
					seasonid = allSeasons.FirstOrDefault().SeasonId;
				} catch (Exception) {
					// A reply with no season element, or one that cannot be read, is handled like a
					// download error.
					if(OnActiveSeasonDownloaded != null)
					{
						OnActiveSeasonDownloaded(this,new EventArgs());
					}
					return;
				}
                ActiveSeason = seasonid;
				if(OnActiveSeasonDownloaded != null)
				{
					OnActiveSeasonDownloaded(this,new EventArgs());
				}
				GetTables(seasonid);

            };
        }

		public void GetTables (string SeasonId)
		{

			HttpWebRequest webrequest;
			if (Configuration.useNewApi) {
				webrequest = Configuration.GetWebRequest (Configuration.methodGetTables, "id=" + SeasonId + "&type=season");
			} else {
				webrequest = Configuration.GetWebRequest (Configuration.methodGetTables, "id=" + SeasonId + "&type=season&tabletype=total");
			}
					
			// The request travels as the async state, so LoadTables can end the same request
			// object.
			webrequest.BeginGetResponse (new AsyncCallback (LoadTables), webrequest);
		}

		/// <summary>
		/// Runs on the thread-pool thread of the response callback, so OnTablesDownloaded is raised
		/// off the UI thread. On any exception, a failed request or a missing attribute during
		/// parsing, OnTablesDownloaded is raised with Rounds unchanged.
		/// </summary>
		private void LoadTables (IAsyncResult result)
		{
			try {
				var webrequest = (HttpWebRequest)result.AsyncState;
				using (var response = webrequest.EndGetResponse (result)) {
					if (response != null) {
						if (Configuration.useNewApi) {
							ParseTablesXMLNew (response.GetResponseStream ());
						} else {
							ParseTablesXML (response.GetResponseStream ());
						}
					}
				}
			} catch (Exception) {
				if (OnTablesDownloaded != null) {
					OnTablesDownloaded (this, new EventArgs ());
				}
			}
		}

		public void ParseTablesXMLNew (Stream tablesXML)
		{
			var rounds = new List<Round> ();
			var root = XElement.Load (tablesXML);
			var xmlRounds = root.Descendants("rounds");
			foreach (var xmlRound in xmlRounds) {
				// Rounds with no child elements and rounds of type cup are skipped; a round with
				// children but no type attribute throws here.
				if (!xmlRound.HasElements)
					continue;
				if (xmlRound.Attribute ("type").Value == "cup") { 
					continue;
				}
				var round = new Round ();
				round.Name = xmlRound.Attribute ("name").Value;
				round.Id = xmlRound.Attribute ("round_id").Value;
				round.Groups = new List<Group>();
				round.Rankings = new List<Ranking> ();
				rounds.Add (round);

				var xmlGroups = xmlRound.Descendants ("group");

				// When groups exist, the round's own Rankings stays empty, so the zone pass below
				// never reaches group rankings.
				if ( xmlGroups.Count() > 0)
				{
					var groupsList = xmlGroups.ToList();
					foreach (var xmlGroup in groupsList)
					{
						var group = new Group();
						group.Id = xmlGroup.Attribute("group_id").Value;
						group.Name = xmlGroup.Attribute("name").Value;
						group.Rankings = new List<Ranking>();
						round.Groups.Add(group);
						if (xmlGroup.HasElements)
						{


							// Group rankings keep document order and are not sorted by position; a
							// group with child elements but no total child throws here.
							var rankings = xmlGroup.Element ("total").Descendants ("table").Select (g => new Ranking {
								ClubName = g.Attribute ("current_team_name").Value,
								TeamId = g.Attribute ("team_id").Value,
								MatchesTotal = g.Attribute ("matches_total").Value,
								MatchesWon = g.Attribute ("matches_won").Value,
								MatchesDraw = g.Attribute ("matches_draw").Value,
								MatchesLost = g.Attribute ("matches_lost").Value,
								Points = g.Attribute ("points").Value,
								GoalsFor = g.Attribute ("score_for").Value,
								GoalsAgainst = g.Attribute ("score_against").Value,
								ZoneStart = g.Attribute("zone") != null?g.Attribute ("zone").Value:"",
								Rank = g.Attribute ("position").Value
							});
							group.Rankings = rankings.ToList ();
						}
					}

				} else if (xmlRound.HasElements) {
					var rankings = xmlRound.Element ("total").Descendants ("table").Select (g => new Ranking {
						ClubName = g.Attribute ("current_team_name").Value,
						TeamId = g.Attribute ("team_id").Value,
						MatchesTotal = g.Attribute ("matches_total").Value,
						MatchesWon = g.Attribute ("matches_won").Value,
						MatchesDraw = g.Attribute ("matches_draw").Value,
						MatchesLost = g.Attribute ("matches_lost").Value,
						Points = g.Attribute ("points").Value,
						GoalsFor = g.Attribute ("score_for").Value,
						GoalsAgainst = g.Attribute ("score_against").Value,
						ZoneStart = g.Attribute("zone") != null?g.Attribute ("zone").Value:"",
						Rank = g.Attribute ("position").Value
					});
					// Sorting is numeric, so positions 10, 2, 1 come out as 1, 2, 10 rather than
					// the string order 1, 10, 2; a non-numeric position throws FormatException.
					round.Rankings = rankings.OrderBy (r => Convert.ToInt32 (r.Rank)).ToList ();
				}



			}
			Rounds = rounds; 
			// Rounds is the same list as rounds, reversed in place, so the last round in the reply
			// comes first.
			Rounds.Reverse ();
			foreach (var round in Rounds) {
				foreach (var ranking in round.Rankings) {
					// Rankings without a zone keep the RankId they were created with.
					if (!string.IsNullOrEmpty (ranking.ZoneStart)) {
						ranking.RankId = GetNumberForTableZoneNew (ranking.ZoneStart);
					}
				}
			}

			// An exception thrown by a subscriber here reaches the catch in LoadTables, which
			// raises the event again.
			if (OnTablesDownloaded != null) {
				OnTablesDownloaded (this, new EventArgs ());
			}
		}

		public void ParseTablesXML(Stream tablesXML)
		{
			var rounds = new List<Round>();
				var root = XElement.Load(tablesXML);
			// Every round element is kept, empty or not, and there is no cup filter in this
			// format.
			var xmlRounds = root.Descendants("round");
			foreach (var xmlRound in xmlRounds) {
					var round = new Round();
				round.Name = xmlRound.Attribute ("name").Value;
				round.Id = xmlRound.Attribute ("round_id").Value;
				round.Groups = new List<Group>();
				round.Rankings = new List<Ranking> ();
				rounds.Add (round);

				var xmlGroups = xmlRound.Descendants ("group");

				if (xmlGroups.Count() > 0)
				{
					foreach (var xmlGroup in xmlGroups)
					{
						var group = new Group();
						group.Id = xmlGroup.Attribute("group_id").Value;
						// Groups in this format take their name from the title attribute.
						group.Name = xmlGroup.Attribute("title").Value;
						group.Rankings = new List<Ranking>();
						round.Groups.Add(group);
						var rankings = xmlGroup.Descendants ("ranking").Select (g => new Ranking {
							ClubName = g.Attribute ("club_name").Value,
							TeamId = g.Attribute ("team_id").Value,
							MatchesTotal = g.Attribute ("matches_total").Value,
							MatchesWon = g.Attribute ("matches_won").Value,
							MatchesDraw = g.Attribute ("matches_draw").Value,
							MatchesLost = g.Attribute ("matches_lost").Value,
							Points = g.Attribute ("points").Value,
							GoalsFor = g.Attribute ("goals_pro").Value,
							GoalsAgainst = g.Attribute ("goals_against").Value,
							ZoneStart = g.Attribute("zone_start") != null?g.Attribute ("zone_start").Value:"",
							ZoneEnd = g.Attribute("zone_end") != null?g.Attribute ("zone_end").Value:"",
							Rank = g.Attribute ("rank").Value
						});
						group.Rankings = rankings.ToList ();
					}

				} else {
					var rankings = xmlRound.Descendants ("ranking").Select (g => new Ranking {
						ClubName = g.Attribute ("club_name").Value,
						TeamId = g.Attribute ("team_id").Value,
						MatchesTotal = g.Attribute ("matches_total").Value,
						MatchesWon = g.Attribute ("matches_won").Value,
						MatchesDraw = g.Attribute ("matches_draw").Value,
						MatchesLost = g.Attribute ("matches_lost").Value,
						Points = g.Attribute ("points").Value,
						GoalsFor = g.Attribute ("goals_pro").Value,
						GoalsAgainst = g.Attribute ("goals_against").Value,
						ZoneStart = g.Attribute("zone_start") != null?g.Attribute ("zone_start").Value:"",
						ZoneEnd = g.Attribute("zone_end") != null?g.Attribute ("zone_end").Value:"",
						Rank = g.Attribute ("rank").Value
					});
					round.Rankings = rankings.OrderBy (r => Convert.ToInt32 (r.Rank)).ToList ();
				}

					
				
			}
				Rounds = rounds; 
				Rounds.Reverse();
			foreach (var round in Rounds) {
				// Zones are ranges: a zone_start row opens a zone that rows without zones inherit
				// until a zone_end row, which also gets it. For rows with zones CL start, none, CL
				// end, none, releg start the RankIds are 2, 2, 2, unchanged, 6; rows above the
				// first zone get 7 because lastZone starts empty.
				var iszoneend = false;
				var lastZone = "";
				foreach (var ranking in round.Rankings) {
					if (!string.IsNullOrEmpty (ranking.ZoneStart)) {
						iszoneend = false;
						lastZone = ranking.ZoneStart;
						ranking.RankId = GetNumberForTableZone(lastZone);
					}
					if (!string.IsNullOrEmpty (ranking.ZoneEnd)) {
						lastZone = ranking.ZoneEnd;
						iszoneend = true;
						ranking.RankId = GetNumberForTableZone(lastZone);
					}
					if (!iszoneend) {
						ranking.RankId = GetNumberForTableZone(lastZone);
					}
				}
			}
							

				if(OnTablesDownloaded != null)
				{
					OnTablesDownloaded(this,new EventArgs());
				}
		}
			
		/// <summary>
		/// Comparison is exact and case-sensitive, and any other label, including an empty one,
		/// gives 7.
		/// </summary>
		public string GetNumberForTableZoneNew(string zone)
		{
			if (zone.Equals("Next Round") || zone.Equals("Promotion") || zone.Equals("UEFA Championsleague"))
			{
				return "2";
			}else if (zone.Equals("UEFA Championsleague Qualification") || zone.Equals("Promotion Playoff")|| zone.Equals("Playoff")){
				return "1";
			}else if (zone.Equals("UEFA Europa League") || zone.Equals("UEFA Europa League Qualification") || zone.Equals("Promotion Round")){
				return "4";
			}else if (zone.Equals("Relegation Playoff") || zone.Equals("Relegation Round")){
				return "5";
			}else if (zone.Equals("Relegation") || zone.Equals("UEFA Europa League Qualification")){
				return "6";
			} 
			return "7";
		}
		/// <summary>
		/// EuroL and EuroP both give 4, and an unknown or empty name gives 7, which is what rows
		/// above the first zone receive.
		/// </summary>
		public string GetNumberForTableZone(string zone)
		{
			if (zone.Equals("CL") || zone.Equals("promo"))
			{
				return "2";
			}else if (zone.Equals("CL qf") || zone.Equals("p plf")){
				return "1";
			}else if (zone.Equals("EuroL")){
				return "4";
			}else if (zone.Equals("EuroP")){
				return "4";
			}else if (zone.Equals("r plf")){
				return "5";
			}else if (zone.Equals("releg")){
				return "6";
			}
			return "7";
		}
    }
}
