// Two players log in, find each other, match and exchange a game message through the mock server.
using System;
using System.Linq;
using System.Threading.Tasks;
using MockClient.Match;
using MockPlatformSDK;
using SharedSDKUtils;

const string mode = "Ranked";
var alice = new MockPlatformClient();
var bob = new MockPlatformClient();
var aliceService = new MockMatchService(alice);
var bobService = new MockMatchService(bob);

// Each callback completes its source with TrySetResult, so a repeated callback (for example a
// second player list) is ignored rather than throwing, and only the first result is awaited.
var aliceList = new TaskCompletionSource<MockPlayerList>();
var bobList = new TaskCompletionSource<MockPlayerList>();
var proposal = new TaskCompletionSource<MockMatchProposal>();
var aliceJoined = new TaskCompletionSource();
var bobJoined = new TaskCompletionSource();
var received = new TaskCompletionSource<ServerMessage>();
alice.OnPlayerList = (_, list) => aliceList.TrySetResult(list);
bob.OnPlayerList = (_, list) => bobList.TrySetResult(list);
alice.OnMatchProposal = (_, p) => proposal.TrySetResult(p);
alice.OnJoinGame = (_, join) => aliceJoined.TrySetResult();
bob.OnJoinGame = (_, join) => bobJoined.TrySetResult();
// The payload bytes are parsed back into a ServerMessage; GetServerMessage gives null for bytes
// that are not a whole message, and the null becomes the awaited result.
alice.OnPlayerMessage = (_, m) => received.TrySetResult(ServerMessage.GetServerMessage(m.message));
alice.OnNetworkStatusChange = status => Console.WriteLine(">> alice: " + status);
bob.OnNetworkStatusChange = status => Console.WriteLine(">> bob: " + status);

// Both clients share the LocalServerConnect stream, so they log in one after the other.
await alice.Login("alice", (_, id) => Console.WriteLine(">> logged in as " + id));
await bob.Login("bob", (_, id) => Console.WriteLine(">> logged in as " + id));
aliceService.SetPlayerName("Alice");
bobService.SetPlayerName("Bob");

// Each player's messages reach the server in order, so a player's own list follows its entry.
aliceService.SendEnterMatchmaking(mode);
aliceService.GetPlayerList(mode);
// Waiting here ensures Alice's entry has been handled before Bob asks for his list, so Alice is in
// it.
await aliceList.Task;
bobService.SendEnterMatchmaking(mode);
bobService.GetPlayerList(mode);
MockPlayerList players = await bobList.Task;
Console.WriteLine(">> players in " + mode + ": " + string.Join(", ", players.players.Select(p => p.accountId)));

// The list holds every queued player of the mode, Bob included, so the first other account is
// taken; with only these two queued, ["alice", "bob"] gives "alice", and an empty match throws.
string opponent = players.players.First(p => p.accountId != "bob").accountId;
// The server proposes only when both players are queued; otherwise Bob receives an Error and the
// proposal below never completes.
bobService.SendRequestMatch(mode, opponent);
MockMatchProposal offer = await proposal.Task;
Console.WriteLine(">> alice got a " + offer.gameType + " proposal from " + offer.requestingPlayer.playerName + " (" + offer.requestingPlayer.accountId + ")");
// Accepting names the requester, so the server pairs the two, removes both from the queue and
// answers each of them separately; the next line therefore waits for both joins.
aliceService.SendAcceptRequest(offer.gameType, offer.requestingPlayer.accountId);
await Task.WhenAll(aliceJoined.Task, bobJoined.Task);
Console.WriteLine(">> both joined the game");

// The server forwards any message type it does not handle itself to the paired opponent, so this
// reaches Alice only after the pairing above.
bobService.SendGameMessage(new ServerMessage(MessageType.OpponentActionTaken, "play card 7", "bob", "", "", 0));
ServerMessage message = await received.Task;
Console.WriteLine(">> alice received " + message.messageType + ": " + message.GetValue<string>());

// On the server, a disconnect removes the player from the queue and from the pairing.
alice.Disconnect();
bob.Disconnect();
