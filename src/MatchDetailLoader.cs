/*
 * Downloads one match's detail, head-to-head record, statistics and player positions from a web
 * API and parses the XML replies into the public list properties. Listeners learn of each data
 * kind through its own event. GetMatchDetail and GetFormations start asynchronous requests, and
 * each callback ends its response and passes the stream to a Parse method. A Parse method replaces
 * its list and then raises that list's event, after a failure caught here as well as after
 * success, so a subscriber must read the property to see what arrived. Configuration.useNewApi
 * picks both the endpoints and the parsers, and callbacks may run on a thread other than the
 * caller's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Globalization;

namespace MyFootballData
{
	/// <summary>
	/// Holds only the latest results: each Get or Parse call overwrites the shared properties, so
	/// requests for two matches made back to back fill the same lists.
	/// </summary>
	public class MatchDetailLoader	
	{
		public MatchDetailLoader ()
		{
		}
		
		#region MatchDetail
		/// <summary>
		/// Each event carries empty EventArgs; the data is read from the property that belongs to
		/// it.
		/// </summary>
		public event EventHandler OnMatchDetailDownloaded;
		public event EventHandler OnHead2HeadDownloaded;
		public event EventHandler OnMatchStatsDownloaded;
		public event EventHandler OnInjuriesDownloaded;
		public event EventHandler OnSuspensionsDownloaded;
		public event EventHandler OnFormationDownloaded;
		

		
		private string matchId;
		public string MatchId
		{
			get { return this.matchId; }
			set { this.matchId = value; }
	    }
		
		/// <summary>
		/// Filled by ParseHead2Head or ParseHead2HeadNew; the new-API parser keeps only matches not
		/// in Fixture, Playing or Break status and orders them by MatchDateTime.
		/// </summary>
		private List<Match> head2HeadMatches;
		public List<Match> Head2HeadMatches
		{
			get { return this.head2HeadMatches; }
			set { this.head2HeadMatches = value; }
		}
		
		/// <summary>
		/// With the new API, the team_1_home rows come before the team_2_home rows; with the old
		/// API there is one row per data element, in reply order.
		/// </summary>
		private List<Head2HeadData> head2HeadData;
		public List<Head2HeadData> Head2HeadData
		{
			get { return this.head2HeadData; }
			set { this.head2HeadData = value; }
		}
		
		/// <summary>
		/// Set by ParseMatchStats, or by ParseMatchDetail when a parsed match carries its own stats
		/// list.
		/// </summary>
		private List<MatchStat> matchStats;
		public List<MatchStat> MatchStats
		{
			get { return this.matchStats; }
			set { this.matchStats = value; }
		}
		
		private List<Match> matchDetail;
		public List<Match> MatchDetail
		{
			get { return this.matchDetail; }
			set { this.matchDetail = value; }
		}
		
		/// <summary>
		/// Players whose team id equals the match's TeamAId; FormationB works the same way with
		/// TeamBId.
		/// </summary>
		private List<Formation> formationA;
		public List<Formation> FormationA
		{
			get { return this.formationA; }
			set { this.formationA = value; }
		}
		
		private List<Formation> formationB;
		public List<Formation> FormationB
		{
			get { return this.formationB; }
			set { this.formationB = value; }
		}
		
		private List<Injury> injuries;
		public List<Injury> Injuries
		{
			get { return this.injuries; }
			set { this.injuries = value; }
		}
		
		private List<Suspension> suspensions ;
		public List<Suspension> Suspensions
		{
			get { return this.suspensions ; }
			set { this.suspensions  = value; }
		}
		
		/// <summary>
		/// Set by GetFormations to the match it was last called for.
		/// </summary>
		public Match Match;
		
		/// <summary>
		/// Fires independent requests whose replies can come back in any order. Under the new API
		/// there are two requests, and stats reach MatchStats from the detail reply through
		/// ParseMatchDetail. Under the old API there are three, and head to head is looked up by
		/// the two team ids instead of the match id.
		/// </summary>
		public void GetMatchDetail(Match match)
		{
			HttpWebRequest webRequest = null;   
			
			if(Configuration.useNewApi)
			{
				webRequest = Configuration.GetWebRequest(Configuration.methodGetMatches
				                                     , "id="+ match.MatchId +"&type=match&detailed=yes");
				webRequest.BeginGetResponse(new AsyncCallback(LoadMatchDetail), webRequest);
				
				webRequest = Configuration.GetWebRequest(Configuration.methodGetHead2HeadNew
				                                     , "id="+ match.MatchId +"&type=match");
				webRequest.BeginGetResponse(new AsyncCallback(LoadHead2Head), webRequest);
			}
			else
			{
				// A match whose Status is "Playing" goes to the live endpoint, which also asks for
				// minutes.
				if(match.Status == "Playing")
				{
					webRequest = Configuration.GetWebRequest(Configuration.methodGetMatchesLive
				                                     , "id="+ match.MatchId +"&type=match&detailed=yes&minutes=yes");
				}
				else
				{
					webRequest = Configuration.GetWebRequest(Configuration.methodGetMatches
				                                     , "id="+ match.MatchId +"&type=match&detailed=yes");
				}
				
				webRequest.BeginGetResponse(new AsyncCallback(LoadMatchDetail), webRequest);
				
				webRequest = Configuration.GetWebRequest(Configuration.methodGetHead2Head
				                                     , "team_1_id="+ match.TeamAId +"&team_2_id="+ match.TeamBId);
				webRequest.BeginGetResponse(new AsyncCallback(LoadHead2Head), webRequest);
				
				webRequest = Configuration.GetWebRequest (Configuration.methodGetMatchStats
				                                     , "id=" + match.MatchId);
				webRequest.BeginGetResponse (new AsyncCallback (LoadMatchStats), webRequest);
			}
		}

		
		/// <summary>
		/// Any exception while ending the request or parsing the reply is caught here and reported
		/// only by raising OnMatchDetailDownloaded.
		/// </summary>
		private void LoadMatchDetail(IAsyncResult result) 
		{
			try 
			{
				HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
				using (WebResponse response = webRequest.EndGetResponse(result))
				{
					if (response != null)
					{		
						
						if(Configuration.useNewApi)
						{
							ParseMatchDetail(response.GetResponseStream());
						}
						else
						{
							ParseMatchDetail(response.GetResponseStream());
						}
					}
				} 
			}
			catch (Exception ex) 
			{
				if (this.OnMatchDetailDownloaded != null) { this.OnMatchDetailDownloaded(this, new EventArgs()); }
			}
		}
		
		/// <summary>
		/// Configuration.useNewApi must hold the same value it had when GetMatchDetail ran, because
		/// the two APIs return differently shaped XML and each has its own parser.
		/// </summary>
		private void LoadHead2Head(IAsyncResult result) 
		{
			try 
			{
				HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
				using (WebResponse response = webRequest.EndGetResponse(result))
				{
					if (response != null)
					{			
						if(Configuration.useNewApi)
						{
							ParseHead2HeadNew(response.GetResponseStream());
						}
						else
						{						
							ParseHead2Head(response.GetResponseStream());
						}
					}
				} 
			}
			catch (Exception ex) 
			{
				if (this.OnHead2HeadDownloaded != null) { this.OnHead2HeadDownloaded(this, new EventArgs()); }
			}
		}
		
		/// <summary>
		/// Only GetMatchDetail's old-API branch starts this request; a failure raises
		/// OnMatchStatsDownloaded and leaves MatchStats as it was.
		/// </summary>
		private void LoadMatchStats(IAsyncResult result) 
		{    			
			try 
			{
				HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
				using (WebResponse response = webRequest.EndGetResponse(result))
				{
					if (response != null)
					{		
						ParseMatchStats(response.GetResponseStream());						
					}
				} 
			}
			catch (Exception ex) 
			{
				if (this.OnMatchStatsDownloaded != null) { this.OnMatchStatsDownloaded(this, new EventArgs()); }
			}
		}
		
		/// <summary>
		/// The replies are parsed by the Parse methods below, which raise OnInjuriesDownloaded and
		/// OnSuspensionsDownloaded. A failed request raises the event with the list unchanged.
		/// </summary>
		public void GetInjuries (Match match)
		{
			WebClient webClient = Configuration.GetWebClient(Configuration.methodGetInjuries, "id="+ match.MatchId +"&type=match");
			webClient.DownloadStringCompleted += (sender, e) => {
				if (e.Error == null) { ParseMatchInjuries(e.Result); }
				else if (this.OnInjuriesDownloaded != null) { this.OnInjuriesDownloaded(this, new EventArgs()); }
			};
		}
		
		public void GetSuspensions (Match match)
		{
			WebClient webClient = Configuration.GetWebClient(Configuration.methodGetSuspensions, "id="+ match.MatchId +"&type=match");
			webClient.DownloadStringCompleted += (sender, e) => {
				if (e.Error == null) { ParseMatchSuspensions(e.Result); }
				else if (this.OnSuspensionsDownloaded != null) { this.OnSuspensionsDownloaded(this, new EventArgs()); }
			};
		}
		
		#endregion
				
		public void GetFormations(Match match)
		{					
			// The formation callback is handed this call's match, so the reply is split by its own
			// match's team ids even when another GetFormations call was made since.
			this.Match = match;
			
			HttpWebRequest webRequest = Configuration.GetWebRequest(Configuration.methodGetFormation
			                                     , "id="+ match.MatchId +"&type=match");
			webRequest.BeginGetResponse(result => LoadFormation(result, match), webRequest);
		}
		
		/// <summary>
		/// The match comes from the GetFormations call that started this request, not from the
		/// Match field.
		/// </summary>
		private void LoadFormation(IAsyncResult result, Match match) 
		{
			try 
			{
				HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
				using (WebResponse response = webRequest.EndGetResponse(result))
				{
					if (response != null)
					{		
						ParseMatchFormation(response.GetResponseStream(), match);						
					}
				} 
			}
			catch(Exception ex)
			{
				if (this.OnFormationDownloaded != null) { this.OnFormationDownloaded(this, new EventArgs()); }
			}
		}
		

		#region ParseData
		/// <summary>
		/// Injuries is emptied first, so a malformed reply, or a row missing people_id, matchname
		/// or team_id, leaves it empty rather than holding the last match's list. The event fires
		/// after success and after failure.
		/// </summary>
		public void ParseMatchInjuries(string data)
		{     
			this.Injuries = new List<Injury>();
			try
			{
				this.Injuries = XElement.Parse(data).Descendants("injury").Select(l => new Injury {
					PersonId = l.Attribute("people_id").Value, Name = l.Attribute("matchname").Value, TeamId = l.Attribute("team_id").Value }).ToList();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
			}
			if (this.OnInjuriesDownloaded != null) { this.OnInjuriesDownloaded(this, new EventArgs()); }
		}

		/// <summary>
		/// Works like ParseMatchInjuries, with suspension elements and Suspensions.
		/// </summary>
		public void ParseMatchSuspensions(string data)
		{     
			this.Suspensions = new List<Suspension>();
			try
			{
				this.Suspensions = XElement.Parse(data).Descendants("suspension").Select(l => new Suspension {
					PersonId = l.Attribute("people_id").Value, Name = l.Attribute("matchname").Value, TeamId = l.Attribute("team_id").Value }).ToList();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
			}
			if (this.OnSuspensionsDownloaded != null) { this.OnSuspensionsDownloaded(this, new EventArgs()); }
		}
		
		/// <summary>
		/// Both lists are emptied before parsing. The rows query runs lazily inside the foreach, so
		/// an event element missing person, person_id or pitch_position throws partway through. The
		/// lists then keep the players added before that row, and the event still fires once.
		/// </summary>
		public void ParseMatchFormation(System.IO.Stream data, Match match)
		{
			this.FormationA = new List<Formation>();
			this.FormationB = new List<Formation>();

			try
			{
				XElement root = XElement.Load(data);

				IEnumerable<Formation> rows = from l in root.Descendants("event")
					select new Formation()
					{
						Person = 	l.Attribute("person").Value,
						PersonId = l.Attribute("person_id").Value,
						TeamId = 	l.Attribute("team_id") != null ? l.Attribute("team_id").Value : "",
						PosX = 		l.Element("pitch_position").Attribute("position_x").Value,
						PosY = 		l.Element("pitch_position").Attribute("position_y").Value
					};

				// A row is added to each list whose team id it matches, so if TeamAId equals
				// TeamBId every player of that team appears in both lists.
				foreach(Formation f in rows) {
					if (f.TeamId.Equals(match.TeamAId)) {
						this.FormationA.Add(f);
					}
					if (f.TeamId.Equals(match.TeamBId)) {
						this.FormationB.Add(f);
					}
				}
				
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error formation: " +  ex.Message);
				if (this.OnFormationDownloaded != null) { this.OnFormationDownloaded(this, new EventArgs()); }
				return;
			}
			
			if (this.OnFormationDownloaded != null) { this.OnFormationDownloaded(this, new EventArgs()); }
		}

		/// <summary>
		/// Always uses ParseMatchesXML whatever Configuration.useNewApi says, and does none of the
		/// stats handling done by the Stream overload.
		/// </summary>
		public void ParseMatchDetail(string matchXML)
		{
			MatchesLoader ml = new MatchesLoader();
			this.MatchDetail = ml.ParseMatchesXML(matchXML);
			if (this.OnMatchDetailDownloaded != null) { this.OnMatchDetailDownloaded(this, new EventArgs()); }
		}
		
		/// <summary>
		/// Parses with the parser that matches Configuration.useNewApi, copies any stats a parsed
		/// match carries into MatchStats, and then raises OnMatchDetailDownloaded.
		/// </summary>
		public void ParseMatchDetail(System.IO.Stream matchXML)
		{
			MatchesLoader ml = new MatchesLoader();
			
			if(Configuration.useNewApi)
			{
				this.MatchDetail = ml.ParseMatchesDetailXMLNew(matchXML);
			}
			else
			{
				this.MatchDetail = ml.ParseMatchesXML(matchXML);
			}
			
			if(MatchDetail != null && MatchDetail.Count>0)
			{
				//Get match stats if available
				foreach(Match m in this.MatchDetail)
				{
					if(m.MatchStats != null && m.MatchStats.Count > 0)
					{
						foreach(MatchStat stat in m.MatchStats)
						{
							// Renames the type in place, so the stat objects inside the match
							// change as well as those reached through MatchStats.
							if(stat.Type.Equals("shots_on_target"))
							{
								stat.Type = "shots_target";
							}
							
							if(stat.Type.Equals("shots_off_target"))
							{
								stat.Type = "shots_wide";
							}
						}
						// When several parsed matches carry stats, MatchStats ends up with the
						// last one's list, and OnMatchStatsDownloaded fires once for each such
						// match.
						this.MatchStats = m.MatchStats;
						if (this.OnMatchStatsDownloaded != null) { this.OnMatchStatsDownloaded(this, new EventArgs()); }
						
					}
				}
			}
			
			// Fires even when the parser returned null or an empty list, so handlers must check
			// MatchDetail.
			if (this.OnMatchDetailDownloaded != null) { this.OnMatchDetailDownloaded(this, new EventArgs()); }
		}
		
		/// <summary>
		/// Reads the new-API reply: the team_1_home and team_2_home summaries, then every past
		/// match. On success it filters, sorts and publishes both; on failure Head2HeadMatches
		/// becomes empty and Head2HeadData is left as it was.
		/// </summary>
		public void ParseHead2HeadNew(System.IO.Stream head2headXML)
		{
			List<Match> head2HeadMatches = new List<Match>();
			List<Head2HeadData> tmpHead2HeadData = new List<Head2HeadData>();
			
			try
			{
				XElement root = XElement.Load(head2headXML);

				IEnumerable<Head2HeadData> rows = from l in root.Descendants("team_1_home")
					select new Head2HeadData()
					{
						Matches = 		l.Attribute("matches").Value,
						Wins = 			l.Attribute("wins").Value,
						Draws = 		l.Attribute("draws").Value,
						Losses = 		l.Attribute("losses").Value,
						GoalsFor = 		l.Attribute("goals_for").Value,
						GoalsAgainst = 	l.Attribute("goals_against").Value
					};
				tmpHead2HeadData.AddRange(rows.ToList());
				
				rows = from l in root.Descendants("team_2_home")
					select new Head2HeadData()
					{
						Matches = 		l.Attribute("matches").Value,
						Wins = 			l.Attribute("wins").Value,
						Draws = 		l.Attribute("draws").Value,
						Losses = 		l.Attribute("losses").Value,
						GoalsFor = 		l.Attribute("goals_for").Value,
						GoalsAgainst = 	l.Attribute("goals_against").Value
					};
				tmpHead2HeadData.AddRange(rows.ToList());
				
				IEnumerable<Match> matchRows = from match in root.Descendants("match")
					select new Match()
					{
						TeamA = 			match.Attribute("team_a_name").Value,
						TeamB = 			match.Attribute("team_b_name").Value,
						MatchId = 			match.Attribute("match_id").Value,
						TeamAScore = 		match.Attribute("score_a").Value,
						TeamBScore = 		match.Attribute("score_b").Value,
						TeamAPSScore = 		match.Attribute("score_pen_a").Value,
						TeamBPSScore = 		match.Attribute("score_pen_b").Value,
						TeamAId = 			match.Attribute("team_a_id").Value,
						TeamBId = 			match.Attribute("team_b_id").Value,
						Status = 			match.Attribute("status").Value,
						Minute = 			match.Attribute("game_minute") != null ? match.Attribute("game_minute").Value : "",
						MatchDate = 		match.Attribute("date_utc").Value,
						MatchTime =  		match.Attribute("time_utc").Value,
					};

				head2HeadMatches = matchRows.ToList();
				
				foreach(Match m in head2HeadMatches)
				{
					try
					{
						// Joins date_utc and time_utc with a space and parses the result as
						// yyyy-MM-dd HH:mm:ss in the invariant culture. ParseExact with no styles
						// gives an Unspecified kind, which ToLocalTime treats as UTC. A failure
						// here skips only this match's MatchDateTime and does not stop the rest of
						// the parse.
						m.MatchDateTime = DateTime.ParseExact(m.MatchDate + " " + m.MatchTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToLocalTime ();
					}
					catch(Exception ex)
					{
						
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error h2h: " +  ex.Message);
				
				this.Head2HeadMatches = new List<Match>();
				if (this.OnHead2HeadDownloaded != null) { this.OnHead2HeadDownloaded(this, new EventArgs()); }
				return;
			}
			
			// Each Status is compared, so every parsed match has a status value here; these three
			// calls remove upcoming, running and paused matches.
			head2HeadMatches.RemoveAll(m => m.Status.Equals("Fixture") );
			head2HeadMatches.RemoveAll(m => m.Status.Equals("Playing") );
			head2HeadMatches.RemoveAll(m => m.Status.Equals("Break") );
			
			// OrderBy is stable, so matches with equal MatchDateTime keep their reply order.
			head2HeadMatches = head2HeadMatches.OrderBy(m => m.MatchDateTime).ToList();
			
			this.Head2HeadMatches = head2HeadMatches.ToList();	
			this.Head2HeadData = tmpHead2HeadData;
		
			if (this.OnHead2HeadDownloaded != null) { this.OnHead2HeadDownloaded(this, new EventArgs()); }
		}
		
		/// <summary>
		/// Unlike ParseHead2HeadNew, keeps every match in reply order without filtering, sorting or
		/// setting MatchDateTime, and on failure leaves both properties unchanged.
		/// </summary>
		public void ParseHead2Head(System.IO.Stream head2headXML)
		{
			List<Match> head2HeadMatches = new List<Match>();
			List<Head2HeadData> tmpHead2HeadData = new List<Head2HeadData>();
			
			try
			{
				XElement root = XElement.Load(head2headXML);

				IEnumerable<Head2HeadData> rows = from l in root.Descendants("data")
					select new Head2HeadData()
					{
						Type = 	l.Attribute("type").Value,
						Matches = 	l.Attribute("matches").Value,
						TeamAPercent = 	l.Attribute("team_1_percent") != null ? l.Attribute("team_1_percent").Value : "",
						TeamBPercent = 	l.Attribute("team_2_percent") != null ? l.Attribute("team_2_percent").Value : "",
						DrawPercent = 	l.Attribute("draw_percent").Value
					};
				tmpHead2HeadData.AddRange(rows.ToList());

				IEnumerable<Match> matchRows = from match in root.Descendants("match")
					select new Match()
					{
						TeamA = 			match.Attribute("team_A").Value,
						MatchId = 			match.Attribute("match_id").Value,
						TeamAScore = 		match.Attribute("fs_A").Value,
						TeamBScore = 		match.Attribute("fs_B").Value,
						TeamAHTScore = 		match.Attribute("hts_A").Value,
						TeamBHTScore = 		match.Attribute("hts_B").Value,
						TeamAETScore = 		match.Attribute("ets_A").Value,
						TeamBETScore = 		match.Attribute("ets_B").Value,
						TeamAPSScore = 		match.Attribute("ps_A").Value,
						TeamBPSScore = 		match.Attribute("ps_B").Value,
						TeamAId = 			match.Attribute("team_A_id").Value,
						TeamBId = 			match.Attribute("team_B_id").Value,
						Status = 			match.Attribute("status").Value,
						MatchDate = 		match.Attribute("date").Value,
						MatchTime =  		match.Attribute("time").Value,
						TeamB = 			match.Attribute("team_B").Value
					};

				head2HeadMatches = matchRows.ToList();

			}
			catch (Exception ex)
			{
				Console.WriteLine("Error h2h: " +  ex.Message);
				if (this.OnHead2HeadDownloaded != null) { this.OnHead2HeadDownloaded(this, new EventArgs()); }
				return;
			}
			
			this.Head2HeadMatches = head2HeadMatches;	
			this.Head2HeadData = tmpHead2HeadData;

			if (this.OnHead2HeadDownloaded != null) { this.OnHead2HeadDownloaded(this, new EventArgs()); }
		}
		
		/// <summary>
		/// A data element missing type, value_team_A or value_team_B fails the whole reply, and
		/// MatchStats becomes an empty list. OnMatchStatsDownloaded fires after success and after
		/// failure.
		/// </summary>
		public void ParseMatchStats(System.IO.Stream matchStatsXML)
		{
			List<MatchStat> tmpMatchStatsData = new List<MatchStat>();

			try
			{
				XElement root = XElement.Load(matchStatsXML);

				IEnumerable<MatchStat> rows = from l in root.Descendants("data")
					select new MatchStat()
					{
						Type = 	l.Attribute("type").Value,
						TeamAValue = 	l.Attribute("value_team_A").Value,
						TeamBValue = 	l.Attribute("value_team_B").Value
					};
				tmpMatchStatsData = rows.ToList ();

				if(tmpMatchStatsData == null)
				{
					tmpMatchStatsData = new List<MatchStat>();
				}
			}
			catch (Exception ex)
			{
				this.MatchStats = tmpMatchStatsData;
				Console.WriteLine("Error: " +  ex.Message);
				if (this.OnMatchStatsDownloaded != null) { this.OnMatchStatsDownloaded(this, new EventArgs()); }
				return;
			}
			
			this.MatchStats = tmpMatchStatsData;	
			if (this.OnMatchStatsDownloaded != null) { this.OnMatchStatsDownloaded(this, new EventArgs()); }
		}
		#endregion
	}
}
