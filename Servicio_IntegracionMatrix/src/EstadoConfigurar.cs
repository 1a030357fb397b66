/*
 * Rebuilds a concentrator's configuration from scratch, as one state of the concentrator's state
 * machine. On each periodic call it opens the connection, clears Configurado and empties six
 * configuration tables. It then reads the version number and re-runs the element, parameter and
 * connection initializers. Configurado becomes true only when every step succeeds, and then
 * control moves on with CambiarEstado. Any failure is reported through Notificador and sends the
 * concentrator to its error state.
 */
using MySql.Data.MySqlClient;
using System;



namespace Servicio_IntegracionMatrix
{

    class EstadoConfigurar : EstadoConcentrador
    {




        /// <summary>
        /// Sets Concentrador.NumeroVersion from the value of parameter 5000 in _Configuracion, and
        /// returns false only if an exception is thrown.
        /// </summary>
        private bool LeerVersion()
        {
            bool resultado = true;
            try
            {
                // The default is assigned before the query, so it stays in place when the query
                // fails, returns no rows or holds no integer text. For example, a value of "abc"
                // leaves 101, while "205" gives 205.
                this.Concentrador.NumeroVersion = 101;

                MySqlDataReader reader = this.Concentrador.GetDataReader("SELECT A.Valor FROM _Configuracion as A WHERE A.IdParametro = 5000");
                // If several rows match, the last one that parses wins.
                while (reader.Read())
                {

                    int numeroVersion;
                    if (Int32.TryParse(reader.GetString(0), out numeroVersion))
                        this.Concentrador.NumeroVersion = numeroVersion;

                }




            }
            catch (Exception error)
            {
                resultado = false;

                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion LeerVersion() al configurar el concentrador");

                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, error.Message);

            }
            // This runs after the try/catch, so the reader is closed on both the success and the
            // failure path.
            this.Concentrador.CerrarDataReader();
            return resultado;

        }





        /// <summary>
        /// Deletes all rows from the card, device-state, permission, connection, parameter and
        /// element tables in that order, with _Elemento last. It then reloads the version and
        /// re-runs the three initializers. Returns false if any statement throws, and the steps
        /// after it are skipped.
        /// </summary>
        private bool ResetearConfiguracion()
        {
            bool resultado = true;
            try
            {


                using (MySqlCommand query = new MySqlCommand("DELETE FROM _PasoTarjeta", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                using (MySqlCommand query = new MySqlCommand("DELETE FROM _EstadoDispositivo", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                using (MySqlCommand query = new MySqlCommand("DELETE FROM _Permiso", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                using (MySqlCommand query = new MySqlCommand("DELETE FROM _ConexionElementos", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                using (MySqlCommand query = new MySqlCommand("DELETE FROM _ParametroElemento", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                using (MySqlCommand query = new MySqlCommand("DELETE FROM _Elemento", this.Concentrador.SqlConexion))
                {
                    query.ExecuteNonQuery();
                }

                // The bool this returns is not checked here, so a failed version read does not
                // fail the reset.
                LeerVersion();


                // These run only after the tables have been emptied.
                this.Concentrador.InicialializarElementos();
                this.Concentrador.InicialializarParametros();
                this.Concentrador.InicialializarConexiones();




            }
            catch (Exception error)
            {
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion iniciando la configuración del Concentrador");

                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, error.Message);

                resultado = false;
            }
            // LeerVersion has already called this, and it is called again here on both the success
            // and the failure path.
            this.Concentrador.CerrarDataReader();

            return resultado;
        }






        public EstadoConfigurar(Concentrador concentrador)
        {
            this.Concentrador = concentrador;
        }





        public override void Activar()
        {
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se activa el estado configuracion del Concentrador");

        }



        public override void OnMetodoPeriodico()
        {

            try
            {
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se inicia la configuracion del Concentrador");

                this.Concentrador.EstablecerConexion();

                // Cleared before the reset, so a failed or interrupted run leaves the concentrator
                // marked as not configured.
                this.Concentrador.Configurado = false;

                // A false result takes the error path and returns early, so Configurado stays
                // false and CambiarEstado is not reached.
                if (ResetearConfiguracion() == false)
                {
                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Error en la configuracion del Concentrador");

                    this.Concentrador.CambiarEstadoError();
                    return;
                }


               

                // Set only after ResetearConfiguracion has returned true.
                this.Concentrador.Configurado = true;

                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Finaliza la configuracion del Concentrador");

                this.Concentrador.CambiarEstado();




            }
            catch (Exception error)
            {
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion configurando el concentrador");

                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, error.Message);

                this.Concentrador.CambiarEstadoError();
            }



        }




        public override void Desactivar()
        {
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se desactiva el estado configuracion del concentrador");
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ".............................................");
        }



    }
}
