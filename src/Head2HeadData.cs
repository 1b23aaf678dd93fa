/*
 * Stores one row of head-to-head figures between two teams, every value kept as the string
 * received. Nothing here parses the numbers or checks that the three percentages add up.
 */
using System;

namespace MyFootballData
{
	public class Head2HeadData
	{
		public Head2HeadData(){ }
		
		/// <summary>
		/// Type is stored as given and is not interpreted anywhere in this class.
		/// </summary>
		private string type;
		public string Type
		{
			get { return type; }
			set { type = value; }
		}
		
		private string matches;
		public string Matches
		{
			get { return matches; }
			set { matches = value; }
		}
		
		/// <summary>
		/// TeamAPercent, TeamBPercent and DrawPercent are independent fields; updating one does not
		/// adjust the others.
		/// </summary>
		private string teamAPercent;
		public string TeamAPercent
		{
			get { return teamAPercent; }
			set { teamAPercent = value; }
		}
		
		private string teamBPercent;
		public string TeamBPercent
		{
			get { return teamBPercent; }
			set { teamBPercent = value; }
		}
		
		private string drawPercent;
		public string DrawPercent
		{
			get { return drawPercent; }
			set { drawPercent = value; }
		}
		
		private string wins;
		public string Wins
		{
			get { return wins; }
			set { wins = value; }
		}
		
		private string draws;
		public string Draws
		{
			get { return draws; }
			set { draws = value; }
		}
		
		private string losses;
		public string Losses
		{
			get { return losses; }
			set { losses = value; }
		}
		
		private string goalsFor;
		public string GoalsFor
		{
			get { return goalsFor; }
			set { goalsFor = value; }
		}
		
		private string goalsAgainst;
		public string GoalsAgainst
		{
			get { return goalsAgainst; }
			set { goalsAgainst = value; }
		}
	}
}
