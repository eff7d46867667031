/*
 * Builds OAuth 1.0 HMAC-SHA1 signatures. The caller passes in a timestamp and a nonce from the two
 * generator methods. GenerateSignature merges the URL's query with the protocol parameters,
 * encodes and sorts them into a base string, and signs that string with the consumer and token
 * secrets. It also returns the normalized URL and parameter string, which the caller joins with
 * the encoded signature to form the request it sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NetLib
{
  /// <summary>
  /// OAuth 1.0 request signing (RFC 5849) with HMAC-SHA1.
  /// </summary>
  public class OAuthBase
  {
    private const string Unreserved = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public string GenerateTimeStamp()
    {
      // The long cast truncates to whole seconds.
      return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
    }

    public string GenerateNonce()
    {
      // Thirty-two hex digits with no dashes, so the nonce never needs percent-encoding.
      return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Percent-encodes the UTF-8 bytes of a value, leaving only the unreserved characters.
    /// </summary>
    public static string UrlEncode(string value)
    {
      StringBuilder sb = new StringBuilder();
      foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
      {
        // The check runs byte by byte, and every byte of a multi-byte UTF-8 character is 0x80 or
        // above, so none of them match; for example, é becomes %C3%A9.
        if (Unreserved.IndexOf((char)b) >= 0)
        {
          sb.Append((char)b);
        }
        else
        {
          // Hex digits are uppercase, and a space becomes %20, never +.
          sb.AppendFormat("%{0:X2}", b);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Signs a request: the parameters are the query of the url plus the oauth_ protocol parameters.
    /// </summary>
    /// <returns>The Base64 HMAC-SHA1 signature</returns>
    public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod, string timeStamp, string nonce, out string normalizedUrl, out string normalizedRequestParameters)
    {
      var parameters = new List<KeyValuePair<string, string>>();
      // Values are unescaped here and encoded again below. UnescapeDataString leaves '+' as it is,
      // so a '+' in the query is signed as %2B rather than as a space.
      foreach (var pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var split = pair.Split(new[] { '=' }, 2);
        // A pair with no '=' gets an empty value. Splitting with a limit of two keeps any further
        // '=' inside the value.
        parameters.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(split[0]), split.Length > 1 ? Uri.UnescapeDataString(split[1]) : ""));
      }
      parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
      parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
      parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
      parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
      parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
      // With no token, as in the request-token step, oauth_token is left out of the signed
      // parameters.
      if (!string.IsNullOrEmpty(token))
      {
        parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
      }

      // Pairs are sorted by their encoded names, then by value, so a=2&a=1 signs as a=1&a=2.
      normalizedRequestParameters = string.Join("&", parameters
        .Select(x => new KeyValuePair<string, string>(UrlEncode(x.Key), UrlEncode(x.Value)))
        .OrderBy(x => x.Key, StringComparer.Ordinal).ThenBy(x => x.Value, StringComparer.Ordinal)
        .Select(x => x.Key + "=" + x.Value));

      normalizedUrl = string.Format("{0}://{1}", url.Scheme.ToLowerInvariant(), url.Host.ToLowerInvariant());
      if (!url.IsDefaultPort)
      {
        normalizedUrl += ":" + url.Port;
      }
      normalizedUrl += url.AbsolutePath;

      // The joined parameter string is encoded a second time as a whole, so its '=' and '&' become
      // %3D and %26.
      string baseString = string.Format("{0}&{1}&{2}", httpMethod.ToUpperInvariant(), UrlEncode(normalizedUrl), UrlEncode(normalizedRequestParameters));
      // The key is the encoded consumer secret and the encoded token secret joined by '&'. With no
      // token secret, the key simply ends in '&'.
      using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret))))
      {
        return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
      }
    }
  }
}
