/*
 * Continues the ordering of buffer requests field by field after their width, and gives several
 * GPUMem helper classes their constructors. Each constructor stores the BufferManager it is given
 * in the field @this, so every helper built from one manager shares it. The staging page
 * enumerator and the staging task sequence also receive their starting position pc and their
 * current value along with their inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cloo;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class GPUMem
{
    // BufferRequest's comparison after Width (the fields are longs: < and > agree with the generic comparer)
    internal static int CompareRequestsFromHeight(BufferRequest @this, BufferRequest obj, Unit unitVar)
    {
        // Height ranks first, then channels, slice radius and total radius. Requests equal in
        // height and channels are therefore ordered by slice radius.
        int result = LanguagePrimitives.GenericComparer.Compare(@this.RequestHeight, obj.RequestHeight);
        // Both branches return the same value: any non-zero result ends the comparison, and only 0
        // falls through to the next field.
        if (result < 0)
            return result;
        else if (0 < result)
            return result;
        result = LanguagePrimitives.GenericComparer.Compare(@this.RequestChannels, obj.RequestChannels);
        if (result < 0)
            return result;
        else if (0 < result)
            return result;
        result = LanguagePrimitives.GenericComparer.Compare(@this.RequestSliceRadius, obj.RequestSliceRadius);
        if (result < 0)
            return result;
        else if (0 < result)
            return result;
        return LanguagePrimitives.GenericComparer.Compare(@this.RequestTotalRadius, obj.RequestTotalRadius);
    }
    internal partial class PageMemoryInitializer
    {
        internal PageMemoryInitializer(BufferManager @this)
        {
            this.@this = @this;
        }
    }
    internal partial class ActiveSliceCounter
    {
        internal ActiveSliceCounter(BufferManager @this)
        {
            this.@this = @this;
        }
    }
    internal partial class StagingBufferAllocator
    {
        internal StagingBufferAllocator(BufferManager @this)
        {
            this.@this = @this;
        }
    }
    internal partial class StagingPageListBuilder
    {
        internal StagingPageListBuilder(BufferManager @this)
        {
            this.@this = @this;
        }
    }
    internal partial class DeviceBufferAllocator
    {
        internal DeviceBufferAllocator(BufferManager @this)
        {
            this.@this = @this;
        }
    }
    internal sealed partial class StagingPageEnumerator
    {
        /// <summary>
        /// The device, buffer, slice and page enumerator are fixed when the enumerator is built; pc
        /// and current give the point it starts from.
        /// </summary>
        public StagingPageEnumerator(BufferManager @this, int deviceIndex, IntPtr buffer, long slice, IEnumerator<long> enumerator, int pc, IntPtr current)
        {
            this.@this = @this;
            this.DeviceIndex = deviceIndex;
            this.buffer = buffer;
            this.slice = slice;
            this.enumerator = enumerator;
            this.pc = pc;
            this.current = current;
        }
    }
    internal sealed partial class StagingTaskSequence
    {
        /// <summary>
        /// taskFactory maps each source pointer to a sequence of tasks. It is stored unapplied,
        /// together with the sources, pc and the current task.
        /// </summary>
        public StagingTaskSequence(BufferManager @this, FSharpFunc<IntPtr, IEnumerable<Task<Unit>>> taskFactory, IEnumerable<IntPtr> sources, int pc, Task<Unit> current)
        {
            this.@this = @this;
            this.TaskFactory = taskFactory;
            this.sources = sources;
            this.pc = pc;
            this.current = current;
        }
    }
}
