/*
 * Downloads access-control tables and a separate attention tag table to a terminal, one request
 * per step of a transmit/receive state machine. IniciarProgramacionAccesos loads the previous and
 * pending access sets from the database. SeleccionarSiguienteTabla then walks tables 1 to 10
 * through the shared counter _TablaActual. For each table, WorkerAccesos sends a select (validate
 * or erase), element-write blocks or a confirm, according to _EstadoProgramacionAcceso. After the
 * last table, the applied set is stored as the previous one and the next teleprogramming is taken.
 * The attention table follows the same select, write and apply cycle, fed from an XML file through
 * DarBloqueAtencion and closed by FinAtencion.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PGNucleo;
using PAComun.ServicioTelefonia;
using Protocolo;
using Timer = System.Timers.Timer;

#endregion

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
    {
        #region Variables

        /// <summary>
        /// Static, so one list is shared by every instance of the class in the process.
        /// </summary>
        static List<int> _ListaTerminalesFenbenia = new List<int>();

        #endregion

        #region Enumerados

        enum EstadoConexion
        {
            NO_CONECTADO,
            NO_BUS,
            CONECTADO,
            BUSCAR_UDP,
            SET_IP_UDP,
            RESET_UDP
        }

        #endregion

        #region Métodos relacionados con la programación de accesos

        /// <summary>
        /// One transmit step of the download state machine, for the access and attention TX states.
        /// Each send increments _NReintentos and moves to the matching RX state, and the attention
        /// reply handlers reset the count to 0. Example with _MaxReintentos = 3: sends happen at
        /// counts 0, 1, 2 and 3; on the next entry the count is 4, which is greater than 3, so the
        /// call hangs up.
        /// </summary>
        void WorkerAccesos()
        {
            switch (_EstadoDescarga)
            {
                    #region Transmitir tabla de accesos

                case EstadoDescarga.TXTRAMAACCESOS:
                    // comprobar el número de reintentos
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        break;
                    }
                    if (_NReintentos != 0)
                        // si no es el primer reintento simplemente reiniciamos las comunicaciones para que se envíe de nuevo la trama pendiente de respuesta
                        _CommTerminal.IniciarTransmision();
                    // When more than two frames have gone out and keep-alive is enabled, an
                    // event-count request is sent instead of table data. This branch changes
                    // neither _NReintentos nor _NumTramasEnviadas.
                    if ((_NumTramasEnviadas > 2) && _TeleprogKeepAlive)
                    {
                        // nos aseguramos de que agotamos las colas de prioridad
                        _CommTerminal.EnviarPeticion(new PeticionNumEventos());

                        CambiarEstado(EstadoDescarga.RXTRAMAACCESOS, 5,
                            EstadoDescarga.TXTRAMAACCESOS);
                    }
                    else
                    {
                        // si llegamos aquí es que no hay que enviar KeepAlive
                        if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando)
                        {
                            // _TablaActual runs from 1 to 10, but the table ID put on the wire
                            // skips one value. IDs 1 to 8 go out unchanged, 9 is sent as 10 and 10
                            // is sent as 11.
                            int Tabla = _TablaActual;
                            if (Tabla >= 9) // la tabla SAR_36_00_12_00_TagsAtencion no se programa aquí
                                Tabla++;
                            // Selection validates the table when only differences are to be sent;
                            // otherwise it erases the table so it is rewritten whole.
                            if (_TransmitirSoloDif)
                                _CommTerminal.EnviarPeticion(new PeticionTablaAccesos(OperacionTablaAccesos.VALIDAR, (TablaAccesos)Tabla));
                            else
                                _CommTerminal.EnviarPeticion(new PeticionTablaAccesos(OperacionTablaAccesos.BORRAR, (TablaAccesos)Tabla));
                            _NReintentos++;
                        }
                        else
                        {
                            // In the Aplicando phase the table is closed with a confirm. Any other
                            // phase sends the element-write block held in
                            // _PeticionAccesosPendiente.
                            if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
                            {
                                int Tabla = _TablaActual;
                                if (Tabla >= 9) // la tabla SAR_36_00_12_00_TagsAtencion no se programa aquí
                                    Tabla++;
                                _CommTerminal.EnviarPeticion(new PeticionTablaAccesos(OperacionTablaAccesos.CONFIRMAR, (TablaAccesos)Tabla));
                                _NReintentos++;
                            }
                            else
                            {
                                _CommTerminal.EnviarPeticion(_PeticionAccesosPendiente);
                                _NReintentos++;
                            }
                        }
                        // Counts only table traffic; the keep-alive test above reads this counter.
                        _NumTramasEnviadas++;
                        CambiarEstado(EstadoDescarga.RXTRAMAACCESOS, 5,
                            EstadoDescarga.TXTRAMAACCESOS);
                    }

                    break;

                    #endregion

                    #region Transmitir tabla de atención

                // Same cycle as the access tables, but always on SAR_36_00_12_00_TagsAtencion.
                // Selection here always erases, because attention has no validate-only mode.
                case EstadoDescarga.TXTRAMAATENCION:
                    // comprobar el número de reintentos
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        break;
                    }
                    if (_NReintentos != 0)
                        // si no es el primer reintento simplemente reiniciamos las comunicaciones para que se envíe de nuevo la trama pendiente de respuesta
                        _CommTerminal.IniciarTransmision();
                    if ((_NumTramasEnviadas > 2) && _TeleprogKeepAlive)
                    {
                        // nos aseguramos de que agotamos las colas de prioridad
                        _CommTerminal.EnviarPeticion(new PeticionNumEventos());

                        CambiarEstado(EstadoDescarga.RXTRAMAATENCION, 5,
                            EstadoDescarga.TXTRAMAATENCION);
                    }
                    else
                    {
                        // si llegamos aquí es que no hay que enviar KeepAlive
                        if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando)
                        {
                            _CommTerminal.EnviarPeticion(new PeticionTablaAccesos(OperacionTablaAccesos.BORRAR, TablaAccesos.SAR_36_00_12_00_TagsAtencion));
                            _NReintentos++;
                        }
                        else
                        {
                            if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
                            {
                                _CommTerminal.EnviarPeticion(new PeticionTablaAccesos(OperacionTablaAccesos.CONFIRMAR, TablaAccesos.SAR_36_00_12_00_TagsAtencion));
                                _NReintentos++;
                            }
                            else
                            {
                                // Sends the block that DarBloqueAtencion built when the last reply
                                // was handled.
                                _CommTerminal.EnviarPeticion(_PeticionAccesosPendiente);
                                _NReintentos++;
                            }
                        }
                        _NumTramasEnviadas++;
                        CambiarEstado(EstadoDescarga.RXTRAMAATENCION, 5,
                            EstadoDescarga.TXTRAMAATENCION);
                    }

                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Maps the 1-based table counter to the matching table of a configuration state, and
        /// throws for any ID outside 1 to 10. The result can be null, which
        /// SeleccionarSiguienteTabla treats as a reason to rewrite the whole table.
        /// </summary>
        ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso TablaDeID(ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos estado, int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return estado.PerfilesLectores;

                case 2:
                    return estado.ReglasCalendario;

                case 3:
                    return estado.ReglasHorario;

                case 4:
                    return estado.Tags;

                case 5:
                    return estado.DiasEspeciales;

                case 6:
                    return estado.TiposDia;

                case 7:
                    return estado.TiposDiaInclusion;

                case 8:
                    return estado.RangoTipoDias;

                case 9:
                    return estado.TablaPin;

                case 10:
                    return estado.TablaTelefonos;

                default:
                    throw new Exception("Intento de escribir una tabla de accesos desconocida");
            }
        }

        /// <summary>
        /// Returns a fixed count for each table ID from 1 to 10. Tables 2 and 7 follow
        /// _MaxElemsTrama instead of a constant, and any other ID throws.
        /// </summary>
        int TamanoElementoTabla(int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return 16;

                case 2:
                    return _MaxElemsTrama;

                case 3:
                    return 8;

                case 4:
                    return 6;

                case 5:
                    return 8;

                case 6:
                    return 8;

                case 7:
                    return _MaxElemsTrama;

                case 8:
                    return 4;

                case 9:
                    return 2;

                case 10:
                    return 5;

                default:
                    throw new Exception("Intento de escribir una tabla de accesos desconocida");
            }
        }

        /// <summary>
        /// Returns an upper bound for each table ID from 1 to 10, and any other ID throws. The
        /// attention table does not use this method; DarBloqueAtencion keeps its own local limit of
        /// 512.
        /// </summary>
        int MaxElementoTabla(int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return 64;

                case 2:
                    return 128;

                case 3:
                    return 256;

                case 4:
                    return 512;

                case 5:
                    return 128;

                case 6:
                    return 128;

                case 7:
                    return 64;

                case 8:
                    return 128;

                case 9:
                    return 512;

                case 10:
                    return 512;

                default:
                    throw new Exception("Intento de escribir una tabla de accesos desconocida");
            }
        }

        // devuelve false si no hay nada pendiente
        bool BuscarSiguienteTablaPendiente()
        {
            // Starting from 0, ten calls move the counter to 1 through 10. The eleventh call
            // returns false and leaves the counter at 10.
            if (_TablaActual == 10) // por el momento sólo tenemos 10 posibles tablas (y la SAR_36_00_12_00_TagsAtencion SE PROGRAMA APARTE), las numeradas del 1..9 y la 11
                return false;

            _TablaActual++;
            return true;
        }

        /// <summary>
        /// Moves on to the next access table, or after table 10 records the download as done. On
        /// completion it rewrites the terminal's stored configuration so that nothing stays
        /// pending. It then closes the current teleprogramming and picks the next state:
        /// TXMOTIVOFIN if none are left, TXTRAMATP otherwise.
        /// </summary>
        void SeleccionarSiguienteTabla()
        {
            if (!BuscarSiguienteTablaPendiente())
                using (BDDataContext dc = new BDDataContext())
                {
                    // _TeleprogsActuales[0] is the teleprogramming being served, so the list must
                    // not be empty when this runs.
                    REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                    if (recurso != null)
                    {
                        PAComun.ConfiguracionRecursosXML.Terminal conf = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                        if (conf != null)
                        {
                            ConfiguracionTerminalFenbenia c = conf.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                            if (c != null)
                            {
                                // Clearing the pending flag and AccesosAAplicar makes a later
                                // IniciarProgramacionAccesos finish at once. AccesosAnterior takes
                                // the set just applied, so the next download can compare against
                                // it and send differences only.
                                c.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                c.ConfiguracionAccesos.AccesosAAplicar = null;
                                c.ConfiguracionAccesos.AccesosAnterior = _AccesosNuevo;
                                conf.ConfiguracionTerminal = c;

                                // The flag is read before the configuration is written, so the
                                // value restored below is the one from before this write.
                                bool cambioConfActual = false;
                                REC_EstadoConfiguracionRecurso estadoConf = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[0].IDTerminal);
                                if (estadoConf != null) cambioConfActual = estadoConf.CambioConfiguracion;

                                recurso.EscribirConfiguracion(conf);
                                dc.SubmitChanges();

                                if (estadoConf != null)
                                {
                                    // A second context reloads the state row after the first
                                    // SubmitChanges. The flag ends with the value read before the
                                    // write.
                                    using (BDDataContext dc2 = new BDDataContext())
                                    {
                                        estadoConf = dc2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[0].IDTerminal);
                                        estadoConf.CambioConfiguracion = !cambioConfActual; //truco para que salte el trigger de Configuración cambiada
                                        estadoConf.CambioConfiguracion = cambioConfActual;
                                        dc2.SubmitChanges();
                                    }
                                }
                            }
                            {
                                // Applies the same completion steps when the stored configuration
                                // is a ConfiguracionNX0340.
                                ConfiguracionNX0340 c2 = conf.ConfiguracionTerminal as ConfiguracionNX0340;
                                if (c2 != null)
                                {
                                    c2.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                    c2.ConfiguracionAccesos.AccesosAAplicar = null;
                                    c2.ConfiguracionAccesos.AccesosAnterior = _AccesosNuevo;
                                    conf.ConfiguracionTerminal = c2;

                                    bool cambioConfActual = false;
                                    REC_EstadoConfiguracionRecurso estadoConf = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[0].IDTerminal);
                                    if (estadoConf != null) cambioConfActual = estadoConf.CambioConfiguracion;

                                    recurso.EscribirConfiguracion(conf);
                                    dc.SubmitChanges();

                                    if (estadoConf != null)
                                    {
                                        using (BDDataContext dc2 = new BDDataContext())
                                        {
                                            estadoConf = dc2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[0].IDTerminal);
                                            estadoConf.CambioConfiguracion = !cambioConfActual; //truco para que salte el trigger de Configuración cambiada
                                            estadoConf.CambioConfiguracion = cambioConfActual;
                                            dc2.SubmitChanges();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // These steps run once all tables are done, even when the resource or its
                    // configuration could not be read above.
                    _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.CORRECTA;
                    _NReintentos = 0;
                    DarBloqueTeleprogs(null);
                    // The count is read after DarBloqueTeleprogs returns. With no teleprogramming
                    // left the session moves to its end reason; otherwise the next one is sent.
                    if (_TeleprogsActuales.Count == 0)
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    else
                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                }
            else
            {
                // Each new table starts at element 0 in the selection phase, with a fresh retry
                // count.
                _ElemActual = 0;
                _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Seleccionando;
                _NReintentos = 0;
                // Only differences are sent when a previous set exists and the new table is
                // present with a checksum other than -1. Example: on a first download _AccesosAnt
                // is null, so the table is rewritten whole and WorkerAccesos sends BORRAR instead
                // of VALIDAR.
                _TransmitirSoloDif = true;
                if (_AccesosAnt == null)
                    _TransmitirSoloDif = false;
                ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tabla = TablaDeID(_AccesosNuevo, _TablaActual);
                if ((tabla == null) || (tabla.Checksum == -1))
                    _TransmitirSoloDif = false;
                CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
            }
        }

        // sabemos que hay algo que programar (no nos ponemos a comprobarlo todo para no llenar la memoria de trabajo, que ya es poca), y comprobamos qué podemos hacer
        void IniciarProgramacionAccesos(int idTerminal)
        {
            // Loads the terminal's configuration, accepting either ConfiguracionTerminalFenbenia
            // or ConfiguracionNX0340. It resets the table and element counters before any table is
            // selected.
            using (var dc = new BDDataContext())
            {
                REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal);
                if (recurso != null)
                {
                    Terminal terminal = recurso.LeerConfiguracion() as Terminal;
                    if (terminal != null)
                    {
                        ConfiguracionTerminalFenbenia conf = terminal.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                        if (conf != null)
                        {
                            _TablaActual = 0;
                            _ElemActual = 0;
                            // With nothing to apply, the teleprogramming is closed as correct and
                            // the session moves on without sending any table.
                            if (conf.ConfiguracionAccesos.AccesosAAplicar == null) //esto creo que no puede pasar
                            {
                                _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.CORRECTA;
                                _NReintentos = 0;
                                DarBloqueTeleprogs(null);
                                if (_TeleprogsActuales.Count == 0)
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                else
                                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                return;
                            }
                            // _AccesosAnt drives diff-only sending. _AccesosNuevo is kept until
                            // completion stores it as the previous set.
                            _AccesosAnt = conf.ConfiguracionAccesos.AccesosAnterior;
                            _AccesosNuevo = conf.ConfiguracionAccesos.AccesosAAplicar;
                            // _TablaActual is 0 here, so this call selects table 1.
                            SeleccionarSiguienteTabla();
                            return;
                        }
                        else
                        {
                            ConfiguracionNX0340 conf2 = terminal.ConfiguracionTerminal as ConfiguracionNX0340;

                            if (conf2 != null)
                            {
                                _TablaActual = 0;
                                _ElemActual = 0;
                                if (conf2.ConfiguracionAccesos.AccesosAAplicar == null) //esto creo que no puede pasar
                                {
                                    _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.CORRECTA;
                                    _NReintentos = 0;
                                    DarBloqueTeleprogs(null);
                                    if (_TeleprogsActuales.Count == 0)
                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                    else
                                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                    return;
                                }
                                // ninguno de los dos accesos debería ser nulo llegados a este punto..
                                _AccesosAnt = conf2.ConfiguracionAccesos.AccesosAnterior;
                                _AccesosNuevo = conf2.ConfiguracionAccesos.AccesosAAplicar;
                                SeleccionarSiguienteTabla();
                                return;
                            }
                        }
                    }
                }
                // Reached when the resource, its Terminal configuration or a known configuration
                // type is missing. The teleprogramming is marked ERROR and the session moves on.
                _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.ERROR;
                _NReintentos = 0;
                DarBloqueTeleprogs(null);
                if (_TeleprogsActuales.Count == 0)
                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                else
                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                return;
            }
        }

        #endregion

        #region Métodos relacionados con la programación de atención

        /// <summary>
        /// Loads the attention tag table from SAR_TagsAtencion.xml in the current directory; any
        /// failure leaves _TarjetasAtencion null. The file's last write time is stored so
        /// FinAtencion can detect a later rewrite.
        /// </summary>
        void DeserializarPresencia()
        {
            _TarjetasAtencion = null;
            try
            {
                // deserializar los permisos de atención de la época
                _TarjetasAtencion =
                    (ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso)
                        PGObjetoSerializableXML.DeserializarFichero(typeof(ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso),
                            Directory.GetCurrentDirectory() + @"\SAR_TagsAtencion.xml");
            }
            catch
            {
            }

            // File.GetLastWriteTime returns a fixed default time instead of throwing when the file
            // is missing.
            _FechaCambioTarjetas = File.GetLastWriteTime(Directory.GetCurrentDirectory() + @"\SAR_TagsAtencion.xml");
        }

        /// <summary>
        /// Closes the attention teleprogramming as correct, unless the file has changed since the
        /// recorded time and still exists; then it is left PENDIENTE so it is programmed again.
        /// Example: the file was loaded when its write time was T1 and rewritten at T2 during the
        /// download. T1 differs from T2, so the state becomes PENDIENTE. The stored time is then
        /// refreshed, so the next check compares against T2.
        /// </summary>
        void FinAtencion()
        {
            _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.CORRECTA;
            if ((_FechaCambioTarjetas != File.GetLastWriteTime(Directory.GetCurrentDirectory() + @"\SAR_TagsAtencion.xml")) &&
                File.Exists(Directory.GetCurrentDirectory() + @"\SAR_TagsAtencion.xml")) // algún motivo para que no exista?? bueno, el try debería solucionarlo..
                _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.PENDIENTE;
            _FechaCambioTarjetas = File.GetLastWriteTime(Directory.GetCurrentDirectory() + @"\SAR_TagsAtencion.xml");
        }

        /// <summary>
        /// Handles the reply to a select or confirm on the attention table. In the selection phase,
        /// an OK fetches the first write block. If there is none, the teleprogramming ends without
        /// a confirm; otherwise the write phase starts. In the apply phase, an OK ends the
        /// teleprogramming. An OK while writing, or any result other than OK and FIN_TABLA, changes
        /// nothing here.
        /// </summary>
        void AccesosRespuestaOperacionTablaAtencion(RespuestaTablaAccesos respuesta)
        {
            // FIN_TABLA ends the whole session instead of moving on to the next teleprogramming.
            if (respuesta.Resultado == ResultadosTablaAccesos.FIN_TABLA) // no hay ninguna programada (y no debería pasar)
            {
                FinAtencion();
                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
            }

            if (respuesta.Resultado == ResultadosTablaAccesos.OK)
            {
                // si estamos seleccionando iremos seleccionando con peticiones de escritura de elemento
                if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando)
                {
                    // DarBloqueAtencion starts from _ElemActual, which IniciarProgramacionAtencion
                    // set to 0.
                    _PeticionAccesosPendiente = DarBloqueAtencion();
                    if (_PeticionAccesosPendiente == null)
                    {
                        // si no hay más elementos que enviar para la actualización de la tabla actual empezaremos a mandar operaciones de fin de tabla, uno por cada tabla
                        FinAtencion();
                        _NReintentos = 0;
                        DarBloqueTeleprogs(null);
                        if (_TeleprogsActuales.Count == 0)
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        else
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                    }
                    else
                    {
                        _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Escribiendo;
                        _NReintentos = 0;
                        CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                    }
                }
                else
                {
                    // si estamos escribiendo directamente podemos mandar una confirmación del fin de tabla
                    if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
                    {
                        FinAtencion();
                        _NReintentos = 0;
                        DarBloqueTeleprogs(null);
                        if (_TeleprogsActuales.Count == 0)
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        else
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                    }
                }
            }
        }

        /// <summary>
        /// Called after each element write on the attention table, without inspecting the reply. It
        /// prepares the next block, or switches to Aplicando when the table is used up so
        /// WorkerAccesos sends CONFIRMAR next. In both cases the retry count restarts.
        /// </summary>
        void AccesosRespuestaEscribirElementoAtencion(RespuestaEscribirElementoAccesos respuesta)
        {
            _PeticionAccesosPendiente = DarBloqueAtencion();
            if (_PeticionAccesosPendiente == null) // si no hay más elementos que enviar para la actualización de la tabla actual empezaremos a mandar operaciones de fin de tabla, uno por cada tabla
            {
                _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Aplicando;
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
            else // mandamos la siguiente petición de escritura de elemento
            {
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
        }

        /// <summary>
        /// Builds the next element-write request for the attention table, starting at _ElemActual
        /// and moving it past the elements taken. A null result means nothing is left, and any
        /// exception also yields null, which callers handle as the end of the table.
        /// </summary>
        PeticionEscribirElementoAccesos DarBloqueAtencion()
        {
            try
            {
                // With programming disabled, the first call writes exactly one element: position 0
                // with six bytes each set to 255. _ElemActual then becomes 1, so the next call
                // returns null.
                if (!_ProgramarAtenciones)
                {
                    if (_ElemActual == 0)
                    {
                        // la atención ya tenía copia previa en el terminal y ahora no, y no hay que programar nada.

                        PeticionEscribirElementoAccesos p = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());
                        ElementoAccesos elem = new ElementoAccesos();
                        elem.Posicion = (ushort)_ElemActual;
                        elem.Datos = new byte[6].Select(Byte => (byte)255).ToArray();
                        p.Elementos.Add(elem);
                        _ElemActual++;

                        return p;
                    }
                    return null;
                }

                PeticionEscribirElementoAccesos peticion = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());

                ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tabla = _TarjetasAtencion;

                // Local limit for the attention table. Positions 0 to 511 fit in the ushort
                // Posicion.
                var MaxElementoTabla = 512;
                if (tabla == null)
                {
                    // With no table loaded, the counter is moved to the limit so later calls also
                    // return null.
                    _ElemActual = MaxElementoTabla;
                    return null;
                }

                // A block stops at 512 elements, at the end of the table, or once it holds
                // _MaxElemsTrama elements.
                while ((_ElemActual != MaxElementoTabla) && (peticion.Elementos.Count < _MaxElemsTrama) &&
                       (_ElemActual < tabla.Elementos.Count))
                {
                    // Example with _MaxElemsTrama = 10 and 25 elements: the blocks cover positions
                    // 0 to 9, 10 to 19 and 20 to 24. The fourth call returns null.
                    ElementoAccesos elem = new ElementoAccesos();
                    elem.Posicion = (ushort)_ElemActual;
                    // The element's data is the table entry itself, and its index in the table is
                    // used as its position.
                    elem.Datos = tabla.Elementos[_ElemActual];
                    peticion.Elementos.Add(elem);
                    _ElemActual++;
                }
                // An empty block, which happens once _ElemActual has reached the end, returns
                // null.
                if (peticion.Elementos.Count > 0)
                {
                    return peticion;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Resets the shared download state and reads ProgramarPermisosTarjetas from the
        /// ALARMA_RESISDENCIAL service configuration. The tag file is loaded only when that setting
        /// is on. The attention cycle then starts in the selection phase, where WorkerAccesos
        /// erases SAR_36_00_12_00_TagsAtencion.
        /// </summary>
        void IniciarProgramacionAtencion(int idTerminal)
        {
            _TablaActual = 0;
            _ElemActual = 0;
            _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Seleccionando;
            _NReintentos = 0;
            // Attention always rewrites the whole table, so diff mode stays off.
            _TransmitirSoloDif = false;
            _ProgramarAtenciones = false;

            using (var dc = new BDDataContext())
            {
                PGT_Servicio serv = dc.PGT_Servicios.FirstOrDefault(x => x.ID == (int)TiposServiciosBBDD.ALARMA_RESISDENCIAL);
                if (serv != null)
                {
                    ConfiguracionServicioAlarmasResidenciales conf = (ConfiguracionServicioAlarmasResidenciales)serv.LeerConfiguracion();
                    _ProgramarAtenciones = conf.ProgramarPermisosTarjetas;
                }
                if (_ProgramarAtenciones)
                {
                    DeserializarPresencia();
                    if (_TarjetasAtencion == null)
                    {
                        // esto es que no habia copia del fichero de tarjetas, asi que lo consideramos vacio
                        _ProgramarAtenciones = false;
                    }
                }

                // The transmit state is entered even when programming is disabled.
                // DarBloqueAtencion then supplies the single element filled with 255.
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
        }

        #endregion

        #region Subclases

        /// <summary>
        /// Pairs an OperacionAlarma with two unsigned parameters. The one-argument constructor
        /// leaves both parameters at 0.
        /// </summary>
        class OperacionConParams
        {
            public OperacionAlarma Accion { get; set; }

            public uint Param1 { get; set; }

            public uint Param2 { get; set; }

            public OperacionConParams(OperacionAlarma accion)
            {
                Accion = accion;
            }

            public OperacionConParams(OperacionAlarma accion, uint param1, uint param2)
            {
                Accion = accion;
                Param1 = param1;
                Param2 = param2;
            }
        }

        #endregion
    }
}
