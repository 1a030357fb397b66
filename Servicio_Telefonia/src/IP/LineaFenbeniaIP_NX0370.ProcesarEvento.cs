/*
 * Turns one decoded terminal event (origin type, flags, raw data bytes, timestamp and extension)
 * into what the service records or acts on: alarms sent through CrearAlarmaGuid, incidents written
 * with REC_CrearNuevaIncidencia, access rows, clock entries, and attention or acceptance requests
 * sent to _ControlLineas.Servicio. A switch over the event type fills a set of shared locals: the
 * origin actor, the zone, the long and short texts, the alarm system type and the mostrarAlarma
 * gate. A single step after the switch then turns those locals into an alert when the flags and
 * the terminal model allow it. Every insert opens and submits its own BDDataContext, while the
 * caller's dc is used for the lookups. For live calls the method also drives the line's state
 * through CambiarEstado, either closing the session or moving it to wait for the answering call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using BD;
using PAComun;
using Servicio_Telefonia.Drivers_Lineas;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, Protocolo.IFSK
    {
        /// <summary>
        /// Turns one decoded terminal event into alarms, incidents, access records, time-clock
        /// entries or attention/acceptance calls, and returns whether an alarm was raised. Any
        /// exception inside the switch is swallowed; for an online, non-notification event it also
        /// ends the session with an error reason before falling through to the alarm step, which
        /// then runs with whatever texts and zone were set before the failure.
        /// </summary>
        private bool ProcesarEvento(Protocolo.Origen tipoEvento, Protocolo.FlagsEvento flags, byte[] datos, DateTime fecha, string extension, BDDataContext dc, bool esOnline, bool esNotificacion, bool abrirAudio)
        {
            // The alert object is mostly filled in the step after the switch. The pendant case and
            // the help-card case may set its Referencia early, and the later step keeps any
            // reference already set instead of deriving one from the zone.
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();
            // The origin starts empty. Each case that can raise an alarm sets IDTipoRecurso and
            // ID, either to a resolved device or to the terminal, and the alarm step passes this
            // object as the alert origin.
            PAComun.SistemaAvisos.SAActorAviso_Recurso origen = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
            // Both texts start empty rather than null. After the switch, an empty short text is
            // replaced by the full text, so cases that set only texto, such as inactivity, still
            // produce a short label.
            string texto = "";
            string textoCorto = "";
            // This variable is reused. Inside the switch it holds the resolved device. In the
            // alarm step it is overwritten with the line's own terminal, whose ID is what
            // CrearAlarmaGuid receives.
            REC_Recurso terminal;
            // This is both the gate for creating an alert and the method's return value. Cases set
            // it, and the NoMostrar flag and the NX0507 check after the switch can only clear it.
            bool mostrarAlarma = false;
            // A null zone makes the alarm step fall back to the terminal's own PLA_Zona when it
            // sets the alert's IDZona.
            PLA_Zona zona = null;
            // Resource type used as the alarm origin when no specific device is resolved. It is -5
            // by default and -26 for the NX0507 model.
            int idTipoRecursoTerminal = -5;
            // The system type stays at Sistema unless a case overrides it. Binary inputs and
            // pendants derive it from datos[7], the help card uses SistemaRFID and the doctor
            // alarm uses SistemaMedico.
            BD.SBA_TipoAlarma.EnumTipoSistema tipoAlarmaIntrusion = BD.SBA_TipoAlarma.EnumTipoSistema.Sistema;
            // The UI culture is set before any resource string is formatted, so that every alarm
            // and incident text built below comes out in the line's language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Idioma;

            if (_ModeloTerminal == LineaFenbenia.ModeloTerminal._NX0507)
            {
                idTipoRecursoTerminal = -26;
            }

            // The try covers the whole switch, so any lookup that throws (a null zone, an unknown
            // tag, a missing device) stops the rest of that case. The smaller try blocks inside
            // some cases keep their own failures from reaching this one.
            try
            {
                // Each case reads datos by fixed byte positions, so the meaning of every index
                // depends on tipoEvento. The same index can carry a different field in another
                // case.
                switch (tipoEvento)
                {
                    #region Pánico
                    // A panic button always uses the terminal itself as the origin. The zone is
                    // resolved without a device, so a null zone here throws and lands in the outer
                    // catch.
                    case Protocolo.Origen.Panico: //pánico
                        origen.IDTipoRecurso = idTipoRecursoTerminal;
                        // DarIDTerminal resolves the terminal resource of this extension. The
                        // panic alarm is always attributed to the terminal and never to a wired or
                        // wireless device.
                        origen.ID = DarIDTerminal(extension, dc);
                        zona = LineaFenbenia.DarZonaAlarma(extension, null, dc);
                        // The full text names the zone. The short text below puts the abbreviated
                        // zone name first, followed by the button label.
                        texto = string.Format(Properties.Resources.ATMonitorCSTA_AlarmaDeBotonEn0, zona.Nombre);
                        textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_Boton, LineaFenbenia.AcortarNombre(zona.Nombre));
                        mostrarAlarma = true;
                        break;

                    case Protocolo.Origen.EntradaBinaria: //entradas binarias
                        // The inner try keeps a failed wired-device lookup from aborting the
                        // event. On failure the catch builds a generic test-event label from the
                        // raw bytes and attributes the alarm to the terminal.
                        try
                        {
                            // datos[0] is a zero-based input number and is passed one-based, so a
                            // byte of 0 means input 1. datos[1] identifies the module.
                            terminal = LineaFenbenia.DarDispositivoCableado(extension, datos[0] + 1, datos[1], out textoCorto, dc, ref _Motivo);
                            // When the device resolves, it becomes the alarm origin, and its zone
                            // is looked up from the device rather than from the extension.
                            origen.IDTipoRecurso = terminal.IDTipoRecurso;
                            origen.ID = terminal.ID;
                            zona = LineaFenbenia.DarZonaAlarma(extension, terminal, dc);
                        }
                        catch
                        {
                            // The fallback label repeats the one-based input number. For example,
                            // datos[0] = 2 gives input 3, and a module suffix is added only when
                            // datos[1] is non-zero.
                            textoCorto = Properties.Resources.LineaFenbenia_PruebaEventoEntrada + " " + (datos[0] + 1).ToString();
                            if (datos[1] != 0)
                            {
                                // When the high bit of datos[1] is set, it marks a wireless module
                                // whose number is in the low 7 bits plus one. For example, 0x83
                                // gives wireless module 4, while 0x03 gives wired module 3.
                                if ((datos[1] & 0x80) != 0)
                                {
                                    textoCorto += " " + Properties.Resources.LineaFenbenia_ModuloInalambrico + " " + (((datos[1] & 0x7F) + 1)).ToString();
                                }
                                else
                                {
                                    // A wired module number is printed as the raw byte, with no
                                    // plus one, unlike the wireless branch above.
                                    textoCorto += " " + Properties.Resources.LineaFenbenia_Modulo + " " + datos[1].ToString();
                                }
                            }
                            origen.IDTipoRecurso = idTipoRecursoTerminal;
                            origen.ID = DarIDTerminal(extension, dc);
                            zona = LineaFenbenia.DarZonaAlarma(extension, null, dc);
                        }
                        // The low nibble of datos[7] selects the alarm system type for both wired
                        // and wireless events.
                        tipoAlarmaIntrusion = LineaFenbenia.DarTipoAlarma(datos[7] & 0x0F);
                        // The full text is built before the short text is shortened, so it keeps
                        // the device label in full, with the zone name as the second placeholder.
                        texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, textoCorto, zona.Nombre);
                        // The short text puts the abbreviated zone name first and the device label
                        // after it, as "zone.device".
                        textoCorto = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(textoCorto), LineaFenbenia.AcortarNombre(zona.Nombre));
                        mostrarAlarma = true;
                        break;

                    case Protocolo.Origen.PulsarteIBLCA:
                        // OrigenUCR reads the pendant's code, sensor kind, Extra bits and Flags
                        // from the same buffer. The lookups and bed-sensor checks below use those
                        // fields.
                        Protocolo.OrigenUCR pulsarte = new Protocolo.OrigenUCR(datos);
                        tipoAlarmaIntrusion = LineaFenbenia.DarTipoAlarma(datos[7] & 0x0F);
                        // The device is looked up by its wireless code first. If that fails, it is
                        // looked up by slot position.
                        terminal = LineaFenbenia.DarDispositivoInalambrico(extension, pulsarte.Codigo, out textoCorto, dc);
                        // A device found by code gets its zone, origin type and texts here. Its
                        // origin ID, the resident reference and the bed-sensor texts are set in
                        // the shared block further down.
                        if (terminal != null)
                        {
                            zona = LineaFenbenia.DarZonaAlarma(extension, terminal, dc);
                            origen.IDTipoRecurso = terminal.IDTipoRecurso;
                            texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, textoCorto, zona.Nombre);
                            textoCorto = textoCorto = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(textoCorto), LineaFenbenia.AcortarNombre(zona.Nombre));
                        }
                        else
                        {
                            // The position is taken from datos[6] with an offset of 8 removed and
                            // made one-based. For example, a byte of 8 gives position 1 and a byte
                            // of 10 gives position 3.
                            terminal = LineaFenbenia.DarDispositivoInalambricoPorPosicion(extension, datos[6]-8+1, out textoCorto, dc);
                            if (terminal != null)
                            {
                                zona = LineaFenbenia.DarZonaAlarma(extension, terminal, dc);
                                origen.IDTipoRecurso = terminal.IDTipoRecurso;
                                texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, textoCorto, zona.Nombre);
                                textoCorto = textoCorto = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(textoCorto), LineaFenbenia.AcortarNombre(zona.Nombre));
                            }
                            else
                            {
                                // An unknown pendant is logged as a presence incident. The alarm
                                // is still raised against the terminal, and the generic test-event
                                // text built at the end of this block overwrites the bed-sensor
                                // texts set just above.
                                using (BDDataContext dci = new BDDataContext())
                                {
                                    // The unknown-pendant incident is stamped with the server's
                                    // current time rather than the event time. Its text names the
                                    // pendant code and the extension.
                                    dci.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaVelbevel_UCR0EnLaHabitacion1, pulsarte.Codigo.ToString(), extension));
                                    dci.SubmitChanges();
                                    // Setting terminal to null keeps the shared device block below
                                    // from running for this unknown pendant.
                                    terminal = null;
                                    zona = LineaFenbenia.DarZonaAlarma(extension, null, dc);
                                    // For bed sensors, Extra bit 0x04 means out of bed and bit
                                    // 0x08 means the bed button. Any other bed-sensor report
                                    // produces no alarm.
                                    if (pulsarte.EsSensorCama)
                                    {
                                        // Bit 0x04 is tested before bit 0x08, so an Extra value
                                        // with both bits set, such as 0x0C, is handled as out of
                                        // bed.
                                        if ((pulsarte.Extra & 0x04) != 0)
                                        {
                                            texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, Properties.Resources.LineaFenbenia_AusenciaEnCama, zona.Nombre);
                                            textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_AusenciaCama, LineaFenbenia.AcortarNombre(LineaFenbenia.DarHabitacion(extension, dc).Nombre));
                                            mostrarAlarma = true;
                                        }
                                        else if ((pulsarte.Extra & 0x08) != 0)
                                        {
                                            texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, Properties.Resources.LineaFenbenia_BotonCama, zona.Nombre);
                                            textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_BotonCama, LineaFenbenia.AcortarNombre(LineaFenbenia.DarHabitacion(extension, dc).Nombre));
                                            mostrarAlarma = true;
                                        }
                                        else
                                        {
                                            mostrarAlarma = false;
                                        }
                                    }
                                    else
                                    {
                                        // A pendant that is not a bed sensor always raises an
                                        // alarm, even when its code and position are both unknown.
                                        mostrarAlarma = true;
                                    }
                                    textoCorto = Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + pulsarte.Codigo.ToString();
                                    texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, textoCorto, zona.Nombre);
                                    textoCorto = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(textoCorto), LineaFenbenia.AcortarNombre(zona.Nombre));
                                    // The unknown pendant is attributed to the terminal, using the
                                    // model-dependent resource type chosen at the top.
                                    origen.IDTipoRecurso = idTipoRecursoTerminal;
                                    origen.ID = DarIDTerminal(extension, dc);
                                }
                            }
                        }
                        // This applies only when a device was resolved by code or by position. The
                        // origin and the zone are taken from the device, and a linked resident
                        // becomes the alert reference.
                        if (terminal != null)
                        {
                            // Only the ID is taken from the device here, because IDTipoRecurso was
                            // already set in whichever lookup branch found it.
                            origen.ID = terminal.ID;
                            if (terminal.PAC_Persona != null)
                            {
                                // A pendant linked to a person makes that person the alert's
                                // client reference, so the zone-based reference search in the
                                // alarm step is skipped.
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                aviso.Referencia.ID = terminal.PAC_Persona.ID;
                            }
                            zona = LineaFenbenia.DarZonaAlarma(extension, terminal, dc);
                            // For a bed sensor these texts replace the ones the lookup branch
                            // built, and Extra decides whether an alarm is raised at all. For
                            // example, Extra = 0x01 sets mostrarAlarma to false.
                            if (pulsarte.EsSensorCama)
                            {
                                if ((pulsarte.Extra & 0x04) != 0)
                                {
                                    texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, Properties.Resources.LineaFenbenia_AusenciaEnCama, zona.Nombre);
                                    textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_AusenciaCama, LineaFenbenia.AcortarNombre(zona.Nombre));
                                    mostrarAlarma = true;
                                }
                                else if ((pulsarte.Extra & 0x08) != 0)
                                {
                                    // The full bed-button text names the room from DarHabitacion,
                                    // while its short text names the zone.
                                    texto = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, Properties.Resources.LineaFenbenia_BotonCama, LineaFenbenia.DarHabitacion(extension, dc).Nombre);
                                    textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_BotonCama, LineaFenbenia.AcortarNombre(zona.Nombre));
                                    mostrarAlarma = true;
                                }
                                else
                                {
                                    mostrarAlarma = false;
                                }
                            }
                            else
                            {
                                mostrarAlarma = true;
                            }
                            // Evento de "Prueba del UCR"
                            if ((pulsarte.Flags & Protocolo.FlagsPulsarte.Prueba) != 0 && terminal != null)
                            {
                                using (BDDataContext dci = new BDDataContext())
                                {
                                    // This incident uses the event time fecha and the device's own
                                    // ID, not the terminal's.
                                    dci.REC_CrearNuevaIncidencia(fecha, terminal.ID, (int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + pulsarte.Codigo.ToString("X4"));
                                    dci.SubmitChanges();
                                }
                            }
                        }


                        break;
                    #endregion
                    #region Pérdida de red
                    // A start-up error only writes an IncidenciaEnvioEvento incident against the
                    // terminal, stamped with the event time. No alarm is raised.
                    case Protocolo.Origen.ErrorArranque:
                        using (BDDataContext dci = new BDDataContext())
                        {
                            dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                            dci.SubmitChanges();
                        }
                        break;
                    #endregion
                    #region Mando a distancia
                    case Protocolo.Origen.KeyFob:
                        // The key fob payload uses the same OrigenUCR layout as the pendant, so
                        // only its code is read here.
                        Protocolo.OrigenUCR MandoDistancia = new Protocolo.OrigenUCR(datos);
                        // A key fob with a known code is logged against the device. An unknown
                        // code is logged against the terminal as a presence incident. No alarm is
                        // raised in either case.
                        terminal = LineaFenbenia.DarDispositivoInalambrico(extension, MandoDistancia.Codigo, out textoCorto, dc);
                        if (terminal != null)
                        {
                            using (BDDataContext dci = new BDDataContext())
                            {
                                // The code is written as six uppercase hex digits, so 0x12AB
                                // becomes 0012AB in the incident text.
                                dci.REC_CrearNuevaIncidencia(fecha, terminal.ID, (int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_DispositivoInalambrico + ". " + Properties.Resources.LineaFenbenia_Codigo + ": " + MandoDistancia.Codigo.ToString("X6"));
                                dci.SubmitChanges();
                            }
                        }
                        else
                        {
                            using (BDDataContext dci = new BDDataContext())
                            {
                                dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, Properties.Resources.LineaFenbenia_DispositivoInalambrico + ". " + Properties.Resources.LineaFenbenia_Codigo + ": " + MandoDistancia.Codigo.ToString("X6") + "." + Properties.Resources.FServicio_Telefonia_Habitacion + " " + extension + ".baja batería");
                                dci.SubmitChanges();
                            }
                        }
                        break;
                    #endregion
                    #region Anulación Pérdida de red
                    // Recovery writes an IncidenciaTcpIp incident against the terminal and raises
                    // nothing.
                    case Protocolo.Origen.Recuperada:
                        using (BDDataContext dci = new BDDataContext())
                        {
                            dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaTcpIp, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                            dci.SubmitChanges();
                        }
                        break;

                    case Protocolo.Origen.DesactPulsarte:
                        // For wireless deactivations, only a bed sensor whose low two Extra bits
                        // equal 0x02 is treated as special. It logs "sensor restored" when the
                        // device is known, and "sensor disconnected" text when it is unknown.
                        Protocolo.OrigenUCR pulsarte2 = new Protocolo.OrigenUCR(datos);
                        // The deactivated device is looked up by code only. Unlike the pendant
                        // alarm, there is no fallback by position.
                        terminal = LineaFenbenia.DarDispositivoInalambrico(extension, pulsarte2.Codigo, out textoCorto, dc);
                        if (terminal != null)
                        {
                            using (BDDataContext dci = new BDDataContext())
                            {
                                if (pulsarte2.EsSensorCama)
                                {
                                    // Only the low two Extra bits are compared. For example, Extra
                                    // = 0x06 gives 0x02 and takes the restored branch, while 0x03
                                    // takes the generic presence text.
                                    if ((pulsarte2.Extra & 0x03) == 0x02)
                                    {
                                        // Even though the device is known, the restored incident
                                        // is written against the terminal. Only the non-bed branch
                                        // below uses the device's own ID.
                                        dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaSensorCamaRestaurado, string.Format(Properties.Resources.LineaFenbenia_SensorDeCama + " {0}. " + Properties.Resources.LineaFenbenia_Extension + " {1}", pulsarte2.Codigo, extension));
                                        dci.SubmitChanges();
                                    }
                                    else
                                    {
                                        dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, pulsarte2.Codigo, extension));
                                        dci.SubmitChanges();
                                    }
                                }
                                else
                                {
                                    // A known device that is not a bed sensor gets an
                                    // IncidenciaModulos incident, with its code printed in
                                    // decimal.
                                    dci.REC_CrearNuevaIncidencia(fecha, terminal.ID, (int)REC_Recurso.EnumTipoRecurso.IncidenciaModulos, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_DispositivoInalambrico + " " + pulsarte2.Codigo);
                                    dci.SubmitChanges();
                                }
                            }
                        }
                        else
                        {
                            // For an unknown device every branch writes a presence incident
                            // against the terminal. The bed sensor with low bits 0x02 only changes
                            // which text is used.
                            using (BDDataContext dci = new BDDataContext())
                            {
                                if (pulsarte2.EsSensorCama)
                                {
                                    if ((pulsarte2.Extra & 0x03) == 0x02)
                                    {
                                        dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaFenbenia_SensorDeCamaCodigo0EnLaHabitacion1SensorDescon_Etc, pulsarte2.Codigo, extension));
                                        dci.SubmitChanges();
                                    }
                                    else
                                    {
                                        dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, pulsarte2.Codigo, extension));
                                        dci.SubmitChanges();
                                    }
                                }
                                else
                                {
                                    dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, pulsarte2.Codigo, extension));
                                    dci.SubmitChanges();
                                }
                            }
                        }

                        break;
                    #endregion
                    #region Log lleno
                    // This case logs a "log full" warning with no resource attached. Its timestamp
                    // is the server's current time, not the event time.
                    case Protocolo.Origen.CancelarLlamada:
                        // The log-full incident text is a fixed Spanish literal rather than a
                        // resource string, so it does not follow the UI culture set at the top.
                        using (BDDataContext dci = new BDDataContext())
                        {
                            dci.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)REC_Recurso.EnumTipoRecurso.IncidenciaAviso, "Extensión " + extension + " tiene el log lleno");
                            dci.SubmitChanges();
                        }
                        break;
                    #endregion
                    #region Anulación de alarmas
                    case Protocolo.Origen.AnularAlarma:
                        // A cancel event ends every pending call for the room. Staff are
                        // attributed only when the associated line is a LineaLlamar whose
                        // destination handset has a linked person. Failures are ignored.
                        try
                        {
                            // The cancel is sent as an Atencion with no card holder. The optional
                            // person comes only from the handset of the associated call line.
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                            atencion.FechaAtencion = fecha;
                            // DarHabitacion and DarTerminal are dereferenced directly, so an
                            // extension without a room or terminal throws, and the empty catch
                            // below drops the cancel.
                            atencion.IDHabitacion = LineaFenbenia.DarHabitacion(extension, dc).ID;
                            atencion.IDTerminal = LineaFenbenia.DarTerminal(extension, dc).ID;
                            atencion.IDPersona = null;
                            if (_LineaAsociada != null)
                                if (_LineaAsociada is LineaLlamar)
                                {
                                    // DarDect resolves the handset resource for the call line's
                                    // destination extension. A null handset or a handset without a
                                    // person leaves IDPersona null.
                                    BD.REC_Recurso dest = ATControlLineas.DarDect(((LineaLlamar)_LineaAsociada).ExtensionDestino, dc);
                                    if (dest != null)
                                        if (dest.PAC_Persona != null)
                                            atencion.IDPersona = dest.PAC_Persona.ID;
                                }
                            // The terminal itself is the medium, because a cancel carries no
                            // device position.
                            atencion.IDRecursoMedio = atencion.IDTerminal;
                            atencion.FechaRecepcion = DateTime.Now;
                            // This cancel is a pure attention: it never counts as an activity and
                            // is never queued when nothing is pending.
                            atencion.EncolarSiNoPendientes = false;
                            atencion.PuedeSerActividad = false;
                            atencion.PuedeSerAtencion = true;
                            atencion.AtenderTodo = true;
                            // The attention is tied to _IDAvisoAsociado, the alert already
                            // associated with this line, rather than to a new alert.
                            atencion.IDAviso = _IDAvisoAsociado;
                            _ControlLineas.Servicio.EjecutarAtencion(atencion);
                        }
                        catch
                        {
                        }
                        break;
                    #endregion
                    #region Alarma de inactividad
                    case Protocolo.Origen.AlarmaInactividad:
                        // The inactivity alarm sets no zone and no short text. The alarm step
                        // therefore uses the terminal's zone and copies texto into textoCorto.
                        origen.IDTipoRecurso = idTipoRecursoTerminal;
                        origen.ID = DarIDTerminal(extension, dc);
                        texto = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeInactividadEn0, LineaFenbenia.DarHabitacion(extension, dc).Nombre);
                        mostrarAlarma = true;
                        break;
                    #endregion
                    #region Tarjeta RFID
                    case Protocolo.Origen.Identificacion:

                        // OrigenTarjeta reads the card code from the buffer. The bits of datos[6]
                        // choose the work. For example, 0x03 runs both the attention and the
                        // access record, and 0x06 runs the access record and the clock entry.
                        Protocolo.OrigenTarjeta tarjetaRFID = new Protocolo.OrigenTarjeta(datos);
                        // The attention path runs when bit 0x01 or bit 0x08 is set in datos[6], or
                        // when both reader bytes are zero. The access bit 0x02 and the time-clock
                        // bit 0x04 are handled separately below, so a single card read can trigger
                        // several of these paths.
                        if (((datos[6] & 0x09) != 0) || (datos[5] == 0 && datos[6]==0))
                        {
                            // In hospital mode, staff presence is broadcast first. Bit 0x80 of
                            // datos[7] means entering and its absence means leaving. An unknown
                            // tag throws inside this try block and no presence is sent.
                            if (_ModoHospital)
                            {
                                   
                                try
                                {
                                    // The presence notice describes the line's terminal. The
                                    // worker comes from the card tag, and a failed lookup is
                                    // swallowed so the attention below still runs.
                                    BD.REC_Recurso dectA = LineaFenbenia.DarTerminal(extension, dc); 
                                    PAComun.ServicioAlarmas.NotificarPresencia np = new PAComun.ServicioAlarmas.NotificarPresencia();
                                    np.IDTrabajador = LineaFenbenia.DarPersonaPorTag(extension, tarjetaRFID.Codigo, dc, true, ref _Motivo).ID;
                                    np.IDTerminal = dectA.ID;
                                    np.IDTipoTerminal = dectA.IDTipoRecurso;
                                    np.Extension = extension;
                                    // The presence direction uses only bit 0x80 of datos[7]. For
                                    // example, 0x81 is an entry and 0x01 is a leave.
                                    np.Presencia = ((datos[7] & 0x80) == 0x80);
                                    // The card code is sent as uppercase hex with no padding,
                                    // unlike the ten-digit form stored in access rows.
                                    np.Tarjeta = tarjetaRFID.Codigo.ToString("X");
                                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, np);
                                }
                                catch
                                {
                                }
                            }
                            // A failure in this block, such as an unknown tag, drops the attention
                            // and the session end. The access and clock steps further down still
                            // run.
                            try
                            {
                                // Generar atención para pendientes
                                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                                atencion.FechaAtencion = fecha;
                                atencion.IDHabitacion = LineaFenbenia.DarHabitacion(extension, dc).ID;
                                atencion.IDTerminal = LineaFenbenia.DarTerminal(extension, dc).ID;
                                // Here the card holder must resolve, because the ID is read
                                // without a null check.
                                atencion.IDPersona = LineaFenbenia.DarPersonaPorTag(extension, tarjetaRFID.Codigo, dc, true, ref _Motivo).ID;
                                atencion.IDRecursoMedio = atencion.IDTerminal;
                                atencion.FechaRecepcion = DateTime.Now;
                                atencion.EncolarSiNoPendientes = false;

                                // Determinar si el usuario identificado puede realizar actividades, atenciones o ambas cosas
                                if (_ModoHospital)
                                {
                                    // In hospital mode, when the low three bits of datos[7] are
                                    // zero, the read is an entry or exit activity and not an
                                    // attention. Any non-zero action makes it an attention only.
                                    int accion = datos[7]&0x07;
                                    
                                    // For example, datos[7] = 0x80 gives action 0 with an entry
                                    // activity, 0x00 gives action 0 with an exit activity, and
                                    // 0x81 gives an attention only.
                                    bool puedeSerActividadEntrada = ((datos[7] & 0x80) == 0x80);

                                    if (accion == 0)
                                    {
                                        atencion.PuedeSerActividad = true;
                                        atencion.PuedeSerAtencion = false;
                                        if (puedeSerActividadEntrada)
                                            atencion.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.Entrada;
                                        else
                                            atencion.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.Salida;
                                    }
                                    else {
                                        atencion.PuedeSerActividad = false;
                                        atencion.PuedeSerAtencion = true;

                                    }
                                }
                                else
                                {
                                    // Outside hospital mode both flags are true, so the read may
                                    // count as an activity, as an attention, or as both.
                                    atencion.PuedeSerActividad = true;
                                    atencion.PuedeSerAtencion = true;
                                }
                                atencion.AtenderTodo = true;
                                atencion.IDAviso = _IDAvisoAsociado;
                                // The attention is sent before the session check below, so a live
                                // identification is handled before the line is closed.
                                _ControlLineas.Servicio.EjecutarAtencion(atencion);

                                // ONLINE: Finalizar la comunicación para que no pueda volver a identificarse con la misma tarjeta
                                if (esNotificacion && ((_FlagsCausa & Protocolo.FlagsEvento.Online) != 0))
                                {
                                    // The condition tests the field _FlagsCausa, not the flags
                                    // parameter. The line is moved to FINALIZAR with COLGAR as the
                                    // follow-up state, using the Normal reason.
                                    _Motivo = Protocolo.MotivoFinalizacion.Normal;
                                    CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Pase de presencia
                        if ((datos[6] & 0x02) != 0)
                        {
                            // Each card read with bit 0x02 set adds one access row, whether or not
                            // the attention above succeeded.
                            BD.ACC_Acceso acc = new BD.ACC_Acceso();
                            acc.Fecha = fecha;
                            // A reader position of 0 means the phone terminal itself. Other values
                            // select an RFID reader attached to the terminal.
                            if (datos[5] == 0)//0 sería teléfono
                            {
                                // Position 0 stores the terminal's ID. Other positions are
                                // resolved through DarLectorRFIDPorPos on the terminal of this
                                // extension.
                                acc.IDRecurso = DarIDTerminal(extension, dc);
                            }
                            else
                                acc.IDRecurso = LineaFenbenia.DarLectorRFIDPorPos(dc, LineaFenbenia.DarTerminal(extension, dc), datos[5]);

                            // This lookup passes false, and the null check below shows that it may
                            // return null, so an unknown card still produces an access row.
                            BD.PAC_Persona pers = LineaFenbenia.DarPersonaPorTag(extension, tarjetaRFID.Codigo, dc, false, ref _Motivo);
                            // datos[7] == 1 means the terminal granted access. Codes 0, 2 and 3
                            // map to the denial reasons. Any other code leaves the state unset.
                            bool permitido = datos[7] == 1;
                            if (pers != null)
                                acc.IDPersona = pers.ID;
                            // The card code is stored as 10 uppercase hex digits, zero-padded.
                            acc.Codigo = tarjetaRFID.Codigo.ToString("X10");
                            acc.Permitido = permitido;
                            // For example, code 1 with a known person gives ACEPTADO, code 1 with
                            // no person gives ACEPTADO_USUARIOINEXISTENTE, and code 3 gives
                            // DENEGADO_FECHA whoever the person is.
                            if (permitido && pers != null)
                                acc.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.ACEPTADO;
                            else if (permitido && pers == null)
                                acc.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.ACEPTADO_USUARIOINEXISTENTE;
                            else
                            {
                                if (datos[7] == 0)
                                    acc.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO;
                                else if (datos[7] == 2)
                                    acc.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO_USUARIO;
                                else if (datos[7] == 3)
                                    acc.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO_FECHA;
                            }
                            // Card reads are stored as PROXIMIDAD. The Acceso case below stores
                            // typed codes as CODIGO.
                            acc.IDTipoIdentificacion = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.TipoIdentificacion.PROXIMIDAD;

                            // The row is inserted and submitted in its own context, so it is
                            // stored even if the clock-entry step below throws.
                            using (BDDataContext dci = new BDDataContext())
                            {
                                dci.ACC_Accesos.InsertOnSubmit(acc);
                                dci.SubmitChanges();
                            }
                        }
                        // Fichaje incompleto
                        if ((datos[6] & 0x04) != 0)
                        {
                            // The clock entry and the no-profile incident share this context and
                            // are submitted together at the end of the block.
                            using (BDDataContext dci = new BDDataContext())
                            {
                                // The tag lookup here requires a match, and persona is
                                // dereferenced without a null check. An unknown card therefore
                                // throws, and the outer catch stops the rest of this event.
                                PAC_Persona persona = LineaFenbenia.DarPersonaPorTag(extension, tarjetaRFID.Codigo, dc, true, ref _Motivo);

                                // Only workers with a presence profile get a clock entry. Everyone
                                // else produces an incident against the RFID time-clock server, or
                                // against no resource if no such server is configured.
                                if (dc.PREA_Perfil_Trabajadors.FirstOrDefault(x => x.IDTrabajador == persona.ID) != null)
                                {
                                    // Realizar fichaje
                                    PREA_Fichaje pase = new PREA_Fichaje();
                                    pase.IDTrabajador = persona.ID;
                                    pase.Fecha = fecha;
                                    if (datos[5] == 0)//0 sería teléfono
                                    {
                                        // For position 0 the terminal is the reader, and its
                                        // configuration can supply the default action only if its
                                        // resource type is TerminalPuestoCentral.
                                        pase.IDRecursoLector = DarIDTerminal(extension, dc);
                                       
                                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == pase.IDRecursoLector);
                                        // The incidence type configured on the reader becomes the
                                        // default clock action. The terminal's own setting is used
                                        // only when it is a central-station terminal.
                                        if (recurso != null && recurso.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.TerminalPuestoCentral)
                                        {
                                            // LeerConfiguracion parses the stored resource
                                            // configuration. The cast, followed by the null check,
                                            // skips configurations of any other type.
                                            PAComun.ConfiguracionRecursosXML.Terminal mfprTerm = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                                            if (mfprTerm != null)
                                            {
                                                PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia config = mfprTerm.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                                if (config != null)
                                                {
                                                    if (config.AccionPresencia != null)
                                                    {
                                                        pase.IDTipoIncidencia = config.AccionPresencia.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For other positions the attached reader is resolved and
                                        // looked up again in dc to read its type and
                                        // configuration.
                                        pase.IDRecursoLector = LineaFenbenia.DarLectorRFIDPorPos(dc, LineaFenbenia.DarTerminal(extension, dc), datos[5]);
                                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == pase.IDRecursoLector);
                                        if (recurso != null)
                                        {
                                            // Each supported reader type has its own configuration
                                            // class, and all of them expose AccionPresencia. Other
                                            // resource types leave IDTipoIncidencia unset.
                                            if (recurso.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaFenbenia) {
                                                PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia config = PAComun.ExtensionBD.LeerConfiguracion(recurso) as PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia;
                                                if (config != null )
                                                {
                                                    if (config.AccionPresencia != null)
                                                    {
                                                        pase.IDTipoIncidencia = config.AccionPresencia.Value;
                                                    }

                                                }
                                            }
                                            else if (recurso.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaNex0125 || recurso.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaEmbebidoNex0505 )
                                            {
                                                // The NX0125 configuration class serves both of the
                                                // reader types tested on this branch.
                                                PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125 config = PAComun.ExtensionBD.LeerConfiguracion(recurso) as PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125;
                                                if (config != null)
                                                {
                                                    if (config.AccionPresencia != null)
                                                    {
                                                        pase.IDTipoIncidencia = config.AccionPresencia.Value;
                                                    }

                                                }
                                            }
                                        }
                                    }

                                    // A configured incidence type that no longer exists in the
                                    // table is dropped, so the insert does not point at a missing
                                    // row.
                                    if (pase.IDTipoIncidencia!=null && dc.PREA_TipoIncidencias.FirstOrDefault(x => x.ID == pase.IDTipoIncidencia.Value) == null)
                                        pase.IDTipoIncidencia = null;
                                    // The clock entry is only queued here and is written by the
                                    // SubmitChanges at the end of this block.
                                    dci.PREA_Fichajes.InsertOnSubmit(pase);
                                }
                                else
                                    dci.REC_CrearNuevaIncidencia(fecha, dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.ServidorPresenciaFichaje && x.Configuracion != null).ToList().FirstOrDefault(d => 
                                    {
                                        // This runs in memory, because ToList has already loaded
                                        // every server with a configuration. The first server
                                        // whose parsed configuration is a Servidor with
                                        // TipoPresencia RFIDFichaje is chosen, and with none the
                                        // null-conditional passes a null resource ID.
                                        var parseador = d.LeerConfiguracion(); 
                                        if (parseador is PAComun.ConfiguracionRecursosXML.Servidor)
                                            return ((PAComun.ConfiguracionRecursosXML.Servidor)parseador).TipoPresencia == "RFIDFichaje";
                                        return false;
                                    }
                                    )?.ID, (int)REC_Recurso.EnumTipoRecurso.IncidenciaFichaje, string.Format("Usuario: {0} {1} {2} Tarjeta {3} no tiene perfil de presencia", persona.Nombre, persona.Apellido1, persona.Apellido2, tarjetaRFID.Codigo.ToString("X10")));
                                    
                                    
                                // One SubmitChanges commits either the clock entry or the
                                // no-profile incident, whichever branch ran.
                                dci.SubmitChanges();
                            }
                        }
                        break;
                    #endregion
                    #region Alarma de temperatura
                    case Protocolo.Origen.AlarmaTemperatura: //Alarma de temperatura
                        // Like inactivity, the temperature alarm is attributed to the terminal and
                        // leaves the zone null, so the alert takes the terminal's zone.
                        origen.IDTipoRecurso = idTipoRecursoTerminal;
                        origen.ID = DarIDTerminal(extension, dc);
                        texto = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeTemperaturaEn0, LineaFenbenia.DarHabitacion(extension, dc).Nombre);
                        // This short text uses {0}.{1}, room first and then the label, which gives
                        // the same room-first order as the {1}.{0} strings elsewhere.
                        textoCorto = string.Format("{0}.{1}", LineaFenbenia.AcortarNombre(LineaFenbenia.DarHabitacion(extension, dc).Nombre), Properties.Resources.LineaFenbenia_Temperatura);
                        mostrarAlarma = true;
                        break;
                    #endregion
                    #region Actividad
                    case Protocolo.Origen.Actividad: //Actividad del Usuario
                        if (_ModeloTerminal == LineaFenbenia.ModeloTerminal._NX0507)
                            break;//No hay confirmacion de actividad
                        // Generar aceptacion
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion();
                        // Activity confirmation accepts pending calls. Unlike the attentions
                        // above, it is queued when nothing is pending. NX0507 terminals skip it
                        // entirely.
                        aceptacion.FechaAceptacion = fecha;
                        // The acceptance has no person and uses the terminal as the medium,
                        // because an activity confirmation carries no card.
                        aceptacion.IDHabitacion = LineaFenbenia.DarHabitacion(extension, dc).ID;
                        aceptacion.IDTerminal = LineaFenbenia.DarTerminal(extension, dc).ID;
                        aceptacion.IDPersona = null;
                        aceptacion.IDRecursoMedio = aceptacion.IDTerminal;
                        aceptacion.FechaRecepcion = DateTime.Now;
                        aceptacion.IDAviso = _IDAvisoAsociado;
                        aceptacion.EncolarSiNoPendientes = true;
                        // EjecutarAceptar is used here, where every other case uses
                        // EjecutarAtencion. No alarm is raised.
                        _ControlLineas.Servicio.EjecutarAceptar(aceptacion);
                        break;

                    case Protocolo.Origen.AusenciaPeriferico:
                        // OrigenActividad reads the tag code and the activity kind from the
                        // buffer.
                        Protocolo.OrigenActividad actividad = new Protocolo.OrigenActividad(datos);
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencionActividad = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        atencionActividad.FechaAtencion = fecha;
                        atencionActividad.IDHabitacion = LineaFenbenia.DarHabitacion(extension, dc).ID;
                        atencionActividad.IDTerminal = LineaFenbenia.DarTerminal(extension, dc).ID;
                        // The worker is found by the tag code in the activity payload. An unknown
                        // tag throws, so no attention is sent.
                        atencionActividad.IDPersona = LineaFenbenia.DarPersonaPorTag(extension, actividad.Codigo, dc, true, ref _Motivo).ID;
                        atencionActividad.IDRecursoMedio = atencionActividad.IDTerminal;
                        atencionActividad.FechaRecepcion = DateTime.Now;
                        atencionActividad.EncolarSiNoPendientes = false;
                        // A peripheral report is always an activity and never an attention,
                        // whatever the mode.
                        atencionActividad.PuedeSerActividad = true;
                        atencionActividad.PuedeSerAtencion = false;
                        // An activity that is neither Entrada nor Salida leaves AccionActividad at
                        // its default before the attention is sent.
                        if (actividad.Actividad == Protocolo.TipoActividad.Entrada)
                            atencionActividad.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.Entrada;
                        else if (actividad.Actividad == Protocolo.TipoActividad.Salida)
                            atencionActividad.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.Salida;
                        atencionActividad.IDAviso = _IDAvisoAsociado;
                        _ControlLineas.Servicio.EjecutarAtencion(atencionActividad);

                        break;
                    #endregion
                    #region Identificacion ayuda
                    //Identificacion por entrada binaria
                    case Protocolo.Origen.IdentificacionAyuda:
                        Protocolo.OrigenTarjeta tarjeta = new Protocolo.OrigenTarjeta(datos);
                        // The help alarm is always attributed to the terminal. The card only adds
                        // an optional worker reference.
                        origen.IDTipoRecurso = idTipoRecursoTerminal;
                        origen.ID = DarIDTerminal(extension, dc);
                        // A card code of zero means no card. In that case the help alarm is raised
                        // without a worker reference, and a lookup failure is also ignored.
                        if (tarjeta.Codigo != 0)
                        {
                            try
                            {
                                // A worker found here becomes the alert reference, so the
                                // zone-based client reference in the alarm step is skipped.
                                var idTrabajador = LineaFenbenia.DarPersonaPorTag(extension, tarjeta.Codigo, dc, true, ref _Motivo).ID;
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                                aviso.Referencia.ID = idTrabajador;
                            }
                            catch
                            {
                            }
                        }
                        // The RFID system type is set for every help event, whether or not a card
                        // was present.
                        tipoAlarmaIntrusion = BD.SBA_TipoAlarma.EnumTipoSistema.SistemaRFID;
                        texto = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeAyudaEn0, LineaFenbenia.DarHabitacion(extension, dc).Nombre);
                        textoCorto = string.Format("{0}.{1}", LineaFenbenia.AcortarNombre(LineaFenbenia.DarHabitacion(extension, dc).Nombre), Properties.Resources.LineaFenbenia_Ayuda);
                        mostrarAlarma = true;
                        break;
                    #endregion
                    #region Perdida de conexion IBSCREEN
                    case Protocolo.Origen.PerdidaDispositivoSerie: //Alarma de Puerto serie
                        using (BDDataContext dci = new BDDataContext())
                        {
                            // The serial number is assembled in a signed int. datos[0] is printed
                            // separately as the peripheral number, in decimal.
                            int numeroSerie=0;
                            // Bytes 1 to 4 form a little-endian serial number. For example, 01 02
                            // 00 00 gives 0x0201, which is 513.
                            for(int i=0;i<4;i++)
                            {
                                numeroSerie |= datos[i+1]<<(i*8);
                            }
                            dci.REC_CrearNuevaIncidencia(fecha, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaModulos, Properties.Resources.LineaFenbenia_Extension+" "+extension+" "+Properties.Resources.ATControlLineas_Periferico+" "+datos[0]+" "+Properties.Resources.LineaFenbenia_NSerie+" "+numeroSerie);
                            dci.SubmitChanges();
                        }
                        break;
                    #endregion
                    #region Solicitud de Ayuda
                    case Protocolo.Origen.SolicitudAyuda: //Pulsacion de Ayuda
                        // at stays null when a hospital-mode presence confirmation leaves the case
                        // early, because no attention is built then.
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion at = null;
                        if (_ModoHospital)
                        {
                            // In hospital mode, bits 4 and 5 of datos[7] equal to 01 report
                            // presence, and any other value reports absence. When the low three
                            // bits of datos[7] are zero, the event is only a presence confirmation
                            // and stops here.
                            if (((datos[7] >> 4) & 0x03) == 0x01)
                            {
                                    // For example, datos[7] = 0x10 reports presence and then
                                    // stops, since its low bits are zero, while 0x21 reports
                                    // absence and then goes on to build the attention.
                                    BD.REC_Recurso dectA = LineaFenbenia.DarTerminal(extension, dc); 
                                    PAComun.ServicioAlarmas.NotificarPresencia np = new PAComun.ServicioAlarmas.NotificarPresencia();
                                    // A button press carries no card, so the presence notice has
                                    // no worker and an empty card string.
                                    np.IDTrabajador = null;
                                    np.IDTerminal = dectA.ID;
                                    np.IDTipoTerminal = dectA.IDTipoRecurso;
                                    np.Extension = extension;
                                    np.Presencia = true; 
                                    np.Tarjeta = "";
                                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, np);

                            }
                            else
                            {
                                BD.REC_Recurso dectA = LineaFenbenia.DarTerminal(extension, dc); 
                                PAComun.ServicioAlarmas.NotificarPresencia np = new PAComun.ServicioAlarmas.NotificarPresencia();
                                np.IDTrabajador = null;
                                np.IDTerminal = dectA.ID;
                                np.IDTipoTerminal = dectA.IDTipoRecurso;
                                np.Extension = extension;
                                np.Presencia = false; 
                                np.Tarjeta = "";
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, np);

                            }
                            // Si es confirmación de ausencia o presencia, no ejecutar nada
                            if ((datos[7] & 0x07) == 0x00)
                                break;
                        }
                        // The attention is built only after the presence notice, so both a
                        // presence notice and an attention can come from one press in hospital
                        // mode.
                        at = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        at.FechaAtencion = fecha;
                        at.IDHabitacion = LineaFenbenia.DarHabitacion(extension, dc).ID;
                        at.IDTerminal = LineaFenbenia.DarTerminal(extension, dc).ID;
                        at.IDPersona = null;
                        at.PuedeSerAtencion = true;
                        // The medium starts null so that the fallback after the device lookup can
                        // tell whether any device was found.
                        at.IDRecursoMedio = null;
                        // datos[2] == 1 marks a binary input, and the high nibble of datos[0]
                        // picks the module. 0x1_ takes a wired device only when datos[1]'s high
                        // nibble is 0xE. 0x2_ uses its low nibble as the resource type. 0x3_, the
                        // audio module, resolves nothing.
                        if (datos[2] == 1)//Entrada Binaria
                        {
                            // For example, datos[0] = 0x12 with datos[1] = 0xE3 gives input 4 with
                            // type 0, while datos[0] = 0x25 with datos[1] = 0x02 gives input 3
                            // with type 5.
                            if ((datos[0] & 0xF0) == 0x10)//Modulo entradas
                            {
                                if ((datos[1] & 0xF0) == 0xE0)
                                {
                                    int tipoRes = 0;
                                    int entrada = datos[1] & 0x07;
                                    // This lookup has no local try, so a failure reaches the outer
                                    // catch and no attention is sent. An online call is then
                                    // closed with the memory-error reason.
                                    at.IDRecursoMedio = LineaFenbenia.DarDispositivoCableado(extension, entrada + 1, tipoRes, out textoCorto, dc, ref _Motivo).ID;
                                }
                            }
                            else if ((datos[0] & 0xF0) == 0x20)//Modulo entradas auxiliares
                            {
                                try
                                {
                                    int tipoRes = datos[0] & 0x0F;
                                    int entrada = datos[1] & 0x07;
                                    at.IDRecursoMedio = LineaFenbenia.DarDispositivoCableado(extension, entrada + 1, tipoRes, out textoCorto, dc, ref _Motivo).ID;
                                }
                                catch
                                {
                                }
                            }
                            else if ((datos[0] & 0xF0) == 0x30)//Modulo audio
                            {
                            }
                        }
                        else if (datos[0] == 0xFE)//Pulsarte
                        {
                            // For a pendant, datos[1] is the slot with an offset of 8, as in the
                            // wireless alarm above. The incident text reports datos[2].
                            BD.REC_Recurso dec = LineaFenbenia.DarDispositivoInalambricoPorPosicion(extension, datos[1] - 8 + 1, out textoCorto, dc);
                            if (dec != null)
                                at.IDRecursoMedio = dec.ID;
                            else
                            {
                                using (BDDataContext dci = new BDDataContext())
                                {
                                    dci.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(extension, dc), (int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia, string.Format(Properties.Resources.LineaVelbevel_UCR0EnLaHabitacion1, datos[2].ToString(), extension));
                                    dci.SubmitChanges();
                                }
                            }
                        }
                        else //Dispositivo cableado
                        {
                            // Any other datos[0] is taken as a wired device type, with datos[1]
                            // plus one as the input. For example, 0x04 and 0x01 give type 4, input
                            // 2.
                            at.IDRecursoMedio = LineaFenbenia.DarDispositivoCableado(extension, datos[1] + 1, datos[0], out textoCorto, dc, ref _Motivo).ID;
                        }
                        // When no device was resolved, the terminal stands in as the medium.
                        if (at.IDRecursoMedio == null)
                            at.IDRecursoMedio = at.IDTerminal;
                        at.AtenderTodo = true;
                        at.FechaRecepcion = DateTime.Now;
                        at.EncolarSiNoPendientes = false;
                        at.PuedeSerActividad = false;
                        at.IDAviso = _IDAvisoAsociado;
                        // The press is flagged as not identifying anyone and as not a green-button
                        // press, which sets it apart from the card attentions above.
                        at.NoIdentifica = true;
                        at.EsPulsacionBotonVerde = false;
                        // The attention is sent before the session check below, so the line closes
                        // only after the request has been handed over.
                        _ControlLineas.Servicio.EjecutarAtencion(at);
                        // ONLINE: Finalizar la comunicación
                        if (esNotificacion && ((_FlagsCausa & Protocolo.FlagsEvento.Online) != 0))
                        {
                            // The end condition tests _FlagsCausa, as in the card case. The line
                            // moves to FINALIZAR with COLGAR as the follow-up state.
                            _Motivo = Protocolo.MotivoFinalizacion.Normal;
                            CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                        }
                        break;
                    #endregion
                    #region Alarma de médico
                    case Protocolo.Origen.PresenciaMedico:
                        origen.IDTipoRecurso = idTipoRecursoTerminal;
                        origen.ID = DarIDTerminal(extension, dc);
                        // The doctor alarm resolves the zone without a device. A null zone throws
                        // at the text format below and reaches the outer catch.
                        zona = LineaFenbenia.DarZonaAlarma(extension, null, dc);
                        texto = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeMedicoEn0, zona.Nombre);
                        textoCorto = string.Format("{1}.{0}", Properties.Resources.LineaFenbenia_Medico, LineaFenbenia.AcortarNombre(zona.Nombre));
                        // The SistemaMedico type separates this alarm from the plain Sistema
                        // alarms that panic and temperature events raise.
                        tipoAlarmaIntrusion = BD.SBA_TipoAlarma.EnumTipoSistema.SistemaMedico;
                        mostrarAlarma = true;
                        break;
                    #endregion
                    #region Evento de acceso
                    case Protocolo.Origen.Acceso:
                        // Evento con acceso de control de accesos
                        if ((datos[6] & 0x02) == 0)
                            break;
                        // Bytes 0 to 3 form a little-endian code. For example, 10 27 00 00 gives
                        // 10000. It is stored in decimal and matched against phone codes, not card
                        // tags.
                        uint codigo = (uint)datos[0];
                        codigo |= (uint)(datos[1] << 8);
                        codigo |= (uint)(datos[2] << 16);
                        codigo |= (uint)(datos[3] << 24);
                        // Obtener el acceso
                        BD.ACC_Acceso acceso = new ACC_Acceso();
                        acceso.Fecha = fecha;
                        // The reader position in datos[5] is read the same way as for card reads,
                        // with 0 meaning the terminal itself.
                        if (datos[5] == 0)
                            acceso.IDRecurso = DarIDTerminal(extension, dc);
                        else
                            acceso.IDRecurso = LineaFenbenia.DarLectorRFIDPorPos(dc, LineaFenbenia.DarTerminal(extension, dc), datos[5]);
                        // The person is matched by phone code rather than by card tag. Passing
                        // false lets an unknown code through with a null person.
                        BD.PAC_Persona pers2 = LineaFenbenia.DarPersonaPorTelef(extension, codigo, dc, false, ref _Motivo);
                        bool permitido2 = datos[7] == 1;
                        if (pers2 != null)
                            acceso.IDPersona = pers2.ID;
                        // The code is stored in decimal, unlike the hex card codes, so the two
                        // kinds of access rows can be told apart by their format.
                        acceso.Codigo = codigo.ToString();
                        acceso.Permitido = permitido2;
                        if (permitido2 && pers2 != null)
                            acceso.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.ACEPTADO;
                        else if (permitido2 && pers2 == null)
                            acceso.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.ACEPTADO_USUARIOINEXISTENTE;
                        else
                        {
                            if (datos[7] == 0)
                                acceso.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO;
                            else if (datos[7] == 2)
                                acceso.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO_USUARIO;
                            else if (datos[7] == 3)
                                acceso.IDTipoEstado = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.EstadoAcceso.DENEGADO_FECHA;
                        }
                        acceso.IDTipoIdentificacion = (byte)PAComun.AccesosPeatonal.AccesosPeatonalServidor.TipoIdentificacion.CODIGO;

                        using (BDDataContext dci = new BDDataContext())
                        {
                            dci.ACC_Accesos.InsertOnSubmit(acceso);
                            dci.SubmitChanges();
                        }

                        break;
                    #endregion Evento de acceso
                    #region Eventos sin tratamiento
                    // These event types are recognised and ignored. Listing them keeps them away
                    // from the default branch, which throws.
                    case Protocolo.Origen.PulsarteIBLCA_bateria:
                    case Protocolo.Origen.AlimCorteSuministro:
                    case Protocolo.Origen.AlimFinCorteSuministro:
                    case Protocolo.Origen.Tamper:
                    case Protocolo.Origen.InaTarBat:
                    case Protocolo.Origen.InaTarRes:
                    case Protocolo.Origen.AccionamientoPasillo:
                    case Protocolo.Origen.CancelarAreasPrivadas:
                        break;
                    #endregion
                    default:
                        // Unknown event types throw and reach the catch below. An online call is
                        // then closed with the memory-error reason.
                        throw new Exception(string.Format("Tipo de alarma desconocido: {0}", ((int)tipoEvento).ToString()));
                }
            }
            catch (Exception)
            {
                // Only an online call that is not a notification changes state. Offline and
                // notification events just lose the rest of their case and go on to the alarm
                // step.
                if (esOnline && !esNotificacion)
                {
                    _Motivo = Protocolo.MotivoFinalizacion.ErrorMemoria;
                    // The line is moved to TXMOTIVOFIN with COLGAR as the follow-up state, using
                    // the ErrorMemoria reason.
                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 2, EstadoDescarga.COLGAR);
                }
            }
            // When no short text was set, the full text is used in its place.
            if (string.IsNullOrEmpty(textoCorto))
            {
                textoCorto = texto;
            }

            // Si hay flag de no mostrar, no generar tramite
            if (((flags & Protocolo.FlagsEvento.NoMostrar) != 0))
            {
                // NoMostrar clears the gate after the switch, so the case's incidents, access rows
                // and attentions are still kept, and only the alert is skipped.
                mostrarAlarma = false;
            }

            // No mostrar alarma en NX-0507
            if (_ModeloTerminal == LineaFenbenia.ModeloTerminal._NX0507)
            {
                mostrarAlarma = false;
            }

            // The three branches below build the same alert. They differ in the text passed as the
            // last argument, in the online and audio flags, and in whether a stale event may hold
            // the line.
            if (mostrarAlarma)
            {
                // The first matching flag wins: Boton, then Sensores or any notification, then
                // DOBON. With none of them set, nothing is created even if mostrarAlarma is true.
                if (((flags & Protocolo.FlagsEvento.Boton) != 0))
                {
                    // The device resolved in the switch is replaced by the line's terminal here.
                    // Its ID, not the device's, goes to CrearAlarmaGuid.
                    terminal = LineaFenbenia.DarTerminal(extension, dc);
                    // Every branch uses zone assignment with the Notificacion alert type. Only the
                    // arguments passed to CrearAlarmaGuid differ between them.
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.PorZona;
                    aviso.IDTipoAviso = (int)PAComun.SistemaAvisos.TTipoAviso.Notificacion;
                    aviso.Origen = origen;
                    // The event's zone wins. The terminal's zone is used only when the case left
                    // zona null, and with neither the alert has no zone.
                    if (zona != null)
                        aviso.IDZona = zona.ID;
                    else if (terminal.PLA_Zona != null)
                        aviso.IDZona = terminal.PLA_Zona.ID;
                    aviso.FechaCreacion = fecha;
                    aviso.Texto = texto;
                    // The destinations come from DestinosAlarmas and are the same for every event
                    // this method raises.
                    aviso.Destinos = LineaFenbenia.DestinosAlarmas(dc);
                    if (aviso.Referencia == null)
                    {
                        // The search starts from the alert's zone and may be replaced by the
                        // origin resource's own zone further down.
                        int? idZona = aviso.IDZona;
                        // When the alert has no reference, the zone is taken from the origin
                        // resource if the actor type is 3. The zone's client becomes the reference
                        // only when exactly one client owns that zone or a parent of it. With
                        // several clients, the reference stays empty.
                        if (origen != null && origen.IDTipoActor == 3)
                        {
                            REC_Recurso rec = dc.REC_Recursos.FirstOrDefault(x => x.ID == origen.ID);
                            if (rec != null)
                            {
                                idZona = rec.IDZona;
                            }
                        }
                        if (idZona != null)
                        {
                            // The query keeps client-zone rows whose zone is idZona itself or is
                            // in the set PLA_LeerZonasHijas returns for it. For example, one row
                            // from a single client yields that client, while two rows leave the
                            // reference empty.
                            var listaZonasPadres = dc.VPLA_ClienteZonas.Where(x => x.IDZona == idZona || dc.PLA_LeerZonasHijas(idZona).Where(w => w.IDZona == (int?)x.IDZona).Count() != 0).ToList();
                            if (listaZonasPadres.Count() == 1)
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                aviso.Referencia.ID = listaZonasPadres.ElementAt(0).IDCliente;
                            }
                        }
                    }
                    // Notifications carry no call GUID and never open audio.
                    _ControlLineas.Servicio.CrearAlarmaGuid(esNotificacion ? null : (Guid?)GUID, aviso, esOnline, true, esNotificacion ? false : abrirAudio, textoCorto, terminal.ID, extension, tipoAlarmaIntrusion, texto);

                    // For a live call, the line waits for the answering call within
                    // TiempoMaxRespuesta and hangs up if no answer arrives.
                    if (esOnline && !esNotificacion)
                    {
                        // The wait timer starts now, and the call flag is cleared, before the
                        // state change.
                        _TiempoEsperandoLlamadas = DateTime.Now;
                        _LlamadaEnCurso = false;
                        // CambiarEstado waits in ESPERANDOLLAMADAS for the configured
                        // TiempoMaxRespuesta and then moves to COLGARNORESP.
                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                        // EsperarLlamada registers an expected ALARMA call for this line and its
                        // parent terminal, so the answering call can be matched to this line.
                        _ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMA, null, null);
                        // Transmission with the terminal is finished only after the wait is
                        // registered, so the line is already waiting when the terminal frees it.
                        _CommTerminal.FinalizarTransmision();
                    }
                }
                else if (((flags & Protocolo.FlagsEvento.Sensores) != 0) || esNotificacion)
                {
                    // This branch runs when Sensores is set without Boton, or for any notification
                    // even without flags. For example, a notification with only DOBON set lands
                    // here, not in the visual branch.
                    terminal = LineaFenbenia.DarTerminal(extension, dc);
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.PorZona;
                    aviso.IDTipoAviso = (int)PAComun.SistemaAvisos.TTipoAviso.Notificacion;
                    aviso.Origen = origen;
                    if (zona != null)
                        aviso.IDZona = zona.ID;
                    else if (terminal.PLA_Zona != null)
                        aviso.IDZona = terminal.PLA_Zona.ID;
                    aviso.FechaCreacion = fecha;
                    aviso.Texto = texto;
                    aviso.Destinos = LineaFenbenia.DestinosAlarmas(dc);
                    if (aviso.Referencia == null)
                    {
                        int? idZona = aviso.IDZona;
                        if (origen != null && origen.IDTipoActor == 3)
                        {
                            REC_Recurso rec = dc.REC_Recursos.FirstOrDefault(x => x.ID == origen.ID);
                            if (rec != null)
                            {
                                idZona = rec.IDZona;
                            }
                        }

                        if (idZona != null)
                        {
                            var listaZonasPadres = dc.VPLA_ClienteZonas.Where(x => x.IDZona == idZona || dc.PLA_LeerZonasHijas(idZona).Where(w => w.IDZona == (int?)x.IDZona).Count() != 0).ToList();
                            if (listaZonasPadres.Count() == 1)
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                aviso.Referencia.ID = listaZonasPadres.ElementAt(0).IDCliente;
                            }
                        }
                    }
                    // Sensor and notification alarms pass the short text where the button branch
                    // passes the full text.
                    _ControlLineas.Servicio.CrearAlarmaGuid(esNotificacion ? null : (Guid?)GUID, aviso, esOnline, true, esNotificacion ? false : abrirAudio, textoCorto, terminal.ID, extension, tipoAlarmaIntrusion, textoCorto);

                    // After a sensor alarm a live call waits for the answer the same way as after
                    // a button alarm.
                    if (esOnline && !esNotificacion)
                    {
                        _TiempoEsperandoLlamadas = DateTime.Now;
                        _LlamadaEnCurso = false;
                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                        _ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMA, null, null);
                        _CommTerminal.FinalizarTransmision();
                    }
                }
                else if (((flags & Protocolo.FlagsEvento.DOBON) != 0))// solo visual, no genera timbre
                {
                    // DOBON is reached only when neither Boton nor Sensores is set and the event
                    // is not a notification.
                    terminal = LineaFenbenia.DarTerminal(extension, dc);
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.PorZona;
                    aviso.IDTipoAviso = (int)PAComun.SistemaAvisos.TTipoAviso.Notificacion;
                    aviso.Origen = origen;
                    if (zona != null)
                        aviso.IDZona = zona.ID;
                    else if (terminal.PLA_Zona != null)
                        aviso.IDZona = terminal.PLA_Zona.ID;
                    aviso.FechaCreacion = fecha;
                    aviso.Texto = texto;
                    aviso.Destinos = LineaFenbenia.DestinosAlarmas(dc);
                    if (aviso.Referencia == null)
                    {
                        int? idZona = aviso.IDZona;
                        if (origen != null && origen.IDTipoActor == 3)
                        {
                            REC_Recurso rec = dc.REC_Recursos.FirstOrDefault(x => x.ID == origen.ID);
                            if (rec != null)
                            {
                                idZona = rec.IDZona;
                            }
                        }
                        if (idZona != null)
                        {
                            var listaZonasPadres = dc.VPLA_ClienteZonas.Where(x => x.IDZona == idZona || dc.PLA_LeerZonasHijas(idZona).Where(w => w.IDZona == (int?)x.IDZona).Count() != 0).ToList();
                            if (listaZonasPadres.Count() == 1)
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                aviso.Referencia.ID = listaZonasPadres.ElementAt(0).IDCliente;
                            }
                        }
                    }

                    // Visual-only alarms never open audio. The line waits for a call only if the
                    // event is under 10 minutes old, so a stale event is recorded without holding
                    // the line.
                    if ((DateTime.Now - fecha).TotalMinutes < 10)
                    {
                        // The alert is created with esOnline false and no audio. For example, an
                        // event four minutes old also makes a live call wait, while one fifteen
                        // minutes old is only recorded.
                        _ControlLineas.Servicio.CrearAlarmaGuid(esNotificacion ? null : (Guid?)GUID, aviso, false, true, false, textoCorto, terminal.ID, extension, tipoAlarmaIntrusion, textoCorto);

                        // The wait still checks the method's own esOnline, even though false was
                        // passed to CrearAlarmaGuid just above.
                        if (esOnline && !esNotificacion)
                        {
                            _TiempoEsperandoLlamadas = DateTime.Now;
                            _LlamadaEnCurso = false;
                            CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                            _ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMA, null, null);
                            _CommTerminal.FinalizarTransmision();
                        }
                    }
                    else
                    {
                        // A stale visual event is recorded exactly as a fresh one would be, but
                        // the line neither waits nor finishes the transmission.
                        _ControlLineas.Servicio.CrearAlarmaGuid(esNotificacion ? null : (Guid?)GUID, aviso, false, true, false, textoCorto, terminal.ID, extension, tipoAlarmaIntrusion, textoCorto);
                    }
                }
            }

            // Returns the final gate. It is false after NoMostrar, for NX0507 and for cases that
            // raise nothing, and true whenever the gate survived, whichever flag branch ran.
            return mostrarAlarma;
        }
    }
}
