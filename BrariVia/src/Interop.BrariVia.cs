#pragma warning disable 1591

namespace BrariVia
{
    /// <summary>
    /// ComImport means the runtime never supplies an implementation. A COM object is cast to this
    /// interface by QueryInterface with the Guid below, and a Guid that doesn't match makes that
    /// cast fail. The flags mark the interface as dual, so it can be reached through a vtable or
    /// through IDispatch. Members map to vtable slots in the order they are declared here, so
    /// moving, inserting or deleting one shifts every later call onto the wrong native function.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("A5985CB8-15A0-449A-9EC5-E45FFD1A94A5")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IFPImage
    {
        
        /// <summary>
        /// A read-only 32-bit code with dispatch id 1. IFastSearch, IMatching and ISmartCard carry
        /// the same ErrorCode and ErrorDescription pair at ids 1 and 2. With no setter declared,
        /// assigning to it does not compile.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int ErrorCode
        {
            // InternalCall marks the getter as having no managed IL; on a ComImport interface the
            // call goes to the COM object. The I4 return is a signed 32-bit value, the same as the
            // default marshaling of a C# int.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// The returned BSTR is copied into a managed string and the native BSTR is freed by the
        /// marshaler. A null BSTR arrives as null, not as an empty string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        string ErrorDescription
        {
            // The accessor repeats dispatch id 2 so the getter and the property agree when reached
            // through IDispatch.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// A read-only count returned as a plain int. Nothing on the managed side links it to the
        /// valid range of the FingerID indexer or of get_RawData.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int TotalFingerCount
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// A read-only int with dispatch id 4. ITemplateInfo also has a SampleNumber property, but
        /// at dispatch id 3.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int SampleNumber
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        /// <summary>
        /// IndexerName makes the CLR name of this indexer FingerID, so its getter is get_FingerID,
        /// while C# callers still write image[n]. Its id is 5, not the default-member id 0, so
        /// late-bound default-member calls do not land here.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("FingerID")]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int this[
                    [System.Runtime.InteropServices.In()] int nIndex] {
            // A read-only indexer: with no setter declared, assigning through image[n] does not
            // compile.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        /// <summary>
        /// Width and height are two separate read-only calls, each a full COM round trip, so
        /// reading both costs two calls.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        int ImageWidth
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        /// <summary>
        /// Nothing on the managed side checks ImageHeight against ImageWidth or against the size of
        /// any data returned elsewhere.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        int ImageHeight
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            get;
        }
        
        /// <summary>
        /// C# allows only indexers as parameterized properties, and all indexers in one type must
        /// share the name given by IndexerName. This second parameterized read is therefore
        /// declared as a method named get_RawData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_RawData(
                    int nFingerID, 
                    [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()] int nSampleNumber);
        
        /// <summary>
        /// A read-only VARIANT property. Its runtime type depends on what the component stores, so
        /// code reading it should check the type instead of assuming one.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        object AuditData
        {
            // Each read of AuditData marshals the VARIANT again, so two reads can return two
            // different managed objects even if the native value did not change.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            get;
        }
        
        /// <summary>
        /// A separate int; the managed side does not compute it from AuditData. If a caller pairs
        /// the two, that pairing rests on the component, not on anything declared here.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int AuditDataLength
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            get;
        }
        
        /// <summary>
        /// A string form returned as a BSTR, read independently of AuditData; the managed side does
        /// no conversion between the two.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        string TextAuditData
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            get;
        }
        
        /// <summary>
        /// The path goes out as a BSTR and the three ints go out unchanged; no range checking
        /// happens on the managed side. The method returns nothing, and a failing HRESULT from the
        /// component is raised as an exception, because ComImport methods are not PreserveSig by
        /// default.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void Save([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bszImgFilePath, [System.Runtime.InteropServices.InAttribute()] int nImageType, [System.Runtime.InteropServices.InAttribute()] int nFingerID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.Optional()] int nSampleNumber);
        
        /// <summary>
        /// Takes no arguments and returns nothing, so any effect of this call is visible only
        /// through later property reads or an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void Export();
        
        /// <summary>
        /// The managed argument is wrapped in a VARIANT for the call. A byte[] becomes a SAFEARRAY
        /// of bytes, a string becomes a BSTR and null becomes an empty VARIANT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        void ExportEx([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object capturedAuditFIR);
    }

    /// <summary>
    /// A dual interface that also inherits IEnumerable, so a C# foreach over an IFastSearch
    /// reference compiles and goes through the enumerator declared below. As with IFPImage, the
    /// declaration order sets the vtable slots.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("FE9C6076-2623-4400-9D65-84C0923EE6E3")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IFastSearch :
        System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Dispatch id 0 is the COM default member, so a late-bound client that indexes the object
        /// directly reaches this getter. The index is marshaled explicitly as a 32-bit int.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        object this[
                    [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)] int index] {
            // Returns an untyped object converted from a VARIANT. Nothing here states what type it
            // holds, so callers cast or test at run time.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            get;
        }
        
        /// <summary>
        /// Dispatch id -4 is the standard id COM uses for the enumerator property. The custom
        /// marshaler wraps the native enumerator in a managed IEnumerator, and that is what lets
        /// foreach work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3" +
            "a")]
        new System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// Repeats the shared error pair at dispatch ids 1 and 2. Each interface's copy is read
        /// from its own object, so an IFastSearch error is not visible through IMatching.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int ErrorCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        string ErrorDescription
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// A read-only count. Nothing on the managed side ties it to the range the indexer or
        /// get_FpInfo accept.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int FpCount
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// The three ids go out unchanged and the result comes back as an int, not a bool. With no
        /// MarshalAs, the default 32-bit int marshaling applies, so callers compare the value
        /// themselves.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int get_IsFpExisted(
                    [System.Runtime.InteropServices.In()] int nUserID, 
                    [System.Runtime.InteropServices.In()] int nFingerID, 
                    [System.Runtime.InteropServices.In()] int nSampleNumber);
        
        /// <summary>
        /// A read-only VARIANT returned as object. Its shape is not stated here, so code that reads
        /// its members must cast the value first.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        object MatchedFpInfo
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        /// <summary>
        /// A read-only count with dispatch id 6, separate from FpCount at id 3; the managed side
        /// never derives one from the other.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        int AddedFpCount
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        /// <summary>
        /// A parameterized read, written as a method for the same reason as get_RawData. The index
        /// is sent unchecked and a VARIANT comes back as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_AddedFpInfo(
                    [System.Runtime.InteropServices.In()] int index);
        
        /// <summary>
        /// The first read-write property in this file. Its getter and setter each take a vtable
        /// slot, getter first, so both accessors must stay in this order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        int MaxSearchTime
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            get;
            // The setter sends the assigned int as a 32-bit value. In is the default direction for
            // a by-value argument, so the attribute only makes it explicit.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            set;
        }
        
        /// <summary>
        /// An int, not a bool, read and written through dispatch id 9. These accessors omit
        /// MarshalAs, but int already marshals as a 32-bit value, so the layout matches the other
        /// int properties.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        int UseGroupMatch
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            get;
            // Assigning any int goes straight to the component; the managed side does not limit it
            // to 0 and 1 or to any other set.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            set;
        }
        
        /// <summary>
        /// A read-write int at dispatch id 10. Setting it is a COM call, so it can throw if the
        /// component rejects the value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int MatchMethod
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            set;
        }
        
        /// <summary>
        /// A third parameterized read that returns a VARIANT as object. The index is not checked
        /// against FpCount before the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object get_FpInfo(
                    [System.Runtime.InteropServices.In()] int index);
        
        /// <summary>
        /// Sends an opaque value and a user id. The object is converted to a VARIANT on the way in,
        /// so its managed type decides the VARIANT type the component receives.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void AddFIR(
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object FIR, 
                    [System.Runtime.InteropServices.InAttribute()] int nUserID);
        
        /// <summary>
        /// Takes the same three ids as get_IsFpExisted, in the same order. All three are ints, so
        /// swapping two of them still compiles and sends them in the wrong positions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void RemoveFp(
                    [System.Runtime.InteropServices.InAttribute()] int nUserID, 
                    [System.Runtime.InteropServices.InAttribute()] int nFingerID, 
                    [System.Runtime.InteropServices.InAttribute()] int nSampleNumber);
        
        /// <summary>
        /// Takes only the user id, in contrast to RemoveFp, which also takes finger and sample ids.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        void RemoveUser(
                    [System.Runtime.InteropServices.InAttribute()] int nUserID);
        
        /// <summary>
        /// Takes a VARIANT value and an int level. The method returns void, and the only members
        /// shown that could carry a result back are read-only ones such as MatchedFpInfo.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        void IdentifyUser(
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object processedFIR, 
                    [System.Runtime.InteropServices.InAttribute()] int nSecuLevel);
        
        /// <summary>
        /// Takes no arguments and returns nothing. Counts such as FpCount are separate calls and
        /// must be read again to see its effect.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        void ClearDB();
        
        /// <summary>
        /// The path goes out as a BSTR; a null string goes out as a null BSTR. No path checks
        /// happen on the managed side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void SaveDBToFile([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bszFilePath);
        
        /// <summary>
        /// Mirrors SaveDBToFile: one BSTR path and no return value, with any failure raised as an
        /// exception from the HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void LoadDBFromFile([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bszFilePath);
    }

    /// <summary>
    /// A third dual interface with its own IID. Its seven read-only properties come before its two
    /// methods in slot order.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7EB1F1A7-7294-4882-B615-133D4FADFEDC")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IMatching
    {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int ErrorCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        string ErrorDescription
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// A read-only int. Its values are not defined anywhere in this file, so code that branches
        /// on it relies on constants defined elsewhere.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int MatchingResult
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// Returned as an int, not a bool, in the same way as get_IsFpExisted.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int IsPayloadExisted
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
        }
        
        /// <summary>
        /// A BSTR copied into a managed string; a null BSTR gives null.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        string TextPayload
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        /// <summary>
        /// A separate int read; the managed side does not compute it from TextPayload or payload.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        int PayloadLength
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        /// <summary>
        /// The lowercase name is used as it stands. Vtable calls bind by slot and IDispatch calls
        /// by id 7, so renaming the C# member alone changes neither.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        object payload
        {
            // A VARIANT converted to object on each read, with the same type rules as the other
            // Struct returns.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            get;
        }
        
        /// <summary>
        /// Takes a single VARIANT argument and returns void. Only the read-only properties above
        /// expose anything back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        void Verify(
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object storedFIR);
        
        /// <summary>
        /// Both arguments are typed object, so swapping processedFIR and storedFIR compiles without
        /// complaint and sends them in reverse order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        void VerifyMatch(
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object processedFIR, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object storedFIR);
    }

    /// <summary>
    /// The largest interface here. Its property and method slots are interleaved: TextSerial is
    /// declared after RFFunction, so it sits after the methods in the vtable, and its position must
    /// be kept.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("46B6E82D-6010-4456-B06A-743C49B390F5")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface ISmartCard
    {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int ErrorCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        string ErrorDescription
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// A read-write int. The SCWriteSectorText, SCReadSectorText and SCWriteSectorTrailerText
        /// methods also take their own LED int argument.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int LED
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            // The setter sends the assigned int as a 32-bit value at dispatch id 3.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            set;
        }
        
        /// <summary>
        /// A read-write int. The SC-prefixed text methods take AuthMode as their own first argument
        /// instead of reading this property in the managed code.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int AuthMode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            set;
        }
        
        /// <summary>
        /// A read-write VARIANT. Reading gives an object whose runtime type the component decides,
        /// and writing wraps the assigned managed value in a VARIANT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        object KeyA
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
            // Each assignment converts the managed value to a VARIANT: a byte[] becomes a
            // SAFEARRAY of bytes, a string becomes a BSTR and null becomes an empty VARIANT.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            set;
        }
        
        /// <summary>
        /// Declared just like KeyA with its own dispatch id 6. The two must stay in this order to
        /// keep their vtable slots.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        object KeyB
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            set;
        }
        
        /// <summary>
        /// A read-only VARIANT. Together with ResultLength, Value and Serial, it is among the few
        /// members that can return data, since the card operations below return void.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        object ResultBuffer
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            get;
        }
        
        /// <summary>
        /// A separate int; the managed side does not compute it from ResultBuffer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        int ResultLength
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            get;
        }
        
        /// <summary>
        /// A read-only int with dispatch id 9. Nothing declared here links it to a particular
        /// method call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        int Value
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            get;
        }
        
        /// <summary>
        /// A read-only int with dispatch id 10; TextSerial at id 35 is a separate string property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int Serial
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            get;
        }
        
        /// <summary>
        /// Takes no arguments and returns nothing; a failing HRESULT surfaces as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void RFPowerOn();
        
        /// <summary>
        /// Paired by name with RFPowerOn. Nothing on the managed side enforces any order between
        /// the two.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void RFPowerOff();
        
        /// <summary>
        /// Returns void, so nothing comes back from the call itself; Serial and TextSerial are the
        /// read-only members with matching names.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void ReadSerial();
        
        /// <summary>
        /// Sends two ints and returns nothing. Neither number is range-checked before the COM call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        void ReadBlock([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum);
        
        /// <summary>
        /// Sends the sector and block numbers, then a VARIANT built from the managed data argument.
        /// The data's managed type sets the VARIANT type the component receives.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        void WriteBlock([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object varData);
        
        /// <summary>
        /// Takes only a sector number and returns void. No block argument is passed, unlike
        /// ReadBlock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        void ReadSector([System.Runtime.InteropServices.InAttribute()] int SectorNum);
        
        /// <summary>
        /// Takes a sector number and one VARIANT. The number in the parameter name is used as it
        /// stands; nothing here checks the data's size.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void WriteSector([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object varData48);
        
        /// <summary>
        /// Sends a start and an end sector. The managed side does not check that start is at most
        /// end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void ReadSectorFieldContent([System.Runtime.InteropServices.InAttribute()] int StartSectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int EndSectorNum);
        
        /// <summary>
        /// Adds a VARIANT data argument to the start and end range. As with the other writes, the
        /// data is converted from its managed type on the way in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        void WriteSectorFieldContent(
                    [System.Runtime.InteropServices.InAttribute()] int StartSectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int EndSectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object varData);
        
        /// <summary>
        /// Three ints, with sector and block first as in ReadBlock. All are ints, so swapping them
        /// still compiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void PreValue([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum, 
                    [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        /// <summary>
        /// Same two ints as ReadBlock, with no return value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void ReadValue([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum);
        
        /// <summary>
        /// Same argument order as PreValue. The third int is passed unchanged, with no sign or
        /// range check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void IncrementValue([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum, 
                    [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        /// <summary>
        /// Declared just like IncrementValue with dispatch id 23. Both take the same three ints in
        /// the same order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        void DecrementValue([System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] int BlockNum, 
                    [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        /// <summary>
        /// The three trailing arguments are all object, so reordering NewAccessBit, NewKeyA and
        /// NewKeyB compiles without error and sends them in the wrong places.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void WriteSectorTrailer(
                    [System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object NewAccessBit, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object NewKeyA, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object NewKeyB);
        
        /// <summary>
        /// Takes no arguments and returns void. Like the other members, a failing HRESULT becomes
        /// an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        void ReqA();
        
        /// <summary>
        /// Declared just like ReqA, with its own dispatch id 26.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        void WupA();
        
        /// <summary>
        /// Takes no arguments. The name is used as it stands; nothing here connects it to other
        /// calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        void Select();
        
        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        void HaltA();
        
        /// <summary>
        /// Sends two ints, passed unchanged and not checked on the managed side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        void Rats([System.Runtime.InteropServices.InAttribute()] int fsdi, 
                    [System.Runtime.InteropServices.InAttribute()] int cid);
        
        /// <summary>
        /// Three ints in the order cid, pps0, pps1. All are ints, so argument order is the only
        /// guard.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        void PpsRequest([System.Runtime.InteropServices.InAttribute()] int cid, 
                    [System.Runtime.InteropServices.InAttribute()] int pps0, 
                    [System.Runtime.InteropServices.InAttribute()] int pps1);
        
        /// <summary>
        /// The VARIANT and its length are passed separately. The managed side never computes infLen
        /// from inf, so the caller supplies both and keeps them consistent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        void BlockFormat(
                    [System.Runtime.InteropServices.InAttribute()] int pcb, 
                    [System.Runtime.InteropServices.InAttribute()] int CidOrNad, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object inf, 
                    [System.Runtime.InteropServices.InAttribute()] int infLen);
        
        /// <summary>
        /// Takes a single int with the same name, CidOrNad, as the second argument of BlockFormat.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        void Deselect([System.Runtime.InteropServices.InAttribute()] int CidOrNad);
        
        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        void TypeA_ActiveState();
        
        /// <summary>
        /// Like BlockFormat, it takes a VARIANT buffer and a separate length int. The length is not
        /// derived from the buffer before sending.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        void RFFunction(
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object CmdBuff, 
                    [System.Runtime.InteropServices.InAttribute()] int nCmdLen);
        
        /// <summary>
        /// A read-only BSTR property declared among the methods. That sets its slot after
        /// RFFunction, so moving it shifts the text methods declared after it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        string TextSerial
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(35)]
            get;
        }
        
        /// <summary>
        /// Every argument is input. The two strings go out as BSTRs, and a null string goes out as
        /// a null BSTR. In() and InAttribute() elsewhere are the same attribute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        void SCWriteSectorText(
                    [System.Runtime.InteropServices.In()] int AuthMode, 
                    [System.Runtime.InteropServices.In()] int SectorNum, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sKey, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sData, 
                    [System.Runtime.InteropServices.In()] int LED);
        
        /// <summary>
        /// The two ref parameters are In and Out: the caller's current values are sent, and
        /// whatever the component writes is copied back into the same variables. C# requires both
        /// variables to be definitely assigned before the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        void SCReadSectorText(
                    [System.Runtime.InteropServices.InAttribute()] int AuthMode, 
                    [System.Runtime.InteropServices.InAttribute()] int SectorNum, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sKey, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string psData, 
                    [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)] ref int pDataLen, 
                    [System.Runtime.InteropServices.InAttribute()] int LED);
        
        /// <summary>
        /// Four BSTR strings between AuthMode, SectorNum and LED. Since all four strings share one
        /// type, swapping two of them compiles and sends them in the wrong positions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        void SCWriteSectorTrailerText(
                    [System.Runtime.InteropServices.In()] int AuthMode, 
                    [System.Runtime.InteropServices.In()] int SectorNum, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sKey, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sAccessBit, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sNewKeyA, 
                    [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sNewKeyB, 
                    [System.Runtime.InteropServices.In()] int LED);
    }

    /// <summary>
    /// A small dual interface with no methods. Nothing in this file returns it with a static type,
    /// so a reference to it comes from casting an object, which runs QueryInterface with this Guid.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("866DB752-6741-4620-847B-A7628B8D14AC")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface ITemplateInfo
    {
        
        /// <summary>
        /// A read-only int with dispatch id 1. There is no ErrorCode at that id on this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int UserID
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// A read-only int with dispatch id 2, named like the ids taken by IFastSearch's RemoveFp
        /// and get_IsFpExisted.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int FingerID
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// A read-only int with dispatch id 3. This is the last slot of the interface; adding
        /// members after it leaves the existing slots unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int SampleNumber
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
    }
}
