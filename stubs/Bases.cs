// A stand-in for the platform's script API: the base of an indicator, with the one call by which
// the host feeds it bars.
using System.Collections.Generic;
using Tickblaze.Scripts.Api.Models;

namespace Tickblaze.Scripts.Api.Bases
{
    public abstract class Indicator
    {
        public string Name { get; set; } = "";

        public bool IsOverlay { get; set; }

        public BarSeries Bars { get; private set; } = new([]);

        public ColorSeries BackgroundColor { get; } = new();

        protected abstract void Calculate(int index);

        /// <summary>
        /// The host's part: hands the indicator the bars and calls Calculate once a bar, from index 0 upwards.
        /// </summary>
        public void Run(IReadOnlyList<Bar> bars)
        {
            Bars = new BarSeries(bars);
            for (var index = 0; index < bars.Count; index++)
            {
                Calculate(index);
            }
        }
    }
}
