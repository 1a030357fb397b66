namespace ACTIVEVOICEPROJECTLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Coclass interface: the main interface IDirectSS together with the control's events, under
    /// the main interface's GUID; "new DirectSS()" creates a DirectSSClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("EEE78590-FE22-11D0-8BEF-0060081841DE")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(DirectSSClass))]
    public interface DirectSS : IDirectSS, _DirectSSEvents_Event {
    }
}
