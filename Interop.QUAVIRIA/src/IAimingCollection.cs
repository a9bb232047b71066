/*
 * Declares the COM dual interface for a collection of Aiming objects, bound to its native class by
 * the Guid. Calls go through vtable slots in declaration order, so reordering or inserting members
 * changes which native method runs. DispIds serve late-bound callers, and enumeration goes through
 * the DispId -4 member.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("5FA33799-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAimingCollection : IEnumerable {
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ShotCollection get_Shots([In] bool IncludeHidden = false);

        [DispId(4)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] Aiming Aiming);

        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Aiming FindAiming([In, MarshalAs(UnmanagedType.Interface)] Shot Shot);

        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Aiming AddMissed([In] bool Match);

        /// <summary>
        /// DispId -4 is the standard new-enum id. The custom marshaler wraps the native
        /// IEnumVARIANT as an IEnumerator, and new hides the inherited IEnumerable method so
        /// foreach uses this one.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
