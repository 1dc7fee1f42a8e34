/*
 * Defines the match operations a client exposes: entering matchmaking, requesting and accepting
 * matches, listing players, naming the player and relaying game messages.
 */
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;
namespace MockPlatformSDK
{
    public interface IMatchService
    {
        public void SendEnterMatchmaking(string gameMode);
        public void SendRequestMatch(string gameType, string opponentID);
        public void SendAcceptRequest(string gameType, string opponentID);
        public void GetPlayerList(string gameType);
        public void SetPlayerName(string playerName);
        public void SendGameMessage(ServerMessage message);
    }
}
