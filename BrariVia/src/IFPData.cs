/*
 * Declares a dual COM interface over a set of samples held by the COM object, addressed by a
 * finger ID and a sample index. TotalFingerCount and the FingerID indexer list the finger IDs.
 * Each ID can then be passed with a sample index to read a sample's length, its data as a VARIANT
 * or its data as text. Import, ImportBioAPI, Export, CreateTemplate and ClearFPData change or
 * convert the stored data. The FIR-named properties have the same shape and marshalling as those
 * on IExtraction.
 */
#pragma warning disable 1591

namespace BrariVia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    [Guid("87450463-7204-4B26-90B4-5A90E38C6FE4")]
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IFPData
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
        int TotalFingerCount
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(3)]
            get;
        }
        
        /// <summary>
        /// The indexer is named FingerID for COM callers: it takes a position and returns the
        /// finger ID that the sample accessors below expect as nFingerID.
        /// </summary>
        [IndexerName("FingerID")]
        [DispId(4)]
        int this[int nIndex]
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(4)]
            get;
        }
        
        [DispId(5)]
        int SampleNumber
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(5)]
            get;
        }
        
        /// <summary>
        /// The same (finger ID, sample index) pair selects one sample here, in get_FPSampleData and
        /// in get_FPSampleDataText.
        /// </summary>
        [DispId(6)]
        int get_FPSampleDataLength(
                        int nFingerID,
                        int nSampleIdx);
        
        /// <summary>
        /// The sample comes back as a VARIANT-boxed object, with get_FPSampleDataLength giving its
        /// length as an int.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_FPSampleData(
                        int nFingerID,
                        int nSampleIdx);
        
        [DispId(8)]
        string TextFIR
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(8)]
            get;
        }
        
        [DispId(9)]
        int FIRLength
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(9)]
            get;
        }
        
        [DispId(10)]
        object FIR
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(10)]
            get;
        }
        
        [DispId(11)]
        int FIRFormat
        {
            [return: MarshalAs(UnmanagedType.I4)]
            [DispId(11)]
            get;
            [DispId(11)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Takes the stored value as a VARIANT and an int for the target data type.
        /// </summary>
        [DispId(12)]
        void Export(
                        [MarshalAs(UnmanagedType.Struct)]
                        object storedFIR, int nDestFPDataType);
        
        /// <summary>
        /// bInitialize is passed as a plain int rather than a bool. The data arrives as one
        /// required VARIANT, FPData1, plus an optional input-only FPData2, with its size given
        /// separately in nFPDataSize.
        /// </summary>
        [DispId(13)]
        void Import(
                        int bInitialize,
                        int nFingerID,
                        int nPurpose,
                        int nSrcFPDataType,
                        int nFPDataSize,
                        [MarshalAs(UnmanagedType.Struct)]
                        object FPData1,
                        [Optional()] [MarshalAs(UnmanagedType.Struct)] [In()]
                        object FPData2);
        
        /// <summary>
        /// capturedFIR and storedFIR are both required VARIANTs, and only payload is optional.
        /// </summary>
        [DispId(14)]
        void CreateTemplate(
                        [MarshalAs(UnmanagedType.Struct)]
                        object capturedFIR,
                        [MarshalAs(UnmanagedType.Struct)]
                        object storedFIR,
                        [Optional()] [MarshalAs(UnmanagedType.Struct)] [In()]
                        object payload);
        
        /// <summary>
        /// The data size is passed explicitly alongside the VARIANT that carries the data.
        /// </summary>
        [DispId(15)]
        void ImportBioAPI(
                        int nDataSize,
                        [MarshalAs(UnmanagedType.Struct)]
                        object OpaqueData);
        
        [DispId(16)]
        void ClearFPData();
        
        /// <summary>
        /// Returns the same sample as get_FPSampleData, marshalled as a BSTR string instead of a
        /// VARIANT.
        /// </summary>
        [DispId(17)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_FPSampleDataText(
                        int nFingerID,
                        int nSampleIdx);
    }
}

#pragma warning restore 1591
