/*
 * Runs the indicator outside the host on a bars file. It sets the indicator's settings from
 * Name=Value arguments matched to their display names, then feeds it every bar through Run. It
 * prints the indicator's name, a header row, and one CSV row per bar with each plot's value and
 * the background colour.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Tickblaze.Scripts.Api;
using Tickblaze.Scripts.Api.Attributes;
using Tickblaze.Scripts.Api.Models;

namespace SessionIndicator.Example
{
    /// <summary>
    /// Does the host's part on a bars file: creates the indicator, applies the settings given as
    /// Name=Value by their display names, feeds it the bars and prints what the chart would show.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The file's first line is a header and is skipped; ReadBar describes the columns it
            // expects.
            var bars = File.ReadLines(args[0]).Skip(1).Select(ReadBar).ToList();
            var indicator = new SessionIndicator();
            var properties = typeof(SessionIndicator).GetProperties();
            // Splitting at the first '=' only keeps any later '=' as part of the value.
            foreach (var setting in args.Skip(1).Select(a => a.Split('=', 2)))
            {
                // A setting matches the ParameterAttribute name, not the property name, and the
                // comparison is case-sensitive.
                var property = properties.FirstOrDefault(p => p.GetCustomAttribute<ParameterAttribute>()?.Name == setting[0]);
                if (property == null)
                {
                    Console.Error.WriteLine($"No setting is named \"{setting[0]}\".");
                    // An unknown name ends the run with exit code 1 before any bar is fed.
                    return 1;
                }
                // Colours are read as hex ARGB; every other type is converted with the invariant
                // culture, so decimals use '.'.
                property.SetValue(indicator, property.PropertyType == typeof(Color)
                    ? ReadColor(setting[1])
                    : Convert.ChangeType(setting[1], property.PropertyType, CultureInfo.InvariantCulture));
            }

            indicator.Run(bars);

            var plots = properties.Where(p => p.GetCustomAttribute<PlotAttribute>() != null).ToList();
            Console.WriteLine(indicator.Name);
            Console.WriteLine(string.Join(",", plots.Select(p => p.GetCustomAttribute<PlotAttribute>().Name).Prepend("Time").Append("Background")));
            for (var i = 0; i < bars.Count; i++)
            {
                // A bar a plot never wrote reads NaN and prints as an empty cell.
                var values = plots.Select(p => ((PlotSeries)p.GetValue(indicator))[i]).Select(v => double.IsNaN(v) ? "" : v.ToString(CultureInfo.InvariantCulture));
                // The colour prints as #AARRGGBB, so Color(75, 100, 50, 150) gives #4B643296; a
                // bar with no colour prints an empty cell.
                var background = indicator.BackgroundColor[i] is { } c ? $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}" : "";
                // The literal Z marks the time as UTC, which holds because ReadBar converted it.
                Console.WriteLine(string.Join(",", values.Prepend(bars[i].Time.ToString("yyyy-MM-ddTHH:mmZ")).Append(background)));
            }
            return 0;
        }

        private static Bar ReadBar(string line)
        {
            var fields = line.Split(',');
            // The columns are time, a skipped second column, high and low; the time is converted
            // to UTC.
            return new Bar(DateTime.Parse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture));
        }

        private static Color ReadColor(string argb)
        {
            // A leading '#' is dropped and the first four bytes are read as alpha, red, green and
            // blue, so "#FF00FF00" is opaque green.
            var bytes = Convert.FromHexString(argb.TrimStart('#'));
            return new Color(bytes[0], bytes[1], bytes[2], bytes[3]);
        }
    }
}
