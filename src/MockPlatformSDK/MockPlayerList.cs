/*
 * Wraps the player array decoded from a PlayerList message, whose items hold only account IDs.
 */
namespace MockPlatformSDK
{
    public class MockPlayerList
    {
        public MockPlayerListItem[] players;
    }
    public class MockPlayerListItem
    {
        public string accountId;
    }
}
