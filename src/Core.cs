/*
 * Drives an OpenCL flame renderer through the Cloo bindings. Platform and device generators wrap
 * each selected device in a CLDevice with its own context and command queue. Flam4BackEnd holds
 * the per-device state buffers and three programs per device: a generated iterate kernel with a
 * renderBatch entry, postProcess and clearBuffer. createKernal must run first: it sizes the
 * program arrays, creates the BufferManager and builds the programs, one device at a time in the
 * isMono branch and with Parallel.For otherwise. finishFrame then tone-maps each page that
 * BufferManager hands out on device 0, flushPages waits for the device queues and offload tasks,
 * and writePng captures the output buffers for a PNG writer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using Cloo;
using static FlameData;
using static GPUMem;
using static CompilerDriver;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;

public static partial class Core
{
    /// <summary>
    /// Forwards to App.BitMasks.BitMaskTables on every read instead of keeping a field of its own.
    /// </summary>
    public static long[] renderBatchLocalSize
    {
        get { return App.BitMasks.BitMaskTables.RenderBatchLocalSize; }
    }

    /// <summary>
    /// RandSeedBufferSequence, StateStackBufferSequence, DiscardStateBufferSequence,
    /// StateStackIndexBufferSequence and RandomUintSequence multiply elements [0] and [1] of this
    /// array to size their buffers or ranges, so it needs at least two entries.
    /// </summary>
    public static long[] renderBatchGlobalSize
    {
        get { return App.BitMasks.BitMaskTables.RenderBatchGlobalSize; }
    }

    /// <summary>
    /// Builds the three programs for device n and stores them in slot n of clRenderBatchProgram,
    /// clPostProcessProgram and clClearBufferProgram, so those arrays must already be sized to the
    /// device count, as createKernal does before calling it. Each source is first compiled to a
    /// device binary by the device's compiler service, and the ComputeProgram is created from that
    /// binary. A call writes only slot n, which lets the Parallel.For in createKernal run one call
    /// per device at the same time. A ComputeException in one build is logged and the next build
    /// still runs.
    /// </summary>
    internal static void BuildDeviceKernels(Flam4BackEnd backEnd, FlameParameter flame, bool verbose, string defines, int numPages, int n)
    {
        // devices is an F# list, so indexing walks from the head; n runs from 0 to devices.Length
        // - 1.
        CLDevice device = backEnd.devices[n];
        // The iterate kernel text is generated for this flame and this device; numPages goes to
        // the generator and is also defined as PAGE_LOOKUP_TABLE_LENGTH below.
        string kernelSource = GenerateKernel.generateIterateKernel<int>(flame, device.Device, numPages);
        string warpSize;
        // The name is compared by exact ordinal match: that one platform name gets a warp size of
        // 64, and every other name, including one that differs only in case, gets 32.
        if (string.Equals(device.Platform.Name, "ATI Stream"))
            warpSize = "#define WARP_SIZE 64\n";
        else
            warpSize = "#define WARP_SIZE 32\n";
        // Defines come first so every macro is declared before the generated kernel text uses it.
        // With numPages 8 the middle piece is "#define PAGE_LOOKUP_TABLE_LENGTH 8\n", so the
        // source reads: shared defines, then WARP_SIZE, then that line, then the kernel.
        string source = defines + warpSize + PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string>("#define PAGE_LOOKUP_TABLE_LENGTH %i\n")).Invoke(numPages) + kernelSource;
        // Builds a curried formatter for the progress label; the format takes two ints and then a
        // string, in that order.
        FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>> labelFormat = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>, Unit, string, string, Tuple<int, int, string>>("Device %i of %i (%s)"));
        // InvokeFast applies all three arguments through the DeviceLabelCurriedFuncB wrapper. The
        // device number is made 1-based, so n 0 with two devices gives "Device 1 of 2 (name)".
        string label = FSharpFunc<int, int>.InvokeFast<string, string>(new DeviceLabelCurriedFuncB(labelFormat), n + 1, backEnd.devices.Length, device.Device.Name);
        Helper.safePrintfn(label);
        // The device list names only this device, so each program below is created for this one
        // device of its context.
        List<ComputeDevice> deviceList = new List<ComputeDevice>();
        deviceList.Add(device.Device);
        // deviceCollection is the read-only form of the same one-device list; only the
        // clear-buffer program is created from it.
        ReadOnlyCollection<ComputeDevice> deviceCollection = new ReadOnlyCollection<ComputeDevice>(deviceList);
        List<byte[]> binaries;
        // Each of the three builds has its own try, so a failed render program does not stop the
        // post-process and clear programs from being built.
        try
        {
            binaries = new List<byte[]>();
            // Service.Value needs the option to hold a compiler service. CLDeviceFactory creates
            // one only when Environment.isMono is false, and that is the only case in which
            // createKernal calls this method.
            binaries.Add(device.Service.Value.Compile(source));
            // The program is made from the compiled binary, not from source text. It is stored in
            // its slot before Build so the catch block below can ask the same object for its build
            // log.
            backEnd.clRenderBatchProgram[n] = new ComputeProgram(device.Context, binaries, deviceList);
            // No build options are passed here, unlike the isMono branch of createKernal, which
            // passes its relaxed-math flag string.
            backEnd.clRenderBatchProgram[n].Build(null, null, null, new IntPtr(0));
            if (verbose)
            {
                // Only a successful build reaches this line, so in verbose mode the source is
                // printed once; a failed build prints it from the catch block instead.
                Helper.safePrintfn(source); //print outs generated kenal.
            }
        }
        catch (ComputeException)
        {
            // On a build failure the whole source is printed before the build log, so the log can
            // be read against the exact text that was built.
            Helper.safePrintfn(source);
            Helper.safePrintfn(backEnd.clRenderBatchProgram[n].GetBuildLog(device.Device));
        }
        try
        {
            #region post process kernal
            // Tone-maps one float4 per work item in place. It takes k = y*globalWidth+x and
            // touches only k below pageSize/16. It computes a = brightness*log(1+k2*w) with k2 =
            // xDim*yDim/(numIters*area), then scales rgb by a/w. Example: brightness 1, k2 1 and w
            // about 1.718 give a about 1, so rgb is scaled by about 0.582 and alpha becomes
            // min(1^(1/gamma), 1) = 1. When w is 0, a/w is 0/0, rgba.x is not finite, and all four
            // channels are written as 0.
            string postprocsource = @"
kernel void postProcess(global float4* buffer, int xDim, int yDim, int pageSize, float xDimension, float yDimension, float brightness, float gamma, float vibrancy,float numIters)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    int k = y*get_global_size(0)+x;
    if (k < pageSize/16)
    {
        float k1 = brightness;
        float area = fabs(xDimension*yDimension);
        float k2 = ((float)(xDim*yDim))/(numIters*area);
        float4 rgba = buffer[k];
        float a = (k1* native_log(1.0f+k2*rgba.w));
        float ls = a/rgba.w;
        rgba.x = ls*rgba.x;
        rgba.y = ls*rgba.y;
        rgba.z = ls*rgba.z;
        float alpha = native_powr(a, 1.0f/gamma-1.0f);
        ls = vibrancy*alpha;
        rgba.x = ls*rgba.x+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.x),1.0f/gamma),rgba.x);
        rgba.y = ls*rgba.y+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.y),1.0f/gamma),rgba.y);
        rgba.z = ls*rgba.z+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.z),1.0f/gamma),rgba.z);
        alpha = native_powr(a, 1.0f/gamma);
        alpha = min(alpha,1.0f);
        if (isfinite(rgba.x))
        {
            buffer[k].x=rgba.x;
            buffer[k].y=rgba.y;
            buffer[k].z=rgba.z;
            buffer[k].w=alpha;
        }
        else
        {
            buffer[k].x=0.0f;
            buffer[k].y=0.0f;
            buffer[k].z=0.0f;
            buffer[k].w=0.0f;
        }
    }
}
";
            #endregion
            // A new list is made so the render binary is not passed along with the post-process
            // binary.
            binaries = new List<byte[]>();
            binaries.Add(device.Service.Value.Compile(postprocsource));
            // Stored before Build so that the catch block can read the build log from this same
            // program object.
            backEnd.clPostProcessProgram[n] = new ComputeProgram(device.Context, binaries, deviceList);
            backEnd.clPostProcessProgram[n].Build(null, null, null, new IntPtr(0));
        }
        catch (ComputeException)
        {
            // Unlike the render program, a failed post-process build prints only the build log,
            // not the kernel source.
            Helper.safePrintfn(backEnd.clPostProcessProgram[n].GetBuildLog(device.Device));
        }
        try
        {
            #region clear buffer kernel
            // clearBuffer zeroes the float4 at row-major index y*xdim+x, so work item (3, 2) with
            // xdim 100 clears element 203. Work items with x at or past xdim, or y at or past
            // ydim, do nothing, so the launch can cover more work items than pixels.
            string clearbuffsource = @"
kernel void clearBuffer(global float4* buffer, int xdim, int ydim)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    if ((x < xdim) && (y < ydim))
    {
        buffer[y*xdim+x] = (float4)(0.0f,0.0f,0.0f,0.0f);
    }
}
";
            #endregion
            binaries = new List<byte[]>();
            binaries.Add(device.Service.Value.Compile(clearbuffsource));
            // These read-only collections carry the same single binary and single device as the
            // List overloads used for the other two programs.
            ReadOnlyCollection<byte[]> binaryCollection = new ReadOnlyCollection<byte[]>(binaries);
            backEnd.clClearBufferProgram[n] = new ComputeProgram(device.Context, binaryCollection, deviceCollection);
            backEnd.clClearBufferProgram[n].Build(null, null, null, new IntPtr(0));
        }
        catch (ComputeException)
        {
            // As with post-process, only the build log is printed for a failed clear-buffer build.
            Helper.safePrintfn(backEnd.clClearBufferProgram[n].GetBuildLog(device.Device));
        }
    }

    [Serializable]
    public partial class Flam4BackEnd : IDisposable
    {
        /// <summary>
        /// The four uint buffer lists are set once by the constructor and read back through the
        /// matching internal cl- properties.
        /// </summary>
        internal FSharpList<ComputeBuffer<uint>> stateStacks;
        internal FSharpList<ComputeBuffer<uint>> stateStackIndices;
        internal FSharpList<ComputeBuffer<uint>> randSeeds;
        internal FSharpList<ComputeBuffer<uint>> discardStates;
        /// <summary>
        /// This order is the index order of every per-device array and list: slot n of a program
        /// array belongs to devices[n].
        /// </summary>
        internal FSharpList<CLDevice> devices;
        /// <summary>
        /// Null until createKernal creates it. finishFrame, flushPages, writePng and
        /// PageRedirectionBufferFactory all dereference it, so createKernal must run before any of
        /// them.
        /// </summary>
        internal BufferManager bufferManager;
        /// <summary>
        /// One int buffer per device, created by createKernal from bufferManager.slices.
        /// </summary>
        internal FSharpList<ComputeBuffer<int>> bufferPageRedirectionList;
        internal FSharpList<ComputeBuffer<float>> pointBuffer;
        internal FSharpList<ComputeBuffer<float>> flatFlame;
        /// <summary>
        /// Image width and height in pixels, zero until createKernal stores its xdim and ydim.
        /// finishFrame passes them to postProcess, and writePng passes them to the PNG writer.
        /// </summary>
        internal long xdimension;
        internal long ydimension;
        /// <summary>
        /// Transform node count. PointBufferSequence and RandomFloatSequence read it only when they
        /// are enumerated, so it must be set before those sequences run.
        /// </summary>
        internal int numXformNodes;
        /// <summary>
        /// Per-device palette memory, typed as ComputeMemory because PaletteImageSequence yields
        /// either an image or a float buffer depending on whether the device supports images.
        /// </summary>
        internal FSharpList<ComputeMemory> paletteImage;
        internal int paletteLength;
        /// <summary>
        /// renderBatch kernels per device; RenderBatchKernelSequence creates one kernel of that
        /// name from each entry of clRenderBatchProgram.
        /// </summary>
        internal FSharpList<ComputeKernel> clRenderBatchKernel;
        /// <summary>
        /// After createKernal each program array has one slot per device, indexed like devices.
        /// </summary>
        internal ComputeProgram[] clClearBufferProgram;
        internal ComputeProgram[] clPostProcessProgram;
        internal ComputeProgram[] clRenderBatchProgram;

        /// <summary>
        /// Stores the device list and the four per-device uint buffer lists. Every other field
        /// starts empty or zero: bufferManager null, zero image size, empty lists and zero-length
        /// program arrays. Kernel sequences therefore yield nothing until createKernal has sized
        /// the program arrays.
        /// </summary>
        public Flam4BackEnd(FSharpList<CLDevice> clDevices, 
                            FSharpList<ComputeBuffer<uint>> clRandSeeds, 
                            FSharpList<ComputeBuffer<uint>> clDiscardStates, 
                            FSharpList<ComputeBuffer<uint>> clStateStacks, 
                            FSharpList<ComputeBuffer<uint>> clStateStackIndices)
        {
            this.devices = clDevices;
            this.randSeeds = clRandSeeds;
            this.discardStates = clDiscardStates;
            this.stateStacks = clStateStacks;
            this.stateStackIndices = clStateStackIndices;
            bufferManager = null;
            bufferPageRedirectionList = FSharpList<ComputeBuffer<int>>.Empty;
            pointBuffer = FSharpList<ComputeBuffer<float>>.Empty;
            flatFlame = FSharpList<ComputeBuffer<float>>.Empty;
            xdimension = 0;
            ydimension = 0;
            numXformNodes = 0;
            paletteImage = FSharpList<ComputeMemory>.Empty;
            paletteLength = 0;
            clRenderBatchKernel = FSharpList<ComputeKernel>.Empty;
            clClearBufferProgram = new ComputeProgram[]{};
            clPostProcessProgram = new ComputeProgram[]{};
            clRenderBatchProgram = new ComputeProgram[]{};
        }

        /// <summary>
        /// The only public accessor of the device list; the other accessors are internal.
        /// </summary>
        public FSharpList<CLDevice> clDevices
        {
            get { return this.devices; }
        }

        internal FSharpList<ComputeBuffer<uint>> clRandSeeds
        {
            get { return this.randSeeds; }
        }

        internal FSharpList<ComputeBuffer<uint>> clDiscardStates
        {
            get { return this.discardStates; }
        }

        internal FSharpList<ComputeBuffer<uint>> clStateStacks
        {
            get { return this.stateStacks; }
        }

        internal FSharpList<ComputeBuffer<uint>> clStateStackIndices
        {
            get { return this.stateStackIndices; }
        }

        /// <summary>
        /// Stores the image size, gives each program array one null slot per device, builds the
        /// shared preprocessor defines, creates the BufferManager and the page-redirection buffers,
        /// then builds every device's three programs. It must run before finishFrame, flushPages,
        /// writePng or any kernel sequence, since all of them rely on what it sets. Calling it
        /// again replaces the arrays and the BufferManager with new ones.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1, 1 })]
        public void createKernal(FlameParameter flame, bool verbose, long xdim, long ydim)
        {
            this.xdimension = xdim; this.ydimension = ydim;
            // The arrays are replaced rather than cleared, so every slot starts as null for this
            // round of builds.
            clRenderBatchProgram = ArrayModule.Create<ComputeProgram>(clDevices.Length, null);
            clClearBufferProgram = ArrayModule.Create<ComputeProgram>(clDevices.Length, null);
            clPostProcessProgram = ArrayModule.Create<ComputeProgram>(clDevices.Length, null);
            // Formats the shared defines with 1024 in the first line, giving "#define
            // NUM_POINTS_PER_NODE 1024" followed by BLOCK_SIZE 64 and MAX_ITERATIONS 100, each
            // line ending in CR LF.
            string defines = PrintfModule.PrintFormatToStringThen<FSharpFunc<long, string>>(new PrintfFormat<FSharpFunc<long, string>, Unit, string, string>("#define NUM_POINTS_PER_NODE %i\r\n#define BLOCK_SIZE 64\r\n#define MAX_ITERATIONS 100\r\n")).Invoke(1024L);
            PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format1 = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Compiling...");
            // Printed once, before any device starts building.
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, format1);
            // This must come before the redirection buffers below, because their factory reads
            // bufferManager.slices. clClearBufferProgram is passed while all its slots are still
            // null; the builds further down fill those slots in the same array object.
            this.bufferManager = new BufferManager(new BufferRequest(xdim, ydim, (long)4, 0L, 0L), clDevices, clClearBufferProgram);
            // Maps each device, in list order, to its own read-only int buffer, so the resulting
            // list lines up with devices.
            this.bufferPageRedirectionList = ListModule.Map<CLDevice, ComputeBuffer<int>>(new PageRedirectionBufferFactory(this), clDevices);
            // The slice count becomes numPages for the generator and PAGE_LOOKUP_TABLE_LENGTH in
            // the source, cast to int because the generator parameter is an int.
            int pageSize = (int)this.bufferManager.slices;
            // When Environment.isMono is true, the devices are built one after another from source
            // text without the compiler service; otherwise BuildDeviceKernels runs for all devices
            // in parallel.
            if (Environment.isMono)
            {
                // endz is the last index, so the inclusive loop visits each device once.
                for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
                {
                    //attempts to compile a kernal that can run on each device.
                    string kernelSource = GenerateKernel.generateIterateKernel<int>(flame, this.clDevices[index].Device, pageSize);
                    // Assembled in the same order as in BuildDeviceKernels: shared defines, the
                    // warp size for the platform name, the page lookup length, then the kernel
                    // text.
                    string source = defines + (string.Equals(clDevices[index].Platform.Name, "ATI Stream") ? "#define WARP_SIZE 64\n" : "#define WARP_SIZE 32\n") +
                        PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string>("#define PAGE_LOOKUP_TABLE_LENGTH %i\n")).Invoke(pageSize) +
                         kernelSource;
                    // Applies the label arguments one at a time; index + 1 makes the printed
                    // device number 1-based.
                    string str = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>, Unit, string, string, Tuple<int, int, string>>("Device %i of %i (%s)")).Invoke(index + 1).Invoke(clDevices.Length).Invoke(this.clDevices[index].Device.Name);
                    Helper.safePrintfn(str);
                    // compdev limits each Build call in this branch to this one device.
                    List<ComputeDevice> devlst = new List<ComputeDevice>();
                    devlst.Add(clDevices[index].Device);
                    var compdev = new ReadOnlyCollection<ComputeDevice>(devlst);
                    try
                    {
                        // In this branch the program is created straight from source text, so no
                        // compiler service is needed.
                        this.clRenderBatchProgram[index] = new ComputeProgram(this.clDevices[index].Context, source);
                        // These flags relax float rules: denormals are treated as zero,
                        // multiply-add may be fused, signed zeros are ignored and math is relaxed.
                        // Results can therefore differ slightly from the parallel branch, whose
                        // builds pass no options.
                        this.clRenderBatchProgram[index].Build(compdev, "-cl-strict-aliasing -cl-single-precision-constant -cl-denorms-are-zero -cl-mad-enable -cl-no-signed-zeros -cl-fast-relaxed-math", (ComputeProgramBuildNotifier)null, new IntPtr(0));
                        if (verbose)
                        {
                            Helper.safePrintfn(source); //print outs generated kenal.
                        }

                    }

                    catch (Exception ex)
                    {
                        // Only a ComputeException is logged. Any other exception is rethrown and
                        // ends createKernal before the remaining devices are built.
                        if (ex is ComputeException)
                        {
                            Helper.safePrintfn(source);
                            Helper.safePrintfn(clRenderBatchProgram[index].GetBuildLog(clDevices[index].Device));
                        }
                        else throw;
                    }
                    try
                    {
                        #region post process kernal
                        // Same kernel text as in BuildDeviceKernels. After the log scaling, each
                        // channel c becomes vibrancy*a^(1/gamma-1)*c plus
                        // (1-vibrancy)*sign(c)*|c|^(1/gamma). With vibrancy 1 only the first term
                        // remains; with vibrancy 0 each channel is only gamma-corrected, and
                        // copysign keeps the sign of negative channels. Example: gamma 2, a 4 and
                        // c 2 at vibrancy 1 give 4^(-0.5)*2 = 1.
                        string postprocsource = @"
kernel void postProcess(global float4* buffer, int xDim, int yDim, int pageSize, float xDimension, float yDimension, float brightness, float gamma, float vibrancy,float numIters)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    int k = y*get_global_size(0)+x;
    if (k < pageSize/16)
    {
        float k1 = brightness;
        float area = fabs(xDimension*yDimension);
        float k2 = ((float)(xDim*yDim))/(numIters*area);
        float4 rgba = buffer[k];
        float a = (k1* native_log(1.0f+k2*rgba.w));
        float ls = a/rgba.w;
        rgba.x = ls*rgba.x;
        rgba.y = ls*rgba.y;
        rgba.z = ls*rgba.z;
        float alpha = native_powr(a, 1.0f/gamma-1.0f);
        ls = vibrancy*alpha;
        rgba.x = ls*rgba.x+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.x),1.0f/gamma),rgba.x);
        rgba.y = ls*rgba.y+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.y),1.0f/gamma),rgba.y);
        rgba.z = ls*rgba.z+(1.0f-vibrancy)*copysign(native_powr(fabs(rgba.z),1.0f/gamma),rgba.z);
        alpha = native_powr(a, 1.0f/gamma);
        alpha = min(alpha,1.0f);
        if (isfinite(rgba.x))
        {
            buffer[k].x=rgba.x;
            buffer[k].y=rgba.y;
            buffer[k].z=rgba.z;
            buffer[k].w=alpha;
        }
        else
        {
            buffer[k].x=0.0f;
            buffer[k].y=0.0f;
            buffer[k].z=0.0f;
            buffer[k].w=0.0f;
        }
    }
}
";
                        #endregion
                        this.clPostProcessProgram[index] = new ComputeProgram(this.clDevices[index].Context, postprocsource);
                        // Same flags and the same one-device restriction as the render program of
                        // this branch.
                        this.clPostProcessProgram[index].Build(compdev, "-cl-strict-aliasing -cl-single-precision-constant -cl-denorms-are-zero -cl-mad-enable -cl-no-signed-zeros -cl-fast-relaxed-math", (ComputeProgramBuildNotifier)null, new IntPtr(0));

                    }
                    catch (Exception ex)
                    {
                        // As in the parallel branch, only the build log is printed for a failed
                        // post-process build, and any other exception type propagates.
                        if (ex is ComputeException)
                        {
                            Helper.safePrintfn(clPostProcessProgram[index].GetBuildLog(clDevices[index].Device));
                        }
                        else throw;
                    }
                    try
                    {
                        #region clear buffer kernel

                        // Same clear kernel as in BuildDeviceKernels; its bounds check is what
                        // allows the launch to exceed the image size.
                        string clearbuffsource = @"
kernel void clearBuffer(global float4* buffer, int xdim, int ydim)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    if ((x < xdim) && (y < ydim))
    {
        buffer[y*xdim+x] = (float4)(0.0f,0.0f,0.0f,0.0f);
    }
}
";
                        #endregion
                        this.clClearBufferProgram[index] = new ComputeProgram(this.clDevices[index].Context, clearbuffsource);
                        this.clClearBufferProgram[index].Build(compdev, "-cl-strict-aliasing -cl-single-precision-constant -cl-denorms-are-zero -cl-mad-enable -cl-no-signed-zeros -cl-fast-relaxed-math", (ComputeProgramBuildNotifier)null, new IntPtr(0));

                    }
                    catch (Exception ex)
                    {
                        if (ex is ComputeException)
                        {
                            Helper.safePrintfn(clClearBufferProgram[index].GetBuildLog(clDevices[index].Device));
                        }
                        else throw;
                    }

                }

            }
            else
            Parallel.For(0, clDevices.Length, new Action<int>(delegate(int obj)
                {
                    // Each iteration builds only slot obj of the three arrays, so no two
                    // iterations write the same slot. Parallel.For returns after every iteration
                    // has finished, and an exception escaping any iteration reaches the caller
                    // wrapped in an AggregateException.
                    BuildDeviceKernels(this, flame , verbose, defines, pageSize, obj);
                }));
        }
        /// <summary>
        /// Tone-maps the accumulated image one page at a time on device 0. It asks bufferManager
        /// for a page, runs postProcess over bufferManager.deviceBuffers[0], waits for the queue,
        /// and repeats until an empty page list comes back. numIters is the kernel's iteration
        /// count and divides the pixel count in k2. createKernal must have run, because the kernel
        /// comes from clPostProcessProgram[0].
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public void finishFrame(FlameParameter flame, float numIters)
        {
            bufferManager.resetBatchCount();
            #region extrapolated loop
            /*
             * The challenge here is that this loop maintains a mutable data structure between iterations.
             * Infinite lists would solve the issue nicely but are not available in many .NET languages.
             * The internal reference is instead used to store the mutable data structue, and since the 
             * last iteration both discards the data and will aways return an empty temporary collection
             * (making the if statement redundant) this is safe. In most cases it may make more sense to
             * just re-code as an iterative loop.
             */
            #endregion
            FSharpList<PageDescription> list = bufferManager.getSinglePage(new BufferData(true, true, new ReplaceBufferPagesFunc(bufferManager)), 1, 0, true).Item1;
            // The reference cell holds the current page list. Each pass replaces its contents with
            // the result of the next request, and the loop stops when that list is empty, so an
            // empty first request does no post-processing at all.
            FSharpRef<FSharpList<PageDescription>> pages = new FSharpRef<FSharpList<PageDescription>>(list);

            while (true)
            {

                int length = pages.contents.Length;
                if (length == 0)
                    break;

                // A new kernel is created for every page and disposed after its run. Only device
                // 0's post-process program is used, whatever the device count.
                ComputeKernel kernel = clPostProcessProgram[0].CreateKernel("postProcess");

                // Argument indices must follow the postProcess signature: buffer, xDim, yDim,
                // pageSize, xDimension, yDimension, brightness, gamma, vibrancy, numIters.
                kernel.SetMemoryArgument(0, (ComputeMemory)bufferManager.deviceBuffers[0]);
                kernel.SetValueArgument<int>(1, (int)this.xdimension);
                kernel.SetValueArgument<int>(2, (int)this.ydimension);
                // The kernel processes only indices below this value divided by 16.
                kernel.SetValueArgument<int>(3, (int)this.bufferManager._pageSize);
                // Width and height are the Euclidean lengths of the (a, b, c) and (e, f, g)
                // coefficient triples of the coverage affine. Coefficients a 3, b 4 and c 0 give a
                // width of 5, and the kernel receives 10 after the doubling below.
                FlameData.Affine coverage = flame.viewportValue.minimumCoverageValue;
                float width = (float)Math.Sqrt(coverage.coefficientAValue * coverage.coefficientAValue + coverage.coefficientBValue * coverage.coefficientBValue + coverage.coefficientCValue * coverage.coefficientCValue);
                float height = (float)Math.Sqrt(coverage.coefficientEValue * coverage.coefficientEValue + coverage.coefficientFValue * coverage.coefficientFValue + coverage.coefficientGValue * coverage.coefficientGValue);
                // Both lengths are doubled before they reach the kernel, where the absolute value
                // of their product is the area used in k2.
                kernel.SetValueArgument<float>(4, width * 2f);
                kernel.SetValueArgument<float>(5, height * 2f);
                // Brightness, gamma and vibrancy come from the flame's gamut and feed the log
                // scaling and the gamma blend in postProcess.
                kernel.SetValueArgument<float>(6, flame.gamutValue.brightnessValue);
                kernel.SetValueArgument<float>(7, flame.gamutValue.gammaValue);
                kernel.SetValueArgument<float>(8, flame.gamutValue.vibrancyValue);
                // numIters is in the denominator of k2, so doubling it halves k2 and lowers a for
                // the same accumulated counts.
                kernel.SetValueArgument<float>(9, numIters);
                // Work groups are 32 by 4, or 128 items. The 2048 by 2048 global range divides
                // evenly by both and gives 4,194,304 work items, of which only those with k below
                // pageSize/16 write anything.
                long[] localSize = new long[]
    {
        32L,
        4L
    };
                long[] globalSize = new long[]
    {
        2048L,
        2048L
    };
                // Prints the 1-based page number and the total slice count, so AbsolutePage 0 with
                // 4 slices prints "Post processing page 1 of 4".
                FSharpFunc<int, FSharpFunc<long, Unit>> printPage = PrintfModule.PrintFormatLineToTextWriter(Console.Out, new PrintfFormat<FSharpFunc<int, FSharpFunc<long, Unit>>, TextWriter, Unit, Unit, Tuple<int, long>>("Post processing page %i of %i"));
                FSharpFunc<int, long>.InvokeFast<Unit>(new PostProcessPageFunc(printPage), pages.contents[0].AbsolutePage + 1, bufferManager.slices);
                // Finish blocks until the kernel completes, so the page is fully processed before
                // the kernel is disposed and before the next page is requested from bufferManager.
                clDevices[0].Queue.Execute(kernel, null, globalSize, localSize, null);
                clDevices[0].Queue.Finish();
                kernel.Dispose();
                // Requests the next page with the same arguments as the first request.
                // ReplaceBufferPagesFuncB makes the same offLoadBuffersReplace call as
                // ReplaceBufferPagesFunc.
                pages.contents = bufferManager.getSinglePage(new BufferData(
                    true, true,
                    new ReplaceBufferPagesFuncB(bufferManager)), 
                    1, 0, true).Item1;
            }
        }
        #region Flush Pages
        /// <summary>
        /// Waits for each device's queue, asks bufferManager to offload that device's buffers with
        /// accumulation, then waits on every device's staging task. All offloads are requested in
        /// the first loop before any staging task is awaited in the second, so waiting on one
        /// device does not hold back another device's offload request.
        /// </summary>
        public void flushPages()
        {
            for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
            {
                // Finish makes sure the device's queued work has completed before its buffers are
                // offloaded.
                clDevices[index].Queue.Finish();
                bufferManager.offLoadBuffersAccum(index);
            }
            for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
            {
                // stagingBufferTask is indexed per device, in the same order as clDevices.
                bufferManager.stagingBufferTask[index].Wait();
            }
        }
        #endregion
        /// <summary>
        /// Logs the stream, fetches bufferManager's output buffers, and returns a function that
        /// writes them as a PNG when it is given a format string. The output buffers and dimensions
        /// are read at this call, not when the returned function runs.
        /// </summary>
        public FSharpFunc<string, Unit> writePng(Stream fileName)
        {
            // %A prints the stream object's structured text form, not any file contents.
            PrintfFormat<FSharpFunc<Stream, Unit>, TextWriter, Unit, Unit, Stream> format = new PrintfFormat<FSharpFunc<Stream, Unit>, TextWriter, Unit, Unit, Stream>("%A");
            PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<Stream, Unit>>(Console.Out, format).Invoke(fileName);
            float[][] output = this.bufferManager.outputBuffers();
            long xdim = this.xdimension;
            long ydim = this.ydimension;
            return
            (FSharpFunc<string, Unit>)
            new PngWriter(fileName, output, xdim, ydim);
        }
    }

    #region Cloo specific Static Utility functions
    /// <summary>
    /// Lazy sequence over every OpenCL platform that ComputePlatform.Platforms reports. pc records
    /// the state: 0 not started, 2 enumerator created, 3 a platform was just yielded, 4 finished.
    /// Close and CheckClose treat pc 1 like 4.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PlatformEnumerator : GeneratedSequenceBase<ComputePlatform>
    {
        public ComputePlatform platform;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ComputePlatform> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputePlatform current;
        public PlatformEnumerator(ComputePlatform platform, IEnumerator<ComputePlatform> @enum, int pc, ComputePlatform current)
        {
            this.platform = platform;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<ComputePlatform> next)
        {
            if (this.pc != 4)
            {
                // resume is false only on entry with pc 2, in which case MoveNext is skipped and
                // the sequence finishes.
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    // On the call after a yield, the previous platform is cleared before the
                    // enumerator advances.
                    this.platform = null;
                }
                else if (this.pc != 2)
                {
                    // On the first call the platform enumerator is fetched here, so the platform
                    // list is read when enumeration starts rather than when the object is built.
                    this.@enum = ComputePlatform.Platforms.GetEnumerator();
                    this.pc = 2;
                }
                // Returns 1 with current set for each platform; when MoveNext is false, control
                // falls through to the finishing steps.
                if (resume && this.@enum.MoveNext())
                {
                    this.platform = this.@enum.Current;
                    this.pc = 3;
                    this.current = this.platform;
                    return 1;
                }
                // The sequence is marked finished before disposal, so a later Close sees pc 4 and
                // does not dispose the enumerator a second time.
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputePlatform>>(this.@enum);
                this.@enum = null;
            }
            // Every finishing call, including later calls made with pc already 4, clears current
            // and returns 0.
            this.current = null;
            return 0;
        }
        /// <summary>
        /// Disposes the platform enumerator only if enumeration started and did not finish, then
        /// leaves the sequence in the finished state.
        /// </summary>
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputePlatform>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        /// <summary>
        /// True while an enumerator may still be open, so there is something for Close to dispose.
        /// </summary>
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override ComputePlatform LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<ComputePlatform> GetFreshEnumerator()
        {
            // Each enumeration starts a new instance at pc 0, so separate enumerations never share
            // a position.
            return new PlatformEnumerator(null, null, 0, null);
        }
    }
    /// <summary>
    /// Maps a platform to a new ComputeContextPropertyList for that platform.
    /// </summary>
    [Serializable]
    internal class PlatformContextPropsFunc : FSharpFunc<ComputePlatform, ComputeContextPropertyList>
    {
        internal PlatformContextPropsFunc()
        {
        }
        public override ComputeContextPropertyList Invoke(ComputePlatform platform)
        {
            return new ComputeContextPropertyList(platform);
        }
    }
    /// <summary>
    /// Concatenates two lists of platform, device and property tuples, keeping their order: [t1]
    /// and [t2, t3] give [t1, t2, t3].
    /// </summary>
    [Serializable]
    internal class PlatformListAppendFunc : OptimizedClosures.FSharpFunc<FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>>
    {
        internal PlatformListAppendFunc()
        {
        }
        public override FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> Invoke(FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> last, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> next)
        {
            return Operators.op_Append<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>(last, next);
        }
    }

    /// <summary>
    /// Lazy sequence yielding one (platform, device, property list) tuple per device of the
    /// captured platform, with the same pc states as PlatformEnumerator. Every tuple shares the
    /// same property list object.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PlatformDeviceContextSequence : GeneratedSequenceBase<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>
    {
        public ComputePlatform platform;
        public ComputeContextPropertyList contextProps;
        public ComputeDevice device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ComputeDevice> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> current;
        public PlatformDeviceContextSequence(ComputePlatform platform, ComputeContextPropertyList contextProps, ComputeDevice device, IEnumerator<ComputeDevice> @enum, int pc, Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> current)
        {
            this.platform = platform;
            this.contextProps = contextProps;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    // platform.Devices is read when enumeration starts, so the captured platform
                    // must be non-null by then.
                    this.@enum = this.platform.Devices.GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    // A new tuple is built for each device; only the device element changes from
                    // one tuple to the next.
                    this.current = Tuple.Create<ComputePlatform, ComputeDevice, ComputeContextPropertyList>(this.platform, this.device, this.contextProps);
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> GetFreshEnumerator()
        {
            // Keeps the captured platform and properties but resets the device, enumerator and
            // state, so each enumeration lists the devices again.
            return new PlatformDeviceContextSequence(this.platform, this.contextProps, null, null, 0, null);
        }
    }

    /// <summary>
    /// Unpacks a platform and its property list and forces the device sequence into an F# list, so
    /// the platform's devices are read once, at this call.
    /// </summary>
    [Serializable]
    internal class PlatformContextToTupleListFunc : FSharpFunc<Tuple<ComputePlatform, ComputeContextPropertyList>, FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>>
    {
        internal PlatformContextToTupleListFunc()
        {
        }
        public override FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> Invoke(Tuple<ComputePlatform, ComputeContextPropertyList> tupledArg)
        {
            ComputePlatform platform = tupledArg.Item1;
            ComputeContextPropertyList contextProps = tupledArg.Item2;
            return SeqModule.ToList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>>(new PlatformDeviceContextSequence(platform, contextProps, null, null, 0, null));
        }
    }
  
    /// <summary>
    /// Keeps a tuple only when its device type compares equal to Gpu.
    /// </summary>
    [Serializable]
    internal class GpuDeviceFilter : FSharpFunc<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, bool>
    {
        internal GpuDeviceFilter()
        {
        }
        public override bool Invoke(Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> tupledArg)
        {
            return tupledArg.Item2.Type == ComputeDeviceTypes.Gpu;
        }
    }
    /// <summary>
    /// Keeps a tuple only when its device type compares equal to Cpu.
    /// </summary>
    [Serializable]
    internal class CpuDeviceFilter : FSharpFunc<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, bool>
    {
        internal CpuDeviceFilter()
        {
        }
        public override bool Invoke(Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> tupledArg)
        {
            return tupledArg.Item2.Type == ComputeDeviceTypes.Cpu;
        }
    }
    /// <summary>
    /// Turns one platform, device and properties tuple into a single CLDevice with its own context
    /// and command queue. The result is a one-element sequence so that CLDeviceSequence can
    /// concatenate the results.
    /// </summary>
    [Serializable]
    internal class CLDeviceFactory : FSharpFunc<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, IEnumerable<CLDevice>>
    {
        internal CLDeviceFactory()
        {
        }
        public override IEnumerable<CLDevice> Invoke(Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList> tupledArg)
        {
            ComputePlatform platform = tupledArg.Item1;
            ComputeDevice device = tupledArg.Item2;
            ComputeContextPropertyList contextProps = tupledArg.Item3;
            List<ComputeDevice> devices = new List<ComputeDevice>();
            devices.Add(device);
            var devs = new ReadOnlyCollection<ComputeDevice>(devices);
            // A new context holding only this device is made for every tuple, so two devices of
            // the same platform still get separate contexts.
            var context = new ComputeContext(devs, contextProps, null, new IntPtr(0));
            // The platform name that gets warp size 64 in the kernel builds gets 1 synchronization
            // event here; every other platform gets 3.
            int eventCount = string.Equals(platform.Name, "ATI Stream") ? 1 : 3;
            ComputeCommandQueue commands = new ComputeCommandQueue(context, device, ComputeCommandQueueFlags.None);
            // The event array starts with every slot null.
            ComputeEvent[] synchEvents = ArrayModule.Create<ComputeEvent>(eventCount, null);
            // When isMono is true the option is None and no compiler service is created; otherwise
            // a CompilerService is made for the device name.
            FSharpOption<CompilerService> options = (Environment.isMono ? null : FSharpOption<CompilerService>.Some(new CompilerService(device.Name)));
            return SeqModule.Singleton<CLDevice>(new CLDevice(device, context, commands, eventCount, synchEvents, options, platform));
        }
    }
    
    /// <summary>
    /// Lazy sequence that maps every tuple in clPlatsDevsContextProps through CLDeviceFactory and
    /// concatenates the one-element results, yielding one CLDevice per tuple in list order.
    /// Contexts and queues are created during enumeration, not at construction.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class CLDeviceSequence : GeneratedSequenceBase<CLDevice>
    {
        public FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> clPlatsDevsContextProps;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, IEnumerable<CLDevice>> Mapper;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> sources;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CLDevice current;
        public CLDeviceSequence(FSharpList<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> clPlatsDevsContextProps, FSharpFunc<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, IEnumerable<CLDevice>> mapper, IEnumerable<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>> sources, int pc, CLDevice current)
        {
            this.clPlatsDevsContextProps = clPlatsDevsContextProps;
            this.Mapper = mapper;
            this.sources = sources;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<CLDevice> next)
        {
            // On the first call it builds the concatenated sequence, stores it in next and returns
            // 2, which hands enumeration over to that sequence.
            if (this.pc != 2 && this.pc != 3)
            {
                this.Mapper = new CLDeviceFactory();
                this.sources = this.clPlatsDevsContextProps;
                this.pc = 2;
                next = SeqModule.Concat<IEnumerable<CLDevice>, CLDevice>(SeqModule.Map<Tuple<ComputePlatform, ComputeDevice, ComputeContextPropertyList>, IEnumerable<CLDevice>>(this.Mapper, this.sources));
                return 2;
            }
            // The call made after the spliced sequence is exhausted drops the mapper and source
            // references, sets pc to 3 and reports the end.
            if (this.pc == 2)
            {
                this.sources = null;
                this.Mapper = null;
                this.pc = 3;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            this.pc = 3;
            this.current = null;
        }
        /// <summary>
        /// Always false, because this sequence never holds an enumerator of its own that would need
        /// disposing.
        /// </summary>
        public override bool CheckClose
        {
            get { return false; }
        }
        [DebuggerNonUserCode]
        public override CLDevice LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<CLDevice> GetFreshEnumerator()
        {
            // A fresh enumeration runs the factory again, so every enumeration creates new
            // contexts, queues and compiler services.
            return new CLDeviceSequence(this.clPlatsDevsContextProps, null, null, 0, null);
        }
    }

    /// <summary>
    /// Lazy sequence creating one read-write uint buffer per device, in clDevices order, with one
    /// entry per global render-batch work item. It uses the same pc states as the other per-device
    /// generators.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class RandSeedBufferSequence : GeneratedSequenceBase<ComputeBuffer<uint>>
    {
        public FSharpList<CLDevice> clDevices;
        public CLDevice device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<uint> current;
        public RandSeedBufferSequence(FSharpList<CLDevice> clDevices, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<uint> current)
        {
            this.clDevices = clDevices;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<ComputeBuffer<uint>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    // Example: a global size of 256 by 256 gives 65,536 uints per device.
                    this.current = new ComputeBuffer<uint>(this.device.Context, ComputeMemoryFlags.ReadWrite, Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1]);
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override ComputeBuffer<uint> LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<uint>> GetFreshEnumerator()
        {
            return new RandSeedBufferSequence(this.clDevices, null, null, 0, null);
        }
    }
   
    /// <summary>
    /// Same per-device allocation pattern as RandSeedBufferSequence, yielding the state-stack
    /// buffers in device order.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class StateStackBufferSequence : GeneratedSequenceBase<ComputeBuffer<uint>>
    {
        public FSharpList<CLDevice> clDevices;
        public CLDevice device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<uint> current;
        public StateStackBufferSequence(FSharpList<CLDevice> clDevices, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<uint> current)
        {
            this.clDevices = clDevices;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<ComputeBuffer<uint>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    this.current = new ComputeBuffer<uint>(this.device.Context, ComputeMemoryFlags.ReadWrite, Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1]); // one entry per thread: renderBatch reads stateStacks[global id]
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override ComputeBuffer<uint> LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<uint>> GetFreshEnumerator()
        {
            return new StateStackBufferSequence(this.clDevices, null, null, 0, null);
        }
    }

    /// <summary>
    /// Same per-device allocation as the seed buffers: one read-write uint per global work item, in
    /// device order.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class DiscardStateBufferSequence : GeneratedSequenceBase<ComputeBuffer<uint>>
    {
        public FSharpList<CLDevice> clDevices;
        public CLDevice device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<uint> current;
        public DiscardStateBufferSequence(FSharpList<CLDevice> clDevices, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<uint> current)
        {
            this.clDevices = clDevices;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<ComputeBuffer<uint>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    this.current = new ComputeBuffer<uint>(this.device.Context, ComputeMemoryFlags.ReadWrite, Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1]);
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override ComputeBuffer<uint> LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<uint>> GetFreshEnumerator()
        {
            return new DiscardStateBufferSequence(this.clDevices, null, null, 0, null);
        }
    }

    /// <summary>
    /// Per-device uint buffers one thirty-second the size of the state-stack buffers, in device
    /// order.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class StateStackIndexBufferSequence : GeneratedSequenceBase<ComputeBuffer<uint>>
    {
        public FSharpList<CLDevice> clDevices;
        public CLDevice device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<uint> current;
        public StateStackIndexBufferSequence(FSharpList<CLDevice> clDevices, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<uint> current)
        {
            this.clDevices = clDevices;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
        public override int GenerateNext(ref IEnumerable<ComputeBuffer<uint>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    // For a 256 by 256 global size, the product 65,536 shifted right by 5 gives
                    // 2,048 entries.
                    this.current = new ComputeBuffer<uint>(this.device.Context, ComputeMemoryFlags.ReadWrite, (Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1] >> 5)); // Divided by 32 (shift right 5)
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }
        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }
        [DebuggerNonUserCode]
        public override ComputeBuffer<uint> LastGenerated
        {
            get { return this.current; }
        }
        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<uint>> GetFreshEnumerator()
        {
            return new StateStackIndexBufferSequence(this.clDevices, null, null, 0, null);
        }
    }

    #endregion

    #region Buffer generators

    [Serializable]
    internal partial class PageRedirectionBufferFactory : FSharpFunc<CLDevice, ComputeBuffer<int>>
    {
        /// <summary>
        /// Holds the back end whose bufferManager sizes each buffer; createKernal maps this factory
        /// over clDevices after bufferManager exists.
        /// </summary>
        public Core.Flam4BackEnd @this;

        /// <summary>
        /// Each call reads bufferManager.slices afresh, so with 8 slices every device gets a
        /// read-only buffer of 32 ints.
        /// </summary>
        public override ComputeBuffer<int> Invoke(CLDevice dev)
        {
            return new ComputeBuffer<int>(dev.Context, ComputeMemoryFlags.ReadOnly, (long)(this.@this.bufferManager.slices * 4L));
        }
    }

    #endregion
    /// <summary>
    /// Final stage of the device label formatter; passes the device name through to the inner
    /// function unchanged.
    /// </summary>
    [Serializable]
    internal class StringFuncWrapper : FSharpFunc<string, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Inner;

        internal StringFuncWrapper(FSharpFunc<string, string> inner)
        {
            this.Inner = inner;
        }

        public override string Invoke(string deviceName)
        {
            return this.Inner.Invoke(deviceName);
        }
    }

    /// <summary>
    /// Applies the device count to the inner formatter and wraps the function it returns in
    /// StringFuncWrapper.
    /// </summary>
    [Serializable]
    internal class IntStringFuncWrapper : FSharpFunc<int, FSharpFunc<string, string>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<string, string>> Inner;

        internal IntStringFuncWrapper(FSharpFunc<int, FSharpFunc<string, string>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<string, string> Invoke(int deviceCount)
        {
            FSharpFunc<string, string> result = this.Inner.Invoke(deviceCount);
            return new StringFuncWrapper(result);
        }
    }

    [Serializable]
    internal class DeviceLabelCurriedFunc : FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>> Inner;

        internal DeviceLabelCurriedFunc(FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<int, FSharpFunc<string, string>> Invoke(int deviceNumber)
        {
            FSharpFunc<int, FSharpFunc<string, string>> result = this.Inner.Invoke(deviceNumber);
            return new IntStringFuncWrapper(result);
        }
    }

    /// <summary>
    /// Same forwarding as StringFuncWrapper; it is the last stage of the DeviceLabelCurriedFuncB
    /// chain.
    /// </summary>
    [Serializable]
    internal class StringFuncWrapperB : FSharpFunc<string, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> Inner;

        internal StringFuncWrapperB(FSharpFunc<string, string> inner)
        {
            this.Inner = inner;
        }

        public override string Invoke(string deviceName)
        {
            return this.Inner.Invoke(deviceName);
        }
    }

    /// <summary>
    /// Second stage of the B chain: applies the device count and wraps the rest in
    /// StringFuncWrapperB.
    /// </summary>
    [Serializable]
    internal class IntStringFuncWrapperB : FSharpFunc<int, FSharpFunc<string, string>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<string, string>> Inner;

        internal IntStringFuncWrapperB(FSharpFunc<int, FSharpFunc<string, string>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<string, string> Invoke(int deviceCount)
        {
            FSharpFunc<string, string> result = this.Inner.Invoke(deviceCount);
            return new StringFuncWrapperB(result);
        }
    }

    /// <summary>
    /// BuildDeviceKernels hands this wrapper to InvokeFast with the 1-based device number, the
    /// device count and the device name.
    /// </summary>
    [Serializable]
    internal class DeviceLabelCurriedFuncB : FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>> Inner;

        internal DeviceLabelCurriedFuncB(FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, string>>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<int, FSharpFunc<string, string>> Invoke(int deviceNumber)
        {
            FSharpFunc<int, FSharpFunc<string, string>> result = this.Inner.Invoke(deviceNumber);
            return new IntStringFuncWrapperB(result);
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class RenderBatchInvoker
    {
        /// <summary>
        /// Captures the arguments of one createKernal call; Invoke(obj) makes the same
        /// BuildDeviceKernels call as the Parallel.For body there, for device index obj.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public FlameParameter flame;

        public bool verbose;

        public string defines;

        public int numPages;

        internal void Invoke(int obj)
        {
            Core.BuildDeviceKernels(this.@this, this.flame, this.verbose, this.defines, this.numPages, obj);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class PointBufferSequence : GeneratedSequenceBase<ComputeBuffer<float>>
    {
        /// <summary>
        /// Yields per-device float buffers, one per device in clDevices order, each sized from the
        /// back end's numXformNodes at the moment it is created.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public CLDevice device;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<float> current;

        public override int GenerateNext(ref IEnumerable<ComputeBuffer<float>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.@this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    // 16384 floats per transform node, so numXformNodes 3 gives each device 49,152
                    // floats.
                    this.current = new ComputeBuffer<float>(this.device.Context, ComputeMemoryFlags.ReadWrite, 16384L * (long) this.@this.numXformNodes);
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override ComputeBuffer<float> LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<float>> GetFreshEnumerator()
        {
            return new PointBufferSequence(this.@this, null, null, 0, null);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class FlatFlameBufferSequence : GeneratedSequenceBase<ComputeBuffer<float>>
    {
        /// <summary>
        /// Yields per-device read-only float buffers whose element count is the captured flame's
        /// sizeValue.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public FlameParameter flame;

        public CLDevice device;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeBuffer<float> current;

        public override int GenerateNext(ref IEnumerable<ComputeBuffer<float>> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.@this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;
                    // sizeValue is read for each device when its buffer is made, and widened to
                    // long.
                    this.current = new ComputeBuffer<float>(this.device.Context, ComputeMemoryFlags.ReadOnly, (long) this.flame.sizeValue);
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override ComputeBuffer<float> LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ComputeBuffer<float>> GetFreshEnumerator()
        {
            // A restarted enumeration keeps both the back end and the flame.
            return new FlatFlameBufferSequence(this.@this, this.flame, null, null, 0, null);
        }
    }

    /// <summary>
    /// Takes an element index and value. Three of every four elements pass through unchanged; each
    /// element at an index of 3 modulo 4 is replaced by bits taken from x + 1.
    /// </summary>
    [Serializable]
    internal class MantissaMaskFunc : OptimizedClosures.FSharpFunc<int, float, float>
    {
        internal MantissaMaskFunc()
        {
        }
        public override float Invoke(int i, float x)
        {
            // Indices 3, 7, 11 and so on are the fourth element of each group of four.
            if (i % 4 == 3)
            {
                float helper = x + 1f;
                // 8388607 is 2^23 - 1, so the AND keeps only the 23 fraction bits of the IEEE-754
                // single and zeroes the sign and exponent. Example: x 0.5 gives 1.5, with bits
                // 0x3FC00000; masking leaves 0x00400000, which read back as a float is 2^-127,
                // about 5.9e-39.
                int value1 = BitConverter.ToInt32(BitConverter.GetBytes(helper),0) & 8388607;
                return BitConverter.ToSingle(BitConverter.GetBytes((value1)),0);
            }
            else
            {
                return x;
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class RandomFloatSequence : GeneratedSequenceBase<float>
    {
        /// <summary>
        /// Lazy sequence of random floats from the captured Random, one per integer from 1 through
        /// 4096 times numXformNodes, with the count read when enumeration starts.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public Random rnd;

        public int x;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float current;

        public override int GenerateNext(ref IEnumerable<float> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    // x is reset after each yield; it only mirrors the current range value and
                    // plays no part in the output.
                    this.x = 0;
                }
                else if (this.pc != 2)
                {
                    // The range is inclusive at both ends, so numXformNodes 3 yields 12,288
                    // values, a quarter of the 49,152 floats that PointBufferSequence allocates
                    // per device for the same count.
                    this.@enum = Operators.OperatorIntrinsics.RangeInt32(1, 1, 4096 * this.@this.numXformNodes).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.x = this.@enum.Current;
                    this.pc = 3;
                    // NextDouble is in [0, 1) as a double, and the cast rounds it to the nearest
                    // single.
                    this.current = (float)this.rnd.NextDouble();
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                this.@enum = null;
            }
            this.current = 0f;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
            }
            this.pc = 4;
            this.current = 0f;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override float LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<float> GetFreshEnumerator()
        {
            return new RandomFloatSequence(this.@this, this.rnd, 0, null, 0, 0f);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class PaletteImageSequence : GeneratedSequenceBase<ComputeMemory>
    {
        /// <summary>
        /// Yields per-device read-only palette memory: where the device supports images, a float
        /// RGBA image one pixel high with one pixel per palette entry; otherwise a plain float
        /// buffer with four floats per entry.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public FlameParameter flame;

        public CLDevice device;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<CLDevice> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeMemory current;

        public override int GenerateNext(ref IEnumerable<ComputeMemory> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.device = null;
                }
                else if (this.pc != 2)
                {
                    this.@enum = ((IEnumerable<CLDevice>) this.@this.clDevices).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.device = this.@enum.Current;
                    this.pc = 3;

                    // Example: a 256-entry palette becomes a 256 by 1 image or a 1,024-float
                    // buffer. PalettePixelSequence yields floats in the same four-per-entry order.
                    if (this.device.Device.ImageSupport)
                        this.current = new ComputeImage2D(this.device.Context, ComputeMemoryFlags.ReadOnly, new ComputeImageFormat(ComputeImageChannelOrder.Rgba, ComputeImageChannelType.Float), this.flame.paletteValue.dataValue.Length, 1, 0L, IntPtr.Zero);
                    else
                        this.current = new ComputeBuffer<float>(this.device.Context, ComputeMemoryFlags.ReadOnly, (long)(this.flame.paletteValue.dataValue.Length * 4));
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CLDevice>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override ComputeMemory LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ComputeMemory> GetFreshEnumerator()
        {
            return new PaletteImageSequence(this.@this, this.flame, null, null, 0, null);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class RenderBatchKernelSequence : GeneratedSequenceBase<ComputeKernel>
    {
        /// <summary>
        /// Yields one renderBatch kernel per entry of clRenderBatchProgram, in device order. Before
        /// createKernal the array is empty, so nothing is yielded.
        /// </summary>
        public Core.Flam4BackEnd @this;

        public ComputeProgram program;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ComputeProgram> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeKernel current;

        public override int GenerateNext(ref IEnumerable<ComputeKernel> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.program = null;
                }
                else if (this.pc != 2)
                {
                    // The array is read when enumeration starts, so a fresh enumeration sees the
                    // programs built by the latest createKernal.
                    this.@enum = ((IEnumerable<ComputeProgram>)this.@this.clRenderBatchProgram).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.program = this.@enum.Current;
                    this.pc = 3;
                    // CreateKernel is called on each slot as it is reached, and the generated
                    // iterate source must contain a kernel of this name.
                    this.current = this.program.CreateKernel("renderBatch");
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeProgram>>(this.@enum);
                this.@enum = null;
            }
            this.current = null;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeProgram>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override ComputeKernel LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<ComputeKernel> GetFreshEnumerator()
        {
            return new RenderBatchKernelSequence(this.@this, null, null, 0, null);
        }
    }
    /// <summary>
    /// Lazy sequence of random uints, one per integer of a range built from the render-batch global
    /// size. Each enumeration draws new values from the same Random.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class RandomUintSequence : GeneratedSequenceBase<uint>
    {
        public Random rnd;

        public int x;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<int> @enum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public uint current;

        public RandomUintSequence(Random rnd, int x, IEnumerator<int> @enum, int pc, uint current)
        {
            this.rnd = rnd;
            this.x = x;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }

        public override int GenerateNext(ref IEnumerable<uint> next)
        {
            if (this.pc != 4)
            {
                bool resume = this.pc != 2;
                if (this.pc == 3)
                {
                    this.x = 0;
                }
                else if (this.pc != 2)
                {
                    // RangeInt32(0, 1, n) counts from 0 through n inclusive, and the long product
                    // is cast to int before the range is built.
                    this.@enum = Operators.OperatorIntrinsics.RangeInt32(0, 1, (int)(Core.renderBatchGlobalSize[0] * Core.renderBatchGlobalSize[1])).GetEnumerator();
                    this.pc = 2;
                }
                if (resume && this.@enum.MoveNext())
                {
                    this.x = this.@enum.Current;
                    this.pc = 3;
                    // Random.Next returns a non-negative int below int.MaxValue, so every value
                    // has its top bit clear after the cast.
                    this.current = (uint)this.rnd.Next();
                    return 1;
                }
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                this.@enum = null;
            }
            this.current = 0u;
            return 0;
        }

        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
            }
            this.pc = 4;
            this.current = 0u;
        }

        public override bool CheckClose
        {
            get { return this.pc != 1 && this.pc != 4; }
        }

        [DebuggerNonUserCode]
        public override uint LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<uint> GetFreshEnumerator()
        {
            return new RandomUintSequence(this.rnd, 0, null, 0, 0u);
        }
    }
    /// <summary>
    /// Delayed body that produces a one-element float sequence; it is the tail of the chain that
    /// TwoFloatSequence, ThreeFloatSequence and FourFloatTupleSequenceFunc build.
    /// </summary>
    [Serializable]
    internal class SingleFloatSequence : FSharpFunc<Unit, IEnumerable<float>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float Value;

        internal SingleFloatSequence(float value)
        {
            this.Value = value;
        }

        public override IEnumerable<float> Invoke(Unit unitVar)
        {
            return SeqModule.Singleton<float>(this.Value);
        }
    }

    [Serializable]
    internal class TwoFloatSequence : FSharpFunc<Unit, IEnumerable<float>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float First;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float Second;

        internal TwoFloatSequence(float first, float second)
        {
            this.First = first;
            this.Second = second;
        }

        public override IEnumerable<float> Invoke(Unit unitVar)
        {
            // Yields First and then Second; Delay holds off building the tail until the first
            // element has been consumed.
            return SeqModule.Append<float>(SeqModule.Singleton<float>(this.First), SeqModule.Delay<float>(new SingleFloatSequence(this.Second)));
        }
    }

    /// <summary>
    /// Same pattern, one element longer: First, followed by the two-element tail for Second and
    /// Third.
    /// </summary>
    [Serializable]
    internal class ThreeFloatSequence : FSharpFunc<Unit, IEnumerable<float>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float First;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float Second;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float Third;

        internal ThreeFloatSequence(float first, float second, float third)
        {
            this.First = first;
            this.Second = second;
            this.Third = third;
        }

        public override IEnumerable<float> Invoke(Unit unitVar)
        {
            return SeqModule.Append<float>(SeqModule.Singleton<float>(this.First), SeqModule.Delay<float>(new TwoFloatSequence(this.Second, this.Third)));
        }
    }

    /// <summary>
    /// Flattens one (red, green, blue, alpha) tuple into four floats in that order, so (0.1, 0.2,
    /// 0.3, 1.0) yields 0.1, 0.2, 0.3, 1.0.
    /// </summary>
    [Serializable]
    internal class FourFloatTupleSequenceFunc : FSharpFunc<Tuple<float, float, float, float>, IEnumerable<float>>
    {
        internal FourFloatTupleSequenceFunc()
        {
        }

        public override IEnumerable<float> Invoke(Tuple<float, float, float, float> tupledArg)
        {
            float red = tupledArg.Item1;
            float green = tupledArg.Item2;
            float blue = tupledArg.Item3;
            float alpha = tupledArg.Item4;
            return SeqModule.Append<float>(SeqModule.Singleton<float>(red), SeqModule.Delay<float>(new ThreeFloatSequence(green, blue, alpha)));
        }
    }

    /// <summary>
    /// Lazy flat float sequence over the captured flame's palette, four floats per entry in red,
    /// green, blue, alpha order. It works by splicing in a concatenated map over the palette data.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PalettePixelSequence : GeneratedSequenceBase<float>
    {
        public FlameParameter flame;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Tuple<float, float, float, float>, IEnumerable<float>> Mapper;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<Tuple<float, float, float, float>> sources;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float current;

        public PalettePixelSequence(FlameParameter flame, FSharpFunc<Tuple<float, float, float, float>, IEnumerable<float>> mapper, IEnumerable<Tuple<float, float, float, float>> sources, int pc, float current)
        {
            this.flame = flame;
            this.Mapper = mapper;
            this.sources = sources;
            this.pc = pc;
            this.current = current;
        }

        public override int GenerateNext(ref IEnumerable<float> next)
        {
            if (this.pc != 2 && this.pc != 3)
            {
                this.Mapper = new FourFloatTupleSequenceFunc();
                // The palette data is read on the first call of each enumeration, not when the
                // object is built.
                this.sources = this.flame.paletteValue.dataValue;
                this.pc = 2;
                // Returns 2 so enumeration continues in the spliced sequence; a 256-entry palette
                // gives 1,024 floats in total.
                next = SeqModule.Concat<IEnumerable<float>, float>(SeqModule.Map<Tuple<float, float, float, float>, IEnumerable<float>>(this.Mapper, this.sources));
                return 2;
            }
            // Reached once the spliced sequence has ended; drops the references and finishes.
            if (this.pc == 2)
            {
                this.sources = null;
                this.Mapper = null;
                this.pc = 3;
            }
            this.current = 0f;
            return 0;
        }

        public override void Close()
        {
            this.pc = 3;
            this.current = 0f;
        }

        public override bool CheckClose
        {
            get { return false; }
        }

        [DebuggerNonUserCode]
        public override float LastGenerated
        {
            get { return this.current; }
        }

        [DebuggerNonUserCode]
        public override IEnumerator<float> GetFreshEnumerator()
        {
            return new PalettePixelSequence(this.flame, null, null, 0, 0f);
        }
    }

    /// <summary>
    /// Callback that finishFrame passes to its first getSinglePage call; for a device index it
    /// calls offLoadBuffersReplace on the captured bufferManager.
    /// </summary>
    [Serializable]
    internal class ReplaceBufferPagesFunc : FSharpFunc<int, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager bufferManager;

        internal ReplaceBufferPagesFunc(BufferManager bufferManager)
        {
            this.bufferManager = bufferManager;
        }

        public override Unit Invoke(int deviceIndex)
        {
            this.bufferManager.offLoadBuffersReplace(deviceIndex);
            // null is the runtime value of F# unit.
            return null;
        }
    }

    /// <summary>
    /// Last stage of the page-progress printer; passes the page count to the inner printer.
    /// </summary>
    [Serializable]
    internal class LongFuncWrapper : FSharpFunc<long, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<long, Unit> Inner;

        internal LongFuncWrapper(FSharpFunc<long, Unit> inner)
        {
            this.Inner = inner;
        }

        public override Unit Invoke(long pageCount)
        {
            return this.Inner.Invoke(pageCount);
        }
    }

    /// <summary>
    /// finishFrame passes this to InvokeFast with the 1-based page number and the slice count. It
    /// applies the page number and wraps the resulting function in LongFuncWrapper.
    /// </summary>
    [Serializable]
    internal class PostProcessPageFunc : FSharpFunc<int, FSharpFunc<long, Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<long, Unit>> Inner;

        internal PostProcessPageFunc(FSharpFunc<int, FSharpFunc<long, Unit>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<long, Unit> Invoke(int page)
        {
            FSharpFunc<long, Unit> result = this.Inner.Invoke(page);
            return new LongFuncWrapper(result);
        }
    }

    /// <summary>
    /// Same behaviour as ReplaceBufferPagesFunc; finishFrame uses this one for every page request
    /// after the first.
    /// </summary>
    [Serializable]
    internal class ReplaceBufferPagesFuncB : FSharpFunc<int, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager bufferManager;

        internal ReplaceBufferPagesFuncB(BufferManager bufferManager)
        {
            this.bufferManager = bufferManager;
        }

        public override Unit Invoke(int deviceIndex)
        {
            this.bufferManager.offLoadBuffersReplace(deviceIndex);
            return null;
        }
    }

    /// <summary>
    /// Accumulating counterpart of ReplaceBufferPagesFunc: for a device index it calls
    /// offLoadBuffersAccum, the call flushPages also makes directly.
    /// </summary>
    [Serializable]
    internal class AccumBufferPagesFunc : FSharpFunc<int, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager bufferManager;

        internal AccumBufferPagesFunc(BufferManager bufferManager)
        {
            this.bufferManager = bufferManager;
        }

        public override Unit Invoke(int deviceIndex)
        {
            this.bufferManager.offLoadBuffersAccum(deviceIndex);
            return null;
        }
    }

    /// <summary>
    /// Final stage of an int-then-long curried string formatter; passes the long through and
    /// returns the formatted text.
    /// </summary>
    [Serializable]
    internal class LongFormatFunc : FSharpFunc<long, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<long, string> Inner;

        internal LongFormatFunc(FSharpFunc<long, string> inner)
        {
            this.Inner = inner;
        }

        public override string Invoke(long pageCount)
        {
            return this.Inner.Invoke(pageCount);
        }
    }

    /// <summary>
    /// Applies the int argument and wraps the resulting function in LongFormatFunc.
    /// </summary>
    [Serializable]
    internal class IntLongFormatFunc : FSharpFunc<int, FSharpFunc<long, string>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<long, string>> Inner;

        internal IntLongFormatFunc(FSharpFunc<int, FSharpFunc<long, string>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<long, string> Invoke(int page)
        {
            FSharpFunc<long, string> result = this.Inner.Invoke(page);
            return new LongFormatFunc(result);
        }
    }

    /// <summary>
    /// Last stage of an int-then-string printer that returns unit; passes the string through.
    /// </summary>
    [Serializable]
    internal class StringUnitWrapper : FSharpFunc<string, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, Unit> Inner;

        internal StringUnitWrapper(FSharpFunc<string, Unit> inner)
        {
            this.Inner = inner;
        }

        public override Unit Invoke(string text)
        {
            return this.Inner.Invoke(text);
        }
    }

    /// <summary>
    /// Applies the int and wraps the rest in StringUnitWrapper.
    /// </summary>
    [Serializable]
    internal class IntStringUnitCurriedFunc : FSharpFunc<int, FSharpFunc<string, Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<string, Unit>> Inner;

        internal IntStringUnitCurriedFunc(FSharpFunc<int, FSharpFunc<string, Unit>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<string, Unit> Invoke(int number)
        {
            FSharpFunc<string, Unit> result = this.Inner.Invoke(number);
            return new StringUnitWrapper(result);
        }
    }

    /// <summary>
    /// Same forwarding as StringUnitWrapper; it is the last stage of the IntStringUnitCurriedFuncB
    /// chain.
    /// </summary>
    [Serializable]
    internal class StringUnitWrapperB : FSharpFunc<string, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, Unit> Inner;

        internal StringUnitWrapperB(FSharpFunc<string, Unit> inner)
        {
            this.Inner = inner;
        }

        public override Unit Invoke(string text)
        {
            return this.Inner.Invoke(text);
        }
    }

    /// <summary>
    /// Applies the int and wraps the rest in StringUnitWrapperB.
    /// </summary>
    [Serializable]
    internal class IntStringUnitCurriedFuncB : FSharpFunc<int, FSharpFunc<string, Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<int, FSharpFunc<string, Unit>> Inner;

        internal IntStringUnitCurriedFuncB(FSharpFunc<int, FSharpFunc<string, Unit>> inner)
        {
            this.Inner = inner;
        }

        public override FSharpFunc<string, Unit> Invoke(int number)
        {
            FSharpFunc<string, Unit> result = this.Inner.Invoke(number);
            return new StringUnitWrapperB(result);
        }
    }

    /// <summary>
    /// Function object returned by writePng. It holds the output buffers, image size and
    /// destination stream, and writes them when invoked with a format string.
    /// </summary>
    internal class PngWriter : FSharpFunc<string, Unit>
    {
        /// <summary>
        /// The destination Stream that ExportPNG.writeImage receives, despite the field's name.
        /// </summary>
        public Stream fileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public float[][] buffer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public long xdim;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public long ydim;

        internal PngWriter(Stream fileName, float[][] buffer, long xdim, long ydim)
        {
            this.fileName = fileName;
            this.buffer = buffer;
            this.xdim = xdim;
            this.ydim = ydim;
        }

        /// <summary>
        /// Each call writes the same captured buffers to the same stream, passing format through to
        /// ExportPNG.writeImage.
        /// </summary>
        public override Unit Invoke(string format)
        {
            ExportPNG.writeImage(this.buffer, this.xdim, this.ydim, this.fileName, format);
            return null;
        }
    }
}
