/*
 * Identifies a player by account ID and display name, as filled in from match proposals.
 */
namespace MockPlatformSDK
{
    public class MockPlayer
    {
        public string accountId;
        public string playerName;
    }
}
