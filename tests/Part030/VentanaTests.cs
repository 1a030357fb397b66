using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;
using Servicio = Servicio_IntegracionBravero.Servicio_IntegracionBravero;

namespace PAServidor.Tests.Part030
{
    /// <summary>Issue 030-a, job 8: the window drops a device taken out of the database.</summary>
    [Collection("IntegracionBravero")]
    public class VentanaTests
    {
        private readonly EntornoBravero _E;

        public VentanaTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // The second screen's resource is deleted: the next check of the lists (every 60 s) disconnects it, removes its
        // row (EliminarDispositivo) and logs it.
        [Fact]
        public void LaPantallaRetiradaSaleDeLaVentana()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(_E.IDPantallaRetirada) != null, 10000));
            using (BDDataContext dc = new BDDataContext())
            {
                foreach (REC_Recurso r in dc.REC_Recursos.Where(r => r.ID == _E.IDPantallaRetirada))
                    dc.REC_Recursos.DeleteOnSubmit(r);
                dc.SubmitChanges();
            }
            Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(_E.IDPantallaRetirada) == null, 75000));
            Assert.NotNull(_E.FilaDispositivo(_E.IDPantalla));
            Assert.True(Programa.Esperar(() => { lock (_E.Log) return _E.Log.ToString().Contains("dispositivo de IP 127.0.0.67"); }, 5000));
        }

        // The log keeps the last 100 lines: the oldest go first.
        [Fact]
        public void ElRegistroGuardaLasUltimasCienLineas()
        {
            Servicio_IntegracionBravero.FServicioBravero ventana = (Servicio_IntegracionBravero.FServicioBravero)_E.Servicio.Ventana;
            (int, object) filas = Programa.EnVentana(() =>
            {
                for (int i = 0; i < 150; i++)
                    ventana.SetSuceso("", "", "Suceso " + i);
                return (ventana.listaSucesos.Rows.Count, ventana.listaSucesos.Rows[99].Cells[3].Value);
            });
            Assert.Equal((100, (object)"Suceso 149"), filas);
        }
    }
}
