/*
 * Declares an empty class with no members in the match namespace.
 */
namespace MockClient.Match
{
    public class PlatformMatchService
    {
    }
}
