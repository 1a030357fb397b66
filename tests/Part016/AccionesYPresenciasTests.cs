using System;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PAComun.SistemaAvisos.Eventos;
using Xunit;
using static PAServidor.Tests.Part016.AlarmasTests;

namespace PAServidor.Tests.Part016
{
    [Collection("AlarmasResidenciales")]
    public class AccionesYPresenciasTests
    {
        // An alarm with a rule makes its zero-delay call at once; the timer sends its SMS.
        [Fact]
        public void AlarmaConRegla_LlamaEnseguidaYElTemporizadorEnviaElSMS()
        {
            Iniciar();
            using (BDDataContext dc = new BDDataContext())
            {
                ConfiguracionAccionesAlarma acciones = new ConfiguracionAccionesAlarma();
                acciones.AccionesAlarma.Add(new AccionAlarma_LlamarTelefonos { Telefonos = { "201" } });
                acciones.AccionesAlarma.Add(new AccionAlarma_EnviarSMS { Telefonos = { "600100200" } });
                dc.SAT_ReglaAlarmas.InsertOnSubmit(new SAT_ReglaAlarma { Orden = 1, Configuracion = acciones.Serializar() });
                dc.SubmitChanges();
            }
            Sonda sonda = Sonda.Escuchar(typeof(PAComun.ServicioTelefonia.EfectuarLlamada), typeof(PAComun.ServicioEnvioSMS.EnviarSMS));
            CrearAlarma alarma = Alarma(0, "Alarma con regla");
            alarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Trabajador, 4242);
            alarma.EjecutarAcciones = true;

            Crear(alarma);

            Assert.NotNull(sonda.Esperar<PAComun.ServicioTelefonia.EfectuarLlamada>(x => x.TextoLargo == "Alarma con regla"));
            Assert.NotNull(sonda.Esperar<PAComun.ServicioEnvioSMS.EnviarSMS>(x => x.NumeroDestino == "600100200", 10000));
        }

        // An alarm that no rule covers tells ErrorEjecucionAcciones and opens an incidence (-17) only in
        // a build without DEBUG; in a DEBUG build (as the tests run) neither happens.
        [Fact]
        public void AlarmaSinRegla_SoloSinDEBUG_AvisaDelErrorYCreaIncidencia()
        {
            Iniciar();
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM SAT_ReglaAlarmas WHERE IDZona IS NULL AND IDRecurso IS NULL AND IDTipoRecurso IS NULL");
            Sonda errores = Sonda.Escuchar(typeof(ErrorEjecucionAcciones));
            CrearAlarma alarma = Alarma(0, "Alarma sin regla");
            alarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Trabajador, 4343);

            int id = Crear(alarma);

            // The engine's events go out in order: once the answer to a later query is back, its error has been sent too.
            Sonda marca = Sonda.Escuchar(typeof(RespuestaConsultaCodificacion));
            ConsultarCodificacionPendiente consulta = new ConsultarCodificacionPendiente { IDZona = 1 };
            Programa.Servidor.EnviarEvento(null, consulta);
            Assert.NotNull(marca.Esperar<RespuestaConsultaCodificacion>(x => x.Referencia == consulta.GUID));
            bool incidencia;
            using (BDDataContext dc = new BDDataContext())
                incidencia = dc.REC_Incidencias.Any(x => x.IDRecurso == 4343 && x.IDTipoIncidencia == -17);
#if DEBUG
            Assert.Empty(errores.Recibidos);
            Assert.False(incidencia);
#else
            Assert.Equal(id, ((ErrorEjecucionAcciones)errores.Recibidos.Single()).IDAviso);
            Assert.True(incidencia);
#endif
        }

        // Accepting an alarm does its pending action (a row of SBA_AccionRealizadas) and answers.
        [Fact]
        public void GenerarAceptacion_RealizaLaAccionYResponde()
        {
            Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma a aceptar"));
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaAceptacion));
            GenerarAceptacion ev = new GenerarAceptacion { Aceptacion = new Aceptacion { IDAviso = id, FechaAceptacion = DateTime.Now } };

            Programa.Servidor.EnviarEvento(null, ev);

            RespuestaAceptacion r = sonda.Esperar<RespuestaAceptacion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.True(r.Resultado);
            Assert.Equal(id, r.IDAviso);
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SBA_AccionRealizadas.Any(x => x.SBA_DisparoAviso.IDAviso == id && x.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar);
            }));
        }

        // Error path: accepting an alarm that isn't pending answers false.
        [Fact]
        public void GenerarAceptacion_DeUnaAlarmaDesconocida_RespondeFalse()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaAceptacion));
            GenerarAceptacion ev = new GenerarAceptacion { Aceptacion = new Aceptacion { IDAviso = 999999, FechaAceptacion = DateTime.Now } };

            Programa.Servidor.EnviarEvento(null, ev);

            RespuestaAceptacion r = sonda.Esperar<RespuestaAceptacion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.False(r.Resultado);
        }

        // Deleting a pending alarm removes its notice and answers.
        [Fact]
        public void EliminarAlarma_BorraElAvisoYResponde()
        {
            Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma a eliminar"));
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaEliminacion));
            EliminarAlarma ev = new EliminarAlarma { IDAviso = id };

            Programa.Servidor.EnviarEvento(null, ev);

            RespuestaEliminacion r = sonda.Esperar<RespuestaEliminacion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.True(r.Resultado);
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return !dc.SBA_Avisos.Any(x => x.ID == id);
            }));
        }

        // A terminal asks whether a coding is pending in a zone with no alarm.
        [Fact]
        public void ConsultarCodificacionPendiente_SinAlarmas_RespondeNoPendiente()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaConsultaCodificacion));
            ConsultarCodificacionPendiente ev = new ConsultarCodificacionPendiente { IDZona = 1 };

            Programa.Servidor.EnviarEvento(null, ev);

            RespuestaConsultaCodificacion r = sonda.Esperar<RespuestaConsultaCodificacion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.Equal(RespuestaConsultaCodificacion.ResultadoConsulta.NoPendiente, r.Resultado);
        }

        // A presence at a terminal is opened, told, listed on request and closed.
        [Fact]
        public void NotificarPresencia_AbreCuentaYCierraLaPresencia()
        {
            Iniciar();
            int terminal;
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = "Hab presencia" };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                terminal = Recurso(-44, zona.ID).ID;
            }
            Sonda sonda = Sonda.Escuchar(typeof(PAEvento_NotificarEstadoPresencias));

            Programa.Servidor.EnviarEvento(null, new NotificarPresencia { IDTerminal = terminal, Presencia = true });

            Assert.NotNull(sonda.Esperar<PAEvento_NotificarEstadoPresencias>(x => x.Accion == PAEvento_NotificarEstadoPresencias.TipoAccion.Alta && x.Presencias.Single().IdTerminal == terminal));
            Programa.Servidor.EnviarEvento(null, new PAEvento_SolicitarEstadoPresencias());
            Assert.NotNull(sonda.Esperar<PAEvento_NotificarEstadoPresencias>(x => x.Accion == PAEvento_NotificarEstadoPresencias.TipoAccion.Mantenimiento && x.Presencias.Any(p => p.IdTerminal == terminal)));
            Programa.Servidor.EnviarEvento(null, new NotificarPresencia { IDTerminal = terminal, Presencia = false });
            Assert.NotNull(sonda.Esperar<PAEvento_NotificarEstadoPresencias>(x => x.Accion == PAEvento_NotificarEstadoPresencias.TipoAccion.Baja));
            using (BDDataContext dc = new BDDataContext())
                Assert.NotNull(dc.SBA_Presencias.Single(x => x.IDTerminal == terminal).FechaFin);
        }

        // A presence that a terminal reports (NewEventoPresencia) is opened, and closed by its end.
        [Fact]
        public void NewEventoPresencia_AbreYCierraLaPresencia()
        {
            Iniciar();
            PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia presencia = new PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia
            {
                Accion = PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia.TipoPresencia.NuevaPresencia, FechaInicio = DateTime.Now,
                IdTerminal = Recurso(-44).ID, IdZonaInicio = 1, Online = true, UUIDInternoPresencia = Guid.NewGuid()
            };
            string uuid = presencia.UUIDInternoPresencia.ToString();
            Func<SBA_Presencia> fila = () => { using (BDDataContext dc = new BDDataContext()) return dc.SBA_Presencias.SingleOrDefault(x => x.UUIDInterno == uuid); };

            Programa.Servidor.EnviarEvento(null, new PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoPresencia { Presencia = presencia });
            Assert.True(Programa.Esperar(() => fila() != null));
            Programa.Servidor.EnviarEvento(null, presencia.CrearEventoFinPresencia());

            Assert.True(Programa.Esperar(() => fila().FechaFin != null));
        }

        /// <summary>Creates a live periodic notice of the system, any resource, from that time on; its ID.</summary>
        private static int CrearAvisoPeriodico(string texto, DateTime inicio)
        {
            Sonda creados = Sonda.Escuchar(typeof(SAEvento_NuevoAvisoCreado));
            Programa.Servidor.EnviarEvento(null, new SAEvento_CrearNuevoAviso
            {
                Aviso = new SAAviso
                {
                    IDTipoAviso = 1, Texto = texto, TipoAsignacion = SATipoAsignacionAviso.CualquierRecurso, Origen = new SAActorAviso_Sistema(),
                    Programacion = new SAProgramacionAviso_Periodico { FechaInicio = inicio }
                }
            });
            return creados.Esperar<SAEvento_NuevoAvisoCreado>(x => x.Aviso.Texto == texto).Aviso.IDAviso.Value;
        }

        // An edited notice keeps its new schedule in SBA_Avisos.
        [Fact]
        public void EditarAviso_GuardaLaNuevaProgramacion()
        {
            Iniciar();
            int id = CrearAvisoPeriodico("Aviso a editar", DateTime.Now.AddHours(1));

            Programa.Servidor.EnviarEvento(null, new SAEvento_EditarAviso { Aviso = new SAAviso
            {
                IDAviso = id, IDTipoAviso = 1, Texto = "Aviso a editar",
                Programacion = new SAProgramacionAviso_Periodico { FechaInicio = DateTime.Now.AddHours(3), IntervaloMinutos = 120 }
            } });

            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return (dc.SBA_Avisos.Single(x => x.ID == id).LeerProgramacion() as SAProgramacionAviso_Periodico)?.IntervaloMinutos == 120;
            }));
        }

        // An edited notice that has no row yet is saved as a new one.
        [Fact]
        public void EditarAviso_SinFila_LoGuarda()
        {
            Iniciar();

            Programa.Servidor.EnviarEvento(null, new SAEvento_EditarAviso { Aviso = new SAAviso
            {
                IDTipoAviso = 1, Texto = "Aviso editado sin fila", TipoAsignacion = SATipoAsignacionAviso.CualquierRecurso, Origen = new SAActorAviso_Sistema(),
                Programacion = new SAProgramacionAviso_Periodico { FechaInicio = DateTime.Now.AddHours(1) }
            } });

            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SBA_Avisos.Any(x => x.Texto == "Aviso editado sin fila" && x.Vivo);
            }));
        }

        // Ending a live notice ends its schedule and tells it.
        [Fact]
        public void FinalizarAviso_TerminaLaProgramacion()
        {
            Iniciar();
            int id = CrearAvisoPeriodico("Aviso periódico", DateTime.Now.AddMinutes(-1));

            Programa.Servidor.EnviarEvento(null, new SAEvento_FinalizarAviso { IDAviso = id });

            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SBA_Avisos.Single(x => x.ID == id).LeerProgramacion().Vivo == false;
            }));
        }
    }
}
