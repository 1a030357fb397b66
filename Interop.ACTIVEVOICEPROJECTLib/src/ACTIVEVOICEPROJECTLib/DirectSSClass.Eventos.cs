/*
 * Declares the fifteen events that DirectSSClass raises from the native engine. Each is an extern
 * event with no managed add or remove body, so attaching or detaching a handler is carried out by
 * the runtime's COM event support instead of by code here.
 */
namespace ACTIVEVOICEPROJECTLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The coclass's events; the runtime reaches them through the provider named by
    /// _DirectSSEvents_Event.
    /// </summary>
    public partial class DirectSSClass {
        
        /// <summary>
        /// Subscribers bind to each event by its name and handler type, so renaming one, including
        /// the lower-case warning, breaks every handler attached to it.
        /// </summary>
        public virtual extern event _DirectSSEvents_ClickInEventHandler ClickIn;
        
        public virtual extern event _DirectSSEvents_ClickOutEventHandler ClickOut;
        
        public virtual extern event _DirectSSEvents_AudioStartEventHandler AudioStart;
        
        public virtual extern event _DirectSSEvents_AudioStopEventHandler AudioStop;
        
        public virtual extern event _DirectSSEvents_AttribChangedEventHandler AttribChanged;
        
        public virtual extern event _DirectSSEvents_VisualEventHandler Visual;
        
        public virtual extern event _DirectSSEvents_WordPositionEventHandler WordPosition;
        
        public virtual extern event _DirectSSEvents_BookMarkEventHandler BookMark;
        
        public virtual extern event _DirectSSEvents_TextDataStartedEventHandler TextDataStarted;
        
        public virtual extern event _DirectSSEvents_TextDataDoneEventHandler TextDataDone;
        
        public virtual extern event _DirectSSEvents_ActiveVoiceStartupEventHandler ActiveVoiceStartup;
        
        public virtual extern event _DirectSSEvents_DebuggingEventHandler Debugging;
        
        /// <summary>
        /// Error and warning are separate events; a handler attached to one receives nothing raised
        /// on the other.
        /// </summary>
        public virtual extern event _DirectSSEvents_ErrorEventHandler Error;
        
        public virtual extern event _DirectSSEvents_warningEventHandler warning;
        
        public virtual extern event _DirectSSEvents_VisualFutureEventHandler VisualFuture;
    }
}
