/*
 * Declares a COM interface that managed code calls through runtime interop. None of its methods
 * has a managed body, so each call is marshalled to the native object. Every member carries a
 * dispatch ID, so late-bound clients can reach it through IDispatch and early-bound ones through
 * the vtable. Most members write a setting into the object, and three read one back by an integer
 * key.
 */
namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The flags value 4160 is TypeLibTypeFlags.FDual plus FDispatchable (64 + 4096), which marks
    /// the interface as dual. With ComImport, the GUID must equal the interface ID the native
    /// object accepts in QueryInterface, or casts to this type fail.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("C9CC81F8-5771-4B78-8BDD-7F314E6696B1")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.ComImport()]
    public interface IUCBioBSP {
        /// <summary>
        /// The path is marshalled as a BSTR that the runtime allocates for the call and frees
        /// afterwards, and In means no changes are copied back.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetSkinResource([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bszSkinPath);
        
        /// <summary>
        /// This getter shares dispatch ID 30 with the setter below, and both carry SpecialName, so
        /// the pair forms the get/put accessors of one indexed COM property keyed by nFingerID.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int get_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID);
        
        /// <summary>
        /// The key comes first and the new value last, matching the put order of a COM indexed
        /// property. Swapping them would still compile but would write the wrong finger.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void set_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID, [System.Runtime.InteropServices.InAttribute()] int pVal);
        
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetProperty_WindowOption([System.Runtime.InteropServices.InAttribute()] int nOption, [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetProperty_WindowOption([System.Runtime.InteropServices.InAttribute()] int nOption);
        
        /// <summary>
        /// By name this is a plain-method counterpart of the indexed property at ID 30, but it has
        /// its own IDs, 33 here and 34 for the getter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetProperty_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID, [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetProperty_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID);
        
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetTemplateFormat(int TemplateFormat);
        
        /// <summary>
        /// All four qualities travel as plain ints in one call, so the compiler cannot catch a
        /// swapped pair and only position tells them apart.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetCaptureQuality(int nScanQuality, int nEnrollQuality, int nVerifyQuality, int nIdentifyQuality);
    }
}
