/*
 * Loads a flame onto every OpenCL device and runs render batches on them. flattenFlame packs
 * xforms, node links and a rasterising affine into one float array. loadFlame builds per-device
 * buffers through the sequence classes, fills them with blocking writes, then creates the kernels.
 * renderBatch asks the BufferManager which pages each device owns, writes a page table and
 * enqueues the kernel. Dispose frees device memory, kernels, programs and finally the
 * BufferManager.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cloo;
using static FlameData;
using static GPUMem;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class Core
{
    /// <summary>Copies data into a device buffer (blocking).</summary>
    internal static void writeBuffer<T>(CLDevice device, ComputeBuffer<T> buffer, T[] data) where T : struct
    {
        // The array is pinned so the GC cannot move it while the driver reads its address; the
        // write blocks, so the handle can be freed right after.
        GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            device.Queue.Write<T>(buffer, true, 0L, (long)data.Length, handle.AddrOfPinnedObject(), null);
        }
        finally
        {
            handle.Free();
        }
    }

    internal static float intBits(int value)
    {
        // Reinterprets the int's bits as a float so integer fields fit in the kernel's float
        // array. The value is not converted: 1 becomes the denormal 1.4e-45 and -1 becomes a NaN
        // bit pattern.
        return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
    }

    public partial class Flam4BackEnd
    {
        /// <summary>
        /// The flame as the kernel reads it: the xforms, the links, then the
        /// rasterising affine, which maps the viewport (widened to the image's shape) onto [-1,1]^3.
        /// </summary>
        internal float[] flattenFlame(FlameParameter flame)
        {
            // Starts as sizeValue zeros, so unwritten slots stay 0; an offset past sizeValue
            // throws IndexOutOfRangeException.
            float[] flat = ArrayModule.Create<float>(flame.sizeValue, 0f);
            foreach (Xform xform in flame.xformRepoValue.Values)
            {
                int offset = xform.offsetValue;
                Affine c = xform.coefsValue;
                // Each xform record is the 12 affine coefficients A to L, color index and color
                // speed, then each variation's weight followed by its parameters.
                float[] coefs = new float[] { c.coefficientAValue, c.coefficientBValue, c.coefficientCValue, c.coefficientDValue, c.coefficientEValue, c.coefficientFValue, c.coefficientGValue, c.coefficientHValue, c.coefficientIValue, c.coefficientJValue, c.coefficientKValue, c.coefficientLValue, xform.colorIndexValue, xform.colorSpeedValue };
                Array.Copy(coefs, 0, flat, offset, coefs.Length);
                offset += coefs.Length;
                foreach (Variation variation in xform.varsValue)
                {
                    flat[offset++] = variation.weightValue;
                    foreach (float parameter in variation.parametersValue)
                        flat[offset++] = parameter;
                }
            }
            foreach (XformNode node in flame.xformNodeRepoValue.Values)
            {
                foreach (XformNodeLink link in node.NextLinks)
                {
                    // Each link takes four floats at its offset: weight, state as raw int bits,
                    // opacity, and discard as raw int bits.
                    flat[link.offsetValue] = link.weightValue;
                    flat[link.offsetValue + 1] = Core.intBits(link.stateValue);
                    flat[link.offsetValue + 2] = link.opacityValue;
                    flat[link.offsetValue + 3] = Core.intBits(link.discardValue);
                }
            }
            Affine v = flame.viewportValue.minimumCoverageValue;
            // The coefficients form rows A-D, E-H, I-L; the first three columns are the viewport
            // axes, and D, H, L the centre.
            double[] xAxis = new double[] { v.coefficientAValue, v.coefficientEValue, v.coefficientIValue };
            double[] yAxis = new double[] { v.coefficientBValue, v.coefficientFValue, v.coefficientJValue };
            double[] zAxis = new double[] { v.coefficientCValue, v.coefficientGValue, v.coefficientKValue };
            // Example: axes of length 4 and 2 give regionAspect 2. A 1920x1080 image with aspect
            // ratio 1 gives imageAspect about 1.78, which is smaller, so the y axis is lengthened
            // by 2/1.78 ≈ 1.125. The region becomes 4 by 2.25, matching the image's shape.
            double regionAspect = Math.Sqrt(xAxis[0] * xAxis[0] + xAxis[1] * xAxis[1] + xAxis[2] * xAxis[2]) / Math.Sqrt(yAxis[0] * yAxis[0] + yAxis[1] * yAxis[1] + yAxis[2] * yAxis[2]);
            double imageAspect = (double)this.xdimension * (double)flame.viewportValue.aspectRatioValue / (double)this.ydimension;
            // widened aliases xAxis or yAxis, so scaling it in place also changes the axis the
            // inverse uses.
            double[] widened = imageAspect > regionAspect ? xAxis : yAxis;
            double widening = imageAspect > regionAspect ? imageAspect / regionAspect : regionAspect / imageAspect;
            for (int index = 0; index < 3; index++)
                widened[index] = widened[index] * widening;
            // inverse of the matrix whose columns are the axes: its rows are the cross products over the determinant
            double[][] rows = new double[][] {
                new double[] { yAxis[1] * zAxis[2] - yAxis[2] * zAxis[1], yAxis[2] * zAxis[0] - yAxis[0] * zAxis[2], yAxis[0] * zAxis[1] - yAxis[1] * zAxis[0] },
                new double[] { zAxis[1] * xAxis[2] - zAxis[2] * xAxis[1], zAxis[2] * xAxis[0] - zAxis[0] * xAxis[2], zAxis[0] * xAxis[1] - zAxis[1] * xAxis[0] },
                new double[] { xAxis[1] * yAxis[2] - xAxis[2] * yAxis[1], xAxis[2] * yAxis[0] - xAxis[0] * yAxis[2], xAxis[0] * yAxis[1] - xAxis[1] * yAxis[0] } };
            // The determinant is x·(y×z); coplanar axes give 0, and the division then yields
            // infinities or NaN instead of throwing.
            double determinant = xAxis[0] * rows[0][0] + xAxis[1] * rows[0][1] + xAxis[2] * rows[0][2];
            double[] centre = new double[] { v.coefficientDValue, v.coefficientHValue, v.coefficientLValue };
            // The last 12 floats hold three rows, each with three inverse entries followed by the
            // negated centre component.
            int rasterOffset = flame.sizeValue - 12;
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                    flat[rasterOffset + row * 4 + column] = (float)(rows[row][column] / determinant);
                flat[rasterOffset + row * 4 + 3] = (float)(-centre[row]);
            }
            return flat;
        }

        /// <summary>Loads the flame onto every device: point pool, flat flame, palette and the renderBatch kernels.</summary>
        public void loadFlame(FlameParameter flame)
        {
            this.numXformNodes = flame.xformNodeRepoValue.Count;
            Random rnd = new Random();
            // The point pool is generated once, and the same values go to every device.
            float[] points = SeqModule.ToArray<float>(SeqModule.MapIndexed<float, float>(new MantissaMaskFunc(), new RandomFloatSequence(this, rnd, 0, null, 0, 0f)));
            float[] flat = this.flattenFlame(flame);
            float[] palette = SeqModule.ToArray<float>(new PalettePixelSequence(flame, null, null, 0, 0f));
            // The loop below indexes these lists by device position, so each must hold one element
            // per device in clDevices order.
            this.pointBuffer = SeqModule.ToList<ComputeBuffer<float>>(new PointBufferSequence(this, null, null, 0, null));
            this.flatFlame = SeqModule.ToList<ComputeBuffer<float>>(new FlatFlameBufferSequence(this, flame, null, null, 0, null));
            this.paletteImage = SeqModule.ToList<ComputeMemory>(new PaletteImageSequence(this, flame, null, null, 0, null));
            this.paletteLength = flame.paletteValue.dataValue.Length;
            // Pinned once for all devices and freed in finally even when a write throws.
            GCHandle paletteHandle = GCHandle.Alloc(palette, GCHandleType.Pinned);
            try
            {
                for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
                {
                    Core.writeBuffer<float>(clDevices[index], pointBuffer[index], points);
                    Core.writeBuffer<float>(clDevices[index], flatFlame[index], flat);
                    ComputeImage image = paletteImage[index] as ComputeImage;
                    if (image != null)
                        clDevices[index].Queue.WriteToImage(paletteHandle.AddrOfPinnedObject(), image, true, null);
                    else
                        clDevices[index].Queue.Write<float>((ComputeBuffer<float>)paletteImage[index], true, 0L, (long)palette.Length, paletteHandle.AddrOfPinnedObject(), null);
                }
            }
            finally
            {
                paletteHandle.Free();
            }
            // Kernels are created only after every buffer exists and is filled.
            this.clRenderBatchKernel = SeqModule.ToList<ComputeKernel>(new RenderBatchKernelSequence(this, null, null, 0, null));
        }

        /// <summary>
        /// One batch on every device: renderBatchGlobalSize threads x MAX_ITERATIONS iterations, drawn into the
        /// pages that the BufferManager maps to the device (cleared when mapped, accumulated when offloaded), until
        /// every page has had numBatches batches. False when no device had a page left to draw into.
        /// </summary>
        public bool renderBatch(int numBatches)
        {
            bool drawn = false;
            for (int index = 0, endz = clDevices.Length - 1; index <= endz; index++)
            {
                // A fresh BufferData wraps AccumBufferPagesFunc as the offload the manager runs
                // when it replaces this device's pages.
                FSharpList<PageDescription> pages = bufferManager.getPages(new BufferData(false, true, new AccumBufferPagesFunc(bufferManager)), numBatches, index);
                if (pages.IsEmpty)
                    continue;
                drawn = true;
                // The page table is indexed by absolute page, with -1 for pages not on this
                // device. Example: slices 8 with pages (5, slot 0) and (2, slot 1) gives
                // [-1,-1,1,-1,-1,0,-1,-1].
                int[] pageLookups = ArrayModule.Create<int>((int)bufferManager.slices, -1);
                foreach (PageDescription page in pages)
                    pageLookups[page.AbsolutePage] = page.SlotIndex;
                // This is a blocking write, so the table is complete before the kernel that reads
                // it is queued.
                Core.writeBuffer<int>(clDevices[index], bufferPageRedirectionList[index], pageLookups);
                ComputeKernel kernel = clRenderBatchKernel[index];
                // Indices 0 to 13 must match the kernel's parameter order.
                kernel.SetMemoryArgument(0, bufferManager.deviceBuffers[index]);
                kernel.SetMemoryArgument(1, randSeeds[index]);
                kernel.SetMemoryArgument(2, discardStates[index]);
                kernel.SetMemoryArgument(3, pointBuffer[index]);
                kernel.SetMemoryArgument(4, stateStacks[index]);
                kernel.SetMemoryArgument(5, stateStackIndices[index]);
                kernel.SetMemoryArgument(6, bufferPageRedirectionList[index]);
                kernel.SetMemoryArgument(7, flatFlame[index]);
                kernel.SetMemoryArgument(8, paletteImage[index]);
                kernel.SetValueArgument<int>(9, (int)xdimension);
                kernel.SetValueArgument<int>(10, (int)ydimension);
                kernel.SetValueArgument<int>(11, paletteLength);
                kernel.SetValueArgument<int>(12, (int)bufferManager.slices);
                kernel.SetValueArgument<int>(13, (int)bufferManager._pageSize);
                // Execute only enqueues; the loop moves to the next device without waiting for
                // this one.
                clDevices[index].Queue.Execute(kernel, null, renderBatchGlobalSize, renderBatchLocalSize, null);
            }
            return drawn;
        }

        public void Dispose()
        {
            // Each typed list is upcast to ComputeMemory so all device memory is disposed in one
            // pass.
            FSharpList<ComputeMemory> buffers = ListModule.Concat<ComputeMemory>(new FSharpList<ComputeMemory>[] {
                ListModule.Map<ComputeBuffer<uint>, ComputeMemory>(new MemoryUpcast<uint>(), randSeeds),
                ListModule.Map<ComputeBuffer<uint>, ComputeMemory>(new MemoryUpcast<uint>(), discardStates),
                ListModule.Map<ComputeBuffer<uint>, ComputeMemory>(new MemoryUpcast<uint>(), stateStacks),
                ListModule.Map<ComputeBuffer<uint>, ComputeMemory>(new MemoryUpcast<uint>(), stateStackIndices),
                ListModule.Map<ComputeBuffer<int>, ComputeMemory>(new MemoryUpcast<int>(), bufferPageRedirectionList),
                ListModule.Map<ComputeBuffer<float>, ComputeMemory>(new MemoryUpcast<float>(), pointBuffer),
                ListModule.Map<ComputeBuffer<float>, ComputeMemory>(new MemoryUpcast<float>(), flatFlame),
                paletteImage });
            foreach (ComputeMemory buffer in buffers)
                buffer.Dispose();
            foreach (ComputeKernel kernel in clRenderBatchKernel)
                kernel.Dispose();
            // Programs are disposed after the kernels built from them.
            foreach (ComputeProgram[] programs in new ComputeProgram[][] { clRenderBatchProgram, clPostProcessProgram, clClearBufferProgram })
                foreach (ComputeProgram program in programs)
                    program.Dispose();
            if (bufferManager != null)
                bufferManager.Dispose();
        }
    }

    [Serializable]
    internal class MemoryUpcast<T> : FSharpFunc<ComputeBuffer<T>, ComputeMemory> where T : struct
    {
        internal MemoryUpcast()
        {
        }
        /// <summary>
        /// Returns the same buffer reference typed as its base class.
        /// </summary>
        public override ComputeMemory Invoke(ComputeBuffer<T> buffer)
        {
            return buffer;
        }
    }
}
