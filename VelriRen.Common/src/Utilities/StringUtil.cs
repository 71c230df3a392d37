using System;
using VelriRen.Common.Extensions;

namespace VelriRen.Common.Utilities
{
  public static class StringUtil
  {
    /// <summary>
    /// This is a method for converting objects into string values.
    /// All objects can be converted into string values, so why do we need this?
    /// 
    /// 1. It doesn't throw exceptions during conversion.
    /// ToString would normally throw an exception if the object was null. 
    /// For our purposes here, we don't want this method to throw exceptions.
    /// Instead it will return an empty string.
    /// </summary>
    public static string GetString(object o)
    {
      // Convert.ToString returns an empty string for null. The catch covers exceptions thrown by
      // the object's own conversion.
      try
      {
        // Numbers are formatted with the current culture, so 1.5 can become "1,5".
        return Convert.ToString(o);
      }
      catch (Exception)
      {
        return "";
      }
    }

    /// <summary>
    /// Using GetString coupled with ToLower is a very common operation.
    /// </summary>
    public static string GetLowerString(object o)
    {
      // Any failure, in the conversion or the case change, yields an empty string.
      try
      {
        return Convert.ToString(o).ToLowerFast();
      }
      catch (Exception)
      {
        return "";
      }
    }

    /// <summary>
    /// Using GetString coupled with ToUpper is a very common operation.
    /// </summary>
    public static string GetUpperString(object o)
    {
      try
      {
        return Convert.ToString(o).ToUpperFast();
      }
      catch (Exception)
      {
        return "";
      }
    }
  }
}
