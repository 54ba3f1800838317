/*
 * Embedded COM collection of calendars that exposes the owning Application and an enumerator;
 * callers reach individual calendars by iterating with foreach.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000C0C44-0000-0000-C000-000000000046"), DefaultMember("Item")]
    public interface Calendars : IEnumerable
    {
        [DispId(0xfff4)]
        Application Application { [DispId(0xfff4), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The custom marshaler turns the COM enumerator returned for DispId -4 into a .NET
        /// IEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
