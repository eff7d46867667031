namespace NetLib
{
  /// <summary>
  /// Consumer keys of the application registered with each service. Each user of the program
  /// registers their own application with the services and puts its keys here.
  /// </summary>
  static class Constants
  {
    public const string FITBIT_CONSUMER_KEY = "YOUR_FITBIT_CONSUMER_KEY";
    public const string FITBIT_CONSUMER_KEY_SECRET = "YOUR_FITBIT_CONSUMER_SECRET";
    public const string WITHINGS_CONSUMER_KEY = "YOUR_WITHINGS_CONSUMER_KEY";
    public const string WITHINGS_CONSUMER_KEY_SECRET = "YOUR_WITHINGS_CONSUMER_SECRET";
    public const string FATSECRET_CONSUMER_KEY = "YOUR_FATSECRET_CONSUMER_KEY";
    public const string FATSECRET_CONSUMER_KEY_SECRET = "YOUR_FATSECRET_CONSUMER_SECRET";
  }
}
