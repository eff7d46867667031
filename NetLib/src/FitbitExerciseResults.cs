/*
 * Stores a date and calories burned as a read-only IExerciseResults value, set once by the
 * constructor through private setters and printed by ToString.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetLib
{
    public class FitbitExerciseResults : IExerciseResults
    {
        private double _Calories;
        public double CaloriesBurned 
        { 
            get { return _Calories; }
            private set { _Calories = value; }
        }
        
        private DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
            private set { _Date = value; }
        }

        public FitbitExerciseResults(DateTime date, double calories)
        {
            Date = date;
            CaloriesBurned = calories;
        }

        public override string ToString()
        {
            // Calories of 250.26 print as 250.3, and the short date follows the current culture's
            // format.
            return String.Format("{0}: {1:0.0} Calories", Date.ToShortDateString(), CaloriesBurned);
        }
    }
}
