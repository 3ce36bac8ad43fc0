// A stand-in for the platform's script API: the bars the host feeds to an indicator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tickblaze.Scripts.Api
{
    /// <summary>
    /// One bar as the host hands it on; the time is in UTC.
    /// </summary>
    public record Bar(DateTime Time, double High, double Low);

    /// <summary>
    /// The bars of a chart, read by bar index.
    /// </summary>
    public class BarSeries
    {
        public BarSeries(IReadOnlyList<Bar> bars)
        {
            Time = bars.Select(b => b.Time).ToArray();
            High = bars.Select(b => b.High).ToArray();
            Low = bars.Select(b => b.Low).ToArray();
        }

        public IReadOnlyList<DateTime> Time { get; }

        public IReadOnlyList<double> High { get; }

        public IReadOnlyList<double> Low { get; }
    }
}
