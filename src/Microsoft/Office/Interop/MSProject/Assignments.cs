/*
 * Embedded COM collection of assignments with a count, a VARIANT-indexed item accessor and
 * enumeration.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000C0C46-0000-0000-C000-000000000046")]
    public interface Assignments : IEnumerable
    {
        [DispId(0xfff5)]
        int Count { [DispId(0xfff5), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Index is marshalled as a VARIANT, so the caller passes an object and the COM side
        /// interprets it.
        /// </summary>
        [DispId(0)]
        Assignment this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// DispId -4 is the standard COM enumerator member; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator so foreach works.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
