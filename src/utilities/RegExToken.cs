using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using appupdatercommon.interfaces;

namespace appupdatercommon.utilities
{
    /// <summary>
    /// Token definition based on a regular expression
    /// </summary>
    /// <typeparam name="T">Type of the token to match</typeparam>
    public class RegExTokenDefinition<T> : ITokenDefinition
    {
        public string TokenPattern;
        public T Token;

        private readonly Regex _regex;
        public RegExTokenDefinition(string pattern, T value)
        {
            TokenPattern = pattern;
            Token = value;
            // IgnorePatternWhitespace means literal spaces in a pattern are ignored; write them as
            // \s or escaped.
            _regex = new Regex(pattern, RegexOptions.Compiled |
                                        RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Returns the length of the first match found anywhere in input, not necessarily at its
        /// start; 0 means no match, so an empty match also counts as no match.
        /// </summary>
        public int Match(string input)
        {
            var match = _regex.Match(input);
            if (!match.Success)
            {
                return 0;
            }
            return match.Length;
        }
    }

    /// <summary>
    /// Implementation of a very simple lexical analyzer that uses regular
    /// expressions to tokenize input strings.
    /// Disambiguation with multiple definition matches will return the longest
    /// string matched in the scanned input.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SimpleRegExLexer<T> : ISimpleLexer<T>
    {
        private readonly IList<RegExTokenDefinition<T>> _tokenDefinitions;

        public SimpleRegExLexer() : base()
        {
            _tokenDefinitions = new List<RegExTokenDefinition<T>>();
        }

        /// <summary>
        /// Initialize the lexer will a list of token definitions.
        /// </summary>
        /// <param name="tokenDefinitions"></param>
        public void Initialize(IList<ITokenDefinition> tokenDefinitions)
        {
            // Definitions of any other type are silently skipped, and repeated calls append rather
            // than replace.
            foreach (var definition in tokenDefinitions.OfType<RegExTokenDefinition<T>>())
            {
                _tokenDefinitions.Add(definition);
            }
        }

        /// <summary>
        /// Gets a token definition based on matching an input token against
        /// a pre-defined set of token definitions.
        /// Returns null if the input string did not match any definition.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public ILexerMatch<T> GetToken(string input)
        {
            var rank = 0;
            RegExTokenDefinition<T> match = null;
            RegExLexerMatch<T> retMatch = null;
            foreach (var tokenDefinition in _tokenDefinitions)
            {
                var currRank = tokenDefinition.Match(input);
                // Strictly greater keeps the earliest definition on ties; e.g. two patterns each
                // matching 4 characters yield the one added first.
                if (currRank > rank)
                {
                    rank = currRank;
                    match = tokenDefinition;
                }
            }
            // TokenContents is the whole input, not only the matched part; MatchRank records how
            // many characters matched.
            if (rank > 0 && match != null)
            {
                retMatch = new RegExLexerMatch<T>
                {
                    MatchRank = rank,
                    Token = match.Token,
                    TokenContents = input
                };
            }
            return retMatch;
        }

        /// <summary>
        /// Gets an array of token definitions based on matching input tokens against
        /// a pre-defined set of token definitions.
        /// Reports any input tokens that were not recognized in the out paramater.
        /// Returns null if no input tokens were recognized.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public IList<ILexerMatch<T>> GetTokens(string[] input, out string[] unrecognized)
        {
            var retMatches = new List<ILexerMatch<T>>();
            var unrecognizedTokenList = new List<string>();
            // unrecognized stays null, not empty, when every token matched; input must not be
            // null.
            unrecognized = null;
            foreach (var token in input)
            {
                var retMatch = GetToken(token);
                if (retMatch == null)
                {
                    unrecognizedTokenList.Add(token);
                }
                else
                {
                    retMatches.Add(retMatch);
                }
            }
            if (unrecognizedTokenList.Count > 0)
            {
                unrecognized = unrecognizedTokenList.ToArray();
            }
            if (retMatches.Count > 0)
            {
                return retMatches;
            }
            // Null is returned when nothing matched, including for an empty input array.
            return null;
        }
    }

    /// <summary>
    /// Lexical analyzer match based on regular expressions
    /// </summary>
    /// <typeparam name="T">Type of the token matched</typeparam>
    public class RegExLexerMatch<T> : ILexerMatch<T>
    {
        public T Token { get; set; }
        public string TokenContents { get; set; }
        public int MatchRank { get; set; }
    }
}
