using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using NetLib;
using Newtonsoft.Json.Linq;
using WebServices;

namespace Tests
{
  /// <summary>
  /// Starts the web services' stand-in once, on data dated around today, as this process's HTTP proxy.
  /// </summary>
  static class Services
  {
    public static readonly DateTime Today = DateTime.Today;
    // The Sunday three weeks before this week's: the data fills that week and the two after it.
    public static readonly DateTime Start = Today.AddDays(-(int)Today.DayOfWeek - 21);
    public static readonly string WithingsUser = "1001", WithingsKey = "key1001", WithingsEmail = "Jane@Example.com", WithingsPassword = "secret";
    // A second Withings user, whose scale measured the fat ratio alone on Start and weighed 70 kg the day after.
    public static readonly string FatRatioUser = "1002", FatRatioKey = "key1002";
    // Days after Start: weighings (kg), calories eaten and burned.
    public static readonly Tuple<int, double>[] Weights = { Tuple.Create(0, 80.0), Tuple.Create(3, 79.6), Tuple.Create(8, 79.0), Tuple.Create(16, 78.4), Tuple.Create(19, 78.2) };
    public static readonly Tuple<int, double>[] Eaten = { Tuple.Create(1, 2500.0), Tuple.Create(8, 1400.0), Tuple.Create(8, 1000.0), Tuple.Create(15, 2300.0) };
    public static readonly Tuple<int, double>[] Burned = { Tuple.Create(2, 400.0), Tuple.Create(9, 500.0), Tuple.Create(20, 300.0) };

    static Services()
    {
      Func<Tuple<int, double>[], string, JArray> entries = (list, name) =>
        new JArray(list.Select(x => new JObject(new JProperty("date", Start.AddDays(x.Item1).ToString("yyyy-MM-dd")), new JProperty(name, x.Item2))));
      var data = new JObject(new JProperty("accounts", new JArray(new JObject(
        new JProperty("withings", new JObject(new JProperty("userid", WithingsUser), new JProperty("publickey", WithingsKey), new JProperty("ispublic", 1),
          new JProperty("email", WithingsEmail), new JProperty("password", WithingsPassword))),
        new JProperty("weights", entries(Weights, "kg")), new JProperty("eaten", entries(Eaten, "calories")), new JProperty("burned", entries(Burned, "calories"))),
        new JObject(new JProperty("withings", new JObject(new JProperty("userid", FatRatioUser), new JProperty("publickey", FatRatioKey))),
          new JProperty("weights", new JArray(entries(new[] { Tuple.Create(0, 0.2) }, "fatratio")[0], entries(new[] { Tuple.Create(1, 70.0) }, "kg")[0]))))));
      var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, "services.json");
      File.WriteAllText(file, data.ToString());
      var standIn = new StandIn(file);
      WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", standIn.Port);
      // The services' https ends at the stand-in: its own certificate is trusted, as a user would install it.
      ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
        errors == SslPolicyErrors.None || certificate.GetCertHashString() == standIn.Certificate.GetCertHashString();
    }

    /// <summary>
    /// Opens an authorize page as the user would, and reads the verifier it shows.
    /// </summary>
    public static string Verifier(string authorizeUrl)
    {
      return Regex.Match(RESTProcessor.HttpGet(authorizeUrl), "id=\"verifier\">([^<]+)<").Groups[1].Value;
    }

    /// <summary>
    /// The data's days (summed per day) that fall in [from, to].
    /// </summary>
    public static Tuple<DateTime, double>[] Days(Tuple<int, double>[] list, DateTime from, DateTime to)
    {
      return list.GroupBy(x => Start.AddDays(x.Item1)).Where(x => x.Key >= from && x.Key <= to)
        .Select(x => Tuple.Create(x.Key, x.Sum(y => y.Item2))).ToArray();
    }
  }
}
