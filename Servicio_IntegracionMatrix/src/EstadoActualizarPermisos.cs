/*
 * Synchronises the hub's ACC_Perfil, ACC_Tarjeta and ACC_Pin tables with BD in one periodic pass.
 * The pass first clears the Procesado flag on the hub's cached objects. For each BD row, Escribir
 * compares it with the cached object of the same identifier and type, runs a REPLACE only when
 * they differ, and flags the object. Eliminar then deletes every cached object still unflagged, so
 * anything this pass did not yield is removed.
 */
using System;
using System.Linq;
using BD;
using MySql.Data.MySqlClient;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// Writes BD's access permissions into the hub's tables that EstadoLeerPermisos read: the profiles (ACC_Perfil),
    /// the cards of the people that hold a profile still in force (ACC_Tarjeta) and their PINs (ACC_Pin). What the hub
    /// holds and BD no longer has is deleted. Then the update time is noted and the hub moves on.
    /// </summary>
    class EstadoActualizarPermisos : EstadoConcentrador
    {
        public EstadoActualizarPermisos(Concentrador concentrador)
        {
            Concentrador = concentrador;
        }

        public override void Activar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se activa la actualización de permisos del concentrador");
        }

        public override void OnMetodoPeriodico()
        {
            try
            {
                // This must run before any Escribir call, because Eliminar treats every object
                // whose flag stays false as gone from BD.
                Concentrador.MarcarObjetosACCHXNoProcesados();
                using (BDDataContext bd = new BDDataContext())
                {
                    // Every profile is written whether or not any person holds it, and
                    // IDCalendario is always sent as 0.
                    foreach (ACC_Perfil perfil in bd.ACC_Perfils)
                        Escribir(new PerfilHX { Identificador = perfil.ID }, "ACC_Perfil", "REPLACE INTO ACC_Perfil (ID, IDCalendario) VALUES (@ID, 0)", null);

                    // The time is taken once so every person is judged against the same instant; a
                    // FechaFin equal to it already counts as expired.
                    DateTime ahora = DateTime.Now;
                    foreach (ACC_Persona persona in bd.ACC_Personas.Where(x => x.IDPerfil.HasValue && (x.FechaFin == null || x.FechaFin > ahora)))
                    {
                        // This ends holding the last card the query returned for the person, or
                        // null when there is none: with cards 10 then 12, the PIN row gets
                        // IdTarjeta 12.
                        int? idTarjeta = null;
                        foreach (VREC_Persona_Tarjeta tarjeta in bd.VREC_Persona_Tarjetas.Where(x => x.IDPersona == persona.IDPersona))
                        {
                            idTarjeta = tarjeta.IDRecurso;
                            Escribir(new TarjetaAccHX { Identificador = tarjeta.IDRecurso, Codigo = tarjeta.Codigo, IdPerfil = persona.IDPerfil.Value },
                                "ACC_Tarjeta", "REPLACE INTO ACC_Tarjeta (ID, Codigo, IDPerfil) VALUES (@ID, @Codigo, @IDPerfil)", tarjeta.Codigo);
                        }
                        string pin = bd.PAC_Personas.Where(x => x.ID == persona.IDPersona).Select(x => x.PIN).FirstOrDefault();
                        // A null or empty PIN writes nothing, so a PIN row already on the hub for
                        // that person stays unprocessed and is deleted.
                        if (!string.IsNullOrEmpty(pin))
                            Escribir(new PinAccHX { Identificador = persona.IDPersona, PIN = pin, IdTarjeta = idTarjeta, IdPerfil = persona.IDPerfil.Value },
                                "ACC_Pin", "REPLACE INTO ACC_Pin (ID, Codigo, IdTarjeta, IdPerfil) VALUES (@ID, @Codigo, @IdTarjeta, @IDPerfil)", pin);
                    }
                }
                // Pins go first and profiles last, since pin rows carry a card and a profile, and
                // card rows carry a profile.
                Eliminar(typeof(PinAccHX), "ACC_Pin");
                Eliminar(typeof(TarjetaAccHX), "ACC_Tarjeta");
                Eliminar(typeof(PerfilHX), "ACC_Perfil");
                Concentrador.EliminarObjetosACCHXNoProcesados();
                // This is reached only when every write and delete succeeded; after an exception
                // the previous time is kept.
                Concentrador.FechaUltimaActualizacion = DateTime.Now;
                Concentrador.CambiarEstado();
            }
            catch (Exception ex)
            {
                // A failure stops the pass partway: rows already replaced or deleted stay as they
                // are, and the hub goes to its error state instead of CambiarEstado.
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Excepción actualizando los permisos: " + ex.Message);
                Concentrador.CambiarEstadoError();
            }
        }

        /// <summary>Writes the object when the hub lacks it or holds it otherwise, and marks it processed.</summary>
        private void Escribir(ObjetoHX objeto, string tabla, string sql, string codigo)
        {
            ObjetoHX actual = Concentrador.GetByIdentificador(objeto.Identificador, objeto.GetType());
            // Profiles get 0 here, a value their SQL never uses.
            int idPerfil = (objeto as TarjetaAccHX)?.IdPerfil ?? (objeto as PinAccHX)?.IdPerfil ?? 0;
            // A profile counts as equal whenever the hub already has one, since its only other
            // column is the fixed IDCalendario; cards compare code and profile, and PINs also
            // compare the card.
            bool igual = actual is TarjetaAccHX t ? t.Codigo == codigo && t.IdPerfil == idPerfil
                : actual is PinAccHX p ? p.PIN == codigo && p.IdPerfil == idPerfil && p.IdTarjeta == ((PinAccHX)objeto).IdTarjeta
                : actual != null;
            if (!igual)
            {
                using (MySqlCommand comando = new MySqlCommand(sql, Concentrador.SqlConexion))
                {
                    // All four parameters are bound for every statement, though each SQL text
                    // names only its own; @Codigo is null for profiles.
                    comando.Parameters.AddWithValue("@ID", objeto.Identificador);
                    comando.Parameters.AddWithValue("@Codigo", codigo);
                    comando.Parameters.AddWithValue("@IDPerfil", idPerfil);
                    comando.Parameters.AddWithValue("@IdTarjeta", (objeto as PinAccHX)?.IdTarjeta);
                    comando.ExecuteNonQuery();
                }
                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, string.Format("Se escribe {0} {1}", tabla, objeto.Identificador));
                // A new object is cached as given, and an existing one is updated in place so the
                // cached copy matches what was just written.
                if (actual == null)
                    Concentrador.Set(actual = objeto);
                else if (actual is TarjetaAccHX tarjeta)
                {
                    tarjeta.Codigo = codigo;
                    tarjeta.IdPerfil = idPerfil;
                }
                else if (actual is PinAccHX pinHX)
                {
                    pinHX.PIN = codigo;
                    pinHX.IdPerfil = idPerfil;
                    pinHX.IdTarjeta = ((PinAccHX)objeto).IdTarjeta;
                }
            }
            // The flag lands on the new object or on the cached one, so either way Eliminar keeps
            // it.
            actual.Procesado = true;
        }

        /// <summary>Deletes from the hub the objects of the type that BD no longer has.</summary>
        private void Eliminar(Type tipo, string tabla)
        {
            for (int i = Concentrador.GetNumElementos(tipo) - 1; i >= 0; i--)
            {
                ObjetoHX objeto = Concentrador.GetByComponente(i, tipo);
                // Null slots and objects seen in this pass are skipped; every other object is
                // deleted by ID from the named table.
                if (objeto == null || objeto.Procesado)
                    continue;
                using (MySqlCommand comando = new MySqlCommand("DELETE FROM " + tabla + " WHERE ID = @ID", Concentrador.SqlConexion))
                {
                    comando.Parameters.AddWithValue("@ID", objeto.Identificador);
                    comando.ExecuteNonQuery();
                }
                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, string.Format("Se elimina {0} {1}", tabla, objeto.Identificador));
            }
        }

        public override void Desactivar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se desactiva la actualización de permisos del concentrador");
        }
    }
}
