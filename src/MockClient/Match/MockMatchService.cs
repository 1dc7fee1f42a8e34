/*
 * Adapts the string-based match-service calls onto a shared MockPlatformClient. Every call is
 * forwarded unchanged, except entering matchmaking, which first turns the mode name into a
 * GameMode and wraps it in a MatchmakingContext.
 */
using System;
using MatchLogic;
using MockPlatformSDK;
using SharedSDKUtils;
using SharedLogicUtils.source.Services.Query.Contexts;
namespace MockClient.Match
{
    public class MockMatchService : IMatchService
    {
        private MockPlatformClient client;
        public MockMatchService(MockPlatformClient client)
        {
            this.client = client;

        }
        public void SendEnterMatchmaking(string gameMode)
        {

            // The parse result is not checked. If the name does not match a GameMode member,
            // result is left at the enum's default value, and that value is what gets sent.
            Enum.TryParse<GameMode>(gameMode, out GameMode result);
            client.SendEnterMatchmaking(new MatchmakingContext() { gameMode = result });
        }
        public void SendRequestMatch(string gameType, string opponentID)
        {
            client.SendRequestMatch(gameType, opponentID);
        }
        public void SendAcceptRequest(string gameType, string opponentID)
        {
            client.SendAcceptRequest(gameType, opponentID);
        }
        public void GetPlayerList(string gameType)
        {
            client.GetPlayerList(gameType);
        }
        public void SetPlayerName(string playerName)
        {
            client.SetPlayerName(playerName);
        }
        public void SendGameMessage(ServerMessage message)
        {
            client.SendGameMessage(message);
        }
    }
}
