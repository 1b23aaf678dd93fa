/*
 * Same shape as Injury: a suspended person's id and name tied to a team id, all unvalidated
 * strings.
 */
namespace MyFootballData
{
    public class Suspension
    {
        public Suspension()
        {
			
		}

		private string _personid;
		private string _name;
		private string _teamid;

		public string PersonId {
			get { return _personid; }
			set { _personid = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public string TeamId {
			get { return _teamid; }
			set { _teamid = value; }
		}
	}
}
