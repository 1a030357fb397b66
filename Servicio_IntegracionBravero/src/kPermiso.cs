/*
 * Holds one access permission read from the terminal, together with the exceptions attached to it.
 * The record constructor splits a 20-character string into a 10-character identifier, a
 * 2-character mode and a 4-character PIN, and the mode sets the PIN and fingerprint flags.
 * Exceptions are kept in a list with Procesada flags: MarcarExcepcionesNoProcesadas clears them,
 * ExisteExcepcion sets the flag on its argument when a match is found, and
 * HayExcepcionesNoProcesadas reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionBravero
{
    class kPermiso
    {
        public enum InfoDisponibilidadHuella
        {
            Pendiente, Si, No
        }

        private string _Identificador;
        private bool _UsarPin;
        private bool _UsarHuella;
        private string _Pin;
        private InfoDisponibilidadHuella _DisponeHuella;
        private List<kExcepcion> _Excepcion;
        private int _IndiceExcepcion;
        private bool _Procesado;
        public string Identificador
        {
            get { return _Identificador; }
            set
            {
                _Identificador = value;
            }
        }

        public bool UsarPin
        {
            get { return _UsarPin; }
            set { _UsarPin = value; }
        }

        public bool UsarHuella
        {
            get { return _UsarHuella; }
            set { _UsarHuella = value; }
        }

        public string Pin
        {
            get { return _Pin; }
            set { _Pin = value; }
        }

        public InfoDisponibilidadHuella DisponeHuella
        {
            get { return _DisponeHuella; }
            set
            {
                _DisponeHuella = value;
            }
        }

        public bool Procesado
        {
            get { return _Procesado; }
            set { _Procesado = value; }
        }

        /// <summary>
        /// Characters 0–9 are the identifier, 10–11 the mode and 12–15 the PIN; characters 16–19
        /// only count toward the length check. For example, "ABCDEFGHIJB112340000" gives identifier
        /// "ABCDEFGHIJ", PIN only, and Pin "1234".
        /// </summary>
        public kPermiso(string info)
        {
            if (info.Length != 20)
            {
                throw new Exception("El formato recibido sobre un nuevo permiso es incorrecto");
            }
            _Identificador = info.Substring(0, 10);
            //00
            string perm = info.Substring(10, 2);
            //Pueden usar el lector de huella
            if (perm == "00")
            {
                _UsarPin = false;
                _UsarHuella = true;
                _DisponeHuella = InfoDisponibilidadHuella.Pendiente;
            }
            //No puden usar ni el lector de huella ni pin
            else if (perm == "B0")
            {
                _UsarPin = false;
                _UsarHuella = false;
                _DisponeHuella = InfoDisponibilidadHuella.No;
            }
            //Puede usar el PIN
            else if (perm == "B1")
            {
                _UsarPin = true;
                _UsarHuella = false;
                _DisponeHuella = InfoDisponibilidadHuella.No;

            }
            //NO soportado
            else
            {
                // Any mode other than "00", "B0" and "B1" is treated like "00": fingerprint
                // allowed, with its availability pending.
                _UsarPin = false;
                _UsarHuella = true;
                _DisponeHuella = InfoDisponibilidadHuella.Pendiente;
            }
            // The PIN is stored even for modes that do not use it; Debug prints it only when
            // UsarPin is set.
            _Pin = info.Substring(12, 4);
            _Excepcion = new List<kExcepcion>();
            _IndiceExcepcion = 0;
        }
        /// <summary>
        /// Leaves Identificador and Pin null and both flags false; DisponeHuella defaults to
        /// Pendiente, the enum's first value.
        /// </summary>
        public kPermiso()
        {
            _Excepcion = new List<kExcepcion>();
            _IndiceExcepcion = 0;
        }
        public void Add(kExcepcion excepcion)
        {
            _Excepcion.Add(excepcion);
        }

        public void MarcarExcepcionesNoProcesadas()
        {
            foreach (kExcepcion excepcion in _Excepcion)
            {
                excepcion.Procesada = false;
            }
        }
        /// <summary>
        /// Scans from _IndiceExcepcion, which both constructors set to 0 and nothing here changes,
        /// so the whole list is checked; an empty list returns false.
        /// </summary>
        public bool HayExcepcionesNoProcesadas()
        {
            for (int oLid = _IndiceExcepcion; oLid < _Excepcion.Count; oLid++)
            {
                if (!_Excepcion[oLid].Procesada)
                {
                    return true;
                }
            }
            return false;
        }
        public void EliminarExcepciones()
        {
            _Excepcion.Clear();
        }
        /// <summary>
        /// Compares with EsMismoContenido and, on the first match, sets Procesada on the argument
        /// rather than on the stored entry it matched. With no match it returns false and leaves
        /// the argument unchanged.
        /// </summary>
        public bool ExisteExcepcion(kExcepcion excepcion)
        {
            foreach (kExcepcion oExcepcion in _Excepcion)
            {
                if (oExcepcion.EsMismoContenido(excepcion))
                {
                    excepcion.Procesada = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prints the PIN only when UsarPin is set, and the fingerprint status only when UsarHuella
        /// is set.
        /// </summary>
        public void Debug()
        {
            Console.WriteLine("==========================");
            Console.WriteLine(string.Format("Identificador : {0}", _Identificador));
            if (!_UsarPin)
            {
                Console.WriteLine(string.Format("PIN : No usa"));
            }
            else
            {
                Console.WriteLine(string.Format("PIN : {0}", _Pin));
            }
            if (!_UsarHuella)
            {
                Console.WriteLine(string.Format("Huella : No usa"));
            }
            else
            {
                switch (_DisponeHuella)
                {
                    case InfoDisponibilidadHuella.No:
                        Console.WriteLine(string.Format("Huella: No diponible"));
                        break;
                    case InfoDisponibilidadHuella.Si:
                        Console.WriteLine(string.Format("Huella: Disponible")); break;
                    case InfoDisponibilidadHuella.Pendiente:
                        Console.WriteLine(string.Format("Huella: Pendiente lectura")); break;
                }
            }
            Console.WriteLine("==========================");
        }

        public int GetNumExcepciones()
        {
            return _Excepcion.Count();
        }
    }
}
