/*
 * Holds a player's profile and career by club, fetches it from a web service and parses the XML
 * reply into those objects. GetPlayerCareer asks Configuration for a request, picking the method
 * and query from Configuration.useNewApi. LoadCareer receives the response on a callback and
 * passes the stream to the parser for the same API shape. Each parser replaces PlayerCareer with a
 * fresh object, fills it as far as the XML allows and raises OnPlayerCareerDownloaded, so
 * listeners must check Player and Memberships for null. Player and PlayerStatistics keep every
 * value as the raw string and format it only for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Net;
using MyFootballData;

namespace MyFootballData
{
    /// <summary>
    /// Profile values and one set of season totals, all stored as the strings read from XML;
    /// nothing is checked until a display method runs.
    /// </summary>
    public class Player
    {
        public string PersonId { get; set; }
        public string Name { get; set; }
        public String PersonType { get; set; }
        public string Position { get; set; }
        public string Nationality { get; set; }
        public string BirthDate { get; set; }
        public string BirthPlace { get; set; }
        public string BirthCountry { get; set; }
        public string Height { get; set; }
        public string Weight { get; set; }
        public string Foot { get; set; }
        public string InternationalCaps { get; set; }
        public string InternationalGoals { get; set; }

        /// <summary>
        /// Season totals read by the display methods below; neither parser in this file fills them.
        /// </summary>
        public string SeasonName { get; set; }
        public string Goals { get; set; }
        public string PenaltyGoals { get; set; }
        public string Appearances { get; set; }
        public string YellowCards { get; set; }
        public string RedCards { get; set; }
        public string MinutesPlayed { get; set; }

        /// <summary>
        /// Parses BirthDate with the current culture and reformats it as day-month-year. A null,
        /// empty or unparsable value yields "-" instead of throwing.
        /// </summary>
        public string BirthDateDisplay()
        {
            try
            {
                DateTime birthDate = DateTime.Parse(this.BirthDate);
                return birthDate.ToString("dd-MM-yyyy");
            }
            catch (Exception ex)
            {
                return "-";
            }
        }

        public string AgeDisplay()
        {
            try
            {
                DateTime birthDate = DateTime.Parse(this.BirthDate);
                DateTime now = DateTime.UtcNow;

                // Takes the year difference, then subtracts one if this year's birthday is still
                // ahead. For example, someone born in December and checked in March two calendar
                // years later gets a year difference of 2, which drops to 1.
                int age = now.Year - birthDate.Year;
                if (birthDate > now.AddYears(-age))
                    age--;

                return age.ToString();
            }
            catch (Exception ex)
            {
                return "-";
            }
        }

        /// <summary>
        /// Turns an empty string into "-" and returns any other value unchanged; a null argument is
        /// passed back as null.
        /// </summary>
        public string GenericNumberDisplay(string num)
        {
            try
            {
                if (num == "") return "-";
            }
            catch(Exception ex)
            {
                return "-";
            }

            return num;
        }

        /// <summary>
        /// Each of these forwards one stored count to GenericNumberDisplay.
        /// </summary>
        public string YellowDisplay()
        {
            return GenericNumberDisplay(this.YellowCards);
        }

        public string RedDisplay()
        {
            return GenericNumberDisplay(this.RedCards);
        }

        public string MinutesDisplay()
        {
            return GenericNumberDisplay(this.MinutesPlayed);
        }

        public string GamesPlayedDisplay()
        {
            return GenericNumberDisplay(this.Appearances);
        }

        public string GoalsDisplay()
        {
            return GenericNumberDisplay(this.Goals);
        }
    }

    /// <summary>
    /// One competition-season row inside a membership. The display helpers repeat Player's, so a
    /// change to the empty-value rule has to be made in both classes.
    /// </summary>
    public class PlayerStatistics
    {
        public string CompetitionName { get; set; }
        public string SeasonName { get; set; }
        public string Goals { get; set; }
        public string Appearances { get; set; }
        public string YellowCards { get; set; }
        public string RedCards { get; set; }
        public string MinutesPlayed { get; set; }

        /// <summary>
        /// Same rule as Player.GenericNumberDisplay: "" becomes "-", while null and every other
        /// value come back as given.
        /// </summary>
        public string GenericNumberDisplay(string num)
        {
            try
            {
                if (num == "") return "-";
            }
            catch (Exception ex)
            {
                return "-";
            }

            return num;
        }

        public string YellowDisplay()
        {
            return GenericNumberDisplay(this.YellowCards);
        }

        public string RedDisplay()
        {
            return GenericNumberDisplay(this.RedCards);
        }

        public string MinutesDisplay()
        {
            return GenericNumberDisplay(this.MinutesPlayed);
        }

        public string GamesPlayedDisplay()
        {
            return GenericNumberDisplay(this.Appearances);
        }

        public string GoalsDisplay()
        {
            return GenericNumberDisplay(this.Goals);
        }
    }

    /// <summary>
    /// One spell at a club. The constructor starts PlayerStats empty so a Membership built without
    /// statistics can still be enumerated; the parsers overwrite it with their own list.
    /// </summary>
    public class Membership
    {
        public string TeamId { get; set; }
        public string ClubName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Country { get; set; }
        public List<PlayerStatistics> PlayerStats { get; set; }

        public Membership()
        {
            PlayerStats = new List<PlayerStatistics>();
        }
    }

    /// <summary>
    /// Result of a load. Both properties start null and stay null if parsing fails before reaching
    /// them.
    /// </summary>
    public class PlayerCareer
    {
        public Player Player { get; set; }
        public List<Membership> Memberships { get; set; }
    }

    public class PlayerCareerLoader
    {
        public event EventHandler OnPlayerCareerDownloaded;

        /// <summary>
        /// Replaced by each parse, so a reference kept from an earlier event is not updated by
        /// later loads.
        /// </summary>
        public PlayerCareer PlayerCareer
        {
            get;
            set;
        }

        /// <summary>
        /// Only starts the request and returns; the outcome arrives later through LoadCareer and
        /// the event. The API flag is read here and again in the callback, so it must keep its
        /// value while a request is in flight for the response to reach the parser that matches the
        /// query.
        /// </summary>
        public void GetPlayerCareer(Player player)
        {
            HttpWebRequest httpWebRequest = null;
            if (Configuration.useNewApi)
            {
                // The newer method takes just the person id; the older one also asks for detailed
                // data of type player.
                httpWebRequest = Configuration.GetWebRequest(Configuration.methodGetPeople, "id=" + player.PersonId + "");
                httpWebRequest.BeginGetResponse(new AsyncCallback(LoadCareer), httpWebRequest);
            }
            else
            {
                httpWebRequest = Configuration.GetWebRequest(Configuration.methodGetCareer, "detailed=yes&id=" + player.PersonId + "&type=player");
                httpWebRequest.BeginGetResponse(new AsyncCallback(LoadCareer), httpWebRequest);
            }
        }

        /// <summary>
        /// Runs on a thread-pool callback, so the event is raised off the UI thread. On a request or
        /// network failure the event is raised with PlayerCareer unchanged.
        /// </summary>
        private void LoadCareer(IAsyncResult result)
        {
            try
            {

                HttpWebRequest httpWebRequest = (HttpWebRequest)result.AsyncState;
                // EndGetResponse throws for failed requests and error status codes, which sends
                // control to the catch. Parsing happens inside the using block because the stream
                // cannot be read once the response is disposed.
                using (WebResponse webResponse = httpWebRequest.EndGetResponse(result))
                {
                    if (webResponse != null)
                    {
                        if (Configuration.useNewApi)
                        {
                            ParseCareerXMLNew(webResponse.GetResponseStream());
                        }
                        else
                        {
                            ParseCareerXML(webResponse.GetResponseStream());
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (OnPlayerCareerDownloaded != null)
                {
                    OnPlayerCareerDownloaded(this, new EventArgs());
                }
            }
        }

        public void ParseCareerXMLNew(System.IO.Stream careerXML)
        {
            // A fresh object on every call. A failure part way through leaves Player set but
            // Memberships null, or both null, and never values from an earlier player.
            this.PlayerCareer = new PlayerCareer();

            try
            {
                XElement doc = XElement.Load(careerXML);
                // Every attribute here is read without a null check, so a missing one throws
                // NullReferenceException and ends parsing at that point.
                var player = from l in doc.Descendants("people")
                             select new Player()
                             {
                                 Name = l.Attribute("match_name").Value,
                                 PersonId = l.Attribute("people_id").Value,
                                 Position = l.Attribute("position").Value,
                                 BirthDate = l.Attribute("date_of_birth").Value,
                                 BirthCountry = l.Attribute("country_of_birth").Value,
                                 Nationality = l.Attribute("nationality").Value,
                                 Height = l.Attribute("height").Value,
                                 Weight = l.Attribute("weight").Value
                             };

                // The query is lazy and FirstOrDefault projects only the first people element, so
                // later elements are ignored and cannot fail. With no such element, Player is
                // null.
                this.PlayerCareer.Player = player.FirstOrDefault();

                var memberships = from m in doc.Descendants("membership")
                                  select new Membership()
                                  {
                                      ClubName = m.Attribute("team_name").Value,
                                      StartDate = m.Attribute("start_date").Value,
                                      EndDate = m.Attribute("end_date") != null ? m.Attribute("end_date").Value : "",
                                      Country = m.Attribute("team_area").Value,
                                      PlayerStats = (from s in m.Descendants("season_statistic")
                                                     select new PlayerStatistics()
                                                     {
                                                         CompetitionName = s.Attribute("original_name").Value,
                                                         SeasonName = s.Attribute("title").Value,
                                                         Goals = s.Attribute("goals").Value,
                                                         Appearances = s.Attribute("appearances").Value,
                                                         YellowCards = s.Attribute("yellow_cards").Value,
                                                         RedCards = s.Attribute("red_cards").Value
                                                     }).ToList(),
                                      TeamId = m.Attribute("team_id").Value
                                  };

                // ToList runs the membership query, so one bad membership or statistic discards
                // all of them. Memberships is then left null while Player keeps its value.
                this.PlayerCareer.Memberships = memberships.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }

            // Raised after the try so listeners hear about both success and parse failure.
            if (OnPlayerCareerDownloaded != null)
            {
                OnPlayerCareerDownloaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Parses the older response shape: person instead of people, name and person_id for
        /// identity, and statistics elements that also carry minutes_played.
        /// </summary>
        public void ParseCareerXML(System.IO.Stream careerXML)
        {
            this.PlayerCareer = new PlayerCareer();

            try
            {
                XElement doc = XElement.Load(careerXML);
                var player = from l in doc.Descendants("person")
                             select new Player()
                             {
                                 Name = l.Attribute("name").Value,
                                 PersonId = l.Attribute("person_id").Value,
                                 Position = l.Attribute("position").Value,
                                 BirthDate = l.Attribute("date_of_birth").Value,
                                 BirthCountry = l.Attribute("country_of_birth").Value,
                                 Nationality = l.Attribute("nationality").Value,
                                 Height = l.Attribute("height").Value,
                                 Weight = l.Attribute("weight").Value
                             };

                this.PlayerCareer.Player = player.FirstOrDefault();

                var memberships = from m in doc.Descendants("membership")
                                  select new Membership()
                                  {
                                      // Only the club name, team id and statistics are read here;
                                      // StartDate, EndDate and Country stay null for this API.
                                      ClubName = m.Attribute("club_name").Value,
                                      PlayerStats = (from s in m.Descendants("statistics")
                                                     select new PlayerStatistics()
                                                     {
                                                         CompetitionName = s.Attribute("competition_name").Value,
                                                         SeasonName = s.Attribute("season_name").Value,
                                                         Goals = s.Attribute("goals").Value,
                                                         Appearances = s.Attribute("appearances").Value,
                                                         YellowCards = s.Attribute("yellow_cards").Value,
                                                         RedCards = s.Attribute("red_cards").Value,
                                                         MinutesPlayed = s.Attribute("minutes_played").Value
                                                     }).ToList(),
                                      TeamId = m.Attribute("team_id").Value
                                  };

                this.PlayerCareer.Memberships = memberships.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }

            if (OnPlayerCareerDownloaded != null)
            {
                OnPlayerCareerDownloaded(this, new EventArgs());
            }
        }
    }
}
