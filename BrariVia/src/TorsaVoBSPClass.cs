/*
 * Declares the creatable COM class whose instances wrap the native object. Constructing it with
 * new makes the runtime create the object from the class GUID, and each method call is forwarded
 * to it. The class implements IUCBioBSP with the same dispatch IDs member by member, so calls
 * through the class or through the interface reach the same native entry points. Events from the
 * object are tied to the source interface named in ComSourceInterfaces, and the class also
 * implements _IUCBioBSPEvents_Event.
 */
namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7BB8A242-8662-40D0-A0E0-D796BF2162E7")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("BrariVia._IUCBioBSPEvents")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    public partial class TorsaVoBSPClass : IUCBioBSP, TorsaVoBSP, _IUCBioBSPEvents_Event {
        
        /// <summary>
        /// extern with InternalCall gives the method no managed body, so the runtime routes the
        /// call to the native object through the matching IUCBioBSP member. The skin path is
        /// marshalled as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetSkinResource([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bszSkinPath);
        
        /// <summary>
        /// This is paired with set_DisableFingerForEnroll under dispatch ID 30. Both must keep that
        /// ID and the SpecialName mark to match the interface's indexed property accessors.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int get_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID);
        
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void set_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID, [System.Runtime.InteropServices.InAttribute()] int pVal);
        
        /// <summary>
        /// The option code selects which window setting is written. The managed side passes nOption
        /// and newVal through without any range check.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetProperty_WindowOption([System.Runtime.InteropServices.InAttribute()] int nOption, [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        /// <summary>
        /// The read-back counterpart of ID 31, keyed by the same option code, returns whatever int
        /// the native object reports for nOption.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int GetProperty_WindowOption([System.Runtime.InteropServices.InAttribute()] int nOption);
        
        /// <summary>
        /// This is the method form of the per-finger setting, with nFingerID first and the value
        /// second, as in the ID 30 property pair.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetProperty_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID, [System.Runtime.InteropServices.InAttribute()] int newVal);
        
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int GetProperty_DisableFingerForEnroll([System.Runtime.InteropServices.InAttribute()] int nFingerID);
        
        /// <summary>
        /// The format code is passed straight through as an int, and no enum or check limits it on
        /// the managed side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetTemplateFormat(int TemplateFormat);
        
        /// <summary>
        /// The argument order must match IUCBioBSP.SetCaptureQuality: scan, enroll, verify,
        /// identify. All four are ints, so a mix-up compiles silently.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetCaptureQuality(int nScanQuality, int nEnrollQuality, int nVerifyQuality, int nIdentifyQuality);
    }
}
