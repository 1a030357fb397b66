namespace BrariVia {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Coclass interface: the main interface IUCBioBSP together with the component's events, under
    /// the main interface's GUID; "new TorsaVoBSP()" creates a TorsaVoBSPClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C9CC81F8-5771-4B78-8BDD-7F314E6696B1")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(TorsaVoBSPClass))]
    public interface TorsaVoBSP : IUCBioBSP, _IUCBioBSPEvents_Event {
    }
}
