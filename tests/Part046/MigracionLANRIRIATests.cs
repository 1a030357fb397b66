using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PAServidor.Tests;
using PGNucleo;
using Servicio_MigracionLANRIRIA;
using Xunit;

namespace PAServidor.Tests.Part046
{
    [Collection("MigracionLANRIRIA")]
    public class MigracionLANRIRIATests
    {
        private static string[] Lineas(PGServicio servicio)
        {
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        [Fact]
        public void Migracion_DiezSegundosTrasIniciar_PorLanzamientoDeSuID_ConLineasEnLaVentana()
        {
            Servicio_MigracionLANRIRIA.Servicio_MigracionLANRIRIA servicio = Programa.Servicio<Servicio_MigracionLANRIRIA.Servicio_MigracionLANRIRIA>();
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = new ConfiguracionServicioMigracionLANRIRIA { UnidadesMigracion = TipoUnidadTiempoMigracion.Minutos, TiempoMigracion = 5 };
            // Start just after one of the server's ticks, so that its next tick comes before the first run is due.
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_Timer10s));
            Assert.NotNull(sonda.Esperar<PGEvento_Timer10s>(ms: 11000));
            Thread.Sleep(1000);
            Programa.Servidor.IniciarServicio(servicio);
            DateTime inicio = DateTime.Now;
            try
            {
                int antes = Lineas(servicio).Length;
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Thread.Sleep(500);
                Assert.Equal(antes, Lineas(servicio).Length);

                Thread.Sleep(inicio.AddSeconds(10.3) - DateTime.Now);
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 999 });
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 21 });
                Assert.True(Programa.Esperar(() => Lineas(servicio).Length >= antes + 4, 20000));
                DateTime fin = DateTime.Now;
                string[] nuevas = Lineas(servicio).Skip(antes).ToArray();
                Assert.Equal(new[]
                {
                    "*** Inicio del proceso de migración ***",
                    "Conexión establecida con el origen de la migración",
                    "*** El servicio de migración ha finalizado correctamente ***"
                }, nuevas.Take(3));
                Assert.StartsWith("Fecha de la siguiente migración: ", nuevas[3]);
                DateTime siguiente = DateTime.Parse(nuevas[3].Substring("Fecha de la siguiente migración: ".Length));
                Assert.InRange(siguiente, fin.AddMinutes(5).AddSeconds(-5), fin.AddMinutes(5).AddSeconds(1));

                // The next run waits for that date.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 21 });
                Thread.Sleep(500);
                Assert.Equal(antes + 4, Lineas(servicio).Length);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }
    }
}
