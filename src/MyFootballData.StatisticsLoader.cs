/*
 * Downloads competition data and parses it into Round objects held in Rounds. GetRounds attaches a
 * handler that passes the downloaded text to ParseRoundsXML, which fills Rounds with ids and names
 * and raises OnRoundsDownloaded. GetStatistics then fetches each round's player statistics in
 * turn, blocking the caller, and raises OnStatisticsDownloaded. GetStatisticsNew instead requests
 * a season's top scorers asynchronously and, through LoadStatisticsData and ParseStatisticsXMLNew,
 * replaces Rounds with one Round per season holding only goals.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MyFootballData
{
    public class StatisticsLoader {

        /// <summary>
        /// Shared by all methods: the parsers replace it, and GetStatistics walks it and appends to
        /// each Round's lists.
        /// </summary>
        private List<Round> rounds;
		
		public StatisticsLoader () {			
		}  

        /// <summary>
        /// Raised by ParseRoundsXML on success or parse failure, and by GetRounds' handler on a
        /// download error. After a parse failure Rounds is an empty list; after a download error it
        /// keeps its earlier value.
        /// </summary>
        public event EventHandler OnRoundsDownloaded;
        /// <summary>
        /// Raised after statistics are parsed. With GetStatistics, a round whose reply fails to parse
        /// raises it once more before the end.
        /// </summary>
        public event EventHandler OnStatisticsDownloaded;
		
		public List<Round> Rounds {
			get { return this.rounds; }
			set { this.rounds = value; }
		}

        /// <summary>
        /// Starts the request and returns at once; Rounds is replaced later in the callback, so
        /// reading it before OnStatisticsDownloaded can give the old list.
        /// </summary>
        public void GetStatisticsNew(string SeasonId)
        {
            HttpWebRequest request = Configuration.GetWebRequest(Configuration.methodGetTopscorers, "id=" + SeasonId + "&type=season");
            request.BeginGetResponse(new AsyncCallback(LoadStatisticsData), request);
        }
		
        /// <summary>
        /// Network and HTTP errors from EndGetResponse are caught and reported through
        /// OnStatisticsDownloaded, leaving Rounds unchanged; parse errors are handled inside
        /// ParseStatisticsXMLNew.
        /// </summary>
        private void LoadStatisticsData(IAsyncResult result) {
            try
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                using (WebResponse response = req.EndGetResponse(result))
                {
                    if (response != null)
                    {
                        this.ParseStatisticsXMLNew(response.GetResponseStream());
                    }
                }
            }
            catch (Exception e)
            {
                //no internet connection
                if (this.OnStatisticsDownloaded != null)
                {
                    OnStatisticsDownloaded(this, new EventArgs());
                }
            }
        }		
		
		/*
		 * Download listing of all rounds in a competition
		 */
		public void GetRounds(string SeasonId) {
            var webClient = Configuration.GetWebClient(Configuration.methodGetRounds , "season_id=" + SeasonId);
            // e.Result is read only when e.Error is null, because reading Result after a failed
            // download throws.
            webClient.DownloadStringCompleted += delegate(Object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    //throw finished-event
                    if (this.OnRoundsDownloaded != null)
                    {
                        OnRoundsDownloaded(this, new EventArgs());
                    }
                    return;
                }

                // ParseRoundsXML raises OnRoundsDownloaded itself, so this path needs no event of
                // its own.
                ParseRoundsXML(e.Result);

                return;
            };
		}
		

		/*
		 * Download statistics for each round in a competition
		 */
		public void GetStatistics() {
			// Needs Rounds from a prior rounds download; while Rounds is null this returns without
			// any request or event.
			if (this.Rounds == null) {
				return;
			}
			
			foreach (Round round in this.Rounds) {
				// Rounds are fetched synchronously, one after another. An exception from
				// GetResponse is not caught here; it stops the loop, and earlier rounds stay
				// filled.
				HttpWebRequest request = Configuration.GetWebRequest(Configuration.methodGetPlayerStatistics, "round_id=" + round.Id);
				using (WebResponse response = request.GetResponse())
				{
					// The returned Round is the same object passed in, so the return value is not
					// needed; the statistics are already appended to round.
					this.ParseStatisticsXML(response.GetResponseStream(), round);
				}
			}
            //throw finished-event
            if (this.OnStatisticsDownloaded != null)
            {
                OnStatisticsDownloaded(this, new EventArgs());
            }
		}

        /*
         * Parse received statistics-XML
         */
        public void ParseStatisticsXMLNew(Stream roundsXML)
        {
            // Reset before parsing, so a failed parse leaves an empty list rather than the
            // previous rounds.
            this.Rounds = new List<Round>();
            try
            {
                var doc = XElement.Load(roundsXML);
                // Each season's Goals list is built from the "people" elements under that season.
                var query = from l in doc.Descendants("season")
                            select new Round()
                            {
                                // The season's "title" attribute becomes the Round Id, and the
                                // inner list replaces the constructor's empty Goals list.
                                Id = l.Attribute("title").Value,
                                Name = l.Attribute("original_name").Value,
                                Goals = (from p in l.Descendants("people")
                                         select new LeagueStatistic
                                         {
                                             // Count keeps the goals value as text. Every people
                                             // element needs all seven attributes, or the whole
                                             // parse fails and Rounds stays empty.
                                             PersonId = p.Attribute("people_id").Value,
                                             Position = p.Attribute("position").Value,
                                             Country = p.Attribute("nationality").Value,
                                             Name = p.Attribute("match_name").Value,
                                             TeamId = p.Attribute("team_id").Value,
                                             TeamName = p.Attribute("team").Value,
                                             Count = p.Attribute("goals").Value                                             
                                         }).ToList()
                                
                            };
                //add all statistics rounds
                this.Rounds = query.ToList<Round>();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                //throw finished-event
                if (this.OnStatisticsDownloaded != null)
                {
                    OnStatisticsDownloaded(this, new EventArgs());
                }
                return;
            }
            //throw finished-event
            if (this.OnStatisticsDownloaded != null)
            {
                OnStatisticsDownloaded(this, new EventArgs());
            }
        }
		
		
		/*
		 * Parse received rounds-XML
		 */
		public void ParseRoundsXML(string roundsXML) {
			// Reset first, as in ParseStatisticsXMLNew, so any failure ends with an empty list.
			this.Rounds = new List<Round>();
			try {
				XElement doc = XElement.Parse(roundsXML);
				// The new API names the round elements "rounds", the old one "round".
				var query = from l in doc.Descendants(Configuration.useNewApi ? "rounds" : "round")
					select new Round() {
						// Only Id and Name are read; the four statistic lists stay empty until
						// GetStatistics fills them using this Id.
						Id = l.Attribute("round_id").Value,
						Name = l.Attribute("name").Value,
					};
				//add all rounds
				this.Rounds = query.ToList<Round>();
			} catch (Exception e) {
				Console.WriteLine("Error: " + e.Message);
                //throw finished-event
                if (this.OnRoundsDownloaded != null)
                {
                    OnRoundsDownloaded(this, new EventArgs());
                }
                return;
			}
            //throw finished-event
            if (this.OnRoundsDownloaded != null)
            {
                OnRoundsDownloaded(this, new EventArgs());
            }
		}
		
		
		/*
		 * Parse received statistics-XML
		 */
		public Round ParseStatisticsXML(Stream statsXML, Round round) {
			// Each category is materialised and appended before the next query runs. A failure
			// part way keeps the categories already added and raises the event for that round.
			// Calling this twice for the same round appends duplicates.
			try {
				XElement doc = XElement.Load(statsXML);
				// Finds "person" elements at any depth below each "yellow_cards" element; all five
				// attributes are required for every one of them.
				var queryYellowCards = from l in doc.Descendants("yellow_cards").Descendants("person")
                    select new LeagueStatistic() {
                        PersonId = l.Attribute("person_id").Value,
                        Name = l.Attribute("name").Value,
						TeamId = l.Attribute("team_id").Value,
						TeamName = l.Attribute("team_name").Value,
						Count = l.Attribute("count").Value,
					};
				//add query to statistics
				round.YellowCards.AddRange(queryYellowCards.ToList<LeagueStatistic>());
				var queryRedCards = from l in doc.Descendants("red_cards").Descendants("person")
                    select new LeagueStatistic() {
                        PersonId = l.Attribute("person_id").Value,
                        Name = l.Attribute("name").Value,
						TeamId = l.Attribute("team_id").Value,
						TeamName = l.Attribute("team_name").Value,
						Count = l.Attribute("count").Value,
					};
				//add query to statistics
				round.RedCards.AddRange(queryRedCards.ToList<LeagueStatistic>());
				var queryGoals = from l in doc.Descendants("goals").Descendants("person")
                    select new LeagueStatistic() {
                        PersonId = l.Attribute("person_id").Value,
                        Name = l.Attribute("name").Value,
						TeamId = l.Attribute("team_id").Value,
						TeamName = l.Attribute("team_name").Value,
						Count = l.Attribute("count").Value,
					};
				//add query to statistics
				round.Goals.AddRange(queryGoals.ToList<LeagueStatistic>());
				var queryAssists = from l in doc.Descendants("assists").Descendants("person")
                    select new LeagueStatistic() {
                        PersonId = l.Attribute("person_id").Value,
                        Name = l.Attribute("name").Value,
						TeamId = l.Attribute("team_id").Value,
						TeamName = l.Attribute("team_name").Value,
						Count = l.Attribute("count").Value,
					};
				//add query to statistics
				round.Assists.AddRange(queryAssists.ToList<LeagueStatistic>());
			} catch (Exception e) {
				Console.WriteLine("Error: " + e.Message);
                //throw finished-event
                if (this.OnStatisticsDownloaded != null)
                {
                    OnStatisticsDownloaded(this, new EventArgs());
                }
			}
            // The same Round instance comes back whether parsing succeeded or not.
            return round;
		}
    }
}
