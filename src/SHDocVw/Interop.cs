namespace SHDocVw
{
    using System.Runtime.InteropServices;

    public enum OLECMDID
    {
        OLECMDID_PRINTPREVIEW = 7
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0
    }

    /// <summary>
    /// TypeIdentifier with the IWebBrowser2 GUID makes this local declaration match the browser
    /// control's COM interface. It is called through IDispatch, so only the DispId must keep its
    /// published value.
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WebBrowser
    {
        [DispId(0x1f6)]
        void ExecWB([In] OLECMDID cmdID, [In] OLECMDEXECOPT cmdexecopt, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaIn, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaOut);
    }
}
