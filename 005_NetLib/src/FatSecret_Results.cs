using System;

namespace NetLib
{
  public class FatSecretWeightResults : IWeightResults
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

    public FatSecretWeightResults(DateTime date, double weightInKG)
    {
      this.Date = date;
      this.Weight = weightInKG * 2.20462262;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1:0.0} lbs", this.Date.ToShortDateString(), this.Weight);
    }
  }

  public class FatSecretFoodEntriesResults : IFoodIntakeResults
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

    public FatSecretFoodEntriesResults(DateTime date, double calories)
    {
      this.Date = date;
      this.CaloriesEaten = calories;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1:0.0} Calories", this.Date.ToShortDateString(), this.CaloriesEaten);
    }
  }

  public class FatSecretExerciseEntriesResults : IExerciseResults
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

    public FatSecretExerciseEntriesResults(DateTime date, double calories)
    {
      this.Date = date;
      this.CaloriesBurned = calories;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1:0.0} Calories", this.Date.ToShortDateString(), this.CaloriesBurned);
    }
  }
}
