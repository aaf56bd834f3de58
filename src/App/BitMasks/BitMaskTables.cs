/*
 * Holds two static two-element long arrays, set once by the static constructor, plus an int field.
 */
namespace App.BitMasks
{
    using System.Diagnostics;


    internal static class BitMaskTables
    {
        /// <summary>
        /// Never-browsable fields are hidden from debugger variable windows.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static readonly long[] RenderBatchLocalSize;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static readonly long[] RenderBatchGlobalSize;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static int Reserved;
        /// <summary>
        /// This runs before the class is first used, so readers never see the arrays unset.
        /// Readonly fixes only the references; elements stay writable.
        /// </summary>
        static BitMaskTables()
        {
            BitMaskTables.RenderBatchLocalSize = new long[] { 64L, 1L };
            BitMaskTables.RenderBatchGlobalSize = new long[] { 2048L, 32L };
        }
    }
}
