namespace Alvovio.Diag.Framework.WinApi.IIS7
{
    using System;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: IIS Application Host Administration API (ahadmin). The interfaces derive from
    //   IUnknown: members stand in vtable order; members after the last one called are left out.
    //

    #region Interfaces

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9BE77978-73ED-4A9A-87FD-13F09FEC1B13")]
    public interface IAppHostAdminManager
    {
        IAppHostElement GetAdminSection([MarshalAs(UnmanagedType.BStr)] string bstrSectionName, [MarshalAs(UnmanagedType.BStr)] string bstrPath);
    }

    [ComImport, Guid("9BE77978-73ED-4A9A-87FD-13F09FEC1B13")]
    [CoClass(typeof(AppHostAdminManagerClass))]
    public interface AppHostAdminManager : IAppHostAdminManager
    {
    }

    [ComImport, Guid("228FB8F7-FB53-4FD5-8C7B-FF59DE606C5B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AppHostAdminManagerClass
    {
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("64FF8CCC-B287-4DAE-B08A-A72CBF45F453")]
    public interface IAppHostElement
    {
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        IAppHostElementCollection Collection { get; }

        IAppHostPropertyCollection Properties { get; }

        IAppHostChildElementCollection ChildElements { get; }

        object Schema { [return: MarshalAs(UnmanagedType.IUnknown)] get; }

        IAppHostElement GetElementByName([MarshalAs(UnmanagedType.BStr)] string bstrSubName);

        IAppHostProperty GetPropertyByName([MarshalAs(UnmanagedType.BStr)] string bstrSubName);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C8550BFF-5281-4B1E-AC34-99B6FA38464D")]
    public interface IAppHostElementCollection
    {
        uint Count { get; }

        /// <summary>
        /// An integer index counts from zero; a string index names the element.
        /// </summary>
        IAppHostElement this[[MarshalAs(UnmanagedType.Struct)] object cIndex] { get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("08A90F5F-0702-48D6-B45F-02A9885A9768")]
    public interface IAppHostChildElementCollection
    {
        uint Count { get; }

        IAppHostElement this[[MarshalAs(UnmanagedType.Struct)] object cIndex] { get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0191775E-BCFF-445A-B4F4-3BDDA54E2816")]
    public interface IAppHostPropertyCollection
    {
        uint Count { get; }

        IAppHostProperty this[[MarshalAs(UnmanagedType.Struct)] object cIndex] { get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("ED35F7A1-5024-4E7B-A44D-07DDAF4B524D")]
    public interface IAppHostProperty
    {
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        object Value { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }

        void Clear();

        string StringValue { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    #endregion
}
