/*
 * Declares the COM dual interface for a trace of points, with indexed reads, point appends,
 * validity checks and named integer user-data channels. AddUserData and GetUserData take a name
 * and return an int, the same type that get_UserData and set_UserData take as DataIndex. Calls
 * bind by declaration order to vtable slots.
 */
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("5FA33793-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAimingTrace {
        [DispId(7)]
        float get_y([In] int nIndex);

        [DispId(9)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void Add([In] float x, [In] float y);

        [DispId(10)]
        float Index2Sec([In] int nIndex);

        [DispId(11)]
        int Sec2Index([In] float Seconds);

        /// <summary>
        /// For COM interface methods the bool return marshals as a VARIANT_BOOL by default.
        /// </summary>
        [DispId(14)]
        bool get_ValidCoordinate([In] int index);

        [DispId(15)]
        void AddInvalid();

        [DispId(16)]
        int AddUserData([In, MarshalAs(UnmanagedType.BStr)] string Name);

        [DispId(17)]
        int GetUserData([In, MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// get_UserData and set_UserData share DispId 18 as the get and put halves of one indexed
        /// property, and pVal is the value written.
        /// </summary>
        [DispId(18)]
        int get_UserData([In] int DataIndex, [In] int index);

        [DispId(18)]
        void set_UserData([In] int DataIndex, [In] int index, [In] int pVal);

        [DispId(19)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void _Add([In] int x, [In] int y);

        [DispId(20)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)]
        void _GetPoint([In] int nIndex, out int pX, out int pY);

        [DispId(21)]
        void RemoveUserData([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
