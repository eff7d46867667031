/*
 * Holds the shapes that Fitbit time-series JSON is deserialized into, plus the public result types
 * that FitbitFetcher builds from them. Each array property is bound to its response key through
 * JsonProperty.
 */
using System;

namespace NetLib
{
  #region weight
  class FitbitWeightTimeSeriesResults
  {
    private FitbitWeightBodyWeight[] _BodyWeight;


    /// <summary>
    /// The key must match the time-series path with slashes as dashes. A mismatch leaves BodyWeight
    /// null after deserialization.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("body-weight")]
    public FitbitWeightBodyWeight[] BodyWeight
    {
      get { return _BodyWeight; }
      set { _BodyWeight = value; }
    }
  }

  class FitbitWeightBodyWeight
  {
    /// <summary>
    /// Json.NET fills this from each entry's date string, and value holds that day's reading.
    /// </summary>
    public DateTime dateTime;
    public double value;
  }

  public class FitbitWeightResults : IWeightResults
  {
    private double _Weight;
    public double Weight
    {
      get { return _Weight; }
      private set { _Weight = value; }
    }

    private DateTime _Date;
    public DateTime Date
    {
      get { return _Date; }
      private set { _Date = value; }
    }


    public FitbitWeightResults(DateTime date, double weightInKG)
    {
      this.Date = date;
      // Converts kilograms to pounds. For example, 80 kg becomes about 176.37 lbs.
      this.Weight = weightInKG * 2.20462262;
    }


    public override string ToString()
    {
      // Prints one decimal place after the short date of the current culture, such as 176.4 lbs.
      return string.Format("{0}: {1:0.0} lbs", this.Date.ToShortDateString(), this.Weight);
    }
  }
  #endregion

  #region food intake
  class FitbitFoodIntakeTimeSeriesResults
  {
    private FitbitFoodIntakeBody[] _FoodIntake;


    [Newtonsoft.Json.JsonProperty("foods-log-caloriesIn")]
    public FitbitFoodIntakeBody[] FoodIntake
    {
      get { return _FoodIntake; }
      set { _FoodIntake = value; }
    }
  }

  class FitbitFoodIntakeBody
  {
    public DateTime dateTime;
    public double value;
  }

  /// <summary>
  /// Unlike the weight results, calories are stored unconverted.
  /// </summary>
  public class FitbitFoodIntakeResults : IFoodIntakeResults
  {
    private double _Calories;
    public double CaloriesEaten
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


    public FitbitFoodIntakeResults(DateTime date, double calories)
    {
      this.Date = date;
      this.CaloriesEaten = calories;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1:0.0} Calories", this.Date.ToShortDateString(), this.CaloriesEaten);
    }
  }
  #endregion

  #region exercise
  class FitbitExerciseTimeSeriesResults
  {
    private FitbitExerciseBody[] _Exercise;


    /// <summary>
    /// Uses the same binding rule as the weight and food classes.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("activities-log-calories")]
    public FitbitExerciseBody[] Exercise
    {
      get { return _Exercise; }
      set { _Exercise = value; }
    }
  }

  class FitbitExerciseBody
  {
    public DateTime dateTime;
    public double value;
  }
  #endregion
}
