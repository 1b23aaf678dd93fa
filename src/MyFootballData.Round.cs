/*
 * Holds one round's id and name with its groups, rankings and four per-player statistic lists.
 * StatisticsLoader fills it: ParseRoundsXML sets only Id and Name, ParseStatisticsXML appends to
 * the four statistic lists, and ParseStatisticsXMLNew replaces Goals with a fresh list.
 */
using System.Collections.Generic;

namespace MyFootballData
{
	public class Round {
		private string _id;
		private string _name;
		
		private List<Group> _groups;
		private List<Ranking> _rankings;
		private List<LeagueStatistic> _yellowcards;
		private List<LeagueStatistic> _redcards;
		private List<LeagueStatistic> _goals;
		private List<LeagueStatistic> _assists;
		
		/// <summary>
		/// The four statistic lists start empty because ParseStatisticsXML appends to them with
		/// AddRange; Groups and Rankings stay null until assigned.
		/// </summary>
		public Round () {
			YellowCards = new List<LeagueStatistic>();
			RedCards = new List<LeagueStatistic>();
			Goals = new List<LeagueStatistic>();
			Assists = new List<LeagueStatistic>();
		}

		public string Id {
			get { return _id; }
			set { _id = value; }
		}

		public string Name {
			get { return _name; }
			set { _name = value; }
		}
		
		public List<Group> Groups {
			get { return _groups; }
			set { _groups = value; }
		}
		
		public List<Ranking> Rankings {
			get { return _rankings; }
			set { _rankings = value; }
		}
		
		public List<LeagueStatistic>  YellowCards {
			get { return _yellowcards; }
			set { _yellowcards = value; }
		}

		public List<LeagueStatistic>  RedCards {
			get { return _redcards; }
			set { _redcards = value; }
		}
		
		public List<LeagueStatistic>  Goals {
			get { return _goals; }
			set { _goals = value; }
		}
		
		public List<LeagueStatistic>  Assists {
			get { return _assists; }
			set { _assists = value; }
		}
	}
}
