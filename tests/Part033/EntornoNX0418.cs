/*
 * Builds, once for the NX0418 collection, the database rows and the TCP endpoint the console tests
 * rely on, then restarts the console service so it reads them. The constructor inserts a room and
 * bed, a patient, a nurse in an alarm group, a reason, a terminal and a console, and links the
 * console to the room by an alarm rule. It then creates a live alarm and a task through CrearAviso
 * and sets other workers aside. Only then does it listen on 6661, restart the service with
 * loopback broadcasts and wait in AceptarConsola for the service to dial in. Dispose undoes this
 * in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using BD;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioPantallaTactil;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part033
{
    /// <summary>
    /// xUnit shares one EntornoNX0418 among all classes marked with this collection and runs them
    /// one after another; only the attributes matter, so the body stays empty.
    /// </summary>
    [CollectionDefinition("NX0418")]
    public class ColeccionNX0418 : ICollectionFixture<EntornoNX0418>
    {
    }

    /// <summary>
    /// The installation the tests share: a room with a bed and its patient, a terminal (−44) in the room, an NX0418
    /// console (−65) at 127.0.0.1 linked to it by an alarm rule, a worker of an alarm group, a reason, a live alarm and a
    /// task; then the service restarted with its broadcasts pointed at 127.0.0.1, and the console played on port 6661.
    /// </summary>
    public class EntornoNX0418 : IDisposable
    {
        /// <summary>
        /// The same MAC in two forms: with colons for the resource configuration, without them for
        /// the simulated console's identity.
        /// </summary>
        public const string MAC = "00:1A:2B:3C:4D:5E";
        public const string MACSinSeparar = "001A2B3C4D5E";

        public TcpListener Escucha { get; private set; }
        public ConsolaNX0418Simulada Consola { get; private set; }
        public Servicio_IntegracionNX0418.Servicio_IntegracionNX0418 Servicio { get; }
        /// <summary>
        /// IDs set by the constructor. IDAlarma and IDTarea are the firing IDs CrearAviso returns,
        /// not notice IDs.
        /// </summary>
        public int IDConsola, IDTerminal, IDHabitacion, IDPaciente, IDTrabajador, IDMotivo, IDAlarma, IDTarea;

        public EntornoNX0418()
        {
            Servicio = Programa.Servicio<Servicio_IntegracionNX0418.Servicio_IntegracionNX0418>();
            using (BDDataContext dc = new BDDataContext())
            {
                // Each resource type is inserted only if absent, so a database that already has it
                // is left alone.
                foreach (int tipo in new[] { -65, -44 }.Where(t => !dc.REC_TipoRecursos.Any(x => x.ID == t)))
                    dc.REC_TipoRecursos.InsertOnSubmit(new REC_TipoRecurso { ID = tipo, Nombre = "Tipo " + tipo });
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Habitación NX", IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                PAC_Persona paciente = new PAC_Persona { NombreCompleto = "Paciente NX" };
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Enfermera NX", PIN = "1234" };
                dc.PAC_Personas.InsertAllOnSubmit(new[] { paciente, persona });
                PGT_Usuario usuario = new PGT_Usuario();
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Atendida NX", Activo = true };
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                // Submitted here so the zone, people, user and reason have their generated IDs for
                // the rows below.
                dc.SubmitChanges();

                // One past a margin of 1000 above the highest group ID, e.g. a highest ID of 7
                // gives 1007, and an empty table gives 1000. The same number serves as the user's
                // profile ID.
                int idGrupo = (dc.TRA_GrupoTrabajadors.Select(x => (int?)x.ID).Max() ?? 0) + 1000;
                // The bed hangs under the room with the place number that the raw insert assigns
                // to the patient, which puts the patient in the room.
                dc.PLA_Zonas.InsertOnSubmit(new PLA_Zona { Nombre = "Cama NX", IDPadre = habitacion.ID, IDPlaza = 9033 });
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", paciente.ID, 9033);
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(new TRA_GrupoTrabajador { ID = idGrupo });
                // Members of this group can attend alarms, and the worker's user gets the group as
                // profile.
                dc.SAT_GrupoTrabajadors.InsertOnSubmit(new SAT_GrupoTrabajador { IDGrupoTrabajador = idGrupo, Configuracion = new ConfiguracionGrupoTrabajador { PuedeAtenderAlarmas = true }.Serializar() });
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = idGrupo });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto, IDUsuario = usuario.ID });
                // Allows the reason for action type 5, the type CrearAviso gives alarm actions.
                dc.SBA_TipoMotivoAccion_TipoTrabajadors.InsertOnSubmit(new SBA_TipoMotivoAccion_TipoTrabajador { IDTipoMotivoAccion = motivo.ID, IDTipoAccion = 5 });
                REC_Recurso terminal = new REC_Recurso { Nombre = "Terminal NX", IDTipoRecurso = -44, IDZona = habitacion.ID, Configuracion = "<Terminal><IP>127.0.0.1</IP></Terminal>" };
                REC_Recurso consola = CrearConsola(MAC);
                dc.REC_Recursos.InsertAllOnSubmit(new[] { terminal, consola });
                // Second submit, so the terminal and console IDs exist for the alarm rule.
                dc.SubmitChanges();

                // A rule for the room whose action sends its alarms to this console as principal.
                dc.SAT_ReglaAlarmas.InsertOnSubmit(new SAT_ReglaAlarma
                {
                    Orden = -1000,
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
                IDPaciente = paciente.ID;
                IDTrabajador = persona.ID;
                IDMotivo = motivo.ID;
                IDAlarma = CrearAviso(3, "Llamada NX");
                IDTarea = CrearAviso(2, "Tarea NX");

                // The console gets the whole staff list, and one worker of a type it doesn't map stops that list (as
                // written): the other parts' workers are set aside (inactive) while this collection runs.
                _Apartados = new Apartados(dc, persona.ID);
            }

            // Listening starts before the restart so the service's connection to port 6661 finds a
            // listener; AceptarConsola then takes it.
            Escucha = new TcpListener(IPAddress.Loopback, 6661);
            Escucha.Start();
            // The service is stopped, given a configuration that broadcasts to loopback, and
            // started again with it.
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = new ConfiguracionServicioPantallaTactil { DireccionBroadcast = "127.0.0.1" };
            Programa.Servidor.IniciarServicio(Servicio);
            AceptarConsola();
        }

        public static REC_Recurso CrearConsola(string mac)
        {
            return new REC_Recurso
            {
                Nombre = "Consola " + mac,
                IDTipoRecurso = -65,
                Configuracion = new NX0418 { MAC = mac, IP = "127.0.0.1", MascaraRed = "255.0.0.0", Gateway = "127.0.0.1" }.Serializar()
            };
        }

        /// <summary>A live notice of that type in the room, with one firing; a task waits for any worker (or the given destination). Returns the firing.</summary>
        public int CrearAviso(int tipo, string texto, SAActorAviso destino = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // IDReferencia points the notice at the patient.
                SBA_Aviso aviso = new SBA_Aviso { IDTipoAviso = tipo, IDZona = IDHabitacion, Texto = texto, Vivo = true, FechaCreacion = DateTime.Now, IDReferencia = IDPaciente };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                // Submitted so the firing can refer to aviso.ID.
                dc.SubmitChanges();
                SBA_DisparoAviso disparo = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = true };
                dc.SBA_DisparoAvisos.InsertOnSubmit(disparo);
                dc.SubmitChanges();
                // The pending action waits on the firing: type 3 notices get action type 5,
                // matching the reason's allowed type, and any other type gets 2.
                dc.SBA_AccionPendientes.InsertOnSubmit(new SBA_AccionPendiente
                {
                    IDDisparoAviso = disparo.ID,
                    IDTipoAccion = tipo == 3 ? 5 : 2,
                    Fecha = DateTime.Now,
                    Destinos = XElement.Parse(PGObjetoSerializableXML.Serializar(new List<SAActorAviso> { destino ?? new SAActorAviso_TodosTrabajadores() }))
                });
                dc.SubmitChanges();
                return disparo.ID;
            }
        }

        /// <summary>Takes the console's connection (the service connects to it) and says who the console is.</summary>
        public void AceptarConsola()
        {
            // Disposes an earlier simulated console, so a reconnect replaces it.
            Consola?.Dispose();
            var aceptar = Escucha.AcceptTcpClientAsync();
            // Fails the test if the service does not connect within 10 s.
            Assert.True(aceptar.Wait(10000), "La consola no se ha conectado");
            // The accepted socket becomes the simulated console, which identifies itself with the
            // unseparated MAC.
            Consola = new ConsolaNX0418Simulada(aceptar.Result, MACSinSeparar);
        }

        private readonly Apartados _Apartados;

        public void Dispose()
        {
            // The service stops first, so it neither redials nor sends while the console and
            // listener close.
            Programa.Servidor.FinalizarServicio(Servicio);
            Consola?.Dispose();
            Escucha.Stop();
            // Puts back the workers set aside by the constructor.
            _Apartados.Dispose();
            // The console at 127.0.0.1 goes: a later start of the service would dial its port 6661, which 055 plays.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", IDConsola);
        }
    }
}
