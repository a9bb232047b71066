/*
 * Declares the COM dual interface for an object with keyed Value access and Clear,
 * ClearSightingShots, ClearShots, Save, Load and SaveUnique operations. DefaultMember names Value
 * as the default member for late-bound access, matching DispId 0 on its three accessors. None of
 * the operations returns a value.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [DefaultMember("Value")]
    [Guid("5FA3379B-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IQuaviRiaument {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(0)]
        void let_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(0)]
        void set_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(9)]
        void Clear();

        [DispId(10)]
        void ClearSightingShots();

        [DispId(11)]
        void Save();

        [DispId(12)]
        void Load();

        [DispId(14)]
        void ClearShots();

        /// <summary>
        /// SaveUnique is the only save operation that takes an argument, and Folder crosses as a
        /// BSTR.
        /// </summary>
        [DispId(15)]
        void SaveUnique([In, MarshalAs(UnmanagedType.BStr)] string Folder);
    }
}
