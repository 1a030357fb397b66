/*
 * Declares a managed view of a dual COM interface, identified by its Guid attribute, for listing
 * devices, opening and closing them by ID, and reading or setting per-device image values. Each
 * member carries a DispId, so late-bound IDispatch calls and direct vtable calls reach the same
 * COM member. Members named with an Enum prefix take a position in the enumeration result, while
 * most others take a device ID. Methods that share a DispId, such as get_Brightness and
 * set_Brightness, are the two halves of one parameterized COM property. All state lives in the COM
 * object behind the interface.
 */
#pragma warning disable 1591

namespace BrariVia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// ComImport with this Guid means .NET never creates the object itself: an existing COM object
    /// is cast to this interface, and the Guid is the interface ID requested from it; FDual with
    /// FDispatchable marks it callable both ways.
    /// </summary>
    [Guid("DDAE8E90-C19A-4163-84AA-F019448EB15D")]
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDevice
    {
        [DispId(1)]
        int ErrorCode
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(1)]
            get;
        }
        
        [DispId(2)]
        string ErrorDescription
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
        }
        
        [DispId(3)]
        int EnumCount
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(3)]
            get;
        }
        
        /// <summary>
        /// IndexerName gives the C# indexer the COM-visible name EnumDeviceID, so callers write
        /// device[i] to read the int at enumeration position i.
        /// </summary>
        [IndexerName("EnumDeviceID")]
        [DispId(4)]
        int this[int nIndex]
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(4)]
            get;
        }
        
        [DispId(5)]
        int OpenedDeviceID
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(5)]
            get;
        }
        
        [DispId(6)]
        int get_DeviceNameID(
                        int nDeviceID);
        
        [DispId(7)]
        int get_DeviceInstance(
                        int nDeviceID);
        
        /// <summary>
        /// Takes a name ID and an instance, the same two kinds of value that get_DeviceNameID and
        /// get_DeviceInstance return for one device ID.
        /// </summary>
        [DispId(8)]
        int get_DeviceID(
                        int nDeviceNameID,
                        int nDeviceInstance);
        
        [DispId(9)]
        int get_ImageWidth(
                        int nDeviceID);
        
        [DispId(10)]
        int get_ImageHeight(
                        int nDeviceID);
        
        [DispId(11)]
        int get_Brightness(
                        int nDeviceID);
        
        /// <summary>
        /// Declared as a method pair rather than a property because the COM property takes a device
        /// ID argument, which a C# property other than an indexer cannot; [In] marks the new value
        /// as passed only into the call.
        /// </summary>
        [DispId(11)]
        void set_Brightness(
                        int nDeviceID,
                        [In()]
                        int pVal);
        
        [DispId(12)]
        int get_Contrast(
                        int nDeviceID);
        
        [DispId(12)]
        void set_Contrast(
                        int nDeviceID,
                        [In()]
                        int pVal);
        
        [DispId(13)]
        int get_Gain(
                        int nDeviceID);
        
        [DispId(13)]
        void set_Gain(
                        int nDeviceID,
                        [In()]
                        int pVal);
        
        [DispId(14)]
        int IsFingerExisted
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(14)]
            get;
        }
        
        [DispId(15)]
        int get_EnumDeviceNameID(
                        int nIndex);
        
        [DispId(16)]
        int get_EnumDeviceInstance(
                        int nIndex);
        
        [DispId(17)]
        string get_EnumDeviceName(
                        int nIndex);
        
        [DispId(18)]
        string get_EnumDeviceDescription(
                        int nIndex);
        
        [DispId(19)]
        string get_EnumDeviceDll(
                        int nIndex);
        
        [DispId(20)]
        string get_EnumDeviceSys(
                        int nIndex);
        
        [DispId(21)]
        int get_EnumDeviceAutoOn(
                        int nIndex);
        
        [DispId(22)]
        int get_EnumDeviceBrightness(
                        int nIndex);
        
        [DispId(23)]
        int get_EnumDeviceContrast(
                        int nIndex);
        
        [DispId(24)]
        int get_EnumDeviceGain(
                        int nIndex);
        
        [DispId(25)]
        void Open(
                        int nDeviceID);
        
        /// <summary>
        /// Struct marshalling passes pVal as a VARIANT by reference, so the COM side can both read
        /// it and replace the object the caller holds.
        /// </summary>
        [DispId(26)]
        void OpenEx(
                        int nDeviceID,
                        int Reserved, [MarshalAs(UnmanagedType.Struct)]
                        ref object pVal);
        
        [DispId(27)]
        void Close(
                        int nDeviceID);
        
        [DispId(28)]
        void Enumerate();
        
        /// <summary>
        /// Uses the same VARIANT-by-reference pattern as OpenEx, without a device ID.
        /// </summary>
        [DispId(29)]
        void EnumerateEx(
                        int Reserved, [MarshalAs(UnmanagedType.Struct)]
                        ref object pVal);
        
        [DispId(30)]
        void Adjust();
        
        [DispId(31)]
        void SetLiveDetectLevel(
                        int LiveDetectLevel);
        
        [DispId(32)]
        void SetAutoDetect(
                        int nFlag);
        
        /// <summary>
        /// The key string is marshalled as a BSTR.
        /// </summary>
        [DispId(33)]
        void VerifyVirtualKey(
                        [MarshalAs(UnmanagedType.BStr)]
                        string strKey);
    }
}

#pragma warning restore 1591
