/*
 * Synchronises the terminal's internal MySQL database with the configuration held by the
 * management side, for two kinds of data: cards and PINs, and coding reasons with their images.
 * Each public method follows the same pattern: it reads the current rows from the terminal,
 * compares them with the desired list, and then inserts, updates or deletes rows until the two
 * match. Cards and PINs come from GetTarjetas and GetPines on this same class, while coding
 * reasons are passed in by the caller. When something may have changed, an
 * EventoRecargarConfiguracionTerminal carrying this terminal's Identificador is sent through
 * ServicioConfiguracion so the terminal reloads. Progress and errors go to InterfazMensajeTexto,
 * and each configuring method returns false when it aborts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using MySql.Data.MySqlClient;

using PAComun.Clases;

using static PGNucleo.Utilidades;

namespace NewServicioConfiguracionIPLib
{
	public partial class TerminalIP
	{
		/// <summary>
		/// FormatoImagen value that makes the image insert write '1' in the Jpeg column; any other
		/// format writes '0'.
		/// </summary>
		private const int FormatoImagenJpeg = 4;

		#region Metodos publicos

		/// <summary>
		/// Reconciles two tables against the card list and PIN list: TER_TarjetasAtencion (Tag,
		/// Tipo) and TER_TarjetasNombre (one row per person with a card or PIN). It returns false
		/// if the connection fails, either table read fails, or something escapes to the outer
		/// catch. Errors on individual rows are only logged and counted, and processing moves on to
		/// the next row.
		/// </summary>
		public bool ConfigurarTarjetas()
		{
			bool resultado = true;
			try
			{
				// Vamos al terminal y nos traemos las tarjetas configuradas
				List<InfoTarjeta> tarjetasSW = this.GetTarjetas();
				// The PINs are used only in the TER_TarjetasNombre phase; TER_TarjetasAtencion is
				// driven by cards alone.
				List<InfoPIN> pinesSW = this.GetPines();
				// Set by either phase; decides whether the reload event is sent at the end.
				bool lSeHaModificado = false;

				MySqlConnection sqlConexion = null;
				MySqlDataReader sqlDataReader = null;
				List<InfoTarjeta> tarjetasEnHW = new List<InfoTarjeta>();
				List<InfoTarjeta> personasConTarjetas = new List<InfoTarjeta>();
				try
				{
					// The catalog and account are fixed, and only the host (BDDireccionIP) changes
					// per terminal. Connect Timeout is in seconds, so opening the connection can
					// block for up to five minutes.
					sqlConexion = new MySqlConnection(String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};" + "Connect Timeout=300", this.BDDireccionIP, "nex", "user", "<password>"));
					sqlConexion.Open();
				}
				catch (Exception exception)
				{
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xFBDAFFAE, "Excepción controlada al establecer la conexión con la BD interna del terminal para confiurar las tarjeta");
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xFBDAFFAE, exception.Message);
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xFBDAFFAE, exception.StackTrace);
					// Reached when the constructor succeeded but Open threw; closes the half-built
					// connection before returning false.
					if (sqlConexion != null) { sqlConexion.Close(); }
					resultado = false;
					return resultado;
				}

				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 0x1ABC4552, "Se inicia la actualización de las tarjetas en la BD interna del terminal");
				try
				{
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 0x16647522, "Leyendo información de las tarjetas incluidas en la BD del terminal");
					// Loads every existing row into tarjetasEnHW. Each one starts with Procesado
					// false, and whatever stays false after the matching loop is deleted.
					using (MySqlCommand comando = new MySqlCommand("SELECT Tag , Tipo FROM TER_TarjetasAtencion", sqlConexion))
					{
						sqlDataReader = comando.ExecuteReader();
						while (sqlDataReader.Read())
						{
							InfoTarjeta tarjeta = new InfoTarjeta();
							tarjetasEnHW.Add(tarjeta);
							tarjeta.Codigo = sqlDataReader.GetString(0);
							tarjeta.IdFuncion = sqlDataReader.GetInt32(1);
							tarjeta.Procesado = false; // Esto se utilizara para dar de baja las tarjetas que ya no estas configuradas

							// Normalises the code to a non-null string so the == matching below
							// compares string values.
							if (String.IsNullOrEmpty(tarjeta.Codigo)) { tarjeta.Codigo = ""; }
						}
						sqlDataReader.Close();
						sqlDataReader = null;
					}
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 0xDEFA7000, "Leida toda la información de las tarjetas incluidas en la BD del terminal");
				}
				catch (Exception exception)
				{
					tarjetasEnHW = null;
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x000889A3, "Excepción controlada leyendo la información de las tarjetas de la BD interna del terminal ");
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x000889A3, exception.Message);
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x000889A3, exception.StackTrace);
					resultado = false;
					return resultado;
				}

				// The read's catch returns, so the code gets here with a list, which may be empty.
				// On an empty list every software card is inserted and nothing is deleted.
				if (tarjetasEnHW != null)
				{   // Hay tarjetas que configurar

					int lErroresModificara = 0;
					int lErroresEliminar = 0;
					int lModificadas = 0;
					int lInsertadas = 0;
					int lEliminadas = 0;

					foreach (InfoTarjeta tarjetaSW in tarjetasSW)
					{
						try
						{
							// Matches by Tag code with string equality; if the table holds
							// duplicate tags, only the first is considered. Example: SW card "A1"
							// with IdFuncion 2 and HW row "A1" with Tipo 1 gives an update. A SW
							// card "B2" with no HW row gives an insert. A HW row "C3" that no SW
							// card matches keeps Procesado false and is deleted below.
							InfoTarjeta tarjetaEnHW = tarjetasEnHW.FirstOrDefault(x => x.Codigo == tarjetaSW.Codigo);
							if (tarjetaEnHW == null)
							{   // La tarjeta no esta definida en la base de datos. Hay que dar de alta
								using (MySqlCommand comandoInsertar = new MySqlCommand("INSERT INTO TER_TarjetasAtencion " + " ( Tag , Tipo )" + " VALUES ( @Tag , @Tipo )", sqlConexion))
								{
									comandoInsertar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
									comandoInsertar.Parameters.AddWithValue("@Tipo", tarjetaSW.IdFuncion);
									comandoInsertar.ExecuteNonQuery();
									lInsertadas++;
								}
								lErroresModificara = 0;
							}
							else
							{    // Es una configuracion que ya estaba antes en el terminal. Marcamos para no eliminar
								// Siempre ... por las dudas
								tarjetaEnHW.Procesado = true;
								if (tarjetaSW.IdFuncion != tarjetaEnHW.IdFuncion)
								{   // Hay cambios en la configuración con lo que hay que modificar
									using (MySqlCommand comandoActualizar = new MySqlCommand("UPDATE TER_TarjetasAtencion " + "SET Tipo = @Tipo " + "WHERE Tag = @Tag ", sqlConexion))
									{
										comandoActualizar.Parameters.AddWithValue("@Tipo", tarjetaSW.IdFuncion);
										comandoActualizar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
										comandoActualizar.ExecuteNonQuery();
										lModificadas++;
									}
									lErroresModificara = 0;
								}
							}
						}
						catch (Exception exception)
						{
							lErroresModificara++;
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x110889A0, String.Format("Excepción controlada actualizando la la informacion de la tarjeta {0} en TER_TArjetasAtencion", tarjetaSW.Codigo));
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x110889A0, exception.Message);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x110889A0, exception.StackTrace);
							lErroresModificara++;
						}
					}  // Fin de  "foreach (InfoTarjeta tarjetaSW in tarjetasSW)"

					// Recorro la lista de tarjetas configuradas en el HW
					// y me quedo las marcadas por era por que no estaban en el sw
					var _tarjetasEliminar = tarjetasEnHW.Where(x => x.Procesado == false);
					foreach (InfoTarjeta _t in _tarjetasEliminar)
					{
						try
						{
							// Deletes by Tag only, so every row sharing that tag is removed in one
							// statement.
							using (MySqlCommand comando = new MySqlCommand("DELETE FROM TER_TarjetasAtencion " + "WHERE Tag = @Tag ", sqlConexion))
							{
								comando.Parameters.AddWithValue("@Tag", _t.Codigo ?? "");
								comando.ExecuteNonQuery();
								lEliminadas++;
							}
						}
						catch (Exception exception)
						{
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x8451FEAD, String.Format("Excepción eliminando la tarjeta {0} sin permisos de la tabla TER_TarjetasAtencion de la BD interna del terminal", _t.Codigo));
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x8451FEAD, exception.Message);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x8451FEAD, exception.StackTrace);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 0x8451FEAD, "Continua el proceso de programacion del resto de tarjetas");
							lErroresEliminar++;
						}
					}

					// Summary of this phase's counters; they are separate from those of the
					// TER_TarjetasNombre phase below.
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x2C0889A1, String.Format("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas tarjetas de la BD interna del terminal", lErroresModificara, lErroresEliminar, lModificadas, lInsertadas, lEliminadas));
					if ((lErroresModificara != 0) || (lErroresEliminar != 0))
					{
						this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xFF080A98, "Finaliza con errores la actualización de las tarjetas en la BD interna del terminal");
					}
					else
					{
						this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x0AB52112, "Finaliza correctamente la actualización de las tarjetas en la BD interna del terminal");
					}

					if (lEliminadas >= 0 || lInsertadas > 0 || lModificadas > 0) { lSeHaModificado |= true; }

				} // Fin de if (tarjetasEnHW != null)


				// A partir de la v1.1.4 hay que pasarle también la informacion de PIN que accederian


				try
				{
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 0x3501FEAD, "Se inicia la actualizacion de la informacion de las personas con tarjeta y/o PIN en la BD interna del terminal");
					// Second phase: the person table, read the same way, with Procesado false
					// marking candidates for deletion.
					using (MySqlCommand comando = new MySqlCommand("SELECT Tag , Nombre , PIN , Permisos , Tipo , ID FROM TER_TarjetasNombre", sqlConexion))
					{
						sqlDataReader = comando.ExecuteReader();
						while (sqlDataReader.Read())
						{
							InfoTarjeta tarjeta = new InfoTarjeta();
							personasConTarjetas.Add(tarjeta);
							tarjeta.Codigo = sqlDataReader.GetString(0);
							tarjeta.Trabajador = sqlDataReader.GetString(1);
							tarjeta.PIN = sqlDataReader.GetString(2);
							tarjeta.IdPermisos = sqlDataReader.GetInt32(3);
							tarjeta.IdFuncion = sqlDataReader.GetInt32(4);
							tarjeta.IdTrabajador = sqlDataReader.GetInt32(5);

							if (String.IsNullOrEmpty(tarjeta.Codigo)) { tarjeta.Codigo = ""; }
							if (String.IsNullOrEmpty(tarjeta.Trabajador)) { tarjeta.Trabajador = ""; }
							// Empty-string normalisation lets the name and PIN comparisons below
							// work with == on strings.
							if (String.IsNullOrEmpty(tarjeta.PIN)) { tarjeta.PIN = ""; }
							tarjeta.Procesado = false; // Esto se utilizara para dar de baja las personas con tarjeta que ya no estan

						}
						sqlDataReader.Close();
						sqlDataReader = null;
					}
				}
				catch (Exception exception)
				{
					personasConTarjetas = null;
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x7629601D, "Excepción controlada leyendo la la información sobre personas con tarjeta y/o PIN de la BD interna del terminal");
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x7629601D, exception.Message);
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x7629601D, exception.StackTrace);
					resultado = false;
					return resultado;
				}

				// As in the first phase, the catch above returns, so a list is present here.
				if (personasConTarjetas != null)
				{   // Hay tarjetas que configurar

					int lErroresModificara = 0;
					int lErroresEliminar = 0;
					int lModificadas = 0;
					int lInsertadas = 0;
					int lEliminadas = 0;

					foreach (InfoTarjeta tarjetaSW in tarjetasSW)
					{
						try
						{
							// Card pass: matches by Tag only. Rows inserted earlier in this run
							// are not added to personasConTarjetas, so they are never matched
							// again in this run.
							InfoTarjeta tarjetaEnHW = personasConTarjetas.FirstOrDefault(x => x.Codigo == tarjetaSW.Codigo);
							if (tarjetaEnHW == null)
							{   // La tarjeta no esta definida en la base de datos. Hay que dar de alta
								using (MySqlCommand comandoInsertar = new MySqlCommand("INSERT INTO TER_TarjetasNombre " + " ( Tag , Nombre , PIN , Permisos , Tipo , ID )" + " VALUES ( @Tag , @Nombre , @PIN , @Permisos , @Tipo , @ID )", sqlConexion))
								{
									comandoInsertar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
									comandoInsertar.Parameters.AddWithValue("@Nombre", tarjetaSW.Trabajador ?? "");
									comandoInsertar.Parameters.AddWithValue("@PIN", tarjetaSW.PIN ?? "");
									comandoInsertar.Parameters.AddWithValue("@Permisos", tarjetaSW.IdPermisos);
									comandoInsertar.Parameters.AddWithValue("@Tipo", tarjetaSW.IdFuncion);
									comandoInsertar.Parameters.AddWithValue("@ID", tarjetaSW.IdTrabajador);
									comandoInsertar.ExecuteNonQuery();
									lInsertadas++;
								}
								lErroresModificara = 0;
							}
							else
							{    // Es una configuracion que ya estaba antes en el terminal. Marcamos para no eliminar
								// Siempre ... por las dudas
								tarjetaEnHW.Procesado = true;
								// Any difference in name, PIN, function, permissions or worker ID
								// rewrites the whole row, keyed by Tag.
								if ((tarjetaSW.Trabajador != tarjetaEnHW.Trabajador) || (tarjetaSW.PIN != tarjetaEnHW.PIN) || (tarjetaSW.IdFuncion != tarjetaEnHW.IdFuncion) || (tarjetaSW.IdPermisos != tarjetaEnHW.IdPermisos) || (tarjetaSW.IdTrabajador != tarjetaEnHW.IdTrabajador))
								{   // Hay cambios en la configuración con lo que hay que modificar
									using (MySqlCommand comandoActualizar = new MySqlCommand("UPDATE TER_TarjetasNombre " + "SET Nombre = @Nombre , PIN = @PIN , Permisos = @Permisos , Tipo = @Tipo , ID = @ID " + "WHERE Tag = @Tag ", sqlConexion))
									{
										comandoActualizar.Parameters.AddWithValue("@Tag", tarjetaSW.Codigo ?? "");
										comandoActualizar.Parameters.AddWithValue("@Nombre", tarjetaSW.Trabajador ?? "");
										comandoActualizar.Parameters.AddWithValue("@PIN", tarjetaSW.PIN ?? "");
										comandoActualizar.Parameters.AddWithValue("@Permisos", tarjetaSW.IdPermisos);
										comandoActualizar.Parameters.AddWithValue("@Tipo", tarjetaSW.IdFuncion);
										comandoActualizar.Parameters.AddWithValue("@ID", tarjetaSW.IdTrabajador);
										comandoActualizar.ExecuteNonQuery();
										lModificadas++;
									}
									lErroresModificara = 0;
								}
							}
						}
						catch (Exception exception)
						{
							lErroresModificara++;
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, String.Format("Excepción actualizando la la informacion de la tarjeta {0} en  la tabla TER_TarjetasAtencion de la BD interna del terminal", tarjetaSW.Codigo));
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, exception.Message);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, exception.StackTrace);

						}
					}  // Fin de  "foreach (InfoTarjeta tarjetaSW in tarjetasSW)"

					// PIN pass: matches by PIN value alone against every row read from the table,
					// card rows included. A card row whose PIN equals a software PIN is therefore
					// marked as processed here as well.
					foreach (InfoPIN pinSW in pinesSW)
					{
						try
						{
							InfoTarjeta tarjetaEnHW = personasConTarjetas.FirstOrDefault(x => x.PIN == pinSW.PIN);
							if (tarjetaEnHW == null)
							{   // La tarjeta no esta definida en la base de datos. Hay que dar de alta
								using (MySqlCommand comandoInsertar = new MySqlCommand("INSERT INTO TER_TarjetasNombre " + " ( Tag , Nombre , PIN , Permisos , Tipo , ID )" + " VALUES ( @Tag , @Nombre , @PIN , @Permisos , @Tipo , @ID )", sqlConexion))
								{
									// PIN-only entries are stored under this fixed Tag. The update
									// below and the deletion by Tag and PIN both depend on that
									// value.
									comandoInsertar.Parameters.AddWithValue("@Tag", "0000000000");
									comandoInsertar.Parameters.AddWithValue("@Nombre", pinSW.Trabajador ?? "");
									comandoInsertar.Parameters.AddWithValue("@PIN", pinSW.PIN ?? "");
									comandoInsertar.Parameters.AddWithValue("@Permisos", pinSW.IdPermisos);
									comandoInsertar.Parameters.AddWithValue("@Tipo", pinSW.IdFuncion);
									comandoInsertar.Parameters.AddWithValue("@ID", pinSW.Identificador);
									comandoInsertar.ExecuteNonQuery();
									lInsertadas++;
								}
								lErroresModificara = 0;
							}
							else
							{    // Es una configuracion que ya estaba antes en el terminal. Marcamos para no eliminar
								// Siempre ... por las dudas
								tarjetaEnHW.Procesado = true;
								// Only name, PIN, function and permissions are compared. A change
								// in Identificador alone does not trigger the update, so the ID
								// column keeps its old value.
								if ((pinSW.Trabajador != tarjetaEnHW.Trabajador) || (pinSW.PIN != tarjetaEnHW.PIN) || (pinSW.IdFuncion != tarjetaEnHW.IdFuncion) || (pinSW.IdPermisos != tarjetaEnHW.IdPermisos))
								{   // Hay cambios en la configuración con lo que hay que modificar
									// Keyed by PIN, so every row holding that PIN is rewritten and
									// given the fixed Tag.
									using (MySqlCommand comandoActualizar = new MySqlCommand("UPDATE TER_TarjetasNombre " + "SET Nombre = @Nombre , Permisos = @Permisos , Tipo = @Tipo , ID = @ID , Tag = '0000000000' " + "WHERE PIN = @PIN ", sqlConexion))
									{
										comandoActualizar.Parameters.AddWithValue("@PIN", pinSW.PIN ?? "");
										comandoActualizar.Parameters.AddWithValue("@Nombre", pinSW.Trabajador ?? "");
										comandoActualizar.Parameters.AddWithValue("@Permisos", pinSW.IdPermisos);
										comandoActualizar.Parameters.AddWithValue("@Tipo", pinSW.IdFuncion);
										comandoActualizar.Parameters.AddWithValue("@ID", pinSW.Identificador);
										comandoActualizar.ExecuteNonQuery();
										lModificadas++;
									}
									lErroresModificara = 0;
								}
							}
						}
						catch (Exception exception)
						{
							lErroresModificara++;
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, String.Format("Excepción actualizando la la informacion del PIN {0} de la tabla TER_TarjetasAtencion de la BD interna del terminal", pinSW.PIN));
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, exception.Message);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1270467A, exception.StackTrace);

						}
					}  // Fin de  "foreach (InfoPIN pinSW in pinesSW)"

					// Recorro la lista de tarjetas configuradas en el HW
					// y me quedo las marcadas por era por que no estaban en el sw
					var _tarjetasEliminar = personasConTarjetas.Where(x => x.Procesado == false);
					foreach (InfoTarjeta _t in _tarjetasEliminar)
					{
						try
						{
							// Rows are deleted by Tag and PIN, so PIN-only rows that share the
							// fixed Tag are removed one at a time.
							using (MySqlCommand comando = new MySqlCommand("DELETE FROM TER_TarjetasNombre " + "WHERE Tag = @Tag AND PIN = @PIN ", sqlConexion))
							{
								comando.Parameters.AddWithValue("@Tag", _t.Codigo ?? "");
								comando.Parameters.AddWithValue("@PIN", _t.PIN ?? "");
								comando.ExecuteNonQuery();
								lEliminadas++;
							}
						}
						catch (Exception exception)
						{
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xBA432781, String.Format("Excepción eliminando tarjeta {0}/PIN {1} sin permisos de la tabla TER_TarjetasNombre de la BD interna del terminal", _t.Codigo, _t.PIN));
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xBA432781, exception.Message);
							this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xBA432781, exception.StackTrace);
							lErroresEliminar++;
						}
					}

					// Summary of the TER_TarjetasNombre phase counters.
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x2374868A, String.Format("{0} Errores actualizando - {1} Errores eliminando - {2} modificadas - {3} insertadas - {4} eliminadas personas con tarjetas de la BD interna del terminal", lErroresModificara, lErroresEliminar, lModificadas, lInsertadas, lEliminadas));
					if ((lErroresModificara != 0) || (lErroresEliminar != 0))
					{
						this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x19812736, "Finaliza con errores la actualización de las personas con tarjeta/PIN en la BD interna del terminal");
					}
					else
					{
						this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x1000BADF, "Finaliza correctamente la actualización de las personas con tarjeta en la BD interna del terminal");
					}

					if (lEliminadas >= 0 || lInsertadas > 0 || lModificadas > 0) { lSeHaModificado |= true; }
				}  // Fin de  "if (personasConTarjetas != null)"

				// Closed before the reload event is sent, so the terminal reloads after all writes
				// have been issued.
				sqlConexion.Close();

				// Builds and sends the same event as RecargarConfiguracion, but logs a
				// card-specific message.
				if (lSeHaModificado)
				{
					EventoRecargarConfiguracionTerminal eventoGeneraFichero = new EventoRecargarConfiguracionTerminal();
					eventoGeneraFichero.IDRecurso = this.Identificador;
					this.ServicioConfiguracion.EnviarEvento(eventoGeneraFichero);
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x45229951, "Hay cambios en la configuración. Hay que recargar la informacíón sobre las tarjetas");
				}
			}
			catch (Exception exception)
			{
				// Catches failures from GetTarjetas, GetPines and any step not covered by an inner
				// try; only sets the result to false.
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, String.Format("Excepción no controlada actualizando la información de las tarjeta/PIN"));

				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, exception.Message);
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, exception.StackTrace);
				resultado = false;
			}
			return resultado;
		}


		/// <summary>
		/// Calls GetTarjetas and GetPines and discards their lists. It returns true unless one of
		/// them throws, in which case the error is logged and false is returned.
		/// </summary>
		public bool ConfigurarFuncionesTrabajador()
		{
			try
			{
				// Vamos al terminal y nos traemos las tarjetas configuradas
				this.GetTarjetas();
				this.GetPines();

				return true;
			}
			catch (Exception exception)
			{
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, String.Format("Excepción no controlada actualizando la información de las tarjeta/PIN"));

				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, exception.Message);
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x738756AA, exception.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Formats a nullable int for the SQL templates. A value becomes its digits, and null
		/// becomes the bare word null, which SQL reads as NULL. Example: 5 gives "5"; null gives
		/// "null".
		/// </summary>
		private static string ToString(int? valor)
		{
			if (valor != null) { return valor.ToString(); }
			else { return "null"; }
		}

		private static string ToParametroSQL(string valor)
		{
			// The text is escaped with MySqlHelper.EscapeString and wrapped in single quotes. Both
			// null and "" become SQL NULL, so an empty Texto or Parametros is stored as NULL
			// rather than as an empty string.
			if (!string.IsNullOrEmpty(valor)) { return "'" + MySqlHelper.EscapeString(valor) + "'"; }
			else { return "null"; }
		}

		private static string ToParametroSQL(int? valor)
		{
			// Same mapping as ToString(int?), used here for the icon code column.
			if (valor == null) { return "null"; }
			else { return valor.ToString(); }
		}

		//  v1.1.6 Codificacion
		public virtual bool ConfigurarMotivosCodificacion(List<MotivoCodificacion> motivosCodificacionSW)
		{
			// Opens its own connection and loads the coding reasons on the terminal. It splits the
			// given list into reasons to insert, to modify and to delete, then runs the deletes,
			// inserts and updates in that order as literal SQL built from templates. No
			// transaction is used, so the first exception stops the run while the statements
			// already executed stay applied. The result is then false, and RecargarConfiguracion
			// is called only when the three counts are not all zero.
			using (MySqlConnection sqlConexion = new MySqlConnection())
			{
				bool resultado = true;

				try
				{
					string cadenaConexion = String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};" + "Connect Timeout=300", this.BDDireccionIP, "nex", "user", "<password>");
					sqlConexion.ConnectionString = cadenaConexion;

					sqlConexion.Open();

					// Leemos la configuracion hardware de los motivos de codificacion
					List<MotivoCodificacion> motivosCodificacionsHW = this.GetMotivosConfiguracionHW(sqlConexion);
					List<MotivoCodificacion> motivosCodificacionsHWModificar = new List<MotivoCodificacion>();
					List<MotivoCodificacion> motivosCodificacionsHWInsertar = new List<MotivoCodificacion>();

					foreach (MotivoCodificacion motivoCodificacionSW in motivosCodificacionSW)
					{
						// Matched by Identificador. Example: HW holds {1,2,3} and SW holds {2,4}.
						// Then 2 is compared with EsIgual, 4 goes to the insert list, and 1 and 3
						// are left for deletion.
						MotivoCodificacion motivoCodificacionHW = motivosCodificacionsHW.FirstOrDefault(x => x.Identificador == motivoCodificacionSW.Identificador);
						if (motivoCodificacionHW == null)
						{   // Hay que dar de alta este motivo
							motivosCodificacionsHWInsertar.Add(motivoCodificacionSW);
						}
						else
						{   // Lo extraemos de la lista
							// Removing each match here is what leaves exactly the unmatched
							// terminal reasons in the list once the loop ends.
							motivosCodificacionsHW.Remove(motivoCodificacionHW);
							if (!motivoCodificacionHW.EsIgual(motivoCodificacionSW))
							{   // Hay que modificar en linea, a pelo
								motivosCodificacionsHWModificar.Add(motivoCodificacionSW);
							}
						}
					}

					// This is the same list object, not a copy: the leftovers after matching.
					List<MotivoCodificacion> motivosCodificacionsHWEliminar = motivosCodificacionsHW;

					String plantillaEliminar = "DELETE FROM TER_MotivosCodificacionEx WHERE ID = {0}";
					String plantillaEliminarImagen = "DELETE FROM TER_ImagenMotivos WHERE IDMotivo = {0}";
					// Values are placed into the text by String.Format. Strings go through
					// ToParametroSQL, which escapes and quotes them; numbers and nullable numbers
					// appear bare, with null for missing values.
					String plantillaInsertar = "INSERT INTO TER_MotivosCodificacionEx " + " ( ID , IdPadre , Texto , Tipo , MascaraTiposPer , Prioridad , PermitirVacio , Parametros , IconoNX0389 )" + " VALUES ( {0} , {1} , {2} , {3} , {4} , {5} , {6} , {7} , {8} )";
					// The 0x prefix makes the image a hexadecimal literal, so the text from
					// GetImagenToString is placed directly after it. The third value fills the
					// Jpeg column.
					String plantillaInsertarImagen = "INSERT INTO TER_ImagenMotivos " + " ( IDMotivo , Img , Jpeg)" + " VALUES ( {0} , 0x{1} , {2} )";
					String plantillaModificar = "UPDATE TER_MotivosCodificacionEx " + " SET IdPadre = {1} , Texto = {2} , Tipo = {3} , MascaraTiposPer = {4} , Prioridad = {5} , PermitirVacio = {6} , Parametros = {7} " + " , IconoNX0389 = {8}" +
																					" WHERE ID = {0}";

					// Counted before the loops run; the counts feed the final message and the
					// decision to reload.
					Int32 lInsertar = motivosCodificacionsHWInsertar.Count();
					Int32 lModificar = motivosCodificacionsHWModificar.Count();
					Int32 lEliminar = motivosCodificacionsHWEliminar.Count();

					foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWEliminar)
					{   // Baja del datatable HW
						// The image row goes first, followed by the reason row with the same ID.
						using (MySqlCommand comando = new MySqlCommand(String.Format(plantillaEliminarImagen, motivoCodificacionHW.Identificador), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}

						using (MySqlCommand comando = new MySqlCommand(String.Format(String.Format(plantillaEliminar, motivoCodificacionHW.Identificador)), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}
					}   // Fin del "foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWEliminar)"

					foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWInsertar)
					{
						using (MySqlCommand comando = new MySqlCommand(String.Format(String.Format(plantillaInsertar
														, motivoCodificacionHW.Identificador
														, ToString(motivoCodificacionHW.IdPadre)
														, ToParametroSQL(motivoCodificacionHW.Texto), motivoCodificacionHW.IdTipo
														, ToString(motivoCodificacionHW.MascaraPersonal)
														, ToString(motivoCodificacionHW.Prioridad)
														, ToString(motivoCodificacionHW.PermitirVacio)
														, ToParametroSQL(motivoCodificacionHW.Parametros)
														, ToParametroSQL(motivoCodificacionHW.IdCodigoIcono))), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}

						// Removes any image left under this ID before inserting, so the reason
						// ends up with at most the one image written here.
						using (MySqlCommand comando = new MySqlCommand(String.Format(String.Format(plantillaEliminarImagen, motivoCodificacionHW.Identificador)), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}

						// A reason without an image gets no image row; the delete above has
						// already cleared any old one.
						if (motivoCodificacionHW.TieneImagen)
						{
							using (MySqlCommand comando = new MySqlCommand(String.Format(plantillaInsertarImagen
															, motivoCodificacionHW.Identificador
															, motivoCodificacionHW.GetImagenToString()
															, (motivoCodificacionHW.Imagen.FormatoImagen == FormatoImagenJpeg ? '1' : '0')), sqlConexion))
							{
								comando.ExecuteNonQuery();
							}
						}
					}  // Fin de "foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWInsertar)"

					// Every column except ID is rewritten from the SW reason. The image is then
					// replaced exactly as for an insert, which removes it when TieneImagen is
					// false.
					foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWModificar)
					{
						using (MySqlCommand comando = new MySqlCommand(String.Format(String.Format(plantillaModificar
														, motivoCodificacionHW.Identificador, ToString(motivoCodificacionHW.IdPadre)
														, ToParametroSQL(motivoCodificacionHW.Texto), motivoCodificacionHW.IdTipo
														, ToString(motivoCodificacionHW.MascaraPersonal), ToString(motivoCodificacionHW.Prioridad)
														, ToString(motivoCodificacionHW.PermitirVacio), ToParametroSQL(motivoCodificacionHW.Parametros)
														, ToParametroSQL(motivoCodificacionHW.IdCodigoIcono))), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}

						using (MySqlCommand comando = new MySqlCommand(String.Format(String.Format(plantillaEliminarImagen, motivoCodificacionHW.Identificador)), sqlConexion))
						{
							comando.ExecuteNonQuery();
						}

						if (motivoCodificacionHW.TieneImagen)
						{
							using (MySqlCommand comando = new MySqlCommand(String.Format(plantillaInsertarImagen
															, motivoCodificacionHW.Identificador
															, motivoCodificacionHW.GetImagenToString()
															, (motivoCodificacionHW.Imagen.FormatoImagen == FormatoImagenJpeg ? '1' : '0')), sqlConexion))
							{
								comando.ExecuteNonQuery();
							}
						}
					}  // Fin de "foreach (MotivoCodificacion motivoCodificacionHW in motivosCodificacionsHWModificar)"

					// actualizacion configuracion en terminal
					if ((lInsertar == 0) && (lModificar == 0) && (lEliminar == 0))
					{
						// Nothing was inserted, modified or deleted, so no reload is requested.
						InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion
											, 0x91238646, "No se ha modificado información sobre los motivos de codificación de datos interna del terminal");
					}
					else
					{
						InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion
											, 0x91238646, String.Format("Se han modificado {0} motivos, dados de alta {1} y eliminados {2}", lModificar, lInsertar, lEliminar));
						// The reload event is sent only after all statements have executed without
						// an exception.
						this.RecargarConfiguracion();
					}

					InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x0016DE43, "Finaliza el proceso de configuración de motivos de codificación en el terminal");
				}
				catch (Exception exception)
				{
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0A802261, String.Format("ERROR: Excepción Leyendo y procesando los motivos de codifcación"));
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0A802261, "Excepcion: " + exception.Message);
					this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0A802261, exception.StackTrace);
					resultado = false;
				}

				// Closes explicitly; the using block still disposes the connection afterwards.
				if (sqlConexion.State == System.Data.ConnectionState.Open) { sqlConexion.Close(); }
				
				return resultado;
			}
		}

		public void RecargarConfiguracion()
		{
			// The event carries this terminal's Identificador so the receiver knows which terminal
			// to reload. ConfigurarMotivosCodificacion calls this method after changes.
			EventoRecargarConfiguracionTerminal eventoGeneraFichero = new EventoRecargarConfiguracionTerminal();
			eventoGeneraFichero.IDRecurso = this.Identificador;
			this.ServicioConfiguracion.EnviarEvento(eventoGeneraFichero);
			this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x26315425, "Se genera evento para forzar la recarga de la configuración en el terminal");
		}

		#endregion Metodos publicos

		#region Metodos privados

		//  v1.1.10 Lectura de los motivos de codificacion de un terminal para comparar contra la parametrización del sist. de gestión
		private List<MotivoCodificacion> GetMotivosConfiguracionHW(MySqlConnection sqlConexion)
		{
			// Reads the reasons first, then their images, and returns null when either query
			// throws.
			List<MotivoCodificacion> motivosCodificacionTerminal = new List<MotivoCodificacion>();

			try
			{
				int lIdMotivo;
				using (MySqlCommand comandoLeer = new MySqlCommand(String.Format("SELECT Id, IdPadre, Texto, Tipo, MascaraTiposPer, Prioridad, PermitirVacio, Parametros " +
																", IconoNX0389 FROM TER_MotivosCodificacionEx"), sqlConexion))
				{
					MySqlDataReader dataReader = comandoLeer.ExecuteReader();
					while (dataReader.Read())
					{
						MotivoCodificacion motivoCodificacionHW = new MotivoCodificacion();
						motivosCodificacionTerminal.Add(motivoCodificacionHW);

						motivoCodificacionHW.Identificador = dataReader.GetInt32(0);

						// Nullable columns are assigned only when not NULL, so a NULL leaves the
						// property at its default before EsIgual compares it.
						if (!dataReader.IsDBNull(1)) { motivoCodificacionHW.IdPadre = dataReader.GetInt32(1); }
						if (!dataReader.IsDBNull(2)) { motivoCodificacionHW.Texto = dataReader.GetString(2); }
						if (!dataReader.IsDBNull(3)) { motivoCodificacionHW.IdTipo = dataReader.GetInt32(3); }
						if (!dataReader.IsDBNull(4)) { motivoCodificacionHW.MascaraPersonal = dataReader.GetInt32(4); }
						if (!dataReader.IsDBNull(5)) { motivoCodificacionHW.Prioridad = dataReader.GetInt32(5); }
						if (!dataReader.IsDBNull(6)) { motivoCodificacionHW.PermitirVacio = dataReader.GetInt32(6); }
						if (!dataReader.IsDBNull(7)) { motivoCodificacionHW.Parametros = dataReader.GetString(7); }
						if (!dataReader.IsDBNull(8)) { motivoCodificacionHW.IdCodigoIcono = dataReader.GetInt32(8); }
					}
					dataReader.Close();
				}
				// Attaches image bytes to the reason with the same ID. Images with no matching
				// reason are ignored, and if a reason has several image rows, the last one read
				// wins.
				using (MySqlCommand comandoLeer = new MySqlCommand("SELECT IDMotivo , Img  FROM TER_ImagenMotivos ", sqlConexion))
				{
					MySqlDataReader dataReader = comandoLeer.ExecuteReader();
					while (dataReader.Read())
					{
						lIdMotivo = dataReader.GetInt32(0);
						// The lambda runs inside FirstOrDefault right away, so it sees the
						// lIdMotivo of the current row.
						MotivoCodificacion motivoWH = motivosCodificacionTerminal.FirstOrDefault(x => x.Identificador == lIdMotivo);
						if (motivoWH != null)
						{
							// The Img column's value is cast directly to a byte array.
							motivoWH.BufferImagen = (Byte[])dataReader.GetValue(1);
						}
					}
					dataReader.Close();
				}
			}
			catch(Exception exception)
			{
				// Signals failure to the caller through null, after the error has been logged.
				motivosCodificacionTerminal = null;

				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0F6645AF, "Excepción Leyendo las codificaciones programadas en el terminal ");
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0F6645AD, exception.Message);
				this.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x0F6645AD, exception.StackTrace);
			}
			return motivosCodificacionTerminal;
		}
		#endregion
	}
}
