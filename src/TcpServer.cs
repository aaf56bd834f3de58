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

public static class Flam4Server
{
    [Serializable]
    public class Flam4Connection
    {
        internal Socket client;
        internal Flam4Server.ConnectionServer server;
        public Flam4Connection(Socket client, string id, Flam4Server.ConnectionServer server)
        {
            this.client = client;                    
            this.server = server;
        }

        public void start()
        {            
            var comp = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.TryFinally<Microsoft.FSharp.Core.Unit>(Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Flam4Server.ConnectionLoop(this)), new Flam4Server.CloseConnection(this));
            Microsoft.FSharp.Control.FSharpAsync.Start(Microsoft.FSharp.Control.FSharpAsync.Ignore(Microsoft.FSharp.Control.FSharpAsync.Catch(comp)), (Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationToken>)null);
        }
    }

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
            lock (this.connection.server.clients)
            {
                this.connection.server.clients.Remove(this.connection);
            }
            return null;
        }
    }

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
            var finished = this.finished.contents;
            bool b = true;
            bool a = finished;
            return a != b;            
        }
    }

    [Serializable]
    internal class CompleteContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        internal CompleteContinuation()
        {                        
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg9)
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    [Serializable]
    internal class RenderedContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        internal RenderedContinuation()
        {                        
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg10)
        {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }

    [Serializable]
    internal class CommandDispatcher : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection2;

        public Microsoft.FSharp.Core.FSharpRef<bool> finished;

        public System.IO.MemoryStream stream;

        internal CommandDispatcher(Flam4Server.Flam4Connection connection, Microsoft.FSharp.Core.FSharpRef<bool> finished, System.IO.MemoryStream stream)
        {
            this.connection2 = connection;
            this.finished = finished;
            this.stream = stream;            
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit _arg11)
        {
            stream.Position = 0;
            var command = ProtoBuf.Serializer.Deserialize<TcpCommands.Command>(stream);
            var item = command.command;

            switch (command.command.Tag)
            {
                case 0:
                    var endmsg1 = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Ending...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, endmsg1);
                    this.finished.contents = true;
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                case 1:
                    var cmd2 = (TcpCommands.command.Convert)item;
                    Stream item4 = cmd2.item;
                    Stream outstream = new MemoryStream();
                    var convMsg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Converting...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, convMsg);
                    ConvertFlam3.convertFlam3ToFlam4(item4, outstream);
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.SendStreamAsync(this.connection2.client, outstream), new Flam4Server.CompleteContinuation());
                case 2:
                    var cmd3 = (TcpCommands.command.Render)item;
                    var quality3 = cmd3.item4;
                    var size3 = cmd3.item3;
                    var supersample3 = cmd3.item2;
                    var item3 = cmd3.item1;
                    var palettePath = cmd3.item5;
                    var renderMsg3 = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Rendering...");
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, renderMsg3);
                    outstream = new MemoryStream();
                    var param3 = LoadFlam4.OpenFlam4(item3);
                    Render.traceFlam4(size3, quality3, supersample3, outstream, palettePath, false, param3);
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.SendStreamAsync(this.connection2.client, outstream), new Flam4Server.RenderedContinuation());                

                default:
                    return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }
    }

    [Serializable]
    internal class ReceiveCommandStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection3;

        public Microsoft.FSharp.Core.FSharpRef<bool> finished;

        internal ReceiveCommandStep(Flam4Server.Flam4Connection connection, Microsoft.FSharp.Core.FSharpRef<bool> finished)
        {
            this.connection3 = connection;
            this.finished = finished;            
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            var stream = new MemoryStream();
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(AsyncSockets.ReceiveStreamAsync(this.connection3.client, stream), new Flam4Server.CommandDispatcher(this.connection3, this.finished, stream));
        }
    }
    
    [Serializable]
    internal class ConnectionLoop : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
    {
        public Flam4Server.Flam4Connection connection4;

        internal ConnectionLoop(Flam4Server.Flam4Connection connection)
        {
            this.connection4 = connection;
        }
        public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
        {
            var finished = new Microsoft.FSharp.Core.FSharpRef<bool>(false);
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.While(new Flam4Server.NotFinishedGuard(finished),
                Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new Flam4Server.ReceiveCommandStep(this.connection4, finished))
                );
        }
    }

    [Serializable]
    public class ConnectionServer
    {
        internal Socket listener;

        internal Microsoft.FSharp.Core.FSharpRef<int> clientNo;

        internal List<Flam4Server.Flam4Connection> clients;

        internal bool isRunning;

        internal int initCounter;

        public ConnectionServer()
        {
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer> selfRef = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.ConnectionServer>((Flam4Server.ConnectionServer)null);
            selfRef.contents = this;
            this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.clientNo = new Microsoft.FSharp.Core.FSharpRef<int>(0);
            this.clients = new List<Flam4Server.Flam4Connection>();
            this.isRunning = false;
            this.initCounter = 1;
            this.listener.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 0);
            this.listener.Bind(new IPEndPoint(IPAddress.Any, 4530));
            this.listener.Listen(10);
            IAsyncResult res = this.listener.BeginAccept((AsyncCallback)(new Flam4Server.AcceptCallbackWithRef(selfRef)).Invoke, (object)null);
            this.isRunning = true;
        }

        public void onConnection(IAsyncResult ar)
        {   
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            if (this.isRunning == false)
	        {
                return;
	        }

            var msg = new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.Unit, System.IO.TextWriter, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>("Received connection");
            Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<Microsoft.FSharp.Core.Unit>(Console.Out, msg);            
            lock (this.clients)
            {
                var clientNo = this.clientNo;
                var value = clientNo.contents + 1;
                clientNo.contents = value;
            }
            IAsyncResult res = this.listener.BeginAccept((AsyncCallback)(new Flam4Server.AcceptCallback(this)).Invoke, (object)null);
            var client = this.listener.EndAccept(ar);
            var connection = new Flam4Server.Flam4Connection(client, "client " + this.clientNo.ToString(), this);
            lock (this.clients)
            {
                this.clients.Add(connection);
            }
            connection.start();
        }             
    }        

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

    [Serializable]
    public class SocketPolicyConnection
    {
        internal static string policyRequestString;

        internal TcpClient connection;

        internal byte[] buffer;

        internal Microsoft.FSharp.Core.FSharpRef<int> received;

        internal byte[] policyBytes;

        internal static int staticInitCounter;

        internal int initCounter;

        public SocketPolicyConnection(TcpClient client, byte[] policy)
        {
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection> selfRef = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyConnection>((Flam4Server.SocketPolicyConnection)null);
            selfRef.contents = this;
            this.connection = client;
            if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
            }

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
                IAsyncResult res = socket.BeginReceive(buffer, i, SocketPolicyConnection.policyRequestString.Length, SocketFlags.None, (AsyncCallback)(new Flam4Server.ReceiveCallbackWithRef(selfRef)).Invoke, (object)null);
            }
            catch (System.Exception ex)
            {
                object s = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : (object)ex;
                System.Exception exception = (System.Exception)s;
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

        public void onReceive(IAsyncResult res)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            try
            {
                var received = this.received;
                var count = this.connection.Client.EndReceive(res);
                var value = received.contents + count;
                received.contents = value;
                if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }

                if (count == 0)
                {
                    this.connection.Close();
                }
                else if (this.received.contents < SocketPolicyConnection.policyRequestString.Length)
                {
                    var socket = this.connection.Client;
                    var buffer = this.buffer;
                    var offset = this.received.contents;
                    if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                    {
                        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                    }
                    IAsyncResult res2 = socket.BeginReceive(buffer, offset, SocketPolicyConnection.policyRequestString.Length - this.received.contents, SocketFlags.None, (AsyncCallback)(new Flam4Server.ReceiveCallback(this)).Invoke, (object)null);
                }
                else
                {
                    var cmpString = Encoding.UTF8.GetString(this.buffer, 0, this.received.contents);
                    var invCult = StringComparer.InvariantCultureIgnoreCase;
                    var item = cmpString;
                    if (Thread.VolatileRead(ref SocketPolicyConnection.staticInitCounter) < 3)
                    {
                        Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                    }
                    var compareResult = invCult.Compare(item, SocketPolicyConnection.policyRequestString);
                    if (compareResult != 0)
                    {
                        this.connection.Close();
                    }
                    else
                    {
                        IAsyncResult res2 = this.connection.Client.BeginSend(this.policyBytes, 0, this.policyBytes.Length, SocketFlags.None, (AsyncCallback)(new Flam4Server.SendCallback(this)).Invoke, (object)null);
                    }

                }
            }
            catch (System.Exception ex)
            {
                object s = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : (object)ex;
                System.Exception exception = (System.Exception)s;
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

        public void onSend(IAsyncResult res)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            this.connection.Close();
        }

        static SocketPolicyConnection()
        {
            App.BitMasks.PolicyState.initialized = 0;
            var init = App.BitMasks.PolicyState.initialized;
        }
    }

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

    [Serializable]
    internal sealed class ReceiveCallback
    {
        public Flam4Server.SocketPolicyConnection connection5;

        public ReceiveCallback(Flam4Server.SocketPolicyConnection connection)
        {
            this.connection5 = connection;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.connection5.onReceive(ar);
        }
    }

    [Serializable]
    internal sealed class SendCallback
    {
        public Flam4Server.SocketPolicyConnection connection6;

        public SendCallback(Flam4Server.SocketPolicyConnection connection)
        {
            this.connection6 = connection;
        }

        internal void Invoke(IAsyncResult ar)
        {
            this.connection6.onSend(ar);
        }
    }

    [Serializable]
    public class SocketPolicyServer
    {
        internal TcpListener listener;

        internal byte[] policy;

        internal int initCounter;

        public SocketPolicyServer()
        {
            Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer> res = new Microsoft.FSharp.Core.FSharpRef<Flam4Server.SocketPolicyServer>((Flam4Server.SocketPolicyServer)null);
            res.contents = this;
            this.listener = new TcpListener(IPAddress.Any, 943);
            this.policy = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<access-policy>\r\n    <cross-domain-access>\r\n        <policy>\r\n            <allow-from>\r\n                <domain uri=\"*\"/>\r\n            </allow-from>\r\n            <grant-to>\r\n                <socket-resource port=\"4530\" protocol=\"tcp\"/>\r\n            </grant-to>\r\n        </policy>\r\n    </cross-domain-access>\r\n</access-policy>");
            this.initCounter = 1;            
            this.listener.Start();
            IAsyncResult result = this.listener.BeginAcceptTcpClient((AsyncCallback)(new Flam4Server.AcceptPolicyCallbackWithRef(res)).Invoke, (object)null);
        }

        public void OnConnection(IAsyncResult ar)
        {
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }

            var client = this.listener.EndAcceptTcpClient(ar);
            var SocketPolicyConnection = new Flam4Server.SocketPolicyConnection(client, this.policy);
            IAsyncResult result = this.listener.BeginAcceptTcpClient((AsyncCallback)(new Flam4Server.AcceptPolicyCallback(this)).Invoke, (object)null);
        }

        public void get_Close()
        {            
            if (Thread.VolatileRead(ref this.initCounter) < 1)
            {
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            this.listener.Stop();
        }
    }    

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
    internal static class PolicyState
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int initialized;

        static PolicyState()
        {
            Flam4Server.SocketPolicyConnection.policyRequestString = "<policy-file-request/>";
            Flam4Server.SocketPolicyConnection.staticInitCounter = 3;
        }
    }
}
