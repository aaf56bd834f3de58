// Stands in for (replaces) the Cloo 0.7 package, written over Silk.NET.OpenCL:
// the shared CL entry points, platforms, devices and contexts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Silk.NET.OpenCL;

namespace Cloo
{
    static class Cl
    {
        // GetApi() probes "libOpenCL.so.1" and then "libOpenCL.so" on Linux, on Mono as on .NET.
        public static readonly CL Api = CL.GetApi();

        public static void Check(int code)
        {
            // In this stub every nonzero code becomes one plain ComputeException, whereas Cloo
            // maps each OpenCL error code to its own ComputeException subclass.
            if (code != 0) throw new ComputeException(code);
        }

        public static unsafe string Text(Func<UIntPtr, IntPtr, UIntPtr[], int> info)
        {
            var size = new UIntPtr[1];
            Check(info(UIntPtr.Zero, IntPtr.Zero, size));
            var bytes = new byte[(long)size[0].ToUInt64()];
            fixed (byte* p = bytes) Check(info(size[0], (IntPtr)p, null));
            return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        }
    }

    public class ComputePlatform
    {
        static ReadOnlyCollection<ComputePlatform> platforms;
        readonly IntPtr handle;

        public static unsafe ReadOnlyCollection<ComputePlatform> Platforms
        {
            get
            {
                lock (typeof(ComputePlatform))
                {
                    if (platforms != null) return platforms;
                    uint count;
                    Cl.Check(Cl.Api.GetPlatformIDs(0, null, &count));
                    var ids = new IntPtr[count];
                    fixed (IntPtr* p = ids) Cl.Check(Cl.Api.GetPlatformIDs(count, p, null));
                    platforms = ids.Select(id => new ComputePlatform(id)).ToList().AsReadOnly();
                    return platforms;
                }
            }
        }

        unsafe ComputePlatform(IntPtr handle)
        {
            this.handle = handle;
            Name = Cl.Text((size, value, ret) => { fixed (UIntPtr* r = ret) return Cl.Api.GetPlatformInfo(handle, PlatformInfo.Name, size, (void*)value, r); });
            uint count;
            Cl.Check(Cl.Api.GetDeviceIDs(handle, DeviceType.All, 0, null, &count));
            var ids = new IntPtr[count];
            fixed (IntPtr* p = ids) Cl.Check(Cl.Api.GetDeviceIDs(handle, DeviceType.All, count, p, null));
            Devices = ids.Select(id => new ComputeDevice(id)).ToList().AsReadOnly();
        }

        internal IntPtr Handle { get { return handle; } }
        public ReadOnlyCollection<ComputeDevice> Devices { get; private set; }
        public string Name { get; private set; }
    }

    public class ComputeDevice
    {
        internal unsafe ComputeDevice(IntPtr handle)
        {
            Handle = handle;
            Name = Cl.Text((size, value, ret) => { fixed (UIntPtr* r = ret) return Cl.Api.GetDeviceInfo(handle, DeviceInfo.Name, size, (void*)value, r); });
            ulong type, maxAlloc;
            uint image;
            Cl.Check(Cl.Api.GetDeviceInfo(handle, DeviceInfo.Type, (UIntPtr)8, &type, null));
            Cl.Check(Cl.Api.GetDeviceInfo(handle, DeviceInfo.ImageSupport, (UIntPtr)4, &image, null));
            Cl.Check(Cl.Api.GetDeviceInfo(handle, DeviceInfo.MaxMemAllocSize, (UIntPtr)8, &maxAlloc, null));
            Type = (ComputeDeviceTypes)type;
            ImageSupport = image != 0;
            MaxMemoryAllocationSize = (long)maxAlloc;
        }

        internal IntPtr Handle { get; private set; }
        public string Name { get; private set; }
        public ComputeDeviceTypes Type { get; private set; }
        public bool ImageSupport { get; private set; }
        public long MaxMemoryAllocationSize { get; private set; }
    }

    public class ComputeContextPropertyList
    {
        public ComputeContextPropertyList(ComputePlatform platform) { Platform = platform; }

        internal ComputePlatform Platform { get; private set; }
    }

    public class ComputeContext
    {
        const int ContextPlatform = 0x1084;

        /// <summary>
        /// The notify callback and notifyDataPtr are ignored in this stub, so context errors are
        /// never reported through them as they are in Cloo.
        /// </summary>
        public unsafe ComputeContext(ICollection<ComputeDevice> devices, ComputeContextPropertyList properties, ComputeContextNotifier notify, IntPtr notifyDataPtr)
        {
            Devices = devices.ToList().AsReadOnly();
            var ids = Devices.Select(d => d.Handle).ToArray();
            var props = new IntPtr[] { (IntPtr)ContextPlatform, properties.Platform.Handle, IntPtr.Zero };
            int err;
            fixed (IntPtr* pp = props)
            fixed (IntPtr* pd = ids)
                Handle = Cl.Api.CreateContext(pp, (uint)ids.Length, pd, null, null, &err);
            Cl.Check(err);
        }

        internal IntPtr Handle { get; private set; }
        internal ReadOnlyCollection<ComputeDevice> Devices { get; private set; }
    }
}
