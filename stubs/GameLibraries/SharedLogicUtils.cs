// Stand-in for the game's SharedLogicUtils library: only the members this project calls.
using MatchLogic;

namespace SharedLogicUtils.source.Services.Query.Contexts
{
    public enum GameplayType
    {
        Matchmaking,
        Lobbies,
    }

    public class MatchmakingContext
    {
        public GameMode gameMode;
        public GameplayType gameplayType;
        public string lobbyCode;
    }
}
