/*
 * Declares COM interop types for a VISA message session: lock modes, ASCII and binary data type
 * codes, and IMessage, through which a caller locks, reads, writes, clears and closes a resource.
 * Each TypeIdentifier ties a local declaration to a COM type identity, so these types match that
 * type in other assemblies through type equivalence.
 */
namespace Ivi.Visa.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    [TypeIdentifier("db8cbf00-d6d3-11d4-aa51-00a024ee30bd", "Ivi.Visa.Interop.AccessMode")]
    public enum AccessMode
    {
        NO_LOCK = 0,
        EXCLUSIVE_LOCK = 1,
        LOAD_CONFIG = 4,
        /// <summary>
        /// Members are listed out of numeric order; SHARED_LOCK is 2, so the nonzero values are 1,
        /// 2 and 4.
        /// </summary>
        SHARED_LOCK = 2
    }

    [TypeIdentifier("db8cbf00-d6d3-11d4-aa51-00a024ee30bd", "Ivi.Visa.Interop.IEEEASCIIType")]
    public enum IEEEASCIIType
    {
        ASCIIType_UI1 = 0x11,
        ASCIIType_Any = 12,
        ASCIIType_BSTR = 8,
        ASCIIType_I2 = 2,
        ASCIIType_I4 = 3,
        ASCIIType_R4 = 4,
        ASCIIType_R8 = 5
    }

    [TypeIdentifier("db8cbf00-d6d3-11d4-aa51-00a024ee30bd", "Ivi.Visa.Interop.IEEEBinaryType")]
    public enum IEEEBinaryType
    {
        BinaryType_I2 = 2,
        BinaryType_I4 = 3,
        BinaryType_R4 = 4,
        BinaryType_R8 = 5,
        BinaryType_UI1 = 0x11
    }

    /// <summary>
    /// The interface is ComImport and IUnknown-based, so member order sets the vtable slots, and
    /// reordering or inserting members would send calls to the wrong slots.
    /// </summary>
    [Guid("DB8CBF05-D6D3-11D4-AA51-00A024EE30BD"), ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessage : IBaseMessage, IVisaSession
    {
        int Timeout { get; [param: In] set; }
        [return: MarshalAs(UnmanagedType.BStr)]
        string LockRsrc([In] AccessMode type = AccessMode.EXCLUSIVE_LOCK, [In] int lockTimeout = 0x7d0, [MarshalAs(UnmanagedType.BStr), In] string requestedKey = "");
        void UnlockRsrc();
        void Close();
        bool TerminationCharacterEnabled { get; [param: In] set; }
        void Clear();
        byte[] Read([In] int count);
        [return: MarshalAs(UnmanagedType.BStr)]
        string ReadString([In] int count);
        int Write([In] ref byte[] buffer, [In] int count);
    }
}
