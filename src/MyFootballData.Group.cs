/*
 * Holds a group's id and name with its list of Ranking rows; the constructor leaves Rankings null
 * until a list is assigned.
 */
using System.Collections.Generic;

namespace MyFootballData
{
	public class Group {
		private string _id;
		private string _name;

		private List<Ranking> _rankings;
		
		public Group () {			
		}

		public string Id {
			get { return _id; }
			set { _id = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public List<Ranking> Rankings {
			get { return _rankings; }
			set { _rankings = value; }
		}
	}
}
