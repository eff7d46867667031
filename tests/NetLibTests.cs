using System;
using System.Linq;
using NetLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
  public class NetLibTests
  {
    private const double Pounds = 2.20462262;

    [Fact]
    public void OAuthSignatureMatchesThePublishedExample()
    {
      string url, parameters;
      // With a fixed nonce and timestamp the HMAC-SHA1 signature is deterministic, so its exact
      // value can be checked.
      var signature = new OAuthBase().GenerateSignature(new Uri("http://photos.example.net/photos?file=vacation.jpg&size=original"),
        "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00", "GET", "1191242096", "kllo9940pd9333jh", out url, out parameters);
      Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
      // The normalized URL drops the query string, whose parameters move into the parameter string
      // instead.
      Assert.Equal("http://photos.example.net/photos", url);
      // All parameters, both the query's and the OAuth ones, are sorted by name and joined with
      // '&'.
      Assert.Equal("file=vacation.jpg&oauth_consumer_key=dpf43f3p2l4k3l03&oauth_nonce=kllo9940pd9333jh&oauth_signature_method=HMAC-SHA1&oauth_timestamp=1191242096&oauth_token=nnpp935s01sl7vtp&oauth_version=1.0&size=original", parameters);
    }

    [Fact]
    public void WithingsConfirmsTheUserAndFetchesWeighings()
    {
      Assert.True(WithingsFetcher.ConfirmWithingsUserExists(Services.WithingsUser, Services.WithingsKey));
      Assert.False(WithingsFetcher.ConfirmWithingsUserExists(Services.WithingsUser, "wrong"));
      // An unknown user id gives null, while a wrong key gives false.
      Assert.Null(WithingsFetcher.ConfirmWithingsUserExists("999", Services.WithingsKey));

      var results = WithingsFetcher.FetchWithingsResults(Services.WithingsUser, Services.WithingsKey);
      // Each weighing's date is Start plus its day offset.
      Assert.Equal(Services.Weights.Select(x => Services.Start.AddDays(x.Item1)), results.Select(x => x.Date));
      Assert.Equal(Services.Weights.Select(x => Math.Round(x.Item2 * Pounds, 6)), results.Select(x => Math.Round(x.Weight, 6)));
      // A refused key brings an error status and no body; a fat-ratio-only measurement is no weighing.
      Assert.Empty(WithingsFetcher.FetchWithingsResults(Services.WithingsUser, "wrong"));
      Assert.Equal(70.0 * Pounds, WithingsFetcher.FetchWithingsResults(Services.FatRatioUser, Services.FatRatioKey).Single().Weight, 6);
    }

    [Fact]
    public void WithingsListsTheAccountsUsersForTheRightPassword()
    {
      // The email is upper-cased here and still matches, so the account lookup ignores case. The
      // single user returned carries the numeric id and the key.
      var user = WithingsFetcher.FetchWithingsAccountUserList(Services.WithingsEmail.ToUpper(), Services.WithingsPassword).Single();
      Assert.Equal(new object[] { int.Parse(Services.WithingsUser), Services.WithingsKey }, new object[] { user.id, user.publickey });
      Assert.Empty(WithingsFetcher.FetchWithingsAccountUserList(Services.WithingsEmail, "wrong"));
    }

    [Fact]
    public void FitbitLinksAndFetchesTheYear()
    {
      var credentials = FitbitFetcher.GetRequestCredentials();
      Assert.Equal("https://api.fitbit.com/oauth/authorize?oauth_token=" + credentials["oauth_token"], credentials["OAuthRequestURL"]);
      var access = FitbitFetcher.GetAccessTokens(credentials["oauth_token"], credentials["oauth_token_secret"], Services.Verifier(credentials["OAuthRequestURL"]));
      // Each access entry is a name=value pair, and the part after '=' is kept.
      string token = access[0].Split('=')[1], secret = access[1].Split('=')[1];

      // Weight: every day from the first weighing on, the last weighing carried forward.
      var weight = FitbitFetcher.FetchWeight(token, secret).ToList();
      Assert.Equal((Services.Today - Services.Start).Days + 1, weight.Count);
      Assert.Equal(Services.Start, weight.First().Date);
      // Day 10 has no weighing, so it carries day 8's 79.0 kg.
      Assert.Equal(79.0 * Pounds, weight.Single(x => x.Date == Services.Start.AddDays(10)).Weight, 6);
      // Body measurements: the last weighing on or before the date, in kg.
      foreach (var day in new[] { Tuple.Create(10, 79.0), Tuple.Create(16, 78.4) })
      {
        var body = JObject.Parse(FitbitFetcher.GetBodyMeasurements(token, secret, Services.Start.AddDays(day.Item1).ToString("yyyy-MM-dd")));
        // Day 16 is itself a weighing day, 78.4 kg; this value stays in kg, unlike FetchWeight's.
        Assert.Equal(day.Item2, (double)body["body"]["weight"]);
      }
      // Food and exercise: the days with calories.
      var all = Tuple.Create(Services.Today.AddYears(-1), Services.Today);
      // The range runs from a year ago to today, so every entry counts, and the two eaten entries
      // on day 8 arrive as one day of 2400.
      Assert.Equal(Services.Days(Services.Eaten, all.Item1, all.Item2), FitbitFetcher.FetchFoodIntake(token, secret).Select(x => Tuple.Create(x.Date, x.CaloriesEaten)));
      Assert.Equal(Services.Days(Services.Burned, all.Item1, all.Item2), FitbitFetcher.FetchExercise(token, secret).Select(x => Tuple.Create(x.Date, x.CaloriesBurned)));
    }

    [Fact]
    public void FatSecretLinksAndFetchesMonths()
    {
      var request = FatSecretFetcher.NewUserRequestToken();
      Assert.Equal("https://www.fatsecret.com/oauth/authorize?oauth_token=" + request[1], request[0]);
      // The access response is a query string whose first two pairs hold the token and the secret.
      var access = FatSecretFetcher.NewUserAccessToken(request[1], request[2], Services.Verifier(request[0])).Split('&');
      string token = access[0].Split('=')[1], secret = access[1].Split('=')[1];

      var epoch = new DateTime(1970, 1, 1);
      foreach (var day in new[] { Services.Today, Services.Today.AddDays(-30) })
      {
        // These are the month bounds of the day; e.g. for 15 March, 1 March to 31 March, where the
        // last day is the next month's first day minus one.
        var first = new DateTime(day.Year, day.Month, 1);
        var last = first.AddMonths(1).AddDays(-1);
        // Another month is named by whole days since 1970-01-01, as text. The current month uses
        // the overloads that take no date.
        var date = day == Services.Today ? null : ((int)(day - epoch).TotalDays).ToString();
        var weights = date == null ? FatSecretFetcher.WeightGetMonth(token, secret, true) : FatSecretFetcher.WeightGetMonth(token, secret, date, true);
        // Only data dated within that month is expected, with weights in pounds.
        Assert.Equal(Services.Days(Services.Weights, first, last).Select(x => Tuple.Create(x.Item1, x.Item2 * Pounds)), weights.Select(x => Tuple.Create(x.Date, x.Weight)));
        var food = date == null ? FatSecretFetcher.FoodEntriesGetMonth(token, secret, true) : FatSecretFetcher.FoodEntriesGetMonth(token, secret, date, true);
        Assert.Equal(Services.Days(Services.Eaten, first, last), food.Select(x => Tuple.Create(x.Date, x.CaloriesEaten)));
        var exercise = date == null ? FatSecretFetcher.ExerciseEntriesGetMonth(token, secret, true) : FatSecretFetcher.ExerciseEntriesGetMonth(token, secret, date, true);
        Assert.Equal(Services.Days(Services.Burned, first, last), exercise.Select(x => Tuple.Create(x.Date, x.CaloriesBurned)));
      }
    }
  }
}
