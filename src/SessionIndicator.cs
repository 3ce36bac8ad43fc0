/*
 * Shades the chart background and plots a running low and high for up to four daily trading
 * sessions, with times read in US Eastern time. Each session has a start and end time, an enable
 * flag, a color and two plot series. The public properties all read and write slots in shared
 * private arrays. Calculate runs once per bar and walks the four sessions. It detects when a
 * session opens or closes by comparing with the previous bar's state. When a session closes, it
 * backfills that session's bars with the final bounds and blends the colors of the open sessions
 * into the bar's background.
 */
using System;
using System.Linq;
using Tickblaze.Scripts.Api;
using Tickblaze.Scripts.Api.Attributes;
using Tickblaze.Scripts.Api.Bases;
using Tickblaze.Scripts.Api.Models;

namespace SessionIndicator
{
    /// <summary>
    /// Each session property maps to one array slot, slot 0 for session 1 through slot 3 for
    /// session 4, so Calculate sees whatever the platform or a constructor last assigned.
    /// </summary>
    public class SessionIndicator : Indicator
    {
        public SessionIndicator()
        {
            Name = "Session Colors";
            IsOverlay = true;
        }

        // Session time settings
        [Parameter("Enable Session 1")]
        public bool EnableSession1
        {
            get => _sessionEnabled[0];
            set => _sessionEnabled[0] = value;
        }

        /// <summary>
        /// Times are HHMM integers compared with hour * 100 + minute, so 0930 means 9:30. A start
        /// later than the end, such as 1900 to 0200, makes a session that runs past midnight.
        /// </summary>
        [Parameter("Session 1 Start")]
        public int StartTime1
        {
            get => _sessionStart[0];
            set => _sessionStart[0] = value;
        }

        /// <summary>
        /// The end is exclusive: a bar stamped exactly at the end time is outside the session.
        /// </summary>
        [Parameter("Session 1 End")]
        public int EndTime1
        {
            get => _sessionEnd[0];
            set => _sessionEnd[0] = value;
        }

        /// <summary>
        /// The setter replaces the series held in the array, so Calculate writes into whichever
        /// series was assigned last.
        /// </summary>
        [Plot("Session 1 Low")]
        public PlotSeries Session1Low
        {
            get => _sessionLows[0];
            set => _sessionLows[0] = value;
        }

        [Plot("Session 1 High")]
        public PlotSeries Session1High
        {
            get => _sessionHighs[0];
            set => _sessionHighs[0] = value;
        }

        [Parameter("Session 1 Color")]
        public Color Color1
        {
            get => _colors[0];
            set => _colors[0] = value;
        }

        [Parameter("Enable Session 2")]
        public bool EnableSession2
        {
            get => _sessionEnabled[1];
            set => _sessionEnabled[1] = value;
        }

        [Parameter("Session 2 Start")]
        public int StartTime2
        {
            get => _sessionStart[1];
            set => _sessionStart[1] = value;
        }

        [Parameter("Session 2 End")]
        public int EndTime2
        {
            get => _sessionEnd[1];
            set => _sessionEnd[1] = value;
        }

        [Plot("Session 2 Low")]
        public PlotSeries Session2Low
        {
            get => _sessionLows[1];
            set => _sessionLows[1] = value;
        }

        [Plot("Session 2 High")]
        public PlotSeries Session2High
        {
            get => _sessionHighs[1];
            set => _sessionHighs[1] = value;
        }

        [Parameter("Session 2 Color")]
        public Color Color2
        {
            get => _colors[1];
            set => _colors[1] = value;
        }

        [Parameter("Enable Session 3")]
        public bool EnableSession3
        {
            get => _sessionEnabled[2];
            set => _sessionEnabled[2] = value;
        }

        [Parameter("Session 3 Start")]
        public int StartTime3
        {
            get => _sessionStart[2];
            set => _sessionStart[2] = value;
        }

        [Parameter("Session 3 End")]
        public int EndTime3
        {
            get => _sessionEnd[2];
            set => _sessionEnd[2] = value;
        }

        [Plot("Session 3 Low")]
        public PlotSeries Session3Low
        {
            get => _sessionLows[2];
            set => _sessionLows[2] = value;
        }

        [Plot("Session 3 High")]
        public PlotSeries Session3High
        {
            get => _sessionHighs[2];
            set => _sessionHighs[2] = value;
        }

        [Parameter("Session 3 Color")]
        public Color Color3
        {
            get => _colors[2];
            set => _colors[2] = value;
        }

        [Parameter("Enable Session 4")]
        public bool EnableSession4
        {
            get => _sessionEnabled[3];
            set => _sessionEnabled[3] = value;
        }

        [Parameter("Session 4 Start")]
        public int StartTime4
        {
            get => _sessionStart[3];
            set => _sessionStart[3] = value;
        }

        [Parameter("Session 4 End")]
        public int EndTime4
        {
            get => _sessionEnd[3];
            set => _sessionEnd[3] = value;
        }

        [Plot("Session 4 Low")]
        public PlotSeries Session4Low
        {
            get => _sessionLows[3];
            set => _sessionLows[3] = value;
        }

        [Plot("Session 4 High")]
        public PlotSeries Session4High
        {
            get => _sessionHighs[3];
            set => _sessionHighs[3] = value;
        }

        [Parameter("Session 4 Color")]
        public Color Color4
        {
            get => _colors[3];
            set => _colors[3] = value;
        }

        /// <summary>
        /// When false, sessions are still tracked and plotted; only the background color is
        /// skipped.
        /// </summary>
        [Parameter("Enable Background Fill")]
        public bool EnableBackgroundFill { get; set; } = true;

        // Default session configurations
        private readonly int[] _sessionStart = [1900, 0200, 0930, 1000];
        private readonly int[] _sessionEnd = [0200, 1130, 1600, 1000];
        private readonly bool[] _sessionEnabled = [true, true, true, true];
        /// <summary>
        /// Background colors are the defaults with alpha 125, while the plot series use the
        /// unmodified default colors.
        /// </summary>
        private readonly Color[] _colors = _defaultColors.Select(c => c.WithAlpha()).ToArray();
        private readonly PlotSeries[] _sessionLows = _defaultColors.Select(c => new PlotSeries(c)).ToArray();
        private readonly PlotSeries[] _sessionHighs = _defaultColors.Select(c => new PlotSeries(c)).ToArray();
        /// <summary>
        /// These hold the running bounds of the session now open; they are meaningful only while
        /// that session is open.
        /// </summary>
        private readonly double[] _curSessionLow = new double[4];
        private readonly double[] _curSessionHigh = new double[4];
        /// <summary>
        /// These hold each session's state as of the previous bar, and Calculate compares against
        /// them to find openings and closings.
        /// </summary>
        private readonly bool[] _wasInSession = new bool[4];
        private readonly DateTime[] _sessionDate = new DateTime[4];
        /// <summary>
        /// A value of -1 means no open session is waiting to be backfilled. Otherwise it holds the
        /// index of the session's first bar.
        /// </summary>
        private readonly int[] _sessionStartIndex = [-1, -1, -1, -1];

        /// <summary>
        /// This field is static, so it is set before any instance exists, which lets the instance
        /// initializers above read it.
        /// </summary>
        private static readonly Color[] _defaultColors =
        [
            Color.Yellow,
            Color.TealGreen,
            Color.Red,
            Color.Purple
        ];
        /// <summary>
        /// Converting through this zone applies its daylight-saving rules, so HHMM values follow
        /// Eastern wall-clock time all year.
        /// </summary>
        private static readonly TimeZoneInfo _estZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        /// <summary>
        /// The per-session state carries from one call to the next, so results are right only when
        /// bars arrive in ascending index order, each bar once.
        /// </summary>
        protected override void Calculate(int index)
        {
            var time = TimeZoneInfo.ConvertTimeFromUtc(Bars.Time[index], _estZone);
            // For example, 19:05 Eastern becomes 1905.
            var timeInt = time.Hour * 100 + time.Minute;
            var low = Bars.Low[index];
            var high = Bars.High[index];

            // Accumulate colors from all active sessions
            int r = 0, g = 0, b = 0, a = 0, count = 0;
            void Add(Color c) { a += c.A; r += c.R; g += c.G; b += c.B; count++; }

            for (var i = 0; i < 4; i++)
            {
                // A disabled session counts as outside, so a session switched off mid-run closes
                // and backfills like one that ended.
                var inSession = _sessionEnabled[i] && IsInSession(timeInt, _sessionStart[i], _sessionEnd[i]);
                var wasIn = _wasInSession[i];
                // The Eastern date the session opened on: in a session that wraps midnight, the bars
                // after midnight belong to the day before.
                var sessionDate = _sessionStart[i] > _sessionEnd[i] && timeInt < _sessionStart[i] ? time.Date.AddDays(-1) : time.Date;
                // A session ends at the bar before one outside it, or before one of a later day's
                // session when no bar outside it lies between them.
                var ended = wasIn && (!inSession || sessionDate != _sessionDate[i]);

                // Fires only on the first bar after a session ends. That bar is left out of the
                // backfill, which covers the session's start index through index - 1. A session
                // still open on the last bar is never backfilled and keeps its running values.
                if (ended && _sessionStartIndex[i] >= 0)
                {
                    // Session just ended — backfill all bars with final bounds
                    for (var j = _sessionStartIndex[i]; j <= index - 1; j++)
                    {
                        // This overwrites the live values written bar by bar, so every bar of a
                        // finished session shows one flat final low and high.
                        _sessionLows[i][j] = _curSessionLow[i];
                        _sessionHighs[i][j] = _curSessionHigh[i];
                    }
                    _sessionStartIndex[i] = -1;
                }

                if (inSession)
                {
                    Add(_colors[i]);

                    // When ended is true here, the next day's session opens right after the old
                    // one was backfilled, with no bar outside it in between.
                    if (!wasIn || ended)
                    {
                        // Session just started — reset tracked bounds
                        _sessionStartIndex[i] = index;
                        _curSessionLow[i] = low;
                        _curSessionHigh[i] = high;
                    }
                    else
                    {
                        // Bounds only widen within a session; a bar inside the current range
                        // leaves them unchanged.
                        if (low < _curSessionLow[i]) _curSessionLow[i] = low;
                        if (high > _curSessionHigh[i]) _curSessionHigh[i] = high;
                    }

                    // Live update: write current session bounds to this bar
                    _sessionLows[i][index] = _curSessionLow[i];
                    _sessionHighs[i][index] = _curSessionHigh[i];
                }
                else
                {
                    // Break lines outside session
                    _sessionLows[i][index] = double.NaN;
                    // NaN leaves a gap, so separate sessions are not joined by a line.
                    _sessionHighs[i][index] = double.NaN;
                }

                // These are saved after both branches, so the next bar compares against this bar's
                // final state.
                _wasInSession[i] = inSession;
                _sessionDate[i] = sessionDate;
            }

            // With no open session, this bar's background is left untouched.
            if (count == 0) return;

            if (EnableBackgroundFill)
                BackgroundColor[index] = Color.FromArgb((byte)(a / count), (byte)(r / count), (byte)(g / count), (byte)(b / count));
        }

        /// <summary>
        /// With start 1900 and end 0200, t = 2300 and t = 0130 are inside and t = 0200 is outside.
        /// When start equals end, no t satisfies t &gt;= start &amp;&amp; t &lt; end, so the result
        /// is always false.
        /// </summary>
        private static bool IsInSession(int t, int start, int end)
            => start > end ? (t >= start || t < end) : (t >= start && t < end);

        /// <summary>
        /// The parameterless constructor and the field initializers run before this body, so these
        /// assignments override the defaults. The plot series are not passed in and keep their
        /// default instances.
        /// </summary>
        public SessionIndicator(
            bool enableBackgroundFill,
            bool enableSession1, int startTime1, int endTime1, Color color1,
            bool enableSession2, int startTime2, int endTime2, Color color2,
            bool enableSession3, int startTime3, int endTime3, Color color3,
            bool enableSession4, int startTime4, int endTime4, Color color4)
            : this()
        {
            EnableBackgroundFill = enableBackgroundFill;
            EnableSession1 = enableSession1; StartTime1 = startTime1; EndTime1 = endTime1; Color1 = color1;
            EnableSession2 = enableSession2; StartTime2 = startTime2; EndTime2 = endTime2; Color2 = color2;
            EnableSession3 = enableSession3; StartTime3 = startTime3; EndTime3 = endTime3; Color3 = color3;
            EnableSession4 = enableSession4; StartTime4 = startTime4; EndTime4 = endTime4; Color4 = color4;
        }
    }
    internal static class ColorExtensions
    {
        /// <summary>
        /// Returns a new color with the given alpha, 125 unless stated, keeping the source's red,
        /// green and blue.
        /// </summary>
        public static Color WithAlpha(this Color color, byte alpha = 125)
        {
            return new Color(alpha, color.R, color.G, color.B);
        }
    }
}
