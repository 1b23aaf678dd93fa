/*
 * Holds a team's season, competition, position and form figures as plain strings, with no logic;
 * nothing here converts or checks the values.
 */
namespace MyFootballData
{
    public class TeamStats
    {
        public string TeamId { get; set; }

        public string ClubName { get; set; }

        public string SeasonTitle { get; set; }

        public string CompetitionTitle { get; set; }

        public string Position { get; set; }

        public string PositionDirection { get; set; }

        public string FormType { get; set; }

        public string FormTotalMatches { get; set; }

        public string FormWonPercent { get; set; }

        public string FormLostPercent { get; set; }

        public string FormDrawPercent { get; set; }

        public string FormCleanSheets { get; set; }
    }
}
