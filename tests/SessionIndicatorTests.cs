/*
 * Runs SessionIndicator over hand-made bars through the base class's Run and checks its plot
 * series and background by bar index. Bars are given in UTC, while session times are Eastern clock
 * times, so each case notes the Eastern time it stands for under winter or summer offsets. The
 * tests expect a session's lines to follow its running low and high while it is open. Once a bar
 * past its end arrives, the lines are redrawn over all its bars at the final bounds.
 */
using System;
using System.Globalization;
using System.Linq;
using Tickblaze.Scripts.Api;
using Tickblaze.Scripts.Api.Models;
using Xunit;

namespace SessionIndicator.Tests
{
    public class SessionIndicatorTests
    {
        /// <summary>
        /// Appending Z makes the text parse as UTC; high and low default to 2 and 1.
        /// </summary>
        private static Bar At(string utc, double high = 2, double low = 1)
            => new(DateTime.Parse(utc + "Z", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal), high, low);

        /// <summary>
        /// Bars never written read NaN.
        /// </summary>
        private static double[] Values(PlotSeries series, int count) => Enumerable.Range(0, count).Select(i => series[i]).ToArray();

        // In July, Eastern time is UTC-4: 23:00Z is 19:00 there.
        private static readonly Bar[] _evening =
        [
            At("2024-07-01T22:00", 20, 1),
            At("2024-07-01T23:00", 12, 8),
            At("2024-07-02T00:00", 11, 6),
            At("2024-07-02T01:00", 14, 7),
            At("2024-07-02T02:00", 30, 0),
        ];

        [Fact]
        public void SessionLinesFollowTheRunningBoundsThenRedrawAtTheFinalOnes()
        {
            // Session 1 starts at 19:00 Eastern, so bar 0 at 18:00 is outside. Bar 1 gives 8 and
            // 12, bar 2 lowers the low to 6, and bar 3 raises the high to 14.
            var open = new SessionIndicator { EndTime1 = 2200 };
            open.Run(_evening[..4]);
            Assert.Equal([double.NaN, 8, 6, 6], Values(open.Session1Low, 4));
            Assert.Equal([double.NaN, 12, 12, 14], Values(open.Session1High, 4));

            var ended = new SessionIndicator { EndTime1 = 2200 };
            // Bar 4 is 22:00, exactly the end time, so it falls outside and the earlier bars are
            // redrawn at 6 and 14.
            ended.Run(_evening);
            Assert.Equal([double.NaN, 6, 6, 6, double.NaN], Values(ended.Session1Low, 5));
            Assert.Equal([double.NaN, 14, 14, 14, double.NaN], Values(ended.Session1High, 5));

            // Regular hours only: session 3's second day follows the first with no bar outside it.
            var regularHours = new SessionIndicator();
            // These bars are at 10:00 and 15:00 Eastern on two days; each day's bounds start
            // afresh, at 4 and 12 and then at 15 and 20.
            regularHours.Run([At("2024-07-01T14:00", 10, 5), At("2024-07-01T19:00", 12, 4), At("2024-07-02T14:00", 20, 15), At("2024-07-02T19:00", 18, 16)]);
            Assert.Equal([4, 4, 15, 15], Values(regularHours.Session3Low, 4));
            Assert.Equal([12, 12, 20, 20], Values(regularHours.Session3High, 4));
        }

        [Fact]
        public void BackgroundAveragesTheOverlappingSessionsColoursUnlessTurnedOff()
        {
            // 14:00Z is 10:00 Eastern, inside sessions 2 and 3; 20:00Z is 16:00, inside none.
            Bar[] bars = [At("2024-07-01T14:00"), At("2024-07-01T20:00")];
            var indicator = new SessionIndicator { Color2 = new Color(100, 200, 0, 50), Color3 = new Color(50, 0, 100, 250) };
            indicator.Run(bars);
            // Each channel is the mean of the two colours: alpha (100+50)/2=75, red (200+0)/2=100,
            // green 50 and blue 150.
            Assert.Equal(new Color(75, 100, 50, 150), indicator.BackgroundColor[0]);
            Assert.Null(indicator.BackgroundColor[1]);

            var unfilled = new SessionIndicator { EnableBackgroundFill = false };
            unfilled.Run(bars);
            Assert.Null(unfilled.BackgroundColor[0]);
        }

        [Fact]
        public void ConstructorSettingsTakeEffect()
        {
            // The arguments are the fill switch, then each session's enabled flag, start, end and
            // colour.
            var indicator = new SessionIndicator(true,
                false, 1900, 0200, Color.Yellow,
                true, 0200, 1130, Color.TealGreen,
                true, 0930, 1600, Color.Red,
                true, 1300, 1500, Color.Purple);
            // 12:00, 13:00, 14:00 and 15:00 Eastern, then 19:00, when the disabled session 1 would start.
            indicator.Run([At("2024-07-01T16:00"), At("2024-07-01T17:00", 5, 3), At("2024-07-01T18:00", 4, 2), At("2024-07-01T19:00"), At("2024-07-01T23:00")]);
            // Session 4 covers the 13:00 and 14:00 bars and ends at 15:00; its low of 2, from the
            // 14:00 bar, is redrawn over both.
            Assert.Equal([double.NaN, 2, 2, double.NaN, double.NaN], Values(indicator.Session4Low, 5));
            Assert.Equal(double.NaN, indicator.Session1Low[4]);
            // No enabled session covers 19:00, so the bar gets no background.
            Assert.Null(indicator.BackgroundColor[4]);
        }

        [Fact]
        public void SessionTimesAreEasternWithDaylightSavingAndMayWrapMidnight()
        {
            var indicator = new SessionIndicator();
            indicator.Run(
            [
                At("2024-01-15T23:00"), // 18:00 in winter: before session 1
                At("2024-07-01T23:00"), // 19:00 in summer: session 1 starts
                At("2024-07-02T03:00", 2, 0.5), // 23:00
                At("2024-07-02T05:00"), // 01:00, past midnight
                At("2024-07-02T06:00"), // 02:00: session 1 has ended
                At("2024-07-02T14:00"), // 10:00: session 4 runs from 1000 to 1000, so never
            ]);
            // The 0.5 low of the 23:00 bar is redrawn across the session's three bars once the
            // 02:00 bar ends it.
            Assert.Equal([double.NaN, 0.5, 0.5, 0.5, double.NaN, double.NaN], Values(indicator.Session1Low, 6));
            // A session whose start equals its end never opens.
            Assert.Equal(double.NaN, indicator.Session4Low[5]);
        }
    }
}
