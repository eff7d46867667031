/*
 * Read-only contract pairing a weight reading with a date value.
 */
using System;

namespace NetLib
{
    public interface IWeightResults
    {
        double Weight { get; }
        DateTime Date { get; }
    }
}
