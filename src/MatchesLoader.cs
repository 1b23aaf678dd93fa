/*
 * Requests football match data over HTTP and turns the XML replies into Match and MatchGroup
 * objects, which callers read through Matches and GroupMatches. Each public Get method builds a
 * request through Configuration, picks its query parameters by Configuration.useNewApi, and starts
 * it asynchronously. The reply arrives in one of the Load callbacks, which passes the response
 * stream to a parser for the new or the old XML format. The parsers replace one of the two shared
 * lists and raise OnMatchesDownloaded, which tells callers the results are ready, even when they
 * are partial or unchanged. Season lookups take two stages: GetMatchesBetweenNew stores a date
 * window, and ParseRoundsGameweek combines it with the values reached through MatchSettings.I to
 * choose the round or gameweek requests that follow.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Globalization;

namespace MyFootballData
{
    /// <summary>
    /// Holds the latest parse results and the date window. One instance can have several requests
    /// in flight at once, and their callbacks, which may run on threads other than the caller's,
    /// all write to the same fields.
    /// </summary>
    public class MatchesLoader
    {
        /// <summary>
        /// Backing list for Matches. It stays null until ParseMatchesSimpleXMLNew,
        /// ParseMatchesSimpleXML or ParseMatchesXML stores a result, or until a caller assigns it.
        /// </summary>
        List<Match> fMatches;
        /// <summary>
        /// Backing list for GroupMatches. It stays null until ParseMatchesGroupXMLNew,
        /// ParseMatchesGroupXML or ParseMatchesDetailXMLNew stores a result, or until a caller
        /// assigns it.
        /// </summary>
        List<MatchGroup> fMatchGroups;
        /// <summary>
        /// Start of the date window. GetMatchesBetweenNew writes it, and so does the last-round
        /// fallback in ParseRoundsGameweek. The round overlap test reads it, and so does
        /// ParseMatchesSimpleXMLNew when filterDates is true. Only its date part is ever compared.
        /// </summary>
        public DateTime startDate;
        /// <summary>
        /// Inclusive end of the date window, with the same writers and readers as startDate. The
        /// last-round fallback in ParseRoundsGameweek sets it to seven days after startDate.
        /// </summary>
        public DateTime endDate;

        /// <summary>
        /// Raised after every parse that runs, including one that failed partway, and when the
        /// request itself fails, with Matches and GroupMatches unchanged.
        /// </summary>
        public event EventHandler OnMatchesDownloaded;

        /// <summary>
        /// Leaves both lists null, so callers that read Matches or GroupMatches before any parse
        /// has finished get null.
        /// </summary>
        public MatchesLoader()
        {
        }

        /// <summary>
        /// Each parse assigns a new list instead of adding to the old one. With several requests in
        /// flight, the value seen is the one from the reply parsed last, not a merge of all of
        /// them.
        /// </summary>
        public List<Match> Matches
        {
            get { return this.fMatches; }
            set { this.fMatches = value; }
        }

        /// <summary>
        /// Replaced, not merged, by each grouped parse. ParseMatchesDetailXMLNew also writes here,
        /// even though it returns a flat list.
        /// </summary>
        public List<MatchGroup> GroupMatches
        {
            get { return this.fMatchGroups; }
            set { this.fMatchGroups = value; }
        }

        /// <summary>
        /// Asks for the matches being played now. Both API variants send the reply to
        /// LoadMatchesGroup, so the result lands in GroupMatches and Matches is left untouched.
        /// </summary>
        public void GetMatchesLive()
        {
            // LoadMatchesGroup reads Configuration.useNewApi again when the reply arrives. If the
            // flag changes while the request is pending, the reply is handed to the parser for the
            // other format.
            if (Configuration.useNewApi)
            {
                HttpWebRequest wr = Configuration.GetWebRequest(Configuration.methodLiveNew, "playing=yes");

                wr.BeginGetResponse(new AsyncCallback(LoadMatchesGroup), wr);
            }
            else
            {
                // The old API takes separate flags for live-only, minute and detailed data. The
                // old grouped parser reads minute and minute_extra on every match with no
                // fallback, so a match without them ends that parse in its catch.
                HttpWebRequest wr = Configuration.GetWebRequest(Configuration.methodGetMatchesLive, "now_playing=yes&minutes=yes&detailed=yes");

                wr.BeginGetResponse(new AsyncCallback(LoadMatchesGroup), wr);
            }
        }

        /// <summary>
        /// Requests every match on one calendar day. The format string keeps only the date, so the
        /// time of day in the argument has no effect.
        /// </summary>
        public void GetMatchesToday(DateTime date)
        {
            // The invariant culture uses the Gregorian calendar and fixed digits, so the parameter
            // always has a four-digit year and two-digit month and day joined by hyphens, whatever
            // the user's culture is.
            String formatedDate = date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            if (Configuration.useNewApi)
            {
                HttpWebRequest wr = Configuration.GetWebRequest(Configuration.methodLiveNew, "day=" + formatedDate);
                // This uses the same callback as the live request, so a day view also ends up in
                // GroupMatches.
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesGroup), wr);
            }
            else
            {
                // The old API needs now_playing=no here so that the day's finished and upcoming
                // matches are returned, not only the live ones.
                HttpWebRequest wr = Configuration.GetWebRequest(Configuration.methodGetMatchesLive, "now_playing=no&minutes=yes&detailed=no&date=" + formatedDate);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesGroup), wr);
            }
        }

        /// <summary>
        /// Completion callback for the live and day requests. It ends the request, hands the
        /// response stream to the grouped parser for the current API, and disposes the response
        /// only after that parser returns.
        /// </summary>
        void LoadMatchesGroup(IAsyncResult result)
        {
            try
            {
                // AsyncState holds the request that was passed to BeginGetResponse, so the
                // callback can end it without keeping a field.
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                // EndGetResponse throws on HTTP errors and network failures. The catch below raises
                // the event for those, and GroupMatches keeps its previous value.
                using (WebResponse r = request.EndGetResponse(result))
                {
                    if (r != null)
                    {
                        if (Configuration.useNewApi)
                        {
                            // Both grouped parsers catch their own errors and raise the event
                            // themselves, so the catch below only handles failures in ending the
                            // request or in reaching the stream.
                            this.ParseMatchesGroupXMLNew(r.GetResponseStream());
                        }
                        else
                        {
                            this.ParseMatchesGroupXML(r.GetResponseStream());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Handlers called from here see GroupMatches exactly as it was before this
                // request.
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the ISO 8601 week number, from 1 to 53. Weeks start on Monday, and week 1 is the
        /// week that holds the year's first Thursday, so days at the turn of a year can belong to a
        /// week of the neighbouring year.
        /// </summary>
        public static int GetIso8601WeekOfYear(System.DateTime time)
        {
            return ISOWeek.GetWeekOfYear(time);
        }

        /// <summary>
        /// Starts the two-stage season lookup. The window is stored first, then the season's round
        /// list is requested, and ParseRoundsGameweek later decides what to load. Under the old API
        /// nothing is stored or requested, and no event is raised.
        /// </summary>
        public void GetMatchesBetweenNew(string season, int gameweek, DateTime startDate, DateTime endDate)
        {
            HttpWebRequest wr = null;

            if (Configuration.useNewApi)
            {
                // These are stored before the request starts because the callback reads the
                // fields. A second call made before the first reply arrives overwrites the window
                // that both replies will then use.
                this.startDate = startDate;
                this.endDate = endDate;
                // The reply goes to LoadRoundsGameWeek, which starts further requests itself
                // instead of storing any matches.
                wr = Configuration.GetWebRequest(Configuration.methodGetRounds, "season_id=" + season);
                wr.BeginGetResponse(new AsyncCallback(LoadRoundsGameWeek), wr);
            }
        }

        /// <summary>
        /// Requests one gameweek of a season. The reply is parsed as a flat list into Matches.
        /// Under the old API this does nothing and raises no event.
        /// </summary>
        public void GetMatchesGameWeek(string season, int gameweek)
        {
            HttpWebRequest wr = null;
            if (Configuration.useNewApi)
            {
                // The int is appended with its plain decimal digits, so season "s1" with gameweek
                // 7 gives id=s1&type=season&gameweek=7.
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "id=" + season + "&type=season&gameweek=" + gameweek);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesBetween), wr);
            }
        }

        /// <summary>
        /// Requests the matches of a single round by its id. ParseRoundsGameweek calls this for cup
        /// rounds and for both of its date fallbacks.
        /// </summary>
        public void GetMatchesRound(string round)
        {
            HttpWebRequest wr = null;
            if (Configuration.useNewApi)
            {
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "type=round&id=" + round);
                // LoadMatchesBetweenNew parses the reply only while the new API flag is still set
                // when the response arrives.
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesBetweenNew), wr);
            }
        }

        /// <summary>
        /// Requests a season's matches between two dates passed as strings. They are put into the
        /// query unchanged, so they must already be in the form the API expects. The two API
        /// variants differ only in their parameter names: startdate versus start_date.
        /// </summary>
        public void GetMatchesBetween(string season, string datefrom, string dateto)
        {
            HttpWebRequest wr = null;
            if (Configuration.useNewApi)
            {
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "id=" + season + "&type=season&startdate=" + datefrom + "&enddate=" + dateto);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesBetween), wr);
            }
            else
            {
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "id=" + season + "&type=season&start_date=" + datefrom + "&end_date=" + dateto);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesBetween), wr);
            }
        }

        /// <summary>
        /// Requests one team's matches in a date range. Under the new API the reply goes to
        /// LoadMatchesBetween, and under the old API to LoadMatchesTeam. Both paths end with a
        /// sorted flat list stored in Matches.
        /// </summary>
        public void GetMatchesForTeam(string teamid, string datefrom, string dateto)
        {
            HttpWebRequest wr = null;
            if (Configuration.useNewApi)
            {
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "id=" + teamid + "&type=team&startdate=" + datefrom + "&enddate=" + dateto);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesBetween), wr);
            }
            else
            {
                wr = Configuration.GetWebRequest(Configuration.methodGetMatches, "id=" + teamid + "&type=team&start_date=" + datefrom + "&end_date=" + dateto);
                wr.BeginGetResponse(new AsyncCallback(LoadMatchesTeam), wr);
            }
        }

        /// <summary>
        /// Callback for the season rounds list. It starts further requests itself instead of
        /// raising the event, so the event fires when those requests are parsed, or here when
        /// the rounds request or its parse fails.
        /// </summary>
        void LoadRoundsGameWeek(IAsyncResult result)
        {
            try
            {
                // The request travels in AsyncState, as in the other callbacks.
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                using (WebResponse r = request.EndGetResponse(result))
                {
                    if (r != null)
                    {
                        // Any exception thrown while choosing rounds reaches the catch below, for
                        // example a missing attribute or an empty gameweek that has to be
                        // converted. Requests already started before the throw carry on and raise
                        // the event on their own.
                        this.ParseRoundsGameweek(r.GetResponseStream());
                    }
                }
            }
            catch (Exception e)
            {
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Callback for the season, gameweek and team range requests. The API flag is read when the
        /// reply arrives. The new-format parser is called with filterDates false, so every match in
        /// the reply is kept.
        /// </summary>
        void LoadMatchesBetween(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                using (WebResponse r = request.EndGetResponse(result))
                {
                    if (r != null)
                    {
                        if (Configuration.useNewApi)
                        {
                            // Stores into Matches, sorted by local kick-off time.
                            this.ParseMatchesSimpleXMLNew(r.GetResponseStream(), false);
                        }
                        else
                        {
                            // The old-format simple parser has no date filter, so the whole reply
                            // is stored.
                            this.ParseMatchesSimpleXML(r.GetResponseStream());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Callback for round requests. If the new API flag is off when the reply arrives, the
        /// response is disposed without parsing and no event is raised.
        /// </summary>
        void LoadMatchesBetweenNew(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                using (WebResponse r = request.EndGetResponse(result))
                {
                    if (r != null)
                    {
                        if (Configuration.useNewApi)
                        {
                            // filterDates is false here as well, so a round's matches are not cut
                            // to the stored window even when the window chose that round.
                            this.ParseMatchesSimpleXMLNew(r.GetResponseStream(), false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Team replies under the old API use the old-format parser.
        /// </summary>
        void LoadMatchesTeam(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                using (WebResponse r = request.EndGetResponse(result))
                {
                    if (r != null)
                    {
                        // Follows the same parse-and-event path as the old-API branch of
                        // LoadMatchesBetween.
                        this.ParseMatchesSimpleXML(r.GetResponseStream());
                    }
                }
            }
            catch (Exception e)
            {
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Chooses what to load for a season from its rounds list. It tries the last dated round
        /// together with the remembered cup position, then rounds overlapping the stored window,
        /// and finally the last round in the list. It stores no matches and raises no event, since
        /// results arrive through the requests it starts. It has no try of its own, so errors reach
        /// the caller's catch.
        /// </summary>
        public void ParseRoundsGameweek(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);

            // Only the first season element is read, so a missing season_id there throws but one
            // on a later season does not. With no season element, seasonId stays empty and any
            // gameweek request sends an empty id.
            var seasons = doc.Descendants("season").Select(l => new
            {
                SeasonId = l.Attribute("season_id").Value
            });

            var selectedSeason = seasons.FirstOrDefault();
            var seasonId = "";
            if (selectedSeason != null)
            {
                seasonId = selectedSeason.SeasonId;
            }

            // rounds is a lazy query. Each foreach, Reverse, ToList, Count and ElementAt below
            // runs the projection over the document again, always in document order, and a rounds
            // element without one of these five attributes throws on every such pass.
            var rounds = doc.Descendants("rounds").Select(l => new
            {
                GameWeek = l.Attribute("current_gameweek").Value,
                RoundId = l.Attribute("round_id").Value,
                Type = l.Attribute("type").Value,
                Start = l.Attribute("start_date").Value,
                End = l.Attribute("end_date").Value
            });

            // gameweek ends up as the last non-empty current_gameweek in document order. Example:
            // the values "", "12", "" give "12". If every value is empty, it stays empty and
            // Convert.ToInt32 below throws whenever it has to use it.
            var gameweek = "";
            foreach (var round in rounds)
            {
                if (!string.IsNullOrEmpty(round.GameWeek))
                {
                    gameweek = round.GameWeek;
                }
            }

            // Becomes true once a request has been started. It decides whether the date fallback
            // runs.
            bool roundFound = false;

            // The walk runs from the last round backwards, but only the first round whose two
            // dates both parse as yyyy-MM-dd is examined, because both branches below end with
            // break. Rounds with missing or malformed dates are skipped over.
            foreach (var round in rounds.Reverse())
            {
                // DateTime.MinValue marks a date that failed to parse. The test after the two
                // parses needs both dates to be real.
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;
                try
                {
                    startDate = DateTime.ParseExact(round.Start, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    //ignore
                }
                try
                {
                    endDate = DateTime.ParseExact(round.End, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    //ignore
                }

                if ((startDate != DateTime.MinValue) && (endDate != DateTime.MinValue))
                {
                    // The cup branch runs only when a previous cup round is remembered. The last
                    // dated round supplies the default id, but the round actually loaded is a
                    // neighbour of the remembered one.
                    if (round.Type == "cup" && !string.IsNullOrEmpty(MatchSettings.I.LastCupRoundId))
                    {
                        var roundId = round.RoundId;
                        // Finds the position of the remembered round in document order, or -1 when
                        // this season's list does not contain it. In that case roundId stays the
                        // last dated round and nextType stays empty, so that round is requested.
                        int foundIndex = rounds.ToList().FindIndex(m => (m.RoundId.Equals(MatchSettings.I.LastCupRoundId)));
                        string nextType = "";
                        if (foundIndex > -1)
                        {

                            // MatchesGoUp steps to the next round in document order, otherwise to
                            // the previous one. Example: with rounds A (table), B (cup), C (cup)
                            // and B remembered, stepping up loads round C, while stepping down
                            // lands on table round A and loads the gameweek instead. At either end
                            // of the list no step is taken.
                            if (MatchSettings.I.MatchesGoUp)
                            {
                                if (rounds.Count() > foundIndex + 1)
                                {
                                    roundId = rounds.ElementAt(foundIndex + 1).RoundId;
                                    nextType = rounds.ElementAt(foundIndex + 1).Type;
                                }
                            }
                            else
                            {
                                if (foundIndex > 0)
                                {
                                    roundId = rounds.ElementAt(foundIndex - 1).RoundId;
                                    nextType = rounds.ElementAt(foundIndex - 1).Type;
                                }
                            }
                        }

                        // When stepping lands on a league table round, only its gameweek is
                        // requested.
                        if (nextType == "table")
                        {
                            // A zero ActiveGameWeek is replaced by the current gameweek from the
                            // rounds list. A non-zero value is kept and requested as it is, so an
                            // earlier choice survives later lookups.
                            if (MatchSettings.I.ActiveGameWeek == 0)
                            {
                                MatchSettings.I.ActiveGameWeek = Convert.ToInt32(gameweek);
                            }
                            this.GetMatchesGameWeek(seasonId, MatchSettings.I.ActiveGameWeek);
                            // The table round's id is remembered too, so the next step starts from
                            // this round.
                            MatchSettings.I.LastCupRoundId = roundId;
                        }
                        else
                        {
                            this.GetMatchesRound(roundId);
                            // The round just requested becomes the starting point for the next
                            // step in either direction.
                            MatchSettings.I.LastCupRoundId = roundId;
                        }
                        roundFound = true;
                        break;
                    }
                    else
                    {
                        // Not the cup branch. A table round loads the active gameweek and clears
                        // the remembered cup round, so a later cup lookup starts from the last
                        // dated round. Any other type, or a cup round with nothing remembered,
                        // leaves roundFound false and goes on to the date fallback.
                        if (round.Type == "table")
                        {
                            if (MatchSettings.I.ActiveGameWeek == 0)
                            {
                                MatchSettings.I.ActiveGameWeek = Convert.ToInt32(gameweek);
                            }
                            this.GetMatchesGameWeek(seasonId, MatchSettings.I.ActiveGameWeek);
                            MatchSettings.I.LastCupRoundId = string.Empty;
                            roundFound = true;
                        }
                        else
                        {

                        }
                        // Ends the walk after the first dated round, whatever its type.
                        break;
                    }
                    
                }
            }

            // Fallback: load every round whose own date range overlaps the stored window. Several
            // rounds can match, and each one starts its own request.
            if (!roundFound)
            {
                // startDate and endDate in this loop are the fields, because the loop variables
                // with those names above are out of scope here. The window therefore comes from
                // GetMatchesBetweenNew or from an earlier last-round fallback.
                foreach (var round in rounds)
                {
                    DateTime roundStart = DateTime.MinValue;
                    DateTime roundEnd = DateTime.MinValue;
                    try
                    {
                        roundStart = DateTime.ParseExact(round.Start, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                    try
                    {
                        roundEnd = DateTime.ParseExact(round.End, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    if ((roundStart != DateTime.MinValue) && (roundEnd != DateTime.MinValue))
                    {
                        // The test is by date only, and a round counts if its dates overlap the
                        // window. For example, window 5–11 matches a round from 10 to 16 and a
                        // round from 7 to 8.
                        if ((startDate.Date <= roundEnd.Date) && (endDate.Date >= roundStart.Date))
                        {
                            // Each matching round overwrites LastCupRoundId, so the round
                            // remembered is the last overlapping one in document order.
                            MatchSettings.I.LastCupRoundId = round.RoundId;
                            // Every match replaces Matches when its reply is parsed, so what
                            // callers see afterwards is the round whose reply arrived last, not
                            // the union of all of them.
                            this.GetMatchesRound(round.RoundId);
                            roundFound = true;

                        }
                    }

                }

                // The last resort when no round overlaps the window: the final round in document
                // order is loaded, and the window is moved onto it.
                if (!roundFound)
                {
                    var lastRound = rounds.LastOrDefault();
                    if (lastRound != null)
                    {
                        try
                        {
                            // Unlike the loops above, a start date that fails to parse here skips
                            // this fallback completely. No request starts, and since nothing
                            // throws to the callback, no event is raised either.
                            DateTime roundStart = DateTime.ParseExact(lastRound.Start, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                            MatchSettings.I.LastCupRoundId = lastRound.RoundId;
                            // The new window runs from the day before the round starts to seven
                            // days later. Example: a round starting on day 10 gives a window from
                            // day 9 to day 16.
                            this.startDate = roundStart.AddDays(-1);
                            this.endDate = this.startDate.AddDays(7);
                            this.GetMatchesRound(lastRound.RoundId);
                        }
                        catch (Exception)
                        {
                            //ignore
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Parses a new-format live or day reply into one MatchGroup per competition element, in
        /// document order. It stores the list in GroupMatches, raises the event and returns the
        /// same list. Half-time and extra-time scores are set to empty strings because they are not
        /// read from this reply.
        /// </summary>
        public List<MatchGroup> ParseMatchesGroupXMLNew(Stream stream)
        {
            List<MatchGroup> matchGroups = new List<MatchGroup>();

            try
            {
                XElement doc = XElement.Load(stream);

                // The projection is lazy, so attributes are read while the loops below run. A
                // missing required attribute throws in the middle of the loop and jumps to the
                // catch. game_minute is optional and becomes an empty string when absent.
                var competitions = doc.Descendants("competition").Select(l => new
                {
                    Area = l.Attribute("area_name").Value,
                    Name = l.Attribute("competition_name").Value,
                    SeasonTitle = l.Attribute("season_title").Value,
                    CompId = l.Attribute("competition_id").Value,
                    Matches = l.Descendants("match").Select(match => new
                    {
                        TeamA = match.Attribute("team_a_name").Value,
                        TeamB = match.Attribute("team_b_name").Value,
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("score_a").Value,
                        TeamBScore = match.Attribute("score_b").Value,
                        TeamAPSScore = match.Attribute("score_pen_a").Value,
                        TeamBPSScore = match.Attribute("score_pen_b").Value,
                        TeamAId = match.Attribute("team_a_id").Value,
                        TeamBId = match.Attribute("team_b_id").Value,
                        Status = match.Attribute("status").Value,
                        MinuteMatch = match.Attribute("game_minute") != null ? match.Attribute("game_minute").Value : "",
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value
                    })
                });

                foreach (var competition in competitions)
                {
                    // A group is added to the list only after all its matches are converted, so a
                    // failure inside a competition leaves that whole group out.
                    MatchGroup matchGroup = new MatchGroup();
                    matchGroup.AreaName = competition.Area;
                    matchGroup.LeagueId = competition.CompId;
                    matchGroup.LeagueName = competition.Name;
                    matchGroup.Matches = new List<Match>();

                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        m.TeamA = match.TeamA;
                        m.TeamAId = match.TeamAId;
                        m.TeamBId = match.TeamBId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamB = match.TeamB;
                        m.TeamBScore = match.TeamBScore;
                        m.TeamAHTScore = "";
                        m.TeamBHTScore = "";
                        m.TeamAETScore = "";
                        m.TeamBETScore = "";
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.Minute = match.MinuteMatch;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;
                        m.TeamAPSScore = match.TeamAPSScore;
                        m.TeamBPSScore = match.TeamBPSScore;

                        // Each match gets its own League with the group's name and area copied in.
                        // LeagueId is set only on the group, not on this League.
                        League league = new League();
                        league.LeagueName = matchGroup.LeagueName;
                        league.AreaName = matchGroup.AreaName;

                        m.League = league;

                        matchGroup.Matches.Add(m);
                    }

                    matchGroups.Add(matchGroup);
                }
            }
            catch (Exception e)
            {
                // After a failure the groups completed so far are stored and the event is raised
                // once, here.
                Console.WriteLine("Error: " + e.Message);
                this.GroupMatches = matchGroups;
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
                return matchGroups;
            }

            // On success the whole list replaces GroupMatches before handlers run, so a handler
            // reading the property sees this reply.
            this.GroupMatches = matchGroups;
            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matchGroups;
        }

        /// <summary>
        /// Parses a new-format match list into a flat list of Match objects sorted by local
        /// kick-off time. It stores the list in Matches, raises the event and returns it. With
        /// filterDates true, it keeps only matches whose local date lies from startDate to endDate,
        /// both inclusive.
        /// </summary>
        public List<Match> ParseMatchesSimpleXMLNew(Stream matchesXML, bool filterDates)
        {
            List<Match> matches = new List<Match>();

            try
            {
                XElement doc = XElement.Load(matchesXML);

                // Here the competition name comes from the name attribute, not competition_name as
                // in the grouped parser, and team names come from the current-name attributes.
                var competitions = doc.Descendants("competition").Select(l => new
                {
                    AreaName = l.Attribute("area_name").Value,
                    CompName = l.Attribute("name").Value,
                    CompId = l.Attribute("competition_id").Value,
                    RoundInfo = l.Descendants("rounds").Select(roundInfo => new Round
                    {
                        Name = roundInfo.Attribute("name").Value,
                        Id = roundInfo.Attribute("round_id").Value
                    }),
                    Matches = l.Descendants("match").Select(match => new
                    {
                        TeamA = match.Attribute("team_a_current_name").Value,
                        TeamB = match.Attribute("team_b_current_name").Value,
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("score_a").Value,
                        TeamBScore = match.Attribute("score_b").Value,
                        TeamAPSScore = match.Attribute("score_pen_a").Value,
                        TeamBPSScore = match.Attribute("score_pen_b").Value,
                        TeamAId = match.Attribute("team_a_id").Value,
                        TeamBId = match.Attribute("team_b_id").Value,
                        Status = match.Attribute("status").Value,
                        MinuteMatch = match.Attribute("game_minute") != null ? match.Attribute("game_minute").Value : "",
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value
                    })
                });

                foreach (var competition in competitions)
                {
                    // First throws when a competition has no rounds element. That sends the parse
                    // to the catch, keeping the matches already added. All matches of one
                    // competition share this Round and the League below.
                    Round r = competition.RoundInfo.First();
                    League league = new League();
                    league.LeagueId = competition.CompId;
                    league.LeagueName = competition.CompName;
                    league.AreaName = competition.AreaName;

                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        m.League = league;
                        m.Round = r;
                        m.TeamA = match.TeamA;
                        m.TeamAId = match.TeamAId;
                        m.TeamBId = match.TeamBId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamB = match.TeamB;
                        m.TeamBScore = match.TeamBScore;
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;
                        m.Minute = match.MinuteMatch;
                        m.TeamAHTScore = "";
                        m.TeamBHTScore = "";
                        m.TeamAETScore = "";
                        m.TeamBETScore = "";
                        m.TeamAPSScore = match.TeamAPSScore;
                        m.TeamBPSScore = match.TeamBPSScore;

                        try
                        {
                            // date_utc and time_utc are joined and must match yyyy-MM-dd HH:mm:ss
                            // exactly, so a time without seconds such as 15:00 fails. The parsed
                            // value has unspecified kind, which ToLocalTime treats as UTC, so the
                            // stored time is local. A failed parse leaves MatchDateTime unset.
                            m.MatchDateTime = DateTime.ParseExact(m.MatchDate + " " + m.MatchTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToLocalTime();
                        }
                        catch (Exception)
                        {
                        }

                        // Only dates are compared. With a window from day 5 to day 11, a match at
                        // 23:30 local time on day 11 is kept and one at 00:10 on day 12 is not.
                        // The conversion to local time can move a late UTC kick-off onto the next
                        // day before this test runs.
                        if (filterDates)
                        {
                            if (m.MatchDateTime.Date >= this.startDate.Date)
                            {
                                if (m.MatchDateTime.Date <= this.endDate.Date)
                                {
                                    matches.Add(m);
                                }
                            }
                        }
                        else
                        {
                            matches.Add(m);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Parse errors are written to the console. The matches collected before the error
                // are still sorted, stored and reported below.
                Console.WriteLine("Error: " + e.Message);
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }

            // The list is sorted before it is stored, so replies parsed at once on other threads
            // never sort the same list. List.Sort is not stable, so matches with equal times may
            // swap.
            matches.Sort((e1, e2) => e1.MatchDateTime.CompareTo(e2.MatchDateTime));
            this.Matches = matches;

            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matches;
        }

        /// <summary>
        /// Parses a detailed new-format reply with referees, goals, assists, cards, substitutions,
        /// lineups, benches and team statistics. Matches are grouped per competition and stored in
        /// GroupMatches, and the method returns all their matches flattened in group order. Matches
        /// is not changed, and MatchDateTime is not set.
        /// </summary>
        public List<Match> ParseMatchesDetailXMLNew(Stream matchesXML)
        {
            List<MatchGroup> matchGroups = new List<MatchGroup>();

            try
            {
                if (matchesXML == null)
                {
                    if (OnMatchesDownloaded != null)
                    {
                        OnMatchesDownloaded(this, new EventArgs());
                    }
                }

                // Load throws on a null stream and on malformed XML, and the catch below handles
                // both.
                XElement doc = XElement.Load(matchesXML);

                // Both competition name attributes and all four team name attributes fall back to
                // empty strings, because either form may be present. Every other attribute read
                // here is required, and a missing one throws during the loops below.
                var competitions = doc.Descendants("competition").Select(l => new
                {
                    Name = l.Attribute("name") != null ? l.Attribute("name").Value : "",
                    CompName = l.Attribute("competition_name") != null ? l.Attribute("competition_name").Value : "",
                    Area = l.Attribute("area_name").Value,
                    CompId = l.Attribute("competition_id").Value,
                    Matches = l.Descendants("match").Select(match => new
                    {
                        Referee = match.Descendants("referees").Descendants("main_referee").Select(referee => new Referee
                        {
                            PersonId = referee.Attribute("people_id").Value,
                            Name = referee.Attribute("matchname").Value
                        }),
                        GoalEvents = match.Descendants("goals").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            EventId = evt.Attribute("event_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        Coaches = match.Descendants("coaches").Descendants("coach").Select(c => new Coach
                        {
                            PersonId = c.Attribute("people_id").Value,
                            Name = c.Attribute("matchname").Value,
                            TeamId = c.Attribute("team_id").Value,
                            TeamName = c.Attribute("team").Value
                        }),

                        LineUps = match.Descendants("lineups").Descendants("event").Select(lineup => new LineUp
                        {
                            Person = lineup.Attribute("matchname").Value,
                            PersonId = lineup.Attribute("player_id").Value,
                            Position = lineup.Attribute("position").Value,
                            TeamId = lineup.Attribute("team_id").Value
                        }),
                        SubsBench = match.Descendants("subs_on_bench").Descendants("event").Select(lineup => new LineUp
                        {
                            Person = lineup.Attribute("matchname").Value,
                            PersonId = lineup.Attribute("player_id").Value,
                            TeamId = lineup.Attribute("team_id").Value
                        }),
                        SubEvents = match.Descendants("substitutions").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            EventId = evt.Attribute("event_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        BookingEvents = match.Descendants("bookings").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            EventId = evt.Attribute("event_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        Assists = match.Descendants("assists").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            EventId = evt.Attribute("event_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        Others = match.Descendants("others").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            EventId = evt.Attribute("event_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        PenaltyShootout = match.Descendants("penalty_shootout").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("type").Value,
                            Name = evt.Attribute("matchname").Value,
                            Minute = evt.Attribute("game_minute").Value,
                            MinuteExtra = evt.Attribute("game_minute_extra").Value,
                            Person = evt.Attribute("matchname").Value,
                            EventId = evt.Attribute("event_id").Value,
                            PersonId = evt.Attribute("player_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        MatchStats = match.Descendants("team_stats").Elements().Select(evt => new MatchStat
                        {
                            Type = evt.Name.ToString(),
                            TeamAValue = evt.Attribute("team_a").Value,
                            TeamBValue = evt.Attribute("team_b").Value
                        }).ToList(),
                        TeamA = match.Attribute("team_a_current_name") != null ? match.Attribute("team_a_current_name").Value : "",
                        TeamB = match.Attribute("team_b_current_name") != null ? match.Attribute("team_b_current_name").Value : "",
                        TeamAName = match.Attribute("team_a_name") != null ? match.Attribute("team_a_name").Value : "",
                        TeamBName = match.Attribute("team_b_name") != null ? match.Attribute("team_b_name").Value : "",
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("score_a").Value,
                        TeamBScore = match.Attribute("score_b").Value,
                        TeamAPenaltyScore = match.Attribute("score_pen_a").Value,
                        TeamBPenaltyScore = match.Attribute("score_pen_b").Value,
                        TeamAId = match.Attribute("team_a_id").Value,
                        TeamBId = match.Attribute("team_b_id").Value,
                        Status = match.Attribute("status").Value,
                        MinuteMatch = match.Attribute("game_minute") != null ? match.Attribute("game_minute").Value : "",
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value,
                        Winner = match.Attribute("winner") != null ? match.Attribute("winner").Value : "",
                        Attendance = match.Attribute("attendance") != null ? match.Attribute("attendance").Value : ""
                    })
                });

                foreach (var competition in competitions)
                {
                    MatchGroup matchGroup = new MatchGroup();
                    // When both name attributes are present, competition_name wins because it is
                    // applied second.
                    if (!string.IsNullOrEmpty(competition.Name))
                    {
                        matchGroup.LeagueName = competition.Name;
                    }
                    if (!string.IsNullOrEmpty(competition.CompName))
                    {
                        matchGroup.LeagueName = competition.CompName;
                    }
                    matchGroup.AreaName = competition.Area;
                    matchGroup.LeagueId = competition.CompId;
                    matchGroup.Matches = new List<Match>();


                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        // Each match gets its own League copied from the group, without LeagueId.
                        League league = new League();
                        league.LeagueName = matchGroup.LeagueName;
                        league.AreaName = matchGroup.AreaName;
                        m.League = league;

                        // Each child element of team_stats has become a MatchStat whose Type is
                        // the element's name, holding its team_a and team_b attributes. That list
                        // was built eagerly in the projection.
                        m.MatchStats = match.MatchStats;
                        // Venue stays null because the detailed reply is not read for venues.
                        m.Venue = null;

                        if (match.GoalEvents != null)
                        {
                            // ToList runs the lazy query once and creates the Event objects. That
                            // is why the renaming loops below change the stored events instead of
                            // a query that would build fresh ones on its next enumeration.
                            m.GoalEvents = match.GoalEvents.ToList();
                        }
                        else 
                        {
                            m.GoalEvents = new List<Event>();
                        }
                        // Long event type names are shortened in place: goal to G, penalty_goal to
                        // PG, own_goal to OG. Any other type keeps its text unchanged.
                        foreach (Event evt in m.GoalEvents)
                        {
                            if (evt.Code == "goal")
                            {
                                evt.Code = "G";
                            }
                            if (evt.Code == "penalty_goal")
                            {
                                evt.Code = "PG";
                            }
                            if (evt.Code == "own_goal")
                            {
                                evt.Code = "OG";
                            }
                        }
                        // Only the first main_referee is kept. With none, Referee is not assigned
                        // at all.
                        if (match.Referee != null && match.Referee.Count() > 0)
                        {
                            m.Referee = match.Referee.FirstOrDefault();
                        }

                        // Attendance always gets an object. Its Value is the attendance attribute,
                        // or an empty string when that attribute is absent.
                        m.Attendance = new Attendance();
                        m.Attendance.Value = match.Attendance;
                        
                        if (match.Coaches != null)
                        {
                            m.Coaches = match.Coaches.ToList();
                        }
                        else
                        {
                            m.Coaches = new List<Coach>();
                        }

                        if (match.Assists != null)
                        {
                            m.AssistEvents = match.Assists.ToList();
                        }
                        else
                        {
                            m.AssistEvents = new List<Event>();
                        }
                        // assist becomes AS, and any other assist type keeps its text.
                        foreach (Event evt in m.AssistEvents)
                        {
                            if (evt.Code == "assist")
                            {
                                evt.Code = "AS";
                            }
                        }
                        
                        if (match.SubEvents != null)
                        {
                            m.SubEvents = match.SubEvents.ToList();
                        }
                        else
                        {
                            m.SubEvents = new List<Event>();
                        }
                        // substitute_in becomes SI and substitute_out becomes SO.
                        foreach (Event evt in m.SubEvents)
                        {
                            if (evt.Code == "substitute_in")
                            {
                                evt.Code = "SI";
                            }
                            if (evt.Code == "substitute_out")
                            {
                                evt.Code = "SO";
                            }
                        }

                        if (match.BookingEvents != null)
                        {
                            m.BookingEvents = match.BookingEvents.ToList();
                        }
                        else
                        {
                            m.BookingEvents = new List<Event>();
                        }
                        // yellow_card becomes YC, yellow_red_card becomes Y2C and red_card becomes
                        // RC.
                        foreach (Event evt in m.BookingEvents)
                        {
                            if (evt.Code == "yellow_card")
                            {
                                evt.Code = "YC";
                            }
                            if (evt.Code == "yellow_red_card")
                            {
                                evt.Code = "Y2C";
                            }
                            if (evt.Code == "red_card")
                            {
                                evt.Code = "RC";
                            }
                        }

                        if (match.Others != null)
                        {
                            m.OtherEvents = match.Others.ToList();
                        }
                        else
                        {
                            m.OtherEvents = new List<Event>();
                        }
                        // penalty_miss becomes PM and penalty_save becomes PS. Other event types
                        // in this list stay as they are.
                        foreach (Event evt in m.OtherEvents)
                        {
                            if (evt.Code == "penalty_miss")
                            {
                                evt.Code = "PM";
                            }
                            if (evt.Code == "penalty_save")
                            {
                                evt.Code = "PS";
                            }
                        }
                        
                        if (match.PenaltyShootout != null)
                        {
                            m.PenaltyShootoutEvents = match.PenaltyShootout.ToList();
                        }
                        else
                        {
                            m.PenaltyShootoutEvents = new List<Event>();
                        }
                        // Shootout kicks stay in their own list with codes PSG and PSM. The
                        // old-format ParseMatchesXML appends them to the goals instead.
                        foreach (Event evt in m.PenaltyShootoutEvents)
                        {
                            if (evt.Code == "penalty_shootout_goal")
                            {
                                evt.Code = "PSG";
                            }
                            if (evt.Code == "penalty_shootout_miss")
                            {
                                evt.Code = "PSM";
                            }
                        }

                        if (match.LineUps != null)
                        {
                            // Players are ordered by position rank, and unknown positions get -1
                            // from IndexOf, which puts them first. OrderBy is stable, so players
                            // with the same rank keep document order. Example: Attacker,
                            // Goalkeeper, Coach, Defender become Coach, Goalkeeper, Defender,
                            // Attacker.
                            List<string> preferences = new List<string> { "Goalkeeper", "Defender", "Midfielder", "Attacker" };
                            m.LineUps = match.LineUps.ToList();
                            m.LineUps = m.LineUps.OrderBy(p => preferences.IndexOf(p.Position)).ToList();
                        }
                        else
                        {
                            m.LineUps = new List<LineUp>();
                        }

                        if (match.SubsBench != null)
                        {
                            // The bench keeps document order and has no position.
                            m.SubsBench = match.SubsBench.ToList();
                        }
                        else
                        {
                            m.SubsBench = new List<LineUp>();
                        }

                        // team_a_name overrides team_a_current_name when both are non-empty,
                        // because it is applied second. When both are empty, TeamA is not
                        // assigned. ParseMatchesSimpleXMLNew reads only the current name.
                        if (!string.IsNullOrEmpty(match.TeamA))
                        {
                            m.TeamA = match.TeamA;
                        }
                        if (!string.IsNullOrEmpty(match.TeamAName))
                        {
                            m.TeamA = match.TeamAName;
                        }
                        if (!string.IsNullOrEmpty(match.TeamB))
                        {
                            m.TeamB = match.TeamB;
                        }
                        if (!string.IsNullOrEmpty(match.TeamBName))
                        {
                            m.TeamB = match.TeamBName;
                        }
                        m.TeamAId = match.TeamAId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamBId = match.TeamBId;
                        m.TeamBScore = match.TeamBScore;
                        m.TeamAPSScore = match.TeamAPenaltyScore;
                        m.TeamBPSScore = match.TeamBPenaltyScore;
                        m.TeamAHTScore = "";
                        m.TeamBHTScore = "";
                        m.TeamAETScore = "";
                        m.TeamBETScore = "";
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.Minute = match.MinuteMatch;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;

                        matchGroup.Matches.Add(m);
                    }

                    matchGroups.Add(matchGroup);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }

            // Flattens the groups in order so that callers get one list, while GroupMatches keeps
            // the grouping.
            List<Match> matches = new List<Match>();
            foreach (MatchGroup matchGroup in matchGroups) 
            {
                foreach (Match match in matchGroup.Matches) 
                {
                    matches.Add(match);
                }
            }

            // Groups completed before any error are stored as well, since a failure leaves the
            // loop with the earlier groups in the list.
            this.GroupMatches = matchGroups;
            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matches;
        }

        /// <summary>
        /// Shared old-format parser behind the Stream and string overloads. It reads venue, referee
        /// and attendance from matchinfo, plus lineups, benches, substitutions, goals, shootout
        /// kicks and bookings. It stores a flat list in Matches, raises the event and returns the
        /// list, which is not sorted and has MatchDateTime unset.
        /// </summary>
        private List<Match> ParseMatchesXML(XElement leagues)
        {
            List<Match> matches = new List<Match>();

            try
            {
                // The projection is lazy, so a missing required attribute throws while the loops
                // below run and jumps to the catch. minute and minute_extra on the match are
                // optional and default to empty strings.
                var competitions = leagues.Descendants("competition").Select(l => new
                {
                    AreaName = l.Attribute("area_name").Value,
                    CompName = l.Attribute("name").Value,
                    CompId = l.Attribute("competition_id").Value,
                    RoundInfo = l.Descendants("round").Select(roundInfo => new Round
                    {
                        Name = roundInfo.Attribute("name").Value,
                        Id = roundInfo.Attribute("round_id").Value
                    }),
                    Matches = l.Descendants("match").Select(match => new
                    {
                        Venue = match.Descendants("matchinfo").Descendants("venue").Select(venue => new Venue
                        {
                            Id = venue.Attribute("venue_id").Value
                            ,
                            Name = venue.Attribute("name").Value
                            ,
                            City = venue.Attribute("city").Value
                        }),
                        Referee = match.Descendants("matchinfo").Descendants("referee").Select(referee => new Referee
                        {
                            PersonId = referee.Attribute("person_id").Value,
                            Name = referee.Attribute("name").Value
                        }),
                        Attendance = match.Descendants("matchinfo").Descendants("attendance").Select(att => new Attendance
                        {
                            Value = att.Attribute("value").Value
                        }),
                        LineUps = match.Descendants("lineups").Descendants("event").Select(lineup => new LineUp
                        {
                            Person = lineup.Attribute("person").Value,
                            PersonId = lineup.Attribute("person_id").Value,
                            TeamId = lineup.Attribute("team_id").Value
                        }),
                        SubsBench = match.Descendants("lineups_bench").Descendants("event").Select(lineup => new LineUp
                        {
                            Person = lineup.Attribute("person").Value,
                            PersonId = lineup.Attribute("person_id").Value,
                            TeamId = lineup.Attribute("team_id").Value
                        }),
                        SubEvents = match.Descendants("substitutions").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        GoalEvents = match.Descendants("goals").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        PenaltyShootout = match.Descendants("penalty_shootout").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        BookingEvents = match.Descendants("bookings").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        TeamA = match.Attribute("team_A_name").Value,
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("fs_A").Value,
                        TeamBScore = match.Attribute("fs_B").Value,
                        TeamAHTScore = match.Attribute("hts_A").Value,
                        TeamBHTScore = match.Attribute("hts_B").Value,
                        TeamAETScore = match.Attribute("ets_A").Value,
                        TeamBETScore = match.Attribute("ets_B").Value,
                        TeamAPSScore = match.Attribute("ps_A").Value,
                        TeamBPSScore = match.Attribute("ps_B").Value,
                        TeamAId = match.Attribute("team_A_id").Value,
                        TeamBId = match.Attribute("team_B_id").Value,
                        Status = match.Attribute("status").Value,
                        MinuteMatch = match.Attribute("minute") != null ? match.Attribute("minute").Value : "",
                        MinuteMatchExtra = match.Attribute("minute_extra") != null ? match.Attribute("minute_extra").Value : "",
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value,
                        TeamB = match.Attribute("team_B_name").Value
                    })
                });

                foreach (var competition in competitions)
                {
                    // First throws when a competition has no round element, which ends the parse
                    // in the catch.
                    Round r = competition.RoundInfo.First();
                    League league = new League();
                    league.LeagueId = competition.CompId;
                    league.LeagueName = competition.CompName;
                    league.AreaName = competition.AreaName;
                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        m.League = league;
                        m.Round = r;
                        // FirstOrDefault gives null for Venue, Referee or Attendance when
                        // matchinfo lacks that element.
                        m.Venue = match.Venue.FirstOrDefault();
                        m.Referee = match.Referee.FirstOrDefault();
                        m.Attendance = match.Attendance.FirstOrDefault();
                        m.GoalEvents = match.GoalEvents.ToList();
                        if (match.PenaltyShootout != null)
                        {
                            // Shootout kicks are appended after the regular goals, ordered by
                            // their minute_extra values, so GoalEvents holds both kinds of event.
                            m.GoalEvents.AddRange(match.PenaltyShootout.OrderBy(ma => ma.MinuteExtra).ToList());
                        }
                        m.SubEvents = match.SubEvents.ToList();
                        m.BookingEvents = match.BookingEvents.ToList();
                        m.LineUps = match.LineUps.ToList();
                        m.SubsBench = match.SubsBench.ToList();
                        m.TeamA = match.TeamA;
                        m.TeamAId = match.TeamAId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamB = match.TeamB;
                        m.TeamBId = match.TeamBId;
                        m.TeamBScore = match.TeamBScore;
                        m.TeamAHTScore = match.TeamAHTScore;
                        m.TeamBHTScore = match.TeamBHTScore;
                        m.TeamAETScore = match.TeamAETScore;
                        m.TeamBETScore = match.TeamBETScore;
                        m.TeamAPSScore = match.TeamAPSScore;
                        m.TeamBPSScore = match.TeamBPSScore;
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.Minute = match.MinuteMatch;
                        m.MinuteExtra = match.MinuteMatchExtra;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;
                        // Matches are added one at a time, so if a later one fails, the catch
                        // still stores those already converted, including ones from a partly read
                        // competition.
                        matches.Add(m);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // Partial results replace Matches, and the method returns before the success path
                // below runs.
                this.Matches = matches;
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
                return matches;
            }

            this.Matches = matches;

            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matches;
        }

        /// <summary>
        /// Load runs outside any try, so malformed XML throws to the caller. Only errors while
        /// reading elements are caught inside.
        /// </summary>
        public List<Match> ParseMatchesXML(Stream stream)
        {
            XElement leagues = XElement.Load(stream);
            return this.ParseMatchesXML(leagues);
        }

        public List<Match> ParseMatchesXML(string matchesXML)
        {
            // Parse is also outside any try, so malformed text throws to the caller before
            // anything is stored.
            XElement leagues = XElement.Parse(matchesXML);
            return this.ParseMatchesXML(leagues);
        }

        /// <summary>
        /// Old-format flat list with scores, times and rounds, but no events or minutes. It serves
        /// the team and season range replies under the old API, and the list is sorted by
        /// MatchDateTime before it is stored.
        /// </summary>
        public List<Match> ParseMatchesSimpleXML(Stream matchesXML)
        {
            List<Match> matches = new List<Match>();

            try
            {
                XElement doc = XElement.Load(matchesXML);

                // The projection is lazy, and every attribute here is required. A missing one
                // throws during the loops and sends the parse to the catch, which keeps the
                // matches added so far.
                var competitions = doc.Descendants("competition").Select(l => new
                {
                    AreaName = l.Attribute("area_name").Value,
                    CompName = l.Attribute("name").Value,
                    CompId = l.Attribute("competition_id").Value,
                    RoundInfo = l.Descendants("round").Select(roundInfo => new Round
                    {
                        Name = roundInfo.Attribute("name").Value,
                        Id = roundInfo.Attribute("round_id").Value
                    }),
                    Matches = l.Descendants("match").Select(match => new
                    {
                        TeamA = match.Attribute("team_A_name").Value,
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("fs_A").Value,
                        TeamBScore = match.Attribute("fs_B").Value,
                        TeamAHTScore = match.Attribute("hts_A").Value,
                        TeamBHTScore = match.Attribute("hts_B").Value,
                        TeamAETScore = match.Attribute("ets_A").Value,
                        TeamBETScore = match.Attribute("ets_B").Value,
                        TeamAPSScore = match.Attribute("ps_A").Value,
                        TeamBPSScore = match.Attribute("ps_B").Value,
                        TeamAId = match.Attribute("team_A_id").Value,
                        TeamBId = match.Attribute("team_B_id").Value,
                        Status = match.Attribute("status").Value,
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value,
                        TeamB = match.Attribute("team_B_name").Value
                    })
                });

                foreach (var competition in competitions)
                {
                    // First throws when a competition has no round element, which ends the parse
                    // in the catch.
                    Round r = competition.RoundInfo.First();
                    League league = new League();
                    league.LeagueId = competition.CompId;
                    league.LeagueName = competition.CompName;
                    league.AreaName = competition.AreaName;
                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        m.League = league;
                        m.Round = r;
                        m.TeamA = match.TeamA;
                        m.TeamAId = match.TeamAId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamB = match.TeamB;
                        m.TeamBId = match.TeamBId;
                        m.TeamBScore = match.TeamBScore;
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;
                        m.TeamAHTScore = match.TeamAHTScore;
                        m.TeamBHTScore = match.TeamBHTScore;
                        m.TeamAETScore = match.TeamAETScore;
                        m.TeamBETScore = match.TeamBETScore;
                        m.TeamAPSScore = match.TeamAPSScore;
                        m.TeamBPSScore = match.TeamBPSScore;

                        try
                        {
                            // Unlike the new parser, this uses DateTime.Parse, in the invariant
                            // culture. A failure leaves MatchDateTime at its default, so the match
                            // sorts first.
                            m.MatchDateTime = DateTime.Parse(m.MatchDate + " " + m.MatchTime, CultureInfo.InvariantCulture).ToLocalTime();
                        }
                        catch (Exception)
                        {
                        }

                        matches.Add(m);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
            }

            // As in ParseMatchesSimpleXMLNew, sorting finishes before the list is assigned to
            // Matches.
            matches.Sort((e1, e2) => e1.MatchDateTime.CompareTo(e2.MatchDateTime));
            this.Matches = matches;

            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matches;
        }

        /// <summary>
        /// Old-format grouped parser for the live and day replies. It builds one MatchGroup per
        /// competition, with venue, referee, attendance, lineups, substitutions, goals and bookings
        /// for each match. Benches and shootout kicks are not read, and the groups go to
        /// GroupMatches.
        /// </summary>
        public List<MatchGroup> ParseMatchesGroupXML(Stream matchesXML)
        {
            List<MatchGroup> matchGroups = new List<MatchGroup>();

            try
            {
                // A null stream raises the event here. Load then throws, and the catch raises it
                // again.
                if (matchesXML == null)
                {
                    if (OnMatchesDownloaded != null)
                    {
                        OnMatchesDownloaded(this, new EventArgs());
                    }
                }

                XElement doc = XElement.Load(matchesXML);

                // The projection is lazy. Unlike ParseMatchesXML, minute and minute_extra are
                // required here, so a match without them throws during the loops and the catch
                // stores only the groups completed before it.
                var competitions = doc.Descendants("competition").Select(l => new
                {
                    AreaName = l.Attribute("area_name").Value,
                    CompName = l.Attribute("name").Value,
                    CompId = l.Attribute("competition_id").Value,
                    RoundInfo = l.Descendants("round").Select(roundInfo => new Round
                    {
                        Name = roundInfo.Attribute("name").Value,
                        Id = roundInfo.Attribute("round_id").Value
                    }),
                    Matches = l.Descendants("match").Select(match => new
                    {
                        Venue = match.Descendants("matchinfo").Descendants("venue").Select(venue => new Venue
                        {
                            Id = venue.Attribute("venue_id").Value
                            ,
                            Name = venue.Attribute("name").Value
                            ,
                            City = venue.Attribute("city").Value
                        }),
                        Referee = match.Descendants("matchinfo").Descendants("referee").Select(referee => new Referee
                        {
                            PersonId = referee.Attribute("person_id").Value,
                            Name = referee.Attribute("name").Value
                        }),
                        Attendance = match.Descendants("matchinfo").Descendants("attendance").Select(att => new Attendance
                        {
                            Value = att.Attribute("value").Value
                        }),
                        LineUps = match.Descendants("lineups").Descendants("event").Select(lineup => new LineUp
                        {
                            Person = lineup.Attribute("person").Value,
                            PersonId = lineup.Attribute("person_id").Value,
                            TeamId = lineup.Attribute("team_id").Value
                        }),
                        SubEvents = match.Descendants("substitutions").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        GoalEvents = match.Descendants("goals").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        BookingEvents = match.Descendants("bookings").Descendants("event").Select(evt => new Event
                        {
                            Code = evt.Attribute("code").Value,
                            Name = evt.Attribute("name").Value,
                            Minute = evt.Attribute("minute").Value,
                            MinuteExtra = evt.Attribute("minute_extra").Value,
                            Person = evt.Attribute("person").Value,
                            PersonId = evt.Attribute("person_id").Value,
                            TeamId = evt.Attribute("team_id").Value
                        }),
                        TeamA = match.Attribute("team_A_name").Value,
                        MatchId = match.Attribute("match_id").Value,
                        TeamAScore = match.Attribute("fs_A").Value,
                        TeamBScore = match.Attribute("fs_B").Value,
                        TeamAHTScore = match.Attribute("hts_A").Value,
                        TeamBHTScore = match.Attribute("hts_B").Value,
                        TeamAETScore = match.Attribute("ets_A").Value,
                        TeamBETScore = match.Attribute("ets_B").Value,
                        TeamAPSScore = match.Attribute("ps_A").Value,
                        TeamBPSScore = match.Attribute("ps_B").Value,
                        TeamAId = match.Attribute("team_A_id").Value,
                        TeamBId = match.Attribute("team_B_id").Value,
                        Status = match.Attribute("status").Value,
                        MinuteMatch = match.Attribute("minute").Value,
                        MinuteMatchExtra = match.Attribute("minute_extra").Value,
                        DateMatch = match.Attribute("date_utc").Value,
                        TimeMatch = match.Attribute("time_utc").Value,
                        TeamB = match.Attribute("team_B_name").Value
                    })
                });

                foreach (var competition in competitions)
                {
                    MatchGroup matchGroup = new MatchGroup();
                    // First throws when a competition has no round element. The Round is shared by
                    // all matches of the group.
                    Round r = competition.RoundInfo.First();

                    matchGroup.LeagueName = competition.CompName;
                    matchGroup.AreaName = competition.AreaName;
                    matchGroup.LeagueId = competition.CompId;
                    matchGroup.Matches = new List<Match>();

                    foreach (var match in competition.Matches)
                    {
                        Match m = new Match();
                        // Each match gets its own League with name and area, but no LeagueId.
                        League league = new League();
                        league.LeagueName = matchGroup.LeagueName;
                        league.AreaName = matchGroup.AreaName;
                        m.League = league;
                        m.Round = r;
                        m.Venue = match.Venue.FirstOrDefault();
                        m.Referee = match.Referee.FirstOrDefault();
                        m.Attendance = match.Attendance.FirstOrDefault();
                        m.GoalEvents = match.GoalEvents.ToList();
                        m.SubEvents = match.SubEvents.ToList();
                        m.BookingEvents = match.BookingEvents.ToList();
                        m.LineUps = match.LineUps.ToList();

                        m.TeamA = match.TeamA;
                        m.TeamAId = match.TeamAId;
                        m.TeamAScore = match.TeamAScore;
                        m.TeamB = match.TeamB;
                        m.TeamBId = match.TeamBId;
                        m.TeamBScore = match.TeamBScore;
                        m.TeamAHTScore = match.TeamAHTScore;
                        m.TeamBHTScore = match.TeamBHTScore;
                        m.TeamAETScore = match.TeamAETScore;
                        m.TeamBETScore = match.TeamBETScore;
                        m.TeamAPSScore = match.TeamAPSScore;
                        m.TeamBPSScore = match.TeamBPSScore;
                        m.MatchId = match.MatchId;
                        m.Status = match.Status;
                        m.Minute = match.MinuteMatch;
                        m.MinuteExtra = match.MinuteMatchExtra;
                        m.MatchDate = match.DateMatch;
                        m.MatchTime = match.TimeMatch;

                        matchGroup.Matches.Add(m);
                    }

                    matchGroups.Add(matchGroup);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // Partial groups replace GroupMatches, and the method returns before the success
                // path below runs.
                this.GroupMatches = matchGroups;
                if (OnMatchesDownloaded != null)
                {
                    OnMatchesDownloaded(this, new EventArgs());
                }
                return matchGroups;
            }

            // On success the full list is stored before handlers run, so they read this reply
            // through GroupMatches.
            this.GroupMatches = matchGroups;
            if (OnMatchesDownloaded != null)
            {
                OnMatchesDownloaded(this, new EventArgs());
            }

            return matchGroups;
        }
    }
}
