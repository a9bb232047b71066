/*
 * Declares the COM dual interface for a target element with keyed Value access under DispId 0,
 * point appending, indexed y reads and a hit test. Floats pass by value, and no member returns an
 * interface.
 */
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("47B5ECD0-D756-11D3-BDAB-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ITargetElement {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(0)]
        void let_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(0)]
        void set_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(9)]
        void AddPoint([In] float x, [In] float y);

        [DispId(12)]
        float get_y([In] int index);

        /// <summary>
        /// IsPointInside takes the point plus a Caliber size, and its bool result marshals as a
        /// VARIANT_BOOL.
        /// </summary>
        [DispId(19)]
        bool IsPointInside([In] float x, [In] float y, [In] float Caliber);
    }
}
