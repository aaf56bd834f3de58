/*
 * Exercises the paged device buffer on the first OpenCL device. The helpers build a device, a
 * manager with a compiled clearBuffer kernel, offload callbacks, and blocking one-float reads and
 * writes of device buffer 0. The first two tests walk pages through mapping, clearing or
 * uploading, device edits and the accumulate or replace offload, then check the host pages in
 * outputBuffers. The last two check only the slice layout that a request yields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Cloo;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

// A 3 x 2796203 float4 image: 3 * 2796203 pixels exceed two 64 MB slices, so each column is one page.
public class BufferManagerTests
{
    /// <summary>
    /// Takes platform 0 and its device 0, with a one-device context and a command queue without
    /// flags; Get and Set use that queue.
    /// </summary>
    static GPUMem.CLDevice Device()
    {
        // as Core's CLDeviceFactory builds it
        ComputePlatform platform = ComputePlatform.Platforms[0];
        ComputeDevice device = platform.Devices[0];
        var context = new ComputeContext(new ReadOnlyCollection<ComputeDevice>(new List<ComputeDevice> { device }), new ComputeContextPropertyList(platform), null, IntPtr.Zero);
        return new GPUMem.CLDevice(device, context, new ComputeCommandQueue(context, device, ComputeCommandQueueFlags.None), 3, new ComputeEvent[3], null, platform);
    }

    /// <summary>
    /// The kernel zeroes each float4 at y*xdim+x, and its bounds check leaves any work item outside
    /// xdim by ydim idle.
    /// </summary>
    static GPUMem.BufferManager Manager(GPUMem.CLDevice dev, long width = 3L, long height = 2796203L)
    {
        // the clearBuffer program as Core's createKernal compiles it
        var program = new ComputeProgram(dev.clContext, "kernel void clearBuffer(global float4* buffer, int xdim, int ydim)\n{\n    int x = get_global_id(0);\n    int y = get_global_id(1);\n    if ((x < xdim) && (y < ydim))\n        buffer[y*xdim+x] = (float4)(0.0f,0.0f,0.0f,0.0f);\n}\n");
        program.Build(new ReadOnlyCollection<ComputeDevice>(new List<ComputeDevice> { dev.clDevice }), "", null, IntPtr.Zero);
        // FSharpList Cons onto Empty is the C# form of the one-element list [dev].
        var manager = new GPUMem.BufferManager(new GPUMem.BufferRequest(width, height, 4L, 0L, 0L), FSharpList<GPUMem.CLDevice>.Cons(dev, FSharpList<GPUMem.CLDevice>.Empty), new[] { program });
        return manager;
    }

    static GPUMem.BufferData Data(bool isInput, Action<int> offload)
    {
        // Adapts the C# callback to an F# int -> unit function; returning null is how F#
        // represents unit.
        return new GPUMem.BufferData(isInput, true, FSharpFunc<int, Unit>.FromConverter(d => { offload(d); return null; }));
    }

    /// <summary>
    /// The index counts floats, as callers compute it from pageSize / 4. The array is pinned so
    /// OpenCL writes to a fixed address, and the blocking read has finished before Free unpins it.
    /// </summary>
    static float Get(GPUMem.CLDevice dev, GPUMem.BufferManager m, long index)
    {
        float[] value = new float[1];
        GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
        dev.clQueue.Read(m.deviceBuffer(0), true, index, 1L, h.AddrOfPinnedObject(), null);
        h.Free();
        return value[0];
    }

    static void Set(GPUMem.CLDevice dev, GPUMem.BufferManager m, long index, float v)
    {
        float[] value = { v };
        GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
        dev.clQueue.Write(m.deviceBuffer(0), true, index, 1L, h.AddrOfPinnedObject(), null);
        h.Free();
    }

    [Fact]
    public void GetPagesKeepsTheMappingUntilDoneAndAccumulatingOffloadsAdd()
    {
        GPUMem.CLDevice dev = Device();
        using (GPUMem.BufferManager m = Manager(dev))
        {
            // At 16 bytes a float4, 3 * 2796203 * 16 = 134217744 bytes, which is 16 bytes over two
            // 64 MB slices, hence three.
            Assert.Equal(3L, m.numSlices);
            long pageFloats = m.pageSize / 4L;
            for (int p = 0; p < 3; p++)
            {
                // Host page p gets p + 1 and device slot p gets 7, so a cleared slot (0), an
                // uploaded one (p + 1) and a stale one (7) can be told apart.
                m.outputBuffers()[p][5] = p + 1;
                Set(dev, m, p * pageFloats + 5L, 7f);
            }
            int offloads = 0;
            GPUMem.BufferData accum = Data(false, d => { offloads++; m.offLoadBuffersAccum(d); });
            FSharpList<GPUMem.PageDescription> pages = m.getPages(accum, 2, 0);
            Assert.Equal(new[] { "0@0", "1@1", "2@2" }, pages.Select(d => d.AbsolutePageNumber + "@" + d.MappedGpuPageSlot));
            // While the mapping is still in use, a repeat call returns the same list object and
            // offloads nothing.
            Assert.Same(pages, m.getPages(accum, 2, 0));
            Assert.Equal(0, offloads);
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal(0f, Get(dev, m, slot * pageFloats + 5L)); // cleared, not uploaded
                Set(dev, m, slot * pageFloats + 5L, 0.5f);
            }
            // The next call finds no pages, offloads once, and the accumulate adds device to host:
            // page p ends at (p + 1) + 0.5.
            Assert.Empty(m.getPages(accum, 2, 0));
            Assert.Equal(1, offloads);
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f }, m.outputBuffers().Select(page => page[5]));
        }
    }

    [Fact]
    public void GetSinglePageUploadsEachPageOnceAndReplacingOffloadsOverwrite()
    {
        GPUMem.CLDevice dev = Device();
        using (GPUMem.BufferManager m = Manager(dev))
        {
            // a render pass as flushPages leaves it: its pages accumulated, still mapped
            m.getPages(Data(false, m.offLoadBuffersAccum), 1, 0);
            // Only slot 0 gets 0.5, so after the accumulate and the += below the host pages hold
            // 1.5, 2 and 3, the values each upload must carry.
            Set(dev, m, 5L, 0.5f);
            m.offLoadBuffersAccum(0);
            for (int p = 0; p < 3; p++)
                m.outputBuffers()[p][5] += p + 1;
            // as finishFrame: one page at a time in slot 0, processed in place, replaced in mergeBuffer;
            // the flushed mapping is not offloaded again
            m.resetBatchCount();
            var visited = new List<int>();
            FSharpList<GPUMem.PageDescription> pages = m.getSinglePage(Data(true, m.offLoadBuffersReplace), 1, 0, true).Item1;
            while (!pages.IsEmpty)
            {
                Assert.Equal(1, pages.Length);
                Assert.Equal(0, pages.Head.MappedGpuPageSlot);
                int p = pages.Head.AbsolutePageNumber;
                visited.Add(p);
                Assert.Equal(p == 0 ? 1.5f : p + 1, Get(dev, m, 5L));
                // An accumulating merge would give 1.5 + 10 = 11.5, so 10, 20, 30 at the end prove
                // each page was replaced by its slot.
                Set(dev, m, 5L, 10f * (p + 1));
                pages = m.getSinglePage(Data(true, m.offLoadBuffersReplace), 1, 0, true).Item1;
            }
            Assert.Equal(new[] { 0, 1, 2 }, visited);
            Assert.Equal(new[] { 10f, 20f, 30f }, m.outputBuffers().Select(page => page[5]));
        }
    }

    [Fact]
    public void PagesHoldWholeColumnsWhenTheWidthDoesNotDivideBySlices()
    {
        // 4195 x 1000 float4 pixels exceed one 64 MB slice; the kernel lays each of the two pages out as ceil(4195 / 2) columns
        using (GPUMem.BufferManager m = Manager(Device(), 4195L, 1000L))
        {
            // 4195 * 1000 * 16 = 67120000 bytes, 11136 over one 64 MB slice, so two slices are
            // needed.
            Assert.Equal(2L, m.numSlices);
            // 2098 columns of 1000 float4 pixels are 33568000 bytes, the least a page can hold.
            Assert.True(m.pageSize >= 2098L * 1000L * 16L, "page size " + m.pageSize);
        }
    }

    [Fact]
    public void AColumnTooTallForOneSliceWithItsSliceRadiusIsRefused()
    {
        // a 16 MB column fits in 64 MB, but with a slice radius of 8 every slice needs 17 columns
        var build = System.Threading.Tasks.Task.Run(() => new GPUMem.BufferManager(new GPUMem.BufferRequest(100L, 1000000L, 4L, 8L, 8L), FSharpList<GPUMem.CLDevice>.Empty, null));
        // The task bounds a layout search that never ends to 10 seconds. Task implements
        // IAsyncResult explicitly, hence the cast. Seventeen columns of 16000000 bytes are
        // 272000000, far over 64 MB.
        Assert.True(((IAsyncResult)build).AsyncWaitHandle.WaitOne(10000), "still looking for a slice layout");
        // A faulted task wraps the constructor's exception in an AggregateException, so the
        // message comes from InnerException.
        Assert.Equal("Impossibly large buffer size requested", build.Exception.InnerException.Message);
    }
}
