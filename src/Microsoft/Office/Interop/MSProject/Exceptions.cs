/*
 * Embedded COM collection of calendar exceptions that supports enumeration and adding a new
 * exception.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("9DBAEC97-ADA1-4488-8845-818E734F182E"), DefaultMember("Item")]
    public interface Exceptions : IEnumerable
    {
        /// <summary>
        /// The enumerator is marshalled from IEnumVARIANT, which lets callers loop over exceptions
        /// with foreach.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Only Type and Start are required. Each omitted Optional argument reaches the COM call as
        /// a missing value, so C# callers can skip recurrence arguments such as Period or MonthDay.
        /// The return type is fully qualified because the imported System namespace also defines
        /// Exception.
        /// </summary>
        [DispId(0xfff6), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.MSProject.Exception Add([In] PjExceptionType Type, [MarshalAs(UnmanagedType.Struct), In] object Start, [MarshalAs(UnmanagedType.Struct), Optional, In] object Finish, [MarshalAs(UnmanagedType.Struct), In, Optional] object Occurrences, [MarshalAs(UnmanagedType.Struct), In, Optional] object Name, [Optional, MarshalAs(UnmanagedType.Struct), In] object Period, [MarshalAs(UnmanagedType.Struct), Optional, In] object DaysOfWeek, [MarshalAs(UnmanagedType.Struct), Optional, In] object MonthPosition, [MarshalAs(UnmanagedType.Struct), Optional, In] object MonthItem, [MarshalAs(UnmanagedType.Struct), Optional, In] object Month, [MarshalAs(UnmanagedType.Struct), In, Optional] object MonthDay);
    }
}
