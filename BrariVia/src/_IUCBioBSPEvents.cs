/*
 * Declares the outgoing COM event interface that the native object calls back on, with one
 * callback per event. It also declares delegate types that match each callback's signature for
 * managed handlers.
 */
namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface is dispatch-only, so the native object raises events through
    /// IDispatch::Invoke with the IDs below, and a sink must answer IDs 1 and 2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("56A919DC-E000-4776-A500-4A5B039D1D83")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4096)))]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface _IUCBioBSPEvents {
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnEnrollEvent([System.Runtime.InteropServices.InAttribute()] int EventID);
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnCaptureEvent([System.Runtime.InteropServices.InAttribute()] int Quality);
    }
    
    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM exposure. Each parameter list copies its
    /// event method, so a handler receives the same int the event passes, EventID here and Quality
    /// below.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IUCBioBSPEvents_OnEnrollEventEventHandler([System.Runtime.InteropServices.InAttribute()] int EventID);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IUCBioBSPEvents_OnCaptureEventEventHandler([System.Runtime.InteropServices.InAttribute()] int Quality);
}
