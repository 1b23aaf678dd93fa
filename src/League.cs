/*
 * Describes one competition as filled by LeaguesLoader, plus two selection flags that start false
 * and are toggled by callers.
 */
namespace MyFootballData
{
    public class League
    {
        public League()
        {
            
        }

		private string leagueName;
		public string LeagueName
		{
			get { return leagueName; }
			set { leagueName = value; }
		}
		
		private string areaName;
		public string AreaName
		{
			get { return areaName; }
			set { areaName = value; }
		}
		
		private string leagueId;
		public string LeagueId
		{
			get { return leagueId; }
			set { leagueId = value; }
		}
		
		/// <summary>
		/// Filled from the teamtype attribute on the new API and from soccertype on the old one.
		/// </summary>
		private string soccerType;
		public string SoccerType
		{
			get { return soccerType; }
			set { soccerType = value; }
		}
		
		/// <summary>
		/// Defaults to false implicitly.
		/// </summary>
		private bool selected;
		public bool Selected
		{
			get { return selected; }
			set { selected = value; }
		}
		
		private bool selectedForLive = false;
		public bool SelectedForLive
		{
			get { return selectedForLive; }
			set { selectedForLive = value; }
		}
    }
}
