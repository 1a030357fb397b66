/*
 * Loads a concentrador's permission data from its MySQL database in one periodic pass and then
 * asks the Concentrador to change state. OnMetodoPeriodico calls InicializarObjetosACCHX, opens
 * the connection and reads the version number. It then queries the PRE_, PAC_ and ACC_ tables in a
 * fixed order, turning each row into an object passed to Concentrador.Set. The version decides
 * which optional tables and columns are queried, and LeerInformacionActivos adds the ACT_ tables
 * only from version 400. An exception in the pass, or a false result from the asset read, ends in
 * CambiarEstadoError instead of CambiarEstado.
 */
using MySql.Data.MySqlClient;
using System;
namespace Servicio_IntegracionMatrix
{
    public class EstadoLeerPermisos : EstadoConcentrador
    {
        /// <summary>
        /// Binds the state to the concentrador it reads. The static Notificador must be assigned
        /// before any method here runs, since each of them calls it and a null notifier would throw
        /// NullReferenceException.
        /// </summary>
        public EstadoLeerPermisos(Concentrador concentrador)
        {
            this.Concentrador = concentrador;
        }
        /// <summary>
        /// Only logs the activation; all reading happens in OnMetodoPeriodico.
        /// </summary>
        public override void Activar()
        {
            
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se activa la lectura de permisos en concentrador");
           
        }
        /// <summary>
        /// Reads the version number from parameter 5000 of _Configuracion into
        /// Concentrador.NumeroVersion. Returns false only if the query or a read throws. The reader
        /// is closed on both paths, because CerrarDataReader sits after the try/catch.
        /// </summary>
        private bool LeerVersion()
        {
            bool l_Resultado = true;
            try
            {
                // Default set before the query. If the table has no row for 5000, the query throws
                // or no value parses, the version stays 101.
                this.Concentrador.NumeroVersion = 101;
                
                MySqlDataReader l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Valor FROM _Configuracion as A WHERE A.IdParametro = 5000");
                while (l_MySqlDataReader.Read())
                {
                    int l_Valor;
                    // Each row that parses overwrites the version, so with several rows the last
                    // parsable one wins. For example, a stored "450" gives 450, while a
                    // non-numeric value is skipped and leaves the earlier value.
                    if (int.TryParse(l_MySqlDataReader.GetString(0), out l_Valor))
                    {
                        this.Concentrador.NumeroVersion = l_Valor;
                    }
                }

            }
            catch
            {
                l_Resultado = false;
            }
            this.Concentrador.CerrarDataReader();

            return l_Resultado;
        }
        /// <summary>
        /// Loads the four ACT_ tables into the concentrador when its version is 400 or more. Below
        /// that it logs that nothing is to be read and returns true, so the caller carries on. If
        /// any query or read throws, it logs a fixed message and the exception text and returns
        /// false, which makes OnMetodoPeriodico switch to CambiarEstadoError. It does not close the
        /// last reader itself.
        /// </summary>
        private bool LeerInformacionActivos()
        {
            // Example: version 350 (or the default 101) skips every asset query and returns true,
            // while 400 or 620 reads all four tables.
            if (Concentrador.NumeroVersion < 400)
            {
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "No hay que leer información sobre gestión de activos");
                return true;
            }
            int l_IndiceDatos = 0;
            try
            {
                
                    // Called once before the first ACT object is handed to Set, and only when the
                    // version allows asset data.
                    this.Concentrador.InicializarObjetosACTHX();
                    using (var l_BDGdaDataContext = new BD.BDDataContext())
                    {
                        l_IndiceDatos = 0;
                        // Identificador, Codigo and IdPerfil are read without IsDBNull checks, so
                        // these columns are treated as required values for every ACT_Activo row.
                        MySqlDataReader l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Identificador , A.Codigo , A.IdPerfil FROM ACT_Activo AS A");
                        while (l_MySqlDataReader.Read())
                        {
                            EtiquetaActHX l_EtiquetaActHX = new EtiquetaActHX();
                            l_EtiquetaActHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_EtiquetaActHX.Codigo = l_MySqlDataReader.GetString(1);
                            l_EtiquetaActHX.IdPerfil = l_MySqlDataReader.GetInt32(2);
                            this.Concentrador.Set(l_EtiquetaActHX);
                            l_IndiceDatos++;
                        }

                        l_IndiceDatos = 0;
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Identificador , A.NumeroSerie FROM ACT_Lector AS A");
                        while (l_MySqlDataReader.Read())
                        {
                            LectorActHX l_LectorActHX = new LectorActHX();
                            l_LectorActHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_LectorActHX.NumeroSerie = l_MySqlDataReader.GetString(1);
                            this.Concentrador.Set(l_LectorActHX);
                            l_IndiceDatos++;
                        }

                        l_IndiceDatos = 0;
                        // Minutos is read as a required int, while the two alarm columns are
                        // nullable and handled below.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Identificador , A.idCalendario , Minutos , AlarmaLectorNoPerfil   , AlarmaFueraCalendario FROM ACT_Perfil AS A");
                        while (l_MySqlDataReader.Read())
                        {
                            PerfilActHX l_PerfilActHX = new PerfilActHX();
                            l_PerfilActHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_PerfilActHX.IdCalendario = l_MySqlDataReader.GetInt32(1);
                            l_PerfilActHX.Minutos = l_MySqlDataReader.GetInt32(2);
                            // A NULL alarm column counts as false. Otherwise only the value 1
                            // gives true, so 0, 2 or -1 all give false. The same rule holds for
                            // AlarmaFueraCalendario.
                            if (l_MySqlDataReader.IsDBNull(3)) l_PerfilActHX.AlarmaLectorNoPerfil = false;
                            else l_PerfilActHX.AlarmaLectorNoPerfil = l_MySqlDataReader.GetInt32(3) == 1;
                            if (l_MySqlDataReader.IsDBNull(4)) l_PerfilActHX.AlarmaFueraCalendario = false;
                            else l_PerfilActHX.AlarmaFueraCalendario = l_MySqlDataReader.GetInt32(4) == 1;
                            this.Concentrador.Set(l_PerfilActHX);
                            l_IndiceDatos++;
                        }

                        l_IndiceDatos = 0;
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Identificador , A.idPerfil , A.IdLector , A.IdCalendario , A.Minutos  , A.AlarmaFueraCalendario FROM ACT_PerfilLector AS A");
                        while (l_MySqlDataReader.Read())
                        {
                            PerfilLectorActHX l_PerfilLectorActHX = new PerfilLectorActHX();
                            l_PerfilLectorActHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_PerfilLectorActHX.IdPerfil = l_MySqlDataReader.GetInt32(1);
                            l_PerfilLectorActHX.IdLector = l_MySqlDataReader.GetInt32(2);
                            // Unlike ACT_Perfil, NULL in these three columns stays null rather
                            // than becoming false or 0, so an unset value stays distinct from an
                            // explicit one. AlarmaFueraCalendario is true only when the stored
                            // value is 1.
                            if (l_MySqlDataReader.IsDBNull(3)) l_PerfilLectorActHX.IdCalendario = null; else l_PerfilLectorActHX.IdCalendario = l_MySqlDataReader.GetInt32(3);
                            if (l_MySqlDataReader.IsDBNull(4)) l_PerfilLectorActHX.Minutos = null; else l_PerfilLectorActHX.Minutos = l_MySqlDataReader.GetInt32(4);
                            if (l_MySqlDataReader.IsDBNull(5)) l_PerfilLectorActHX.AlarmaFueraCalendario = null; else l_PerfilLectorActHX.AlarmaFueraCalendario = l_MySqlDataReader.GetInt32(5) == 1;
                            this.Concentrador.Set(l_PerfilLectorActHX);
                            l_IndiceDatos++;
                        }
                    }
                
            }
            catch (Exception l_Excepcion)
            {
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion leyendo información sobre los activos");
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, l_Excepcion.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// One full read of the concentrador's permissions. The order matters: the connection must
        /// be open before any GetDataReader call, and LeerVersion must run before the version
        /// checks further down, because the version picks which queries run. A full load ends in
        /// CambiarEstado. An exception ends in CambiarEstadoError, after which CerrarDataReader at
        /// the end still runs. A failed asset read returns early and skips that final
        /// CerrarDataReader.
        /// </summary>
        public override void OnMetodoPeriodico()
        {
            try
            {
                
                    // Runs before any ACC, PRE or PAC object is passed to Set, and before the
                    // connection is opened.
                    this.Concentrador.InicializarObjetosACCHX();
                    this.Concentrador.EstablecerConexion();
                    // The bool result is not used here. If the read fails, NumeroVersion keeps the
                    // default 101, so the pass continues with the branches for versions below 200:
                    // no ACC_Pin, two-column ACC_TarjeteroPerfil and no asset data.
                    LeerVersion();
                    using (BD.BDDataContext l_BDGdaDataContext = new BD.BDDataContext())
                    {
                        // The PRE_Tarjeta code is stored in the _Codigo field, not a Codigo
                        // property as with ACC_Tarjeta further down.
                        MySqlDataReader l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Id , A.Codigo FROM PRE_Tarjeta AS A");
                        int l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            TarjetaPreHX l_ObjetoHX = new TarjetaPreHX();
                            l_ObjetoHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_ObjetoHX._Codigo = l_MySqlDataReader.GetString(1);
                            Concentrador.Set(l_ObjetoHX);
                            l_IndiceDatos++;
                        }

                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Id FROM PAC_Calendario AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            CalendarioHX l_ObjetoHX = new CalendarioHX();
                            l_ObjetoHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            Concentrador.Set(l_ObjetoHX);
                            l_IndiceDatos++;
                        }
                        // From here through PAC_TipoDia, nullable columns map NULL to null rather
                        // than to 0. Columns read with GetInt32 and no IsDBNull check are treated
                        // as required.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.Id , A.idReglaCalendario, A.MinutoInicio , A.MinutoFin   FROM PAC_Horario AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            HorarioHX l_HorarioHX = new HorarioHX();
                            l_HorarioHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_HorarioHX._IdReglaCalendario = l_MySqlDataReader.GetInt32(1);
                            if (l_MySqlDataReader.IsDBNull(2)) l_HorarioHX._MinutoInicio = null; else l_HorarioHX._MinutoInicio = l_MySqlDataReader.GetInt32(2);
                            if (l_MySqlDataReader.IsDBNull(3)) l_HorarioHX._MinutoFin = null; else l_HorarioHX._MinutoFin = l_MySqlDataReader.GetInt32(3);
                            Concentrador.Set(l_HorarioHX);
                            l_IndiceDatos++;
                        }
                        // Only the year (_Agno) may be NULL here. Dia, Mes, Incluir and IDTipoDia
                        // are read as required ints.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.IDTipoDia , A.Incluir , A.Dia , A.Mes , A.Agno FROM PAC_DiaEspecial AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            DiaEspecialHX l_DiaEspecialHX = new DiaEspecialHX();
                            l_DiaEspecialHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_DiaEspecialHX._IdTipoDia = l_MySqlDataReader.GetInt32(1);
                            l_DiaEspecialHX._Incluir = l_MySqlDataReader.GetInt32(2);
                            l_DiaEspecialHX._Dia = l_MySqlDataReader.GetInt32(3);
                            l_DiaEspecialHX._Mes = l_MySqlDataReader.GetInt32(4);
                            if (l_MySqlDataReader.IsDBNull(5)) l_DiaEspecialHX._Agno = null; else l_DiaEspecialHX._Agno = l_MySqlDataReader.GetInt32(5);
                            Concentrador.Set(l_DiaEspecialHX);
                            l_IndiceDatos++;
                        }
                        // IdTipoDia of a rule may be NULL and then stays null, while the calendar
                        // id and Orden are required.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.IDCalendario , A.Orden, A.IdTipoDia FROM PAC_ReglaCalendario AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            ReglaHX l_ReglaHX = new ReglaHX();
                            l_ReglaHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_ReglaHX._IdCalendario = l_MySqlDataReader.GetInt32(1);
                            l_ReglaHX._Orden = l_MySqlDataReader.GetInt32(2);
                            if (l_MySqlDataReader.IsDBNull(3)) l_ReglaHX._IdTipoDia = null; else l_ReglaHX._IdTipoDia = l_MySqlDataReader.GetInt32(3);
                            Concentrador.Set(l_ReglaHX);
                            l_IndiceDatos++;
                        }
                        // FechaInicio and FechaFin are optional dates. IncluirAgno and the seven
                        // weekday columns are read as required ints, in Lunes-to-Domingo column
                        // order, matched by position 4 to 10.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID,A.FechaInicio,A.FechaFin,A.IncluirAgno, A.Lunes,A.Martes,A.Miercoles,A.Jueves,A.Viernes,A.Sabado, A.Domingo FROM PAC_TipoDia As A ");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            TipoDiaHX l_TipoDiaHx = new TipoDiaHX();
                            l_TipoDiaHx.Identificador = l_MySqlDataReader.GetInt32(0);
                            if (l_MySqlDataReader.IsDBNull(1)) l_TipoDiaHx._FechaInicio = null; else l_TipoDiaHx._FechaInicio = l_MySqlDataReader.GetDateTime(1);
                            if (l_MySqlDataReader.IsDBNull(2)) l_TipoDiaHx._FechaFin = null; else l_TipoDiaHx._FechaFin = l_MySqlDataReader.GetDateTime(2);
                            l_TipoDiaHx._IncluirAgno = l_MySqlDataReader.GetInt32(3);
                            l_TipoDiaHx._Lunes = l_MySqlDataReader.GetInt32(4);
                            l_TipoDiaHx._Martes = l_MySqlDataReader.GetInt32(5);
                            l_TipoDiaHx._Miercoles = l_MySqlDataReader.GetInt32(6);
                            l_TipoDiaHx._Jueves = l_MySqlDataReader.GetInt32(7);
                            l_TipoDiaHx._Viernes = l_MySqlDataReader.GetInt32(8);
                            l_TipoDiaHx._Sabado = l_MySqlDataReader.GetInt32(9);
                            l_TipoDiaHx._Domingo = l_MySqlDataReader.GetInt32(10);
                            Concentrador.Set(l_TipoDiaHx);
                            l_IndiceDatos++;
                        }
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.IDTipoDia , A.IDTipoDiaInclusion , A.Incluir FROM  PAC_TipoDiaInclusion AS A ");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            TipoDiaInclusionHX l_TipoDiaInclusionHX = new TipoDiaInclusionHX();
                            l_TipoDiaInclusionHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_TipoDiaInclusionHX._IdTipoDia = l_MySqlDataReader.GetInt32(1);
                            l_TipoDiaInclusionHX._IdTipoDiaInclusion = l_MySqlDataReader.GetInt32(2);
                            l_TipoDiaInclusionHX._Incluir = l_MySqlDataReader.GetInt32(3);
                            Concentrador.Set(l_TipoDiaInclusionHX);
                            l_IndiceDatos++;
                        }
                        // IDCalendario of each ACC_Perfil row is read as a required int, with no
                        // null case.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.IDCalendario FROM ACC_Perfil AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            PerfilHX l_PerfilHX = new PerfilHX();
                            l_PerfilHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_PerfilHX._IdCalendario = l_MySqlDataReader.GetInt32(1);
                            Concentrador.Set(l_PerfilHX);
                            l_IndiceDatos++;
                        }
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.Codigo , A.IDPerfil FROM ACC_Tarjeta AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            // Each ACC_Tarjeta object is built and stored while holding the lock
                            // on Concentrador.ProgramacionVisitas. Its Set calls are therefore
                            // serialized with any other code that locks that same object. The
                            // other tables in this pass are stored without it.
                            lock (Concentrador.ProgramacionVisitas)
                            {
                                TarjetaAccHX l_TarjetaAccHX = new TarjetaAccHX();
                                l_TarjetaAccHX.Identificador = l_MySqlDataReader.GetInt32(0);
                                l_TarjetaAccHX.Codigo = l_MySqlDataReader.GetString(1);
                                l_TarjetaAccHX.IdPerfil = l_MySqlDataReader.GetInt32(2);
                                Concentrador.Set(l_TarjetaAccHX);
                                l_IndiceDatos++;
                            }
                        }
                        // ACC_Pin is read only from version 300. For example, version 250 skips it
                        // entirely, while 300 and above read every PIN.
                        if (Concentrador.NumeroVersion >= 300)
                        {
                            l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT ACC_Pin.ID , ACC_Pin.Codigo ,  ACC_Pin.IdTarjeta ,ACC_Pin.IdPerfil FROM ACC_Pin ");
                            l_IndiceDatos = 0;
                            while (l_MySqlDataReader.Read())
                            {
                                PinAccHX l_PinAccHX = new PinAccHX();
                                l_PinAccHX.Identificador = l_MySqlDataReader.GetInt32(0);
                                l_PinAccHX.PIN = l_MySqlDataReader.GetString(1);
                                // A NULL IdTarjeta stays null. IdPerfil and the PIN code are
                                // required.
                                if (l_MySqlDataReader.IsDBNull(2)) l_PinAccHX.IdTarjeta = null; else l_PinAccHX.IdTarjeta = l_MySqlDataReader.GetInt32(2);
                                l_PinAccHX.IdPerfil = l_MySqlDataReader.GetInt32(3);
                                Concentrador.Set(l_PinAccHX);
                            }

                        }
                        l_IndiceDatos++;
                        // ACC_Tarjetero is read for every version.
                        l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.ID , A.NumeroSerie FROM  ACC_Tarjetero AS A");
                        l_IndiceDatos = 0;
                        while (l_MySqlDataReader.Read())
                        {
                            TarjeteroHX l_TarjeteroHX = new TarjeteroHX();
                            l_TarjeteroHX.Identificador = l_MySqlDataReader.GetInt32(0);
                            l_TarjeteroHX._NumeroSerie = l_MySqlDataReader.GetString(1);
                            Concentrador.Set(l_TarjeteroHX);
                            l_IndiceDatos++;
                        }

                        // The version picks the ACC_TarjeteroPerfil columns. Below 200 only
                        // IDTarjetero and IDPerfil are read. From 200 to 499 IdCalendario is
                        // added, and from 500 AccesoSecundario as well. For example, the default
                        // 101 takes the first branch, 300 the second and 500 the third. Fields a
                        // branch does not read keep their initial values in TarjeteroPerfilHX.
                        if (Concentrador.NumeroVersion < 200)
                        {
                            l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.IDTarjetero , A.IDPerfil FROM ACC_TarjeteroPerfil AS A");
                            l_IndiceDatos = 0;
                            while (l_MySqlDataReader.Read())
                            {
                                TarjeteroPerfilHX l_TarjeteroPerfilHX = new TarjeteroPerfilHX();
                                l_TarjeteroPerfilHX._IdTarjetero = l_MySqlDataReader.GetInt32(0);
                                l_TarjeteroPerfilHX._IdPerfil = l_MySqlDataReader.GetInt32(1);
                                Concentrador.Set(l_TarjeteroPerfilHX);
                                l_IndiceDatos++;
                            }

                        }
                        else
                            if (Concentrador.NumeroVersion < 500)
                        {
                            l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.IDTarjetero , A.IDPerfil , A.IdCalendario FROM ACC_TarjeteroPerfil AS A");
                            l_IndiceDatos = 0;
                            while (l_MySqlDataReader.Read())
                            {
                                TarjeteroPerfilHX l_TarjeteroPerfilHX = new TarjeteroPerfilHX();
                                l_TarjeteroPerfilHX._IdTarjetero = l_MySqlDataReader.GetInt32(0);
                                l_TarjeteroPerfilHX._IdPerfil = l_MySqlDataReader.GetInt32(1);
                                if (l_MySqlDataReader.IsDBNull(2)) l_TarjeteroPerfilHX._IdCalendario = null; else l_TarjeteroPerfilHX._IdCalendario = l_MySqlDataReader.GetInt32(2);
                                Concentrador.Set(l_TarjeteroPerfilHX);
                                l_IndiceDatos++;
                            }

                        }
                        else
                        {
                            l_MySqlDataReader = this.Concentrador.GetDataReader("SELECT A.IDTarjetero , A.IDPerfil , A.IdCalendario  , A.AccesoSecundario FROM ACC_TarjeteroPerfil AS A");
                            l_IndiceDatos = 0;
                            while (l_MySqlDataReader.Read())
                            {
                                TarjeteroPerfilHX l_TarjeteroPerfilHX = new TarjeteroPerfilHX();
                                l_TarjeteroPerfilHX._IdTarjetero = l_MySqlDataReader.GetInt32(0);
                                l_TarjeteroPerfilHX._IdPerfil = l_MySqlDataReader.GetInt32(1);
                                if (l_MySqlDataReader.IsDBNull(2)) l_TarjeteroPerfilHX._IdCalendario = null; else l_TarjeteroPerfilHX._IdCalendario = l_MySqlDataReader.GetInt32(2);
                                // A NULL AccesoSecundario becomes 0, not null, unlike IdCalendario
                                // on the previous line.
                                if (l_MySqlDataReader.IsDBNull(3)) l_TarjeteroPerfilHX._AccesoSecundario = 0; else l_TarjeteroPerfilHX._AccesoSecundario = l_MySqlDataReader.GetInt32(3);
                                Concentrador.Set(l_TarjeteroPerfilHX);
                                l_IndiceDatos++;
                            }
                        }
                        // Asset data is read last, after all ACC tables are stored. On failure the
                        // pass switches to the error state and returns at once, skipping
                        // CambiarEstado and the CerrarDataReader call at the end.
                        if (!LeerInformacionActivos())
                        {
                            this.Concentrador.CambiarEstadoError();
                            return;
                        }
                        // Reached only when every query above completed without throwing and the
                        // asset read returned true.
                        this.Concentrador.CambiarEstado();
                    }
                
            }
            catch (Exception l_Excepcion)
            {
                // Logs a fixed message, then the exception text, then switches to the error state.
                // Objects already passed to Set before the failure are not removed here.
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion leyendo informacion sobre permisos en el concentrador");
                Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, l_Excepcion.Message);
                this.Concentrador.CambiarEstadoError();
            }
            // Closes the reader after a completed pass or after the catch, but not after the early
            // return on a failed asset read.
            this.Concentrador.CerrarDataReader();
        }
        public override void Desactivar()
        {
           
                // Logs the deactivation followed by a separator line.
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se desactiva la lectura de permisos en concentrador");
                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ".............................................");
            
        }
    }
}
