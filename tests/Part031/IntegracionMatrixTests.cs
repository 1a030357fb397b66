/*
 * Drives the Matrix hub integration service end to end against the shared EntornoMatrix fixture.
 * Each test changes rows in BD or in the hub's database through _E.Hub, sends a message over the
 * fixture's TCP link or UDP socket, or raises a server event. It then polls with Programa.Esperar
 * or waits on a Sonda probe until the service has reacted. The fixture owns the hub, reader, card,
 * profile, worker and zone that every test refers to by ID. Tests that restart the service restart
 * it again afterwards, so later tests find it as before.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BD;
using Eventos;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionMatrix;
using Xunit;

namespace PAServidor.Tests.Part031
{
    /// <summary>
    /// The IntegracionMatrix collection keeps xUnit from running this class in parallel with the
    /// other classes of that collection. IClassFixture gives all its tests one EntornoMatrix, so
    /// they share one hub and one running service.
    /// </summary>
    [Collection("IntegracionMatrix")]
    public class IntegracionMatrixTests : IClassFixture<EntornoMatrix>
    {
        /// <summary>
        /// The shared environment; tests add their own rows on top of it and check either those
        /// rows or the fixture's fixed IDs.
        /// </summary>
        private readonly EntornoMatrix _E;

        /// <summary>
        /// xUnit passes in the single class-fixture instance for every test object it creates.
        /// </summary>
        public IntegracionMatrixTests(EntornoMatrix entorno)
        {
            _E = entorno;
        }

        /// <summary>
        /// Runs one query on a new BDDataContext and disposes it right after. The query must
        /// therefore materialize its result (Single, Any, Count) before returning. A fresh context
        /// on each call also keeps LINQ to SQL's identity cache from handing back an entity read
        /// earlier, which matters inside polling lambdas that call this again and again.
        /// </summary>
        private static T Leer<T>(Func<BDDataContext, T> consulta)
        {
            using (BDDataContext dc = new BDDataContext())
                return consulta(dc);
        }

        // ---- The hub's database kept in step with BD ----

        [Fact]
        public void Concentrador_SeConfiguraVaciandoSusTablas_YQuedaConfiguradoConSuVersion()
        {
            // Polls the hub's resource row for up to 30 s until its stored NX0410 configuration
            // reports Configurado; only then are the version and the emptied permission table
            // checked.
            Assert.True(Programa.Esperar(() => (Leer(dc => dc.REC_Recursos.Single(r => r.ID == _E.IDHub)).LeerConfiguracion() as NX0410).Configurado == true, 30000));
            // Read again after the wait, so the version is taken from the configuration as stored
            // once configured.
            NX0410 configuracion = (NX0410)Leer(dc => dc.REC_Recursos.Single(r => r.ID == _E.IDHub)).LeerConfiguracion();
            Assert.Equal("5.00", configuracion.VersionFW);
            // Per the test's name, configuring the hub empties its tables: _Permiso must hold no
            // rows.
            Assert.Equal(0, _E.Hub.Contar("_Permiso"));
            // the hub is listed in the window with the state it is in
            Assert.True(Programa.Esperar(() => _E.FilaDispositivo(_E.IDHub)?[4]?.StartsWith("Servicio_IntegracionMatrix.Estado") == true, 30000));
            // Column 1 of the device row holds the MAC; the wait above uses null-conditionals so a
            // row or state cell not yet present reads as false.
            Assert.Equal(EntornoMatrix.MAC, _E.FilaDispositivo(_E.IDHub)[1]);
        }

        [Fact]
        public void Permisos_LaTarjetaDeQuienTienePerfilSeEscribeEnElConcentrador_YLaQueYaNoLoTieneSeBorra()
        {
            // Waits up to 120 s for the sync to write the fixture card into the hub's ACC_Tarjeta
            // with the same ID, code and profile it has in BD. Contar is given a table and a WHERE
            // condition and is compared as a row count.
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("ACC_Tarjeta", $"ID = {_E.IDTarjeta} AND Codigo = '{EntornoMatrix.TARJETA}' AND IDPerfil = {_E.IDPerfil}") == 1, 120000));
            // Profile and PIN are checked without waiting, on the expectation that the same sync
            // has already written them once the card is there.
            Assert.Equal(1, _E.Hub.Contar("ACC_Perfil", $"ID = {_E.IDPerfil}"));
            Assert.Equal(1, _E.Hub.Contar("ACC_Pin", $"ID = {_E.IDTrabajador} AND Codigo = '4321'"));
            // Per the test's name, a card that no longer has a profile is deleted: the hub row
            // with ID 999 must be gone within 120 s.
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("ACC_Tarjeta", "ID = 999") == 0, 120000));
        }

        [Fact]
        public void Descarga_PasosDeTarjetaIncidenciasYActivos_PasanABD_YSeBorranDelConcentrador()
        {
            // An asset held by the fixture worker, tagged by a resource whose NSerie equals the
            // code the hub will report in _HistoricoLocalizacion. The location download can
            // therefore map that code to this asset and worker.
            int idActivo = EntornoMatrix.Crear(new ACT_Activo { Descripcion = "Silla de ruedas", IDTrabajador = _E.IDTrabajador });
            int idEtiqueta = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Etiqueta", IDTipoRecurso = -62, NSerie = "ETIQ000001" });
            EntornoMatrix.Crear(new ACT_Activo_Recurso { IDRecurso = idEtiqueta, IDActivo = idActivo });
            // Download rows are written straight into the hub's database. The known card on the
            // fixture reader must become a PREA_Fichajes row for the worker at that time.
            _E.Hub.Sql($"INSERT INTO _PasoTarjeta (CodigoTarjeta, IdTarjetero, Fecha, Resultado) VALUES ('{EntornoMatrix.TARJETA}', {_E.IDLector}, '2026-03-02 08:00:00', 2)");
            // An unknown code must become an ACC_Accesos row that is not permitted, has no person
            // and points at the reader.
            _E.Hub.Sql($"INSERT INTO _PasoTarjeta (CodigoTarjeta, IdTarjetero, Fecha, Resultado) VALUES ('DESCONOCID', {_E.IDLector}, '2026-03-02 08:05:00', 4)");
            // Must lead to a REC_Incidencias row of type TagNoConfigurado.
            _E.Hub.Sql("INSERT INTO _Incidencia (Tipo, Parametro1, Fecha) VALUES (5, 'ABCDEF', '2026-03-02 08:10:00')");
            _E.Hub.Sql($"INSERT INTO _HistoricoLocalizacion (Codigo, IdLector, Fecha) VALUES ('ETIQ000001', {_E.IDLector}, '2026-03-02 08:15:00')");

            // Each hub table is expected to be emptied once its rows are moved, so all three being
            // empty is the point at which BD is checked.
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("_PasoTarjeta") == 0 && _E.Hub.Contar("_Incidencia") == 0 && _E.Hub.Contar("_HistoricoLocalizacion") == 0, 120000));
            DateTime fecha = new DateTime(2026, 3, 2, 8, 0, 0);
            Assert.True(Leer(dc => dc.PREA_Fichajes.Any(f => f.IDTrabajador == _E.IDTrabajador && f.IDRecursoLector == _E.IDLector && f.Fecha == fecha)));
            ACC_Acceso acceso = Leer(dc => dc.ACC_Accesos.Single(a => a.Codigo == "DESCONOCID"));
            Assert.False(acceso.Permitido);
            Assert.Null(acceso.IDPersona);
            Assert.Equal(_E.IDLector, acceso.IDRecurso);
            Assert.True(Leer(dc => dc.REC_Incidencias.Any(i => i.IDTipoIncidencia == (int)Incidencia.TagNoConfigurado)));
            // The asset history must tie the tag reading to the reader as antenna and to the
            // asset's worker.
            Assert.True(Leer(dc => dc.ACT_Historicos.Any(h => h.IDActivo == idActivo && h.IDRecursoAntena == _E.IDLector && h.IDTrabajador == _E.IDTrabajador)));
        }

        [Fact]
        public void Descarga_UnCodigoDeMenosDeDiezCaracteres_PasaABD_YSeBorraDelConcentrador()
        {
            // Waits until the hub is configured before touching its download table.
            Assert.True(Programa.Esperar(() => (Leer(dc => dc.REC_Recursos.Single(r => r.ID == _E.IDHub)).LeerConfiguracion() as NX0410).Configurado == true, 30000));
            // A six-character code, shorter than the ten characters of the other codes, must still
            // be downloaded as an access.
            _E.Hub.Sql($"INSERT INTO _PasoTarjeta (CodigoTarjeta, IdTarjetero, Fecha, Resultado) VALUES ('123456', {_E.IDLector}, '2026-03-03 08:00:00', 4)");

            Assert.True(Programa.Esperar(() => _E.Hub.Contar("_PasoTarjeta") == 0, 120000));
            // Single also requires exactly one access row for this code; zero or two would throw.
            ACC_Acceso acceso = Leer(dc => dc.ACC_Accesos.Single(a => a.Codigo == "123456"));
            Assert.False(acceso.Permitido);
            Assert.Equal(_E.IDLector, acceso.IDRecurso);
        }

        [Fact]
        public void Descarga_UnPasoQueFallaEnSuBloque_NoDejaGuardadosLosAnteriores_QueSeGuardanUnaVez()
        {
            Assert.True(Programa.Esperar(() => (Leer(dc => dc.REC_Recursos.Single(r => r.ID == _E.IDHub)).LeerConfiguracion() as NX0410).Configurado == true, 30000));
            DateTime fecha = new DateTime(2026, 3, 4, 8, 0, 0);
            // Binding UDP 27876 on loopback lets the test read the service's debug lines; the bind
            // throws if the port is already taken.
            using (UdpClient depuracion = new UdpClient(new IPEndPoint(IPAddress.Loopback, 27876)))
            {
                // A receive that outlasts 120 s throws a SocketException, failing the test instead
                // of hanging it.
                depuracion.Client.ReceiveTimeout = 120000;
                // a presence swipe, then a vehicle tag whose number after 0111 is not decimal: the pass throws on it
                _E.Hub.Sql($"INSERT INTO _PasoTarjeta (CodigoTarjeta, IdTarjetero, Fecha, Resultado) VALUES ('{EntornoMatrix.TARJETA}', {_E.IDLector}, '2026-03-04 08:00:00', 2), ('0111ABCDTT', {_E.IDLector}, '2026-03-04 08:01:00', 2)");
                IPEndPoint origen = null;
                while (!Encoding.ASCII.GetString(depuracion.Receive(ref origen)).Contains("desde el dispositivo 127.0.0.1")) { }
            }
            // Both passes share one download block and the failure undoes the whole block, so the
            // valid swipe left no fichaje.
            Assert.Equal(0, Leer(dc => dc.PREA_Fichajes.Count(f => f.IDTrabajador == _E.IDTrabajador && f.Fecha == fecha)));

            // Removing the bad row lets the next download succeed with the presence swipe alone.
            _E.Hub.Sql("DELETE FROM _PasoTarjeta WHERE CodigoTarjeta = '0111ABCDTT'");
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("_PasoTarjeta") == 0, 120000));
            // Exactly one fichaje: the failed attempt saved nothing, so the retry does not produce
            // a duplicate.
            Assert.Equal(1, Leer(dc => dc.PREA_Fichajes.Count(f => f.IDTrabajador == _E.IDTrabajador && f.Fecha == fecha)));
        }

        [Fact]
        public void Reposo_PoneEnHoraElConcentradorPorUdp()
        {
            // RecibirUdp waits up to 120 s for a frame with command '2' and outputs its sender;
            // null means none arrived.
            byte[] trama = _E.RecibirUdp('2', 120000, out IPEndPoint origen);
            Assert.NotNull(trama);
            // Frame layout as read here: the MAC without separators at bytes 2–13, then the date
            // as dd/MM/yyyy at bytes 14–23.
            Assert.Equal("001A2B3C4D5E", Encoding.ASCII.GetString(trama, 2, 12));
            // Compared with today's local date at the moment the assertion runs.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), Encoding.ASCII.GetString(trama, 14, 10));
        }

        private static byte[] Trama(char orden, string mac, int posicion, string texto)
        {
            byte[] trama = new byte[108];
            Encoding.ASCII.GetBytes("0" + orden + mac).CopyTo(trama, 0);
            Encoding.ASCII.GetBytes(texto).CopyTo(trama, posicion);
            return trama;
        }

        /// <summary>The service started again: it reads the hubs at its start (the running one rereads them every 120 s).</summary>
        private void Reiniciar()
        {
            // Stop and start on the same service instance, so hub rows changed just before are
            // read at once rather than at the next periodic reread.
            Programa.Servidor.FinalizarServicio(_E.Servicio);
            Programa.Servidor.IniciarServicio(_E.Servicio);
        }

        [Fact]
        public void ConfigurarCOM_UnConcentradorNuevoRecibeSuIPPorUdp_SeReinicia_YQuedaConfiguradoCOM()
        {
            const string MAC = "001A2B3C4D5F", IP = "127.0.0.2"; // no MySQL nor TCP there: the hub then goes on to EstadoError
            // A second hub with both flags false, which per the test's name makes the service send
            // its network settings by UDP. Its own MAC lets RecibirUdp tell its frames apart from
            // the fixture hub's.
            int id = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Concentrador nuevo", IDTipoRecurso = -20,
                Configuracion = new NX0410 { DireccionMAC = "00:1A:2B:3C:4D:5F", DireccionIP = IP, MascaraRed = "255.0.0.0", Gateway = "127.0.0.1", ConfiguradoCOM = false, Configurado = false }.Serializar() });
            // The finally block removes the hub and restarts the service even when an assertion
            // fails.
            try
            {
                Reiniciar();
                // Command '1' frame for this MAC. servicio captures the endpoint to reply to, and
                // the IP, mask and gateway sit at offsets 14, 30 and 46, each NUL-terminated.
                byte[] trama = _E.RecibirUdp('1', 30000, out IPEndPoint servicio, MAC);
                Assert.NotNull(trama);
                // Appending "\0" checks the terminator too, so a longer string with the same start
                // would not pass.
                Assert.Equal(IP + "\0", Encoding.ASCII.GetString(trama, 14, IP.Length + 1));
                Assert.Equal("255.0.0.0\0", Encoding.ASCII.GetString(trama, 30, 10));
                Assert.Equal("127.0.0.1\0", Encoding.ASCII.GetString(trama, 46, 10));
                // Replying "OK" at offset 14 accepts the settings; a reset command '0' must
                // follow.
                _E.Udp.Send(Trama('1', MAC, 14, "OK"), 108, servicio);
                Assert.NotNull(_E.RecibirUdp('0', 10000, out _, MAC)); // reset, then the code waits 60 s for the reboot
                // The 75 s window covers the 60 s reboot wait with margin. servicio is taken anew
                // for the reply, which carries the IP at offset 16.
                Assert.NotNull(_E.RecibirUdp('3', 75000, out servicio, MAC));
                _E.Udp.Send(Trama('3', MAC, 16, IP), 108, servicio);
                // A clock frame '2' follows, and then ConfiguradoCOM must turn true on the
                // resource in BD.
                Assert.NotNull(_E.RecibirUdp('2', 15000, out _, MAC));
                Assert.True(Programa.Esperar(() => ((NX0410)Leer(dc => dc.REC_Recursos.Single(r => r.ID == id)).LeerConfiguracion()).ConfiguradoCOM == true, 15000));
            }
            finally
            {
                // the new hub goes, and the service's one worker thread is back for the first hub alone
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", id);
                Reiniciar();
            }
        }

        [Fact]
        public void ActualizarConfiguracion_UnLectorNuevoSeEscribeEnElConcentrador_YSeReiniciaSuAplicacion()
        {
            // A new reader under the fixture hub with a serial number the hub does not hold yet;
            // no restart is done, so the service's periodic check must find it.
            EntornoMatrix.Crear(new REC_Recurso { Nombre = "Lector nuevo", IDTipoRecurso = ConfiguracionRecursoXML.TIPO_RECURSO_NX0120, IDRecursoPadre = _E.IDHub, NSerie = "LECTOR0005",
                IDZona = _E.IDZona, Configuracion = new NX0120_En_NX0410 { Accion = NX0120_En_NX0410.AccionTarjeta.Solo_guardar_movimiento }.Serializar() });
            // Waits up to 150 s for command '5', which per the test's name restarts the hub's
            // application once the reader is written.
            Assert.NotNull(_E.RecibirUdp('5', 150000, out _)); // checked every 60 s
            // The reader's serial number must now appear as a value in the hub's
            // _ParametroElemento.
            Assert.True(_E.Hub.Contar("_ParametroElemento", "Valor = 'LECTOR0005'") > 0);
            Assert.NotNull(_E.RecibirUdp('2', 40000, out _)); // the clock set after the application's reset: the worker is free again
        }

        // ---- Hub messages on TCP 16666 ----

        [Fact]
        public void Enlace_ConectaAlPuerto16666DelConcentrador_YLeEnviaTUCada10s()
        {
            Assert.True(_E.Conectado);
            // Waits up to 15 s, more than one 10 s period, for the <TU> text on the link.
            Assert.True(_E.Recibir("<TU>", 15000));
        }

        [Fact]
        public void BotonDelPortero_NotificaLaPulsacionConElConcentrador()
        {
            // Sonda collects events of the given types from this call on, so it is created before
            // the message is sent.
            Sonda sonda = Sonda.Escuchar(typeof(PulsacionBotonPortero));
            _E.Enviar("BO");
            // Esperar returns the first event that matches, or null on timeout; the hub is
            // identified by its resource ID.
            Assert.NotNull(sonda.Esperar<PulsacionBotonPortero>(p => p.Identificador == _E.IDHub));
        }

        [Fact]
        public void PasoDeTarjeta_NotificaElPaso_AbreSesion_YLocalizaALaPersona()
        {
            Sonda sonda = Sonda.Escuchar(typeof(PasoTarjeta), typeof(PGEvento_AperturaPuerta));
            // AA layout as built here: reader serial number, card code, then one result digit;
            // digit 6 must come out as AperturaCorrecta.
            _E.Enviar("AA" + EntornoMatrix.LECTOR + EntornoMatrix.TARJETA + "6");
            PasoTarjeta paso = sonda.Esperar<PasoTarjeta>(p => p.CodigoTarjeta == EntornoMatrix.TARJETA);
            Assert.Equal(EntornoMatrix.LECTOR, paso.NumeroSerie);
            Assert.Equal(TipoResultadoPasoTarjeta.AperturaCorrecta, paso.Resultado);
            PGEvento_AperturaPuerta apertura = sonda.Esperar<PGEvento_AperturaPuerta>(a => a.IDPersona == _E.IDTrabajador);
            Assert.Equal(_E.IDLector, apertura.IDRecurso);
            // The location row must carry the reader's zone and the card as tag, and is polled
            // because it lands in BD asynchronously.
            Assert.True(Programa.Esperar(() => Leer(dc => dc.LOC_Localizacions.Any(l => l.IDPersonaLocalizada == _E.IDTrabajador && l.IDZona == _E.IDZona && l.IDRecursoTag == _E.IDTarjeta))));
        }

        [Fact]
        public void PasoDeTarjeta_AbrirConPinCuentaComoAperturaCorrecta_YUnRechazoNoAbreSesion()
        {
            Sonda sonda = Sonda.Escuchar(typeof(PasoTarjeta), typeof(PGEvento_AperturaPuerta));
            // Result digit 3 is reported unchanged as enum value 3.
            _E.Enviar("AA" + EntornoMatrix.LECTOR + EntornoMatrix.TARJETA + "3");
            Assert.Equal((TipoResultadoPasoTarjeta)3, sonda.Esperar<PasoTarjeta>(p => p.CodigoTarjeta == EntornoMatrix.TARJETA).Resultado);
            // Digit 9 must come out as AperturaCorrecta.
            _E.Enviar("AA" + EntornoMatrix.LECTOR + EntornoMatrix.TARJETA + "9");
            Assert.Equal(TipoResultadoPasoTarjeta.AperturaCorrecta, sonda.Esperar<PasoTarjeta>(p => p.CodigoTarjeta == EntornoMatrix.TARJETA).Resultado);
            Assert.NotNull(sonda.Esperar<PGEvento_AperturaPuerta>(a => a.IDPersona == _E.IDTrabajador));
            // A wait with no filter and a 1.5 s limit must return null, so the pass with digit 3
            // raised no opening of its own.
            Assert.Null(sonda.Esperar<PGEvento_AperturaPuerta>(null, 1500));
        }

        /// <summary>
        /// Sets up a visitor: a person with an access profile and its history row, an assignable
        /// card with the given code, and a visit linking them with the given EliminarPerfil. The
        /// card is also inserted straight into the hub's ACC_Tarjeta so an exit can be seen
        /// removing it. Returns the three IDs.
        /// </summary>
        private (int persona, int tarjeta, int visita) CrearVisita(string codigo, int eliminarPerfil)
        {
            int persona = EntornoMatrix.Crear(new PAC_Persona { NombreCompleto = "Visitante " + codigo });
            EntornoMatrix.Crear(new ACC_Persona { IDPersona = persona, IDPerfil = _E.IDPerfil });
            int historico = EntornoMatrix.Crear(new ACC_HistoricoPerfilPersona { IDPersona = persona, IDPerfil = _E.IDPerfil });
            int tarjeta = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Tarjeta visita", IDTipoRecurso = (int)REC_Recurso.Tipo.Asignable_Tarjetas, NSerie = codigo, IDPersona = persona });
            int visita = EntornoMatrix.Crear(new VIS_Visita());
            EntornoMatrix.Crear(new VIS_VisitaPersona { IDVisita = visita, IDPersona = persona, EliminarPerfil = eliminarPerfil, IDHistoricoPerfilPersona = historico });
            // The hub row reuses the BD resource ID, the same key the permissions test checks
            // cards by.
            _E.Hub.Sql($"INSERT INTO ACC_Tarjeta (ID, Codigo, IDPerfil) VALUES ({tarjeta}, '{codigo}', {_E.IDPerfil})");
            return (persona, tarjeta, visita);
        }

        [Fact]
        public void SalidaDeUnaVisita_PorElLectorDeSalida_CierraLaVisitaYBorraLaTarjetaDelConcentrador()
        {
            // A reader under the hub whose destination is the reserved ZonasAcceso; a pass on it
            // counts as a visit's exit.
            int lectorSalida = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Salida", IDTipoRecurso = (int)REC_Recurso.Tipo.PL3000_Lector, IDRecursoPadre = _E.IDHub, NSerie = "SALIDA0001",
                Configuracion = new NX0120_En_NX0410().Serializar() });
            EntornoMatrix.Crear(new ACC_Lector_ZonasAcceso { IDRecurso = lectorSalida, IDZonaDestino = (int)PLA_Zona.IdentificadoresReservados.ZonasAcceso });
            // Two EliminarPerfil values: with -10 an ordinary exit closes the visit, while with -1
            // the visit stays open and the card stays on the hub.
            var v = CrearVisita("VISITA0001", -10);
            var otra = CrearVisita("VISITA0002", -1);

            // Same AA layout: reader SALIDA0001, card VISITA0001, digit 6.
            _E.Enviar("AASALIDA0001VISITA00016");
            Assert.True(Programa.Esperar(() => Leer(dc => dc.VIS_Visitas.Single(x => x.ID == v.visita).FechaFin) != null));
            Assert.True(Leer(dc => dc.VIS_VisitaPersonas.Single(x => x.IDVisita == v.visita).VisitaFinalizada));
            Assert.NotNull(Leer(dc => dc.ACC_Personas.Single(x => x.IDPersona == v.persona).FechaFin));
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("ACC_Tarjeta", $"ID = {v.tarjeta}") == 0));
            Assert.Equal(v.persona, Leer(dc => dc.REC_Recursos.Single(x => x.ID == v.tarjeta).IDPersona)); // an ordinary exit keeps the card

            // a visitor whose profile goes when handing the card back keeps it at an ordinary exit
            _E.Enviar("AASALIDA0001VISITA00026");
            // Esperar returning false after 2 s is what shows the visit stayed open.
            Assert.False(Programa.Esperar(() => Leer(dc => dc.VIS_Visitas.Single(x => x.ID == otra.visita).FechaFin) != null, 2000));
            Assert.Equal(1, _E.Hub.Contar("ACC_Tarjeta", $"ID = {otra.tarjeta}"));
        }

        [Fact]
        public void SalidaDeUnaVisita_PorUnLectorEspecial_LiberaLaTarjetaYLoNotifica()
        {
            // EsLectorEspecial makes an exit free the card from the visitor, unlike the ordinary
            // exit above.
            int lectorEspecial = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Buzón", IDTipoRecurso = (int)REC_Recurso.Tipo.PL3000_Lector, IDRecursoPadre = _E.IDHub, NSerie = "BUZON00001",
                Configuracion = new NX0120_En_NX0410 { EsLectorEspecial = true }.Serializar() });
            EntornoMatrix.Crear(new ACC_Lector_ZonasAcceso { IDRecurso = lectorEspecial, IDZonaDestino = (int)PLA_Zona.IdentificadoresReservados.ZonasAcceso });
            var v = CrearVisita("VISITA0003", -1);
            // Listens for the card's change of holder, expected to go from the visitor to nobody.
            Sonda sonda = Sonda.Escuchar(typeof(PAEvento_RecursoAsignado));

            _E.Enviar("AABUZON00001VISITA00036");
            PAEvento_RecursoAsignado liberada = sonda.Esperar<PAEvento_RecursoAsignado>(e => e.IDRecurso == v.tarjeta);
            Assert.Null(liberada.IDPersonaActual);
            Assert.Equal(v.persona, liberada.IDPersonaAnterior);
            Assert.Null(Leer(dc => dc.REC_Recursos.Single(x => x.ID == v.tarjeta).IDPersona));
            Assert.NotNull(Leer(dc => dc.VIS_Visitas.Single(x => x.ID == v.visita).FechaFin));
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("ACC_Tarjeta", $"ID = {v.tarjeta}") == 0));
        }

        [Fact]
        public void EtiquetaDeActivo_EnLaAntenaQueLoVioPorUltimaVez_CreaAlarmaDeRobo()
        {
            // Two antennas in one zone and an asset whose history names the first as the last to
            // see it. Only a read from that antenna must raise the theft alarm.
            int idAntena = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Antena", IDTipoRecurso = (int)REC_Recurso.Tipo.NX0100_ANT, NSerie = "ANTENA0001", IDZona = _E.IDZona });
            int idOtra = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Antena 2", IDTipoRecurso = (int)REC_Recurso.Tipo.NX0100_ANT, NSerie = "ANTENA0002", IDZona = _E.IDZona });
            int idActivo = EntornoMatrix.Crear(new ACT_Activo { Descripcion = "Grúa" });
            int idEtiqueta = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Etiqueta", IDTipoRecurso = (int)REC_Recurso.Tipo.NX0160_EtiquetasProteccion, NSerie = "ETIQ000002" });
            EntornoMatrix.Crear(new ACT_Activo_Recurso { IDRecurso = idEtiqueta, IDActivo = idActivo });
            EntornoMatrix.Crear(new ACT_Historico { IDActivo = idActivo, IDRecursoAntena = idAntena, Fecha = DateTime.Now });
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));

            _E.Enviar("AG ANTENA0002 ETIQ000002"); // not the antenna that saw it last: nothing
            // The 1.5 s limit bounds the wait for an alarm that must not come.
            Assert.Null(sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == idOtra, 1500));
            _E.Enviar("AG ANTENA0001 ETIQ000002");
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == idAntena);
            Assert.Equal("Robo.Recepción", alarma.DescripcionAlarmaCorto);
            Assert.Equal((int)REC_Alarma.TipoAlarma.Tamper, alarma.TipoAlarma);
            Assert.Equal("Detección de Grúa por Recepción", alarma.Aviso.Texto);
            // Besides the alarm, the asset's FechaEnAlarma must be set.
            Assert.True(Programa.Esperar(() => Leer(dc => dc.ACT_Activos.Single(a => a.ID == idActivo).FechaEnAlarma) != null));
        }

        [Fact]
        public void AperturaForzadaYPuertaAbierta_CreanAlarmaDelPortero()
        {
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            // AF and PA carry the reader's resource ID as a number, not a serial number.
            _E.Enviar("AF " + _E.IDLector);
            CrearAlarma forzada = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _E.IDLector);
            Assert.Equal("Apertura.Forzada.Puerta principal", forzada.DescripcionAlarmaCorto);
            // The alarm's notice takes the reader's zone.
            Assert.Equal(_E.IDZona, forzada.Aviso.IDZona);
            _E.Enviar("PA " + _E.IDLector);
            Assert.Equal("Puerta.abierta.Puerta principal", sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _E.IDLector).DescripcionAlarmaCorto);
        }

        [Fact]
        public void TarjetaAsignadaAUnaVisitaConPerfil_SeProgramaEnElConcentradorDelLector()
        {
            // A visitor with a profile and a card whose RFID configuration holds its code; nothing
            // reaches the hub until the assignment event is sent.
            int persona = EntornoMatrix.Crear(new PAC_Persona { NombreCompleto = "Visitante nuevo" });
            EntornoMatrix.Crear(new ACC_Persona { IDPersona = persona, IDPerfil = _E.IDPerfil });
            EntornoMatrix.Crear(new VIS_VisitaPersona { IDVisita = EntornoMatrix.Crear(new VIS_Visita()), IDPersona = persona });
            int tarjeta = EntornoMatrix.Crear(new REC_Recurso { Nombre = "Tarjeta visita", IDTipoRecurso = (int)REC_Recurso.Tipo.Asignable_Tarjetas, NSerie = "VISITA0009", IDPersona = persona,
                Configuracion = new Dispositivo_RFID { CodigoRFID = "VISITA0009" }.Serializar() });

            // Raised directly on the server with no sender; the service must then write the card,
            // with the visitor's profile, into the hub.
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoAsignado { IDRecurso = tarjeta, IDTipoRecurso = (int)REC_Recurso.Tipo.Asignable_Tarjetas, IDPersonaActual = persona });
            Assert.True(Programa.Esperar(() => _E.Hub.Contar("ACC_Tarjeta", $"ID = {tarjeta} AND Codigo = 'VISITA0009' AND IDPerfil = {_E.IDPerfil}") == 1));
        }

        [Fact]
        public void TagPulsado_SeEnviaATodosLosConcentradores()
        {
            Programa.Servidor.EnviarEvento(null, new EventoTagPulsado { Tag = 0x1A2B });
            // 0x1A2B goes out as PBTL followed by the tag as six hex digits, 001A2B, inside angle
            // brackets.
            Assert.True(_E.Recibir("<PBTL001A2B>", 5000));
        }

        [Fact]
        public void Sucesos_SeMuestranEnLaVentana_YSeEnvianPorUdpAl27876()
        {
            // Binding the debug port works because xUnit runs this class's tests one after
            // another, so the download test's socket is closed by then.
            using (UdpClient depuracion = new UdpClient(new IPEndPoint(IPAddress.Loopback, 27876)))
            {
                depuracion.Client.ReceiveTimeout = 5000;
                _E.Enviar("XX");
                IPEndPoint origen = null;
                string linea;
                // Each datagram is one line; the loop reads until the line for XX arrives, and 5 s
                // of silence throws.
                do linea = Encoding.ASCII.GetString(depuracion.Receive(ref origen));
                while (!linea.Contains("Mensaje desconocido <XX>"));
            }
            System.Windows.Forms.DataGridView sucesos = ((Servicio_IntegracionMatrix.FServicioMatrix)_E.Servicio.Ventana).listaSucesos;
            // Grid reads go through Programa.EnVentana because WinForms controls belong to their
            // UI thread; column 3 holds the message text.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => sucesos.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Any(f => (f.Cells[3].Value as string)?.Contains("Mensaje desconocido <XX>") == true))));
            // The grid must hold at most 100 rows, even after the messages logged by all earlier
            // tests.
            Assert.True(Programa.EnVentana(() => sucesos.Rows.Count) <= 100);
        }
    }
}
