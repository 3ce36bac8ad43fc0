// A stand-in for the platform's script API: the attributes by which the host finds an indicator's
// settings and plot lines.
using System;

namespace Tickblaze.Scripts.Api.Attributes
{
    /// <summary>
    /// Marks a property as a setting the host shows under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    /// <summary>
    /// Marks a property as a plot line the host draws under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PlotAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}
