// Stands in for (replaces) the Cloo 0.7 package, written over Silk.NET.OpenCL:
// memory objects (buffers and 2D images) and image formats.
using System;
using System.Runtime.InteropServices;
using Silk.NET.OpenCL;

namespace Cloo
{
    public abstract class ComputeMemory : IDisposable
    {
        internal IntPtr Handle { get; set; }

        /// <summary>
        /// The handle is released only by this call, as this stub has no finalizer, unlike Cloo,
        /// whose memory objects also release their handles when finalized.
        /// </summary>
        public void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            Cl.Check(Cl.Api.ReleaseMemObject(Handle));
            Handle = IntPtr.Zero;
        }
    }

    public class ComputeBuffer<T> : ComputeMemory where T : struct
    {
        public unsafe ComputeBuffer(ComputeContext context, ComputeMemoryFlags flags, long count)
        {
            int err;
            Handle = Cl.Api.CreateBuffer(context.Handle, (MemFlags)flags, (UIntPtr)(count * Marshal.SizeOf(typeof(T))), null, &err);
            Cl.Check(err);
            Count = count;
        }

        public long Count { get; private set; }
    }

    public abstract class ComputeImage : ComputeMemory
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public class ComputeImage2D : ComputeImage
    {
        public unsafe ComputeImage2D(ComputeContext context, ComputeMemoryFlags flags, ComputeImageFormat format, int width, int height, long rowPitch, IntPtr data)
        {
            var clFormat = new ImageFormat((ChannelOrder)format.ChannelOrder, (ChannelType)format.ChannelType);
            int err;
            Handle = Cl.Api.CreateImage2D(context.Handle, (MemFlags)flags, &clFormat, (UIntPtr)width, (UIntPtr)height, (UIntPtr)rowPitch, (void*)data, &err);
            Cl.Check(err);
            Width = width;
            Height = height;
        }
    }

    public struct ComputeImageFormat
    {
        public ComputeImageFormat(ComputeImageChannelOrder channelOrder, ComputeImageChannelType channelType)
        {
            ChannelOrder = channelOrder;
            ChannelType = channelType;
        }

        internal readonly ComputeImageChannelOrder ChannelOrder;
        internal readonly ComputeImageChannelType ChannelType;
    }
}
