using System;

namespace NetLib
{
  /// <summary>
  /// One day of FatSecret data; the values, the conversion to pounds and the text are those of the Fitbit results.
  /// </summary>
  public class FatSecretWeightResults : FitbitWeightResults
  {
    public FatSecretWeightResults(DateTime date, double weightInKG) : base(date, weightInKG) { }
  }

  public class FatSecretFoodEntriesResults : FitbitFoodIntakeResults
  {
    public FatSecretFoodEntriesResults(DateTime date, double calories) : base(date, calories) { }
  }

  public class FatSecretExerciseEntriesResults : FitbitExerciseResults
  {
    public FatSecretExerciseEntriesResults(DateTime date, double calories) : base(date, calories) { }
  }
}
