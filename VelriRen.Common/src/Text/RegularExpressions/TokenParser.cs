/*
 * Turns a text rule with {name} placeholders into a regex and pulls the named values out of input
 * text. The constructor escapes the rule and swaps each placeholder for its Token pattern or a
 * catch-all default. Parse then cleans the input, matches it, and keeps the values that pass each
 * token's validator. A rule with no braces skips the regex and is matched as a case-insensitive
 * substring instead.
 */
using VelriRen.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelriRen.Common.Text.RegularExpressions
{
  public class TokenParser
  {
    static readonly Lazy<Regex> TokenRegex = new Lazy<Regex>(() => new Regex("\\\\\\{(?<token>[\\s\\w,]+)\\\\}", RegexOptions.IgnoreCase | RegexOptions.Compiled));
    public static readonly string DefaultRegex = ".*";
    static readonly Lazy<Regex> CleanerRegex = new Lazy<Regex>(() => new Regex("[\\f\\n\\r]", RegexOptions.Compiled));
    readonly string parsingRule;
    readonly string parsingRuleExpanded;
    readonly Dictionary<string, Token> predefinedTokens;
    bool noTokenRule;

    public TokenParser(string parsingRule, IEnumerable<Token> tokens)
    {
      // Regex.Escape turns { into \{ but leaves } alone, so } is escaped by hand. TokenRegex then
      // finds each escaped token and hands its inner text to SurroundTrimToLowerIfNotEmpty.
      this.parsingRule = cleanTokens(parsingRule);

      if (this.parsingRule.Length == 0)
      {
        throw new ArgumentException(null, "parsingRule");
      }

      // Checks the raw argument. On this early return, predefinedTokens and parsingRuleExpanded
      // stay null, which ClearCache allows for.
      if (checkNoTokenRule(parsingRule))
      {
        return;
      }

      // ToDictionary throws if two tokens share an identifier.
      predefinedTokens = tokens.ToDictionary(v => v.Identifier, v => v);
      parsingRuleExpanded = replaceTokensWithRegex();
    }

    private bool checkNoTokenRule(string parsingRule)
    {
      if (!parsingRule.Contains("{") &&
          !parsingRule.Contains("}"))
      {
        noTokenRule = true;
      }
      return noTokenRule;
    }

    /// <summary>
    /// Token Rule is what we try to match against the data in the file or stream.
    /// It must be universal.  We cannot handle differences in capitalization
    /// when defining rules, so the token names in the rule are made lower case.
    /// </summary>
    /// <param name="parsingRule"></param>
    /// <returns></returns>
    private string cleanTokens(string parsingRule) =>
      TokenRegex.Value.Replace(Regex.Escape(parsingRule.Trim())
                                .Replace("}", "\\}"),
                               match => match.Groups["token"].Value.SurroundTrimToLowerIfNotEmpty('{', '}'))
                                                                    .Trim();

    private string replaceTokensWithRegex()
    {
      string expandedRule = parsingRule;

      var tokenMatches = Regex.Matches(expandedRule, "(?<token>{(\\w+?)})");
      foreach (Match tokenMatch in tokenMatches)
      {
        string identifier = tokenMatch.Groups[1].Value;
        string replacement;

        //If we have a predefined rule for the token, then we should use it. 
        //Otherwise, use the default rule.
        if (predefinedTokens.ContainsKey(identifier))
        {
          replacement = predefinedTokens[identifier].Pattern;
        }
        else
        {
          replacement = new Token(tokenMatch.Groups[1].Value, DefaultRegex).Pattern;
        }

        // Every token except one that ends the rule is made lazy by putting ? before its closing
        // parenthesis. For example, the default (?<name>.*) becomes (?<name>.*?), so it doesn't
        // swallow text meant for the rest of the rule.
        if (tokenMatch.Groups[0].Index + tokenMatch.Groups[0].Length != parsingRule.Length)
        {
          replacement = replacement.Substring(0, replacement.Length - 1) + "?)";
        }

        // string.Replace swaps every occurrence of this token text at once.
        expandedRule = expandedRule.Replace(tokenMatch.Groups[0].Value, replacement);
      }

      return expandedRule;
    }

    public bool Parse(string text, out Dictionary<string, string> parsed)
    {
      text = CleanText(text);

      if (noTokenRule)
      {
        parsed = new Dictionary<string, string>();
        return noTokenMatch(text);
      }

      return tokenMatches(text, out parsed);
    }

    private bool noTokenMatch(string text)
    {
      return text.ToLower()
                 .Contains(Regex.Unescape(parsingRule).ToLower());
    }

    private bool tokenMatches(string text, out Dictionary<string, string> parsed)
    {
      parsed = new Dictionary<string, string>();
      var regex = new Regex(parsingRuleExpanded);
      var matches = regex.Match(text).Groups;

      // A failed Regex.Match returns a match whose only group is unsuccessful.
      if (matches != null
          && matches.Count == 1
          && !matches[0].Success)
      {
        return false;
      }

      foreach (var groupName in regex.GetGroupNames())
      {
        if (groupName == "0") { continue; }
        string value = matches[groupName].Value.Trim();

        // A value is kept when its group has no predefined token or when the token's validator
        // accepts it. Parse therefore returns false if the match succeeds but every group is
        // rejected.
        if (!predefinedTokens.ContainsKey(groupName)
            || (predefinedTokens.ContainsKey(groupName) && predefinedTokens[groupName].ValidateMatch(value)))
        {
          parsed.Add(groupName, value);
        }
      }

      return parsed.Count > 0;
    }


    /// <summary>
    /// Strips form feeds, line feeds and carriage returns, then trims. Parse applies this before
    /// either path.
    /// </summary>
    public string CleanText(string text) =>
      CleanerRegex.Value.Replace(text, "")
                        .Trim();

    public void ClearCache()
    {
      if (predefinedTokens == null)
      {
        return;
      }

      foreach (Token token in predefinedTokens.Values)
      {
        token.ClearCache();
      }
    }
  }
}
