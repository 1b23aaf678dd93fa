/*
 * Fetches a competition's trophy history over HTTP and turns the XML reply into a list of Trophy
 * objects. GetTrophies starts an asynchronous request, and its callback hands the response stream
 * to ParseTrophiesXML. That method rebuilds Trophies and raises OnTrophiesLoaded. The event fires
 * on success and on failure alike, so handlers must inspect Trophies to tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Json;

namespace MyFootballData
{
	public class TrophyLoader
	{

		List<Trophy> trophies;

		public event EventHandler OnTrophiesLoaded;

		public List<Trophy> Trophies
		{
		  get { return trophies; }
		  set { trophies = value; }
		}

		public void GetTrophies(string leagueId)
		{

			HttpWebRequest request = Configuration.GetWebRequest(Configuration.methodGetTrophies, "comp_id=" + leagueId + "");
			// Start an asynchronous request.
			request.BeginGetResponse(new AsyncCallback(LoadTrophies), request);
		}

		void LoadTrophies(IAsyncResult result)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)result.AsyncState;
				using (var response = request.EndGetResponse(result))
				{
					if (response != null)
					{
						ParseTrophiesXML(response.GetResponseStream());
					}
				}
			}
			catch (Exception ex)
			{
				// A failed request still raises the event, leaving Trophies as it was before this
				// call.
				if (OnTrophiesLoaded != null)
					OnTrophiesLoaded(this, new EventArgs());
			}
		}

		public void ParseTrophiesXML(Stream trophyXML)
		{
			// The list is replaced before parsing, so a parse error leaves an empty or partly
			// filled list rather than the previous one.
			Trophies = new List<Trophy>();

			try
			{

				var xmlDoc = XElement.Load(trophyXML);

				var result = from l in xmlDoc.Descendants("season")
							 select new
							 {
								 // A season without a winner or runnerup element gets empty
								 // strings. A season where that element lacks team_id or
								 // current_name, or where the season lacks title or original_name,
								 // throws and stops all remaining seasons.
								 WinnerTeamId = l.Element("winner") != null ? l.Element("winner").Attribute("team_id").Value : "",
								 WinnerTeamName = l.Element("winner") != null ? l.Element("winner").Attribute("current_name").Value : "",
								 RunnerUpTeamId = l.Element("runnerup") != null ? l.Element("runnerup").Attribute("team_id").Value : "",
								 RunnerUpTeamName = l.Element("runnerup") != null ? l.Element("runnerup").Attribute("current_name").Value : "",
								 SeasonTitle = l.Attribute("title").Value,
								 SeasonName = l.Attribute("original_name").Value
							 };


				foreach (var season in result)
				{
					Trophy trophy = new Trophy();
					trophy.WinnerTeamId = season.WinnerTeamId;
					trophy.WinnerTeamName = season.WinnerTeamName;
					trophy.RunnerUpTeamId = season.RunnerUpTeamId;
					trophy.RunnerUpTeamName = season.RunnerUpTeamName;
					trophy.SeasonName = season.SeasonName;
					trophy.SeasonTitle = season.SeasonTitle;
					Trophies.Add(trophy);
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error: " + ex.Message);
				if (OnTrophiesLoaded != null)
					OnTrophiesLoaded(this, new EventArgs());
				return;
			}
			if (OnTrophiesLoaded != null)
				OnTrophiesLoaded(this, new EventArgs());
		}	
	}

}
