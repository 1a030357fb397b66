// Stand-in for the UCBioBSP fingerprint SDK's COM server (coclass BrariVia.TorsaVoBSPClass), which
// only the vendor's Windows installation registers: under Mono "new TorsaVoBSPClass()" looks for
// ole32.dll. It keeps the settings it is given, is the connection point container on which
// BrariVia._IUCBioBSPEvents_EventProvider advises its sink helpers, and raises OnEnrollEvent and
// OnCaptureEvent to them. No scanner is attached: a capture or enrol step is reported by calling
// NotificarCaptura or NotificarAlta.
namespace UCBioBSP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using BrariVia;

    public class TorsaVoBSPSimulado : TorsaVoBSP, IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<int, int> dedosDeshabilitados = new Dictionary<int, int>();
        private readonly Dictionary<int, int> opcionesVentana = new Dictionary<int, int>();
        private readonly Dictionary<int, _IUCBioBSPEvents> sumideros = new Dictionary<int, _IUCBioBSPEvents>();
        private int ultimaCookie;
        private readonly _IUCBioBSPEvents_Event eventos;

        public string RutaSkin { get; private set; }
        public int FormatoPlantilla { get; private set; }
        public int CalidadEscaneo { get; private set; }
        public int CalidadAlta { get; private set; }
        public int CalidadVerificacion { get; private set; }
        public int CalidadIdentificacion { get; private set; }

        public TorsaVoBSPSimulado()
        {
            // As the runtime does for the COM object: the provider that the events interface names,
            // with this object as its connection point container.
            ComEventInterfaceAttribute atributo = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IUCBioBSPEvents_Event), typeof(ComEventInterfaceAttribute));
            eventos = (_IUCBioBSPEvents_Event)Activator.CreateInstance(atributo.EventProvider, this);
        }

        public event _IUCBioBSPEvents_OnEnrollEventEventHandler OnEnrollEvent
        {
            add { eventos.OnEnrollEvent += value; }
            remove { eventos.OnEnrollEvent -= value; }
        }

        public event _IUCBioBSPEvents_OnCaptureEventEventHandler OnCaptureEvent
        {
            add { eventos.OnCaptureEvent += value; }
            remove { eventos.OnCaptureEvent -= value; }
        }

        public void NotificarAlta(int idEvento)
        {
            foreach (_IUCBioBSPEvents s in Sumideros()) s.OnEnrollEvent(idEvento);
        }

        public void NotificarCaptura(int calidad)
        {
            foreach (_IUCBioBSPEvents s in Sumideros()) s.OnCaptureEvent(calidad);
        }

        private List<_IUCBioBSPEvents> Sumideros()
        {
            lock (sumideros) return sumideros.OrderBy(p => p.Key).Select(p => p.Value).ToList();
        }

        /// <summary>
        /// The path is only stored; no skin resource is loaded.
        /// </summary>
        public void SetSkinResource(string bszSkinPath) { RutaSkin = bszSkinPath; }

        public int get_DisableFingerForEnroll(int nFingerID) { return GetProperty_DisableFingerForEnroll(nFingerID); }

        public void set_DisableFingerForEnroll(int nFingerID, int pVal) { SetProperty_DisableFingerForEnroll(nFingerID, pVal); }

        public void SetProperty_WindowOption(int nOption, int newVal) { opcionesVentana[nOption] = newVal; }

        public int GetProperty_WindowOption(int nOption)
        {
            int valor;
            return opcionesVentana.TryGetValue(nOption, out valor) ? valor : 0;
        }

        public void SetProperty_DisableFingerForEnroll(int nFingerID, int newVal) { dedosDeshabilitados[nFingerID] = newVal; }

        public int GetProperty_DisableFingerForEnroll(int nFingerID)
        {
            int valor;
            return dedosDeshabilitados.TryGetValue(nFingerID, out valor) ? valor : 0;
        }

        public void SetTemplateFormat(int TemplateFormat) { FormatoPlantilla = TemplateFormat; }

        public void SetCaptureQuality(int nScanQuality, int nEnrollQuality, int nVerifyQuality, int nIdentifyQuality)
        {
            CalidadEscaneo = nScanQuality;
            CalidadAlta = nEnrollQuality;
            CalidadVerificacion = nVerifyQuality;
            CalidadIdentificacion = nIdentifyQuality;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_IUCBioBSPEvents).GUID) throw new COMException("CONNECT_E_NOCONNECTION", unchecked((int)0x80040200));
            ppCP = this;
        }

        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_IUCBioBSPEvents).GUID; }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (sumideros)
            {
                pdwCookie = ++ultimaCookie;
                // A sink that lacks _IUCBioBSPEvents makes this cast throw InvalidCastException,
                // where a COM connection point answers CONNECT_E_CANNOTCONNECT.
                sumideros.Add(pdwCookie, (_IUCBioBSPEvents)pUnkSink);
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (sumideros) sumideros.Remove(dwCookie);
        }

        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
    }
}
