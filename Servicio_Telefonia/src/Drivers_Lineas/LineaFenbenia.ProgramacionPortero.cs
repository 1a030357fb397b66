/*
 * Turns the stored configuration of a Fenbenia door-entry terminal and its attached resources into
 * numbered parameters sent through _ControlLineas.Teleprogramar. ProgramarRecursoPortero is the
 * entry point: it adds the resource to the terminal's list of programmed resources. For the
 * terminal's own configuration it sends the phone number, the door-entry parameters and the NX0340
 * settings, then saves the terminal configuration while keeping its configuration-change flag.
 * EsParametroPorteroTexto picks the parameter range for each door-entry value by reflection.
 * ProgramarAccionMultifuncion packs one multifunction input into an origin word and an action
 * word, written to a pair of slots.
 */
using Protocolo;
using PAComun;
using System;
using System.Data.Linq.SqlClient;
using System.Linq;

namespace Servicio_Telefonia.Drivers_Lineas
{
    /// <summary>
    /// Control de programación de los terminales fenbenia y de los recursos que dependen de ellas
    /// </summary>
    internal partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Writes slot accion as two parameters: 1400+accion+1 holds the packed origin/destination
        /// word and 1440+accion+1 the action code, so accion 0 uses 1401 and 1441. moduloOrigen 0
        /// means an input of the terminal itself, 1 to 127 a cabled module, and 128 or more another
        /// module family of which only the low four bits are kept.
        /// </summary>
        void ProgramarAccionMultifuncion(BD.REC_Recurso terminal, int accion, int moduloOrigen, PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.ConfiguracionEntrada configEntrada)
        {
            // With no action the slot is cleared with "0", and a positioned input is set back to
            // opening the door instead of transferring its state.
            if (configEntrada.Accion == PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.AccionEntrada.SinAccion)
            {
                _ControlLineas.Teleprogramar(terminal.ID, 1400 + accion + 1, "0");
                _ControlLineas.Teleprogramar(terminal.ID, 1440 + accion + 1, "0");
                if (configEntrada.Posicion != null)
                {
                    TeleprogramarAccionEntrada(terminal.ID, moduloOrigen, (int)configEntrada.Posicion, (int)Protocolo.PosibleAccionEntradaCableada.AbrirPuerta);
                    TeleprogramarPolaridadEntrada(terminal.ID, moduloOrigen, (int)configEntrada.Posicion, (int)configEntrada.Polaridad);
                }
            }
            else
            {
                // An action whose input has no position cannot be wired, so the else branch below
                // clears the slot with "0".
                if (configEntrada.Posicion != null)
                {
                    // Here the input only transfers its state; what it triggers is set by the
                    // origin and action words built below.
                    TeleprogramarAccionEntrada(terminal.ID, moduloOrigen, (int)configEntrada.Posicion, (int)Protocolo.PosibleAccionEntradaCableada.TransferirEstado);
                    TeleprogramarPolaridadEntrada(terminal.ID, moduloOrigen, (int)configEntrada.Posicion, (int)configEntrada.Polaridad);

                    UInt32 valorOrigen = 0;
                    UInt32 valorAccion = 0;

                    // The origin kind goes in one flag bit (0x10000000, 0x20000000 or 0x40000000),
                    // and the input is placed from bit 16 up.
                    if (moduloOrigen == 0)
                    {
                        valorOrigen |= 0x10000000u;
                        // A terminal input is the PosEntradaTerminal offset plus its position,
                        // shifted to bit 16.
                        valorOrigen |= (UInt32)(((int)ATControlLineas.ProgramacionAccionConEntrada.PosEntradaTerminal + (int)configEntrada.Posicion)<<16);
                    }
                    else if (moduloOrigen > 0 && moduloOrigen < 128)
                    {
                        valorOrigen |= 0x20000000u;
                        // Shift binds looser than +, so the whole sum is shifted by 16: module 3,
                        // position 2 gives ((2<<8)+1)<<16 = 0x02010000, and with the flag
                        // 0x22010000.
                        valorOrigen |= (UInt32)(((moduloOrigen-1)<<8) + ((int)configEntrada.Posicion-1) <<16);

                    }
                    else
                    {
                        valorOrigen |= 0x40000000u;
                        // Only the low nibble of the module number is kept: module 130, position 1
                        // gives ((2<<8)+0)<<16 = 0x02000000, and with the flag 0x42000000.
                        valorOrigen |= (UInt32)((((moduloOrigen & 0x0f))<<8) + ((int)configEntrada.Posicion-1) <<16);
                    }
                    // The destination output fills the low 16 bits: flag 0x2000 or 0x4000, the
                    // module from bit 8, and the output position minus one in the low byte.
                    if (configEntrada.ModuloDestino != PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.ModuloCableado.NoDefinido)
                    {
                        if (configEntrada.ModuloDestino < PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.ModuloCableado.Intelbus_ExpSal1)
                        {
                            valorOrigen |= 0x2000u;
                            // PosicionSalida is read with .Value, so a destination module without
                            // an output position throws InvalidOperationException. Module 2,
                            // output 3 gives 0x2000 | 0x0102 = 0x2102.
                            valorOrigen |= (UInt32)((((int)configEntrada.ModuloDestino - 1)<<8) + configEntrada.PosicionSalida.Value-1);
                        }
                        else
                        {
                            valorOrigen |= 0x4000u;
                            // From Intelbus_ExpSal1 on, only the low four bits of the module enum
                            // value are kept.
                            valorOrigen |= (UInt32)((((int)configEntrada.ModuloDestino & 0x0f)<<8) + configEntrada.PosicionSalida.Value-1);

                        }
                    }
                    // Any other action leaves valorAccion at 0.
                    switch (configEntrada.Accion)
                    {
                        case PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.AccionEntrada.ActuarComoUnPuslador:
                            valorAccion = (UInt32)Protocolo.Configuracion.AccionRelacion.Pulsador; break;
                        case PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.AccionEntrada.ActuarComoUnSwitch:
                            valorAccion = (UInt32)Protocolo.Configuracion.AccionRelacion.SwitchEncendidoPorImpulso; break;
                        case PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.AccionEntrada.Temporizar:
                            // The timer action combines three relation flags by addition.
                            valorAccion = (UInt32)Protocolo.Configuracion.AccionRelacion.Temporizador + (UInt32)Protocolo.Configuracion.AccionRelacion.AccionEnFlanco+(UInt32)Protocolo.Configuracion.AccionRelacion.TemporizadorConMaximo; break;
                    }
                    // Both words are sent as unsigned decimal strings.
                    _ControlLineas.Teleprogramar(terminal.ID, 1400 + accion + 1, valorOrigen.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, 1440 + accion + 1, valorAccion.ToString());
                }
                else
                {
                    _ControlLineas.Teleprogramar(terminal.ID, 1400 + accion + 1, "0");
                    _ControlLineas.Teleprogramar(terminal.ID, 1440 + accion + 1, "0");

                }
            }
        }
        /// <summary>
        /// Finds the ConfiguracionPortero property tagged with the IDParametro attribute for
        /// idParametro and reports whether that property is a string. An unknown ID gives false.
        /// The first matching attribute decides, and the reflection runs again on every call.
        /// </summary>
        private bool EsParametroPorteroTexto(int idParametro)
        {
            var propiedades = typeof(Protocolo.ConfiguracionPortero).GetProperties();
            foreach (var prop in propiedades)
            {
                var atributos = prop.GetCustomAttributes(false);
                foreach (var attr in atributos)
                {
                    if (attr is Protocolo.Configuracion.IDParametro && ((Protocolo.Configuracion.IDParametro)attr).Parametro == idParametro)
                        if (prop.PropertyType == typeof(string))
                            return true;
                        else
                            return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Comprueba si los recursos son programables y los programa
        /// </summary>
        void ProgramarRecursoPortero(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
            // config belongs to the resource being programmed, which may be the terminal itself.
            var config = recurso.LeerConfiguracion();
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                bool programar = false;
                // The terminal is reloaded in this context so that its configuration can be
                // changed and submitted through dc.
                BD.REC_Recurso recursoTelefonico = dc.REC_Recursos.FirstOrDefault(x => x.ID == terminal.ID);
                var configTerminalTop = recursoTelefonico.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                PAComun.ConfiguracionRecursosXML.ConfiguracionNX0340 confTerminal = null;
                // Only terminals whose ConfiguracionTerminal is NX0340 get a resource list and
                // door-entry parameters; for any other terminal confTerminal stays null.
                if (configTerminalTop != null)
                {
                    confTerminal = configTerminalTop.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionNX0340;
                }
                // A child resource is added to RecursosProgramados only once, and adding it is
                // enough to make the terminal configuration be saved below.
                if ((confTerminal != null) && (recurso.ID != terminal.ID) && (!confTerminal.RecursosProgramados.Exists(x => (x.IDRecurso == recurso.ID))))
                {
                    confTerminal.RecursosProgramados.Add(new PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.RecursoProgramado(recurso.ID));
                    programar = true;
                    
                }
                // The terminal's own configuration triggers full programming: the phone number
                // goes to parameter 1, and the resource actions and door-entry settings follow.
                if (config is PAComun.ConfiguracionRecursosXML.Terminal)
                {

                    var confPortero = (config as PAComun.ConfiguracionRecursosXML.Terminal);
                    _ControlLineas.Teleprogramar(terminal.ID, 1, confPortero.Telefono.ToString());
                    ProgramarAccionesRecursos(terminal);
                    programar = true;

                    // The list is rebuilt from every resource whose parent is the terminal,
                    // replacing anything added above.
                    if (confTerminal != null)
                        confTerminal.RecursosProgramados = dc.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID).Select(x => new PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.RecursoProgramado(x.ID)).ToList();
                    if (confTerminal != null)
                    {
                        // Previous or pending access sets are discarded, and PROG_ACCESOS_ARTEMIS
                        // is sent empty.
                        if ((confTerminal.ConfiguracionAccesos.AccesosAnterior != null) || (confTerminal.ConfiguracionAccesos.AccesosAAplicar != null))
                        {
                            confTerminal.ConfiguracionAccesos.AccesosAAplicar = null;
                            confTerminal.ConfiguracionAccesos.AccesosAnterior = null;
                            confTerminal.ConfiguracionAccesos.ProgAccesosPendiente = false;
                            _ControlLineas.Teleprogramar(recursoTelefonico.ID, ATControlLineas.PROG_ACCESOS_ARTEMIS, "");
                            programar = true;
                        }
                    

                    // Each serialized door-entry parameter goes to IDParametro+3500 if its
                    // property is a string, otherwise to IDParametro+3000; ID 12 goes to 3512 or
                    // 3012. This block runs only when confTerminal is set, and it reads
                    // confPortero as NX0340.
                    foreach (var par in Protocolo.Configuracion.Serializar(((confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigPortero as ConfiguracionPortero)))
                        if (EsParametroPorteroTexto(par.IDParametro))
                        {
                            _ControlLineas.Teleprogramar(terminal.ID, par.IDParametro + 3500, par.Valor);
                        }
                        else
                        {
                            _ControlLineas.Teleprogramar(terminal.ID, par.IDParametro + 3000, par.Valor);
                        }
                    // Boolean settings are sent as "1" or "0", and numbers and hours are sent with
                    // ToString.
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_RVTAMPER_AVISA_BLOQ_TECLADO, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.AbrirAccesosSinHora ? "1" : "0");
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_DIAS_DESCARGA_INICIO_FIN, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.CambioHorarioInvierno ? "1" : "0");
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_TIEMPO_PRIMERA_DESCARGA, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.TiempoPrimeraDescarga.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_TIEMPO_ENTRE_DESCARGAS, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.TiempoEntreDescargas.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_MAXREITENTOS_DESCARGA, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.MaxReintentosDescargas.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_HORAS_AUTOCHEK, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.HorasAutoChk.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_INICIO_HORA_NOCTURNO, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.HoraInicioNoche.ToString());
                    _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_FIN_HORA_NOCTURNO, (confPortero as PAComun.ConfiguracionRecursosXML.NX0340).ConfigNX0340.HoraFinNoche.ToString());


                    }
                }
                else if ((config is PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia) ||
                    (config is PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125) ||
                    (config is PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126) ||
                    (config is PAComun.ConfiguracionRecursosXML.Teclado_Antivandalico) ||
                    ((config as PAComun.ConfiguracionRecursosXML.Tirador_NX0062)!=null) ||
                    ((config as PAComun.ConfiguracionRecursosXML.NX0340Esclavo) != null))
                {
                    // Readers, keypads, pullers and slave units only refresh the terminal's
                    // actions; the save below runs only if the resource was newly listed.
                    ProgramarAccionesRecursos(terminal);
                }
                if (programar)
                {
                    // The configuration-change state is read before the terminal configuration is
                    // written and submitted.
                    var estadoRec = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    recursoTelefonico.EscribirConfiguracion((PAComun.ConfiguracionRecursosXML.ConfiguracionRecursoXML)configTerminalTop);
                    dc.SubmitChanges();
                    using (BD.BDDataContext dc2 = new BD.BDDataContext())
                    {
                        // A fresh context reads the row anew and writes back the value read before
                        // the save, so the flag ends as it was before this write. FirstOrDefault
                        // is dereferenced directly, so the state row for the terminal must exist.
                        dc2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID).CambioConfiguracion = estadoRec.CambioConfiguracion;
                        dc2.SubmitChanges();

                    }
                }
            }

        }
    }
}
