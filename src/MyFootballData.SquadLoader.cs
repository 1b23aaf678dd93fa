/*
 * Downloads a team's squad as XML and turns it into a list of Player objects. GetSquad picks the
 * old or new API from Configuration.useNewApi and starts an asynchronous request. LoadSquad
 * completes it in the callback and hands the response stream to the matching parser, which
 * replaces Players and raises OnSquadLoaded. Handled failures raise the same event and leave
 * Players unchanged, so a listener tells success from failure only by inspecting Players.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MyFootballData
{
    public class SquadLoader {
		
		/// <summary>
		/// Stays null until a parse succeeds; each success replaces the list rather than adding to
		/// it.
		/// </summary>
		private List<Player> players;
		
		public SquadLoader () {			
		}

        /// <summary>
        /// It is raised from inside the asynchronous callback, so handlers can run on a thread
        /// other than the one that called GetSquad.
        /// </summary>
        public event EventHandler OnSquadLoaded;
		
		public List<Player> Players {
			get { return this.players; }
			set { this.players = value; }
		}
		
        /// <summary>
        /// Returns as soon as the request starts; the result arrives later through LoadSquad and
        /// OnSquadLoaded. LoadSquad reads useNewApi again, so changing that flag between the two
        /// calls sends the reply to the other parser.
        /// </summary>
        public void GetSquad(string teamid)
        {
			HttpWebRequest request = null;
            if (Configuration.useNewApi)
            {
                request = Configuration.GetWebRequest(Configuration.methodGetSquadNew, "team=" + teamid + "");
                // The request itself travels as the async state so LoadSquad can call
                // EndGetResponse on it.
                request.BeginGetResponse(new AsyncCallback(LoadSquad), request);
            }
            else
            {
			    request = Configuration.GetWebRequest(Configuration.methodGetSquad, "id=" + teamid + "&type=team&detailed=yes&statistics=yes");
			    request.BeginGetResponse(new AsyncCallback(LoadSquad), request);
            }
		}
		
        /// <summary>
        /// Any exception from EndGetResponse, such as a network or HTTP error, lands in the catch
        /// and still raises OnSquadLoaded, so listeners are not left waiting.
        /// </summary>
        private void LoadSquad(IAsyncResult result) {
            try
            {
                HttpWebRequest req = result.AsyncState as HttpWebRequest;
                using (WebResponse response = req.EndGetResponse(result))
                {
                    if (response != null)
                    {
                        if (Configuration.useNewApi)
                        {
                            this.ParseSquadXMLNew(response.GetResponseStream());
                        }
                        else
                        {
                            this.ParseSquadXML(response.GetResponseStream());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //no internet connection
                if (this.OnSquadLoaded != null)
                {
                    OnSquadLoaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Being public, it can also be called directly with any stream, and it raises
        /// OnSquadLoaded just as it does on the download path.
        /// </summary>
        public void ParseSquadXMLNew(Stream data)
        {
            IEnumerable<Player> query = null;
            try
            {
                var doc = XDocument.Load(data);
                //"people" node
                query = from c in doc.Descendants("people")
                        select new Player()
                        {
                            // Each Value read throws if that attribute is missing, when the ToList
                            // call inside the try runs this lazy projection.
                            PersonId = c.Attribute("people_id").Value,
                            Name = c.Attribute("match_name").Value,
                            Position = c.Attribute("position").Value,
                            Nationality = c.Attribute("nationality").Value,
                            BirthDate = c.Attribute("date_of_birth").Value,
                            BirthPlace = c.Attribute("place_of_birth").Value,
                            BirthCountry = c.Attribute("country_of_birth").Value,
                            PersonType = "",
                        };
                // ToList runs the deferred query here, inside the try, so load and attribute
                // errors are caught; without it they would surface at the later ToList, outside
                // the catch.
                query = query.ToList();
            }
            catch (Exception e)
            {
                // Covers loading the XML and a missing attribute; Players keeps its value.
                Console.WriteLine(e.Message);
                //canceling download -> jump directly to finished-event
                if (this.OnSquadLoaded != null)
                {
                    OnSquadLoaded(this, new EventArgs());
                }
                return;
            }
            // query is already a List at this point, so this copy does not re-run the projection
            // and cannot throw.
            Players = query.ToList<Player>();
            //throw finished-event
            if (this.OnSquadLoaded != null)
            {
                OnSquadLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reads the old API's "person" elements into Players. Unlike the new format, it also fills
        /// physical details and season statistics, and only the first "statistics" child of each
        /// person is read.
        /// </summary>
        public void ParseSquadXML(Stream data)
        {
            IEnumerable<Player> query = null;
            try
            {
                var doc = XDocument.Load(data);
                //"person" node
                query = from c in doc.Descendants("person")
                        select new Player()
                        {
                            // Any missing attribute, or a missing "statistics" child, throws when
                            // ToList runs inside the try.
                            PersonId = c.Attribute("person_id").Value,
                            Name = c.Attribute("name").Value,
                            PersonType = c.Attribute("type").Value,
                            Position = c.Attribute("position").Value,
                            Nationality = c.Attribute("nationality").Value,
                            BirthDate = c.Attribute("date_of_birth").Value,
                            BirthPlace = c.Attribute("place_of_birth").Value,
                            BirthCountry = c.Attribute("country_of_birth").Value,
                            Height = c.Attribute("height").Value,
                            Weight = c.Attribute("weight").Value,
                            Foot = c.Attribute("foot").Value,
                            InternationalCaps = c.Attribute("international_caps").Value,
                            InternationalGoals = c.Attribute("international_goals").Value,
                            SeasonName = c.Element("statistics").Attribute("season_name").Value,
                            Goals = c.Element("statistics").Attribute("goals").Value,
                            PenaltyGoals = c.Element("statistics").Attribute("penalty_goals").Value,
                            Appearances = c.Element("statistics").Attribute("appearances").Value,
                            YellowCards = c.Element("statistics").Attribute("yellow_cards").Value,
                            RedCards = c.Element("statistics").Attribute("red_cards").Value,
                            MinutesPlayed = c.Element("statistics").Attribute("minutes_played").Value

                        };
                // Materialised inside the try for the same reason as in ParseSquadXMLNew: one bad
                // person aborts the whole squad, and Players keeps its previous value.
                query = query.ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                //canceling download -> jump directly to finished-event
                if (this.OnSquadLoaded != null)
                {
                    OnSquadLoaded(this, new EventArgs());
                }
                return;
            }
            Players = query.ToList<Player>();
            //throw finished-event
            if (this.OnSquadLoaded != null)
            {
                OnSquadLoaded(this, new EventArgs());
            }
        }
    }
}
