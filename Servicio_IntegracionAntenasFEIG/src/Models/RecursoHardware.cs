/*
 * Ties one hardware resource's database record, configuration object and identifiers to an FEDM
 * ReaderModule. IniciarReader creates a new LRU1002 reader, sizes its buffer table and starts an
 * asynchronous notification task on the port read from the configuration. StopReader stops that
 * task. If the port cannot be opened, the start does not throw: the failure is logged through the
 * listener, stored as an incident in the database and returned as false.
 */
using BD;
using FEDM.Core;
using PAComun.ConfiguracionRecursosXML;
using System;
using System.Data.Linq;
using Resources = Servicio_IntegracionAntenasFEIG.Properties.Resources;

namespace Servicio_IntegracionAntenasFEIG.Models
{
    public class RecursoHardware
    {
        public REC_Recurso Recurso
        {
            get;
            set;
        }
        public Object ConfigRecurso
        {
            get;
            set;
        }
        public Int32 IDRecurso
        {
            get;
            set;
        }
        public Int32 IDTipoRecurso
        {
            get;
            set;
        }
        public Int32? IDRecursoPadre
        {
            get;
            set;
        }
        public Int32? IDZona
        {
            get;
            set;
        }

        public ReaderModule Reader
        {
            get;
            set;
        }
        public Int32 PuertoReader
        {
            get
            {
                // ConfigRecurso must hold a Concentrador_ID_ISC_LRU1002_EU; any other object makes
                // this getter throw InvalidCastException.
                return ((Concentrador_ID_ISC_LRU1002_EU)ConfigRecurso).PuertoNotificacion;
            }
        }

        public Boolean IniciarReader(UInt32 bufferSize, INotificationListener listener, Boolean ack)
        {
            Boolean iniciadoCorrectamente = true;

            // Each call replaces Reader, and Reader is assigned before the start, so it stays set
            // even when the start fails.
            Reader = new ReaderModule();
            Reader.SetReaderType((Int32)ReaderModule.RDR_TYPE.LRU1002);
            Reader.IBrmTable.SetSize(bufferSize);
            try
            {
                Reader.IAsync.StartNotificationTask(PuertoReader, listener, ack);
            }
            catch (FeException feEx)
            {
                // The listener must be a Servicio_IntegracionAntenasFEIG here, or this cast
                // throws; only FeException is caught, so other exceptions propagate.
                iniciadoCorrectamente = false;
                ((Servicio_IntegracionAntenasFEIG)listener).Log(TipoMensajeLog.ERROR, String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, IDRecurso, PuertoReader));

                using (BDDataContext bd = new BDDataContext())
                {
                    bd.REC_CrearNuevaIncidencia(DateTime.Now, IDRecurso, (Int32)Incidencia_Evento.INTEGRADOR_ERROR, String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, IDRecurso, PuertoReader));
                    bd.SubmitChanges();
                    PGNucleo.PGLog.LogError(String.Format(Resources.StartNotificationService_ErrorPuertoUtilizado, IDRecurso, PuertoReader), feEx);
                }
            }

            return iniciadoCorrectamente;
        }
        /// <summary>
        /// An antenna has no reader of its own.
        /// </summary>
        public void StopReader()
        {
            // Does nothing if IniciarReader was never called; Reader stays assigned after
            // stopping.
            Reader?.IAsync.Stop();
        }
    }
}
