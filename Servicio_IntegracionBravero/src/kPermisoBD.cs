/*
 * Holds one person's access permission: identifier, PIN, fingerprint template and a list of
 * kExcepcion entries. Get turns it into a kPermiso, mapping the fingerprint to No, Pendiente or
 * Si, and then empties the exception list, so any code that reads the exceptions must do so before
 * calling Get. The exceptions are read through a cursor: InitRecorridoExcepciones rewinds it and
 * GetNextExcepcion returns the entries one at a time. AnularPeriodo adds an exception that encodes
 * a date range as a fixed-width string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PGNucleo;
using BD;
using System.Data.Linq;

namespace Servicio_IntegracionBravero
	{
	class kPermisoBD
		{
        private int                                   _IdPersona;
        private string                                _Identificador;
        private bool                                  _UsarPin;
        private bool                                  _UsarHuella;
        private string                                _Pin;
        private Binary                                _DatosHuella;
        private string                                _CodigoAlta; 
        /// <summary>
        /// Entries in the order they were added; Get replaces it with a new empty list.
        /// </summary>
        private List<kExcepcion>                      _Excepcion;
        /// <summary>
        /// Cursor for GetNextExcepcion: the index of the next entry to return.
        /// </summary>
        private int                                   _IndiceExcepcion;

        /// <summary>
        /// Only stored here; no method of this class sets or reads it apart from the property.
        /// </summary>
        private bool                                  _ModificadasExcepciones;


        public int                                    IdPersona
            {
            get { return _IdPersona; }
            set { _IdPersona = value; }
            }
		public string                                 Identificador
			{
			get { return _Identificador; }
			set { _Identificador = value; }
			}
        public bool                                   UsarPin
            {
            get { return _UsarPin; }
            set { _UsarPin = value; }
            }
        public string                                 Pin
            {
            get { return _Pin; }
            set { _Pin = value; }
            }
        /// <summary>
        /// True when a template is loaded, whether or not UsarHuella is set.
        /// </summary>
        public bool                                   HuellaDisponible
            {
            get { return (_DatosHuella != null); }
            }
        public Binary                                 DatosHuella
            {
            get { return _DatosHuella; }
            set { _DatosHuella = value; }
            }
        public bool                                   UsarHuella
            {
            get { return _UsarHuella; }
            set { _UsarHuella = value; }
            }
        public bool                                   ModificadasExcepciones
            {
            get { return _ModificadasExcepciones; }
            set { _ModificadasExcepciones = value; }
            }
        public string                                  CodigoAlta
            {
            get { return _CodigoAlta; }
            set { _CodigoAlta = value; }
            }

        // ************************************************
        // Constructor
        // ************************************************
        public kPermisoBD()
            {
            _Excepcion = new List<kExcepcion> ();
            _IndiceExcepcion = 0;
            _ModificadasExcepciones = false;
            }


        // ************************************************
        // Get
        // ************************************************
        public kPermiso Get()
            {
            kPermiso permiso;

            
            // Copies the identifier and PIN settings; IdPersona and CodigoAlta are not copied.
            permiso = new kPermiso();
            permiso.Identificador = this.Identificador;
            permiso.UsarPin = this.UsarPin;
            permiso.Pin     = this.Pin;
            // UsarHuella decides first: when it is off the result is No whatever data is loaded,
            // and when it is on the result is Si with a template and Pendiente without one.
            if (this.UsarHuella == true)
                {
                permiso.UsarHuella   = true;
                if (_DatosHuella == null)
                    {
                    permiso.DisponeHuella = kPermiso.InfoDisponibilidadHuella.Pendiente;
                    }
                else
                    {
                    permiso.DisponeHuella = kPermiso.InfoDisponibilidadHuella.Si;
                    }
                }
            else
                {
                permiso.UsarHuella = false;
                permiso.DisponeHuella = kPermiso.InfoDisponibilidadHuella.No;
                }
            permiso.Procesado = true;


            // After this, GetNumExcepciones returns 0. The cursor keeps its old value until
            // InitRecorridoExcepciones, so if it had already advanced, for example to 3,
            // GetNextExcepcion returns null while the new list has 3 or fewer entries.
            _Excepcion = new List<kExcepcion> ();
            return permiso;
            }

        public void Add(kExcepcion excepcion)
            {
            _Excepcion.Add(excepcion);
            }

        public void InitRecorridoExcepciones()
            {
            _IndiceExcepcion = 0;
            }
        
        /// <summary>
        /// Returns the entry at the cursor and advances it, or returns null once past the end. With
        /// two entries, calls give entry 0, then entry 1, then null, and keep giving null until
        /// InitRecorridoExcepciones.
        /// </summary>
        public kExcepcion GetNextExcepcion()
            {
            if (_IndiceExcepcion >= _Excepcion.Count) return null;

            _IndiceExcepcion = _IndiceExcepcion + 1;
            return _Excepcion[_IndiceExcepcion - 1];
            }

        public int GetNumExcepciones()
            {
            return _Excepcion.Count;
            }

        /// <summary>
        /// Writes a summary to the console; the PIN value and the fingerprint bytes are not
        /// printed, only whether each is used and whether a template is loaded.
        /// </summary>
        public void Debug()
            {
            System.Console.WriteLine("==========================");
            System.Console.WriteLine(string.Format("IdPersona: {0}", _IdPersona));
            System.Console.WriteLine(string.Format("Identificador : {0}", _Identificador));
            if (_UsarPin == false)
                {
                System.Console.WriteLine(string.Format("PIN : No usa"));
                }
            else
                {
                System.Console.WriteLine("PIN : ****");
                }
            if (_UsarHuella == false)
                {
                System.Console.WriteLine(string.Format("Huella : No usa"));
                }
            else
                {
                if (this.HuellaDisponible == false)
                    {
                    System.Console.WriteLine(string.Format("Huella: No hay en BD"));
                    }
                else
                    {
                    System.Console.WriteLine(string.Format("Huella: Si hay en BD"));
                    }
                }
            System.Console.WriteLine("==========================");
            }

        /// <summary>
        /// Builds ten zero-padded two-digit fields (year minus 2000, month, day, hour and minute of
        /// the start, then the same for the end) and appends the literal "1001", 24 characters in
        /// all. An hour of 8 becomes "08". A year from 2100 on fills three digits, and seconds are
        /// dropped.
        /// </summary>
        public void AnularPeriodo(DateTime fechaInicio, DateTime fechaFin)
            {
            kExcepcion   excepcion;

            excepcion = new kExcepcion(string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}{7:D2}{8:D2}{9:D2}1001",
                                                                 fechaInicio.Year - 2000, fechaInicio.Month, fechaInicio.Day, 
                                                                 fechaInicio.Hour, fechaInicio.Minute, fechaFin.Year - 2000, 
                                                                 fechaFin.Month, fechaFin.Day, fechaFin.Hour, fechaFin.Minute));

            // Only adds the entry to the list; ModificadasExcepciones is left as it was.
            this.Add(excepcion);

            }
        }
}
