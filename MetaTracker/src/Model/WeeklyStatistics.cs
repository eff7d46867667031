/*
 * Summarises one week of weight and calorie readings for display. The four-argument constructor
 * computes every figure once from the raw sequences and stores it in private fields, and the
 * matching properties only read them back. ActualWeightChange is the only value that can be set
 * afterwards. ExpectedWeightChange and PercentOff are recomputed on each read from the stored
 * values. A null value throughout means there was no data for that figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MetaTracker.Model {
    public class WeeklyStatistics {
        public DateTime Date {
            get {
                return this._Date;
            }
        }

        public string DisplayDate {
            get { return Date.ToShortDateString(); }
        }

        public double? WeightMax {
            get {
                return this._WeightMax;
            }
        }

        public double? WeightAvg {
            get {
                return this._WeightAvg;
            }
        }

        public double? WeightMin {
            get {
                return this._WeightMin;
            }
        }

        public long? CaloriesEaten {
            get {
                return this._CaloriesEaten;
            }
        }

        public long? CaloriesBurned {
            get {
                return this._CaloriesBurned;
            }
        }

        public long? CaloricDifference {
            get {
                return this._CaloricDifference;
            }
        }

        public double? ExpectedWeightChange {
            get {
                if (this.CaloricDifference == null) return null;
                
                // The long difference is divided as a double, so a difference of 7000 gives 2.0
                // and a negative difference gives a negative change.
                return this.CaloricDifference / 3500d;
            }
        }

        public double? ActualWeightChange {
            get {
                return this._ActualWeightChange;
            }
            set {
                _ActualWeightChange = value;
            }
        }

        public string PercentOff {
            get {
                var percOff = "N/A";

                if (!ExpectedWeightChange.HasValue || ActualWeightChange == null)
                    return percOff;

                // The gap is taken relative to the actual change: expected 2.0 and actual 1.6 give
                // |0.4 / 1.6| * 100 = 25, shown as "25.0%". The format pads to two integer digits,
                // so 5 shows as "05.0%". An actual change of zero divides by zero in double
                // arithmetic and yields Infinity or NaN, not "N/A".
                percOff = string.Format("{0:00.0}%", Math.Abs(( Math.Abs(this.ExpectedWeightChange.Value - this.ActualWeightChange.Value) / this.ActualWeightChange.Value) * 100 ));

                return percOff;
            }
        }
    
        private DateTime _Date;
        private double? _WeightMax;
        private double? _WeightAvg;
        private double? _WeightMin;
        private long? _CaloriesEaten;
        private long? _CaloriesBurned;
        private long? _CaloricDifference;
        private double? _ActualWeightChange;

        /// <summary>
        /// Leaves every nullable figure null and Date at DateTime's default.
        /// </summary>
        public WeeklyStatistics() {
        }

        /// <summary>
        /// Each sequence is enumerated several times (Count, then Min, Max, Average or Sum). A null
        /// or empty sequence makes its figures null. Sums are cast to long, so the fraction is
        /// truncated: 1200.7 becomes 1200.
        /// </summary>
        public WeeklyStatistics(DateTime date, IEnumerable<Double> weights, IEnumerable<Double> foodCalories, IEnumerable<Double> exerciseCalories) {
            this._Date = date;
            if ((weights != null) && weights.Count() > 0) {
                this._WeightMin = weights.Min();
                this._WeightMax = weights.Max();
                this._WeightAvg = weights.Average();
            }
            else {
                this._WeightMax = this._WeightMin = this._WeightAvg = null;
            }

            if ((foodCalories != null) && foodCalories.Count() > 0) {
                this._CaloriesEaten = (long)foodCalories.Sum();
            } else {
                this._CaloriesEaten = null;
            }
            if ((exerciseCalories != null) && exerciseCalories.Count() > 0) {
                this._CaloriesBurned = (long)exerciseCalories.Sum();
            }
            else {
                this._CaloriesBurned = null;
            }

            // The difference needs both calorie sources. For example, 14000 eaten and 3500 burned
            // give 10500; if either source is missing, the difference stays null.
            if ((exerciseCalories != null) && exerciseCalories.Count() > 0 && (foodCalories != null) && foodCalories.Count() > 0) {
                this._CaloricDifference = this.CaloriesEaten - this.CaloriesBurned;
            } else {
                this._CaloricDifference = null;
            }
        }

        
    }
}
