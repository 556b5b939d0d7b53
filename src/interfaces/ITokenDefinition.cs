/*
 * Match rates how well an input string fits one token definition, and the lexer compares these
 * ratings.
 */
namespace appupdatercommon.interfaces
{
    public interface ITokenDefinition
    {
        int Match(string input);
    }
}
