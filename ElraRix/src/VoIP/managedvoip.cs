using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElraRix.WFSIP;

namespace VoIP
{
    public unsafe class Proxy
    {
        internal static VoIP.ISustituirExtension Sustitucion=null;
        public Proxy() { }
        [return: MarshalAs(UnmanagedType.U1)]
		public static bool InitProxy()
		{
            // The substitution hook is cleared on every call, even when the engine is already
            // running.
            Sustitucion = null;
            // InitSIP runs only when the engine is not yet initialised. Otherwise the call reports
            // success.
            return Module1.IsInited() ? true : Module1.InitSIP();
        }
		public static void StopProxy() { Module1.StopSIP(); }
        [return: MarshalAs(UnmanagedType.U1)]
		public static bool IsInited() { return Module1.IsInited(); }
		public static List<string> ListaRegistros()
		{
			List<String> l = null;
			int n, q = Module1.CuentaRegistros();
			l = new List<string>();
			for (n = 0; n < q; n++)
				l.Add(new String(Module1.Registro(n)));
			return l;
		}
		public static int GetInitError() { return Module1.GetInitError(); }
        public	static void SetInterface(string ip)
		{
			sbyte* p;
            // The ANSI copy is freed as soon as SetInterface returns, so p is valid only during
            // that call.
            IntPtr ptr = Marshal.StringToHGlobalAnsi(ip);
            p = (sbyte*)ptr.ToPointer();
            Module1.SetInterface(p);
            Marshal.FreeHGlobal(ptr);
		}
		public static void SetSustituirExtension(ISustituirExtension sustitucion) { Sustitucion = sustitucion; }

    }
    public class VoIPException : Exception
    {
        public VoIPException(String Texto) : base(Texto) {}
    }

	public abstract class LineaVoIP
	{
		public enum CallEndReason : int {
			CallInProgress			= 26,
			EndedByInvalidConferenceID	=	25,
			EndedByDurationLimit		=	24,
			EndedByQ931Cause			=	23,
			EndedByTemporaryFailure	=	22,
			EndedByHostOffline		=	21,
			EndedByNoEndPoint			=	20,
			EndedByUnreachable		=	19,
			EndedByRemoteCongestion	=	18,
			EndedByRemoteBusy		=	17,
			EndedByLocalCongestion	=	16,
			EndedByLocalBusy			=	15,
			EndedBySecurityDenial	=	14,
			EndedByCallForwarded		=	13,
			EndedByCapabilityExchange	=	12,
			EndedByNoBandwidth		=	11,
			EndedByNoUser			=	10,
			EndedByGatekeeper		=	9,
			EndedByConnectFail		=	8,
			EndedByTransportFail		=	7,
			EndedByCallerAbort		=	6,
			EndedByNoAnswer			=	5,
			EndedByRefusal			=	4,
			EndedByRemoteUser		=	3,
			EndedByAnswerDenied		=	2,
			EndedByNoAccept			=	1,
			EndedByLocalUser			=	0
		};
		public enum EstadoLinea : int { SIP_ACTIVA = 2, SIP_RINGING=1, SIP_REPOSO=0 };
		public enum RespuestaEntrante : int {ACEPTAR=0, RECHAZAR=1, POSPONER=2, OCUPADO=3};
		public enum DatoFSK: int { FSK_SYNC=0, FSK_START=1, FSK_DATO=2, FSK_MALDATO=3, FSK_DESYNC=4 };
		private UInt32 IDLinea;
		private string NombreLinea;
		private String IPBind;
		internal Object Lock;
		static ArrayList ListaLineas=null;

		public LineaVoIP() {IPBind="*";}
		public void SetIPBind(string ipbind) {IPBind=ipbind;}

		/// <summary>
		/// Creates the line in the engine on the given port. The first line also starts the engine
		/// and hands it the callbacks.
		/// </summary>
		public unsafe void Iniciar(int puerto)
		{
			lock (typeof(LineaVoIP)) {
				if (ListaLineas == null) {
					ListaLineas = new ArrayList();
					Module1.Inicializar();
					_Notificacion n = _Notificacion.Crear();
					Module1.SetNotificacion(&n);
					// Under Mono the engine's own thread would keep the process (or the AppDomain)
					// from ending, so the lines end with it.
					EventHandler fin = (s, e) => { lock (typeof(LineaVoIP)) foreach (LineaVoIP l in ListaLineas) l.Finalizar(); };
					AppDomain.CurrentDomain.ProcessExit += fin;
					AppDomain.CurrentDomain.DomainUnload += fin;
				}
				IntPtr ptr = Marshal.StringToHGlobalAnsi(IPBind);
				IDLinea = Module1.CrearLinea(puerto, (sbyte*)ptr.ToPointer());
				Marshal.FreeHGlobal(ptr);
				ListaLineas.Add(this);
			}
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Registrar(string ip, string user, string auth, string pwd)
		{
			IntPtr pip = Marshal.StringToHGlobalAnsi(ip), puser = Marshal.StringToHGlobalAnsi(user);
			IntPtr pauth = Marshal.StringToHGlobalAnsi(auth), ppwd = Marshal.StringToHGlobalAnsi(pwd);
			bool r = Module1.Registrar(IDLinea, (sbyte*)pip, (sbyte*)puser, (sbyte*)pauth, (sbyte*)ppwd);
			Marshal.FreeHGlobal(pip); Marshal.FreeHGlobal(puser); Marshal.FreeHGlobal(pauth); Marshal.FreeHGlobal(ppwd);
			return r;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public bool EstaRegistrada() { return Module1.EstaRegistrada(IDLinea); }
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Llamar(string URI, string Texto)
		{
			IntPtr puri = Marshal.StringToHGlobalAnsi(URI), ptexto = Marshal.StringToHGlobalAnsi(Texto);
			bool r = Module1.Llamar(IDLinea, (sbyte*)puri, (sbyte*)ptexto);
			Marshal.FreeHGlobal(puri); Marshal.FreeHGlobal(ptexto);
			return r;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SuplantarExtension(string Extension)
		{
			IntPtr p = Marshal.StringToHGlobalAnsi(Extension);
			bool r = Module1.SuplantarExtension(IDLinea, (sbyte*)p);
			Marshal.FreeHGlobal(p);
			return r;
		}
		public void Colgar() { Module1.Colgar(IDLinea); }
		public EstadoLinea Estado { get { return (EstadoLinea)Module1.Estado(IDLinea); } }
		public void GeneraDTMF([MarshalAs(UnmanagedType.U2)]char tono, int duracion = 100) { Module1.DtmfPut(IDLinea, (sbyte)tono, duracion); }
		public unsafe void EmiteFSK(byte[] datos, [MarshalAs(UnmanagedType.U1)]Boolean marca) { fixed (byte* p = datos) Module1.GeneraFSK(IDLinea, p, (uint)datos.Length, marca); }
		public void GeneraSilencio(int duracion) { Module1.GeneraSilencio(IDLinea, duracion); }
		public unsafe void ReproducirBuffer(byte[] buffer, [MarshalAs(UnmanagedType.U1)]Boolean repetir) { fixed (byte* p = buffer) Module1.ReproducirBuffer(IDLinea, p, buffer.Length, repetir); }
		public unsafe void AnadirBloqueBuffer(byte[] buffer) { fixed (byte* p = buffer) Module1.AnadirBloqueBuffer(IDLinea, p, buffer.Length); }
		public void StopBuffer() { Module1.StopBuffer(IDLinea); }
		[return: MarshalAs(UnmanagedType.U1)]
		public bool BufferTerminado() { return Module1.BufferTerminado(IDLinea); }
		public void ConectarLineaPuente(LineaVoIP otra) { Module1.ConectarLineaPuente(IDLinea, otra.IDLinea); }
		public void DesconectarLineaPuente() { Module1.DesconectarLineaPuente(IDLinea); }
		public void Finalizar() {Module1.Finalizar (IDLinea);}
		public abstract void OnDTMF ([MarshalAs(UnmanagedType.U2)]char tono, int duracion);
		public abstract void OnDescolgar (string CallID);
		public abstract void OnColgar (string CallID, CallEndReason Razon, [MarshalAs(UnmanagedType.U1)]bool Pendiente, uint q931);
		public abstract RespuestaEntrante OnLlamando (String CallID, String Numero, String URI);
		[return:MarshalAs(UnmanagedType.U1)]
		public abstract bool OnSiguienteLinea (out String Destino);
		public abstract void Worker();
		public abstract void OnRegistro ([MarshalAs(UnmanagedType.U1)]bool Correcto);
		public abstract void OnFSK (DatoFSK TipoDato, byte valor);
		public abstract void OnCambioEstado();
		public virtual void OnFinBuffer() {}
		public virtual void OnExcepcion (Exception ex) {}

		/// <summary>
		/// This searches the registered lines in order. An unknown ID throws VoIPException instead
		/// of returning null.
		/// </summary>
		static internal LineaVoIP DaLineaPorID (uint ID)
		{
			int n;
			LineaVoIP l = null;
			for (n = 0; n < ListaLineas.Count; n++) {
				l = ListaLineas[n] as LineaVoIP;
				if (l.IDLinea == ID)
					return l;
			}
			throw new VoIPException ("ID de línea no encontrado");
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Transfer (string Numero) { throw new VoIPException ("No Implementado"); }
		/// <summary>
		/// Resamples to 8000 Hz by keeping the nearest earlier sample, with no filtering. Stereo
		/// input is not handled: it returns false and Destino is null. For 8000 Hz 16-bit mono,
		/// Destino is the same array as Origen, not a copy. Frecuencia must not be zero, because q
		/// divides by it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Resample (byte[] Origen, int Frecuencia, [MarshalAs(UnmanagedType.U1)]Boolean Stereo, [MarshalAs(UnmanagedType.U1)]Boolean _16bits, out byte[] Destino)
		{
			double pos=0.0;
			int q,n;
			double factor = Frecuencia/8000.0;
			pos=0.0;
			// Example: 16000 Hz 16-bit mono with 320 bytes gives q = 160 and factor = 2.0, so
			// samples 0, 2, 4 and so on are kept.
			q = (int)((long)Origen.Length*8000/Frecuencia);
			if (Frecuencia==8000 && _16bits && (!Stereo)) {
				Destino = Origen;
				return true;
			}
			if (Stereo) {
				Destino = null;
				return false;
			}
			Destino = new byte[q];
			// 16-bit samples are copied as byte pairs so the two bytes of a sample stay together.
			// q/2 samples fill the q bytes. If q is odd, the last byte is left zero.
			if (_16bits)
				for (n=0; n<q/2; n++) {
					int k=(int)pos;
					Destino[n*2] = Origen[k*2];
					Destino[n*2+1] = Origen[k*2+1];
					pos+=factor;
				}
			else
				for (n=0; n<q; n++) {
					int k = (int)pos;
					Destino[n] = Origen[k];
					pos+=factor;
				}
			return true;
		}
		public virtual unsafe void OnBufferAudio (int direccion, byte *buffer, int tamano, String formato) {}
		public void DetectarFSK([MarshalAs(UnmanagedType.U1)]Boolean Activar) { Module1.DetectarFSK(IDLinea, Activar); }
		public void SetTXAudio([MarshalAs(UnmanagedType.U1)]Boolean txAudio) { Module1.SetTXAudio(IDLinea, txAudio); }
        public void SetVolumen(float vol) { Module1.SetVol(IDLinea, vol); }
        public void SetVolumenFSK(float vol) { Module1.SetVolFSK(IDLinea, vol); }
        public void EnviarDTMFOutOfBand([MarshalAs(UnmanagedType.U1)]Boolean outofband) { Module1.EnviarDTMFOutOfBand(IDLinea, outofband); }
        public void DesRegistrar() { Module1.DesRegistrar(IDLinea); }
        public void SetCapturarAudio([MarshalAs(UnmanagedType.U1)]Boolean capturar) { Module1.SetCapturarAudio(IDLinea, capturar); }
    }
    public interface ISustituirExtension
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool SustituirExtension(String user, String ip, ref String nueva);

	}
}
