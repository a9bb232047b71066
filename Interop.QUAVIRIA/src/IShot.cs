/*
 * Declares the COM dual interface for a shot with keyed Value access under DispId 0 and a Breach
 * point returned through two out floats. Its Range member takes a First and Last float and returns
 * a Range interface.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [DefaultMember("Value")]
    [Guid("5FA33795-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IShot {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(0)]
        void let_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(0)]
        void set_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(8)]
        void Breach(out float x, out float y);

        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range Range([In] float First, [In] float Last);
    }
}
