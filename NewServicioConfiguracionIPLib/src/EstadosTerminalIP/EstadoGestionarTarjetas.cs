/*
 * Keeps the terminal's internal MySQL card tables in step with a card list passed in by the
 * caller, or empties them, as one state of the terminal's state machine. ConfigurarTarjetas opens
 * a connection to the database at _Terminal.BDDireccionIP and handles TER_TarjetasAtencion first,
 * then TER_TarjetasNombre. For each table it loads every row into memory, matches rows to the list
 * by card code, inserts missing codes, updates rows whose data differs, and deletes rows whose
 * code no list entry matched. EliminarTarjetas deletes every row of both tables. On each periodic
 * tick, MetodoPeriodicoExt either wipes the tables or delegates the sync to
 * _Terminal.ConfigurarTarjetas, depending on _Terminal.EliminarTarjetas, and then moves to the
 * next state or to the error state.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Threading;

using MySql.Data.MySqlClient;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    /// <summary>
    /// State in which the terminal's cards are synced or wiped. All of its work happens in the
    /// periodic tick. UDP messages that arrive while this state is active are only logged as
    /// errors.
    /// </summary>
    class EstadoGestionarTarjetas : IEstadoTerminalIP
    {

        /// <summary>
        /// Actualiza la información de tarjetas y sus permisos
        /// </summary>
        bool ConfigurarTarjetas(List<InfoTarjeta> tarjetasSW)
        {

            // With a null list the database is never opened. Two error messages are shown, but the
            // method returns true, the same result as a completed sync.
            if (tarjetasSW == null)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("No se ha podido cargar en memoria la lista de tarjetas"), "No se ha podido cargar en memoria la lista de tarjetas");
                // The second message reuses the first text's FIDMensajes id, so both messages
                // carry the same id.
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("No se ha podido cargar en memoria la lista de tarjetas"), "Cancelado el proceso de actualizacion de tarjetas");
                return true;
            }



            // The connection and reader are declared outside the try blocks so that later steps
            // and catch handlers can reach them.
            MySqlConnection con = null;
            MySqlDataReader reader = null;
            // Holds the rows read from TER_TarjetasAtencion. It is set to null if reading fails,
            // and that skips the whole comparison for this table.
            List<InfoTarjeta> tarjetasTER = new List<InfoTarjeta>();
            // Holds the rows read from TER_TarjetasNombre. It has the same null-on-failure rule as
            // tarjetasTER.
            List<InfoTarjeta> tarjetasTERDataNames = new List<InfoTarjeta>();

            // Se abre una conexión con MYSQL usando para ello una cadena de conexión
            try
            {
                // Connects to database "nex" on the terminal's address. With Connect Timeout=300,
                // Open may block for up to 300 seconds before it throws.
                con = new MySqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", _Terminal.BDDireccionIP, "nex", "user", "PASSWORD_PLACEHOLDER"));
                con.Open();
            }
            catch (Exception ex)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción controlada al establecer la conexión con la BD interna del terminal para confiurar las tarjeta"), "Excepción controlada al establecer la conexión con la BD interna del terminal para confiurar las tarjeta");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                // con is non-null here only when the constructor succeeded and Open threw, so
                // Close releases that half-built connection.
                if (con != null)
                {
                    con.Close();
                }
                // Returns false before either table is touched.
                return false;


            }
            #region Tablas TER_TarjetasAtencion
            //Obtenemos todas las tarjetas del terminal
            try
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, FIDMensajes.GetId("Se inicia la actualización de las tarjetas en la BD interna del terminal"), "Se inicia la actualización de las tarjetas en la BD interna del terminal");
                // Only Tag and Tipo are read, because those are the only two columns this table's
                // sync compares or writes.
                using (MySqlCommand mySqlCommand = new MySqlCommand("SELECT Tag , Tipo FROM TER_TarjetasAtencion", con))
                {
                    reader = mySqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        InfoTarjeta infoTarjet = new InfoTarjeta();
                        // The object is added to the list before its fields are filled. Because it
                        // is a reference, the later assignments are still visible through the
                        // list.
                        tarjetasTER.Add(infoTarjet);
                        infoTarjet.Codigo = reader.GetString(0);
                        infoTarjet.IdFuncion = reader.GetInt32(1);
                        // Every loaded row starts as unprocessed. Rows still unprocessed after the
                        // matching loop are the ones the delete pass removes.
                        infoTarjet.Procesado = false; //marcamos la tarjeta como no procesada.
                        if (infoTarjet.Codigo == null)
                        {
                            infoTarjet.Codigo = "";
                        }

                    }
                    // The reader is closed before any further command runs on the same connection,
                    // because MySqlConnection allows only one open reader at a time.
                    reader.Close();
                    reader = null;
                }
            }
            catch (Exception ex)
            {
                // A read failure only disables this table's comparison. The connection stays open,
                // and TER_TarjetasNombre is still processed below.
                tarjetasTER = null;
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción controlada leyendo la información de las tarjetas de la BD interna del terminal "), "Excepción controlada leyendo la información de las tarjetas de la BD interna del terminal ");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
            }

            // Comparamos la información sobre las tarjetas disponibles en el SW y el terminal
            // Están las tarjetas que terminal tienen pero no deberían estar o bien no tienen los permisos correctos
            // Están las tarjetas que terminal deberían de tener pero no las tiene o bien no tienen los permisos correctos
            if (tarjetasTER != null)
            {
                // These counters feed the summary message for this table only. The second table
                // declares its own set.
                int numErrores = 0;
                int numInserts = 0;
                int numUpdate = 0;
                int numDelete = 0;
                int numErrDelete = 0;

                // Each entry of the caller's list is matched against the terminal rows by Codigo,
                // using ordinal, case-sensitive string equality.
                foreach (InfoTarjeta tarjetaSW in tarjetasSW)
                {

                    // Any failed insert or update ends the whole method. The catch below returns
                    // false.
                    try
                    {
                        //Obtenemos la tarjeta terminal que se corresponde con la procesada en el SW
                        InfoTarjeta tarjetaTER = tarjetasTER.FirstOrDefault(x => x.Codigo == tarjetaSW.Codigo);

                        // No terminal row has this code, so a new row is inserted.
                        if (tarjetaTER == null)
                        {
                            //Es una tarjeta nueva, habría que insertarla en la BD terminal
                            using (MySqlCommand comandoInsertar = new MySqlCommand(string.Format("INSERT INTO TER_TarjetasAtencion ( Tag , Tipo ) VALUES ( @Tag , {0})", tarjetaSW.IdFuncion), con))
                            {
                                // Tag is sent as a parameter, with null turned into an empty
                                // string. IdFuncion is an int, so it is formatted straight into
                                // the SQL text.
                                comandoInsertar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");

                                comandoInsertar.ExecuteNonQuery();
                                numInserts++;
                            }
                            // Skips the processed flag and the comparison, because no loaded
                            // terminal row exists for a new card.
                            continue;

                        }

                        // Marking the row processed keeps it out of the delete pass, whether or
                        // not it is updated next.
                        tarjetaTER.Procesado = true;

                        // Only Tipo is compared here. For example, SW code "A1" with IdFuncion 3
                        // against terminal row "A1" with Tipo 3 is left alone, while Tipo 2
                        // triggers the UPDATE below.
                        if (tarjetaSW.IdFuncion == tarjetaTER.IdFuncion)
                        {
                            //El dato seria identico por lo que no hacemos nada
                            continue;
                        }

                        // el dato es diferente por lo que habría que actualizar el dato
                        using (MySqlCommand comandoActualizar = new MySqlCommand(string.Format("UPDATE TER_TarjetasAtencion SET Tipo = {0} WHERE Tag = @Tag ", tarjetaSW.IdFuncion), con))
                        {
                            // The row is located by Tag, and Tipo is overwritten with the list's
                            // IdFuncion.
                            comandoActualizar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
                            comandoActualizar.ExecuteNonQuery();
                            numUpdate++;
                        }



                    }
                    catch (Exception ex)
                    {
                        // Rows already inserted or updated before this failure stay as they are.
                        // The deletions and the whole TER_TarjetasNombre pass are skipped.
                        numErrores++;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción actualizando la la informacion de la tabla TER_TarjetasAtencion de la BD interna del terminal"), "Excepción controlada actualizando la la informacion de la tabla TER_TarjetasAtencion de la BD interna del terminal");
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Cancelada la actualización de las tarjetas en la BD interna del terminal"), "Cancelada la actualización de las tarjetas en la BD interna del terminal");
                        // The connection is closed here because this return bypasses the Close at
                        // the end of the method.
                        con.Close();
                        return false;//cancelar el proceso en caso de errores
                    }

                }

                //Recorremos aquellas tarjetas en terminal que no han sido procesadas, estas tarjetas, han dejado de tener permisos por lo tanto
                // hay que eliminarlas

                foreach (InfoTarjeta tarjetaNOK in tarjetasTER.Where(x => x.Procesado == false))
                {
                    // Unlike inserts and updates, a failed delete is only counted in numErrDelete,
                    // and the loop goes on to the next row.
                    try
                    {
                        // Deletes every row with this Tag, which covers terminal codes that no
                        // list entry matched.
                        using (MySqlCommand comandoBorrar = new MySqlCommand("DELETE FROM TER_TarjetasAtencion WHERE Tag = @Tag ", con))
                        {
                            comandoBorrar.Parameters.AddWithValue("@Tag", tarjetaNOK.Codigo ?? "");

                            comandoBorrar.ExecuteNonQuery();
                            numDelete++;
                        }

                    }
                    catch (Exception ex)
                    {
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción eliminando tarjetas sin permisos de la tabla TER_TarjetasAtencion de la BD interna del terminal"), "Excepción eliminando tarjetas sin permisos de la tabla TER_TarjetasAtencion de la BD interna del terminal");
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                        numErrDelete++;

                    }
                }

                // The id is taken from the unformatted template, so it stays the same whatever the
                // counts are. For example, 2 inserts, 1 update and 3 deletes with no errors give
                // "0 Errores actualizando - 0 Errores eliminando - 1 modificadas - 2 insertadas -
                // 3 eliminadas ...".
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, FIDMensajes.GetId("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas tarjetas de la BD interna del terminal"),
                    string.Format("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas tarjetas de la BD interna del terminal", numErrores, numErrDelete, numUpdate, numInserts, numDelete));


                // At this point numErrores is always 0, because an insert or update failure has
                // already returned. Only deletion errors can lead to the error message for this
                // table.
                if (numErrores != 0 || numErrDelete != 0)
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Finaliza con errores la actualización de las tarjetas en la BD interna del terminal"), "Finaliza con errores la actualización de las tarjetas en la BD interna del terminal");
                }
                else
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, FIDMensajes.GetId("Finaliza correctamente la actualización de las tarjetas en la BD interna del terminal"), "Finaliza correctamente la actualización de las tarjetas en la BD interna del terminal");
                }
            }
            #endregion



            #region Tablas TER_TarjetasNombre
            //Obtenemos todas las tarjetas con trabajadores definidos
            try
            {
                // This pass runs even if reading TER_TarjetasAtencion failed, as long as the
                // connection opened.
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, FIDMensajes.GetId("Se inicia la actualizacion de la informacion de las personas con tarjeta en la BD interna del terminal"), "Se inicia la actualizacion de la informacion de las personas con tarjeta en la BD interna del terminal");
                // The column order here fixes the ordinals read below: 0 Tag, 1 Nombre, 2 PIN, 3
                // Permisos, 4 Tipo, 5 ID.
                using (MySqlCommand mySqlCommand = new MySqlCommand("SELECT Tag , Nombre , PIN , Permisos , Tipo , ID FROM TER_TarjetasNombre", con))
                {
                    reader = mySqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        InfoTarjeta infoTarjet = new InfoTarjeta();
                        tarjetasTERDataNames.Add(infoTarjet);

                        // Column-to-field mapping: Nombre goes to Trabajador, Permisos to
                        // IdPermisos, Tipo to IdFuncion, and ID to IdTrabajador. The same mapping
                        // is used by the INSERT and UPDATE below.
                        infoTarjet.Codigo = reader.GetString(0);
                        infoTarjet.Trabajador = reader.GetString(1);
                        infoTarjet.PIN = reader.GetString(2);
                        infoTarjet.IdPermisos = reader.GetInt32(3);
                        infoTarjet.IdFuncion = reader.GetInt32(4);
                        infoTarjet.IdTrabajador = reader.GetInt32(5);

                        if (infoTarjet.Codigo == null)
                        {
                            infoTarjet.Codigo = "";
                        }
                        if (infoTarjet.Trabajador == null)
                        {
                            infoTarjet.Trabajador = "";
                        }
                        if (infoTarjet.PIN == null)
                        {
                            infoTarjet.PIN = "";
                        }
                        // As in the first table, this flag decides which rows the delete pass
                        // removes.
                        infoTarjet.Procesado = false; //marcamos la tarjeta como no procesada.

                    }
                    // Closed so that the following INSERT, UPDATE and DELETE commands can run on
                    // this connection.
                    reader.Close();
                    reader = null;
                }
            }
            catch (Exception ex)
            {
                // A read failure skips only the comparison for this table. The method still closes
                // the connection and returns true.
                tarjetasTERDataNames = null;
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción controlada leyendo la la información sobre personas con tarjeta de la BD interna del terminal"), "Excepción controlada leyendo la la información sobre personas con tarjeta de la BD interna del terminal");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
            }

            // Comparamos la información sobre las tarjetas disponibles en el SW y el terminal
            // Están las tarjetas que terminal tienen pero no deberían estar o bien no tienen los permisos correctos
            // Están las tarjetas que terminal deberían de tener pero no las tiene o bien no tienen los permisos correctos
            if (tarjetasTERDataNames != null)
            {
                int numErrores = 0;
                int numInserts = 0;
                int numUpdate = 0;
                int numDelete = 0;
                int numErrDelete = 0;

                // Same matching by Codigo as the first table, but against the TER_TarjetasNombre
                // rows.
                foreach (InfoTarjeta tarjetaSW in tarjetasSW)
                {

                    // Here a failed insert or update is counted in numErrores, and the loop
                    // continues with the next card instead of ending the method.
                    try
                    {
                        //Obtenemos la tarjeta terminal que se corresponde con la procesada en el SW
                        InfoTarjeta tarjetaTER = tarjetasTERDataNames.FirstOrDefault(x => x.Codigo == tarjetaSW.Codigo);

                        // The three integer fields are formatted into the SQL text, while the
                        // three strings go in as parameters, with null turned into an empty
                        // string.
                        if (tarjetaTER == null)
                        {
                            //Es una tarjeta nueva, habría que insertarla en la BD terminal
                            using (MySqlCommand comandoInsertar = new
                                MySqlCommand(string.Format("INSERT INTO TER_TarjetasNombre ( Tag , Nombre , PIN , Permisos , Tipo , ID ) VALUES ( @Tag , @Nombre , @PIN , {0} , {1} , {2})",
                                tarjetaSW.IdPermisos, tarjetaSW.IdFuncion, tarjetaSW.IdTrabajador), con))
                            {
                                comandoInsertar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
                                comandoInsertar.Parameters.AddWithValue("@Nombre", tarjetaSW.Trabajador ?? "");
                                comandoInsertar.Parameters.AddWithValue("@PIN", tarjetaSW.PIN ?? "");

                                comandoInsertar.ExecuteNonQuery();
                                numInserts++;
                            }
                            continue;

                        }

                        // Marked before the comparison, so a matched row is never deleted even if
                        // its update later fails.
                        tarjetaTER.Procesado = true;

                        // All five data fields must be equal to skip the row, and the strings are
                        // compared ordinally and case-sensitively. For example, the same tag with
                        // PIN "1234" against "1235" triggers an UPDATE of every column.
                        if (tarjetaSW.Trabajador == tarjetaTER.Trabajador &&
                            tarjetaSW.PIN == tarjetaTER.PIN &&
                            tarjetaSW.IdFuncion == tarjetaTER.IdFuncion &&
                            tarjetaSW.IdPermisos == tarjetaTER.IdPermisos &&
                            tarjetaSW.IdTrabajador == tarjetaTER.IdTrabajador)
                        {
                            //El dato seria identico por lo que no hacemos nada
                            continue;
                        }

                        // el dato es diferente por lo que habría que actualizar el dato
                        using (MySqlCommand comandoActualizar = new MySqlCommand(
                            string.Format("UPDATE TER_TarjetasNombre SET Nombre = @Nombre , PIN = @PIN , Permisos = {0} , Tipo = {1} , ID = {2} WHERE Tag = @Tag ",
                            tarjetaSW.IdPermisos, tarjetaSW.IdFuncion, tarjetaSW.IdTrabajador), con))
                        {
                            // Every data column is rewritten, not only the ones that differ. The
                            // row is located by Tag.
                            comandoActualizar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
                            comandoActualizar.Parameters.AddWithValue("@Nombre", tarjetaSW.Trabajador ?? "");
                            comandoActualizar.Parameters.AddWithValue("@PIN", tarjetaSW.PIN ?? "");
                            comandoActualizar.ExecuteNonQuery();
                            numUpdate++;
                        }



                    }
                    catch (Exception ex)
                    {
                        // The error is counted and logged, and the loop goes on to the next card.
                        numErrores++;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción actualizando la la informacion de la tabla TER_TarjetasAtencion de la BD interna del terminal"), "Excepción actualizando la la informacion de la tabla TER_TarjetasAtencion de la BD interna del terminal");
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);

                    }

                }

                //Recorremos aquellas tarjetas en terminal que no han sido procesadas, estas tarjetas, han dejado de tener permisos por lo tanto
                // hay que eliminarlas

                foreach (InfoTarjeta tarjetaNOK in tarjetasTERDataNames.Where(x => x.Procesado == false))
                {
                    // A failed delete is counted separately from insert and update errors, and the
                    // loop continues.
                    try
                    {
                        using (MySqlCommand comandoBorrar = new MySqlCommand("DELETE FROM TER_TarjetasNombre WHERE Tag = @Tag ", con))
                        {
                            comandoBorrar.Parameters.AddWithValue("@Tag", tarjetaNOK.Codigo ?? "");

                            comandoBorrar.ExecuteNonQuery();
                            numDelete++;
                        }

                    }
                    catch (Exception ex)
                    {
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción eliminando tarjetas sin permisos de la tabla TER_TarjetasNombre de la BD interna del terminal"), "Excepción eliminando tarjetas sin permisos de la tabla TER_TarjetasNombre de la BD interna del terminal");
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                        numErrDelete++;

                    }
                }

                // The summary uses the same template scheme as the first table. Here both
                // numErrores and numErrDelete can be non-zero.
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, FIDMensajes.GetId("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas personas con tarjetas de la BD interna del terminal"),
                    string.Format("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas personas con tarjetas de la BD interna del terminal", numErrores, numErrDelete, numUpdate, numInserts, numDelete));

                if (numErrores != 0 || numErrDelete != 0)
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Finaliza con errores la actualización de las personas con tarjeta en la BD interna del terminal"), "Finaliza con errores la actualización de las personas con tarjeta en la BD interna del terminal");
                }
                else
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, FIDMensajes.GetId("Finaliza correctamente la actualización de las personas con tarjeta en la BD interna del terminal"), "Finaliza correctamente la actualización de las personas con tarjeta en la BD interna del terminal");
                }
            }

            #endregion

            // The normal exit path. It is also reached when one or both table reads failed.
            con.Close();

            // Returns true even when rows failed to update or delete, or a read failed. Those
            // problems show up only in the messages.
            return true;

        }


        /// <summary>
        /// Eliminar la información de las tarjetas y sus permisos
        /// </summary>
        bool EliminarTarjetas()
        {
          

            // Declared outside the try block so that the catch can close a connection that was
            // created but failed to open.
            MySqlConnection con = null;

            // Se abre una conexión con MYSQL usando para ello una cadena de conexión
            try
            {
                // Uses the same connection string as ConfigurarTarjetas.
                con = new MySqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", _Terminal.BDDireccionIP, "nex", "user", "PASSWORD_PLACEHOLDER"));
                con.Open();
            }
            catch (Exception ex)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción controlada al establecer la conexión con la BD interna del terminal para configurar las tarjeta"), "Excepción controlada al establecer la conexión con la BD interna del terminal para configurar las tarjeta");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                if (con != null)
                {
                    con.Close();
                }
                // Returns false, and neither table has been touched.
                return false;


            }

            // When the flag is off, nothing is deleted and the method returns true.
            if (_Terminal.EliminarTarjetas)
            {
                try
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, FIDMensajes.GetId("Por configuración del servicio se eliminan las tarjetas de la BD interna "),
                        "Por configuración del servicio se eliminan las tarjetas de la BD interna ");

                    // TER_TarjetasAtencion is emptied first. If that DELETE throws,
                    // TER_TarjetasNombre is left as it was.
                    using (MySqlCommand comandoBorrar = new
                        MySqlCommand("DELETE FROM TER_TarjetasAtencion", con))
                    {
                        comandoBorrar.ExecuteNonQuery();
                    }
                    using (MySqlCommand comandoBorrar = new
MySqlCommand("DELETE FROM TER_TarjetasNombre ", con))
                    {
                        comandoBorrar.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // Either DELETE failing leads here. The method logs the exception and a
                    // cancellation message, closes the connection and returns false.
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Excepción controlada eliminando las las tarjetas de la BD interna del terminal "), "Excepción controlada eliminando las las tarjetas de la BD interna del terminal ");
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.Message), ex.Message);
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId(ex.StackTrace), ex.StackTrace);
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, FIDMensajes.GetId("Cancelada la actualización por error de las tarjetas en la BD interna del terminal"), "Cancelada la actualización por error de las tarjetas en la BD interna del terminal");
                    con.Close();
                    return false;
                }
                con.Close();

            }


            // True means either both tables were emptied or the flag was off.
            return true;
        }

        public EstadoGestionarTarjetas(TerminalIP terminal) : base(terminal)
        {
        }

        public override void Activar()
        {
            base.Activar();
        }

        /// <summary>
        /// The whole job runs in a single tick. The state is left right after that tick, whatever
        /// the outcome.
        /// </summary>
        protected override void MetodoPeriodicoExt()
        {
            bool resultado;
            // When the flag is set, the tables are only emptied and no sync with the card list
            // takes place.
            if (_Terminal.EliminarTarjetas)
            {
                resultado = EliminarTarjetas();
            }
            else
            {
                // The sync itself is performed by _Terminal.ConfigurarTarjetas.
                resultado = _Terminal.ConfigurarTarjetas();
            }

            // Success moves to the next state. Failure goes to the error state with a fixed
            // description.
            if (resultado)
            {
                CambiarEstado();
                return;
            }
            CambiarEstadoError("Error configurando la información de las tarjetas");
        }

        /// <summary>
        /// Procesa el mensaje recibido
        /// </summary>
        /// <param name="bRecepcion"></param>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Any UDP message is unexpected here. It is logged twice, raw and as text, and the
            // state is not changed.
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error,
               FIDMensajes.GetId("Recibido UDP en gestionando tarjetas"), false, "Recibido UDP en gestionando tarjetas", bRecepcion);

            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error,
               FIDMensajes.GetId("Recibido UDP en gestionando tarjetas"), "Recibido UDP en gestionando tarjetas");
        }

        public override void Desactivar()
        {
            base.Desactivar();
        }

        public override string DescripcionAccion
        {
            get
            {
                return "configuración de las taretas";
            }
        }


    }
}
