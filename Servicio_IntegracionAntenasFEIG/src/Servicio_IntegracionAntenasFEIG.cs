#region VB_Generals.Usings

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using BD;
using FEDM.Core;
using PAComun;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using PGNucleo;
using Servicio_IntegracionAntenasFEIG.Models;
using static FEDM.Core.IBrmTableGroup;
using static PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU;
using Eventos;
using static Servicio_IntegracionAntenasFEIG.FServicio_IntegracionAntenasFEIG;
using Resources = Servicio_IntegracionAntenasFEIG.Properties.Resources;

#endregion

namespace Servicio_IntegracionAntenasFEIG
{
	public class Servicio_IntegracionAntenasFEIG : PGServicio, INotificationListener
	{
		#region VB_Generals.Methods

		private FServicio_IntegracionAntenasFEIG _Ventana;
		public override int IDServicio => 45;
		public override string Nombre => Resources.Servicio_IntegracionAntenasFEIG_NombreServicio;
		public override string Descripcion => Resources.Servicio_IntegracionAntenasFEIG_DescripcionServicio;
		public override Image Imagen => PAComun.Properties.Resources.Servicio_AntenasUHF;
		public override List<Type> ClasesEventoRecepcion => new List<Type> { typeof(PGEvento_Timer1m), typeof(PAEvento_RecursoModificado) };
		public override bool RequiereLicencia => true;
		protected override Type ClaseVentana => typeof(FServicio_IntegracionAntenasFEIG);
		protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioIntegracionAntenasFEIG);
		public ConfiguracionServicioIntegracionAntenasFEIG MiConfiguracion => Configuracion as ConfiguracionServicioIntegracionAntenasFEIG;
		private const int BufferSize = 2048;
		private const int IDTIPORECURSO_CONCENTRADOR_UHF = -86;
		private const int IDTIPORECURSO_ANTENA_UHF = -87;
		private const int IDTIPOINCIDENCIA_ERROR = -5;

		public bool EnableKeepalive { get; set; }
		public int KeepAlive_Frecuencia { get; set; }
		public int KeepAlive_Reintentos { get; set; }
		public int KeepAlive_TiempoEntreReintentos { get; set; }
		public string IPNotificacion { get; set; }
		internal bool Ack;

		/// <summary>
		/// Por cada persona muestra una lista de todos los TAGs que tiene asociados
		/// Key = ID de PERSONA en la BD
		/// Value = Esta clave almacena en la clave - IG(10).NÚMERO (ISO): es el dato de 64 bits grabado en la tarjeta en la fábrica.																                         Ejemplo: 0004543443765432156721
		/// </summary>
		internal Lookup<int, string> PersonasTags;
		/// <summary>
		/// Por cada persona muestra una lista de todas las zonas prohibidas a las que tiene acceso
		/// Key = ID de PERSONA en la BD
		/// Value = ID de ZONA PROHIBIDA para la persona
		/// </summary>
		internal Lookup<int, int> PersonasZonasProhibidas;
		/// <summary>
		/// Timer que controla cada cuanto tiempo se debe actualizar la cache de BD
		/// </summary>
		private System.Timers.Timer TimerUpdateBD;
		/// <summary>
		/// Para gestionar la última notificación enviada a la interfaz para una persona concreta
		/// </summary>
		private Dictionary<int, DateTime> UltimaDeteccionNotificadaPersona = new Dictionary<int, DateTime>();

		/// <summary>
		/// Timer que controla cada cuanto tiempo se comprueba que existen objetos en la cache de última detección que llevan sin actualizarse más de X tiempo y deben limpiarse.
		/// </summary>
		private System.Timers.Timer TimerCleanUltimaDeteccion;

		public event EventHandler<TagUHFEnCampoEventArgs> TagsDetectados;

		internal List<RecursoHardware> ListaRecursosHardware = new List<RecursoHardware>();
		internal List<RecursoHardware> ListaRecursosHardware_Concentradores => ListaRecursosHardware.Where(r => r.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF).OrderBy(x => x.IDRecurso).ToList();
		internal List<RecursoHardware> ListaRecursosHardware_Antenas => ListaRecursosHardware.Where(r => r.IDTipoRecurso == IDTIPORECURSO_ANTENA_UHF).OrderBy(x => x.IDRecurso).ToList();

		#region VB_Base_Servidor

		protected override void OnIniciar()
		{
			if (_Ventana == null)
			{
				_Ventana = Ventana as FServicio_IntegracionAntenasFEIG;
			}


			Log(TipoMensajeLog.INFO, Resources.Servicio_Iniciando);

			UltimaDeteccionNotificadaPersona.Clear();

			// Iniciamos el Timer de la BD
			if (TimerUpdateBD != null)
				TimerUpdateBD.Stop();
			TimerUpdateBD = new System.Timers.Timer();
			// The setting is in minutes and is converted to milliseconds. For example, 5 gives
			// 300000 ms. A value of 0 or less makes Interval throw.
			TimerUpdateBD.Interval = MiConfiguracion.TiempoEntreActualizacionesCacheBD * 60 * 1000;
			// AutoReset is off, and the handler restarts the timer after each load, so reloads
			// never overlap. A slow load pushes the next one further out.
			TimerUpdateBD.AutoReset = false;
			TimerUpdateBD.Elapsed += OnTimerUpdateBD;
			Log(TipoMensajeLog.INFO, string.Format(Resources.TiempoEntreActualizacionesCacheBD_Establecido, MiConfiguracion.TiempoEntreActualizacionesCacheBD));

			// Cargamos la BD de forma manual por primera vez
			CargarRecursosBDEnCache(true);

			// Iniciamos el timer para las siguientes veces
			TimerUpdateBD.Start();


			Log(TipoMensajeLog.INFO, Resources.Reader_Iniciando);
			// Iniciamos todos los concentradores UHF instalados
			foreach (RecursoHardware rh in ListaRecursosHardware_Concentradores)
			{
				Log(TipoMensajeLog.INFO, string.Format(Resources.Reader_Iniciando_InfoConcentrador, rh.PuertoReader, rh.IDRecurso));
				rh.IniciarReader(BufferSize, this, Ack);
			}
			Log(TipoMensajeLog.INFO, Resources.Reader_Iniciado);

			Log(TipoMensajeLog.INFO, Resources.Servicio_IniciadoOk);
		}

		protected override void OnProcesarEvento(PGEvento evento)
		{
			if (evento is PAEvento_RecursoModificado erm)
			{
				// Only UHF concentrator and antenna resources concern this service. Every other
				// resource type is ignored.
				if (erm.IDTipoRecurso != IDTIPORECURSO_CONCENTRADOR_UHF && erm.IDTipoRecurso != IDTIPORECURSO_ANTENA_UHF)
					return;

				// ¿Se ha modificado la configuración del recurso? - Recargamos la instancia de este recurso
				if (erm.ConfiguracionModificada)
				{
					using (BDDataContext db = new BDDataContext())
					{
						RecursoHardware nuevo;
						REC_Recurso rec;
						#region Concentradores
						if (erm.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF)
						{
							nuevo = new RecursoHardware();
							rec = db.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
							nuevo.Recurso = rec;
							nuevo.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)(rec != null ? rec.LeerConfiguracion() : null);
							Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_Concentrador);
						}
						#endregion Concentradores
						#region Antenas
						else if (erm.IDTipoRecurso == IDTIPORECURSO_ANTENA_UHF)
						{
							nuevo = new RecursoHardware();
							rec = db.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
							nuevo.Recurso = rec;
							nuevo.ConfigRecurso = (Antena_RenneRix)(rec != null ? rec.LeerConfiguracion() : null);
							Log(TipoMensajeLog.INFO, Resources.RecursoModificado_Antena);
						}
						#endregion
						else
						{
							return;
							//Seleccionar entre los demás tipos de recurso
						}
						// rec is null if the resource no longer exists in the database. The casts
						// above let that through, but these accesses then throw.
						nuevo.IDRecurso = rec.ID;
						nuevo.IDTipoRecurso = rec.IDTipoRecurso;
						nuevo.IDRecursoPadre = rec.IDRecursoPadre;
						nuevo.IDZona = rec.IDZona;

						var anterior = ListaRecursosHardware.FirstOrDefault(x => x.IDRecurso == erm.IDRecurso);
						// The running reader is carried over to the new instance, so a
						// configuration change does not restart the listener. This expects the
						// resource to already be in the cache, otherwise anterior is null.
						nuevo.Reader = anterior.Reader;
						ListaRecursosHardware.Remove(anterior);

						ListaRecursosHardware.Add(nuevo);
						Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_ModificacionesCargadasEnCache);
						Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_ModificacionesAplicadas);
					}
				}

				// ¿Se ha añadido el recurso? - Recargamos la instancia del recurso
				if (erm.AccionRealizada == PAEvento_RecursoModificado.TipoAccion.Añadida)
				{
					using (BDDataContext db = new BDDataContext())
					{
						RecursoHardware nuevo;
						REC_Recurso rec;
						#region Concentradores
						if (erm.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF)
						{
							nuevo = new RecursoHardware();
							rec = db.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
							nuevo.Recurso = rec;
							nuevo.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)(rec != null ? rec.LeerConfiguracion() : null);
							Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_Concentrador);
						}
						#endregion Concentradores
						#region Antenas
						else if (erm.IDTipoRecurso == IDTIPORECURSO_ANTENA_UHF)
						{
							nuevo = new RecursoHardware();
							rec = db.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
							nuevo.Recurso = rec;
							nuevo.ConfigRecurso = (Antena_RenneRix)(rec != null ? rec.LeerConfiguracion() : null);
							Log(TipoMensajeLog.INFO, Resources.RecursoModificado_Antena);
						}
						#endregion
						else
						{
							return;
							//Seleccionar entre los demás tipos de recurso
						}
						nuevo.IDRecurso = rec.ID;
						nuevo.IDTipoRecurso = rec.IDTipoRecurso;
						nuevo.IDRecursoPadre = rec.IDRecursoPadre;
						nuevo.IDZona = rec.IDZona;

						// An added concentrator gets its own reader started. A modified resource
						// reuses the one it already had.
						if (nuevo.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF)
							nuevo.IniciarReader(BufferSize, this, Ack);
						ListaRecursosHardware.Add(nuevo);
						Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_ModificacionesCargadasEnCache);
						Log(TipoMensajeLog.ATENCION, Resources.RecursoModificado_ModificacionesAplicadas);
					}
				}

				// ¿Se ha eliminado el recurso? - Lo eliminamos de la cache del servicio
				if (erm.AccionRealizada == PAEvento_RecursoModificado.TipoAccion.Eliminada)
				{
					var rh = ListaRecursosHardware.FirstOrDefault(r => r.IDRecurso == erm.IDRecurso);
					if (rh != null)
					{
						// The reader is stopped before removal, so no notification arrives for a
						// resource that is no longer cached.
						rh.StopReader();
						ListaRecursosHardware.Remove(rh);
					}
				}
			}
		}

		protected override void OnFinalizar()
		{
			Log(TipoMensajeLog.INFO, Resources.Servicio_Finalizando);

			if (TimerUpdateBD != null)
				TimerUpdateBD.Stop();

			// Paramos el listener de todos los concentradores UHF instalados
			foreach (RecursoHardware rh in ListaRecursosHardware_Concentradores)
			{
				rh.StopReader();
			}

			Log(TipoMensajeLog.ATENCION, Resources.Servicio_Finalizado);
		}

		#endregion VB_Base_Servidor

		#region VB_FEDM_Reader_Handling

		/// <summary>
		/// OnNewNotification
		/// Metodo utilizado por el lector para notificar de un cambio
		/// </summary>
		/// <param name="error"> Número de error de la FEDM Library </param>
		/// <param name="remoteIP"> IP del dispositivo que notifica</param>
		/// <param name="portNr"> Port utilizado para notificar </param>
		public void OnNewNotification(int error, string remoteIP, uint portNr)
		{
			// A single UTC timestamp is taken per notification, so every tag in the batch shares
			// the same detection time.
			DateTime dtTimestampDeteccion = DateTime.Now.ToUniversalTime();

			if (error != 0)
			{
				Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_NotificacionErrorConcentrador, remoteIP, error));
			}
			else
			{
				// Se han detectado Tags UHF
				var tablaTags = new BrmTableItem[BufferSize]; //por si acaso viene más de un tag a la vez

				#region recuperación de la colección de Tags
				try
				{
					// Buscamos el Reader que ha notificado una detección UHF
					ReaderModule reader = BuscarReaderOrigen(remoteIP, portNr);
					if (reader == null)
					{
						Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_ErrorAlRecuperarReaderAsociado, remoteIP, portNr));
						PGLog.LogError(string.Format(Resources.OnNewNotification_ErrorAlRecuperarReaderAsociado, remoteIP, portNr));
						return;
					}

					if (reader.IBrmTable.GetLength() > 0)
					{
						// GetLength is evaluated on every iteration. A table longer than
						// BufferSize would overflow tablaTags.
						for (uint j = 0; j < reader.IBrmTable.GetLength(); j++)
						{
							tablaTags[j] = reader.IBrmTable.GetItemByIndex(j);
						}
					}
				}
				catch (FeException ex)
				{
					Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_ExcepcionAlRecuperarTagsLeidos, remoteIP, ex));
					PGLog.LogError(string.Format(Resources.OnNewNotification_ExcepcionAlRecuperarTagsLeidos, remoteIP, ex), ex);
					return;
				}
				#endregion

				List<TagCapturado> messages = new List<TagCapturado>();

				string idd = "";
				foreach (BrmTableItem tagLeido in tablaTags.Where(t => t != null))
				{
					TagCapturado tc = new TagCapturado();

					try
					{
						//Obtenemos el Concentrador en base a la IP en el mensaje
						var idConcentrador = ListaRecursosHardware_Concentradores.FirstOrDefault(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP)?.IDRecurso;

						if (idConcentrador != null)
						{
							// Obtenemos la antena
							var antena = ListaRecursosHardware_Antenas.Where(a => a.IDRecursoPadre == idConcentrador)
								.FirstOrDefault(a => ((Antena_RenneRix)a.ConfigRecurso).ConexionConcentrador == GetNumAntena(tagLeido.sectorAnt.antNo));
							if (antena != null)
							{
								tc.AntenaID = antena.IDRecurso;
								tc.ZonaID = antena.IDZona;
							}
							//Puede que haya cambiado la instalación y no se ha recargado la instalación  
							else
							{
								Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_ErrorNoInstaladoRecursoAntena, remoteIP, GetNumAntena(tagLeido.sectorAnt.antNo)));
								using (BDDataContext db = new BDDataContext())
								{
									// An incidence is written for every tag read on an antenna
									// that is not in the cache. A burst of reads therefore
									// produces many incidences until the cache is reloaded.
									db.REC_CrearNuevaIncidencia(DateTime.Now, idConcentrador, IDTIPOINCIDENCIA_ERROR, string.Format(Resources.OnNewNotification_IncidenciaNoInstaladoRecursoAntena, GetNumAntena(tagLeido.sectorAnt.antNo), idConcentrador));
									db.SubmitChanges();
									PGLog.LogError(string.Format(Resources.OnNewNotification_IncidenciaNoInstaladoRecursoAntena, GetNumAntena(tagLeido.sectorAnt.antNo), idConcentrador));
								}
								continue;
							}

						} 
						else
						{
							Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_ErrorNoInstaladoRecursoConcentrador, remoteIP));
							using (BDDataContext db = new BDDataContext())
							{
								// idConcentrador is always null on this branch, so the
								// incidence is not tied to any resource.
								db.REC_CrearNuevaIncidencia(DateTime.Now, idConcentrador, IDTIPOINCIDENCIA_ERROR, string.Format(Resources.OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador, idConcentrador, GetNumAntena(tagLeido.sectorAnt.antNo)));
								db.SubmitChanges();
								PGLog.LogError(string.Format(Resources.OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador, idConcentrador, GetNumAntena(tagLeido.sectorAnt.antNo)));
							}
							continue;
						}
					}
					catch (Exception ex)
					{
						Log(TipoMensajeLog.ERROR, Resources.OnNewNotification_ErrorProcesandoNotificacion);
						Log(TipoMensajeLog.ERROR, string.Format(Resources.Msj_ErrorExcepcion, ex.ToString()));
					}

					idd = tagLeido.sectorIDD.GetIDD();
					// Only the last 8 characters of the IDD are kept, followed by "TT". This must
					// match how tags are stored in VREC_Persona_TAGUHF_Errantes, or PersonasTags
					// will never find the person. An IDD shorter than 8 characters makes Substring
					// throw.
					tc.TagID = idd.Substring(idd.Length - 8) + "TT"; // Convertir tag

					tc.TimestampUTC = dtTimestampDeteccion;

					// This is a linear scan over every person's group. The first person holding
					// the tag wins if the same tag is assigned to more than one person.
					var persona = PersonasTags.FirstOrDefault(x => x.Contains(tc.TagID));
					if (persona != null)
					{
						tc.PersonaID = persona.Key;

						// La detección con zona anulada o no, en el S1 se notificará igual, en el S0 porque ya no atiende zona anulada y no notifica, y en S3 no se volcará porque no se 
						// encontrará la asociación de tag-persona-zona por el cálculo de fechas de calendario o por la fecha de desde/hasta
						var personaZonaProhibida = PersonasZonasProhibidas[tc.PersonaID];
						// Descartar log si el tag es de una persona que no tiene zona prohibida cerca
						if (tc.ZonaID != null && !personaZonaProhibida.Contains(tc.ZonaID.Value))
						{
							continue;
						}

						if (!UltimaDeteccionNotificadaPersona.ContainsKey(tc.PersonaID))
						{
							// The stored time is the processing time, not dtTimestampDeteccion.
							// The throttle window therefore starts a little after the detection it
							// refers to.
							UltimaDeteccionNotificadaPersona.Add(tc.PersonaID, DateTime.Now.ToUniversalTime());
							messages.Add(tc);
						}
						else if (tc.TimestampUTC > UltimaDeteccionNotificadaPersona[tc.PersonaID].AddSeconds(MiConfiguracion.TiempoEntreNotificaciones)
									&& messages.Any(x => x.PersonaID == tc.PersonaID) == false)
						{
							UltimaDeteccionNotificadaPersona[tc.PersonaID] = DateTime.Now.ToUniversalTime();
							messages.Add(tc);
						}
					}
				}


				foreach (var msg in messages)
				{
					TagUHFEnCampoEventArgs msgArgs = new TagUHFEnCampoEventArgs();
					msgArgs.Antena = msg.AntenaID;
					msgArgs.Persona = msg.PersonaID;
					msgArgs.Tag = msg.TagID;
					msgArgs.Zona = msg.ZonaID;
					msgArgs.Timestamp = msg.TimestampUTC;
					Log(TipoMensajeLog.DEBUG, string.Format(Resources.Msj_Detectado, Environment.NewLine + msgArgs.ToString()));
					Log(TipoMensajeLog.ATENCION, "NOTIFICANDO " + msgArgs.Tag);
					PGLog.LogInfo(DateTime.Now.ToString() + " - NOTIFICANDO: " + Environment.NewLine + msgArgs.ToString());
					Servidor.EnviarEvento(this, msgArgs);
				}

				// Actualizar "última detección" en Antenas en la UI
				// Lo hacemos al final porque el evento de detección no debe estar en el mismo lugar que el de latidos
				var ultimasDetecciones = messages.GroupBy(x => x.AntenaID).Select(x => new { AntenaID = x.Key, Timestamp = x.OrderByDescending(t => t.TimestampUTC).First().TimestampUTC });
				foreach (var deteccion in ultimasDetecciones)
				{
					UIAntenasActualizarUltimoMensaje(deteccion.AntenaID, deteccion.Timestamp);
				}
			}
		}

		/// <summary>
		/// OnNewReaderDiagnostic
		/// Metodo utilizado por el lector para notificar de un cambio en el diagnostico
		/// </summary>
		/// <param name="error"> Número de error de la FEDM Library </param>
		/// <param name="diagnosticData"> Contiene la información de diagnóstico </param>
		/// <param name="remoteIP"> IP del dispositivo que notifica </param>
		/// <param name="portNr"> Port utilizado para notificar </param>
		public void OnNewReaderDiagnostic(int error, IInfoGroup.ReaderDiagnostic diagnosticData, string remoteIP, uint portNr)
		{
			// Index i is antenna connector i + 1, which is the 1-based ConexionConcentrador used
			// in ActualizarEstadoAntenas.
			bool[] estadoAntenas = new bool[4];
			if (error != 0)
			{
				Log(TipoMensajeLog.ERROR, string.Format(Resources.OnNewNotification_NotificacionErrorConcentrador, remoteIP, error));
				return;
			}

			string estadoAntenasStr = diagnosticData.GetReport();
			// The diagnostic report is parsed as text. It expects a line starting with "\t0:",
			// followed by one line per antenna for four antennas. A line ending in "No" is taken
			// as antenna OK. A report without that marker changes no state. If there are fewer
			// than four lines, ReadLine returns null and EndsWith throws.
			int inicioAntenas = estadoAntenasStr.IndexOf("\t0:");
			if (inicioAntenas < 0)
				return;
			StringReader sr = new StringReader(estadoAntenasStr.Substring(inicioAntenas));
			for (int i = 0; i < 4; i++)
			{
				string line = sr.ReadLine();
				if (line.EndsWith("No"))
				{
					estadoAntenas[i] = true;
				} 
				else
				{
					estadoAntenas[i] = false;
				}
			}

			ActualizarEstadoConcentrador(remoteIP, estadoAntenas, DateTime.Now);

			ActualizarEstadoAntenas(remoteIP, estadoAntenas);
		}

		/// <summary>
		/// OnNewInput
		/// Metodo utilizado por el lector para notificar de la activación/desactivación de una entrada/salida
		/// </summary>
		/// <param name="error"> Número de error de la FEDM Library </param>
		/// <param name="input"> Puerto activado/desactivado </param>
		/// <param name="remoteIP"> IP del dispositivo que notifica </param>
		/// <param name="portNr"> Port utilizado para notificar </param>
		public void OnNewInput(int error, byte input, string remoteIP, uint portNr)
		{
		}

		/// <summary>
		/// OnNewPeopleCounterEvent
		/// Metodo utilizado por el lector para notificar de nuevos conteos de personas
		/// </summary>
		/// <param name="error"> Número de error de la FEDM Library </param>
		/// <param name="counter1"> Contador de personas 1 </param>
		/// <param name="counter2"> Contador de personas 2 </param>
		/// <param name="counter3"> Contador de personas 3 </param>
		/// <param name="counter4"> Contador de personas 4 </param>
		/// <param name="remoteIP"> IP del dispositivo que notifica </param>
		/// <param name="portNr"> Port utilizado para notificar </param>
		/// <param name="busAddress"> Bus utilizado para notificar </param>
		public void OnNewPeopleCounterEvent(int error, uint counter1, uint counter2, uint counter3, uint counter4, string remoteIP, uint portNr, uint busAddress)
		{
		}

		#endregion VB_FEDM_Reader_Handling

		#region VB_Funciones_Propias

		/// <summary>
		/// BD Cache
		/// </summary>
		private void OnTimerUpdateBD(object sender, ElapsedEventArgs e)
		{
			// Only tags and forbidden zones are refreshed here. Hardware resources are loaded at
			// start-up and then changed only through resource-modified events.
			TimerUpdateBD.Stop();
			CargarRecursosBDEnCache(false);
			TimerUpdateBD.Start();
		}

		private void CargarRecursosBDEnCache(bool esInicio)
		{
			Log(TipoMensajeLog.INFO, Resources.BDCache_Cargando);

			try
			{
				if (esInicio)
				{
					CargarRecursosHardware();
				}
				CargarPersonasTags();
				CargarPersonasZonasProhibidas();

				if (esInicio)
				{
					UIConcentradoresCargarLista();
					UIAntenasCargarLista();
				}
			}
			catch (Exception ex)
			{
				Log(TipoMensajeLog.ERROR, Resources.BDCache_Carga_Error);
				Log(TipoMensajeLog.ERROR, ex.ToString());
			}

			// This success message is written even when the catch above has logged an error.
			Log(TipoMensajeLog.INFO, Resources.BDCache_Carga_Ok);
		}

		private void CargarRecursosHardware()
		{
			List<RecursoHardware> recursosHardwareTemp = new List<RecursoHardware>();

			using (BDDataContext db = new BDDataContext())
			{
				foreach (var rec in db.REC_Recursos.Where(r => r.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF || r.IDTipoRecurso == IDTIPORECURSO_ANTENA_UHF).ToList())
				{
					RecursoHardware rh = new RecursoHardware();

					if (rec.IDTipoRecurso == IDTIPORECURSO_CONCENTRADOR_UHF)
					{
						rh.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)rec.LeerConfiguracion();
					}
					else
					{
						rh.ConfigRecurso = (Antena_RenneRix)rec.LeerConfiguracion();
					}

					rh.Recurso = rec;
					rh.IDRecurso = rec.ID;
					rh.IDTipoRecurso = rec.IDTipoRecurso;
					rh.IDRecursoPadre = rec.IDRecursoPadre;
					rh.IDZona = rec.IDZona;

					recursosHardwareTemp.Add(rh);
				}
			}

			// The list is built apart and swapped in whole, so readers of ListaRecursosHardware
			// never see a half-filled list.
			ListaRecursosHardware = recursosHardwareTemp;
		}

		/// <summary>
		/// Carga los TAGs Errantes de las personas según la asignación actual
		/// </summary>
		private void CargarPersonasTags()
		{
			using (BDDataContext db = new BDDataContext())
			{
				var tableTags = db.VREC_Persona_TAGUHF_Errantes;
				// IdPersona.Value throws if the view returns a row with a null person.
				PersonasTags = (Lookup<int, string>)tableTags.ToLookup(x => x.IdPersona.Value, y => y.Tag);
			}
		}

		/// <summary>
		/// Carga las zonas prohibidas que se pueden acceder, teniendo en cuenta calendarios, etc.
		/// </summary>
		private void CargarPersonasZonasProhibidas()
		{
			using (BDDataContext db = new BDDataContext())
			{
				// Only zones whose calendar applies at load time are kept. A calendar change takes
				// effect only on the next cache refresh.
				var tableZP = db.VLOC_ZonaProhibidas.Where(x => x.CalendarioAplicaAhora != null && x.CalendarioAplicaAhora.Value == true);
				PersonasZonasProhibidas = (Lookup<int, int>)tableZP.ToLookup(x => x.IDPersona, y => y.IDZona);
			}
		}

		/// <summary>
		/// BuscarReaderOrigen
		/// Busca el reader que ha notificado en la lista de readers almacenada en el servidor
		/// </summary>
		/// <param name="remoteIP"> IP que ha publicado la notificación </param>
		/// <param name="portNr"> Puerto utilizado </param>
		/// <returns></returns>
		private ReaderModule BuscarReaderOrigen(string remoteIP, uint portNr)
		{
			// The reader is matched only by notification port, so every concentrator needs a
			// distinct PuertoReader. The IP is not used here.
			return ListaRecursosHardware_Concentradores.FirstOrDefault(rh => rh.PuertoReader == portNr)?.Reader;
		}

		private void IniciarReaderNuevaInstalacion(RecursoHardware rh)
		{
			// This takes the port after the highest-ID concentrator and skips any that are already
			// taken. Last throws when no concentrator is loaded.
			int puertoLibre = ListaRecursosHardware_Concentradores.Last().PuertoReader + 1;
			//verificamos que no exista ningún concentrador con el puerto de notificación especificado
			while (ListaRecursosHardware_Concentradores.Any(x => x.PuertoReader == puertoLibre))
			{
				puertoLibre++;
			}
			rh.IniciarReader(BufferSize, this, Ack);
		}

		private void SetConfiguracionAntenas(RecursoHardware rh)
		{
		}

		private int GetNumAntena(byte maskedNum)
		{
			// The reader reports the antenna as a one-hot bit mask, and the base-2 log turns it
			// into a 1-based connector number. For example, mask 1 gives antenna 1, mask 4 gives 2
			// + 1 = 3, and mask 8 gives antenna 4. If several bits are set, the highest one wins,
			// and a mask of 0 gives a log of negative infinity, so the cast result is not a valid
			// antenna.
			return (int)Math.Log(maskedNum, 2) + 1;
		}

		#endregion VB_Funciones_Propias

		#region VB_UI_Updates

		internal void Log(TipoMensajeLog tipo, string mensaje)
		{
			// Log and the UI helpers do nothing without a window. Invoke marshals the call onto
			// the window's thread because callers run on timer and reader threads.
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.EscribirMensaje(tipo, mensaje)));
		}

		private void UIConcentradoresCargarLista()
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Concentradores_CargarLista()));
		}

		private void UIConcentradorActualizarInfoConfiguracion(RecursoHardware con)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Concentrador_ActualizarInfoConfiguracion(con)));
		}

		private void UIConcentradorActualizarEstado(int idRecurso, bool[] estadoAntenas)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Concentrador_SetEstado(idRecurso, estadoAntenas)));
		}
		private void UIConcentradorActualizarUltimaComunicacion(int idRecurso, DateTime timestamp)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Concentrador_SetUltimaComunicacion(idRecurso, timestamp)));
		}
		private void UIConcentradorActualizarObservaciones(int idRecurso, string obs)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Concentrador_SetObservaciones(idRecurso, obs)));
		}
		private void UIAntenasCargarLista()
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Antenas_CargarLista()));
		}

		private void UIAntenasActualizarInfoConfiguracion(RecursoHardware ant)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Antena_ActualizarInfoConfiguracion(ant)));
		}
		private void UIAntenasActualizarEstado(int idRecurso, EstadosDispositivo estado)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Antena_SetEstado(idRecurso, estado)));
		}
		private void UIAntenasActualizarUltimoMensaje(int idRecurso, DateTime timestamp)
		{
			if (_Ventana != null)
				_Ventana.Invoke(new Action(() => _Ventana.Antena_SetUltimosMensajes(idRecurso, timestamp)));
		}

		private void ActualizarEstadoAntenas(string remoteIP, bool[] estadoAntenas)
		{
			var idConcentrador = ListaRecursosHardware_Concentradores.FirstOrDefault(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP)?.IDRecurso;
			if (idConcentrador != null)
			{
				foreach (RecursoHardware antena in ListaRecursosHardware_Antenas
					.Where(a => a.IDRecursoPadre == idConcentrador))
				{
					var configAntena = (Antena_RenneRix)antena.ConfigRecurso;
					var conexionAntena = configAntena.ConexionConcentrador;
					// ConexionConcentrador is 1-based and must be between 1 and 4. Any other value
					// is outside the four-element estadoAntenas array.
					UIAntenasActualizarEstado(antena.IDRecurso, estadoAntenas[conexionAntena - 1] ? EstadosDispositivo.Conectado : EstadosDispositivo.Desconectado);
				}
			}
		}

		private void ActualizarEstadoConcentrador(string remoteIP, bool[] estadoAntenas, DateTime timestamp)
		{
			var idRecursoConcentrador = ListaRecursosHardware_Concentradores.FirstOrDefault(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP)?.IDRecurso;

			if (idRecursoConcentrador != null)
			{
				UIConcentradorActualizarEstado(idRecursoConcentrador.Value, estadoAntenas);
				UIConcentradorActualizarUltimaComunicacion(idRecursoConcentrador.Value, timestamp);
			}
		}

		#endregion VB_UI_Updates

		#endregion VB_Generals.Methods
	}
}
