/*
 * Declares the COM interface IDirectSS and the coclass DirectSSClass that implements it, so
 * managed code drives the native engine through ordinary method calls. Creating DirectSSClass with
 * new makes the runtime create the COM object registered under the class's GUID, and each extern
 * member of the class is forwarded to the matching IDirectSS slot. Strings cross as BSTRs that the
 * runtime allocates and frees around each call, and ref arguments are copied back into the
 * caller's variables. The ComSourceInterfaces string is a null-separated list of source interface
 * names ending in a double null, from which the runtime connects the class's events.
 */
namespace ACTIVEVOICEPROJECTLib {
    
    
    /// <summary>
    /// The runtime binds this interface to the native object by the GUID below, so the GUID must
    /// match the engine's registered type library. TypeLibType 4160 is FDual plus FDispatchable:
    /// callers can reach members either through the vtable or through IDispatch.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [global::System.Runtime.InteropServices.GuidAttribute("EEE78590-FE22-11D0-8BEF-0060081841DE")]
    public interface IDirectSS {
        
        /// <summary>
        /// Members are bound by vtable slot in declaration order, so inserting, removing or
        /// reordering any member here shifts every later call onto the wrong native method. The
        /// DispIds keep late-bound calls working but do not protect the early-bound ones.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(6)]
        void Speak([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text);
        
        /// <summary>
        /// The vtable begins with three IUnknown and four IDispatch slots, so counting from 0 Speak
        /// is called through slot 7 and Select through slot 8; each later member takes the next
        /// slot.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(16)]
        void Select(int index);
        
        /// <summary>
        /// The native method returns an HRESULT and writes the string to a retval pointer; the
        /// runtime turns that BSTR into this return value, frees it, and throws if the HRESULT
        /// reports failure.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(17)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string EngineID(int index);
        
        /// <summary>
        /// DispId 18 is unused, but DispIds need not be consecutive and never affect slots:
        /// ModeName is slot 10, right after EngineID at 9.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(19)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ModeName(int index);
        
        /// <summary>
        /// A null BSTR from the engine comes back as a null string, so callers of the string
        /// getters must allow for null.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(20)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string MfgName(int index);
        
        /// <summary>
        /// ProductName has the same signature as MfgName above, so swapping the two declarations
        /// compiles cleanly while each early-bound call reaches the other's native method.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ProductName(int index);
        
        /// <summary>
        /// ModeID is DispId 22 but vtable slot 13; the two numberings are independent, and
        /// late-bound IDispatch calls use only the DispId.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ModeID(int index);
        
        /// <summary>
        /// Speaker is slot 14; inserting any member above it would move it to 15, and early-bound
        /// calls to Speaker would then run Style's native method.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Speaker(int index);
        
        /// <summary>
        /// The returned BSTR is copied into a new managed string before it is freed, so the result
        /// stays valid after the call and each call gives a separate string object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(24)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Style(int index);
        
        /// <summary>
        /// An int return needs no conversion: the runtime hands back the 32-bit value the engine
        /// wrote to the retval pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(25)]
        int Gender(int index);
        
        /// <summary>
        /// The value is passed through raw; nothing on this side checks its range or gives it a
        /// meaning.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(26)]
        int Age(int index);
        
        /// <summary>
        /// Features, Interfaces and EngineFeatures share the signature int(int), so only the type
        /// library, not the compiler, can confirm their order at slots 18, 19 and 20.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(27)]
        int Features(int index);
        
        /// <summary>
        /// Parameter names play no part in vtable calls; only the position and 32-bit type of index
        /// reach the engine.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(28)]
        int Interfaces(int index);
        
        /// <summary>
        /// EngineFeatures is DispId 29 and Features is 27; mixing them up compiles silently because
        /// both take and return int.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(29)]
        int EngineFeatures(int index);
        
        /// <summary>
        /// LanguageID returns an int while Dialect, declared next, returns a BSTR; each takes its
        /// own index argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(30)]
        int LanguageID(int index);
        
        /// <summary>
        /// Dialect, slot 22, ends the per-index getters; DispIds 32 to 34 are unused before
        /// AudioPause.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(31)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Dialect(int index);
        
        /// <summary>
        /// With no arguments and no result, only the HRESULT comes back, so a failure shows up
        /// solely as an exception.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(35)]
        void AudioPause();
        
        /// <summary>
        /// AudioPause, AudioReset and AudioResume are all void and parameterless, so reordering
        /// them compiles while swapping which native call each name runs.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(36)]
        void AudioReset();
        
        /// <summary>
        /// AudioResume is slot 25, which puts Inject at 26 and Phonemes at 27.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(37)]
        void AudioResume();
        
        /// <summary>
        /// [In] makes the string travel one way: the runtime builds a BSTR copy for the call and
        /// frees it afterwards, and nothing the engine writes to it comes back.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(38)]
        void Inject([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// charset and Flags are both int, so passing them in swapped order compiles and is passed
        /// through unchanged; the result is a BSTR converted to a new string.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(40)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Phonemes(int charset, int Flags, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string input);
        
        /// <summary>
        /// Both values are read back by reference, so each must hold a value before the call. If hi
        /// and lo are the upper and lower 32 bits of one position, combine them as ((long)hi
        /// &lt;&lt; 32) | (uint)lo. For example, hi = 1 and lo = 5 give 4294967301. The cast to
        /// uint stops a negative lo from sign-extending over hi.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(41)]
        void PosnGet(ref int hi, ref int lo);
        
        /// <summary>
        /// TextData has the same argument shape as Phonemes, two ints then a BSTR, but returns
        /// nothing; at slot 29 it follows PosnGet.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(42)]
        void TextData(int characterset, int Flags, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text);
        
        /// <summary>
        /// deviceid crosses by value as a plain 32-bit int with no conversion.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(43)]
        void InitAudioDestMM(int deviceid);
        
        /// <summary>
        /// The window handle is passed as a 32-bit int, so it must be converted from an IntPtr
        /// before the call. The title string marshals as a BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(44)]
        void AboutDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// Takes the same handle and title as AboutDlg. A handle converted with IntPtr.ToInt32
        /// throws OverflowException before the call if its value does not fit in 32 bits.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(45)]
        void GeneralDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// title has no [In], but a string passed by value still travels only into the call, so
        /// nothing the engine does to it reaches the caller.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(46)]
        void LexiconDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// The four dialog methods share the signature (int, string), so their relative order at
        /// slots 31 to 34 is invisible to the compiler.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(47)]
        void TranslateDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// Every argument is positional and many share a type, so passing them in the wrong order
        /// still compiles. The engine would then silently read them as the wrong criteria. Each
        /// criterion is paired with the Rank argument of the same name further down, and both lists
        /// keep the same field order.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(48)]
        int FindEngine(
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string EngineID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string MfgName, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductName, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ModeID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ModeName, 
                    int LanguageID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Dialect, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Speaker, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Style, 
                    int Gender, 
                    int Age, 
                    int Features, 
                    int Interfaces, 
                    int EngineFeatures, 
                    int RankEngineID, 
                    int RankMfgName, 
                    int RankProductName, 
                    int RankModeID, 
                    int RankModeName, 
                    int RankLanguage, 
                    int RankDialect, 
                    int RankSpeaker, 
                    int RankStyle, 
                    int RankGender, 
                    int RankAge, 
                    int RankFeatures, 
                    int RankInterfaces, 
                    int RankEngineFeatures);
        
        /// <summary>
        /// Pronounce, PartOfSpeech and EngineInfo are passed in and read back. Any value the caller
        /// puts in them beforehand can be replaced by the engine.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(64)]
        void GetPronunciation(
                    int charset, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text, 
                    int Sense, 
                    [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Pronounce, 
                    ref int PartOfSpeech, 
                    [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] ref string EngineInfo);
        
        /// <summary>
        /// DispIds 49 to 63 are unused, so GetPronunciation takes 64 and this method 65, yet the
        /// vtable runs on without a gap: FindEngine 35, GetPronunciation 36, this method 37.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(65)]
        void InitAudioDestDirect(int direct);
        
        /// <summary>
        /// The identifier is escaped with @ because "object" is a C# keyword. On the native side
        /// the parameter is still a plain int.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(67)]
        void InitAudioDestObject(int @object);
        
        /// <summary>
        /// DispIds 68 to 70 are unused before Find, with no effect on its slot, 39; the int result
        /// comes back through the retval pointer.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(71)]
        int Find([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string RankList);
        
        /// <summary>
        /// The getter and the setter share DispId 77 as one indexed property. They must stay
        /// adjacent with the getter first, because that is the vtable order of the property's get
        /// and put slots.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(77)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string get_AttributeString(int Attrib);
        
        /// <summary>
        /// The value parameter pVal comes after the index Attrib, the order in which the put half
        /// of an indexed COM property takes its arguments.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(77)]
        void set_AttributeString(int Attrib, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string pVal);
        
        /// <summary>
        /// The getter and the setter share DispId 78 as one property. Size is passed by reference
        /// in both directions, so it must be initialised before the call.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(78)]
        int get_AttributeMemory(int Attrib, ref int size);
        
        /// <summary>
        /// pVal goes in by value; only size is written back, so after the call size can differ from
        /// what was passed.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(78)]
        void set_AttributeMemory(int Attrib, ref int size, [global::System.Runtime.InteropServices.InAttribute()] int pVal);
        
        /// <summary>
        /// These string parameters carry no MarshalAs attribute. On a COM interface, strings
        /// marshal as BSTR by default, so they travel the same way as the attributed strings
        /// elsewhere in this interface.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(79)]
        void LexAddTo(uint lex, int charset, string text, string Pronounce, int PartOfSpeech, int EngineInfo, int engineinfosize);
        
        /// <summary>
        /// Pronounce, PartOfSpeech, EngineInfo and sizeofengineinfo are all read back from the
        /// engine. Callers must pass initialised locals for each of them.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(80)]
        void LexGetFrom(int lex, int charset, string text, int Sense, ref string Pronounce, ref int PartOfSpeech, ref int EngineInfo, ref int sizeofengineinfo);
        
        /// <summary>
        /// lex is int here and in LexGetFrom but uint in LexAddTo; an unchecked cast between them
        /// keeps the 32 bits, so 4294967295 as uint becomes -1 as int.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(81)]
        void LexRemoveFrom(int lex, string text, int Sense);
        
        /// <summary>
        /// pdw is read back by reference, so the caller's variable holds the engine's value after
        /// the call; f goes in by value.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(82)]
        void QueryLexicons(int f, ref int pdw);
        
        /// <summary>
        /// stringa and stringb default to BSTR and go into the call only; swapping them compiles
        /// because they share a type.
        /// </summary>
        [global::System.Runtime.InteropServices.DispIdAttribute(83)]
        void ChangeSpelling(int lex, string stringa, string stringb);
    }
    
    /// <summary>
    /// This is the creatable coclass, as TypeLibType 2 (FCanCreate) shows. ClassInterface 0 (None)
    /// means no extra class interface is generated, so callers reach the object only through the
    /// interfaces it lists.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(((short)(0)))]
    [global::System.Runtime.InteropServices.ComSourceInterfacesAttribute("ACTIVEVOICEPROJECTLib._DirectSSEvents\0\0")]
    [global::System.Runtime.InteropServices.GuidAttribute("EEE78591-FE22-11D0-8BEF-0060081841DE")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    public partial class DirectSSClass : IDirectSS, DirectSS, _DirectSSEvents_Event {
        
        /// <summary>
        /// InternalCall with extern means there is no managed body. The runtime forwards each call
        /// to the wrapped COM object, and a failing HRESULT surfaces as a COMException.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(6)]
        public virtual extern void Speak([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text);
        
        /// <summary>
        /// Implements IDirectSS.Select implicitly; the name, the int parameter and the void return
        /// must all match, and DispId 16 repeats the interface's value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(16)]
        public virtual extern void Select(int index);
        
        /// <summary>
        /// The BStr return attribute is repeated from the interface, so a call through the class
        /// converts the result exactly as a call through IDirectSS does.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(17)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string EngineID(int index);
        
        /// <summary>
        /// DispId 19 must stay equal to IDirectSS.ModeName's, so the two declarations change
        /// together.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(19)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string ModeName(int index);
        
        /// <summary>
        /// Changing the return or the index type here would leave IDirectSS.MfgName unimplemented,
        /// and the class would no longer compile.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(20)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string MfgName(int index);
        
        /// <summary>
        /// A call through a DirectSSClass reference and one through an IDirectSS reference reach
        /// this same member.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(21)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string ProductName(int index);
        
        /// <summary>
        /// Each call returns a freshly converted string, so the results of two calls are separate
        /// objects.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string ModeID(int index);
        
        /// <summary>
        /// index passes by value, so the caller's variable is never changed by the call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(23)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string Speaker(int index);
        
        /// <summary>
        /// Matches IDirectSS.Style at DispId 24, down to the BStr return marshaling.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(24)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string Style(int index);
        
        /// <summary>
        /// A failing HRESULT throws instead of returning, so no special int marks an error; any
        /// value returned comes from the engine.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(25)]
        public virtual extern int Gender(int index);
        
        /// <summary>
        /// Returns a plain int with no marshaling attribute, since an int needs no conversion.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(26)]
        public virtual extern int Age(int index);
        
        /// <summary>
        /// DispId 27 pairs this with IDirectSS.Features; EngineFeatures is a different member at
        /// 29.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(27)]
        public virtual extern int Features(int index);
        
        /// <summary>
        /// Interfaces is a method returning an int for an index; it does not list the interfaces
        /// this class implements.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(28)]
        public virtual extern int Interfaces(int index);
        
        /// <summary>
        /// Both the DispId, 29, and the int(int) signature must match IDirectSS.EngineFeatures.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(29)]
        public virtual extern int EngineFeatures(int index);
        
        /// <summary>
        /// Unlike the string getters, nothing is allocated or freed for this result.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(30)]
        public virtual extern int LanguageID(int index);
        
        /// <summary>
        /// A null BSTR from the engine arrives here as null, so code reading Dialect must allow for
        /// it before using the string.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(31)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string Dialect(int index);
        
        /// <summary>
        /// Takes no arguments and returns nothing; success is simply the absence of an exception.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(35)]
        public virtual extern void AudioPause();
        
        /// <summary>
        /// Keeps DispId 36; its empty signature is shared with AudioPause and AudioResume.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(36)]
        public virtual extern void AudioReset();
        
        /// <summary>
        /// Keeps DispId 37; like AudioPause, it reports failure only by throwing.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(37)]
        public virtual extern void AudioResume();
        
        /// <summary>
        /// The managed string passed in cannot change; the engine only ever sees a temporary BSTR
        /// copy.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(38)]
        public virtual extern void Inject([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// input travels one way, charset and Flags by value, and the returned BSTR becomes a new
        /// string.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(40)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string Phonemes(int charset, int Flags, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string input);
        
        /// <summary>
        /// Called as PosnGet(ref hi, ref lo); the engine's values overwrite the caller's two
        /// variables.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(41)]
        public virtual extern void PosnGet(ref int hi, ref int lo);
        
        /// <summary>
        /// All three arguments are inputs and nothing is returned, so only an exception reports a
        /// failure.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(42)]
        public virtual extern void TextData(int characterset, int Flags, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text);
        
        /// <summary>
        /// deviceid crosses as a plain 32-bit int under DispId 43, matching the interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(43)]
        public virtual extern void InitAudioDestMM(int deviceid);
        
        /// <summary>
        /// Same int handle and BSTR title as IDirectSS.AboutDlg; the parameter types must stay
        /// identical for the implicit implementation.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(44)]
        public virtual extern void AboutDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// GeneralDlg keeps DispId 45 and the (int, string) shape of the other dialog methods.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(45)]
        public virtual extern void GeneralDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// LexiconDlg keeps DispId 46; title is passed by value, so the caller's string is
        /// untouched.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(46)]
        public virtual extern void LexiconDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// TranslateDlg keeps DispId 47, directly before FindEngine at 48.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(47)]
        public virtual extern void TranslateDlg(int hWnd, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string title);
        
        /// <summary>
        /// The argument order must stay identical to IDirectSS.FindEngine, because the class member
        /// implements that slot directly.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(48)]
        public virtual extern int FindEngine(
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string EngineID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string MfgName, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductName, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ModeID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ModeName, 
                    int LanguageID, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Dialect, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Speaker, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Style, 
                    int Gender, 
                    int Age, 
                    int Features, 
                    int Interfaces, 
                    int EngineFeatures, 
                    int RankEngineID, 
                    int RankMfgName, 
                    int RankProductName, 
                    int RankModeID, 
                    int RankModeName, 
                    int RankLanguage, 
                    int RankDialect, 
                    int RankSpeaker, 
                    int RankStyle, 
                    int RankGender, 
                    int RankAge, 
                    int RankFeatures, 
                    int RankInterfaces, 
                    int RankEngineFeatures);
        
        /// <summary>
        /// For each ref BStr string the runtime passes the address of a BSTR made from the caller's
        /// string, lets the engine replace it, then converts the result back into the caller's
        /// variable; a null string goes in as a null BSTR.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(64)]
        public virtual extern void GetPronunciation(
                    int charset, 
                    [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string text, 
                    int Sense, 
                    [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Pronounce, 
                    ref int PartOfSpeech, 
                    [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] ref string EngineInfo);
        
        /// <summary>
        /// direct crosses by value as a 32-bit int under DispId 65, matching the interface.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(65)]
        public virtual extern void InitAudioDestDirect(int direct);
        
        /// <summary>
        /// DispId 67 must match the interface; 66 is unused between this and InitAudioDestDirect.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(67)]
        public virtual extern void InitAudioDestObject(int @object);
        
        /// <summary>
        /// RankList is the only input; the int result comes from the retval pointer, and a failure
        /// throws instead.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(71)]
        public virtual extern int Find([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string RankList);
        
        /// <summary>
        /// A plain method, not a C# property, so callers write get_AttributeString(attrib) rather
        /// than property syntax.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(77)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string get_AttributeString(int Attrib);
        
        /// <summary>
        /// This setter must keep DispId 77, the same as get_AttributeString, so late-bound callers
        /// see a single property.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(77)]
        public virtual extern void set_AttributeString(int Attrib, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string pVal);
        
        /// <summary>
        /// Returns an int and also writes size back, so it is called as get_AttributeMemory(attrib,
        /// ref size).
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(78)]
        public virtual extern int get_AttributeMemory(int Attrib, ref int size);
        
        /// <summary>
        /// This setter must keep DispId 78, the same as get_AttributeMemory. Size is again passed
        /// by reference.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(78)]
        public virtual extern void set_AttributeMemory(int Attrib, ref int size, [global::System.Runtime.InteropServices.InAttribute()] int pVal);
        
        /// <summary>
        /// Lex is a uint here, as in IDirectSS. The parameter types must match the interface
        /// exactly, or this method no longer implements that interface member.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(79)]
        public virtual extern void LexAddTo(uint lex, int charset, string text, string Pronounce, int PartOfSpeech, int EngineInfo, int engineinfosize);
        
        /// <summary>
        /// Four arguments are written back, Pronounce, PartOfSpeech, EngineInfo and
        /// sizeofengineinfo, while the first four are inputs only.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(80)]
        public virtual extern void LexGetFrom(int lex, int charset, string text, int Sense, ref string Pronounce, ref int PartOfSpeech, ref int EngineInfo, ref int sizeofengineinfo);
        
        /// <summary>
        /// lex is int here, as in IDirectSS.LexRemoveFrom; it must stay int to implement that
        /// member, although LexAddTo takes uint.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(81)]
        public virtual extern void LexRemoveFrom(int lex, string text, int Sense);
        
        /// <summary>
        /// pdw is written back into the caller's variable; f goes in by value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(82)]
        public virtual extern void QueryLexicons(int f, ref int pdw);
        
        /// <summary>
        /// stringa and stringb keep their order from the interface; both go in as BSTRs and nothing
        /// comes back.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(83)]
        public virtual extern void ChangeSpelling(int lex, string stringa, string stringb);
    }
}
