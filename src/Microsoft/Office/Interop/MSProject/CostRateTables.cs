/*
 * Embedded COM collection of cost rate tables, read through its Count and a VARIANT-indexed
 * accessor that returns a CostRateTable.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000C0C55-0000-0000-C000-000000000046")]
    public interface CostRateTables : IEnumerable
    {
        [DispId(0)]
        CostRateTable this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xfff5)]
        int Count { [DispId(0xfff5), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
