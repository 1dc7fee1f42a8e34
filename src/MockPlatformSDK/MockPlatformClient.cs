/*
 * Connects a client to a local mock server over two file-based ClientStreams: a fixed-name stream
 * for the handshake and a stream named by the install ID for everything else. Login starts the
 * connection, then re-queues a NetworkStatus request every second until a NetworkStatus reply sets
 * connected. A background thread started by ConnectToServer sends queued messages and reads
 * replies every 200 ms. Outgoing calls only enqueue through Send, and RouteMessage dispatches
 * replies to the public Action fields on that thread. Disconnect queues a final message, and the
 * loop stops once the player stream's queue is empty.
 */
using ClientNetworking;
using ClientNetworking.Models;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models.Matchmaking;
using MatchLogic;
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;
using System;
using System.Threading.Tasks;

namespace MockPlatformSDK
{
    public class MockPlatformClient
    {
        /// <summary>
        /// Set in the constructor, so it always refers to the most recently created client.
        /// </summary>
        public static MockPlatformClient instance { get; private set; }
        private ClientStream stream = null;
        /// <summary>
        /// Its name is fixed, so all clients use the same handshake files. SendQueue waits while a
        /// client-side file still exists, which makes clients write their requests one after
        /// another.
        /// </summary>
        private ClientStream connectStream = null;
        public Action<IClient, PlayerMessage> OnPlayerMessage;
        public Action<NetworkStatus> OnNetworkStatusChange;
        public Action<IClient, MockPlayerList> OnPlayerList;
        public Action<IClient, MockMatchProposal> OnMatchProposal;
        public Action<IClient, JoinGame> OnJoinGame;
        public Action OnCancelMatchmaking;
        public Action<IClient, ServerMessage> OnPullInventory;
        public Action<IClient, ServerMessage> OnSaveDeck;
        /// <summary>
        /// Raised for server Error messages, and also raised locally by Send when a message is
        /// attempted after Disconnect.
        /// </summary>
        public Action<MockPlatformClient, ServerMessage, ErrorResponse> OnError;
        public Action<IClient, ServerMessage> OnPullBanList;
        public Action<MockPlatformClient, ServerMessage> OnServiceResponse;
        private Action<IClient, string> connectionCallback;
        private string playerName = "";
        private string installID;
        private string accountID;
        /// <summary>
        /// Set by Disconnect. Send refuses new messages once it is set, and UpdateLoop exits when
        /// it is set and the queue is empty.
        /// </summary>
        private bool disconnect;
        /// <summary>
        /// Set only when a NetworkStatus reply is routed. It ends Login's waiting loop.
        /// </summary>
        private bool connected;
        public MockPlatformClient()
        {
            instance = this;
        }
        /// <summary>
        /// The returned task completes only after a NetworkStatus reply has arrived. Until then, a
        /// fresh request is queued every second.
        /// </summary>
        public async Task Login(string installID, Action<IClient, string> connectionCallback)
        {
            this.stream = new ClientStream();
            this.installID = installID;
            this.connectionCallback = connectionCallback;
            ConnectToServer();
            while (!connected)
            {
                await Task.Delay(1000);
                // Each tick adds another request to the handshake queue, while SendQueue writes
                // them out one at a time as the server takes each file.
                QueueConnectionRequestMessage();
            }
        }
        public void ConnectToServer()
        {
            disconnect = false;
            // The account ID is the install ID. It is what the connection callback reports and
            // what every outgoing message carries.
            accountID = installID;
            // Uses the stream created in Login, so this method depends on Login having run first.
            stream.Connect(installID);
            connectStream = new ClientStream();
            connectStream.Connect("LocalServerConnect");
            QueueConnectionRequestMessage();
            // Each call starts a new update thread; it runs until Disconnect sets the flag and
            // the player stream's queue is sent.
            System.Threading.Thread thread = new System.Threading.Thread(UpdateLoop);
            thread.Start();
        }
        private void QueueConnectionRequestMessage()
        {
            // The server's NetworkStatus reply to this message is what RouteMessage treats as the
            // connection being made.
            connectStream.Send(new ServerMessage(MessageType.NetworkStatus, installID, accountID, "", "", 0));
            Console.WriteLine("Connecting to mock server with id " + installID);
        }
        /// <summary>
        /// After Disconnect, nothing is queued. Instead OnError receives a CantConnect error along
        /// with a bare NetworkStatus message.
        /// </summary>
        private void Send(ServerMessage serverMessage)
        {
            if (disconnect)
            {
                ErrorResponse error = new ErrorResponse(new System.Collections.Generic.List<ServiceError>
                {
                    new ServiceError(
                        ReturnCode.CantConnect,
                        "disconnected from server"
                    ),
                });
                OnError?.Invoke(this, new ServerMessage() { messageType = MessageType.NetworkStatus }, error);
                return;
            }
            stream.Send(serverMessage);
        }
        public void Disconnect()
        {
            // Queued before the flag is set, so that the update thread, which runs on until the
            // queue is sent, still writes this message.
            stream.Send(new ServerMessage(MessageType.Disconnect, installID, accountID, "", "", 0));
            disconnect = true;
            stream.Disconnect();
            connectStream.Disconnect();
            OnNetworkStatusChange?.Invoke(NetworkStatus.Disconnected);
        }
        /// <summary>
        /// Runs on the update thread. Callbacks receive a null client, and a null handler is
        /// skipped silently.
        /// </summary>
        private void RouteMessage(ServerMessage serverMessage)
        {
            switch (serverMessage.messageType)
            {
                case MessageType.OpponentActionTaken:
                case MessageType.OpponentCompileAttempt:
                case MessageType.OpponentMulligan:
                case MessageType.OpponentAlteration:
                case MessageType.OpponentPlayOrDraw:
                case MessageType.OpponentTimerOut:
                case MessageType.OpponentRematch:
                case MessageType.OpponentPunted:
                case MessageType.OpponentWon:
                case MessageType.GamePaused:
                case MessageType.GameUnpaused:
                case MessageType.LeaveGameRequest:
                case MessageType.GameResends:
                case MessageType.GameResendsFinal:
                case MessageType.ConnectionRestored:
                case MessageType.SerializedTelemetrySender:
                case MessageType.GameplayInfo:
                case MessageType.OpponentRageQuit:
                case MessageType.RequestStoreOpponentDeck:
                case MessageType.RequestDisconnectFromOpponent:
                case MessageType.GrantedCoin:
                case MessageType.GrantedCoinResponse:
                    {
                        // The whole message is re-encoded to JSON bytes, so the PlayerMessage
                        // handler gets the type and the payload together.
                        var messageBody = ServerMessage.GetJsonBytes(serverMessage);
                        OnPlayerMessage?.Invoke(null, new PlayerMessage
                        {
                            message = messageBody
                        });
                        break;
                    }
                // The callbacks run before connected is set. Setting it then lets Login return.
                case MessageType.NetworkStatus:
                    RainierServiceLogger.Log("Connected to server");
                    connectionCallback?.Invoke(null, accountID);
                    OnNetworkStatusChange?.Invoke(NetworkStatus.Connected);
                    connected = true;
                    break;
                case MessageType.CancelMatchmaking:
                    OnCancelMatchmaking?.Invoke();
                    break;
                case MessageType.PlayerList:
                    OnPlayerList?.Invoke(null, new MockPlayerList
                    {
                        players = serverMessage.GetValue<MockPlayerListItem[]>()
                    });
                    break;
                case MessageType.MatchProposal:
                    PlayerMMObj playerMMObj = serverMessage.GetValue<PlayerMMObj>();
                    if (playerMMObj != null)
                    {
                        // For lobby matchmaking the game type is the lobby code. Otherwise it is
                        // the game mode's name.
                        OnMatchProposal?.Invoke(null, new MockMatchProposal
                        {
                            gameType = playerMMObj.matchmakingContext.gameplayType == GameplayType.Lobbies ? playerMMObj.matchmakingContext.lobbyCode : playerMMObj.matchmakingContext.gameMode.ToString(),
                            requestingPlayer = new MockPlayer
                            {
                                accountId = playerMMObj.playerId,
                                playerName = playerMMObj.playerName,
                            },
                        });
                    }
                    else
                    {
                        RainierServiceLogger.Log("Received MatchRequest but player is null", RainierServiceLogger.LogLevel.Debug);
                    }
                    break;
                case MessageType.StartMatchAccepted:
                    // Each acceptance builds a JoinGame with zero and empty values and a new
                    // random GUID string.
                    OnJoinGame?.Invoke(null, new JoinGame(0L, "", "", Guid.NewGuid().ToString()));
                    break;
                case MessageType.Error:
                    OnError?.Invoke(this, serverMessage, serverMessage.GetValue<ErrorResponse>());
                    break;
                // JoinQueue replies are consumed with no action, which keeps them out of the
                // unhandled-message warning.
                case MessageType.JoinQueue:
                    break;
                default:
                    RainierServiceLogger.Log($"Unhandled message {serverMessage.messageType}", RainierServiceLogger.LogLevel.Warning);
                    break;
            }
        }
        /// <summary>
        /// The handshake stream is read first. If that read throws, the player stream is not read
        /// on this tick.
        /// </summary>
        private void ReadUpdate()
        {
            ServerMessage serverMessage = null;
            try
            {
                serverMessage = connectStream.Read();
            }
            catch
            {
                Console.WriteLine("EXCEPTION: Failed read update");
                return;
            }
            if (serverMessage != null)
            {
                RouteMessage(serverMessage);
            }
            // read this second to prioritize the handshake
            serverMessage = this.stream.Read();
            if (serverMessage != null)
            {
                RouteMessage(serverMessage);
            }
        }
        /// <summary>
        /// If the handshake send throws, the player stream's send is skipped for this tick and
        /// tried again on the next one.
        /// </summary>
        private void SendUpdate()
        {
            try
            {
                connectStream.SendQueue();
                stream.SendQueue();
            }
            catch
            {
                Console.WriteLine("EXCEPTION: Failed send update");
            }
        }
        /// <summary>
        /// Each stream sends at most one message per tick. Three queued messages need at least
        /// three ticks, about 600 ms, and longer if the server has not yet taken the previous file.
        /// </summary>
        private void UpdateLoop()
        {
            while (!disconnect || stream.IsSending())
            {
                SendUpdate();
                ReadUpdate();
                System.Threading.Thread.Sleep(200);
            }
        }
        public void SendEnterMatchmaking(MatchmakingContext matchmakingContext)
        {
            // The current player name is sent with the request, so SetPlayerName has to be called
            // beforehand or an empty name goes out.
            ServerMessage joinQueueMessage = new ServerMessage(MessageType.JoinQueue, new PlayerMMObj(accountID, playerName, matchmakingContext), accountID, "", "", 0);
            Send(joinQueueMessage);
        }
        public void SendCancelMatchmaking()
        {
            // A cancel carries the player's identity with no matchmaking context.
            ServerMessage cancelMessage = new ServerMessage(MessageType.CancelMatchmaking, new PlayerMMObj(accountID, playerName, null), accountID, "", "", 0);
            Send(cancelMessage);
        }
        public void SendRequestMatch(string gameType, string opponentID)
        {
            // The message carries only the opponent ID and the account ID.
            ServerMessage requestMatchMessage = new ServerMessage(MessageType.MatchRequest, opponentID, accountID, "", "", 0);
            Send(requestMatchMessage);
        }
        public void SendAcceptRequest(string gameType, string opponentID)
        {
            ServerMessage acceptMatchMessage = new ServerMessage(MessageType.MatchAccepted, opponentID, accountID, "", "", 0);
            Send(acceptMatchMessage);
        }
        public void GetPlayerList(string gameType)
        {
            // The server's answer comes back as a PlayerList message and is passed on through
            // OnPlayerList.
            ServerMessage getPlayerListMessage = new ServerMessage(MessageType.GetMatchList, gameType, accountID, "", "", 0);
            Send(getPlayerListMessage);
        }
        public void SetPlayerName(string playerName)
        {
            // Only stored locally; no message is sent. Later matchmaking and cancel requests
            // include it.
            this.playerName = playerName;
        }
        public void SendGameMessage(ServerMessage message)
        {
            Send(message);
        }
    }
}
