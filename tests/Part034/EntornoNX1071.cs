/*
 * Collection fixture for the NX1071 tests: built once for the collection, it seeds the database
 * and listens on Puerto. It then starts the service and accepts the console connection that the
 * service makes. The listener must be started before the service, so that the service's connection
 * waits there for AceptarConsola. Dispose reverses the setup: it stops the service, closes the
 * console and the listener, and only then restores the workers that were set aside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAServidor.Tests.Part033;
using Xunit;

namespace PAServidor.Tests.Part034
{
    [CollectionDefinition("NX1071")]
    public class ColeccionNX1071 : ICollectionFixture<EntornoNX1071>
    {
    }

    /// <summary>
    /// A room with an IP terminal (−500), an NX1071 console (−94) at 127.0.0.1 linked to it by an alarm rule, a nurse with
    /// a PIN and an active reason; the service started just behind the licence check, the console played on port 6671
    /// (same frames and AES as the NX0418's, so its player is reused).
    /// </summary>
    public class EntornoNX1071 : IDisposable
    {
        public const int Puerto = 6671;
        public const string MAC = "00:1A:2B:3C:4D:71";
        public const string MACSinSeparar = "001A2B3C4D71";

        public TcpListener Escucha { get; private set; }
        public ConsolaNX0418Simulada Consola { get; private set; }
        public Servicio_IntegracionNX1071.Servicio_IntegracionNX1071 Servicio { get; }
        public int IDConsola, IDTerminal, IDHabitacion, IDTrabajador, IDMotivo;
        private readonly Apartados _Apartados;

        public EntornoNX1071()
        {
            Servicio = Programa.Servicio<Servicio_IntegracionNX1071.Servicio_IntegracionNX1071>();
            using (BDDataContext dc = new BDDataContext())
            {
                // Only missing types are inserted, so reruns against the same database do not
                // collide on these fixed ids.
                foreach (int tipo in new[] { -94, -500 }.Where(t => !dc.REC_TipoRecursos.Any(x => x.ID == t)))
                    dc.REC_TipoRecursos.InsertOnSubmit(new REC_TipoRecurso { ID = tipo, Nombre = "Tipo " + tipo });
                int enfermeria = (int)SBA_TipoTrabajador.EnumTipoSistema.Enfermeria;
                if (!dc.SBA_TipoTrabajadors.Any(x => x.ID == enfermeria))
                    dc.SBA_TipoTrabajadors.InsertOnSubmit(new SBA_TipoTrabajador { ID = enfermeria, TiempoTimeoutEnTerminal = 30 });
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Habitación 1071", IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Enfermera 1071", PIN = "1071", Activo = true };
                dc.PAC_Personas.InsertOnSubmit(persona);
                PGT_Usuario usuario = new PGT_Usuario();
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Atendida 1071", Activo = true, IDTipoAccion = 5 };
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                // Saving here gives the room, person, user and reason their ids before the rows
                // below refer to them.
                dc.SubmitChanges();

                // Group ids are explicit, not generated: one more than the current maximum plus
                // 999, so a maximum of 12 gives 1012, and an empty table gives 1000.
                int idGrupo = (dc.TRA_GrupoTrabajadors.Select(x => (int?)x.ID).Max() ?? 0) + 1000;
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(new TRA_GrupoTrabajador { ID = idGrupo, IDTipoTrabajador = enfermeria });
                // The user's profile id is the group's id, so the user belongs to the nurse group.
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = idGrupo });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto, IDUsuario = usuario.ID });
                REC_Recurso terminal = new REC_Recurso { Nombre = "Terminal 1071", IDTipoRecurso = -500, IDZona = habitacion.ID, Configuracion = "<NewTerminalIP><DireccionIP>127.0.0.2</DireccionIP></NewTerminalIP>" };
                REC_Recurso consola = new REC_Recurso
                {
                    Nombre = "Consola 1071", IDTipoRecurso = -94, IDZona = habitacion.ID,
                    Configuracion = new NX1071 { MAC = MAC, IP = "127.0.0.1", MascaraRed = "255.0.0.0", Gateway = "127.0.0.1" }.Serializar()
                };
                dc.REC_Recursos.InsertAllOnSubmit(new[] { terminal, consola });
                dc.SubmitChanges();
                // Saved after the resources, because the rule refers to consola.ID.
                dc.SAT_ReglaAlarmas.InsertOnSubmit(new SAT_ReglaAlarma
                {
                    Orden = -1071,
                    IDZona = habitacion.ID,
                    Configuracion = new ConfiguracionAccionesAlarma
                    {
                        AccionesAlarma = new List<AccionAlarma> { new AccionAlarma_EnviarConsolaEnfermeraNX0418 { Consolas = new List<int> { consola.ID }, Tipo = AccionAlarma_EnviarConsolaEnfermeraNX0418.TipoConsola.Principal } }
                    }.Serializar()
                });
                dc.SubmitChanges();
                IDConsola = consola.ID;
                IDTerminal = terminal.ID;
                IDHabitacion = habitacion.ID;
                // The worker id used in the console messages is the person's id.
                IDTrabajador = persona.ID;
                IDMotivo = motivo.ID;

                // The console gets the whole staff list, and one worker of a type it doesn't map stops that list (as
                // written): the other parts' workers are set aside (inactive) while this collection runs.
                _Apartados = new Apartados(dc, persona.ID);
            }

            Escucha = new TcpListener(IPAddress.Loopback, Puerto);
            Escucha.Start();
            // The fixture expects the service not to be running yet, because the configuration
            // must be set before it starts.
            Assert.False(Servicio.Iniciado);
            Servicio.Configuracion = new ServicioIntegracionNX1071 { Puerto = Puerto, DireccionBroadcast = "127.0.0.1", MostrarMensajesDebug = true };
            Programa.Servidor.IniciarServicio(Servicio);
            AceptarConsola();
        }

        /// <summary>Takes the console's connection (the service connects to it) and says who the console is.</summary>
        public void AceptarConsola()
        {
            // Disposing the old console frees its socket before the new connection is taken.
            Consola?.Dispose();
            var aceptar = Escucha.AcceptTcpClientAsync();
            // The 15 s limit gives the service time to retry its connection.
            Assert.True(aceptar.Wait(15000), "La consola no se ha conectado");
            Consola = new ConsolaNX0418Simulada(aceptar.Result, MACSinSeparar);
        }

        public void Dispose()
        {
            // The service is stopped before the listener so that it does not reconnect while the
            // listener is being closed.
            Programa.Servidor.FinalizarServicio(Servicio);
            Consola?.Dispose();
            Escucha.Stop();
            _Apartados.Dispose();
        }
    }
}
