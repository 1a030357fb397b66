/*
 * Runs the ASCOM reading loop on a background thread from OnIniciar to OnFinalizar. Bytes from
 * successive reads are joined, and the whole pending buffer goes to the processor each time.
 * Events from the server are ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Servicio_IntegracionASCOM.Clases;

namespace Servicio_IntegracionASCOM
{
    /// <summary>
    /// Reads the ASCOM nurse-call line (CPuertoSerie, COM1) in a thread of its own and hands what arrives to CProcesador2,
    /// which raises the alarms; a frame cut between two reads is kept and completed by the next.
    /// </summary>
    public class Servicio_IntegracionASCOM : PGNucleo.PGServicio
    {
        CPuertoSerie _Puerto;
        CProcesador2 _Procesador;
        Thread _Hilo;
        /// <summary>
        /// Serves as both the stop signal and the loop's pause: WaitOne returns true only once
        /// OnFinalizar sets it.
        /// </summary>
        readonly ManualResetEvent _Salir = new ManualResetEvent(false);

        public override int IDServicio => 20;

        public override string Nombre => Properties.Resources.ServicioIntegracionASCOM;

        public override string Descripcion => Properties.Resources.ServicioQueRecogeLasAlarmasDeASCOM;

        public override Image Imagen => null;

        public override List<Type> ClasesEventoRecepcion => new List<Type>();

        public override bool RequiereLicencia => true;

        protected override Type ClaseVentana => typeof(FServicio_IntegracionASCOM);

        protected override void OnIniciar()
        {
            NotificadorInterfaz notificador = new NotificadorInterfaz(Ventana as FServicio_IntegracionASCOM);
            _Puerto = new CPuertoSerie { NotificadorInterfaz = notificador };
            _Procesador = new CProcesador2 { Servidor = Servidor, Servicio = this, NotificadorInterfaz = notificador };
            _Puerto.Iniciar();
            // Reset here so that a service started again after OnFinalizar doesn't see the old
            // signal and end the loop at once.
            _Salir.Reset();
            _Hilo = new Thread(Leer) { IsBackground = true, Name = "ASCOM" };
            _Hilo.Start();
        }

        private void Leer()
        {
            byte[] pendiente = null;
            // Starts true so that the first wait is the short 100 ms one.
            bool leido = true;
            // A port that can't be opened is tried again every 5 s.
            while (!_Salir.WaitOne(leido ? 100 : 5000))
            {
                try
                {
                    leido = _Puerto.Leer(out byte[] recibido);
                    if (recibido != null)
                    {
                        pendiente = pendiente == null ? recibido : pendiente.Concat(recibido).ToArray();
                        // pendiente is passed by reference so that Procesar can replace it with
                        // the bytes still waiting.
                        _Procesador.Procesar(ref pendiente, out byte[] respuesta);
                    }
                }
                catch (Exception ex)
                {
                    // A failure drops every pending byte, so the same bytes aren't fed to the
                    // processor again on the next pass.
                    pendiente = null;
                    PGNucleo.PGLog.LogError("Error procesando la línea ASCOM", ex);
                }
            }
        }

        protected override void OnFinalizar()
        {
            _Salir.Set();
            // Waits up to one second for the loop to see the signal before the port is closed.
            _Hilo?.Join(1000);
            _Puerto?.Finalizar();
        }

        protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
        {
        }
    }
}
