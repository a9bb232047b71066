/*
 * Declares the managed view of a COM type library so .NET code can call its objects: interfaces
 * and class wrappers whose extern members the runtime forwards to the COM object, plus two enums
 * and the event types. Target geometry is reached through the parameter collection, which hands
 * out element objects. Shot data is reached through shot, range and collection objects, where a
 * Range call taking a First and Last pair returns a range or a range collection. Members are
 * matched to the COM side by DispId, so those numbers, not the member names, must stay in step
 * with the type library. Progress events arrive as Done and Total integer pairs.
 */
namespace QUAVIRIA {
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// TypeLibType 4160 combines the dual and dispatchable flags, so the interface can be called
    /// through its vtable or through IDispatch. It extends IEnumerable so that a foreach over it
    /// reaches the marshaled GetEnumerator below.
    /// </summary>
    [ComImport()]
    [Guid("BB09DAED-D0B6-11D3-BD97-0080489E461B")]
    [TypeLibType(((short)(4160)))]
    public interface ITargetParams : System.Collections.IEnumerable {
        
        /// <summary>
        /// The body is supplied at run time and the call goes to the COM object. Type picks one of
        /// the enumTargetElementType shapes, the four floats give its box, and the new element
        /// returns as an interface pointer wrapped as TargetElement.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(20)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TargetElement AddElement([In()] enumTargetElementType Type, [In()] float Left, [In()] float Top, [In()] float Width, [In()] float Height);
        
        /// <summary>
        /// Fetches an existing element by position; the index base and what happens on an
        /// out-of-range index are decided by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TargetElement Elements([In()] int index);
        
        /// <summary>
        /// SpecialName marks this as the getter of an indexed Areas property. C# has no syntax for
        /// a non-default indexed property, so callers write get_Areas(n) directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TargetElement get_Areas([In()] int nArea);
        
        /// <summary>
        /// DispId -4 is the standard new-enum slot, and TypeLibFunc 1 marks it restricted. The
        /// custom marshaler turns the returned IEnumVARIANT into an IEnumerator, and new hides the
        /// inherited IEnumerable member so that this marshaled one is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [TypeLibFunc(((short)(1)))]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The Guid is the class id, so constructing this type asks COM to create that class.
    /// ClassInterfaceType.None exposes no extra class interface, so the extern members carry the
    /// same DispIds as ITargetParams.
    /// </summary>
    [ComImport()]
    [Guid("BB09DAEE-D0B6-11D3-BD97-0080489E461B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TargetParamsClass : ITargetParams, TargetParams, System.Collections.IEnumerable {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(20)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern TargetElement AddElement([In()] enumTargetElementType Type, [In()] float Left, [In()] float Top, [In()] float Width, [In()] float Height);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern TargetElement Elements([In()] int index);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern TargetElement get_Areas([In()] int nArea);
        
        /// <summary>
        /// The attributes are listed in a different order than on the interface, but the meaning is
        /// the same: DispId -4, restricted, and an enumerator marshaled from IEnumVARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(-4)]
        [TypeLibFunc(((short)(1)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// Values cross to COM as their integer values, so renumbering a member changes what the COM
    /// side receives.
    /// </summary>
    public enum enumTargetFillCenter {
        
        NoFill = 0,
        
        FillCenter = 1,
        
        FillInnerTen = 2,
    }
    
    /// <summary>
    /// Passed as the Type argument of AddElement; for example, choosing elementRectangle sends 3 to
    /// the COM object.
    /// </summary>
    public enum enumTargetElementType {
        
        elementPolyline = 0,
        
        elementEllipse = 1,
        
        elementPicture = 2,
        
        elementRectangle = 3,
        
        elementPolygon = 4,
    }
    
    /// <summary>
    /// DefaultMember("Value") makes the DispId 0 accessors the default member, so late-bound
    /// callers reach get_Value and set_Value without naming them.
    /// </summary>
    [ComImport()]
    [Guid("5FA33796-E943-11D3-BDF4-0080489E461B")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Value")]
    public class ShotClass : IShot, Shot {
        
        /// <summary>
        /// Named lookup: bstrValue travels as a BSTR key, and the result comes back as a VARIANT
        /// unwrapped into object. Callers must cast it to whatever type the COM side stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue);
        
        /// <summary>
        /// let_ and set_ share DispId 0. let_ is the by-value property put and set_ is the
        /// by-reference put; which one the COM object accepts for a given pVal is up to that
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void let_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void set_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        /// <summary>
        /// The coordinates come back through two out parameters rather than a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(8)]
        public virtual extern void Breach(out float x, out float y);
        
        /// <summary>
        /// Both bounds pass as floats, and the resulting COM object is wrapped as the Range
        /// interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Range Range([In()] float First, [In()] float Last);
    }
    
    /// <summary>
    /// Index-based getters take an int position, while Index2Sec and Sec2Index convert between
    /// those positions and float seconds. A float time can therefore be turned into an index for
    /// get_y or get_ValidCoordinate.
    /// </summary>
    [ComImport()]
    [Guid("DEA85F68-E9C4-11D3-BDF6-0080489E461B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RangeClass : IRange, Range {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(8)]
        public virtual extern float get_y([In()] int nIndex);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(17)]
        public virtual extern float Index2Sec([In()] int nIndex);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(18)]
        public virtual extern int Sec2Index([In()] float Seconds);
        
        /// <summary>
        /// The same signature appears on RangeCollectionClass under DispId 15 instead of 19, so
        /// late-bound code must use the id that belongs to the type it holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(19)]
        public virtual extern float Steadiness([In()] float Radius, [In()] int nFCoefficient, [In()] float CenterX, [In()] float CenterY);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(20)]
        public virtual extern void Breaches([In()] int nIndex, [In()] int nFCoefficient, out float pX, out float pY);
        
        /// <summary>
        /// The box edges come back as Left, Top, Right and Bottom, unlike AddElement, which takes
        /// Width and Height. Convert with Width = Right - Left; for example, Left 2 and Right 10
        /// give a width of 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(22)]
        public virtual extern void GetBounds(out float Left, out float Top, out float Right, out float Bottom);
        
        /// <summary>
        /// An indexed property getter, called as get_ValidCoordinate(n). The bool crosses COM as a
        /// VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(23)]
        public virtual extern bool get_ValidCoordinate([In()] int nIndex);
        
        /// <summary>
        /// For a given point, three results come back through out parameters: an int area index and
        /// the two floats cx and cy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(24)]
        public virtual extern void GetNearestArea([In()] float x, [In()] float y, out int AreaIndex, out float cx, out float cy);
        
        /// <summary>
        /// A two-key indexed getter; DataIndex and index are passed to the COM object in that
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(27)]
        public virtual extern int get_UserData([In()] int DataIndex, [In()] int index);
    }
    
    /// <summary>
    /// Range objects are collected through Add and enumerated with foreach via the marshaled
    /// GetEnumerator. The point getters are indexed properties, read as get_CoordinationPoint(n)
    /// and get_SpeedPoint(n).
    /// </summary>
    [ComImport()]
    [Guid("1B46FCF2-EB67-11D3-BDFC-0080489E461B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RangeCollectionClass : IRangeCollection, RangeCollection, System.Collections.IEnumerable {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(13)]
        public virtual extern float get_CoordinationPoint([In()] int nIndex);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(14)]
        public virtual extern float get_SpeedPoint([In()] int nIndex);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern float Steadiness([In()] float Radius, [In()] int nFCoefficient, [In()] float CenterX, [In()] float CenterY);
        
        /// <summary>
        /// pRange is marshaled as an interface pointer, so a Range returned by ShotClass.Range can
        /// be passed straight in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(16)]
        public virtual extern void Add([In()] [MarshalAs(UnmanagedType.Interface)] Range pRange);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [TypeLibFunc(((short)(1)))]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The trailing double null ends the ComSourceInterfaces list. Events raised on
    /// _IQuaviRiaumentEvents reach .NET subscribers through _IQuaviRiaumentEvents_Event.
    /// </summary>
    [ComSourceInterfaces("QUAVIRIA._IQuaviRiaumentEvents\0\0")]
    [ComImport()]
    [Guid("5FA3379C-E943-11D3-BDF4-0080489E461B")]
    [TypeLibType(((short)(2)))]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Value")]
    public class QuaviRiaumentClass : IQuaviRiaument, QuaviRiaument, _IQuaviRiaumentEvents_Event {
        
        /// <summary>
        /// Uses the same named-value scheme as ShotClass: a BSTR key goes in, a VARIANT comes out,
        /// and DefaultMember makes it the default member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void let_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void set_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        public virtual extern void Clear();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(10)]
        public virtual extern void ClearSightingShots();
        
        /// <summary>
        /// Save and Load take no arguments, so no storage target is passed in. SaveUnique instead
        /// takes a Folder, sent as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(11)]
        public virtual extern void Save();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(12)]
        public virtual extern void Load();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(14)]
        public virtual extern void ClearShots();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern void SaveUnique([In()] [MarshalAs(UnmanagedType.BStr)] string Folder);
    }
    
    /// <summary>
    /// TypeLibType 2 is the can-create flag. get_Serie returns another ShotCollection for a series
    /// number, so one collection can hand out others, and Range over a collection yields a
    /// RangeCollection rather than a single Range.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(((short)(2)))]
    [Guid("5FA3379E-E943-11D3-BDF4-0080489E461B")]
    public class ShotCollectionClass : IShotCollection, ShotCollection, System.Collections.IEnumerable {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ShotCollection get_Serie([In()] int nSerie);
        
        /// <summary>
        /// Accepts any object exposing the Shot interface, which is marshaled as an interface
        /// pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(6)]
        public virtual extern void Add([In()] [MarshalAs(UnmanagedType.Interface)] Shot Shot);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern RangeCollection Range([In()] float First, [In()] float Last);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [TypeLibFunc(((short)(1)))]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// Instances returned by ITargetParams.AddElement and Elements have this shape. Points are
    /// appended one at a time with AddPoint and read back by position with get_y.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("47B5ECD1-D756-11D3-BDAB-0080489E461B")]
    public class TargetElementClass : ITargetElement, TargetElement {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object get_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void let_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(0)]
        public virtual extern void set_Value([In()] [MarshalAs(UnmanagedType.BStr)] string bstrValue, [In()] [MarshalAs(UnmanagedType.Struct)] object pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(9)]
        public virtual extern void AddPoint([In()] float x, [In()] float y);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName()]
        [DispId(12)]
        public virtual extern float get_y([In()] int index);
        
        /// <summary>
        /// Caliber travels with the x, y point as a third float, and the answer returns as a bool
        /// marshaled from VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(19)]
        public virtual extern bool IsPointInside([In()] float x, [In()] float y, [In()] float Caliber);
    }
    
    /// <summary>
    /// This is a pure dispatch interface, so Progress is invoked through IDispatch by DispId 1. Its
    /// Guid must match the source interface named in the ComSourceInterfaces string on
    /// QuaviRiaumentClass, or events will not reach .NET subscribers.
    /// </summary>
    [ComImport()]
    [Guid("687706EB-3723-11D4-BEC9-000000000000")]
    [TypeLibType(((short)(4096)))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IQuaviRiaumentEvents {
        
        /// <summary>
        /// Done and Total arrive as ints; for example, a handler computing a fraction turns Done 25
        /// and Total 100 into 25 / 100 = 0.25.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void Progress([In()] int Done, [In()] int Total);
    }
    
    /// <summary>
    /// ComVisible(false) keeps this delegate out of COM. It is the .NET handler shape for Progress,
    /// taking the same two ints in the same order.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IQuaviRiaumentEvents_ProgressEventHandler([In()] int Done, [In()] int Total);
    
    /// <summary>
    /// Has the same single Progress method at DispId 1 as _IQuaviRiaumentEvents but its own Guid,
    /// so a handler bound to one interface is not reached by events fired on the other.
    /// </summary>
    [ComImport()]
    [Guid("F8629A21-3724-11D4-BEC9-000000000000")]
    [TypeLibType(((short)(4096)))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IAimingCollectionEvents {
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(1)]
        void Progress([In()] int Done, [In()] int Total);
    }
    
    /// <summary>
    /// Has the same parameters as the other Progress delegate, but the two are distinct types, so
    /// one cannot be assigned to the other without wrapping.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IAimingCollectionEvents_ProgressEventHandler([In()] int Done, [In()] int Total);
}
