/*
 * Holds a club's contact details, competition position and its recent and upcoming matches; all
 * members are plain settable properties, strings except PushEnabled and the two match lists.
 */
using System.Collections.Generic;

namespace MyFootballData
{
    public class Team
    {
        /// <summary>
        /// Both match lists start empty rather than null, so callers can add to them at once,
        /// though either setter can still replace them with null.
        /// </summary>
        public Team()
        {
            NextMatches = new List<Match>();
            LastMatches = new List<Match>();
        }
        public string TeamId { get; set; }

        public string ClubName { get; set; }

        public string OfficialName { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public string Url { get; set; }

        public string Email { get; set; }

        public string ClubColors { get; set; }

        public string CompetitionTitle { get; set; }

        public string Position { get; set; }

        public string PositionDirection { get; set; }

        public bool PushEnabled { get; set; }

        public List<Match> LastMatches { get; set; }

        public List<Match> NextMatches { get; set; }

        public string VenueId { get; set; }
    }
}
