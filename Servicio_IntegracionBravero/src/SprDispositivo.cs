/*
 * Builds the data sent to a Suprema device and stores the events it returns, with the Accesos flag
 * choosing between access-control and attendance handling. In access mode LeerGruposBaseDatos
 * reads this resource's profile links and fills schedules, groups and users in one pass, so
 * LeerUsuariosBaseDatos only reports counts and needs that call to have run first. Otherwise one
 * always-open schedule and group 1 are used, and users come from the person-card view. Downloaded
 * events become access rows or attendance punches, queued on a shared data context and committed
 * together with the next event index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DispositivoSupremaLib;
using PAComun;
using BD;

namespace Servicio_IntegracionBravero
{
    class SprDispositivo : SprDispositivoBasico
    {
        /// <summary>
        /// Chooses the mode: true writes access records and builds per-calendar schedules, false
        /// writes attendance punches with one open schedule.
        /// </summary>
        bool _Accesos; 
        public bool Accesos
        {
            get { return _Accesos; }
            set { _Accesos = value; }
        }
        /// <summary>
        /// In access mode this does nothing, since LeerGruposBaseDatos builds the schedules;
        /// otherwise the list holds one always-access schedule with id 1, which the fixed group 1
        /// points to.
        /// </summary>
        public override bool LeerHorariosBaseDatos()
        {
            bool resultado = true;
            if (!_Accesos)
            {
                _HorariosBaseDatos = new List<SprHorario>();
                SprHorario horario;

                horario = new SprHorario();
                _HorariosBaseDatos.Add(horario);
                horario.CrearAccesoSiempre();
                horario.Identificador = (uint)1;
            }
            return resultado;
        }
        /// <summary>
        /// Each calendar found becomes both a group and a schedule whose identifier is the calendar
        /// ID, and each user gets that ID as group, so user, group and schedule are linked by the
        /// same number.
        /// </summary>
        public override bool LeerGruposBaseDatos()
        {
            bool resultado = true;
            if (_Accesos)
            {
                _GruposBaseDatos = new List<SprGrupo>();
                _HorariosBaseDatos = new List<SprHorario>();
                _UsuariosBaseDatos = new List<SprUsuario>();

                // Keyed by calendar ID, so several profile links to the same calendar yield one
                // group and one schedule.
                Dictionary<int, PAC_Calendario> calendariosPerfiles = new Dictionary<int, PAC_Calendario>();
                Dictionary<int, ACC_Perfil> perfiles = new Dictionary<int, ACC_Perfil>();
                using (BDDataContext conexionDatos = new BDDataContext())
                {
                    // Holds the calendar ID chosen for the current link; every user added under
                    // that link gets it as group.
                    int IdPerfil_Calendario = 0;
                    foreach (ACC_Perfil_Recurso perfil_Recurso in conexionDatos.ACC_Perfil_Recursos.Where(x => x.IDRecurso == IdRecurso))
                    {
                        // Comprobamos si tiene Horario asociado
                        if (perfil_Recurso.PAC_Calendario != null)
                        {
                            // The assignment inside the indexer records the chosen ID for the
                            // users loop below.
                            calendariosPerfiles[IdPerfil_Calendario = perfil_Recurso.PAC_Calendario.ID] = perfil_Recurso.PAC_Calendario;
                        }
                        else if (perfil_Recurso.ACC_Perfil.PAC_Calendario != null)
                        {
                            // Falls back to the profile's own calendar when the link has none; a
                            // profile without any calendar is skipped below.
                            calendariosPerfiles[IdPerfil_Calendario = perfil_Recurso.ACC_Perfil.PAC_Calendario.ID] = perfil_Recurso.ACC_Perfil.PAC_Calendario;
                        }
                        else
                        {
                            // Without any calendar, the people of this profile are not loaded at
                            // all.
                            continue;
                        }

                        // Añadimos los usuarios disponibles
                        foreach (ACC_Persona persona in perfil_Recurso.ACC_Perfil.ACC_Personas)
                        {
                            // Si está vigente
                            if (persona.Vigente == 0)
                            {
                                continue;
                            }

                            // Añadimos el usuario
                            SprUsuario usuario = new SprUsuario();
                            // A person reached through several profile links is added once per
                            // link, each time with that link's calendar as group.
                            usuario.IdBaseDatos = (uint)persona.IDPersona;
                            usuario.IdGrupoBD = (uint)IdPerfil_Calendario;
                            // A missing start date falls back to 2000-01-01.
                            DateTime fechaInicio = (persona.FechaInicio != null) ? persona.FechaInicio.Value : new DateTime(2000, 1, 1);
                            // El dispositivo Suprema utiliza como fecha máxima el 2038,01,01
                            DateTime fechaFin = (persona.FechaFin != null) ? ((persona.FechaFin.Value < new DateTime(2038, 1, 1)) ? persona.FechaFin.Value : new DateTime(2038, 1, 1)) : new DateTime(2038, 1, 1);

                            // Fecha de inicio y fin se convierten a segundos desde 1970
                            usuario.SetFechaAlta((uint)(fechaInicio - new DateTime(1970, 1, 1)).TotalSeconds);
                            // Example: a start of 2000-01-01 gives 946684800 and the capped end
                            // 2038-01-01 gives 2145916800, both within uint range.
                            usuario.SetFechaBaja((uint)(fechaFin - new DateTime(1970, 1, 1)).TotalSeconds);

                            // Only card resources of type -2 are read; if a person has several,
                            // the last one read sets the card.
                            foreach (REC_Recurso recursoTarjeta in persona.PAC_Persona.REC_Recursos.Where(x => x.IDTipoRecurso == -2))
                            {
                                PAComun.ConfiguracionRecursosXML.Dispositivo_RFID configuracion = (PAComun.ConfiguracionRecursosXML.Dispositivo_RFID)recursoTarjeta.LeerConfiguracion();
                                usuario.Tarjeta = configuracion.CodigoRFID;
                            }
                            // Users without a card code are not sent to the device.
                            if (string.IsNullOrEmpty(usuario.Tarjeta))
                            {
                                continue;
                            }
                            _UsuariosBaseDatos.Add(usuario);
                        }
                    }

                    // Schedules come from the actual calendar days between today and seven days
                    // ahead, folded onto weekdays; if two returned dates fall on the same weekday,
                    // their ranges share that weekday's slots.
                    DateTime fechaActual = DateTime.Today;
                    DateTime fechaHasta = fechaActual.AddDays(7);
                    // Counts the slots filled per weekday, Sunday at index 0; it is reset for each
                    // calendar.
                    int[] usadosDias = new int[7];

                    int nGrupo = 0;
                    foreach (PAC_Calendario calendario in calendariosPerfiles.Values)
                    {
                        SprGrupo grupo = new SprGrupo();
                        _GruposBaseDatos.Add(grupo);
                        // Keys and Values of a Dictionary enumerate in the same order, so the key
                        // at position nGrupo is this calendar's ID.
                        grupo.Identificador = (uint)calendariosPerfiles.Keys.ToList()[nGrupo];
                        grupo.IdHorario = grupo.Identificador;

                        SprHorario horario = new SprHorario();
                        _HorariosBaseDatos.Add(horario);
                        horario.Identificador = (uint)calendario.ID;

                        for (int i = 0; i < 7; i++)
                        {
                            usadosDias[i] = 0;
                        }

                        // Clears all 7 x 5 slots to 0, so days with no ranges stay closed and
                        // unused slots stay empty.
                        for (int i = 0; i < 7; i++)
                        {
                            for (int j = 0; j < 5; j++)
                            {
                                horario.SetInicio(i, j, 0);
                                horario.SetFin(i, j, 0);
                            }
                        }

                        nGrupo++;

                        // The second OrderBy is the final sort, by start minute; because the sort
                        // is stable, rows with equal starts keep their date order.
                        foreach (PAC_DiasEnCalendarioResult diaRango in conexionDatos.PAC_DiasEnCalendario(calendario.ID, fechaActual, fechaHasta).OrderBy(x => x.Fecha).OrderBy(x => x.MinutoInicio))
                        {
                            // Determinamos el dia de la semana para el dispositivo segun su formato [0..6] Domingo a Sábado
                            int diaSemana = 0;
                            // The result matches DayOfWeek's own numbering, Sunday 0 to Saturday
                            // 6.
                            if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Monday) { diaSemana = 1; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Tuesday) { diaSemana = 2; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Wednesday) { diaSemana = 3; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Thursday) { diaSemana = 4; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Friday) { diaSemana = 5; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Saturday) { diaSemana = 6; }
                            else if (diaRango.Fecha.Value.DayOfWeek == DayOfWeek.Sunday) { diaSemana = 0; }

                            // Comprobamos que no haya mas de 5 rangos para el mismo día en curso
                            if (usadosDias[diaSemana] >= 5)
                            {
                                // Ranges beyond five per weekday are dropped; since rows are
                                // sorted by start minute, the earliest-starting five are kept.
                                continue;
                            }

                            // A missing start means minute 0 and a missing end means 1440, so a
                            // range with neither covers the whole day.
                            int minutoInicio = (diaRango.MinutoInicio != null) ? diaRango.MinutoInicio.Value : 0;
                            int minutoFin = (diaRango.MinutoFin != null) ? diaRango.MinutoFin.Value : 1440;

                            horario.SetInicio(diaSemana, usadosDias[diaSemana], minutoInicio);
                            horario.SetFin(diaSemana, usadosDias[diaSemana], minutoFin);

                            usadosDias[diaSemana]++;
                        }
                    }
                }
            }
            else
            {
                // Non-access mode: one group, id 1, bound to schedule 1 from
                // LeerHorariosBaseDatos.
                _GruposBaseDatos = new List<SprGrupo>();
                SprGrupo grupo = new SprGrupo();
                _GruposBaseDatos.Add(grupo);
                grupo.Identificador = 1;
                grupo.IdHorario = 1;
            }
            return resultado;
        }
        public override bool LeerUsuariosBaseDatos()
        {
            bool resultado = true;
            if (_Accesos)
            {
                // Only reports the lists that LeerGruposBaseDatos filled; that call must have run
                // before this one in access mode.
                Notificador.Enviar(Identificador, DireccionIP, String.Format("Leidos {0} horarios de la base de datos", _HorariosBaseDatos.Count()));
                Notificador.Enviar(Identificador, DireccionIP, String.Format("Leidos {0} grupos de la base de datos", _GruposBaseDatos.Count()));
                Notificador.Enviar(Identificador, DireccionIP, String.Format("Leidos {0} usuarios de la base de datos", _UsuariosBaseDatos.Count()));
            }
            else
            {
                _UsuariosBaseDatos = new List<SprUsuario>();
                using (BDDataContext conexionDatos = new BDDataContext())
                {
                    // Every row of the person-card view becomes a user in group 1 with a fixed
                    // validity window; unlike access mode, no filter for inactive people or
                    // missing cards is applied here.
                    foreach (var persona in conexionDatos.VPREA_Persona_Tarjetas)
                    {
                        SprUsuario usuario = new SprUsuario();
                        _UsuariosBaseDatos.Add(usuario);
                        // IDPersona is nullable, and .Value throws InvalidOperationException for a
                        // row without an ID.
                        usuario.IdBaseDatos = (uint)persona.IDPersona.Value;
                        usuario.FechaAlta = DateTime.Parse("2000.01.01");
                        usuario.FechaBaja = DateTime.Parse("2035.12.31");
                        usuario.IdGrupoBD = 1;
                        usuario.Tarjeta = persona.Codigo;
                    }
                }
            }
            return resultado;
        }
        /// <summary>
        /// Clears the pending-configuration flag in memory and in the resource's XML configuration;
        /// if the resource row is missing, only the in-memory flag changes and true is still
        /// returned.
        /// </summary>
        public override bool GuardarConfiguracion()
        {
            PendienteConfigurar = false;
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                REC_Recurso recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdRecurso);
                if (recurso == null)
                {
                    return true;
                }
                PAComun.ConfiguracionRecursosXML.TarjeteroXPass configuracion = (PAComun.ConfiguracionRecursosXML.TarjeteroXPass)recurso.LeerConfiguracion();
                configuracion.PendienteConfigurar = PendienteConfigurar;
                recurso.EscribirConfiguracion(configuracion);
                conexionDatos.SubmitChanges();
                return true;
            }
        }
        /// <summary>
        /// Queues one insert per event, stores the next event index in the resource configuration,
        /// and commits both with one SubmitChanges, so events and index are saved together or not
        /// at all.
        /// </summary>
        public override bool GuardarListaEventos(List<SprEvento> listaEventos, int nextEventoDescargar)
        {
            BDDataContext conexionDatos = new BDDataContext();
            // Guardamos los eventos
            foreach (SprEvento evento in listaEventos)
            {
                GuardarEventoBaseDatos(conexionDatos, evento);
            }
            // Actualizamos el indice de evento descargado
            REC_Recurso recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdRecurso);
            if (recurso == null)
            {
                // Returning here comes before SubmitChanges, so the queued events are not saved.
                return true;
            }
            PAComun.ConfiguracionRecursosXML.TarjeteroXPass configuracion = (PAComun.ConfiguracionRecursosXML.TarjeteroXPass)recurso.LeerConfiguracion();
            configuracion.NextEventoDescargar = nextEventoDescargar;
            recurso.EscribirConfiguracion(configuracion);
            try
            {
                conexionDatos.SubmitChanges();
            }
            catch
            {
                return false;
            }
            // The in-memory index only advances after the commit succeeds.
            NextEventoDescargar = nextEventoDescargar;
            return true;
        }
        /// <summary>
        /// Only queues an insert on the caller's context; nothing is written until the caller runs
        /// SubmitChanges. Returns true on every path, including a missing resource row where
        /// nothing is queued.
        /// </summary>
        public bool GuardarEventoBaseDatos(BDDataContext conexionDatos, SprEvento evento)
        {
            if (Accesos)
            {
                REC_Recurso recursoLector = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdRecurso);
                if (recursoLector == null)
                {
                    return true;
                }
                ACC_Acceso infoAcceso = new ACC_Acceso();
                // A null user is kept as a null person on the access row.
                if (evento.IdUsuario == null)
                {
                    infoAcceso.IDPersona = null;
                }
                else
                {
                    infoAcceso.IDPersona = (int)evento.IdUsuario;
                }
                infoAcceso.Fecha = evento.Fecha;
                infoAcceso.IDRecurso = IdRecurso;
                infoAcceso.IDTipoIdentificacion = 1;
                infoAcceso.Permitido = evento.AccesoPermitido;
                infoAcceso.Codigo = evento.Tarjeta;
                // Status follows from two facts: permitted with a person gives 1, permitted
                // without one gives 5, denied without a person gives 2, denied with one gives 3.
                if (infoAcceso.Permitido)
                {
                    if (infoAcceso.IDPersona == null)
                    {
                        infoAcceso.IDTipoEstado = 5;
                    }
                    else
                    {
                        infoAcceso.IDTipoEstado = 1;
                    }
                }
                else
                {
                    if (infoAcceso.IDPersona == null)
                    {
                        infoAcceso.IDTipoEstado = 2;
                    }
                    else
                    {
                        infoAcceso.IDTipoEstado = 3;
                    }
                }
                conexionDatos.ACC_Accesos.InsertOnSubmit(infoAcceso);
            }
            else
            {
                REC_Recurso recursoLector = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdRecurso);
                if (recursoLector == null)
                {
                    return true;
                }
                PREA_Fichaje infoFichaje = new PREA_Fichaje();
                // The incidence type of the punch comes from this resource's configuration.
                PAComun.ConfiguracionRecursosXML.TarjeteroXPass configuracion = (PAComun.ConfiguracionRecursosXML.TarjeteroXPass)recursoLector.LeerConfiguracion();
                // Attendance mode needs a worker, so an event without a user is not recorded.
                if (evento.IdUsuario == null)
                {
                    return true;
                }
                infoFichaje.IDTrabajador = (int)evento.IdUsuario;
                infoFichaje.Fecha = evento.Fecha;
                infoFichaje.IDRecursoLector = IdRecurso;
                infoFichaje.IDTipoIdentificacion = 1;
                infoFichaje.IDTipoIncidencia = configuracion.IdTipoIncidenciaPresencia;
                // Punches from the device are stored as automatic, with no supervisor.
                infoFichaje.IDTrabajadorSupervisor = null;
                infoFichaje.EsFichajeManual = false;
                conexionDatos.PREA_Fichajes.InsertOnSubmit(infoFichaje);
            }
            return true;
        }
    }
}
