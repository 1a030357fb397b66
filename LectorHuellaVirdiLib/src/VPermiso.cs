/*
 * Holds the settings for one user record. Flags choose which credentials apply, card codes and
 * fingerprints are kept in lists, and a password, an administrator flag and a
 * deferred-registration flag are stored alongside. An internal action value says what operation is
 * pending for the record. Each fingerprint is a Huella with a finger id and a list of SampleHuella
 * byte blocks. The constructor starts every flag false, both lists empty and the action at
 * NoHacerNada, so a new instance carries no credentials until a caller fills it in.
 */
using System;
using System.Collections.Generic;

namespace LectorHuellaVirdiLib
{
    public class VPermiso
    {
        private int _Identificador;
        /// <summary>
        /// Exposed through the UsarPassword property, so the field and property names differ.
        /// </summary>
        private bool _UsarPin;
        private bool _UsarHuella;
        private bool _UsarTarjeta;
        /// <summary>
        /// A public field with no wrapping property, unlike the other flags; the constructor sets
        /// it false.
        /// </summary>
        public bool UsarTodosIndicados;
        /// <summary>
        /// The setter below accepts any list, including null, so the empty list from the
        /// constructor can be replaced.
        /// </summary>
        private List<string> _CodigosTarjetas;
        private String _Password;
        private List<Huella> _Huellas;
        private TipoAccion _Accion;
        private bool _EsAdministrador;
        private bool _EsAltaDiferida;

        public int Identificador
        {
            get
            {
                return _Identificador;
            }
            set
            {
                _Identificador = value;
            }
        }
        public bool UsarPassword
        {
            get
            {
                return _UsarPin;
            }
            set
            {
                _UsarPin = value;
            }
        }
        public bool UsarHuella
        {
            get
            {
                return _UsarHuella;
            }
            set
            {
                _UsarHuella = value;
            }
        }
        public bool UsarTarjeta
        {
            get
            {
                return _UsarTarjeta;
            }
            set
            {
                _UsarTarjeta = value;
            }
        }
        public List<string> CodigosTarjetas
        {
            get
            {
                return _CodigosTarjetas;
            }
            set
            {
                _CodigosTarjetas = value;
            }
        }
        public String Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
            }
        }
        public List<Huella> Huellas
        {
            get
            {
                return _Huellas;
            }
            set
            {
                _Huellas = value;
            }
        }
        /// <summary>
        /// Internal, so only code in this assembly can read or change the pending action; outside
        /// callers never see it.
        /// </summary>
        internal TipoAccion Accion
        {
            get
            {
                return _Accion;
            }
            set
            {
                _Accion = value;
            }
        }
        public bool EsAdministrador
        {
            get
            {
                return _EsAdministrador;
            }
            set
            {
                _EsAdministrador = value;
            }
        }
        public bool EsAltaDiferida
        {
            get
            {
                return _EsAltaDiferida;
            }
            set
            {
                _EsAltaDiferida = value;
            }        
        }
        public VPermiso()
        {
            _Identificador = 0;
            _UsarPin = false;
            _UsarHuella = false;
            _UsarTarjeta = false;
            UsarTodosIndicados = false;
            _Accion = TipoAccion.NoHacerNada;
            _CodigosTarjetas = new List<string>();
            _Huellas = new List<Huella>();
            _EsAdministrador = false;
            _EsAltaDiferida = false;
        }
        /// <summary>
        /// Values are numbered explicitly from 0 to 3, so casting to int gives a stable code.
        /// </summary>
        public enum TipoAccion
        {
            NoHacerNada = 0,
            DarAlta = 1,
            DarBaja = 2, 
            DescargarHuella = 3
        }
        public class Huella
        {
            public int IdDedo;
            public List<SampleHuella> ListaSampleHuella;
            /// <summary>
            /// Only the sample list is created; IdDedo stays 0 until assigned.
            /// </summary>
            public Huella()
            {
                ListaSampleHuella = new List<VPermiso.SampleHuella>();
            }
        }
        public class SampleHuella
        {
            /// <summary>
            /// Set independently of Datos; nothing here keeps it equal to Datos.Length.
            /// </summary>
            public int TamDatos;
            public byte[] Datos;
        }
    }
}
