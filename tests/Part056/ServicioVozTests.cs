using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Eventos;
using PAComun.ServicioVoz;
using PAServidor.Tests;
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;
using Servicio_VozYSonido;
using Xunit;

namespace PAServidor.Tests.Part056
{
    [Collection("ServicioVoz")]
    public class ServicioVozTests
    {
        private static readonly string Mensajes = "Mensajes";
        private static readonly string Cache = Path.Combine("Mensajes", "Cache");

        /// <summary>(Re)starts the service, just behind the licence check, with that configuration and espeak-ng's Spanish voice.</summary>
        internal static ServicioVoz Iniciar(ConfiguracionServicioVoz.Voz voz = null, int numCache = 100)
        {
            ServicioVoz servicio = Programa.Servicio<ServicioVoz>();
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = new ConfiguracionServicioVoz
            {
                VozActiva = voz ?? new ConfiguracionServicioVoz.Voz { ID = "es", Nombre = "Spanish_(Spain)", TipoSapi = ConfiguracionServicioVoz.TipoSAPI.SAPI5 },
                NumMensajesEnCache = numCache
            };
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-ES");
            Programa.Servidor.IniciarServicio(servicio);
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        private static MensajeAudio Rampa(int frecuencia, int muestras)
        {
            byte[] datos = new byte[muestras * 2];
            for (int i = 0; i < muestras; i++)
                BitConverter.GetBytes((short)(i * 10)).CopyTo(datos, 2 * i);
            return new MensajeAudio { Formato = new FormatoAudio(frecuencia, false, 16), Datos = datos };
        }

        // The start makes the cache folder, lists and saves espeak-ng's and the SAPI4 voices, deletes stray
        // cached sounds and asks for the prerecorded messages.
        [Fact]
        public void Inicio_GuardaLasVocesBorraSonidosSueltosYPideLosMensajes()
        {
            Directory.CreateDirectory(Cache);
            File.WriteAllBytes(Path.Combine(Cache, "suelto.snd"), new byte[4]);
            Sonda sonda = Sonda.Escuchar(typeof(SVSolicitarMensajesPregrabados));

            Iniciar();

            Assert.NotNull(sonda.Esperar<SVSolicitarMensajesPregrabados>());
            Assert.False(File.Exists(Path.Combine(Cache, "suelto.snd")));
            ConfiguracionServicioVoz guardada = (ConfiguracionServicioVoz)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioVoz), PGConfiguracion.TipoConfiguracion.Servicio, 4);
            Assert.Contains(guardada.Voces, v => v.TipoSapi == ConfiguracionServicioVoz.TipoSAPI.SAPI5 && v.ID == "es");
            Assert.Contains(guardada.Voces, v => v.TipoSapi == ConfiguracionServicioVoz.TipoSAPI.SAPI4);
        }

        // A prerecorded message is read from <ID>.snd and answered in the asked format to the requester.
        [Fact]
        public void MensajePregrabado_SeRespondeConvertidoAlFormatoPedido()
        {
            Iniciar();
            Rampa(16000, 1600).GrabarArchivoSonido(Path.Combine(Mensajes, "9001.snd"));
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            SVPeticionMensajePregrabado peticion = new SVPeticionMensajePregrabado { IDMensaje = 9001, Formato = new FormatoAudio(8000, false, 16), Origen = "127.0.0.1", Encolar = true };

            Programa.Servidor.EnviarEvento(null, peticion);

            SVRespuestaAudioGenerado r = sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == peticion.GUID);
            Assert.NotNull(r);
            Assert.True(r.Encolar);
            Assert.Equal(9001, r.IDMensaje);
            Assert.Equal("127.0.0.1", Assert.IsType<PGDestino_IP>(Assert.Single(r.Destinos)).Direccion);
            Assert.Equal(new FormatoAudio(8000, false, 16), r.Audio.Formato);
            Assert.Equal(800 * 2, r.Audio.Datos.Length);
            Assert.Equal(20, BitConverter.ToInt16(r.Audio.Datos, 2));
        }

        // A text is spoken by espeak-ng (44.1 kHz mono, then converted), answered, and cached for the next request.
        [Fact]
        public void MensajeVoz_SeHablaSeRespondeYSeCachea()
        {
            Iniciar();
            int cacheados = Directory.GetFiles(Cache, "*.snd").Length;
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            string texto = "Llamada en la habitación " + Guid.NewGuid().ToString("N").Substring(0, 4);
            SVPeticionMensajeVoz peticion = new SVPeticionMensajeVoz { Mensaje = texto, Formato = new FormatoAudio(8000, false, 16), Origen = "127.0.0.1" };

            Programa.Servidor.EnviarEvento(null, peticion);

            SVRespuestaAudioGenerado r = sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == peticion.GUID, 15000);
            Assert.NotNull(r);
            Assert.Equal(texto, r.Texto);
            Assert.Equal(new FormatoAudio(8000, false, 16), r.Audio.Formato);
            Assert.True(r.Audio.Datos.Length > 8000, "menos de medio segundo de voz");
            Assert.Contains(r.Audio.Datos.Where((b, i) => i % 2 == 1), b => b != 0 && b != 0xFF);
            Assert.True(Programa.Esperar(() => Directory.GetFiles(Cache, "*.snd").Length == cacheados + 1));

            // The same text again comes from the cache: the same audio, and no new cached file.
            SVPeticionMensajeVoz otra = new SVPeticionMensajeVoz { Mensaje = texto.ToUpper(), Formato = new FormatoAudio(8000, false, 16), Origen = "127.0.0.1" };
            Programa.Servidor.EnviarEvento(null, otra);
            SVRespuestaAudioGenerado r2 = sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == otra.GUID, 15000);
            Assert.Equal(r.Audio.Datos, r2.Audio.Datos);
            Assert.Equal(cacheados + 1, Directory.GetFiles(Cache, "*.snd").Length);
        }

        // Cache: a phrase is cached at the speed it was asked at: at normal speed it is spoken anew (not given the fast
        // audio), and at the fast speed again it comes from the cache.
        [Fact]
        public void MensajeVoz_SeCacheaConSuVelocidad()
        {
            Iniciar();
            int cacheados = Directory.GetFiles(Cache, "*.snd").Length;
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            string texto = "Llamada en el baño " + Guid.NewGuid().ToString("N").Substring(0, 4);
            Func<int, SVRespuestaAudioGenerado> pedir = velocidad =>
            {
                SVPeticionMensajeVoz p = new SVPeticionMensajeVoz { Mensaje = texto, Velocidad = velocidad, Formato = new FormatoAudio(8000, false, 16), Origen = "127.0.0.1" };
                Programa.Servidor.EnviarEvento(null, p);
                return sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == p.GUID, 15000);
            };

            SVRespuestaAudioGenerado rapida = pedir(10), normal = pedir(0);

            Assert.True(normal.Audio.Datos.Length > rapida.Audio.Datos.Length * 3 / 2, $"a velocidad 0, {normal.Audio.Datos.Length} bytes; a velocidad 10, {rapida.Audio.Datos.Length}");
            Assert.Equal(rapida.Audio.Datos, pedir(10).Audio.Datos);
            Assert.Equal(cacheados + 2, Directory.GetFiles(Cache, "*.snd").Length);
        }

        // Cache: with room for one phrase, a new phrase evicts the least recently used one's file.
        [Fact]
        public void MensajeVoz_ConLaCacheLlenaSeDesechaElMenosUsado()
        {
            Iniciar(numCache: 1);
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            foreach (string texto in new[] { "uno", "dos" })
            {
                SVPeticionMensajeVoz p = new SVPeticionMensajeVoz { Mensaje = texto, Origen = "127.0.0.1" };
                Programa.Servidor.EnviarEvento(null, p);
                Assert.NotNull(sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == p.GUID, 15000));
            }
            Assert.True(Programa.Esperar(() => Directory.GetFiles(Cache, "*.snd").Length == 1));
        }

        // The window's regenerate button: SVGenerarMensajeVoz writes <ID>.snd from its text.
        [Fact]
        public void GenerarMensajeVoz_EscribeElSonidoDelMensaje()
        {
            ServicioVoz servicio = Iniciar();
            string fichero = Path.Combine(Mensajes, "9002.snd");
            File.Delete(fichero);

            Programa.Servidor.EnviarEvento(servicio, new ServicioVoz.SVGenerarMensajeVoz { Mensaje = new MensajePregrabado(9002, "Bienvenida", "Bienvenido") });

            Assert.True(Programa.Esperar(() => File.Exists(fichero), 15000));
            Assert.True(Programa.Esperar(() => { try { return MensajeAudio.LeerArchivoSonido(fichero).Datos.Length > 0; } catch (IOException) { return false; } }));
            Assert.Equal(new FormatoAudio(44100, false, 16), MensajeAudio.LeerArchivoSonido(fichero).Formato);
        }

        // The list of prerecorded messages (from 055) fills the window's grid, one row per new ID.
        [Fact]
        public void RespuestaMensajesPregrabados_LlenaLaRejilla()
        {
            ServicioVoz servicio = Iniciar();
            Rampa(8000, 10).GrabarArchivoSonido(Path.Combine(Mensajes, "9003.snd"));
            File.Delete(Path.Combine(Mensajes, "9004.snd"));
            SVRespuestaMensajesPregrabados lista = new SVRespuestaMensajesPregrabados();
            lista.Mensajes.Add(new MensajePregrabado(9004, "Alarma"));
            lista.Mensajes.Add(new MensajePregrabado(9003, "Espere", null));

            Programa.Servidor.EnviarEvento(null, lista);
            Programa.Servidor.EnviarEvento(null, lista);

            DataGridView rejilla = (DataGridView)servicio.Ventana.Controls.Find("_DGListaMensajes", true).Single();
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>().Count(f => (int)f.Tag >= 9003)) == 2));
            string[] ids = Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>().Where(f => (int)f.Tag >= 9003).Select(f => (string)f.Cells[0].Value + "/" + f.Cells[1].Value).ToArray());
            Assert.Equal(new[] { "9003/Espere", "9004/Alarma" }, ids);
            // Opened as from the main window: the list's group lies whole in its page, clear of the button, and the
            // progress label (shown while generating) lies clear of the list.
            Control[] c = Programa.EnVentana(() => { servicio.Ventana.Show(); return new[] { "kryptonHeaderGroup3", "_BAutoGenerar", "_DGListaMensajes", "_LGenerando" }.Select(n => servicio.Ventana.Controls.Find(n, true).Single()).ToArray(); });
            Assert.True(Programa.EnVentana(() => c[0].Parent.ClientRectangle.Contains(c[0].Bounds) && !c[1].Bounds.IntersectsWith(c[0].Bounds) && c[2].Parent.ClientRectangle.Contains(c[2].Bounds) && !c[3].Bounds.IntersectsWith(c[2].Bounds)));
        }

        // The window's "P" plays a prerecorded message (here, with no sound device, nothing) and the program stays up:
        // under Mono Play() read the stream later on a pool thread, after the window had closed it. The test host
        // forgives an exception on a pool thread, a program does not: the window runs in a program of its own.
        [Fact]
        public void Ventana_PlayDelMensajeNoCierraElPrograma()
        {
            Rampa(8000, 8000).GrabarArchivoSonido(Path.Combine(Mensajes, "9005.snd"));
            string dir = AppDomain.CurrentDomain.BaseDirectory, fuente = Path.Combine(dir, "Play056.cs");
            File.WriteAllText(fuente, @"using System.Windows.Forms;
                static class Play056 { static void Main() {
                    var g = (DataGridView)new Servicio_VozYSonido.FServicio_VozYSonido { Servicio = new Servicio_VozYSonido.ServicioVoz() }.Controls.Find(""_DGListaMensajes"", true)[0];
                    g.Rows[g.Rows.Add()].Tag = 9005;
                    for (int i = 0; i < 3; i++)
                        typeof(DataGridView).GetMethod(""OnCellContentClick"", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Invoke(g, new object[] { new DataGridViewCellEventArgs(g.Columns[""_CPlay""].Index, 0) });
                    System.Threading.Thread.Sleep(2000);
                    System.Console.Write(""vivo"");
                } }");
            string programa = Path.Combine(dir, "Play056.exe");
            Assert.Equal("", Correr("mcs", $"-r:System.Windows.Forms.dll -r:Servicio_VozYSonido.dll -r:PGNucleo.dll -r:ComponentFactory.Krypton.Toolkit.dll -lib:{dir} -out:{programa} {fuente}"));
            Assert.Equal("vivo", Correr("mono", programa));
        }

        private static string Correr(string programa, string argumentos)
        {
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return salida;
            }
        }

        // The first report of a started service asks for the prerecorded messages again, only once.
        [Fact]
        public void InformacionServicios_PideLosMensajesUnaSolaVez()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SVSolicitarMensajesPregrabados));
            sonda.Esperar<SVSolicitarMensajesPregrabados>(null, 500);
            PGEvento_InformacionServicios info = new PGEvento_InformacionServicios();
            info.InfoServicios.Add(new PGInfoServicio { IDServicio = 53, Estado = PGServicio.TipoEstadoServicio.Iniciado });

            Programa.Servidor.EnviarEvento(null, info);
            Programa.Servidor.EnviarEvento(null, info);

            SVSolicitarMensajesPregrabados primera = sonda.Esperar<SVSolicitarMensajesPregrabados>(null, 3000);
            SVSolicitarMensajesPregrabados segunda = sonda.Esperar<SVSolicitarMensajesPregrabados>(null, 1000);
            Assert.NotNull(primera);
            Assert.Null(segunda);
        }

        // Stopping saves the cache index, which the next start keeps (its files are not swept).
        [Fact]
        public void Finalizar_GuardaElIndiceDeLaCache()
        {
            ServicioVoz servicio = Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SVRespuestaAudioGenerado));
            SVPeticionMensajeVoz p = new SVPeticionMensajeVoz { Mensaje = "Fin de turno", Origen = "127.0.0.1" };
            Programa.Servidor.EnviarEvento(null, p);
            Assert.NotNull(sonda.Esperar<SVRespuestaAudioGenerado>(x => x.Referencia == p.GUID, 15000));
            Assert.True(Programa.Esperar(() => Directory.GetFiles(Cache, "*.snd").Length > 0));

            Programa.Servidor.FinalizarServicio(servicio);

            Assert.Contains("Fin de turno", File.ReadAllText(Path.Combine(Cache, "cache.xml")));
            string[] ficheros = Directory.GetFiles(Cache, "*.snd");
            Iniciar();
            Assert.Equal(ficheros, Directory.GetFiles(Cache, "*.snd"));
        }

        // The window's Guardar stores the chosen voice and cache size.
        [Fact]
        public void Ventana_GuardarAlmacenaLaVozYElTamañoDeCache()
        {
            ServicioVoz servicio = Iniciar();
            Control ventana = servicio.Ventana;
            ComboBox voces = (ComboBox)ventana.Controls.Find("_CBVoces", true).Single();
            TextBox tamaño = (TextBox)ventana.Controls.Find("_ETamCache", true).Single();
            Button guardar = (Button)ventana.Controls.Find("_BGuardar", true).Single();
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => voces.Items.Count) > 1));

            Programa.EnVentana(() =>
            {
                voces.SelectedItem = voces.Items.Cast<ParCombo>().First(x => ((ConfiguracionServicioVoz.Voz)x.Valor).ID == "fr-fr");
                tamaño.Text = "7";
                // The window is not shown, so PerformClick would not click: the button's click as a user's.
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(guardar, new object[] { EventArgs.Empty });
                return 0;
            });

            ConfiguracionServicioVoz guardada = (ConfiguracionServicioVoz)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioVoz), PGConfiguracion.TipoConfiguracion.Servicio, 4);
            Assert.Equal("fr-fr", guardada.VozActiva.ID);
            Assert.Equal(7, guardada.NumMensajesEnCache);
        }
    }
}
