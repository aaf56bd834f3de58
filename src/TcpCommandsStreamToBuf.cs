/*
 * Reads a stream's whole length into a new byte array by running an F# async read synchronously
 * and copying the bytes it gets into the array.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;

public static partial class TcpCommands
{
  public static byte[] streamToBuf(Stream stream)
{
  // The array size comes from Length, so the stream must report one; the read then asks for that
  // many bytes from the current position.
  byte[] buf = ArrayModule.ZeroCreate<byte>((int) stream.Length);
  FSharpAsync.RunSynchronously<Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TcpCommands.StreamBufferFunction(stream, buf)), null, null);
  return buf;
}

  internal partial class StreamBufferFunction
{
  public override FSharpAsync<Unit> Invoke(Unit unitVar)
{
  return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<byte[], Unit>(CommonExtensions.AsyncReadBytes(this.Source, this.buf.Length), new TcpCommands.CopyToBufferFunction(this.buf));
}
}

  internal class CopyToBufferFunction : FSharpFunc<byte[], FSharpAsync<Unit>>
{
    public byte[] buf;
  internal CopyToBufferFunction ( byte[] buf) {
    this.buf = buf;
  }
  public override FSharpAsync<Unit> Invoke(byte[] bytes)
{
  // Only as many bytes as the read returned are copied, so any tail of buf stays zero.
  Array.Copy(bytes, this.buf, bytes.Length);
  return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
}
}
}
