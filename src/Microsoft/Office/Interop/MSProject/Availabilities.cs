/*
 * Embedded COM collection of availability periods that can be enumerated and extended.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("1251566C-2BDF-11D2-9EAC-00C04FB92E6F"), DefaultMember("Item")]
    public interface Availabilities : IEnumerable
    {
        /// <summary>
        /// The custom marshaler converts the COM IEnumVARIANT into a .NET IEnumerator for foreach.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Add takes the period bounds as VARIANTs and the unit as a double, and returns the new
        /// Availability entry.
        /// </summary>
        [DispId(0xfff6), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Availability Add([In, MarshalAs(UnmanagedType.Struct)] object AvailableFrom, [In, MarshalAs(UnmanagedType.Struct)] object AvailableTo, [In] double AvailableUnit);
    }
}
