/*
 * Wraps the Begin/End socket and listener calls as F# Async values, and builds on them a
 * length-prefixed message exchange between a Stream and a Socket. Each Begin/End pair is a small
 * FSharpFunc object holding the socket or listener, and FSharpAsync.FromBeginEnd passes the
 * arguments, callback and state to it. SendStreamAsync sends a four-byte length from BitConverter
 * and then the payload bytes. ReceiveStreamAsync loops until it has four length bytes, decodes
 * them, and loops until the payload is full. It then writes the payload into the stream. The
 * receive loops share a mutable FSharpRef counter that serves as both the progress count and the
 * next buffer offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

public static partial class AsyncSockets {
  public static FSharpAsync<TcpClient> AcceptTcpClientAsync (TcpListener listener) {
    return FSharpAsync.FromBeginEnd<TcpClient>(new TcpAcceptBegin(listener), new TcpAcceptEnd(listener), null);
  }
  /// <summary>
  /// Receives into the tail of buffer that starts at offset and runs to its end; for a 10-byte
  /// buffer and offset 4, up to 6 bytes land at indexes 4 through 9. The result is the byte count
  /// EndReceive reports.
  /// </summary>
  public static FSharpAsync<int> ReceiveAsync (Socket socket, byte[] buffer, SocketFlags flags, int offset) {
    return FSharpAsync.FromBeginEnd<byte[], SocketFlags, int, int>(buffer, flags, offset, new ReceiveBegin(socket), new ReceiveEnd(socket), null);
  }
  /// <summary>
  /// The send goes through the list-of-segments BeginSend overload, so buffers is first turned into
  /// a list by AsyncSockets.toIList.
  /// </summary>
  public static FSharpAsync<int> SendBuffersAsync (Socket socket, byte[] buffers, SocketFlags flags) {
    return FSharpAsync.FromBeginEnd<IList<ArraySegment<byte>>, SocketFlags, int>(AsyncSockets.toIList<byte>(buffers), flags, new SendBuffersBegin(socket), new SendBuffersEnd(socket), null);
  }
  public static FSharpAsync<Unit> ConnectAsync (Socket socket, EndPoint endpoint) {
    return FSharpAsync.FromBeginEnd<EndPoint, Unit>(endpoint, new ConnectBegin(socket), new ConnectEnd(socket), null);
  }
  /// <summary>
  /// Delay defers rewinding and reading the stream until the Async is started, so the same value
  /// can be started more than once.
  /// </summary>
  public static FSharpAsync<Unit> SendStreamAsync (Socket socket, Stream stream) {
    return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SendStreamBody(socket, stream));
  }
  /// <summary>
  /// Like SendStreamAsync, nothing touches the socket or stream until the returned Async is
  /// started.
  /// </summary>
  public static FSharpAsync<Unit> ReceiveStreamAsync (Socket socket, Stream stream) {
    return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReadLengthPrefix(socket, stream));
  }
  internal class TcpAcceptBegin : FSharpFunc<Tuple<AsyncCallback, object>, IAsyncResult> {
    public TcpListener listener;
    internal TcpAcceptBegin (TcpListener listener) {
      this.listener = listener;
    }
    public override IAsyncResult Invoke(Tuple<AsyncCallback, object> args) {
      AsyncCallback callback = args.Item1;
      object state = args.Item2;
      return this.listener.BeginAcceptTcpClient(callback, state);
    }
  }
  internal class TcpAcceptEnd : FSharpFunc<IAsyncResult, TcpClient> {
    public TcpListener listener;
    internal TcpAcceptEnd (TcpListener listener) {
      this.listener = listener;
    }
    public override TcpClient Invoke(IAsyncResult result) {
      return this.listener.EndAcceptTcpClient(result);
    }
  }
  internal class ReceiveBegin : FSharpFunc<Tuple<byte[], SocketFlags, int, AsyncCallback, object>, IAsyncResult> {
    public Socket socket;
    internal ReceiveBegin (Socket socket) {
      this.socket = socket;
    }
    public override IAsyncResult Invoke(Tuple<byte[], SocketFlags, int, AsyncCallback, object> args) {
      byte[] buffer = args.Item1;
      SocketFlags flags = args.Item2;
      int offset = args.Item3;
      AsyncCallback callback = args.Item4;
      object state = args.Item5;
      return this.socket.BeginReceive(buffer, offset, buffer.Length - offset, flags, callback, state);
    }
  }
  internal class ReceiveEnd : FSharpFunc<IAsyncResult, int> {
    public Socket socket;
    internal ReceiveEnd (Socket socket) {
      this.socket = socket;
    }
    public override int Invoke(IAsyncResult result) {
      return this.socket.EndReceive(result);
    }
  }
  internal class SendBuffersBegin : FSharpFunc<Tuple<IList<ArraySegment<byte>>, SocketFlags, AsyncCallback, object>, IAsyncResult> {
    public Socket socket;
    internal SendBuffersBegin (Socket socket) {
      this.socket = socket;
    }
    public override IAsyncResult Invoke(Tuple<IList<ArraySegment<byte>>, SocketFlags, AsyncCallback, object> args) {
      IList<ArraySegment<byte>> buffers = args.Item1;
      SocketFlags flags = args.Item2;
      AsyncCallback callback = args.Item3;
      object state = args.Item4;
      return this.socket.BeginSend(buffers, flags, callback, state);
    }
  }
  internal class SendBuffersEnd : FSharpFunc<IAsyncResult, int> {
    public Socket socket;
    internal SendBuffersEnd (Socket socket) {
      this.socket = socket;
    }
    public override int Invoke(IAsyncResult result) {
      return this.socket.EndSend(result);
    }
  }
  internal class ConnectBegin : FSharpFunc<Tuple<EndPoint, AsyncCallback, object>, IAsyncResult> {
    public Socket socket;
    internal ConnectBegin (Socket socket) {
      this.socket = socket;
    }
    public override IAsyncResult Invoke(Tuple<EndPoint, AsyncCallback, object> args) {
      EndPoint endpoint = args.Item1;
      AsyncCallback callback = args.Item2;
      object state = args.Item3;
      return this.socket.BeginConnect(endpoint, callback, state);
    }
  }
  internal class ConnectEnd : FSharpFunc<IAsyncResult, Unit> {
    public Socket socket;
    internal ConnectEnd (Socket socket) {
      this.socket = socket;
    }
    public override Unit Invoke(IAsyncResult result) {
      this.socket.EndConnect(result);
      // The null returned here stands for F#'s unit value.
      return null;
    }
  }
  /// <summary>
  /// Continuation that drops the byte count from a send and ends with a completed unit Async.
  /// </summary>
  internal class EmptyContinuation : FSharpFunc<int, FSharpAsync<Unit>> {
    internal EmptyContinuation () {
    }
    public override FSharpAsync<Unit> Invoke(int sent) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }
  /// <summary>
  /// Second step of SendStreamAsync: runs once the length prefix has been sent, and then sends the
  /// payload. The count from the prefix send is ignored, as is the count from the payload send.
  /// </summary>
  internal class SendBufferAfterLength : FSharpFunc<int, FSharpAsync<Unit>> {
    public Socket socket;
    public byte[] buf;
    internal SendBufferAfterLength (Socket socket, byte[] buf) {
      this.socket = socket;
      this.buf = buf;
    }
    public override FSharpAsync<Unit> Invoke(int sent) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, Unit>(AsyncSockets.SendBuffersAsync(this.socket, this.buf, SocketFlags.None), new EmptyContinuation());
    }
  }
  internal class SendStreamBody : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public Socket socket;
    public Stream stream;
    internal SendStreamBody (Socket socket, Stream stream) {
      this.socket = socket;
      this.stream = stream;
    }
    public override FSharpAsync<Unit> Invoke(Unit unit) {
      // Rewinding first means the whole stream is sent, whatever its position was before. The
      // stream therefore has to support seeking.
      this.stream.Position = 0L;
      byte[] payload = TcpCommands.streamToBuf(this.stream);
      // BitConverter uses the host's byte order, so the receiver's ToInt32 decodes it correctly
      // only when both hosts share that order. For example, 300 becomes 2C 01 00 00 on a
      // little-endian host.
      byte[] lengthBytes = BitConverter.GetBytes(payload.Length);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, Unit>(AsyncSockets.SendBuffersAsync(this.socket, lengthBytes, SocketFlags.None), new SendBufferAfterLength(this.socket, payload));
    }
  }
  /// <summary>
  /// Loop guard shared by both receive loops: it keeps looping until the shared counter reaches the
  /// buffer length. For an empty buffer it is false at once, so no receive happens.
  /// </summary>
  internal class ReceiveLoopCondition : FSharpFunc<Unit, bool> {
    public byte[] buf;
    public FSharpRef<int> received;
    internal ReceiveLoopCondition (byte[] buf, FSharpRef<int> received) {
      this.buf = buf;
      this.received = received;
    }
    public override bool Invoke(Unit unit) {
      return this.received.contents < this.buf.Length;
    }
  }
  internal class AccumulateReceived : FSharpFunc<int, FSharpAsync<Unit>> {
    public FSharpRef<int> received;
    internal AccumulateReceived (FSharpRef<int> received) {
      this.received = received;
    }
    /// <summary>
    /// Zero bytes from EndReceive means the peer closed the connection. Without this throw, the
    /// loop would spin forever on the same offset.
    /// </summary>
    public override FSharpAsync<Unit> Invoke(int count) {
      if (count == 0)
        throw new EndOfStreamException("The connection closed before the whole message arrived");
      // Advancing the shared counter moves the next receive's offset and also brings the loop
      // guard closer to finishing.
      this.received.contents = this.received.contents + count;
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }
  /// <summary>
  /// One iteration of a receive loop. It is wrapped in Delay so that received.contents is read
  /// again on every pass. If the offset were captured once, each chunk would overwrite the first
  /// bytes.
  /// </summary>
  internal class ReceiveChunk : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public Socket socket;
    public byte[] buf;
    public FSharpRef<int> received;
    internal ReceiveChunk (Socket socket, byte[] buf, FSharpRef<int> received) {
      this.socket = socket;
      this.buf = buf;
      this.received = received;
    }
    public override FSharpAsync<Unit> Invoke(Unit unit) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, Unit>(AsyncSockets.ReceiveAsync(this.socket, this.buf, SocketFlags.None, this.received.contents), new AccumulateReceived(this.received));
    }
  }
  /// <summary>
  /// Final step of ReceiveStreamAsync. It runs only after the payload loop has filled the whole
  /// buffer.
  /// </summary>
  internal class WriteBufferToStream : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public Stream stream;
    public byte[] buf;
    internal WriteBufferToStream (Stream stream, byte[] buf) {
      this.stream = stream;
      this.buf = buf;
    }
    public override FSharpAsync<Unit> Invoke(Unit unit) {
      this.stream.Write(this.buf, 0, this.buf.Length);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }
  internal class ReadPayloadAfterLength : FSharpFunc<int, FSharpAsync<Unit>> {
    public Socket socket;
    public Stream stream;
    public byte[] lengthBuf;
    internal ReadPayloadAfterLength (Socket socket, Stream stream, byte[] lengthBuf) {
      this.socket = socket;
      this.stream = stream;
      this.lengthBuf = lengthBuf;
    }
    /// <summary>
    /// The count argument is the placeholder from ReadLengthPrefix's Return, and is not used. The
    /// payload size comes from the four received prefix bytes. A decoded length of 0 gives an empty
    /// buffer, so no receive happens and nothing is written.
    /// </summary>
    public override FSharpAsync<Unit> Invoke(int count) {
      byte[] payload = ArrayModule.Create<byte>(BitConverter.ToInt32(this.lengthBuf, 0), 0);
      FSharpRef<int> received = new FSharpRef<int>(0);
      // This uses a fresh counter, separate from the one used for the prefix. Combine runs the
      // fill loop to completion before the write step starts.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Combine<Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.While(new ReceiveLoopCondition(payload, received), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveChunk(this.socket, payload, received))), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WriteBufferToStream(this.stream, payload)));
    }
  }
  internal class ReadLengthPrefix : FSharpFunc<Unit, FSharpAsync<Unit>> {
    public Socket socket;
    public Stream stream;
    internal ReadLengthPrefix (Socket socket, Stream stream) {
      this.socket = socket;
      this.stream = stream;
    }
    public override FSharpAsync<Unit> Invoke(Unit unit) {
      // Rewinding makes the payload overwrite the stream from its start. Bytes beyond the payload
      // length, if any, are left in place.
      this.stream.Position = 0L;
      // A single receive may return fewer than four bytes, so the prefix is read by the same fill
      // loop as the payload.
      byte[] lengthBytes = ArrayModule.Create<byte>(sizeof(int), 0);
      FSharpRef<int> received = new FSharpRef<int>(0);
      // Return followed by Bind hands control to ReadPayloadAfterLength only after the prefix loop
      // finishes, so lengthBytes is complete when it is decoded.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Combine<Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.While(new ReceiveLoopCondition(lengthBytes, received), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveChunk(this.socket, lengthBytes, received))), ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<int, Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.Return<int>(sizeof(int)), new ReadPayloadAfterLength(this.socket, this.stream, lengthBytes)));
    }
  }
}
