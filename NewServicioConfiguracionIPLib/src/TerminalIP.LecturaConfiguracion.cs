/*
 * Reconciles a terminal's configuration table, reached through a MySQL connection, with the
 * configuration held in the application database. LeerConfiguracionHW loads the terminal's rows
 * into _ConfiguracionHW and its default rows into _ConfiguracionDefectoHW, and builds wired,
 * wireless and default peripheral lists from serial-number parameters.
 * GenerarConfiguracionTerminalSW reflects over the stored resource configuration to fill
 * _NewConfiguracionSW with one entry per parameter ID. ActualizarConfiguracion reads both lists,
 * so it depends on both being filled first. It then issues INSERT, UPDATE or DELETE statements,
 * including the parameters listed in _VolverConfiguracionFabrica. Each method logs any exception
 * and rethrows it.
 */
using BD;
using MySql.Data.MySqlClient;
using PAComun;
using static PGNucleo.GestorClase;
using static Protocolo.Configuracion;
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Reflection;
using System.Security.Policy;
using System.Xml.Serialization;
using static System.Collections.Specialized.BitVector32;

namespace NewServicioConfiguracionIPLib
{
    public partial class TerminalIP
    {
        /// <summary>
        /// Writes the desired configuration into TER_Configuracion and returns true when at least
        /// one value was inserted, changed or deleted. The first loop compares each
        /// _NewConfiguracionSW entry against the row read into _ConfiguracionHW. The second loop
        /// applies _VolverConfiguracionFabrica, which deletes, or rewrites with a NULL Razon,
        /// parameters that go back to factory settings. Writes that only touch Razon do not set the
        /// return flag.
        /// </summary>
        bool ActualizarConfiguracion(MySqlConnection sqlConexion)
        {
            try
            {
                string consulta = null;
                Boolean configurado = false;
                // The Razon text starts with NombreServicio, which is how LeerConfiguracionHW
                // later recognises rows written by this service and sets their DesdeSoftware flag.
                String strRazon = String.Format("{0} {1}", NombreServicio, DateTime.Now.ToString());
                // Statements run one at a time in ascending parameter ID order. There is no
                // transaction, so a failure part way leaves earlier statements applied.
                foreach (ParConfig parametroSW in _NewConfiguracionSW.OrderBy(x => x.IDParametro))
                {
                    // Each lookup scans _ConfiguracionHW linearly. A null result means the
                    // terminal has no row for this ID yet.
                    ParametroConfiguracionHW parametroHW = _ConfiguracionHW.FirstOrDefault(x => x.Contenido.IDParametro == parametroSW.IDParametro);
                    if (parametroHW == null)
                    {
                        // New rows get Cambio = 1 and the service's Razon. The ID is formatted
                        // into the SQL text, while the value and the reason go in as parameters.
                        consulta = String.Format("INSERT TER_Configuracion ( IdParametro , Valor , Reset , Cambio , Razon  ) VALUES ( {0} , @Valor , NULL , 1 , @Razon )", parametroSW.IDParametro);
                        if (String.IsNullOrEmpty(parametroSW.Valor))
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1345522242, $"Se inserta el parametro {parametroSW.IDParametro}. No se le asigna valor");
                        }
                        else
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1345522241, $"Se inserta el parametro {parametroSW.IDParametro} con valor {parametroSW.Valor}");
                        }
                        configurado = true;
                        
                    }
                    else
                    {
                        // Null and empty are both folded to "" on each side, so a NULL column and
                        // an empty desired value compare as equal.
                        String valorParametroConectado = parametroHW.Contenido.Valor;
                        if (String.IsNullOrEmpty(valorParametroConectado))
                            valorParametroConectado = "";
                        String valorParametroSW = parametroSW.Valor;
                        if (String.IsNullOrEmpty(valorParametroSW))
                            valorParametroSW = "";

                        //En los botones rojos cortos y largos un 0 significa vacio
                        if ((parametroSW.IDParametro >= 541 && parametroSW.IDParametro <= 552) || (parametroSW.IDParametro >= 8224 && parametroSW.IDParametro <= 8233))
                        {
                            // Example: desired "0" for ID 545 against a stored "" becomes ""
                            // against "", so no UPDATE is issued. Only the desired side is folded.
                            if (valorParametroSW == "0")
                            valorParametroSW = "";
                        }

                        // A real difference rewrites the value, raises Cambio and stamps Razon,
                        // and this counts as a configuration change.
                        if (valorParametroSW != valorParametroConectado)
                        {
                            configurado = true;
                            consulta = String.Format("UPDATE TER_Configuracion SET Valor = @Valor , Cambio = 1 , Razon = @Razon WHERE IdParametro = {0} ", parametroSW.IDParametro);
                            if (String.IsNullOrEmpty(parametroSW.Valor))
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2205556734, $"Se modifica el parametro {parametroSW.IDParametro}. No se le asigna valor");
                            }
                            else
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2205556735, $"Se modifica el parametro {parametroSW.IDParametro}. Toma el valor {parametroSW.Valor}");
                            }
                        }
                        else
                        {
                            // The value already matches and the row was already stamped by
                            // software, so no statement is needed for this parameter.
                            if (parametroHW.DesdeSoftware)
                            {
                                continue;
                            }

                            // The value matches, but the row came from the terminal or from WEB.
                            // Rewriting only Razon makes the next read treat the row as
                            // software-configured. This path does not set configurado.
                            consulta = String.Format("UPDATE TER_Configuracion SET Razon = @Razon WHERE IdParametro = {0} ", parametroSW.IDParametro);
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2205556735, $"No se modifica el parametro {parametroSW.IDParametro} pero se marca como configurado desde el software");
                        }                       
                    }
                    // Every branch that reaches this point has just assigned consulta, so the
                    // statement always belongs to the current parameter.
                    if (!String.IsNullOrEmpty(consulta))
                    {
                        using (MySqlCommand sqlcmmActualizarConfiguracion = new MySqlCommand(consulta, sqlConexion))
                        {
                            // The raw desired value is written, not the folded one, so a
                            // red-button "0" is stored as "0". A null value is stored as "" rather
                            // than NULL.
                            sqlcmmActualizarConfiguracion.Parameters.AddWithValue("@Valor", parametroSW.Valor ?? "");
                            sqlcmmActualizarConfiguracion.Parameters.AddWithValue("@Razon", strRazon);
                            sqlcmmActualizarConfiguracion.ExecuteNonQuery();
                        }
                    }
                }

                // Parameters being returned to factory settings, processed in ascending ID order.
                foreach (ParConfig parametroSW in _VolverConfiguracionFabrica.OrderBy(x => x.IDParametro))
                {
                    // IDs 30000 to 33116, which include the red-button text slots built in
                    // GenerarConfiguracionTerminalSW, and ID 10 are deleted whether or not the row
                    // exists. The continue skips the range checks below.
                    if ((parametroSW.IDParametro >= 30000 && parametroSW.IDParametro <= 33116) || parametroSW.IDParametro == 10)
                    {
                        consulta = String.Format("DELETE FROM TER_Configuracion WHERE IdParametro = {0}", parametroSW.IDParametro);
                        using (MySqlCommand sqlcmmActualizarConfiguracion = new MySqlCommand(consulta, sqlConexion))
                        {
                            sqlcmmActualizarConfiguracion.ExecuteNonQuery();
                            configurado = true;
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2206614338, $"Se elimina el parametro {parametroSW.IDParametro}");
                            continue;
                        }
                    }
                    // IDs 1050 to 1266 are deleted only when the terminal currently holds a row
                    // for them, so configurado stays false for absent ones.
                    if (parametroSW.IDParametro >= 1050 && parametroSW.IDParametro <= 1266)
                    {
                        //Si parametro esta en el HW debemos borrarlo
                        if (_ConfiguracionHW.FirstOrDefault(x => x.Contenido.IDParametro == parametroSW.IDParametro) != null)
                        {
                            consulta = String.Format("DELETE FROM TER_Configuracion WHERE IdParametro = {0}", parametroSW.IDParametro);
                            using (MySqlCommand sqlcmmActualizarConfiguracion = new MySqlCommand(consulta, sqlConexion))
                            {
                                sqlcmmActualizarConfiguracion.ExecuteNonQuery();
                            }
                            configurado = true;
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2306941519, $"Se elimina el parametro {parametroSW.IDParametro}");
                        }
                    }
                    else
                    {
                        // Every other factory parameter counts as a change even before its
                        // statement runs. It is written with Razon NULL, so LeerConfiguracionHW
                        // will classify it as not set from software.
                        configurado = true;
                        //Si parametro esta en el HW debemos modificarlo
                        if (_ConfiguracionHW.FirstOrDefault(x => x.Contenido.IDParametro == parametroSW.IDParametro) == null)
                        {
                            // The row is missing on the terminal, so it is inserted with Cambio =
                            // 1 and no reason.
                            consulta = String.Format("INSERT TER_Configuracion ( IdParametro , Valor , Reset , Cambio , Razon  ) VALUES ( {0} , @Valor , NULL , 1 , NULL )", parametroSW.IDParametro);
                            if (String.IsNullOrEmpty(parametroSW.Valor))
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1345522242, $"Se inserta el parametro {parametroSW.IDParametro}. No se le asigna valor");
                            }
                            else
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1345522241, $"Se inserta el parametro {parametroSW.IDParametro} con valor {parametroSW.Valor}");
                            }
                        }
                        else
                        {
                            // The row exists, so its value is overwritten and its software reason
                            // cleared, even when the value is unchanged.
                            consulta = String.Format("UPDATE TER_Configuracion SET Valor = @Valor , Cambio = 1 , Razon = NULL WHERE IdParametro = {0} ", parametroSW.IDParametro);
                            if (String.IsNullOrEmpty(parametroSW.Valor))
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2205556734, $"Se modifica el parametro {parametroSW.IDParametro}. No se le asigna valor");
                            }
                            else
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1853235154, $"Se modifica el parametro {parametroSW.IDParametro}. Toma el valor {parametroSW.Valor}");
                            }
                        }

                        // Unlike the first loop, only @Valor is bound, because Razon is a literal
                        // NULL in both statements.
                        using (MySqlCommand sqlcmmActualizarConfiguracion = new MySqlCommand(consulta, sqlConexion))
                        {
                            sqlcmmActualizarConfiguracion.Parameters.AddWithValue("@Valor", parametroSW.Valor ?? "");
                            sqlcmmActualizarConfiguracion.ExecuteNonQuery();
                        }
                    }
                }

                // Example: one inserted parameter plus ten matching ones that only had their Razon
                // restamped returns true. The restamping alone would return false.
                return configurado;
            }
            catch (Exception ex)

            {
                // Logs a header, the message and the stack trace, then rethrows so the caller sees
                // the failure.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 870152240, $"Excepción Leyendo y procesando la configuración sobre los perifericos en QUALETO");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 870152240, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 870152240, ex.StackTrace);
                throw ex;
            }
        }

        

        /// <summary>
        /// Fills _NewConfiguracionSW from the configuration stored for the resource whose ID is
        /// Identificador. The list must already exist, because entries are removed and added on it
        /// rather than a new list being created. The list is set to null only when the resource is
        /// missing. The terminal is neither contacted nor written to.
        /// </summary>
        public virtual void GenerarConfiguracionTerminalSW()
        {
            try
            {
                // The data context is disposed when the block ends, including on the early
                // returns.
                using (BDDataContext entidades = new BDDataContext())
                {
                    REC_Recurso terminalIP = entidades.REC_Recursos.FirstOrDefault(x => x.ID == Identificador);
                    if (terminalIP == null)
                    {
                        // A missing resource clears the desired list instead of leaving stale
                        // entries.
                        _NewConfiguracionSW = null;
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3673148125, $"No hay información en la base de datos sobre el recurso para configurar");
                        return;
                    }

                    // The stored configuration is cast to NewTerminalIP for both resource types
                    // handled below. A stored object of another type makes the cast throw, and the
                    // catch logs and rethrows it.
                    ConfiguracionRecursosXML.NewTerminalIP configuracionTerminal = (ConfiguracionRecursosXML.NewTerminalIP) terminalIP.LeerConfiguracion();
                    if (configuracionTerminal == null)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 389139165, $"No hay información en la base de datos sobre la configuración del recurso");
                        return;
                    }

                    // The resource type selects which class's tagged properties define the
                    // parameter IDs. A resource of any other type gets no tagged parameters but
                    // still goes through the red-button and delegated steps below.
                    if (terminalIP.IDTipoRecurso == (int) TipoRecurso.TerminalIP)
                    {
                        foreach (PropertyInfo propiedad in typeof(ConfiguracionRecursosXML.NewTerminalIP).GetProperties())
                        {
                            // Only properties carrying a TagParametro attribute map to terminal
                            // parameters. The attribute's Tag gives the parameter ID.
                            TagParametroAttribute tagAtributo = DarAtributo(propiedad, "TagParametro") as TagParametroAttribute;
                            int idParametro;
                            if (tagAtributo != null)
                            {
                                idParametro = (int)tagAtributo.Tag ;
                                String strValor = null;
                                // Values are turned into text: an int 15 becomes "15", a bool true
                                // becomes "1" and false "0", and a string passes through and may
                                // be null.
                                if (propiedad.PropertyType == typeof(int))
                                {
                                    strValor = ((int)propiedad.GetValue(configuracionTerminal, null)).ToString();
                                }
                                else if (propiedad.PropertyType == typeof(string))
                                {
                                    strValor = (string) propiedad.GetValue(configuracionTerminal, null);
                                }
                                else if (propiedad.PropertyType == typeof(bool))
                                {
                                    if ((bool)propiedad.GetValue(configuracionTerminal, null) )
                                        strValor = "1";
                                    else
                                        strValor = "0";
                                }
                                else
                                {
                                    // Properties of any other type are skipped, so they never
                                    // reach the terminal.
                                    continue;
                                }
                                
                                ParConfig parametroSW = new ParConfig(idParametro, strValor);
                                // Removing before adding keeps at most one entry per ID, with the
                                // last write winning.
                                _NewConfiguracionSW.RemoveAll(x => (x.IDParametro == idParametro));
                                _NewConfiguracionSW.Add(parametroSW);
                            }
                        }
                    }
                    else if (terminalIP.IDTipoRecurso == (int)TipoRecurso.NPTerminalIP)
                    {
                        // Property metadata comes from TerminalIPPantallaTactil, but values are
                        // read from configuracionTerminal, so those properties must be readable on
                        // that object. The conversion rules are the same as in the branch above.
                        foreach (PropertyInfo propiedad in typeof(ConfiguracionRecursosXML.TerminalIPPantallaTactil).GetProperties())
                        {
                            TagParametroAttribute tagAtributo = DarAtributo(propiedad, "TagParametro") as TagParametroAttribute;
                            int idParametro;
                            if (tagAtributo != null)
                            {
                                idParametro = (int)tagAtributo.Tag;
                                String strValor = null;
                                if (propiedad.PropertyType == typeof(int))
                                {
                                    strValor = ((int)propiedad.GetValue(configuracionTerminal, null)).ToString();
                                }
                                else if (propiedad.PropertyType == typeof(string))
                                {
                                    strValor = (string)propiedad.GetValue(configuracionTerminal, null);
                                }
                                else if (propiedad.PropertyType == typeof(bool))
                                {
                                    if ((bool)propiedad.GetValue(configuracionTerminal, null))
                                        strValor = "1";
                                    else
                                        strValor = "0";
                                }
                                else
                                {
                                    continue;
                                }

                                ParConfig parametroSW = new ParConfig(idParametro, strValor);
                                _NewConfiguracionSW.RemoveAll(x => (x.IDParametro == idParametro));
                                _NewConfiguracionSW.Add(parametroSW);
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(configuracionTerminal.AlarmaBotonRojoTextoCorto) || !String.IsNullOrEmpty(configuracionTerminal.AlarmaBotonRojoTextoMedio) || !String.IsNullOrEmpty(configuracionTerminal.AlarmaBotonRojoTextoLargo))
                    {
                        // Finds the first ID from 30000 up that no entry uses yet. If all of 30000
                        // to 30999 are taken, the counter stops at 31000.
                        int contador = 30000;
                        while (contador < 31000)
                        {
                            if (_NewConfiguracionSW.FirstOrDefault(x => (x.IDParametro == contador)) == null)
                                break;
                            contador++;
                        }

                        int idParametro = contador;
                        // Each text gets a "0000" prefix. A null or empty text still produces an
                        // entry holding just "0000".
                        String strValor = "0000" + configuracionTerminal.AlarmaBotonRojoTextoLargo;
                        _NewConfiguracionSW.RemoveAll(x => (x.IDParametro == idParametro));
                        _NewConfiguracionSW.Add(new ParConfig(idParametro, strValor));

                        // The three texts share one slot offset by 1000 each. Example: with 30000
                        // and 30001 taken, long goes to 30002, medium to 31002 and short to 32002.
                        idParametro = contador + 1000;
                        strValor = "0000" + configuracionTerminal.AlarmaBotonRojoTextoMedio;
                        _NewConfiguracionSW.RemoveAll(x => (x.IDParametro == idParametro));
                        _NewConfiguracionSW.Add(new ParConfig(idParametro, strValor));

                        idParametro = contador + 2000;
                        strValor = "0000" + configuracionTerminal.AlarmaBotonRojoTextoCorto;
                        _NewConfiguracionSW.RemoveAll(x => (x.IDParametro == idParametro));
                        _NewConfiguracionSW.Add(new ParConfig(idParametro, strValor));
                    }

                    // Inputs, actions and zone names are added by the configuration object itself,
                    // which receives the same list and can add to it.
                    configuracionTerminal.GetConfiguracionEntradas(_NewConfiguracionSW);
                    configuracionTerminal.GetConfiguracionAcciones(_NewConfiguracionSW);
                    configuracionTerminal.GetConfiguracionNombresZonas(_NewConfiguracionSW);     
                }
            }
            catch (Exception ex)
            {
                // Logs a header, the message and the stack trace, then rethrows.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2893039226, $"Excepción Leyendo la configuracion de la base de datos de QUALETO");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2893039226, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2893039226, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the terminal's current table into _ConfiguracionHW and adds entries to
        /// _OldConfiguracionSW and the wired and wireless peripheral lists. It then reads the
        /// default table into _ConfiguracionDefectoHW and _PerifericosDef. These lists are only
        /// added to here, never cleared. If the first read throws, the defaults are not read.
        /// </summary>
        public virtual void LeerConfiguracionHW(MySqlConnection sqlConexion)
        {
            try
            {
                // Rows arrive in ascending ID order. An alias for any column is not used; columns
                // are read by position: 0 is IdParametro, 1 is Valor, 2 is Razon.
                using (MySqlCommand sqlConfiguracion = new MySqlCommand(String.Format("SELECT IdParametro , Valor , Razon FROM TER_Configuracion ORDER BY IdParametro"), sqlConexion))
                {
                    // The reader is closed explicitly below before the second query, because a
                    // MySQL connection allows only one open reader at a time.
                    MySqlDataReader sqlReader = sqlConfiguracion.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // A row with no Razon is treated as configured on the terminal itself. Any
                        // Razon marks it as software-set, except one starting with WEB.
                        Boolean configuracionGen = true;
                        if (!sqlReader.IsDBNull(2))
                        {
                            configuracionGen = false;
                            // Rows stamped by this service, as ActualizarConfiguracion does with
                            // NombreServicio, are kept in _OldConfiguracionSW as the previously
                            // applied values.
                            if (sqlReader.GetString(2).StartsWith(NombreServicio))
                            {
                                ParConfig parametroEstadoModificado = new ParConfig(sqlReader.GetInt32(0), sqlReader.GetString(1));
                                _OldConfiguracionSW.Add(parametroEstadoModificado);
                            }
                            //Para pruebas en caso de que la pantalla esté configurada por WEB debemos sacarla de la configuración de periféricos
                            if (sqlReader.GetString(2).StartsWith("WEB"))
                            {
                                configuracionGen = true;
                            }
                        }

                        // Peripheral lists are built only from rows not set by software.
                        if (configuracionGen)
                        {
                            //Configuracion de perifericos
                            if (sqlReader.GetInt32(0) >= 1301 && sqlReader.GetInt32(0) <= 1331)
                            {
                                if (!sqlReader.IsDBNull(1))
                                {
                                    // IDs 1301 to 1331 hold wired bus peripheral serial numbers. A
                                    // NULL value means the slot is empty.
                                    PerifericoBus perifericoHW = new PerifericoBus(this);
                                    perifericoHW.Identificador = _PerifericosHW.Count() + 1;
                                    // The position runs from 1 to 31. For example, ID 1305 gives
                                    // position 5. Identificador is the next number after the
                                    // peripherals already listed.
                                    perifericoHW.Posicion = sqlReader.GetInt32(0) - 1300;
                                    uint numSerie;
                                    String strSerie = sqlReader.GetString(1);
                                    if (!String.IsNullOrEmpty(strSerie))
                                    {
                                        if (!UInt32.TryParse(sqlReader.GetString(1), out numSerie))
                                        {
                                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 448823930, $"El periferico configurado en el HW en la posición {perifericoHW.Posicion} tiene un número de serie {strSerie} no numérico");
                                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 448823930, $"No se incluye en la configuracion");
                                        }
                                        else
                                        {
                                            // A serial of 0 is ignored without a message, since it
                                            // marks an empty slot.
                                            if (numSerie != 0)
                                            {
                                                perifericoHW.NumeroSerie = numSerie.ToString();
                                                // The serial is left-padded with zeros to ten digits
                                                // before its type is resolved. For example, "1234"
                                                // becomes "0000001234".
                                                while (perifericoHW.NumeroSerie.Length < 10)
                                                    perifericoHW.NumeroSerie = "0" + perifericoHW.NumeroSerie;
                                                // Only peripherals whose type can be derived from
                                                // the serial are kept.
                                                if (!perifericoHW.ActualizarTipoByNumeroSerie())
                                                {
                                                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 12681850, $"El tipo de periferico configurado en el terminal en la posición {perifericoHW.Posicion+1} tiene un número de serie {perifericoHW.NumeroSerie} no controlado por el servicio");
                                                }
                                                else
                                                {
                                                    _PerifericosHW.Add(perifericoHW);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (sqlReader.GetInt32(0) >= 1101 && sqlReader.GetInt32(0) <= 1116)
                            {
                                // IDs 1101 to 1116 hold wireless peripherals at positions 1 to 16.
                                // Identificador is also taken from the count of _PerifericosHW.
                                PerifericoBus perifericoHW = new PerifericoBus(this);
                                perifericoHW.Identificador = _PerifericosHW.Count() + 1;
                                perifericoHW.Posicion = sqlReader.GetInt32(0) - 1100;
                                String strSerie = sqlReader.IsDBNull(1) ? null : sqlReader.GetString(1);
                                int numSerie = 0;
                                if (!String.IsNullOrEmpty(strSerie))
                                {
                                    if (int.TryParse(strSerie, out numSerie))
                                    {
                                        // The mask keeps only the top byte of the serial. Example:
                                        // 1107296257 is 0x42000001, giving prefix 0x42000000,
                                        // which is accepted. Only top bytes 0x42 to 0x45 are
                                        // allowed.
                                        long prefijoSerie = numSerie & 0xFF000000L;

                                        if ((prefijoSerie == 0x42000000L) || (prefijoSerie == 0x43000000L) || (prefijoSerie == 0x44000000L) || (prefijoSerie == 0x45000000L))
                                        {
                                            // Wireless serials keep their original text with no
                                            // padding and go into their own list.
                                            perifericoHW.NumeroSerie = strSerie;
                                            _PerifericosInalambricosHW.Add(perifericoHW);
                                        }
                                        else
                                        {
                                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2093173258, $"El periferico inalambrico configurado en el HW en la posición {perifericoHW.Posicion} tiene un número de serie {strSerie} no válido");
                                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2093173258, $"No se incluye en la configuración");
                                        }
                                    }
                                    else
                                    {
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1914051082, $"El periferico inalambrico configurado en el HW en la posición {perifericoHW.Posicion} tiene un número de serie {strSerie} no numérico");
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1914051082, $"No se incluye en la configuración");
                                    }

                                }
                            }
                        }

                        // Every row is recorded, peripheral or not. ActualizarConfiguracion uses
                        // DesdeSoftware to decide whether a matching value still needs its Razon
                        // stamped.
                        ParametroConfiguracionHW parametro = new ParametroConfiguracionHW();
                        parametro.Contenido = new ParConfig(sqlReader.GetInt32(0), sqlReader.IsDBNull(1) ? null : sqlReader.GetString(1));
                        parametro.DesdeSoftware = !configuracionGen;
                        _ConfiguracionHW.Add(parametro);
                    }
                    sqlReader.Close();
                }
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405412166, $"Excepción Leyendo la configuración que tienen el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405412166, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405412166, ex.StackTrace);
                throw ex;
            }

            try
            {
                // Second pass over the terminal's default table. The rows are ordered by ID, so
                // the serial rows 1301 to 1331 are handled before the peripheral settings 1401 to
                // 1582 that refer to them.
                using (MySqlCommand sqlConfiguracionDefecto = new MySqlCommand(String.Format("SELECT IdParametro , Valor FROM TER_ConfiguracionDefecto ORDER By IdParametro"), sqlConexion))
                {
                    MySqlDataReader sqlReader = sqlConfiguracionDefecto.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        PerifericoBus perifericoHW = new PerifericoBus(this);
                        ParConfig parametro = new ParConfig(sqlReader.GetInt32(0), sqlReader.IsDBNull(1) ? null : sqlReader.GetString(1));
                        // Every default row is kept, including those skipped below.
                        _ConfiguracionDefectoHW.Add(parametro);
                        if (sqlReader.GetInt32(0) >= 1301 && sqlReader.GetInt32(0) <= 1331)
                        {
                            //Si no hay ningún texto, que no debe ocurrir, lo ignoramos
                            if (sqlReader.IsDBNull(1) || String.IsNullOrEmpty(sqlReader.GetString(1)))
                            {
                                // Empty default serial slots are skipped without a message.
                                continue;
                            }

                            perifericoHW = new PerifericoBus(this);
                            perifericoHW.Identificador = _PerifericosDef.Count() + 1;
                            perifericoHW.Posicion = sqlReader.GetInt32(0) - 1300;
                            uint numSerie;
                            // Non-numeric serials are logged and the row is dropped.
                            if (!UInt32.TryParse(sqlReader.GetString(1), out numSerie))
                            {
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1669907504, $"El periferico configurado por defecto en la posición {perifericoHW.Posicion} tiene un número de serie {sqlReader.GetString(1)} no numérico");
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1669907504, $"No se incluye en la configuracion");
                                continue;
                            }
                            else
                            {
                                if (numSerie != 0)
                                {
                                    // Unlike the terminal table pass, the default serial is not
                                    // zero-padded before its type is resolved. A serial of 0 is
                                    // skipped without a message.
                                    perifericoHW.NumeroSerie = numSerie.ToString();
                                    if (!perifericoHW.ActualizarTipoByNumeroSerie())
                                    {
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1685565356, $"El tipo de periferico configurado por defecto en la posición {perifericoHW.Posicion} tiene un número de serie {perifericoHW.NumeroSerie} no controlado por el servicio");
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1685565356, $"No se incluye en la configuracion");
                                        continue;
                                    }
                                    _PerifericosDef.Add(perifericoHW);
                                }

                            }
                        }
                        else if (sqlReader.GetInt32(0) >= 1401 && sqlReader.GetInt32(0) <= 1582)
                        {
                            if (_PerifericosDef != null)
                            {
                                Int32 idParametro = sqlReader.GetInt32(0);
                                // Settings come in blocks of 50 IDs per group, and the group
                                // indexes the peripheral's Configuracion. Example: 1455 gives
                                // group (1455-1401)/50 = 1 and position 1455-1450 = 5. 1582 gives
                                // group 3 and position 32.
                                int grupo = (idParametro - 1401) / 50;
                                int posicion = idParametro - (1400 + grupo * 50);
                                // The match uses the position only among default peripherals added
                                // earlier in this pass.
                                PerifericoBus perifericoDef = _PerifericosDef.FirstOrDefault(x => x.Posicion == posicion);
                                if (perifericoDef == null)
                                {
                                    // A setting with no matching default peripheral is logged only
                                    // when it carries a value.
                                    if (!String.IsNullOrEmpty(parametro.Valor))
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 55347254, $"Se recibe configuracion y no hay, por defecto , periferico configurado en la posicion {posicion} ");
                                }
                                else
                                {
                                    // Stores the raw value, which may be null, in the group's
                                    // slot.
                                    perifericoDef.Configuracion[(int)grupo] = parametro.Valor;
                                }
                            }
                        }
                    }
                    sqlReader.Close();
                }
            }
            catch (Exception ex)
            {
                // Logs a header, the message and the stack trace, then rethrows.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 501118326, $"Excepción Leyendo la configuración por defecto configurada en el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 501118326, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 501118326, ex.StackTrace);
                throw ex;
            }

        }
    }
}
