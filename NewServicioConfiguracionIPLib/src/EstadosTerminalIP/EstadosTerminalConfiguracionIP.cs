using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using MySql.Data.MySqlClient;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal;
using System.Xml.Linq;
using PGNucleo;



namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    //*************************************************************************************************************
    internal class EstadoActualizarFuncionesTrabajadores : IEstadoTerminalIP
    {
        //La conexión con la BD interna del terminal 
        private MySqlConnection _SqlConexion = null;


      
        public EstadoActualizarFuncionesTrabajadores(TerminalIP terminal)
            : base(terminal)
        {//Fin del constructor
        }//Fin del método EstadoActualizarFuncionesTrabajadores
        //******************************************************************
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //En principio, como mucho, suelen llegar esporádicamente recibos de fichajes que en principio se puden despreciar y no tratarlos en este estado
            //por si en el proceso de transición de los estados se hubieren recibido en ese estado recibos de fichajes o de acceso
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 16809992, false, "Recibido UDP mientras se actualiza las funciones de los trabajadores", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 16809992, "Recibido UDP mientras se actualiza las funciones de los trabajadores");
        }//Fin método UDPMensajeRecibido
        //******************************************************************
        protected override void MetodoPeriodicoExt()
        {
            //Actualizamos ya las funciones de los trabajadores programadas en el terminal con respecto a las que tenemos configuradas en QUALETO
            if (!ActualizarFuncionesTrabajadoresEnTerminal())
            {//Si ha habido error
                // On failure the terminal moves to the error state, which waits and retries later.
                CambiarEstadoError("Error al actualizar las funciones de los trabajadores");
            }//Fin de si ha habido error
            else
            {//Si no ha habido error , pasamos al estado correspondiente
                // Without errors the next state is chosen by the base class.
                CambiarEstado();
            }//Fin de si no ha habido error, pasamos al estado correspondiente
        }//Fin del método MetodoPeriodicoExt
        //******************************************************************
        public override void Desactivar()
        {
            base.Desactivar();
        }//Fin del método Desactivar
        //******************************************************************
        private void EstablecerConexionConTerminal()
        {
            //Si la conexion esta abierta pero nos hemos quedado sin conectividad con el terminal ....
            if ((_SqlConexion != null) && (!_SqlConexion.Ping()))
            {//Nos hemos quedado sin conectividado con el terminal
                //Nos aseguramos de que cerramos la conexión
                _SqlConexion.Close();
                _SqlConexion = null;
            }//Fin de si nos hemos quedado sin conectividado con el terminal
            //
            //Si no tenemos ya una conexión abierta con el terminal, la abrimos
            if (_SqlConexion == null)
            {
                // Connect Timeout is in seconds, so opening the connection can wait up to 300
                // seconds before throwing.
                string conexionString = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", _Terminal.BDDireccionIP, "nex", "user", "<password>");
                _SqlConexion = new MySqlConnection(conexionString);
                _SqlConexion.Open();
            }//Fin de si no tenemos ya una conexión abierta con el terminal
        }//Fin del método EstablecerConexionConTerminal
        //******************************************************************            
        private void CerrarConexionConTerminal()
        {
            //Si la conexion está abierta pero le ordenamos cerrar
            if (_SqlConexion != null)
            {//Cerramos la conexión abierta
                _SqlConexion.Close();
                _SqlConexion = null;
            }//Cerramos la conexión abierta
        }//Fin del método CerrarConexionConTerminal
        //******************************************************************
        private bool ActualizarFuncionesTrabajadoresEnTerminal()
        {
            string descError = "Error no definido";
            bool todoOk = true;
            //
            try
            {
                //1º .- Establecemos conexión con el terminal
                descError = "Excepción estableciendo la conexion con la BD interna del terminal";
                // Any exception from here on is caught below, descError names the step that was
                // running, and the connection is closed after the catch on both the success and
                // the failure path.
                EstablecerConexionConTerminal();

                //Vaciamos la tabla antigua de tarjetas si tiene registros
                ResetearOldTablaTarjetas();

                //2º .- Obtenemos lo que el terminal tiene configurado como funciones de los trabajadores
                descError = "Excepción accediendo a la información sobre las funciones de los trabajadoes configuradas en QUALETO";
                List<FuncionTrabajadorProgramada> funcionesTrabajadoresEnTerminal = GetFuncionesTrabajadoresProgramadas();
                //
                //
                //3º .- Obtenemos lo que tenemos configurado como funciones de los trabajadores
                descError = "Excepción accediendo a la infomación sobre las funciones de los trabajadores programados en el terminal";
                List<ObjetosConfiguracion.FuncionTrabajadorConfigurada> funcionesTrabajadoresConfigurados = _Terminal.GetFuncionesTrabajadoresConfiguradas();
                //
                //
                //4º .- Comparamos lo que tenemos en QUALETO con lo que hay en el terminal                
                List<FuncionTrabajadorProgramada> funcionesTrabajadorQueHaysQueInsertar = new List<FuncionTrabajadorProgramada>();
                List<FuncionTrabajadorProgramada> funcionesTrabajadorQueHaysQueModificar = new List<FuncionTrabajadorProgramada>();
                //                
                //Flag de si ya se ha modificado la información del terminal
                bool informacionDelTerminalModificada = false;
                //
                //Comparamos
                descError = "Excepción comparando la información sobre funciones de los trabajadores configurada en QUALETO y en el terminal";
                foreach (ObjetosConfiguracion.FuncionTrabajadorConfigurada funcionConfigurada in funcionesTrabajadoresConfigurados)
                {//Revisamos con cada trabajador configurado que tenemos                    
                    // The terminal list has one entry per worker, because
                    // GetFuncionesTrabajadoresProgramadas groups the card rows by ID, so matching
                    // on IdTrabajador alone finds that worker's whole programming.
                    FuncionTrabajadorProgramada funcionEnTerminal = funcionesTrabajadoresEnTerminal.FirstOrDefault(x => x.IdTrabajador == funcionConfigurada.IdTrabajador);
                    if (funcionEnTerminal == null)
                    {//Si el trabajador en cuestión no está programado en el terminal
                        //Añadimos el trabajador a la lista de trabajadores que hay que insertar en el terminal
                        FuncionTrabajadorProgramada funcionProgramada = funcionConfigurada.GetFuncionProgramada();
                        funcionesTrabajadorQueHaysQueInsertar.Add(funcionProgramada);
                    }//Fin del if de si el trabajador en cuestión no está programado en el terminal
                    else
                    {
                        //Quitamos el trabajador en cuestión de la lista de trabajadores que están en el terminal
                        //De forma que al final los que nos queden en la lista de trabajadores en terminal es porque no están configurados en QUALETO y por tanto hay que eliminarlos en el terminal
                        funcionesTrabajadoresEnTerminal.Remove(funcionEnTerminal);
                        //
                        if (!funcionConfigurada.EsIgual(funcionEnTerminal))
                        {//Si la funcionalidad del trabajador es distinta                           
                            //Añadimos el trabajador a la lista de trabajadoers que hay que modificar en el terminal
                            FuncionTrabajadorProgramada funcionProgramada = funcionConfigurada.GetFuncionProgramada();
                            funcionesTrabajadorQueHaysQueModificar.Add(funcionProgramada);
                        }//Fin de si la funcionalidad del trabajador es distinta
                    }//Fin del else de si el trabajador en cuestión no está programado en el terminal                   
                }//Fin del foreach Comparamos
                //                 
                descError = "Excepción eliminando funciones de los trabajadores del terminal ya obsoletas";
                // Each of the three blocks only reports how many rows change; the flag is set
                // whenever the count is one or more, so a run with nothing to delete, insert or
                // modify leaves it false.
                switch (funcionesTrabajadoresEnTerminal.Count())
                {
                    case 0:
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "No se elimina información de ningún trabajador del terminal");
                        break;
                    case 1:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "Se elimina información de un trabajador del terminal");
                        break;
                    default:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, string.Format("Se elimina información de {0} trabajadores del terminal", funcionesTrabajadoresEnTerminal.Count()));
                        break;
                }
                //
                EliminarFuncionesProgramadas(funcionesTrabajadoresEnTerminal);

                //
                descError = "Excepción insertando nuevas funcionalidades de los trabajadoes en el terminal";
                switch (funcionesTrabajadorQueHaysQueInsertar.Count())
                {
                    case 0:
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "No se inserta información de ningún nuevo trabajador en el terminal");
                        break;
                    case 1:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "Se inserta información de un nuevo trabajador en el terminal");
                        break;
                    default:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, string.Format("Se inserta información de {0} nuevos trabajador en el terminal", funcionesTrabajadorQueHaysQueInsertar.Count()));
                        break;
                }
                //
                InsertarFuncionesProgramadas(funcionesTrabajadorQueHaysQueInsertar);

                //
                descError = "Excepción modificando funciones de los trabajadores configurada en el terminal";
                switch (funcionesTrabajadorQueHaysQueModificar.Count())
                {
                    case 0:
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "No se modifica información de ningún trabajador en el terminal");
                        break;
                    case 1:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, "Se modifica información de un trabajador en el terminal");
                        break;
                    default:
                        informacionDelTerminalModificada = true;
                        _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 7751522, string.Format("Se modifica información de {0} trabajadores en el terminal", funcionesTrabajadorQueHaysQueModificar.Count()));
                        break;
                }
                //
                ModificarFuncionesProgramadas(funcionesTrabajadorQueHaysQueModificar);


                //*******************************************************************************************
                if (informacionDelTerminalModificada)
                {//Si se ha modificado la información del terminal, le ordenamos que le recargue la configuración que le hemos programado
                    _Terminal.RecargarConfiguracion();
                }//Fin del if de si se ha modificado la información del terminal, le ordenamos que le recargue la configuración que le hemos programado
                //

                descError = "Error no definido";
            }//Fin del try
            catch (Exception excp)
            {
                // The exception is not rethrown; the caller only sees false and moves the terminal
                // to the error state.
                todoOk = false;
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 36988772, descError);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 36988772, excp.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 36988772, "Se pasa al modo error");
            }//Fin del catch
            //

            //
            //Cerramos la conexión con el terminal
            CerrarConexionConTerminal();
            //
            return todoOk;
        }//Fin del método 
        //******************************************************************
        private void EliminarFuncionesProgramadas(List<FuncionTrabajadorProgramada> funcionesProgramadas)
        {
            // Rows are removed by worker ID, so every card row of that worker goes at once,
            // together with the photo.
            string sqlStr = "DELETE FROM TER_TarjetasNombreMenus WHERE ID = '{0}'";
            string sqlStr2 = "DELETE FROM TER_ImagenPersonal WHERE IDPersonal = '{0}'";

            foreach (FuncionTrabajadorProgramada funcionEliminar in funcionesProgramadas)
            {
                using (MySqlCommand SqlComando = new MySqlCommand(string.Format(sqlStr, funcionEliminar.IdTrabajador), _SqlConexion))
                {
                    SqlComando.ExecuteNonQuery();
                }//Fin del using

                using (MySqlCommand SqlComando2 = new MySqlCommand(string.Format(sqlStr2, funcionEliminar.IdTrabajador), _SqlConexion))
                {
                    SqlComando2.ExecuteNonQuery();
                }//Fin del using
            }//Fin del foreach 
        }//Fin del método EliminarFuncionesProgramadas
        //******************************************************************
        private object PrepararParametroSQL(string parametro)
        {
            // A null value is sent as DBNull so the column is written as NULL rather than failing
            // to bind.
            if (parametro == null)
            {
                return DBNull.Value;
            }
            else
            {
                return parametro;
            }
        }//Fin del método PrepararParametros    

        private MySqlCommand GenerarInstruccionSQL(string instruccionSQL, params string[] parametros)
        {
            string[] arrayParametros = new string[parametros.Count()];
            for (int i = 0; i < parametros.Count(); ++i)
            {
                // For three values the names are @p0, @p1 and @p2, and "VALUES ({0},{1},{2})"
                // becomes "VALUES (@p0,@p1,@p2)".
                arrayParametros[i] = "@p" + i;
            }//Fin del for

            MySqlCommand comando = new MySqlCommand(string.Format(instruccionSQL, arrayParametros), _SqlConexion);
            for (int i = 0; i < parametros.Count(); ++i)
            {
                // Values are paired with names by position, so the order of the array must follow
                // the column order of the statement.
                comando.Parameters.AddWithValue(arrayParametros[i], PrepararParametroSQL(parametros[i]));
            }//Fin del for

            return comando;
        }//Fin del método InstruccionSQL

        //******************************************************************
        private void InsertarFuncionesProgramadas(List<FuncionTrabajadorProgramada> funcionesProgramadas)
        {
            string sqlStr = "INSERT INTO TER_TarjetasNombreMenus (Tag , Nombre , PIN , Permisos , Tipo , ID ,Info , Menus , Timeout) VALUES ( {0} , {1} , {2} , {3} , {4} , {5} , {6} , {7} , {8} )";


            //Recorremos la lista de trabajadores que hay que dar de alta
            foreach (FuncionTrabajadorProgramada funcionInsertar in funcionesProgramadas)
            {                
                string pin = funcionInsertar.PIN;
                // A missing PIN is stored as an empty string, never as NULL.
                if (string.IsNullOrEmpty(pin))
                {
                    pin = "";
                }//Fin del if  

                // A worker with no cards still gets a single row with an empty Tag, so name, PIN
                // and menus stay on the terminal; with one or more cards this row is skipped and
                // the loop below writes one row per card.
                if (funcionInsertar.Tarjetas.Count() == 0)//Personal sin Tarjeta, insertar igualmente
                {//Generamos la instrucción para insertar
                    using (MySqlCommand SqlComando = GenerarInstruccionSQL(sqlStr, new string[]{ "",//Tag
                                                                                                  funcionInsertar.NombreCompleto, //Nombre
                                                                                                  pin,//Pin
                                                                                                  funcionInsertar.Permiso.ToString(),//Permisos
                                                                                                  funcionInsertar.IdTipo.ToString(),//Tipo
                                                                                                  funcionInsertar.IdTrabajador.ToString(),//ID
                                                                                                  null,//Info
                                                                                                  funcionInsertar.OpcionesMenu,//Menus
                                                                                                  funcionInsertar.MaxTiempoPresencia.HasValue ? funcionInsertar.MaxTiempoPresencia.Value.ToString() : null }))//MaxTiempoPresencia
                    {
                        SqlComando.ExecuteNonQuery();
                    }//Fin del using
                }

                // Each card gets its own row repeating the worker's data; a worker with two cards
                // produces two rows with the same ID.
                foreach (string tarjeta in funcionInsertar.Tarjetas)
                {//Recorremos la lista de tarjetas que tiene el trabajador y generamos una inserción para cada tarjeta
                    //Generamos la instrucción para insertar
                    using (MySqlCommand SqlComando = GenerarInstruccionSQL(sqlStr, new string[]{ tarjeta,//Tag
                                                                                                  funcionInsertar.NombreCompleto, //Nombre
                                                                                                  pin,//Pin
                                                                                                  funcionInsertar.Permiso.ToString(),//Permisos
                                                                                                  funcionInsertar.IdTipo.ToString(),//Tipo
                                                                                                  funcionInsertar.IdTrabajador.ToString(),//ID
                                                                                                  null,//Info
                                                                                                  funcionInsertar.OpcionesMenu,//Menus
                                                                                                  funcionInsertar.MaxTiempoPresencia.HasValue ? funcionInsertar.MaxTiempoPresencia.Value.ToString() : null }))//MaxTiempoPresencia
                    {
                        SqlComando.ExecuteNonQuery();
                    }//Fin del using                    
                }//Fin del foreach 

                //Intentamos eliminar la imagen del personal
                string sqlStr_eliminarImagenPersonal = "DELETE FROM TER_ImagenPersonal WHERE IDPersonal = {0}";
                // The {1} slot must receive plain hex digits only, because "0x" is already part of
                // the statement.
                string sqlStr_inserccionImagenPersonal = "INSERT TER_ImagenPersonal (IDPersonal , Img , Jpeg) VALUES ({0} , 0x{1} ,{2})";

                // The photo is deleted before it is inserted, so running this for a worker who
                // already has a photo leaves exactly one, and a worker whose buffer is now null
                // ends up with no photo.
                using (MySqlCommand SqlComando = new MySqlCommand(string.Format(sqlStr_eliminarImagenPersonal, funcionInsertar.IdTrabajador), _SqlConexion))
                {
                    SqlComando.ExecuteNonQuery();
                }//Fin del using

                //Añadimos la imagen del personal
                if (funcionInsertar.BufferImagen != null)
                {
                    // The photo goes into the SQL text as a hex literal: BitConverter gives
                    // "0A-1B-FF" for bytes {0x0A,0x1B,0xFF}, and removing the hyphens gives
                    // 0x0A1BFF. The Jpeg column is always set to 1.
                    using (MySqlCommand SqlComando = new MySqlCommand(string.Format(sqlStr_inserccionImagenPersonal, funcionInsertar.IdTrabajador, BitConverter.ToString(funcionInsertar.BufferImagen).Replace("-", ""), 1), _SqlConexion))
                    {
                        SqlComando.ExecuteNonQuery();
                    }//Fin del using
                }//Fin del if

            }//Fin del foreach 
        }//Fin del método InsertarFuncionesProgramadas
        //******************************************************************
        private void ModificarFuncionesProgramadas(List<FuncionTrabajadorProgramada> funcionesProgramadas)
        {
            EliminarFuncionesProgramadas(funcionesProgramadas);
            // A modification is a full replace: the delete removes every card row and the photo
            // for each worker's ID, then the insert writes them all again from the configured
            // data, so cards dropped in the configuration also disappear from the terminal.
            InsertarFuncionesProgramadas(funcionesProgramadas);
        }//Fin del método ModificarFuncionesProgramadas
        //******************************************************************
        private List<FuncionTrabajadorProgramada> GetFuncionesTrabajadoresProgramadas()
        {
            List<FuncionTrabajadorProgramada> funcionesTrabajadoresProgramadas = new List<FuncionTrabajadorProgramada>();
            //
            //Nueva Select
            string sqlStr = "SELECT ID , Nombre , Tipo , Pin , Tag ,  Permisos , Menus , Timeout FROM TER_TarjetasNombreMenus";

            using (MySqlCommand SqlComando = new MySqlCommand(sqlStr, _SqlConexion))
            {
                MySqlDataReader SqlReader = SqlComando.ExecuteReader();
                //
                while (SqlReader.Read())
                {
                    //Antes que nada, buscamos información sobre el trabajador
                    FuncionTrabajadorProgramada funcionTrabajadorProgramada = funcionesTrabajadoresProgramadas.FirstOrDefault(x => x.IdTrabajador == SqlReader.GetInt32(0));

                    if (funcionTrabajadorProgramada == null)
                    {//Si no tenemos en la lista la información sobre este trabajador
                        //Creamos la información sobre el trabajador
                        funcionTrabajadorProgramada = new FuncionTrabajadorProgramada();
                        funcionesTrabajadoresProgramadas.Add(funcionTrabajadorProgramada);
                        //
                        funcionTrabajadorProgramada.IdTrabajador = SqlReader.GetInt32(0);
                        funcionTrabajadorProgramada.NombreCompleto = SqlReader.IsDBNull(1) ? "" : SqlReader.GetString(1);
                        funcionTrabajadorProgramada.IdTipo = SqlReader.GetInt32(2);
                        funcionTrabajadorProgramada.PIN = SqlReader.IsDBNull(3) ? "" : SqlReader.GetString(3);
                        funcionTrabajadorProgramada.Permiso = SqlReader.GetInt32(5);
                        funcionTrabajadorProgramada.OpcionesMenu = SqlReader.IsDBNull(6) ? "" : SqlReader.GetString(6);
                        funcionTrabajadorProgramada.MaxTiempoPresencia = SqlReader.IsDBNull(7) ? null : (int?)SqlReader.GetInt32(7);
                    }//Fin del if de si no tenemos en la lista la información sobre este trabajador                    
                    //
                    if (!SqlReader.IsDBNull(4) && !string.IsNullOrEmpty(SqlReader.GetString(4)))
                    {//Si hay que añadir una nueva tarjeta
                        // Cards are compared without regard to case, so "ab12" and "AB12" count as
                        // one card and only the first spelling is kept.
                        if (funcionTrabajadorProgramada.Tarjetas.FirstOrDefault(x => x.ToUpper() == SqlReader.GetString(4).ToUpper()) == null)
                        {//Si no tenemos ya esa tarjeta en la lista                                                       
                            funcionTrabajadorProgramada.Tarjetas.Add(SqlReader.GetString(4));
                        }//Fin del if de si no tenemos ya esa tarjeta en la lista
                    }//Fin del if de si hay que añadir una nueva tarjeta
                }//Fin del while

                // The reader has to be closed before the same command and connection run the photo
                // queries, since MySQL allows only one open reader per connection.
                SqlReader.Close();

                //Buscamos ahora las imagenes de los trabajadores
                foreach (FuncionTrabajadorProgramada func  in funcionesTrabajadoresProgramadas)
                {
                    // The photo query reuses the same command object by replacing its text, once
                    // per worker.
                    sqlStr = "SELECT Img FROM TER_ImagenPersonal WHERE IDPersonal = {0}";                
                    SqlComando.CommandText = string.Format(sqlStr, func.IdTrabajador);
                    SqlReader = SqlComando.ExecuteReader();
                    while (SqlReader.Read())
                    {
                        // If a worker has more than one photo row, the last one read is the one
                        // kept.
                        func.BufferImagen = (byte[])SqlReader.GetValue(0);
                    }//Fin del while

                    SqlReader.Close();
                    SqlReader = null;
                }//Fin del foreach 
            }//Fin del using
                        
            return funcionesTrabajadoresProgramadas;
        }//Fin del método GetFuncionesTrabajadoresProgramadas

        ///************************************************************
        private void ResetearOldTablaTarjetas()
        {
            bool existeTabla = false;
            // Count(*) always returns one row; a value other than zero means the old table has
            // rows and must be emptied.
            using (MySqlCommand SqlComando = new MySqlCommand("SELECT Count(*) FROM TER_TarjetasAtencion", _SqlConexion))
            {
                MySqlDataReader SqlReader = SqlComando.ExecuteReader();
                //
                while (SqlReader.Read())
                {
                    existeTabla = SqlReader.GetInt32(0) != 0;
                }//Fin del while
                SqlReader.Close();
                //
                if (existeTabla)
                {//Si tiene registros, vaciamos la tabla antigua
                    using (MySqlCommand SqlComando2 = new MySqlCommand("DELETE FROM TER_TarjetasAtencion", _SqlConexion))
                    {
                        SqlComando2.ExecuteNonQuery();
                    }//Fin del using
                }//Fin de si tiene registros
            }//Fin del using
        }//Fin del método ResetearOldTablaTarjetas

        public override string DescripcionAccion
        {
            get { return "configuración de las funciones de los trabajadores"; }
        }
    }//Fin de la clase ActualizarFuncionesTrabajaodres
    //______________________________________
    //______________________________________
    //*********************************************************************************************************
    internal class EstadoDeshabilitado : IEstadoTerminalIP
    {
        //******************************************************************
        public EstadoDeshabilitado(TerminalIP terminal)
            : base(terminal)
        {//Al ser un estado de espera, tendrá un MaxNumSegundosEstado a 0
            // A value of 0 marks this as a waiting state; the periodic method does nothing, so the
            // terminal stays disabled until it is moved out from outside.
            MaxNumSegundosEstado = 0;
        }//Fin del constructor
        //******************************************************************
        protected override void MetodoPeriodicoExt()
        {
        }//Fin del método MetodoPeriodicoExt
        //******************************************************************
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //En principio, como mucho, suelen llegar esporádicamente recibos de fichajes que en principio se puden despreciar y no tratarlos en este estado
            //por si en el proceso de transición de los estados se hubieren recibido en ese estado recibos de fichajes o de acceso
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 126857194, false, "Recibido UDP en estado deshabilitado", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 126857194, "Recibido UDP en estado terminal deshabilitado");
        }//Fin método UDPMensajeRecibido 
    }//Fin de la clase EstadoDeshabilitado
    //*********************************************************************************************************
    
    //*********************************************************************************************************
    //Estado en el que el terminal se encuentra en un estado de error
    internal class EstadoError : IEstadoTerminalIP
    {
        //El número de segundos que le hacemos esperar, en el estado de error , para intentar un PING para ver si ha vuelto a  ser alcanzable
        private int _NumSegundosError = 0;
        //******************************************************************
        public EstadoError(TerminalIP terminalIP)
            : base(terminalIP)
        {//Hay que generar el número de segundos del error
            // The generator is seeded with the tick count so terminals that enter the error state
            // at different moments do not share the same wait.
            Random rndGenerator = new Random(System.Environment.TickCount);
            //Ponemos entre 60 y 74 segundos para no coincidir con estados que le hacen reintentar a los 30 segundos
            _NumSegundosError = 60 + rndGenerator.Next(0, 15);
        }//Fin del constructor
        //******************************************************************
        public override void Activar()
        {
            base.Activar();
        }//Fin del método Activar
        //*****************************************************************************
        //Este método se ejecuta cada vez que el ciclo asociado al método lo ordene, las variables "_NumMiliSegundosCicloTrabajo" y "_NumSegundosEstado" determinan el tiempo entre cada ejecución
        protected override void MetodoPeriodicoExt()
        {
            // FechaLastActivacion must already be set when this runs; the wait is counted from the
            // moment the error state was entered, in UTC.
            if (((DateTime.UtcNow) - FechaLastActivacion.Value).TotalSeconds >= _NumSegundosError)
            {//Si ha transcurrido el tiempo que tenemos que esperar en el estado de error   
                //Según si hay que mirar primero el "PING" o no
                if (_Terminal.MaxMiliSegundosRespuestaPING != 0)
                {//Si hay tiempo máximo de respuesta de PING , empezamos por ahí                    
                    //Comprobamos si el terminal responde dentro del tiempo correspondiente al "PING"
                    if (_Terminal.EnviarPing())
                    {//Si el terminal responde al "PING" en un tiempo ok , en principio vamos al estado correspondiente
                        CambiarEstado();
                    }//Fin de si el terminal responde al "PING" en un tiempo ok , en principio vamos al estado correspondiente
                    else
                    {//Si no
                        // A failed ping enters the error state again, which starts a new wait of
                        // 60 to 74 seconds before the next try.
                        CambiarEstadoError("No responde a PING en el tiempo configurado");
                    }//Fin de si no
                }//Fin de si hay tiempo máximo de respuesta de PING , empezamos por ahí
                else
                {//Si no tenemos tiempo máximo de respuesta de PING , pasamos al estado correspondiente
                    CambiarEstado();                    
                }//Fin de si no tenemos tiempo máximo de respuesta de PING , pasamos al estado correspondiente                
            }//Fin de si ha transcurrido el tiempo que tenemos que esperar en el estado de error 
        }//Fin de MetodoPeriodicoExt
        //******************************************************************
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //Los mensajes recibidos en este estado solo se notifican a la interfaz
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 198897392, false, "Recibido UDP en estado error", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 198897392, "Recibido UDP en estado error");
        }//Fin método UDPMensajeRecibido
        //**********************************************************************
        public override void Desactivar()
        {
            base.Desactivar();
        }//Fin del método Desactivar
    }//Fin de la clase EstadoError
    //******************************************************************
    //******************************************************************
    internal class EstadoGestionarClientes : IEstadoTerminalIP
    {
        public EstadoGestionarClientes(TerminalIP terminal)
            : base(terminal)
        {
        }//Fin del constructor

        /// <summary>
        /// Packets that arrive during client programming are only reported to the interface and
        /// never processed.
        /// </summary>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //En principio, como mucho, suelen llegar esporádicamente recibos de fichajes que en principio se puden despreciar y no tratarlos en este estado
            //por si en el proceso de transición de los estados se hubieren recibido en ese estado recibos de fichajes o de acceso
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 2745503914, false, "Recibido UDP programando los clientes", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2745503914, "Recibido UDP programando los clientes");
        }//Fin método UDPMensajeRecibido

        //******************************************************************
        protected override void MetodoPeriodicoExt()
        {
            //Reiniciamos la lista de clientes en memoria del terminal
            _Terminal.ReiniciarClientesMemoria();

            //configuramos el cliente
            _Terminal.ConfigurarClientes();

            //Cambiamos el estado
            CambiarEstado();
            
    
        }//Fin del método MetodoPeriodicoExt

        public override string DescripcionAccion
        {
            get { return  "configuración de los clientes"; }
        }
        
    }//Fin de la clase
    //******************************************************************
    //******************************************************************
    internal class EstadoGestionarMotivosCodificacion : IEstadoTerminalIP
    {
        public EstadoGestionarMotivosCodificacion(TerminalIP terminal)
            : base(terminal)
        {
        }//Fin del constructor
        
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //En principio, como mucho, suelen llegar esporádicamente recibos de fichajes que en principio se puden despreciar y no tratarlos en este estado
            //por si en el proceso de transición de los estados se hubieren recibido en ese estado recibos de fichajes o de acceso
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 27951112, false, "Recibido UDP programando mótivos de alarmas y tareas", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 27951112, "Recibido UDP programando mótivos de alarmas y tareas");
        }//Fin método UDPMensajeRecibido

        /// <summary>
        /// Each parent reason expands into its own coding reasons, and the result is one flat list
        /// in the same order as the parents.
        /// </summary>
        private List<MotivoCodificacion> Transformar(List<NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos.MotivoPadreConfigurado> motivosPadre)
        {
            List<MotivoCodificacion> listaMotivosCodificacion = new List<MotivoCodificacion>();
            //
            foreach (NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos.MotivoPadreConfigurado padre in motivosPadre)
            {
                listaMotivosCodificacion.AddRange(padre.GetMotivosCodificacion());
            }//Fin del foreach             

            return listaMotivosCodificacion;
        }//Fin del método Transformar
        //******************************************************************
        protected override void MetodoPeriodicoExt()
        {
            //Indica en la interfaz que se van a programar los motivos de alarma configurados en QUALETO al terminal
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 178553129, "Se van a programar en el terminal los motivos configurados en QUALETO");

            // When no reason configuration is returned, null is passed on to
            // ConfigurarMotivosCodificacion rather than an empty list.
            List<MotivoCodificacion> lMotivosCodificaciones = null;

            List<NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos.MotivoPadreConfigurado> motivosConfiguracion = _Terminal.GetMotivosConfiguracion();
            //
            if(motivosConfiguracion != null)
            {//Si se han generado motivos de configuración
                lMotivosCodificaciones = Transformar(motivosConfiguracion);
            }//Fin del if de si se han generado motivos de configuración

            //Programamos los motivos de codificacion en el terminal
            if (_Terminal.ConfigurarMotivosCodificacion(lMotivosCodificaciones))
            {
                CambiarEstado();
            }//Fin del if
            else
            {
                // A failed programming of reasons sends the terminal to the error state instead of
                // moving on.
                CambiarEstadoError("Error configurando los motivos de codificación");
            }//Fin del else       
        }//Fin del método MetodoPeriodicoExt

        public override string DescripcionAccion
        {
            get { return  "configuración de los motivos de codificación"; }
        }
        
    }//Fin de la clase
    //******************************************************************
    //******************************************************************
    internal class EstadoGestionarUCR : IEstadoTerminalIP
    {
        public EstadoGestionarUCR(TerminalIP terminal)
            : base(terminal)
        {
        }//Fin del constructor
        //******************************************************************
        public override void Activar()
        {
            base.Activar();
        }
        //******************************************************************
        protected override void MetodoPeriodicoExt()
        {            
            //Configuramos las UCRs
            _Terminal.ConfigurarUCR();
            //
            CambiarEstado();
        }//Fin del método MetodoPeriodicoExt
        //******************************************************************
        //Este método se ejecuta cada vez que se recibe un mensaje UDP o paquete asíncrono (recibo de fichajes) procedente del Terminal
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            //En principio, como mucho, suelen llegar esporádicamente recibos de fichajes que en principio se puden despreciar y no tratarlos en este estado
            //por si en el proceso de transición de los estados se hubieren recibido en ese estado recibos de fichajes o de acceso
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 33566723, false, "Recibido UDP en gestionando UCRs", bRecepcion);
            //
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 33566723, "Recibido UDP en gestionando UCRs");
        }//Fin método UDPMensajeRecibido
        //******************************************************************
        public override void Desactivar()
        {
            base.Desactivar();
        }//Fin del método Desactivar
        public override string DescripcionAccion
        {
            get { return  "configuración de las UCR";}
            
        }
    }//Fin de la clase EstadoGestionarUCR
    //******************************************************************
   //******************************************************************
    
}//Fin del namespace
