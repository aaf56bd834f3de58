/*
 * Splits a padded, multi-channel float image into column slices small enough for one 64 MiB GPU
 * allocation, and manages host and device memory for those slices across one or more OpenCL
 * devices through Cloo. BufferManager picks the slice count with FindSliceLayout and
 * sliceMemorySize. For each device it then allocates a device buffer and an unmanaged staging
 * buffer sized by that device's active slice count, and cuts the staging buffer into page
 * pointers. prepareBuffers clears a device buffer with a clearBuffer kernel. The offLoad methods
 * read it back into staging memory and start a background task, which the next offload,
 * finishAsyncTasks or outputBuffers waits on. AddStagingPageToMerge and CopyStagingPageToMerge
 * move one staging page into mergeBuffer, and the small closure classes are the map, fold and
 * sequence functions these steps use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.IO;
using Cloo;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class GPUMem
{
    /// <summary>
    /// Disposes every buffer in the list, in list order.
    /// </summary>
    public static void deleteBuffers(FSharpList<ComputeBuffer<double>> buffers)
    {
        // ListModule.Map is used only to run BufferDisposer on each element, so the resulting list
        // of units is never read. A Dispose exception stops the walk and leaves later buffers
        // undisposed.
        FSharpList<Unit> disposed = ListModule.Map<ComputeBuffer<double>, Unit>(new BufferDisposer(), buffers);
    }
    /// <summary>
    /// Finds the smallest slice count, starting from the given one, whose per-slice byte size is at
    /// most 67108864 (64 MiB), and returns (slices, bytes). Example with Width 10000, Height 2000,
    /// 4 channels and both radii 0: each column is 2000*4*4 = 32000 bytes. Slices 1 to 4 give
    /// 320000000, 160000000, 106688000 and 80000000 bytes; 5 gives 2000*32000 = 64000000, which
    /// fits, so the result is (5, 64000000).
    /// </summary>
    internal static Tuple<long, long> FindSliceLayout(BufferRequest requestedBuffer, BufferManager @this, long slices)
    {
        // The loop has no upper bound. It ends because, once slices reaches the padded width, the
        // width term is one column, and the BufferManager constructor has already rejected
        // requests whose one column plus halo exceeds the limit.
        while (true)
        {
            long res = @this.sliceMemorySize(requestedBuffer, slices);
            // The limit is inclusive, so a slice of exactly 64 MiB is accepted.
            if (res <= 67108864L)
            {
                return new Tuple<long, long>(slices, res);
            }
            slices = slices + 1L;
        }
    }
    /// <summary>
    /// Adds one staging page, element by element, onto the host page it maps to. The source is the
    /// staging pointer at slot MappedGpuPageSlot of the given device, and the target is
    /// mergeBuffer[AbsolutePageNumber]. The staging data must have been read from the device first,
    /// and no other thread may be writing the same merge page.
    /// </summary>
    internal static unsafe void AddStagingPageToMerge(BufferManager manager, int deviceIndex, PageDescription desc, Unit unitVar0)
    {
        // deviceStagingPagePointers is an F# list of F# lists, so both index operations walk the
        // lists from the head.
        IntPtr pagePointer = manager.deviceStagingPagePointers[deviceIndex][desc.MappedGpuPageSlot];
        int lastIndex;
        int index = 0;
        // _pageSize is in bytes and each element is a 4-byte float. For 64000000 bytes the loop
        // covers indices 0 to 15999999, which matches the length of every mergeBuffer page.
        lastIndex = (int)manager._pageSize / 4 - 1;
        // Guards the do-while so that a page size under 4 bytes (lastIndex -1) copies nothing
        // instead of running once.
        if (lastIndex >= index)
            do
                manager.mergeBuffer[desc.AbsolutePageNumber][index] = manager.mergeBuffer[desc.AbsolutePageNumber][index] + *((float*)pagePointer.ToPointer() + index);
            while (++index != lastIndex + 1);
    }
    /// <summary>
    /// Same walk as AddStagingPageToMerge, but it overwrites the merge page with the staging values
    /// instead of summing into it. Whatever the page held before is discarded.
    /// </summary>
    internal static unsafe void CopyStagingPageToMerge(BufferManager manager, int deviceIndex, PageDescription desc, Unit unitVar0)
    {
        IntPtr pagePointer = manager.deviceStagingPagePointers[deviceIndex][desc.MappedGpuPageSlot];
        int lastIndex;
        int index = 0;
        // The element count is again _pageSize / 4 floats, the same bound used when the merge
        // pages were allocated.
        lastIndex = (int)manager._pageSize / 4 - 1;
        if (lastIndex >= index)
            do
                manager.mergeBuffer[desc.AbsolutePageNumber][index] = *((float*)pagePointer.ToPointer() + index);
            while (++index != lastIndex + 1);
    }

    /// <summary>
    /// Immutable record of one OpenCL device setup: device, context, command queue, queue depth,
    /// event array, optional compiler service and platform. Only clEvents can be reassigned.
    /// BufferManager reads Context to allocate device buffers and Queue to run kernels and reads.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CLDevice : IEquatable<CLDevice>, IStructuralEquatable
    {
        /// <summary>
        /// Backing fields are internal, so other code in this assembly reads Device, Context and
        /// Queue directly instead of through the properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ComputeDevice Device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ComputeContext Context;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ComputeCommandQueue Queue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int Depth;
        /// <summary>
        /// Events is the only public, writable backing field. Equality and hashing both include it,
        /// so reassigning it changes a device's hash code.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeEvent[] Events;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<CompilerDriver.CompilerService> Service;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ComputePlatform Platform;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ComputeDevice clDevice
        {
            get
            {
                return Device;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ComputeContext clContext
        {
            get
            {
                return Context;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public ComputeCommandQueue clQueue
        {
            get
            {
                return Queue;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int queueDepth
        {
            get
            {
                return Depth;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ComputeEvent[] clEvents
        {
            get
            {
                return Events;
            }
            set
            {
                Events = value;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<CompilerDriver.CompilerService> compilerService
        {
            get
            {
                return Service;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public ComputePlatform clPlatform
        {
            get
            {
                return Platform;
            }
        }
        /// <summary>
        /// Stores each argument as given; no argument is checked for null.
        /// </summary>
        public CLDevice(ComputeDevice clDevice, ComputeContext clContext, ComputeCommandQueue clQueue, int queueDepth, ComputeEvent[] clEvents, FSharpOption<CompilerDriver.CompilerService> compilerService, ComputePlatform clPlatform)
        {
            this.Device = clDevice;
            this.Context = clContext;
            this.Queue = clQueue;
            this.Depth = queueDepth;
            this.Events = clEvents;
            this.Service = compilerService;
            this.Platform = clPlatform;
        }
        /// <summary>
        /// Combines the seven field hashes starting from Platform and ending with Device. Each step
        /// adds -1640531527, the field hash, and the previous value shifted left 6 and right 2.
        /// Because the previous value feeds each step, the same values in different fields give
        /// different hashes.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            else
            {
                // The shifts of 0 contribute nothing, so hash1 is just the constant plus the
                // Platform hash.
                int hash1 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputePlatform>(comp, Platform) + ((0 << 6) + (0 >> 2));
                int hash2 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<CompilerDriver.CompilerService>>(comp, Service) + ((hash1 << 6) + (hash1 >> 2));
                int hash3 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeEvent[]>(comp, Events) + ((hash2 << 6) + (hash2 >> 2));
                // Depth is an int and is added directly rather than hashed through the comparer.
                int hash4 = -1640531527 + Depth + ((hash3 << 6) + (hash3 >> 2));
                int hash5 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeCommandQueue>(comp, Queue) + ((hash4 << 6) + (hash4 >> 2));
                int hash6 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeContext>(comp, Context) + ((hash5 << 6) + (hash5 >> 2));
                int hash7 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeDevice>(comp, Device) + ((hash6 << 6) + (hash6 >> 2));
                return hash7;
            }
        }
        /// <summary>
        /// Uses the F# generic equality comparer, so this hash matches the structural Equals below.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Compares fields in declaration order and stops at the first mismatch. Every
        /// reference-typed field goes through the supplied comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            else
            {
                // An object of any other type, or null, is unequal rather than an error.
                CLDevice other = obj as CLDevice;
                if (other == null)
                    return false;
                else if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeDevice>(comp, Device, other.Device))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeContext>(comp, Context, other.Context))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeCommandQueue>(comp, Queue, other.Queue))
                        {
                            if (Depth == other.Depth)
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeEvent[]>(comp, Events, other.Events))
                                {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<CompilerDriver.CompilerService>>(comp, Service, other.Service))
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputePlatform>(comp, Platform, other.Platform);
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Typed equality using F# ER semantics for every field; Depth is compared as a plain int.
        /// </summary>
        public bool Equals(CLDevice obj)
        {
            if (this == null)
                return obj == null;
            else if (obj == null)
                return false;
            else if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeDevice>(Device, obj.Device))
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeContext>(Context, obj.Context))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeCommandQueue>(Queue, obj.Queue))
                    {
                        if (Depth == obj.Depth)
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeEvent[]>(Events, obj.Events))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<CompilerDriver.CompilerService>>(Service, obj.Service))
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputePlatform>(Platform, obj.Platform);
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Routes through the typed Equals, so comparing to a non-CLDevice or to null returns
        /// false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            CLDevice _casted_ = obj as CLDevice;
            if (_casted_ == null)
                return false;
            else
                return Equals(_casted_);
        }
    }
    /// <summary>
    /// Immutable description of the image to be sliced: width and height in pixels, channels per
    /// pixel, and two border radii. BufferManager uses TotalRadius to pad the height and both radii
    /// to size each slice's halo. Instances order by Width first, and CompareRequestsFromHeight
    /// settles ties.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BufferRequest : IEquatable<BufferRequest>, IStructuralEquatable, IComparable<BufferRequest>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Width is in columns; sliceMemorySize divides its padded value among the slices.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long RequestWidth;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long RequestHeight;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long RequestChannels;
        /// <summary>
        /// SliceRadius is the number of extra columns on each side that every slice carries, as
        /// 2*SliceRadius columns in sliceMemorySize.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long RequestSliceRadius;
        /// <summary>
        /// TotalRadius pads the height on both sides, and its excess over SliceRadius pads the
        /// width being split.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long RequestTotalRadius;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public long Width
        {
            get
            {
                return RequestWidth;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public long Height
        {
            get
            {
                return RequestHeight;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public long NumChannels
        {
            get
            {
                return RequestChannels;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public long SliceRadius
        {
            get
            {
                return RequestSliceRadius;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public long TotalRadius
        {
            get
            {
                return RequestTotalRadius;
            }
        }
        /// <summary>
        /// Stores the values unchecked. Negative or zero sizes flow straight into the layout
        /// arithmetic.
        /// </summary>
        public BufferRequest(long width, long height, long numChannels, long sliceRadius, long totalRadius)
        {
            this.RequestWidth = width;
            this.RequestHeight = height;
            this.RequestChannels = numChannels;
            this.RequestSliceRadius = sliceRadius;
            this.RequestTotalRadius = totalRadius;
        }
        /// <summary>
        /// Orders by Width and hands equal widths to CompareRequestsFromHeight. A null argument
        /// sorts before this instance.
        /// </summary>
        public int CompareTo(BufferRequest obj)
        {
            if (this == null)
                return obj == null ? 0 : -1;
            else if (obj == null)
                return 1;
            else
            {
                // Any nonzero width comparison is returned as is, so the remaining fields only
                // matter when widths are equal.
                int result = LanguagePrimitives.GenericComparer.Compare(RequestWidth, obj.RequestWidth);
                if (result < 0)
                    return result;
                else if (0 < result)
                    return result;
                else
                    return CompareRequestsFromHeight(this, obj, null);
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException when obj is not a BufferRequest, instead of
        /// returning a sign.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((BufferRequest) obj);
        }
        /// <summary>
        /// The comparer argument is not used. Width is compared directly as longs, and the
        /// tie-break is called with null.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            BufferRequest other = (BufferRequest) obj;
            if (this == null)
                return other == null ? 0 : -1;
            else if (other == null)
                return 1;
            else
            {
                // Gives -1, 0 or 1 from the two longs without subtracting them, so extreme widths
                // cannot overflow.
                int result = RequestWidth < other.RequestWidth ? -1 : (RequestWidth > other.RequestWidth ? 1 : 0);
                if (result < 0)
                    return result;
                else if (0 < result)
                    return result;
                else
                    return CompareRequestsFromHeight(this, other, null);
            }
        }
        /// <summary>
        /// Hashes the five longs from TotalRadius back to Width with the same add-and-shift mixing
        /// as CLDevice.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            else
            {
                int hash1 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long>(comp, RequestTotalRadius) + ((0 << 6) + (0 >> 2));
                int hash2 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long>(comp, RequestSliceRadius) + ((hash1 << 6) + (hash1 >> 2));
                int hash3 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long>(comp, RequestChannels) + ((hash2 << 6) + (hash2 >> 2));
                int hash4 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long>(comp, RequestHeight) + ((hash3 << 6) + (hash3 >> 2));
                int hash5 = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long>(comp, RequestWidth) + ((hash4 << 6) + (hash4 >> 2));
                return hash5;
            }
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Equal only when all five dimensions match, checked Width, Height, NumChannels,
        /// SliceRadius, TotalRadius.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            else
            {
                BufferRequest other = obj as BufferRequest;
                if (other == null)
                    return false;
                else
                {
                    if (RequestWidth == other.RequestWidth)
                    {
                        if (RequestHeight == other.RequestHeight)
                        {
                            if (RequestChannels == other.RequestChannels)
                            {
                                if (RequestSliceRadius == other.RequestSliceRadius)
                                    return RequestTotalRadius == other.RequestTotalRadius;
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Same field-by-field check as the comparer overload; a null argument gives false.
        /// </summary>
        public bool Equals(BufferRequest obj)
        {
            if (this == null)
                return obj == null;
            else if (obj == null)
                return false;
            else
            {
                if (RequestWidth == obj.RequestWidth)
                {
                    if (RequestHeight == obj.RequestHeight)
                    {
                        if (RequestChannels == obj.RequestChannels)
                        {
                            if (RequestSliceRadius == obj.RequestSliceRadius)
                                return RequestTotalRadius == obj.RequestTotalRadius;
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// A non-BufferRequest argument gives false rather than throwing.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            BufferRequest _casted_ = obj as BufferRequest;
            if (_casted_ == null)
                return false;
            else
                return Equals(_casted_);
        }
    }
    /// <summary>
    /// Record pairing input and output flags with an offload callback that takes an int. It has no
    /// custom equality, so instances compare by reference.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BufferData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool InputFlag;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool OutputFlag;
        /// <summary>
        /// The callback is stored unchanged and may be null; nothing in this class invokes it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpFunc<int, Unit> OffLoadAction;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool IsInput
        {
            get
            {
                return InputFlag;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool IsOutput
        {
            get
            {
                return OutputFlag;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpFunc<int, Unit> OffLoadFunction
        {
            get
            {
                return OffLoadAction;
            }
        }
        /// <summary>
        /// Stores the two flags and the callback exactly as passed.
        /// </summary>
        public BufferData(bool isInput, bool isOutput, FSharpFunc<int, Unit> offLoadFunction)
        {
            this.InputFlag = isInput;
            this.OutputFlag = isOutput;
            this.OffLoadAction = offLoadFunction;
        }
    }
    /// <summary>
    /// Maps one slice of the whole image to a page slot on a device. AbsolutePageNumber indexes
    /// mergeBuffer and batchesCount, and MappedGpuPageSlot indexes that device's staging page
    /// pointers. Both fields are mutable and both feed the hash, so a changed instance can be lost
    /// from a hashed collection.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PageDescription : IEquatable<PageDescription>, IStructuralEquatable, IComparable<PageDescription>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Must lie in 0..slices-1, because it is used directly as an array index into mergeBuffer
        /// and batchesCount.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int AbsolutePage;
        /// <summary>
        /// Must lie in 0..activeSliceCount-1 for its device, because it selects a staging page
        /// pointer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int SlotIndex;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int AbsolutePageNumber
        {
            get
            {
                return AbsolutePage;
            }
            set
            {
                AbsolutePage = value;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int MappedGpuPageSlot
        {
            get
            {
                return SlotIndex;
            }
            set
            {
                SlotIndex = value;
            }
        }
        /// <summary>
        /// Stores both indices unchecked.
        /// </summary>
        public PageDescription(int absolutePageNumber, int mappedGpuPageSlot)
        {
            this.AbsolutePage = absolutePageNumber;
            this.SlotIndex = mappedGpuPageSlot;
        }
        /// <summary>
        /// Orders by absolute page, then by slot, so sorting groups all mappings of one slice
        /// together.
        /// </summary>
        public int CompareTo(PageDescription obj)
        {
            if (this == null)
                return obj == null ? 0 : -1;
            else if (obj == null)
                return 1;
            else
            {
                int result = LanguagePrimitives.GenericComparer.Compare(AbsolutePage, obj.AbsolutePage);
                if (result < 0)
                    return result;
                else if (0 < result)
                    return result;
                else
                {
                    return LanguagePrimitives.GenericComparer.Compare(SlotIndex, obj.SlotIndex);
                }
            }
        }
        public int CompareTo(object obj)
        {
            return CompareTo((PageDescription) obj);
        }
        /// <summary>
        /// Same ordering as the typed CompareTo, without the generic comparer. The cast throws when
        /// obj has another type.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            PageDescription other = (PageDescription) obj;
            if (this == null)
                return other == null ? 0 : -1;
            else if (other == null)
                return 1;
            else
            {
                int result = AbsolutePage < other.AbsolutePage ? -1 : (AbsolutePage > other.AbsolutePage ? 1 : 0);
                if (result < 0)
                    return result;
                else if (0 < result)
                    return result;
                else
                    return SlotIndex < other.SlotIndex ? -1 : (SlotIndex > other.SlotIndex ? 1 : 0);
            }
        }
        /// <summary>
        /// Example with SlotIndex 0 and AbsolutePage 0: hash1 is -1640531527, and hash2 adds
        /// -1640531527 to hash1 shifted left 6 plus hash1 shifted right 2, with int overflow
        /// wrapping silently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            else
            {
                int hash1 = -1640531527 + SlotIndex + ((0 << 6) + (0 >> 2));
                int hash2 = -1640531527 + AbsolutePage + ((hash1 << 6) + (hash1 >> 2));
                return hash2;
            }
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Equal when both indices match; the comparer is not consulted because both fields are
        /// ints.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            else
            {
                PageDescription other = obj as PageDescription;
                if (other == null)
                    return false;
                else if (AbsolutePage == other.AbsolutePage)
                {
                    return SlotIndex == other.SlotIndex;
                }
                else
                    return false;
            }
        }
        public bool Equals(PageDescription obj)
        {
            if (this == null)
                return obj == null;
            else if (obj == null)
                return false;
            else if (AbsolutePage == obj.AbsolutePage)
            {
                return SlotIndex == obj.SlotIndex;
            }
            else
                return false;
        }
        /// <summary>
        /// Routes non-PageDescription arguments to false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            PageDescription _casted_ = obj as PageDescription;
            if (_casted_ == null)
                return false;
            else
                return Equals(_casted_);
        }
    }
    /// <summary>
    /// F# function object that disposes a buffer and returns unit; deleteBuffers maps it over a
    /// list.
    /// </summary>
    [Serializable]
    internal class BufferDisposer : FSharpFunc<ComputeBuffer<double>, Unit>
    {
        internal BufferDisposer() {
        }
        public override Unit Invoke(ComputeBuffer<double> buffer)
        {
            buffer.Dispose();
            // Null is the value of F# unit here.
            return null;
        }
    }
    [Serializable]
    [AllowNullLiteral]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class BufferManager : IDisposable
    {
        /// <summary>
        /// One OpenCL program per device. Element i must be the program built for device i, because
        /// prepareBuffers pairs them by index.
        /// </summary>
        internal ComputeProgram[] clClearBufferProgram;
        /// <summary>
        /// Devices fixes the order for every per-device list below. Each deviceIndex argument is a
        /// position in it.
        /// </summary>
        internal FSharpList<CLDevice> Devices;
        /// <summary>
        /// Number of column slices chosen by FindSliceLayout, and the length of mergeBuffer and
        /// batchesCount.
        /// </summary>
        internal long slices;
        /// <summary>
        /// Bytes per slice, at most 67108864. Host pages hold _pageSize / 4 floats.
        /// </summary>
        internal long _pageSize;
        /// <summary>
        /// Host copy of the whole result, one float array per slice, indexed by
        /// PageDescription.AbsolutePageNumber.
        /// </summary>
        internal float[][] mergeBuffer;
        /// <summary>
        /// Per-slice counter that resetBatchCount zeroes and the batch predicates compare against a
        /// limit.
        /// </summary>
        internal int[] batchesCount;
        /// <summary>
        /// Per device, how many slices fit at once: the lesser of the total slice count and what
        /// 95% of the device's maximum allocation holds.
        /// </summary>
        internal FSharpList<long> activeSliceCounts;
        /// <summary>
        /// Unmanaged host memory from Marshal.AllocHGlobal, one block per device of _pageSize *
        /// activeSliceCount bytes.
        /// </summary>
        internal FSharpList<IntPtr> deviceStagingBuffers;
        /// <summary>
        /// Per device, the start address of each page inside its staging block, spaced _pageSize
        /// bytes apart.
        /// </summary>
        internal FSharpList<FSharpList<IntPtr>> deviceStagingPagePointers;
        internal FSharpList<ComputeBuffer<float>> deviceBuffers;
        /// <summary>
        /// Per device, the list of pages currently mapped to its slots. Every list starts empty.
        /// </summary>
        internal FSharpList<PageDescription>[] pageDescs;
        /// <summary>
        /// Per device, the last background staging task. Each offload waits on it before reusing
        /// that device's staging block.
        /// </summary>
        internal Task<Unit>[] stagingBufferTask;
        /// <summary>
        /// Builds the whole layout up front. It throws for requests too large for any slicing;
        /// otherwise it allocates every host, staging and device buffer and starts one finished
        /// placeholder task per device.
        /// </summary>
        public BufferManager(BufferRequest requestedBuffer, FSharpList<CLDevice> devices, ComputeProgram[] clClearBufferProgram)
        {
            this.clClearBufferProgram = clClearBufferProgram;
            // Example: Height 2000 and TotalRadius 10 give 2020 padded rows.
            long paddedHeight = requestedBuffer.Height + requestedBuffer.TotalRadius * 2L;
            // Bytes in one padded column across all channels. With 2020 rows and 4 channels that
            // is 2020*4*4 = 32320.
            long columnSize = paddedHeight * requestedBuffer.NumChannels * 4L;
            // The smallest possible slice is one column plus 2*SliceRadius halo columns. If even
            // that exceeds 64 MiB, no slice count can fit, and FindSliceLayout would never return.
            if (columnSize * (1L + requestedBuffer.SliceRadius * 2L) > 67108864L)
                throw new Exception("Impossibly large buffer size requested");
            else
            {
                Devices = devices;
                // Devices must be set first, and FindSliceLayout must run before anything below
                // that reads slices or _pageSize.
                Tuple<long, long> layout = FindSliceLayout(requestedBuffer, this, 1L);
                slices = layout.Item1;
                _pageSize = layout.Item2;
                // Every entry first points to one shared one-element array. The next line replaces
                // each entry with its own page, so no page is shared.
                mergeBuffer = ArrayModule.Create<float[]>((int)slices, new float[] {0.0F});
                // PageMemoryInitializer writes a new zeroed array of _pageSize / 4 floats into
                // each index.
                ArrayModule.IterateIndexed<float[]>(new PageMemoryInitializer(this), mergeBuffer);
                batchesCount = ArrayModule.Create<int>((int)slices, 0);
                // Needs slices and _pageSize set, and must run before the staging and device
                // allocations, which size themselves from these counts.
                activeSliceCounts = ListModule.Map<CLDevice, long>(new ActiveSliceCounter(this), Devices);
                // Allocates unmanaged memory for each device by index; nothing here releases it.
                deviceStagingBuffers = ListModule.MapIndexed<CLDevice, IntPtr>(new StagingBufferAllocator(this), Devices);
                // Cuts each staging block into per-page pointers, so deviceStagingBuffers must
                // already exist.
                deviceStagingPagePointers = ListModule.MapIndexed<IntPtr, FSharpList<IntPtr>>(new StagingPageListBuilder(this), deviceStagingBuffers);
                // Device-side buffers come from each device's own context and are sized in floats.
                deviceBuffers = ListModule.MapIndexed<CLDevice, ComputeBuffer<float>>(new DeviceBufferAllocator(this), Devices);
                // One empty page list per device; pageDescs is an array so it can be indexed and
                // replaced per device.
                pageDescs = ListModule.ToArray<FSharpList<PageDescription>>(ListModule.MapIndexed<CLDevice, FSharpList<PageDescription>>(new EmptyPageListFactory(), Devices));
                // Zeroes every merge page again; the pages were already created as zeros by
                // PageMemoryInitializer.
                IEnumerator<float[]> pageEnumerator = ((IEnumerable<float[]>) mergeBuffer).GetEnumerator();
                while (pageEnumerator.MoveNext())
                {
                    float[] page = pageEnumerator.Current;
                    Array.Clear(page, 0, page.Length);
                }
                // Enumerating StagingTaskSequence starts one no-op task per staging buffer.
                // Because of this, the first Wait in an offload or finishAsyncTasks has a task to
                // wait on and returns at once.
                stagingBufferTask = SeqModule.ToArray<Task<Unit>>(new StagingTaskSequence(this, null, null, 0, null));
            }
        }
        /// <summary>
        /// Clears the active part of one device's buffer by running its clearBuffer kernel over
        /// pages and active slices.
        /// </summary>
        public void prepareBuffers(int deviceIndex)
        {
            // Creates one clearBuffer kernel from every program in clClearBufferProgram, although
            // only the one at deviceIndex runs. All of them are disposed at the end of the call.
            FSharpList<ComputeKernel> clearKernels = SeqModule.ToList<ComputeKernel>(new KernelSequence(this, null, null, 0, null));
            // Argument 0 is the device buffer to clear, matching the program by index.
            clearKernels[deviceIndex].SetMemoryArgument(0, deviceBuffers[deviceIndex]);
            // Argument 1 is the page size in 16-byte units. For 64000000 bytes that is 4000000.
            clearKernels[deviceIndex].SetValueArgument<int>(1, (int)_pageSize / 16);
            // Argument 2 is how many slices are active on this device.
            clearKernels[deviceIndex].SetValueArgument<int>(2, (int)activeSliceCounts[deviceIndex]);
            // Work groups are 32 items along the page and 4 along the slices.
            long[] localSize = new long[] {32L, 4L};
            long[] globalSize = new long[2];
            // Rounds the page extent up to a multiple of 32. For 4000000 units, 4000000 / 32 =
            // 125000 exactly, so the global size is 4000000.
            globalSize[0] = localSize[0] * (long)(float)Math.Ceiling((double)(_pageSize / 16f / localSize[0]));
            // Rounds the slice extent up to a multiple of 4. Five active slices give ceil(1.25) =
            // 2 groups, so 8 work items, and the kernel receives the real count in argument 2.
            globalSize[1] = localSize[1] * (long)(float)Math.Ceiling((double)((float)activeSliceCounts[deviceIndex] / (float)localSize[1]));
            // Queues the kernel without waiting for it. The next command on the same queue, such
            // as the read in an offload, runs after it on an in-order queue.
            Devices[deviceIndex].Queue.Execute(clearKernels[deviceIndex], null, globalSize, localSize, null);
            foreach (ComputeKernel kernel in clearKernels)
                kernel.Dispose();
        }
        /// <summary>
        /// Reads one device's buffer into its staging block, then starts a task from
        /// OffloadAccumState with the page list as it stood at entry.
        /// </summary>
        public void offLoadBuffersAccum(int deviceIndex)
        {
            // Taken before waiting, so the task works on the mapping present when the offload was
            // requested.
            FSharpList<PageDescription> desc = pageDescs[deviceIndex];
            // Waits for the previous staging task, because the read below overwrites the staging
            // block that task may still be using.
            this.stagingBufferTask[deviceIndex].Wait();
            CLDevice device = this.Devices[deviceIndex];
            ComputeCommandQueue clQueue = device.clQueue;
            ComputeBuffer<float> source = this.deviceBuffers[deviceIndex];
            // Element count in floats, e.g. 64000000 bytes * 5 slices / 4 = 80000000.
            long region = this._pageSize * this.activeSliceCounts[deviceIndex] / 4L;
            IntPtr destination = this.deviceStagingBuffers[deviceIndex];
            long offset = 0L;
            // Blocking read (the true argument), so the staging block is complete before the task
            // starts.
            clQueue.Read<float>(source, true, offset, region, destination, null);
            // The old task object is replaced only after the Wait, so stagingBufferTask always
            // holds the newest task for the device.
            stagingBufferTask[deviceIndex] = new Task<Unit>(new OffloadAccumState(this, deviceIndex, desc).Invoke);
            stagingBufferTask[deviceIndex].Start();
        }
        /// <summary>
        /// Same sequence as offLoadBuffersAccum, except that the background task comes from
        /// OffloadReplaceState.
        /// </summary>
        public void offLoadBuffersReplace(int deviceIndex)
        {
            FSharpList<PageDescription> desc = pageDescs[deviceIndex];
            this.stagingBufferTask[deviceIndex].Wait();
            CLDevice device = this.Devices[deviceIndex];
            ComputeCommandQueue clQueue = device.clQueue;
            ComputeBuffer<float> source = this.deviceBuffers[deviceIndex];
            long region = this._pageSize * this.activeSliceCounts[deviceIndex] / 4L;
            IntPtr destination = this.deviceStagingBuffers[deviceIndex];
            long offset = 0L;
            clQueue.Read<float>(source, true, offset, region, destination, null);
            stagingBufferTask[deviceIndex] = new Task<Unit>(new OffloadReplaceState(this, deviceIndex, desc).Invoke);
            stagingBufferTask[deviceIndex].Start();
        }
        /// <summary>
        /// Returns the device buffer itself, not a copy, so kernels can write into it before an
        /// offload.
        /// </summary>
        public ComputeBuffer<float> deviceBuffer(int deviceIndex)
        {
            return deviceBuffers[deviceIndex];
        }
        /// <summary>
        /// Waits for every device's staging task, then returns mergeBuffer. The caller gets the
        /// live arrays, so later offloads change what it holds.
        /// </summary>
        public float[][] outputBuffers()
        {
            // Reads the array of current tasks. Offloads started after this point are not waited
            // for.
            Task<Unit>[] tasks = this.stagingBufferTask;
            for (int index = 0; index < tasks.Length; index++)
            {
                Task<Unit> t = tasks[index];
                FSharpAsync.RunSynchronously<Unit>(FSharpAsync.AwaitTask<Unit>(t), null, null);
            }
            return mergeBuffer;
        }
        /// <summary>
        /// Sets every slice's batch counter back to zero.
        /// </summary>
        public void resetBatchCount()
        {
            for (int index = 0; index < batchesCount.Length; index++)
            {
                batchesCount[index] = 0;
            }
        }
        public long numSlices
        {
            get
            {
                return slices;
            }
        }
        public long pageSize
        {
            get
            {
                return _pageSize;
            }
        }
        /// <summary>
        /// Blocks until the device's latest staging task ends; an exception from that task is
        /// rethrown here.
        /// </summary>
        public void finishAsyncTasks(int deviceIndex)
        {
            this.stagingBufferTask[deviceIndex].Wait();
        }
        /// <summary>
        /// Bytes for one slice when the padded width is split into the given number of slices. The
        /// result is the columns per slice (rounded up) plus 2*SliceRadius halo columns, times
        /// padded height, times channels, times 4 bytes.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        internal long sliceMemorySize(BufferRequest buffer, long slices)
        {
            // Example: Width 1000, Height 1000, 4 channels, SliceRadius 8, TotalRadius 10, 1
            // slice. The width term is 1000 + 2*2 = 1004, padded height is 1020, and the halo is
            // 1020*16 = 16320. So 1004*1020 + 16320 = 1040400, and times 16 that is 16646400
            // bytes.
            return buffer.NumChannels * 4L * ((long)Math.Ceiling((double)(buffer.Width + (buffer.TotalRadius - buffer.SliceRadius) * 2L) / (double)slices) * (buffer.Height + buffer.TotalRadius * 2L) + (buffer.Height + buffer.TotalRadius * 2L) * buffer.SliceRadius * 2L);
        }
    }
    [Serializable]
    internal partial class PageMemoryInitializer : OptimizedClosures.FSharpFunc<int, float[], Unit>
    {
        /// <summary>
        /// The manager whose mergeBuffer and _pageSize this initializer uses.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// The incoming item is ignored. The slot at index i is replaced outright with a fresh
        /// zeroed array.
        /// </summary>
        public override Unit Invoke(int i, float[] item)
        {
            // Page length in floats is _pageSize / 4, the same bound the staging copy loops use.
            this.@this.mergeBuffer[i] = ArrayModule.Create<float>((int)this.@this._pageSize / 4, 0F);
            return null;
        }
    }
    [Serializable]
    internal partial class ActiveSliceCounter : FSharpFunc<CLDevice, long>
    {
        /// <summary>
        /// Reads slices and _pageSize, so both must be set before this runs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// How many slices this device can hold at once in a single allocation.
        /// </summary>
        public override long Invoke(CLDevice device)
        {
            long allowedMemory;
            ComputeDevice clDevice = device.Device;
            // Keeps 5% of the largest allowed allocation in reserve. For 1073741824 bytes this
            // gives 1020054732.
            allowedMemory = (long)(clDevice.MaxMemoryAllocationSize * 0.95);
            // With 64000000-byte pages, 1020054732 / 64000000 floors to 15, and min(15, 5 slices)
            // = 5. A device too small for one page gets 0 active slices.
            return Math.Min((long)Math.Floor((double)allowedMemory / (double)this.@this._pageSize), this.@this.slices);
        }
    }
    [Serializable]
    internal partial class StagingBufferAllocator : OptimizedClosures.FSharpFunc<int, CLDevice, IntPtr>
    {
        /// <summary>
        /// Reads activeSliceCounts, so that list must be built first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// n is the device's position in Devices and selects its active slice count.
        /// </summary>
        public override IntPtr Invoke(int n, CLDevice device)
        {
            // Allocates _pageSize times the active slice count, in bytes, of unmanaged memory; the
            // contents are not zeroed.
            return Marshal.AllocHGlobal((IntPtr)(this.@this._pageSize * this.@this.activeSliceCounts[n]));
        }
    }
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class StagingPageEnumerator : GeneratedSequenceBase<IntPtr>
    {
        /// <summary>
        /// State for a lazy sequence of page start addresses inside one device's staging block.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// Position of the device in Devices; it selects the active slice count.
        /// </summary>
        public int DeviceIndex;
        /// <summary>
        /// Base address of the staging block being cut into pages.
        /// </summary>
        public IntPtr buffer;
        public long slice;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<long> enumerator;
        /// <summary>
        /// pc is the resume point: 0 before the first call, 2 while the range enumerator is open, 3
        /// after a page has been yielded, 4 when finished.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IntPtr current;
        /// <summary>
        /// Yields buffer + slice * _pageSize for each slice from 0 to activeSliceCount - 1. With
        /// base B, 64000000-byte pages and 3 active slices, it yields B, B+64000000 and
        /// B+128000000.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<IntPtr> next)
        {
            if (pc != 4)
            {
                if (pc != 2)
                {
                    if (pc == 3)
                        slice = 0L;
                    else
                    {
                        // First call only: opens the inclusive range 0..count-1, which is empty
                        // when the device has 0 active slices.
                        enumerator = Operators.OperatorIntrinsics.RangeInt64(0L, 1L, this.@this.activeSliceCounts[DeviceIndex] - 1L).GetEnumerator();
                        pc = 2;
                    }
                    if (enumerator.MoveNext())
                    {
                        slice = enumerator.Current;
                        pc = 3;
                        // Addresses are computed in 64-bit, so offsets past 2 GB do not wrap on
                        // 64-bit processes.
                        current = new IntPtr(buffer.ToInt64() + slice * this.@this._pageSize);
                        return 1;
                    }
                }
                // Reached when the range runs out. It disposes and drops the range enumerator
                // once, and later calls go straight to the end state.
                pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<long>>(enumerator);
                enumerator = null;
                pc = 4;
            }
            current = default(IntPtr);
            return 0;
        }
        /// <summary>
        /// Disposes the range enumerator if enumeration stopped partway, then marks the sequence
        /// finished.
        /// </summary>
        public override void Close()
        {
            if (pc != 1 && pc != 4)
            {
                pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<long>>(enumerator);
            }
            pc = 4;
            current = default(IntPtr);
        }
        /// <summary>
        /// True only while the range enumerator is open, i.e. while Close still has something to
        /// dispose.
        /// </summary>
        public override bool CheckClose
        {
            get
            {
                switch (pc)
                {
                    case 1:
                    case 4:
                        return false;
                    default:
                        return true;
                }
            }
        }
        public override IntPtr LastGenerated
        {
            [DebuggerNonUserCode]
            get
            {
                return current;
            }
        }
        /// <summary>
        /// Each new enumeration starts from state 0 with the same device and base address.
        /// </summary>
        [DebuggerNonUserCode]
        public override IEnumerator<IntPtr> GetFreshEnumerator()
        {
            return new StagingPageEnumerator(this.@this, DeviceIndex, buffer, 0L, null, 0, default(IntPtr));
        }
    }
    [Serializable]
    internal partial class StagingPageListBuilder : OptimizedClosures.FSharpFunc<int, IntPtr, FSharpList<IntPtr>>
    {
        /// <summary>
        /// Reads activeSliceCounts and _pageSize through the page enumerator.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// Turns one staging block into its list of page pointers; n must equal the device's index
        /// in Devices.
        /// </summary>
        public override FSharpList<IntPtr> Invoke(int n, IntPtr buffer)
        {
            return SeqModule.ToList<IntPtr>(new StagingPageEnumerator(this.@this, n, buffer, 0L, null, 0, default(IntPtr)));
        }
    }
    [Serializable]
    internal partial class DeviceBufferAllocator : OptimizedClosures.FSharpFunc<int, CLDevice, ComputeBuffer<float>>
    {
        /// <summary>
        /// Reads activeSliceCounts, so it must run after that list exists.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        public override ComputeBuffer<float> Invoke(int n, CLDevice device)
        {
            // The ComputeBuffer length is in floats, hence the division by 4. Five 64000000-byte
            // pages give 80000000 floats.
            return new ComputeBuffer<float>(device.Context, ComputeMemoryFlags.ReadWrite, this.@this._pageSize * this.@this.activeSliceCounts[n] / 4L);
        }
    }
    /// <summary>
    /// Gives every device an empty page list, ignoring both the index and the device.
    /// </summary>
    [Serializable]
    internal class EmptyPageListFactory : OptimizedClosures.FSharpFunc<int, CLDevice, FSharpList<PageDescription>>
    {
        internal EmptyPageListFactory() {
        }
        public override FSharpList<PageDescription> Invoke(int n, CLDevice device)
        {
            return FSharpList<PageDescription>.Empty;
        }
    }
    /// <summary>
    /// Body of a placeholder task that does nothing and returns unit.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class EmptyTaskAction
    {
        public EmptyTaskAction() {
        }
        internal Unit Invoke()
        {
            return null;
        }
    }
    /// <summary>
    /// Maps one staging buffer to a one-element sequence holding a started no-op task; the buffer
    /// value itself is not used.
    /// </summary>
    [Serializable]
    internal class SingletonTaskMapper : FSharpFunc<IntPtr, IEnumerable<Task<Unit>>>
    {
        internal SingletonTaskMapper() {
        }
        public override IEnumerable<Task<Unit>> Invoke(IntPtr buffer)
        {
            // The task is started here, so whoever enumerates the sequence receives running tasks
            // that finish almost at once.
            Task<Unit> task = new Task<Unit>(new EmptyTaskAction().Invoke);
            task.Start();
            return SeqModule.Singleton<Task<Unit>>(task);
        }
    }
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class StagingTaskSequence : GeneratedSequenceBase<Task<Unit>>
    {
        /// <summary>
        /// Manager whose deviceStagingBuffers drive how many tasks are produced.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public BufferManager @this;
        /// <summary>
        /// Mapper from each staging buffer to its one-task sequence. It is kept only while the
        /// inner sequence is being produced.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IntPtr, IEnumerable<Task<Unit>>> TaskFactory;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<IntPtr> sources;
        /// <summary>
        /// pc is the resume point: 0 before the first call, 2 after delegating to the inner
        /// sequence, 3 when done.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Task<Unit> current;
        /// <summary>
        /// Produces one started no-op task per entry of deviceStagingBuffers. The first call hands
        /// the rest of the enumeration to a concatenated inner sequence by returning 2.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<Task<Unit>> next)
        {
            switch (pc)
            {
                // Called after the inner sequence is exhausted; it drops the captured references
                // and finishes.
                case 2:
                    sources = null;
                    TaskFactory = null;
                    pc = 3;
                    break;
                case 3:
                    break;
                // First call: builds the mapper and the source list, then returns the inner
                // sequence through next.
                default:
                    TaskFactory = new SingletonTaskMapper();
                    sources = this.@this.deviceStagingBuffers;
                    pc = 2;
                    // Each enumeration of this inner sequence starts new tasks, so enumerating the
                    // outer sequence twice yields different task objects.
                    next = SeqModule.Concat<IEnumerable<Task<Unit>>, Task<Unit>>(SeqModule.Map<IntPtr, IEnumerable<Task<Unit>>>(TaskFactory, sources));
                    return 2;
            }
            current = null;
            return 0;
        }
        /// <summary>
        /// Nothing needs disposing here; Close only marks the sequence finished.
        /// </summary>
        public override void Close()
        {
            pc = 3;
            current = null;
        }
        /// <summary>
        /// Always false: no enumerator is held that Close would need to dispose.
        /// </summary>
        public override bool CheckClose
        {
            get
            {
                return false;
            }
        }
        public override Task<Unit> LastGenerated
        {
            [DebuggerNonUserCode]
            get
            {
                return current;
            }
        }
        /// <summary>
        /// A fresh enumeration starts at state 0 and so creates a new set of tasks.
        /// </summary>
        [DebuggerNonUserCode]
        public override IEnumerator<Task<Unit>> GetFreshEnumerator()
        {
            return new StagingTaskSequence(this.@this, null, null, 0, null);
        }
    }
    /// <summary>
    /// Lazy sequence that creates one clearBuffer kernel from each program in clClearBufferProgram,
    /// in array order. Every kernel it yields must be disposed by the caller.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class KernelSequence : GeneratedSequenceBase<ComputeKernel>
    {
        /// <summary>
        /// Manager whose clClearBufferProgram array is enumerated.
        /// </summary>
        public BufferManager Manager;
        /// <summary>
        /// Program behind the most recent kernel; it is cleared when the sequence resumes.
        /// </summary>
        public ComputeProgram program;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<ComputeProgram> enumerator;
        /// <summary>
        /// pc is the resume point: 0 before the first call, 2 while the program enumerator is open,
        /// 3 after a kernel has been yielded, 4 when finished.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ComputeKernel current;
        public KernelSequence(BufferManager manager, ComputeProgram program, IEnumerator<ComputeProgram> enumerator, int pc, ComputeKernel current) {
            this.Manager = manager;
            this.program = program;
            this.enumerator = enumerator;
            this.pc = pc;
            this.current = current;
        }
        /// <summary>
        /// On each call it advances to the next program and yields a new kernel, and at the end it
        /// disposes the program enumerator.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<ComputeKernel> next)
        {
            if (pc != 4)
            {
                if (pc != 2)
                {
                    if (pc == 3)
                        program = null;
                    else
                    {
                        // First call only: opens an enumerator over the program array.
                        enumerator = ((IEnumerable<ComputeProgram>) this.Manager.clClearBufferProgram).GetEnumerator();
                        pc = 2;
                    }
                    if (enumerator.MoveNext())
                    {
                        program = enumerator.Current;
                        pc = 3;
                        // CreateKernel throws if a program has no kernel named clearBuffer. The
                        // exception escapes the enumeration and leaves earlier kernels undisposed.
                        current = program.CreateKernel("clearBuffer");
                        return 1;
                    }
                }
                pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeProgram>>(enumerator);
                enumerator = null;
                pc = 4;
            }
            current = null;
            return 0;
        }
        /// <summary>
        /// Disposes the program enumerator when enumeration stopped before the end; kernels already
        /// yielded are not touched.
        /// </summary>
        public override void Close()
        {
            if (pc != 1 && pc != 4)
            {
                pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ComputeProgram>>(enumerator);
            }
            pc = 4;
            current = null;
        }
        public override bool CheckClose
        {
            get
            {
                switch (pc)
                {
                    case 1:
                    case 4:
                        return false;
                    default:
                        return true;
                }
            }
        }
        public override ComputeKernel LastGenerated
        {
            [DebuggerNonUserCode]
            get
            {
                return current;
            }
        }
        /// <summary>
        /// A fresh enumeration creates a new kernel for each program again.
        /// </summary>
        [DebuggerNonUserCode]
        public override IEnumerator<ComputeKernel> GetFreshEnumerator()
        {
            return new KernelSequence(Manager, null, null, 0, null);
        }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class OffloadAccumState
    {
        /// <summary>
        /// Captured state for the accumulating offload task: the manager, the device index, and the
        /// page list taken at the start of offLoadBuffersAccum.
        /// </summary>
        public BufferManager Manager;
        public int deviceIndex;
        public FSharpList<PageDescription> descs;
        /// <summary>
        /// Stores the captured values; descs is the list reference itself, so later replacement of
        /// pageDescs[deviceIndex] does not change it.
        /// </summary>
        public OffloadAccumState(BufferManager manager, int deviceIndex, FSharpList<PageDescription> descs) {
            this.Manager = manager;
            this.deviceIndex = deviceIndex;
            this.descs = descs;
        }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class OffloadReplaceState
    {
        /// <summary>
        /// Captured state for the replacing offload task, built in offLoadBuffersReplace with the
        /// same three values as the accumulating variant.
        /// </summary>
        public BufferManager Manager;
        public int deviceIndex;
        public FSharpList<PageDescription> descs;
        public OffloadReplaceState(BufferManager manager, int deviceIndex, FSharpList<PageDescription> descs) {
            this.Manager = manager;
            this.deviceIndex = deviceIndex;
            this.descs = descs;
        }
    }
    /// <summary>
    /// Fold step over page descriptions. The state becomes true once any page's batch counter has
    /// reached numBatches and stays true after that.
    /// </summary>
    [Serializable]
    internal class BatchCapacityPredicate : OptimizedClosures.FSharpFunc<bool, PageDescription, bool>
    {
        public BufferManager Manager;
        public int numBatches;
        internal BatchCapacityPredicate(BufferManager manager, int numBatches) {
            this.Manager = manager;
            this.numBatches = numBatches;
        }
        /// <summary>
        /// Example with numBatches 3 and page counters 1, 3, 0: the state goes false, true, true.
        /// The counter is read without locking.
        /// </summary>
        public override bool Invoke(bool state, PageDescription page)
        {
            // AbsolutePageNumber must be a valid slice index, or this throws
            // IndexOutOfRangeException.
            int batchCount = this.Manager.batchesCount[page.AbsolutePageNumber];
            if (batchCount >= numBatches)
                return true;
            else
                return state;
        }
    }
    /// <summary>
    /// Returns the first element of an int pair, for use as a key in sorting or grouping.
    /// </summary>
    [Serializable]
    internal class PairFirstSelector : FSharpFunc<Tuple<int, int>, int>
    {
        internal PairFirstSelector() {
        }
        public override int Invoke(Tuple<int, int> tupledArg)
        {
            return tupledArg.Item1;
        }
    }
    [Serializable]
    internal partial class PageBatchSelector : OptimizedClosures.FSharpFunc<int, FSharpList<PageDescription>, FSharpList<PageDescription>>
    {
        /// <summary>
        /// Batch limit captured for this selector.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int numBatches;
        /// <summary>
        /// Pairs of ints captured together with the batch limit for the selector's page choice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpList<Tuple<int, int>> sortedPages;
        internal PageBatchSelector(int numBatches, FSharpList<Tuple<int, int>> sortedPages) {
            this.numBatches = numBatches;
            this.sortedPages = sortedPages;
        }
    }
    /// <summary>
    /// Same fold step as BatchCapacityPredicate: true once any page's counter is at least
    /// numBatches.
    /// </summary>
    [Serializable]
    internal class BatchCapacityFilter : OptimizedClosures.FSharpFunc<bool, PageDescription, bool>
    {
        public BufferManager Manager;
        public int numBatches;
        internal BatchCapacityFilter(BufferManager manager, int numBatches) {
            this.Manager = manager;
            this.numBatches = numBatches;
        }
        public override bool Invoke(bool state, PageDescription page)
        {
            int batchCount = this.Manager.batchesCount[page.AbsolutePageNumber];
            if (batchCount >= numBatches)
                return true;
            else
                return state;
        }
    }
    /// <summary>
    /// Returns the first element of an int pair, like PairFirstSelector.
    /// </summary>
    [Serializable]
    internal class PairFirstProjector : FSharpFunc<Tuple<int, int>, int>
    {
        internal PairFirstProjector() {
        }
        public override int Invoke(Tuple<int, int> tupledArg)
        {
            return tupledArg.Item1;
        }
    }
    [Serializable]
    internal partial class PageCountBatchSelector : OptimizedClosures.FSharpFunc<int, FSharpList<PageDescription>, FSharpList<PageDescription>>
    {
        /// <summary>
        /// Batch limit captured for this selector, next to a page count and the sorted pairs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int numBatches;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pageCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpList<Tuple<int, int>> sortedPages;
        internal PageCountBatchSelector(int numBatches, int pageCount, FSharpList<Tuple<int, int>> sortedPages) {
            this.numBatches = numBatches;
            this.pageCount = pageCount;
            this.sortedPages = sortedPages;
        }
    }
}
