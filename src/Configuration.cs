/*
 * Static settings and request helpers for the data service. Every request carries a method header
 * naming the API call and an h header that GetPasswordHash builds by MD5-hashing that name
 * followed by the shared password. The useNewApi flag is read on each call and picks between the
 * two base page URLs and the two image hosts. LeaguesLoader also reads it when choosing its
 * parser.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Net;

namespace MyFootballData
{
	public class Configuration
	{	
		public Configuration ()
		{
			
		}
		
		////////////////////////////////////////////////////////////
		// Params
		////////////////////////////////////////////////////////////
		public static string dsgUser = "exampleclient";
		public static string dsgKey = "YOUR_DSG_API_KEY";
		public static string dsgLoginUser = "exampleclient";
		public static string dsgLoginPass = "YOUR_DSG_PASSWORD";
		public static string loginUser = "exampleuser";
		public static string loginPass = "YOUR_LOGIN_PASSWORD";
		
		/// <summary>
		/// Parameters are appended right after the trailing question mark, so callers pass a bare
		/// query such as authorized=yes.
		/// </summary>
		public static string baseUrl = "http://service.example/app/GetData.aspx?";
		public static string baseUrlNew = "http://service.example/app/GetDataNew.aspx?";
		public static string baseDSGUrl = "http://api.datasportsgroup.com/clients/exampleclient/";
		public static string baseImageUrl = "http://cache.images.globalsportsmedia.com/soccer/teams/150x150/";
		public static string baseDSGImageUrl = "http://www.datasportsgroup.com/images/clubs/200x200/";
		public static string basePlayerImageUrl = "http://cache.images.globalsportsmedia.com/soccer/players/150x150/";
		public static string baseDSGPlayerImageUrl = "http://www.datasportsgroup.com/images/players/150x150/";		
		
		public static string methodCompetitions = "get_competitions";
		public static string methodGetMatchesLive = "get_matches_live";
		public static string methodGetMatches = "get_matches";
		public static string methodGetHead2Head = "get_head_2_head_statistics";
		public static string methodGetMatchStats = "get_match_statistics";
		public static string methodGetSeasons = "get_seasons";
		public static string methodGetTables = "get_tables";
		public static string methodGetTeams = "get_teams";
		public static string methodGetTeamStatistics = "get_team_statistics";
		public static string methodGetSquad = "get_squads";
		public static string methodGetCareer = "get_career";
		public static string methodGetRounds = "get_rounds";
		public static string methodGetPlayerStatistics = "get_player_statistics";
		public static string methodGetTransfers = "get_transfers";
		public static string methodGetVenues = "get_venues";
		public static string methodGetInjuries = "get_injuries";
		public static string methodGetSuspensions = "get_suspensions";
		public static string methodGetFormation = "get_match_formations";
		public static string methodGetTrophies = "get_trophies";
		public static string methodGetTopscorers = "get_topscorers";
		public static string methodGetTeam = "get_team";
		public static string methodGetSquadNew = "get_squad";
		public static string methodGetPeople = "get_peoples";
		public static string methodGetVenue = "get_venue";
		public static string methodGetHead2HeadNew = "get_head2head";
		
		public static string methodLiveNew = "get_matches_day";
		
		/// <summary>
		/// Static and mutable: changing it redirects requests and image URLs built afterwards, but
		/// not ones already created.
		/// </summary>
		public static bool useNewApi = true;
		
		/// <summary>
		/// Appended to the method name before hashing, so changing it alters every h header.
		/// </summary>
		public static string password = "YOUR_API_SECRET";
		
		
		////////////////////////////////////////////////////////////
		// Helper functions
		////////////////////////////////////////////////////////////
		
		/// <summary>
		/// For use in XML service
		/// </summary>
		/// <param name="ToHash"></param>
		/// <returns></returns>
		public static string Hash(string ToHash)
		{	
			// ASCII gives exactly one byte per char, so a buffer of ToHash.Length fits. Characters
			// outside ASCII are encoded as '?' and so hash the same as a literal question mark.
			System.Text.Encoder encoder = System.Text.Encoding.ASCII.GetEncoder();
			byte[] toHashBytes = new byte[ToHash.Length];
			encoder.GetBytes(ToHash.ToCharArray(), 0, ToHash.Length, toHashBytes, 0, true);
			
			var md5 = new MD5CryptoServiceProvider();
			byte[] result = md5.ComputeHash(toHashBytes);
			
			// BitConverter yields dash-separated uppercase pairs; stripping the dashes and
			// lowering gives the 32-character lowercase hex form of the 16-byte digest.
			return BitConverter.ToString(result).Replace("-", "").ToLower();
		}
		
		/// <summary>
		/// Password hash
		/// </summary>
		/// <param name="method">API method</param>
		/// <returns></returns>
		public static String GetPasswordHash(String method)
		{	
			// Example: get_teams is hashed as get_teams immediately followed by the password, with
			// no separator.
			return Hash (method + password);
		}
		
		/// <summary>
		/// Return a webclient for the specified method and parameters.
		/// </summary>
		/// <param name="method"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static WebClient GetWebClient(String method, String parameters)
		{	
			WebClient wc = new WebClient();
			wc.Headers.Add("h", GetPasswordHash(method));
			wc.Headers.Add("method", method);
			
			Uri uri = new Uri(baseUrl + parameters);
			if(useNewApi)
			{
				uri = new Uri(baseUrlNew + parameters);
			}
	
			// Starts the download before returning, so the caller gets a client whose request is
			// already in flight.
			wc.DownloadStringAsync(uri);
			
			
			return wc;
		}
		
		public static HttpWebRequest GetWebRequest(String method, String parameters)
		{
			Uri uri = new Uri(baseUrl + parameters);
			if(useNewApi)
			{
				uri = new Uri(baseUrlNew + parameters);
			}
			
			// Unlike GetWebClient, nothing is sent here; the caller starts the request, as
			// LeaguesLoader does.
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
			webRequest.Headers.Add("h", GetPasswordHash(method));
			webRequest.Headers.Add("method", method);
			return webRequest;
		}
		
		public static string GetImageUrl(string teamId)
		{
			if(useNewApi)
			{
				// Example: team 123 on the new API gives baseDSGImageUrl followed by 123.png; both
				// team hosts use .png.
				return baseDSGImageUrl + teamId + ".png";
			}
			return baseImageUrl + teamId + ".png";
		}
		
		public static string GetPlayerImageUrl(string playerId)
		{
			if(useNewApi)
			{
				return baseDSGPlayerImageUrl + playerId + ".png";
			}
			// Only the old player host uses .jpg; the new one uses .png.
			return basePlayerImageUrl + playerId + ".jpg";
		}
		
		/// <summary>
		/// For testing purpose
		/// </summary>
		/// <param name="log"></param>
		public static void RemoteLog (string log)
		{	
			WebClient wc = new WebClient ();
			
			string device = "device";
			
			// EscapeDataString keeps characters such as & or spaces in the log from breaking the
			// query; the response is never read.
			Uri uri = new Uri("http://logs.example/tmp/ipadlog.php?device=" + device + "&log=" + Uri.EscapeDataString(log));
			wc.DownloadStringAsync(uri);
		}
	}
}
