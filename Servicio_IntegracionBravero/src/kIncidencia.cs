/*
 * Parses a fixed-width incident record into an identifier, a text and an output flag, and picks
 * the layout by total length: 24 or 64 characters. Any other length throws. The properties can
 * also be set afterwards, and the parser never sets Procesado.
 */
using System;
using System.Windows.Forms;
using PGNucleo;
using BD;

namespace Servicio_IntegracionBravero
	{
	class kIncidencia
		{
        private int                _Identificador;
        private string             _Texto;
        private bool               _ActivarSalida;
        private bool               _Procesado;

        public int                  Identificador
            {
            get { return _Identificador; }
            set { _Identificador = value; }
            }
        public string               Texto
            {
            get { return _Texto; }
            set { _Texto = value; }
            }
        public bool                 ActivarSalida
            {
            get { return _ActivarSalida; }
            set { _ActivarSalida = value; }
            }
        public bool                 Procesado
            {
            get { return _Procesado; }
            set { _Procesado = value; }
            }
        

        public kIncidencia(string info)
            {
            // ================
            // Vigi8
            // ================
            if (info.Length == 24)
                {
                // The first four characters are read as hexadecimal, so "00FF" gives 255 and
                // "1A2B" gives 6699; non-hex characters make Int32.Parse throw a FormatException.
                _Identificador = Int32.Parse(info.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                // Characters 4 to 22 (19 long), with trailing spaces removed and leading spaces
                // kept.
                _Texto         = info.Substring(4, 19).TrimEnd(new char [] {' '});
                // The flag is the last character, 23, just after the text taken above.
                _ActivarSalida = (info.Substring(23, 1)[0] == '*');
                }
            // ================
            // Vigi10
            // ================
            else if (info.Length == 64)
                {
                _Identificador = Int32.Parse(info.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                // Characters 4 to 62 (59 long), trailing spaces removed; the flag is the last
                // character, 63, after this text.
                _Texto         = info.Substring(4, 59).TrimEnd(new char [] {' '});
                _ActivarSalida = (info.Substring(63, 1)[0] == '*');
                }
            else
                {
                // An empty string also ends up here, while a null info throws earlier, at the
                // Length check.
                throw new System.Exception("El formato recibido sobre la nueva incidencia es incorrecto");
                }
            }


        /// <summary>
        /// Leaves identifier 0, text null and both flags false until the properties are set.
        /// </summary>
        public kIncidencia()
            {
            }
        }
}
