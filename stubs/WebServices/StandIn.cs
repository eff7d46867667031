// Stand-in for the Withings, Fitbit and FatSecret web services, which can't be reached here.
// It is an HTTP proxy on 127.0.0.1: https requests arrive through a CONNECT tunnel whose TLS ends
// here, with a self-signed certificate for the services' hosts that it makes at start. It answers
// the URLs that NetLib calls from a JSON data file of accounts:
//   {"accounts":[{"withings":{"userid":"1001","publickey":"k","ispublic":1,"email":"a@b.c","password":"pw"},
//                 "weights":[{"date":"2026-12-01","kg":80.5,"fatratio":0.2,"fatmass":16.1}],
//                 "eaten":[{"date":"2026-12-01","calories":2100}],"burned":[{"date":"2026-12-01","calories":450}]}]}
// The services' sign-in pages are not rebuilt: the OAuth authorize page signs in the first account
// and shows the verifier. Signatures are not checked.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace WebServices
{
  public class StandIn
  {
    private class Grant
    {
      public string Service, Secret, Verifier;
      public bool Access;
    }

    private readonly JArray Accounts;
    private readonly TcpListener Listener;
    private readonly Dictionary<string, Grant> Tokens = new Dictionary<string, Grant>();
    private readonly HashSet<string> Onces = new HashSet<string>();

    public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

    /// <summary>
    /// The certificate that the stand-in shows for the services' hosts.
    /// </summary>
    public readonly X509Certificate2 Certificate = MakeCertificate("wbsapi.withings.net", "api.fitbit.com", "www.fatsecret.com", "platform.fatsecret.com");

    /// <summary>
    /// Starts serving the data file on 127.0.0.1 at the port (0: any free port).
    /// </summary>
    public StandIn(string dataFile, int port = 0)
    {
      Accounts = (JArray)JObject.Parse(File.ReadAllText(dataFile))["accounts"];
      Listener = new TcpListener(IPAddress.Loopback, port);
      Listener.Start();
      new Thread(() => { while (true) { var client = Listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(x => Handle(client)); } }) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.WriteLine("Usage: WebServices.exe data.json [port]");
        return;
      }
      var standIn = new StandIn(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
      File.WriteAllBytes("standin.cer", standIn.Certificate.Export(X509ContentType.Cert));
      Console.WriteLine("Proxy for the web services: http://127.0.0.1:{0}/, certificate in standin.cer (Ctrl+C stops it)", standIn.Port);
      Thread.Sleep(Timeout.Infinite);
    }

    private void Handle(TcpClient client)
    {
      using (client)
      {
        Stream stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var target = reader.ReadLine().Split(' ')[1];
        if (!target.StartsWith("http:"))
        {
          // CONNECT host:443: answer it, then read the request inside the tunnel's TLS.
          while (!string.IsNullOrEmpty(reader.ReadLine())) { }
          stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"), 0, 39);
          var tls = new SslStream(stream);
          tls.AuthenticateAsServer(Certificate);
          stream = tls;
          reader = new StreamReader(stream, Encoding.ASCII);
          target = "https://" + target.Split(':')[0] + reader.ReadLine().Split(' ')[1];
        }
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
        {
          headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
        }
        string value;
        if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
        {
          stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
        }
        var body = new char[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
        for (int read = 0; read < body.Length; )
        {
          read += reader.Read(body, read, body.Length - read);
        }

        var url = new Uri(target);
        var parameters = HttpUtility.ParseQueryString(url.Query);
        parameters.Add(HttpUtility.ParseQueryString(new string(body)));
        headers.TryGetValue("Authorization", out value);
        int status = 200;
        string answer;
        try
        {
          lock (Tokens)
          {
            answer = Answer(url, parameters, value, ref status);
          }
        }
        catch (Exception e)
        {
          status = 500;
          answer = "{\"errors\":[{\"message\":\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"}]}";
        }
        var bytes = Encoding.UTF8.GetBytes(answer);
        var head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n",
          status, status == 200 ? "OK" : "Error", answer.StartsWith("<") ? "text/html" : "application/json", bytes.Length);
        stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
        stream.Write(bytes, 0, bytes.Length);
      }
    }

    /// <summary>
    /// A self-signed certificate, with its private key, for the host names.
    /// </summary>
    private static X509Certificate2 MakeCertificate(params string[] hosts)
    {
      var random = new SecureRandom();
      var keys = new RsaKeyPairGenerator();
      keys.Init(new KeyGenerationParameters(random, 2048));
      var pair = keys.GenerateKeyPair();
      var name = new X509Name("CN=Web services stand-in");
      var builder = new X509V3CertificateGenerator();
      builder.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
      builder.SetIssuerDN(name);
      builder.SetSubjectDN(name);
      builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
      builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
      builder.SetPublicKey(pair.Public);
      builder.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(hosts.Select(x => new GeneralName(GeneralName.DnsName, x)).ToArray()));
      var certificate = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));
      var store = new Pkcs12StoreBuilder().Build();
      store.SetKeyEntry("standin", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
      using (var pfx = new MemoryStream())
      {
        store.Save(pfx, new char[0], random);
        return new X509Certificate2(pfx.ToArray(), "", X509KeyStorageFlags.Exportable);
      }
    }

    private string Answer(Uri url, NameValueCollection p, string authorization, ref int status)
    {
      string service = url.Host.Contains("fitbit") ? "fitbit" : "fatsecret";
      string path = url.AbsolutePath;
      if (url.Host == "wbsapi.withings.net")
      {
        return Withings(path, p);
      }
      if ((url.Host == "api.fitbit.com" || url.Host == "www.fatsecret.com") && path.StartsWith("/oauth/"))
      {
        return OAuth(service, path, p, ref status);
      }

      // Data calls carry an access token: Fitbit's in the Authorization header, FatSecret's in the query.
      var token = service == "fitbit" ? Regex.Match(authorization ?? "", "oauth_token=\"([^\"]*)\"").Groups[1].Value : p["oauth_token"];
      Grant grant;
      if (!Tokens.TryGetValue(Uri.UnescapeDataString(token ?? ""), out grant) || !grant.Access || grant.Service != service)
      {
        status = 401;
        return "{\"errors\":[{\"message\":\"Invalid token\"}]}";
      }
      // Every valid access token reads the first account in the data file, whereas a real service
      // returns the data of the account that authorized the token.
      var account = Accounts[0];
      if (url.Host == "platform.fatsecret.com" && path == "/rest/server.api")
      {
        return FatSecretMonth(account, p["method"], p["date"]);
      }
      var series = Regex.Match(path, "^/1/user/-/(body/weight|foods/log/caloriesIn|activities/log/calories)/date/today/1y.json$");
      if (url.Host == "api.fitbit.com" && series.Success)
      {
        return FitbitTimeSeries(account, series.Groups[1].Value);
      }
      var body = Regex.Match(path, @"^/1/user/-/body/date/(\d{4}-\d\d-\d\d).json$");
      if (url.Host == "api.fitbit.com" && body.Success)
      {
        var day = DateTime.ParseExact(body.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var weight = Entries(account, "weights").LastOrDefault(x => x.Key.Date <= day);
        return new JObject(new JProperty("body", new JObject(new JProperty("weight", weight.Value == null ? 0 : (double)weight.Value["kg"])))).ToString();
      }
      status = 404;
      return "{\"errors\":[{\"message\":\"Unknown method\"}]}";
    }

    /// <summary>
    /// The account's entries of one kind ("weights", "eaten", "burned"), by local date, oldest first.
    /// </summary>
    private static List<KeyValuePair<DateTime, JToken>> Entries(JToken account, string kind)
    {
      return (account[kind] ?? new JArray())
        .Select(x => new KeyValuePair<DateTime, JToken>(DateTime.Parse((string)x["date"], CultureInfo.InvariantCulture), x))
        .OrderBy(x => x.Key).ToList();
    }

    private static string Number(double value)
    {
      return value.ToString(CultureInfo.InvariantCulture);
    }

    private string Withings(string path, NameValueCollection p)
    {
      if (path == "/once")
      {
        var once = Guid.NewGuid().ToString("N");
        Onces.Add(once);
        return new JObject(new JProperty("status", 0), new JProperty("body", new JObject(new JProperty("once", once)))).ToString();
      }
      JToken account;
      if (path == "/account" && p["action"] == "getuserslist")
      {
        account = Accounts.FirstOrDefault(x => x["withings"] != null && Onces.Any(once =>
          string.Equals((string)x["withings"]["email"], p["email"], StringComparison.OrdinalIgnoreCase) &&
          Md5(((string)x["withings"]["email"]).ToLower() + ":" + Md5((string)x["withings"]["password"]) + ":" + once) == p["hash"]));
        return account == null ? "{\"status\":264}" : WithingsUsers(account);
      }

      account = Accounts.FirstOrDefault(x => x["withings"] != null && (string)x["withings"]["userid"] == p["userid"]);
      if (account == null)
      {
        return "{\"status\":247}";
      }
      if ((string)account["withings"]["publickey"] != p["publickey"])
      {
        return "{\"status\":250}";
      }
      if (path == "/user" && p["action"] == "getbyuserid")
      {
        return WithingsUsers(account);
      }
      if (path == "/measure" && p["action"] == "getmeas")
      {
        var groups = new JArray();
        foreach (var weighing in Entries(account, "weights"))
        {
          var measures = new JArray();
          foreach (var type in new[] { new { Key = "kg", Type = 1 }, new { Key = "fatratio", Type = 6 }, new { Key = "fatmass", Type = 8 } })
          {
            if (weighing.Value[type.Key] != null)
            {
              // A value with an exponent of ten: 80.5 is 80500 * 10^-3.
              measures.Add(new JObject(new JProperty("value", (int)Math.Round((double)weighing.Value[type.Key] * 1000)), new JProperty("type", type.Type), new JProperty("unit", -3)));
            }
          }
          groups.Add(new JObject(new JProperty("grpid", groups.Count + 1), new JProperty("attrib", 0), new JProperty("category", 1),
            new JProperty("date", (long)(weighing.Key.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds), new JProperty("measures", measures)));
        }
        return new JObject(new JProperty("status", 0), new JProperty("body", new JObject(new JProperty("measuregrps", groups)))).ToString();
      }
      return "{\"status\":2555}";
    }

    private static string WithingsUsers(JToken account)
    {
      var user = (JObject)account["withings"].DeepClone();
      user["id"] = int.Parse((string)user["userid"]);
      user.Remove("password");
      return new JObject(new JProperty("status", 0), new JProperty("body", new JObject(new JProperty("users", new JArray(user))))).ToString();
    }

    private static string Md5(string text)
    {
      using (var md5 = MD5.Create())
      {
        return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
      }
    }

    private string OAuth(string service, string path, NameValueCollection p, ref int status)
    {
      Grant grant;
      bool known = Tokens.TryGetValue(p["oauth_token"] ?? "", out grant) && grant.Service == service && !grant.Access;
      if (path == "/oauth/request_token")
      {
        // A request token is issued without checking the consumer key, whereas a real provider
        // rejects a consumer it does not know.
        return Issue(service, false) + "&oauth_callback_confirmed=true";
      }
      if (path == "/oauth/authorize" && known)
      {
        grant.Verifier = Guid.NewGuid().ToString("N").Substring(0, 8);
        return string.Format("<html><body><p>Signed in. Your verification code: <b id=\"verifier\">{0}</b></p></body></html>", grant.Verifier);
      }
      if (path == "/oauth/access_token" && known && grant.Verifier != null && grant.Verifier == p["oauth_verifier"])
      {
        Tokens.Remove(p["oauth_token"]);
        return Issue(service, true);
      }
      status = 401;
      return "<html><body>Invalid or expired token</body></html>";
    }

    private string Issue(string service, bool access)
    {
      var token = Guid.NewGuid().ToString("N");
      Tokens[token] = new Grant { Service = service, Secret = Guid.NewGuid().ToString("N"), Access = access };
      return string.Format("oauth_token={0}&oauth_token_secret={1}", token, Tokens[token].Secret);
    }

    /// <summary>
    /// One row a day for the year ending today: calories (0 on days without entries), or the last
    /// weighing carried forward (days before the first weighing left out).
    /// </summary>
    private static string FitbitTimeSeries(JToken account, string resource)
    {
      var rows = new JArray();
      var entries = Entries(account, resource == "body/weight" ? "weights" : resource == "foods/log/caloriesIn" ? "eaten" : "burned");
      for (var day = DateTime.Today.AddYears(-1).AddDays(1); day <= DateTime.Today; day = day.AddDays(1))
      {
        double value;
        if (resource == "body/weight")
        {
          var weighing = entries.LastOrDefault(x => x.Key.Date <= day);
          if (weighing.Value == null)
          {
            continue;
          }
          value = (double)weighing.Value["kg"];
        }
        else
        {
          value = entries.Where(x => x.Key.Date == day).Sum(x => (double)x.Value["calories"]);
        }
        rows.Add(new JObject(new JProperty("dateTime", day.ToString("yyyy-MM-dd")), new JProperty("value", Number(value))));
      }
      return new JObject(new JProperty(resource.Replace('/', '-'), rows)).ToString();
    }

    /// <summary>
    /// The days with entries of the month of date (days since 1970-01-01; today when null).
    /// </summary>
    private static string FatSecretMonth(JToken account, string method, string date)
    {
      var kind = new Dictionary<string, string> { { "weights.get_month", "weights" }, { "food_entries.get_month", "eaten" }, { "exercise_entries.get_month", "burned" } }[method];
      var epoch = new DateTime(1970, 1, 1);
      var given = date == null ? DateTime.Today : epoch.AddDays(int.Parse(date));
      var first = new DateTime(given.Year, given.Month, 1);
      var month = new JObject(new JProperty("from_date_int", Number((first - epoch).Days)), new JProperty("to_date_int", Number((first.AddMonths(1).AddDays(-1) - epoch).Days)));
      var days = new JArray();
      var all = Entries(account, kind);
      for (var day = first; day.Month == first.Month; day = day.AddDays(1))
      {
        var entries = all.Where(x => x.Key.Date == day).Select(x => x.Value).ToList();
        if (entries.Count > 0)
        {
          days.Add(new JObject(new JProperty("date_int", Number((day - epoch).Days)), kind == "weights"
            ? new JProperty("weight_kg", Number((double)entries.Last()["kg"]))
            : new JProperty("calories", Number(entries.Sum(x => (double)x["calories"])))));
        }
      }
      month.Add("day", days);
      return new JObject(new JProperty("month", month)).ToString();
    }
  }
}
