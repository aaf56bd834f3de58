/*
 * Renders one flame to an image stream with OpenCL. It collects every device of every platform and
 * keeps the GPUs, or the CPUs if there are no GPUs. Each chosen device gets four uint buffers:
 * random seeds and three zeroed state buffers. A back end built over these devices compiles the
 * kernel for the flame and image size, loads the flame, then runs batches until it reports that
 * the work is done. The accumulated result is flushed, finished with the total sample count and
 * encoded in the requested format.
 */
using System;
using System.IO;
using Cloo;
using static GPUMem;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

[CompilationMapping(SourceConstructFlags.Module)]
public static class Render
{
    /// <summary>
    /// Renders the flame on the OpenCL GPU devices (else the CPU devices) with quality samples per pixel and
    /// writes the image to output in format (an extension: ".png", ".bmp"...); output is left open.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
    public static void traceFlam4(int xdim, int ydim, float quality, Stream output, string format, bool verbose, FlameData.FlameParameter flame)
    {
        FSharpList<ComputePlatform> platforms = SeqModule.ToList<ComputePlatform>(new Core.PlatformEnumerator(null, null, 0, null));
        FSharpList<Tuple<ComputePlatform, ComputeContextPropertyList>> platformProps = ListModule.Zip<ComputePlatform, ComputeContextPropertyList>(platforms, ListModule.Map<ComputePlatform, ComputeContextPropertyList>(new Core.PlatformContextPropsFunc(), platforms));
        // The per-platform lists of (platform, device, properties) are folded into one flat list.
        FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> platsDevsContextProps = ListModule.Fold<FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>>(new Core.PlatformListAppendFunc(), FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>.Empty, ListModule.Map<Tuple<ComputePlatform, ComputeContextPropertyList>, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>>(new Core.PlatformContextToTupleListFunc(), platformProps));
        FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> gpus = ListModule.Filter<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>(new Core.GpuDeviceFilter(), platsDevsContextProps);
        // CPUs are used only when no GPU was found. If neither exists, this list and clDevices are
        // empty.
        FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> chosen = gpus.IsEmpty ? ListModule.Filter<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>(new Core.CpuDeviceFilter(), platsDevsContextProps) : gpus;
        FSharpList<CLDevice> clDevices = SeqModule.ToList<CLDevice>(new Core.CLDeviceSequence(chosen, null, null, 0, null));
        Random rnd = new Random();
        // The four sequences each give one buffer per device, in the order of clDevices, so one
        // index picks a device and all its buffers in the loop below.
        FSharpList<ComputeBuffer<uint>> randSeeds = SeqModule.ToList<ComputeBuffer<uint>>(new Core.RandSeedBufferSequence(clDevices, null, null, 0, null));
        FSharpList<ComputeBuffer<uint>> stateStacks = SeqModule.ToList<ComputeBuffer<uint>>(new Core.StateStackBufferSequence(clDevices, null, null, 0, null));
        FSharpList<ComputeBuffer<uint>> discardStates = SeqModule.ToList<ComputeBuffer<uint>>(new Core.DiscardStateBufferSequence(clDevices, null, null, 0, null));
        FSharpList<ComputeBuffer<uint>> stateStackIndices = SeqModule.ToList<ComputeBuffer<uint>>(new Core.StateStackIndexBufferSequence(clDevices, null, null, 0, null));
        for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
        {
            // every thread starts at node 0, at the bottom of its warp's stack, with nothing to discard
            // (RandomUintSequence runs over 0..count, one more than the buffer holds)
            Core.writeBuffer<uint>(clDevices[index], randSeeds[index], SeqModule.ToArray<uint>(SeqModule.Truncate<uint>((int)randSeeds[index].Count, new Core.RandomUintSequence(rnd, 0, null, 0, 0u))));
            Core.writeBuffer<uint>(clDevices[index], stateStacks[index], new uint[stateStacks[index].Count]);
            Core.writeBuffer<uint>(clDevices[index], discardStates[index], new uint[discardStates[index].Count]);
            Core.writeBuffer<uint>(clDevices[index], stateStackIndices[index], new uint[stateStackIndices[index].Count]);
        }
        // The back end is disposed when the using block ends, also when rendering throws.
        using (Core.Flam4BackEnd backEnd = new Core.Flam4BackEnd(clDevices, randSeeds, discardStates, stateStacks, stateStackIndices))
        {
            backEnd.createKernal(flame, verbose, (long)xdim, (long)ydim);
            backEnd.loadFlame(flame);
            // The samples per batch are the product of the two global sizes times 100.
            long batchSize = Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1] * 100L;
            // This is the number of batches needed for quality samples per pixel, rounded up. For
            // example, a 256×256 global size makes batchSize 6,553,600, and 800×600 at quality
            // 1000 asks for 480,000,000 samples: 73.24 batches, rounded up to 74. Quality 0 gives
            // 0 batches, and renderBatch is then called with 1.
            int numBatches = (int)Math.Ceiling((double)quality * (double)xdim * (double)ydim / (double)batchSize);
            Helper.safePrintfn(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("Rendering %i batches per page on %i device(s)")).Invoke(numBatches).Invoke(clDevices.Length));
            // every page gets one more batch than counted: the first only warms the points up
            int batch = 0;
            // renderBatch receives the per-page count including the warm-up batch and returns
            // false once the work is done. batch counts the calls that returned true across all
            // pages, and is used only for the verbose log.
            while (backEnd.renderBatch(numBatches + 1))
            {
                batch = batch + 1;
                if (verbose)
                    Helper.safePrintfn(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("Batch %i done")).Invoke(batch));
            }
            backEnd.flushPages();
            // The sample total passed on is batchSize × numBatches, which leaves out the warm-up
            // batch.
            backEnd.finishFrame(flame, (float)(batchSize * (long)numBatches));
            // writePng returns a function of the format, which is applied at once.
            backEnd.writePng(output).Invoke(format);
        }
    }
}
