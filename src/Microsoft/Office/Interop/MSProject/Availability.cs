/*
 * Embedded COM interface for one availability period: its from and to bounds, its unit value, and
 * deletion.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using Microsoft.Office.Core;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("1251566D-2BDF-11D2-9EAC-00C04FB92E6F")]
    public interface Availability
    {
        /// <summary>
        /// The bounds are dynamic, so reads resolve at run time against whatever VARIANT type the
        /// COM object returns, and no cast is needed at the call site.
        /// </summary>
        [DispId(1)]
        dynamic AvailableFrom { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        [DispId(2)]
        dynamic AvailableTo { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        /// <summary>
        /// AvailableUnit is a plain double, unlike the bounds, so it needs no VARIANT conversion.
        /// </summary>
        [DispId(3)]
        double AvailableUnit { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
    }
}
