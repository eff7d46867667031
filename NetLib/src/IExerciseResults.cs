/*
 * Read-only calories burned on a date; FitbitExerciseResults implements it.
 */
using System;

namespace NetLib
{
    public interface IExerciseResults
    {
        double CaloriesBurned { get; }
        DateTime Date { get; }
    }
}
