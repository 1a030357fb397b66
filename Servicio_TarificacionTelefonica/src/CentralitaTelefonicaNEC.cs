/*
 * Reads call-record text from the switch over the IP client connection inherited from
 * CentralitaTelefonicaIPCliente, and stores each billable call. BucleComunicacion reads whatever
 * text is waiting and drops everything up to the header that precedes the data. It then splits the
 * rest into lines and hands each one to ProcesarMensaje, logging a line that throws instead of
 * stopping. ProcesarMensaje cuts date, time, duration, extension, external number, direction and
 * business code out of fixed columns and passes them to GuardarLlamadaEnBD. It returns 1 on
 * success or for a skipped line, and 0 when a field cannot be read or the call is not billed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using PAComun.Clases.ServicioTarificacionTelefonica;
using Servicio_TarificacionTelefonica.Properties;

namespace Servicio_TarificacionTelefonica
{
    public class CentralitaTelefonicaNEC: CentralitaTelefonicaIPCliente
    {
        /// <summary>
        /// Lines still waiting to be parsed; each BucleComunicacion call fills it from one read and
        /// empties it before returning.
        /// </summary>
        private List<string> _Mensajes = new List<string>();

        public override TipoCentralita GetTipoCentralita
        {
            get { return TipoCentralita.NEC; }
        }


        public override void BucleComunicacion()
        {
            bool error;
            // A read error throws out of the loop, so the exception reaches whoever calls
            // BucleComunicacion.
            string res = LeerBuffer(out error);

            if (error) throw new Exception(Resources.Centralitas_ErrorLeyendoUnMensajeEnviadoDesdeLaCentralita);

            if (!string.IsNullOrEmpty(res))
            {
                // When the "COST CUENTA" header is present, the text up to it is dropped along
                // with 12 characters from its start (its 11 characters plus the next one), so only
                // the record lines remain.
                int pos = res.IndexOf("COST CUENTA");
                if (pos != -1)
                    res = res.Substring(pos + 12);

                // CR and LF both split, and RemoveEmptyEntries drops the blank pieces left between
                // a CRLF pair, so each entry is one record line.
                _Mensajes.AddRange(res.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));

                while (_Mensajes.Count > 0)
                {
                    string mensaje = _Mensajes.First();
                    _Mensajes.RemoveAt(0);
                    // Exceptions from ProcesarMensaje are logged here, so one bad line does not
                    // stop the rest. One example is a Substring past the end of a short line in
                    // the fields that are read without a try.
                    try
                    {
                        ProcesarMensaje(mensaje);
                    }
                    catch (Exception ex)
                    {
                        EnviarEventoLog("***ERROR***: No se puede procesar el mensaje recibido: " + mensaje + " (" + ex.Message + ")", false);
                    }
                }
            }
        }

        public override int ProcesarMensaje(string mensaje)
        {
            // Default direction; the column at INICIO_STR_TIPO_LLAMADA and then the code at
            // INICIO_STR_INFO decide the final value.
            CentralitaTelefonica.TipoLlamada tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;

            // Fixed column layout of a record line: each INICIO is a zero-based start offset, each
            // TAM a width, and the POS_* values are offsets inside the extracted field.
            const int INICIO_STR_FECHA = 15;
            const int TAM_STR_FECHA = 5;
            const int POS_DIA = 0;
            const int POS_MES = 3;

            const int INICIO_STR_HORA = 26;
            const int TAM_STR_HORA = 8;
            const int POS_HORAS = 0;
            const int POS_MINUTOS = 3;
            const int POS_SEGUNDOS = 6;

            const int INICIO_STR_INFO = 3;
            const int TAM_STR_INFO = 4;

            const int INICIO_STR_INTERNO = 35;
            const int TAM_STR_INTERNO = 10;

            const int INICIO_STR_EXTERNO = 46;
            const int TAM_STR_EXTERNO = 16;

            const int INICIO_STR_TIPO_LLAMADA = 63;
            const int TAM_STR_TIPO_LLAMADA = 7;


            //Control de la trama inicial recibida erroneamente al leerlo por primera vez
            if (Char.IsWhiteSpace(mensaje[0])) return 1;

            #region Hora y minutos de la llamada
            int año;
            DateTime fechaHoraLlamada;
            int inicio = INICIO_STR_FECHA;
            int dia, mes, hora, min;
            string cad = "";
            try
            {
                cad = mensaje.Substring(inicio, TAM_STR_FECHA).Trim();
                // Hour and minute come from the five characters six positions before the date, at
                // offset 9, in hh?mm form. The date field is dd?mm, and neither separator
                // character is checked.
                string cadHora = mensaje.Substring(INICIO_STR_FECHA - 6, TAM_STR_FECHA).Trim();
                hora = int.Parse(cadHora.Substring(POS_HORAS, 2));
                min = int.Parse(cadHora.Substring(POS_MINUTOS, 2));

                dia = int.Parse(cad.Substring(POS_DIA, 2));
                mes = int.Parse(cad.Substring(POS_MES, 2));
                // The record carries no year, so the current year is used; an impossible value
                // such as month 13 makes the DateTime constructor throw into the catch.
                año = DateTime.Now.Year;

                fechaHoraLlamada = new DateTime(año, mes, dia, hora, min, 0);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la hora de la llamada. Cadena recibida:" + cad, false);
                return 0;
            }
            #endregion

            #region Tiempo llamada
            int tiempo_tarificado;
            inicio = INICIO_STR_HORA;
            try
            {
                // Duration field in hh?mm?ss form, with dia, mes and año reused for hours, minutes
                // and seconds: "01:02:03" gives 1*3600 + 2*60 + 3 = 3723 seconds.
                cad = mensaje.Substring(inicio, TAM_STR_HORA).Trim();
                dia = int.Parse(cad.Substring(POS_HORAS, 2));
                mes = int.Parse(cad.Substring(POS_MINUTOS, 2));
                año = int.Parse(cad.Substring(POS_SEGUNDOS, 2));
                tiempo_tarificado = dia * 3600 + mes * 60 + año;
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la duración de la llamada. Cadena recibida:" + cad, false);
                return 0;
            }
            #endregion

            #region Extensión interna
            string extension = "";
            inicio = INICIO_STR_INTERNO;
            // This field, the external number and the later fields are cut without a try, so a
            // line shorter than their end column throws out to BucleComunicacion's catch.
            cad = mensaje.Substring(inicio, TAM_STR_INTERNO).Trim();
            // habitacion keeps this column's value even when the business-code branch below
            // replaces extension.
            string habitacion = extension = cad;
            #endregion

            #region Teléfono externo
            string telefono_externo;
            inicio = INICIO_STR_EXTERNO;
            cad = mensaje.Substring(inicio, TAM_STR_EXTERNO).Trim();
            // An empty external-number column is stored as null.
            if (string.IsNullOrEmpty(cad))
                telefono_externo = null;
            else
                telefono_externo = cad;
            #endregion


            #region Pasos de la llamada

            int pasos = 0;
            inicio = INICIO_STR_TIPO_LLAMADA;
            cad = mensaje.Substring(inicio, TAM_STR_TIPO_LLAMADA);
            // A blank first character in the seven-character field marks an outgoing call, and the
            // rest of the field is the step count. It is parsed as a decimal and truncated, so "
            // 12.7" gives 12.
            if (Char.IsWhiteSpace(cad[0])) // Llamada saliente
            {
                tipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
                try
                {
                    pasos = (int)decimal.Parse(cad.Trim());
                }
                catch
                {
                    EnviarEventoLog("***ERROR***: No se pueden determinar los pasos. Cadena recibida:" + cad, false);
                    return 0;
                }
            }
            else
                tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
            #endregion

            #region Tipo de llamada: Si es salida o entrada de acuerdo a la especificacion del protocolo de comunicación
            inicio = INICIO_STR_INFO;
            cad = mensaje.Substring(inicio, TAM_STR_INFO).Trim();
            // The four-character code overrides the direction found above. The POT family forces
            // outgoing, and PTRS or ITRS upgrade an outgoing call to transferred but leave an
            // incoming one as it is. The PIN family is logged and not billed, and any other code
            // is rejected.
            if (cad == "POT" || cad == "IVOT" || cad == "IDOT" || cad == "POTW" || cad == "IVOW") // Saliente
                tipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
            else if (cad == "PTRS" || cad == "ITRS") // Saliente transferida
            {
                if (tipoLlamada == CentralitaTelefonica.TipoLlamada.Saliente)
                    tipoLlamada = CentralitaTelefonica.TipoLlamada.SalienteTransferida;
            }
            else if (cad == "PIN" || cad == "IVIN" || cad == "IDIN") //Entrante
            {
                EnviarEventoLog("Llamada entrante: Sólo se tarificará cuando se desvíe a alguna extensión de cliente", false);
                return 0;
            }
            else
            {
                EnviarEventoLog("***ERROR***: El tipo de llamada no se puede tarifacar", false);
                return 0;
            }
            #endregion


            #region Código de negocio
            int? conexionHotel = null;
            // Business code: nine characters starting one past the end of the direction field, at
            // offset 71.
            cad = mensaje.Substring(INICIO_STR_TIPO_LLAMADA + 8, 9).Trim();

            if (!string.IsNullOrEmpty(cad))
            {
                // With CamaCodigo the whole code is the number. Otherwise its first
                // TamañoExtensionesHabitacion characters replace the extension and the rest is the
                // number: with a size of 3, "1052" gives extension "105" and 2. A non-numeric code
                // throws out of this method.
                if (Configuracion.CodigoNegocio == TipoCodigoNegocio.CamaCodigo)
                {
                    conexionHotel = int.Parse(cad);
                }
                else
                {
                    extension = cad.Substring(0, TamañoExtensionesHabitacion);
                    conexionHotel = int.Parse(cad.Substring(TamañoExtensionesHabitacion));
                }
            }
            #endregion
            // A failed save returns 0; the line has already been removed from _Mensajes and is not
            // retried.
            if (!GuardarLlamadaEnBD(tipoLlamada, telefono_externo, fechaHoraLlamada, tiempo_tarificado, pasos, extension, habitacion, null, conexionHotel))
                return 0;

            return 1;
        }
    }
}
