/*
 * Rebuilds fixed-length call records from the switch, read through the IP client connection
 * inherited from CentralitaTelefonicaIPCliente, and stores each billable call. BucleComunicacion
 * joins each read with any leftover from the previous one and skips lines whose record-type digit
 * is not '0'. It sizes each record from an optional version tag, keeps an incomplete tail in
 * _Parcial and queues complete records that match the configured Version_A5000. ProcesarMensaje
 * reads fields at offsets chosen by that configured version and passes them to GuardarLlamadaEnBD.
 * ExtraerTelefonoYCodigoNegocio splits a dialled number into phone and business code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using PAComun.Clases.ServicioTarificacionTelefonica;
using Servicio_TarificacionTelefonica.Properties;

namespace Servicio_TarificacionTelefonica
{
    class Centralita_Aastra_A5000: CentralitaTelefonicaIPCliente
    {
        /// <summary>
        /// Complete records waiting for ProcesarMensaje; emptied at the end of every
        /// BucleComunicacion call that gets that far.
        /// </summary>
        private List<string> _Mensajes = new List<string>();
        /// <summary>
        /// Tail of a record cut off by the end of a read, stored with a four-space prefix so it
        /// goes through the same prefix handling as fresh input.
        /// </summary>
        private string _Parcial = "";


        public override TipoCentralita GetTipoCentralita
        {
            get { return TipoCentralita.Aastra_A5000; }
        }

        public override void BucleComunicacion()
        {
            bool error;
            string res = LeerBuffer(out error);

            if (error) throw new Exception(Resources.Centralitas_ErrorLeyendoUnMensajeEnviadoDesdeLaCentralita);

            // An empty read returns early and leaves any leftover in _Parcial for the next
            // non-empty read.
            if (string.IsNullOrEmpty(res)) return;

            // _Mensajes is only non-empty here if an earlier call stopped before draining it; its
            // first entry is then put back in front of the new text.
            if (_Mensajes.Count > 0)
                res = _Mensajes[0] + res;
            res = _Parcial + res;
            _Parcial = "";
            // Input is taken to carry four characters before the record-type digit at index 4. A
            // line whose digit is not '0' is discarded through the next CRLF, and all remaining
            // text is discarded if there is no CRLF.
            while (res.Length > 4 && res[4] != '0')
            {
                int pos = res.IndexOf("\r\n");
                if (pos == -1) res = "";
                else res = res.Substring(pos + 2);
            }

            // Fewer than five characters cannot hold a prefix and a digit, so nothing is kept for
            // later.
            if (res.Length < 5) return;

            // Removes the four-character prefix so the record-type '0' sits at index 0, as
            // ProcesarMensaje expects.
            res = res.Substring(4);

            while (!string.IsNullOrEmpty(res))
            {
                // 82 characters is the shortest record; a shorter remainder is logged and dropped
                // rather than kept in _Parcial.
                if (res.Length < 82)
                {
                    EnviarEventoLog("***ERROR***: Se ha recibido una trama de tamaño incorrecto:" + res, true);
                    res = "";
                    continue;
                }

                ConfiguracionServicioTarificacion.Versiones_Aastra_A5000 version_trama =
                    ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000;
                int longitud = 82;
                // A 'V' at index 82 tags a longer versioned record, and the next character picks
                // its length: 'V3' gives 246. An unknown digit marks the record as Error and takes
                // all remaining text. Without the tag the record is the plain 82-character form.
                if (res.Length > 82 && res[82] == 'V')
                {
                    switch (res[83])
                    {
                        case '0':
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4;
                            longitud = 112;
                            break;
                        case '1':
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12;
                            longitud = 128;
                            break;
                        case '2':
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12_SIP;
                            longitud = 210;
                            break;
                        case '3':
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v13;
                            longitud = 246;
                            break;
                        case '4':
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_V14;
                            longitud = 256;
                            break;
                        default:
                            version_trama = ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Error;
                            longitud = res.Length;
                            break;
                    }
                }

                // A record cut short by the end of the read is kept and completed by the next read.
                if (res.Length < longitud)
                {
                    // The four spaces restore the stripped prefix, so on the next read index 4 is
                    // this record's '0'. For example, 100 characters tagged V3 are saved as 104
                    // and finished once a later read brings the other 146.
                    _Parcial = new string(' ', 4) + res;
                    break;
                }

                // A record of another version is logged and skipped but still consumed. The next
                // record is taken to start right after this one's length, with no prefix or line
                // break in between.
                if (Configuracion.Version_A5000 == version_trama)
                    _Mensajes.Add(res.Substring(0, longitud));
                else
                    EnviarEventoLog("***ERROR***: Se ha recibido una trama en formato " + version_trama.ToString() +
                                    " y se esperaba una trama en formato " + Configuracion.Version_A5000.ToString(), true);

                // The declared length was checked against the buffer length above.
                res = res.Substring(longitud);
            }

            while (_Mensajes.Count > 0)
            {
                string mensaje = _Mensajes.First();
                _Mensajes.RemoveAt(0);
                // Exceptions from ProcesarMensaje are not caught here; they leave the remaining
                // records in _Mensajes.
                ProcesarMensaje(mensaje);
            }
        }

        public override int ProcesarMensaje(string mensaje)
        {
            // Stays incoming unless the direction check below finds an outgoing call.
            CentralitaTelefonica.TipoLlamada tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;

            const int TAM_STR_TIEMPO_TOTAL = 6;
            // Duration is six characters at 45 in the A5000, HD_v1_4 and v12 layouts and at 39 in
            // the later ones.
            const int INICIO_STR_TIEMPO_TOTAL_0 = 45;
            const int INICIO_STR_TIEMPO_TOTAL_23 = 39;

            #region Comprobacion de la 1a posicion de la trama
            try
            {
                // Only records of type '0' are call charges; a non-digit first character means the
                // configured frame type does not match the input.
                if (0 != int.Parse(mensaje[0].ToString()))
                {
                    EnviarEventoLog("***ERROR***: La trama recibida no tarifica una llamada", false);
                    return 0; //La trama recibida no tarifica una llamada
                }
            }
            catch
            {
                EnviarEventoLog("***ERROR***: La trama recibida no tiene el formato apropiado. Compruebe que tiene configurado el tipo de tramas apropiado", false);
                return 0;
            }

            #endregion

            #region Comprobacion de la duración de la llamada
            int tiempo_tarificado = 0;
            try
            {
                if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12)
                    tiempo_tarificado = int.Parse(mensaje.Substring(INICIO_STR_TIEMPO_TOTAL_0, TAM_STR_TIEMPO_TOTAL).Trim());
                else
                    tiempo_tarificado = int.Parse(mensaje.Substring(INICIO_STR_TIEMPO_TOTAL_23, TAM_STR_TIEMPO_TOTAL).Trim());
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se ha podido leer la duración de la llamada", false);
                return 0;
            }
            #endregion

            #region Comprobacion de los pasos generados

            const int TAM_STR_PASOS = 5;
            // Step count is five characters at 63 in every version.
            const int INICIO_STR_PASOS = 63;

            int pasos = 0;
            try
            {
                pasos = int.Parse(mensaje.Substring(INICIO_STR_PASOS, TAM_STR_PASOS).Trim());
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se ha podido leer el número de pasos", false);
                return 0;
            }
            #endregion
            #region Comprobacion del Tipo de llamada
            const int POS_TIPO_LLAMADA_0 = 1;
            const int POS_TIPO_LLAMADA_1 = 3;
            try
            {
                // In the plain A5000 layout, two-character codes at 1 and 3 give origin and
                // destination. An LO or PO origin is internal, and an LO, PO, S0 or S2 destination
                // is internal. Internal to internal is rejected, internal to anything else is
                // outgoing, and any other origin stays incoming.
                if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000)
                {
                    string cod1 = mensaje.Substring(POS_TIPO_LLAMADA_0, 2);
                    string cod2 = mensaje.Substring(POS_TIPO_LLAMADA_1, 2);

                    bool origenInterno = (cod1 == "LO" || cod1 == "PO");
                    bool destinoInterno = (cod2 == "LO" || cod2 == "PO" || cod2 == "S0" || cod2 == "S2");

                    if (origenInterno)
                    {
                        if (destinoInterno)
                        {
                            EnviarEventoLog("***ERROR***: Llamada interna -> no se tarifica", false);
                            return 0;
                        }
                        tipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
                    }
                }
                else
                {
                    char botonllamada;
                    // Later layouts carry a direction flag at 100 for HD_v1_4 and at 99 otherwise.
                    // 'S' means outgoing, and an 'O' or 'A' at 103 then makes the call
                    // transferred.
                    if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4)
                        botonllamada = mensaje[100];
                    else
                        botonllamada = mensaje[99];

                    if (botonllamada == 'S')
                    {
                        tipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;

                        if (mensaje[103] == 'O' || mensaje[103] == 'A') // 'O' si es interna, 'A' si es externa
                            tipoLlamada = CentralitaTelefonica.TipoLlamada.SalienteTransferida;
                    }
                    else
                        tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
                }
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se ha podido determinar el tipo de llamada", false);
                return 0;
            }
            #endregion

            #region Comprobacion de la Hora Llamada
            // Timestamp block at 19: year, month, day, hour, minute and second are two digits each
            // at 21, 23, 25, 27, 29 and 31, with 2000 added to the year. The A5000, HD_v1_4 and
            // v12 layouts always use 0 seconds.
            const int INICIO_STR_FECHA = 19;
            const int POS_YEAR = 2;
            const int POS_MES = 4;
            const int POS_DIA = 6;
            const int POS_HORAS = 8;
            const int POS_MINUTOS = 10;
            const int POS_SEGUNDOS = 12;

            int años, meses, dias, horas, minutos, segundos;
            DateTime fechaHoraLlamada;
            string cad = "";
            try
            {
                años = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_YEAR, 2)) + 2000;
                meses = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_MES, 2));
                dias = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_DIA, 2));
                horas = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_HORAS, 2));
                minutos = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_MINUTOS, 2));
                if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12)
                    segundos = 0;
                else
                    segundos = int.Parse(mensaje.Substring(INICIO_STR_FECHA + POS_SEGUNDOS, 2));

                fechaHoraLlamada = new DateTime(años, meses, dias, horas, minutos, segundos);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la hora de la llamada. Cadena recibida:" + cad, false);
                return 0;
            }
            #endregion
            #region Comprobacion extension interna
            // The A5000, HD_v1_4 and v12 layouts read six characters at 51 for outgoing calls or
            // 57 for incoming ones. All other layouts use the *_V1_4 pair, eight characters at 47
            // or 55.
            const int POS_INT = 57;
            const int POS_TAM_INT = 6;
            const int POS_INT_SALIENTE = 51;
            const int POS_TAM_INT_SALIENTE = 6;
            const int POS_INT_V1_4 = 55;
            const int POS_TAM_INT_V1_4 = 8;
            const int POS_INT_SALIENTE_V1_4 = 47;
            const int POS_TAM_INT_SALIENTE_V1_4 = 8;


            string extension = "";
            string habitacion = "";
            try
            {
                if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4 ||
                    Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12)
                {
                    if (tipoLlamada == CentralitaTelefonica.TipoLlamada.SalienteTransferida ||
                        tipoLlamada == CentralitaTelefonica.TipoLlamada.Saliente)
                        cad = mensaje.Substring(POS_INT_SALIENTE, POS_TAM_INT_SALIENTE).Trim();
                    else
                        cad = mensaje.Substring(POS_INT, POS_TAM_INT).Trim();
                }
                else
                {
                    if (tipoLlamada == CentralitaTelefonica.TipoLlamada.SalienteTransferida ||
                        tipoLlamada == CentralitaTelefonica.TipoLlamada.Saliente)
                        cad = mensaje.Substring(POS_INT_SALIENTE_V1_4, POS_TAM_INT_SALIENTE_V1_4).Trim();
                    else
                        cad = mensaje.Substring(POS_INT_V1_4, POS_TAM_INT_V1_4).Trim();
                }

                // habitacion keeps this value even when a business code below replaces extension.
                extension = habitacion = cad;
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede leer la extensión interna", false);
                return 0;
            }
            #endregion

            #region Comprobación del teléfono
            const int POS_TEL_ENTRANTE = 164;
            const int POS_TAM_TEL_ENTRANTE = 20;
            const int POS_TEL_SALIENTE = 5;
            const int POS_TAM_TEL_SALIENTE = 16;

            string telefono_externo;
            int? tipoCodigoExterno = null;
            try
            {
                // Outgoing numbers are the 16 characters at 5, split by
                // ExtraerTelefonoYCodigoNegocio into number and business code. An incoming number
                // exists only in the later layouts, as 20 characters at 164, and is empty
                // otherwise.
                if (tipoLlamada == CentralitaTelefonica.TipoLlamada.SalienteTransferida ||
                    tipoLlamada == CentralitaTelefonica.TipoLlamada.Saliente)
                {
                    ExtraerTelefonoYCodigoNegocio(mensaje.Substring(POS_TEL_SALIENTE, POS_TAM_TEL_SALIENTE).Trim(), out telefono_externo, out cad);
                    // A non-empty code becomes tipoCodigoExterno: whole with CamaCodigo, otherwise
                    // after its first TamañoExtensionesHabitacion characters replace the
                    // extension. With size 3, code "1011" gives extension "101" and code 1.
                    if (!string.IsNullOrEmpty(cad))
                        if (Configuracion.CodigoNegocio == TipoCodigoNegocio.CamaCodigo)
                        {
                            tipoCodigoExterno = int.Parse(cad);
                        }
                        else
                        {
                            extension = cad.Substring(0, TamañoExtensionesHabitacion);
                            tipoCodigoExterno = int.Parse(cad.Substring(TamañoExtensionesHabitacion));
                        }
                }
                else
                {
                    if (Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_A5000 ||
                        Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_HD_v1_4 ||
                        Configuracion.Version_A5000 == ConfiguracionServicioTarificacion.Versiones_Aastra_A5000.Aastra_v12)
                        cad = "";
                    else
                        cad = mensaje.Substring(POS_TEL_ENTRANTE, POS_TAM_TEL_ENTRANTE).Trim();
                    telefono_externo = cad;
                }
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede leer el número externo", false);
                return 0;
            }
            #endregion

            // The argument slot where CentralitaTelefonicaOXE passes its switch name gets null
            // here.
            string tipoCamas = null;
            if (!GuardarLlamadaEnBD(tipoLlamada, telefono_externo, fechaHoraLlamada, tiempo_tarificado, pasos, extension, habitacion, tipoCamas, tipoCodigoExterno))
                return 0;

            return 1;
        }


        private void ExtraerTelefonoYCodigoNegocio(string cadena,
            out string tfno, out string codigo)
        {
            // tfno starts as the untouched input, but every path below assigns it again from the
            // prefix-stripped cadena.
            tfno = cadena;
            codigo = "";

            // Every configured routing prefix the number starts with is a candidate, and only the
            // longest is removed: with prefixes "0" and "01", a number starting "019" loses "01".
            var prefijos = Configuracion.PrefijosEnrutamiento //Eliminar prefijos de enrutamiento y codigo pais
                .Where(x => cadena.StartsWith(x.Prefijo)).ToList();
            if (prefijos.Count > 0)
                cadena = cadena.Substring(prefijos.OrderByDescending(x => x.Prefijo.Length).First().Prefijo.Length);

            // International numbers starting with 00 or + are returned as they are, with no
            // business code.
            if (cadena.StartsWith("00") || cadena.StartsWith("+")) //Prefijo internacional
            {
                tfno = cadena;
                return;
            }

            // A number longer than Configuracion.Tfno is taken to carry a leading business code:
            // one digit with CamaCodigo, otherwise TamañoExtensionesHabitacion + 1 digits. With
            // Tfno 9 long and size 3, "1011912345678" gives code "1011" and number "912345678".
            if (cadena.Length > Configuracion.Tfno.Length)
            {
                if (Configuracion.CodigoNegocio == TipoCodigoNegocio.CamaCodigo)
                {
                    codigo = cadena.Substring(0, 1); // 1 cifra
                    tfno = cadena.Substring(1);
                }
                else
                {
                    codigo = cadena.Substring(0, TamañoExtensionesHabitacion + 1);
                    tfno = cadena.Substring(TamañoExtensionesHabitacion + 1);
                }
                return;
            }

            // A number no longer than Configuracion.Tfno is returned with an empty code.
            tfno = cadena;
        }
    }
}
