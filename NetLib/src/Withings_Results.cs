/*
 * Declares the JSON shapes that Withings replies are deserialized into, along with the public
 * result types that WithingsFetcher returns. Measurements arrive as an integer value and a
 * base-ten exponent, grouped under a Unix-seconds date. The helper methods turn these into local
 * dates, pounds and percentages. Status codes and user flags are kept raw and interpreted in
 * WithingsFetcher.
 */
using System;

namespace NetLib
{
  class WithingsMeasurmentResult
  {
    public int Status
    {
      get;
      set;
    }

    public WithingsMeasurementResultBody body
    {
      get;
      set;
    }

  }

  class WithingsMeasurementResultBody
  {
    public WithingsMeasurementResultBodyMeasurGrps[] measuregrps
    {
      get;
      set;
    }
  }
  class WithingsMeasurementResultBodyMeasurGrps
  {
    public int grpid
    {
      get;
      set;
    }

    /// <summary>
    /// FetchWithingsResults keeps only groups whose attrib is 0 or 2.
    /// </summary>
    public int attrib { get; set; }

    /// <summary>
    /// Seconds since the Unix epoch, in UTC.
    /// </summary>
    public long date
    {
      get;
      set;
    }

    public int category
    {
      get;
      set;
    }


    public WithingsMeasurementResultBodyMeasurGrpsMeasures[] measures
    {
      get;
      set;
    }

    public override string ToString()
    {
      // This DateTime has unspecified kind and is never converted, so the text shows UTC clock
      // time. GimmeADateTime, by contrast, returns local time.
      DateTime dateTime = new DateTime(1970, 1, 1);
      dateTime = dateTime.AddSeconds(date);
      return dateTime.ToString("s");
    }




    /// <summary>
     /// The results are currently based on a Big Bang start date, as the date is returned in UTC, which really makes it a pain.
     /// </summary>
     /// <returns></returns>
     public DateTime GimmeADateTime()
     {
       DateTime BigBang = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
       // For example, a date of 86400 is the epoch plus one day, shifted to the machine's time
       // zone.
       return BigBang.AddSeconds(date).ToLocalTime();
     }
  }

  class WithingsMeasurementResultBodyMeasurGrpsMeasures
  {
    /// <summary>
    /// Actual Value
    /// </summary>
    public int value
    {
      get;
      set;
    }

    /// <summary>
    /// Type of measurement
    /// Example: Weight is type '1', and Fat Ratio is type '6'
    /// </summary>
    public int type
    {
      get;
      set;
    }

    /// <summary>
    /// Exponent for base ten
    /// Example: 937 with a unit = '-2' is 9.37
    /// </summary>
    public int unit
    {
      get;
      set;
    }



    public override string ToString()
    {
      return ((value * Math.Pow(10, unit)) * 2.20462262).ToString() + " lbs";
    }




    /// <summary>
    /// Multiplies value by ten to the power of unit, then converts kilograms to pounds. For
    /// example, value 7250 with unit -2 is 72.50 kg, about 159.84 lbs.
    /// </summary>
    public double GimmeAWeightInPounds()
    {
      return (value * Math.Pow(10, unit) * 2.20462262);
    }

    public double GimmeAFatRatio()
    {
      // For example, value 215 with unit -3 gives 0.215, which is reported as 21.5.
      return (value * Math.Pow(10, unit)) * 100;
    }
    public double GimmeAFatMassWeight()
    {
      return (value * Math.Pow(10, unit))* 2.20462262;
    }
  }

    /// <summary>
  /// Object representing a result to be used by the main application.
  /// </summary>
  public class WithingsResult : IWeightResults
  {
    private DateTime _date;
    public DateTime Date 
    {
      get { return _date; }
      set { _date = value; }
    }

    private double _weight;
    public double Weight
    {
      get { return _weight; }
      set { _weight = value; }
    }

    private double? _fatRatio;
    public double? FatRatio
    {
      get { return _fatRatio; }
      set { _fatRatio = value; }
    }

    private double? _fatMassWeight;
    public double? FatMassWeight
    {
      get { return _fatMassWeight; }
      set { _fatMassWeight = value; }
    }
    public WithingsResult()
    {

    }
    public WithingsResult(DateTime date, double? weight)
    {
      this.Date = date;
      // Casting a null weight throws InvalidOperationException. FatRatio and FatMassWeight stay
      // null with this overload.
      this.Weight = (double)weight;
    }
    /// <summary>
    /// The fat values are null when a group lacks a type 6 or type 8 measure.
    /// </summary>
    public WithingsResult(DateTime date, double? weight, double? fatratio, double? fatmass)
    {
      this.Date = date;
      this.Weight = (double)weight;
      this.FatRatio = fatratio;
      this.FatMassWeight = fatmass;
    }


    public override string ToString()
    {
      // Weight is printed unrounded, unlike the one-decimal Fitbit format.
      return this.Date.ToString("s") + " " + this.Weight + " lbs";
    }
  }

  class WithingsAccountUserListResult
  {
    public int Status
    {
      get;
      set;
    }

    public WithingsAccountUsersListBody body
    {
      get;
      set;
    }

  }

  class WithingsAccountUsersListBody
  {
    public WithingsAccountUsersListUsers[] users
    {
      get;
      set;
    }
  }

  class WithingsAccountUsersListUsers
  {
    public int id
    {
      get;
      set;
    }

    public string firstname
    {
      get;
      set;
    }

    public string lastname
    {
      get;
      set;
    }

    public string shortname
    {
      get;
      set;
    }

    public bool gender
    {
      get;
      set;
    }

    public byte fatmethod
    {
      get;
      set;
    }

    public int birthdate
    {
      get;
      set;
    }

    /// <summary>
    /// ConfirmWithingsUserExists treats 1 and 5 as public and any other value as not public.
    /// </summary>
    public int ispublic
    {
      get;
      set;
    }

    public string publickey
    {
      get;
      set;
    }
  }

  public class WithingsAccountUsers
  {
    public int id;

    public string Name;

    public string shortname;

    public int ispublic;

    public string publickey;
  }

  public class WithingsOnceResult
  {
    public string status;

    public WithingsOnceResultBody body;
  }

  public class WithingsOnceResultBody
  {
    /// <summary>
    /// BuildUserHash appends this value after the lowercased email and the password's MD5, then
    /// hashes the whole string again.
    /// </summary>
    public string once;
  }
}
