/*
 * Bundles matches under one league's name, area and id. Matches stays null until a list is
 * assigned, so callers must set it before adding.
 */
using System.Collections.Generic;

namespace MyFootballData
{
	public class MatchGroup
	{
		public MatchGroup ()
		{
		}
		
		private string leagueName;
		public string LeagueName
		{
			get{ return leagueName; }
			set{ leagueName = value; }
		}
		
		private string areaName;
		public string AreaName
		{
			get{ return areaName; }
			set{ areaName = value; }
		}
		
		private string leagueId;
		public string LeagueId
		{
			get{ return leagueId; }
			set{ leagueId = value; }
		}
		
		private List<Match> matches;
		public List<Match> Matches
		{
			get{ return matches; }
			set{ matches = value; }
		}
	}
}
