/*
 * Checks and rebuilds how a concentrator's own database models its card readers, their door
 * outputs and door alarms, comparing them with the readers configured in the central BD_Matrix
 * data. ComprobarConfiguracionTerminalIP walks the reader resources of types -17, -23 and -11
 * under this concentrator. For each one it finds the matching reader and output-module elements,
 * their connections, their opening parameters and their free-access calendar, and it returns false
 * once a mismatch has been reported. RehacerConfiguracionTerminalIP clears the element, parameter,
 * connection and state tables over the concentrator's MySQL connection, then inserts one reader,
 * one output and two connections per qualifying reader. ComprobarElementosSeguridad makes the same
 * kind of comparison for one access point's door-open and forced-opening alarms and calls, setting
 * procesado on each element and connection it matches.
 */
using System;
using System.Linq;
using PAComun;
using MySql.Data.MySqlClient;
using BD;

namespace Servicio_IntegracionMatrix
{
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Compares one access point's door alarm and call settings with the alarm element,
        /// call-control elements and connections stored in the concentrator. It returns true when
        /// something is missing or differs, and false when all match or when none of the point's
        /// four alarm or call flags is set. The polarity is the reverse of
        /// ComprobarConfiguracionTerminalIP, where true means the configuration is correct.
        /// </summary>
        private bool ComprobarElementosSeguridad(int IdSalida, int idPosicion, ConfiguracionRecursosXML.PuntoAcceso punto)
        {
            bool error = false;
            // Each nullable flag counts as off when unset, so a point whose four flags are all
            // null takes the early false return below.
            bool generaAlarmaPuertaAbierta = punto.GenerarAlarmaPuertaAbierta??false;
            bool generaAlarmaAperturaForzada = punto.GenerarAlarmaAperturaForzada??false;
            bool generaLLamadaPuertaAbierta = punto.GenerarLlamadaPuertaAbierta??false;
            bool generaLLamadaAperturaForzada = punto.GenerarLlamadaAperturaForzada??false;
            if (!generaAlarmaPuertaAbierta && !generaAlarmaAperturaForzada && !generaLLamadaPuertaAbierta && !generaLLamadaAperturaForzada)
            {
                // No tiene alarmas de apertura
                return false;
            }
            // Comprobar alarmas de apertura
            Elemento termArmado = Concentrador.GetAlarmaAccesos(punto.NSerieSensor, (punto.EntradaSensor ?? 0) + 1);
            // The alarm element is looked up by sensor serial and a 1-based input: EntradaSensor 0
            // or null looks up input 1, and EntradaSensor 2 looks up input 3. Not finding the
            // element counts as a mismatch.
            if (termArmado == null)
            {
                return true;
            }
            // Marcamos como procesado el elemento
            termArmado.procesado = true;

            // Walks the element's parameters by position and compares each known IdParametro with
            // the value the access point implies; the first difference returns true. Parameter 32
            // and any unlisted ID leave error unchanged.
            int nParams = this.Concentrador.GetNumParametros(termArmado.Identificador);
            for (int il = 0; il < nParams; il++)
            {
                ParametroElemento parametro = this.Concentrador.GetParametroByIndice(termArmado.Identificador, il);
                int idParametro = parametro.IdParametro;
                switch (idParametro)
                {
                    case 1:
                        // Parameter 1 must repeat the same 1-based input used in the lookup above;
                        // for example, EntradaSensor 4 expects 5.
                        error = !SonIguales((punto.EntradaSensor ?? 0) + 1, parametro.valor);
                        if (error)
                        {
                            return error;
                        }
                        break;
                    case 29:
                        // Unset timings are compared as 0 seconds, both here and for the
                        // forced-opening time below.
                        error = !SonIguales(punto.NumeroSegundosPuertaAbierta??0, parametro.valor);
                        break;
                    case 30:
                        error = !SonIguales(punto.NumeroSegundosAperturaForzada ?? 0, parametro.valor);
                        break;
                    case 31:
                        // Parameter 31 is compared with a boolean that is true when the sensor
                        // rests closed and false for any other rest state.
                        error = !SonIguales(punto.EstadoReposoSensor == ConfiguracionRecursosXML.PuntoAcceso.TEstadoEntrada.Cerrado, parametro.valor);
                        break;
                    case 33:
                        error = !SonIguales(generaAlarmaPuertaAbierta, parametro.valor);
                        break;
                    case 34:
                        error = !SonIguales(generaAlarmaAperturaForzada, parametro.valor);
                        break;
                    case 32:
                        break;
                }
                if (error)
                {
                    return error;
                }
            }
            // The alarm element must be wired from port 1 of the output IdSalida to its own port
            // 1. Without that connection the check fails before any call is examined.
            ConexionElementos conexion = Concentrador.GetConexionByElementos(IdSalida, 1, termArmado.Identificador, 1);
            if (conexion == null)
            {
                return true;
            }
            conexion.procesado = true;
            Elemento llamada = null;
            // These offsets are added to the message numbers before they are compared with
            // parameter 28. Door-open messages are used as they are and forced-opening messages
            // are shifted by 100, so message 3 is expected as 3 for a door-open call and as 103
            // for a forced-opening call.
            int offsetmensajePuertaAbierta = 0;
            int offsetmensajeAperturaForzada = 100;
            if (generaLLamadaPuertaAbierta)
            {
                // Door-open calls use call control 1 hanging from the alarm element.
                // MensajePuertaAbierta must have a value whenever this flag is on, because reading
                // Value on an empty nullable throws InvalidOperationException.
                llamada = Concentrador.GetControlLlamada(termArmado.Identificador, 1);
                if (llamada == null)
                {
                    return true;
                }
                llamada.procesado = true;
                nParams = this.Concentrador.GetNumParametros(llamada.Identificador);
                for (int il = 0; il < nParams; il++)
                {
                    ParametroElemento parametro = this.Concentrador.GetParametroByIndice(llamada.Identificador, il);
                    int idParametro = parametro.IdParametro;
                    switch (idParametro)
                    {
                        case 28:
                            // Only parameter 28, the message number, is compared on a call
                            // element; other parameter IDs are ignored.
                            error = !SonIguales(punto.MensajePuertaAbierta.Value + offsetmensajePuertaAbierta, parametro.valor);
                            break;
                    }
                    if (error)
                    {
                        return error;
                    }
                }
                // The door-open call element must be linked from port 1 of the alarm element to
                // its own port 1.
                conexion = Concentrador.GetConexionByElementos(termArmado.Identificador, 1, llamada.Identificador, 1);
                if (conexion == null)
                {
                    return true;
                }
                conexion.procesado = true;
            }
            if (generaLLamadaAperturaForzada)
            {
                // Forced-opening calls use call control 2, which is linked below from port 2 of
                // the alarm element.
                llamada = Concentrador.GetControlLlamada(termArmado.Identificador, 2);
                if (llamada == null)
                {
                    return true;
                }
                llamada.procesado = true;
                nParams = this.Concentrador.GetNumParametros(llamada.Identificador);
                // In this loop a parameter 28 mismatch is not returned at once. Instead, error
                // keeps the result of the last parameter 28 compared, and that becomes the
                // method's result if the connection below exists.
                for (int il = 0; il < nParams; il++)
                {
                    ParametroElemento parametro = this.Concentrador.GetParametroByIndice(llamada.Identificador, il);
                    int idParametro = parametro.IdParametro;
                    switch (idParametro)
                    {
                        case 28:
                            error = !SonIguales(punto.MensajeAperturaForzada.Value + offsetmensajeAperturaForzada, parametro.valor);
                            break;
                    }
                }
                conexion = Concentrador.GetConexionByElementos(termArmado.Identificador, 2, llamada.Identificador, 1);
                if (conexion == null)
                {
                    return true;
                }
                conexion.procesado = true;
            }
            // Reaching here with error false means every element and connection required by the
            // flags was found and matched.
            return error;
        }
        //---------------------------------------------------------------------
        // Comprueba la configuracion del Terminal IP en la matriz
        //---------------------------------------------------------------------
        private bool ComprobarConfiguracionTerminalIP()
        {
            // error becomes true on a missing element, a missing connection or changed opening
            // parameters, and each of these is followed by break. A calendar change also sets it
            // but does not break.
            bool error = false;
            using (BDDataContext BD_Matrix = new BDDataContext())
            {
                //-Periferico PuntoAcceso  Lector NX-0125 => IDTipoRecurso = -17
                //-  (columna IDRecursoPadre es el IdRecurso en Concentrador)
                //-Periferico PuntoAcceso  Lector_RFID_Fenbenia => IDTipoRecurso = -11
                //-  (columna IDRecursoPadre es el IdRecurso en Concentrador)
                //-Periferico PuntoAcceso  Lector_RFID_NX0126 => IDTipoRecurso = -23
                //-  (columna IDRecursoPadre es el IdRecurso en Concentrador)
                IQueryable<REC_Recurso> sensoresAccesoLibre =
                    from arm in BD_Matrix.REC_Recursos
                    where arm.IDTipoRecurso == -17
                        || arm.IDTipoRecurso == -23
                        || arm.IDTipoRecurso == -11
                    where arm.IDRecursoPadre == Concentrador.Identificador
                    select arm;
                // Only readers whose configured action is pending access control take part; any
                // other action is skipped with continue. A concentrator with no such readers
                // therefore returns true.
                foreach (REC_Recurso lector in sensoresAccesoLibre)
                {
                    string NSerieLector = lector.NSerie;
                    string NSerieSalida;
                    int salidaPadre;
                    int BordesPulso;
                    int DuracionOFFPulso;
                    int DuracionPulso;
                    int calendarioCerrojo = 0;
                    int ActivarCerrojo = 0;
                    // Type -17 and -23 readers may use their internal relay, in which case the
                    // output module is looked up by the reader's own serial. Type -11 always uses
                    // the configured output serial.
                    if (lector.IDTipoRecurso == -17)
                    {
                        ConfiguracionRecursosXML.Lector_RFID_NX0125 configLector = (ConfiguracionRecursosXML.Lector_RFID_NX0125)PAComun.ExtensionBD.LeerConfiguracion(lector);
                        if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.ControlAccesosPendientesProsec)
                        {
                            continue;
                        }
                        // SalidaControlAccesos is 0-based in the configuration but 1-based in the
                        // concentrator, so 0 becomes output 1.
                        salidaPadre = configLector.SalidaControlAccesos + 1;
                        if (configLector.ActivarReleInterno)
                        {
                            NSerieSalida = NSerieLector;
                        }
                        else
                        {
                            NSerieSalida = configLector.NumeroSerieSalida;
                        }
                        // A missing pulse count is treated as 0. DuracionPulsoOFF and
                        // DuracionPulso must both have values, because Value on an empty nullable
                        // throws; both are cast to int.
                        BordesPulso = configLector.NumeroPulsos ?? 0;
                        DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                        DuracionPulso = (int)configLector.DuracionPulso.Value;
                        // An unset opening calendar is compared as 0.
                        calendarioCerrojo = configLector.CalendarioApertura ?? 0;
                    }
                    else if (lector.IDTipoRecurso == -23)
                    {
                        ConfiguracionRecursosXML.Lector_RFID_NX0126 configLector = (ConfiguracionRecursosXML.Lector_RFID_NX0126)PAComun.ExtensionBD.LeerConfiguracion(lector);
                        // Type -23 readers are read as Lector_RFID_NX0126 and supply the same
                        // fields as type -17.
                        if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.ControlAccesosPendientesProsec)
                        {
                            continue;
                        }
                        salidaPadre = configLector.SalidaControlAccesos + 1;
                        if (configLector.ActivarReleInterno)
                        {
                            NSerieSalida = NSerieLector;
                        }
                        else
                        {
                            NSerieSalida = configLector.NumeroSerieSalida;
                        }
                        BordesPulso = configLector.NumeroPulsos ?? 0;
                        DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                        DuracionPulso = (int)configLector.DuracionPulso.Value;
                        calendarioCerrojo = configLector.CalendarioApertura ?? 0;
                    }
                    else if (lector.IDTipoRecurso == -11)
                    {
                        ConfiguracionRecursosXML.Lector_RFID_Fenbenia configLector = (ConfiguracionRecursosXML.Lector_RFID_Fenbenia)PAComun.ExtensionBD.LeerConfiguracion(lector);
                        if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.ControlAccesosPendiente)
                        {
                            continue;
                        }
                        salidaPadre = configLector.SalidaControlAccesos + 1;
                        NSerieSalida = configLector.NumeroSerieSalida;
                        BordesPulso = configLector.NumeroPulsos ?? 0;
                        DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                        DuracionPulso = (int)configLector.DuracionPulso.Value;
                        calendarioCerrojo = configLector.CalendarioApertura ?? 0;
                    }
                    else
                    {
                        continue;
                    }
                    if (ActivarCerrojo == 0)
                    {
                        Elemento elementoLector;
                        Elemento elementoModulo;
                        // Looks up the reader element and the output-module element for this
                        // reader serial, output serial and 1-based output number, and returns both
                        // through the out parameters.
                        Concentrador.GetSalidaConectadaTarjeteroAccesoPrincipal(NSerieLector, NSerieSalida, salidaPadre, out elementoLector, out elementoModulo);
                        // elementoLector is the reader element and elementoModulo is the output module
                        // element. Either one missing forces a rebuild.
                        if (elementoLector == null || elementoModulo == null)
                        {
                            // Both notifications can be raised for the same reader before break
                            // ends the loop.
                            if (elementoLector == null)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado tarjetero <{0}>", NSerieLector));
                            }
                            if (elementoModulo == null)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado el modulo de E/S  <{0}> conectado  a un tarjetero  ", NSerieSalida));
                            }
                            error = true;
                            break;
                        }
                        elementoLector.procesado = true;
                        elementoModulo.procesado = true;
                        // At this point error can be true only because an earlier reader's
                        // calendar check set it. In that case the current reader gets its elements
                        // flagged, and its connection, parameter and calendar checks are skipped.
                        if (!error)
                        {
                            // The reader's port 1 must connect to the module's port 1, which is
                            // the first connection RehacerConfiguracionTerminalIP inserts.
                            ConexionElementos conexion = Concentrador.GetConexionByElementos(elementoLector.Identificador, 1, elementoModulo.Identificador, 1);
                            if (conexion == null)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion en concentrador"));
                                error = true;
                                break;
                            }
                            conexion.procesado = true;
                            // Comprobamos si esta conectada a prosec
                            conexion = Concentrador.GetConexionByElementos(elementoLector.Identificador, 4, elementoModulo.Identificador, 2);
                            if (conexion != null)
                            {
                                conexion.procesado = true;
                            }
                        }
                        if (!error)
                        {
                            // A false result is treated as changed opening parameters. The
                            // arguments are passed as pulse count, pulse duration, then off
                            // duration.
                            if (!Concentrador.ComprobarParametrosAcceso(elementoModulo.Identificador, BordesPulso, DuracionPulso, DuracionOFFPulso))
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de un acceso de concentrador"));
                                error = true;
                                break;
                            }
                        }
                        if (!error)
                        {
                            // A true result from CalendarioAccesoLibre_1 is treated as the
                            // reader's free-access calendar differing from calendarioCerrojo.
                            error = Concentrador.CalendarioAccesoLibre_1(elementoLector.Identificador, calendarioCerrojo);
                            if (error)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en el dispositivo {0}", elementoLector.NumeroSerie));
                            }
                        }
                    }
                } // foreach (REC_Recurso lector in sensoresAccesoLibre)
                // Returns true when everything matched, which is the opposite polarity from
                // ComprobarElementosSeguridad.
                return !error;
            } // using (BDDataContext BD_Matrix = new BDDataContext())
        }
        /// <summary>
        /// Discards the concentrator's element model and rebuilds it from the BD_Matrix readers.
        /// Any exception marks the concentrator as not configured and moves it to the error state.
        /// </summary>
        private void RehacerConfiguracionTerminalIP()
        {
            try
            {
                // nPuntoAcceso starts at 1024 and is passed by ref to every insert. It is also
                // increased once after each reader, so successive readers receive increasing
                // values.
                int nPuntoAcceso = 1024;
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion del concentrador"));
                MySql.Data.MySqlClient.MySqlConnection sqlConexion = this.Concentrador.SqlConexion;
                // The deletes run one after another on the concentrator's shared connection with
                // no transaction, so an exception part-way leaves the earlier tables already
                // cleared.
                using (MySql.Data.MySqlClient.MySqlCommand comandoBorrar = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM _EstadoDispositivo", sqlConexion))
                {
                    comandoBorrar.ExecuteNonQuery();
                }
                using (MySql.Data.MySqlClient.MySqlCommand comandoBorrar = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM _ConexionElementos", sqlConexion))
                {
                    comandoBorrar.ExecuteNonQuery();
                }
                using (MySql.Data.MySqlClient.MySqlCommand comandoBorrar = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM _ParametroElemento", sqlConexion))
                {
                    comandoBorrar.ExecuteNonQuery();
                }
                using (MySql.Data.MySqlClient.MySqlCommand comandoBorrar = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM _Elemento", sqlConexion))
                {
                    comandoBorrar.ExecuteNonQuery();
                }
                // Only _Configuracion rows with IdParametro 2001–2004, 7000–7005 or 0 are removed;
                // all other configuration rows survive the rebuild.
                using (MySql.Data.MySqlClient.MySqlCommand comandoBorrar = new MySql.Data.MySqlClient.MySqlCommand(
                    "DELETE FROM _Configuracion WHERE " +
                    " (IdParametro >= 2001 AND IdParametro <= 2004) OR " +
                    " ( IdParametro >= 7000 AND IdParametro <= 7005) OR " +
                    " ( IdParametro = 0) ", sqlConexion))
                {
                    comandoBorrar.ExecuteNonQuery();
                }
                //-----------
                Concentrador.InicialializarElementos();
                // Parameters and connections are initialised right after elements, once the tables
                // are empty and before any reader below is inserted.
                Concentrador.InicialializarParametros();
                Concentrador.InicialializarConexiones();
                using (BDDataContext BD_Matrix = new BDDataContext())
                {
                    // Uses the same reader query and the same per-type extraction as
                    // ComprobarConfiguracionTerminalIP, so what is inserted here is what that
                    // check later looks for.
                    IQueryable<REC_Recurso> sensoresAccesoLibre =
                        from arm in BD_Matrix.REC_Recursos
                        where arm.IDTipoRecurso == -17
                            || arm.IDTipoRecurso == -23
                            || arm.IDTipoRecurso == -11
                        where arm.IDRecursoPadre == Concentrador.Identificador
                        select arm;
                    foreach (REC_Recurso lector in sensoresAccesoLibre)
                    {
                        string NSerieLector = lector.NSerie;
                        string NSerieSalida;
                        int salidaPadre;
                        int BordesPulso;
                        int DuracionOFFPulso;
                        int DuracionPulso;
                        int CalendarioCerrojo = 0;
                        if (lector.IDTipoRecurso == -17)
                        {
                            ConfiguracionRecursosXML.Lector_RFID_NX0125 configLector = (ConfiguracionRecursosXML.Lector_RFID_NX0125)PAComun.ExtensionBD.LeerConfiguracion(lector);
                            if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.ControlAccesosPendientesProsec)
                            {
                                continue;
                            }
                            salidaPadre = configLector.SalidaControlAccesos + 1;
                            if (configLector.ActivarReleInterno)
                            {
                                NSerieSalida = NSerieLector;
                            }
                            else
                            {
                                NSerieSalida = configLector.NumeroSerieSalida;
                            }
                            BordesPulso = configLector.NumeroPulsos ?? 0;
                            DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                            DuracionPulso = (int)configLector.DuracionPulso.Value;
                            CalendarioCerrojo = configLector.CalendarioApertura ?? 0;
                        }
                        else if (lector.IDTipoRecurso == -23)
                        {
                            ConfiguracionRecursosXML.Lector_RFID_NX0126 configLector = (ConfiguracionRecursosXML.Lector_RFID_NX0126)PAComun.ExtensionBD.LeerConfiguracion(lector);
                            if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.ControlAccesosPendientesProsec)
                            {
                                continue;
                            }
                            salidaPadre = configLector.SalidaControlAccesos + 1;
                            if (configLector.ActivarReleInterno)
                            {
                                NSerieSalida = NSerieLector;
                            }
                            else
                            {
                                NSerieSalida = configLector.NumeroSerieSalida;
                            }
                            BordesPulso = configLector.NumeroPulsos ?? 0;
                            DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                            DuracionPulso = (int)configLector.DuracionPulso.Value;
                            CalendarioCerrojo = configLector.CalendarioApertura ?? 0;
                        }
                        else if (lector.IDTipoRecurso == -11)
                        {
                            ConfiguracionRecursosXML.Lector_RFID_Fenbenia configLector = (ConfiguracionRecursosXML.Lector_RFID_Fenbenia)PAComun.ExtensionBD.LeerConfiguracion(lector);
                            if (configLector.Accion != ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.ControlAccesosPendiente)
                            {
                                continue;
                            }
                            salidaPadre = configLector.SalidaControlAccesos + 1;
                            NSerieSalida = configLector.NumeroSerieSalida;
                            BordesPulso = configLector.NumeroPulsos ?? 0;
                            DuracionOFFPulso = (int)configLector.DuracionPulsoOFF.Value;
                            DuracionPulso = (int)configLector.DuracionPulso.Value;
                            CalendarioCerrojo = configLector.CalendarioApertura ?? 0;
                        }
                        else
                        {
                            continue;
                        }
                        // Each qualifying reader gets a reader element on input 1 with its opening
                        // calendar and an output-control element on the 1-based output of
                        // NSerieSalida with the pulse settings. Two connections join them: reader
                        // port 1 to output port 1, and reader port 4 to output port 2.
                        int idEntradaSensor = this.InsertarLectorAccesos(NSerieLector, 1, CalendarioCerrojo, ref nPuntoAcceso);
                        int idPuertaAbierta = this.InsertarControlSalida(NSerieSalida, salidaPadre, BordesPulso, DuracionPulso, DuracionOFFPulso, ref nPuntoAcceso);
                        this.InsertarConexion(idEntradaSensor, idPuertaAbierta, 1, 1, ref nPuntoAcceso);
                        this.InsertarConexion(idEntradaSensor, idPuertaAbierta, 4, 2, ref nPuntoAcceso);
                        // Increases the counter once more per reader, after the Insertar calls
                        // have received it by ref.
                        nPuntoAcceso++;
                    }
                } // using (BDDataContext BD_Matrix = new BDDataContext())
            }
            catch (Exception e)
            {
                // En caso de saltar una excepcion el concentrador flageara a false la bandera de que la configuracion es correcta
                this.Concentrador.Configurado = false;
                // The generic message is logged first and the exception text follows as a separate
                // error.
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion actualizando la configuración del terminal IP");
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e.Message);
                // Configurado has already been cleared when CambiarEstadoError runs.
                this.Concentrador.CambiarEstadoError();
            }
        }
    }
}
