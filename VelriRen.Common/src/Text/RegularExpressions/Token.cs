/*
 * Holds a named regex fragment for one token and, optionally, a validator whose results are cached
 * per matched value.
 */
using VelriRen.Common.Extensions;
using System;

namespace VelriRen.Common.Text.RegularExpressions
{
  public class Token
  {
    readonly ValidationCache cache;

    public string Identifier { get; private set; }
    public string Pattern { get; private set; }

    public bool ValidateMatch(string value)
    {
      if (cache != null
          && !cache.Validate(value))
        return false;

      return true;
    }

    public Token(string identifier, string pattern) : this(identifier, pattern, null) { }

    public Token(string identifier, string pattern, Func<string, bool> validator)
    {
      Identifier = identifier;
      // Wraps the pattern in a named group so TokenParser can read the match by name. For example,
      // identifier date and pattern \d+ give (?<date>\d+).
      Pattern = assignCapturingGroupName(pattern);

      if (validator != null)
        cache = new ValidationCache(validator);
    }

    private string assignCapturingGroupName(string pattern) =>
      string.Format("(?<{0}>{1})", Identifier, pattern);

    public void ClearCache() =>
      cache?.Clear();
  }
}
