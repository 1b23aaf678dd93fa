/*
 * Fetches a team's details and its form statistics over HTTP without blocking, parses the XML
 * reply and publishes the result through the Team and TeamStats properties. GetTeam and
 * GetTeamStatistics start a request with BeginGetResponse. The callbacks LoadTeam and
 * LoadTeamStats end it and pass the response stream to ParseTeamXMLNew, ParseTeamXML or
 * ParseTeamStatsXML, which set the property and then raise OnTeamDownloaded or
 * OnTeamStatsDownloaded. Configuration.useNewApi is read when the request is built and again in
 * the callback to pick the parser, so it must not change while a request is in flight. The events
 * carry no data and fire on the callback's thread, which need not be the caller's.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Xamarin.Auth;
using System.Xml.XPath;
using System.Xml;



namespace MyFootballData
{
	public class TeamLoader
	{

		/// <summary>
		/// Set by the two team parsers after a parse that does not throw, and read by
		/// OnTeamDownloaded handlers through the Team property.
		/// </summary>
		private Team m_Team;
		private TeamStats m_TeamStats;

		public TeamLoader ()
		{
		}

		/// <summary>
		/// Raised on both success and failure with empty EventArgs, so a handler learns the outcome
		/// only by reading Team or TeamStats afterwards.
		/// </summary>
		public event EventHandler OnTeamDownloaded;
		public event EventHandler OnTeamStatsDownloaded;

		public Team Team{
			get{ return m_Team;}
			set{ m_Team = value;}
		}

		public TeamStats TeamStats{
			get{ return m_TeamStats;}
			set{ m_TeamStats = value;}
		}


		/// <summary>
		/// Returns at once, and the parsed team arrives later through OnTeamDownloaded. The two API
		/// shapes differ in method and query: the new one sends team and limit=20, and the old one
		/// sends id with type=team and detailed=yes.
		/// </summary>
		public void GetTeam(string teamid){
			HttpWebRequest serviceRequest = null;

			if (Configuration.useNewApi) {
				serviceRequest = Configuration.GetWebRequest (Configuration.methodGetTeam, "team=" + teamid + "&limit=20");
			
				// The request itself is the async state, so LoadTeam can recover it from
				// result.AsyncState and call EndGetResponse on it.
				serviceRequest.BeginGetResponse (new AsyncCallback (LoadTeam), serviceRequest);
			} else {
				serviceRequest = Configuration.GetWebRequest (Configuration.methodGetTeams, "id=" + teamid + "&type=team&detailed=yes");
			
				serviceRequest.BeginGetResponse (new AsyncCallback (LoadTeam), serviceRequest);
			}
		}
			



		/// <summary>
		/// Callback for GetTeam. A failed request or read raises OnTeamDownloaded with Team
		/// unchanged.
		/// </summary>
		private void LoadTeam(IAsyncResult result)
		{

			try{
			
			HttpWebRequest request = result.AsyncState as HttpWebRequest;


				// EndGetResponse throws WebException for failed connections and error status
				// codes, which the catch below turns into an event. The using block disposes the
				// response only after the parser has read the whole stream synchronously.
				using (WebResponse response = request.EndGetResponse (result)) {


					if (response != null) {
						
						// Must agree with the flag's value when GetTeam built the request, because
						// the two replies use different element and attribute names.
						if (Configuration.useNewApi) {
							ParseTeamXMLNew (response.GetResponseStream ());
						} else {
							ParseTeamXML (response.GetResponseStream ());
						}
					}
				}

			}catch(Exception ex){
				if (OnTeamDownloaded != null)
					OnTeamDownloaded(this, new EventArgs());
			}
		}



		/// <summary>
		/// There is a single request shape here, and useNewApi plays no part in statistics.
		/// </summary>
		public void GetTeamStatistics(string teamid){
			HttpWebRequest serviceRequest = Configuration.GetWebRequest(Configuration.methodGetTeamStatistics, "team_id=" + teamid);

			serviceRequest.BeginGetResponse(new AsyncCallback(LoadTeamStats), serviceRequest);
		}


		/// <summary>
		/// Callback for GetTeamStatistics. A failed request raises OnTeamStatsDownloaded with
		/// TeamStats unchanged.
		/// </summary>
		private void LoadTeamStats(IAsyncResult result)
		{

			try{

				HttpWebRequest request = result.AsyncState as HttpWebRequest;

				using (WebResponse response = request.EndGetResponse (result)) {

					if (response != null) {
						ParseTeamStatsXML (response.GetResponseStream ());
					}
				}

			}catch(Exception ex){
				if (OnTeamStatsDownloaded != null)
					OnTeamStatsDownloaded(this, new EventArgs());
			}
		}



		/// <summary>
		/// Builds a Team from every team element but keeps only the first. team_id,
		/// current_team_name and area_name are required: a missing one makes .Value throw
		/// NullReferenceException, which the catch turns into a failed load. team_extra is optional
		/// and yields "" for its fields when absent, but once it is present every attribute read
		/// from it is required too.
		/// </summary>
		public void ParseTeamXMLNew(Stream teamXML)
		{
			var teams = new List<Team>();

			try{

				var xdoc = XElement.Load(XmlReader.Create(teamXML, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

				// The query is deferred, so attribute errors surface only when ToList runs it
				// below, still inside this try.
				var query = from l in xdoc.Descendants("team")
					select new Team{
						TeamId       = l.Attribute("team_id").Value,
						ClubName     = l.Attribute("current_team_name").Value,
						Country      = l.Attribute("area_name").Value,
						Address      = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("adress").Value : ""),
						OfficialName = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("official_name").Value : ""),
						City         = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("adress_city").Value : ""),
						PostalCode   = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("adress_zip").Value : ""),
						Url          = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("website").Value : ""),
						Email        = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("email").Value : ""),
						ClubColors   = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("club_colors").Value : ""),
						VenueId      = (l.Element("team_extra") != null ? l.Element("team_extra").Attribute("primary_venue_id").Value : ""),
						LastMatches  = (from last in l.Descendants("last_matches").Descendants("match")
								     select new Match{
								// Descendants collects match elements at any depth under
								// last_matches. All match attributes except game_minute are
								// required, and a missing game_minute gives Minute "".
								TeamA          = last.Attribute("team_a_name").Value,
								TeamB          = last.Attribute("team_b_name").Value,
								MatchId        = last.Attribute("match_id").Value,
								TeamAScore     = last.Attribute("score_a").Value,
								TeamBScore     = last.Attribute("score_b").Value,
								TeamAPSScore   = last.Attribute("score_pen_a").Value,
								TeamBPSScore   = last.Attribute("score_pen_b").Value,
								TeamAId        = last.Attribute("team_a_id").Value,
								TeamBId        = last.Attribute("team_b_id").Value,
								Status         = last.Attribute("status").Value,
								Minute          = (last.Attribute("game_minute") != null ? last.Attribute("game_minute").Value : ""),
								MatchDate      = last.Attribute("date_utc").Value,
								MatchTime      = last.Attribute("time_utc").Value}).ToList(),
						NextMatches = (from next in l.Descendants("next_matches").Descendants("match")
								     select new Match{
								TeamA          = next.Attribute("team_a_name").Value,
								TeamB          = next.Attribute("team_b_name").Value,
								MatchId        = next.Attribute("match_id").Value,
								TeamAScore     = next.Attribute("score_a").Value,
								TeamBScore     = next.Attribute("score_b").Value,
								TeamAPSScore   = next.Attribute("score_pen_a").Value,
								TeamBPSScore   = next.Attribute("score_pen_b").Value,
								TeamAId        = next.Attribute("team_a_id").Value,
								TeamBId        = next.Attribute("team_b_id").Value,
								Status         = next.Attribute("status").Value,
								Minute          = (next.Attribute("game_minute") != null ? next.Attribute("game_minute").Value : ""),
								MatchDate      = next.Attribute("date_utc").Value,
								MatchTime      = next.Attribute("time_utc").Value}).ToList()
					};

				// Running the query here also builds the LastMatches and NextMatches lists of each
				// team.
				teams = query.ToList();

				foreach( Team team in teams ){


					foreach(Match m in team.LastMatches){

						// The reply has no extra-time scores, so both are set to "" rather than
						// left unset.
						m.TeamAETScore = "";
						m.TeamBETScore = "";

						try{
							// The two UTC parts are joined with a space and must match yyyy-MM-dd
							// HH:mm:ss exactly. ParseExact yields an Unspecified kind, which
							// ToLocalTime treats as UTC before converting to the local time zone.
							// A mismatch is swallowed, leaving MatchDateTime unset while the match
							// stays in the list.
							m.MatchDateTime = DateTime.ParseExact(m.MatchDate + " " + m.MatchTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToLocalTime();
						}catch(Exception e){}

					}

					foreach(Match m in team.NextMatches){

						m.TeamAETScore = "";
						m.TeamBETScore = "";

						try{
							m.MatchDateTime = DateTime.ParseExact(m.MatchDate + " " + m.MatchTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToLocalTime();
						}catch(Exception e){}

					}

				}


			}catch(Exception ex){

				// The message goes only to the console, and handlers receive no error details.
				Console.WriteLine("Error: " + ex.Message);
				
				if (OnTeamDownloaded != null)
					OnTeamDownloaded(this, new EventArgs());
				// Returning here skips the success path below, so the event fires once per call.
				return;
			}

			// Null when the reply had no team element; a parse error above leaves Team unchanged.
			Team = teams.FirstOrDefault();


			if (OnTeamDownloaded != null)
				OnTeamDownloaded(this, new EventArgs());

		}



		/// <summary>
		/// Parses the older reply shape, where every attribute read is required, so one missing
		/// attribute fails the whole load. No matches are read, and LastMatches and NextMatches are
		/// not assigned here.
		/// </summary>
		public void ParseTeamXML(Stream teamXML)
		{
			var teams = new List<Team>();


			try{
				
				var xdoc = XElement.Load(XmlReader.Create(teamXML, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

				var query = from l in xdoc.Descendants("team")
					select new Team{
						TeamId       = l.Attribute("team_id").Value,
						ClubName     = l.Attribute("club_name").Value,
						OfficialName = l.Attribute("official_name").Value,
						City         = l.Attribute("city").Value,
						Country      = l.Attribute("country").Value,
						Address      = l.Attribute("address").Value,
						PostalCode   = l.Attribute("address_zip").Value,
						Url          = l.Attribute("url").Value,
						Email        = l.Attribute("email").Value,
						ClubColors   = l.Attribute("club_colors").Value };

				// ToList runs the deferred query inside the try, so attribute errors are caught.
				teams = query.ToList();

			}catch(Exception ex){

				Console.WriteLine("Error: " + ex.Message);

				if (OnTeamDownloaded != null)
					OnTeamDownloaded(this, new EventArgs());
				return;
			}

			// Null when the reply had no team element; a parse error above leaves Team unchanged.
			Team = teams.FirstOrDefault();


			if (OnTeamDownloaded != null)
				OnTeamDownloaded(this, new EventArgs());

		}



		/// <summary>
		/// Parses form statistics. TeamStats becomes null when there is no team element, and is left
		/// unchanged when parsing fails.
		/// </summary>
		public void ParseTeamStatsXML(Stream teamStatsXML){
			TeamStats stats = null;


			try{

				var xdoc = XElement.Load(XmlReader.Create(teamStatsXML, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
				// Unlike the team parsers, every attribute read here is guarded, so a missing one
				// gives "" instead of failing the load.
				var teamStats = from l in xdoc.Descendants("team")
								select new TeamStats{
					// Only the first data element under a team is read. If a team has no data
					// element, its form fields are "".
					FormType            		= (l.Descendants("data").FirstOrDefault()?.Attribute("type") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("type").Value : ""),
					FormTotalMatches    		= (l.Descendants("data").FirstOrDefault()?.Attribute("matches") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("matches").Value : ""),
					FormWonPercent      		= (l.Descendants("data").FirstOrDefault()?.Attribute("won_percent") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("won_percent").Value : ""),
					FormLostPercent     		= (l.Descendants("data").FirstOrDefault()?.Attribute("lost_percent") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("lost_percent").Value : ""),
					FormDrawPercent     		= (l.Descendants("data").FirstOrDefault()?.Attribute("draw_percent") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("draw_percent").Value : ""),
					FormCleanSheets     		= (l.Descendants("data").FirstOrDefault()?.Attribute("clean_sheets") != null ? 	l.Descendants("data").FirstOrDefault().Attribute("clean_sheets").Value : ""),
					TeamId              		= (l.Attribute("team_id") != null ? l.Attribute("team_id").Value : ""),
					ClubName            		= (l.Attribute("club_name") != null ? l.Attribute("club_name").Value : ""),
					SeasonTitle         		= (l.Attribute("season_title") != null ? l.Attribute("season_title").Value : ""),
					CompetitionTitle   	 	= (l.Attribute("competition_title") != null ? l.Attribute("competition_title").Value : ""),
					Position            		= (l.Attribute("position") != null ? l.Attribute("position").Value : ""),
					PositionDirection   	= (l.Attribute("position_direction") != null ? l.Attribute("position_direction").Value : "")
				};

				stats = teamStats.FirstOrDefault();

			}catch(Exception ex){
					
				Console.WriteLine("Error: " + ex.Message);

				if (OnTeamStatsDownloaded != null)
					OnTeamStatsDownloaded(this, new EventArgs());
				return;
			}


			TeamStats = stats;

			if (OnTeamStatsDownloaded != null)
				OnTeamStatsDownloaded(this, new EventArgs());
		}




	}
}
