using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace NetLib
{
  /// <summary>
  /// Collection of methods to link a FatSecret account and read its weights, food and exercise.
  /// </summary>
  public static class FatSecretFetcher
  {
    public const string RequestTokenURL = "https://www.fatsecret.com/oauth/request_token";
    public const string AccessTokenURL = "https://www.fatsecret.com/oauth/access_token";
    public const string AuthorizeTokenURL = "https://www.fatsecret.com/oauth/authorize";
    public const string RestURL = "https://platform.fatsecret.com/rest/server.api";

    private static OAuthBase Auth = new OAuthBase();

    /// <summary>
    /// Signed GET; the OAuth parameters and the signature travel in the query. Returns null if the request fails.
    /// </summary>
    private static string SignedRequestGET(string URL, string parameters, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      var signature = Auth.GenerateSignature(new Uri(URL + "?" + parameters), Constants.FATSECRET_CONSUMER_KEY, Constants.FATSECRET_CONSUMER_KEY_SECRET, token, tokenSecret, "GET",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      return RESTProcessor.HttpGet(normalizedUrl + "?" + normalizedRequestParameters + "&oauth_signature=" + OAuthBase.UrlEncode(signature));
    }

    /// <summary>
    /// Gets a request token for linking a new user.
    /// </summary>
    /// <returns>[0] the URL where the user authorizes it, [1] the token, [2] the token secret</returns>
    public static string[] NewUserRequestToken()
    {
      var values = HttpUtility.ParseQueryString(SignedRequestGET(RequestTokenURL, "oauth_callback=oob"));
      return new string[] { string.Format("{0}?oauth_token={1}", AuthorizeTokenURL, values["oauth_token"]), values["oauth_token"], values["oauth_token_secret"] };
    }

    /// <returns>The response, "oauth_token=...&amp;oauth_token_secret=..."</returns>
    public static string NewUserAccessToken(string requestToken, string requestTokenSecret, string verifier)
    {
      return SignedRequestGET(AccessTokenURL, "oauth_verifier=" + OAuthBase.UrlEncode(verifier), requestToken, requestTokenSecret);
    }

    /// <summary>
    /// Calls a *.get_month method for the month of date (days since 1970-01-01), or of today when date is null.
    /// </summary>
    /// <returns>The days of that month that have entries</returns>
    private static IEnumerable<JToken> GetMonth(string method, string token, string tokenSecret, string date)
    {
      var parameters = string.Format("method={0}&format=json", method) + (date == null ? "" : "&date=" + date);
      var days = JObject.Parse(SignedRequestGET(RestURL, parameters, token, tokenSecret))["month"]?["day"];
      if (days == null)
      {
        return new JToken[0];
      }
      // A month with a single day has it as an object rather than an array.
      return days is JArray ? days.ToArray() : new JToken[] { days };
    }

    private static DateTime DateFromInt(JToken day)
    {
      return new DateTime(1970, 1, 1).AddDays((int)day["date_int"]);
    }

    public static List<FatSecretWeightResults> WeightGetMonth(string token, string tokenSecret, bool useJSON)
    {
      return WeightGetMonth(token, tokenSecret, null, useJSON);
    }

    public static List<FatSecretWeightResults> WeightGetMonth(string token, string tokenSecret, string date, bool useJSON)
    {
      return GetMonth("weights.get_month", token, tokenSecret, date).Select(x => new FatSecretWeightResults(DateFromInt(x), (double)x["weight_kg"])).ToList();
    }

    public static List<FatSecretFoodEntriesResults> FoodEntriesGetMonth(string token, string tokenSecret, bool useJSON)
    {
      return FoodEntriesGetMonth(token, tokenSecret, null, useJSON);
    }

    public static List<FatSecretFoodEntriesResults> FoodEntriesGetMonth(string token, string tokenSecret, string date, bool useJSON)
    {
      return GetMonth("food_entries.get_month", token, tokenSecret, date).Select(x => new FatSecretFoodEntriesResults(DateFromInt(x), (double)x["calories"])).ToList();
    }

    public static List<FatSecretExerciseEntriesResults> ExerciseEntriesGetMonth(string token, string tokenSecret, bool useJSON)
    {
      return ExerciseEntriesGetMonth(token, tokenSecret, null, useJSON);
    }

    public static List<FatSecretExerciseEntriesResults> ExerciseEntriesGetMonth(string token, string tokenSecret, string date, bool useJSON)
    {
      return GetMonth("exercise_entries.get_month", token, tokenSecret, date).Select(x => new FatSecretExerciseEntriesResults(DateFromInt(x), (double)x["calories"])).ToList();
    }
  }
}
