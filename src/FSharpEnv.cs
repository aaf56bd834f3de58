/*
 * Reports whether the program runs on the Mono runtime, using a flag detected once per process.
 */
using Microsoft.FSharp.Core;
using App.BitMasks;

[CompilationMapping(SourceConstructFlags.Module)]
public static class Environment
{
    [CompilationMapping(SourceConstructFlags.Value)]
    public static bool isMono
    {
        get
        {
            return MonoDetector.MonoRuntime;
        }
    }
}
