/*
 * A lexer's result: the token, the text it matched and a rank.
 */
namespace appupdatercommon.interfaces
{
    public interface ILexerMatch<T>
    {
        T Token { get; }

        string TokenContents { get; }

        int MatchRank { get; }
    }
}
