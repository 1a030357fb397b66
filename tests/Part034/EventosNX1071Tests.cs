/*
 * Tests for the NX1071 console that push server events to the simulated console and check what
 * arrives. They also send codings from the console and catch the resulting server event with a
 * Sonda. Each test builds its own notices with fresh ids, so the tests do not interfere. Tests
 * that log in or change the terminal undo the change before returning.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using PAComun.Clases;
using PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.GestionPlazas;
using PAComun.SistemaAvisos;
using Xunit;

namespace PAServidor.Tests.Part034
{
    /// <summary>Server events carried to the console, and the console's codings carried back.</summary>
    [Collection("NX1071")]
    public class EventosNX1071Tests
    {
        private readonly EntornoNX1071 _E;
        /// <summary>
        /// Static and only incremented, so every notice built in a run has an id no earlier test
        /// used; the first is 71001.
        /// </summary>
        private static int _IDDisparo = 71000;

        public EventosNX1071Tests(EntornoNX1071 entorno)
        {
            _E = entorno;
            if (_E.Consola.Cerrada)
                _E.AceptarConsola();
            _E.Consola.Vaciar();
        }

        /// <summary>
        /// The null-conditional lets a failed wait flow into an equality assertion instead of
        /// throwing.
        /// </summary>
        private static string Valor(XElement x, string nombre) => x?.Descendants(nombre).Select(e => e.Value).FirstOrDefault();

        private static void Enviar(PGNucleo.PGEvento evento) => Programa.Servidor.EnviarEvento(null, evento);

        private SAEvento_NuevaAccionPendiente NuevaAccion(int tipoAviso, int tipoAccion, out int idDisparo)
        {
            idDisparo = ++_IDDisparo;
            SAAviso aviso = new SAAviso { IDAviso = idDisparo, IDTipoAviso = tipoAviso, IDZona = _E.IDHabitacion, Texto = "Aviso " + idDisparo, GuidAviso = Guid.NewGuid().ToString() };
            // Alarms (type 3) name the terminal they come from; other notices name the terminal
            // that should receive their tasks.
            if (tipoAviso == 3) aviso.IDTerminal = _E.IDTerminal; else aviso.IDTerminalDestinoTareas = _E.IDTerminal;
            aviso.Destinos.Add(new SAActorAviso_Trabajador { ID = _E.IDTrabajador });
            return new SAEvento_NuevaAccionPendiente
            {
                Aviso = aviso,
                AccionPendiente = new SAAccion_Pendiente { IDAccionPendiente = idDisparo, IDTipoAccion = tipoAccion, DisparoAviso = new SADisparoAviso(DateTime.Now, idDisparo, idDisparo) }
            };
        }

        [Fact]
        public void NuevaAlarma_UnaSolaVez_SuCodificacionVaAlServidor_YFinalizadaSeQuita()
        {
            var nueva = NuevaAccion(3, 5, out int id);
            Enviar(nueva);
            XElement alarma = _E.Consola.Esperar("NUEVA_ALARMA");
            Assert.Equal(id.ToString(), Valor(alarma, "IDAlarma"));
            Enviar(new SAEvento_InformacionAccionesPendientes { ListaEventosAccionPendientes = { nueva } });
            // The list of pending actions repeats an alarm the console already has, so no second
            // NUEVA_ALARMA may come within 1.5 s.
            Assert.Null(_E.Consola.Esperar("NUEVA_ALARMA", ms: 1500));

            Sonda sonda = Sonda.Escuchar(typeof(NewEventoCodificacionTerminal));
            // The result is the reason id, a colon and the observation text; the server splits it
            // into the reason and the text.
            _E.Consola.Enviar("<CODIFICAR_ALARMA><IDAlarma>" + id + "</IDAlarma><IDInterno>" + nueva.Aviso.GuidAviso + "</IDInterno><IDEmpleado>" + _E.IDTrabajador
                + "</IDEmpleado><Resultado>" + _E.IDMotivo + ":Hecho</Resultado></CODIFICAR_ALARMA>");
            var codificacion = sonda.Esperar<NewEventoCodificacionTerminal>().Codificaciones.Single();
            Assert.Equal(new object[] { id, _E.IDConsola, _E.IDMotivo, "Hecho" },
                new object[] { codificacion.IdentificadorQualeto, codificacion.IDRecursoRealizador, codificacion.MotivoCodificacion.ID, codificacion.Texto });

            Enviar(new SAEvento_DisparoAvisoFinalizado { Aviso = nueva.Aviso, DisparoAviso = nueva.AccionPendiente.DisparoAviso });
            Assert.Equal(id.ToString(), Valor(_E.Consola.Esperar("ALARMA_FINALIZADA"), "IDAlarma"));
        }

        [Fact]
        public void NuevaTarea_SoloALaConsolaDondeEstaLogadoUnDestinatario()
        {
            Enviar(NuevaAccion(2, 2, out int sinNadie));
            // With nobody from the destinations logged in, the task must not reach this console.
            Assert.Null(_E.Consola.Esperar("NUEVA_TAREA", ms: 1500));
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></INICIO_SESION_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("LISTA_TAREAS"));
            Enviar(NuevaAccion(2, 2, out int id));
            // Here the task's id travels in an IDAlarma element.
            Assert.Equal(id.ToString(), Valor(_E.Consola.Esperar("NUEVA_TAREA"), "IDAlarma"));
            _E.Consola.Enviar("<FIN_SESION_CONSOLA/>");
        }

        [Fact]
        public void CambiosDeTarjetasPinYTrabajadores_ReenvianElPersonal()
        {
            Enviar(new PAEvento_RecursoModificado { IDRecurso = 1, IDTipoRecurso = -2, ConfiguracionModificada = true, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Actualizado });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_PERSONAL"));
            Enviar(new PGEvento_PinModificado { IDTrabajador = _E.IDTrabajador });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_PERSONAL"));
            Enviar(new PAEvento_CambioInformacionTrabajador { IDTrabajador = _E.IDTrabajador, Nombre = "Enfermera 1071" });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_PERSONAL"));
        }

        [Fact]
        public void CadaMinuto_ConfigConsolaALasConsolasQueLesToca()
        {
            // Drains the pending CONFIG_CONSOLA messages until a full second passes without one,
            // so the checks below see only what the timer sends.
            while (_E.Consola.Esperar("CONFIG_CONSOLA", ms: 1000) != null)
            {
            }
            // The time of each console's last full refresh (TiempoActualizacionAutomatica: 60 minutes).
            var ultima = (System.Collections.Generic.Dictionary<int, DateTime>)_E.Servicio.ActualizacionPeriodicaConsolas.GetType()
                .GetField("_UltimaActualizacion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_E.Servicio.ActualizacionPeriodicaConsolas);
            // Backdating the entry by 59 minutes leaves the console not yet due; the lock matches
            // the lock around the two writes below.
            lock (ultima) ultima[_E.IDConsola] = DateTime.Now.AddMinutes(-59);
            Enviar(new Eventos.PGEvento_Timer1m());
            Assert.Null(_E.Consola.Esperar("CONFIG_CONSOLA", ms: 1500));
            // At 61 minutes the console is due, so the next tick resends its configuration.
            lock (ultima) ultima[_E.IDConsola] = DateTime.Now.AddMinutes(-61);
            Enviar(new Eventos.PGEvento_Timer1m());
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONSOLA"));
        }

        private void CambiarIPTerminal(string ip)
        {
            // Writes the configuration directly, then announces the change so the service rereads
            // it.
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                dc.ExecuteCommand("UPDATE REC_Recursos SET Configuracion = {0} WHERE ID = {1}", "<NewTerminalIP><DireccionIP>" + ip + "</DireccionIP></NewTerminalIP>", _E.IDTerminal);
            Enviar(new PAEvento_RecursoModificado { IDRecurso = _E.IDTerminal, IDTipoRecurso = -500, ConfiguracionModificada = true, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Actualizado });
        }

        [Fact]
        public void UnTerminalSinIP_NoImpideReenviarLasConexionesDeLosDemas()
        {
            int sinIP;
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
            {
                var terminal = new global::BD.REC_Recurso { Nombre = "Terminal sin IP", IDTipoRecurso = -500, IDZona = _E.IDHabitacion, Configuracion = "<NewTerminalIP><DireccionIP></DireccionIP></NewTerminalIP>" };
                dc.REC_Recursos.InsertOnSubmit(terminal);
                dc.SubmitChanges();
                sinIP = terminal.ID;
            }
            try
            {
                Enviar(new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaReglasAlarma });
                // The condition requires the other terminal's IP, so the empty-IP terminal must
                // not stop the list from being sent.
                Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.2")));
            }
            finally
            {
                using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", sinIP);
            }
        }

        [Fact]
        public void CambiosDeTerminalPlazaYReglas_ReenvianConexiones_AgendaYMotivosLosSuyos()
        {
            CambiarIPTerminal("127.0.0.3");
            // The condition on the IP skips any connection list sent before the change took
            // effect.
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.3")));
            // Restores the original IP that the other tests expect.
            CambiarIPTerminal("127.0.0.2");
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.2")));
            Enviar(new PGEvento_CambioPlaza());
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES"));
            Enviar(new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaReglasAlarma });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES"));
            Enviar(new PAEvento_AgendaModificada { Tipo = PAEvento_AgendaModificada.TipoAgendaModificada.ModificadaNumero });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_AGENDA"));
            Enviar(new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaTipoMotivo });
            Assert.NotNull(_E.Consola.Esperar("MOTIVOS_CODIFICACION"));
        }
    }
}
