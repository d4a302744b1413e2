/*
 * Outcome of a response, SUCCESS being zero and the default.
 */
namespace SolveZa.Common
{
    public enum ResponseStatus
    {
        SUCCESS,
        FAIL
    }
}
