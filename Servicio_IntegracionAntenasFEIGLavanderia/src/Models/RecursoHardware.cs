/*
 * Keeps one hardware resource's identifiers and configuration, and runs the reader that receives
 * its notifications. IniciarReader builds a new ReaderModule, sizes its table and starts the
 * asynchronous notification task on the port taken from ConfigRecurso. If that start throws
 * FeException, it logs the error, records an incident and returns false. StopReader stops the task
 * when a reader exists.
 */
using System;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Windows.Forms;
using FEDM.Core;
using PGNucleo;

namespace Servicio_IntegracionAntenasFEIGLavanderia.Models
{
    public class RecursoHardware
    {
        public REC_Recurso Recurso { get; set; }

        public Object ConfigRecurso { get; set; }

        public Int32 IDRecurso { get; set; }

        public Int32 IDTipoRecurso { get; set; }

        public Int32? IDRecursoPadre { get; set; }

        public int? IDZona { get; set; }

        public ReaderModule Reader { get; set; }
        /// <summary>
        /// Works only when ConfigRecurso holds a Concentrador_ID_ISC_LRU1002_EU; any other object
        /// makes the cast throw, and null throws as well.
        /// </summary>
        public int PuertoReader => ((Concentrador_ID_ISC_LRU1002_EU)ConfigRecurso).PuertoNotificacion;

        /// <summary>
        /// The failure path casts listener to Servicio_IntegracionAntenasFEIGLavanderia to log, so
        /// the listener must be that type. Exceptions other than FeException reach the caller.
        /// </summary>
        public bool IniciarReader(UInt32 bufferSize, INotificationListener listener, bool ack)
        {
            bool resultado = true;
            // Each call replaces Reader, so StopReader acts on the most recent reader.
            this.Reader = new ReaderModule();
            this.Reader.SetReaderType(91u);
            this.Reader.IBrmTable.SetSize(bufferSize);
            try
            {
                this.Reader.IAsync.StartNotificationTask(PuertoReader, (INotificationListener)listener, ack);
            }
            catch (FEDM.Core.FeException ex)
            {
                resultado = false;
                ((Servicio_IntegracionAntenasFEIGLavanderia)listener).Log(TipoMensajeLog.ERROR, String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, this.IDRecurso, this.PuertoReader));

                using (BD.BDDataContext dc = new BD.BDDataContext())
                {

                    // Stores the same message as an incident stamped with local time, and
                    // SubmitChanges commits it before the error log is written.
                    dc.REC_CrearNuevaIncidencia(DateTime.Now, IDRecurso, -6, String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, this.IDRecurso, PuertoReader));
                    dc.SubmitChanges();

                    PGNucleo.PGLog.LogError(String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, this.IDRecurso, PuertoReader), ex);
                }
            }
            return resultado;
        }

        public void StopReader()
        {
            // An antenna has no reader of its own.
            this.Reader?.IAsync.Stop();
        }
    }
}
