/*
 * Runs a TCP server bound to the loopback address on a background thread and stores a rotation
 * vector, which other code reads through TargetRotation. Clients are accepted one at a time, and
 * each client sends framed messages. StartListener creates the listener and the thread once.
 * Listen loops, accepting clients. StopListener aborts the thread and stops the listener so
 * StartListener can run again. Each message is acknowledged only after the frame count has moved
 * two frames past the frame on which the rotation was stored.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace JaltaTec.DebugHelpers
{
    public static class DataInjectorReceiver
    {
        private static readonly int _port = 20773;
        private static readonly IPAddress _localAddr = IPAddress.Parse("127.0.0.1");
        private static bool _applied;
        private static TcpListener _listener;
        private static Thread _listenerThread;
        public static bool IsStarted { get; private set; }

        /// <summary>
        /// Written by the listener thread and read by other code.
        /// </summary>
        public static Vector3 TargetRotation { get; private set; }

        public static void StartListener()
        {
            // Keeps a second call from binding the same port again while the server is already
            // listening.
            if (IsStarted)
            {
                return;
            }
            _listener = new TcpListener(_localAddr, _port);
            _listener.Start();
            _listenerThread = new Thread(Listen);
            _listenerThread.Start();
            IsStarted = true;
        }

        private static void Listen()
        {
            while (true)
            {
                // Blocks until a client connects, so clients are served one after another and
                // never concurrently.
                var _client = _listener.AcceptTcpClient();
                var socket = _client.Client;
                var endpoint = socket.RemoteEndPoint.ToString();
                var buffer = new byte[512];
                try
                {
                    int latestFrame = 0;
                    while (socket.Connected)
                    {
                        // Each message starts with an 8-byte header: a 4-byte type code and a
                        // 4-byte payload length, decoded by BitConverter in the machine's byte
                        // order.
                        socket.Receive(buffer, 8, SocketFlags.None);
                        int typeCode = System.BitConverter.ToInt32(buffer, 0);
                        int len = System.BitConverter.ToInt32(buffer, 4);
                        // A negative length, or one larger than the 512-byte buffer, ends this
                        // connection instead of overrunning the buffer.
                        if (len < 0 || len > buffer.Length)
                        {
                            break;
                        }
                        // The payload overwrites the header bytes, so payload fields are read from
                        // offset 0.
                        socket.Receive(buffer, len, SocketFlags.None);

                        switch (typeCode)
                        {
                            case 1: // Set target rotation
                                float x = System.BitConverter.ToSingle(buffer, 0);
                                float y = System.BitConverter.ToSingle(buffer, 4);
                                float z = System.BitConverter.ToSingle(buffer, 8);
                                latestFrame = Time.frameCount;
                                // The second and third floats swap places, so a payload of (1, 2,
                                // 3) becomes Vector3(1, 3, 2).
                                SetTargetRotation(new Vector3(x, z, y));
                                break;
                            default:
                                break;
                        }

                        // Holds the acknowledgement until the frame count reaches latestFrame + 2,
                        // polling every 100 ms. For example, a rotation stored on frame 500 is
                        // acknowledged from frame 502 on. Unknown types leave latestFrame
                        // unchanged.
                        while (Time.frameCount < latestFrame + 2)
                        {
                            Thread.Sleep(100);
                        }

                        // A single byte 1 tells the sender this message was handled.
                        socket.Send(new byte[] { 1 });
                    }
                }
                catch (SocketException e)
                {
                    System.Console.WriteLine(e);
                    _client.Close();
                }
                _client.Close();
            }
        }

        public static void StopListener()
        {
            // Aborting the thread ends the endless accept loop. IsStarted is reset so
            // StartListener may start the server again.
            _listenerThread?.Abort(); _listenerThread = null;
            _listener?.Stop(); _listener = null;
            IsStarted = false;
        }

        private static void SetTargetRotation(Vector3 targetRotation)
        {
            TargetRotation = targetRotation;
        }
    }
}
