/*
 * Holds a referee's person id and name as plain strings, both null until set.
 */
namespace MyFootballData
{
	public class Referee {
		private string _personid;
		private string _name;

		public Referee () {			
		}

		public string PersonId {
			get { return _personid; }
			set { _personid = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}
	}
}
