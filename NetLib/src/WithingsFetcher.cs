using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Web;
using System.Text;
using System.Linq;

namespace NetLib
{
  /// <summary>
  /// Collection of methods to support retrieving information from a user's Withings profile.
  /// </summary>
  public static class WithingsFetcher
  {
    private static OAuthBase Auth = new OAuthBase();

    public static string SignedRequest(string URL, string parameters, string token = "", string tokenSecret = "")
    {
      string normalizedUrl;
      string normalizedRequestParameters;
      var signature = Auth.GenerateSignature(new Uri(URL + parameters), Constants.WITHINGS_CONSUMER_KEY, Constants.WITHINGS_CONSUMER_KEY_SECRET, token, tokenSecret, "GET",
                                   Auth.GenerateTimeStamp(), Auth.GenerateNonce(),
                                   out normalizedUrl, out normalizedRequestParameters);

      System.Diagnostics.Debug.WriteLine(signature);
      System.Diagnostics.Debug.WriteLine(normalizedUrl);

      return RESTProcessor.HttpGet(normalizedUrl + "?" + normalizedRequestParameters + "&oauth_signature=" + signature);
    }

    /// <summary>
    /// Test to see if a Withings user exists and/or profile is set to public.
    /// </summary>
    /// <param name="userid"></param>
    /// <param name="publickey"></param>
    /// <returns>
    /// Returns NULL if an unexpected error occurs
    /// Returns FALSE if the profile is not set to public,
    /// Returns TRUE if the profile is set to public
    /// </returns>
    public static bool? ConfirmWithingsUserExists(string userid, string publickey)
    {
      var resp = RESTProcessor.HttpPost(
        "https://wbsapi.withings.net/user?",
        new string[] { "action", "userid", "publickey" },
        new string[] { "getbyuserid", userid, publickey, });
      var data = JsonConvert.DeserializeObject<WithingsAccountUserListResult>(resp);
      if (data.Status == 0)
      {
        if (data.body.users[0].ispublic == 1 || data.body.users[0].ispublic == 5)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      else if (data.Status == 247)
      {
        return null;
      }
      else if (data.Status == 250)
      {
        return false;
      }

      return null;
    }

    /// <summary>
    /// Get results from the Withings profile
    /// </summary>
    /// <param name="userid"></param>
    /// <param name="publickey"></param>
    /// <returns></returns>
    public static List<WithingsResult> FetchWithingsResults(string userid, string publickey)
    {
      List<WithingsResult> data = new List<WithingsResult>();
      var resp = RESTProcessor.HttpPost(
        "https://wbsapi.withings.net/measure?",
        new string[] { "action", "userid", "publickey", "devtype" },
        new string[] { "getmeas", userid, publickey, "1", });
      var results = JsonConvert.DeserializeObject<WithingsMeasurmentResult>(resp);
      if (results.Status != 0)
        return data;

      //only for attrib 0 or 2 (2 means those measurements has been modified by the user, and attrib 0 is a valid measurement)
      foreach (var grp in results.body.measuregrps.Where(y => y.attrib == 0 || y.attrib == 2))
      {
        var weight = grp.measures.SingleOrDefault(x => x.type == 1);
        if (weight == null) // a group without a weight, e.g. fat ratio only, is no weighing
          continue;
        var fatRatio = grp.measures.SingleOrDefault(z => z.type == 6);
        var fatMassWeight = grp.measures.SingleOrDefault(w => w.type == 8);

        data.Add(new WithingsResult(grp.GimmeADateTime(), weight.GimmeAWeightInPounds(), fatRatio == null ? (double?)null : fatRatio.GimmeAFatRatio(), fatMassWeight == null ? (double?)null : fatMassWeight.GimmeAFatMassWeight()));
      }

      return data;
    }

    /// <summary>
    /// This no longer works.  Withings has changed their API, and the usage of username/password no longer works.
    /// </summary>
    /// <param name="email"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    [Obsolete("This apparently no longer works, due to API Changes.")]
    public static List<WithingsAccountUsers> FetchWithingsAccountUserList(string email, string password)
    {
      List<WithingsAccountUsers> returnData = new List<WithingsAccountUsers>();
      var hashedPassword = BuildUserHash(email, password);
      var postData = string.Format("action=getuserslist&email={0}&hash={1}", HttpUtility.UrlEncode(email), hashedPassword);
      var resp = RESTProcessor.HttpPost("https://wbsapi.withings.net/account?", postData);
      var data = JsonConvert.DeserializeObject<WithingsAccountUserListResult>(resp);

      if (data.Status != 0)
        return returnData;

      foreach (var user in data.body.users)
      {
        returnData.Add(new WithingsAccountUsers()
        {
          Name = user.firstname + ' ' + user.lastname,
          shortname = user.shortname,
          id = user.id,
          publickey = user.publickey,
          ispublic = user.ispublic
        });
      }

      return returnData;
    }

    #region Hash Methods

    /// <summary>
    /// Withings uses a known hash method for passwords.
    /// </summary>
    /// <param name="email"></param>
    /// <param name="password">Unhashed password</param>
    /// <returns></returns>
    public static string BuildUserHash(string email, string password)
    {
      var resp = RESTProcessor.HttpGet("https://wbsapi.withings.net/once?action=get");
      var data = JsonConvert.DeserializeObject<WithingsOnceResult>(resp);

      StringBuilder sb = new StringBuilder();
      sb.Append(email.ToLower());
      sb.Append(':');
      sb.Append(MD5Hasher(password));
      sb.Append(':');
      sb.Append(data.body.once);

      return MD5Hasher(sb.ToString());
    }

    /// <summary>
    /// Generates MD5 Hash for a unhashed string
    /// </summary>
    /// <param name="toHash">UnHashed String</param>
    /// <returns>MD5 Hash</returns>
    public static string MD5Hasher(string toHash)
    {
      string hash = "";
      try
      {
        MD5 md5 = MD5.Create();
        md5.ComputeHash(System.Text.Encoding.Default.GetBytes(toHash));

        hash = BytesToHexString(md5.Hash);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Error in HashCode: " + ex.Message);
      }

      return hash;
    }

    /// <summary>
    /// Convert the bytes to hex
    /// </summary>
    /// <param name="bytes">Byte array representing MD5 hashed bytes</param>
    /// <returns>Hex string representation of MD5</returns>
    public static string BytesToHexString(byte[] bytes)
    {
      StringBuilder sb = new StringBuilder();

      foreach (var b in bytes)
      {
        sb.Append(b.ToString("x2").ToLower());
      }

      return sb.ToString();
    }

    #endregion
  }
}
