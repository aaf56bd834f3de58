/*
 * Talks to a separate compiler process over a server-side named pipe using length-prefixed
 * messages. CompilerService frames each outgoing payload as a four-byte length followed by the
 * bytes. It reads a reply by building an async that first reads four header bytes, then binds
 * ReadBodyFunc to read that many body bytes. Compile is a strict request/reply exchange on one
 * pipe, and disposal sends an "END" message before closing it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class CompilerDriver
{
  // Closures
  internal class ReturnBufferFunc : FSharpFunc<int, FSharpAsync<byte[]>> {
    public byte[] buf;
    internal ReturnBufferFunc(byte[] buf) {
      this.buf = buf;
    }
    public override FSharpAsync<byte[]> Invoke(int bytesRead) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<byte[]>(this.buf);
    }
  }
  [Serializable]
  internal partial class ReadBodyFunc : FSharpFunc<byte[], FSharpAsync<byte[]>> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public CompilerDriver.CompilerService @this;
    public override FSharpAsync<byte[]> Invoke(byte[] sizeBytes) {
      // The header is decoded with BitConverter, the same converter writeMessage uses for the
      // length, so both sides of the framing share one byte order.
      return CommonExtensions.AsyncReadBytes(this.@this.Pipe, System.BitConverter.ToInt32(sizeBytes, 0));
    }
  }
  [Serializable]
  internal partial class ReadHeaderFunc : FSharpFunc<Unit, FSharpAsync<byte[]>> {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public CompilerDriver.CompilerService @this;
    public override FSharpAsync<byte[]> Invoke(Unit unitVar) {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<byte[], byte[]>(CommonExtensions.AsyncReadBytes(this.@this.Pipe, sizeof(int)), new CompilerDriver.ReadBodyFunc(this.@this));
    }
  }

  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class CompilerService : IDisposable
  {
    internal System.IO.Pipes.NamedPipeServerStream Pipe;
    public CompilerService(System.IO.Pipes.NamedPipeServerStream pipe) {
      this.Pipe = pipe;
    }
    public byte[] Compile(string kernel) {
      byte[] message = Encoding.UTF8.GetBytes(kernel);
      this.writeMessage(message);
      // Waits until the peer has read the whole request before blocking on the reply.
      this.Pipe.WaitForPipeDrain();
      return this.readMessage();
    }
    void System.IDisposable.Dispose() {
      // The peer gets a normal framed "END" message rather than just a broken pipe.
      this.writeMessage(Encoding.UTF8.GetBytes("END"));
      this.Pipe.WaitForPipeDrain();
      this.Pipe.Close();
      this.Pipe.Dispose();
    }
    internal byte[] readMessage() {
      // Delay keeps the read from starting until RunSynchronously runs it; that call then blocks
      // the calling thread until the whole reply body has arrived.
      FSharpAsync<byte[]> readAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<byte[]>(new CompilerDriver.ReadHeaderFunc(this));
      return FSharpAsync.RunSynchronously<byte[]>(readAsync, null, null);
    }
    internal void writeMessage(byte[] msg) {
      byte[] size = BitConverter.GetBytes(msg.Length);
      // The length prefix and payload go out in one Write call. For example, a 10-byte message
      // becomes a 14-byte array whose first four bytes encode 10.
      this.Pipe.Write(ArrayModule.Append<byte>(size, msg), 0, msg.Length + 4);
    }
  }
}
