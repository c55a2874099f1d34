using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace NETCONLib
{
    /// <summary>
    /// Local copy of the network sharing COM interface, matched to the real type by its GUID
    /// instead of a reference to the interop assembly; the GUID must stay unchanged.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("33C4643C-7811-46FA-A89A-768597BD7223")]
    public interface INetSharingEveryConnectionCollection : IEnumerable
    {
        /// <summary>
        /// The custom marshaler turns the COM enumerator into a .NET IEnumerator, so foreach works
        /// on the collection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("C08956B7-1CD3-11D1-B1C5-00805FC1270E")]
    public interface INetSharingManager
    {
        /// <summary>
        /// Holds the vtable slots of the four getters that come first in the real interface
        /// (SharingInstalled, EnumPublicConnections, EnumPrivateConnections and
        /// INetSharingConfigurationForINetConnection), which are not used here.
        /// </summary>
        void _VtblGap1_4();

        /// <summary>
        /// Interface members are bound by their order and dispatch IDs, so the order and the IDs
        /// must stay as they are.
        /// </summary>
        INetSharingEveryConnectionCollection EnumEveryConnection { [DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Indexer that gives the properties of one connection passed in as a COM interface.
        /// </summary>
        [IndexerName("NetConnectionProps")]
        INetConnectionProps this[[In] [MarshalAs(UnmanagedType.Interface)] INetConnection pNetConnection] { [DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}

namespace NETCONLib
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// One network connection; Connect and Disconnect are its first two slots.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("C08956A1-1CD3-11D1-B1C5-00805FC1270E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetConnection
    {
        void Connect();
        void Disconnect();
    }

    /// <summary>
    /// Properties of one connection; only the adapter GUID is read.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("F4277C95-CE5B-463D-8167-5662D9BCAA72")]
    public interface INetConnectionProps
    {
        string Guid { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
