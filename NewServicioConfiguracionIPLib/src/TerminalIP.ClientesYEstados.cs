/*
 * Keeps the terminal's patient list in step with the central database and moves the terminal
 * between its work states. ActualizarClientesMemoria rebuilds the in-memory _Clientes list for
 * zone IdZona with a mark-and-sweep on Procesado. ConfigurarClientes calls it, reads the
 * terminal's own MySQL tables, and sends inserts, updates and deletes until the terminal matches
 * memory; if anything changed it raises a reload event. The state methods always call Desactivar
 * on the current IEstadoTerminalIP, take a new one from Estados, and call Activar on it.
 * CambiarSiguienteEstado picks the next pending state in round-robin order and falls back to
 * reposo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using MySql.Data.MySqlClient;

using PAComun;
using NewServicioConfiguracionIPLib.EstadosTerminalIP;


namespace NewServicioConfiguracionIPLib
{
    //------------------------------------------------------------------------------------------------------
    public partial class TerminalIP 
	{
        /// <summary>
        /// Returns true once the scheduled check time has been reached. A null schedule means no
        /// check is planned, so the result is false.
        /// </summary>
        public bool TocaComprobacionPeriodicaMotificosCodificacion()
        {
            if (_SiguienteComprobacionPeriodicaMotivosCodificacion == null)
                return false;

            // The comparison uses UtcNow, so the stored time must be in UTC for the check to fire
            // at the right moment.
            return (DateTime.UtcNow >= _SiguienteComprobacionPeriodicaMotivosCodificacion);
        }

        /// <summary>
        /// Manual request flag. The setter ignores unchanged values, so InterfazSetTerminal runs
        /// only on a real change.
        /// </summary>
        public bool PendienteComprobacionManualMotivosCodificacion
        {
            get //Lectura
            {
                return _PendienteComprobacionManualMotivosCodificacion;
            }
            set //Asignación
            {
                if (value == PendienteComprobacionManualMotivosCodificacion)
                    return;

                _PendienteComprobacionManualMotivosCodificacion = value;
                InterfazSetTerminal();
            }
        }

        /// <summary>
        /// Flag for a check triggered by changes. Like the manual flag, it refreshes the interface
        /// only when the value actually changes.
        /// </summary>
        public bool PendienteComprobacionMotivosCodificacionPorCambios
        {
            get //Lectura
            {
                return _PendienteComprobacionMotivosCodificacionPorCambios;
            }
            set //Asignación
            {
                if (value == _PendienteComprobacionMotivosCodificacionPorCambios)
                    return;

                _PendienteComprobacionMotivosCodificacionPorCambios = value;
                InterfazSetTerminal();
            }
        }

        /// <summary>
        /// Writing true raises the manual flag through the field, which skips that property's
        /// change check. Writing false leaves both flags untouched. Either way InterfazSetTerminal
        /// runs on every write.
        /// </summary>
        public bool PendienteComprobarMotivosCodificacion
        {
            get //Lectura
            {
                return false;
            }
            set //Asignación
            {
                if (value)
                    _PendienteComprobacionManualMotivosCodificacion = true;

                InterfazSetTerminal();
            }
        }


        /// <summary>
        /// Discarding the list makes ActualizarClientesMemoria treat every database client as new,
        /// so all images are reloaded. The change result is dropped.
        /// </summary>
        public void ReiniciarClientesMemoria()
        {
            _Clientes = null;
            ActualizarClientesMemoria();
        }
        /// <summary>
        /// Mark-and-sweep sync of _Clientes with the zone's clients. Every entry is unmarked, each
        /// one still in the database is marked, and the unmarked rest are removed. Returns true if
        /// anything was added, changed or removed.
        /// </summary>
        public bool ActualizarClientesMemoria()
        {
            if (_Clientes == null)
                _Clientes = new List<InfoCliente>();

            bool Modificado = false;
            // Clears the marks so that only clients seen in this pass survive the sweep below.
            foreach (InfoCliente clienteSW in _Clientes)
            {
                clienteSW.Procesado = false;
            }

            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // One row per client currently placed in zone IdZona.
                foreach (BD.PLA_LeerClientesEnZonaResult clienteBD in db.PLA_LeerClientesEnZona(IdZona))
                {
                    InfoCliente clienteSW = _Clientes.FirstOrDefault(x => x.Identificador == clienteBD.IDCliente);
                    BD.PAC_Persona personaBD = db.PAC_Personas.FirstOrDefault(x => x.ID == clienteBD.IDCliente);      //Da igual clienteBD.CLI_Cliente.PAC_Persona
                    // A client with no matching persona row is skipped. Its entry stays unmarked
                    // and is removed at the sweep.
                    if (personaBD != null)
                    {
                        // Bed name comes from the client's current place. It is an empty string
                        // when there is no place or no plaza name, so later comparisons never see
                        // null.
                        string auxCama = db.CLI_Clientes.FirstOrDefault(x => x.IDPersona == clienteBD.IDCliente).PlazaActual()?.PLA_Plaza?.Nombre ?? "";

                        // A client not yet in memory is added marked, with its image read once
                        // here.
                        if (clienteSW == null)
                        {
                            Modificado = true;
                            clienteSW = new InfoCliente();
                            clienteSW.Procesado = true;
                            clienteSW.Identificador = personaBD.ID;
                            clienteSW.Nombre = personaBD.NombreCompleto;
                            clienteSW.Observaciones = personaBD.Observaciones ?? "";
                            clienteSW.Cama = auxCama;
                            if (personaBD.PAC_Imagen == null)
                                clienteSW.Imagen = null;
                            else
                            {
                                clienteSW.Imagen = personaBD.PAC_Imagen.LeerImagen();
                            }
                            _Clientes.Add(clienteSW);
                        }
                        else
                        {
                            clienteSW.Procesado = true;
                            // The image is reloaded only when name, notes or bed differ. A change
                            // to the image alone is not picked up by this comparison.
                            if (clienteSW.Nombre != personaBD.NombreCompleto ||
                                clienteSW.Observaciones != (personaBD.Observaciones ?? "") ||
                                clienteSW.Cama != auxCama)
                            {
                                Modificado = true;
                                clienteSW.Nombre = personaBD.NombreCompleto;
                                clienteSW.Observaciones = personaBD.Observaciones ?? "";
                                clienteSW.Cama = auxCama;
                                if (personaBD.PAC_Imagen == null)
                                    clienteSW.Imagen = null;
                                else
                                    clienteSW.Imagen = personaBD.PAC_Imagen.LeerImagen();
                            }
                        }
                    }
                }
            }
            // Removals also count as a change. Example: memory holds A and B, the database returns
            // only an unchanged A. B stays unmarked, so Modificado becomes true and B is removed.
            if (!Modificado)
                Modificado = _Clientes.Count(x => x.Procesado == false) >= 1;

            _Clientes.RemoveAll(x => x.Procesado == false);

            return Modificado;
        }


        //Auxiliar por la posibilidad del null
        private string GetString(MySqlDataReader sqlDataReader, int indice)
        {
            if (sqlDataReader.IsDBNull(indice))
                return "";

            return sqlDataReader.GetString(indice);
        }

        //Auxiliar por la posibilidad del null
        private int? GetInt(MySqlDataReader sqlDataReader, int indice)
        {
            // Turns a NULL column into a null int instead of letting GetInt32 throw.
            if (sqlDataReader.IsDBNull(indice))
                return null;

            return sqlDataReader.GetInt32(indice);
        }


        /// <summary>
        /// Metodo que actualiza la información de clientes del terminal
        /// </summary>
        internal bool ConfigurarClientes()
        {
            // Nothing below sets this to false. A run that completes returns true even when
            // nothing changed; false comes only from a failed connection or an unhandled
            // exception.
            bool Modificado = true;

            MySqlConnection mysqlConnection = null;
            try
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 593769376u, "Se inicia el proceso de configuracion de los clientes en el terminal IP");

                //Conexion con la bd del terminal
                try
                {
                    // Connects to the database on the terminal itself at BDDireccionIP, with a
                    // connect timeout of 300 seconds.
                    mysqlConnection = new MySqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", BDDireccionIP, "nex", "user", "TERMINAL_DB_PASSWORD"));
                    mysqlConnection.Open();

                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 593769377u, "Establecida la conexión con la base de datos interna del terminal IP");
                }
                catch (Exception ex)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 593769377u, "Excepción estableciendo conexion con la base de datos interna del terminal");
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 593769377u, ex.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 593769377u, ex.StackTrace);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 593769377u, "Se cancela el proceso de configuracion de los clientes");
                    return false;
                }

                #region Definiciones
                // Counters for the final summary. A client adds to them only when all its
                // statements succeed.
                int InsertadosTerminal = 0;
                int ActualizadosTerminal = 0;
                int EliminadosTerminal = 0;
                int ErroresConfiguracion = 0;

                List<InfoCliente> ClientesTerminal = new List<InfoCliente>();

                string QUERY;
                #endregion

                #region Leer Clientes del Terminal

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 598598561u, "Se lee la información programada en el terminal");

                // Paciente is read with GetString and no NULL check. A NULL in that column throws
                // into the outer catch and aborts the whole run.
                QUERY = "SELECT ID , Paciente , Informacion , Cama " +
                        "FROM TER_TerminalPacienteCama";
                using (MySqlCommand cm = new MySqlCommand(QUERY, mysqlConnection))
                {
                    // The reader is closed before the command runs again. The same connection
                    // cannot run another command while a reader is open on it.
                    MySqlDataReader sqlDataReader = cm.ExecuteReader();
                    while (sqlDataReader.Read())
                    {
                        InfoCliente cliente = new InfoCliente();
                        ClientesTerminal.Add(cliente);

                        cliente.Identificador = sqlDataReader.GetInt32(0);
                        cliente.Nombre = sqlDataReader.GetString(1);
                        cliente.Observaciones = GetString(sqlDataReader, 2);
                        cliente.Cama = GetString(sqlDataReader, 3);

                        cliente.Procesado = false;//A True cuando se haya procesado
                    }
                    sqlDataReader.Close();
                    sqlDataReader = null;


                    // The command is reused for each client's image. If several rows match, the
                    // last one wins; if none match, BufferImagen stays null.
                    QUERY = "SELECT Img FROM TER_ImagenPaciente WHERE IdPaciente = {0}";
                    foreach (InfoCliente cliente in ClientesTerminal)
                    {
                        cm.CommandText = string.Format(QUERY, cliente.Identificador);
                        sqlDataReader = cm.ExecuteReader();
                        while (sqlDataReader.Read())
                        {
                            cliente.BufferImagen = (byte[])sqlDataReader.GetValue(0);
                        }
                        sqlDataReader.Close();
                        sqlDataReader = null;
                    }
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 4027405633u, "Se lee la información de la base de datos de QUALETO");
                }
                #endregion

                #region Actualizar Lista en Memoria
                // Refreshes memory first so the comparison uses current central data. Its change
                // result is not used here.
                ActualizarClientesMemoria(); //Los clientes de todas las plazas en memoria
                #endregion

                #region Recorrido Clientes

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2921682261u, "Se inicia el proceso de tratamiento de la información");
                string imagen = null;
                foreach (InfoCliente clienteSW in _Clientes)
                {
                    // Matches terminal and memory clients by Identificador only.
                    InfoCliente clienteTerminal = ClientesTerminal.FirstOrDefault(x => x.Identificador == clienteSW.Identificador);

                    QUERY = null;
                    // Reset for each client so a statement from the previous client is never run
                    // again.
                    imagen = null;
                    int contInsertados = 0;
                    int contActualizados = 0;

                    #region Configuración del cliente
                    // A client missing on the terminal needs an INSERT. The image bytes go in as a
                    // hex literal: BitConverter gives "1A-FF" for bytes 0x1A,0xFF, the dashes are
                    // removed, and the SQL gets 0x1AFF.
                    if (clienteTerminal == null)
                    {
                        QUERY = "INSERT INTO TER_TerminalPacienteCama ( IPTerminal , ID , Paciente , Cama , Informacion )" +
                                "VALUES ( @IPTerminal , @ID , @Paciente , @Cama , @Informacion ) ";
                        if (clienteSW.BufferImagen != null)
                            imagen = string.Format("INSERT INTO TER_ImagenPaciente ( IDPAciente , Img , Jpeg ) VALUES ({0} , 0x{1} , 1) ",
                                                            clienteSW.Identificador,
                                                            BitConverter.ToString(clienteSW.BufferImagen).Replace("-", ""));

                        contInsertados = 1;
                    }
                    else
                    {
                        // Marks the terminal row as matched so the cleanup pass leaves it alone.
                        clienteTerminal.Procesado = true;

                        if (clienteTerminal.Nombre != clienteSW.Nombre ||
                            clienteTerminal.Cama != clienteSW.Cama ||
                            clienteTerminal.Observaciones != clienteSW.Observaciones)
                        {
                            QUERY = "UPDATE TER_TerminalPacienteCama " +
                                    " SET Paciente = @Paciente , Informacion = @Informacion , Cama = @Cama " +
                                    " WHERE ID = @ID";

                            contActualizados = 1;
                        }

                        // The image is compared on its own. Memory without an image means DELETE,
                        // a terminal without one means INSERT, and otherwise the image is
                        // overwritten with UPDATE.
                        if(!clienteSW.EsMismaImagen(clienteTerminal.BufferImagen))
                        {
                            if(clienteSW.BufferImagen == null)
                            {
                                imagen = string.Format("DELETE FROM TER_ImagenPaciente WHERE IDPaciente = {0}", clienteSW.Identificador);
                            }
                            else if (clienteTerminal.BufferImagen == null)
                            {
                                imagen = string.Format("INSERT INTO TER_ImagenPaciente ( IDPAciente , Img , Jpeg ) VALUES ({0} , 0x{1} , 1) ",
                                                                clienteSW.Identificador,
                                                                BitConverter.ToString(clienteSW.BufferImagen).Replace("-", ""));
                            }
                            else
                            {
                                imagen = string.Format("UPDATE TER_ImagenPaciente SET Img = 0x{1} , Jpeg = 1 WHERE IDPaciente = {0}",
                                                                clienteSW.Identificador,
                                                                BitConverter.ToString(clienteSW.BufferImagen).Replace("-", ""));
                            }

                            // An image change counts as an update even when the patient row is
                            // unchanged.
                            contActualizados = 1;
                        }
                    }

                    // A client with no differences issues no statements and changes no counter.
                    if (!string.IsNullOrEmpty(QUERY) || !string.IsNullOrEmpty(imagen))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(QUERY))
                            {
                                using (MySqlCommand cmInsert = new MySqlCommand(QUERY, mysqlConnection))
                                {
                                    // The same five parameters are bound whether QUERY is the
                                    // INSERT or the UPDATE.
                                    cmInsert.Parameters.AddWithValue("@IPTerminal", BDDireccionIP ?? "");
                                    cmInsert.Parameters.AddWithValue("@ID", clienteSW.Identificador);
                                    cmInsert.Parameters.AddWithValue("@Paciente", clienteSW.Nombre ?? "");
                                    cmInsert.Parameters.AddWithValue("@Cama", clienteSW.Cama ?? "");
                                    cmInsert.Parameters.AddWithValue("@Informacion", clienteSW.Observaciones ?? "");
                                    cmInsert.ExecuteNonQuery();
                                }
                            }
                            if (!string.IsNullOrEmpty(imagen))
                            {
                                // QUERY is reassigned so that, if the image statement fails, the
                                // catch logs the statement that was actually running.
                                QUERY = imagen;
                                using (MySqlCommand cmInsert = new MySqlCommand(QUERY, mysqlConnection))
                                {
                                    cmInsert.ExecuteNonQuery();
                                }
                            }

                            // Both statements ran at this point. If the image statement throws,
                            // the patient row written just before it stays applied, since there is
                            // no transaction.
                            InsertadosTerminal += contInsertados;
                            ActualizadosTerminal += contActualizados;
                        }
                        catch(Exception ex)
                        {
                            // A failure only skips this client and is counted. The loop goes on
                            // with the rest.
                            ErroresConfiguracion++;
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3941263872u, string.Format("Error actualizando la informacion en la base de datos interna del terminal sobrel el cliente {0}", clienteSW.Nombre));
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3941263872u, QUERY);
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3941263872u, ex.Message);
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3941263872u, ex.StackTrace);
                        }
                    }
                    #endregion
                }
                #endregion

                #region Limpieza de Sobras
                // Terminal rows not matched by any memory client are removed, first the patient
                // row and then its image. If only the image delete fails, the row is gone but the
                // client is counted as an error, not as removed.
                foreach (InfoCliente clienteTerminal in ClientesTerminal.Where(x => x.Procesado == false))
                {
                    try
                    {
                        QUERY = string.Format("DELETE FROM TER_TerminalPacienteCama " +
                                                " WHERE ID = {0}", clienteTerminal.Identificador);

                        using (MySqlCommand cmDelete = new MySqlCommand(QUERY, mysqlConnection))
                        {
                            cmDelete.ExecuteNonQuery();
                        }

                        QUERY = string.Format("DELETE FROM TER_ImagenPaciente WHERE IDPaciente = {0}", clienteTerminal.Identificador);
                        using (MySqlCommand cmDelete = new MySqlCommand(QUERY, mysqlConnection))
                        {
                            cmDelete.ExecuteNonQuery();
                        }

                        EliminadosTerminal++;
                    }
                    catch (Exception ex)
                    {
                        ErroresConfiguracion++;
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4262453248u, string.Format("Error eliminando la informacion en la base de datos interna del terminal sobrel el cliente {0}", clienteTerminal.Nombre));
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4262453248u, QUERY);
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4262453248u, ex.Message);
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4262453248u, ex.StackTrace);
                    }
                }
                #endregion

                // The connection is closed before reporting, because the rest only logs and raises
                // the event.
                if (mysqlConnection != null)
                    mysqlConnection.Close();

                // With zero inserts, updates and deletes the terminal is not told to reload. Any
                // nonzero counter sends an EventoRecargarConfiguracionTerminal carrying this
                // terminal's Identificador.
                if ((EliminadosTerminal == 0 && InsertadosTerminal == 0 && ActualizadosTerminal == 0))
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2435024454u, "No se ha modificado información sobre los clientes en la base de datos interna del terminal");
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2435024454u, string.Format("Se han modificado {0} clientes , dados de alta {1} y eliminados {2}", ActualizadosTerminal, InsertadosTerminal, EliminadosTerminal));
                    PAComun.Clases.EventoRecargarConfiguracionTerminal evento = new PAComun.Clases.EventoRecargarConfiguracionTerminal();
                    evento.IDRecurso = Identificador;
                    ServicioConfiguracion.EnviarEvento(evento);

                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2940355926u, "Hay cambios en la configuración. El terminal debe recargar los clientes");
                }

                if (ErroresConfiguracion != 0)
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2888029774u, string.Format("Se han producido {0} errores de actualización", ErroresConfiguracion));


                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1498691u, "Finaliza el proceso de configuración de clientes en el terminal");

                return Modificado;
            }
            catch (Exception ex)
            {
                // Catches failures from reads and loop setup. It closes the connection and returns
                // false.
                if (mysqlConnection != null)
                    mysqlConnection.Close();

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4112838076u, "Excepción no controlada configurando los clientes del terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4112838076u, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4112838076u, ex.StackTrace);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4112838076u, "Se cancela el proceso de configuracion de los clientes");
                return false;
            }
        }


        #region Métodos

        /// <summary>
        /// Builds the status text for the earliest NextComprobacionPeriodica among the states that
        /// are not active. On equal times the first state in Estados wins. States with no date are
        /// ignored.
        /// </summary>
        private string GetNextComprobacion()
        {

            DateTime? fechaMasProxima = null;
            string descripcionAccion = "";

            foreach (var item in Estados.Where(x => x != EstadoActivo))
            {
                DateTime? auxItem = item.NextComprobacionPeriodica;
                if (auxItem != null)
                {
                    if (fechaMasProxima == null)
                    {
                        descripcionAccion = item.DescripcionAccion;
                        fechaMasProxima = auxItem;
                    }
                    else
                    {
                        if (auxItem < fechaMasProxima)
                        {
                            descripcionAccion = item.DescripcionAccion;
                            fechaMasProxima = auxItem;
                        }
                    }
                }
            }
            if (fechaMasProxima != null)
            {
                // The distance is measured against local DateTime.Now. Under 24 hours only the
                // time is shown. Example: at 10:00 with a check due at 14:30 the text is "A las
                // 14:30 siguiente" followed by the state's description.
                if ((fechaMasProxima.Value - DateTime.Now).TotalHours < 24)
                    return string.Format("A las {0} siguiente {1}", fechaMasProxima.Value.ToString("HH:mm"), descripcionAccion);

                return string.Format("A las {0} siguiente {1}", fechaMasProxima.Value.ToString("yyyy.MM.dd HH:mm"), descripcionAccion);
            }

            return "No hay pendiente ninguna acción";
        }

        /// <summary>
        /// Round-robin choice of the next state whose Pendiente is true, starting after the active
        /// one. If none is pending, the choice is EstadoReposo.
        /// </summary>
        public void CambiarSiguienteEstado()
        {
            //Busco le estado actual por su posición
            int i = 0;
            // If EstadoActivo is null or not in Estados, i ends equal to the count. The modulo
            // below then starts the search at index 0.
            foreach (var item in Estados)
            {
                if (EstadoActivo == item)
                    break;
                i++;
            }

            //Busco el estado pendiente siguiente
            IEstadoTerminalIP estadoActivo = null;
            int maximo = Estados.Count();
            // With an empty Estados the loop never runs, so there is no modulo by zero. Example
            // with 5 states and the active one at 2: indexes 2 (skipped as active), 3, 4, 0 and 1
            // are checked in that order. The active state is never chosen again here.
            for (int j = 0; j < Estados.Count(); j++)
            {
                int auxPos = (i + j) % maximo;
                if (EstadoActivo != null && EstadoActivo == Estados[auxPos])
                    continue;
                if (Estados[auxPos].Pendiente == true)
                {
                    estadoActivo = Estados[auxPos];
                    break;
                }
            }

            //Paso al Estado Activo o al de holgazaneria. Si no hay tarea, es que se quiere estar en Reposo y no mirar la hora
            if (estadoActivo == null)
                estadoActivo = EstadoReposo;

            //Proceso de desactivación
            if (EstadoActivo != null)
            {
                // Staying in reposo returns early. Activar is not repeated, and Comentarios and
                // the interface are not refreshed.
                if ((EstadoActivo == estadoActivo) && estadoActivo is EstadoReposo)
                    return;

                EstadoActivo.Desactivar();
            }
            EstadoActivo = estadoActivo;
            EstadoActivo.Activar();

            // Deshabilitado shows when it began. Any other state shows the next scheduled action.
            if (EstadoActivo is EstadoDeshabilitado)
                Comentarios = string.Format("Deshabilitado desde {0}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
            else
                Comentarios = GetNextComprobacion();
            InterfazSetTerminal();
        }

        /// <summary>
        /// Unlike CambiarSiguienteEstado, this leaves Comentarios and the interface untouched.
        /// </summary>
        public void CambiarEstadoInicial()
        {
            if (EstadoActivo != null)
            {
                EstadoActivo.Desactivar();
            }

            EstadoActivo = EstadoInicial;
            EstadoActivo.Activar();
        }
        /// <summary>
        /// The error text goes into Comentarios. The state becomes the first EstadoError found in
        /// Estados.
        /// </summary>
        public void CambiarEstadoError(string descripcionError)
        {
            Comentarios = descripcionError;
            if (EstadoActivo != null)
            {
                EstadoActivo.Desactivar();
            }

            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoError);
            EstadoActivo.Activar();
        }

        /// <summary>
        /// Like the other Pasar methods, this needs a non-null EstadoActivo and a matching state in
        /// Estados. Otherwise FirstOrDefault gives null and Activar throws.
        /// </summary>
        public void PasarGestionarVersionFirmware()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarVersionFirmware);
            EstadoActivo.Activar();
        }
        public void PasarGestionarConfiguracion()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarConfiguracion);
            EstadoActivo.Activar();
        }
        /// <summary>
        /// NewVersion63 decides which state handles the cards.
        /// </summary>
        public void PasarGestionarTarjetas()
        {
            EstadoActivo.Desactivar();
            if (NewVersion63)
                EstadoActivo = Estados.FirstOrDefault(x => x is EstadoActualizarFuncionesTrabajadores);
            else
                EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarTarjetas);
            EstadoActivo.Activar();
        }
        public void PasarGestionarUCR()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarUCR);
            EstadoActivo.Activar();
        }
        public void PasarGestionarMotivosCodificacion()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarMotivosCodificacion);
            EstadoActivo.Activar();
        }
        public void PasarGestionarClientes()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarClientes);
            EstadoActivo.Activar();
        }
        public void PasarGestionarAgendas()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoGestionarAgenda);
            EstadoActivo.Activar();
        }


        /// <summary>
        /// Goes to reposo with no pending check, unlike CambiarSiguienteEstado.
        /// </summary>
        public void PasarReposo()
        {
            EstadoActivo.Desactivar();
            EstadoActivo = Estados.FirstOrDefault(x => x is EstadoReposo);
            EstadoActivo.Activar();
        }
        /// <summary>
        /// A restart is allowed only from error, initial or reposo. From any other state it is
        /// logged and the state does not change.
        /// </summary>
        public void PasarReiniciar()
        {
            if (EstadoActivo is EstadoError || EstadoActivo is EstadoInicial || EstadoActivo is EstadoReposo)
            {
                EstadoActivo.Desactivar();
                EstadoActivo = Estados.FirstOrDefault(x => x is EstadoReiniciar);
                EstadoActivo.Activar();
            }
            else
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 869348232u, "El terminal esta en un estado que impide su reinicio");
        }

        /// <summary>
        /// Same guard as PasarReiniciar. Back-to-factory configuration is refused while the
        /// terminal is busy in any other state.
        /// </summary>
        public void PasarReconfigurar()
        {
            if (EstadoActivo is EstadoError || EstadoActivo is EstadoInicial || EstadoActivo is EstadoReposo)
            {
                EstadoActivo.Desactivar();
                EstadoActivo = Estados.FirstOrDefault(x => x is EstadoReconfigurar);
                EstadoActivo.Activar();
            }
            else
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 869348232u, "El terminal esta en un estado que impide volver a configuración de fábrica");
        }

        #endregion

    }
    //------------------------------------------------------------------------------------------------------
}
