/*
 * Declares the managed view of a COM event interface and one delegate per event, so .NET code can
 * receive the fifteen callbacks the COM object raises. The interface is dispatch-only: the COM
 * side calls IDispatch::Invoke with a DispId, and the runtime routes that id to the method
 * carrying the same DispId attribute. Each delegate repeats one method's parameter list, so a
 * handler can be written for a single event and take its arguments unchanged.
 */
namespace ACTIVEVOICEPROJECTLib
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// ComImport marks the type as defined in COM rather than in .NET, and the Guid is its interface
  /// identity; a sink declared under any other Guid would not match the source interface the COM
  /// object fires on.
  /// </summary>
  [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
  [System.Runtime.InteropServices.Guid("EEE78597-FE22-11D0-8BEF-0060081841DE")]
  [System.Runtime.InteropServices.ComImport()]
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface _DirectSSEvents
  {
    
    /// <summary>
    /// DispIds 1 to 15 are what the COM caller names in Invoke, so method order and declaration
    /// position do not affect dispatch, but each id must stay tied to the same parameter list.
    /// PreserveSig keeps the void signature as declared instead of turning a returned HRESULT into
    /// an exception; only DispIds 1 to 4 carry it.
    /// </summary>
    [System.Runtime.InteropServices.DispId(1)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ClickIn([System.Runtime.InteropServices.In()] int x, [System.Runtime.InteropServices.In()] int y);
    
    [System.Runtime.InteropServices.DispId(2)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ClickOut([System.Runtime.InteropServices.In()] int x, [System.Runtime.InteropServices.In()] int y);
    
    /// <summary>
    /// The hi and lo pair arrives as two signed 32-bit ints. Code that joins them into one 64-bit
    /// value must widen lo as unsigned: hi = 1 and lo = -1 then give 0x1FFFFFFFF, whereas a signed
    /// widening of lo yields 0xFFFFFFFFFFFFFFFF.
    /// </summary>
    [System.Runtime.InteropServices.DispId(3)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void AudioStart([System.Runtime.InteropServices.In()] int hi, [System.Runtime.InteropServices.In()] int lo);
    
    [System.Runtime.InteropServices.DispId(4)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void AudioStop([System.Runtime.InteropServices.In()] int hi, [System.Runtime.InteropServices.In()] int lo);
    
    /// <summary>
    /// From here on the int parameters carry no In attribute; for value types passed by value the
    /// marshaling is the same either way.
    /// </summary>
    [System.Runtime.InteropServices.DispId(5)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void AttribChanged(int which_attribute);
    
    /// <summary>
    /// Invoke passes arguments by position, so reordering parameters of the same type, such as the
    /// ten shorts, would shift values into the wrong names without any marshaling error. The three
    /// ints are the time pair and hints.
    /// </summary>
    [System.Runtime.InteropServices.DispId(6)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Visual(int timehi, int timelo, short Phoneme, short EnginePhoneme, int hints, 
                short MouthHeight, short bMouthWidth, short bMouthUpturn, short bJawOpen, 
                short TeethUpperVisible, short TeethLowerVisible, short TonguePosn, short LipTension);
    
    /// <summary>
    /// byteoffset is a third int beside the hi/lo pair; the same unsigned handling of lo applies
    /// here and in BookMark, TextDataStarted and TextDataDone.
    /// </summary>
    [System.Runtime.InteropServices.DispId(7)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void WordPosition(int hi, int lo, int byteoffset);
    
    [System.Runtime.InteropServices.DispId(8)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void BookMark(int hi, int lo, int MarkNum);
    
    [System.Runtime.InteropServices.DispId(9)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void TextDataStarted(int hi, int lo);
    
    [System.Runtime.InteropServices.DispId(10)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void TextDataDone(int hi, int lo, int Flags);
    
    [System.Runtime.InteropServices.DispId(11)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ActiveVoiceStartup(int init, int init2);
    
    [System.Runtime.InteropServices.DispId(12)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Debugging();
    
    /// <summary>
    /// Details and Message are marshaled from BSTRs to managed strings, and a null BSTR arrives as
    /// null rather than as an empty string. warning is an unsigned 32-bit code, so a value with the
    /// top bit set stays positive: 0x80000000 reads as 2147483648, not as a negative number.
    /// </summary>
    [System.Runtime.InteropServices.DispId(13)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Error(uint warning, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Details, 
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message);
    
    /// <summary>
    /// Shares Error's parameter list exactly; the two events are told apart only by DispId, 13
    /// versus 14.
    /// </summary>
    [System.Runtime.InteropServices.DispId(14)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void warning(uint warning, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Details, 
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message);
    
    /// <summary>
    /// Same parameters as Visual with an extra leading int, so every shared value sits one position
    /// later; a handler written for Visual cannot be bound to this event's delegate type.
    /// </summary>
    [System.Runtime.InteropServices.DispId(15)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void VisualFuture(int milliseconds, int timehi, int timelo, short Phoneme, short EnginePhoneme, int hints, short MouthHeight, short bMouthWidth, 
                    short bMouthUpturn, short bJawOpen, short TeethUpperVisible, short TeethLowerVisible, short TonguePosn, short LipTension);
  }
  
  /// <summary>
  /// ComVisible(false) keeps these delegates out of any type library exported from this assembly.
  /// Each delegate matches the interface method named by its suffix, with the same In and BStr
  /// attributes.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_ClickInEventHandler([System.Runtime.InteropServices.In()] int x, [System.Runtime.InteropServices.In()] int y);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_ClickOutEventHandler([System.Runtime.InteropServices.In()] int x, [System.Runtime.InteropServices.In()] int y);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_AudioStartEventHandler([System.Runtime.InteropServices.In()] int hi, [System.Runtime.InteropServices.In()] int lo);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_AudioStopEventHandler([System.Runtime.InteropServices.In()] int hi, [System.Runtime.InteropServices.In()] int lo);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_AttribChangedEventHandler(int which_attribute);
  
  /// <summary>
  /// Must stay in step with Visual above: adding or reordering a parameter in one without the other
  /// breaks the one-to-one match.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_VisualEventHandler(int timehi, int timelo, short Phoneme, short EnginePhoneme, int hints, short MouthHeight, 
                    short bMouthWidth, short bMouthUpturn, short bJawOpen, short TeethUpperVisible, 
                    short TeethLowerVisible, short TonguePosn, short LipTension);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_WordPositionEventHandler(int hi, int lo, int byteoffset);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_BookMarkEventHandler(int hi, int lo, int MarkNum);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_TextDataStartedEventHandler(int hi, int lo);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_TextDataDoneEventHandler(int hi, int lo, int Flags);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_ActiveVoiceStartupEventHandler(int init, int init2);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_DebuggingEventHandler();
  
  /// <summary>
  /// Error and warning have identical delegate signatures yet remain distinct types, so a handler
  /// can be wrapped in both types but a delegate of one type cannot be assigned to the other.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_ErrorEventHandler(uint warning, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Details, 
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message);
  
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_warningEventHandler(uint warning, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Details, 
                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message);
  
  /// <summary>
  /// Mirrors VisualFuture, including its leading milliseconds argument, and must change with it in
  /// the same way.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public delegate void _DirectSSEvents_VisualFutureEventHandler(int milliseconds, int timehi, int timelo, short Phoneme, short EnginePhoneme, int hints, short MouthHeight, 
                    short bMouthWidth, short bMouthUpturn, short bJawOpen, short TeethUpperVisible, 
                    short TeethLowerVisible, short TonguePosn, short LipTension);
}
