/*
 * Declares the COM dual interface for a collection of Shot objects. It can be split by series
 * number with get_Serie, extended with Add, turned into a RangeCollection by Range, and
 * enumerated. get_Serie returns another ShotCollection, so calls can be chained.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("5FA3379D-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IShotCollection : IEnumerable {
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ShotCollection get_Serie([In] int nSerie);

        [DispId(6)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] Shot Shot);

        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RangeCollection Range([In] float First, [In] float Last);

        [DispId(-4)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
