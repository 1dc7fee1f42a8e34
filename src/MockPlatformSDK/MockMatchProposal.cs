/*
 * Holds an incoming match offer, giving its game type and the requesting player.
 */
namespace MockPlatformSDK
{
    public class MockMatchProposal
    {
        public string gameType;
        public MockPlayer requestingPlayer;
    }
}
