/*
 * Checks how main handles bad argument lists, capturing console output to read the error, and
 * which animation segment getMotionSample picks for a given time.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Xunit;

public class ProgramTests
{
    [Theory]
    [InlineData("Invalid resolution!", new[] { "-resolution", "800" })]
    [InlineData("Invalid quality!", new[] { "-quality" })]
    [InlineData("No file to output converted parameter to!", new[] { "-convert", "onlyone" })]
    public void MainReportsABadCommandLine(string error, string[] args)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        int code;
        // The finally block restores Console.Out, so a throwing main still leaves the console as
        // it was.
        try { code = Program.main(args); }
        finally { Console.SetOut(console); }
        Assert.NotEqual(0, code);
        Assert.Contains("Error: " + error, output.ToString());
    }

    [Fact]
    public void MotionSampleIsTheSegmentWhoseSpanHoldsTheTime()
    {
        FlameData.TimeSpan first = new FlameData.TimeSpan(0f, 1f, null, FSharpList<FlameData.XformSpan>.Empty);
        FlameData.TimeSpan second = new FlameData.TimeSpan(1f, 2f, null, FSharpList<FlameData.XformSpan>.Empty);
        FlameData.Animation animation = new FlameData.Animation(ListModule.OfArray(new[] { first, second }));
        Assert.Same(first, FlameData.getMotionSample(0.5f, animation));
        // At time 1, where one span ends and the next starts, the test expects the starting
        // segment; Same requires the very object passed in.
        Assert.Same(second, FlameData.getMotionSample(1f, animation));
    }
}
