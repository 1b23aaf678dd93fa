/*
 * Holds one season's result for a competition: the winner and runner-up team ids and names, plus
 * the season's title and name, as plain get/set properties with no validation.
 */
using System.Json;

namespace MyFootballData
{
	public class Trophy
	{
		/// <summary>
		/// Stays null until set; TrophyLoader stores an empty string here when a season has no
		/// winner element.
		/// </summary>
		string winnerTeamId;

		public string WinnerTeamId
		{
			get { return winnerTeamId; }
			set { winnerTeamId = value; }
		}

		string winnerTeamName;

		public string WinnerTeamName
		{
			get { return winnerTeamName; }
			set { winnerTeamName = value; }
		}

		string runnerUpTeamId;

		public string RunnerUpTeamId
		{
			get { return runnerUpTeamId; }
			set { runnerUpTeamId = value; }
		}

		string runnerUpTeamName;

		public string RunnerUpTeamName
		{
			get { return runnerUpTeamName; }
			set { runnerUpTeamName = value; }
		}

		string seasonTitle;

		public string SeasonTitle
		{
			get { return seasonTitle; }
			set { seasonTitle = value; }
		}

		string seasonName;

		public string SeasonName
		{
			get { return seasonName; }
			set { seasonName = value; }
		}
		
	}
}
