// Stands in for (replaces) the Cloo 0.7 package, written over Silk.NET.OpenCL:
// the enums, delegates, exception and event type that Flam4 names.
using System;

namespace Cloo
{
    [Flags]
    public enum ComputeDeviceTypes : long
    {
        Default = 1, Cpu = 2, Gpu = 4, Accelerator = 8, All = 0xFFFFFFFF
    }

    [Flags]
    public enum ComputeCommandQueueFlags : long
    {
        None = 0, OutOfOrderExecution = 1, Profiling = 2
    }

    [Flags]
    public enum ComputeMemoryFlags : long
    {
        None = 0, ReadWrite = 1, WriteOnly = 2, ReadOnly = 4,
        UseHostPointer = 8, AllocateHostPointer = 16, CopyHostPointer = 32
    }

    public enum ComputeImageChannelOrder : int
    {
        R = 0x10B0, A = 0x10B1, RG = 0x10B2, RA = 0x10B3, Rgb = 0x10B4, Rgba = 0x10B5,
        Bgra = 0x10B6, Argb = 0x10B7, Intensity = 0x10B8, Luminance = 0x10B9
    }

    public enum ComputeImageChannelType : int
    {
        SNormInt8 = 0x10D0, SNormInt16 = 0x10D1, UNormInt8 = 0x10D2, UNormInt16 = 0x10D3,
        SignedInt8 = 0x10D7, SignedInt16 = 0x10D8, SignedInt32 = 0x10D9,
        UnsignedInt8 = 0x10DA, UnsignedInt16 = 0x10DB, UnsignedInt32 = 0x10DC,
        HalfFloat = 0x10DD, Float = 0x10DE
    }

    public delegate void ComputeContextNotifier(string errorInfo, IntPtr clDataPtr, IntPtr clDataSize, IntPtr userDataPtr);

    public delegate void ComputeProgramBuildNotifier(IntPtr programHandle, IntPtr notifyDataPtr);

    public class ComputeException : Exception
    {
        public ComputeException(int code) : base("OpenCL error " + code) { }
    }

    /// <summary>
    /// This class is empty in this stub, unlike Cloo's ComputeEvent, which wraps an OpenCL event
    /// handle.
    /// </summary>
    public class ComputeEvent { }
}
