/*
 * Embedded COM interface for a calendar: a read-write name and read-only access to its weekday,
 * exception and work-week collections.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using Microsoft.Office.Core;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Name is the default member, so a late-bound reference to the calendar evaluates to its name.
    /// </summary>
    [ComImport, Guid("000C0C43-0000-0000-C000-000000000046"), DefaultMember("Name")]
    public interface Calendar
    {
        [DispId(0)]
        string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        /// <summary>
        /// These getters only return collection objects; any changes go through those collections,
        /// as with Exceptions.Add, not through assignment here.
        /// </summary>
        [DispId(0xd400010)]
        WeekDays WeekDays { [DispId(0xd400010), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xd400020)]
        Exceptions Exceptions { [DispId(0xd400020), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0xd400021)]
        WorkWeeks WorkWeeks { [DispId(0xd400021), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
