/*
 * Holds the state of one live football match and turns some of its values into display text.
 * Nearly every member is a plain property over a private field, with no validation or change
 * notification. Scores, minutes, dates and times are kept as strings and are parsed only inside
 * the display helpers at the end. The constructor sets the change marker and both extra-time
 * scores, and the score helpers rely on those defaults. The date and time helpers catch parse
 * failures and return an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MyFootballData
{
    // A specific football match.
    //
    // No attempt has been made to make this class suitable for data-binding or list-apps.
    // It is intended only to store live match data.

    public class Match
    {
        League         _league;
        Round          _round;
        Venue          _venue;
        Referee        _referee;
        Attendance     _attendance;
        /// <summary>
        /// No list is created here, so each list property stays null until a caller assigns one.
        /// </summary>
        List<Coach>   _coaches;
        List<LineUp>   _lineUps;
        List<LineUp>   _subsBench;
        List<Event>    _goalEvents;
        List<Event>    _assistEvents;
        List<Event>    _subEvents;
        List<Event>    _bookingEvents;
        List<Event>    _otherEvents;
        List<Event>    _penaltyShootoutEvents;
        List<Event>    _changedEvents;
        List<MatchStat> _matchStats;

        MatchChangeEvent _matchChangeEvent;

        string _teamA;
        string _teamB;
        string _teamAId;
        string _teamBId;
        /// <summary>
        /// Scores are kept as the raw strings that were supplied; only the extra-time values are
        /// parsed, and only for display.
        /// </summary>
        string _teamAScore;
        string _teamBScore;

        string _matchId;
        string _status;
        string _minute;
        string _minuteExtra;
        string _matchDate;
        string _matchTime;
        string _teamAHTScore;
        string _teamBHTScore;
        string _teamAETScore;
        string _teamBETScore;
        string _teamAPSScore;
        string _teamBPSScore;

        public Match()
        {
            // The extra-time scores start as "" rather than null because the score display helpers
            // treat exactly "" as meaning there is no extra-time score. A null would skip that
            // check and go to the integer conversion instead, so callers should also use "" when
            // clearing them.
            MatchChangeEvent = MyFootballData.MatchChangeEvent.None;
            TeamAETScore = "";
            TeamBETScore = "";
        }
        public League League { get { return _league; } set { _league = value; } }
        public Round Round { get { return _round; } set { _round = value; } }
        public Venue Venue { get { return _venue; } set { _venue = value; } }
        public Referee Referee { get { return _referee; } set { _referee = value; } }
        public Attendance Attendance { get { return _attendance; } set { _attendance = value; } }
        public List<Coach> Coaches { get { return _coaches; } set { _coaches = value; } }
        public List<LineUp> LineUps { get { return _lineUps; } set { _lineUps = value; } }
        public List<LineUp> SubsBench { get { return _subsBench; } set { _subsBench = value; } }
        public List<Event> GoalEvents { get { return _goalEvents; } set { _goalEvents = value; } }
        public List<Event> AssistEvents { get { return _assistEvents; } set { _assistEvents = value; } }
        public List<Event> SubEvents { get { return _subEvents; } set { _subEvents = value; } }
        public List<Event> BookingEvents { get { return _bookingEvents; } set { _bookingEvents = value; } }
        public List<Event> OtherEvents { get { return _otherEvents; } set { _otherEvents = value; } }
        public List<Event> PenaltyShootoutEvents { get { return _penaltyShootoutEvents; } set { _penaltyShootoutEvents = value; } }
        public List<Event> ChangedEvents { get { return _changedEvents; } set { _changedEvents = value; } }
        public List<MatchStat> MatchStats { get { return _matchStats; } set { _matchStats = value; } }
        public MatchChangeEvent MatchChangeEvent { get { return _matchChangeEvent; } set { _matchChangeEvent = value; } }
        public string TeamA { get { return _teamA; } set { _teamA = value; } }
        public string TeamB { get { return _teamB; } set { _teamB = value; } }
        public string TeamAId { get { return _teamAId; } set { _teamAId = value; } }
        public string TeamBId { get { return _teamBId; } set { _teamBId = value; } }
        public string TeamAScore { get { return _teamAScore; } set { _teamAScore = value; } }
        public string TeamBScore { get { return _teamBScore; } set { _teamBScore = value; } }
        public string MatchId { get { return _matchId; } set { _matchId = value; } }
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
            }
        }
        public string Minute { get { return _minute; } set { _minute = value; } }
        public string MinuteExtra { get { return _minuteExtra; } set { _minuteExtra = value; } }
        public string MatchDate { get { return _matchDate; } set { _matchDate = value; } }
        public string MatchTime { get { return _matchTime; } set { _matchTime = value; } }
        public string TeamAHTScore { get { return _teamAHTScore; } set { _teamAHTScore = value; } }
        public string TeamBHTScore { get { return _teamBHTScore; } set { _teamBHTScore = value; } }
        public string TeamAETScore { get { return _teamAETScore; } set { _teamAETScore = value; } }
        public string TeamBETScore { get { return _teamBETScore; } set { _teamBETScore = value; } }
        public string TeamAPSScore
        {
            get { return _teamAPSScore; }
            set
            {
                _teamAPSScore = value;
            }
        }
        public string TeamBPSScore
        {
            get { return _teamBPSScore; }
            set
            {
                _teamBPSScore = value;
            }
        }
        /// <summary>
        /// Set separately from the MatchDate and MatchTime strings, and nothing in this class keeps
        /// it in step with them; the display helpers below parse the strings and never read this
        /// value.
        /// </summary>
        DateTime _matchDateTime;
        public DateTime MatchDateTime { get { return _matchDateTime; } set { _matchDateTime = value; } }

        //
        // Convenience functions.
        //

        // Helper to return a display-ready version of the match minute, eg "24'", "45'+2", or "HT".
        public string MatchMinute()
        {
            string min = "";

            // "Break" is checked before any minute formatting, so it shows as "HT" even when
            // MinuteExtra has a value.
            if (Minute != null && Minute.Equals("Break"))
            {
                return "HT";
            }
            // With Minute "45" and MinuteExtra "2" this gives "45'+2"; with Minute "24" and no
            // extra it gives "24'". A null Minute that is not a break shows as just "'".
            if (!String.IsNullOrEmpty(MinuteExtra))
            {
                min = Minute + "'+" + MinuteExtra;
            }
            else
            {
                min = Minute + "'";
            }

            return min;
        }
        public string MatchTimeText()
        {
            string tr = "";

            try
            {
                // Parsing uses the current culture. A time with no offset or zone parses as
                // unspecified, and ToLocalTime treats that as UTC. For example, "19:45" becomes
                // "20:45" on a device at UTC+1. A parse failure writes a console message and
                // returns "".
                tr = DateTime.Parse(MatchTime, CultureInfo.CurrentCulture).ToLocalTime().ToString("HH:mm");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error parsing datetime");
            }

            return tr;
        }
        // eg Mon 7 Dec
        public string MatchDateDisplay()
        {
            string tr = "";
            try
            {
                // Date and time are joined so the combined value is shifted to local time. Near
                // midnight the day can change: 23:30 UTC becomes the next day on a UTC+2 device.
                // Day and month names come from the current culture, because ToString is given no
                // culture. Failures return "" without any message.
                tr = DateTime.Parse(MatchDate + " " + MatchTime, CultureInfo.InvariantCulture).ToLocalTime().ToString("ddd d MMM");
            }
            catch (Exception ex) { }
            return tr;
        }
        public string MatchDateDisplayShort()
        {
            string tr = "";
            try
            {
                // This uses the same parse and local shift as MatchDateDisplay, with a numeric
                // month, so 7 December shows as "Mon 7-12".
                tr = DateTime.Parse(MatchDate + " " + MatchTime, CultureInfo.InvariantCulture).ToLocalTime().ToString("ddd d-M");
            }
            catch (Exception ex) { }
            return tr;
        }
        public string TeamAScoreDisplay()
        {
            // Show the extra-time score when one is available.
            string tr = "";
            // A non-empty extra-time score is run through an integer round trip, so "02" or " 2"
            // displays as "2". A non-numeric value falls back to the regular score instead of
            // showing the bad text.
            if (TeamAETScore != "")
            {
                try
                {
                    tr = Convert.ToInt32(TeamAETScore).ToString();
                }
                catch (Exception ex)
                {
                    return TeamAScore;
                }
            }
            else
            {
                tr = TeamAScore;
            }

            return tr;
        }
        public string TeamBScoreDisplay()
        {
            // Show the extra-time score when one is available.
            string tr = "";
            // This mirrors TeamAScoreDisplay for team B, so the two sides are chosen
            // independently. If only one team has an extra-time value, one side can show an
            // extra-time score while the other shows its regular score.
            if (TeamBETScore != "")
            {
                try
                {
                    tr = Convert.ToInt32(TeamBETScore).ToString();
                }
                catch (Exception ex)
                {
                    return TeamBScore;
                }
            }
            else
            {
                tr = TeamBScore;
            }

            return tr;
        }
    }
}
