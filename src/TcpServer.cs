/*
 * Runs two TCP servers: one on port 4530 that accepts clients and, for each connection, loops
 * receiving protobuf-encoded commands that end the session, convert a flam3 stream to flam4, or
 * render a flam4 to an image, sending each result back; and one on port 943 that answers a fixed
 * request string with a cross-domain access policy granting TCP access to port 4530. The command
 * loop is assembled from F# async builder calls, with each FSharpFunc subclass below acting as one
 * step: ConnectionLoop repeats ReceiveCommandStep while NotFinishedGuard holds, ReceiveCommandStep
 * hands the received bytes to CommandDispatcher, and CloseConnection runs as the finally.
 * Accepting and the policy exchange use Begin/End socket callbacks whose handlers post the next
 * accept or receive. A finished flag shared by reference ends a loop, and the server's client list
 * is shared across threads under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using static TcpCommands;
using System.IO;
using System.Threading;
using System.Drawing.Imaging;

/// <summary>
/// Static container for both servers, their per-connection objects and the small callback and
/// async-step classes they pass to sockets and to the F# async builder.
/// </summary>
public static class Flam4Server
{
    /// <summary>
    /// One accepted client on the command server; it owns the socket and keeps a back reference to
    /// the server so it can remove itself from the server's client list on exit.
    /// </summary>
    [Serializable]
    public class Flam4Connection
    {
        /// <summary>
        /// Closed by CloseConnection when the command loop ends for any reason.
        /// </summary>
        internal Socket client;
        internal Flam4Server.ConnectionServer server;
        public Flam4Connection(Socket client, string id, Flam4Server.ConnectionServer server)
        {
            this.client = client;                    
            this.server = server;
        }

        /// <summary>
        /// Starts the per-connection command loop on the F# async machinery and returns at once;
        /// the loop then runs on thread pool threads.
        /// </summary>
        public void start()
        {            
            // TryFinally makes CloseConnection run whether the loop ends through an End command or
            // through an exception, so the socket is closed and the entry is dropped from the
            // client list in both cases; Delay defers building the loop until the computation
            // actually starts.
            var comp = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.TryFinally<Microsoft.FSharp.Core.Unit>(Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Flam4Server.ConnectionLoop(this)), new Flam4Server.CloseConnection(this));
            // Catch turns a failure into a result value and Ignore discards it, so an exception in
            // one connection ends only that connection and is not rethrown; null means no
            // cancellation token is supplied.
            Microsoft.FSharp.Control.FSharpAsync.Start(Microsoft.FSharp.Control.FSharpAsync.Ignore(Microsoft.FSharp.Control.FSharpAsync.Catch(comp)), null);
        }
    }

    /// <summary>
    /// Finally step of a connection's loop: closes its socket, then removes it from the server's
    /// list.
    /// </summary>
    [Serializable]
    internal class CloseConnection : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        public Flam4Server.Flam4Connection connection;

        internal CloseConnection(Flam4Server.Flam4Connection connection)
        {
            this.connection = connection;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            this.connection.client.Close();
            // The list is locked because onConnection adds entries from accept callbacks on other
            // threads while this removal runs on the connection's async thread.
            lock (this.connection.server.clients)
            {
                this.connection.server.clients.Remove(this.connection);
            }
            // The F# unit value is represented as null, so this is the normal return.
            return null;
        }
    }

    /// <summary>
    /// Loop condition for ConnectionLoop; it reads the same ref cell that CommandDispatcher sets,
    /// so the loop stops before the next receive once an End command has been handled.
    /// </summary>
    [Serializable]
    internal class NotFinishedGuard : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, bool>
    {
        public Microsoft.FSharp.Core.FSharpRef<bool> finished;

        internal NotFinishedGuard(Microsoft.FSharp.Core.FSharpRef<bool> finished)
        {
            this.finished = finished;            
        }
        public override bool Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            return !this.finished.contents;
        }
    }

    /// <summary>
    /// Continuation after a Convert reply is sent; returning Zero yields control back to the while
    /// loop, which then waits for the next command.
    /// </summary>
    [Serializable]
    internal class CompleteContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        internal CompleteContinuation()
        {                        
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// Continuation after a Render reply is sent; like CompleteContinuation it does nothing
    /// further, so the loop carries on.
    /// </summary>
    [Serializable]
    internal class RenderedContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        internal RenderedContinuation()
        {                        
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    /// <summary>
    /// Decodes one received command and performs it, producing the async work to run before the
    /// loop checks its condition again.
    /// </summary>
    [Serializable]
    internal class CommandDispatcher : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection;

        /// <summary>
        /// Shared with NotFinishedGuard; setting it to true is the only way this loop ends without
        /// an exception.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpRef<bool> finished;

        /// <summary>
        /// Filled by ReceiveStreamAsync before Invoke runs, which is why Invoke rewinds it first.
        /// </summary>
        public System.IO.MemoryStream stream;

        internal CommandDispatcher(Flam4Server.Flam4Connection connection, Microsoft.FSharp.Core.FSharpRef<bool> finished, System.IO.MemoryStream stream)
        {
            this.connection = connection;
            this.finished = finished;
            this.stream = stream;            
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            // The receive left the position at the end of the written data; without rewinding,
            // deserialization would start past the message.
            stream.Position = 0;
            var command = ProtoBuf.Serializer.Deserialize<TcpCommands.Command>(stream);
            var request = command.command;

            // The tag selects the union case: 0 ends the session, 1 converts, 2 renders, and
            // anything else is ignored so the loop just waits for the next message.
            switch (command.command.Tag)
            {
                case 0:
                    var endMsg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Ending...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, endMsg);
                    // Only flips the shared flag; the connection is closed afterwards by
                    // CloseConnection when the while loop sees the flag and exits.
                    this.finished.contents = true;
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                case 1:
                    // The cast is valid because tag 1 was matched; the command carries the flam3
                    // input as a stream.
                    var convert = (TcpCommands.command.Convert)request;
                    Stream flam3 = convert.item;
                    Stream outstream = new MemoryStream();
                    var convMsg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Converting...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, convMsg);
                    // Conversion runs synchronously on the current async thread and writes the
                    // flam4 result into the memory stream that is then sent.
                    ConvertFlam3.convertFlam3ToFlam4(flam3, outstream);
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.SendStreamAsync(this.connection.client, outstream), new Flam4Server.CompleteContinuation());
                case 2:
                    var render = (TcpCommands.command.Render)request;
                    // Fields are mapped by position: item1 is the flam4 input, item2 quality,
                    // item3 and item4 the x and y sizes, item5 the output format; note traceFlam4
                    // takes x before y.
                    var ydim = render.item4;
                    var xdim = render.item3;
                    var quality = render.item2;
                    var flam4 = render.item1;
                    var format = render.item5;
                    var renderMsg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Rendering...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, renderMsg);
                    outstream = new MemoryStream();
                    // The flam4 input is parsed first, then rendered synchronously into outstream,
                    // so a large render blocks this connection's loop until it completes.
                    var flame = LoadFlam4.OpenFlam4(flam4);
                    Render.traceFlam4(xdim, ydim, quality, outstream, format, false, flame);
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.SendStreamAsync(this.connection.client, outstream), new Flam4Server.RenderedContinuation());                

                // Unknown tags produce no reply and do not end the loop.
                default:
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }
    }

    /// <summary>
    /// Loop body: receives one framed message from the socket into a fresh stream, then hands it to
    /// CommandDispatcher.
    /// </summary>
    [Serializable]
    internal class ReceiveCommandStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection;

        public Microsoft.FSharp.Core.FSharpRef<bool> finished;

        internal ReceiveCommandStep(Flam4Server.Flam4Connection connection, Microsoft.FSharp.Core.FSharpRef<bool> finished)
        {
            this.connection = connection;
            this.finished = finished;            
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            // A new stream per iteration keeps bytes from one command out of the next.
            var stream = new MemoryStream();
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.ReceiveStreamAsync(this.connection.client, stream), new Flam4Server.CommandDispatcher(this.connection, this.finished, stream));
        }
    }
    
    /// <summary>
    /// Builds the per-connection receive-dispatch loop that Flam4Connection.start wraps in
    /// try/finally.
    /// </summary>
    [Serializable]
    internal class ConnectionLoop : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection;

        internal ConnectionLoop(Flam4Server.Flam4Connection connection)
        {
            this.connection = connection;
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            // Created per loop run and passed to both the guard and each iteration's step, so all
            // of them see the same flag.
            var finished = new Microsoft.FSharp.Core.FSharpRef<bool>(false);
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.While(new Flam4Server.NotFinishedGuard(finished),
                Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Flam4Server.ReceiveCommandStep(this.connection, finished))
                );
        }
    }

    /// <summary>
    /// Command server: listens on port 4530, tracks accepted connections and starts a command loop
    /// for each.
    /// </summary>
    [Serializable]
    public class ConnectionServer
    {
        internal Socket listener;

        /// <summary>
        /// Count of accepted connections, increased under the clients lock in onConnection.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpRef<int> clientNo;

        /// <summary>
        /// Shared with CloseConnection; every access goes through lock on this list.
        /// </summary>
        internal List<Flam4Server.Flam4Connection> clients;

        /// <summary>
        /// Set only after the first accept has been posted; onConnection does nothing while it is
        /// false.
        /// </summary>
        internal bool isRunning;

        /// <summary>
        /// Set to 1 in the constructor; callbacks check it to fail if they run against an object
        /// whose construction did not reach that point.
        /// </summary>
        internal int initCounter;

        public ConnectionServer()
        {
            // A ref cell holding this object lets the first accept callback reach the server
            // through AcceptCallbackWithRef, which checks that the reference is set before calling
            // it.
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer> selfRef = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer>((Flam4Server.ConnectionServer)null);
            selfRef.contents = this;
            this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.clientNo = new Microsoft.FSharp.Core.FSharpRef<int>(0);
            this.clients = new List<Flam4Server.Flam4Connection>();
            this.isRunning = false;
            this.initCounter = 1;
            this.listener.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 0);
            // Binds every IPv4 interface on the port that the policy served on port 943 grants
            // access to.
            this.listener.Bind(new IPEndPoint(IPAddress.Any, 4530));
            // Up to 10 pending connections may queue while no accept is in progress.
            this.listener.Listen(10);
            // Posts the first asynchronous accept; each later accept is posted by onConnection
            // itself.
            this.listener.BeginAccept(new Flam4Server.AcceptCallbackWithRef(selfRef).Invoke, null);
            this.isRunning = true;
        }

        /// <summary>
        /// Accept callback: posts the next accept, completes this one, registers the new connection
        /// and starts its loop.
        /// </summary>
        public void onConnection(IAsyncResult ar)
        {   
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            // When not running, this returns without completing the accept and without posting
            // another one.
            if (this.isRunning == false)
	        {
                return;
	        }

            var msg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Received connection");
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, msg);            
            // The counter update shares the clients lock so it is serialized with other accept
            // callbacks.
            lock (this.clients)
            {
                var clientNo = this.clientNo;
                var value = clientNo.contents + 1;
                clientNo.contents = value;
            }
            // The next accept is posted before EndAccept, so the listener keeps accepting even if
            // completing this one throws.
            this.listener.BeginAccept(new Flam4Server.AcceptCallback(this).Invoke, null);
            var client = this.listener.EndAccept(ar);
            var connection = new Flam4Server.Flam4Connection(client, "client " + this.clientNo.ToString(), this);
            // Registered before start so CloseConnection always finds an entry to remove.
            lock (this.clients)
            {
                this.clients.Add(connection);
            }
            connection.start();
        }             
    }        

    /// <summary>
    /// Callback target for the first accept, posted from the constructor; it reaches the server
    /// through the ref cell and checks that the reference is set before dispatching.
    /// </summary>
    [Serializable]
    internal sealed class AcceptCallbackWithRef
    {
        public Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer> serverRef;

        public AcceptCallbackWithRef(Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer> serverRef)
        {
            this.serverRef = serverRef;
        }

        internal void Invoke(IAsyncResult ar)
        {
            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<Flam4Server.ConnectionServer>(this.serverRef.contents).onConnection(ar);
        }
    }

    /// <summary>
    /// Callback target for every later accept, holding the server directly since it is posted after
    /// construction.
    /// </summary>
    [Serializable]
    internal sealed class AcceptCallback
    {
        public Flam4Server.ConnectionServer server;

        public AcceptCallback(Flam4Server.ConnectionServer server)
        {
            this.server = server;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.server.onConnection(ar);
        }
    }

    /// <summary>
    /// One client of the policy server: reads exactly the length of the expected request, compares
    /// it, sends the policy on a match and closes the connection in every outcome.
    /// </summary>
    [Serializable]
    public class SocketPolicyConnection
    {
        /// <summary>
        /// Expected request text, set by the PolicyState static constructor; its length fixes both
        /// the buffer size and the total number of bytes read.
        /// </summary>
        internal static string policyRequestString;

        internal TcpClient connection;

        /// <summary>
        /// Receives the request; it is exactly as long as the request string, so no extra bytes are
        /// ever read.
        /// </summary>
        internal byte[] buffer;

        /// <summary>
        /// Running total of bytes received, used both as the next write offset in the buffer and as
        /// the stop condition.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpRef<int> received;

        internal byte[] policyBytes;

        /// <summary>
        /// Reaches 3 when PolicyState's static constructor has run; every read of
        /// policyRequestString is preceded by a check that fails when it is lower.
        /// </summary>
        internal static int staticInitCounter;

        internal int initCounter;

        public SocketPolicyConnection(TcpClient client, byte[] policy)
        {
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection> selfRef = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection>((Flam4Server.SocketPolicyConnection)null);
            selfRef.contents = this;
            this.connection = client;
            // Fails before any use of the static request string if static initialization has not
            // completed.
            if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }

            // The buffer is sized in characters of the request string; this equals its byte count
            // because the string is plain ASCII, which encodes to one byte per character in UTF-8.
            this.buffer = Microsoft.FSharp.Collections.ArrayModule.Create<byte>(SocketPolicyConnection.policyRequestString.Length, (byte)0);
            this.received = new Microsoft.FSharp.Core.FSharpRef<int>(0);
            this.policyBytes = policy;
            this.initCounter = 1;
            try
            {
                var socket = this.connection.Client;
                var buffer = this.buffer;
                var i = 0;
                if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                // Starts reading at offset 0 for the full request length; the first completion
                // goes through the ref-cell callback because construction may not have returned
                // yet.
                socket.BeginReceive(buffer, i, SocketPolicyConnection.policyRequestString.Length, SocketFlags.None, new Flam4Server.ReceiveCallbackWithRef(selfRef).Invoke, null);
            }
            catch (System.Exception ex)
            {
                // Non-Exception throws arrive wrapped in RuntimeWrappedException, so the inner
                // object is unwrapped before the type test.
                object s = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : (object)ex;
                System.Net.Sockets.SocketException se = s as System.Net.Sockets.SocketException;
                // Socket errors just close this client; any other exception is rethrown to the
                // caller.
                if (se != null)
                {
                    this.connection.Close();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Receive callback: accumulates bytes until the full request length is in the buffer, then
        /// checks it and either sends the policy or closes.
        /// </summary>
        public void onReceive(IAsyncResult res)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            try
            {
                var received = this.received;
                // EndReceive returns the bytes read by this operation only, which is added to the
                // total.
                var count = this.connection.Client.EndReceive(res);
                var value = received.contents + count;
                received.contents = value;
                if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }

                // A zero count means the peer closed its side, so the connection is closed before
                // the request is complete.
                if (count == 0)
                {
                    this.connection.Close();
                }
                else if (this.received.contents < SocketPolicyConnection.policyRequestString.Length)
                {
                    // Partial read: reads again for the rest of the request. For example, with a
                    // 22-byte request and 10 bytes so far, the next read asks for 12 bytes at
                    // offset 10.
                    var socket = this.connection.Client;
                    var buffer = this.buffer;
                    var offset = this.received.contents;
                    if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                    {
                        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                    }
                    socket.BeginReceive(buffer, offset, SocketPolicyConnection.policyRequestString.Length - this.received.contents, SocketFlags.None, new Flam4Server.ReceiveCallback(this).Invoke, null);
                }
                else
                {
                    // Decodes exactly the bytes received; at this point the total equals the
                    // request length.
                    var cmpString = Encoding.UTF8.GetString(this.buffer, 0, this.received.contents);
                    var invCult = StringComparer.InvariantCultureIgnoreCase;
                    var item = cmpString;
                    if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                    {
                        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                    }
                    // The comparison uses the invariant culture and ignores case, so a request
                    // that differs only in letter case still gets the policy.
                    var compareResult = invCult.Compare(item, SocketPolicyConnection.policyRequestString);
                    // Any other text gets no reply and the connection is closed.
                    if (compareResult != 0)
                    {
                        this.connection.Close();
                    }
                    else
                    {
                        // Sends the whole policy in one asynchronous send; onSend closes the
                        // connection when it completes.
                        this.connection.Client.BeginSend(this.policyBytes, 0, this.policyBytes.Length, SocketFlags.None, new Flam4Server.SendCallback(this).Invoke, null);
                    }

                }
            }
            catch (System.Exception ex)
            {
                object s = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : (object)ex;
                System.Net.Sockets.SocketException se = s as System.Net.Sockets.SocketException;
                if (se != null)
                {
                    this.connection.Close();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Send callback: the exchange is over once the policy has been sent, so the connection is
        /// closed.
        /// </summary>
        public void onSend(IAsyncResult res)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            this.connection.Close();
        }

        /// <summary>
        /// Writing a PolicyState field forces its static constructor to run first, which sets
        /// policyRequestString and raises staticInitCounter to 3 before any instance can use them.
        /// </summary>
        static SocketPolicyConnection()
        {
            App.BitMasks.PolicyState.initialized = 0;
        }
    }

    /// <summary>
    /// Callback target for the first receive, posted from the constructor, reaching the connection
    /// through the ref cell with a check that it is set.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveCallbackWithRef
    {
        public Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection> connectionRef;

        public ReceiveCallbackWithRef(Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection> connectionRef)
        {
            this.connectionRef = connectionRef;
        }

        internal void Invoke(IAsyncResult ar)
        {
            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<Flam4Server.SocketPolicyConnection>(this.connectionRef.contents).onReceive(ar);
        }
    }

    /// <summary>
    /// Callback target for the follow-up receives posted by onReceive once the object is fully
    /// built.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveCallback
    {
        public Flam4Server.SocketPolicyConnection connection;

        public ReceiveCallback(Flam4Server.SocketPolicyConnection connection)
        {
            this.connection = connection;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.connection.onReceive(ar);
        }
    }

    /// <summary>
    /// Callback target for the policy send; its completion ends the connection.
    /// </summary>
    [Serializable]
    internal sealed class SendCallback
    {
        public Flam4Server.SocketPolicyConnection connection;

        public SendCallback(Flam4Server.SocketPolicyConnection connection)
        {
            this.connection = connection;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.connection.onSend(ar);
        }
    }

    /// <summary>
    /// Policy server: listens on port 943 and hands each accepted client to a
    /// SocketPolicyConnection that serves the policy below.
    /// </summary>
    [Serializable]
    public class SocketPolicyServer
    {
        internal TcpListener listener;

        internal byte[] policy;

        internal int initCounter;

        public SocketPolicyServer()
        {
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer> selfRef = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer>((Flam4Server.SocketPolicyServer)null);
            selfRef.contents = this;
            // Listens on every IPv4 interface; port 943 is the one the policy request is expected
            // on.
            this.listener = new TcpListener(IPAddress.Any, 943);
            // The policy allows requests from any domain and grants TCP access only to port 4530,
            // the command server's port.
            this.policy = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<access-policy>\r\n    <cross-domain-access>\r\n        <policy>\r\n            <allow-from>\r\n                <domain uri=\"*\"/>\r\n            </allow-from>\r\n            <grant-to>\r\n                <socket-resource port=\"4530\" protocol=\"tcp\"/>\r\n            </grant-to>\r\n        </policy>\r\n    </cross-domain-access>\r\n</access-policy>");
            this.initCounter = 1;            
            this.listener.Start();
            // Posts the first accept through the ref-cell callback; OnConnection posts each later
            // one.
            this.listener.BeginAcceptTcpClient(new Flam4Server.AcceptPolicyCallbackWithRef(selfRef).Invoke, null);
        }

        /// <summary>
        /// Accept callback: completes the accept, starts the policy exchange and posts the next
        /// accept.
        /// </summary>
        public void OnConnection(IAsyncResult ar)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            var client = this.listener.EndAcceptTcpClient(ar);
            // The instance is not kept; it runs itself through its socket callbacks, which hold
            // references to it until the connection is closed.
            new Flam4Server.SocketPolicyConnection(client, this.policy);
            // Posted after EndAcceptTcpClient, so if that call throws, no further accept is
            // posted.
            this.listener.BeginAcceptTcpClient(new Flam4Server.AcceptPolicyCallback(this).Invoke, null);
        }

        /// <summary>
        /// Stops listening; connections already accepted continue their exchange on their own
        /// sockets.
        /// </summary>
        public void get_Close()
        {            
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            this.listener.Stop();
        }
    }    

    /// <summary>
    /// Callback target for the first accept posted by the SocketPolicyServer constructor, reaching
    /// it through the ref cell after checking that the reference is set.
    /// </summary>
    [Serializable]
    internal sealed class AcceptPolicyCallbackWithRef
    {
        public Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer> serverRef;

        public AcceptPolicyCallbackWithRef(Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer> serverRef)
        {
            this.serverRef = serverRef;
        }

        internal void Invoke(IAsyncResult ar)
        {
            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<Flam4Server.SocketPolicyServer>(this.serverRef.contents).OnConnection(ar);
        }
    }

    /// <summary>
    /// Callback target for accepts posted by OnConnection, holding the server directly.
    /// </summary>
    [Serializable]
    internal sealed class AcceptPolicyCallback
    {
        public Flam4Server.SocketPolicyServer server;

        public AcceptPolicyCallback(Flam4Server.SocketPolicyServer server)
        {
            this.server = server;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.server.OnConnection(ar);
        }
    }
}

namespace App.BitMasks
{
    /// <summary>
    /// Holds the static values used by SocketPolicyConnection; its static constructor runs when
    /// SocketPolicyConnection's static constructor writes to initialized.
    /// </summary>
    internal static class PolicyState
    {
        /// <summary>
        /// Exists so that writing to it triggers this class's static constructor; it is hidden from
        /// the debugger.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int initialized;

        /// <summary>
        /// Sets the request text first and the counter last, so a counter of 3 implies that the
        /// string is already set.
        /// </summary>
        static PolicyState()
        {
            Flam4Server.SocketPolicyConnection.policyRequestString = "<policy-file-request/>";
            Flam4Server.SocketPolicyConnection.staticInitCounter = 3;
        }
    }
}
