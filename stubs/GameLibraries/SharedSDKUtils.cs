// Stand-in for the game's SharedSDKUtils library: only the members this project calls.
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SharedSDKUtils
{
    public enum MessageType
    {
        NetworkStatus,
        Disconnect,
        Error,
        JoinQueue,
        CancelMatchmaking,
        GetMatchList,
        PlayerList,
        MatchRequest,
        MatchProposal,
        MatchAccepted,
        StartMatchAccepted,
        OpponentActionTaken,
        OpponentCompileAttempt,
        OpponentMulligan,
        OpponentAlteration,
        OpponentPlayOrDraw,
        OpponentTimerOut,
        OpponentRematch,
        OpponentPunted,
        OpponentWon,
        GamePaused,
        GameUnpaused,
        LeaveGameRequest,
        GameResends,
        GameResendsFinal,
        ConnectionRestored,
        SerializedTelemetrySender,
        GameplayInfo,
        OpponentRageQuit,
        RequestStoreOpponentDeck,
        RequestDisconnectFromOpponent,
        GrantedCoin,
        GrantedCoinResponse,
    }

    /// <summary>
    /// One message of the file protocol, written and read as UTF-8 JSON.
    /// </summary>
    public class ServerMessage
    {
        public MessageType messageType;
        public object value;
        public string accountId;
        public string sessionId;
        public string opponentId;
        public int sequence;
        public ServerMessage()
        {
        }
        public ServerMessage(MessageType messageType, object value, string accountId, string sessionId, string opponentId, int sequence)
        {
            this.messageType = messageType;
            this.value = value;
            this.accountId = accountId;
            this.sessionId = sessionId;
            this.opponentId = opponentId;
            this.sequence = sequence;
        }
        public static byte[] GetJsonBytes(ServerMessage serverMessage)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(serverMessage));
        }
        /// <summary>
        /// Null for bytes that are not a whole message, such as a file still being written.
        /// </summary>
        public static ServerMessage GetServerMessage(byte[] bytes)
        {
            try
            {
                return JsonConvert.DeserializeObject<ServerMessage>(Encoding.UTF8.GetString(bytes));
            }
            catch (JsonException)
            {
                return null;
            }
        }
        /// <summary>
        /// The value read as T, or default(T) when there is none or it does not read as T.
        /// </summary>
        public T GetValue<T>()
        {
            if (value == null)
                return default;
            try
            {
                return JToken.FromObject(value).ToObject<T>();
            }
            catch (Exception)
            {
                return default;
            }
        }
        public string Print()
        {
            return string.Format("{0} from {1}: {2}", messageType, accountId, JsonConvert.SerializeObject(value));
        }
    }
}
