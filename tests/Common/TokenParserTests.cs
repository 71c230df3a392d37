using System.Collections.Generic;
using VelriRen.Common.Text.RegularExpressions;
using Xunit;

namespace VelriRen.Tests
{
    public class TokenParserTests
    {
        [Fact]
        public void ParseKeepsTheTokensItsValidatorsAccept()
        {
            var number = new Token("number", "\\d+", value => value != "0");
            var parser = new TokenParser("Ticket {Number} for {Company}", new[] { number });

            Dictionary<string, string> parsed;
            Assert.True(parser.Parse("Ticket 42 for Acme", out parsed));
            Assert.Equal("42", parsed["number"]);
            Assert.Equal("Acme", parsed["company"]);

            Assert.True(parser.Parse("Ticket 0 for Acme", out parsed));
            Assert.False(parsed.ContainsKey("number"));
            Assert.False(parser.Parse("Invoice 7", out parsed));
        }

        [Fact]
        public void RuleWithoutTokensMatchesItsTextIgnoringCase()
        {
            var parser = new TokenParser("Server Down", new Token[0]);

            Dictionary<string, string> parsed;
            Assert.True(parser.Parse("ALERT: server down\r\n", out parsed));
            Assert.Empty(parsed);
            Assert.False(parser.Parse("server up", out parsed));
        }
    }
}
