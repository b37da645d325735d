using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TellaVik
{
public class DravevioUDPClient {
    private const   int           _BufferSize = 2048;
    /// <summary>
    /// Kept in a field so each completed receive can pass the same callback when it starts the next
    /// one.
    /// </summary>
    private AsyncCallback         _AsyncReceiveCallback;

    public bool IsListening { get => _IsListening; }

    private Socket                                          _Socket      = 
        new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    private bool                                            _IsListening = false;
    public  class State { public byte[] Buffer = new byte[ _BufferSize ]; }
    private State                          _SocketState = new State();
    /// <summary>
    /// Placeholder that EndReceiveFrom overwrites with the sender of each datagram.
    /// </summary>
    private EndPoint                       _EndPointFrom = new IPEndPoint(IPAddress.Any, 0);
    private int                            _ListeningPort = 20777;
            

    /// <summary>
    /// A null port keeps the default of 20777.
    /// </summary>
    public DravevioUDPClient ( int ?listeningPort = null ) {
        if ( null != listeningPort ) {
            _ListeningPort = listeningPort.Value;
        }
        _Socket.SetSocketOption(
            SocketOptionLevel.Socket,
            SocketOptionName.DontRoute,
            true ); // dont' route
    }
    

    public bool StartListening ( ) {
        // Binds on all IPv4 interfaces, so a second call on the same socket throws.
        _Socket.Bind( new IPEndPoint( IPAddress.Any, _ListeningPort ) );
        _IsListening = true;

        _Socket.BeginReceiveFrom(
            _SocketState.Buffer,
            0,
            DravevioUDPClient._BufferSize,
            SocketFlags.None,
            ref _EndPointFrom,
            _AsyncReceiveCallback = new AsyncCallback(
                (ar) => {
                    // Once StopListening closed the socket, the pending receive ends here.
                    if ( !_IsListening ) {
                        return;
                    }
                    State so = (State) ar.AsyncState;
                    try {
                        // Returns the datagram's byte count and records its sender in _EndPointFrom.
                        int bytes = _Socket.EndReceiveFrom(ar, ref _EndPointFrom);
                        // ASCII decoding turns every byte above 127 into '?', so binary telemetry
                        // prints only partly readable. It prints before the next receive starts,
                        // which writes the next datagram and its sender over the same buffer and
                        // endpoint.
                        Console.WriteLine("RECV: {0}: {1}, {2}",
                            _EndPointFrom.ToString(),
                            bytes,
                            Encoding.ASCII.GetString(
                                so.Buffer,
                                0,
                                bytes) );
                    }
                    catch ( SocketException e ) {
                        // A receive error such as a connection reset leaves the socket usable.
                        DravevioLogger.Debug(e.Message);
                    }
                    catch ( ObjectDisposedException ) {
                        // StopListening closed the socket while this receive ended.
                        return;
                    }
                    // Starts the next receive, which keeps the receive loop going for every packet.
                    _Socket.BeginReceiveFrom(
                        _SocketState.Buffer,
                        0,
                        _BufferSize,
                        SocketFlags.None,
                        ref _EndPointFrom,
                        _AsyncReceiveCallback,
                        so );
                }),
            _SocketState );
        DravevioLogger.Info($"No listening on port {_ListeningPort}");
        return true;
    }

    public bool StopListening ( ) {
        if ( _IsListening ) {
            _IsListening = false;
            _Socket.Close();
        }
        return true;
    }
}
}
