/*
 * Declares the COM dual interface for a collection of Range objects, with indexed float reads, a
 * Steadiness calculation, Add and enumeration. Steadiness has the same parameters as on IRange:
 * Radius, nFCoefficient, CenterX and CenterY.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("1B46FCF1-EB67-11D3-BDFC-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IRangeCollection : IEnumerable {
        [DispId(13)]
        float get_CoordinationPoint([In] int nIndex);

        [DispId(14)]
        float get_SpeedPoint([In] int nIndex);

        [DispId(15)]
        float Steadiness([In] float Radius, [In] int nFCoefficient, [In] float CenterX, [In] float CenterY);

        [DispId(16)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] Range pRange);

        /// <summary>
        /// foreach over the collection goes through this new-enum member and its marshaler.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
