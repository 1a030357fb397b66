/*
 * Answers a historical query from a terminal. On a background thread it reads the alarm or task
 * notices for the requested period from the database and turns each one into an information event.
 * It sends these events one at a time through the server, then sends a closing event that carries
 * the number sent. The caller fills the public fields before calling ProcesarPeticion. Notices are
 * looked up by one patient, or, when there is none, by the terminal's room, its child zones and
 * the patients located there. A notice's performer is reported only when the requesting worker may
 * see it under the supervisor rules, checked through caches kept for the duration of one query.
 */
using BD;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PGNucleo;
using Servicio_Telefonia.PeticionesHistorico.Eventos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Servicio_Telefonia.PeticionesHistorico
{
    /// <summary>
    /// Holds one request. The caller sets the public fields, and DoWork overwrites the period
    /// fields for the four known request types.
    /// </summary>
    class PeticionHistorico
    {
        public string IdPeticion;
        /// <summary>
        /// Null or 0 means the query runs over the terminal's room instead of a single patient.
        /// GetTituloPrincipal only adds the room suffix when the value is exactly 0.
        /// </summary>
        public int? IdPaciente;
        public int IdTrabajador;
        /// <summary>
        /// The period is half-open: every date filter below uses &gt;= start and &lt; end, so the
        /// end instant itself is excluded.
        /// </summary>
        public DateTime FechaInicioPeriodo;
        public DateTime FechaFinPeriodo;
        /// <summary>
        /// Used to find the room when there is no patient, and copied onto every event that is
        /// sent.
        /// </summary>
        public int IdTerminal;
        /// <summary>
        /// Int value of PeticionType. In DoWork any value that is not one of the two alarm types
        /// goes down the task branch.
        /// </summary>
        public int TipoPeticion;

        private Thread _Hebra;
        /// <summary>
        /// Read only at the top of the loop in DoWork. Setting it after the single pass has started
        /// does not stop the events of that pass.
        /// </summary>
        private bool Cancelar;

        public PGIContenedorServidor Servidor;
        public PGServicio ServicioTelefonia;

        /// <summary>
        /// Used for the titles; FormatoFechaHora is used for the event dates.
        /// </summary>
        private readonly string FormatoFecha = "dd/MM/yyyy";
        private readonly string FormatoFechaHora = "dd/MM/yyyy HH:mm";

        /// <summary>
        /// Action type that links a task notice to a patient in GetAvisosPaciente. Alarms use
        /// Resuelto instead.
        /// </summary>
        private const int IdTipoAccionTarea = 2;


        /// <summary>
        /// Resets the cancel flag and starts a new thread on every call. The instance passes itself
        /// as the thread argument, so DoWork works on this same object's fields.
        /// </summary>
        public void ProcesarPeticion()
        {
            Cancelar = false;
            _Hebra = new Thread(DoWork);
            _Hebra.Start(this);
        }



        /// <summary>
        /// Runs on the thread started by ProcesarPeticion. It fixes the period, reads and sends all
        /// events in one pass, then always sends the end event.
        /// </summary>
        private void DoWork(object objeto)
        {
            PeticionHistorico peticion = (PeticionHistorico)objeto;
            switch (peticion.TipoPeticion)
            {
                case (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasHoy:
                case (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasHoy:
                    // For a run on day D, "today" becomes [D 00:00, D+1 00:00) and "yesterday"
                    // becomes [D-1 00:00, D 00:00). Any other type keeps the period the caller
                    // set.
                    FechaInicioPeriodo = DateTime.Today;
                    FechaFinPeriodo = DateTime.Today.AddDays(1);
                    break;
                case (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasAyer:
                case (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasAyer:
                    FechaInicioPeriodo= DateTime.Today.AddDays(-1);
                    FechaFinPeriodo = DateTime.Today;
                    break;
            }

            int numeroItemsEnviados = 0;
            // Both branches end in break, so the body runs at most once. If CancelarPeticion
            // already set the flag, nothing is read and the end event reports 0.
            while (!Cancelar)
            {
                // leer datos y enviarlos poco a poco
                if (peticion.TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasHoy || peticion.TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasAyer)
                {
                    // The whole list is built before anything is sent, so the database context is
                    // already disposed while the events go out.
                    List<EventoInformacionAlarma> eventos = GetHistoricoAlarmas(IdTrabajador, IdPaciente, IdTerminal, FechaInicioPeriodo, FechaFinPeriodo);
                    foreach (EventoInformacionAlarma evento in eventos)
                    {
                        // The request id and terminal are stamped on each event so it can be
                        // matched to this request.
                        evento.IdPeticion = peticion.IdPeticion;
                        evento.IdTerminal = peticion.IdTerminal;
                        Servidor.EnviarEvento(ServicioTelefonia, evento);
                        numeroItemsEnviados++;
                    }
                    break;

                }
                else
                {
                    List<EventoInformacionTarea> eventos = GetHistoricoTareas(IdTrabajador, IdPaciente, IdTerminal, FechaInicioPeriodo, FechaFinPeriodo);
                    foreach (EventoInformacionTarea evento in eventos)
                    {
                        evento.IdPeticion = peticion.IdPeticion;
                        evento.IdTerminal = peticion.IdTerminal;
                        Servidor.EnviarEvento(ServicioTelefonia, evento);
                        numeroItemsEnviados++;
                    }
                    break;
                }
            }

           
            // Terminar, enviar evento conforme acabamos
            EventoFinPeticionHistorico evFin = new EventoFinPeticionHistorico();
            // Sent in every case, including after cancellation or when the list is empty.
            // NumRegistrosPeticion is the number of events sent above.
            evFin.IdPeticion = peticion.IdPeticion;
            evFin.IdTerminal = peticion.IdTerminal;
            evFin.NumRegistrosPeticion = numeroItemsEnviados;
            Servidor.EnviarEvento(ServicioTelefonia, evFin);
        }

        /// <summary>
        /// Only sets the flag, and only if a thread was started. It neither waits for nor aborts
        /// the thread.
        /// </summary>
        public void CancelarPeticion()
        {
            if (_Hebra != null)
            {
                Cancelar = true;
            }
        }


        /// <summary>
        /// The date shown is FechaInicioPeriodo. DoWork overwrites it for the four known types, so
        /// the result depends on whether DoWork has already set it.
        /// </summary>
        public string GetTituloPrincipal()
        {
            string titulo;
            if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasHoy)
            {
                titulo = string.Format("ALARMAS ATENDIDAS HOY ({0})", FechaInicioPeriodo.ToString(FormatoFecha));
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasAyer)
            {
                titulo = string.Format("ALARMAS ATENDIDAS AYER ({0})", FechaInicioPeriodo.ToString(FormatoFecha));
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasHoy)
            {
                titulo = string.Format("TAREAS REALIZADAS HOY ({0})", FechaInicioPeriodo.ToString(FormatoFecha));
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasAyer)
            {
                titulo = string.Format("TAREAS REALIZADS AYER({0})", FechaInicioPeriodo.ToString(FormatoFecha));
            }
            else
            {
                // Unknown types return here, so they never get the room suffix.
                return "CONSULTA DESCONOCIDO";
            }

            // A null IdPaciente compares false here. Only an explicit 0 is treated as a room query
            // in the title, although the queries treat null and 0 alike.
            if(IdPaciente == 0)
            {
                titulo += " EN LA HABITACIÓN";
            }
            return titulo;
        }

        /// <summary>
        /// Short label per type, with a fixed text for unknown types.
        /// </summary>
        public string GetTituloSecundario()
        {
            if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasHoy)
            {
                return "Alarmas (Hoy)";
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.AlarmasPulsadasAyer)
            {
                return "Alarmas (Ayer)";
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasHoy)
            {
                return "Tareas  (Hoy)";
            }
            else if (TipoPeticion == (int)PGIPeticionesHistorico.PeticionHistoricalPeticion.PeticionType.TareasRealizadasAyer)
            {
                return "Tareas (Ayer)";
            }
            else
            {
                return "Consulta desconocida";
            }
        }

        /// <summary>
        /// Builds one event per visible alarm notice. The data comes from the notice's first
        /// firing: its actions give the dates, the patient, the performer and the reason. The
        /// patient and worker lists serve as name caches for the whole query.
        /// </summary>
        private List<EventoInformacionAlarma> GetHistoricoAlarmas(int idTrabajador, int? idPaciente, int idTerminal, DateTime inicio, DateTime fin)
        {
            List<EventoInformacionAlarma> eventos = new List<EventoInformacionAlarma>();
            using (var conexionDatos = new BDDataContext())
            {

                // CABECERA TÉCNICO
                bool esSupervisorGlobal = false;
                // Together with esSupervisorGlobal, this decides in EsSupervisado which performers
                // the requester may see.
                List<int> supervisaSoloGrupos = EsSupervisor(conexionDatos, idTrabajador, out esSupervisorGlobal);
                int? idHabitacion = null;

                List<ParCombo> pacientes = new List<ParCombo>();
                // Filled by EsSupervisado with visible workers (name, id), and read afterwards to
                // get the worker's name.
                List<ParCombo> trabajadoresSupervisados = new List<ParCombo>();
                // Ids already judged not visible, so they are not looked up again.
                List<int> trabajadoresNoSupervisadosId = new List<int>();

                List<SBA_Aviso> avisos = new List<SBA_Aviso>();
                if (idPaciente.HasValue && idPaciente.Value != 0)
                {
                    avisos = GetAvisosPaciente(conexionDatos, idPaciente.Value, (int)SAAvisos.TipoAviso.Alarma, inicio, fin);
                }
                else
                {
                    // Also returns the room id, which is needed to list the patients located in
                    // it.
                    avisos = GetAvisosHabitacion(conexionDatos, idTerminal, (int)SAAvisos.TipoAviso.Alarma, inicio, fin, out idHabitacion);

                    // cargamos los pacientes que hay para mostrar como asociados
                    var pacientesEnHabitacion =  conexionDatos.PLA_LeerClientesEnZona(idHabitacion).Select(x => x.IDCliente).Cast<int>().ToList();
                    // These patients are both the name cache and the source of extra notices. Each
                    // one's own alarms are added below, even when they were raised outside the
                    // room's zones.
                    pacientes = conexionDatos.PAC_Personas.Where(x => pacientesEnHabitacion.Contains(x.ID)).Select(x => new ParCombo(x.NombreCompleto, x.ID)).ToList();
                    foreach (var paciente in pacientes)
                    {
                        avisos.AddRange(GetAvisosPaciente(conexionDatos, (int)paciente.Valor, (int)SAAvisos.TipoAviso.Alarma, inicio, fin));
                    }
                    // Removes notices that were found both through the zone and through a patient.
                    avisos = avisos.Distinct().ToList();
                }

                // Numbers only the events actually added, starting at 1. A notice hidden by
                // EsSupervisado does not use up a number.
                int contador = 1;
                foreach (SBA_Aviso aviso in avisos)
                {


                    // datos simples
                    EventoInformacionAlarma evento = new EventoInformacionAlarma();

                    // Only the first firing is read for alarms; a notice with no firings gives an
                    // empty action list.
                    var acciones = aviso.SBA_DisparoAvisos.Take(1).SelectMany(d => d.SBA_AccionRealizadas).ToList();

                    // Alarms use the notice's creation date as the firing date, not the date of a
                    // firing.
                    evento.FechaDisparo = aviso.FechaCreacion.ToString("dd/MM/yyyy HH:mm");
                    // Each date is the first action of that type in the first firing. It stays
                    // null when no such action exists.
                    evento.FechaAceptacion = acciones.FirstOrDefault(x => x.IDTipoAccion == (int)SAAvisos.Acciones.Aceptado)?.Fecha.ToString(FormatoFechaHora);
                    evento.FechaAtencion = acciones.FirstOrDefault(x => x.IDTipoAccion == (int)SAAvisos.Acciones.AtencionRealizada)?.Fecha.ToString(FormatoFechaHora);
                    evento.FechaCodificacion = acciones.FirstOrDefault(x => x.IDTipoAccion == (int)SAAvisos.Acciones.Resuelto)?.Fecha.ToString(FormatoFechaHora);
                    evento.Observaciones = acciones.FirstOrDefault(x => x.IDTipoAccion == (int)SAAvisos.Acciones.Resuelto)?.Observaciones;
                    // The patient comes from the resolving action's reference or, when there is no
                    // resolving action, from the notice's own reference.
                    int? idReferencia = GetIdReferenciaAviso(aviso.SBA_DisparoAvisos.FirstOrDefault());
                    evento.Paciente = "Paciente no asignado";
                    // The local list is checked first. A patient found only in the database is
                    // added to the list so that later notices skip the query. If the id matches no
                    // person, the text stays "Paciente no asignado".
                    if (idReferencia.HasValue)
                    {
                        var paciente = pacientes.FirstOrDefault(x => (int)x.Valor == idReferencia.Value);
                        if (paciente == null)
                        {
                            var pacienteBd = conexionDatos.PAC_Personas.FirstOrDefault(x => x.ID == idReferencia.Value);
                            if (pacienteBd != null)
                            {
                                evento.Paciente = pacienteBd.NombreCompleto;
                                var parPaciente = new ParCombo(pacienteBd.NombreCompleto, pacienteBd.ID);
                                pacientes.Add(parPaciente);
                            }
                        }
                        else
                        {
                            evento.Paciente = paciente.Texto;
                        }
                            
                    }

                    int? idRealizado = GetIdRealizadoAviso(aviso.SBA_DisparoAvisos.FirstOrDefault());
                    // A firing with no worker performer becomes id 0. A requester who is neither a
                    // global supervisor nor a group supervisor then sees it only if their own id
                    // is 0.
                    int idRealizador = idRealizado.HasValue ? idRealizado.GetValueOrDefault() : 0;
                    bool esVisible = EsSupervisado(conexionDatos, idRealizador, trabajadoresSupervisados, trabajadoresNoSupervisadosId, idTrabajador, esSupervisorGlobal, supervisaSoloGrupos);
                    // Hidden notices are dropped before any name or reason is filled in.
                    if (!esVisible) continue;

                    // For a visible performer with no person record, EsSupervisado cached ("", 0),
                    // so the worker text is empty rather than "Trabajador no asignado".
                    var realizador = trabajadoresSupervisados.FirstOrDefault(x => (int)x.Valor == idRealizador);
                    if (realizador != null)
                    {
                        evento.Trabajador = realizador.Texto;
                    }
                    else
                    {
                        evento.Trabajador = "Trabajador no asignado";
                    }

                    // The reason comes from the first firing's action with the highest action
                    // type. It is null when that action has no reason.
                    var motivo = GetMotivoAviso(aviso.SBA_DisparoAvisos.FirstOrDefault());
                    if (motivo != null)
                    {
                        // info básica
                        evento.Motivo = motivo.Nombre;
                        evento.IdImagenMotivo = motivo.ID;


                        // parámetros
                        evento.NombreParametros = new List<string>();
                        evento.ValorParametros = new List<string>();

                        // Only parameters with a value are sent. The name and value lists are
                        // filled together, so index i in one matches index i in the other.
                        foreach (var parametro in motivo.ListaParametros.Where(x => x.Valor != null))
                        {
                            evento.NombreParametros.Add(parametro.Nombre);
                            evento.ValorParametros.Add(parametro.InfoValorParametro);
                        }


                    }
              
                    evento.Contador = contador++;
                    eventos.Add(evento);
                }
            }

            return eventos;
        }

        /// <summary>
        /// Returns at most one group: the worker's own type id, when the worker is a local
        /// supervisor. An unknown worker gives an empty list and not global.
        /// </summary>
        private List<int> EsSupervisor(BDDataContext conexionDatos, int idTrabajador, out bool esSupervisorGlobal)
        {
            esSupervisorGlobal = false;
            List<int> trabajadoresSupervisadosId = new List<int>();
            // comprobar si la persona id es supervisor
            // si es supervisor local crear lista de los grupos que supervisa
            var trabajador = conexionDatos.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idTrabajador);
            if (trabajador == null) return trabajadoresSupervisadosId;

            esSupervisorGlobal = trabajador.EsSupervisorGlobal;
            if (trabajador.EsSupervisorLocal)
            {
                var tipoTrabajador = trabajador.GetTipoTrabajador().ID;
                trabajadoresSupervisadosId.Add(tipoTrabajador);
            }

            return trabajadoresSupervisadosId;
        }



        /// <summary>
        /// Decides whether the performer idTrabajador is visible to the requester and records the
        /// answer in one of the two caches. Later calls for the same id return without querying: a
        /// cached visible id returns true and a cached hidden id returns false.
        /// </summary>
        private bool EsSupervisado(BDDataContext conexionDatos, int idTrabajador, List<ParCombo> trabajadoresSupervisados, List<int> trabajadoresNoSupervisados, int idSolicitante,  bool solicitanteSupervisorGlobal, List<int> gruposSupervisadosSolicitante ) 
        {
            if(trabajadoresSupervisados.FirstOrDefault(x => (int)x.Valor == idTrabajador) != null)
            {
                // no hacemos la comprobación si está
                return true;
            }


            // A hidden id stays hidden for the rest of the query, even if the rules would not
            // change.
            if (trabajadoresNoSupervisados.Where(x => x == idTrabajador).Count() != 0)
            {
                // si está en la lista de no supervisados dejamos de comprobar porque normalmente será un técnico que no nos interesa
                return false;
            }


            bool esSupervisado = false;

            // A global supervisor sees every performer. A requester with no groups sees only their
            // own work. Otherwise the performer's worker type must be one of the supervised
            // groups.
            if (solicitanteSupervisorGlobal)
            {
                esSupervisado = true;
            }
            else if(gruposSupervisadosSolicitante.Count() == 0)
            {
                // SI no es un supervisor global y no supervisa a ningún grupo concreto, entonces solo nos puede interesar lo nuestro
                esSupervisado = (idTrabajador == idSolicitante);
            }
            else
            {
                // sacamos el tipo de trabajador que es
                var trabajadorAComparar = conexionDatos.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idTrabajador);
                // A performer who is not a worker is never visible under group supervision and
                // ends up in the hidden cache.
                if (trabajadorAComparar != null)
                {
                    int idTipoTrabajador = trabajadorAComparar.GetTipoTrabajador().ID;
                    //  si está como supervisado añadir a la lista
                    if (gruposSupervisadosSolicitante.Where(x => x == idTipoTrabajador).Count() != 0)
                    {
                        esSupervisado = true;
                    }
                }
            }

            // The cache entry holds the person's full name. If the person lookup fails, the entry
            // is ("", 0), so a later search by the real id does not find it.
            if(esSupervisado)
            {
                var trabajador = conexionDatos.PAC_Personas.FirstOrDefault(x => x.ID == idTrabajador);
                if (trabajador != null)
                {
                    ParCombo parTrabajadorSupervisado = new ParCombo(trabajador.NombreCompleto, trabajador.ID);
                    trabajadoresSupervisados.Add(parTrabajadorSupervisado);
                }
                else
                {
                    ParCombo parTrabajadorSupervisado = new ParCombo("", 0);
                    trabajadoresSupervisados.Add(parTrabajadorSupervisado);
                }

            }
            else
            {
                trabajadoresNoSupervisados.Add(idTrabajador);
            }

            return esSupervisado;
        }

        /// <summary>
        /// Unlike alarms, each matching firing of a notice becomes its own event, and the data is
        /// taken from that firing rather than from the first one. In the room case the patients
        /// located there are used only as a name cache; their own tasks are not added.
        /// </summary>
        private List<EventoInformacionTarea> GetHistoricoTareas(int idTrabajador, int? idPaciente, int idTerminal, DateTime inicio, DateTime fin)
        {
            List<EventoInformacionTarea> eventos = new List<EventoInformacionTarea>();
            using (var conexionDatos = new BDDataContext())
            {
                // CABECERA TÉCNICO
                bool esSupervisorGlobal = false;
                List<int> supervisaSoloGrupos = EsSupervisor(conexionDatos, idTrabajador, out esSupervisorGlobal);
                int? idHabitacion = null;

                List<SBA_Aviso> avisos = new List<SBA_Aviso>();
                List<ParCombo> pacientes = new List<ParCombo>();
                List<ParCombo> trabajadoresSupervisados = new List<ParCombo>();
                List<int> trabajadoresNoSupervisadosId = new List<int>();
                if (idPaciente.HasValue && idPaciente.Value != 0)
                {
                    avisos = GetAvisosPaciente(conexionDatos, idPaciente.Value, (int)SAAvisos.TipoAviso.Tarea, inicio, fin);
                }
                else
                {
                     avisos = GetAvisosHabitacion(conexionDatos, idTerminal, (int)SAAvisos.TipoAviso.Tarea, inicio, fin, out idHabitacion);

                    // cargamos los pacientes que hay para mostrar como asociados
                  

                    var pacientesEnHabitacion = conexionDatos.PLA_LeerClientesEnZona(idHabitacion).Select(x => x.IDCliente).Cast<int>().ToList();
                    pacientes = conexionDatos.PAC_Personas.Where(x => pacientesEnHabitacion.Contains(x.ID)).Select(x => new ParCombo(x.NombreCompleto, x.ID)).ToList();
                }

                    int contador = 1;
                // Only firings that are not Vivo and fall in [inicio, fin) produce events. A
                // notice with three such firings gives three events with consecutive Contador
                // values.
                foreach (SBA_Aviso aviso in avisos)
                {

                    // comprobamos tipo de disparo para ver si es en el tiempo que queremos
                    foreach (var disparo in aviso.SBA_DisparoAvisos.Where(x => !x.Vivo && x.Fecha >= inicio && x.Fecha < fin))
                    {
                        EventoInformacionTarea evento = new EventoInformacionTarea();
                        // Only this firing's actions are read, so repeated firings of one notice
                        // keep separate dates and notes.
                        var acciones = disparo.SBA_AccionRealizadas.ToList();



                        evento.FechaDisparo = disparo.Fecha.ToString(FormatoFechaHora);
                        // Falls back to the firing date. A firing with no actions shows the same
                        // text for both dates.
                        evento.FechaCodificacion = acciones.FirstOrDefault()?.Fecha.ToString(FormatoFechaHora) ?? evento.FechaDisparo;
                    

                     
                        // Taken from the first action whatever its type, whereas alarms use the
                        // resolving action.
                        evento.Observaciones = acciones.FirstOrDefault()?.Observaciones;






                        // Same patient and performer resolution as for alarms, applied to this
                        // firing.
                        int? idReferencia = GetIdReferenciaAviso(disparo);
                        evento.Paciente = "Paciente no asignado";
                        if (idReferencia.HasValue)
                        {
                            var paciente = pacientes.FirstOrDefault(x => (int)x.Valor == idReferencia.Value);
                            if (paciente == null)
                            {
                                var pacienteBd = conexionDatos.PAC_Personas.FirstOrDefault(x => x.ID == idReferencia.Value);
                                if (pacienteBd != null)
                                {
                                    evento.Paciente = pacienteBd.NombreCompleto;
                                    var parPaciente = new ParCombo(pacienteBd.NombreCompleto, pacienteBd.ID);
                                    pacientes.Add(parPaciente);
                                }
                            }
                            else
                            {
                                evento.Paciente = paciente.Texto;
                            }
                        }

                        int? idRealizado = GetIdRealizadoAviso(disparo);
                        int idRealizador = idRealizado.HasValue ? idRealizado.GetValueOrDefault() : 0;
                        bool esVisible = EsSupervisado(conexionDatos, idRealizador, trabajadoresSupervisados, trabajadoresNoSupervisadosId, idTrabajador, esSupervisorGlobal, supervisaSoloGrupos);
                        // Skipped firings do not advance the counter.
                        if (!esVisible) continue;


                        var realizador = trabajadoresSupervisados.FirstOrDefault(x => (int)x.Valor == idRealizador);
                        if (realizador != null)
                        {
                            evento.Trabajador = realizador.Texto;
                        }
                        else
                        {
                            evento.Trabajador = "Trabajador no asignado";
                        }

                        // Reason from this firing's action with the highest action type, as for
                        // alarms.
                        var motivo = GetMotivoAviso(disparo);
                        if (motivo != null)
                        {
                       

                            // principal
                            evento.Motivo = motivo.Nombre;
                            evento.IdImagenMotivo = motivo.ID;


                            // parámetros
                            evento.NombreParametros = new List<string>();
                            evento.ValorParametros = new List<string>();

                            foreach (var parametro in motivo.ListaParametros.Where(x => x.Valor != null))
                            {
                                evento.NombreParametros.Add(parametro.Nombre);
                                evento.ValorParametros.Add(parametro.InfoValorParametro);
                            }
              
                        }
                        evento.Contador = contador++;
                        eventos.Add(evento);
                    }
                }
            }

            return eventos;
        }







        /// <summary>
        /// Joins two sources: notices that reference the patient directly, and notices that have an
        /// action of the chosen type referring to the patient. Both must not be Vivo, must be of
        /// the given notice type and must have a creation date in [inicio, fin).
        /// </summary>
        private List<SBA_Aviso> GetAvisosPaciente(BDDataContext dc, int idPaciente, int idTipoAviso, DateTime inicio, DateTime fin)
        {

            List<SBA_Aviso> eventos = new List<SBA_Aviso>();
            // Alarms are matched through their resolving action, tasks through IdTipoAccionTarea.
            int idTipoAccion = idTipoAviso == (int)SAAvisos.TipoAviso.Alarma ? (int)SAAvisos.Acciones.Resuelto : IdTipoAccionTarea;
            eventos = dc.SBA_Avisos.Where(x => !x.Vivo && x.IDTipoAviso == idTipoAviso && x.IDReferencia == idPaciente && x.FechaCreacion >= inicio && x.FechaCreacion < fin).ToList();
            eventos.AddRange(dc.SBA_AccionRealizadas.Where(x => x.IDTipoAccion == idTipoAccion && x.IDReferencia == idPaciente ).Select(x => x.SBA_DisparoAviso.SBA_Aviso).Where(x => !x.Vivo && x.IDTipoAviso == idTipoAviso && x.FechaCreacion >= inicio && x.FechaCreacion < fin));
            // A notice found by both sources appears once.
            return eventos = eventos.Distinct().ToList();

        }

        /// <summary>
        /// Without a room for the terminal, it returns an empty list and idHabitacion stays null.
        /// Here the filter is on any firing date in the period and on zone, not on the notice's
        /// Vivo flag or creation date, which the patient path uses.
        /// </summary>
        private List<SBA_Aviso> GetAvisosHabitacion(BDDataContext dc, int idTerminal, int idTipoAviso, DateTime inicio, DateTime fin, out int? idHabitacion )
        {
            List<SBA_Aviso> eventos = new List<SBA_Aviso>();
            idHabitacion = GetIdHabitacionTerminal(idTerminal, dc);
            if (idHabitacion != null)
            {
                // Child zones with null ids are dropped before the cast. The room itself is added
                // so that notices raised directly in it also match.
                var zonasHija = dc.PLA_LeerZonasHijas(idHabitacion).Select(x => x.IDZona).Where(x => x != null).Cast<int>().ToList();
                zonasHija.Add(idHabitacion.Value);

               

                eventos = dc.SBA_Avisos.Where(x => x.IDTipoAviso == idTipoAviso && x.IDZona.HasValue && zonasHija.Contains(x.IDZona.Value) && x.SBA_DisparoAvisos.Any(d => d.Fecha >= inicio && d.Fecha < fin)).ToList();

                   

                    eventos = eventos.Distinct().ToList();

               
            }

            return eventos;

        }








        /// <summary>
        /// If a resolving action exists, only its reference counts: a non-patient reference gives
        /// null without falling back to the notice. Without a resolving action, the notice's own
        /// reference is used if it is a patient.
        /// </summary>
        private int? GetIdReferenciaAviso(SBA_DisparoAviso disparo)
        {
            if (disparo == null) return null;


            var accion = disparo.SBA_AccionRealizadas.FirstOrDefault(x => x.IDTipoAccion == (int)SAAvisos.Acciones.Resuelto);
            if (accion != null)
            {
                if (accion.IDTipoReferencia == (int)SAAvisos.TipoReferencia.Paciente)
                {
                    return accion.IDReferencia;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (disparo.SBA_Aviso.IDTipoReferencia == (int)SAAvisos.TipoReferencia.Paciente)
                {
                    return disparo.SBA_Aviso.IDReferencia;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks only at the action with the highest type id, since the loop returns on the first
        /// non-null action. If that action's performer is not a worker, the result is null even
        /// when a lower action has a worker.
        /// </summary>
        private int? GetIdRealizadoAviso(SBA_DisparoAviso disparo)
        {
            if (disparo == null) return null;

            foreach (var accionRealizada in disparo.SBA_AccionRealizadas.OrderByDescending(x => x.IDTipoAccion))
            {
                if (accionRealizada != null)
                {
                    if (accionRealizada.IDTipoRealizador == (int)SAAvisos.TipoRealizador.Trabajador)
                    {
                        return accionRealizada.IDRealizador;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return null;
        }





        /// <summary>
        /// Same rule as GetIdRealizadoAviso: only the highest action type is read, and null is
        /// returned when that action carries no reason.
        /// </summary>
        private SAMotivoCodificacion GetMotivoAviso( SBA_DisparoAviso disparo)
        {
            if (disparo == null) return null;


            foreach (var accionRealizada in disparo.SBA_AccionRealizadas.OrderByDescending(x => x.IDTipoAccion))
            {
                if(accionRealizada != null)
                {
                   if(accionRealizada.SBA_TipoMotivoAccion != null)
                    {
                        return SAMotivoCodificacion.DeBD(accionRealizada.SBA_TipoMotivoAccion, new UsoDelTipoMotivoAccion(disparo), false);
                    }
                    else
                    {
                          return null;
                    }

                }
            }
            return null;
          

        }



        /// <summary>
        /// Maps the terminal to the zone its resource is in, then to that zone's parent room. If
        /// there is no parent room, the zone itself is used. It returns null when there is no
        /// resource or the resource has no zone.
        /// </summary>
        private int? GetIdHabitacionTerminal(int idTerminal, BDDataContext dc)
        {
            REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal);
            if (recurso == null) return null;
            if (!recurso.IDZona.HasValue) return null;

            int? idZonaPadre = dc.PLA_LeerHabitacionPadreDeZona(recurso.IDZona);
            return idZonaPadre ?? recurso.IDZona;
        }
    }
}
