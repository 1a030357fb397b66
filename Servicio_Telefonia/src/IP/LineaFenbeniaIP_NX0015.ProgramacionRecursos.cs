/*
 * Pushes stored resource settings into terminals as numbered parameter writes through
 * _ControlLineas.Teleprogramar, or as TeleLeer read requests. ProgramarRecurso branches on the
 * resource type. For an NX0015 it either imports the terminal's own parameters from its MySQL
 * table into the stored configuration, or sends the stored parameters and SIP fields, then
 * programs each child resource with the NX0015 as terminal, and ends with a write to 9006. Child
 * devices write to the terminal's ID, at addresses offset by their bus module or position.
 * ReprogramarTodasUCRs rebuilds the list of RF UCR codes for a terminal's zones.
 * DesprogramarRecurso sends nothing.
 */
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Protocolo;
using static Protocolo.Configuracion;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using static PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        /// <summary>
        /// Writes the RF code of every RfUcr resource in the terminal's zone and in the zones
        /// returned by PLA_LeerZonasHijas into consecutive slots starting at 1001, then sends empty
        /// values to the slots left up to 1008. For example, three UCRs fill 1001 to 1003, and 1004
        /// to 1008 are cleared.
        /// </summary>
        public void ReprogramarTodasUCRs(BD.REC_Recurso terminal)
        {
            // When automatic teleprogramming is off, the method returns before any write, so the
            // terminal keeps its current list.
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;
            using (var bd = new BD.BDDataContext())
            {
                int indice = 0;

                var zonas = bd.PLA_LeerZonasHijas(terminal.IDZona).Select(x => x.IDZona).ToList();
                // The terminal's own zone is appended after the child zones, so its UCRs take the
                // slots after theirs.
                zonas.Add(terminal.IDZona);
                foreach (var idzona in zonas)
                {
                    foreach (int idrecurso in bd.VREC_RecursoPlazas.Where(x => x.IDZona == idzona).Select(x => x.IDRecurso))
                    {
                        // Resources in the zone that are not of type RfUcr give null here and are
                        // skipped without using a slot.
                        BD.REC_Recurso recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == idrecurso && x.IDTipoRecurso == (int)Recurso.TipoRecurso.RfUcr);
                        if (recurso != null)
                        {
                            Dispositivo_RF config = (Dispositivo_RF)recurso.LeerConfiguracion();
                            if (config != null)
                            {
                                // The slot index advances only after a code has been written, so
                                // the slots stay contiguous even when a configuration reads as
                                // null.
                                _ControlLineas.Teleprogramar(terminal.ID, 1001 + indice, config.CodigoRF_Int.ToString());
                                indice += 1;
                            }
                        }
                    }
                }
                // The padding loop runs only while fewer than eight codes have been written. With
                // eight or more it sends nothing.
                for (; indice < 8; )
                {
                    _ControlLineas.Teleprogramar(terminal.ID, 1001 + indice, "");
                    indice += 1;
                }
            }
        }
        /// <summary>
        /// Sends the configuration of one resource to the terminal it hangs from. Resource types
        /// that match no case send nothing. In every case except NX0015, the writes go to
        /// terminal.ID. For an NX0015 they go to the resource's own ID, and the NX0015 is then
        /// passed as the terminal for its children.
        /// </summary>
        public void ProgramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
            switch ((int)recurso.IDTipoRecurso)
            {
                case (int)Recurso.TipoRecurso.NX0015:
                    NX0015 nx0015 = recurso.LeerConfiguracion() as NX0015;
                    // When this flag is set, the branch imports the terminal's parameters instead
                    // of sending them. It then sends only the 9006 write and breaks. The stored
                    // parameters are sent on a later call, once the flag has been cleared and
                    // saved.
                    if (nx0015.LeerConfiguracionDeTerminal)
                    {
                        using (var gBD = new BD.BDDataContext())
                        {
                            // The resource is reloaded in this data context so that the change
                            // made by EscribirConfiguracion is tracked, and then submitted, by
                            // gBD.
                            var recAjustado = gBD.REC_Recursos.FirstOrDefault(x => x.ID == recurso.ID);
                            var conexionMySql = ConexionMysql();
                            try
                            {
                                conexionMySql.Open();

                                using (MySql.Data.MySqlClient.MySqlCommand Query = new MySql.Data.MySqlClient.MySqlCommand("SELECT * FROM TER_Configuracion", conexionMySql))
                                {
                                    MySql.Data.MySqlClient.MySqlDataReader Datos = Query.ExecuteReader();
                                    List<ParConfig> pars = new List<ParConfig>();

                                    // Each row gives one ParConfig. Rows whose Valor is NULL are
                                    // left out altogether, rather than stored with a null value.
                                    while (Datos.Read())
                                    {
                                        int IDParametro = Datos.GetInt32(Datos.GetOrdinal("IDParametro"));
                                        string _valor = null;
                                        if (Datos.IsDBNull(Datos.GetOrdinal("Valor")) == false)
                                        {
                                            _valor = Datos.GetString(Datos.GetOrdinal("Valor"));
                                            ParConfig p = new ParConfig();
                                            p.IDParametro = IDParametro;
                                            p.Valor = _valor;
                                            pars.Add(p);
                                        }
                                    }
                                    Datos.Close();
                                    conexionMySql.Close();
                                    // Configuracion is replaced with the XML built by
                                    // ConfiguracionDeMySql. That XML is the list the sending
                                    // branch later deserializes to decide which parameters to
                                    // send.
                                    nx0015.Configuracion = ConfiguracionDeMySql(nx0015.Enums);
                                    nx0015.LeerConfiguracionDeTerminal = false;
                                    nx0015.Params = pars;

                                    // The terminal's CambioConfiguracion flag is read before the
                                    // save and written back afterwards. Whatever value it held
                                    // before this import is the value left once the import is
                                    // done.
                                    var est_conf = gBD.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                    bool actualizarFlagCambio = false;
                                    if (est_conf != null)
                                        actualizarFlagCambio = est_conf.CambioConfiguracion;

                                    recAjustado.EscribirConfiguracion(nx0015);
                                    gBD.SubmitChanges();

                                    if (est_conf != null)
                                    {
                                        // A fresh context is used so that the row is read again
                                        // from the database, rather than taken from the entity gBD
                                        // already holds in its cache.
                                        using (var gBD2 = new BD.BDDataContext())
                                        {
                                            est_conf = gBD2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                            est_conf.CambioConfiguracion = actualizarFlagCambio;
                                            gBD2.SubmitChanges();
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Any failure in the MySQL read or in the saves is logged and
                                // swallowed. The 9006 write after this block is still sent.
                                PGLog.LogError("Excepcion en ProgramarRecurso para NX0015", ex);
                            }
                        }
                        _ControlLineas.Teleprogramar(recurso.ID, 9006, "");
                        break;
                    }

                    // DTD processing is prohibited while the stored configuration XML is
                    // deserialized into the list of known parameters.
                    XmlReader reader = new XmlTextReader(new StringReader(nx0015.Configuracion)) { DtdProcessing = DtdProcessing.Prohibit };
                    XmlSerializer xmll = new XmlSerializer(typeof(PGNucleo.GestorClase.TListaConfiguracion));
                    PGNucleo.GestorClase.TListaConfiguracion lPars = (PGNucleo.GestorClase.TListaConfiguracion)xmll.Deserialize(reader);
                    // A stored parameter is sent only when the list has an entry whose Nombre
                    // equals its IDParametro as a decimal string. For example, parameter 42 goes
                    // out only if some entry is named "42".
                    foreach (ParConfig p in nx0015.Params)
                    {
                        if (lPars.Exists(x => x.Nombre == p.IDParametro.ToString()))
                            _ControlLineas.Teleprogramar(recurso.ID, p.IDParametro, p.Valor);
                    }
                    // The SIP server, phone number and SIP password are always written, at 8101 to
                    // 8103, after the filtered parameters.
                    _ControlLineas.Teleprogramar(recurso.ID, 8101, nx0015.ServidorSIP);
                    _ControlLineas.Teleprogramar(recurso.ID, 8102, nx0015.Telefono);
                    _ControlLineas.Teleprogramar(recurso.ID, 8103, nx0015.PasswordSIP);
                    // Each child resource is programmed with this NX0015 as its terminal, before
                    // the closing 9006 write.
                    foreach (BD.REC_Recurso rec in recurso.REC_Recurso_REC_Recursos)
                    {
                        ProgramarRecurso(rec, recurso);
                    }
                    _ControlLineas.Teleprogramar(recurso.ID, 9006, "");
                    break;

                case (int)Recurso.TipoRecurso.NX0140:
                case (int)Recurso.TipoRecurso.NX0185:
                case (int)Recurso.TipoRecurso.NX0186:
                    // Cabled inputs need a configuration with a position, or nothing is sent. The
                    // zone is worked out before that check, whether or not it is used.
                    Dispositivo_Cableado cab = (Dispositivo_Cableado)recurso.LeerConfiguracion();
                    uint zona = DarZonaDeRecurso(recurso, terminal);
                    if ((cab != null) && (cab.Posicion.HasValue))
                    {
                        int prioridad = 0;
                        // Maps the alarm priority to the number the terminal receives, for example
                        // Incendio to 10 and Seguridad to 9. A value with no case keeps 0, the
                        // same number as Coaccion.
                        switch (cab.Prioridad)
                        {
                            case TipoPrioridadAlarma.Coaccion: prioridad = 0; break;
                            case TipoPrioridadAlarma.Incendio: prioridad = 10; break;
                            case TipoPrioridadAlarma.Medica: prioridad = 11; break;
                            case TipoPrioridadAlarma.Robo: prioridad = 12; break;

                            case TipoPrioridadAlarma.Evento: prioridad = 4; break;
                            case TipoPrioridadAlarma.Preventiva: prioridad = 5; break;
                            case TipoPrioridadAlarma.Proteccion: prioridad = 3; break;
                            case TipoPrioridadAlarma.Programable: prioridad = 13; break;
                            case TipoPrioridadAlarma.Seguridad: prioridad = 9; break;
                        }

                        // The three writes are keyed by the input's module and position, and carry
                        // the priority, the zone and the supervision flag.
                        TeleprogramarAccionEntrada(terminal.ID, (int)cab.Modulo, cab.Posicion.Value, prioridad);
                        TeleprogramarZonaEntrada(terminal.ID, (int)cab.Modulo, cab.Posicion.Value, zona);
                        TeleprogramarSuperivisionEntrada(terminal.ID, (int)cab.Modulo, cab.Posicion.Value, cab.Supervisado);
                    }
                    break;

                case (int)Recurso.TipoRecurso.PNX0390:
                    Lector_RFID_Fenbenia lec_ibe = recurso.LeerConfiguracion() as Lector_RFID_Fenbenia;
                    if (lec_ibe != null)
                    {
                        uint zona_lec = DarZonaDeRecurso(recurso, terminal);
                        // Readers use two addresses offset by their bus module: 1350 + module gets
                        // the action number and 1500 + module gets the zone. For module 3 these
                        // are 1353 and 1503.
                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)lec_ibe.ModuloBus, ((int)lec_ibe.Accion).ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)lec_ibe.ModuloBus, zona_lec.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0125:
                    // The NX0125 reader uses the same two writes as the PNX0390 one.
                    Lector_RFID_NX0125 lec = recurso.LeerConfiguracion() as Lector_RFID_NX0125;
                    if (lec != null)
                    {
                        uint zona_lec = DarZonaDeRecurso(recurso, terminal);
                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)lec.ModuloBus, ((int)lec.Accion).ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)lec.ModuloBus, zona_lec.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0126:
                    // The NX0126 reader uses the same two writes again.
                    Lector_RFID_NX0126 lec_nx0126 = recurso.LeerConfiguracion() as Lector_RFID_NX0126;
                    if (lec_nx0126 != null)
                    {
                        uint zona_lec = DarZonaDeRecurso(recurso, terminal);
                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)lec_nx0126.ModuloBus, ((int)lec_nx0126.Accion).ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)lec_nx0126.ModuloBus, zona_lec.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0110:
                    Boton_Atencion bot = recurso.LeerConfiguracion() as Boton_Atencion;
                    uint zona_bot = DarZonaDeRecurso(recurso, terminal);
                    if (bot != null)
                    {
                        // An attention button is always sent priority 9, with no per-device
                        // choice, together with its zone.
                        TeleprogramarAccionEntrada(terminal.ID, (int)bot.Modulo, bot.Posicion.Value, 9);
                        TeleprogramarZonaEntrada(terminal.ID, (int)bot.Modulo, bot.Posicion.Value, zona_bot);
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0150:
                    Teclado_Antivandalico ant = recurso.LeerConfiguracion() as Teclado_Antivandalico;
                    if (ant != null)
                    {
                        // The associated reader number is sent with bit 0x10 added in acoustic
                        // RFID keypad mode. For example, reader 2 becomes 18.
                        int lector_fr = (int)ant.LectorAsociado;
                        if (ant.ModoTeclado == Teclado_Antivandalico.ModoLector.Teclado_RFID_Acustico)
                            lector_fr |= 0x00010;
                        // The terminal's actions are reprogrammed before the keypad's own 1350 +
                        // module write.
                        ReprogramarAcciones(terminal);

                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)ant.ModuloBus, lector_fr.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0171:
                    Luz_Pasillo_NX0171 lp_nx0171 = recurso.LeerConfiguracion() as Luz_Pasillo_NX0171;
                    uint zona_lp = DarZonaDeRecurso(recurso, terminal);
                    if (lp_nx0171 != null)
                    {
                        // The corridor light writes its zone at 1500 + module, then has the
                        // terminal's actions reprogrammed.
                        _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)lp_nx0171.ModuloBus, zona_lp.ToString());
                        ReprogramarAcciones(terminal);
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0120:
                case (int)Recurso.TipoRecurso.NX0181:
                case (int)Recurso.TipoRecurso.NX0184:
                case (int)Recurso.TipoRecurso.NX0191:
                    // These types have no writes of their own. Adding or changing one only
                    // triggers the terminal's action reprogramming.
                    ReprogramarAcciones(terminal);
                    break;

                case (int)Recurso.TipoRecurso.NX0173:
                    Luz_Pasillo_NX0173 lp_nx0173 = recurso.LeerConfiguracion() as Luz_Pasillo_NX0173;
                    if (lp_nx0173 != null)
                    {
                        uint zona_lp_nx0173 = DarZonaDeRecurso(recurso, terminal);
                        // The control value packs three flags: acoustic warning is 1, global state
                        // is 2 and other terminals' state is 4. All three give 7. Luminosity goes
                        // separately to 1400 + module.
                        int val_control = 0;
                        if (lp_nx0173.AvisoAcustico)
                            val_control |= 0x1;
                        if (lp_nx0173.MostrarEstadoGlobal)
                            val_control |= 0x2;
                        if (lp_nx0173.MostrarEstadoOtrosTerminales)
                            val_control |= 0x4;
                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)lp_nx0173.ModuloBus, val_control.ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)lp_nx0173.ModuloBus, zona_lp_nx0173.ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + (int)lp_nx0173.ModuloBus, lp_nx0173.Luminosidad.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0370:
                case (int)Recurso.TipoRecurso.NX0362:
                    // Both of these types are read with the NX0392 configuration class.
                    NX0392 nx0392 = recurso.LeerConfiguracion() as NX0392;
                    if (nx0392 != null)
                    {
                        // The display value packs four flags: red LED dimming is 1, card start
                        // only is 2, alarms without audio is 4 and attend all zones is 8. Dimming
                        // plus all zones gives 9.
                        int val_display = 0;

                        if (nx0392.AtenuarLedRojo)
                            val_display |= 0x01;

                        if (nx0392.SoloInicioTarjeta)
                            val_display |= 0x02;

                        if (nx0392.AlarmasSinAudio)
                            val_display |= 0x04;

                        if (nx0392.AtenderTodasZonas)
                            val_display |= 0x08;

                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)nx0392.ModuloBus, val_display.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0380:
                    NX0390 nx0390 = recurso.LeerConfiguracion() as NX0390;
                    if (nx0390 != null)
                    {
                        // The resource's zone name is cut to at most 19 characters and written to
                        // the fixed address 10, with no module offset. Every NX0380 under the same
                        // terminal writes to that same address.
                        string grupo = recurso.PLA_Zona.Nombre;
                        int longitud = grupo.Length;
                        if (longitud > 19) longitud = 19;

                        // The flag bits are 0x02 for card start only, 0x10 for telephone dialling
                        // and 0x20 for the public-address menu. Card start plus the menu gives 34.
                        int val_display = 0;

                        if (nx0390.SoloInicioTarjeta)
                            val_display |= 0x02;

                        if (nx0390.HabilitarMarcacionTelefonia)
                            val_display |= 0x10;

                        if (nx0390.HabilitarMenuMegafonia)
                            val_display |= 0x20;

                        _ControlLineas.Teleprogramar(terminal.ID, 10, grupo.Substring(0, longitud));
                        _ControlLineas.Teleprogramar(terminal.ID, 1350 + (int)nx0390.ModuloBus, val_display.ToString());
                    }
                    break;

                case (int)Recurso.TipoRecurso.NX0181Espejo:
                case (int)Recurso.TipoRecurso.NX0184Espejo:
                case (int)Recurso.TipoRecurso.RfUcr:
                case (int)Recurso.TipoRecurso.RfSensorProtegido:
                case (int)Recurso.TipoRecurso.RfDetectorHumo:
                    // Only configurations that are Dispositivo_RF are handled. Any other
                    // configuration type under these resource types sends nothing.
                    ConfiguracionRecursoXML conf = recurso.LeerConfiguracion();

                    if (conf is Dispositivo_RF)
                    {   // En caso de que sean tiradores inalámbricos
                        // o detectores de humo (en el caso del tirador 1 vía radio tiene que aparecer en la posición 1101)...
                        if (recurso.IDTipoRecurso == (int)Recurso.TipoRecurso.RfUcr)
                            ReprogramarTodasUCRs(terminal);
                        else if (recurso.IDTipoRecurso == (int)Recurso.TipoRecurso.RfSensorProtegido)
                        {
                            Sensor_Cama_NX0320 rec_conf = conf as Sensor_Cama_NX0320;

                            // The minutes away are sent with bit 0x80 set, so 15 becomes 143. Zero
                            // is sent as 0, not 128.
                            int minutos_fuera = rec_conf.MinutosFuera | 0x80;
                            int modo_aviso = 0;
                            int rangos = 0;

                            if (rec_conf.MinutosFuera == 0)
                                minutos_fuera = 0;

                            // CampoInactivo always gives mode 2. CambioEstado and RangoActivo give
                            // 0 when the audio channel opens and 4 when it does not.
                            if (rec_conf.AbrirCanalAudio)
                            {
                                switch (rec_conf.ModoGeneracionAlarma)
                                {
                                    case Sensor_Cama_NX0320.ModoAlarma.CampoInactivo: modo_aviso = 2; break;
                                    case Sensor_Cama_NX0320.ModoAlarma.CambioEstado:
                                    case Sensor_Cama_NX0320.ModoAlarma.RangoActivo: modo_aviso = 0; break;
                                }
                            }
                            else
                            {
                                switch (rec_conf.ModoGeneracionAlarma)
                                {
                                    case Sensor_Cama_NX0320.ModoAlarma.CampoInactivo: modo_aviso = 2; break;
                                    case Sensor_Cama_NX0320.ModoAlarma.CambioEstado:
                                    case Sensor_Cama_NX0320.ModoAlarma.RangoActivo: modo_aviso = 4; break;
                                }
                            }

                            int rango1 = 0;
                            if (rec_conf.Rango1.HasValue && rec_conf.Rango1.Value.Desde.HasValue && rec_conf.Rango1.Value.Hasta.HasValue)
                            {
                                var desde = rec_conf.Rango1.Value.Desde.Value;
                                var hasta = rec_conf.Rango1.Value.Hasta.Value;
                                // Each time is turned into ten-minute steps, with any remainder
                                // dropped: the start goes in the high byte and the end in the low
                                // byte. For 22:00 to 07:30, 132 << 8 | 45 gives 33837.
                                rango1 = ((((desde.Hour * 60) + desde.Minute) / 10) << 8) | (((hasta.Hour * 60) + hasta.Minute) / 10);
                            }
                            int rango2 = 0;
                            if (rec_conf.Rango2.HasValue && rec_conf.Rango2.Value.Desde.HasValue && rec_conf.Rango2.Value.Hasta.HasValue)
                            {
                                var desde = rec_conf.Rango2.Value.Desde.Value;
                                var hasta = rec_conf.Rango2.Value.Hasta.Value;
                                rango2 = ((((desde.Hour * 60) + desde.Minute) / 10) << 8) | (((hasta.Hour * 60) + hasta.Minute) / 10);
                            }

                            // The second range goes into the upper 16 bits. A second range that
                            // starts at 21:20 or later sets the sign bit, so the decimal string
                            // sent is negative.
                            rangos = rango1 | (rango2 << 16);

                            // Ranges are sent only in RangoActivo mode. In the other modes 0 is
                            // written.
                            if (rec_conf.ModoGeneracionAlarma != Sensor_Cama_NX0320.ModoAlarma.RangoActivo)
                                rangos = 0;

                            // These three writes are sent only when the sensor has a position.
                            if (rec_conf.Posicion.HasValue)
                            {
                                _ControlLineas.Teleprogramar(terminal.ID, 1150 + rec_conf.Posicion.Value, rangos.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1050 + rec_conf.Posicion.Value, minutos_fuera.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1200 + rec_conf.Posicion.Value, modo_aviso.ToString());
                            }
                            // Without a stored RF code, the terminal is asked to read address 1100
                            // + position, with the resource ID passed along. With a code, the code
                            // is written to that address.
                            if (String.IsNullOrEmpty(rec_conf.CodigoRF))
                            {
                                if (rec_conf.Posicion.HasValue)
                                {
                                    _ControlLineas.TeleLeer(terminal.ID, 1100 + rec_conf.Posicion.Value, recurso.ID);
                                }
                            }
                            else
                            {
                                if (rec_conf.Posicion.HasValue)
                                    _ControlLineas.Teleprogramar(terminal.ID, 1100 + rec_conf.Posicion.Value, rec_conf.CodigoRF);
                            }
                        }
                        else
                            if (conf is Tirador_Inalambrico)
                        {
                            Tirador_Inalambrico rec_conf = conf as Tirador_Inalambrico;
                            if (String.IsNullOrEmpty(rec_conf.CodigoRF))
                            {
                                if (rec_conf.Posicion.HasValue)
                                {
                                    _ControlLineas.TeleLeer(terminal.ID, 1100 + rec_conf.Posicion.Value, recurso.ID);
                                }
                            }
                            else
                            {
                                if (rec_conf.Posicion.HasValue)
                                    _ControlLineas.Teleprogramar(terminal.ID, 1100 + rec_conf.Posicion.Value, rec_conf.CodigoRF);
                            }

                            int val = 0;
                            // Only four priorities are mapped, for example Robo to 12. Any other
                            // value sends 0 to 1200 + position.
                            switch (rec_conf.Prioridad)
                            {
                                case Tirador_Inalambrico.TipoPrioridadAlarma.Coaccion: val = 0; break;
                                case Tirador_Inalambrico.TipoPrioridadAlarma.Incendio: val = 10; break;
                                case Tirador_Inalambrico.TipoPrioridadAlarma.Medica: val = 11; break;
                                case Tirador_Inalambrico.TipoPrioridadAlarma.Robo: val = 12; break;
                            }
                            if (rec_conf.Posicion.HasValue)
                                _ControlLineas.Teleprogramar(terminal.ID, 1200 + rec_conf.Posicion.Value, val.ToString());
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// The body is empty, so a call sends nothing to any terminal.
        /// </summary>
        public void DesprogramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
        }
    }
}
