/*
 * Initialize loads the token definitions; GetToken then matches one string, and GetTokens matches
 * an array and hands back the entries nothing matched.
 */
using System.Collections.Generic;

namespace appupdatercommon.interfaces
{
    public interface ISimpleLexer<T>
    {
        void Initialize(IList<ITokenDefinition> tokenDefinitions);

        ILexerMatch<T> GetToken(string input);

        IList<ILexerMatch<T>> GetTokens(string[] input, out string[] unrecognized);
    }
}
