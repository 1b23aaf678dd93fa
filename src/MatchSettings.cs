namespace MyFootballData
{
	public class MatchSettings
	{
		/// <summary>
		/// Starts at game week 0 with an empty cup round id; MatchesGoUp starts false as a bool
		/// default.
		/// </summary>
		public MatchSettings ()
		{
			this.ActiveGameWeek = 0;
			this.LastCupRoundId = "";
		}
		
		private static MatchSettings instance = null;
		public static MatchSettings I
	    {
			get
			{
		    	if(instance == null)
		    	{
		    		instance = new MatchSettings();
		    	}
		    	return instance;
			}
	    }
		
		private int activeGameWeek;
		public int ActiveGameWeek
		{
			get { return this.activeGameWeek; }
			set { this.activeGameWeek = value; }
	    }
		
		private string lastCupRoundId = "";
		public string LastCupRoundId
		{
			get { return this.lastCupRoundId; }
			set { this.lastCupRoundId = value; }
	    }
		
		private bool matchesGoUp;
		public bool MatchesGoUp
		{
			get { return this.matchesGoUp; }
			set { this.matchesGoUp = value; }
	    }
	}
}
