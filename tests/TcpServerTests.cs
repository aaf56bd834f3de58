/*
 * Drives the servers over loopback sockets. Each command is serialized with protobuf, sent with
 * AsyncSockets, and answered by one length-prefixed reply, with every async step bounded by a
 * timeout through Run. The tests cover a convert, render and End session, and a failing command
 * that closes only its own connection. They also cover ReceiveStreamAsync's framing against a
 * plain listener, and the one request the policy server answers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

// The servers listen on the fixed ports 4530 and 943 (their constructors bind and start accepting).
public class TcpServerTests
{
    /// <summary>
    /// Lazy builds each server on first use and keeps that one instance for every test in the
    /// class, since the listening ports are fixed.
    /// </summary>
    static readonly Lazy<Flam4Server.ConnectionServer> server = new Lazy<Flam4Server.ConnectionServer>(() => new Flam4Server.ConnectionServer());
    static readonly Lazy<Flam4Server.SocketPolicyServer> policyServer = new Lazy<Flam4Server.SocketPolicyServer>(() => new Flam4Server.SocketPolicyServer());

    const string Flam3 = "<flames><flame name=\"t\" size=\"64 48\" center=\"0 0\" scale=\"20\" rotate=\"0\" brightness=\"4\" gamma=\"4\" vibrancy=\"1\">" +
        "<xform weight=\"1\" color=\"0\" linear=\"1\" coefs=\"0.5 0 0 0.5 0 0\"/><color index=\"0\" rgb=\"255 0 0\"/><color index=\"1\" rgb=\"0 0 255\"/></flame></flames>";

    // two halving maps towards (-1,0) and (1,0); the variation's code is the document's own
    const string Flam4 = "<flam4><code><var name=\"linear\" parameters=\"\">return pos;</var></code><keyframe>" +
        "<viewport aspect_ratio=\"1\"><coefs center=\"0 0\" size=\"2 -2\" rotation=\"0\" skew=\"0\"/></viewport>" +
        "<gamut brightness=\"4\" gamma=\"4\" vibrancy=\"1\"/><palette format=\"rgb_255norm\">255 0 0 0 0 255</palette>" +
        "<xform_node name=\"n0\"><xform name=\"x0\" color_index=\"0\" color_speed=\"0.5\"><coefs abcdef=\"0.5 0 -0.5 0 0.5 0\"/><var name=\"linear\" weight=\"1\"/></xform>" +
        "<xform_node name=\"n0\" weight=\"1\" opacity=\"1\"/><xform_node name=\"n1\" weight=\"1\" opacity=\"1\"/></xform_node>" +
        "<xform_node name=\"n1\"><xform name=\"x1\" color_index=\"1\" color_speed=\"0.5\"><coefs abcdef=\"0.5 0 0.5 0 0.5 0\"/><var name=\"linear\" weight=\"1\"/></xform>" +
        "<xform_node name=\"n0\" weight=\"1\" opacity=\"1\"/><xform_node name=\"n1\" weight=\"1\" opacity=\"1\"/></xform_node></keyframe></flam4>";

    static T Run<T>(FSharpAsync<T> a, int ms)
    {
        // Runs the async with a timeout in milliseconds and no cancellation token; F# raises
        // TimeoutException when the timeout expires, so a stalled step fails the test.
        return FSharpAsync.RunSynchronously(a, FSharpOption<int>.Some(ms), null);
    }

    static Socket Connect(int port)
    {
        Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        Run(AsyncSockets.ConnectAsync(s, new IPEndPoint(IPAddress.Loopback, port)), 10000);
        return s;
    }

    static void Send(Socket s, TcpCommands.command c)
    {
        MemoryStream request = new MemoryStream();
        // The union case is wrapped in TcpCommands.Command and serialized with protobuf-net into
        // the buffer that SendStreamAsync sends.
        ProtoBuf.Serializer.Serialize(request, new TcpCommands.Command(c));
        Run(AsyncSockets.SendStreamAsync(s, request), 10000);
    }

    static byte[] Ask(Socket s, TcpCommands.command c, int ms)
    {
        Send(s, c);
        MemoryStream reply = new MemoryStream();
        // The reply is read as one message into reply; ms bounds the wait, and the render call
        // allows far longer than a convert.
        Run(AsyncSockets.ReceiveStreamAsync(s, reply), ms);
        return reply.ToArray();
    }

    static Stream Text(string s)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(s));
    }

    [Fact]
    public void ConvertRenderAndEndOnPort4530()
    {
        Assert.NotNull(server.Value);
        using (Socket s = Connect(4530))
        {
            XmlDocument flam4 = new XmlDocument();
            // The converted document must come back as flam4 with one keyframe whose xform kept
            // the linear variation.
            flam4.Load(new MemoryStream(Ask(s, TcpCommands.command.NewConvert(Text(Flam3)), 30000)));
            Assert.Equal("flam4", flam4.DocumentElement.Name);
            Assert.Equal(1, flam4.SelectNodes("//keyframe").Count);
            Assert.NotNull(flam4.SelectSingleNode("//keyframe/xform_node/xform/var[@name='linear']"));

            byte[] png = Ask(s, TcpCommands.command.NewRender(Text(Flam4), 20f, 64, 48, ".png"), 300000);
            // The reply to Render is the encoded image: its first four bytes must be the PNG
            // signature and its size the requested 64 by 48.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new ArraySegment<byte>(png, 0, 4));
            using (Bitmap image = new Bitmap(new MemoryStream(png)))
            {
                Assert.Equal(64, image.Width);
                Assert.Equal(48, image.Height);
            }

            // after End the connection's loop reads no more commands and the server closes the connection
            Send(s, TcpCommands.command.End);
            s.ReceiveTimeout = 10000;
            // Receive returns 0 only once the server has closed its side, and the 10-second
            // ReceiveTimeout turns a connection left open into an exception rather than a hang.
            Assert.Equal(0, s.Receive(new byte[1]));
        }
    }

    [Fact]
    public void ACommandThatFailsClosesOnlyItsConnection()
    {
        Assert.NotNull(server.Value);
        using (Socket s = Connect(4530))
        {
            // Text that is not flam3 makes the convert fail, and the connection is expected to
            // close without a reply.
            Send(s, TcpCommands.command.NewConvert(Text("not a flam3 file")));
            s.ReceiveTimeout = 10000;
            Assert.Equal(0, s.Receive(new byte[1]));
        }
        // A fresh connection is still served, so the failure did not stop the listening server.
        using (Socket s = Connect(4530))
        {
            XmlDocument flam4 = new XmlDocument();
            flam4.Load(new MemoryStream(Ask(s, TcpCommands.command.NewConvert(Text(Flam3)), 30000)));
            Assert.Equal("flam4", flam4.DocumentElement.Name);
        }
    }

    [Fact]
    public void ReceiveStreamWaitsForSplitMessagesAndFailsWhenThePeerCloses()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint, so this test
        // needs neither server.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (Socket s = Connect(((IPEndPoint)listener.LocalEndpoint).Port))
        using (Socket peer = listener.AcceptSocket())
        {
            // a 261-byte message whose length prefix arrives in two pieces
            byte[] payload = new byte[261];
            // (byte)(i + 1) wraps at 256, so the payload runs 1 to 255 and then 0 to 5, which
            // catches reordered or dropped bytes.
            for (int i = 0; i < payload.Length; i++)
                payload[i] = (byte)(i + 1);
            MemoryStream got = new MemoryStream();
            // The receive starts as a task before anything is sent, so it is already waiting while
            // the pieces trickle in.
            var receiving = FSharpAsync.StartAsTask(AsyncSockets.ReceiveStreamAsync(s, got), null, null);
            // BitConverter gives the int in host byte order; 261 is 0x105, so on a little-endian
            // host the byte 5 goes alone and the other three follow the pause.
            peer.Send(BitConverter.GetBytes(payload.Length), 0, 1, SocketFlags.None);
            // The pause lets the lone byte arrive by itself, so the receiver must keep reading
            // until all four prefix bytes are in.
            System.Threading.Thread.Sleep(300);
            peer.Send(BitConverter.GetBytes(payload.Length), 1, 3, SocketFlags.None);
            peer.Send(payload);
            Assert.True(receiving.Wait(10000));
            Assert.Equal(payload, got.ToArray());

            // the peer closes after 10 of 100 announced bytes
            peer.Send(BitConverter.GetBytes(100));
            peer.Send(new byte[10]);
            // Shutting down the send side ends the stream 90 bytes short, which the receiver must
            // report as EndOfStreamException rather than keep waiting.
            peer.Shutdown(SocketShutdown.Send);
            Assert.Throws<EndOfStreamException>(() => Run(AsyncSockets.ReceiveStreamAsync(s, new MemoryStream()), 10000));
        }
        listener.Stop();
    }

    static string AskPolicy(string request, bool cutShort = false)
    {
        Assert.NotNull(policyServer.Value);
        using (Socket s = Connect(943))
        {
            // The raw request goes out without a length prefix, and the answer is gathered until
            // the server closes, up to the 4096-byte buffer.
            Run(AsyncSockets.SendBuffersAsync(s, Encoding.UTF8.GetBytes(request), SocketFlags.None), 10000);
            if (cutShort)
                s.Shutdown(SocketShutdown.Send);
            byte[] buf = new byte[4096];
            int received = 0, n;
            // Each read fills buf from offset received, and a return of 0 means the server closed,
            // which ends the loop.
            while ((n = Run(AsyncSockets.ReceiveAsync(s, buf, SocketFlags.None, received), 10000)) > 0)
                received += n;
            return Encoding.UTF8.GetString(buf, 0, received);
        }
    }

    [Fact]
    public void PolicyServerAnswersOnlyThePolicyRequest()
    {
        string policy = AskPolicy("<policy-file-request/>");
        Assert.StartsWith("<?xml", policy);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(policy);
        // The policy grants socket access to port 4530, where the connection server listens.
        Assert.Equal("4530", doc.SelectSingleNode("//grant-to/socket-resource/@port").Value);
        // the same length, but not the request: closed without an answer
        Assert.Equal("", AskPolicy("<policy-file-reqvest/>"));
        // the client stops before the whole request: closed without an answer
        Assert.Equal("", AskPolicy("<policy-file", true));
    }
}
