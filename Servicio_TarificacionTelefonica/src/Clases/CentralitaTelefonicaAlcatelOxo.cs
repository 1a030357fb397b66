/*
 * Parses call records from the Alcatel OXO switch, which arrive as text entries in the shared
 * receive Buffer. BucleComunicacion takes one entry, splits it into records on carriage returns
 * and hands each record to ProcesarMensaje. ProcesarMensaje reads the call time, duration,
 * internal extension, dialled number and call type from fixed columns and separator characters,
 * then stores the call through GuardarLlamadaEnBD. A record whose time, duration, extension or
 * type cannot be read or billed is logged and dropped with a return of 0.
 */
using System;
using BD;

namespace Servicio_TarificacionTelefonica.Clases
{
    class CentralitaTelefonicaAlcatelOxo : CentralitaTelefonicaIPServidor
    {
        public override PAComun.Clases.ServicioTarificacionTelefonica.TipoCentralita GetTipoCentralita
        {
            get { return PAComun.Clases.ServicioTarificacionTelefonica.TipoCentralita.Alcatel_Oxo_V4_0; }
        }
        /// <summary>
        /// Handles at most one Buffer entry per call, and the lock covers only its removal. Line
        /// feeds are stripped and one leading carriage return is dropped, so a "\r"-separated batch
        /// splits into one record per piece. An empty piece, such as the one after a trailing "\r",
        /// is rejected by the time check with a logged error.
        /// </summary>
        public override void BucleComunicacion()
        {
            String strBuffer;

            //Sacamos el primer elemento del buffer de recepción
            lock (Buffer)
            if (Buffer.Count > 0)
            {
                strBuffer = Buffer[0];
                Buffer.RemoveAt(0);
            }
            else return;
            if (!String.IsNullOrEmpty(strBuffer))
            {
                //Borramos los retornos de carro
                strBuffer = strBuffer.Replace("\n", "");
                if (strBuffer[0] == '\r')
                    strBuffer = strBuffer.Remove(0, 1);

                if (strBuffer.Contains("\r"))
                {
                    //Obtenemos las cadenas que componen la llamada
                    var Cadenas = strBuffer.Split('\r');
                    foreach (var Cad in Cadenas)
                        //Procesamos el mensaje completo
                        ProcesarMensaje(Cad.Replace("\r", ""));
                }
                else
                    //Procesamos el mensaje completo
                    ProcesarMensaje(strBuffer);
            }
        }
        /// <summary>
        /// Returns 1 when the call is stored and 0 when it is dropped or the save fails. Cama, the
        /// phone number and the business code are always passed as null, 0 and null.
        /// </summary>
        public override int ProcesarMensaje(String mensaje)
        {
            CentralitaTelefonica.TipoLlamada TipoLlamada = TipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
            DateTime H;
            String TlfOrigen, Plaza;
            String TlfDestino;
            String Cama;
            Int32 Dur = 0;
            Int32 _Tfno = 0;
            Int32 ? LN = null;
            int _Horas, _Minutos, _Segundos, _Dia, _Mes, _Año;
            int Ini, Fin;

            try
            {
                //Leemos la fecha
                _Dia = Int32.Parse(mensaje.Substring(73, 2));
                _Mes = Int32.Parse(mensaje.Substring(76, 2));
                _Año = Int32.Parse(mensaje.Substring(79, 2));
                _Horas = Int32.Parse(mensaje.Substring(0, 2));
                _Minutos = Int32.Parse(mensaje.Substring(3, 2));
                _Segundos = Int32.Parse(mensaje.Substring(6, 2));
                H = new DateTime(2000 + _Año, _Mes, _Dia, _Horas, _Minutos, _Segundos);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la hora de la llamada", false);
                return 0;
            }

            try
            {
                //Leemos la duración
                Ini = mensaje.IndexOf("-") + 1;
                Fin = mensaje.IndexOf("+");
                _Horas = Int32.Parse(mensaje.Substring(Ini, 2));
                _Minutos = Int32.Parse(mensaje.Substring(Ini + 3, 2));
                _Segundos = Int32.Parse(mensaje.Substring(Ini + 6, 2));
                Dur = (_Horas * 3600) + (_Minutos * 60) + (_Segundos);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la duración de la llamada", false);
                return 0;
            }
            try
            {
                //Leemos el Teléfono Origen de la habitación
                Ini = mensaje.IndexOf("/") + 3;
                Fin = mensaje.IndexOf(" ");
                TlfOrigen = Plaza = mensaje.Substring(Ini, Fin - Ini);
            }
            catch
            {
                EnviarEventoLog("***ERROR***: No se puede determinar la extensión interna", false);
                return 0;
            }
            try
            {
                //Leemos el Teléfono Destino de la habitación
                int Fin2 = mensaje.IndexOf("         ") + Fin;

                // The dialled number starts nine characters after that first space. A failure here
                // only warns, and the call is still saved with a null destination, just as when
                // the slice is blank.
                String Cadenallamada = mensaje.Substring(Fin + 9, Fin2 - Fin - 9).Trim();

                if (String.IsNullOrEmpty(Cadenallamada))
                    TlfDestino = null;
                else
                    TlfDestino = Cadenallamada;
            }
            catch
            {
                EnviarEventoLog("*AVISO*: No se puede determinar el número externo", false);
                TlfDestino = null;
            }

            Cama = null;
            _Tfno = 0;

            //Tipo Llamada, si no esta en el rango, no se tarifica la llamada
            try
            {
                // The digit at column 7 picks the type: 1 is outgoing, 0 is incoming and 3 is
                // transferred outgoing. Any other digit is logged as not billable.
                int _TipoLlamada = Int32.Parse(mensaje.Substring(7, 1));
                //Si la llamada es externa saliente
                if (_TipoLlamada == 1)
                    TipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
                else if (_TipoLlamada == 0)
                    TipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
                else if (_TipoLlamada == 3)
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

           
            if (!GuardarLlamadaEnBD(TipoLlamada, TlfDestino, H, Dur, _Tfno, Plaza, TlfOrigen, Cama, LN))
                return 0;
            
            return 1;
        }
    }
}
