/*
 * Interfaces that line drivers implement to take part in particular flows: alarm diversion,
 * outgoing calls with their associated data, alarm actions on terminals, online alarm calls and
 * direct notice coding. Several pair a SetDatos method that stores context with a separate method
 * that dials.
 */
using System;
using BD;
using PAComun;
using VoIP;
using PGNucleo;
using PAComun.ServicioVoz;

namespace Servicio_Telefonia
{
    internal interface ILineaDesvioAlarma
    {
        void SetDatos(ATLinea lalarma, ATLinea ldect);

        void LlamarDesvio(string extension);

        void LlamarAlarma(string extension, int? idAviso);
    }

    internal interface ILlamada
    {
        /// <summary>
        /// Receives the whole call context in one step; the Dar methods then return the parts the
        /// line kept.
        /// </summary>
        void SetDatos(PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada tipo, int? idAvisoAsociado, string extensionDestino, Guid? lineaOrigenAsociada,
            Guid idLlamada, string textoAsociado, string textoAsociadoLargo, bool sinAudio, int? idPersonaAsignada);

        bool PuedeLlamar(PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada tipo);

        Guid DarIDLlamada();

        string DarExtensionDestino();

        int? DarIDAvisoAsociado();

        Guid? DarLineaOrigenAsociada();

        /// <summary>
        /// Returns bool, so an implementation can refuse the new origin line.
        /// </summary>
        bool SetLineaOrigenAsociada(Guid? linea);

        void Reconectar(Guid? linea);

        void SetIDLlamada(Guid id);

        PAComun.ServicioTelefonia.ProgresoLlamada.TipoAccion? DarEstadoProgresoLlamada();
    }

    internal interface IAccion
    {
        void EjecutarAccionAlarma(REC_Recurso terminal, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param);

        void ConsultarDatoTerminal(string extension, PAComun.ServicioTelefonia.ConsultarDatoTerminal consulta);

        bool PuedeEjecutarAhora(REC_Recurso terminal, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion accion);

        void SetLlamadaEnCurso();
    }

    /// <summary>
    /// Interface para fijación de IDAvisoAsociado (que no siempre)
    /// </summary>
    internal interface IAlarmaOnline
    {
        int? DarIDAvisoAsociado();
        /// <summary>
        /// LineaVozNX0015 implements this; guidAlarma defaults to null when callers omit it.
        /// </summary>
        void LlamarAlarma(string extension, int? idAviso, string guidAlarma = null);

        void LlamarAlarmaDirecta(string extension, int? idAviso);
    }

    /// <summary>
    /// Interface para llamadas de codificación de avisos tipo DIRECTO
    /// </summary>
    internal interface ICodificacionDirecta
    {
        /// <summary>
        /// The notice id is nullable while the person and zone ids are required.
        /// </summary>
        void SetDatos(int idpersona, int idzona, int? idaviso);
        void LlamarCodificar(string extension);
    }
}
