/*
 * Writes a device-configuration graph into MySQL tables of elements, their numbered parameters and
 * the connections between them. It covers access-point outputs, readers, keypads, alarm contacts
 * and incoming-call controls, and can also check whether some of these already exist. Every insert
 * helper takes the next free identifier through the ref argument nextIdentificador and advances it
 * for each row it writes. A caller must thread one counter through a whole batch of calls so that
 * element, parameter and connection ids do not collide. All SQL runs on the shared Concentrador
 * connection, and each data reader is closed before the next query is issued. ComprobarPuntoAcceso
 * ties the pieces together: it reads an access point's stored configuration, creates its output
 * element and any alarm and call elements, and caches the result in the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using MySql.Data.MySqlClient;

namespace Servicio_IntegracionMatrix
{
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Compares a stored integer with its text form; null, empty or non-numeric text counts as
        /// different, so (5, "5") is true while (5, "") and (5, "x") are false.
        /// </summary>
        private bool SonIguales(int valorInt, string valorStr)
        {
            if (string.IsNullOrEmpty(valorStr))
                return false;

            int value;
            if (!int.TryParse(valorStr, out value))
                return false;

            return (valorInt == value);
        }

        /// <summary>
        /// Treats "1" as true and every other non-empty string as false. For example (true, "1")
        /// and (false, "0") match, (false, "abc") also matches, and (true, "0") does not. Null or
        /// empty text never matches, whichever the boolean is.
        /// </summary>
        private bool SonIguales(bool valorBool, string valorStr)
        {
            if (string.IsNullOrEmpty(valorStr))
                return false;

            if (valorBool && valorStr == "1")
                return true;

            if (!valorBool && valorStr != "1")
                return true;

            return false;
        }

        /// <summary>
        /// Finds a type-2 element whose Orden 0 parameter equals the given serial number and whose
        /// Orden 1 parameter equals the output position. It returns that element's id, or 0 when
        /// either lookup finds nothing.
        /// </summary>
        private int ExisteElementoSalida(string numeroSerieSalida, int posicionSalida)
        {
            // The serial is escaped and null becomes an empty string before it is placed inside
            // the quoted literal.
            string sQuery = string.Format(@"SELECT A.IdElemento FROM _Elemento AS A , _ParametroElemento As B WHERE A.IDElemento = B.IdElemento AND A.IdTipo = 2 AND B.Orden  = 0 AND B.Valor = '{0}'", MySqlHelper.EscapeString(numeroSerieSalida ?? ""));

            int idElemento = 0;

            MySqlDataReader dReader;
            dReader = Concentrador.GetDataReader(sQuery);
            // When several elements share the serial, the loop keeps the id of the last row read,
            // and only that one is checked against the position.
            while (dReader.Read())
            {
                idElemento = dReader.GetInt32(0);
            }
            Concentrador.CerrarDataReader();

            // Returning here skips the second query when no element has this serial.
            if (idElemento == 0)
                return 0;

            // The position is compared as the quoted text of the integer, because parameter values
            // are stored as strings.
            sQuery = string.Format(@"SELECT A.IdElemento FROM _ParametroElemento AS A WHERE A.Orden = 1 AND A.Valor = '{0}' AND A.IdElemento = {1}", posicionSalida, idElemento);
            dReader = Concentrador.GetDataReader(sQuery);
            // Any row at all confirms the match; the reader is closed before the early return so
            // the shared connection can run its next query.
            while (dReader.Read())
            {
                Concentrador.CerrarDataReader();
                return idElemento;
            }
            Concentrador.CerrarDataReader();
            return 0;
        }

        /// <summary>
        /// Returns the stored access-point configuration only for a resource of the NX0125 RFID
        /// reader type. It returns null when the id is missing or the resource has another type.
        /// </summary>
        private PuntoAcceso GetPuntoAcceso(int idRecurso)
        {
            using (BD.BDDataContext bd = new BD.BDDataContext())
            {
                BD.REC_Recurso itemRecurso = bd.REC_Recursos.FirstOrDefault(x => (x.ID == idRecurso) && (x.IDTipoRecurso == (int)PAComun.Comun.TIPO_RECURSO.Lector_RFID_NX0125));
                if (itemRecurso == null)
                    return null;

                // LeerConfiguracion returns a base configuration, which is cast here; the
                // resource-type filter above is what makes the cast expected to hold.
                return (PuntoAcceso)itemRecurso.LeerConfiguracion();
            }
        }

        /// <summary>
        /// Writes one type-2 element with five parameters: serial, output position, cycle count, ON
        /// duration and OFF duration. It returns the element id. Starting with counter n, n is
        /// skipped, the element gets n+1, the parameters get n+2 to n+6, and the counter ends at
        /// n+7.
        /// </summary>
        private int InsertarControlSalida(string nSerie, int posicionSalida,int numeroPulsos, double duracionPulsoON, double duracionPulsoOFF, ref int nextIdentificador)
        {
            int idelemento = nextIdentificador;
            nextIdentificador++;

            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            // This second assignment replaces the value taken above, which is why one identifier
            // is consumed without a row.
            idelemento = nextIdentificador;
            nextIdentificador++;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , 2 )", idelemento);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            //Parametros
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_MODULO_ES , MySqlHelper.EscapeString(nSerie ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.SALIDA_MODULO_ES, posicionSalida);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NUMERO_CICLOS, numeroPulsos);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            // The doubles are formatted with the current culture, so the stored text such as 1.5
            // or 1,5 depends on the machine's locale settings.
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.DURACION_PULSO_ON, duracionPulsoON);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();
            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.DURACION_PULSO_OFF, duracionPulsoOFF);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return idelemento;
        }

        /// <summary>
        /// Builds the same element and parameter rows as InsertarControlSalida, with the same id
        /// pattern: n is skipped, n+1 is the element, n+2 to n+6 are parameters, and the counter
        /// ends at n+7. The calendar argument is not written here.
        /// </summary>
        private int InsertarPuntoAcceso(string nSerie, int posicionSalida, int numeroPulsos, double duracionPulsoON, double duracionPulsoOFF, int idCalendario , ref int nextIdentificador)
        {
            int idelemento = nextIdentificador;
            nextIdentificador++;

            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            idelemento = nextIdentificador;
            nextIdentificador++;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , 2 )", idelemento);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            //Parametros
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_MODULO_ES, MySqlHelper.EscapeString(nSerie ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.SALIDA_MODULO_ES, posicionSalida);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NUMERO_CICLOS, numeroPulsos);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.DURACION_PULSO_ON, duracionPulsoON);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();
            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.DURACION_PULSO_OFF, duracionPulsoOFF);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return idelemento;
        }

        /// <summary>
        /// Inserts a reader element of the given type with two parameters: the serial and the
        /// opening calendar id. Starting at counter n, the element is n, the parameters are n+1 and
        /// n+2, and the counter ends at n+3.
        /// </summary>
        private int InsertarLectorAccesos(string nSerie, int idTipoElemento,int idCalendario , ref int nextIdentificador)
        {
            int idelemento = nextIdentificador;
            nextIdentificador++;

            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelemento, idTipoElemento);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            //Parametros
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_MODULO_ES, MySqlHelper.EscapeString(nSerie ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.RTC_Calendario_Apertura, idCalendario);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return idelemento;
        }

        /// <summary>
        /// Returns the id of an element with type 39, or 0 if there is none. If several exist, the
        /// last row read wins.
        /// </summary>
        private int ExistePuntoControlActivos()
        {
            int idelementoPC = 0;

            string sQuery = "SELECT IDElemento FROM _Elemento WHERE idTipo = 39";

            MySqlDataReader dReader;
            dReader = Concentrador.GetDataReader(sQuery);
            while (dReader.Read())
            {
                idelementoPC = dReader.GetInt32(0);
            }
            Concentrador.CerrarDataReader();

            return idelementoPC;
        }

        /// <summary>
        /// Inserts a reader element with its serial and a PUNTO_CONTROL_RECURSOS flag set to 1,
        /// then wires it from position 1 to position 1 of a single supervisor element. The
        /// supervisor is created on first use and reused afterwards.
        /// </summary>
        private int InsertarLectorActivos(string nSerie, int idTipoElemento, ref int nextIdentificador)
        {
            int idelemento = nextIdentificador;
            nextIdentificador++;

            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelemento, idTipoElemento);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            //Parametros
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_MODULO_ES, MySqlHelper.EscapeString(nSerie ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.PUNTO_CONTROL_RECURSOS, 1);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;

            // Checking after the reader's own rows means a supervisor created by an earlier call
            // in the same batch is found and shared, not duplicated.
            int idelementoPC = ExistePuntoControlActivos();

            if (idelementoPC == 0)
            {
                // For example, with counter n at entry, the reader is n and its parameters are n+1
                // and n+2. A new supervisor takes n+3 and the connection takes n+4, leaving the
                // counter at n+5. When a supervisor already exists, the connection takes n+3 and
                // the counter ends at n+4.
                idelementoPC = nextIdentificador;
                nextIdentificador++;

                sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelementoPC, (int)PAComun.Comun.TIPO_ELEMENTO.Supervisor_puntos);
                using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                    myCommand.ExecuteNonQuery();

                Console.WriteLine(sQuery);
            }

            sQuery = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) VALUES  ({0},{1},{2},{3},{4})", nextIdentificador, idelemento, idelementoPC, 1, 1);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return idelemento;
        }

        //Alarma Acceso forzado / Puerta abierta
        private int InsertarAlarmaAcceso(string nSerie, int idRecurso, int idEntrada, bool AlarmaPuertaAbierta, int numSegundosPuertaAbierta, bool AlarmaAperturaForzada, int numSegundosAperturaForzada, bool tipoSensor, ref int nextIdentificador)
        {
            int idtipo = (int)PAComun.Comun.TIPO_ELEMENTO.CierreContactoSeco;
            int idelemento = nextIdentificador;
            nextIdentificador++;

            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelemento, idtipo);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            //Parametros
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_MODULO_ES, MySqlHelper.EscapeString(nSerie ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.ENTRADA_MODULO_ES, idEntrada);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.TIEMPO_PUERTA_ABIERTA, numSegundosPuertaAbierta);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.TIEMPO_APERTURA_FORZADA, numSegundosAperturaForzada);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            // Booleans are stored as "1" or "0", the form the bool overload of SonIguales reads
            // back.
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.TIPO_SENSOR_P_ABIERTA, tipoSensor ? "1" : "0");
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.GENERAR_ALARMA_P_ABIERTA, AlarmaPuertaAbierta ? "1" : "0");
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.GENERAR_ALARMA_A_FORZADA, AlarmaAperturaForzada ? "1" : "0");
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.RECURSO, idRecurso);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);
            nextIdentificador++;

            return idelemento;

        }

        /// <summary>
        /// Returns the id of the new connection row, not the id of either element. The counter
        /// moves forward by exactly one.
        /// </summary>
        private int InsertarConexion(int idOrigen, int idDestino, int idPosicionOrigen, int idPosicionDestino, ref int nextIdentificador)
        {
            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            sQuery = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) VALUES  ({0},{1},{2},{3},{4})", nextIdentificador, idOrigen, idDestino, idPosicionOrigen, idPosicionDestino);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return (nextIdentificador - 1);
        }

        /// <summary>
        /// Creates an incoming-call control element with one MENSAJE parameter holding the message
        /// number. Starting at counter n, the element is n, the parameter is n+1, and the counter
        /// ends at n+2.
        /// </summary>
        private int InsertarControlLlamada(int idMensaje, ref int nextIdentificador)
        {
            string sQuery;
            MySqlConnection conexion = Concentrador.SqlConexion;

            int idelemento = nextIdentificador;
            nextIdentificador++;
            int idTipo = (int)PAComun.Comun.TIPO_ELEMENTO.Control_Llamada_Entrante;

            sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelemento, idTipo);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.MENSAJE, idMensaje);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                myCommand.ExecuteNonQuery();

            Console.WriteLine(sQuery);

            nextIdentificador++;
            return idelemento;
        }


        /// <summary>
        /// Adds the alarm contact and its call controls for one access point and connects the
        /// access point's output element to the contact. It returns the contact's id, or 0 when
        /// none of the four alarm or call options is enabled. In that case nothing is written and
        /// the counter is unchanged.
        /// </summary>
        private int InsertarElementosSeguridad(int idRecurso, int idSalida, int idPosicion, PuntoAcceso punto, ref int nextIdentificador)
        {
            int IdponerParamAlarmas = 0;
            int idControlLlamadaAlarmaPuertaAbierta = 0;
            int idControlLlamadaAperturaForzada = 0;

            //Insertar elemento que comprueba las entradas digitales
            int idElementoAlarma = 0;

            // The options are compared with true, so a null setting counts as disabled.
            bool generarAlarmaPuertaAbierta = punto.GenerarAlarmaPuertaAbierta == true;
            bool generarAlarmaAPerturaForzada = punto.GenerarAlarmaAperturaForzada == true;

            bool generarLlamadaPuertaAbierta = punto.GenerarLlamadaPuertaAbierta == true;
            bool generarLlamadaAPerturaForzada = punto.GenerarLlamadaAperturaForzada == true;

            if (generarAlarmaPuertaAbierta == false && generarAlarmaAPerturaForzada == false && generarLlamadaPuertaAbierta == false && generarLlamadaAPerturaForzada == false)
                return idElementoAlarma;

            // The stored input number is the configured sensor input plus one, so input 0 becomes
            // 1; a missing input also becomes 1. Missing time limits become 0 seconds.
            idElementoAlarma = InsertarAlarmaAcceso(punto.NSerieSensor, idRecurso,
                                                     punto.EntradaSensor.GetValueOrDefault() + 1,
                                                     generarAlarmaPuertaAbierta,
                                                     punto.NumeroSegundosPuertaAbierta ?? 0,
                                                     generarAlarmaAPerturaForzada,
                                                     punto.NumeroSegundosAperturaForzada ?? 0,
                                                     punto.EstadoReposoSensor == PuntoAcceso.TEstadoEntrada.ACTIVADO_POR_APERTURA,
                                                     ref nextIdentificador);

            int deltaMensaje = 0;
            // Forced-opening messages are offset by 100, so a configured message 3 is stored as
            // 103, while door-open messages keep their number.
            int deltaMensajeAPerturaForzada = 100;

            // Enabling a call requires the matching message number to be set, because reading
            // Value on an empty nullable throws InvalidOperationException.
            if (generarLlamadaPuertaAbierta)
            {
                idControlLlamadaAlarmaPuertaAbierta = InsertarControlLlamada(punto.MensajePuertaAbierta.Value + deltaMensaje, ref nextIdentificador);
                // Door-open calls hang from the contact's position 1, and forced-opening calls
                // hang from position 2. Both connect to position 1 of the call control.
                InsertarConexion(idElementoAlarma, idControlLlamadaAlarmaPuertaAbierta, 1, 1, ref nextIdentificador);
            }

            if (generarLlamadaAPerturaForzada)
            {
                idControlLlamadaAperturaForzada = InsertarControlLlamada(punto.MensajeAperturaForzada.Value + deltaMensajeAPerturaForzada, ref nextIdentificador);
                InsertarConexion(idElementoAlarma, idControlLlamadaAperturaForzada, 2, 1, ref nextIdentificador);
            }

            if (idElementoAlarma != 0)
                InsertarConexion(idSalida, idElementoAlarma, idPosicion, 1, ref nextIdentificador);

            return idElementoAlarma;
        }

        /// <summary>
        /// Writes a keypad element and its parameters and returns its id, or 0 when no
        /// configuration is given. A null configuration returns before any row is written or the
        /// counter moves.
        /// </summary>
        private int InsertarTeclado(string numeroSerieTeclado, Teclado configuracion, ref int nextIdentificador)
        {
            // The id is the counter value at entry, captured before the null check. It is returned
            // only after the element has been inserted under that same value.
            int idTeclado = nextIdentificador;

            int idelemento = nextIdentificador;
            int idTipo = (int)PAComun.Comun.TIPO_ELEMENTO.Teclado;

            if (configuracion == null)
                return 0;


            MySqlConnection conexion = Concentrador.SqlConexion;

            string sQuery = string.Format(@"INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", idelemento, idTipo);

            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
            {
                myCommand.ExecuteNonQuery();
                Console.WriteLine(sQuery);
            }

            nextIdentificador++;

            // Builds a bit mask from the three functionality options; each enabled option ORs in
            // its Teclado flag constant.
            int iFuncionalidad = 0;

            //Funcionalidad accesos PIN
            if (configuracion.FuncionalidadAccesosPIN)
                iFuncionalidad |= Teclado.T_TECLADO_FUNCIONABILIDAD_ACCESOS_PIN;

            //Funcionalidad accesos TARJETERO
            if (configuracion.FuncionalidadAccesosTarjetero)
                iFuncionalidad |= Teclado.T_TECLADO_FUNCIONABILIDAD_ACCESOS_TARJETERO;

            //Funcionalidad MARCACIÓN
            if (configuracion.FuncionalidadMarcacion)
                iFuncionalidad |= Teclado.T_TECLADO_FUNCIONABILIDAD_MARCACION;

            string dispositivoAsociado = null;
            // An associated device id of 0 is treated like no device. For a real id, the
            // resource's serial, not its id, is what gets stored, and an unknown id leaves the
            // parameter out.
            if (configuracion.DispositivoAsociado != null && configuracion.DispositivoAsociado.Value != 0)
            {
                using (BD.BDDataContext bd = new BD.BDDataContext())
                {
                    BD.REC_Recurso itemRecurso = bd.REC_Recursos.FirstOrDefault(r => r.ID == configuracion.DispositivoAsociado.Value);
                    if (itemRecurso != null)
                        dispositivoAsociado = itemRecurso.NSerie;
                }
            }

            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.NSERIE_TECLADO, MySqlHelper.EscapeString(numeroSerieTeclado ?? ""));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
            {
                myCommand.ExecuteNonQuery();
                Console.WriteLine(sQuery);
            }
            Console.WriteLine(sQuery);
            nextIdentificador++;

            if (dispositivoAsociado != null)
            {
                sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.RECURSO_ASOCIADO, MySqlHelper.EscapeString(dispositivoAsociado));
                using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                {
                    myCommand.ExecuteNonQuery();
                    Console.WriteLine(sQuery);
                }
                Console.WriteLine(sQuery);
                nextIdentificador++;
            }

            //Invertir tecla de aceptar con tecla back
            if (configuracion.InvertirTeclaAceptar)
            {
                sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.TECLADO_INVERTIR_TECLA_ACEPTAR, configuracion.InvertirTeclaAceptar ? "1" : "0");
                using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                {
                    myCommand.ExecuteNonQuery();
                    Console.WriteLine(sQuery);
                }
                Console.WriteLine(sQuery);
                nextIdentificador++;
            }

            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.FUNCIONALIDAD, iFuncionalidad);
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
            {
                myCommand.ExecuteNonQuery();
                Console.WriteLine(sQuery);
            }
            Console.WriteLine(sQuery);
            nextIdentificador++;

            //Marcacion directa
            string InicioMarcacion = "";
            // A null direct-dial prefix is stored as an empty string so that the parameter row
            // always exists.
            InicioMarcacion = configuracion.InicioMarcacionDirecta != null ? configuracion.InicioMarcacionDirecta : "";
            sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.MARCACION_DIRECTA, MySqlHelper.EscapeString(InicioMarcacion));
            using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
            {
                myCommand.ExecuteNonQuery();
                Console.WriteLine(sQuery);
            }

            nextIdentificador++;

            // Writes exactly ten speed-dial entries, with Orden values MARCACION_ABREVIADA_0
            // through that value plus 9. This assumes the ten constants are consecutive. Null
            // entries are stored as empty strings.
            for (int i = 0; i < 10; i++)
            {
                string abreviada = "";

                if (i == 0)
                    abreviada = configuracion.MarcacionAbreviada0 != null ? configuracion.MarcacionAbreviada0 : "";
                else if (i == 1)
                    abreviada = configuracion.MarcacionAbreviada1 != null ? configuracion.MarcacionAbreviada1 : "";
                else if (i == 2)
                    abreviada = configuracion.MarcacionAbreviada2 != null ? configuracion.MarcacionAbreviada2 : "";
                else if (i == 3)
                    abreviada = configuracion.MarcacionAbreviada3 != null ? configuracion.MarcacionAbreviada3 : "";
                else if (i == 4)
                    abreviada = configuracion.MarcacionAbreviada4 != null ? configuracion.MarcacionAbreviada4 : "";
                else if (i == 5)
                    abreviada = configuracion.MarcacionAbreviada5 != null ? configuracion.MarcacionAbreviada5 : "";
                else if (i == 6)
                    abreviada = configuracion.MarcacionAbreviada6 != null ? configuracion.MarcacionAbreviada6 : "";
                else if (i == 7)
                    abreviada = configuracion.MarcacionAbreviada7 != null ? configuracion.MarcacionAbreviada7 : "";
                else if (i == 8)
                    abreviada = configuracion.MarcacionAbreviada8 != null ? configuracion.MarcacionAbreviada8 : "";
                else if (i == 9)
                    abreviada = configuracion.MarcacionAbreviada9 != null ? configuracion.MarcacionAbreviada9 : "";

                sQuery = string.Format(@"INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", nextIdentificador, idelemento, (int)PAComun.ConstantesParametrosElemento.MARCACION_ABREVIADA_0 + i, MySqlHelper.EscapeString(abreviada));
                using (MySqlCommand myCommand = new MySqlCommand(sQuery, conexion))
                {
                    myCommand.ExecuteNonQuery();
                    Console.WriteLine(sQuery);
                }
                nextIdentificador++;
            }

            // With no associated device and inversion off, a call starting at counter n uses n for
            // the element, n+1 for the serial, n+2 for functionality, n+3 for direct dial and n+4
            // to n+13 for speed dials. The counter ends at n+14.
            return idTeclado;
        }

        /// <summary>
        /// Returns the output element id for an access-point resource and creates it on first
        /// request. The list acts as a cache kept by the caller, so repeated requests for the same
        /// resource in one batch reuse the element.
        /// </summary>
        private int ComprobarPuntoAcceso(List<TransPuntoAcceso> puntosAcceso, int idPuntoAcceso, ref int nextIdentificador)
        {
            TransPuntoAcceso item = puntosAcceso.FirstOrDefault(x => x.IdRecurso==idPuntoAcceso);
            if (item != null)
                return item.IdElemento;
            else
            {
                using (BD.BDDataContext bd = new BD.BDDataContext())
                {
                    // The resource must exist and hold an access-point configuration, and its
                    // output number must be set. Otherwise the dereference, the cast or Value
                    // throws here.
                    BD.REC_Recurso itemRecurso = bd.REC_Recursos.FirstOrDefault(r => r.ID == idPuntoAcceso);

                    PuntoAcceso puntoAcceso = (PuntoAcceso)itemRecurso.LeerConfiguracion();


                    // The output position is the configured output plus one. Missing pulse
                    // settings default to 1 cycle, 1 ON and 0 OFF, and a missing calendar defaults
                    // to 0.
                    int idelementoSalida = InsertarPuntoAcceso(puntoAcceso.NSerieModuloES, puntoAcceso.SalidaModuloES.Value + 1, puntoAcceso.NumeroCiclos ?? 1, puntoAcceso.DuracionPulsoON ?? 1d, puntoAcceso.DuracionPulsoOFF ?? 0d, puntoAcceso.CalendarioApertura ?? 0, ref nextIdentificador);
                    // The alarm contact is wired to position 1 of the new output element; the
                    // contact's id is not kept here.
                    InsertarElementosSeguridad(idPuntoAcceso, idelementoSalida, 1, puntoAcceso, ref nextIdentificador);

                    item = new TransPuntoAcceso()
                    {
                        IdRecurso = itemRecurso.ID,
                        IdElemento = idelementoSalida
                    };

                    // Adding to the cache after the inserts means a thrown insert leaves no cache
                    // entry pointing to a half-written element.
                    puntosAcceso.Add(item);
                    return idelementoSalida;
                }
            }
        }
    }
}
