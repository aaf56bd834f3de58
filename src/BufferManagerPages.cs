using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Cloo;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class GPUMem
{
    // (batch count, absolute page) of every page, fewest batches first (stable: page order among equals)
    internal static FSharpList<Tuple<int, int>> sortPagesByBatches(BufferManager @this, FSharpFunc<Tuple<int, int>, int> projection)
    {
        FSharpList<Tuple<int, int>> pages = FSharpList<Tuple<int, int>>.Empty;
        // Walking backwards means consing leaves the list in ascending page order.
        for (int index = @this.batchesCount.Length - 1; index >= 0; index--)
            pages = FSharpList<Tuple<int, int>>.Cons(new Tuple<int, int>(@this.batchesCount[index], index), pages);
        return ListModule.SortBy<Tuple<int, int>, int>(projection, pages);
    }
    public partial class BufferManager
    {
        // Maps the next page with fewer than numBatches batches to the device's first slot. The current
        // mapping is offloaded first when one of its pages has been done in this pass (numBatches reached):
        // a mapping left from before resetBatchCount (already flushed) is not offloaded again.
        // Item2 holds the pages offloaded. The flag is the upload's blocking flag.
        public Tuple<FSharpList<PageDescription>, FSharpList<PageDescription>> getSinglePage(BufferData bufferData, int numBatches, int deviceIndex, bool blocking)
        {
            FSharpList<PageDescription> current = pageDescs[deviceIndex];
            bool pageDone = ListModule.Fold<PageDescription, bool>(new BatchCapacityPredicate(this, numBatches), false, current);
            FSharpList<PageDescription> offloaded = FSharpList<PageDescription>.Empty;
            if (pageDone)
            {
                bufferData.OffLoadFunction.Invoke(deviceIndex);
                offloaded = current;
            }
            FSharpList<Tuple<int, int>> sortedPages = sortPagesByBatches(this, new PairFirstSelector());
            // Starts at the first sorted entry and yields at most one page, in slot 0. The result
            // is empty when every page has numBatches batches.
            FSharpList<PageDescription> pages = new PageBatchSelector(numBatches, sortedPages).Invoke(0, FSharpList<PageDescription>.Empty);
            pageDescs[deviceIndex] = pages;
            if (bufferData.IsInput)
                uploadPages(deviceIndex, pages, blocking);
            // Counts are raised only after the mapping is chosen. The next sort therefore sees
            // these pages one batch further on.
            incrementBatchCounts(pages);
            return new Tuple<FSharpList<PageDescription>, FSharpList<PageDescription>>(pages, offloaded);
        }
        // The pages one render batch draws into on the device. The current mapping is kept while none of
        // its pages has numBatches batches; otherwise it is offloaded and up to activeSliceCounts[deviceIndex]
        // pages with fewer than numBatches batches (fewest first) take the slots: uploaded from mergeBuffer
        // when the BufferData is input, else the device buffer is cleared (offloads then accumulate).
        // An empty list once every page has numBatches batches.
        public FSharpList<PageDescription> getPages(BufferData bufferData, int numBatches, int deviceIndex)
        {
            FSharpList<PageDescription> current = pageDescs[deviceIndex];
            // An empty current list folds to false, so the IsEmpty test below is what sends the
            // first call into selection.
            bool pageFull = ListModule.Fold<PageDescription, bool>(new BatchCapacityFilter(this, numBatches), false, current);
            FSharpList<PageDescription> pages;
            if (!pageFull && !current.IsEmpty)
                pages = current;
            else
            {
                FSharpList<Tuple<int, int>> sortedPages = sortPagesByBatches(this, new PairFirstProjector());
                pages = new PageCountBatchSelector(numBatches, (int)activeSliceCounts[deviceIndex], sortedPages).Invoke(0, FSharpList<PageDescription>.Empty);
                // Offloading happens only when something was mapped before. The first call just
                // maps.
                if (!current.IsEmpty)
                    bufferData.OffLoadFunction.Invoke(deviceIndex);
                pageDescs[deviceIndex] = pages;
                // With no pages left, nothing is uploaded or cleared. pageDescs stays empty, so
                // later calls come back here.
                if (!pages.IsEmpty)
                {
                    if (bufferData.IsInput)
                        uploadPages(deviceIndex, pages, true);
                    else
                        prepareBuffers(deviceIndex);
                }
            }
            incrementBatchCounts(pages);
            return pages;
        }
        internal void uploadPages(int deviceIndex, FSharpList<PageDescription> pages, bool blocking)
        {
            // The device's staging task must finish before its staging pages are overwritten.
            this.stagingBufferTask[deviceIndex].Wait();
            ComputeCommandQueue clQueue = this.Devices[deviceIndex].clQueue;
            // Offsets and counts are in floats: for a page size of 4096 this gives 1024, and slot
            // 2 starts at 2048.
            long region = this._pageSize / 4L;
            // The loop stops on the empty list, whose TailOrNull is null.
            for (FSharpList<PageDescription> list = pages; list.TailOrNull != null; list = list.TailOrNull)
            {
                PageDescription desc = list.HeadOrDefault;
                IntPtr staging = this.deviceStagingPagePointers[deviceIndex][desc.MappedGpuPageSlot];
                Marshal.Copy(this.mergeBuffer[desc.AbsolutePageNumber], 0, staging, (int)region);
                clQueue.Write<float>(this.deviceBuffers[deviceIndex], blocking, desc.MappedGpuPageSlot * region, region, staging, null);
            }
        }
        internal void incrementBatchCounts(FSharpList<PageDescription> pages)
        {
            for (FSharpList<PageDescription> list = pages; list.TailOrNull != null; list = list.TailOrNull)
                this.batchesCount[list.HeadOrDefault.AbsolutePageNumber] = this.batchesCount[list.HeadOrDefault.AbsolutePageNumber] + 1;
        }
        public void Dispose()
        {
            Task<Unit>[] tasks = this.stagingBufferTask;
            // All staging tasks finish before the device buffers and the unmanaged staging memory
            // are released.
            for (int index = 0; index < tasks.Length; index++)
                tasks[index].Wait();
            for (FSharpList<ComputeBuffer<float>> list = this.deviceBuffers; list.TailOrNull != null; list = list.TailOrNull)
                list.HeadOrDefault.Dispose();
            for (FSharpList<IntPtr> list = this.deviceStagingBuffers; list.TailOrNull != null; list = list.TailOrNull)
                Marshal.FreeHGlobal(list.HeadOrDefault);
        }
    }
    internal sealed partial class OffloadAccumState
    {
        internal Unit Invoke()
        {
            for (FSharpList<PageDescription> list = this.descs; list.TailOrNull != null; list = list.TailOrNull)
                AddStagingPageToMerge(this.Manager, this.deviceIndex, list.HeadOrDefault, null);
            return null;
        }
    }
    internal sealed partial class OffloadReplaceState
    {
        internal Unit Invoke()
        {
            for (FSharpList<PageDescription> list = this.descs; list.TailOrNull != null; list = list.TailOrNull)
                CopyStagingPageToMerge(this.Manager, this.deviceIndex, list.HeadOrDefault, null);
            return null;
        }
    }
    // the first page from index on with fewer than numBatches batches, in the first slot
    internal partial class PageBatchSelector
    {
        public override FSharpList<PageDescription> Invoke(int index, FSharpList<PageDescription> pages)
        {
            // Past the end, the accumulated list comes back unchanged; from getSinglePage that
            // list is empty.
            if (index >= this.sortedPages.Length)
                return pages;
            else if (this.sortedPages[index].Item1 < this.numBatches)
                return FSharpList<PageDescription>.Cons(new PageDescription(this.sortedPages[index].Item2, 0), pages);
            else
                return this.Invoke(index + 1, pages);
        }
    }
    // the pages with fewer than numBatches batches from slot on, one per slot up to pageCount slots
    internal partial class PageCountBatchSelector
    {
        public override FSharpList<PageDescription> Invoke(int slot, FSharpList<PageDescription> pages)
        {
            // slot indexes both sortedPages and the device slots. Because the sort is ascending,
            // the first page at numBatches means every later one is there too.
            if (slot >= this.pageCount || slot >= this.sortedPages.Length || this.sortedPages[slot].Item1 >= this.numBatches)
                return ListModule.Reverse<PageDescription>(pages);
            else
                return this.Invoke(slot + 1, FSharpList<PageDescription>.Cons(new PageDescription(this.sortedPages[slot].Item2, slot), pages));
        }
    }
}
