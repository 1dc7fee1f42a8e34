// Stand-in for the game's ClientNetworking library: only the members this project calls.
using System.Collections.Generic;
using SharedLogicUtils.source.Services.Query.Contexts;

namespace ClientNetworking
{
    public interface IClient
    {
    }
}

namespace ClientNetworking.Models
{
    public enum NetworkStatus
    {
        Connected,
        Disconnected,
    }

    public enum ReturnCode
    {
        CantConnect,
    }

    public class PlayerMessage
    {
        public byte[] message;
    }

    public class ServiceError
    {
        public ReturnCode code;
        public string message;
        public ServiceError(ReturnCode code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }

    public class ErrorResponse
    {
        public List<ServiceError> errors;
        public ErrorResponse(List<ServiceError> errors)
        {
            this.errors = errors;
        }
    }
}

namespace ClientNetworking.Models.GameServer
{
    public class JoinGame
    {
        public long gameId;
        public string address;
        public string ticket;
        public string matchId;
        public JoinGame(long gameId, string address, string ticket, string matchId)
        {
            this.gameId = gameId;
            this.address = address;
            this.ticket = ticket;
            this.matchId = matchId;
        }
    }
}

namespace ClientNetworking.Models.Matchmaking
{
    public class PlayerMMObj
    {
        public string playerId;
        public string playerName;
        public MatchmakingContext matchmakingContext;
        public PlayerMMObj(string playerId, string playerName, MatchmakingContext matchmakingContext)
        {
            this.playerId = playerId;
            this.playerName = playerName;
            this.matchmakingContext = matchmakingContext;
        }
    }
}
