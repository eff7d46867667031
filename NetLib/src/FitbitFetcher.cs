/*
 * Talks to the Fitbit web API using OAuth 1.0 signed requests. It obtains a request token,
 * exchanges it with a user's verifier for access tokens, and then pulls a year of daily weight,
 * calories eaten and calories burned. Every call passes through a SignedRequest helper, which
 * signs with the consumer key pair from Constants and the shared OAuthBase instance, then hands
 * off to RESTProcessor. Replies are deserialized into the Fitbit_Logs classes and mapped to result
 * objects. The fetch methods need the access token and secret, so the token steps must be done
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Web;

namespace NetLib
{
  public static class FitbitFetcher
  {
    /// <summary>
    /// The request token comes from the first endpoint. The user approves it at the authorize page,
    /// and the approved token is then traded at the access token endpoint.
    /// </summary>
    public const string RequestTokenURL = "https://api.fitbit.com/oauth/request_token";
    public const string AccessTokenURL = "https://api.fitbit.com/oauth/access_token";
    public const string AuthorizeTokenURL = "https://api.fitbit.com/oauth/authorize";

    /// <summary>
    /// These paths are placed into the time-series URL. The reply's JSON key is the same path with
    /// slashes turned into dashes, which is what the JsonProperty names in Fitbit_Logs match.
    /// </summary>
    private const string WEIGHT = "body/weight";
    private const string FOOD = "foods/log/caloriesIn";
    private const string EXERCISE = "activities/log/calories";

    private static OAuthBase Auth = new OAuthBase();

    #region Request Access

    /// <summary>
    /// Does a post to obtain a request token at a temporary level
    /// </summary>
    /// <returns></returns>
    private static string SignedRequestPOST(string parameters, string URL, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      // Non-empty parameters must begin with "?" because they are appended directly to URL. The
      // normalized URL and parameters come back through the out arguments.
      var signature = Auth.GenerateSignature(new Uri(URL + parameters), Constants.FITBIT_CONSUMER_KEY, Constants.FITBIT_CONSUMER_KEY_SECRET, token, tokenSecret, "POST",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      System.Diagnostics.Debug.WriteLine(signature);
      System.Diagnostics.Debug.WriteLine(normalizedUrl);
      // The parameters and signature travel as the form body rather than in a header.
      return RESTProcessor.HttpPost(normalizedUrl, normalizedRequestParameters + "&oauth_signature=" + signature);
    }

    [Obsolete("Not Actually obsolete, but this should not yet be used")]
    private static string SignedRequestPOSTWithHeader(string parameters, string URL, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      var signature = Auth.GenerateSignature(new Uri(URL + parameters), Constants.FITBIT_CONSUMER_KEY, Constants.FITBIT_CONSUMER_KEY_SECRET, token, tokenSecret, "POST",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      // Splitting on '&' yields name=value items that RESTProcessor writes into an OAuth
      // Authorization header.
      var list = normalizedRequestParameters.Split('&').ToList();
      list.Add(string.Format("oauth_signature={0}", signature));
      return RESTProcessor.HttpPost(normalizedUrl, list, true);
    }

    private static string SignedRequestGET(string parameters, string URL, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      // Here the helper inserts the "?" itself, so GET callers pass parameters without it.
      var signature = Auth.GenerateSignature(new Uri(URL + "?" + parameters), Constants.FITBIT_CONSUMER_KEY, Constants.FITBIT_CONSUMER_KEY_SECRET, token, tokenSecret, "GET",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      System.Diagnostics.Debug.WriteLine(signature);
      System.Diagnostics.Debug.WriteLine(normalizedUrl);
      return RESTProcessor.HttpGet(normalizedUrl + "?" + normalizedRequestParameters + "&oauth_signature=" + signature);
    }
    private static string SignedRequestGETWithHeader(string parameters, string URL, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      var signature = Auth.GenerateSignature(new Uri(URL + "?" + parameters), Constants.FITBIT_CONSUMER_KEY, Constants.FITBIT_CONSUMER_KEY_SECRET, token, tokenSecret, "GET",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      System.Diagnostics.Debug.WriteLine("####");
      System.Diagnostics.Debug.WriteLine(signature);
      System.Diagnostics.Debug.WriteLine("####");
      System.Diagnostics.Debug.WriteLine(normalizedUrl);

      // GetBodyMeasurements and GetTimeSeries use this header path.
      var list = normalizedRequestParameters.Split('&').ToList();
      list.Add(string.Format("oauth_signature={0}", signature));
      return RESTProcessor.HttpGet(normalizedUrl, list);
    }

    #endregion

    /// <summary>
    /// Gets the request token for a non-user level request
    /// </summary>
    /// <returns></returns>
    private static string GetRequestToken()
    {
      return SignedRequestPOST("", RequestTokenURL);
    }

    public static Dictionary<string, string> GetRequestCredentials()
    {
      Dictionary<string, string> retVal = new Dictionary<string,string>();
      // The reply must hold at least three name=value pairs, or indexing throws
      // IndexOutOfRangeException. A repeated name makes Dictionary.Add throw ArgumentException.
      var array = GetRequestToken().Split('&');
      var retrievedValues = array.Select(x => x.Split('=')).ToArray();

      retVal.Add(retrievedValues[0][0], retrievedValues[0][1]);
      retVal.Add(retrievedValues[1][0], retrievedValues[1][1]);
      retVal.Add(retrievedValues[2][0], retrievedValues[2][1]);
      // The first pair's value becomes the token in the authorization link. For example, a reply
      // a=1&b=2&c=3 gives keys a, b and c, plus an OAuthRequestURL ending in ?oauth_token=1.
      retVal.Add("OAuthRequestURL", string.Format("{0}?oauth_token={1}", AuthorizeTokenURL, retrievedValues[0][1]));
      return retVal;
    }

    #region Get Access Token (user level)
    /// <summary>
    /// Computes the access tokens for a user.
    /// </summary>
    /// <param name="request_token"></param>
    /// <param name="request_token_secret"></param>
    /// <param name="oauth_verifier"></param>
    /// <returns>Zero index is 'oauth_token', [1] is 'oauth_token_secret'</returns>
    public static string[] GetAccessTokens(string request_token, string request_token_secret, string oauth_verifier)
    {
      // This call is signed with the request token pair. Each returned element is a whole
      // name=value pair, in the order the server sent them.
      var result = SignedRequestPOST(string.Format("?oauth_verifier={0}", oauth_verifier), AccessTokenURL, request_token, request_token_secret);
      return result.Split('&');
    }

    #endregion

    /// <summary>
    /// Will eventually get body measurements in time series format, but right now it doesn't.
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static string GetBodyMeasurements(string accessToken, string accessTokenSecret, string date, bool useJSON = true)
    {
      string apiVersion = "1";
      string USER_ID = "-";

      // With useJSON false, the path ends in .xml instead of .json.
      var url = string.Format("https://api.fitbit.com/{0}/user/{1}/body/date/{2}.{3}", apiVersion, USER_ID, date, useJSON ? "json" : "xml");

      /* JSON REQUEST */
      string parameters = "";
      return SignedRequestGETWithHeader(parameters, url, accessToken, accessTokenSecret);
    }

    public static string GetTimeSeries(string accessToken, string accessTokenSecret, string resourcePath, bool useJSON = true)
    {
      string apiVersion = "1";
      string USER_ID = "-";

      // The range is always one year ending today. For WEIGHT, the path ends in
      // body/weight/date/today/1y.json.
      var url = string.Format("https://api.fitbit.com/{0}/user/{1}/{2}/date/{3}/1y.{4}", apiVersion, USER_ID, resourcePath, "today", useJSON ? "json" : "xml");

      return SignedRequestGETWithHeader("", url, accessToken, accessTokenSecret);
    }

    #region weight

    public static IEnumerable<FitbitWeightResults> FetchWeight(string accessToken, string accessTokenSecret, bool useJSON = true)
    {
      string results = null;
      int errorCount = 5;

      // The loop makes up to five attempts and stops at the first non-empty reply. A failed GET
      // returns null, which triggers another try.
      do
      {
        results = GetTimeSeries(accessToken, accessTokenSecret, WEIGHT);
        errorCount--;
      }
      while (string.IsNullOrEmpty(results) && errorCount > 0);

      var data = JsonConvert.DeserializeObject<FitbitWeightTimeSeriesResults>(results);
      // Weights arrive in kilograms and are converted to pounds by FitbitWeightResults, lazily,
      // when the caller enumerates.
      return data.BodyWeight.Select(x => new FitbitWeightResults(x.dateTime, x.value));
    }

    #endregion

    #region Food Intake

    public static IEnumerable<FitbitFoodIntakeResults> FetchFoodIntake(string accessToken, string accessTokenSecret, bool useJSON = true)
    {
      var results = GetTimeSeries(accessToken, accessTokenSecret, FOOD);
      var data = JsonConvert.DeserializeObject<FitbitFoodIntakeTimeSeriesResults>(results);
      // There is no retry here. Days with a zero value are dropped, and the query runs lazily on
      // enumeration.
      return from x in data.FoodIntake
             where x.value != 0
             select new FitbitFoodIntakeResults(x.dateTime, x.value);
    }
    #endregion

    public static IEnumerable<FitbitExerciseResults> FetchExercise(string accessToken, string accessTokenSecret, bool useJSON = true)
    {
      var results = GetTimeSeries(accessToken, accessTokenSecret, EXERCISE);

      var data = JsonConvert.DeserializeObject<FitbitExerciseTimeSeriesResults>(results);
      // This applies the same zero filter as food intake.
      return from x in data.Exercise
             where x.value != 0
             select new FitbitExerciseResults(x.dateTime, x.value);
    }
  }
}
