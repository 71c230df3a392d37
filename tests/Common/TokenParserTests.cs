/*
 * Tests TokenParser: a rule with {Name} placeholders is matched against text. Parse returns values
 * keyed by lower-cased name and keeps only values that their Token's validator accepts. Validation
 * results are cached until ClearCache.
 */
using System.Collections.Generic;
using VelriRen.Common.Text.RegularExpressions;
using Xunit;

namespace VelriRen.Tests.Common
{
    public class TokenParserTests
    {
        [Fact]
        public void ParseKeepsTheTokensItsValidatorsAccept()
        {
            var validated = 0;
            var number = new Token("number", "\\d+", value =>
            {
                validated++;
                return value != "0";
            });
            // Company has no Token, yet its value is still captured under "company".
            var parser = new TokenParser("Ticket {Number} for {Company}", new[] { number });

            Dictionary<string, string> parsed;
            Assert.True(parser.Parse("Ticket 42 for Acme", out parsed));
            Assert.Equal("42", parsed["number"]);
            Assert.Equal("Acme", parsed["company"]);

            Assert.True(parser.Parse("Ticket 0 for Acme", out parsed));
            // A value that its validator rejects is dropped from the results while Parse still
            // returns true.
            Assert.False(parsed.ContainsKey("number"));
            Assert.False(parser.Parse("Invoice 7", out parsed));

            // each value is validated once until the cache is cleared
            parser.Parse("Ticket 42 for Acme", out parsed);
            // Validation so far covered "42" once and "0" once, and the repeat of "42" was
            // answered from the cache, so the count is 2; after ClearCache it runs again and the
            // count is 3.
            Assert.Equal(2, validated);
            parser.ClearCache();
            parser.Parse("Ticket 42 for Acme", out parsed);
            Assert.Equal(3, validated);
        }

        [Fact]
        public void RuleWithoutTokensMatchesItsTextIgnoringCase()
        {
            var parser = new TokenParser("Server Down", new Token[0]);

            Dictionary<string, string> parsed;
            // A rule without tokens matches when its text occurs anywhere in the input, whatever
            // the case, and gives an empty result.
            Assert.True(parser.Parse("ALERT: server down\r\n", out parsed));
            Assert.Empty(parsed);
            Assert.False(parser.Parse("server up", out parsed));
        }
    }
}
