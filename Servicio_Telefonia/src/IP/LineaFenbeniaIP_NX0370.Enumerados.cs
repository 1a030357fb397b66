using System;
using System.Data;        // Para CommandType
using System.IO;          // Stream
using System.Net;          // IPAddress
using System.Net.Sockets;  // Clase Tcp
using System.Threading;    // Thread
using System.Xml;         //XMLDocument
using System.Text.RegularExpressions; //Expresiones regulares

using Excepcion = System.Exception;


namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, Protocolo.IFSK
    {
        /// <summary>
        /// States of one line's operations, mostly as TX/RX pairs where TX is the request step and
        /// RX the reply step. Values are implicit and follow declaration order, so inserting a
        /// member renumbers every member after it.
        /// </summary>
        private enum EstadoDescarga   // Estados de la descarga de mensajes
        {
            /// <summary>
            /// Being first, REPOSO has value 0 and is the value of any EstadoDescarga field not yet
            /// assigned.
            /// </summary>
            REPOSO,                                         // Fuera de los otros estados

            TXCAUSA,                                        // Solicitando envío de causa del fin
            RXCAUSA,

            ESPERANDOLLAMADAS,                              

            CONVERSACION,

            TXCONECTARAUDIO,
            RXCONECTARAUDIO,

            COLGAR,
            COLGARNORESP,
            COLGANDO,
            FINALIZAR,                                      // Fin de la llamada actual

            TXMOTIVOFIN,                                    // Consultando el motivo del fin de llamada
            RXMOTIVOFIN,

            TXNUMEVENTOS,                                   // Consultando el número de eventos
            RXNUMEVENTOS,

            TXFECHA,                                        // Consultando la fecha
            RXFECHA,

            TXPETICIONEVENTOS,                              // Pidiendo 10 eventos
            RXPETICIONEVENTOS,

            TXBORRAREVENTOS,                                // Borrando 10 eventos
            RXBORRAREVENTOS,

            TXPONERENHORA,                                  // Poniendo en hora la fecha del cuadro, en hora UTC
            RXPONERENHORA,

            DELAY,                                          // Tiempo de espera sin comunicación, p.e. entre RingBackTone y LineBusyTone

            /// <summary>
            /// Each remote procedure has the same shape: an INICIAR state, a LLAMANDO state, one or
            /// more TX/RX pairs, and its own ERROR state. FW, FWPERI, DF, OVL, CONSULTA and LLAMADA
            /// repeat it, so each procedure's failure is told apart from the others.
            /// </summary>
            INICIARTP,                                      // Llamando al número de Teleprogramación
            LLAMANDOTP,

            TXTRAMATP,                                      // Consultando y enviando tramas del script de Teleprogramación
            RXTRAMATP,

            ERRORTP,                                        // TIMEOUT o FIN de llamada cuando se estaba teleprogramando

            INICIARFW,                                      // Llamando al número de teleprogramación del FW del terminal
            LLAMANDOFW,

            TXTRAMAFW,                                      // Consultando y enviando tramas del script de teleprogramación del FW del terminal
            RXTRAMAFW,

            TXVALIDARFW,                                    // Solicitando la validación del archivo de actualización en el Terminal
            RXVALIDARFW,

            TXACTUALIZARFW,                                 // Solicitando la actualización del firmware del Terminal
            RXACTUALIZARFW,

            ERRORFW,                                        // TIMEOUT o FIN de llamada cuando se estaba realizando la actualización

            /// <summary>
            /// The peripheral update asks for the peripheral types before sending any firmware
            /// frames.
            /// </summary>
            INICIARFWPERI,                                  // Llamando al número de activación de la teleprogramación del FW del PERI
            LLAMANDOFWPERI,

            TXTIPOSPERI,                                    // Consultando Tipos de PERIFÉRICOS
            RXTIPOSPERI,

            TXTRAMAFWPERI,                                  // Consultando y enviando tramas del script de teleprogramación del FW del PERI
            RXTRAMAFWPERI,

            TXVALIDARFWPERI,                                // Solicitando la validación del archivo de actualización en el Display
            RXVALIDARFWPERI,

            TXACTUALIZARFWPERI,                             // Solicitando la actualización del firmware del Display
            RXACTUALIZARFWPERI,

            ERRORFWPERI,                                    // TIMEOUT o FIN de llamada cuando se estaba realizando la actualización PERI

            TXNUMPRUEBAS,                                   // Consultando el número de pruebas
            RXNUMPRUEBAS,

            TXPETICIONPRUEBAS,                              // Pidiendo 4 pruebas
            RXPETICIONPRUEBAS,

            TXBORRARPRUEBAS,                                // Borrando 4 pruebas
            RXBORRARPRUEBAS,

            TXVERUCR,                                       // Consultando la versión del UCR
            RXVERUCR,

            TXVERPERIS,                                     //Consultando la versión de los periféricos
            RXVERPERIS,

            INICIARDF,                                      // Llamando al número de teleprogramación de depurar firmware
            LLAMANDODF,

            TXTIPODF,                                       // Consultando y enviando el tipo de archivo a depurar
            RXTIPODF,

            TXTRAMADF,                                      // Consultando y enviando tramas del comando depurar_firmware
            RXTRAMADF,

            ERRORDF,                                        // TIMEOUT o FIN de llamada cuando se estaba teleprogramando

            TXACCION,                                       // Solicitando realizar una consulta de la centralita
            RXACCION,

            TXTRAMAACCESOS,                                 // Consultado tramas del movimiento
            RXTRAMAACCESOS,

            TXTRAMAATENCION,                                // Consulando tramas de atención
            RXTRAMAATENCION,

            /// <summary>
            /// Coding is entered through this request pair, continues in CODIFICANDO and ends in
            /// FINPROTOCONV.
            /// </summary>
            TXACTIVARCODIFICACIONONLINE,                    // Solicitando activar la codificación online
            RXACTIVARCODIFICACIONONLINE,

            CODIFICANDO,                                    // Realizando una codificación
            FINPROTOCONV,                                   // Terminar la codificación
            
            INICIAROVL,                                     // Llamando al número de activación 
            LLAMANDOOVL,

            TXTRAMAOVL,                                     // Consultando y enviando tramas del script 
            RXTRAMAOVL,

            TXVALIDAROVL,                                    // Solicitando la validación del archivo de actualización en el Terminal
            RXVALIDAROVL,

            TXACTUALIZAROVL,                                 // Solicitando la actualización del firmware del Terminal
            RXACTUALIZAROVL,

            ERROROVL,                                        // TIMEOUT o FIN de llamada cuando se estaba realizando la actualización

            /// <summary>
            /// The OVL sequence has a reset pair after validate and update, which the terminal and
            /// peripheral firmware sequences lack.
            /// </summary>
            TXRESETOVL,                                     // Envía RESET al aparato para que actualize el OVL
            RXRESETOVL,

            INICIARCONSULTA,
            LLAMANDOCONSULTA,

            TXTRAMACONSULTA,                                // Solicitar y comprobar tramas
            RXTRAMACONSULTA,

            /// <summary>
            /// Error state for the query procedure, the counterpart of ERRORTP and the others.
            /// </summary>
            ERRORCONSULTA,

            TXACEPTARYCOLGAR,
            RXACEPTARYCOLGAR,

            /// <summary>
            /// Alarm calls use the same shape, with the alarm set by the TXSETALARMA and
            /// RXSETALARMA pair.
            /// </summary>
            INICIARLLAMADA,
            LLAMANDOLLAMADA,

            TXSETALARMA,
            RXSETALARMA,

            /// <summary>
            /// Error state for the alarm call procedure.
            /// </summary>
            ERRORLLAMADA,

            SETPROGOVL, // Estado a enviar el ensayo del nuevo mensaje
            
            ESPERANDOLLAMADADIRECTA,

            ESPERANDOLLAMADAS2, //Estado en el que la activación se realiza con un switch dentro del mismo método

            /// <summary>Connected and idle: the name the alarm actions give REPOSO.</summary>
            CONECTADO = REPOSO,
        }

        /// <summary>
        /// Seleccionando is first and so has value 0, the default of an unassigned field of this
        /// type.
        /// </summary>
        private enum EstadoProgramacionAcceso
        {
            Seleccionando,
            Escribiendo,
            Aplicando
        }

        /// <summary>
        /// DESCONOCIDO is first, so an unassigned field reads as an unknown mode rather than as
        /// task or alarm mode.
        /// </summary>
        private enum ModoCodificacion { DESCONOCIDO, MODO_TAREA, MODO_ALARMA }
    }
}
