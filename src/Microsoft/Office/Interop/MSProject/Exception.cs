/*
 * Embedded COM interface for one calendar exception: a read-write name, start and finish bounds,
 * and a delete call. Its name matches System.Exception, so code that imports both namespaces must
 * qualify it, as the Exceptions collection does.
 */
namespace Microsoft.Office.Interop.MSProject
{
    using Microsoft.Office.Core;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("936F4D59-007B-4F7B-8932-90A40FC44391"), DefaultMember("Name")]
    public interface Exception
    {
        [DispId(0)]
        string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        /// <summary>
        /// Start and Finish are dynamic VARIANTs, so their run-time type comes from the COM object
        /// rather than from this declaration.
        /// </summary>
        [DispId(1)]
        dynamic Start { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        [DispId(2)]
        dynamic Finish { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [param: MarshalAs(UnmanagedType.Struct), In] set; }
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
    }
}
