/*
 * Downloads the competition list and turns it into League objects. GetLeagues starts an
 * asynchronous request through Configuration.GetWebRequest. The LoadLeagues callback ends that
 * request and hands the stream to one of two parsers, chosen by useNewApi. Each parser builds
 * leagues sorted by area, stores them in Leagues and raises OnLeaguesDownloaded, so subscribers
 * read Leagues inside their handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Net;

namespace MyFootballData
{
    public class LeaguesLoader
    {
        public LeaguesLoader() 
        {
            
        }

		private List<League> leagues;
		public List<League> Leagues
		{
			get { return leagues; }
			set { leagues = value; }
		}
		
		/// <summary>
		/// Raised after any parse, including a failed one that leaves an empty list. It is also
		/// raised when the request fails, in which case Leagues keeps its previous value, which is
		/// null on first use.
		/// </summary>
		public event EventHandler OnLeaguesDownloaded;
		
		public void GetLeagues()
		{
			if (Configuration.useNewApi)
			{
				HttpWebRequest webRequest = Configuration.GetWebRequest (Configuration.methodCompetitions, "");
				webRequest.BeginGetResponse (new AsyncCallback (LoadLeagues), webRequest);
			}
			else
			{
				// The old API needs the authorized=yes query; the new one sends no parameters.
				HttpWebRequest webRequest = Configuration.GetWebRequest(Configuration.methodCompetitions, "authorized=yes");
				webRequest.BeginGetResponse(new AsyncCallback(LoadLeagues), webRequest);
			}
		}
		
		private void LoadLeagues(IAsyncResult result)
		{
			try
			{
				// GetLeagues passed the request as the async state, so it can be recovered here to
				// end the call.
				HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
				using(WebResponse response = webRequest.EndGetResponse(result))
				{
					if(response != null)
					{
						if(Configuration.useNewApi)
						{
							ParseLeaguesXMLNew(response.GetResponseStream());
						}
						else
						{
							ParseLeaguesXML(response.GetResponseStream());	
						}
					}
				}
			}
			catch(Exception)
			{
				if(OnLeaguesDownloaded != null)
				{
					this.OnLeaguesDownloaded(this, new EventArgs());
				}
			}
		}
		
		
		public void ParseLeaguesXMLNew(Stream leagueXML)
		{	
			List<League> returnLeagues = new List<League>();
			
			try
			{
				XElement xelement = XElement.Load(leagueXML);
			
				var leagues = from l in xelement.Descendants("competition")
					select new League{LeagueName = l.Attribute("name").Value, LeagueId = l.Attribute("competition_id").Value, SoccerType = l.Attribute("teamtype").Value, AreaName = l.Attribute("area_name").Value};
				// OrderBy is stable, so leagues in the same area keep their document order.
				returnLeagues = leagues.OrderBy(l => l.AreaName).ToList();
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
			}
			
			this.Leagues = returnLeagues;
			
			if(OnLeaguesDownloaded != null)
			{
				this.OnLeaguesDownloaded(this, new EventArgs());
			}
		}
		
		public void ParseLeaguesXML(Stream leagueXML)
		{	
			List<League> returnLeagues = new List<League>();
			
			try
			{
				XElement xelement = XElement.Load(leagueXML);
			
				var leagues = from l in xelement.Descendants("competition")
					select new League{LeagueName = l.Attribute("name").Value, LeagueId = l.Attribute("competition_id").Value, SoccerType = l.Attribute("soccertype").Value, AreaName = l.Attribute("area_name").Value};
				returnLeagues = leagues.OrderBy(l => l.AreaName).ToList();
				
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
			}
			
			this.Leagues = returnLeagues;
			
			if(OnLeaguesDownloaded != null)
			{
				this.OnLeaguesDownloaded(this, new EventArgs());
			}
		}
    }
}
