/*
 * Runs a service that keeps a list of console objects, one for each resource of type -66 that has
 * a zone and at least one matching terminal. Each console holds the terminals of type -44 whose
 * zone lies under its own zone, plus the clients of that zone's rooms. The list is built on start
 * and rebuilt whenever a resource of either type is modified or a process-change notification
 * arrives. Each rebuild first closes the existing consoles' connections, and stopping the service
 * closes them too. Log and connection messages reach the F390 window through Invoke.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using PGNucleo;
using PAComun;
using BD;
using BD;

namespace Servicio_IntegracionNX0390
{
    public class Servicio_IntegracionNX0390 : PGServicio
    {
        #region Eventos SAP81

        /// <summary>
        /// Hands the event straight to the server, with this service as the sender.
        /// </summary>
        public void EjecutarCodificacion(PAComun.SistemaAvisos.SAEvento_RealizarAccion ev)
        {
            Servidor.EnviarEvento(this, ev);
        }

        #endregion

        #region "Variables globales"
        /// <summary>
        /// Consoles currently in use; ActualizaLista clears and refills this same list object
        /// rather than assigning a new one.
        /// </summary>
        private List<NX0390MA> _Lista390 = new List<NX0390MA>();
        public List<NX0390MA> Lista390
        {
            get { return _Lista390; }
            set { _Lista390 = value; }
        }
        #endregion
        #region Definiciones generales

        public override int IDServicio { get { return 34; } }
        public override string Nombre { get { return Servicio_Integracion390.Properties.Resources.ServicioDeIntegracionDeNX0390; } }
        public override string Descripcion { get { return Servicio_Integracion390.Properties.Resources.Desc; } }

        public override System.Drawing.Image Imagen { get { return PAComun.Properties.Resources.Servicio_IntegracionNX0390; } }
        /// <summary>
        /// Only events of these two classes reach OnProcesarEvento.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion { get { return new List<Type>() { typeof(PAComun.Clases.PAEvento_NotificacionCambio), typeof(PAComun.Clases.PAEvento_RecursoModificado) }; } }
        public override bool RequiereLicencia { get { return true; } }
        protected override Type ClaseVentana { get { return typeof(F390); } }
        #endregion

        #region Eventos

        protected override void OnIniciar()
        {
            Log("NX390", "Servicio iniciado");
            // Building the list at start opens the consoles before any event arrives.
            ActualizaLista();
        }

        protected override void OnFinalizar()
        {
            // Closes every console's connection on stop; the list itself is left as it is.
            foreach (NX0390MA mainonta in _Lista390)
            {
                mainonta.CierraConexion();
            }
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            PAComun.Clases.PAEvento_RecursoModificado cambiorecurso = evento as PAComun.Clases.PAEvento_RecursoModificado;
            if (cambiorecurso != null)
            {
                // Type -66 resources become consoles and type -44 resources become their
                // terminals, so a change to either kind needs a full rebuild.
                if ((int)cambiorecurso.IDTipoRecurso == -66 || (int)cambiorecurso.IDTipoRecurso == -44)
                {
                    // se modifica un recurso de tipo 390 hay que actualizar
                    ActualizaLista();
                    // Ends handling here, so the notification check below is skipped for this
                    // event.
                    return;
                }
            }
            PAComun.Clases.PAEvento_NotificacionCambio cambio = evento as PAComun.Clases.PAEvento_NotificacionCambio;
            if (cambio != null)
            {
                // Any other notification type leaves the list untouched.
                if (cambio.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.CambioProcesos)
                {
                    ActualizaLista();
                }
            }
        }
        #endregion


        #region "Log para escribir en lab Interoperabilidades"

        /// <summary>
        /// Invoke runs the call on the window's thread and waits for it to finish, so this can be
        /// called from any thread.
        /// </summary>
        public void Log(string consola, string texto)
        {
            (Ventana as F390).Invoke(new Action(() => (Ventana as F390).Log(consola, texto)));
        }
        public void Conexion(string consola, string padre, string texto)
        {
            (Ventana as F390).Invoke(new Action(() => (Ventana as F390).Conexion(consola, padre, texto)));
        }

        #endregion
        #region Crear la lista de las consolas y los recursos

        /// <summary>
        /// Reads consoles and terminals from the database, closes and clears the current consoles,
        /// then creates one console per resource, attaches terminals and clients, and keeps only
        /// consoles that got a terminal.
        /// </summary>
        private void ActualizaLista()
        {

            using (BDDataContext bd = new BDDataContext())
            {
                // Only consoles with a zone are read; terminals are read whatever their zone and
                // matched to each console below.
                List<REC_Recurso> lista = bd.REC_Recursos.Where(x => x.IDTipoRecurso == -66 && x.IDZona != null).ToList();
                List<REC_Recurso> terminales = bd.REC_Recursos.Where(x => x.IDTipoRecurso == -44).ToList();
                // Static lists shared by all consoles, holding the motives for action types 5 and
                // 2; they are reloaded on every rebuild.
                NX0390MA.avisos = bd.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == 5).ToList();
                NX0390MA.tareas = bd.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == 2).ToList();
                // Cierro las consolas
                foreach (NX0390MA mainonta in _Lista390)
                {
                    mainonta.CierraConexion();
                }
                // Connections are closed before clearing, so no dropped console stays open.
                _Lista390.Clear();
                foreach (REC_Recurso recurso in lista)
                {
                    NX0390MA nueva;
                    // The cast expects every type -66 resource to carry an NX0390MA configuration.
                    PAComun.ConfiguracionRecursosXML.NX0390MA config = (PAComun.ConfiguracionRecursosXML.NX0390MA)recurso.LeerConfiguracion();
                    nueva = new NX0390MA(config.IP, this);

                    nueva.idRecurso = recurso.ID;
                    nueva.botonAlarma = config.PermitirAlarmas;
                    nueva.presenciaTarjeta = config.PresenciaConTarjeta;
                    nueva.presenciaVerde = config.PresenciaConBotonVerde;
                    nueva.alarmaAudio = config.AlarmasConAudio;
                    PLA_Zona zonaconsola = recurso.PLA_Zona;
                    if (zonaconsola != null)
                    {
                        nueva.zona = zonaconsola.Nombre;
                        nueva.IDZona = zonaconsola.ID;

                        foreach (REC_Recurso terminal in terminales)
                        {
                            PLA_Zona zonaterminal = terminal.PLA_Zona;
                            PAComun.ConfiguracionRecursosXML.NX0015 config15 = (PAComun.ConfiguracionRecursosXML.NX0015)terminal.LeerConfiguracion();


                            if (zonaterminal != null)
                            {
                                // A terminal joins the console when the console's zone is found
                                // among its zone's parents; for zones A > B > C, a terminal in C
                                // joins consoles in both A and B.
                                if (terminal.PLA_Zona.ExisteZonaEnPadres(zonaconsola))
                                {
                                    // Zone IDs stay unique even when several terminals share a
                                    // zone, while each terminal is added once per resource.
                                    if (!nueva.listaZonas.Contains(zonaterminal.ID))
                                    {
                                        nueva.listaZonas.Add(zonaterminal.ID);
                                    }
                                    TerminalEsclavo a = new TerminalEsclavo(config15.IP, nueva);
                                    nueva.terminales.Add(a);
                                }
                            }
                        }

                    }
                    // Returns the person IDs of the patients in the rooms of the console's zone.
                    List<int> lc = zonaconsola.ListaPacientesHabitacion(bd);


                    // A console with no terminals is not added, so it stays out of the list.
                    if (nueva.terminales.Count > 0)
                    {
                        foreach (int p in lc)
                        {
                            // A failure for one person, such as no client row or no current place,
                            // is swallowed, so that person is left out and the rest are still
                            // added.
                            try
                            {
                                NX0390MA.Cliente cliente = new NX0390MA.Cliente();
                                CLI_Cliente c = bd.CLI_Clientes.FirstOrDefault(x => x.IDPersona == p);
                                cliente.persona = c.PAC_Persona;
                                cliente.NombrePlaza = c.PlazaActual().PLA_Plaza.Nombre;
                                nueva.clientes.Add(cliente);
                            }
                            catch
                            {

                            }
                        }

                        _Lista390.Add(nueva);
                    }
                    else
                    {
                        nueva.terminales.Clear();
                        nueva = null;
                    }
                }
            }
        }
        #endregion
    }
}
