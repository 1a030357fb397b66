/*
 * Declares event logging at four levels (error, debug, attention, information) plus a variant for
 * exceptions. Every message call carries the source IP and MAC, the text and a message code.
 * MostrarMensajesDebug takes a flag for debug messages.
 */
using System;

namespace Servicio_IntegracionNX1071.Shared.Loggers
{
    public interface ILoggerEventos
    {
        void MostrarMensajesDebug(bool mostrar);

        void MensajeError(string ip, string mac, string mensaje, string codigoMensaje);
        void MensajeDebug(string ip, string mac, string mensaje, string codigoMensaje);
        void MensajeAtencion(string ip, string mac, string mensaje, string codigoMensaje);
        void MensajeInformacion(string ip, string mac, string mensaje, string codigoMensaje);

        void MensajeExcepcion(string ip, string mac, string mensaje, string codigoMensaje, Exception excepcion);
    }
}
