/*
 * Builds short share texts for matches, teams, leagues and news, turning names into hashtags by
 * lowercasing them and removing spaces.
 */
using System;

namespace MyFootballData
{
	public class TwitterMessageHelper
	{
		public TwitterMessageHelper()
		{
		}

		public static string GetMatchDetailTwitter(Match m)
		{
			var time = "";
			// Only the exact, case-sensitive status "Fixture" shows date and time; any other
			// status shows the score.
			if (m.Status.Equals("Fixture"))
			{
				string timeH = m.MatchTimeText();
				string date = m.MatchDateDisplay();
				time = date + " " + timeH;
			}
			else
			{
				time = m.TeamAScoreDisplay() + " - " + m.TeamBScoreDisplay();
			}
			// For example, teams "Real Madrid" and "Getafe" give "#realmadrid #getafe " followed
			// by the time or score.
			return "#" + m.TeamA.ToLower().Replace(" ", "") + " #" + m.TeamB.ToLower().Replace(" ", "") + " " + time;
		}

		public static string GetTeamDetailTwitter(Team t)
		{
			var comp = "";
			// A null or empty competition title drops the " playing in" clause entirely.
			if (!String.IsNullOrEmpty(t.CompetitionTitle))
				comp = " playing in #" + t.CompetitionTitle.ToLower().Replace(" ", "") + "";
			return "I'm checking #" + t.ClubName.ToLower().Replace(" ", "") + "" + comp;

		}

		public static string GetFavTeamTwitter(Team t)
		{
			return "My favourite team is #" + t.ClubName.ToLower().Replace(" ", "");

		}

		public static string GetTablesTwitter(League l)
		{
			return "I'm checking the tables of #" + l.LeagueName.ToLower().Replace(" ", "") + " in #" + l.AreaName.ToLower().Replace(" ", "");
		}

		public static string GetMatchesTwitter(League l)
		{
			return "I'm checking the matches of #" + l.LeagueName.ToLower().Replace(" ", "") + " in #" + l.AreaName.ToLower().Replace(" ", "");
		}

		public static string GetLiveTwitter(string matchescount)
		{
			// The text ends with " in " including its trailing space, and nothing follows it here.
			return "There are " + matchescount + " matches #live in ";
		}

		public static string GetNewsTwitter(NewsItem news)
		{
			return "I'm reading " + news.Title + " in ";
		}
	}
}
