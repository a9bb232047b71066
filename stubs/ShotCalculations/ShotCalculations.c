/*
 * Stand-in for the vendor's native ShotCalculations library (ShotCalculations.dll), which
 * 006 Bravorio.Common.Calculations calls to turn the offsets of a short-shot message (RCI code
 * 2000) into target coordinates. The vendor's algorithm is not known, so this stand-in always
 * reports that the shot could not be converted (returns 0) and leaves no coordinates (NaN).
 * The callers then mark the shot as not convertible, as they do for any failed conversion.
 * Built to libShotCalculations.so by 006's project file (gcc), which copies it beside the
 * assemblies; Mono finds it there for the DLL name ShotCalculations.dll by itself.
 */
#include <math.h>

int INT_TransformLMEShot(void *buffer, double *x, double *y)
{
    (void)buffer;
    *x = NAN;
    *y = NAN;
    return 0;
}
