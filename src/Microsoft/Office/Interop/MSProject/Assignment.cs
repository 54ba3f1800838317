/*
 * Embedded COM interface for a resource assignment, exposing its identifiers, work values and
 * timescaled data. Each member calls the COM object through its DispId. Work values travel as
 * VARIANTs, so callers receive an object and must pass an object rather than a typed number.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using Microsoft.Office.Core;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// UniqueID is the default member, matching its DispId 0, so a bare late-bound reference to the
    /// assignment yields that id.
    /// </summary>
    [ComImport, Guid("000C0C45-0000-0000-C000-000000000046"), DefaultMember("UniqueID")]
    public interface Assignment
    {
        [DispId(0)]
        int UniqueID { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0xf400008)]
        object Work { [DispId(0xf400008), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0xf400008), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        [DispId(0xf40000a)]
        object ActualWork { [DispId(0xf40000a), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0xf40000a), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        [DispId(0xf40000c)]
        object RemainingWork { [DispId(0xf40000c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0xf40000c), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        /// <summary>
        /// If the last three arguments are omitted, the call requests weekly work values with Count
        /// 1. StartDate and EndDate are marshalled as VARIANTs, so any value the COM side accepts
        /// as a date can be passed.
        /// </summary>
        [DispId(0xf40008c), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TimeScaleValues TimeScaleData([In, MarshalAs(UnmanagedType.Struct)] object StartDate, [MarshalAs(UnmanagedType.Struct), In] object EndDate, [In] PjAssignmentTimescaledData Type = PjAssignmentTimescaledData.pjAssignmentTimescaledWork, [In] PjTimescaleUnit TimeScaleUnit = PjTimescaleUnit.pjTimescaleWeeks, [In] int Count = 1);
        [DispId(0xf40027c)]
        string Guid { [DispId(0xf40027c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0xf40027e)]
        string ResourceGuid { [DispId(0xf40027e), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ResourceName { get; }
    }
}
