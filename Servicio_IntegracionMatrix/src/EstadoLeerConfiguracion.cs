/*
 * Loads the stored configuration of a concentrator into memory, as one state of its state machine.
 * On the periodic call it opens the connection and runs the three initializers. It then reads
 * every row of _Elemento, _ConexionElementos and _ParametroElemento and hands each one to
 * Concentrador.Set as an object. After all three tables are loaded it calls
 * ActualizarNumeroSerieElementos and moves on with CambiarEstado. Any exception is logged and
 * sends the concentrator to its error state.
 */
using MySql.Data.MySqlClient;
using System;



namespace Servicio_IntegracionMatrix
{

    class EstadoLeerConfiguracion : EstadoConcentrador
    {







        public EstadoLeerConfiguracion(Concentrador concentrador)
        {
            this.Concentrador = concentrador;
        }





        public override void Activar()
        {


            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se activa la lectura de la configuracion del concentrador");
        }



        public override void OnMetodoPeriodico()
        {

            try
            {
                this.Concentrador.EstablecerConexion();
                // The initializers run before any Set call, ahead of all three table reads.
                this.Concentrador.InicialializarElementos();
                this.Concentrador.InicialializarConexiones();
                this.Concentrador.InicialializarParametros();

                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se inicia la lectura de la configuracion de concentrador");

                MySqlDataReader reader = this.Concentrador.GetDataReader("SELECT A.IdElemento , A.IdTipo FROM _Elemento AS A ");
                while (reader.Read())
                {
                    Elemento elemento = new Elemento();
                    elemento.Identificador = reader.GetInt32(0);
                    elemento.IdTipo = reader.GetInt32(1);
                    // This starts empty here. ActualizarNumeroSerieElementos is called only after
                    // the parameters have been loaded as well.
                    elemento.NumeroSerie = "";

                    this.Concentrador.Set(elemento);

                }


              

                // The same local reader variable is reassigned for each query, so each
                // GetDataReader call happens only after the previous loop has read every row.
                reader = this.Concentrador.GetDataReader("SELECT A.IdConexion, A.IdElementoOrigen, A.IdElementoDestino , A.IdPosicionOrigen , A.IdPosicionDestino FROM _ConexionElementos AS A");
                while (reader.Read())
                {
                    ConexionElementos conexion = new ConexionElementos();
                    conexion.Identificador = reader.GetInt32(0);
                    conexion.IdElementoOrigen = reader.GetInt32(1);
                    conexion.IdElementoDestino = reader.GetInt32(2);
                    conexion.IdPosicionOrigen = reader.GetInt32(3);
                    conexion.IdPosicionDestino = reader.GetInt32(4);

                    this.Concentrador.Set(conexion);

                }





                // Column positions map as follows: IdParametro goes to Identificador, IdElemento
                // goes to IdElemento, Orden goes to IdParametro, and Valor goes to valor.
                reader = this.Concentrador.GetDataReader("SELECT A.IdParametro, A.IdElemento , A.Orden , A.Valor FROM _ParametroElemento AS A");
                while (reader.Read())
                {
                    ParametroElemento parametro = new ParametroElemento();
                    parametro.Identificador = reader.GetInt32(0);
                    parametro.IdElemento = reader.GetInt32(1);
                    parametro.IdParametro = reader.GetInt32(2);
                    parametro.valor = reader.GetString(3);

                    this.Concentrador.Set(parametro);

                }


                // This runs after elements, connections and parameters have all been passed to
                // Set.
                this.Concentrador.ActualizarNumeroSerieElementos();


                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Finaliza la lectura de la configuracion de concentrador");




                // Reached only if every read succeeded, so a partial load never advances to the
                // next state.
                this.Concentrador.CambiarEstado();




            }
            catch (Exception error)
            {
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion leyendo la configuración del concentrador");

                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, error.Message);

                this.Concentrador.CambiarEstadoError();

            }





            // This is outside the try/catch, so the reader is closed whether loading succeeded or
            // failed.
            this.Concentrador.CerrarDataReader();



        }




        public override void Desactivar()
        {
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se desactiva la lectura de la configuración del concentrador");
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ".............................................");
        }




    }
}
