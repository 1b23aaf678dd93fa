/*
 * Looks up a club's Twitter screen name from a team name, downloads that account's recent timeline
 * and exposes the tweets as TwitterStatusItem objects through TwitterItems. Callers invoke
 * GetTwitterFeed (or the XML-based GetTwitterFeedOld) and then wait for OnTwitterDownloaded, which
 * fires after both successful and failed downloads, so handlers should read TwitterItems rather
 * than assume it changed. In GetTwitterFeed, an unknown team stops the request before any network
 * call, because GetTwitterName maps it to an empty name. The JSON path signs its request with
 * Xamarin.Auth OAuth1, while the XML path passes the downloaded text to ParseStatusFeed.
 * CacheSetting is a separate key-and-timestamp record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Net;

namespace MyFootballData
{
	/// <summary>
	/// Holds the last downloaded timeline and the completion event, so one instance can be reused.
	/// Each successful load replaces TwitterItems wholesale.
	/// </summary>
	public class TwitterFeed
	{
		public TwitterFeed ()
		{
		}

		/// <summary>
		/// Null until the first successful load, and failed loads leave the previous list in place.
		/// </summary>
		private List<TwitterStatusItem> twitterItems;

		public List<TwitterStatusItem> TwitterItems {
			get {
				return twitterItems;
			}
			set {
				twitterItems = value;
			}
		}


		  /// <summary>
		  /// Raised with empty EventArgs after a download succeeds or fails. For GetTwitterFeed it
		  /// is raised from the task continuation, so handlers may run off the calling thread. It
		  /// is not raised when GetTwitterFeed finds no screen name.
		  /// </summary>
		  public event EventHandler OnTwitterDownloaded;
		
		
		 /// <summary>
		 /// Maps a team name to a screen name with case-sensitive ordinal substring checks run in a
		 /// fixed order. The first key found anywhere in team wins, so a short key tested early
		 /// also captures any longer name containing it. Returns string.Empty when nothing matches,
		 /// and a null team throws NullReferenceException from Contains.
		 /// </summary>
		 public string GetTwitterName(string team)
		{
			
			
			 if (team.Contains("Manchester City"))
		{
			return "MCFC";
		}
		 if (team.Contains("Manchester United"))
		{
			return "ManUtdUK";
		}
		if (team.Contains("Tottenham Hotspur"))
		{
			return "SpursOfficial";
		}

		if (team.Contains("Newcastle United"))
		{
			return "NUFCOfficial";
		}
		if (team.Contains("Chelsea"))
		{
			return "chelseafc";
		}

		if (team.Contains("Liverpool"))
		{
			return "LFC";
		}
		if (team.Contains("Arsenal"))
		{
			return "Arsenal";
		}

		if (team.Contains("Aston Villa"))
		{
			return "AVFCOfficial";
		}
		if (team.Contains("Everton"))
		{
			return "YourEverton";
		}

		if (team.Contains("Norwich City"))
		{
			return "NorwichCityFC";
		}
		if (team.Contains("Queens Park Rangers"))
		{
			return "OfficialQPR";
		}
		if (team.Contains("Stoke City"))
		{
			return "OfficialSCFC";
		}
		if (team.Contains("Swansea City"))
		{
			return "SwanseaCityFC1";
		}
		if (team.Contains("West Bromwich Albion"))
		{
			return "WBAFCofficial";
		}
		if (team.Contains("Fulham"))
		{
			return "FulhamFC";
		}
		if (team.Contains("Sunderland"))
		{
			return "SAFCofficial";
		}
		if (team.Contains("Wolverhampton Wanderers"))
		{
			return "OfficialWolves";
		}
		if (team.Contains("Bolton Wanderers"))
		{
			return "OfficialBWFC";
		}
		if (team.Contains("Wigan Athletic"))
		{
			return "LaticsOfficial";
		}
		if (team.Contains("Blackburn Rovers"))
		{
			return "OneRovers";
		}

		if (team.Contains("Bayern München"))
		{
			return "fcbayern_news";
		}
		if (team.Contains("Borussia Dortmund"))
		{
			return "bvb";
		}
		if (team.Contains("Borussia M'gladbach"))
		{
			return "VfLBorussia";
		}
		if (team.Contains("Schalke 04"))
		{
			return "s04";
		}

		if (team.Contains("Werder Bremen"))
		{
			return "werderbremen";
		}
		if (team.Contains("Bayer Leverkusen"))
		{
			return "bayer04fussball";
		}
		if (team.Contains("Stuttgart"))
		{
			return "VfB";
		}
		if (team.Contains("Hannover 96"))
		{
			return "Ichbin96";
		}

		if (team.Contains("Hertha BSC"))
		{
			return "bsc1892";
		}
		if (team.Contains("Hoffenheim"))
		{
			return "achtzehn99";
		}
		if (team.Contains("Hamburger SV"))
		{
			return "HSV";
		}
		if (team.Contains("Köln"))
		{
			return "fckoeln";
		}

		if (team.Contains("Wolfsburg"))
		{
			return "VfL_Wolfsburg";
		}
		if (team.Contains("Mainz 05"))
		{
			return "1FSVMainz05";
		}
		if (team.Contains("Nürnberg"))
		{
			return "1_fc_nuernberg";
		}
		if (team.Contains("Kaiserslautern"))
		{
			return "1FCLautern";
		}
		if (team.Contains("Freiburg"))
		{
			return "sc_freiburg";
		}
		if (team.Contains("Augsburg"))
		{
			return "FCAugsburg";
		}

		if (team.Contains("AZ"))
		{
			return "wwwAZnl";
		}
		if (team.Contains("PSV"))
		{
			return "PSV";
		}
		if (team.Contains("Twente"))
		{
			return "fctwente";
		}
		if (team.Contains("Ajax"))
		{
			return "AFCAjax";
		}
		if (team.Contains("Feyenoord"))
		{
			return "Feyenoord";
		}
		if (team.Contains("Heerenveen"))
		{
			return "scHeerenveen";
		}
		if (team.Contains("Vitesse"))
		{
			return "MijnVitesse";
		}
		if (team.Contains("NAC Breda"))
		{
			return "NACnl";
		}
		if (team.Contains("Roda JC"))
		{
			return "rodajckerkrade";
		}
		if (team.Contains("Heracles"))
		{
			return "HeraclesTweet";
		}
		if (team.Contains("Utrecht"))
		{
			return "fcutrecht";
		}
		if (team.Contains("RKC Waalwijk"))
		{
			return "RKCWAALWIJK";
		}
		if (team.Contains("ADO Den Haag"))
		{
			return "ADODenHaag";
		}
		if (team.Contains("NEC"))
		{
			return "NEC_Nijmegen";
		}
		if (team.Contains("De Graafschap"))
		{
			return "degraafschap";
		}
		if (team.Contains("Excelsior"))
		{
			return "excelsiorrdam";
		}
		if (team.Contains("VVV"))
		{
			return "vvvvenlo";
		}
		if (team.Contains("Eindhoven"))
		{
			return "fceindhoven";
		}
		if (team.Contains("Cambuur"))
		{
			return "sccambuurlwd";
		}
		if (team.Contains("Sparta Rotterdam"))
		{
			return "sparta_1888";
		}
		if (team.Contains("Willem II"))
		{
			return "official_wii";
		}
		if (team.Contains("Den Bosch"))
		{
			return "FC_Den_Bosch";
		}
		if (team.Contains("Dordrecht"))
		{
			return "fcdordrechtnl";
		}
		if (team.Contains("Almere City"))
		{
			return "almerecityfc";
		}
		if (team.Contains("Go Ahead Eagles"))
		{
			return "goaheadeagles1";
		}
		if (team.Contains("MVV"))
		{
			return "mvvmaastricht";
		}
		if (team.Contains("Helmond Sport"))
		{
			return "helmondsport";
		}
		if (team.Contains("Oss"))
		{
			return "fcoss_09";
		}
		if (team.Contains("Fortuna Sittard"))
		{
			return "fortunasittard";
		}
		if (team.Contains("Telstar"))
		{
			return "telstar1963nv";
		}
		if (team.Contains("Emmen"))
		{
			return "fc_emmen";
		}
		if (team.Contains("Veendam"))
		{
			return "scveendam";
		}
		if (team.Contains("AGOVV"))
		{
			return "agovvbvo";
		}
		if (team.Contains("Juventus"))
		{
			return "juventusfc";
		}
		if (team.Contains("AC Milan"))
		{
			return "acmilan";
		}
		if (team.Contains("Lazio"))
		{
			return "officialsslazio";
		}
		if (team.Contains("FC Internazionale Milano"))
		{
			return "inter_calcio";
		}
		if (team.Contains("Roma"))
		{
			return "officialasroma";
		}
		if (team.Contains("Genoa"))
		{
			return "genoacfctweet";
		}
		if (team.Contains("Chievo"))
		{
			return "acchievoverona";
		}
		if (team.Contains("Parma"))
		{
			return "fcparmacalcio";
		}
		if (team.Contains("Atalanta"))
		{
			return "atalanta_bc";
		}
		if (team.Contains("Fiorentina"))
		{
			return "violachannel";
		}
		if (team.Contains("Bologna"))
		{
			return "bolognafc";
		}
		if (team.Contains("Siena"))
		{
			return "acsienaofficial";
		}
		if (team.Contains("Cesena"))
		{
			return "cesenacalcio";
		}
		if (team.Contains("Novara"))
		{
			return "novara_calcio";
		}
		if (team.Contains("Real Madrid"))
		{
			return "realmadrid";
		}
		if (team.Contains("Barcelona"))
		{
			return "fcbarcelona";
		}
		if (team.Contains("Valencia"))
		{
			return "valenciacf";
		}
		if (team.Contains("Levante"))
		{
			return "levanteud";
		}
		if (team.Contains("Osasuna"))
		{
			return "caosasuna";
		}
		if (team.Contains("Sevilla"))
		{
			return "sevillafc";
		}
		if (team.Contains("Málaga"))
		{
			return "malagacf";
		}
		if (team.Contains("Espanyol"))
		{
			return "rcdespanyol_cat";
		}
		if (team.Contains("Athletic Club"))
		{
			return "athleticclub";
		}
		if (team.Contains("Atlético Madrid"))
		{
			return "atm_es";
		}
		if (team.Contains("Real Betis"))
		{
			return "rbetisoficial";
		}
		if (team.Contains("Granada"))
		{
			return "granadacdef";
		}
		if (team.Contains("Mallorca"))
		{
			return "rcd_mallorca";
		}
		if (team.Contains("Sporting Gijón"))
		{
			return "rsg_oficial";
		}
		if (team.Contains("Real Sociedad"))
		{
			return "realsociedad";
		}
		if (team.Contains("Villarreal"))
		{
			return "villarealcf";
		}
		if (team.Contains("PSG"))
		{
			return "psg_inside";
		}
		if (team.Contains("Montpellier"))
		{
			return "MontpellierHSC";
		}
		if (team.Contains("Olympique Lyon"))
		{
			return "ol_officiel";
		}
		if (team.Contains("Stade Rennes"))
		{
			return "staderennaisfc";
		}
		if (team.Contains("Olympique Marseille"))
		{
			return "OM_Officiel";
		}
		if (team.Contains("Toulouse"))
		{
			return "ToulouseFC";
		}
		if (team.Contains("Saint-Étienne"))
		{
			return "ASSEofficiel";
		}
		if (team.Contains("Lorient"))
		{
			return "FCLorientOff";
		}
		if (team.Contains("Bordeaux"))
		{
			return "girondins";
		}
		if (team.Contains("Valenciennes"))
		{
			return "valenciennesfc";
		}
		if (team.Contains("Auxerre"))
		{
			return "ajaofficiel";
		}
		if (team.Contains("Dijon"))
		{
			return "DFCO_Officiel";
		}
		if (team.Contains("Nice"))
		{
			return "ogcniceofficiel";
		}
		if (team.Contains("Nancy"))
		{
			return "asnlofficiel";
		}
		if (team.Contains("Sochaux"))
		{
			return "FCSM_Officiel";
		}
		if (team.Contains("Ajaccio"))
		{
			return "AcaSiteOfficiel";
		}
		
		 if (team.Contains("Rapid Wien"))
		{
			return "skrapid";
		}
			// This empty result tells GetTwitterFeed to skip the request.
			return string.Empty;

			
		}
			
	    
		
		// get the twitter feed for the selected team
		public void GetTwitterFeed(string team) {
            // Return before building a request. No event is raised, so a caller waiting on
            // OnTwitterDownloaded gets no callback for an unmapped team.
            string screenName = GetTwitterName(team);
            if (string.IsNullOrEmpty(screenName)) return;

            // These entries become the Account properties that OAuth1Request uses to sign the
            // call.
            var accessToken = new Dictionary<string, string>
            {
                {"oauth_token", "YOUR_OAUTH_TOKEN"},
                {"oauth_token_secret", "YOUR_OAUTH_TOKEN_SECRET"},
                {"user_id", ""},
                {"screen_name", "sampleuser"},
                {"oauth_consumer_key", "YOUR_CONSUMER_KEY"},
                {"oauth_consumer_secret", "YOUR_CONSUMER_SECRET"}
            };


            // Asks for up to ten tweets from the mapped account, without retweets or replies.
            // Because these go into the signed request, they are part of the OAuth signature base.
            var parms = new Dictionary<string, string>
            {
                {"include_rts", "false"},
                {"exclude_replies", "true"},
                {"screen_name", GetTwitterName(team)},
                {"count", "10"}
            };

            var account = new Xamarin.Auth.Account("", accessToken);
            var request = new Xamarin.Auth.OAuth1Request("GET", new Uri("https://api.twitter.com/1.1/statuses/user_timeline.json"), parms, account, false);
            // GetTwitterFeed returns immediately, and results arrive only through
            // OnTwitterDownloaded once this continuation runs after the response task ends,
            // faulted or not.
            request.GetResponseAsync().ContinueWith(t =>
            {
                // On failure the error is logged and the event is raised with TwitterItems
                // unchanged.
                if (t.IsFaulted)
                {
                    // InnerException unwraps the AggregateException that a faulted task carries.
                    Console.WriteLine("Error: " + t.Exception.InnerException.Message);
                    if (OnTwitterDownloaded != null)
                        OnTwitterDownloaded(this, new EventArgs());
                }
                else
                {
                    string json = t.Result.GetResponseText();
                    Console.WriteLine(json);
                    TextReader tr = new StringReader(json);

                    // The body is treated as a JSON array of status objects, and each element is
                    // enumerated as a JsonValue below.
                    var timeline = System.Json.JsonValue.Load(tr);


                    var tweets = new List<TwitterStatusItem>();
                    foreach (System.Json.JsonValue tweet in timeline)
                    {
                        TwitterStatusItem tw = new TwitterStatusItem();
                        // Explicit string casts read the JSON string values of the text and
                        // created_at keys.
                        tw.Text = (string)tweet["text"];
                        tw.CreatedAt = (string)tweet["created_at"];
                        // Wrapped separately so that a tweet whose user object or
                        // profile_image_url is absent is still kept, with Image left null.
                        try
                        {
                            tw.Image = (string)tweet["user"]["profile_image_url"];
                        }
                        catch (Exception)
                        {
                        }

                        tweets.Add(tw);
                    }
                    // A second pass reformats the timestamps in place. A value that fails
                    // ParseExact keeps its original text rather than dropping the tweet.
                    foreach (var tweet in tweets)
                    {
                        try
                        {
                            DateTime dt = DateTime.ParseExact(tweet.CreatedAt, "ddd MMM dd HH:mm:ss zzzz yyyy",
                              System.Globalization.CultureInfo.InvariantCulture);
                            dt = dt.ToLocalTime();

                            // The result is day, abbreviated month, four-digit year and 24-hour
                            // time. The month abbreviation follows the current culture, since no
                            // culture is passed to ToString.
                            tweet.CreatedAt = dt.ToString("dd MMM yyyy HH:mm");
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Assigns a fresh list in one step, so readers never see old and new tweets
                    // mixed.
                    TwitterItems = tweets.ToList();
                    if (OnTwitterDownloaded != null)
                        OnTwitterDownloaded(this, new EventArgs());
                }
            });
        
        }

		/// <summary>
		/// Downloads the ten-status timeline as XML without authentication. Completion is handled
		/// in the WebClient event, and ParseStatusFeed parses the text and raises the event on
		/// success.
		/// </summary>
		public void GetTwitterFeedOld(string team)
		{
			WebClient wc = new WebClient();
			Uri uri = new Uri("http://api.twitter.com/1/statuses/user_timeline.xml?screen_name=" + GetTwitterName(team)+"&count=10");
			wc.DownloadStringCompleted += (sender, e) =>
			{

				// A transport error raises the event with TwitterItems untouched and skips
				// parsing, because reading e.Result here would throw.
				if (e.Error != null)
				{
					if (OnTwitterDownloaded != null)
						OnTwitterDownloaded(this, new EventArgs());
					return;
				}


				ParseStatusFeed(e.Result);

			};
			wc.DownloadStringAsync(uri);
		}
		
		
		
		/// <summary>
		/// Parses a status-timeline XML document into TwitterItems and then raises
		/// OnTwitterDownloaded. Each status element yields one item, with ScreenName taken from its
		/// user element; this is the only path here that sets ScreenName.
		/// </summary>
		public void ParseStatusFeed(string data) {

			IEnumerable<TwitterStatusItem> statuses=null; 
            try
            {

                XDocument xdoc = XDocument.Parse(data);

                 // The query is deferred: only XDocument.Parse runs inside this try, and the
                 // Element lookups run when ToList enumerates below.
                 statuses = from c in xdoc.Descendants("status") select new TwitterStatusItem()
                {
                    Text = c.Element("text").Value,
                    CreatedAt = c.Element("created_at").Value,
                    Image = c.Element("user").Element("profile_image_url").Value,
					ScreenName=c.Element("user").Element("screen_name").Value
					
					
                };

            }
            catch (Exception ex)
            {
				// Malformed XML is logged and reported through the event, leaving TwitterItems as
				// it was.
				Console.WriteLine ( ex.Message );
			
				if (OnTwitterDownloaded != null)
					OnTwitterDownloaded(this, new EventArgs());
				return;
            }

			// Enumerating here runs the query and copies the results into a new list.
			TwitterItems = statuses.ToList();
			
			if (OnTwitterDownloaded != null)
				OnTwitterDownloaded(this, new EventArgs());
			
			
		}
		
	}
	
	
	    /// <summary>
	    /// A plain data holder for one tweet. CreatedAt holds whatever the loader left: the
	    /// reformatted local time when GetTwitterFeed parsed it, or otherwise the service's raw
	    /// text.
	    /// </summary>
	    public class TwitterStatusItem
    {

        private string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private string image;

        public string Image
        {
            get { return image; }
            set { image = value; }
        }

        private string createdAt;

        public string CreatedAt
        {
            get { return createdAt; }
            set { createdAt = value; }
        }

		
		
		private string screenName;

        public string ScreenName
        {
            get { return screenName; }
            set { screenName = value; }
        }
		
		
		
	  }

	  /// <summary>
	  /// Pairs a string key with a DateTime stamp and has no behavior of its own.
	  /// </summary>
	  public class CacheSetting
    {private string key;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }
        private DateTime date;

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }



    }
}
