/*
 * Tests the ASCOM nurse-call serial integration through a pseudo-terminal. LineaASCOM opens the
 * pty pair, links its slave end as COM1 and starts the service once for the whole collection; the
 * tests then write frames on the master end. Trama builds the frames, resources and zones are
 * inserted straight into the database, and a Sonda listening for CrearAlarma shows which alarm the
 * service raised. Results are checked in the alarm events, in incidences and in the first column
 * of the window's grids. Rows made by one test stay for the next ones, except the default
 * resource, which is deleted in finally so that unmatched texts in later tests still become
 * incidences.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using Xunit;
using Servicio = Servicio_IntegracionASCOM.Servicio_IntegracionASCOM;

namespace PAServidor.Tests.Part026
{
    /// <summary>
    /// The ASCOM line: a pseudo-terminal whose slave end is COM1 of the working directory (Mono opens the port by that
    /// name; the shim stubs/SerieShim, preloaded by tests.csproj, lets it open a pty). The service runs from just behind
    /// the licence check for the collection; the test writes the line's bytes on the master end.
    /// </summary>
    public sealed class LineaASCOM : IDisposable
    {
        /// <summary>
        /// libc calls: openpty fills in both descriptors, ttyname gives the slave end's device
        /// path, and symlink makes COM1 point to it.
        /// </summary>
        [DllImport("libc")] private static extern int openpty(out int maestro, out int esclavo, IntPtr nombre, IntPtr termios, IntPtr ventana);
        [DllImport("libc")] private static extern IntPtr ttyname(int fd);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] b, IntPtr n);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int symlink(string destino, string enlace);

        /// <summary>
        /// Both descriptors are owned by this object and closed in Dispose.
        /// </summary>
        private readonly int _Maestro, _Esclavo;
        private readonly string _Enlace = Path.Combine(Environment.CurrentDirectory, "COM1");
        public readonly Servicio Servicio = Programa.Servicio<Servicio>();

        public LineaASCOM()
        {
            // openpty returns 0 on success. Any old COM1 is deleted first because symlink fails
            // when the link path exists. The link must be in place before IniciarServicio opens
            // the port.
            Assert.Equal(0, openpty(out _Maestro, out _Esclavo, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            File.Delete(_Enlace);
            Assert.Equal(0, symlink(Marshal.PtrToStringAnsi(ttyname(_Esclavo)), _Enlace));
            Programa.Servidor.IniciarServicio(Servicio);
        }

        /// <summary>
        /// Writes straight to the master end; the service reads the same bytes as serial input on
        /// the slave end.
        /// </summary>
        public void Enviar(byte[] b) => write(_Maestro, b, (IntPtr)b.Length);

        public void Dispose()
        {
            // Undoes the constructor in reverse: the service is stopped first, then the link is
            // removed, then both descriptors are closed.
            Programa.Servidor.FinalizarServicio(Servicio);
            File.Delete(_Enlace);
            close(_Maestro);
            close(_Esclavo);
        }
    }

    /// <summary>
    /// One LineaASCOM is shared by every test class in the IntegracionASCOM collection.
    /// </summary>
    [CollectionDefinition("IntegracionASCOM")]
    public class Coleccion : ICollectionFixture<LineaASCOM> { }

    [Collection("IntegracionASCOM")]
    public class IntegracionASCOMTests
    {
        private readonly LineaASCOM _Linea;

        public IntegracionASCOMTests(LineaASCOM linea)
        {
            _Linea = linea;
        }

        /// <summary>A call frame: 10 10, four bytes, the type, the text, 0D.</summary>
        private static byte[] Trama(string texto, byte tipo = 0x1A) =>
            new byte[] { 0x10, 0x10, 1, 2, 3, 4, tipo }.Concat(Encoding.ASCII.GetBytes(texto)).Concat(new byte[] { 0x0D }).ToArray();

        /// <summary>
        /// Inserts a type -90 resource and returns it with the ID set by SubmitChanges. Call texts
        /// are matched against nSerie; in these tests, a null nSerie with Descripcion "ascom" makes
        /// the default resource.
        /// </summary>
        private static REC_Recurso Recurso(string nSerie, string descripcion, int? idZona)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = new REC_Recurso { Nombre = "ASCOM " + nSerie, NSerie = nSerie, Descripcion = descripcion, IDTipoRecurso = -90, IDZona = idZona };
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r;
            }
        }

        /// <summary>
        /// Inserts a zone under padre. When a client is given, the zone becomes its own plaza,
        /// which needs a second SubmitChanges once the ID exists. The client is then assigned to it
        /// through parameterized SQL.
        /// </summary>
        private static int Zona(string nombre, int padre, int? cliente = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = nombre, IDPadre = padre };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                if (cliente != null)
                {
                    zona.IDPlaza = zona.ID;
                    dc.SubmitChanges();
                    dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", cliente, zona.ID);
                }
                return zona.ID;
            }
        }

        /// <summary>
        /// Returns the first-cell text of every row of the named grid, read on the window thread.
        /// </summary>
        private string[] Filas(string rejilla) => Programa.EnVentana(() =>
            ((DataGridView)_Linea.Servicio.Ventana.Controls.Find(rejilla, true).Single()).Rows.Cast<DataGridViewRow>().Select(f => f.Cells[0].Value as string).ToArray());

        // Bytes from the line make frames: junk and a cancel raise nothing, a frame cut between two reads is completed.
        [Fact]
        public void Trama_CanceladaNoAlarmaYPartidaSeCompleta()
        {
            int zona = Zona("Habitación 201", 1);
            REC_Recurso recurso = Recurso("H201", null, zona);
            // The probe starts before any byte is sent so that no alarm is missed.
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            byte[] trama = Trama("H201");

            // Sends a junk byte 0x41, then a seven-byte frame of type 0x10, which the event-list
            // check below reports as a cancellation, then the first 5 bytes of the call frame.
            _Linea.Enviar(new byte[] { 0x41, 0x10, 0x10, 5, 6, 7, 8, 0x10 }.Concat(trama.Take(5)).ToArray());
            // The pause makes the remaining bytes arrive in a separate read, so the frame has to
            // be rebuilt across reads.
            System.Threading.Thread.Sleep(400);
            _Linea.Enviar(trama.Skip(5).ToArray());

            CrearAlarma alarma = sonda.Esperar<CrearAlarma>();
            Assert.Equal(recurso.ID, alarma?.IDTerminalOrigen);
            // Exactly one alarm is expected: no second one may arrive within 1000 ms.
            Assert.Null(sonda.Esperar<CrearAlarma>(ms: 1000));
            Assert.Contains("Detectada una cancelación", Filas("_ListaEventos"));
        }

        // The resource is found by NSerie (its zone names the alarm; the one client of its child zones is the
        // reference); with no match the "ASCOM" resource takes the call's text; with neither an incidence is written.
        [Fact]
        public void Alarma_PorNSerieOPorDefectoYSinRecursoIncidencia()
        {
            int habitacion = Zona("Habitación 101", 1);
            // Client 77 on the bed zone under the room is expected as the alarm's reference.
            Zona("Cama A", habitacion, 77);
            REC_Recurso recurso = Recurso("H101", null, habitacion);
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));

            // Lowercase h101 still matches NSerie H101, and type byte 0x16 is expected to give
            // TipoAlarma 23.
            _Linea.Enviar(Trama("h101", 0x16));
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>();
            Assert.Equal(("Alarma en Habitación 101", "Alarma.H 101", 23, recurso.ID, (int?)habitacion, (int?)77), (alarma.Aviso.Texto, alarma.DescripcionAlarmaCorto,
                alarma.TipoAlarma, alarma.Aviso.Origen.ID, alarma.Aviso.IDZona, alarma.Aviso.Referencia?.ID));
            Assert.Equal(new[] { recurso.ID }, alarma.IDRecursosDestino);

            _Linea.Enviar(Trama("Bano 999"));
            // No resource matches and no default exists yet, so an incidence of type 26 is written
            // whose description ends with the call text.
            Assert.True(Programa.Esperar(() => new BDDataContext().REC_Incidencias.Any(i => i.IDTipoIncidencia == 26 && i.Descripcion.EndsWith(":Bano 999"))));
            Assert.Null(sonda.Esperar<CrearAlarma>(ms: 500));

            // The default resource has no NSerie and the Descripcion "ascom".
            REC_Recurso porDefecto = Recurso(null, "ascom", Zona("Control", 1));
            try
            {
                _Linea.Enviar(Trama("Bano 999"));
                alarma = sonda.Esperar<CrearAlarma>();
                Assert.Equal(("Alarma en Bano 999", porDefecto.ID, (int?)null), (alarma.Aviso.Texto, alarma.Aviso.Origen.ID, alarma.Aviso.Referencia?.ID));
                Assert.Null(sonda.Esperar<CrearAlarma>(ms: 1000));
            }
            finally
            {
                // Deleted with SQL so the following tests again find no default resource.
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", porDefecto.ID);
            }
        }

        // A call text with no digits matches no room, so the "ASCOM" resource takes it, not the first one listed.
        [Fact]
        public void Alarma_TextoSinNumeroVaAlRecursoPorDefecto()
        {
            // This resource is inserted before the default one, so choosing the default shows it
            // is picked by its description and not by position.
            Recurso("H301", "Habitación 301", Zona("Habitación 301", 1));
            REC_Recurso porDefecto = Recurso(null, "ascom", Zona("Control", 1));
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            try
            {
                _Linea.Enviar(Trama("Bano"));
                Assert.Equal(porDefecto.ID, sonda.Esperar<CrearAlarma>()?.Aviso.Origen.ID);
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", porDefecto.ID);
            }
        }

        // The window lists what the line brings and the alarms, 255 rows at most each.
        [Fact]
        public void Ventana_ListaEventosYAlarmasHasta255Filas()
        {
            // A seven-byte frame of type 0x10. It is expected both as received bytes in the event
            // list and as a cancellation in the alarm list.
            _Linea.Enviar(new byte[] { 0x10, 0x10, 1, 2, 3, 4, 0x10 });
            // Received bytes are logged as hex after the nine-character "Recibido:" prefix. The
            // rows are joined because a frame may come in more than one read; for example, 10 10
            // 01 02 03 04 10 gives 10100102030410.
            Assert.True(Programa.Esperar(() => string.Concat(Filas("_ListaEventos").Where(f => f.StartsWith("Recibido:")).Select(f => f.Substring(9))).EndsWith("10100102030410")));
            Assert.True(Programa.Esperar(() => Filas("_ListaAlarmas").Contains("Detectada una cancelación")));
            var ventana = (Servicio_IntegracionASCOM.FServicio_IntegracionASCOM)_Linea.Servicio.Ventana;
            // Adds 300 rows on the window thread. Only the newest 255 remain, so the list runs
            // from "Fila 45" to "Fila 299".
            Programa.EnVentana(() => { for (int i = 0; i < 300; i++) ventana.SetAlarma("Fila " + i); return 0; });
            string[] filas = Filas("_ListaAlarmas");
            Assert.Equal(255, filas.Length);
            Assert.Equal("Fila 299", filas.Last());
        }
    }
}
