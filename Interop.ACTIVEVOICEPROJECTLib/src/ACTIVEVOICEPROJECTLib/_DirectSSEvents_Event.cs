/*
 * Declares the managed events that stand for the COM outgoing interface _DirectSSEvents, one event
 * per source method. Because ComEventInterface names _DirectSSEvents_EventProvider, adding or
 * removing a handler on any of these events runs that provider's code, not code in this interface.
 */
namespace ACTIVEVOICEPROJECTLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Managed events of the outgoing interface _DirectSSEvents; subscribing goes through
    /// _DirectSSEvents_EventProvider, which advises one sink helper per handler.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(_DirectSSEvents), typeof(_DirectSSEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(16)))]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _DirectSSEvents_Event {
        /// <summary>
        /// Each event has its own delegate type named after its source method, so the handler
        /// signature comes from that delegate.
        /// </summary>
        event _DirectSSEvents_ClickInEventHandler ClickIn;
        
        event _DirectSSEvents_ClickOutEventHandler ClickOut;
        
        event _DirectSSEvents_AudioStartEventHandler AudioStart;
        
        event _DirectSSEvents_AudioStopEventHandler AudioStop;
        
        event _DirectSSEvents_AttribChangedEventHandler AttribChanged;
        
        event _DirectSSEvents_VisualEventHandler Visual;
        
        event _DirectSSEvents_WordPositionEventHandler WordPosition;
        
        event _DirectSSEvents_BookMarkEventHandler BookMark;
        
        event _DirectSSEvents_TextDataStartedEventHandler TextDataStarted;
        
        event _DirectSSEvents_TextDataDoneEventHandler TextDataDone;
        
        event _DirectSSEvents_ActiveVoiceStartupEventHandler ActiveVoiceStartup;
        
        event _DirectSSEvents_DebuggingEventHandler Debugging;
        
        event _DirectSSEvents_ErrorEventHandler Error;
        
        /// <summary>
        /// The event name is lowercase as it stands, and subscribers must use that exact spelling.
        /// </summary>
        event _DirectSSEvents_warningEventHandler warning;
        
        event _DirectSSEvents_VisualFutureEventHandler VisualFuture;
    }
}
