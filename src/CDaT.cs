/*
 * Returns parts of the current local date and time, as formatted strings or numbers, picked by a
 * small integer code; a code that is not recognised gives an empty string or zero.
 */
using System;

public class CDaT
{
  public string get_date (int typ)
  {
    if (typ == 0)   // to format yyyy-mm-dd
      return DateTime.Now.ToString ("yyyy-MM-dd");
    else if (typ == 1)
      return (DateTime.Now.ToString ("dd.MM.yyyy"));
    else return "";
  }

  public string get_time (int typ)
  {
    if (typ == 0)   // to format hh-mm
      return DateTime.Now.ToString ("HH-mm");
    else if (typ == 1)
      return (DateTime.Now.ToString ("HH:mm"));
    else if (typ == 2)
      return (DateTime.Now.ToString ("HH:mm:ss"));
    else return "";
  }

  /// <summary>
  /// typ 0 to 3 picks the millisecond, second, minute or hour. Each call reads the clock again, so
  /// separate calls can straddle a change.
  /// </summary>
  public int get_timn (int typ)
  {
    if (typ == 0)   // to msec
      return DateTime.Now.Millisecond;
    else if (typ == 1)
      return (DateTime.Now.Second);
    else if (typ == 2)
      return (DateTime.Now.Minute);
    else if (typ == 3)
      return (DateTime.Now.Hour);
    else return 0;
  }
  
  public int get_dow ()
  // get the day of week
  {
    DateTime s = DateTime.Now;
    // Maps the English day name to 1 for Monday through 7 for Sunday, which differs from the
    // Sunday-first numbering of DayOfWeek.
    switch (s.DayOfWeek.ToString ())
    {
    case "Monday": return 1;
    case "Tuesday": return 2;
    case "Wednesday": return 3;
    case "Thursday": return 4;
    case "Friday": return 5;
    case "Saturday": return 6;
    case "Sunday": return 7;
    default: return 0;
    }
  }  // CDaT::get_dow

  public string get_wday (int typ)
  {
    string[] s = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "So" };
    // typ 0 to 6 runs Monday first, so get_dow() - 1 gives today's abbreviation; 7 or more gives
    // an empty string.
    if (typ < 7) return s[typ]; else return "";
  }  // CDaT::get_wday

  public int get_year ()
  {
    return DateTime.Now.Year;
  }  // CDaT::get_year

}  // CDaT
