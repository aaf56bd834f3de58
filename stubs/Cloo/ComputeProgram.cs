// Stands in for (replaces) the Cloo 0.7 package, written over Silk.NET.OpenCL:
// programs (from source or binaries) and their kernels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Silk.NET.OpenCL;

namespace Cloo
{
    public class ComputeProgram : IDisposable
    {
        readonly IntPtr handle;
        readonly ComputeContext context;

        public unsafe ComputeProgram(ComputeContext context, string source)
        {
            this.context = context;
            int err;
            handle = Cl.Api.CreateProgramWithSource(context.Handle, 1, new[] { source }, null, &err);
            Cl.Check(err);
        }

        public unsafe ComputeProgram(ComputeContext context, IList<byte[]> binaries, IList<ComputeDevice> devices)
        {
            this.context = context;
            var ids = devices.Select(d => d.Handle).ToArray();
            var lengths = binaries.Select(b => (UIntPtr)b.Length).ToArray();
            var pins = binaries.Select(b => GCHandle.Alloc(b, GCHandleType.Pinned)).ToArray();
            var pointers = pins.Select(h => h.AddrOfPinnedObject()).ToArray();
            int err;
            try
            {
                fixed (IntPtr* pd = ids)
                fixed (UIntPtr* pl = lengths)
                fixed (IntPtr* pb = pointers)
                    handle = Cl.Api.CreateProgramWithBinary(context.Handle, (uint)ids.Length, pd, pl, (byte**)pb, null, &err);
            }
            finally
            {
                foreach (var h in pins) h.Free();
            }
            Cl.Check(err);
        }

        /// <summary>
        /// The notify callback and notifyDataPtr are ignored here, so no build callback is ever
        /// made, unlike Cloo, which passes the notifier to clBuildProgram.
        /// </summary>
        public unsafe void Build(ICollection<ComputeDevice> devices, string options, ComputeProgramBuildNotifier notify, IntPtr notifyDataPtr)
        {
            var ids = (devices ?? context.Devices).Select(d => d.Handle).ToArray();
            fixed (IntPtr* pd = ids)
                Cl.Check(Cl.Api.BuildProgram(handle, (uint)ids.Length, pd, options ?? "", null, null));
        }

        public unsafe string GetBuildLog(ComputeDevice device)
        {
            return Cl.Text((size, value, ret) => { fixed (UIntPtr* r = ret) return Cl.Api.GetProgramBuildInfo(handle, device.Handle, ProgramBuildInfo.BuildLog, size, (void*)value, r); });
        }

        public unsafe ComputeKernel CreateKernel(string functionName)
        {
            int err;
            var kernel = Cl.Api.CreateKernel(handle, functionName, &err);
            Cl.Check(err);
            return new ComputeKernel(kernel);
        }

        public void Dispose()
        {
            Cl.Api.ReleaseProgram(handle);
        }
    }

    public class ComputeKernel : IDisposable
    {
        internal ComputeKernel(IntPtr handle) { Handle = handle; }

        internal IntPtr Handle { get; private set; }

        public unsafe void SetMemoryArgument(int index, ComputeMemory memObj)
        {
            var mem = memObj.Handle;
            Cl.Check(Cl.Api.SetKernelArg(Handle, (uint)index, (UIntPtr)IntPtr.Size, &mem));
        }

        public unsafe void SetValueArgument<T>(int index, T data) where T : struct
        {
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Cl.Check(Cl.Api.SetKernelArg(Handle, (uint)index, (UIntPtr)Marshal.SizeOf(typeof(T)), (void*)pin.AddrOfPinnedObject()));
            }
            finally
            {
                pin.Free();
            }
        }

        public void Dispose()
        {
            Cl.Api.ReleaseKernel(Handle);
        }
    }
}
