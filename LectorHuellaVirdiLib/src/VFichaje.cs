/*
 * Holds one clock-in record: worker id, timestamp, reader id, how the worker identified and the
 * incidence code, each kept in a plain get/set property with no checks.
 */
using System;

namespace LectorHuellaVirdiLib
{
    public class VFichaje
    {
        private int _IdTrabajador;
        private DateTime _Fecha;
        private int _IdLector;
        private TipoModoIdentificacion _ModoIdentificacion;
        private TipoIncidencia _Incidencia;

        public int IdTrabajador
        {
            get { return _IdTrabajador; }
            set { _IdTrabajador = value; }
        }

        public DateTime Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        public TipoIncidencia Incidencia
        {
            get { return _Incidencia; }
            set { _Incidencia = value; }
        }

        public TipoModoIdentificacion ModoIdentificacion
        {
            get { return _ModoIdentificacion; }
            set { _ModoIdentificacion = value; }
        }

        public int IdLector{
            get {return _IdLector;}
            set {_IdLector = value;}
        }

        /// <summary>
        /// Aliases share values, so Huella is 0 and Tarjeta is 1 like their Por forms, PorPassword
        /// is 2 and Mixto is 3; because duplicate values are equal, ToString on such a value may
        /// print either name.
        /// </summary>
        public enum TipoModoIdentificacion
        {
            PorHuella,
            PorTarjeta,
			PorPassword,
            // names Servicio_IntegracionBravero uses; Mixto is new
            Huella = PorHuella,
            Tarjeta = PorTarjeta,
            Mixto = 3
        }

        /// <summary>
        /// Codes are explicit so they survive storage as numbers: the manual types use 1 to 4, the
        /// extended ones 101 and 140, and 0 means no incidence.
        /// </summary>
        public enum TipoIncidencia       
        {
            Ninguna = 0,
            F1 = 1,
            F2 = 2,
            F3 = 3,
            F4 = 4, 
            ExtTipo1 = 101,
            // the same values under the names the code and Servicio_IntegracionBravero use
            Ext1 = ExtTipo1,
            Normal = Ninguna,
            ManualTipo1 = F1,
            ManualTipo2 = F2,
            ManualTipo3 = F3,
            ManualTipo4 = F4,
            ExtendidoTipo1 = ExtTipo1,
            ExtendidoTipo40 = 140
        }
    }
}
