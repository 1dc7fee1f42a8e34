/*
 * Exchanges ServerMessage objects with a local server through files in the system temp directory,
 * with one file for each direction, named from the stream name plus a fixed suffix. Connect must
 * run first, because it sets the directory and the base name. Send only queues a message.
 * SendQueue, polled by an update thread, writes the oldest queued message only when no client-side
 * file is left, so the server must consume each file before the next is written. Read picks up the
 * server-side file, parses it and deletes it. The queue is shared between callers and that thread,
 * and a lock guards it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MatchLogic;
using SharedLogicUtils.source.Services.Query;
using SharedSDKUtils;

namespace MockPlatformSDK
{
    public class ClientStream
    {
        /// <summary>
        /// Static, so it is shared by every instance, and each Connect overwrites it with the temp
        /// path.
        /// </summary>
        private static string messagePath = "/var/tmp/";
        private string streamFileName;
        private List<ServerMessage> sendQueue = new List<ServerMessage>();
        private bool connected = false;
        private object _lock = new object();
        public void Connect(string streamName)
        {
            messagePath = Path.GetTempPath();
            Directory.CreateDirectory(messagePath);
            streamFileName = streamName;
            connected = true;
        }
        public void Disconnect()
        {
            connected = false;
            // Queued messages stay for the update thread's SendQueue, which writes each one once
            // the server has taken the previous file.
        }
        public bool IsConnected()
        {
            return connected;
        }
        public bool IsSending()
        {
            return sendQueue.Count > 0;
        }
        /// <summary>
        /// Reports true only when the existence check throws an IOException. A file that is missing
        /// and a file that is present both give false.
        /// </summary>
        protected virtual bool IsFileLocked(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }
        public ServerMessage Read()
        {
            // For a stream named "p1", this is the temp path followed by "p1ServerRAINIER".
            string file = messagePath + streamFileName + "ServerRAINIER";
            if (!connected || IsFileLocked(file))
                return null;
            if (!File.Exists(file))
                return null;
            try
            {
                Console.WriteLine("ClientStream.Read");
                byte[] bytes = File.ReadAllBytes(file);
                ServerMessage result = ServerMessage.GetServerMessage(bytes);
                // When the content does not parse, the file is left in place, so the next poll
                // tries it again.
                if (result == null)
                    return null;
                Console.WriteLine(string.Format("Read message via stream at \"{0}\" (length: {1})\n{2}", file, bytes.Length, result.Print()));
                // The file is deleted only after a successful parse, so one message is never read
                // twice.
                File.Delete(file);
                return result;
            }
            catch
            {
                // Any failure while reading, parsing or deleting is reported as having nothing to
                // read.
                return null;
            }
        }
        public void Send(ServerMessage serverMessage)
        {
            if (!connected)
                return;
            if (serverMessage == null)
                return;
            // The update thread removes entries in SendQueue at the same time, so adds and
            // removals share one lock.
            lock (_lock)
            {
                sendQueue.Add(serverMessage);
            }
        }
        public void SendQueue()
        {
            // leave files on the other side for previous client to read
            if (Directory.GetFiles(messagePath).Any(x => x.Contains(streamFileName + "ClientRAINIER")))
                return;
            if (sendQueue.Count > 0)
            {
                Console.WriteLine("ClientStream.SendQueue");
                ServerMessage serverMessage;
                lock (_lock)
                {
                    // The queue is first in, first out, and only one message is written per call.
                    serverMessage = sendQueue[0];
                    sendQueue.RemoveAt(0);
                }
                byte[] bytes = ServerMessage.GetJsonBytes(serverMessage);
                string file = messagePath + streamFileName + "ClientRAINIER";
                File.WriteAllBytes(file, bytes);
                Console.WriteLine(string.Format("Send message via stream at \"{0}\" (length: {1})\n{2}", file, bytes.Length, serverMessage.Print()));
            }
        }
    }
}
