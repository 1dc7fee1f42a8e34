/*
 * Drives whole match flows through MockPlatformClient and MockMatchService against a single
 * MockServer, which ServerFixture starts once for every class in the "server" collection. The
 * fixture points TMPDIR at a fresh folder before the server is built, so the server and every
 * later client exchange files there. Each callback is captured in a TaskCompletionSource and
 * awaited with a fixed limit. Enter, Propose and Match build on one another: players are queued
 * and confirmed by their own list, then a request becomes a proposal and an accept joins both.
 * Player ids are GUID-based, so players from other tests in the same mode never match these
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClientNetworking.Models.GameServer;
using ClientNetworking.Models;
using MatchLogic;
using MockClient.Match;
using MockPlatformSDK;
using SharedLogicUtils.source.Services.Query.Contexts;
using SharedSDKUtils;
using Xunit;

namespace MockPlatformSDK.Tests
{
    /// <summary>
    /// One stand-in server for all tests, polling a temp folder of the tests' own.
    /// </summary>
    public class ServerFixture
    {
        public ServerFixture()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MockPlatformSDK.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // This must come before the server is constructed, because the server reads
            // Path.GetTempPath into its message path when it is built.
            Environment.SetEnvironmentVariable("TMPDIR", folder);
            new MockServer.MockServer().Start();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("server")]
    public class MatchJobTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private sealed class Player : IDisposable
        {
            /// <summary>
            /// The id is also the login name, and the server keys its queue and replies by it, so
            /// it must be unique across tests that share the server.
            /// </summary>
            public readonly string id = "p" + Guid.NewGuid().ToString("N");
            public readonly MockPlatformClient client = new MockPlatformClient();
            public readonly MockMatchService service;
            public Player(string name = "")
            {
                service = new MockMatchService(client);
                service.SetPlayerName(name);
                // On timeout the client is disconnected here, because a constructor that throws
                // leaves no object for the caller's using to dispose.
                if (!client.Login(id, null).Wait(Timeout))
                {
                    client.Disconnect();
                    throw new TimeoutException("no answer to the login of " + id);
                }
            }
            /// <summary>
            /// Waits for the player's own list, which the server answers after the player's earlier messages.
            /// </summary>
            public string[] List(string gameType)
            {
                var list = new TaskCompletionSource<MockPlayerList>();
                // The handler is set before the request so that the reply cannot arrive before
                // there is anything to complete.
                client.OnPlayerList = (_, players) => list.TrySetResult(players);
                service.GetPlayerList(gameType);
                return Await(list).players.Select(player => player.accountId).ToArray();
            }
            public void Dispose()
            {
                client.Disconnect();
            }
        }

        private static T Await<T>(TaskCompletionSource<T> source)
        {
            // Wait returns false on timeout, so the test fails with this message instead of
            // hanging; after a successful wait, Result no longer blocks.
            Assert.True(source.Task.Wait(Timeout), "no callback in time");
            return source.Task.Result;
        }

        private static MockMatchProposal Propose(Player from, Player to)
        {
            var proposal = new TaskCompletionSource<MockMatchProposal>();
            to.client.OnMatchProposal = (_, received) => proposal.TrySetResult(received);
            // The proposal's gameType comes from the requester's queued entry, as
            // ProposalFromLobbyCarriesLobbyCode checks, so an empty mode is passed here.
            from.service.SendRequestMatch("", to.id);
            return Await(proposal);
        }

        /// <summary>
        /// Both enter the mode, the requester's request is accepted, and both must join.
        /// </summary>
        private static MockMatchProposal Match(Player requester, Player other, string mode)
        {
            // Enter waits for each player's own list, so both are queued before the request;
            // otherwise the server answers the requester with an Error instead of a proposal.
            Enter(requester, mode);
            Enter(other, mode);
            MockMatchProposal proposal = Propose(requester, other);
            var requesterJoined = new TaskCompletionSource<JoinGame>();
            var otherJoined = new TaskCompletionSource<JoinGame>();
            // Both handlers are set before the accept, since the server answers each player with
            // its own StartMatchAccepted.
            requester.client.OnJoinGame = (_, join) => requesterJoined.TrySetResult(join);
            other.client.OnJoinGame = (_, join) => otherJoined.TrySetResult(join);
            other.service.SendAcceptRequest(proposal.gameType, proposal.requestingPlayer.accountId);
            Await(requesterJoined);
            Await(otherJoined);
            return proposal;
        }

        private static void Enter(Player player, string mode)
        {
            player.service.SendEnterMatchmaking(mode);
            Assert.Contains(player.id, player.List(mode));
        }

        [Fact]
        public async Task LoginCompletesWithInstallIdAndConnected()
        {
            var client = new MockPlatformClient();
            string installID = "p" + Guid.NewGuid().ToString("N");
            var account = new TaskCompletionSource<string>();
            var status = new TaskCompletionSource<NetworkStatus>();
            client.OnNetworkStatusChange = changed => status.TrySetResult(changed);
            try
            {
                // WaitAsync bounds the login. The server answers NetworkStatus to the install ID
                // it was sent, which the account callback must receive unchanged.
                await client.Login(installID, (_, id) => account.TrySetResult(id)).WaitAsync(Timeout);
                Assert.Equal(installID, Await(account));
                // TrySetResult keeps only the first status change, so Connected must be the first
                // one reported.
                Assert.Equal(NetworkStatus.Connected, Await(status));
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void PlayersInMatchmakingAreListedByMode()
        {
            using var first = new Player();
            using var second = new Player();
            Enter(first, "Draft");
            // Second's entry is not checked on its own: its list comes after its entry, so it must
            // contain both players.
            second.service.SendEnterMatchmaking("Draft");
            string[] listed = second.List("Draft");
            Assert.Contains(first.id, listed);
            Assert.Contains(second.id, listed);
        }

        [Fact]
        public void MatchRequestArrivesAsProposalAndAcceptJoinsBoth()
        {
            using var requester = new Player("Ann");
            using var other = new Player("Ben");
            MockMatchProposal proposal = Match(requester, other, "Ranked");
            Assert.Equal("Ranked", proposal.gameType);
            Assert.Equal(requester.id, proposal.requestingPlayer.accountId);
            Assert.Equal("Ann", proposal.requestingPlayer.playerName);
        }

        [Fact]
        public void GameMessageArrivesWholeAtTheOpponent()
        {
            using var sender = new Player();
            using var receiver = new Player();
            Match(sender, receiver, "Casual");
            var received = new TaskCompletionSource<PlayerMessage>();
            receiver.client.OnPlayerMessage = (_, message) => received.TrySetResult(message);
            sender.service.SendGameMessage(new ServerMessage(MessageType.OpponentMulligan, "two cards", sender.id, "", "", 0));
            ServerMessage whole = ServerMessage.GetServerMessage(Await(received).message);
            Assert.Equal(MessageType.OpponentMulligan, whole.messageType);
            Assert.Equal("two cards", whole.GetValue<string>());
        }

        [Fact]
        public void CancelMatchmakingIsAnswered()
        {
            using var player = new Player();
            var cancelled = new TaskCompletionSource<bool>();
            player.client.OnCancelMatchmaking = () => cancelled.TrySetResult(true);
            Enter(player, "Ranked");
            // The cancel goes through the client directly; its handler runs on the server's
            // CancelMatchmaking answer.
            player.client.SendCancelMatchmaking();
            Await(cancelled);
        }

        [Fact]
        public void SendAfterDisconnectReportsCantConnect()
        {
            using var player = new Player();
            bool disconnected = false;
            ErrorResponse error = null;
            // With |=, a later status cannot clear the flag. The assertion right after Disconnect
            // expects the change to be reported during the call itself.
            player.client.OnNetworkStatusChange = changed => disconnected |= changed == NetworkStatus.Disconnected;
            player.client.OnError = (_, message, response) => error = response;
            player.client.Disconnect();
            Assert.True(disconnected);
            // No wait comes before the check, so the error is expected without any server round
            // trip.
            player.service.GetPlayerList("Ranked");
            Assert.Equal(ReturnCode.CantConnect, error.errors.Single().code);
        }

        [Fact]
        public void DisconnectReachesServerBehindQueuedMessage()
        {
            using var leaving = new Player();
            using var staying = new Player();
            Enter(leaving, "Draft");
            // A list request is still pending when Disconnect is sent, so the disconnect has to
            // reach the server after it.
            leaving.service.GetPlayerList("Draft");
            leaving.client.Disconnect();
            DateTime deadline = DateTime.Now + Timeout;
            // Staying's list is polled until the server drops the leaving player, failing once the
            // deadline passes.
            while (staying.List("Draft").Contains(leaving.id))
                Assert.True(DateTime.Now < deadline, "the server kept the disconnected player queued");
        }

        [Fact]
        public void MatchRequestToPlayerNotQueuedReportsServerError()
        {
            using var requester = new Player();
            // Absent logs in but never enters matchmaking, so the server's queue check fails and
            // the requester gets the Error.
            using var absent = new Player();
            var failed = new TaskCompletionSource<(ServerMessage, ErrorResponse)>();
            requester.client.OnError = (_, message, response) => failed.TrySetResult((message, response));
            Enter(requester, "Ranked");
            requester.service.SendRequestMatch("Ranked", absent.id);
            var (message, response) = Await(failed);
            Assert.Equal(MessageType.Error, message.messageType);
            Assert.Equal(ReturnCode.CantConnect, response.errors.Single().code);
        }

        [Fact]
        public void ProposalFromLobbyCarriesLobbyCode()
        {
            using var host = new Player();
            using var guest = new Player();
            string lobbyCode = "lobby-" + host.id;
            // For a lobby, the server groups entries by lobbyCode instead of game mode, so the
            // list is asked for by the code; the host's id makes the code unique.
            host.client.SendEnterMatchmaking(new MatchmakingContext { gameplayType = GameplayType.Lobbies, lobbyCode = lobbyCode });
            Assert.Contains(host.id, host.List(lobbyCode));
            Enter(guest, "Ranked");
            // The proposal carries the host's own queued entry, so gameType follows the host's
            // lobby code rather than the guest's "Ranked".
            Assert.Equal(lobbyCode, Propose(host, guest).gameType);
        }

        [Fact]
        public void UnknownModeNameEntersDefaultMode()
        {
            using var player = new Player();
            player.service.SendEnterMatchmaking("NoSuchMode");
            // default(GameMode) is its first member, Casual, so "NoSuchMode" is expected to show
            // up in the "Casual" list.
            Assert.Contains(player.id, player.List(default(GameMode).ToString()));
        }
    }
}
