/*
 * Tests SimpleRegExLexer with two definitions where one pattern is a prefix of the other, so
 * GetToken must choose between overlapping matches. Each test instance initializes its own lexer
 * in the constructor.
 */
using System.Collections.Generic;
using appupdatercommon.interfaces;
using appupdatercommon.utilities;
using Xunit;

namespace appupdatercommon.tests
{
    public class SimpleRegExLexerTests
    {
        private readonly ISimpleLexer<string> lexer = new SimpleRegExLexer<string>();

        public SimpleRegExLexerTests()
        {
            lexer.Initialize(new List<ITokenDefinition>
            {
                new RegExTokenDefinition<string>("^get", "get"),
                new RegExTokenDefinition<string>("^get-all", "get-all")
            });
        }

        [Fact]
        public void GetTokenPicksTheDefinitionWithTheLongestMatch()
        {
            // Both patterns match the uppercase input, so matching ignores case; the longer match
            // of 7 characters wins, and MatchRank equals that length.
            ILexerMatch<string> match = lexer.GetToken("GET-ALL");

            Assert.Equal("get-all", match.Token);
            Assert.Equal(7, match.MatchRank);
            Assert.Equal("GET-ALL", match.TokenContents);
        }

        [Fact]
        public void GetTokensReturnsTheMatchesAndReportsTheUnrecognizedTokens()
        {
            string[] unrecognized;
            // "get" matches only ^get, "get-all" matches both patterns and takes get-all, and
            // "set" matches neither, so it goes to unrecognized; the matches keep input order.
            IList<ILexerMatch<string>> matches = lexer.GetTokens(new[] { "get", "set", "get-all" }, out unrecognized);

            Assert.Equal(new[] { "get", "get-all" }, new[] { matches[0].Token, matches[1].Token });
            Assert.Equal(new[] { "set" }, unrecognized);
        }
    }
}
