/*
 * Runs the presence-punch processing service the way the program does when its licence does not
 * allow it, and checks which notifications it raises. Each test builds its own rows through one
 * shared data context: an hour type, incidence types, workers with or without a profile, scheduled
 * and real punches placed relative to the test's start time, and notification rules whose actions
 * are serialized into the rule. DarUnaVuelta then drives the service with timer events and uses
 * marker events to tell when the queue has drained. A Sonda started beforehand collects the email
 * and SMS events that were sent. Expected texts are built with Hora, so only hours and minutes
 * have to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using Eventos;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos;
using PAComun.ServicioEnvioSMS;
using PGNucleo;
using Xunit;
using Accion = ProcesadorFichajesLib.TipoIncidencia.TipoAccion;

namespace PAServidor.Tests.Part051
{
    /// <summary>
    /// Part 051 as the program runs it, just behind the licence check: 10 s ticks process one worker each and the
    /// incidences found by 015 are notified by the rules in PREA_ReglaNotificacion.
    /// </summary>
    [Collection("ProcesamientoFichajes")]
    public class ProcesamientoFichajesTests
    {
        /// <summary>Marks a point in the server's event queue.</summary>
        public class Marca : PGEvento
        {
        }

        /// <summary>
        /// Captured once per test instance. Every scheduled punch, real punch and expected text is
        /// an offset from this one value, so they all agree with each other.
        /// </summary>
        private readonly DateTime Ahora = DateTime.Now;
        /// <summary>
        /// Every helper inserts and submits through this context, and the tests also query
        /// PREA_Notificacions with it after the service has run.
        /// </summary>
        private readonly BDDataContext _Dc = new BDDataContext();
        /// <summary>
        /// Teorico attaches this hour type to every scheduled start. The constructor inserts a new
        /// row for it in each test instance.
        /// </summary>
        private readonly PREA_TipoHora _Normal = new PREA_TipoHora { Descripcion = "Normal" };

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test. It checks
        /// that the licence refuses the service, starts the service anyway and stores the hour
        /// type.
        /// </summary>
        public ProcesamientoFichajesTests()
        {
            Servicio_ProcesamientoFichajes.Servicio_ProcesamientoFichajes servicio = Programa.Servicio<Servicio_ProcesamientoFichajes.Servicio_ProcesamientoFichajes>();
            // Fails the test if the licence does permit the service, because the tests cover the
            // case where the service is started regardless of that check.
            Assert.False(Programa.Servidor.PermitidoPorLicencia(servicio));
            Programa.Servidor.IniciarServicio(servicio);
            _Dc.PREA_TipoHoras.InsertOnSubmit(_Normal);
            _Dc.SubmitChanges();
        }

        /// <summary>
        /// Saves an incidence type whose IDTipoAccion is the numeric value of accion. When no
        /// description is given, the description is the action's name. A custom description such as
        /// "Médico" is what later appears in the notification text.
        /// </summary>
        private PREA_TipoIncidencia Incidencia(Accion accion, PREA_TipoHora tipoHora = null, string descripcion = null)
        {
            PREA_TipoIncidencia tipo = new PREA_TipoIncidencia { Descripcion = descripcion ?? accion.ToString(), IDTipoAccion = (int)accion, PREA_TipoHora = tipoHora };
            _Dc.PREA_TipoIncidencias.InsertOnSubmit(tipo);
            _Dc.SubmitChanges();
            return tipo;
        }

        /// <summary>A worker with a presence profile (none when perfil is null).</summary>
        private TRA_Trabajador Trabajador(int id, string nombre, PREA_Perfil perfil)
        {
            TRA_Trabajador trabajador = new TRA_Trabajador { IDPersona = id, NombreCompleto = nombre };
            _Dc.TRA_Trabajadors.InsertOnSubmit(trabajador);
            // When perfil is null, no link row is written and the worker has no profile. The first
            // test expects no notice for such a worker.
            if (perfil != null)
                _Dc.PREA_Perfil_Trabajadors.InsertOnSubmit(new PREA_Perfil_Trabajador { IDTrabajador = id, PREA_Perfil = perfil });
            _Dc.SubmitChanges();
            return trabajador;
        }

        /// <summary>A scheduled punch of today at now + minutos (a start with the hour type "Normal").</summary>
        private PREA_FichajeTeorico Teorico(TRA_Trabajador trabajador, int minutos, PREA_TipoIncidencia tipo)
        {
            // Only a period start carries an hour type; every other action gets null.
            PREA_TipoHora normal = tipo.IDTipoAccion == (int)Accion.InicioPeriodo ? _Normal : null;
            DateTime hora = Ahora.AddMinutes(minutos);
            // Minutos counts whole minutes from midnight, rounded down. Example: with Ahora at
            // 10:30:40 and minutos -45, hora is 09:45:40, which is 585.67 minutes after midnight
            // and is stored as 585, shown as 09:45. Fecha stays Ahora.Date even when the offset
            // crosses midnight; in that case Minutos falls below 0 or goes above 1439.
            PREA_FichajeTeorico teorico = new PREA_FichajeTeorico { IDTrabajador = trabajador.IDPersona, Fecha = Ahora.Date, Minutos = (int)Math.Floor((hora - Ahora.Date).TotalMinutes), PREA_TipoIncidencia = tipo, IDFichajesTeoricos = 1, PREA_TipoHora = normal };
            _Dc.PREA_FichajeTeoricos.InsertOnSubmit(teorico);
            _Dc.SubmitChanges();
            return teorico;
        }

        private PREA_Fichaje Real(TRA_Trabajador trabajador, int minutos, PREA_TipoIncidencia tipo = null, bool manual = false)
        {
            // Unlike Teorico, the real punch keeps the full date and time, seconds included. tipo
            // stays null for a plain punch, and manual sets EsFichajeManual.
            PREA_Fichaje real = new PREA_Fichaje { IDTrabajador = trabajador.IDPersona, Fecha = Ahora.AddMinutes(minutos), PREA_TipoIncidencia = tipo, EsFichajeManual = manual };
            _Dc.PREA_Fichajes.InsertOnSubmit(real);
            _Dc.SubmitChanges();
            return real;
        }

        /// <summary>
        /// Stores a notification rule for one event type. idTeorico ties the rule to one scheduled
        /// punch and idTipoIncidencia ties it to one incidence type; each stays null when not
        /// given.
        /// </summary>
        private void Regla(int tipoEvento, AccionNotificacion accion, int? idTeorico = null, int? idTipoIncidencia = null, AccionNotificacion accion2 = null)
        {
            ConfiguracionAccionesNotificacion configuracion = new ConfiguracionAccionesNotificacion();
            configuracion.Acciones.Add(accion);
            // The second action is optional. The fourth test checks that a rule with two actions
            // gives one event per action.
            if (accion2 != null)
                configuracion.Acciones.Add(accion2);
            // The actions reach the service only through this serialized Configuracion text.
            _Dc.PREA_ReglaNotificacions.InsertOnSubmit(new PREA_ReglaNotificacion { IDTipoEventoNotificacion = tipoEvento, IDFichajeTeorico = idTeorico, IDTipoIncidencia = idTipoIncidencia, Configuracion = configuracion.Serializar() });
            _Dc.SubmitChanges();
        }

        /// <summary>
        /// Email and SMS each build a one-target action. The last test builds an action with
        /// several numbers inline instead.
        /// </summary>
        private static AccionNotificacion Email(string email) => new AccionNotificacion_EnviarEmail { EMails = new List<string> { email } };

        private static AccionNotificacion SMS(string telefono) => new AccionNotificacion_EnviarSMS { Telefonos = new List<string> { telefono } };

        private PREA_Perfil Perfil(bool libre, int minutosPendiente = 5)
        {
            // The third test puts a start 10 minutes back against the default of 5 minutes in
            // TiempoNotificacionFichajePendiente.
            PREA_Perfil perfil = new PREA_Perfil { EsHorarioLibre = libre, TiempoNotificacionFichajePendiente = minutosPendiente };
            _Dc.PREA_Perfils.InsertOnSubmit(perfil);
            _Dc.SubmitChanges();
            return perfil;
        }

        /// <summary>Enough 10 s ticks for the service to visit every worker once more, then waits until they are handled.</summary>
        private static void DarUnaVuelta()
        {
            // Counts every worker in the table, not only this test's workers, and sends two extra
            // ticks. With 5 workers, 7 ticks go out; since each tick handles one worker, every
            // worker is visited at least once.
            int trabajadores;
            using (BDDataContext dc = new BDDataContext())
                trabajadores = dc.TRA_Trabajadors.Count();
            // The listener is created before any event is sent, so the mark cannot arrive unheard.
            Sonda marcas = Sonda.Escuchar(typeof(Marca));
            for (int i = 0; i < trabajadores + 2; i++)
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
            // Events are handled in order, so when this mark is received, every tick sent before
            // it has been processed.
            Programa.Servidor.EnviarEvento(null, new Marca());
            // Esperar returns null if the mark does not arrive within its limit, and that fails
            // the round.
            Assert.NotNull(marcas.Esperar<Marca>(null, 10000));
            // The notifications sent while handling the ticks come after the first mark.
            Programa.Servidor.EnviarEvento(null, new Marca());
            Assert.NotNull(marcas.Esperar<Marca>(null, 5000));
        }

        /// <summary>
        /// Seconds are dropped. This matches the rounded-down Minutos of scheduled punches, and it
        /// is why a real punch at -44 still prints one minute after the -45 start.
        /// </summary>
        private static string Hora(DateTime fecha) => fecha.ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// Before the round, five workers are set up, and only the one with a non-free schedule, a
        /// profile and an unpunched start inside the window must be reported.
        /// </summary>
        [Fact]
        public void Timer10s_ProcesaLosTrabajadoresConHorarioNoLibreConLosFichajesDeLosUltimosDias()
        {
            PREA_TipoIncidencia inicio = Incidencia(Accion.InicioPeriodo), fin = Incidencia(Accion.FinPeriodo);
            TRA_Trabajador conHorario = Trabajador(51101, "Falta Uno", Perfil(false));
            TRA_Trabajador libre = Trabajador(51102, "Libre Dos", Perfil(true));
            TRA_Trabajador sinPerfil = Trabajador(51103, "SinPerfil Tres", null);
            TRA_Trabajador antiguo = Trabajador(51104, "Antiguo Cuatro", Perfil(false));
            // Three workers share the same day: a start 45 minutes ago, an end in two hours and no
            // real punch. They differ only in profile: non-free, free, or none.
            foreach (TRA_Trabajador t in new[] { conHorario, libre, sinPerfil })
            {
                Teorico(t, -45, inicio);
                Teorico(t, 120, fin);
            }
            // A start missed 2 h 5 min ago is outside the 60 minutes either side of now that are notified.
            Teorico(antiguo, -125, inicio);
            Teorico(antiguo, -100, fin);
            // A punch in the last days, matched to the start: that worker misses nothing.
            TRA_Trabajador fichado = Trabajador(51105, "Fichado Cinco", Perfil(false));
            Teorico(fichado, -45, inicio);
            Teorico(fichado, 120, fin);
            // Punched one minute after the scheduled start. That counts as the start being met, so
            // this worker gets no email.
            Real(fichado, -44);
            // A single rule for event type 3 with no scheduled punch or incidence type given.
            // Every expected email goes to its one address.
            Regla(3, Email("faltas@qualeto.test"));

            // Started before DarUnaVuelta so that every email sent during the round is collected.
            Sonda sonda = Sonda.Escuchar(typeof(Evento_EnviarEmail));
            DarUnaVuelta();

            List<Evento_EnviarEmail> emails = sonda.Recibidos.OfType<Evento_EnviarEmail>().ToList();
            // Single fails if the conHorario worker got no email or more than one.
            Evento_EnviarEmail email = emails.Single(e => e.Cuerpo.StartsWith("Falta Uno "));
            // The expected time is the scheduled start, 45 minutes before Ahora.
            Assert.Equal("Falta Uno no fichó el " + Hora(Ahora.AddMinutes(-45)), email.Cuerpo);
            Assert.Equal(new[] { "faltas@qualeto.test" }, email.DestinosBCC);
            Assert.Equal("Incidencia en sistema de fichajes QUALETO", email.Asunto);
            Assert.DoesNotContain(emails, e => e.Cuerpo.Contains("Libre Dos") || e.Cuerpo.Contains("SinPerfil Tres") || e.Cuerpo.Contains("Antiguo Cuatro") || e.Cuerpo.Contains("Fichado Cinco"));
        }

        [Fact]
        public void Timer10s_UnTrabajadorQueNoSePuedeProcesarNoDetieneALosSiguientes()
        {
            PREA_TipoIncidencia inicio = Incidencia(Accion.InicioPeriodo), fin = Incidencia(Accion.FinPeriodo);
            // A day with a start and no period end: the engine throws for this worker.
            TRA_Trabajador sinFin = Trabajador(51501, "SinFin Uno", Perfil(false));
            Teorico(sinFin, -45, inicio);
            TRA_Trabajador siguiente = Trabajador(51502, "Siguiente Dos", Perfil(false));
            // The rule below is tied to this scheduled start. Its notice shows that the service
            // went on to this worker despite the failure with the previous one.
            PREA_FichajeTeorico entrada = Teorico(siguiente, -45, inicio);
            Teorico(siguiente, 120, fin);
            Real(siguiente, -44);
            Regla(1, Email("aviso@qualeto.test"), entrada.ID);

            Sonda sonda = Sonda.Escuchar(typeof(Evento_EnviarEmail));
            DarUnaVuelta();

            // Single fails if the notice for this worker is missing or repeated.
            Assert.Equal("Siguiente Dos ficha el " + Hora(Ahora.AddMinutes(-45)) + ". Estaba configurada su notificación", sonda.Recibidos.OfType<Evento_EnviarEmail>().Single(e => e.Cuerpo.StartsWith("Siguiente Dos")).Cuerpo);
        }

        [Fact]
        public void Incidencias_DanElTipoDeNotificacionDeSuEstado()
        {
            PREA_TipoIncidencia inicio = Incidencia(Accion.InicioPeriodo), fin = Incidencia(Accion.FinPeriodo), entrada = Incidencia(Accion.Entrada);
            // Punched start with a notice set on it (1); a real entry while in (4).
            TRA_Trabajador dentro = Trabajador(51201, "Dentro Uno", Perfil(false));
            PREA_FichajeTeorico inicioDentro = Teorico(dentro, -50, inicio);
            Teorico(dentro, 120, fin);
            Real(dentro, -49);
            PREA_Fichaje incoherente = Real(dentro, -15, entrada);
            // A start 10 minutes late, past the profile's 5 minutes (5). A whole day punched, handled before the others,
            // must not stop the service on its way to them.
            TRA_Trabajador tarde = Trabajador(51202, "Tarde Dos", Perfil(false, 5));
            // No real punch: the start is 10 minutes late against a profile allowance of 5.
            Teorico(tarde, -10, inicio);
            Teorico(tarde, 120, fin);
            TRA_Trabajador completo = Trabajador(51200, "Completo Tres", Perfil(false));
            Teorico(completo, -55, inicio);
            Teorico(completo, -35, fin);
            Real(completo, -55);
            Real(completo, -34);
            // Only rule 1 names a scheduled punch. Rules 4 and 5 carry SMS actions and neither a
            // scheduled punch nor an incidence type.
            Regla(1, Email("aviso@qualeto.test"), inicioDentro.ID);
            Regla(4, SMS("600000004"));
            Regla(5, SMS("600000005"));

            // One probe listens for both event types, so a single round gathers emails and SMS
            // together.
            Sonda sonda = Sonda.Escuchar(typeof(Evento_EnviarEmail), typeof(EnviarSMS));
            DarUnaVuelta();

            List<PGEvento> eventos = sonda.Recibidos.ToList();
            Evento_EnviarEmail email = eventos.OfType<Evento_EnviarEmail>().Single(e => e.Cuerpo.StartsWith("Dentro Uno"));
            Assert.Equal("Dentro Uno ficha el " + Hora(Ahora.AddMinutes(-50)) + ". Estaba configurada su notificación", email.Cuerpo);
            EnviarSMS sms4 = eventos.OfType<EnviarSMS>().Single(e => e.Texto.StartsWith("Dentro Uno"));
            Assert.Equal("Dentro Uno ficha el " + Hora(Ahora.AddMinutes(-15)) + " de forma incoherente", sms4.Texto);
            Assert.Equal("600000004", sms4.NumeroDestino);
            EnviarSMS sms5 = eventos.OfType<EnviarSMS>().Single(e => e.Texto.StartsWith("Tarde Dos"));
            Assert.Equal("Tarde Dos: se esperaba su entrada a las " + Hora(Ahora.AddMinutes(-10)), sms5.Texto);
            Assert.Equal("600000005", sms5.NumeroDestino);
            // Exactly one stored notification of type 4 points at the Entrada punch and at no
            // scheduled punch.
            Assert.Equal(1, _Dc.PREA_Notificacions.Count(x => x.IDTipoEventoNotificacion == 4 && x.IDFichajeReal == incoherente.ID && x.IDFichajeTeorico == null));
            // Both periods of the completo worker are punched within a minute of schedule, so no
            // SMS names that worker.
            Assert.DoesNotContain(eventos.OfType<EnviarSMS>(), e => e.Texto.StartsWith("Completo Tres"));
        }

        [Fact]
        public void Notificador_CadaReglaDaUnEventoPorAccionYNoRepiteLoYaNotificado()
        {
            PREA_TipoIncidencia inicio = Incidencia(Accion.InicioPeriodo), fin = Incidencia(Accion.FinPeriodo);
            PREA_TipoIncidencia medico = Incidencia(Accion.Salida, null, "Médico");
            TRA_Trabajador trabajador = Trabajador(51301, "Manual Uno", Perfil(false));
            Teorico(trabajador, -50, inicio);
            Teorico(trabajador, 120, fin);
            Real(trabajador, -49);
            // A manual punch carrying the Médico incidence. The rule below matches it through
            // medico.ID and has no scheduled punch.
            PREA_Fichaje manual = Real(trabajador, -15, medico, true);
            // One rule with two actions, an email and an SMS, both fired by the same punch.
            Regla(2, Email("rrhh@qualeto.test"), null, medico.ID, SMS("600000002"));

            Sonda sonda = Sonda.Escuchar(typeof(Evento_EnviarEmail), typeof(EnviarSMS));
            // Two rounds in a row: the Single checks below fail if the second round sends the
            // email again, and the stored notification count must still be 1.
            DarUnaVuelta();
            DarUnaVuelta();

            // The email body and the SMS text are expected to be the same string.
            string texto = "Manual Uno ficha el " + Hora(Ahora.AddMinutes(-15)) + " una incidencia de tipo Médico";
            List<PGEvento> eventos = sonda.Recibidos.ToList();
            Assert.Equal(new[] { "rrhh@qualeto.test" }, eventos.OfType<Evento_EnviarEmail>().Single(e => e.Cuerpo.StartsWith("Manual Uno")).DestinosBCC);
            Assert.Equal(texto, eventos.OfType<Evento_EnviarEmail>().Single(e => e.Cuerpo.StartsWith("Manual Uno")).Cuerpo);
            Assert.Equal("600000002", eventos.OfType<EnviarSMS>().Single(e => e.Texto == texto).NumeroDestino);
            Assert.Equal(1, _Dc.PREA_Notificacions.Count(x => x.IDTipoEventoNotificacion == 2 && x.IDFichajeReal == manual.ID && x.IDFichajeTeorico == null));
        }

        [Fact]
        public void Notificador_SmsAVariosTelefonos_LlegaACadaUno()
        {
            PREA_TipoIncidencia inicio = Incidencia(Accion.InicioPeriodo), fin = Incidencia(Accion.FinPeriodo);
            PREA_TipoIncidencia gestion = Incidencia(Accion.Salida, null, "Gestión");
            TRA_Trabajador trabajador = Trabajador(51401, "Varios Uno", Perfil(false));
            Teorico(trabajador, -50, inicio);
            Teorico(trabajador, 120, fin);
            Real(trabajador, -49);
            Real(trabajador, -15, gestion, true);
            // A single SMS action that lists two numbers.
            Regla(2, new AccionNotificacion_EnviarSMS { Telefonos = new List<string> { "600000011", "600000012" } }, null, gestion.ID);

            Sonda sonda = Sonda.Escuchar(typeof(EnviarSMS));
            DarUnaVuelta();

            // One EnviarSMS per number. They are sorted so the order in which they were sent does
            // not matter.
            Assert.Equal(new[] { "600000011", "600000012" }, sonda.Recibidos.OfType<EnviarSMS>().Where(e => e.Texto.StartsWith("Varios Uno")).Select(e => e.NumeroDestino).OrderBy(n => n));
        }
    }
}
