namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The coclass's events; the runtime reaches them through the provider named by
    /// _IUCBioBSPEvents_Event.
    /// </summary>
    public partial class TorsaVoBSPClass {
        
        public virtual extern event _IUCBioBSPEvents_OnEnrollEventEventHandler OnEnrollEvent;
        
        public virtual extern event _IUCBioBSPEvents_OnCaptureEventEventHandler OnCaptureEvent;
    }
}
