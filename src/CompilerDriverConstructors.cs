using System;
using System.IO.Pipes;
using Microsoft.FSharp.Core;

public static partial class CompilerDriver
{
  internal partial class ReadBodyFunc {
    internal ReadBodyFunc(CompilerDriver.CompilerService @this) {
      this.@this = @this;
    }
  }
  internal partial class ReadHeaderFunc {
    internal ReadHeaderFunc(CompilerDriver.CompilerService @this) {
      this.@this = @this;
    }
  }
  public partial class CompilerService {
    // The pipe is named after the device; the kernel compiler (a separate program) connects to it.
    public CompilerService(string deviceName) : this(new NamedPipeServerStream(deviceName, PipeDirection.InOut)) {
      // The constructor does not return until a client connects, so no message is written to an
      // unconnected pipe.
      this.Pipe.WaitForConnection();
    }
  }
}
