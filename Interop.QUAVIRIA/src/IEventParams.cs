/*
 * Declares the COM dual interface for a parameter set read and written by string key through the
 * DispId 0 Value property. It also offers scoring and area queries at an x, y position for a given
 * SubTarget, plus Save and Update. Values travel as VARIANTs, so the runtime converts .NET types
 * to and from variant types on each call.
 */
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("BB09DAEF-D0B6-11D3-BD97-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IEventParams {
        /// <summary>
        /// get_Value, let_Value and set_Value share DispId 0. The let form assigns by value, and
        /// the set form assigns an object reference, matching COM property-put and put-ref.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue);

        [DispId(0)]
        void let_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(0)]
        void set_Value([In, MarshalAs(UnmanagedType.BStr)] string bstrValue, [In, MarshalAs(UnmanagedType.Struct)] object pVal);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetTargetAppearance([In] int SubTarget = 1, [In] bool Background = true, [In] bool ScoreRings = true);

        [DispId(9)]
        float GetPointScore([In] float x, [In] float y, [In] int SubTarget = 1);

        [DispId(10)]
        float GetBreachScore([In] float x, [In] float y, [In] int SubTarget = 1);

        [DispId(11)]
        void Save();

        [DispId(12)]
        void Update();

        /// <summary>
        /// GetPointArea and GetNearestArea return AreaIndex, cx and cy only through out parameters,
        /// and unlike the score methods their SubTarget has no default.
        /// </summary>
        [DispId(15)]
        void GetPointArea([In] float x, [In] float y, [In] int SubTarget, out int AreaIndex, out float cx, out float cy);

        [DispId(16)]
        void GetNearestArea([In] float x, [In] float y, [In] int SubTarget, out int AreaIndex, out float cx, out float cy);
    }
}
