namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Managed events of the outgoing interface _IUCBioBSPEvents; subscribing goes through
    /// _IUCBioBSPEvents_EventProvider, which advises one sink helper per handler.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(_IUCBioBSPEvents), typeof(_IUCBioBSPEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(16)))]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _IUCBioBSPEvents_Event {
        event _IUCBioBSPEvents_OnEnrollEventEventHandler OnEnrollEvent;
        
        event _IUCBioBSPEvents_OnCaptureEventEventHandler OnCaptureEvent;
    }
}
