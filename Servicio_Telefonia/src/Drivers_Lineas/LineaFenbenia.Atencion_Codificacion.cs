/*
 * Drives two flows on a telephone line: writing access-permission blocks to a terminal in batches,
 * and a spoken coding menu in which a caller keys in fields such as bed and action. For the
 * permission flow, IniciarProgramacionAtencion resets the counters, reads the service settings and
 * enters TXTRAMAATENCION. After each write response, AccesosRespuestaEscribirElementoAtencion asks
 * DarBloqueAtencion for the next batch, and DarBloqueAtencion advances the shared _ElemActual. For
 * coding, IniciarCodificacion pre-fills fields, picks a mode from _RespuestaCodificacion and
 * prompts for the first empty field. ValidarCampo, DarAccion and DecirCodigos read the same
 * _ConfiguracionCampos, _CampoActual and _ModoCodificacion. WorkerCodificar checks timeouts,
 * replays prompts and hangs up when told to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        #region Programacion de permisos
        /// <summary>
        /// Handles each write response by fetching the next batch into _PeticionAccesosPendiente
        /// and re-entering TXTRAMAATENCION with the retry count reset. The two branches differ only
        /// in that a null batch, meaning nothing is left to send, also moves the stage to
        /// Aplicando.
        /// </summary>
        private void AccesosRespuestaEscribirElementoAtencion(Protocolo.RespuestaEscribirElementoAccesos respuesta)
        {
            // DarBloqueAtencion advances _ElemActual as it builds the batch, so each call consumes
            // elements; calling it twice would skip a batch.
            _PeticionAccesosPendiente = DarBloqueAtencion();
            if (_PeticionAccesosPendiente == null)
            {
                _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Aplicando;
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
            else
            {
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
            return;
        }

        /// <summary>
        /// Siguiente bloque de la tabla actual a transmitir o null si estamos en el proceso de borrar la memoria
        /// </summary>
        private Protocolo.PeticionEscribirElementoAccesos DarBloqueAtencion()
        {
            // Caps how many table elements go into one request frame.
            const int MaxElemsTrama = 12;

            try
            {
                // With programming enabled, the batch copies table elements in order from
                // _ElemActual. Otherwise only the single memory-initialisation element is
                // produced.
                if (_ProgramarAtenciones)
                {
                    Protocolo.PeticionEscribirElementoAccesos acc = new Protocolo.PeticionEscribirElementoAccesos(new List<Protocolo.ElementoAccesos>());
                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tabla = _TarjetasAtencion;
                    // Positions are never sent at or beyond this value. Example: with a 30-element
                    // table and _ElemActual at 0, the calls return positions 0–11, then 12–23,
                    // then 24–29, and then null.
                    int ultimoborrado = 512;

                    if (tabla == null)
                    {
                        // Moving _ElemActual to the end marker records that there is nothing left,
                        // and null is returned as the end of the sequence.
                        _ElemActual = ultimoborrado;
                        return null;
                    }
                    else
                    {
                        // Three guards bound each batch: the end of the table, position 512, and
                        // the batch size. Because the count is checked with < before each add, a
                        // batch holds up to 12 elements.
                        while (_ElemActual < tabla.Elementos.Count && _ElemActual != ultimoborrado && acc.Elementos.Count < MaxElemsTrama)
                        {
                            Protocolo.ElementoAccesos elem = new Protocolo.ElementoAccesos();
                            // Positions stay below 512 in this loop, so the cast to ushort keeps
                            // the value.
                            elem.Posicion = (ushort)_ElemActual;
                            elem.Datos = tabla.Elementos[_ElemActual];
                            acc.Elementos.Add(elem);
                            _ElemActual++;
                        }
                        // An empty batch is reported as null, which the response handler treats as
                        // the end of programming.
                        if (acc.Elementos.Count > 0)
                            return acc;
                        else
                            return null;
                    }
                }
                else
                {
                    // Only the first call in this mode, with _ElemActual at 0, emits anything. It
                    // sends one element at position 0 and increments the counter, so every later
                    // call returns null.
                    if (_ElemActual == 0)
                    {
                        //Inicializar memoria
                        Protocolo.PeticionEscribirElementoAccesos acc = new Protocolo.PeticionEscribirElementoAccesos(new List<Protocolo.ElementoAccesos>());
                        Protocolo.ElementoAccesos elem = new Protocolo.ElementoAccesos();
                        elem.Posicion = (ushort)_ElemActual;
                        // The Select maps every byte to 255, so the data is six bytes of 255
                        // either way.
                        elem.Datos = new byte[6] { 255, 255, 255, 255, 255, 255 }.Select(Byte => (byte)255).ToArray();
                        acc.Elementos.Add(elem);
                        _ElemActual++;
                        return acc;
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
            }
            // Any exception while building a batch also gives null, which the caller handles the
            // same as having no more data.
            return null;
        }

        /// <summary>
        /// Inicia el proceso de programar las alarmas y atenciones
        /// </summary>
        private void IniciarProgramacionAtencion(int idTerminal)
        {
            // Counters and flags are reset before anything is read. _ProgramarAtenciones starts
            // false, so without the service row or its setting the erase-only path is used.
            _TablaActual = 0;
            _ElemActual = 0;
            _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Seleccionando;
            _NReintentos = 0;
            _TransmitirSoloDif = false;
            _ProgramarAtenciones = false;

            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                // Reads the service row with this fixed ID; its settings decide whether card
                // permissions are programmed.
                BD.PGT_Servicio serv = dc.PGT_Servicios.FirstOrDefault(x => x.ID == 5);
                if (serv != null)
                {
                    // The settings object is cast through object to the residential-alarm settings
                    // type; any other runtime type throws InvalidCastException here.
                    PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio.ConfiguracionServicioAlarmasResidenciales cfg =
                            (PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio.ConfiguracionServicioAlarmasResidenciales)(object)PAComun.ExtensionBD.LeerConfiguracion(serv);
                    _ProgramarAtenciones = cfg.ProgramarPermisosTarjetas;
                }
                if (_ProgramarAtenciones)
                {
                    // DeserializarPresencia is expected to fill _TarjetasAtencion; if it stays
                    // null, the code falls back to the erase-only path.
                    DeserializarPresencia();
                    if (_TarjetasAtencion == null)
                        _ProgramarAtenciones = false;
                }
                // This state change runs whether or not programming is enabled, so the first frame
                // always goes out.
                CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
            }
        }
        #endregion

        /// <summary>
        /// Devuelve el codigo separando cada caracter por espacios.
        /// El servicio de voz puede entender mejor, pero lo hace poco a poco
        /// </summary>
        private string CodigoSeparado(string codigo)
        {
            // Puts a space after every character. For example, "123" becomes "1 2 3 " with a
            // trailing space, and an empty code gives "".
            string ret = "";
            foreach (char s in codigo)
            {
                ret += s.ToString();
                ret += " ";
            }
            return ret;
        }

        /// <summary>
        /// Builds one spoken text listing the child entries under idCodigoPadre, each given as its
        /// separated code and name, with a closing hint about the hash key. It then either queues
        /// the text or speaks it now.
        /// </summary>
        private void DecirCodigos(int? idCodigoPadre, bool encolar = false)
        {
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                string txt = "";
                bool primerdigito = true;
                // The same pairing as in DarAccion applies: alarm mode keeps type 5, task mode
                // keeps type 2, and any other mode keeps both.
                IQueryable<BD.SBA_TipoMotivoAccion> motivos = dc.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == 5 || x.IDTipoAccion == 2);
                if (_ModoCodificacion == ModoCodificacion.MODO_ALARMA)
                    motivos = motivos.Where(x => x.IDTipoAccion == 5);
                else if (_ModoCodificacion == ModoCodificacion.MODO_TAREA)
                    motivos = motivos.Where(x => x.IDTipoAccion == 2);
                foreach (BD.SBA_TipoMotivoAccion motivo in motivos)
                {
                    BD.SAT_TipoMotivoAccion tipomotivo;
                    // Comparing nullable ints means a null idCodigoPadre matches only entries
                    // whose IDPadre is also null, which are the top-level entries.
                    if (motivo.IDPadre == idCodigoPadre)
                    {
                        tipomotivo = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.IDTipoMotivoAccion == motivo.ID);
                        if (primerdigito == false)
                            txt += ". ";
                        primerdigito = false;
                        if (tipomotivo != null)
                        {
                            // An entry that has children is announced with the submenu word, so
                            // the caller knows that entering it opens another level.
                            if (dc.SBA_TipoMotivoAccions.Count(x => x.IDPadre == motivo.ID) > 0)    //Es un submenú
                            {
                                txt += CodigoSeparado(tipomotivo.Codigo) + ". " + Properties.Resources.LineaCodificar_Submenp + " " + motivo.Nombre;
                            }
                            else
                            {
                                txt += CodigoSeparado(tipomotivo.Codigo) + ". " + motivo.Nombre;
                            }
                        }
                    }
                }
                // The closing hint depends on the level: at the top level, hash returns to the
                // coding menu; deeper down, it returns to the previous menu.
                if (idCodigoPadre == null)
                {
                    txt += ". " + Properties.Resources.LineaCodificar_PuseAlmohadillaParaVolverAlMenpDeCodificacion;
                }
                else
                {
                    txt += ". " + Properties.Resources.LineaCodificar_PulseAlmohadillaParaVolverAlMenpAnterior;
                }
                // Queuing lets the list play after whatever is already being spoken, instead of
                // replacing it.
                if (encolar)
                {
                    DecirDespues(txt);
                }
                else
                {
                    Decir(txt, false);
                }
            }
        }

        #region Codificacion
        /// <summary>
        /// Finds the worker for the person and walks their profile IDs in order. It returns the
        /// configuration of the first worker group whose ID equals a profile ID and whose
        /// Configuracion is set. It returns null when there is no worker or no such group.
        /// </summary>
        internal static PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador DarConfiguracionTareas(int idPersona)
        {
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                BD.TRA_Trabajador tra = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idPersona);
                if (tra != null)
                {
                    foreach (int grupo in tra.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList())
                    {
                        BD.SAT_GrupoTrabajador g = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo);
                        if (g != null && g.Configuracion != null)
                        {
                            return PAComun.ExtensionBD.LeerConfiguracion(g);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns false for a null person, a person with no worker group configuration, or a
        /// configuration that denies task coding.
        /// </summary>
        internal static bool PuedeCodificarTareas(int? idPersona)
        {
            if (idPersona == null)
                return false;
            PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador cfg = DarConfiguracionTareas((int)idPersona);
            if (cfg == null)
                return false;
            return cfg.PuedeCodificarTareas;
        }
        /// <summary>
        /// Fields are stored in the order room, staff, bed, action. Room and action digit counts
        /// come from the service settings, while staff uses 4 digits and bed uses 1.
        /// </summary>
        private void IniciarCodificacion()
        {
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                _ConfiguracionCampos = new LineaCodificar.CampoCodificacion[]
			{
				new LineaCodificar.CampoCodificacion(LineaCodificar.CampoCodificacion.TipoCampo.HABITACION, _ControlLineas.Servicio.MiConfiguracion.DigitosHabitacion),
				new LineaCodificar.CampoCodificacion(LineaCodificar.CampoCodificacion.TipoCampo.PERSONAL, 4),
				new LineaCodificar.CampoCodificacion(LineaCodificar.CampoCodificacion.TipoCampo.CAMA, 1),
				new LineaCodificar.CampoCodificacion(LineaCodificar.CampoCodificacion.TipoCampo.ACCION, _ControlLineas.Servicio.MiConfiguracion.DigitosAccion)
			};
                _ValoresInicio = new string[_ConfiguracionCampos.Length];
                _ModoCodificacion = ModoCodificacion.DESCONOCIDO;
                for (int i = 0; i < _ConfiguracionCampos.Length; i++)
                {
                    // Every value is cleared first, because SiguienteCampo treats an empty string
                    // as a field that still has to be asked.
                    _ConfiguracionCampos[i].Valor = "";
                }
                //Codificamos el personal y habitación desde aquí
                LineaCodificar.CampoCodificacion codp = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.PERSONAL);
                LineaCodificar.CampoCodificacion codh = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.HABITACION);
                // Staff and room are filled from the card and the calling line, so the caller is
                // never prompted for them.
                codp.Valor = _IDPersonaTarjeta.ToString();
                codh.Valor = _Telefono;
                //comprobar la configuracion del trabajador
                BD.PAC_Persona pers = dc.PAC_Personas.FirstOrDefault(x => x.ID == _IDPersonaTarjeta);
                PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador cfg = DarConfiguracionTareas(pers.ID);
                if (cfg != null)
                {
                    // A worker who may not code tasks gets the default action code pre-filled when
                    // one exists, which skips the action prompt.
                    if (cfg.PuedeCodificarTareas == false)   //no puede codificar tareas
                    {
                        if (cfg.CodigoAccionPorDefecto != null)
                        {
                            using (BD.BDDataContext db = new BD.BDDataContext())
                            {
                                LineaCodificar.CampoCodificacion tp = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.ACCION);
                                BD.SAT_TipoMotivoAccion tc = db.SAT_TipoMotivoAccions.FirstOrDefault(x => x.IDTipoMotivoAccion == (int)cfg.CodigoAccionPorDefecto);
                                if (tp != null && tc != null)
                                {
                                    tp.Valor = tc.Codigo;
                                }
                            }
                        }
                    }
                    // "0" is a bed value that ValidarCama accepts without any lookup.
                    if (cfg.RequiereCodigoCama == false)    //No le hace falta especificar la cama
                    {
                        _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.CAMA).Valor = "0";
                    }

                }
                // A room-access result clears bed and action again, overriding the worker defaults
                // above, so both are always asked in alarm mode. Any result other than these
                // leaves the mode as DESCONOCIDO.
                if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_ACCESO_HABITACION)
                {
                    LineaCodificar.CampoCodificacion tca = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.CAMA);
                    LineaCodificar.CampoCodificacion tta = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.ACCION);
                    tca.Valor = "";
                    tta.Valor = "";
                    _ModoCodificacion = ModoCodificacion.MODO_ALARMA;
                }
                else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_TRABAJADOR || _RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_MANTENIMIENTO || _RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_LIMPIEZA)
                {
                    _ModoCodificacion = ModoCodificacion.MODO_TAREA;
                }
                // Starting at -1 makes SiguienteCampo search from index 0. If every field is
                // already filled, it returns false and none of the greetings below are spoken.
                _CampoActual = -1;
                if (SiguienteCampo())
                {
                    // An ERROR result marks the call to hang up after its message. Like the other
                    // greetings, it is only reached when at least one field is still empty.
                    if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.ERROR)
                    {
                        StopBuffer();
                        _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                        Decir(2011, false);
                    }
                    else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_ACCESO_HABITACION)
                    {
                        StopBuffer();
                        Decir(2012, false);
                        DecirTextoCampo(true);
                    }
                    else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_LIMPIEZA)
                    {
                        StopBuffer();
                        Decir(2013, false);
                        DecirTextoCampo(true);
                    }
                    else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_MANTENIMIENTO)
                    {
                        StopBuffer();
                        Decir(2013, false);
                        DecirTextoCampo(true);
                    }
                    else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.OK_COD_TAREA_TRABAJADOR)
                    {
                        StopBuffer();
                        Decir(2014, false);
                        DecirTextoCampo(true);
                    }

                }
                // Starts the inactivity clock used by WorkerCodificar, then snapshots the values
                // after all defaults have been applied.
                _TiempoUltimoTono = DateTime.Now;
                for (int i = 0; i < _ConfiguracionCampos.Length; i++)
                {
                    _ValoresInicio[i] = _ConfiguracionCampos[i].Valor;
                }
            }
        }

        private BD.PAC_Persona DarPersona(string codigo, BD.BDDataContext dc)
        {
            // Finds the first person whose PIN equals the code exactly; returns null if none
            // matches.
            return dc.PAC_Personas.FirstOrDefault(x => x.PIN == codigo);
        }

        private BD.PLA_Zona DarHabitacionPorNumero(string numero, BD.BDDataContext dc)
        {
            const int tpHabitacion = 1;
            // Matches a type-1 zone whose name ends with a space and the number. For example, "12"
            // matches "Hab 12" but not "Hab 112".
            return dc.PLA_Zonas.FirstOrDefault(x => x.Nombre.EndsWith(" " + numero) && x.IDTipoZona == tpHabitacion);
        }

        private BD.PLA_Zona DarHabitacion2(string telefono, BD.BDDataContext dc)
        {
            try
            {
                // Looks up the terminal whose "Telefono" field equals the number and returns its
                // zone. If no terminal matches, it falls back to matching the room by name, and
                // any exception gives null.
                const int tpTlfVoz = -5;
                const int tpTlfVzRem = -44;
                List<BD.REC_Recurso> recs = dc.REC_Recursos.Where(x => x.IDTipoRecurso == tpTlfVoz).ToList();
                if (recs != null)
                {
                    BD.REC_Recurso r = ATControlLineas.BuscarTerminalPorCampo(recs, "Telefono", telefono);
                    if (r == null)
                        return DarHabitacionPorNumero(telefono, dc);
                    return r.PLA_Zona;
                }
                else
                {
                    recs = dc.REC_Recursos.Where(x => x.IDTipoRecurso == tpTlfVzRem).ToList();
                    if (recs != null)
                    {
                        BD.REC_Recurso r = ATControlLineas.BuscarTerminalPorCampo(recs, "Telefono", telefono);
                        if (r == null)
                            return DarHabitacionPorNumero(telefono, dc);
                        return r.PLA_Zona;
                    }
                    else
                        return DarHabitacionPorNumero(telefono, dc);

                }

            }
            catch { }
            return null;
        }

        private bool ValidarCama(string extension, string cama)
        {
            int numero = 0;
            try
            {
                // A bed that is not numeric throws here; the exception is logged and the method
                // returns false. Beds 0 and 1 are accepted without a room lookup.
                numero = int.Parse(cama);
                if (numero == 1 || numero == 0)
                    return true;
                BD.BDDataContext dc = new BD.BDDataContext();
                BD.PLA_Zona hab = DarHabitacion2(extension, dc);

                if (hab == null)
                    return false;

                // Any other number is valid only if a child zone of the room has that Posicion.
                // For example, "3" passes only when the room has a child zone at position 3.
                foreach (int idzona in dc.PLA_Zonas.Where(z => z.IDPadre == hab.ID).Select(x => x.ID))
                {
                    if (dc.PLA_Zonas.FirstOrDefault(x => x.ID == idzona).Posicion == numero)
                        return true;
                }
            }
            catch (Exception) { Log("Error convirtiendo el valor de la cama"); }
            return false;
        }

        private bool ValidarAccion(string codigoAccion, BD.BDDataContext dc)
        {
            return (DarAccion(codigoAccion, dc) != null);
        }

        private bool ValidarCampo()
        {
            BD.BDDataContext dc = new BD.BDDataContext();

            // Only bed and action fields are checked; every other field type fails validation. The
            // bed is checked against the current value of the room field.
            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case LineaCodificar.CampoCodificacion.TipoCampo.CAMA:
                    return ValidarCama(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.HABITACION).Valor, _ConfiguracionCampos[_CampoActual].Valor);
                case LineaCodificar.CampoCodificacion.TipoCampo.ACCION:
                    return ValidarAccion(_ConfiguracionCampos[_CampoActual].Valor, dc);
            }
            return false;
        }

        private BD.SBA_TipoMotivoAccion DarAccion(string codigo, BD.BDDataContext dc)
        {
            try
            {
                // The stored code is trimmed but the input is not, so input with surrounding
                // spaces never matches. Any exception is reported as no action.
                BD.SAT_TipoMotivoAccion acc = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.Codigo.Trim() == codigo);
                if (acc == null)
                    return null;
                // In DESCONOCIDO mode neither filter applies, so an action of any type is
                // accepted.
                if (_ModoCodificacion == ModoCodificacion.MODO_ALARMA && acc.SBA_TipoMotivoAccion.IDTipoAccion != 5)      //No es acción de alarma
                    return null;
                if (_ModoCodificacion == ModoCodificacion.MODO_TAREA && acc.SBA_TipoMotivoAccion.IDTipoAccion != 2)      //No es acción de tarea
                    return null;
                return acc.SBA_TipoMotivoAccion;
            }
            catch { }
            return null;
        }

        private void DecirTextoCampo(bool encolar)
        {
            // Chooses the prompt phrase for the current field type. An unknown type leaves the
            // phrase at 0, and nothing is spoken.
            int frase = 0;
            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case LineaCodificar.CampoCodificacion.TipoCampo.HABITACION:
                    frase = 2001;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.CAMA:
                    frase = 2002;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.PERSONAL:
                    frase = 2003;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.ACCION:
                    frase = 2004;
                    break;
            }
            if (frase != 0)
            {
                if (encolar)
                    DecirDespues(frase);
                else
                    Decir(frase, false);
            }
            // Clearing these stops the 3-second repeat in WorkerCodificar until _MensajeSonando is
            // set true again and the buffer finishes.
            _TiempoUltimoMensaje = null;
            _MensajeSonando = false;
        }

        private void DecirTextoCampoMal()
        {
            // Speaks the error phrase for the current field at once. Unlike DecirTextoCampo, it
            // leaves the repeat timers unchanged.
            int frase = 0;
            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case LineaCodificar.CampoCodificacion.TipoCampo.HABITACION:
                    frase = 2006;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.CAMA:
                    frase = 2007;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.PERSONAL:
                    frase = 2008;
                    break;
                case LineaCodificar.CampoCodificacion.TipoCampo.ACCION:
                    frase = 2009;
                    break;
            }
            if (frase != 0)
            {
                Decir(frase, false);
            }
        }
        #endregion

        private bool SiguienteCampo()
        {
            // Searches forward from the field after the current one for the first empty value. If
            // it finds none, it returns false and leaves _CampoActual unchanged.
            int i = _CampoActual + 1;

            while (true)
            {
                if (i >= _ConfiguracionCampos.Length)
                {
                    return false;
                }
                if (_ConfiguracionCampos[i].Valor == "")
                {
                    break;
                }
                i++;
            }
            _CampoActual = i;
            return true;
        }

        private void WorkerCodificar()
        {
            // Nothing runs unless the SIP line is active.
            if (Estado != VoIP.LineaVoIP.EstadoLinea.SIP_ACTIVA)
                return;

            // More than 15 seconds since _TiempoUltimoTono hangs up the call, except while codes
            // are being listed.
            if ((DateTime.Now - _TiempoUltimoTono).TotalSeconds > 15 && _EstadoCodificacion != EstadoCodificacion.CONSULTACODIGOS) //15 segundos sin pulsar nada
            {
                Log("Colgando por timeout");
                Colgar();
            }
            // When a message finishes playing, this starts the silence timer that drives the
            // repeat below.
            if (_MensajeSonando == true && BufferTerminado() && _TiempoUltimoMensaje == null)
            {
                _TiempoUltimoMensaje = DateTime.Now;
                _MensajeSonando = false;
            }
            if (_TiempoUltimoMensaje != null && _ColgarAlAcabar == EstadoColgarAcabar.NO && _EstadoCodificacion != EstadoCodificacion.CONSULTACODIGOS)
            {
                // Example: a prompt ends at second 10, and at second 13 it is replayed.
                // DecirTextoCampo then clears the timer, so the next repeat needs a new finished
                // message.
                if ((DateTime.Now - (DateTime)_TiempoUltimoMensaje).TotalSeconds >= 3)//reproducir el texto del campo cada 3 segundos si no hay actividad
                {
                    DecirTextoCampo(false);
                }
            }

            // A pending hang-up waits until the audio buffer drains, then resets the flag so the
            // hang-up is not repeated.
            if (_ColgarAlAcabar == EstadoColgarAcabar.ESPERANDOFIN && BufferTerminado())
            {
                Log("Colgando por finalización de mensaje de texto");
                Colgar();
                _ColgarAlAcabar = EstadoColgarAcabar.NO;
            }
        }


    }
}
