/*
 * Declares the COM dual interface for a collection of EventParams objects that can be added by
 * ShortName, looked up by Name or ShortName, and enumerated. Strings cross as BSTRs, and
 * EventParams results come back as interface pointers wrapped in runtime callable wrappers.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace QUAVIRIA {
    [ComImport]
    [Guid("BB09DAF1-D0B6-11D3-BD97-0080489E461B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IEventManager : IEnumerable {
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EventParams Add([In, MarshalAs(UnmanagedType.BStr)] string ShortName);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EventParams Find([In, MarshalAs(UnmanagedType.BStr)] string Name);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EventParams FindByShortName([In, MarshalAs(UnmanagedType.BStr)] string ShortName);

        /// <summary>
        /// The custom marshaler turns the native IEnumVARIANT into an IEnumerator so that foreach
        /// over the manager works, and new hides the inherited IEnumerable method.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
