/*
 * Lets code holding the provider as an _IUCBioBSPEvents_Event subscribe and unsubscribe by event
 * syntax; because these events are implemented explicitly, they can be reached only through that
 * interface type.
 */
namespace BrariVia
{
    
    
    /// <summary>
    /// The events of _IUCBioBSPEvents_Event, forwarded to the provider's add_/remove_ methods.
    /// </summary>
    internal sealed partial class _IUCBioBSPEvents_EventProvider
    {
        event _IUCBioBSPEvents_OnEnrollEventEventHandler _IUCBioBSPEvents_Event.OnEnrollEvent
        {
            add { add_OnEnrollEvent(value); }
            remove { remove_OnEnrollEvent(value); }
        }
        
        event _IUCBioBSPEvents_OnCaptureEventEventHandler _IUCBioBSPEvents_Event.OnCaptureEvent
        {
            add { add_OnCaptureEvent(value); }
            remove { remove_OnCaptureEvent(value); }
        }
    }
}
