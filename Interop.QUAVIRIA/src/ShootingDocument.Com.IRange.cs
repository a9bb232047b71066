/*
 * Declares the COM dual interface for a range, with indexed reads and the Index2Sec and Sec2Index
 * pair. It also offers Steadiness, Breaches, bounds, nearest-area lookup and user-data reads.
 * Results with more than one value come back through out parameters that the native side fills.
 */
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("DEA85F67-E9C4-11D3-BDF6-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IRange {
        [DispId(8)]
        float get_y([In] int nIndex);

        [DispId(17)]
        float Index2Sec([In] int nIndex);

        [DispId(18)]
        int Sec2Index([In] float Seconds);

        [DispId(19)]
        float Steadiness([In] float Radius, [In] int nFCoefficient, [In] float CenterX, [In] float CenterY);

        /// <summary>
        /// Breaches takes an index and nFCoefficient and writes one point to pX and pY.
        /// </summary>
        [DispId(20)]
        void Breaches([In] int nIndex, [In] int nFCoefficient, out float pX, out float pY);

        [DispId(22)]
        void GetBounds(out float Left, out float Top, out float Right, out float Bottom);

        [DispId(23)]
        bool get_ValidCoordinate([In] int nIndex);

        [DispId(24)]
        void GetNearestArea([In] float x, [In] float y, out int AreaIndex, out float cx, out float cy);

        /// <summary>
        /// Only the get half of UserData is declared here, so callers of IRange can read user data
        /// but not set it.
        /// </summary>
        [DispId(27)]
        int get_UserData([In] int DataIndex, [In] int index);
    }
}
