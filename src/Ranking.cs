/*
 * Holds one ranking row as seventeen string properties with no logic or checks; every value starts
 * null and is stored exactly as assigned.
 */
namespace MyFootballData
{
    public class Ranking {
        private string _rank;
        private string _lastrank;
        private string _clubname;
        private string _zonestart;
        private string _zoneend;
        private string _rankid;
        private string _teamid;
        private string _matches_total;
        private string _matches_won;
        private string _matches_draw;
        private string _matches_lost;
        private string _goals_for;
        private string _goals_against;
        private string _goals_difference;
        private string _points;
        private string _header_width;
        private string _logourl;

        public Ranking () {
			
        }

        /// <summary>
        /// Rank and LastRank are text, so comparing them needs numeric parsing by the caller;
        /// compared as strings, "10" sorts before "9".
        /// </summary>
        public string Rank {
            get { return _rank; }
            set { _rank = value; }
        }
		
        public string LastRank {
            get { return _lastrank; }
            set { _lastrank = value; }
        }

        public string ClubName {
            get { return _clubname; }
            set { _clubname = value; }
        }

        public string ZoneStart {
            get { return _zonestart; }
            set { _zonestart = value; }
        }

        public string ZoneEnd {
            get { return _zoneend; }
            set { _zoneend = value; }
        }
		
        public string RankId {
            get { return _rankid; }
            set { _rankid = value; }
        }
		
        public string TeamId {
            get { return _teamid; }
            set { _teamid = value; }
        }
		
        /// <summary>
        /// The match counts are stored independently, so nothing keeps MatchesTotal equal to won
        /// plus drawn plus lost; 10 total with 6, 2 and 1 is accepted.
        /// </summary>
        public string MatchesTotal {
            get { return _matches_total; }
            set { _matches_total = value; }
        }

        public string MatchesWon {
            get { return _matches_won; }
            set { _matches_won = value; }
        }

        public string MatchesDraw {
            get { return _matches_draw; }
            set { _matches_draw = value; }
        }

        public string MatchesLost {
            get { return _matches_lost; }
            set { _matches_lost = value; }
        }

        public string GoalsFor {
            get { return _goals_for; }
            set { _goals_for = value; }
        }

        public string GoalsAgainst {
            get { return _goals_against; }
            set { _goals_against = value; }
        }

        /// <summary>
        /// Not derived from GoalsFor and GoalsAgainst: with 12 for and 5 against it holds whatever
        /// was assigned, not necessarily "7".
        /// </summary>
        public string GoalsDifference {
            get { return _goals_difference; }
            set { _goals_difference = value; }
        }

        /// <summary>
        /// Points is likewise independent of the match results and holds only what was assigned.
        /// </summary>
        public string Points {
            get { return _points; }
            set { _points = value; }
        }

        public string HeaderWidth {
            get { return _header_width; }
            set { _header_width = value; }
        }
		
        public string LogoUrl {
            get { return _logourl; }
            set { _logourl = value; }
        }
    }
}
