/*
 * Assigns a person to a team with a position label, every field a plain string set by the caller.
 */
namespace MyFootballData
{
	public class LineUp
	{
		public LineUp ()
		{
		}
		
		private string person;
		public string Person
		{
			get{ return person; }
			set{ person = value; }
		}
		
		private string personId;
		public string PersonId
		{
			get{ return personId; }
			set{ personId = value; }
		}
		
		private string teamId;
		public string TeamId
		{
			get{ return teamId; }
			set{ teamId = value; }
		}
		
		private string position;
		public string Position
		{
			get{ return position; }
			set{ position = value; }
		}
	}
}
