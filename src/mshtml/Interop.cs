namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier together with these GUIDs makes these local declarations match the mshtml COM
    /// interfaces. They hold only the members used, not the interfaces' vtable slots, so calls go
    /// through IDispatch by DispId, and the DispIds must keep their published values.
    /// </summary>
    [ComImport, Guid("3050F48B-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj2
    {
        bool altKey { [DispId(0x3ea)] get; [DispId(0x3ea)] [param: In] set; }
        bool ctrlKey { [DispId(0x3eb)] get; [DispId(0x3eb)] [param: In] set; }
        bool shiftKey { [DispId(0x3ec)] get; [DispId(0x3ec)] [param: In] set; }
    }

    [ComImport, TypeIdentifier, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj
    {
        int keyCode { [DispId(0x3f3)] get; [DispId(0x3f3)] [param: In] set; }
    }

    [ComImport, TypeIdentifier, Guid("3050F69A-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument4
    {
        /// <summary>
        /// The pvarEventObject argument is optional. When it is given, the new event object copies
        /// that object's properties, and keyCode and the modifier flags are then set on it.
        /// </summary>
        [DispId(0x446)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLEventObj CreateEventObject([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarEventObject);
    }

    [ComImport, Guid("3050F673-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement3
    {
        /// <summary>
        /// The DispId is negative because it is a reserved high-bit value. Storing it as a signed
        /// int is how it fits the attribute.
        /// </summary>
        [DispId(-2147417006)]
        bool FireEvent([In, MarshalAs(UnmanagedType.BStr)] string bstrEventName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarEventObject);
    }
}
