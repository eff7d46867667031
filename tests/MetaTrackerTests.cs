using System;
using System.IO;
using System.Linq;
using System.Security;
using MetaTracker;
using MetaTracker.Model;
using MetaTracker.ViewModel;
using SQLLib;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The model is a singleton that reads the program's settings (an empty Database Folder: the working
  /// directory), so it is started once, in a fresh folder, and these tests run one at a time.
  /// </summary>
  public class MetaTrackerTests
  {
    /// <summary>
    /// Pounds per kilogram: the services' data is in kg and the program shows pounds, so expected
    /// weights are multiplied by this.
    /// </summary>
    private const double Pounds = 2.20462262;
    /// <summary>
    /// Static field initializers run before the static constructor body, so this folder exists when
    /// it becomes the working directory.
    /// </summary>
    private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private static readonly MainViewModel Main;

    static MetaTrackerTests()
    {
      // Must come before the model is created, because the model places Users.db in the working
      // directory, and the first test looks for it inside Folder.
      Directory.SetCurrentDirectory(Folder);
      Main = new MainViewModel();
      // Starts the web services' stand-in.
      Services.Today.ToString();
    }

    /// <summary>
    /// Every view model reads and changes this one shared instance, so its logged-on user is
    /// whichever test logged on last.
    /// </summary>
    private static TrackerModel Tracker { get { return TrackerModel.SingletonInstance; } }

    private static SecureString Secure(string text)
    {
      var secure = new SecureString();
      foreach (var c in text)
      {
        secure.AppendChar(c);
      }
      return secure;
    }

    /// <summary>
    /// A new tab can already show a user logged on by an earlier test, because the model is shared.
    /// Toggling once logs that user off, so the second toggle logs the named user on. A wrong
    /// password leaves IsLoggedOn false and sets LoginMessage.
    /// </summary>
    private static UserSelectionTabViewModel LogIn(string name, string password = "pw")
    {
      var user = new UserSelectionTabViewModel();
      if (user.IsLoggedOn)
      {
        user.ToggleLoginCommand.Execute(null);
      }
      user.UserName = name;
      user.Password = Secure(password);
      user.ToggleLoginCommand.Execute(null);
      return user;
    }

    /// <summary>
    /// Fails the test at once if registration or log-on does not succeed, so the later steps never
    /// run as another test's user.
    /// </summary>
    private static UserSelectionTabViewModel NewUser(string name)
    {
      Assert.True(new AddUserViewModel { NewUserName = name }.Register(Secure("pw"), Secure("pw")));
      var user = LogIn(name);
      Assert.True(user.IsLoggedOn);
      return user;
    }

    /// <summary>
    /// Opens Users.db with its key and returns the executor's text: a header row, then one line per
    /// row with each value followed by a comma and a tab.
    /// </summary>
    private static string Query(string sql)
    {
      bool error;
      return new SQLiteExecutor("Users.db:YOUR_DATABASE_KEY").ExecuteCommand(sql, out error);
    }

    /// <summary>
    /// Links all three services to the logged-on user, the way their windows do.
    /// </summary>
    private static void LinkAll()
    {
      Assert.True(Tracker.RegisterWithingsWithPublicKey(Services.WithingsUser, Services.WithingsKey));
      var fitbit = new RegisterFitbitViewModel();
      // RequestToken fills URL with the authorize page. The verifier read from that page completes
      // the link for the same token.
      fitbit.RequestToken();
      Assert.True(Tracker.RegisterFitbit_GetAccessToken(Services.Verifier(fitbit.URL)));
      var fatSecret = new RegisterFatSecretViewModel();
      fatSecret.RequestToken();
      Assert.True(Tracker.RegisterFatSecret_GetAccessToken(Services.Verifier(fatSecret.URL)));
    }

    [Fact]
    public void FirstStartCreatesAnEncryptedUserDatabase()
    {
      Assert.True(File.Exists(Path.Combine(Folder, "Users.db")));
      bool error;
      // Without the key the same file can't be queried, which shows it is encrypted; with the key
      // the query returns its header.
      Assert.StartsWith("Something went wrong", new SQLiteExecutor("Users.db").ExecuteCommand("SELECT COUNT(*) FROM Users", out error));
      Assert.StartsWith("COUNT(*)", Query("SELECT COUNT(*) FROM Users"));
    }

    [Fact]
    public void RegisterRefusesMismatchedPasswordsAndTakenNames()
    {
      var add = new AddUserViewModel { NewUserName = "register" };
      Assert.False(add.Register(Secure("one"), Secure("two")));
      Assert.Equal("Passwords do not match", add.ErrorMessage);
      Assert.True(add.Register(Secure("pw"), Secure("pw")));
      // A second registration of the same name fails even with matching passwords.
      Assert.False(add.Register(Secure("pw"), Secure("pw")));
      Assert.Equal("That User Name is already taken", add.ErrorMessage);
    }

    [Fact]
    public void LogInAndOff()
    {
      new AddUserViewModel { NewUserName = "login" }.Register(Secure("pw"), Secure("pw"));
      var user = LogIn("login", "wrong");
      Assert.False(user.IsLoggedOn);
      Assert.Equal("User Name or Password is incorrect", user.LoginMessage);
      user = LogIn("login");
      Assert.True(user.IsLoggedOn);
      Assert.Equal("_Log Off ", user.LogonButtonText);
      // Toggling while logged on logs the user off.
      user.ToggleLoginCommand.Execute(null);
      Assert.False(user.IsLoggedOn);
    }

    [Fact]
    public void LinkWithings()
    {
      NewUser("withings");
      Assert.False(Tracker.RegisterWithingsWithPublicKey(Services.WithingsUser, "wrong"));
      // The result is nullable: true when linked, false for a refused key, and null when the
      // service knows no such user.
      Assert.Null(Tracker.RegisterWithingsWithPublicKey("999", Services.WithingsKey));
      Assert.False(Main.HasWithings);
      Assert.True(Tracker.RegisterWithingsWithPublicKey(Services.WithingsUser, Services.WithingsKey));
      Assert.True(Main.HasWithings);
      // The stored id is WithingsUser's, found at the start of the row line after the header.
      Assert.Contains("\n1001,", Query("SELECT WithingsUserID FROM Users WHERE UserName = 'withings'"));
      // Logging on again reloads the user from the database, so the link must have been stored and
      // not only held in memory.
      LogIn("withings");
      Assert.True(Main.HasWithings);
    }

    [Fact]
    public void LinkFitbitAndFatSecret()
    {
      NewUser("oauth");
      var fitbit = new RegisterFitbitViewModel();
      fitbit.RequestToken();
      Assert.StartsWith("https://api.fitbit.com/oauth/authorize?oauth_token=", fitbit.URL);
      var fitbitCode = Services.Verifier(fitbit.URL);
      // A wrong verifier is refused and leaves the service unlinked.
      Assert.False(Tracker.RegisterFitbit_GetAccessToken("wrong"));
      Assert.False(Main.HasFitbit);
      Assert.True(Tracker.RegisterFitbit_GetAccessToken(fitbitCode));
      Assert.True(Main.HasFitbit);

      var fatSecret = new RegisterFatSecretViewModel();
      fatSecret.RequestToken();
      Assert.StartsWith("https://www.fatsecret.com/oauth/authorize?oauth_token=", fatSecret.URL);
      var fatSecretCode = Services.Verifier(fatSecret.URL);
      Assert.False(Tracker.RegisterFatSecret_GetAccessToken("wrong"));
      Assert.False(Main.HasFatSecret);
      Assert.True(Tracker.RegisterFatSecret_GetAccessToken(fatSecretCode));
      Assert.True(Main.HasFatSecret);
    }

    // The data's days as (date, value) in date order; weights in pounds.
    private static Tuple<DateTime, double>[] Expected(Tuple<int, double>[] list, double factor = 1)
    {
      // Services.Days sums entries that share a day and keeps only days from Start through Today.
      // Each value is scaled and then rounded to six places so that floating results compare
      // exactly. For example, the two eaten entries on day 8 become one day of 2400.
      return Services.Days(list, Services.Start, Services.Today).Select(x => Tuple.Create(x.Item1, Math.Round(x.Item2 * factor, 6))).ToArray();
    }

    [Fact]
    public void WeightTabShowsTheChosenServicesData()
    {
      NewUser("weight");
      LinkAll();
      var tab = new WeightServiceViewModel();
      // Withings and FatSecret report only the weighing days, so their data equals the list once
      // it is ordered by date.
      foreach (var service in new[] { ServiceEnum.Withings, ServiceEnum.FatSecret })
      {
        Main.WeightService = service;
        Assert.True(tab.UserHasWeight);
        tab.RefreshCommand.Execute(null);
        Assert.Equal(Expected(Services.Weights, Pounds), tab.WeightData.OrderBy(x => x.Date).Select(x => Tuple.Create(x.Date, Math.Round(x.Weight, 6))));
      }
      Main.WeightService = ServiceEnum.Fitbit;
      Assert.True(tab.IsUsingFitbit);
      tab.RefreshCommand.Execute(null);
      // Fitbit instead returns a value for every day from Start through Today, so only the dates
      // are compared.
      Assert.Equal(Enumerable.Range(0, (Services.Today - Services.Start).Days + 1).Select(x => Services.Start.AddDays(x)), tab.WeightData.Select(x => x.Date));
    }

    [Fact]
    public void FoodIntakeTabShowsTheChosenServicesData()
    {
      NewUser("food");
      LinkAll();
      var tab = new FoodIntakeServiceViewModel();
      foreach (var service in new[] { ServiceEnum.FatSecret, ServiceEnum.Fitbit })
      {
        Main.FoodIntakeService = service;
        Assert.True(tab.UserHasFood);
        tab.RefreshCommand.Execute(null);
        Assert.Equal(Expected(Services.Eaten), tab.FoodData.OrderBy(x => x.Date).Select(x => Tuple.Create(x.Date, x.CaloriesEaten)));
      }
    }

    [Fact]
    public void ExerciseTabShowsTheChosenServicesData()
    {
      NewUser("exercise");
      LinkAll();
      var tab = new ExerciseServiceViewModel();
      foreach (var service in new[] { ServiceEnum.FatSecret, ServiceEnum.Fitbit })
      {
        Main.ExerciseService = service;
        Assert.True(tab.UserHasExercise);
        tab.RefreshCommand.Execute(null);
        Assert.Equal(Expected(Services.Burned), tab.ExerciseData.OrderBy(x => x.Date).Select(x => Tuple.Create(x.Date, x.CaloriesBurned)));
      }
    }

    [Fact]
    public void ServiceChoicesPersistAndUnlinkingRemovesTheService()
    {
      NewUser("choices");
      LinkAll();
      Main.WeightService = ServiceEnum.Withings;
      Main.FoodIntakeService = ServiceEnum.FatSecret;
      Main.ExerciseService = ServiceEnum.Fitbit;
      // The three choices are stored as text in the user's row, which is the last line of the
      // output.
      Assert.EndsWith("\nWithings,\tFatSecret,\tFitbit,\t\n", Query("SELECT WeightService, FoodIntakeService, ExerciseService FROM Users WHERE UserName = 'choices'"));
      LogIn("choices");
      // Logging on again reads the choices back from that row.
      Assert.Equal(new[] { ServiceEnum.Withings, ServiceEnum.FatSecret, ServiceEnum.Fitbit }, new[] { Main.WeightService, Main.FoodIntakeService, Main.ExerciseService });
      Assert.True(Main.UserHasStatistics);

      // The command takes a service name as text or as a ServiceEnum. Removing Withings also
      // clears the weight choice that used it.
      Main.DeleteServiceCommand.Execute("Withings");
      Assert.False(Main.HasWithings);
      Assert.Equal(ServiceEnum.None, Main.WeightService);
      Main.DeleteServiceCommand.Execute(ServiceEnum.Fitbit);
      Assert.False(Main.HasFitbit);
      Main.DeleteServiceCommand.Execute(ServiceEnum.FatSecret);
      Assert.False(Main.HasFatSecret);
      // After a fresh log-on no link remains, so the removals were stored.
      LogIn("choices");
      Assert.False(Main.HasWithings || Main.HasFitbit || Main.HasFatSecret);
    }

    [Fact]
    public void StatisticsSummarizeEachWeek()
    {
      NewUser("statistics");
      LinkAll();
      Main.WeightService = ServiceEnum.Withings;
      Main.FoodIntakeService = ServiceEnum.FatSecret;
      Main.ExerciseService = ServiceEnum.Fitbit;
      Assert.True(Main.BuildStatisticsCommand.CanExecute(null));
      Main.BuildStatisticsCommand.Execute(null);

      // Three weeks of data and this week without any; each week is (min, avg, max) kg, eaten, burned, actual change in kg.
      var weeks = Main.WeeklyStats;
      // Weeks begin on Start's Sunday and run through this week, giving four at offsets of 0, 7,
      // 14 and 21 days.
      Assert.Equal(Enumerable.Range(0, 4).Select(x => Services.Start.AddDays(7 * x)), weeks.Select(x => x.Date));
      // Traced from Services: week one has weighings of 80.0 (day 0) and 79.6 (day 3), so min
      // 79.6, avg 79.8 and max 80.0, with 2500 eaten on day 1 and 400 burned on day 2. Week two's
      // 2400 is day 8's 1400 plus 1000. The third week has no later week with weighings, so its
      // actual change is null.
      var expected = new[] { new double?[] { 79.6, 79.8, 80.0, 2500, 400, -0.8 }, new double?[] { 79.0, 79.0, 79.0, 2400, 500, -0.75 }, new double?[] { 78.2, 78.3, 78.4, 2300, 300, null } };
      for (int i = 0; i < 3; i++)
      {
        var week = weeks[i];
        // Weights are converted to pounds and rounded before they are compared.
        Assert.Equal(expected[i].Take(3).Select(x => Math.Round(x.Value * Pounds, 6)), new[] { week.WeightMin, week.WeightAvg, week.WeightMax }.Select(x => Math.Round(x.Value, 6)));
        // The caloric difference is eaten minus burned, e.g. 2500 - 400 = 2100 for the first week.
        Assert.Equal(new long?[] { (long)expected[i][3], (long)expected[i][4], (long)(expected[i][3] - expected[i][4]) }, new[] { week.CaloriesEaten, week.CaloriesBurned, week.CaloricDifference });
        // The expected change divides that difference by 3500 calories per pound, so 2100 gives
        // 0.6.
        Assert.Equal(week.CaloricDifference / 3500d, week.ExpectedWeightChange);
        Assert.Equal(expected[i][5] == null ? (double?)null : Math.Round(expected[i][5].Value * Pounds, 6), week.ActualWeightChange == null ? (double?)null : Math.Round(week.ActualWeightChange.Value, 6));
      }
      // The current week has no data, so its values are null and PercentOff shows N/A.
      Assert.Null(weeks[3].WeightAvg);
      Assert.Null(weeks[3].CaloricDifference);
      Assert.Equal("N/A", weeks[3].PercentOff);
    }
  }
}
