/*
 * Resolves a telephone extension to the database records behind it: the terminal resource, its
 * room zone and zone ID, the resources in that room, and the wired or wireless device that raised
 * an input, along with a display name for that device. DarTerminal is the root lookup that the
 * zone, ID and room-resource lookups build on, and the device lookups scan either its room set or
 * a configuration-filtered set. When a terminal, zone or wired device cannot be found, the code
 * writes an incident through its own data context, submits it and throws, while the wireless
 * lookups return null instead. The instance fields hold the line's session state, and
 * Teleprogramando reads _EstadoDescarga from it.
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using Protocolo;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;
namespace Servicio_Telefonia.Drivers_Lineas
{
	internal partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
	{
		private Protocolo.ProtocoloTerminal _CommTerminal;

		/// <summary>
		/// Current phase of the line's transfer session. It starts at NINGUNO, and Teleprogramando
		/// counts the line as programming only while it holds one of the phases listed there.
		/// </summary>
		private LineaFenbenia.EstadoDescarga _EstadoDescarga = LineaFenbenia.EstadoDescarga.NINGUNO;

		private LineaFenbenia.EstadoDescarga _EstadoTimeout = LineaFenbenia.EstadoDescarga.NINGUNO;

		private LineaFenbenia.EstadoDescarga _EstadoTOutVuelta = LineaFenbenia.EstadoDescarga.NINGUNO;

		private LineaFenbenia.EstadoDescarga? _EstadoACambiar;

		private int _TimeoutEstado;

		private int _TimeoutVuelta;

		private DateTime _TiempoUltimoEstado;

		private int _NReintentos;

		/// <summary>
		/// Constant retry limit shared by every instance, since a const belongs to the type and
		/// cannot differ per line.
		/// </summary>
		private const int _MaxReintentos = 5;

		private int? _IDAvisoAsociado;

		/// <summary>
		/// Public and mutable, unlike the other fields, so code outside the class can read or
		/// overwrite it directly.
		/// </summary>
		public string _Telefono;

		private ATLinea _LineaAsociada;

		/// <summary>
		/// DarIDTerminal sets this to ERROR_PROGRAMANDO when the terminal lookup fails, before the
		/// exception leaves.
		/// </summary>
		private MotivoFinalizacion _Motivo;

		private int _EventoActual;

		private int _EventosPendientes;

		private DateTime _HoraTerminal;

		private bool _FinFSKAlTerminar;

		private bool _FueraDeHora;

		private int _IDTerminalProgramando;

		private byte[] _Firmware;

		private int _PosicionFW;

		private bool _Colgando;

		private S19 _S19Updater;

		private S19 _S19Firmware;

		private bool _EnUpdaterPeri;

		private List<TipoPeriferico> _TiposPeri;

		private bool _PruebasPendientes = false;

		private bool _LeerTodoAlAcabar = false;

		private bool _CIUMal;

		private FlagsRespuesta _FlagsCausa;

		private bool _HayTarjeta;

		private int _IDPersonaTarjeta;

		private PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta _RespuestaCodificacion;

		private ushort _VersionTerminal;

		private bool _EsAutochk;

		private bool _TeleprogKeepAlive;

		private int _NumTramasEnviadas = 0;

		private ConsultarDatoTerminal _ConsultaDatos;

		private string _ExtensionConsulta;

		private bool _Audio = false;

		private bool _VolverAConv;

		private ushort _DFPages;

		private ushort _DFPageSize;

		private ushort _DFEraseSize;

		private int _UltimaEscrituraDF;

		private ushort _AccumDF;

		private bool _ModoHospital;

		private DateTime _TiempoEsperandoLlamadas;

		private bool _LlamadaEnCurso;

		private bool _EntrarEnModoCodificacionAlAcabar;

		private ushort _VersionArchivoFW;

		private EstadoConfiguracionAccesos _AccesosAnt;

		private EstadoConfiguracionAccesos _AccesosNuevo;

		private int _TablaActual;

		private int _ElemActual;

		private EstadoProgramacionAcceso _EstadoProgramacionAcceso = EstadoProgramacionAcceso.ELEGIR;

		private bool _TransmitirSoloDif;

		private PeticionEscribirElementoAccesos _PeticionAccesosPendiente;

		private const int _MaxElemsTrama = 12;

		private EstadoConfiguracionAccesos.TablaAcceso _TarjetasAtencion;

		private DateTime _FechaCambioTarjetas;

		private bool _ProgramarAtenciones;

		private DateTime? _TiempoUltimoMensaje;

		private bool _MensajeSonando;

		private LineaFenbenia.EstadoColgarAcabar _ColgarAlAcabar;

		private LineaCodificar.CampoCodificacion[] _ConfiguracionCampos;

		private string[] _ValoresInicio;

		private int _CampoActual;

		private LineaFenbenia.EstadoCodificacion _EstadoCodificacion = LineaFenbenia.EstadoCodificacion.NINGUNO;

		private Guid? _ConsultaEsperada;

		private Guid? _EjecucionEsperada;

		private DateTime _TiempoUltimoTono;

		private byte? _NodoEsperado;

		private int? _IDCodigoPadre;

		private LineaFenbenia.ModoCodificacion _ModoCodificacion;

		/// <summary>
		/// Returns the shared static list itself rather than a copy, so every instance sees the
		/// same set, and a caller that changes it changes it for all lines.
		/// </summary>
		public override List<int> ListaTiposConocidos
		{
			get
			{
				return LineaFenbenia._ListaTerminalesFenbenia;
			}
		}

		/// <summary>
		/// True while _EstadoDescarga is in any phase of the TP, OVL, FW, FWPERI, DF or CONSULTA
		/// sequences (start, calling, frame send or receive, validate, update or error, as each
		/// group defines them) or in the send and receive steps of the ACCESOS and ATENCION
		/// transfers. Error states still count as programming, while NINGUNO or any unlisted state
		/// gives false. A new EstadoDescarga value has to be added here to be treated as
		/// programming.
		/// </summary>
		public override bool Teleprogramando
		{
			get
			{
				return (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIARTP || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDOTP || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMATP || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMATP || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERRORTP) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIAROVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDOOVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMAOVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMAOVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXACTUALIZAROVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXACTUALIZAROVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXVALIDAROVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXVALIDAROVL || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERROROVL) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIARFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDOFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMAFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMAFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXVALIDARFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXVALIDARFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXACTUALIZARFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXACTUALIZARFW || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERRORFW) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIARFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDOFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMAFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMAFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTIPOSPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTIPOSPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXVALIDARFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXVALIDARFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXACTUALIZARFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXACTUALIZARFWPERI || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERRORFWPERI) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIARDF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDODF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTIPODF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTIPODF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMADF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMADF || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERRORDF) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMAACCESOS || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMAACCESOS) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMAATENCION || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMAATENCION) || (this._EstadoDescarga == LineaFenbenia.EstadoDescarga.INICIARCONSULTA || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.LLAMANDOCONSULTA || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.TXTRAMACONSULTA || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.RXTRAMACONSULTA || this._EstadoDescarga == LineaFenbenia.EstadoDescarga.ERRORCONSULTA);
			}
		}

		/// <summary>
		/// Finds the terminal whose "Telefono" configuration field equals extension, among
		/// resources of type -5 or -26 that have a configuration. It never returns null: a miss
		/// logs an incident of type -3 naming the extension and throws. Callers such as
		/// DarRecursosEnHabitacion and the ID lookups therefore get an exception, not an empty
		/// result.
		/// </summary>
		internal static REC_Recurso DarTerminal(string extension, BDDataContext dc)
		{
			// The filtered set is loaded with ToList before the field match, so the "Telefono"
			// comparison runs in memory on the loaded resources.
			REC_Recurso terminal = ATControlLineas.BuscarTerminalPorCampo((from x in dc.REC_Recursos
			where (x.IDTipoRecurso == -5 || x.IDTipoRecurso == -26) && x.Configuracion != null
			select x).ToList<REC_Recurso>(), "Telefono", extension);
			REC_Recurso result;
			if (terminal == null)
			{
				using (BDDataContext contexto = new BDDataContext())
				{
					// The incident goes through a fresh context and is submitted before the throw,
					// so it is stored even though the caller's operation is abandoned,
					// independently of any pending changes on dc.
					contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?(-3), Resources.LineaFenbenia_Extension + " " + extension);
					contexto.SubmitChanges();
					throw new Exception("No se ha encontrado el terminal a partir de la extension");
				}
			}
			else
			{
				result = terminal;
			}
			return result;
		}

		/// <summary>
		/// Same search as DarTerminal but without the Configuracion check, returning the terminal's
		/// zone. The result can be null when the terminal has no zone, a case DarIDHabitacion
		/// handles.
		/// </summary>
		internal static PLA_Zona DarHabitacion(string extension, BDDataContext dc)
		{
			REC_Recurso terminal = ATControlLineas.BuscarTerminalPorCampo((from x in dc.REC_Recursos
			where x.IDTipoRecurso == -5 || x.IDTipoRecurso == -26
			select x).ToList<REC_Recurso>(), "Telefono", extension);
			PLA_Zona result;
			if (terminal == null)
			{
				using (BDDataContext contexto = new BDDataContext())
				{
					contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?(-3), Resources.LineaFenbenia_Extension + " " + extension);
					contexto.SubmitChanges();
					throw new Exception("No se ha encontrado la habitación a partir de la extension");
				}
			}
			else
			{
				result = terminal.PLA_Zona;
			}
			return result;
		}

		/// <summary>
		/// Adds a second failure case on top of DarHabitacion: a terminal that is found but not
		/// linked to a zone also logs an incident and throws, so any returned value is a real zone
		/// ID.
		/// </summary>
		internal static int DarIDHabitacion(string extension, BDDataContext dc)
		{
			PLA_Zona zona = LineaFenbenia.DarHabitacion(extension, dc);
			int result;
			if (zona == null)
			{
				using (BDDataContext contexto = new BDDataContext())
				{
					contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?(-3), Resources.LineaFenbenia_Extension + " " + extension);
					contexto.SubmitChanges();
					throw new Exception("El terminal no esta asociado a una habitación");
				}
			}
			else
			{
				result = zona.ID;
			}
			return result;
		}

		/// <summary>
		/// Instance variant of DarIDTerminal2 that records the failure reason in _Motivo instead of
		/// a ref parameter.
		/// </summary>
		private int DarIDTerminal(string extension, BDDataContext dc)
		{
			REC_Recurso terminal = LineaFenbenia.DarTerminal(extension, dc);
			int result;
			if (terminal == null)
			{
				using (BDDataContext contexto = new BDDataContext())
				{
					contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?(-3), Resources.LineaFenbenia_Extension + " " + extension);
					contexto.SubmitChanges();
					// Set before the throw so the reason is already stored on the line when the
					// exception reaches the caller.
					this._Motivo = MotivoFinalizacion.ERROR_PROGRAMANDO;
					throw new Exception("No se ha encontrado el terminal");
				}
			}
			else
			{
				result = terminal.ID;
			}
			return result;
		}

		/// <summary>
		/// Static form that other static lookups can call. The failure reason travels back through
		/// the ref motivo, which is set to ERROR_PROGRAMANDO before the exception.
		/// </summary>
		internal static int DarIDTerminal2(string extension, BDDataContext dc, ref MotivoFinalizacion motivo)
		{
			REC_Recurso terminal = LineaFenbenia.DarTerminal(extension, dc);
			int result;
			if (terminal == null)
			{
				using (BDDataContext contexto = new BDDataContext())
				{
					contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?(-3), Resources.LineaFenbenia_Extension + " " + extension);
					contexto.SubmitChanges();
					motivo = MotivoFinalizacion.ERROR_PROGRAMANDO;
					throw new Exception("No se ha encontrado el terminal");
				}
			}
			else
			{
				result = terminal.ID;
			}
			return result;
		}

		/// <summary>
		/// Collects the resources belonging to the extension's room. These are top-level resources
		/// with no parent whose zone is the terminal's zone or one of its child zones, plus any
		/// resource whose parent is the terminal, wherever its zone is. Only resources with a
		/// configuration qualify. It assumes the terminal has a zone, since zona.ID is read
		/// directly.
		/// </summary>
		internal static List<REC_Recurso> DarRecursosEnHabitacion(string extension, BDDataContext dc)
		{
			REC_Recurso terminal = LineaFenbenia.DarTerminal(extension, dc);
			PLA_Zona zona = terminal.PLA_Zona;
			List<int?> hijas = (from x in dc.PLA_LeerZonasHijas(new int?(zona.ID))
			select x.IDZona).ToList<int?>();
			// The terminal's own zone is added to the child-zone list so that devices placed
			// directly in that zone also match.
			hijas.Add(new int?(zona.ID));
			return (from x in dc.REC_Recursos
			where ((x.IDRecursoPadre == null && hijas.Contains(x.IDZona)) || (x.IDRecursoPadre != null && x.IDRecursoPadre == terminal.ID)) && x.Configuracion != null
			select x).ToList<REC_Recurso>();
		}

		/// <summary>
		/// Prefers the alarm text from the type's alarm-name record and falls back to the type's
		/// plain name when there is no such record. Any exception while reading the alarm record
		/// also falls back to the plain name.
		/// </summary>
		internal static string NombreDispositivo(REC_Recurso recurso)
		{
			string result;
			try
			{
				if (recurso.REC_TipoRecurso.SAT_TipoRecursoNombreAlarma != null)
				{
					result = recurso.REC_TipoRecurso.SAT_TipoRecursoNombreAlarma.TextoAlarma;
				}
				else
				{
					result = recurso.REC_TipoRecurso.Nombre;
				}
			}
			catch
			{
				result = recurso.REC_TipoRecurso.Nombre;
			}
			return result;
		}

		/// <summary>
		/// Finds which device in the extension's room owns wired input numero on module modulo.
		/// Each resource is tried in turn as a Dispositivo_Cableado (Posicion and Modulo), then as
		/// a Pulsador_Multifuncion (any of its three inputs' Posicion plus ModuloOrigen). It is
		/// then tried as an NX0390, NX0392 or NewNX0397 R/G/B bus module, which match on the module
		/// alone and ignore numero. The first matching resource wins, so list order decides between
		/// overlapping configurations. With no match, an incident tied to the terminal ID is logged
		/// and an exception is thrown.
		/// </summary>
		internal static REC_Recurso DarDispositivoCableado(string extension, int numero, int modulo, out string nombre, BDDataContext dc, ref MotivoFinalizacion motivo)
		{
			REC_Recurso result;
			List<REC_Recurso> recursosEnHabitacion = LineaFenbenia.DarRecursosEnHabitacion(extension, dc).ToList<REC_Recurso>();
			foreach (REC_Recurso dispositivo in recursosEnHabitacion)
			{
				Dispositivo_Cableado cableado = dispositivo.LeerConfiguracion() as Dispositivo_Cableado;
				int? posicion;
				// The nullable comparison also requires a value. A device with no Posicion never
				// matches, even when numero is 0, which GetValueOrDefault alone would have
				// returned.
				if (cableado != null && ((posicion = cableado.Posicion).GetValueOrDefault() == numero & posicion.HasValue) && (int)cableado.Modulo == modulo)
				{
					int indice = 1;
					nombre = null;
					// Type -12 carries its own display name. If its configuration is not the
					// generic subclass, naming falls through to the ordinal scheme below.
					if (dispositivo.IDTipoRecurso == -12)
					{
						Dispositivo_CableadoGenerico generico = cableado as Dispositivo_CableadoGenerico;
						if (generico != null)
						{
							nombre = generico.NombreAMostrar;
							result = dispositivo;
							return result;
						}
					}
					// The name is the type name plus the device's 1-based rank among same-type
					// wired devices in the room, ordered by Orden. For example, with three such
					// devices at Orden 2, 5 and 9, matching the one at Orden 5 gives indice 2 and
					// the name "<type> 2". Type -34 uses the Tirador resource text instead of the
					// type name.
					using (IEnumerator<REC_Recurso> enumerador = (from x in recursosEnHabitacion
					where x.IDTipoRecurso == dispositivo.IDTipoRecurso && x.LeerConfiguracion() is Dispositivo_Cableado
					select x into x
					orderby ((Dispositivo_Cableado)x.LeerConfiguracion()).Orden
					select x).GetEnumerator())
					{
						while (enumerador.MoveNext())
						{
							REC_Recurso otro = enumerador.Current;
							if (dispositivo.ID == otro.ID)
							{
								if (dispositivo.IDTipoRecurso == -34)
								{
									nombre = string.Format("{0} {1}", Resources.ATControlLineas_Tirador, indice);
								}
								else
								{
									nombre = string.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, indice);
								}
								break;
							}
							indice++;
						}
					}
					// Falls back to the resource description when the ranking loop did not reach
					// this device.
					if (nombre == null)
					{
						nombre = dispositivo.Descripcion;
					}
					result = dispositivo;
					return result;
				}
				Pulsador_Multifuncion pulsador = dispositivo.LeerConfiguracion() as Pulsador_Multifuncion;
				if (pulsador != null)
				{
					// Inputs 0 to 2 map to ConfigE1 through ConfigE3, so the default case cannot
					// occur within this loop bound.
					for (int entrada = 0; entrada < 3; entrada++)
					{
						Pulsador_Multifuncion.ConfiguracionEntrada configE;
						switch (entrada)
						{
						case 0:
							configE = pulsador.ConfigE1;
							break;
						case 1:
							configE = pulsador.ConfigE2;
							break;
						case 2:
							configE = pulsador.ConfigE3;
							break;
						default:
							continue;
						}
						posicion = configE.Posicion;
						if (posicion.GetValueOrDefault() == numero & posicion.HasValue && (int)pulsador.ModuloOrigen == modulo)
						{
							int indice = 1;
							nombre = null;
							// Same ordinal naming as for wired devices, here ranking multifunction
							// push-buttons of this type by Orden.
							foreach (REC_Recurso otro in (from x in recursosEnHabitacion
							where x.IDTipoRecurso == dispositivo.IDTipoRecurso && x.LeerConfiguracion() is Pulsador_Multifuncion
							select x into x
							orderby ((Pulsador_Multifuncion)x.LeerConfiguracion()).Orden
							select x))
							{
								if (dispositivo.ID == otro.ID)
								{
									nombre = string.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, indice);
									break;
								}
								indice++;
							}
							if (nombre == null)
							{
								nombre = dispositivo.Descripcion;
							}
							result = dispositivo;
							return result;
						}
					}
				}
				// Bus modules get the fixed button label, with no rank or description.
				NX0390 nx0390 = dispositivo.LeerConfiguracion() as NX0390;
				if (nx0390 != null && (int)nx0390.ModuloBus == modulo)
				{
					nombre = Resources.LineaFenbenia_Boton;
					result = dispositivo;
					return result;
				}
				NX0392 nx0392 = dispositivo.LeerConfiguracion() as NX0392;
				if (nx0392 != null && (int)nx0392.ModuloBus == modulo)
				{
					nombre = Resources.LineaFenbenia_Boton;
					result = dispositivo;
					return result;
				}
				NewNX0397R nx0397R = dispositivo.LeerConfiguracion() as NewNX0397R;
				if (nx0397R != null && nx0397R.DispositivoBus.Posicion == modulo)
				{
					nombre = Resources.LineaFenbenia_Boton;
					result = dispositivo;
					return result;
				}
				NewNX0397G nx0397G = dispositivo.LeerConfiguracion() as NewNX0397G;
				if (nx0397G != null && nx0397G.DispositivoBus.Posicion == modulo)
				{
					nombre = Resources.LineaFenbenia_Boton;
					result = dispositivo;
					return result;
				}
				NewNX0397B nx0397B = dispositivo.LeerConfiguracion() as NewNX0397B;
				if (nx0397B != null && nx0397B.DispositivoBus.Posicion == modulo)
				{
					nombre = Resources.LineaFenbenia_Boton;
					result = dispositivo;
					return result;
				}
			}
			using (BDDataContext contexto = new BDDataContext())
			{
				// DarIDTerminal2 is evaluated here to attach the terminal to the incident. If it
				// throws, motivo is set and its exception propagates instead of the one below.
				contexto.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), new int?(LineaFenbenia.DarIDTerminal2(extension, dc, ref motivo)), new int?(-5), string.Format(Resources.LineaFenbenia_RecursoEntrada0Modulo1EnLaHabitacion2, numero, modulo, extension));
				contexto.SubmitChanges();
				// modulo is cast to ModuloCableado so the message shows the enum name when one is
				// defined, and the number otherwise.
				throw new Exception(string.Format("No se ha encontrado el recurso cableado en la entrada {0} del módulo {1} en la habitación {2}", numero, (Dispositivo_Cableado.ModuloCableado)modulo, extension));
			}
		}

		/// <summary>
		/// Matches a wireless code against every resource whose stored configuration text contains
		/// a &lt;CodigoRF&gt; element, comparing CodigoRF_Int with codigo, and the first match
		/// wins. Unlike the wired lookup, it logs nothing and returns null with a null name when no
		/// resource carries the code.
		/// </summary>
		internal static REC_Recurso DarDispositivoInalambrico(string extension, uint codigo, out string nombre, BDDataContext dc)
		{
			List<REC_Recurso> recursosEnHabitacion = (from x in dc.REC_Recursos
			where x.Configuracion != null && x.Configuracion.ToString().Contains("<CodigoRF>")
			select x).ToList<REC_Recurso>();
			REC_Recurso result;
			using (List<REC_Recurso>.Enumerator enumerator = recursosEnHabitacion.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					REC_Recurso dispositivo = enumerator.Current;
					Dispositivo_RF rf = dispositivo.LeerConfiguracion() as Dispositivo_RF;
					if (rf != null && rf.CodigoRF_Int == codigo)
					{
						int indice = 1;
						nombre = null;
						if (dispositivo.IDTipoRecurso == -13)
						{
							Dispositivo_InalambricoGenerico generico = rf as Dispositivo_InalambricoGenerico;
							if (generico != null)
							{
								nombre = generico.NombreAMostrar;
								result = dispositivo;
								return result;
							}
						}
						// Type -3 is named after its type and, when a person is linked, that
						// person, as in "<type> de <full name>". It gets no rank.
						if (dispositivo.IDTipoRecurso == -3)
						{
							if (dispositivo.PAC_Persona != null)
							{
								nombre = string.Format("{0} de {1}", dispositivo.REC_TipoRecurso.Nombre, dispositivo.PAC_Persona.NombreCompleto);
							}
							else
							{
								nombre = string.Format("{0}", dispositivo.REC_TipoRecurso.Nombre);
							}
							result = dispositivo;
						}
						else
						{
							// Other types are ranked among wireless pull-cords that share the same
							// parent and type, ordered by Posicion. A device whose configuration
							// is not a Tirador_Inalambrico is absent from that set, so its name
							// falls back to the resource description and then to the type
							// description.
							foreach (REC_Recurso otro in (from x in recursosEnHabitacion
							where x.IDRecursoPadre == dispositivo.IDRecursoPadre && x.IDTipoRecurso == dispositivo.IDTipoRecurso && x.LeerConfiguracion() is Tirador_Inalambrico
							select x into x
							orderby ((Tirador_Inalambrico)x.LeerConfiguracion()).Posicion
							select x))
							{
								if (dispositivo.ID == otro.ID)
								{
									nombre = string.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, indice);
									break;
								}
								indice++;
							}
							if (nombre == null)
							{
								nombre = dispositivo.Descripcion;
							}
							if (nombre == null)
							{
								nombre = dispositivo.REC_TipoRecurso.Descripcion;
							}
							result = dispositivo;
						}
						return result;
					}
				}
			}
			nombre = null;
			result = null;
			return result;
		}

		/// <summary>
		/// Looks only at wireless resources whose parent is the extension's terminal and picks the
		/// Tirador_Inalambrico at the given posicion, so other RF device kinds never match here. It
		/// returns null with a null name when none has that position, while a missing terminal
		/// throws from DarTerminal.
		/// </summary>
		internal static REC_Recurso DarDispositivoInalambricoPorPosicion(string extension, int posicion, out string nombre, BDDataContext dc)
		{
			REC_Recurso terminal = LineaFenbenia.DarTerminal(extension, dc);
			List<REC_Recurso> recursosRF = (from x in dc.REC_Recursos
			where x.IDRecursoPadre == terminal.ID && x.Configuracion != null && x.Configuracion.ToString().Contains("<CodigoRF>")
			select x).ToList<REC_Recurso>();
			REC_Recurso result;
			using (List<REC_Recurso>.Enumerator enumerator = recursosRF.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					REC_Recurso dispositivo = enumerator.Current;
					Tirador_Inalambrico tirador = dispositivo.LeerConfiguracion() as Tirador_Inalambrico;
					if (tirador != null)
					{
						int? posicion2 = tirador.Posicion;
						int valor = posicion;
						// A pull-cord with no Posicion never matches, as in the wired lookup.
						if (posicion2.GetValueOrDefault() == valor & posicion2.HasValue)
						{
							int indice = 1;
							nombre = null;
							if (dispositivo.IDTipoRecurso == -13)
							{
								Dispositivo_InalambricoGenerico generico = tirador as Dispositivo_InalambricoGenerico;
								if (generico != null)
								{
									nombre = generico.NombreAMostrar;
									result = dispositivo;
									return result;
								}
							}
							// Naming follows the same order as DarDispositivoInalambrico: the
							// generic display name for -13, type plus person for -3, and otherwise
							// a ranked name with description fallbacks.
							if (dispositivo.IDTipoRecurso == -3)
							{
								if (dispositivo.PAC_Persona != null)
								{
									nombre = string.Format("{0} de {1}", dispositivo.REC_TipoRecurso.Nombre, dispositivo.PAC_Persona.NombreCompleto);
								}
								else
								{
									nombre = string.Format("{0}", dispositivo.REC_TipoRecurso.Nombre);
								}
								result = dispositivo;
							}
							else
							{
								foreach (REC_Recurso otro in (from x in recursosRF
								where x.IDRecursoPadre == dispositivo.ID && x.IDTipoRecurso == dispositivo.IDTipoRecurso && x.LeerConfiguracion() is Tirador_Inalambrico
								select x into x
								orderby ((Tirador_Inalambrico)x.LeerConfiguracion()).Posicion
								select x))
								{
									if (dispositivo.ID == otro.ID)
									{
										nombre = string.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, indice);
										break;
									}
									indice++;
								}
								if (nombre == null)
								{
									nombre = dispositivo.Descripcion;
								}
								if (nombre == null)
								{
									nombre = dispositivo.REC_TipoRecurso.Descripcion;
								}
								result = dispositivo;
							}
							return result;
						}
					}
				}
			}
			nombre = null;
			result = null;
			return result;
		}
	}
}
