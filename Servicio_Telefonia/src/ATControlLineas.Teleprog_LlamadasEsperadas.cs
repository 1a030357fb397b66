using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Reflection;
using System.Net.Sockets;

using PGNucleo;

using Servicio_Telefonia.IP;

using BD;

using PAComun;
using PAComun.ConfiguracionRecursosXML;

using Protocolo;
using ServicioTelefonia = PAComun.ServicioTelefonia;


namespace Servicio_Telefonia
{
    /// <summary>
    /// Esta clase gestiona todas las líneas, es decir, va leyendo los terminales que están configurados en la base de datos.
    /// 
    /// Las líneas controladas por este SAT se pueden comunicar por telefonía, o por IP con el Canal IP que se comunica
    /// con Asterisk y a este servicio.
    /// </summary>
    public partial class ATControlLineas
    {
        /// <summary>
        /// Hace una conversión del tipo de parámetro de teleprogramación para que aparezca en texto fácil en el estado de teleprogramación
        /// </summary>
        /// <param name="t">Teleprogramación a convertir a su descripción</param>
        /// <returns>Descripción textual de la teleprogramación</returns>
        internal static string BuscarTextoParametroTeleprog(Teleprogramacion t)
        {
            // CenterComM and Loomis share one parameter enumeration. A number that is not defined
            // in that enumeration is shown as a number.
            if (t.TipoTerminal == (int)Terminal.TipoModeloTerminal.CenterComM || t.TipoTerminal == (int)Terminal.TipoModeloTerminal.Loomis)
            {
                // Velbevel y Loomis son lo mismo
                return ((ParametroTeleprogramacionVelbevel)t.Parametro).ToString();
            }
            else if (t.TipoTerminal == (int)Terminal.TipoModeloTerminal.FENBENIA || t.TipoTerminal == (int)Terminal.TipoModeloTerminal.Geneva)
            {
                // Below 1000 and from 2000 up to 2998 the number is a configuration parameter.
                // 2999 itself falls through to the numbered ranges below, none of which match, so
                // it is shown as the plain number.
                if (t.Parametro < 1000 || (t.Parametro >= 2000 && t.Parametro < 2999)) // Son configuraciones
                {
                    // La versión correcta
                    PropertyInfo p = (from x in typeof(ProtocoloTerminal.RecursosGestorClase).GetProperties() where (x.Name == "ConfiguracionFenbenia_" + Configuracion.NombrePorParametro(new ConfiguracionFenbenia(), t.Parametro)) select x).FirstOrDefault();
                    if (p != null)
                    {
                        return (string)p.GetValue(null, null);
                    }
                    // Por compatibilidad
                    p = (from x in typeof(ProtocoloTerminal.RecursosGestorClase).GetProperties() where (x.Name == Configuracion.NombrePorParametro(new ConfiguracionFenbenia(), t.Parametro)) select x).FirstOrDefault();
                    if (p != null)
                    {
                        return (string)p.GetValue(null, null);
                    }
                    String nombre = Configuracion.NombrePorParametro(new ConfiguracionFenbenia(), t.Parametro);
                    if (string.IsNullOrEmpty(nombre))
                    {
                        // Parameters 90 and 91 have no name in the configuration table, so they
                        // get fixed texts here. Any other unnamed parameter is shown as its
                        // number.
                        if (t.Parametro == 90) return Properties.Resources.ATControlLineas_MinutoDeInicioDelModoNoche;
                        if (t.Parametro == 91) return Properties.Resources.ATControlLineas_MinutoDeFinDelModoNoche;
                        return t.Parametro.ToString();
                    }
                    return nombre;
                }
                else if (t.Parametro >= 1000 && t.Parametro < 1100) // Eventos de UCR
                {
                    // The suffix is the index within the block. For example, 1007 is shown as UCR
                    // event 7.
                    return Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + (t.Parametro % 100);
                }
                else if (t.Parametro >= 1100 && t.Parametro < 1200) // Tirador
                {
                    return Properties.Resources.ATControlLineas_Tirador + " " + (t.Parametro % 100);
                }
                else if (t.Parametro >= 1200 && t.Parametro < 1220) // Acción de tirador
                {
                    // These blocks are 20 wide, so the suffix is taken modulo 20. For example,
                    // 1213 is shown as 13 and 1233 also as 13, each with its own label.
                    return Properties.Resources.ATControlLineas_AccionTirador + " " + (t.Parametro % 20);
                }
                else if (t.Parametro >= 1220 && t.Parametro < 1240) // Configuración de Extra de Inal
                {
                    return Properties.Resources.ATControlLineas_CfgExtraInal + " " + (t.Parametro % 20);
                }
                else if (t.Parametro >= 1240 && t.Parametro < 1260) // Tiempo de filtrado de Extra de Inal
                {
                    return Properties.Resources.ATControlLineas_TiempoFiltradoInal + " " + (t.Parametro % 20);
                }
                else if (t.Parametro >= 1300 && t.Parametro < 1320) // Dispositivo periférico
                {
                    return Properties.Resources.ATControlLineas_Periferico + " " + (t.Parametro % 20);
                }
                else if (t.Parametro >= 1320 && t.Parametro < 1340) // Configuración del dispositivo periférico
                {
                    return Properties.Resources.ATControlLineas_CfgPeriferico + " " + (t.Parametro % 20);
                }
                else if (t.Parametro >= 1340 && t.Parametro < 1360) // Configuración2 periférico
                {
                    return Properties.Resources.ATControlLineas_Cfg2Periferico + " " + (t.Parametro % 20);
                }
                else if (t.Parametro == 9002)
                {
                    return Properties.Resources.ATControlLineas_AtenderAlarma;
                }
                else if (t.Parametro == 9004)
                {
                    return Properties.Resources.ATControlLineas_ActTareasPendientes;
                }
                else if (t.Parametro == PROG_ACCESOS_ARTEMIS)
                {
                    return Properties.Resources.ATControlLineas_ControlDeAccesos;
                }
                else if (t.Parametro == 9006)
                {
                    return Properties.Resources.ATControlLineas_TarjAtencion;
                }
                // Despues de aquí todos son de Geneva y solo dispositivos más complicados que no entran en lo demás.
                else if (t.TipoTerminal == (int)Terminal.TipoModeloTerminal.Geneva && t.Parametro >= 3000 && t.Parametro <= 3999) // Config. de configuración
                {
                    PropertyInfo p = (from x in typeof(ProtocoloTerminal.RecursosGestorClase).GetProperties() where (x.Name == "ConfiguracionPortero_" + Configuracion.NombrePorParametro(new ConfiguracionPortero(), t.Parametro % 500)) select x).FirstOrDefault();
                    if (p != null)
                    {
                        return (string)p.GetValue(null, null);
                    }
                    p = (from x in typeof(ProtocoloTerminal.RecursosGestorClase).GetProperties() where (x.Name == Configuracion.NombrePorParametro(new ConfiguracionPortero(), t.Parametro % 500)) select x).FirstOrDefault();
                    if (p != null)
                    {
                        return (string)p.GetValue(null, null);
                    }
                    return Configuracion.NombrePorParametro(new ConfiguracionPortero(), t.Parametro % 500);
                }
                return t.Parametro.ToString();
            }
            // Terminal types other than those handled above always show the parameter as a plain
            // number.
            return t.Parametro.ToString();
        }

        /// <summary>
        /// Calcula si la fecha en el "día" Lunes a domingo entra en el rango de horas
        /// 
        /// "Rango" es Lunes 1/1/2019 a las 22:00 hasta Lunes 1/1/2019 a las 23:00
        /// <para>Y tanto Lunes 1/1/2019 a las 23:00 como Martes 2/1/2019 a las 23:00 entran en el "rango"</para>
        /// </summary>
        /// <param name="fecha">Fecha a comprobar</param>
        /// <param name="rango">Rango de fecha (tipo horas)</param>
        private bool EstaEnRangoHoras(DateTime fecha, PGRangoFecha? rango)
        {
            if (!rango.HasValue)
                return true;
            // With no bounds at all, every time of day counts as inside the window.
            if (rango.Value.Desde == null && rango.Value.Hasta == null)
                return true;
            int h_desde, m_desde, h_hasta, m_hasta;
            // A missing start means the start of the day (00:00) and a missing end means 23:59, so
            // a range with one bound open never wraps past midnight.
            if (rango.Value.Desde == null && rango.Value.Hasta != null)
            {
                h_desde = 0;
                m_desde = 0;
                h_hasta = rango.Value.Hasta.Value.Hour;
                m_hasta = rango.Value.Hasta.Value.Minute;
            }
            else if (rango.Value.Desde != null && rango.Value.Hasta == null)
            {
                h_desde = rango.Value.Desde.Value.Hour;
                m_desde = rango.Value.Desde.Value.Minute;
                h_hasta = 23;
                m_hasta = 59;
            }
            else    // Ninguno de los dos es null
            {
                h_desde = rango.Value.Desde.Value.Hour;
                m_desde = rango.Value.Desde.Value.Minute;
                h_hasta = rango.Value.Hasta.Value.Hour;
                m_hasta = rango.Value.Hasta.Value.Minute;
            }

            int minutos_desde = (h_desde * 60) + m_desde;
            int minutos_hasta = (h_hasta * 60) + m_hasta;
            // Only the hour and minute of the date are compared; the day is ignored, which is why
            // the same window applies on every day of the week.
            int minutos_ahora = (fecha.Hour * 60) + fecha.Minute;

            // When the start is later than the end, the window wraps past midnight. For example,
            // 22:00 to 06:00 gives start 1320 and end 360, so 23:30 (1410) and 05:00 (300) are
            // inside but 12:00 (720) is not.
            if (minutos_desde > minutos_hasta) // Está en "negativo" (ejemplo de 22:00 a 6:00; significa de 22:00 a 23:59 y de 00:00 a 6:00
            {
                if (minutos_ahora >= minutos_desde && minutos_ahora <= 1439)
                    return true;
                if (minutos_ahora >= 0 && minutos_ahora <= minutos_hasta)
                    return true;
                return false;
            }
            else
            {
                // Both ends are inclusive and seconds are ignored. With 22:00 to 23:00, both 22:00
                // and 23:00:59 count as inside, on any day.
                return (minutos_ahora >= minutos_desde && minutos_ahora <= minutos_hasta);
            }
        }

        /// <summary>
        /// Notifica el cambio de estado de una teleprogramación enviando al servidor el evento que corresponde a su tipo
        /// </summary>
        /// <param name="t">Teleprogramación realizada</param>
        private void NotificarCambioEstadoTeleprog(Teleprogramacion t)
        {
            // Firmware and overlay progress are sent with the same event type. Any other
            // programming type not handled below, such as a read, sends no event.
            if (t.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE || t.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY)
            {
                PAComun.ServicioTelefonia.RespuestaEstadoFirmware evento = new PAComun.ServicioTelefonia.RespuestaEstadoFirmware();
                evento.Referencia = null;
                evento.ListaEstadoFirmware = new List<PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware>();
                PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware ef = new PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware();
                ef.IDTerminal = t.IDTerminal;
                ef.Estado = t.Estado;
                ef.Porcentaje = t.PorcentajeFirmware;
                evento.ListaEstadoFirmware.Add(ef);

                _Servicio.Servidor.EnviarEvento(_Servicio, evento);
            }
            else if (t.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH)
            {
                PAComun.ServicioTelefonia.RespuestaEstadoDataFlash evento = new PAComun.ServicioTelefonia.RespuestaEstadoDataFlash();
                evento.Referencia = null;
                evento.ListaEstadoDataFlash = new List<PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash>();
                PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash ef = new PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash();
                ef.IDTerminal = t.IDTerminal;
                ef.Estado = t.Estado;
                ef.Porcentaje = t.PorcentajeFirmware;
                evento.ListaEstadoDataFlash.Add(ef);

                _Servicio.Servidor.EnviarEvento(_Servicio, evento);
            }
            else if (t.Tipo == Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO)
            {
                PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico evento = new PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico();
                evento.Referencia = null;
                evento.ListaEstadoFirmware = new List<PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico>();
                PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico ef = new PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico();
                ef.IDTipoPeriferico = t.TipoDispositivo;
                ef.IDTerminal = t.IDTerminal;
                ef.Estado = t.Estado;
                ef.Porcentaje = t.PorcentajeFirmware;
                evento.ListaEstadoFirmware.Add(ef);

                _Servicio.Servidor.EnviarEvento(_Servicio, evento);
            }
            else if(t.Tipo == Teleprogramacion.TipoProgramacion.TELEPROGRAMAR)
            {
                    PAComun.ServicioTelefonia.RespuestaEstadoProgramacion evento = new PAComun.ServicioTelefonia.RespuestaEstadoProgramacion();
                evento.Referencia = null;
                evento.EstadoTeleprogramaciones = new List<PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal>();
                PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal ef = new PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal();
                ef.IDTerminal = t.IDTerminal;
                ef.IDParametro = t.Parametro;
                ef.Estado = t.Estado;
                ef.Descripcion = ConvertirTextoParametroTeleprog(t);
                ef.Valor = t.Valor;
                // A programming request counts as manual only when it carries a database request
                // ID.
                ef.EsManual = t.IDTeleprogBD != null;
                evento.EstadoTeleprogramaciones.Add(ef);

                _Servicio.Servidor.EnviarEvento(_Servicio, evento);
            }
        }

        /// <summary>
        /// Cuando finaliza una programación, la limpia de la lista de teleprogramaciones y en algunos casos da orden de actualizar la programación
        /// </summary>
        /// <param name="teleprogramacion">Teleprogramación finalizada</param>
        internal void ProgParamTerminada(Teleprogramacion teleprogramacion)
        {
            // Guardamos el valor en programación actual respecto a resource y parámetro
            try
            {
                // Only writes of configuration parameters below 9000 are stored. The 9000 range
                // holds actions, such as attending an alarm, rather than values.
                if (teleprogramacion.Tipo == Teleprogramacion.TipoProgramacion.TELEPROGRAMAR && teleprogramacion.Parametro < 9000)
                {
                    using (BDDataContext bd = new BDDataContext())
                    {
                        SAT_ProgramacionActual pg = (from x in bd.SAT_ProgramacionActuals where x.IDRecurso == teleprogramacion.IDTerminal && x.IDParametro == teleprogramacion.Parametro select x).FirstOrDefault();
                        if(pg != null)
                        {
                            pg.Valor = teleprogramacion.Valor;
                            // A null value is stored as an empty string in both the update path
                            // and the insert path.
                            if (pg.Valor == null) pg.Valor = "";
                            pg.UltimaActualizacion = DateTime.Now;
                        }else
                        {
                            pg = new SAT_ProgramacionActual();
                            pg.IDRecurso = teleprogramacion.IDTerminal;
                            pg.IDParametro = teleprogramacion.Parametro;
                            pg.Valor = teleprogramacion.Valor;
                            if (pg.Valor == null) pg.Valor = "";
                            pg.UltimaActualizacion = DateTime.Now;

                            bd.SAT_ProgramacionActuals.InsertOnSubmit(pg);
                        }
                        
                        // Cambiar ModoHospital de receptor Fenbenia
                        try
                        {
                            // Parameter 84 also changes ModoHospital in the stored Fenbenia
                            // receiver configuration, where 1 means on. A failure here is
                            // swallowed so that the programmed value is still saved by the
                            // SubmitChanges call below.
                            if (teleprogramacion.Parametro == 84)
                            {
                                var recibidor = (from x in bd.REC_Recursos where x.ID == teleprogramacion.IDTerminal select x).FirstOrDefault();
                                if (recibidor != null)
                                {
                                    var t = (Terminal)recibidor.LeerConfiguracion();
                                    if (t.TipoTerminal == Terminal.TipoModeloTerminal.FENBENIA)
                                    {
                                        ((ConfiguracionTerminalFenbenia)t.ConfiguracionTerminal).ModoHospital = (int.Parse(teleprogramacion.Valor) == 1);
                                    }
                                    // The configuration is written back even when the terminal is
                                    // not Fenbenia, in which case it is unchanged.
                                    recibidor.EscribirConfiguracion(t);
                                }
                            }
                        }catch(Exception)
                        { }

                        // The stored value and the receiver configuration change are saved
                        // together in this single submit.
                        bd.SubmitChanges();
                    }
                }
                // Reseteamos la prog 
                else if (teleprogramacion.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE)
                {
                    if (teleprogramacion.Estado == PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto)
                    {
                        using (BDDataContext bd = new BD.BDDataContext())
                        {
                            var recibidor = (from x in bd.REC_Recursos where x.ID == teleprogramacion.IDTerminal select x).FirstOrDefault();
                            if (recibidor != null)
                            {
                                var cfg = recibidor.LeerConfiguracion() as Terminal;
                                if (cfg != null)
                                {
                                    var ffw = (from x in bd.SAT_Firmwares where x.IDTipoTerminal == (int)cfg.TipoTerminal select x).FirstOrDefault();
                                    // After a correct firmware load, the full reprogram is queued
                                    // here only when no overlay exists for that terminal type.
                                    // When an overlay does exist, the reprogram happens in the
                                    // OVERLAY branch below once the overlay has been loaded.
                                    if (ffw.Overlay == null || ffw.Overlay.Length == 0)
                                    {
                                        // Queued actions are shared with other threads, so every
                                        // access to the list is made under its lock.
                                        lock (_AccionTeleprog)
                                        {
                                            AccionTeleprogPendiente atp = new AccionTeleprogPendiente();
                                            atp.Accion = AccionTeleprogPendiente.TAccionTeleprog.PROGRAMARTODO;
                                            atp.IDTerminal = teleprogramacion.IDTerminal;
                                            _AccionTeleprog.Add(atp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (teleprogramacion.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY)
                {
                    if (teleprogramacion.Estado == PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto)
                    {
                        using (BDDataContext bd = new BD.BDDataContext())
                        {
                            var recibidor = (from x in bd.REC_Recursos where x.ID == teleprogramacion.IDTerminal select x).FirstOrDefault();
                            if (recibidor != null)
                            {
                                var cfg = recibidor.LeerConfiguracion() as Terminal;
                                if (cfg != null)
                                {
                                    // The first line that reports this terminal type among its
                                    // known types does the reprogramming, and only if it supports
                                    // IProgramacion.
                                    ATLinea linea = (from x in _Lineas where ((x.ListaTiposConocidos != null) && (x.ListaTiposConocidos.Contains((int)cfg.TipoTerminal))) select x).FirstOrDefault();
                                    if (linea != null && linea is IProgramacion)
                                    {
                                        (linea as IProgramacion).ProgramarTodosLosParametros(teleprogramacion.IDTerminal);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and are not rethrown, so the caller never sees a failure from
                // this method.
                PGLog.LogError("Error actualizando programacion", ex);
            }
        }

        /// <summary>
        /// Solicita la lectura de un parámetro de teleprogramación de un terminal sin Teleprogramación asociada
        /// </summary>
        /// <param name="IDTerminal">ID del terminal al que se le hace la Teleprogramación</param>
        /// <param name="parametro">Parámetro de Teleprogramación que se desea leer</param>
        /// <param name="idRecurso">ID Global del recurso al que informar una vez se finalice</param>
        /// <returns>TRUE si la Teleprogramación es válida y se puede ejecutar / FALSE en caso contrario</returns>
        public bool TeleLeer(int IDTerminal, int parametro, int idRecurso)
        {
            return TeleLeer(IDTerminal, parametro, idRecurso, null);
        }

        /// <summary>
        /// Solicita la lectura de un parámetro de teleprogramación de un terminal
        /// <para>Se puede invocar a cualquiera de los métodos (que funcionan solo sobre canales IP o solo sobre canales telefónicos o los dos), y los Controladores, 
        /// se encargan de encolar el comando en su cola de comandos para mandar como sea por el aire al RecursoGestor</para>
        /// </summary>
        /// <param name="IDTerminal">ID del terminal al que se le hace la Teleprogramación</param>
        /// <param name="parametro">Parámetro de Teleprogramación que se desea leer</param>
        /// <param name="idRecurso">ID Gloabal del recurso al que informar una vez se finalice</param>
        /// <param name="idBD">ID de la Teleprogramación, para así poder contestar a la petición de LineaIP con el estado</param>
        /// <returns>TRUE si la Teleprogramación es válida y se puede ejecutar / FALSE en caso contrario</returns>
        public bool TeleLeer(int IDTerminal, int parametro, int idRecurso, int? idBD)
        {
            lock (_ListaTeleprogramaciones)
            {
                // An existing entry for the same terminal and parameter is reused only while it is
                // pending or in error; one that is in progress or finished is left alone, and a
                // new entry is added beside it. Reuse resets the retry count to zero so the entry
                // gets its full attempts again.
                var t = (from x in _ListaTeleprogramaciones where x.IDTerminal == IDTerminal && x.Parametro == parametro && (x.Estado == ServicioTelefonia.EstadoTeleprogramacion.SinTeleprogramar || x.Estado == ServicioTelefonia.EstadoTeleprogramacion.Error) select x).FirstOrDefault();
                if (t != null) // Existe una anterior, reseteamos estado para que la ejecute
                {
                    t.Estado = ServicioTelefonia.EstadoTeleprogramacion.SinTeleprogramar;
                    t.nIntentos = 0;
                }
                else // Nueva teleprogramación
                {
                    using (BDDataContext bd = new BDDataContext())
                    {
                        Teleprogramacion tprog = new Teleprogramacion();
                        var recibidor = (from x in bd.REC_Recursos where x.ID == IDTerminal select x).FirstOrDefault();
                        // Returning false adds nothing to the list, and the list is not saved
                        // again.
                        if (recibidor == null) // No existe este recuro
                            return false;

                        // For IP lines the address takes the place of a phone extension, and the
                        // type is fixed to LiniaIP instead of the terminal's model.
                        if (recibidor.IDTipoRecurso == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015)
                        {
                            // Buscamos la IP Directamente
                            NX0015 lineaIP = (recibidor.LeerConfiguracion() as NX0015);
                            if (lineaIP == null) // No existe este recuro o no es un aparato telefónico
                                return false;

                            tprog.ControlLineas = this;
                            tprog.IDTerminal = IDTerminal;
                            tprog.Estado = ServicioTelefonia.EstadoTeleprogramacion.SinTeleprogramar;
                            tprog.Extension = lineaIP.IP;
                            tprog.Parametro = parametro;
                            tprog.TipoTerminal = (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015;
                            tprog.Tipo = Teleprogramacion.TipoProgramacion.TELELEER;
                            tprog.PorcentajeFirmware = 0;
                            tprog.IDRecurso = idRecurso;
                            tprog.IDTeleprogBD = idBD;
                        }
                        else
                        {
                            Terminal terminal = (recibidor.LeerConfiguracion() as Terminal);
                            if (terminal == null) // No existe este recuro o no es un aparato telefónico
                                return false;

                            tprog.ControlLineas = this;
                            tprog.IDTerminal = IDTerminal;
                            tprog.Estado = ServicioTelefonia.EstadoTeleprogramacion.SinTeleprogramar;
                            // This cast assumes that every terminal here is a telephone device.
                            tprog.Extension = ((Dispositivo_Telefonico)terminal).Telefono;
                            tprog.Parametro = parametro;
                            tprog.TipoTerminal = (int)terminal.TipoTerminal;
                            tprog.Tipo = Teleprogramacion.TipoProgramacion.TELELEER;
                            tprog.PorcentajeFirmware = 0;
                            tprog.IDRecurso = idRecurso;
                            tprog.IDTeleprogBD = idBD;
                        }

                        _ListaTeleprogramaciones.Add(tprog);
                    }
                }
                // The list is saved after each accepted request, whether it is new or reused, and
                // this is done while the lock is still held.
                SerializarLista();
            }
            return true;
        }

        /// <summary>
        /// Solicita la programación de todo un terminal a sus valores en base de datos
        /// </summary>
        /// <param name="idTerminal">ID del terminal a programar</param>
        public void ProgramarTodo(int idTerminal)
        {
            // Only the request is queued here; the actual work is done later by whatever consumes
            // the pending actions.
            lock (_AccionTeleprog)
            {
                AccionTeleprogPendiente atp = new AccionTeleprogPendiente();
                atp.Accion = AccionTeleprogPendiente.TAccionTeleprog.PROGRAMARTODO;
                atp.IDTerminal = idTerminal;
                _AccionTeleprog.Add(atp);
            }
        }

        /// <summary>
        /// Solicita leer todos los parámetros de teleprogramación de un terminal
        /// </summary>
        /// <param name="idTerminal">ID del terminal a leer</param>
        public void LeerTodo(int idTerminal)
        {
            lock (_AccionTeleprog)
            {
                AccionTeleprogPendiente atp = new AccionTeleprogPendiente();
                atp.Accion = AccionTeleprogPendiente.TAccionTeleprog.LEERTODO;
                atp.IDTerminal = idTerminal;
                _AccionTeleprog.Add(atp);
            }
        }

        /// <summary>
        /// La LíneaIP espera a que se le llame por parte de un terminal o por parte de Asterisk, para llamadas desde fuera del centro
        /// </summary>
        /// <param name="idLineaIP">ID global de la LíneaIP que espera</param>
        /// <param name="idTerminal">ID global del terminal que tiene que llamar</param>
        /// <param name="extension">Extensión que llama (es única dentro de una central y será la que use para la conexión)</param>
        /// <param name="tipo">Tipo de llamada que espera (Teleprogramación, time-recording, acción del configurador, perifericos, etc)</param>
        /// <param name="extra">Información extra que depende del tipo</param>
        /// <param name="extra2">Información extra que depende del tipo</param>
        public void EsperarLlamada(int idLineaIP, int idTerminal, String extension, LlamadaEsperada.TTipoLlamada tipo, Object extra, Object extra2 = null)
        {
            LlamadaEsperada llamada = new LlamadaEsperada();
            llamada.IDLineaIP = idLineaIP;
            llamada.IDTerminal = idTerminal;
            llamada.Extension = extension;
            llamada.FechaInicio = DateTime.Now;
            llamada.TipoLlamada = tipo;
            llamada.Extra = extra;
            llamada.Extra2 = extra2;

            // Waiting calls are never deduplicated, so the same extension can be queued more than
            // once, and a lookup returns the first match.
            lock (_LlamadaEsperada)
            {
                _LlamadaEsperada.Add(llamada);
            }
        }
        /// <summary>
        /// Busca en la lista de Llamadas Esperadas a ver si alguna línea IP está esperando llamada desde esa extensión
        /// </summary>
        /// <param name="extension">Extensión a buscar</param>
        /// <param name="llamada">La Llamada Esperada si existe o NULL si no.</param>
        public void HayLlamadaEsperada(String extension, out LlamadaEsperada llamada)
        {
            // This search takes the same lock that EsperarLlamada uses when adding to the
            // list.
            lock (_LlamadaEsperada)
            {
                llamada = (from x in _LlamadaEsperada where x.Extension == extension select x).FirstOrDefault();
            }
        }

        /// <summary>
        /// Se ha conectado una Llamada esperada que estaba en los Canales IP, se avisa a la línea IP que espera y que se procese
        /// </summary>
        /// <param name="llamada">Llamada que se ha realizado</param>
        /// <param name="linea">Terminal o Asteriso que ha realizado la llamada</param>
        internal void LlamadaEsperadaRecibida(LlamadaEsperada llamada, ATLinea linea)
        {
            // If no IP line with that ID exists, the received call is silently ignored.
            LineaFenbeniaIP fenbenia = (from x in _LineasIP where x.ID == llamada.IDLineaIP select x).FirstOrDefault();
            if (fenbenia != null)
            {
                fenbenia.LlamadaEsperadaRecibida(linea);
            }
        }

        internal bool HayLineaIPConectada(String extension)
        {
            // True only when an IP line with this extension exists and is currently connected.
            return (from x in _LineasIP where x.Extension == extension && x.Conectada select x).FirstOrDefault() != null;
        }
    }
}
