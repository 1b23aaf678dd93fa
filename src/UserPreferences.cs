/*
 * Keeps the user's chosen leagues, followed teams, favourite team and cache timestamps in memory,
 * and stores each one as an XML string under its own key in the app's default shared preferences.
 * The main constructor and InitSettings load them in one order: cache settings, user leagues,
 * favourite team, then user teams. The Save methods serialize the in-memory values back. On load,
 * stored league and team ids are remapped once, and a boolean preference records that so later
 * loads skip the remap. The rest of the class queues background HTTP GET requests that carry a
 * SHA-1 hash of their parameters plus a salt, and reports results through three events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Preferences;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Globalization;
using System.Threading;

namespace MyFootballData
{
    public class UserPreferences
    {
		/// <summary>
		/// Android context whose default shared preferences hold every persisted value; GetString,
		/// SaveString and the remap flags all read it.
		/// </summary>
		private Context context;
		private List<League> userLeagues;
		/// <summary>
		/// Full league list, kept apart from the user's selection; ReadAllLeagues sets it to null
		/// when nothing has been stored under "AllLeagues".
		/// </summary>
		private List<League> allLeagues;
		private List<Team> userTeams;
		private Team favouriteTeam;
		private string activeSeason;
		/// <summary>
		/// Raw response body of the last successful match push-settings request; a failed request
		/// leaves the previous value in place.
		/// </summary>
		private string lastPushSettings;
		private string generalPushSettings;
		private League selectedLeague;
		private string selectedLeagueName;
		private string appName;
		/// <summary>
		/// Key/date pairs looked up by GetCacheSetting. SaveAllLeagues and SetFavouriteTeam add to
		/// this list, so it has to be non-null first; ReadCacheSettings guarantees that by creating
		/// an empty list when nothing is stored.
		/// </summary>
		private List<CacheSetting> cacheSettings;

        /// <summary>
        /// Loads everything straight away from the application context, in the same order as
        /// InitSettings. ReadCacheSettings runs first, so CacheSettings is a list before any other
        /// code can add timestamps to it.
        /// </summary>
        public UserPreferences(string appname)
        {
            AppName = appname;
            ApplicationContext = Android.App.Application.Context;
            ReadCacheSettings();
            ReadUserLeagues();
            ReadFavTeam();
            ReadUserTeams();
        }

        /// <summary>
        /// Sets only AppName and reads nothing. ApplicationContext, the lists and the favourite
        /// team stay null until they are assigned, and the team methods enumerate UserTeams
        /// directly.
        /// </summary>
        public UserPreferences(string appname, string other)
        {
            AppName = appname;
        }

		public Android.Content.Context ApplicationContext {
			get { return this.context; }
			set { this.context = value; }
		}

		public List<League> UserLeagues {
			get { return this.userLeagues; }
			set { this.userLeagues = value; }
		}

		public List<League>AllLeagues {
			get { return this.allLeagues; }
			set { this.allLeagues = value; }
		}

		public List<Team> UserTeams {
			get { return this.userTeams; }
			set { this.userTeams= value; }
		}

		public Team FavouriteTeam {
			get { return this.favouriteTeam; }
			set { this.favouriteTeam = value; }
		}

		public string ActiveSeason {
			get { return this.activeSeason; }
			set { this.activeSeason = value; }
		}

		public string LastPushSettings {
			get { return this.lastPushSettings; }
			set { this.lastPushSettings = value; }
		}

		public string GeneralPushSettings {
			get { return this.generalPushSettings; }
			set { this.generalPushSettings = value; }
		}

		public League SelectedLeague {
			get { return this.selectedLeague; }
			set { this.selectedLeague = value; }
		}

		public string SelectedLeagueName {
			get { return this.selectedLeagueName; }
			set { this.selectedLeagueName = value; }
		}

		public string AppName {
			get { return this.appName; }
			set { this.appName = value; }
		}

		public List<CacheSetting> CacheSettings {
			get { return this.cacheSettings; }
			set { this.cacheSettings = value; }
		}

		/// <summary>
		/// Raised by loader_DownloadStringCompletedSendUri when a save-type request fails in
		/// transport or returns one of its listed result codes.
		/// </summary>
		public event EventHandler OnErrorSaveSettings;
		/// <summary>
		/// Raised after both success and failure of the match-settings request; only on success is
		/// LastPushSettings replaced first, so handlers read that property for the result.
		/// </summary>
		public event EventHandler OnGetMatchPushSettings;
		public event EventHandler OnGetGeneralPushSettings;

        /// <summary>
        /// Re-runs the constructor's load sequence. ReadUserTeams always replaces UserTeams, so
        /// unsaved team changes are lost. UserLeagues and FavouriteTeam are replaced only when a
        /// stored value exists.
        /// </summary>
        public void InitSettings()
        {
            ReadCacheSettings();
            ReadUserLeagues();
            ReadFavTeam();
            ReadUserTeams();
        }

        /// <summary>
        /// SaveUserTeams also writes the favourite team, so this call persists teams, favourite,
        /// leagues and cache timestamps. AllLeagues is written only by SaveAllLeagues.
        /// </summary>
        public void SaveAll()
        {
            SaveUserTeams();
            SaveUserLeagues();
            SaveCacheSettings();
        }

        /// <summary>
        /// Each call opens its own editor and commits synchronously, so every key is written on its
        /// own before the method returns.
        /// </summary>
        public void SaveString(string key, string val)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(key, val);
            editor.Commit();
        }

        /// <summary>
        /// Returns null for a key that was never written. Every Read method treats null as "nothing
        /// saved yet".
        /// </summary>
        public String GetString(string key)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
            return prefs.GetString(key, null);
        }

        /// <summary>
        /// Covers three cases. Nothing stored and no list in memory: the defaults are built but not
        /// saved here. Nothing stored but a list already in memory: that list is kept. Stored XML:
        /// it is deserialized, then remapped once if needed. Example: without
        /// Configuration.useNewApi, the defaults are saved with the flag still false, so the next
        /// read that finds them stored passes each id through DataMapperLeagues.GetDSGLeagueId.
        /// </summary>
        public void ReadUserLeagues()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<League>));
            string userleagues = GetString("UserLeagues");
            if (userleagues == null)
            {
                if (UserLeagues == null)
                {
                    //First time app opens, set some default leagues
                    SetInitialLeagues();
                }
            }
            else
            {
                StringReader reader = new StringReader(userleagues);
                UserLeagues = (List<League>)ser.Deserialize(reader);

                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
                // A missing flag reads as false, so stored leagues with no flag yet are remapped.
                bool datafixed = prefs.GetBoolean("datafixed_leagues", false);

                if (!datafixed)
                {
                    //Update League Ids
                    foreach (League l in UserLeagues)
                    {
                        // Changes each League object in place; the list itself is not modified, so
                        // the foreach stays valid.
                        l.LeagueId = DataMapperLeagues.GetDSGLeagueId(l.LeagueId);
                    }

                    //Save
                    ISharedPreferencesEditor editor = prefs.Edit();
                    // The flag is committed first, then the remapped list is written back, so the
                    // same ids are not mapped a second time on later loads.
                    editor.PutBoolean("datafixed_leagues", true);
                    editor.Commit();
                    SaveUserLeagues();

                    System.Console.WriteLine("Leagues fixed");
                }
            }
        }

        /// <summary>
        /// Writes UserLeagues as XML text under "UserLeagues"; ReadUserLeagues reads it back with a
        /// serializer for the same type.
        /// </summary>
        public void SaveUserLeagues()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<League>));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, UserLeagues);
            SaveString("UserLeagues", writer.ToString());
        }

        /// <summary>
        /// Always starts from a new empty list, so any teams held in memory are dropped before the
        /// stored copy is read.
        /// </summary>
        public void ReadUserTeams()
        {
            UserTeams = new List<Team>();
            XmlSerializer ser = new XmlSerializer(typeof(List<Team>));
            string userteams = GetString("UserTeams");
            if (userteams == null)
            {
                UserTeams = new List<Team>();

                // With the new API there are no stored teams to convert, so the flag is set now
                // and teams added later are never passed through the id mapper.
                if (Configuration.useNewApi)
                {
                    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
                    ISharedPreferencesEditor editor = prefs.Edit();
                    editor.PutBoolean("datafixed_teams", true);
                    editor.Commit();
                }

            }
            else
            {
                StringReader reader = new StringReader(userteams);
                UserTeams = (List<Team>)ser.Deserialize(reader);

                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
                // Same one-time remap as for leagues, keyed by "datafixed_teams" and using
                // DataMapperTeams.GetDSGTeamId.
                bool datafixed = prefs.GetBoolean("datafixed_teams", false);

                if (!datafixed)
                {
                    //Update Team Ids
                    foreach (Team t in UserTeams)
                    {
                        t.TeamId = DataMapperTeams.GetDSGTeamId(t.TeamId);
                    }

                    //Save
                    ISharedPreferencesEditor editor = prefs.Edit();
                    editor.PutBoolean("datafixed_teams", true);
                    editor.Commit();
                    SaveUserTeams();

                    System.Console.WriteLine("Teams fixed");
                }
            }
        }

        /// <summary>
        /// When the "FavTeam" key is missing, FavouriteTeam keeps its current value, which is null
        /// on a new instance.
        /// </summary>
        public void ReadFavTeam()
        {
            XmlSerializer ser = new XmlSerializer(typeof(Team));
            string favteam = GetString("FavTeam");
            if (favteam == null)
            {
                //no fav team saved
            }
            else
            {

                StringReader reader = new StringReader(favteam);
                FavouriteTeam = (Team)ser.Deserialize(reader);
            }
        }

        public void SaveUserTeams()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<Team>));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, UserTeams);
            SaveString("UserTeams", writer.ToString());
            // The favourite team is saved on every team save, so SaveAll covers it too.
            SaveFavTeam();
        }

        public void SaveFavTeam()
        {
            XmlSerializer ser = new XmlSerializer(typeof(Team));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, FavouriteTeam);

            SaveString("FavTeam", writer.ToString());
        }

        public void SaveCacheSettings()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<CacheSetting>));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, CacheSettings);

            SaveString("CacheSettings", writer.ToString());
        }

        /// <summary>
        /// A missing key gives an empty list, so GetCacheSetting and the Add calls do not meet a
        /// null list after this runs.
        /// </summary>
        public void ReadCacheSettings()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<CacheSetting>));
            string cachesettings = GetString("CacheSettings");
            if (cachesettings == null)
            {
                CacheSettings = new List<CacheSetting>();
            }
            else
            {
                StringReader reader = new StringReader(cachesettings);
                CacheSettings = (List<CacheSetting>)ser.Deserialize(reader);
            }            
        }

        /// <summary>
        /// Writes AllLeagues, then sets the "AllLeaguesUpdate" timestamp to the current UTC time,
        /// creating the entry the first time. The timestamp changes only in memory; it is stored on
        /// the next SaveCacheSettings or SaveAll.
        /// </summary>
        public void SaveAllLeagues()
        {
            //Save all leagues
            XmlSerializer ser = new XmlSerializer(typeof(List<League>));
            StringWriter writer = new StringWriter();
            ser.Serialize(writer, AllLeagues);
            SaveString("AllLeagues", writer.ToString());

            CacheSetting cs = GetCacheSetting("AllLeaguesUpdate");
            if (cs == null)
            {
                CacheSetting cs2 = new CacheSetting();
                cs2.Key = "AllLeaguesUpdate";
                cs2.Date = DateTime.UtcNow;
                this.CacheSettings.Add(cs2);
            }
            else
            {
                cs.Date = DateTime.UtcNow;
            }
        }
        public void ReadAllLeagues()
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<League>));
            string al = GetString("AllLeagues");
            if (al == null)
            {
                // Replaces any list held in memory with null when nothing has been stored.
                AllLeagues = null;
            }
            else
            {
                StringReader reader = new StringReader(al);
                AllLeagues = (List<League>)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// Scans in list order and returns the first entry whose key matches exactly, using
        /// ordinal, case-sensitive comparison. If keys repeat, the later entries are never
        /// returned. Returns null when no entry matches.
        /// </summary>
        public CacheSetting GetCacheSetting(string key)
        {
            foreach (CacheSetting cs in this.CacheSettings)
            {
                if (cs.Key.Equals(key))
                {
                    return cs;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the nine default leagues. Configuration.useNewApi picks which set of ids they
        /// get. The list is only assigned here; it is saved on a later SaveUserLeagues or SaveAll.
        /// </summary>
        private void SetInitialLeagues()
        {
            UserLeagues = new List<League>();

			if(Configuration.useNewApi){
				
				//Save
	            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
	            // The defaults in this branch already use the ids the remap produces, so the flag
	            // is set to stop ReadUserLeagues from mapping them again.
	            ISharedPreferencesEditor editor = prefs.Edit();
	            editor.PutBoolean("datafixed_leagues", true);
	            editor.Commit();

                    League l1 = new League() { LeagueId = "2", LeagueName = "Premier League", AreaName = "England" };
                    UserLeagues.Add(l1);
                    League l2 = new League() { LeagueId = "6", LeagueName = "Primera Division", AreaName = "Spain" };
                    UserLeagues.Add(l2);
                    League l3 = new League() { LeagueId = "8", LeagueName = "Serie A", AreaName = "Italy" };
                    UserLeagues.Add(l3);
                    League l4 = new League() { LeagueId = "3", LeagueName = "Bundesliga", AreaName = "Germany" };
                    UserLeagues.Add(l4);
                    League l5 = new League() { LeagueId = "17", LeagueName = "Eredivisie", AreaName = "Netherlands" };
                    UserLeagues.Add(l5);
                    League l6 = new League() { LeagueId = "4", LeagueName = "Ligue 1", AreaName = "France" };
                    UserLeagues.Add(l6);
                    League l7 = new League() { LeagueId = "20", LeagueName = "Primeira Liga", AreaName = "Portugal" };
                    UserLeagues.Add(l7);
                    League l8 = new League() { LeagueId = "400", LeagueName = "UEFA Champions League", AreaName = "Europe" };
                    UserLeagues.Add(l8);
                    League l9 = new League() { LeagueId = "401", LeagueName = "UEFA Europa League", AreaName= "Europe" };
				UserLeagues.Add(l9);
				
			}else{
				League l1 = new League() { LeagueId = "8", LeagueName = "Premier League", AreaName = "England" };
            	UserLeagues.Add(l1);
            	League l2 = new League() { LeagueId = "7", LeagueName = "Primera Division", AreaName = "Spain" };
            	UserLeagues.Add(l2);
            	League l3 = new League() { LeagueId = "13", LeagueName = "Serie A", AreaName = "Italy" };
            	UserLeagues.Add(l3);
            	League l4 = new League() { LeagueId = "9", LeagueName = "Bundesliga", AreaName = "Germany" };
            	UserLeagues.Add(l4);
            	League l5 = new League() { LeagueId = "1", LeagueName = "Eredivisie", AreaName = "Netherlands" };
            	UserLeagues.Add(l5);
            	League l6 = new League() { LeagueId = "16", LeagueName = "Ligue 1", AreaName = "France" };
            	UserLeagues.Add(l6);
            	League l7 = new League() { LeagueId = "63", LeagueName = "Primeira Liga", AreaName = "Portugal" };
            	UserLeagues.Add(l7);
            	League l8 = new League() { LeagueId = "10", LeagueName = "UEFA Champions League", AreaName = "Europe" };
            	UserLeagues.Add(l8);
            	League l9 = new League() { LeagueId = "18", LeagueName = "UEFA Europa League", AreaName= "Europe" };
				UserLeagues.Add(l9);
			}
			
            
        }

        /// <summary>
        /// Compares by TeamId, not by reference, so a second Team object with the same id is
        /// ignored. Example: with a stored team of id "5", adding another id "5" leaves the count
        /// unchanged.
        /// </summary>
        public void AddTeamToUserTeams(Team t)
        {
            bool exists = false;
            foreach (Team ut in UserTeams)
            {
                if (ut.TeamId.Equals(t.TeamId))
                {
                    exists = true;
                }
            }
            if (!exists)
            {
                UserTeams.Add(t);
            }
        }

        /// <summary>
        /// Matches by TeamId. The loop does not stop at a match, so when several entries share the
        /// id, the index found for the last one is the one removed, and only that one entry goes.
        /// </summary>
        public void RemoveTeamFromUserTeams(Team t)
        {
            bool exists = false;
            int index = -1;
            foreach (Team ut in UserTeams)
            {
                if (ut.TeamId.Equals(t.TeamId))
                {
                    exists = true;
                    index = UserTeams.IndexOf(ut);
                }
            }
            if(exists){
                UserTeams.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns at the first TeamId match, so duplicates do not change the result.
        /// </summary>
        public bool UserTeamExists(Team t)
        {
            foreach (Team ut in UserTeams)
            {
                if (ut.TeamId.Equals(t.TeamId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when no favourite is set; otherwise compares the two TeamId values.
        /// </summary>
        public bool IsFavouriteTeam(Team t)
        {
            if (FavouriteTeam == null)
            {
                return false;
            }

            if (FavouriteTeam.TeamId.Equals(t.TeamId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The argument is not consulted: any favourite is cleared. The team stays in UserTeams,
        /// and the change is stored only by the next SaveFavTeam or SaveUserTeams.
        /// </summary>
        public void RemoveFavouriteTeam(Team t)
        {
            FavouriteTeam = null;
        }

        /// <summary>
        /// Also adds the team to UserTeams unless its id is already there, and stamps
        /// "FavTeamUpdate". Only cache settings are saved here; the favourite and the team list are
        /// stored when SaveUserTeams runs.
        /// </summary>
        public void SetFavouriteTeam(Team t)
        {
            this.FavouriteTeam = t;
            AddTeamToUserTeams(t);

            CacheSetting cs = GetCacheSetting("FavTeamUpdate");
            if (cs == null)
            {
                CacheSetting cs2 = new CacheSetting();
                cs2.Key = "FavTeamUpdate";
                cs2.Date = DateTime.UtcNow;
                this.CacheSettings.Add(cs2);
            }
            else
            {
                cs.Date = DateTime.UtcNow;
            }

            SaveCacheSettings();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes. BitConverter writes dash-separated uppercase hex pairs, and
        /// removing the dashes leaves 40 hex characters for SHA-1's 20 bytes. Example: bytes 0x0A
        /// and 0xFF become "0A-FF" and then "0AFF".
        /// </summary>
        public static string GetSHA1Hash(string val)
        {
            byte[] unicodeText = System.Text.Encoding.UTF8.GetBytes(val);
            SHA1 sha1 = new SHA1Managed();
            byte[] result = sha1.ComputeHash(unicodeText);

            return BitConverter.ToString(result).Replace("-", "");
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the caller returns at once. The catch covers only
        /// building and starting the request; download failures reach the completion handler
        /// through e.Error.
        /// </summary>
        public void SendWebserviceUpdateToken(string deviceId, string deviceToken)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Save settings via Web Service
                    string saveurl = "http://www.pushserver.example/push/myfootball_savesettings_new.php";

                    string app = this.AppName;
                    string prefteams = "";
                    string favteam = "";
                    // One UTC date string, formatted with the invariant culture, goes into both
                    // the hash and the date parameter, so the two always match.
                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string action = "updatetoken";

                    string salt = "YOUR_HASH_SALT";
                    // Hash input is the plain concatenation deviceId, deviceToken, date, teams,
                    // favourite, salt; here the team fields are empty.
                    string hash = GetSHA1Hash("" + deviceId + deviceToken + dates + prefteams + favteam + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += loader_DownloadStringCompletedSendUri;
                    Uri myURI = new Uri(saveurl + "?app=" + app + "&unique_device_id=" + deviceId + "&device_token=" + deviceToken + "&teams_prefs=" + prefteams + "&teams_fav=" + favteam + "&hash=" + hash + "&date=" + dates + "&action=" + action);
                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// Sends the push-enabled team ids and the favourite team id, signed the same way as
        /// SendWebserviceUpdateToken but with an empty action.
        /// </summary>
        public void SendWebserviceSaveSettings(string deviceId, string deviceToken)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Save settings via Web Service
                    string saveurl = "http://www.pushserver.example/push/myfootball_savesettings_new.php";

                    // The id list starts and ends with a colon. Example: enabled ids "12" and "40"
                    // give ":12:40:"; with none enabled it stays ":".
                    string prefteams = ":";
                    string favteam = "";

                    // Iterates a ToArray copy, so changes to UserTeams from other threads during
                    // the loop do not break the enumeration.
                    foreach (Team t in this.UserTeams.ToArray())
                    {
                        if (t.PushEnabled)
                        {
                            prefteams = prefteams + t.TeamId + ":";
                        }
                    }

                    // Without a favourite, the team field is sent empty and enters the hash as an
                    // empty string.
                    if (this.FavouriteTeam != null)
                    {
                        favteam = this.FavouriteTeam.TeamId;
                    }

                    string app = this.AppName;

                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string action = "";
                    string salt = "YOUR_HASH_SALT";
                    string hash = GetSHA1Hash("" + deviceId + deviceToken + dates + prefteams + favteam + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += loader_DownloadStringCompletedSendUri;
                    Uri myURI = new Uri(saveurl + "?app=" + app + "&unique_device_id=" + deviceId + "&device_token=" + deviceToken + "&teams_prefs=" + prefteams + "&teams_fav=" + favteam + "&hash=" + hash + "&date=" + dates + "&action=" + action);
                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// The hash covers deviceId, matchId, date and salt, with no device token. The inline
        /// handler raises OnGetMatchPushSettings whether or not the request fails.
        /// </summary>
        public void SendWebserviceGetMatchPushSettings(string deviceId, string matchId)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Get settings via Web Service
                    string geturl = "http://www.pushserver.example/push/get_matchpushsettings.php";

                    string app = this.AppName;
                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                    string salt = "YOUR_HASH_SALT";
                    string hash = GetSHA1Hash("" + deviceId + matchId + dates + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += (sender, e) => {
                        if (e.Error != null)
                        {
                            if (OnGetMatchPushSettings != null)
                            {
                                OnGetMatchPushSettings(this, new EventArgs());
                            }
                            return;
                        }

                        // Stored before the event is raised, so handlers see the new body.
                        LastPushSettings = e.Result;

                        if (OnGetMatchPushSettings != null)
                        {
                            OnGetMatchPushSettings(this, new EventArgs());
                        }
                    };

                    Uri myURI = new Uri(geturl + "?app=" + app + "&unique_device_id=" + deviceId + "&match_id=" + matchId + "&hash=" + hash + "&date=" + dates);

                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// The hash order is deviceId, deviceToken, matchId, date, pushSettings, pushSoundSettings,
        /// salt, which differs from the order of the query parameters. Any change to either side
        /// must keep this hash order.
        /// </summary>
        public void SendWebserviceSetMatchPushSettings(string deviceId, string deviceToken, string pushSettings, string pushSoundSettings, string matchId)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Save settings via Web Service
                    string saveurl = "http://www.pushserver.example/push/set_matchpushsettings.php";

                    string app = this.AppName;
                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string salt = "YOUR_HASH_SALT";
                    string hash = GetSHA1Hash("" + deviceId + deviceToken + matchId + dates + pushSettings + pushSoundSettings + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += loader_DownloadStringCompletedSendUri;
                    Uri myURI = new Uri(saveurl + "?app=" + app + "&unique_device_id=" + deviceId + "&device_token=" + deviceToken + "&push_settings=" + pushSettings + "&pushsound_settings=" + pushSoundSettings + "&match_id=" + matchId + "&hash=" + hash + "&date=" + dates);

                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// Same pattern as the match variant: the hash covers deviceId, date and salt, the result
        /// goes into GeneralPushSettings, and OnGetGeneralPushSettings fires on success and on
        /// failure.
        /// </summary>
        public void SendWebserviceGetGeneralPushSettings(string deviceId)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Get settings via Web Service
                    string geturl = "http://www.pushserver.example/push/get_generalpushsettings.php";

                    string app = this.AppName;
                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                    string salt = "YOUR_HASH_SALT";
                    string hash = GetSHA1Hash("" + deviceId + dates + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += (sender, e) => {
                        if (e.Error != null)
                        {
                            if (OnGetGeneralPushSettings != null)
                            {
                                OnGetGeneralPushSettings(this, new EventArgs());
                            }
                            return;
                        }

                        GeneralPushSettings = e.Result;

                        if (OnGetGeneralPushSettings != null)
                        {
                            OnGetGeneralPushSettings(this, new EventArgs());
                        }
                    };
                    Uri myURI = new Uri(geturl + "?app=" + app + "&unique_device_id=" + deviceId + "&hash=" + hash + "&date=" + dates);

                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// Like the match setter without matchId; the hash order is deviceId, deviceToken, date,
        /// pushSettings, pushSoundSettings, salt.
        /// </summary>
        public void SendWebserviceSetGeneralPushSettings(string deviceId, string deviceToken, string pushSettings, string pushSoundSettings)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((obj) => {
                try
                {
                    //Save settings via Web Service
                    string saveurl = "http://www.pushserver.example/push/set_generalpushsettings.php";

                    string app = this.AppName;
                    string dates = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string salt = "YOUR_HASH_SALT";
                    string hash = GetSHA1Hash("" + deviceId + deviceToken + dates + pushSettings + pushSoundSettings + salt);

                    WebClient loader = new WebClient();
                    loader.DownloadStringCompleted += loader_DownloadStringCompletedSendUri;
                    Uri myURI = new Uri(saveurl + "?app=" + app + "&unique_device_id=" + deviceId + "&device_token=" + deviceToken + "&push_settings=" + pushSettings + "&pushsound_settings=" + pushSoundSettings + "&hash=" + hash + "&date=" + dates);

                    loader.DownloadStringAsync(myURI);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: " + ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// Shared completion handler for the save-type requests. It raises OnErrorSaveSettings on a
        /// transport error or on one of five exact result strings; any other body, including an
        /// empty one, passes without notice.
        /// </summary>
        private void loader_DownloadStringCompletedSendUri(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (OnErrorSaveSettings != null)
                {
                    OnErrorSaveSettings(this, new EventArgs());
                }
                return;
            }

            if (e.Result.Equals("101") || e.Result.Equals("102") || e.Result.Equals("103") || e.Result.Equals("104") || e.Result.Equals("105"))
            {
                if (OnErrorSaveSettings != null)
                {
                    OnErrorSaveSettings(this, new EventArgs());
                }
            }
        }

    }
}
