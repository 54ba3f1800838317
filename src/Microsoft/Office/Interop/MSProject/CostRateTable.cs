/*
 * Embedded COM interface for one cost rate table: its Index, which is also the default member, and
 * its PayRates collection.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using Microsoft.Office.Core;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000C0C56-0000-0000-C000-000000000046"), DefaultMember("Index")]
    public interface CostRateTable
    {
        [DispId(0)]
        int Index { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2)]
        PayRates PayRates { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
