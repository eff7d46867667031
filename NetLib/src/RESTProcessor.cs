/*
 * Wraps HttpWebRequest for the form POST and GET calls the fetchers make. The POST overloads let a
 * WebException from a failed response reach the caller, and two of them log it first. The GET
 * overloads instead swallow WebException and return null, which is why FitbitFetcher.FetchWeight
 * retries on null. The header overloads turn a list of name=value strings into an OAuth
 * Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Web;

namespace NetLib
{
  /// <summary>
  /// Generic collection of RESTful methods.
  /// </summary>
  public static class RESTProcessor
  {

    public static string HttpPost(string url, string[] paramNames, string[] paramValues, string extras = null)
    {
        HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
        req.Method = "POST";
        req.ContentType = "application/x-www-form-urlencoded";
        StringBuilder sb = new StringBuilder();
        // Each name is written raw and each value URL-encoded, with '&' after every pair, so
        // paramValues must be at least as long as paramNames. When extras is given, the trailing
        // '&' joins it on, giving a=1&b=2&extras.
        for (int i = 0; i < paramNames.Length; i++)
        {
            sb.Append(paramNames[i]);
            sb.Append("=");
            sb.Append(HttpUtility.UrlEncode(paramValues[i]));
            sb.Append("&");
        }
        if (extras != null)
        {
            sb.Append(extras);
        }
        byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
        // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII values
        // still match the body written below.
        req.ContentLength = bytes.Length;
        using (Stream st = req.GetRequestStream())
        {
            st.Write(bytes, 0, bytes.Length);
        }
        // GetResponse throws WebException for an error status, and this overload lets it propagate
        // without logging.
        using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
        {
            StreamReader sr = new StreamReader(resp.GetResponseStream());
            return sr.ReadToEnd();
        }
    }

    public static string HttpPost(string url, string prebuiltParams)
    {
      HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
      req.Method = "POST";
      req.ContentType = "application/x-www-form-urlencoded";
      // prebuiltParams is sent as is, so the caller must encode it.
      byte[] bytes = Encoding.UTF8.GetBytes(prebuiltParams);
      req.ContentLength = bytes.Length;
      using (Stream st = req.GetRequestStream())
      {
        st.Write(bytes, 0, bytes.Length);
      }

      try
      {

        using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
        {
          StreamReader sr = new StreamReader(resp.GetResponseStream());
          return sr.ReadToEnd();
        }
      }
      catch (Exception e)
      {
        System.Diagnostics.Debug.WriteLine(e.Message);
        // Only the message is logged before the exception is passed on.
        throw e;
      }
    }

    /// <summary>
    /// Fitbit
    /// </summary>
    /// <param name="url"></param>
    /// <param name="header"></param>
    /// <returns></returns>
    public static string HttpPost(string url, List<string> header, bool useHeaderAuth)
    {
      HttpWebRequest req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
      req.Method = "POST";
      req.ContentType = "application/x-www-form-urlencoded";      

      // Builds OAuth name="value" entries, escaping each value with Uri.EscapeDataString and
      // separating entries with commas. Items are split on '=', so each must be a name=value
      // string.
      StringBuilder sb = new StringBuilder("OAuth ");
      foreach (var item in header)
      {
        var split = item.Split('=');
        sb.Append(split[0]);
        sb.Append("=\"");
        sb.Append(Uri.EscapeDataString(split[1]));
        if (item != header.Last())
        {
          sb.Append("\",");
        }
        else
        {
          sb.Append("\"");
        }
      }

      req.Headers.Add("Authorization", sb.ToString());
      // The body is empty, so ContentLength is zero and the parameters travel only in the header.
      byte[] bytes = Encoding.UTF8.GetBytes(string.Empty);
      req.ContentLength = bytes.Length;
      using (Stream st = req.GetRequestStream())
      {
        st.Write(bytes, 0, bytes.Length);
      }

      try
      {

        using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
        {
          StreamReader sr = new StreamReader(resp.GetResponseStream());
          return sr.ReadToEnd();
        }
      }
      catch (Exception e)
      {
        System.Diagnostics.Debug.WriteLine(e.Message);
        throw e;
      }
    }

    /// <summary>
    /// Performs a GET request; returns null if the request fails.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string HttpGet(string url)
    {
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
      HttpWebResponse resp = null;
      string result = null;
      try
      {
        resp = (HttpWebResponse)req.GetResponse();
        StreamReader sr = new StreamReader(resp.GetResponseStream());
        result = sr.ReadToEnd();
      }
      catch (WebException e)
      {
        // Logs the error and closes the error response to release its connection. Result stays
        // null and is returned.
        Debug.WriteLine("### ERROR: " + e.ToString() + " " + e.Response);
        if (e.Response != null)
        {
          e.Response.Close();
        }
      }
      finally
      {
        if (resp != null)
        {
          resp.Close();
        }
      }
      return result;
    }

    public static string HttpGet(string url, List<string> header)
    {
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
      HttpWebResponse resp = null;
      string result = null;

      // Starts the header with a fixed realm entry before the items from header.
      StringBuilder sb = new StringBuilder(string.Format("OAuth realm=\"{0}\",", Uri.EscapeDataString("api.fitbit.com")));
      foreach (var item in header)
      {
        var split = item.Split('=');

        sb.Append(split[0]);
        sb.Append("=\"");
        // Every item except the last is escaped and followed by a comma separator.
        if (item != header.Last())
        {
          sb.Append(Uri.EscapeDataString(split[1]));
          sb.Append("\", ");
        }
        else
        {
          sb.Append( split[1] );
          sb.Append("=\"");
        }
      }

      req.Headers.Add("Authorization", sb.ToString());

      try
      {
        resp = (HttpWebResponse)req.GetResponse();
        StreamReader sr = new StreamReader(resp.GetResponseStream());
        result = sr.ReadToEnd();
      }
      catch (WebException e)
      {
        Debug.WriteLine("### ERROR: " + e.ToString() + " " + e.Response);
        if (e.Response != null)
        {
          e.Response.Close();
        }
      }
      finally
      {
        if (resp != null)
        {
          resp.Close();
        }
      }
      return result;
    }

  }

}
