using System.Runtime.InteropServices;

namespace QUAVIRIA {
    // Coclass interfaces of the QUAVIRIA typelib: each carries the GUID of its default interface and
    // names the class that creates it, as the interop classes and interfaces of this assembly use them.

    [ComImport]
    [Guid("BB09DAED-D0B6-11D3-BD97-0080489E461B")]
    [CoClass(typeof(TargetParamsClass))]
    public interface TargetParams : ITargetParams {
    }

    [ComImport]
    [Guid("5FA33795-E943-11D3-BDF4-0080489E461B")]
    [CoClass(typeof(ShotClass))]
    public interface Shot : IShot {
    }

    [ComImport]
    [Guid("DEA85F67-E9C4-11D3-BDF6-0080489E461B")]
    [CoClass(typeof(RangeClass))]
    public interface Range : IRange {
    }

    [ComImport]
    [Guid("1B46FCF1-EB67-11D3-BDFC-0080489E461B")]
    [CoClass(typeof(RangeCollectionClass))]
    public interface RangeCollection : IRangeCollection {
    }

    [ComImport]
    [Guid("5FA3379B-E943-11D3-BDF4-0080489E461B")]
    [CoClass(typeof(QuaviRiaumentClass))]
    public interface QuaviRiaument : IQuaviRiaument, _IQuaviRiaumentEvents_Event {
    }

    [ComImport]
    [Guid("5FA3379D-E943-11D3-BDF4-0080489E461B")]
    [CoClass(typeof(ShotCollectionClass))]
    public interface ShotCollection : IShotCollection {
    }

    [ComImport]
    [Guid("47B5ECD0-D756-11D3-BDAB-0080489E461B")]
    [CoClass(typeof(TargetElementClass))]
    public interface TargetElement : ITargetElement {
    }

    /// <summary>
    /// The typelib's event parameters; this assembly holds no class for it.
    /// </summary>
    [ComImport]
    [Guid("BB09DAEF-D0B6-11D3-BD97-0080489E461B")]
    public interface EventParams : IEventParams {
    }

    /// <summary>
    /// One aiming (a trace); this assembly holds no class for it.
    /// </summary>
    [ComImport]
    [Guid("5FA33793-E943-11D3-BDF4-0080489E461B")]
    public interface Aiming : IAimingTrace {
    }

    /// <summary>
    /// .NET side of the document's event source. Left empty: the document class raises no Progress
    /// event to .NET subscribers.
    /// </summary>
    [ComVisible(false)]
    public interface _IQuaviRiaumentEvents_Event {
    }
}
