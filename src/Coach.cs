/*
 * Holds a coach's person id and name plus a team id and team name as plain strings, with no
 * checks; a new instance has every property null.
 */
namespace MyFootballData
{
	public class Coach {
		private string _personid;
		private string _name;
		private string _teamname;
		private string _teamid;

		public Coach () {			
		}

		public string PersonId {
			get { return _personid; }
			set { _personid = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}
		
		public string TeamName {
			get { return _teamname; }
			set { _teamname = value; }
		}

		public string TeamId {
			get { return _teamid; }
			set { _teamid = value; }
		}
	}
}
