// Stands in for (replaces) the Cloo 0.7 package, written over Silk.NET.OpenCL:
// the command queue (kernel launch, buffer reads and writes, image writes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Silk.NET.OpenCL;

namespace Cloo
{
    public class ComputeCommandQueue
    {
        readonly IntPtr handle;

        public unsafe ComputeCommandQueue(ComputeContext context, ComputeDevice device, ComputeCommandQueueFlags properties)
        {
            int err;
            handle = Cl.Api.CreateCommandQueue(context.Handle, device.Handle, (CommandQueueProperties)properties, &err);
            Cl.Check(err);
        }

        public void Finish()
        {
            Cl.Check(Cl.Api.Finish(handle));
        }

        /// <summary>
        /// The events argument is ignored in this stub, so the launch never waits on it and adds no
        /// event to it. Cloo instead adds a ComputeEvent for the command when the collection is not
        /// null and not read-only.
        /// </summary>
        public unsafe void Execute(ComputeKernel kernel, long[] globalWorkOffset, long[] globalWorkSize, long[] localWorkSize, ICollection<ComputeEvent> events)
        {
            var offset = Sizes(globalWorkOffset);
            var global = Sizes(globalWorkSize);
            var local = Sizes(localWorkSize);
            fixed (UIntPtr* po = offset)
            fixed (UIntPtr* pg = global)
            fixed (UIntPtr* pl = local)
                Cl.Check(Cl.Api.EnqueueNdrangeKernel(handle, kernel.Handle, (uint)global.Length, po, pg, pl, 0, null, null));
        }

        /// <summary>
        /// As in Execute, the events argument is ignored here and in Write.
        /// </summary>
        public unsafe void Read<T>(ComputeBuffer<T> source, bool blocking, long offset, long region, IntPtr destination, ICollection<ComputeEvent> events) where T : struct
        {
            long size = Marshal.SizeOf(typeof(T));
            Cl.Check(Cl.Api.EnqueueReadBuffer(handle, source.Handle, blocking, (UIntPtr)(offset * size), (UIntPtr)(region * size), (void*)destination, 0, null, null));
        }

        public unsafe void Write<T>(ComputeBuffer<T> destination, bool blocking, long destinationOffset, long region, IntPtr source, ICollection<ComputeEvent> events) where T : struct
        {
            long size = Marshal.SizeOf(typeof(T));
            Cl.Check(Cl.Api.EnqueueWriteBuffer(handle, destination.Handle, blocking, (UIntPtr)(destinationOffset * size), (UIntPtr)(region * size), (void*)source, 0, null, null));
        }

        public unsafe void WriteToImage(IntPtr source, ComputeImage destination, bool blocking, ICollection<ComputeEvent> events)
        {
            var origin = stackalloc UIntPtr[3];
            var region = stackalloc UIntPtr[3];
            origin[0] = origin[1] = origin[2] = UIntPtr.Zero;
            region[0] = (UIntPtr)destination.Width;
            region[1] = (UIntPtr)destination.Height;
            region[2] = (UIntPtr)1;
            Cl.Check(Cl.Api.EnqueueWriteImage(handle, destination.Handle, blocking, origin, region, UIntPtr.Zero, UIntPtr.Zero, (void*)source, 0, null, null));
        }

        static UIntPtr[] Sizes(long[] values)
        {
            return values == null ? null : values.Select(v => (UIntPtr)(ulong)v).ToArray();
        }
    }
}
