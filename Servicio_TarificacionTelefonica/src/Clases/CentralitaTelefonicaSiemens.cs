/*
 * Parses call records from the Siemens switch, whose lines arrive as text entries in the shared
 * receive Buffer. BucleComunicacion takes one entry, splits it into lines, queues the lines that
 * begin with a digit in _Mensajes and drains that queue through ProcesarMensaje. ProcesarMensaje
 * reads every field from fixed column positions, extracts a business code for calls that are not
 * incoming, and stores the call through GuardarLlamadaEnBD. It returns 1 on success and 0 when the
 * call is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;

namespace Servicio_TarificacionTelefonica.Clases
{
    class CentralitaTelefonicaSiemens : CentralitaTelefonicaIPServidor
    {
        /// <summary>
        /// Holds pending records. The drain loop empties it on every normal pass, so entries
        /// survive into the next call only if ProcesarMensaje throws out of that loop.
        /// </summary>
        List<String> _Mensajes = new List<string>();

        public override PAComun.Clases.ServicioTarificacionTelefonica.TipoCentralita GetTipoCentralita
        {
            get { return PAComun.Clases.ServicioTarificacionTelefonica.TipoCentralita.Siemens_Picafax_eTelWin; }
        }

        public override void BucleComunicacion()
        {
            String strBuffer;

            //Sacamos el primer elemento del buffer de recepción
            lock (Buffer)
            if (Buffer.Count > 0)
            {
                strBuffer = Buffer.First();
                Buffer.RemoveAt(0);
            }
            else return;
            if (!String.IsNullOrEmpty(strBuffer))
            {
                // When entries were left behind, the first one is joined in front of the new text
                // before splitting, so it is read again along with the new data.
                if (_Mensajes.Count > 0)
                    strBuffer = _Mensajes[0] + strBuffer;

                foreach (var Mensaje in strBuffer.Split(new Char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                {
                    // RemoveEmptyEntries guarantees each line is non-empty. Lines that do not
                    // start with a digit are discarded.
                    if (Char.IsDigit(Mensaje[0]))
                        _Mensajes.Add(Mensaje);
                }
                while (_Mensajes.Count > 0)
                {
                    ProcesarMensaje(_Mensajes.First());
                    _Mensajes.RemoveAt(0);
                }
            }
        }
        public override int ProcesarMensaje(string mensaje)
        {
            CentralitaTelefonica.TipoLlamada TipoLlamada = TipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
            DateTime H;
            String TlfOrigen, Plaza, TlfDestino, Cama;
            Int32 Dur = 0, Tfno = 0;
            Int32 ? LN = null;
            int _Horas, _Minutos, _Segundos, _Dia, _Mes, _Año;
            String Cadenallamada = "";
            try
            {
                //Leemos la fecha
                _Dia = Int32.Parse(mensaje.Substring(0, 2));
                _Mes = Int32.Parse(mensaje.Substring(3, 2));
                _Año = Int32.Parse(mensaje.Substring(6, 2));
                _Horas = Int32.Parse(mensaje.Substring(8, 2));
                _Minutos = Int32.Parse(mensaje.Substring(11, 2));
                _Segundos = Int32.Parse(mensaje.Substring(14, 2));
                H = new DateTime(2000 + _Año, _Mes, _Dia, _Horas, _Minutos, _Segundos);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la hora de la llamada. Cadena recibida:" + mensaje, false);
                return 0;
            }
            try
            {
                //Leemos la Duración
                _Horas = Int32.Parse(mensaje.Substring(30, 2));
                _Minutos = Int32.Parse(mensaje.Substring(33, 2));
                _Segundos = Int32.Parse(mensaje.Substring(36, 2));
                Dur = (_Horas * 3600) + (_Minutos * 60) + (_Segundos);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la duración de la llamada. Cadena recibida:" + mensaje, false);
                return 0;
            }
            try
            {
                //Leemos el Teléfono Origen de la habitación
                TlfOrigen = Plaza = mensaje.Substring(19, 6).Trim();
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la extensión interna", false);
                return 0;
            }
            try
            {
                 //Leemos el Teléfono Destino de la habitación
                TlfDestino = mensaje.Substring(38, 25).Trim();
                if (String.IsNullOrEmpty(TlfDestino))
                    TlfDestino = null;
            }
            catch
            {
                EnviarEventoLog("*AVISO*: No se puede determinar el número externo", false);
                TlfDestino = null;
            }

            Cama = null;
            Tfno = 0;
            try
            {
                // Reads an eleven-column number at 63. A blank or non-numeric value leaves Tfno at
                // 0 without logging.
                Cadenallamada = mensaje.Substring(63, 11).Trim();
                if (!String.IsNullOrEmpty(Cadenallamada))
                    Tfno = int.Parse(Cadenallamada);
            }
            catch
            {
                Tfno = 0;
            }
            //Tipo Llamada, si no esta en el rango, no se tarifica la llamada
            try
            {
                // Column 75 gives the type: 2 is outgoing, 5 is incoming and 6 is transferred
                // outgoing. Any other value drops the call.
                int _TipoLlamada = Int32.Parse(mensaje.Substring(75, 1).Trim());
                //Si la llamada es externa saliente
                if (_TipoLlamada == 2)
                    TipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
                else if (_TipoLlamada == 5)
                    TipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
                else if (_TipoLlamada == 6)
                    TipoLlamada = CentralitaTelefonica.TipoLlamada.SalienteTransferida;
                else
                {
                    EnviarEventoLog("***ERROR***: El tipo de llamada no es tarificable", false);
                    return 0;
                }
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar el tipo de llamada", false);
                return 0;
            }
            //Intentamos leer un código de negocio si se ha configurado
            try
            {
                // Only outgoing and transferred calls read a code, from eleven columns at 76. In
                // automatic mode the whole code becomes LN. Otherwise its first
                // TamañoExtensionesHabitacion characters become Plaza and the rest becomes LN, so
                // with a size of 3 the code "10245" gives Plaza "102" and LN 45. A line too short
                // for these columns throws, and the call is dropped.
                if (TipoLlamada != CentralitaTelefonica.TipoLlamada.Entrante)
                {
                    Cadenallamada = mensaje.Substring(76, 11).Trim();
                    if (!String.IsNullOrEmpty(Cadenallamada))
                    {
                        if (Configuracion.CodigoNegocio == PAComun.Clases.ServicioTarificacionTelefonica.TipoCodigoNegocio.Automatico)
                        {
                            LN = int.Parse(Cadenallamada);
                        }
                        else
                        {
                            Plaza = Cadenallamada.Substring(0, TamañoExtensionesHabitacion);
                            LN = int.Parse(Cadenallamada.Substring(TamañoExtensionesHabitacion));
                        }
                    }
                }
            }
            catch
            {
                EnviarEventoLog("***ERROR***: Leyendo el código de Negocio", false);
                return 0;
            }
            if (!GuardarLlamadaEnBD(TipoLlamada, TlfDestino, H, Dur, Tfno, Plaza, TlfOrigen, Cama, LN))
                return 0;

            return 1;
        }

    }
}
