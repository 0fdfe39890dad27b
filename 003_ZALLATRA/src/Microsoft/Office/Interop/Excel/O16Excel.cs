// Compiled once, by stubs/Excel/O16/ExcelO16.csproj, as the definitions these types have in the Excel
// interop stand-in (stubs/Excel), not as embedded interop copies: hence no [TypeIdentifier], which would
// hide them from the assemblies that reference them.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Declares a dispatch-only source interface: InterfaceType value 2 is
    /// ComInterfaceType.InterfaceIsIDispatch, so calls go through IDispatch by DispId rather than
    /// through a vtable. Its two methods describe the callbacks that AppEvents_Event below exposes
    /// as events.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("00024413-0000-0000-C000-000000000046")]
    public interface AppEvents
    {
        
        /// <summary>
        /// SheetSelectionChange receives the sheet as a plain IDispatch object and the selected
        /// cells as a Range interface. DispId 1558 has to match the COM side, because the callback
        /// is identified by that ID and not by its name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1558)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SheetSelectionChange([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] Range Target);
        
        /// <summary>
        /// SheetActivate carries only the sheet, typed object because it is marshaled as IDispatch.
        /// A handler must cast it to whatever interface it needs.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1561)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SheetActivate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh);
    }

    /// <summary>
    /// Managed event view of AppEvents; the ComEventInterface attribute ties these events to the
    /// source interface for connection-point wiring. Like the PIA's AppEvents_Event it is a managed
    /// interface, not a COM import, so it has no IID.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(Microsoft.Office.Interop.Excel.AppEvents), typeof(Microsoft.Office.Interop.Excel.AppEvents))]
    public interface AppEvents_Event
    {
        
        /// <summary>
        /// Each event's delegate must keep the same parameters and marshaling as the matching
        /// AppEvents method, or the arguments delivered through the ComEventInterface pairing would
        /// not line up.
        /// </summary>
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        
        event AppEvents_SheetActivateEventHandler SheetActivate;
    }

    /// <summary>
    /// Delegate for SheetActivate. Its In and IDispatch marshaling repeat those on
    /// AppEvents.SheetActivate, so a handler receives the same object the source method describes.
    /// </summary>
    public delegate void AppEvents_SheetActivateEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh);

    /// <summary>
    /// Delegate for SheetSelectionChange. It takes the sheet as IDispatch and the target as a Range
    /// interface, mirroring AppEvents.SheetSelectionChange parameter for parameter.
    /// </summary>
    public delegate void AppEvents_SheetSelectionChangeEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Range Target);

    /// <summary>
    /// Declares a dispatch interface with a single member. As with the other interfaces in this
    /// namespace, the runtime resolves each call by its DispId.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("00024432-0000-0000-C000-000000000046")]
    public interface AutoFilter
    {
        
        /// <summary>
        /// PreserveSig and InternalCall, with MethodCodeType.Runtime, mark the member as bodiless
        /// and implemented by the runtime. ShowAllData takes no arguments, returns nothing and is
        /// identified by DispId 794.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(794)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ShowAllData();
    }

    /// <summary>
    /// Every Font property is typed object and marshaled as UnmanagedType.Struct, which for an
    /// object means a VARIANT. Values therefore come back boxed, and any boxed value can be
    /// assigned.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("0002084D-0000-0000-C000-000000000046")]
    public interface Font
    {
        
        [System.Runtime.InteropServices.DispIdAttribute(96)]
        object Bold
        {
            // Each accessor repeats its property's DispId. The getter and setter of one property
            // must use the same value, because they are invoked separately by that ID.
            [System.Runtime.InteropServices.DispIdAttribute(96)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // Setters mark the value as In, so it is passed to the COM object and never copied
            // back to the caller.
            [System.Runtime.InteropServices.DispIdAttribute(96)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Color shares DispId 99 with Interior.Color. DispIds are scoped to each interface, so the
        /// same number in two interfaces does not clash.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(99)]
        object Color
        {
            [System.Runtime.InteropServices.DispIdAttribute(99)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(99)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Italic, like Bold, is a VARIANT rather than a bool, so reading it needs a conversion
        /// before it can be used as a flag.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(101)]
        object Italic
        {
            [System.Runtime.InteropServices.DispIdAttribute(101)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(101)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Font.Name is an object marshaled as a VARIANT, while ListObject.Name uses the same
        /// DispId 110 as a BSTR string. Marshaling follows each interface's own declaration.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(110)]
        object Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(110)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(110)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Size is also a VARIANT, so a number read from it arrives as whatever boxed numeric type
        /// the COM side returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(104)]
        object Size
        {
            [System.Runtime.InteropServices.DispIdAttribute(104)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(104)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }

    /// <summary>
    /// Interior declares only Color, which is read and written as a VARIANT with the same In and
    /// Struct marshaling as the Font properties.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("00020870-0000-0000-C000-000000000046")]
    public interface Interior
    {
        
        [System.Runtime.InteropServices.DispIdAttribute(99)]
        object Color
        {
            [System.Runtime.InteropServices.DispIdAttribute(99)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(99)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }

    /// <summary>
    /// DefaultMember names _Default, the DispId 0 property, so reflection calls that ask for the
    /// default member resolve to it.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00024471-0000-0000-C000-000000000046")]
    [System.Reflection.DefaultMemberAttribute("_Default")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    public interface ListObject
    {
        
        /// <summary>
        /// _Default is read-only and is returned as a BSTR string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        string _Default
        {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// HeaderRowRange and Range are marshaled as Interface, so the caller receives an interface
        /// pointer to call further rather than a copy of any cell values.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2313)]
        Range HeaderRowRange
        {
            [System.Runtime.InteropServices.DispIdAttribute(2313)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Name is a string here, read and written as BSTR, unlike the VARIANT Font.Name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(110)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(110)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(110)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The property is named Range and is also of type Range. Within this interface the type
        /// name still resolves to the Range interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(197)]
        Range Range
        {
            [System.Runtime.InteropServices.DispIdAttribute(197)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The type is fully qualified because the property has the same name as it. The getter
        /// returns the AutoFilter interface declared above, whose ShowAllData clears the filter
        /// view.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(793)]
        Microsoft.Office.Interop.Excel.AutoFilter AutoFilter
        {
            [System.Runtime.InteropServices.DispIdAttribute(793)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Deriving from IEnumerable lets foreach walk the items through GetEnumerator below, and Count
    /// reports how many there are.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00024470-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    public interface ListObjects : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// DispId 0 makes the indexer the default member, and IndexerName gives it the name
        /// _Default. The index is an object marshaled as a VARIANT, so the COM side decides which
        /// index forms it accepts.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("_Default")]
        Microsoft.Office.Interop.Excel.ListObject this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index]
        {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the IEnumVARIANT
        /// returned by COM as a managed IEnumerator, which is what IEnumerable.GetEnumerator must
        /// return.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomM" +
            "arshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Count is a read-only int with no MarshalAs, so it uses the default integer marshaling.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(118)]
        int Count
        {
            [System.Runtime.InteropServices.DispIdAttribute(118)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// Protection exposes three read-only bool flags. With no setters, these permissions can be
    /// read but not changed through this interface.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00024467-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    public interface Protection
    {
        
        /// <summary>
        /// Each flag has its own DispId, 2032 to 2034 in declaration order, and a bare bool getter
        /// with default marshaling.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2032)]
        bool AllowFormattingCells
        {
            [System.Runtime.InteropServices.DispIdAttribute(2032)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// Each flag is read with its own dispatch call, so a caller that needs all three makes
        /// three separate property reads.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2033)]
        bool AllowFormattingColumns
        {
            [System.Runtime.InteropServices.DispIdAttribute(2033)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2034)]
        bool AllowFormattingRows
        {
            [System.Runtime.InteropServices.DispIdAttribute(2034)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
}
