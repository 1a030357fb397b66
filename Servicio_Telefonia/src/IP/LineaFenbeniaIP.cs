using System;
using System.Collections.Generic;

namespace Servicio_Telefonia.IP
{
    /// <summary>
    /// Common contract for a networked alarm terminal line; subclasses supply all state and
    /// behaviour.
    /// </summary>
    public abstract partial class LineaFenbeniaIP
    {
        public abstract string Mac { get; }
        public abstract string IP { get; }
        public abstract int ID { get; }
        public abstract Guid GUID { get; }
        public abstract string Extension { get; }
        public abstract int IDTerminalPadre { get; }
        public abstract List<int> ListaTiposConocidos { get; }

        public abstract bool Conectada { get; }

        public abstract bool Reposo { get; }

        public abstract string TextoEstadoConectado { get; }

        public abstract string TextoEstadoDescarga { get; }

        /// <summary>
        /// Settable, so the line it refers to can be assigned or replaced after construction.
        /// </summary>
        public abstract ATLinea LineaAlarma { get; set; }
        /// <summary>
        /// Nullable, so callers must handle a line that holds no value here.
        /// </summary>
        public abstract Guid? IDLlamadaAlarma { get; set; }


        /// <summary>
        /// Iniciar la linea
        /// </summary>
        public abstract void Iniciar(ATControlLineas control);

        /// <summary>
        /// Cerrar la línea
        /// </summary>
        public abstract void Finalizar();

        public abstract void Actualizar();

        /// <summary>
        /// Pone la configuracion de un terminal
        /// </summary>
        public abstract void SetParams(string ip, string mac, int id, int idTerminalPadre, string extensionPadre, System.Globalization.CultureInfo idioma, string mascara, string gateway);

        public abstract void OnEventoRecibido(PGNucleo.PGEvento evento);

        public abstract void OnTramaUDP(byte[] b);

        public abstract void OnConexion(ATLinea linea);

        /// <summary>
        /// Nofitica a un terminal del "sigueme"
        /// </summary>
        public abstract void NotificarSigueme(string textollamada);

        public abstract void EjecutarAccionAlarma(BD.REC_Recurso terminal, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param);

        /// <summary>
        /// Realiza la llamada de alarma si no hay una llamada en curso
        /// </summary>
        /// <param name="idaviso">puede ser null. </param>
        public abstract void LlamarAlarma(int? idaviso, string guidAlarma = null);
        /// <summary>
        /// Realiza la llamada de alarma si no hay una llamada en curso
        /// </summary>
        /// <param name="idaviso">puede ser null</param>
        public abstract void LlamarAlarmaDirecta(int? idaviso);

        public abstract void OnLineaMasterColgada(ATLinea lineaMaster);
        public abstract void LlamadaEsperadaRecibida(ATLinea linea);
        public abstract void SetLlamadaEnCurso();
        public abstract void ConsultarDatoTerminal(string p, PAComun.ServicioTelefonia.ConsultarDatoTerminal consulta);
        /// <summary>
        /// Returns a bool that callers can check to see how the remote programming ended.
        /// </summary>
        public abstract bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion);

        /// <summary>
        /// Empty by default, so subclasses override it only when they need to act once
        /// communication is established.
        /// </summary>
        protected virtual void ComunicacionEstablecida()
        {
        }
    }
}
