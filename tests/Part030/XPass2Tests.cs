using System;
using System.Linq;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;

namespace PAServidor.Tests.Part030
{
    /// <summary>
    /// The -97 XPass2 card reader (id 9701, attendance, pending
    /// configuration) that the service's start made, on the BioStar 2 stand-in, driven by the service's ticks.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class XPass2Tests
    {
        private readonly EntornoBravero _E;

        public XPass2Tests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // Configured (clock, log cleared), then the reader's users are read, the database's worker card written.
        [Fact]
        public void ConfiguraElLectorYLeEscribeLosUsuarios()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.XPass2.Usuarios.Values.Any(u => u.Tarjetas.Any(t => t.Skip(27).SequenceEqual(new byte[] { 0x1A, 0, 0, 0, 0xC1 })))));
            Assert.InRange(_E.XPass2.Hora, (uint)(DateTime.Now.AddMinutes(-5) - new DateTime(1970, 1, 1)).TotalSeconds, uint.MaxValue);
        }

        // A card pass on the reader is downloaded and saved as the worker's punch.
        [Fact]
        public void LosEventosSeGuardanComoFichajes()
        {
            // Other parts' workers with cards are on the attendance reader too: the pass is the worker's card.
            string usuario = null;
            Assert.True(EntornoBravero.Esperar(() => (usuario = _E.XPass2.Usuarios.FirstOrDefault(u => u.Value.Tarjetas.Any(t => t.Skip(27).SequenceEqual(new byte[] { 0x1A, 0, 0, 0, 0xC1 }))).Key) != null));
            DateTime hora = EntornoBravero.HoraFichaje.AddHours(2);
            _E.XPass2.Registrar(0x1006, usuario, hora);

            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.PREA_Fichajes.Any(f => f.IDRecursoLector == _E.IDXPass2 && f.IDTrabajador == _E.IDTrabajador && f.Fecha == hora))));
        }

        // The keypad reader (-96, access) added while the service runs: the next check of the lists takes it in, it is
        // configured, and the one person of its profile, who uses card and PIN (SUP_Personas), is written with that mode,
        // her card and her PIN's digest; her card-and-PIN pass is saved as her access.
        [Fact]
        public void ElTecladoEscribeTarjetaYPinYGuardaElAcceso()
        {
            var teclado = new Suprema.SupremaAPI.Lector { Id = 9601, Puerto = 51212, Tipo = Suprema.BS2DeviceTypeEnum.XPASS2_KEYPAD, Hora = 1 };
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Add(teclado);
            int eva = EntornoBravero.Crear(new PAC_Persona { NombreCompleto = "Eva Sanz", PIN = "1234" });
            int tarjeta = EntornoBravero.Crear(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -2, NSerie = "1A000000C2", IDPersona = eva,
                Configuracion = new Dispositivo_RFID { CodigoRFID = "1A000000C2" }.Serializar() });
            EntornoBravero.Crear(new SUP_Persona { IDPersona = eva, ModoIdentificacion = (int)AppBD.SUP_TipoIdentificacion.TarjetaPIN });
            int recurso = EntornoBravero.Crear(new REC_Recurso { Nombre = "XPass2 teclado", IDTipoRecurso = -96, Configuracion = new RFIDXpass2 { Identificador = 9601,
                DireccionIP = "127.0.0.1", Puerto = 51212, PendienteConfigurar = true, TipoDispositivo = TarjeteroXPass.TipoTarjeteroXPass.Accesos }.Serializar() });
            int perfil = EntornoBravero.Crear(new ACC_Perfil { Nombre = "Teclado" });
            EntornoBravero.Crear(new ACC_Perfil_Recurso { IDPerfil = perfil, IDRecurso = recurso });
            EntornoBravero.Crear(new ACC_Persona { IDPersona = eva, IDPerfil = perfil, Vigente = 1 });
            try
            {
                Comprobar();
                byte[] pin = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("1234"));
                string usuario = null;
                Assert.True(EntornoBravero.Esperar(() => (usuario = teclado.Usuarios.Values.FirstOrDefault(u => u.AuthMode == (byte)Suprema.BS2CardAuthMode.CARD_AND_PIN
                    && u.Pin.SequenceEqual(pin) && u.Tarjetas[0].Skip(27).SequenceEqual(new byte[] { 0x1A, 0, 0, 0, 0xC2 }))?.Id) != null, 30000));
                Assert.Single(teclado.Usuarios);
                Assert.True(teclado.Hora > 1);
                DateTime hora = EntornoBravero.HoraFichaje.AddHours(3);
                teclado.Registrar(0x1007, usuario, hora);
                Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == recurso && a.IDPersona == eva && a.Permitido && a.Fecha == hora)), 30000));
            }
            finally
            {
                Quitar(teclado, eva, recurso, tarjeta, perfil);
            }
        }

        // An access reader (-97) added while the service runs that already holds its one person's card under its own
        // two-digit ID: the reader's users are read with their IDs and cards, so that user stays, neither written anew
        // nor removed.
        [Fact]
        public void ElUsuarioQueYaTieneLaTarjetaSeQuedaEnElLector()
        {
            var lector = new Suprema.SupremaAPI.Lector { Id = 9702, Puerto = 51213, Hora = 1 };
            byte[] dato = new byte[Suprema.BS2Environment.BS2_CARD_DATA_SIZE];
            new byte[] { 0x1A, 0, 0, 0, 0xC3 }.CopyTo(dato, dato.Length - 5);
            lector.Usuarios["12"] = new Suprema.SupremaAPI.UsuarioLector { Id = "12", AuthMode = (byte)Suprema.BS2CardAuthMode.CARD_ONLY, Tarjetas = { dato } };
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Add(lector);
            int luis = EntornoBravero.Crear(new PAC_Persona { NombreCompleto = "Luis Gil" });
            int tarjeta = EntornoBravero.Crear(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -2, NSerie = "1A000000C3", IDPersona = luis,
                Configuracion = new Dispositivo_RFID { CodigoRFID = "1A000000C3" }.Serializar() });
            int recurso = EntornoBravero.Crear(new REC_Recurso { Nombre = "XPass2 puerta", IDTipoRecurso = -97, Configuracion = new RFIDXpass2 { Identificador = 9702,
                DireccionIP = "127.0.0.1", Puerto = 51213, TipoDispositivo = TarjeteroXPass.TipoTarjeteroXPass.Accesos }.Serializar() });
            int perfil = EntornoBravero.Crear(new ACC_Perfil { Nombre = "Puerta" });
            EntornoBravero.Crear(new ACC_Perfil_Recurso { IDPerfil = perfil, IDRecurso = recurso });
            EntornoBravero.Crear(new ACC_Persona { IDPersona = luis, IDPerfil = perfil, Vigente = 1 });
            try
            {
                Comprobar();
                Assert.True(EntornoBravero.Esperar(() => lector.Hora > 1, 30000));
                lock (lector) Assert.Equal(new[] { "12" }, lector.Usuarios.Keys.ToArray());
                Assert.True(lector.Usuarios["12"].Tarjetas.Single().SequenceEqual(dato));
            }
            finally
            {
                Quitar(lector, luis, recurso, tarjeta, perfil);
            }
        }

        // An access reader (-97) added while the service runs whose configured address no longer reaches it, but that the
        // SDK reaches by its identifier: it is connected by that identifier, and its configuration sets its clock.
        [Fact]
        public void ElLectorConectadoPorIdentificadorSePoneEnHora()
        {
            var lector = new Suprema.SupremaAPI.Lector { Id = 9703, Puerto = 51214, Hora = 1 };
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Add(lector);
            int recurso = EntornoBravero.Crear(new REC_Recurso { Nombre = "XPass2 patio", IDTipoRecurso = -97, Configuracion = new RFIDXpass2 { Identificador = 9703,
                DireccionIP = "127.0.0.3", Puerto = 51214, PendienteConfigurar = true, TipoDispositivo = TarjeteroXPass.TipoTarjeteroXPass.Accesos }.Serializar() });
            try
            {
                Comprobar();
                Assert.True(EntornoBravero.Esperar(() => lector.Hora > 1, 30000));
            }
            finally
            {
                Quitar(lector, 0, recurso, 0, 0);
            }
        }

        // Removes a case's reader, with its resource, the person's card and access rows and the profile; the service
        // then drops the reader.
        private void Quitar(Suprema.SupremaAPI.Lector lector, int persona, int recurso, int tarjeta, int perfil)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.DeleteAllOnSubmit(dc.REC_Recursos.Where(r => r.ID == recurso || r.ID == tarjeta));
                dc.ACC_Perfil_Recursos.DeleteAllOnSubmit(dc.ACC_Perfil_Recursos.Where(r => r.IDPerfil == perfil));
                dc.ACC_Personas.DeleteAllOnSubmit(dc.ACC_Personas.Where(p => p.IDPerfil == perfil));
                dc.ACC_Perfils.DeleteAllOnSubmit(dc.ACC_Perfils.Where(p => p.ID == perfil));
                dc.SUP_Personas.DeleteAllOnSubmit(dc.SUP_Personas.Where(p => p.IDPersona == persona));
                dc.SubmitChanges();
            }
            Comprobar();
            lock (Suprema.SupremaAPI.Lectores) Suprema.SupremaAPI.Lectores.Remove(lector);
        }

        // The service's next tick checks its lists against the database (it would within 60 s).
        private void Comprobar() => typeof(Servicio_IntegracionBravero.Servicio_IntegracionBravero).GetField("_SegundosDesdeComprobacion",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_E.Servicio, 1000000);

        // Each family's notifier keeps its reader's row in the window and writes its lines to the log.
        [Fact]
        public void LaVentanaListaLosLectoresDeCadaFamilia()
        {
            foreach (int id in new[] { EntornoBravero.ID_VIRDI, EntornoBravero.ID_XPASS, EntornoBravero.ID_XPASS2, _E.IDZK })
                Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(id)?[4]?.Length > 0, 10000), id.ToString());
            Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(EntornoBravero.ID_XPASS2)[4] == "EnReposo", 30000));
            // The families' lines (the log keeps 100): Virdi and ZKTeco by their readers' addresses, X-Pass and XPass2 (on
            // 127.0.0.1) by their texts.
            System.Windows.Forms.DataGridView sucesos = ((Servicio_IntegracionBravero.FServicioBravero)_E.Servicio.Ventana).listaSucesos;
            var faltan = new System.Collections.Generic.List<string> { "127.0.0.36", EntornoBravero.IP_ZK, "dispositivo " + EntornoBravero.ID_XPASS, "dispositivo " + EntornoBravero.ID_XPASS2 };
            Assert.True(EntornoBravero.Esperar(() =>
            {
                foreach (string[] l in Programa.EnVentana(() => sucesos.Rows.Cast<System.Windows.Forms.DataGridViewRow>()
                    .Select(f => new[] { f.Cells[1].Value?.ToString(), f.Cells[3].Value?.ToString() }).ToArray()))
                    faltan.RemoveAll(b => b == l[0] || l[1]?.Contains(b) == true);
                return faltan.Count == 0;
            }, 30000), string.Join(", ", faltan));
        }
    }
}
