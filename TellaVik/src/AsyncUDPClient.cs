using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.AppCenter.Crashes;

namespace TellaVik
{
    public class AsyncUDPClient
    {
        private int port;
        private UdpClient client;
        private DidReceivePacketDelegate callback;
        public bool isListening;

        public AsyncUDPClient(int port, DidReceivePacketDelegate callback)
        {
            this.port = port;
            this.callback = callback;
        }

        /// <summary>
        /// Listens on the port with no callback; the datagrams are received and dropped.
        /// </summary>
        public AsyncUDPClient(int port)
        {
            this.port = port;
        }

        public void StartClient()
        {
            try
            {
                // Binds the given port on all local addresses. If the port is taken, the
                // SocketException is caught below and isListening stays false.
                client = new UdpClient(port);
                isListening = true;
                client.BeginReceive(new AsyncCallback(Recv), null);
                DravevioLogger.Debug($"Listening on port {port} now...");
            }
            catch (SocketException e)
            {
                Crashes.TrackError(e);
                DravevioLogger.Debug(e.Message);
            }
        }

        /// <summary>
        /// Close disposes the socket, so a receive still pending may end in the
        /// ObjectDisposedException handled in Recv. The flag is cleared first, so Recv does not
        /// listen again on the closed socket.
        /// </summary>
        public void StopClient()
        {
            isListening = false;
            client?.Close();
        }

        /// <summary>
        /// Runs on a thread-pool thread once per datagram. Once StopClient clears isListening, a
        /// pending callback returns here instead of calling EndReceive.
        /// </summary>
        private void Recv(IAsyncResult res)
        {
            if (!isListening)
            {
                DravevioLogger.Debug("Client is not listening on any port");
                return;
            }

            try
            {
                // EndReceive overwrites this endpoint with the sender's address, so the initial
                // value only gives the ref a target.
                IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, port);
                byte[] received = client.EndReceive(res, ref RemoteIpEndPoint);

                // Digest before listening again: a datagram already waiting completes the next
                // receive at once, inside BeginReceive, so digesting after it handed a backlog on
                // newest first.
                callback?.Invoke(received);

                // Keep listening
                client.BeginReceive(new AsyncCallback(Recv), null);
            }
            catch (ObjectDisposedException e)
            {
                DravevioLogger.Debug("Client has been disposed");
                Crashes.TrackError(e);
            }
            catch (SocketException e)
            {
                // A receive error such as a connection reset reported for an earlier datagram
                // leaves the socket usable, so listening goes on unless StopClient closed it.
                DravevioLogger.Debug(e.Message);
                Crashes.TrackError(e);
                if (isListening)
                {
                    client.BeginReceive(new AsyncCallback(Recv), null);
                }
            }
        }
    }
}
