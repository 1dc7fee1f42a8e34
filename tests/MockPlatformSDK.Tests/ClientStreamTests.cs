/*
 * Checks ClientStream's file handoff: outgoing messages are written one file at a time, and an
 * incoming file is taken only once it parses. Both tests share the "server" collection, so they do
 * not run alongside the match tests while TMPDIR is changed.
 */
using System;
using System.IO;
using SharedSDKUtils;
using Xunit;

namespace MockPlatformSDK.Tests
{
    [Collection("server")]
    public class ClientStreamTests
    {
        private static ServerMessage Message(string value)
        {
            return new ServerMessage(MessageType.GamePaused, value, "", "", "", 0);
        }

        [Fact]
        public void NextMessageIsWrittenOnlyAfterTheLastFileIsTaken()
        {
            // A folder the server does not poll, so that only this test takes the files.
            string tempPath = Environment.GetEnvironmentVariable("TMPDIR");
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The stream's folder is taken when Connect runs, as the file path below shows. TMPDIR
            // is restored right after so that later clients use the shared test folder again.
            Environment.SetEnvironmentVariable("TMPDIR", folder);
            var stream = new ClientStream();
            stream.Connect("send");
            Environment.SetEnvironmentVariable("TMPDIR", tempPath);
            string file = Path.Combine(folder, "sendClientRAINIER");

            stream.Send(Message("first"));
            stream.Send(Message("second"));
            stream.SendQueue();
            // The second call writes nothing while the first file still exists, so the file still
            // holds "first".
            stream.SendQueue();
            Assert.Equal("first", ServerMessage.GetServerMessage(File.ReadAllBytes(file)).GetValue<string>());
            File.Delete(file);
            stream.SendQueue();
            Assert.Equal("second", ServerMessage.GetServerMessage(File.ReadAllBytes(file)).GetValue<string>());
        }

        [Fact]
        public void ReadLeavesUnparsableFileAndTakesParsedOne()
        {
            // A unique stream name keeps this file apart from any reply the running server writes
            // into the same temp folder.
            string name = "read" + Guid.NewGuid().ToString("N");
            var stream = new ClientStream();
            stream.Connect(name);
            string file = Path.Combine(Path.GetTempPath(), name + "ServerRAINIER");

            // The JSON is cut off, so GetServerMessage gives null; Read returns null and leaves
            // the file to be read again once it is complete.
            File.WriteAllText(file, "{\"messageType\":");
            Assert.Null(stream.Read());
            Assert.True(File.Exists(file));
            File.WriteAllBytes(file, ServerMessage.GetJsonBytes(Message("whole")));
            Assert.Equal("whole", stream.Read().GetValue<string>());
            Assert.False(File.Exists(file));
        }
    }
}
