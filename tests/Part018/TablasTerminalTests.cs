/*
 * Tests of the jobs that copy data from BD into the terminal's own tables. A fresh environment is
 * built for each test in the constructor and waited into Reposo. Each test then inserts BD rows,
 * sends the event that starts one job, and polls the nex tables. When a check times out, the
 * service's latest error lines are shown with the failure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BD;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.GestionPlazas;
using PAComun.NewServicioConfiguracionIP;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part018
{
    /// <summary>Each job writes the terminal's own tables (MySQL nex) from BD, on its event.</summary>
    [Collection("NewServicioConfiguracionIP")]
    public class TablasTerminalTests : IDisposable
    {
        private readonly BaseDatosTerminal _Nex;
        private readonly EntornoTerminalIP _E;

        public TablasTerminalTests(BaseDatosTerminal nex)
        {
            _Nex = nex;
            // xUnit builds a new instance for each test, so every test gets a restarted service
            // and emptied terminal tables.
            _E = new EntornoTerminalIP(nex);
            _E.EsperarReposo();
        }

        public void Dispose() => _E.Dispose();

        /// <summary>
        /// Polls up to 30 s for at least one matching row; Errores is evaluated after the wait, so
        /// the message shows the errors logged during it.
        /// </summary>
        private void Hay(string tabla, string condicion) => Assert.True(Programa.Esperar(() => _Nex.Contar(tabla, condicion) > 0, 30000), _E.Errores());

        /// <summary>A client (patient) with a bed (place) in a zone under the terminal's.</summary>
        private int CrearCliente(string nombre)
        {
            // Returns the person's ID, which the plaza assignment and the agenda rows use as the
            // client ID; Observaciones is what the clients test expects in Informacion.
            int cliente = EntornoTerminalIP.Crear(new PAC_Persona { NombreCompleto = nombre, Observaciones = "Dieta blanda" });
            EntornoTerminalIP.Crear(new CLI_Cliente { IDPersona = cliente });
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Plaza plaza = new PLA_Plaza { Nombre = "Cama 18A" };
                dc.PLA_Plazas.InsertOnSubmit(plaza);
                dc.SubmitChanges();
                // The bed's zone hangs under the terminal's zone and points to the plaza, which is
                // how the client belongs to the terminal.
                dc.PLA_Zonas.InsertOnSubmit(new PLA_Zona { Nombre = "Cama 18A", IDPadre = _E.IDZona, IDPlaza = plaza.ID });
                dc.SubmitChanges();
                // The assignment starts now, so it is current when the clients job runs.
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza, FechaInicio) VALUES ({0}, {1}, {2})", cliente, plaza.ID, DateTime.Now);
            }
            return cliente;
        }

        [Fact]
        public void Configuracion_AlModificarseElTerminal_EscribeSusParametros_YAvisaDeRecargar()
        {
            // Listening starts before the event so the reload notice cannot arrive first.
            Sonda sonda = Sonda.Escuchar(typeof(EventoRecargarConfiguracionTerminal));
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = _E.IDTerminal, IDTipoRecurso = -500 });
            Assert.True(sonda.Esperar<EventoRecargarConfiguracionTerminal>(x => x.IDRecurso == _E.IDTerminal, 30000) != null, _E.Errores());
            // Both values come from the alarm texts stored in the terminal's configuration: the
            // long one in 30000, the short one in 32000, each after 0000.
            Assert.Equal("0000Alarma de baño", _Nex.Sql("SELECT Valor FROM TER_Configuracion WHERE IdParametro = 30000"));
            Assert.Equal("0000B", _Nex.Sql("SELECT Valor FROM TER_Configuracion WHERE IdParametro = 32000"));
        }

        [Fact]
        public void FuncionesTrabajadores_AlCambiarUnPIN_EscribeElTrabajadorConSuTipo()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Enfermera 18", PIN = "1818" };
                PGT_Usuario usuario = new PGT_Usuario();
                dc.PAC_Personas.InsertOnSubmit(persona);
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                dc.SubmitChanges();
                // The group ID is one step past the largest existing ID plus 1017, so it cannot
                // collide: maximum 5 gives 1023, an empty table gives 1018.
                int grupo = (dc.TRA_GrupoTrabajadors.Select(x => (int?)x.ID).Max() ?? 0) + 1018;
                dc.ExecuteCommand("INSERT INTO TRA_GrupoTrabajadors (ID, Nombre, IDTipoTrabajador) VALUES ({0}, 'Enfermeras', -1)", grupo);
                // The profile ID equals the group ID, tying the user to the group and its worker
                // type.
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = grupo });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto, IDUsuario = usuario.ID });
                dc.SubmitChanges();
            }
            Programa.Servidor.EnviarEvento(null, new PGEvento_PinModificado());
            // The row must carry the person's name and PIN with Tipo 1.
            Hay("TER_TarjetasNombreMenus", "PIN = '1818' AND Nombre = 'Enfermera 18' AND Tipo = 1");
        }

        [Fact]
        public void UCRs_AlModificarseUna_GuardaSuPosicionEnBD_YLaEscribeEnElTerminal()
        {
            int persona = EntornoTerminalIP.Crear(new PAC_Persona { NombreCompleto = "Residente UCR" });
            int ucr = EntornoTerminalIP.Crear(new REC_Recurso { Nombre = "UCR 18", IDTipoRecurso = -130, IDZona = _E.IDZona, IDPersona = persona,
                Configuracion = new NewNX0130 { Codigo = 4660, Posicion = 3 }.Serializar() });
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = ucr, IDTipoRecurso = -130 });
            // Position 3 is expected to land in parameter 1003, one of the rows the environment
            // seeds empty.
            Hay("TER_Configuracion", "IdParametro = 1003 AND Valor = '4660'");
            using (BDDataContext dc = new BDDataContext())
                Assert.Equal(3, ((NewNX0130)dc.REC_Recursos.First(x => x.ID == ucr).LeerConfiguracion()).PosicionAsignada);
        }

        [Fact]
        public void MotivosCodificacion_AlNotificarseCambios_EscribeLosMotivosActivos()
        {
            int motivo = EntornoTerminalIP.Crear(new SBA_TipoMotivoAccion { Nombre = "Caída 18", Activo = true });
            Programa.Servidor.EnviarEvento(null, new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.MOTIVOS });
            // The motive's BD ID must become the row's ID.
            Hay("TER_MotivosCodificacionEx", $"ID = {motivo} AND Texto = 'Caída 18'");
        }

        [Fact]
        public void Clientes_AlCambiarLaPlaza_EscribeLosClientesDeLaZona()
        {
            // The account's second accepted password is switched before the clients job runs.
            _Nex.Claves("TERMINAL_DB_PASSWORD");
            CrearCliente("Paciente 18");
            Programa.Servidor.EnviarEvento(null, new PGEvento_CambioPlaza());
            Hay("TER_TerminalPacienteCama", "Paciente = 'Paciente 18' AND Cama = 'Cama 18A' AND Informacion = 'Dieta blanda'");
        }

        [Fact]
        public void Agenda_AlModificarseLaDeUnCliente_EscribeSusTelefonos()
        {
            int cliente = CrearCliente("Paciente agenda 18");
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("INSERT INTO PAC_AgendaClientes (IDCliente, Nombre, Telefono, Favorito, Visible) VALUES ({0}, 'Hija', '600111222', 1, 1)", cliente);
            // The event names the client by the ID CrearCliente returned.
            Programa.Servidor.EnviarEvento(null, new PAEvento_AgendaModificada { Tipo = PAEvento_AgendaModificada.TipoAgendaModificada.Cliente, IDElementosModificados = new List<int> { cliente } });
            Hay("TER_Agenda", "Nombre = 'Hija' AND Telefono = '600111222'");
        }

        [Fact]
        public void Salvapantallas_EscribeLaImagenPrincipalYLaDelSalvapantallas()
        {
            // An unchanged copy of the settings, written back in finally so later tests in the
            // shared database see the original images.
            PGConfiguracionNucleo antes = PGConfiguracionNucleo.DeBD();
            try
            {
                PGConfiguracionNucleo nucleo = PGConfiguracionNucleo.DeBD();
                nucleo.IDImagenFondoPantallaCentro = CrearImagen(Color.Red);
                nucleo.IDImagenSalvaPantallaCentro = CrearImagen(Color.Blue);
                // Writing the settings before the event makes them visible to the images job.
                nucleo.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Host, PGConfiguracionNucleo.IDConfiguracionNucleo);
                Programa.Servidor.EnviarEvento(null, new EventoConfiguracionIP { Accion = EventoConfiguracionIP.TipoAccion.GestionarImagenes, IdTerminales = new List<int> { _E.IDTerminal } });
                Hay("TER_Imagen", "MainPac = 1");
                Hay("TER_Imagen", "Salvapantallas = 1");
            }
            finally
            {
                antes.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Host, PGConfiguracionNucleo.IDConfiguracionNucleo);
            }
        }

        private static int CrearImagen(Color color)
        {
            // A 40 by 30 image of one colour, saved as PNG; the Graphics is disposed before Save
            // so the fill is done when the image is encoded.
            using (Bitmap b = new Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(color);
                b.Save(ms, ImageFormat.Png);
                // Returns the new image's ID, which the settings store as the background or
                // screensaver image.
                return EntornoTerminalIP.Crear(new PAC_Imagen { Imagen = ms.ToArray() });
            }
        }
    }
}
