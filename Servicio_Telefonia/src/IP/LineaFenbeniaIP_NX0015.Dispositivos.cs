/*
 * Resolves the hardware resources and classifications that an NX0015 IP line needs when it reports
 * an event: wired devices by module and input, wireless devices by their code, the coding screen
 * of a terminal's zone, the zone of an alarm, the alarm system type for a light type, and the
 * action for a typed code. The wired and wireless lookups also return a display name through an
 * out parameter, numbering a device among same-type children of the terminal by their configured
 * order. All methods read through the data context the caller passes in; only the wired lookup
 * opens its own context, to record an incident when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {

        #region METODOS PRIVADOS


        /// <summary>
        /// Busca un recurso cableado a través de su módulo y entrada
        /// </summary>
        /// <param name="padre">Terminal que contiene el recurso</param>
        /// <param name="entrada">Entrada a buscar. Equivale a posición</param>
        /// <param name="modulo">Módulo donde está la entrada</param>
        /// <param name="nombre">Nombre del recurso encontrado</param>
        /// <param name="dc">Contexto de datos</param>
        internal virtual BD.REC_Recurso DarDispositivoCableado(BD.REC_Recurso padre, int entrada, int modulo, out string nombre, BD.BDDataContext dc)
        {
            // Loads the terminal's children once; every match test and both numbering passes below
            // work on this in-memory list, so resources under other terminals never match or
            // count.
            List<BD.REC_Recurso> lista = dc.REC_Recursos.Where(x => x.IDRecursoPadre == padre.ID).ToList();

            foreach (BD.REC_Recurso dispositivo in lista)
            {
                // The first child whose wired configuration matches both position and module wins,
                // so if two children share an input and module, list order decides which is
                // returned.
                if ((PAComun.ExtensionBD.LeerConfiguracion(dispositivo) as PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado) is PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado)
                {
                    PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado cab = (PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado)PAComun.ExtensionBD.LeerConfiguracion(dispositivo);
                    // The integer module is cast straight to the configuration enum, so the
                    // caller's module numbers must equal that enum's values.
                    if (cab.Posicion == entrada && cab.Modulo == (PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado.EnumModulo)modulo)
                    {
                        int ind = 1;
                        nombre = null;

                        // Generic wired devices carry their own display name and skip the
                        // numbering below.
                        if (dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_CABLEADO)
                        {
                            
                            if (cab is PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico)
                            {
                                PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico aux = cab as PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico;
                                nombre = aux.NombreAMostrar;
                                return dispositivo;
                            }
                        }

                        // Numbers the match among same-type siblings that have a wired
                        // configuration, sorted by Orden; for example, with three siblings of
                        // Orden 5, 2 and 9, the one with Orden 5 gets the NombreDispositivo name
                        // followed by 2.
                        foreach (BD.REC_Recurso disp in lista.Where(x=> x.IDTipoRecurso == dispositivo.IDTipoRecurso && PAComun.ExtensionBD.LeerConfiguracion(x) is PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado).OrderBy(x=> (PAComun.ExtensionBD.LeerConfiguracion(x) as PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado).Orden))
                        {
                            if (dispositivo.ID == disp.ID)
                            {
                                nombre = string.Format("{0} {1}", Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo), ind);
                                break;
                            }
                            ind++;
                        }
                        if (nombre == null)
                            nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo);

                        return dispositivo;
                    }
                }

                // A multifunction button has three inputs with their own positions but one shared
                // source module; a match on any of the three makes the button the result.
                if (PAComun.ExtensionBD.LeerConfiguracion(dispositivo) as PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion is PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion)
                {
                    PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion cab = (PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion)PAComun.ExtensionBD.LeerConfiguracion(dispositivo);

                    for(int i=0; i < 3; i++)
                    {
                        PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.ConfiguracionEntrada a;
                            
                        switch (i)
                        {
                            case 0:
                                a = cab.ConfigE1;
                                break;
                            case 1:
                                a = cab.ConfigE2;
                                break;
                            case 2:
                                a = cab.ConfigE3;
                                break;
                            default:
                                continue;
                        }

                        // Position comes from the input being checked, while the module is always
                        // the button's ModuloOrigen, cast from the caller's integer.
                        if (a.Posicion == entrada && cab.ModuloOrigen == (PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.EnumDestino)modulo)
                        {
                            // Same numbering as for wired devices, but only among multifunction
                            // buttons of this type, ordered by their Orden.
                            int ind = 1;
                            nombre = null;
                            foreach (BD.REC_Recurso disp in lista.Where(x => x.IDTipoRecurso == dispositivo.IDTipoRecurso && PAComun.ExtensionBD.LeerConfiguracion(x) is PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion).OrderBy(x => (PAComun.ExtensionBD.LeerConfiguracion(x) as PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion).Orden))
                            {
                                if (dispositivo.ID == disp.ID)
                                {
                                    nombre = string.Format("{0} {1}", Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo), ind);
                                    break;
                                }
                                ind++;
                            }
                            if (nombre == null)
                                nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo);

                            return dispositivo;
                        }
                    }
                }

                // NX0392 input and auxiliary devices, and NX0390 below, are matched on the bus
                // module alone; the input number is not compared, so the first such child on that
                // module is returned for any input.
                if (dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_NX0392_ENTRADAS || dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_NX0392_AUXILIAR)
                {
                    PAComun.ConfiguracionRecursosXML.NX0392 cab = PAComun.ExtensionBD.LeerConfiguracion(dispositivo) as PAComun.ConfiguracionRecursosXML.NX0392;
                    if (cab != null && cab.ModuloBus == (PAComun.ConfiguracionRecursosXML.NX0392.EnumModulo)modulo)
                    {
                        nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo);
                        return dispositivo;
                    }
                }

                if (dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_NX0390)
                {
                    PAComun.ConfiguracionRecursosXML.NX0390 cab = PAComun.ExtensionBD.LeerConfiguracion(dispositivo) as PAComun.ConfiguracionRecursosXML.NX0390;

                    if (cab != null && cab.ModuloBus == (PAComun.ConfiguracionRecursosXML.NX0390.EnumModulo)modulo)
                    {
                        nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(dispositivo);
                        return dispositivo;
                    }
                }
            }

            // When no child matches, an error incident is written through a separate context and
            // submitted at once, so it is stored independently of what the caller later does with
            // dc.
            using (BD.BDDataContext dcAux = new BD.BDDataContext())
            {
                dcAux.REC_CrearNuevaIncidencia(DateTime.Now, padre.ID, PAComun.Enumerados.EnumTipoIncidencia.ERROR_RECURSOS, string.Format("No se ha encontrado el recurso cableado en la entrada {0} del módulo {1} en el terminal {2}", entrada, modulo, padre.ID));
                dcAux.SubmitChanges();
            }

            // The terminal itself is returned with a name such as "Mod 2 Ent 7", so callers always
            // get a resource and a name.
            nombre = string.Format("Mod {0} Ent {1}", modulo, entrada);
            return padre;
        }

        /// <summary>
        /// Devuelve la zona de la alarma: la del recurso que la genera o, si no tiene, la del terminal
        /// </summary>
        internal static BD.PLA_Zona DarZonaAlarma(BD.REC_Recurso terminal, BD.REC_Recurso recursoAlarma)
        {
            // A null alarm resource is accepted; the terminal is only dereferenced when the
            // fallback is reached.
            if (recursoAlarma!=null && recursoAlarma.PLA_Zona!=null )
            {
                return recursoAlarma.PLA_Zona;
            }
            return terminal.PLA_Zona;
        }
        /// <summary>
        /// Finds a wireless device by its code and builds its name; returns null when the code is
        /// not in the code view or its resource row is missing, otherwise always returns the
        /// device.
        /// </summary>
        internal static BD.REC_Recurso DarDispositivoInalambrico(BD.REC_Recurso padre, uint codigo, out string nombre, BD.BDDataContext dc)
        {
            int tipo = -1;
            nombre = "";

            // The top byte of the code selects the type used for numbering; for example 0x42001234
            // shifted right by 24 gives 0x42, the detector type. Unlisted bytes set Int32.MaxValue
            // as a marker for the fallback below.
            switch (codigo >> 24)
            {
                case 0x41:
                    tipo = PAComun.Enumerados.EnumRecursos.REC_MANDO; break;
                case 0x42:
                    tipo = PAComun.Enumerados.EnumRecursos.REC_DETECTOR; break;
                case 0x43:
                    tipo = PAComun.Enumerados.EnumRecursos.REC_LLAMADA_FALLO; break;
                case 0x45:
                    tipo = PAComun.Enumerados.EnumRecursos.REC_PANEL_F11; break;
                default:
                    tipo = Int32.MaxValue; break;
            }
            PGNucleo.PGLog.LogInfoDebug($"Leyendo todos los recursos");
            // The whole code view is loaded and compared in memory against the decimal text of
            // codigo, so stored codes must be in that form to be found.
            List<BD.VREC_CodigoRecurso> listaRecursos = dc.VREC_CodigoRecursos.ToList();

            BD.VREC_CodigoRecurso disCodigo = listaRecursos.FirstOrDefault(x => x.Codigo == codigo.ToString());
            if (disCodigo == null)
                return null;

            BD.REC_Recurso dispositivo = dc.REC_Recursos.FirstOrDefault(x => x.ID == disCodigo.IDRecurso);
            if (dispositivo == null)
                return null;
            PGNucleo.PGLog.LogInfoDebug($"Recurso encontrado");

            // Generic RF devices use their configured display name; when that configuration is
            // null the code falls through to the checks below.
            if (dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_RF_GENERICO)
            {
                PAComun.ConfiguracionRecursosXML.Dispositivo_InalambricoGenerico conf = (PAComun.ConfiguracionRecursosXML.Dispositivo_InalambricoGenerico)PAComun.ExtensionBD.LeerConfiguracion(dispositivo);
                if (conf != null)
                {
                    nombre = conf.NombreAMostrar;
                    return dispositivo;
                }
            }

            // Remote controls are named by type, plus the owner's full name when one is assigned,
            // and are not numbered.
            if (dispositivo.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_MANDO)
            {
                if (dispositivo.PAC_Persona!=null)
                {
                    nombre = $"{dispositivo.REC_TipoRecurso.Nombre} de {dispositivo.PAC_Persona.NombreCompleto}";
                }
                else
                {
                    nombre = $"{dispositivo.REC_TipoRecurso.Nombre}";
                }

                return dispositivo;
            }
            try
            {
                // An unknown type byte jumps to the catch, which names the device by its
                // description, or by its type name when there is none.
                if (tipo == Int32.MaxValue)
                {
                    throw new Exception("");
                }
                int ind = 1;

                // Numbers the device among the terminal's children of the type taken from the code
                // byte that have a configuration, ordered by that configuration as Dispositivo_RF.
                // Any exception while building or running this query also lands in the catch.
                var pulsadores = dc.REC_Recursos.Where(x => x.IDTipoRecurso == tipo
                && x.IDRecursoPadre == padre.ID)
                .Select(x => new PAComun.Clases.Recursos.ValidacionRecurso.RecursoConfiguracion(x))
                .Where(x => x.Configuracion != null)
                .OrderBy(x => ((PAComun.ConfiguracionRecursosXML.Dispositivo_RF)x.Configuracion));


                // If the device is not in this list, for example because it hangs from another
                // terminal or its type differs from the code byte, nombre stays empty and the
                // device is still returned.
                foreach (PAComun.Clases.Recursos.ValidacionRecurso.RecursoConfiguracion pulsador in pulsadores)
                {
                    if (pulsador.Recurso.ID == dispositivo.ID)
                    {
                        nombre = string.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, ind);
                        return dispositivo;
                    }
                    ind++;
                }
            }
            catch (Exception)
            {
                nombre = dispositivo.Descripcion;
                if (nombre == null)
                    nombre = dispositivo.REC_TipoRecurso.Nombre;
            }
            return dispositivo;
        }

        /// <summary>
        /// Looks for a coding screen in the terminal's zone first, then in the child zones in the
        /// order PLA_LeerZonasHijas returns them. A terminal without a zone gets itself back; when
        /// no screen is found the result is null, yet nombre still holds the terminal's name.
        /// </summary>
        internal static BD.REC_Recurso DarPantallaCodificacion(BD.REC_Recurso terminal, out string nombre, BD.BDDataContext conexionDatos)
        {
            BD.REC_Recurso recResultado = null;

            List<int> ids = new List<int>();
            if (terminal.PLA_Zona == null)
            {
                nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(terminal);
                return terminal;
            }

            ids.Add(terminal.PLA_Zona.ID);
            // Each child zone row must carry a zone id, since Value is read unconditionally.
            ids.AddRange(conexionDatos.PLA_LeerZonasHijas(terminal.PLA_Zona.ID).Select(x => x.IDZona.Value).ToList());
            foreach (int idZona in ids)
            {
                // One query per zone; the loop stops at the first zone that has a screen, so
                // nearer zones take priority.
                recResultado = conexionDatos.REC_Recursos.FirstOrDefault(x => x.PLA_Zona.ID == idZona && x.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_PANTALLA_CODIFICACION);
                if (recResultado != null)
                    break;
            }

            if (recResultado != null)
                nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(recResultado);
            else
                nombre = Drivers_Lineas.LineaFenbenia.NombreDispositivo(terminal);
            return recResultado;
            
        }


        /// <summary>
        /// Maps a raw light type to the alarm system type: both bath calls give the bath alarm, the
        /// four urgency lights give the deferrable urgent alarm, and any value not listed,
        /// including numbers outside the enum, gives the low alarm.
        /// </summary>
        protected BD.SBA_TipoAlarma.EnumTipoSistema DarTipoAlarma(int tipo)
        {
            switch ((_TipoLuz) tipo)
            {
                case _TipoLuz.LUZ_LLAMADA_BANYO:
                case _TipoLuz.LUZ_LLAMADA_PRIO_BANYO:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_BANYO;
                case _TipoLuz.LUZ_LLAMADA_MONITOR:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_MONITOR;
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_1:
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_2:
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_BANYO_1:
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_BANYO_2:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_DIFERIBLE_URGENTE;
                case _TipoLuz.LUZ_LLAMADA_MEDICO:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_DIFERIBLE_MEDICO;
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_MEDICO:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_PERSONAL_URGENCIA_MEDICO;
                case _TipoLuz.LUZ_LLAMADA_URGENCIA_MEDICO_ENFERMERA:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARAMA_PERSONAL_URGENCIA_ENFERMERA;
                default:
                    return BD.SBA_TipoAlarma.EnumTipoSistema.ALARMA_BAJA;
            }
        }


        /// <summary>
        /// Finds the master action whose trimmed stored code equals codigo (the input itself is not
        /// trimmed) and checks its kind against the mode: alarm mode needs an alarm action, task
        /// mode a task action, and other modes accept either. Null means not found, wrong kind or
        /// any exception during the lookup.
        /// </summary>
        protected BD.SBA_TipoMotivoAccion DarAccion(string codigo, BD.BDDataContext dc, ModoCodificacion modoCodificacion)
        {
            try
            {
                BD.SAT_TipoMotivoAccion maestro = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.Codigo.Trim() == codigo);

                if (maestro == null)
                    return null;

                if (modoCodificacion == ModoCodificacion.MODO_ALARMA && maestro.SBA_TipoMotivoAccion.IDTipoAccion != BD.SBA_TipoAccion.EnumTiposAccion.ALARMA)
                    return null;

                if (modoCodificacion == ModoCodificacion.MODO_TAREA && maestro.SBA_TipoMotivoAccion.IDTipoAccion != BD.SBA_TipoAccion.EnumTiposAccion.TAREA)
                    return null;

                return maestro.SBA_TipoMotivoAccion;
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
