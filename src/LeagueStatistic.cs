/*
 * Holds one person's line in a league statistics list: identity, team, a count, card tallies and a
 * score.
 */
namespace MyFootballData
{
	public class LeagueStatistic
	{
		
		/// <summary>
		/// Without an explicit constructor, every string field starts null and Score starts at 0.
		/// </summary>
		private string personId;
		public string PersonId
		{
			get{ return personId; }
			set{ personId = value; }
		}
		
		private string name;
		public string Name
		{
			get{ return name; }
			set{ name = value; }
		}
		
		private string country;
		public string Country
		{
			get{ return country; }
			set{ country = value; }
		}
		
		private string position;
		public string Position
		{
			get{ return position; }
			set{ position = value; }
		}
		
		private string teamId;
		public string TeamId
		{
			get{ return teamId; }
			set{ teamId = value; }
		}

		private string teamName;
		public string TeamName
		{
			get{ return teamName; }
			set{ teamName = value; }
		}

	 
		private string count;
		public string Count
		{
			get{ return count; }
			set{ count = value; }
		}
		
		private string yellow;
		public string Yellow
		{
			get{ return yellow; }
			set{ yellow = value; }
		}
		
		private string red;
		public string Red
		{
			get{ return red; }
			set{ red = value; }
		}
		
		/// <summary>
		/// Score is the only numeric field; Count, Yellow and Red remain strings, so sorting or
		/// summing them needs parsing first.
		/// </summary>
		private int score;
		public int Score
		{
			get{ return score; }
			set{ score = value; }
		}
	}
}
