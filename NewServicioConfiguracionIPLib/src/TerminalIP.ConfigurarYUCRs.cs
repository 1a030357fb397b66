/*
 * Works out the pending configuration changes for an IP terminal and writes UCR codes into the
 * terminal's own MySQL database. Configurar resets the shared lists and fills them through the
 * class's other generation and reading methods. It then calls
 * GenerarConfiguracionRestoPerifericos, which reconciles bus and wireless peripheral slots into
 * parameter pairs in _NewConfiguracionSW and _VolverConfiguracionFabrica, before
 * ActualizarConfiguracion runs. ConfigurarUCR compares the wanted UCR list with parameters 1001 to
 * 1008 read from the terminal and issues one UPDATE per difference. Each run opens one connection
 * and passes it to every database helper, and sends a reload event only when something changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using PAComun.Clases;
using System.Data;
using static Protocolo.Configuracion;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Clase que implementa un terminal con comunicaciones IP
    /// </summary>
    public partial class TerminalIP
    {

        /// <summary>
        /// Reconciles the software-side, hardware-side and default peripheral lists already filled
        /// by Configurar, removing entries from _PerifericosHW, _PerifericosDef and
        /// _PerifericosInalambricosHW as it goes. Returns false if two software peripherals clash
        /// on the default serial or if anything throws; Configurar turns that false into a phase 3
        /// failure.
        /// </summary>
        private bool GenerarConfiguracionRestoPerifericos() {

            try
            {
                foreach (PerifericoBus periferico in _PerifericosSW) {

                    if (periferico.EsNumeroSeriePorDefecto) { 
                        // A peripheral with the default serial can only be told apart by type, so
                        // another software peripheral of the same IdTipo with a different
                        // Identificador that also has the default serial aborts the whole run, and
                        // the message names that other peripheral.
                        PerifericoBus perifericoRepetido = _PerifericosSW.FirstOrDefault(x => x.IdTipo == periferico.IdTipo && x.Identificador != periferico.Identificador && x.EsNumeroSeriePorDefecto);
                        if (perifericoRepetido != null) { 
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3215775393, string.Format("En el software {0} tiene configurados dos perifericos del mismo tipo. {1} no tiene un número de serie válido", this.Nombre, perifericoRepetido.Nombre));
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3215775393, "Se cancela el proceso de configuración");
                            return false;
                        }
                    }
                }

                // ToList iterates over a copy, so removing from _PerifericosHW inside the loop is
                // allowed. A hardware peripheral is dropped if software uses its slot, if it has
                // the default serial and software has one of its type, if software has its serial,
                // or if software has a default-serial peripheral of its type; survivors keep their
                // slot occupied.
                foreach (PerifericoBus perifericoHW in _PerifericosHW.ToList())
                {

                    if (_PerifericosSW.FirstOrDefault(x => x.Posicion == perifericoHW.Posicion) != null)
                    {
                        _PerifericosHW.Remove(perifericoHW);
                    }
                    else if (perifericoHW.EsNumeroSeriePorDefecto)
                    {
                        if (_PerifericosSW.FirstOrDefault(x => x.IdTipo == perifericoHW.IdTipo) != null)
                        {
                            _PerifericosHW.Remove(perifericoHW);
                        }
                    }
                    else if (_PerifericosSW.FirstOrDefault(x => x.NumeroSerie == perifericoHW.NumeroSerie) != null)
                    {
                        _PerifericosHW.Remove(perifericoHW);
                    }
                    else if (_PerifericosSW.FirstOrDefault(x => x.IdTipo == perifericoHW.IdTipo && x.EsNumeroSeriePorDefecto) != null)
                    {
                        _PerifericosHW.Remove(perifericoHW);
                    }
                }
               
                List<int> posicionesLibres = new List<int>();
                // Bus slots run from 1 to 31, since the loop stops before 32; the list stays in
                // ascending order, which the later placement relies on.
                for (int contador = 1; contador < 32; contador++) posicionesLibres.Add(contador);

                //POSICIONES OCUPADAS
                foreach (PerifericoBus Perifsw in _PerifericosSW) {
                    // List.Remove does nothing for a position that is not in the list, so software
                    // positions outside 1 to 31 are harmless here.
                    posicionesLibres.Remove(Perifsw.Posicion);
                }

                //POSICIONES OCUPADAS
                foreach (PerifericoBus perifsw in _PerifericosHW)
                {
                    posicionesLibres.Remove(perifsw.Posicion);
                }

                // A default peripheral is discarded when software or hardware already has one of
                // its IdTipo. Otherwise it is placed at its own preset Posicion if no software or
                // hardware peripheral sits there, and the remaining ones are handled by the next
                // loop.
                foreach (PerifericoBus periferico in _PerifericosDef.ToList())
                {
                    if (_PerifericosSW.FirstOrDefault(x => x.IdTipo == periferico.IdTipo) != null)
                    {
                        _PerifericosDef.Remove(periferico);
                    }
                    else if (_PerifericosHW.FirstOrDefault(x => x.IdTipo == periferico.IdTipo) != null)
                    {
                        _PerifericosDef.Remove(periferico);
                    }
                    else
                    {
                         
                        int posicionAsignada = periferico.Posicion;
                        if (_PerifericosSW.FirstOrDefault(x => x.Posicion == posicionAsignada) == null && _PerifericosHW.FirstOrDefault(x => x.Posicion == posicionAsignada) == null )
                        {
                            posicionesLibres.Remove(posicionAsignada);
                            // Removing it from _PerifericosDef here keeps the next loop from
                            // placing the same peripheral a second time.
                            _PerifericosDef.Remove(periferico);

                            ParConfig datoADevolver = new ParConfig();
                            // Each slot uses six parameter IDs: 1300 plus the slot for the serial
                            // and 1350, 1400, 1450, 1500 and 1550 plus the slot for five settings,
                            // so slot 4 gives 1304, 1354, 1404, 1454, 1504 and 1554. A matching
                            // entry in _ConfiguracionDefectoHW wins over the peripheral's own
                            // value.
                            datoADevolver.IDParametro = posicionAsignada + 1300;
                            var valorDefecto = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == datoADevolver.IDParametro);
                            if (valorDefecto != null) datoADevolver.Valor = valorDefecto.Valor;
                            else datoADevolver.Valor = periferico.NumeroSerie;
                            this._VolverConfiguracionFabrica.Add(datoADevolver);

                            int[] parametrosElementos = new int[] { 1350, 1400, 1450, 1500, 1550 };
                            for (int contador = 0; contador < 5; contador++)
                            {
                                datoADevolver = new ParConfig();
                                datoADevolver.IDParametro = posicionAsignada + parametrosElementos[contador];


                                valorDefecto = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == datoADevolver.IDParametro);
                                if (valorDefecto != null) datoADevolver.Valor = valorDefecto.Valor;
                                else datoADevolver.Valor = datoADevolver.Valor = periferico.Configuracion[contador];

                                this._VolverConfiguracionFabrica.Add(datoADevolver);

                            }


                        }
                    }
                }

                // Default peripherals whose preset slot was taken get the lowest free slot
                // instead, and their values go to _NewConfiguracionSW rather than
                // _VolverConfiguracionFabrica.
                foreach (PerifericoBus periferico in _PerifericosDef.ToList())
                {
                    int posicion = posicionesLibres.FirstOrDefault();
                    posicionesLibres.Remove(posicion);

                    ParConfig datoLocal = new ParConfig();
                    datoLocal.IDParametro = posicion + 1300;
                    // Defaults are looked up by the peripheral's preset Posicion but written at
                    // the new slot: with preset 3 and free slot 7, the value of default 1303 is
                    // written as parameter 1307.
                    var valorDefecto = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == periferico.Posicion + 1300);
                    if (valorDefecto != null) datoLocal.Valor = valorDefecto.Valor;
                    else datoLocal.Valor = periferico.NumeroSerie;
                    this._NewConfiguracionSW.Add(datoLocal);

                    int[] parametrosElementos = new int[] { 1350, 1400, 1450, 1500, 1550 };

                    for (int contador = 0; contador < 5; contador++)
                    {
                        datoLocal = new ParConfig();
                        datoLocal.IDParametro = posicion + parametrosElementos[contador];


                        valorDefecto = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == periferico.Posicion + parametrosElementos[contador]);
                        if (valorDefecto != null) datoLocal.Valor = valorDefecto.Valor;
                        else datoLocal.Valor = datoLocal.Valor = periferico.Configuracion[contador];

                        this._NewConfiguracionSW.Add(datoLocal);
                    }
                }
                    
               
                //PARA LAS POSISIONES SOBRANTES SI EL EQUIPO LO TIENE ASIGNADO TIENE QUE BORRARLO
                int posicionUsadaParaBorrar = 30;
                // The six parameter bases for a slot; a slot left free is blanked with the
                // defaults stored for slot 30, so free slot 15 compares hardware 1315 with default
                // 1330, hardware 1365 with default 1380, and so on.
                int[] valorConfigurar = new int[] { 1300, 1350, 1400, 1450, 1500, 1550 };

                
                // Every slot still free after placement is checked, so no slot keeps an old
                // peripheral the software no longer lists.
                foreach (int posicion in posicionesLibres)
                {
                 
                    List<ParConfig> valoresAConfigurar = new List<ParConfig>();
                    bool seDebeRecargar = false;


                    for (int contador = 0; contador < 6; contador++)
                    {
                        ParConfig datoLocal = new ParConfig();
                        var valorDefecto = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == valorConfigurar[contador] + posicionUsadaParaBorrar);

                        // A missing hardware parameter, or a value that differs from the slot 30
                        // default, marks the slot for rewriting; null and empty strings count as
                        // equal.
                        ParametroConfiguracionHW valorHW = _ConfiguracionHW.FirstOrDefault(x => x.Contenido.IDParametro == valorConfigurar[contador] + posicion);
                        if (valorHW != null)
                        {
                            string ValorLim = valorHW.Contenido.Valor;
                            string ValorPer = valorDefecto != null ? valorDefecto.Valor : "";

                           if (string.IsNullOrEmpty(ValorPer)) { ValorPer = ""; }
                           if (string.IsNullOrEmpty(ValorLim)) { ValorLim = ""; }
                           
                            if (ValorPer != ValorLim) seDebeRecargar = true;
                        }
                        else
                        {
                            seDebeRecargar = true;
                        }

                        datoLocal.IDParametro = valorConfigurar[contador] + posicion;
                        datoLocal.Valor = valorDefecto != null ? valorDefecto.Valor : "";
                        valoresAConfigurar.Add(datoLocal);

                    }

                    // All six values are written together, and only when at least one differs, so
                    // a slot that already matches the defaults adds nothing.
                    if (seDebeRecargar)
                    {
                        // Slots 1 to 11 go to _NewConfiguracionSW, while slots 12 and above go to
                        // _VolverConfiguracionFabrica.
                        if (posicion <= 11)
                        {
                            _NewConfiguracionSW.AddRange(valoresAConfigurar);
                        }
                        else
                        {
                            _VolverConfiguracionFabrica.AddRange(valoresAConfigurar);
                        }

                    }
                      
                }

                // Wireless hardware entries are dropped when a software wireless peripheral has
                // the same position or the same serial; there is no check by type here.
                foreach (PerifericoBus perifericoHW in _PerifericosInalambricosHW.ToList())
                {

                    if (_PerifericosInalambricosSW.FirstOrDefault(x => x.Posicion == perifericoHW.Posicion) != null)
                    {
                        _PerifericosInalambricosHW.Remove(perifericoHW);
                    }

                    else if (_PerifericosInalambricosSW.FirstOrDefault(x => x.NumeroSerie == perifericoHW.NumeroSerie) != null)
                    {
                        _PerifericosInalambricosHW.Remove(perifericoHW);
                    }
                }

                posicionesLibres = new List<int>();
                // Wireless slots run from 1 to 16 inclusive, and a slot is free when neither
                // wireless list uses it.
                for (int contador = 1; contador <= 16; contador++) {
                    if (_PerifericosInalambricosSW.FirstOrDefault(x => x.Posicion == contador) == null && _PerifericosInalambricosHW.FirstOrDefault(x => x.Posicion == contador) == null) {
                        posicionesLibres.Add(contador);
                    }
                  
                }

                //VALORES A BORRAR
                int[] valoresABorrar = new int[5] { 1050, 1100, 1150, 1200, 1250 };

                // Each free wireless slot gets an empty value for 1050, 1100, 1150, 1200 and 1250
                // plus the slot, so slot 2 gives 1052 to 1252. These are added without comparing
                // with hardware, unlike the bus slots.
                foreach (int posicion in posicionesLibres)
                {
                    for (int sum = 0; sum < 5; sum++)
                    {
                        this._VolverConfiguracionFabrica.Add(new ParConfig(valoresABorrar[sum] + posicion, ""));
                    }

                }
                return true;
            }
            catch (Exception FalloExcepcion)
            {
                // Any exception is logged with its message and stack trace and reported as false,
                // so Configurar does not continue with half-built lists.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 40912496, "Excepción dentro de ConfigurarPosicionesPerifericos");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 40912496, FalloExcepcion.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 40912496, FalloExcepcion.StackTrace);
                return false;
            }
        }

         /// <summary>
         /// Runs a full configuration pass against the terminal database. A failure to connect is
         /// logged and rethrown before any list is touched; failures later in the pass are logged
         /// by phase, then the connection is closed and the exception rethrown.
         /// </summary>
         public virtual void Configurar()
        {
            MySqlConnection sqlConexion;
            try
            {
                sqlConexion = new MySqlConnection(String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", this.BDDireccionIP, "nex", "user", "<db-password>"));
                sqlConexion.Open();
            }
            catch (Exception exc)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2900260401, "Excepción Leyendo y procesando la configuración sobre los perifericos en QUALETO");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2900260401, exc.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2900260401, exc.StackTrace);
                throw exc;
            }

            // Records the last phase reached, so the catch block can say which step failed.
            int faseFallo = 0;
            try
            {

                bool seDebeActualizarConfiguracion = false;
                // Every shared list is recreated at the start of the pass, so nothing from an
                // earlier run reaches ActualizarConfiguracion.
                _VolverConfiguracionFabrica = new List<ParConfig>();

                _NewConfiguracionSW = new List<ParConfig>();
                _PerifericosSW = new List<PerifericoBus>();
                _PerifericosInalambricosSW = new List<PerifericoBus>();

                _OldConfiguracionSW = new List<ParConfig>();
                _ConfiguracionHW = new List<ParametroConfiguracionHW>();
                _PerifericosHW = new List<PerifericoBus>();
                _PerifericosInalambricosHW = new List<PerifericoBus>();

                _ConfiguracionDefectoHW = new List<ParConfig>();
                _PerifericosDef = new List<PerifericoBus>();
                this.GenerarConfiguracionTerminalSW();

                faseFallo = 1;
                GenerarConfiguracionPerifericosSWAsistencial();
                GenerarConfiguracionPerifericosSWControlAccesos();

                faseFallo = 2;
                // The hardware state has to be read before GenerarConfiguracionRestoPerifericos,
                // which compares the software lists against the hardware lists filled here.
                LeerConfiguracionHW(sqlConexion);

                faseFallo = 3;
                // A false result already logged its reason, so a bare exception is enough to reach
                // the phase 3 message and the rethrow.
                if (!GenerarConfiguracionRestoPerifericos())
                    throw new Exception();

                faseFallo = 4;
                ReiniciarValoresNoConfiguradosSW();
                seDebeActualizarConfiguracion |= ActualizarConfiguracion(sqlConexion);

                sqlConexion.Close();
                // The reload event goes out only when ActualizarConfiguracion reports a change,
                // and it is addressed by this terminal's Identificador.
                if (seDebeActualizarConfiguracion)
                {
                    EventoRecargarConfiguracionTerminal evento = new EventoRecargarConfiguracionTerminal();
                    evento.IDRecurso = Identificador;
                    ServicioConfiguracion.EnviarEvento(evento);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2940355926, "Hay cambios en la configuración");
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 288371934, "No hay cambios en la configuración");
                }

            }
            catch (Exception exc)
            {
                switch (faseFallo)
                {
                    case 0:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1227896030, "Excepción Leyendo la configuracion del terminal almacenada en QUALETO ");
                        break;
                    case 1:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1227896031, "Excepción Leyendo la configuracion de los perifericos conectados al terminal almacenados en QUALETO ");
                        break;
                    case 2:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1227896029, "Excepción Leyendo la configuracion del terminal en el hardware");
                        break;
                    case 3:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1227896028, "Excepción configurando las posiciones de los perifericos");
                        break;
                    case 4:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1244673242, "Excepción actualizando la configuración ");
                        break;
                    case 5:
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3159262, "Excepción reiniciando los valores no configurados ");
                        break;
                }
                // The connection is closed before rethrowing, so a failed pass does not leave it
                // open.
                sqlConexion.Close();
                throw exc;
            }
             
        }


        public string GetVersionFirmwareBD() {
            // Delegates to ServicioConfiguracion using this terminal's Modelo.
            return ServicioConfiguracion.GetVersionFirmwareBD(Modelo);
        }

        /// <summary>
        /// Reads the UCR codes programmed on the terminal from parameters 1001 to 1008, giving each
        /// row a position equal to its ID minus 1000, so 1003 becomes position 3. NULL values are
        /// skipped but empty strings are kept. Returns null after logging if the query fails.
        /// </summary>
        private List<InfoUCR> LeerUCRsHW(MySqlConnection sqlConexion)
        {
            List<InfoUCR> retVal = null;
            try
            {

                retVal = new List<InfoUCR>();
                using (MySqlCommand sqlComando = new MySqlCommand(String.Format("SELECT IdParametro , Valor FROM TER_Configuracion WHERE IDParametro >= 1001 AND IdParametro <= 1008" ), sqlConexion))
                {
                    MySqlDataReader sqlLector = sqlComando.ExecuteReader();
                    while (sqlLector.Read())
                    {
                        if (!sqlLector.IsDBNull(1))
                        {
                            InfoUCR UCRHW = new InfoUCR();
                            UCRHW.Posicion = sqlLector.GetInt32(0) - 1000;
                            UCRHW.Codigo = sqlLector.GetString(1); ;
                            retVal.Add(UCRHW);
                        }
                    }
                    sqlLector.Close();
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4045813162, "Excepción Leyendo la configuración que tienen el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4045813162, exc.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4045813162, exc.StackTrace);
            }
            return retVal;
        }

        /// <summary>
        /// Clears the UCR at 1000 plus posicion by setting its value to an empty string. It also
        /// marks the row with Cambio = 1 and a Razon made of the service name and the current time.
        /// An UPDATE that matches no row raises no error, so true only means the statement ran.
        /// </summary>
        private bool EliminarUCR(MySqlConnection sqlConexion, int posicion)
        {
            try
            {
                string Razon = String.Format("{0} {1}", NombreServicio, DateTime.Now.ToString());
                using (MySqlCommand sqlComando = new MySqlCommand("UPDATE TER_Configuracion SET Valor = @Valor , Cambio = 1 , Razon = @Razon WHERE IdParametro = @IdParametro ", sqlConexion))
                {
                    sqlComando.Parameters.AddWithValue("@IdParametro", posicion + 1000);
                    sqlComando.Parameters.AddWithValue("@Valor", "");
                    sqlComando.Parameters.AddWithValue("@Razon", Razon);
                    sqlComando.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception exc)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405411936, "Excepción elimininando una UCR programada en el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405411936, exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes codigo into parameter 1000 plus posicion with the same marking as EliminarUCR; a
        /// null code is stored as an empty string.
        /// </summary>
        private bool ModificarUCR(MySqlConnection sqlConexion, int posicion, string codigo)
        {
            try
            {
                string Razon = String.Format("{0} {1}", NombreServicio, DateTime.Now.ToString());
                using (MySqlCommand sqlComando = new MySqlCommand("UPDATE TER_Configuracion SET Valor = @Valor , Cambio = 1 , Razon = @Razon WHERE IdParametro = @IdParametro ", sqlConexion))
                {
                    sqlComando.Parameters.AddWithValue("@IdParametro", posicion + 1000);
                    sqlComando.Parameters.AddWithValue("@Valor", codigo ?? "");
                    sqlComando.Parameters.AddWithValue("@Razon", Razon);
                    sqlComando.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception exc)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405411937, "Excepción modificando una UCR programada en el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3405411937, exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same UPDATE as ModificarUCR, so the row for 1000 plus posicion has to exist
        /// already for the code to be stored.
        /// </summary>
        private bool InsertarUCR(MySqlConnection sqlConexion, int posicion, string codigo)
        {
            try
            {
                string Razon = String.Format("{0} {1}", NombreServicio, DateTime.Now.ToString());
                using (MySqlCommand sqlComando = new MySqlCommand("UPDATE TER_Configuracion SET Valor = @Valor , Cambio = 1 , Razon = @Razon WHERE IdParametro = @IdParametro ", sqlConexion))
                {
                    sqlComando.Parameters.AddWithValue("@IdParametro", posicion + 1000);
                    sqlComando.Parameters.AddWithValue("@Valor", codigo ?? "");
                    sqlComando.Parameters.AddWithValue("@Razon", Razon);
                    sqlComando.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception exc)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 721057378, "Excepción insertabdo una UCR programada en el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 721057378, exc.Message);
                return false;
            }
        }
        /// <summary>
        /// Brings the terminal's UCR slots in line with the list from GetUCRs. A null list aborts
        /// before connecting. Any failed UPDATE cancels the run, but UPDATEs already executed stay
        /// in the database. Returns true only when every needed change was written.
        /// </summary>
        public bool ConfigurarUCR()
        {
            List<InfoUCR> UCRsASetear = GetUCRs();

            if (UCRsASetear == null)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 178761132, "No se ha podido cargar en memoria la lista de UCRS s programar");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 178761132, "Cancelado el proceso de actualización de UCRs");
                return false;
            }
            MySqlConnection sqlConexion = null;
            try
            {
                sqlConexion = new MySqlConnection(String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout=300", this.BDDireccionIP, "nex", "user", "<db-password>"));
                sqlConexion.Open();
            }
            catch (Exception exc)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 310605336, "Excepción controlada al establecer la conexión con la BD interna del terminal para configurar las UCRs");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 310605336, exc.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 310605336, exc.StackTrace);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 310605336, "Cancelado el proceso de actualización");
                return false;
            }

            try
            {
                int EliminadasDB = 0;
                int ModificadasDB = 0;
                int InsertadasDB = 0;
                int Programadas = 0;

                List<InfoUCR> UCRsHW = LeerUCRsHW(sqlConexion);

                // Procesado marks wanted UCRs that matched a programmed slot; clearing it first
                // means leftovers from an earlier call cannot hide a UCR from the insert loop.
                foreach (InfoUCR ucr in UCRsASetear)
                {
                    ucr.Procesado = false;
                }

                foreach (InfoUCR UCRHW in UCRsHW)
                {
                    // Only slots that hold a code are compared, so a wanted UCR whose slot is
                    // empty on the terminal is left for the insert loop.
                    if (!string.IsNullOrEmpty(UCRHW.Codigo))
                    {
                        // Terminal slots are matched to wanted UCRs by PosicionAsignada. A
                        // programmed slot with no wanted UCR is cleared, and a matching one with a
                        // different code is overwritten.
                        InfoUCR UCRSW = UCRsASetear.FirstOrDefault(x => x.PosicionAsignada == UCRHW.Posicion);

                        if (UCRSW == null)
                        {

                            if (!EliminarUCR(sqlConexion, UCRHW.Posicion.Value))
                                throw new Exception();

                            EliminadasDB++;

                        }
                        else
                        {
                            // Programadas counts kept and modified UCRs here and inserted ones
                            // below, giving the number left programmed after the run.
                            Programadas++;
                            UCRSW.Procesado = true;
                            if (UCRSW.Codigo != UCRHW.Codigo)
                            {
                                if (!ModificarUCR(sqlConexion, UCRSW.PosicionAsignada.Value, UCRSW.Codigo))
                                    throw new Exception();
                                ModificadasDB++;
                            }
                        }
                    }
                }

                // Every wanted UCR not matched above is written to its PosicionAsignada, which
                // must have a value.
                foreach (InfoUCR UCRSW in UCRsASetear.Where(x => !x.Procesado))
                {

                    if (!InsertarUCR(sqlConexion, UCRSW.PosicionAsignada.Value, UCRSW.Codigo))
                        throw new Exception();
                    InsertadasDB++;
                    Programadas++;

                }


                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 143437800, String.Format("Se han eliminado {0} UCRS , modificado {1} e insertadas nuevas {2}", EliminadasDB, ModificadasDB, InsertadasDB));
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 143437800, String.Format("Quedan programadas {0} UCR{1} ", Programadas, Programadas == 0 ? "" : "s"));
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 143437800, "Finaliza correctamente el proceso de actualizacion de las UCRs");

                if (sqlConexion != null) sqlConexion.Close();

                // The reload event is sent only if at least one UPDATE was issued; a run that
                // finds everything in place sends nothing.
                if ((EliminadasDB != 0) || (ModificadasDB != 0) || (InsertadasDB != 0))
                {
                    EventoRecargarConfiguracionTerminal evento = new EventoRecargarConfiguracionTerminal();
                    evento.IDRecurso = Identificador;
                    ServicioConfiguracion.EnviarEvento(evento);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2940355926, "Hay cambios en la configuración. Hay que recargar las UCR");
                }
                return true;
            }
            catch (Exception)
            {
                // The helper that failed has already logged its own detail, so this only closes
                // the connection and reports the cancellation before returning false.
                if (sqlConexion != null) sqlConexion.Close();
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 143160856, "Cancelado el proceso de actualizacion de las UCRs");
            }
            return false;
        }




    }
}
