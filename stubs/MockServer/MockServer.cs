// Stand-in for the game's mock server: the other side of ClientStream's file protocol, with the
// plainest matchmaking that lets every message the client routes be answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientNetworking.Models;
using ClientNetworking.Models.Matchmaking;
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;

namespace MockServer
{
    public class MockServer
    {
        private const string ClientSuffix = "ClientRAINIER";
        private readonly string messagePath = Path.GetTempPath();
        private readonly Dictionary<string, PlayerMMObj> queue = new Dictionary<string, PlayerMMObj>();
        private readonly Dictionary<string, string> opponents = new Dictionary<string, string>();
        private readonly Dictionary<string, Queue<ServerMessage>> replies = new Dictionary<string, Queue<ServerMessage>>();

        public static void Main()
        {
            new MockServer().Start();
            Console.WriteLine("Mock server polling " + Path.GetTempPath() + "; press Enter to stop.");
            Console.ReadLine();
        }
        public void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    Poll();
                    Thread.Sleep(200);
                }
            }) { IsBackground = true }.Start();
        }
        private void Poll()
        {
            foreach (string file in Directory.GetFiles(messagePath, "*" + ClientSuffix))
            {
                ServerMessage message;
                try
                {
                    message = ServerMessage.GetServerMessage(File.ReadAllBytes(file));
                }
                catch (IOException)
                {
                    continue;
                }
                // A file that does not parse may still be being written; it is read again next poll.
                if (message == null)
                    continue;
                File.Delete(file);
                string stream = Path.GetFileName(file);
                Handle(stream.Substring(0, stream.Length - ClientSuffix.Length), message);
            }
            // One file per player at a time: the next is written once the client has deleted the last.
            foreach (var (player, pending) in replies)
            {
                string file = messagePath + player + "ServerRAINIER";
                if (pending.Count > 0 && !File.Exists(file))
                    File.WriteAllBytes(file, ServerMessage.GetJsonBytes(pending.Dequeue()));
            }
        }
        private void Handle(string player, ServerMessage message)
        {
            Console.WriteLine(player + ": " + message.Print());
            switch (message.messageType)
            {
                case MessageType.NetworkStatus:
                    string installID = message.GetValue<string>();
                    Reply(installID, MessageType.NetworkStatus, installID);
                    break;
                case MessageType.JoinQueue:
                    queue[player] = message.GetValue<PlayerMMObj>();
                    Reply(player, MessageType.JoinQueue, null);
                    break;
                case MessageType.CancelMatchmaking:
                    queue.Remove(player);
                    Reply(player, MessageType.CancelMatchmaking, null);
                    break;
                case MessageType.GetMatchList:
                    string gameType = message.GetValue<string>();
                    Reply(player, MessageType.PlayerList, queue.Values
                        .Where(entry => GameType(entry.matchmakingContext) == gameType)
                        .Select(entry => new { accountId = entry.playerId })
                        .ToArray());
                    break;
                case MessageType.MatchRequest:
                    string opponent = message.GetValue<string>();
                    if (queue.ContainsKey(player) && opponent != null && queue.ContainsKey(opponent))
                        Reply(opponent, MessageType.MatchProposal, queue[player]);
                    else
                        Reply(player, MessageType.Error, new ErrorResponse(new List<ServiceError>
                        {
                            new ServiceError(ReturnCode.CantConnect, "both players must be in the queue"),
                        }));
                    break;
                case MessageType.MatchAccepted:
                    string requester = message.GetValue<string>();
                    opponents[player] = requester;
                    opponents[requester] = player;
                    queue.Remove(player);
                    queue.Remove(requester);
                    Reply(player, MessageType.StartMatchAccepted, requester);
                    Reply(requester, MessageType.StartMatchAccepted, player);
                    break;
                case MessageType.Disconnect:
                    queue.Remove(player);
                    opponents.Remove(player);
                    break;
                default:
                    if (opponents.TryGetValue(player, out string paired))
                        Enqueue(paired, message);
                    break;
            }
        }
        private static string GameType(MatchmakingContext context)
        {
            return context.gameplayType == GameplayType.Lobbies ? context.lobbyCode : context.gameMode.ToString();
        }
        private void Reply(string player, MessageType messageType, object value)
        {
            Enqueue(player, new ServerMessage(messageType, value, player, "", "", 0));
        }
        private void Enqueue(string player, ServerMessage message)
        {
            if (!replies.TryGetValue(player, out Queue<ServerMessage> pending))
                replies[player] = pending = new Queue<ServerMessage>();
            pending.Enqueue(message);
        }
    }
}
