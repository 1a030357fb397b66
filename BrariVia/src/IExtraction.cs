/*
 * Declares a dual COM interface whose Capture and Enroll operations are called as methods, while
 * their results are read back through properties. TextFIR is read as a string, FIR as a
 * VARIANT-boxed object and FIRLength as an int. FIRFormat is the only property with a setter. The
 * members follow the same DispId and marshalling pattern as the other interface declarations.
 */
#pragma warning disable 1591

namespace BrariVia
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    [Guid("CCEC5D19-83A5-404F-AC36-82E795B4A497")]
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IExtraction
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
        string TextFIR
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3)]
            get;
        }
        
        [DispId(4)]
        int FIRLength
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(4)]
            get;
        }
        
        /// <summary>
        /// Struct marshalling returns a VARIANT, so the caller receives a boxed object whose
        /// runtime type is chosen by the COM side.
        /// </summary>
        [DispId(5)]
        object FIR
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(5)]
            get;
        }
        
        [DispId(6)]
        int FIRFormat
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(6)]
            get;
            [DispId(6)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// [Optional] marks nPurpose as an optional parameter in the COM signature.
        /// </summary>
        [DispId(7)]
        void Capture(
                        [Optional()] [In()] int nPurpose);
        
        /// <summary>
        /// Both arguments travel as VARIANTs, and storedFIR is marked optional and input-only.
        /// </summary>
        [DispId(8)]
        void Enroll(
                        [MarshalAs(UnmanagedType.Struct)]
                        object payload,
                        [Optional()] [MarshalAs(UnmanagedType.Struct)] [In()]
                        object storedFIR);
    }
}

#pragma warning restore 1591
