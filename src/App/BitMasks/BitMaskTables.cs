namespace App.BitMasks
{
    using System.Diagnostics;


    internal static class BitMaskTables
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static readonly long[] LowMasks;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static readonly long[] HighMasks;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        internal static int Reserved;
        static BitMaskTables()
        {
            BitMaskTables.LowMasks = new long[] { 64L, 1L };
            BitMaskTables.HighMasks = new long[] { 2048L, 32L };
        }
    }
}
