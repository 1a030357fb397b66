/*
 * Programs a terminal's action slots and per-input parameters from the child resources attached to
 * it, sending every value through _ControlLineas.Teleprogramar or TeleprogramarMascara.
 * ReprogramarAcciones walks the terminal's children in collection order and hands out slots from
 * the top downward. Each slot is a pair of parameters: 1601+n holds a priority/source word and
 * 1701+n a light-mode word. Luz_Pasillo_NX0171, Boton_Enclavamiento, Tirador_NX0062 and
 * Pulsador_Multifuncion each build those words by OR-ing shifted bit fields. The input helpers
 * write either a whole base-board parameter or one nibble of a packed module parameter, with a
 * mask that has zeros only in that nibble.
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Servicio_Telefonia.IP;


namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {

        /// <summary>
        /// Rebuilds the action slots for one terminal. accion is a shared downward counter: each
        /// case decrements it before writing. The pair goes to 1601+accion+1 and 1701+accion+1, so
        /// the first slot used is 1664/1764, then 1663/1763, and so on. The slot a resource
        /// receives therefore depends on its position in REC_Recurso_REC_Recursos and on how many
        /// slots earlier resources took.
        /// </summary>
        private void ReprogramarAcciones(REC_Recurso terminal)
        {
            // After the first decrement the written parameters are 1601 + 62 + 1 = 1664 and 1701 +
            // 62 + 1 = 1764.
            int accion = 63;
            foreach (REC_Recurso recurso in terminal.REC_Recurso_REC_Recursos)
            {
                // Resource types that match no case take no slot and write nothing.
                switch (recurso.IDTipoRecurso) //0 para ningun dispositivo
                {
                    case RecursoDefinition.ID_LUZ_PASILLO_NX0171:
                        {
                            Luz_Pasillo_NX0171 config = recurso.LeerConfiguracion() as Luz_Pasillo_NX0171;
                            // If LeerConfiguracion does not return a Luz_Pasillo_NX0171, as yields
                            // null and the resource is skipped without taking a slot.
                            if (config == null) { break;}
                            uint zona = DarZonaDeRecurso(recurso, terminal);

                            // Writes the zone number as the whole value of parameter 1500 +
                            // ModuloBus, the same parameter TeleprogramarZonaEntrada fills one
                            // nibble at a time for module inputs.
                            _ControlLineas.Teleprogramar(terminal.ID, 1500 + (int)config.ModuloBus, zona.ToString());
                            uint accionLuzIndependientePrioridadAlarma;
                            uint accionLuzIndependientePrioridadAlarmanoche;

                            // The light takes three or four slots in this order: alarm, accept, a
                            // dependent slot, then tasks. Disabled alarm, accept and tasks slots
                            // are still consumed and written as zero. The dependent slot exists
                            // only if alarm or accept is enabled; otherwise the tasks slot takes
                            // the number it would have had.
                            if (config.AccionesLuz.ActivarEnAlarma)
                            {
                                accionLuzIndependientePrioridadAlarma = 0;
                                accionLuzIndependientePrioridadAlarmanoche = 0;

                                // Word layout: the top byte is 0x10 OR'd with the zone. Bits 16-23
                                // carry 0x01 here, 0x05 for accept, 0x02 for the dependent slot
                                // and 0x10 for tasks. 0x2000 is set, bits 8-15 hold ModuloBus
                                // minus one, bits 4-7 the power, bit 3 progressive and bit 0 on.
                                // Example: zone 2, ModuloBus 3, progressive, power 5 gives
                                // 0x12012259.
                                accionLuzIndependientePrioridadAlarma = 0x10010000;
                                accionLuzIndependientePrioridadAlarma |= (uint)((uint)zona << 8 * 3);
                                accionLuzIndependientePrioridadAlarma |= 0x2000; //delta
                                // ModuloBus is stored minus one, so module 1 puts 0 in bits 8-15.
                                accionLuzIndependientePrioridadAlarma |= (uint)((uint)config.ModuloBus - 1) << 8 * 1;

                                if (config.AccionesLuz.ProgresivoAlarma)
                                {
                                    accionLuzIndependientePrioridadAlarma |= 0x8; //Incremento progresivo
                                }

                                accionLuzIndependientePrioridadAlarma |= (uint)config.AccionesLuz.PotenciaLuzAlarma << 4;

                                accionLuzIndependientePrioridadAlarma |= 1; //Modo ON
                                                                            //On y Off fijo: 0x40000000 | TiempoOn/100 | TiempoOff/100 << 8 | 0xff << 16            
                                if (config.AccionesLuz.ModoLuzAlarma == ConfiguracionAccionesLuz.ModoLuz.On)
                                {
                                    accionLuzIndependientePrioridadAlarmanoche = 0x20000000;
                                }
                                else if (config.AccionesLuz.ModoLuzAlarma == ConfiguracionAccionesLuz.ModoLuz.OnOff)
                                {
                                    accionLuzIndependientePrioridadAlarmanoche = 0x10000000;
                                }
                                else
                                {
                                    // Any mode other than On or OnOff builds a timed word:
                                    // 0x40000000, on-time divided by 100 (truncated) in bits 0-7,
                                    // off-time divided by 100 in bits 8-15, and 0xff in bits
                                    // 16-23. Example: TiempoOnAlarma 500 and TiempoOffAlarma 1500
                                    // give 0x40FF0F05.
                                    accionLuzIndependientePrioridadAlarmanoche = 0x40000000;
                                    accionLuzIndependientePrioridadAlarmanoche |= (uint)(config.AccionesLuz.TiempoOnAlarma / 100);
                                    accionLuzIndependientePrioridadAlarmanoche |= (uint)(config.AccionesLuz.TiempoOffAlarma / 100) << 8;
                                    accionLuzIndependientePrioridadAlarmanoche |= 0xff << 16;
                                }

                                // Decrement first, then add one: the pair lands on the counter's
                                // value from before the decrement, so 63 becomes parameter 1664.
                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionLuzIndependientePrioridadAlarma.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionLuzIndependientePrioridadAlarmanoche.ToString());
                            }
                            else
                            {
                                // A disabled alarm still consumes its slot and writes zero to both
                                // parameters, so the accept slot keeps the same number either way.
                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, "0");
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, "0");
                            }

                            uint accionLuzIndependientePrioridadAceptar;
                            uint accionLuzIndependientePrioridadAceptarnoche;
                            if (config.AccionesLuz.ActivarEnAceptar)
                            {
                                accionLuzIndependientePrioridadAceptar = 0;
                                accionLuzIndependientePrioridadAceptarnoche = 0;

                                // Same layout as the alarm word but with 0x05 in bits 16-23;
                                // power, progressive and mode come from the accept settings.
                                accionLuzIndependientePrioridadAceptar = 0x10050000;
                                accionLuzIndependientePrioridadAceptar |= (uint)((uint)zona << 8 * 3);
                                accionLuzIndependientePrioridadAceptar |= 0x2000; //delta
                                accionLuzIndependientePrioridadAceptar |= (uint)((uint)config.ModuloBus - 1) << 8 * 1;

                                if (config.AccionesLuz.ProgresivoAceptar)
                                {
                                    accionLuzIndependientePrioridadAceptar |= 0x8; //Incremento progresivo
                                }

                                accionLuzIndependientePrioridadAceptar |= (uint)config.AccionesLuz.PotenciaLuzAceptar << 4;

                                accionLuzIndependientePrioridadAceptar |= 1; //Modo ON
                                                                             //On y Off fijo: 0x40000000 | TiempoOn/100 | TiempoOff/100 << 8 | 0xff << 16            
                                if (config.AccionesLuz.ModoLuzAceptar == ConfiguracionAccionesLuz.ModoLuz.On)
                                {
                                    accionLuzIndependientePrioridadAceptarnoche = 0x20000000;
                                }
                                else if (config.AccionesLuz.ModoLuzAceptar == ConfiguracionAccionesLuz.ModoLuz.OnOff)
                                {
                                    accionLuzIndependientePrioridadAceptarnoche = 0x10000000;
                                }
                                else
                                {
                                    accionLuzIndependientePrioridadAceptarnoche = 0x40000000;
                                    accionLuzIndependientePrioridadAceptarnoche |= (uint)(config.AccionesLuz.TiempoOnAceptar / 100);
                                    accionLuzIndependientePrioridadAceptarnoche |= (uint)(config.AccionesLuz.TiempoOffAceptar / 100) << 8;
                                    accionLuzIndependientePrioridadAceptarnoche |= 0xff << 16;
                                }

                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionLuzIndependientePrioridadAceptar.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionLuzIndependientePrioridadAceptarnoche.ToString());
                            }
                            else
                            {
                                // As with alarm, a disabled accept still takes its slot with
                                // zeros.
                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, "0");
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, "0");
                            }

                            uint accionLuzDepententePrioridad;
                            uint accionLuzDepententeModoLuz;
                            // Dependent slot: same zone, module and 0x2000 as the others, but 0x02
                            // in bits 16-23, no power or progressive bits, and a fixed mode word
                            // 0x20000000. Example: zone 2, ModuloBus 3 gives 0x12022201.
                            if (config.AccionesLuz.ActivarEnAceptar || config.AccionesLuz.ActivarEnAlarma)
                            {
                                accionLuzDepententePrioridad = 0;
                                accionLuzDepententeModoLuz = 0;
                                accionLuzDepententePrioridad = 0x10020000;
                                accionLuzDepententePrioridad |= (uint)((uint)zona << 8 * 3);
                                accionLuzDepententePrioridad |= 0x2000;
                                accionLuzDepententePrioridad |= (uint)((uint)config.ModuloBus - 1) << 8 * 1;
                                accionLuzDepententePrioridad |= 1; //Modo ON
                                accionLuzDepententeModoLuz = 0x20000000;

                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionLuzDepententePrioridad.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionLuzDepententeModoLuz.ToString());
                            }

                            uint accionLuzIndependientePrioridadTareas;
                            uint accionLuzIndependientePrioridadTareasnoche;
                            if (config.AccionesLuz.ActivarEnTareas)
                            {
                                accionLuzIndependientePrioridadTareas = 0;
                                accionLuzIndependientePrioridadTareasnoche = 0;
                                // The tasks word carries no zone in the top byte, and ColorTareas
                                // is OR'd into the low bits in place of the on bit used by the
                                // other words.
                                accionLuzIndependientePrioridadTareas = 0x10100000; // colorconfig tareas
                                accionLuzIndependientePrioridadTareas |= 0x2000;
                                accionLuzIndependientePrioridadTareas |= (uint)((uint)config.ModuloBus - 1) << 8 * 1;

                                if (config.AccionesLuz.ProgresivoTareas)
                                {
                                    accionLuzIndependientePrioridadTareas |= 0x8; //Incremento progresivo
                                }

                                accionLuzIndependientePrioridadTareas |= (uint)config.AccionesLuz.PotenciaLuzTareas << 4;

                                accionLuzIndependientePrioridadTareas |= (uint)config.AccionesLuz.ColorTareas;
                                //On y Off fijo: 0x40000000 | TiempoOn/100 | TiempoOff/100 << 8 | 0xff << 16            
                                if (config.AccionesLuz.ModoLuzTareas == ConfiguracionAccionesLuz.ModoLuzOn.OnOff)
                                {
                                    // ModoLuzTareas uses the ModoLuzOn enum: OnOff gives
                                    // 0x10000000 and every other value the timed word; there is no
                                    // plain On branch for tasks.
                                    accionLuzIndependientePrioridadTareasnoche = 0x10000000;
                                }
                                else
                                {
                                    accionLuzIndependientePrioridadTareasnoche = 0x40000000;
                                    accionLuzIndependientePrioridadTareasnoche |= (uint)(config.AccionesLuz.TiempoOnTareas / 100);
                                    accionLuzIndependientePrioridadTareasnoche |= (uint)(config.AccionesLuz.TiempoOffTareas / 100) << 8;
                                    accionLuzIndependientePrioridadTareasnoche |= 0xff << 16;
                                }

                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionLuzIndependientePrioridadTareas.ToString());
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionLuzIndependientePrioridadTareasnoche.ToString());
                            }
                            else
                            {
                                --accion;
                                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, "0");
                                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, "0");
                            }
                            break;
                        }
                    // Takes one slot whose word encodes the triggering input. Base gives 0x10 in
                    // the top byte and 0x80 + Posicion in bits 16-23, without subtracting one.
                    // Modules below 128 give 0x20 plus the module minus one in the top byte and
                    // 0x40 + Posicion - 1 in bits 16-23. Higher modules give 0x40 and only the
                    // module's low four bits.
                    case RecursoDefinition.ID_BOTON_ENCLAVAMIENTO:
                        {
                            Boton_Enclavamiento config = recurso.LeerConfiguracion() as Boton_Enclavamiento;
                            if (config == null) { break;}
                            uint zona = DarZonaDeRecurso(recurso, terminal);

                            uint accionComunPrioridad = 0;
                            uint accionComunModoLuz = 0;

                            if (config.Modulo == Dispositivo_Cableado.ModuloCableado.Base)
                            {
                                accionComunPrioridad = 0x10000000;
                                accionComunPrioridad |= (uint)(0x80 + config.Posicion.Value) << 8 * 2;
                            }
                            else if ((uint)config.Modulo < 128)
                            {
                                accionComunPrioridad = 0x20000000;
                                // + binds tighter than <<, so the module byte and position byte
                                // are added first and shifted together. Example: Modulo 3,
                                // Posicion 2 gives (0x200 + 0x41) << 16 = 0x02410000, and with
                                // 0x20000000 the word is 0x22410000.
                                accionComunPrioridad |= (uint)((((uint)config.Modulo - 1) << 8 * 1) + (0x40 + config.Posicion.Value - 1) << 8 * 2);
                            }
                            else
                            {
                                accionComunPrioridad = 0x40000000;
                                accionComunPrioridad |= (uint)(((((uint)config.Modulo & 15) << 8 * 1) + (0x40 + config.Posicion.Value - 1)) << 8 * 2);
                            }
                            // The low half gets 0x1000 and 0x2, and the zone is shifted up from
                            // bit 8, so zone 2 adds 0x200.
                            accionComunPrioridad |= 0x1000 | 0x2;
                            accionComunPrioridad |= zona << 8;

                            accionComunModoLuz = 0x10000000; //modoluz1

                            --accion;
                            _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionComunPrioridad.ToString());
                            _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionComunModoLuz.ToString());

                            // Also writes the zone of the triggering input. The helper handles
                            // only modulo 0 and 1 to 15, so larger module values write nothing
                            // there.
                            TeleprogramarZonaEntrada(terminal.ID, (int)config.Modulo, config.Posicion.Value, zona);
                            break;
                        }
                    // Reserves three consecutive slots at once, the lowest for ConfigE1 and the
                    // highest for ConfigE3. ProgramarAccionMultifuncion writes 1601 + accion with
                    // no extra offset, so with the counter at 63 the inputs land on 1662, 1663 and
                    // 1664. Each input uses its own Modulo, and all three share the zone.
                    case RecursoDefinition.ID_Pulsador_Multifuncion: //id
                        {
                            Pulsador_Multifuncion config = recurso.LeerConfiguracion() as Pulsador_Multifuncion;
                            uint zona = DarZonaDeRecurso(recurso, terminal);
            
                            accion -= 3;
                            ProgramarAccionMultifuncion(terminal, accion + 1, (int)config.ConfigE1.Modulo, config.ConfigE1, zona);
                            ProgramarAccionMultifuncion(terminal, accion + 2, (int)config.ConfigE2.Modulo, config.ConfigE2, zona);
                            ProgramarAccionMultifuncion(terminal, accion + 3, (int)config.ConfigE3.Modulo, config.ConfigE3, zona);
                            break;
                        }
                    // Takes two slots: one for the input that drives the light output, then a
                    // second that reuses its low 16 bits. The source encoding is 0x70 + Posicion -
                    // 1 on base. Modules below 128 give 0x20 with the module minus one and the
                    // position minus one. Higher modules give 0x40 with the module's low four
                    // bits.
                    case RecursoDefinition.ID_Pomo://Pomo
                        {
                            Tirador_NX0062 config = recurso.LeerConfiguracion() as Tirador_NX0062;
                            if (config == null) { break;}
                            uint zona = DarZonaDeRecurso(recurso, terminal);

                            uint accionComunPrioridad = 0;
                            uint accionComunModoLuz = 0;

                            if (config.Modulo == Dispositivo_Cableado.ModuloCableado.Base)
                            {
                                accionComunPrioridad = 0x10000000;
                                accionComunPrioridad |= (uint)(0x70 + config.Posicion.Value - 1) << 8 * 2;
                            }
                            else if ((uint)config.Modulo < 128)
                            {
                                accionComunPrioridad = 0x20000000;
                                // Example: Modulo 2, Posicion 3 gives ((1 << 8) + 2) << 16 =
                                // 0x01020000, so the word becomes 0x21020000.
                                accionComunPrioridad |= (uint)((((uint)config.Modulo - 1) << 8 * 1) + (config.Posicion.Value - 1) << 8 * 2);
                            }
                            else
                            {
                                accionComunPrioridad = 0x40000000;
                                accionComunPrioridad |= (uint)(((((uint)config.Modulo & 15) << 8 * 1)) + (config.Posicion.Value - 1)) << 8 * 2;
                            }

                            // The low half selects the light output. A base output sets 0x1000 and
                            // 0x40 + PosicionLuz - 1, and it also programs that base input with
                            // action 15 and polarity 0. A module output sets 0x2000 and (ModuloLuz
                            // - 1) << 8 plus PosicionLuz - 1.
                            if (config.ModuloLuz == Dispositivo_Cableado.ModuloCableado.Base)
                            {
                                accionComunPrioridad |= 0x1000;
                                accionComunPrioridad |= (uint)(0x40 + config.PosicionLuz.Value - 1);
                                TeleprogramarAccionEntrada(terminal.ID, (int)config.ModuloLuz, config.PosicionLuz.Value, 15);
                                TeleprogramarPolaridadEntrada(terminal.ID, (int)config.ModuloLuz, config.PosicionLuz.Value, 0);
                            }
                            else
                            {
                                accionComunPrioridad |= 0x2000;
                                accionComunPrioridad |= (uint)((((uint)config.ModuloLuz - 1) << 8 * 1) + (config.PosicionLuz.Value - 1));
                                // Positions 1 to 4 on a bus module get no input action or polarity
                                // here. Above 4, both are written at position - 4.
                                if (config.PosicionLuz > 4)
                                {
                                    // Example: PosicionLuz 6 programs input 2 of that module,
                                    // which TeleprogramarAccionEntrada places in byte 1 of 1350 +
                                    // ModuloLuz.
                                    TeleprogramarAccionEntrada(terminal.ID, (int)config.ModuloLuz, config.PosicionLuz.Value - 4, 15);
                                    TeleprogramarPolaridadEntrada(terminal.ID, (int)config.ModuloLuz, config.PosicionLuz.Value - 4, 0);
                                }

                            }

                            TeleprogramarZonaEntrada(terminal.ID, (int)config.Modulo, config.Posicion.Value, zona);

                            //prioridad base
                            int prioridadBase = 0;
                            // Maps the alarm priority to the input action code written afterwards;
                            // any value not listed keeps 0, the same code as Alarma.
                            switch (config.Prioridad)
                            {
                                case Dispositivo_Cableado.TipoPrioridadAlarma.Alarma:
                                    prioridadBase = 0;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.VecinoVigilante:
                                    prioridadBase = 10;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.MedicoVigilante:
                                    prioridadBase = 11;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.ServicioSeguridad:
                                    prioridadBase = 12;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.Fuego:
                                    prioridadBase = 4;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.Tecnico:
                                    prioridadBase = 5;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.Pickea:
                                    prioridadBase = 3;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.PickeaSupervision:
                                    prioridadBase = 13;
                                    break;
                                case Dispositivo_Cableado.TipoPrioridadAlarma.NoVigilanteSupervision:
                                    prioridadBase = 9;
                                    break;
                            }
                            // Input action for the triggering input; module values above 15 are
                            // ignored by the helper.
                            TeleprogramarAccionEntrada(terminal.ID, (int)config.Modulo, config.Posicion.Value, prioridadBase);

                            accionComunModoLuz = 0x10000000; //modoluz1
                            // First slot: the source/output word with mode 0x10000000.
                            --accion;
                            _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionComunPrioridad.ToString());
                            _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionComunModoLuz.ToString());

                            //Rele de pulsador
                            accionComunPrioridad &= 0xffff;
                            // The second slot keeps only the light-output half (the 0x1000 or
                            // 0x2000 flag and the output selector). It gets a new top half, 0x1002
                            // with the zone OR'd into the top byte, and mode 0x20000000. Example:
                            // base output at PosicionLuz 1 and zone 2 gives 0x12021040.
                            accionComunPrioridad |= 0x10020000;
                            accionComunPrioridad |= zona << 8 * 3;

                            accionComunModoLuz = 0x20000000;
                            --accion;
                            _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion + 1, accionComunPrioridad.ToString());
                            _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion + 1, accionComunModoLuz.ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one input's action code. Base (modulo 0) uses parameter 520 + entrada with the
        /// full value. Modules 1 to 15 pack four inputs per parameter, one byte each, with the
        /// action in the low nibble: inputs 1-4 in 1350 + modulo, 5-8 in 1400 + modulo, 9-12 in
        /// 1550 + modulo. Any other module or input number writes nothing.
        /// </summary>
        private void TeleprogramarAccionEntrada(int idterminal, int modulo, int entrada, int accion)
        {
            if (modulo == 0)
            { //placa
                _ControlLineas.Teleprogramar(idterminal, 520 + entrada, accion.ToString());
            }
            else if (modulo >= 1 && modulo <= 15)
            {
                if (entrada >= 1 && entrada <= 4)
                {
                    uint mask = 0xfffffff0;
                    // ~mask is 0xF; shifting it to the input's byte and inverting leaves zeros
                    // only in that nibble. Example: input 3 gives mask 0xFFF0FFFF, and action 15
                    // becomes 0x000F0000 (983040).
                    mask = (uint)~(~mask << (entrada - 1) * 8);
                    accion = (accion << (entrada - 1) * 8);
                    // Value and mask are both sent as decimal strings; the mask is formatted as an
                    // unsigned number.
                    _ControlLineas.TeleprogramarMascara(idterminal, 1350 + modulo, accion.ToString(), mask.ToString());
                }
                else if (entrada >= 5 && entrada <= 8)
                {
                    uint mask = 0xfffffff0;
                    mask = (uint)~(~mask << (entrada - 5) * 8);
                    accion = (accion << (entrada - 5) * 8);
                    // Inputs 5-8 reuse byte positions 0-3 of the next parameter, so input 6 shifts
                    // by 8.
                    _ControlLineas.TeleprogramarMascara(idterminal, 1400 + modulo, accion.ToString(), mask.ToString());
                }
                else if (entrada >= 9 && entrada <= 12)
                {
                    uint mask = 0xfffffff0;
                    mask = (uint)~(~mask << (entrada - 9) * 8);
                    accion = (accion << (entrada - 9) * 8);
                    // 1550 + modulo is also the parameter TeleprogramarSuperivisionEntrada writes
                    // for inputs 1 to 4.
                    _ControlLineas.TeleprogramarMascara(idterminal, 1550 + modulo, accion.ToString(), mask.ToString());
                }
            }
        }

        /// <summary>
        /// Sets one input's supervision flag. Base writes "1" or "0" to 580 + entrada. Modules 1 to
        /// 15 keep inputs 1 to 4 as bits 0 to 3 of parameter 1550 + modulo, set or cleared through
        /// a single-bit mask. Other inputs or modules write nothing.
        /// </summary>
        private void TeleprogramarSuperivisionEntrada(int idTerminal, int modulo, int entrada, bool supervision)
        {
            if (modulo == 0)
            {
                _ControlLineas.Teleprogramar(idTerminal, entrada + 580, supervision ? "1" : "0");
            }
            else if (modulo >= 1 && modulo <= 15 && entrada >= 1 && entrada <= 4)
            {
                // Example: input 3 with supervision gives value 4 and mask 0xFFFFFFFB; without it
                // the value is 0 and the mask the same.
                uint mascara = (uint)(supervision ? 1 << entrada - 1 : 0);
                uint mask = ~(uint)(1 << entrada - 1);
                string acciones = mascara.ToString();
                string mascaras = mask.ToString();
                _ControlLineas.TeleprogramarMascara(idTerminal, 1550 + modulo, acciones, mascaras);
            }
        }

        /// <summary>
        /// Same parameter layout as TeleprogramarAccionEntrada, but the polarity goes in the high
        /// nibble of the input's byte, so one input's action and polarity share a byte under
        /// disjoint masks. Base writes the full value to 500 + entrada.
        /// </summary>
        private void TeleprogramarPolaridadEntrada(int idterminal, int modulo, int entrada, int polaridad)
        {
            if (modulo == 0)
            { //placa
                _ControlLineas.Teleprogramar(idterminal, 500 + entrada, polaridad.ToString());
            }
            else if (modulo >= 1 && modulo <= 15)
            {
                // Moves the polarity to bits 4-7 before the per-byte shift. Example: input 6,
                // polarity 1 gives value 0x1000 and mask 0xFFFF0FFF in 1400 + modulo.
                polaridad <<= 4;
                if (entrada >= 1 && entrada <= 4)
                {
                    uint mask = 0xffffff0f;
                    mask = (uint)~(~mask << (entrada - 1) * 8);
                    polaridad = (polaridad << (entrada - 1) * 8);
                    _ControlLineas.TeleprogramarMascara(idterminal, 1350 + modulo, polaridad.ToString(), mask.ToString());
                }
                else if (entrada >= 5 && entrada <= 8)
                {
                    uint mask = 0xffffff0f;
                    mask = (uint)~(~mask << (entrada - 5) * 8);
                    polaridad = (polaridad << (entrada - 5) * 8);
                    _ControlLineas.TeleprogramarMascara(idterminal, 1400 + modulo, polaridad.ToString(), mask.ToString());
                }
                else if (entrada >= 9 && entrada <= 12)
                {
                    uint mask = 0xffffff0f;
                    mask = (uint)~(~mask << (entrada - 9) * 8);
                    polaridad = (polaridad << (entrada - 9) * 8);
                    _ControlLineas.TeleprogramarMascara(idterminal, 1550 + modulo, polaridad.ToString(), mask.ToString());
                }
            }
        }

        /// <summary>
        /// Writes one input's zone. Base stores zona + 1 in 560 + entrada. Modules 1 to 15 pack
        /// eight inputs per parameter 1500 + modulo, four bits each, and store zona without the +1.
        /// Other values write nothing.
        /// </summary>
        private void TeleprogramarZonaEntrada(int idterminal, int modulo, int entrada, uint zona)
        {
            if (modulo == 0)
            {
                _ControlLineas.Teleprogramar(idterminal, 560 + entrada, (zona + 1).ToString());
            }
            else if (
                modulo >= 1 && modulo <= 15 &&
                entrada >= 1 && entrada <= 8)
            {
                uint mask = 0xfffffff0;
                // Example: input 5, zone 3 shifts by 16 to 0x30000 (196608) with mask 0xFFF0FFFF.
                // Zones 0 to 15 fit the nibble.
                mask = (uint)~(~mask << (entrada - 1) * 4);
                zona = (zona << (entrada - 1) * 4);

                _ControlLineas.TeleprogramarMascara(idterminal, 1500 + modulo, zona.ToString(), mask.ToString());
            }
        }

        /// <summary>
        /// Programs one slot at 1601 + accion and 1701 + accion exactly as given, plus the source
        /// input's parameters. Ninguna clears the slot and, when a position is set, writes input
        /// action 0, polarity and zone. Supervisada clears the slot and writes only input action 2.
        /// Any other action with a position writes action 2, polarity and the slot words; without a
        /// position the slot is cleared.
        /// </summary>
        private void ProgramarAccionMultifuncion(REC_Recurso terminal, int accion, int moduloOrigen, Pulsador_Multifuncion.ConfiguracionEntrada configEntrada, uint zona)
        {
            if (configEntrada.Accion == Pulsador_Multifuncion.AccionEntrada.Ninguna)
            {
                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion, "0");
                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion, "0");
                if (configEntrada.Posicion != null)
                {
                    TeleprogramarAccionEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, 0);
                    TeleprogramarPolaridadEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, (int)configEntrada.Polaridad);
                    TeleprogramarZonaEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, zona);
                }
            }
            else if (configEntrada.Accion == Pulsador_Multifuncion.AccionEntrada.Supervisada)
            {
                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion, "0");
                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion, "0");
                if (configEntrada.Posicion != null)
                {
                    TeleprogramarAccionEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, 2);
                    // Returns so no polarity or zone is written for a supervised input; without a
                    // position the method ends after clearing the slot.
                    return;
                }
            }
            else if (configEntrada.Posicion != null)
            {
                // Unlike the Ninguna branch, no zone is written for an active input.
                TeleprogramarAccionEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, 2);
                TeleprogramarPolaridadEntrada(terminal.ID, moduloOrigen, configEntrada.Posicion.Value, (int)configEntrada.Polaridad);

                uint prioridad = 0;
                uint modoluz = 0;
                if (moduloOrigen == 0)
                {
                    prioridad = 0x10000000;
                    // The base board encodes as 0x70 + position - 1, as the pull cord does.
                    prioridad |= (uint)(0x70 + configEntrada.Posicion.Value - 1) << 8 * 2;
                }
                else if ((uint)moduloOrigen < 128)
                {
                    // Example: moduloOrigen 2, position 3 gives 0x20000000 | 0x01020000 =
                    // 0x21020000.
                    prioridad = 0x20000000;
                    prioridad |= (uint)((((uint)moduloOrigen - 1) << 8 * 1) + (configEntrada.Posicion.Value - 1) << 8 * 2);
                }
                else
                {
                    prioridad = 0x40000000;
                    prioridad |= (uint)(((((uint)moduloOrigen & 15) << 8 * 1)) + (configEntrada.Posicion.Value - 1)) << 8 * 2;
                }

                // The destination output fills the low half. Modules below 128 set 0x2000; higher
                // ones set 0x4000 and keep only the module's low four bits. A Base destination
                // leaves the low half zero. Continuing the example, destination 4 and output 1 add
                // 0x2300, giving 0x21022300.
                if (configEntrada.ModuloDestino != PAComun.ConfiguracionRecursosXML.Pulsador_Multifuncion.ModuloCableado.Base)
                {
                    if ((uint)configEntrada.ModuloDestino.Value < 128)
                    {
                        prioridad |= 0x2000;
                        prioridad |= (uint)((((uint)configEntrada.ModuloDestino.Value - 1) << 8 * 1) + (configEntrada.PosicionSalida.Value - 1));
                    }
                    else
                    {
                        prioridad |= 0x4000;
                        prioridad |= (uint)(((((uint)configEntrada.ModuloDestino.Value & 15) << 8 * 1)) + (configEntrada.PosicionSalida.Value - 1));
                    }
                }
                // The mode word follows the action: Directa 0x10000000, Alterna 0x20000000,
                // Telerruptor 0x50000000. Any other action keeps 0 while the priority word is
                // still written.
                if (configEntrada.Accion == Pulsador_Multifuncion.AccionEntrada.Directa)
                {
                    modoluz = 0x10000000; //efectoluz1
                }
                else if (configEntrada.Accion == Pulsador_Multifuncion.AccionEntrada.Alterna)
                {
                    modoluz = 0x20000000; //efectoluz2
                }
                else if (configEntrada.Accion == Pulsador_Multifuncion.AccionEntrada.Telerruptor)
                {
                    modoluz = 0x50000000; //telerruptor
                }

                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion, prioridad.ToString());
                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion, modoluz.ToString());
            }
            //si ninguna de las anteriores no se programará
            else
            {
                // Reached for an active action whose Posicion is null; both slot parameters are
                // written as zero.
                _ControlLineas.Teleprogramar(terminal.ID, 1601 + accion, "0");
                _ControlLineas.Teleprogramar(terminal.ID, 1701 + accion, "0");
            }
        }
    }
}
