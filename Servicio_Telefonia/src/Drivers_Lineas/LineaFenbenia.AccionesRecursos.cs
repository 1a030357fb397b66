using PAComun.ConfiguracionRecursosXML;
using BD;
using PAComun;
using static PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        public void ProgramarAccionesRecursos(REC_Recurso terminal)
        {
            // The whole method does nothing unless automatic teleprogramming is enabled in the
            // service configuration.
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            // Each child resource is matched by its type id. A resource whose configuration can't
            // be read as the expected type is skipped with continue, and the loop moves on to the
            // next device.
            foreach (REC_Recurso recurso in terminal.REC_Recurso_REC_Recursos)
            {
                if (recurso.IDTipoRecurso == -11)
                {
                    PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia lector = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia;
                    if (lector == null)
                        continue;

                    // DarAccionBase gives the first action index reserved for this bus module.
                    // Every slot written for the device is offset from this value.
                    int acceso = DarAccionBase(terminal, (int)lector.ModuloBus);

                    //Si es necesario, asigno las acciones para añadir la opción de elimina tarjeta.
                    if ((lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.Añadir || lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.AñadirGuardarControlAccesos)
                        && lector.ModuloDestinoCA != null)
                    {
                        // The action word is built by adding separate bit fields. 536870912 is 1
                        // << 29, 131072 is 1 << 17, 4096 is 1 << 12 and 8192 is 1 << 13. Because
                        // the parts are added, not ORed, each field has to stay inside its own
                        // bits.
                        uint accion, enablepuntual;
                        accion = 536870912; //Nos aseguramos que es en RL
                        // ModuloBus is 1-based but the field is 0-based, so bus module 3 goes in
                        // as 2 << 24 = 0x02000000. A ModuloBus of 0 would wrap the unsigned
                        // subtraction and corrupt the upper bits.
                        accion += ((uint)lector.ModuloBus - 1) << 24; //Módulo bus        
                        accion += 131072; //Clear Management                   
                        // ModuloDestinoCA is nullable, and null has already been filtered out
                        // above. Zero means a device wired to the reader's own bus, so the output
                        // is addressed locally (64 plus the output number).
                        if (lector.ModuloDestinoCA == 0)
                        { //Dispositivo cableado sobre el propio bus
                            accion += 4096; //AccionX (Comando LANIX)
                            accion += 64; //AccionX (Módulo Destino es este mismo)
                            accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                        }
                        else if ((int)lector.ModuloDestinoCA.Value >= 128)
                        { //Bus extra para el Controlador de Accesos
                            accion += 16384; //AccionX (Comando X21_3 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                            // For destination modules of 128 or more, only the low nibble
                            // identifies the module on the extra bus. For example, 130 & 15 = 2,
                            // which gives 0x0200 in bits 8 to 15.
                            accion += ((uint)lector.ModuloDestinoCA & 15) << 8; //AccionX (Módulo Destino) 8-bit
                            accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                        }
                        else
                        { //Bus de 120Vac para el Controlador de Accesos
                            accion += 8192; //AccionX (Comando X21_2 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                            // Modules on this bus are 1-based, so module 5 is written as 4 << 8 =
                            // 0x0400.
                            accion += ((uint)lector.ModuloDestinoCA - 1) << 8; //AccionX (Módulo Destino) 8-bit
                            accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                        }

                        uint acciontime=0;
                        // With several pulses, bit 30 selects the repeating mode. The on time goes
                        // in bits 0 to 7, the off time in bits 8 to 15 and the count in bits 16
                        // and up. For example, DuracionPulso 1.5 and NumeroPulsos 3 give
                        // 0x40000000 + 15 + (15 << 8) + (3 << 16) = 0x40030F0F.
                        if (lector.NumeroPulsos > 1)
                        {
                            acciontime = 1073741824;
                            // The duration is scaled by 10 and truncated, so 1.5 becomes 15.
                            // Anything at or above 25.6 overflows its 8-bit field into the next
                            // one.
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                            acciontime += (uint)((double)lector.DuracionPulso * 10) << 8;
                            acciontime += (uint)((int)lector.NumeroPulsos << 16);
                        }
                        else
                        {
                            // 805306368 is (1 << 29) | (1 << 28), which selects a single pulse.
                            // Only the on time is set, in bits 0 to 7.
                            acciontime = 805306368;
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                        }

                        // Slot 1400 + n holds the action word and slot 1440 + n holds its timing
                        // word. Both are written for the same n, the first slot after the module's
                        // base access.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        // When no access action applies, both slots are overwritten with 0 so that
                        // a value left from an earlier configuration stops acting.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, "0", null);
                    }

                    //Envío el comando
                    _ControlLineas.Teleprogramar(terminal.ID, 1320 + (int)lector.ModuloBus, ((int)lector.Accion).ToString(), null);
                }

                if (recurso.IDTipoRecurso == -37)
                {
                    PAComun.ConfiguracionRecursosXML.NX0340Esclavo nx0340 = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0340Esclavo;
                    if (nx0340 == null)
                        continue;

                    // This slave always sends command value 2 to its module slot 1320 + ModuloBus.
                    // It always programs an action and has no clearing branch.
                    int acceso = DarAccionBase(terminal, (int)nx0340.ModuloBus);
                    uint accion, enablepuntual;
                    accion = 536870912; //Nos aseguramos que es en RL
                    accion += ((uint)nx0340.ModuloBus - 1) << 24; //Módulo bus        
                    accion += 131072; //Clear Management                   

                    // Interno selects the local-output encoding, 64 plus the output number, in the
                    // same way as a destination of 0 does for the readers.
                    if (nx0340.ModuloDestinoCA == PAComun.ConfiguracionRecursosXML.NX0340Esclavo.ModuloCableado.Interno)
                    { //Dispositivo cableado sobre el propio bus
                        accion += 4096; //AccionX (Comando LANIX)
                        accion += 64; //AccionX (Módulo Destino es este mismo)
                        accion += (uint)nx0340.SalidaModuloCA; //AccionX (Salida del módulo destino)
                    }
                    else if ((int)nx0340.ModuloDestinoCA >= 128)
                    { //Bus extra
                        accion += 16384; //AccionX (Comando X21_3 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                        accion += ((uint)nx0340.ModuloDestinoCA & 15) << 8; //AccionX (Módulo Destino) 8-bit
                        accion += (uint)nx0340.SalidaModuloCA; //AccionX (Salida del módulo destino)
                    }
                    else
                    { //Bus de 120Vac
                        accion += 8192; //AccionX (Comando X21_2 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                        accion += ((uint)nx0340.ModuloDestinoCA - 1) << 8; //AccionX (Módulo Destino) 8-bit
                        accion += (uint)nx0340.SalidaModuloCA; //AccionX (Salida del módulo destino)
                    }

                    uint acciontime=0;
                    if (nx0340.NumeroPulsos > 1)
                    {
                        acciontime = 1073741824;
                        acciontime += (uint)(nx0340.DuracionPulso * 10);
                        acciontime += (uint)(nx0340.DuracionPulso * 10) << 8;
                        acciontime += (uint)(nx0340.NumeroPulsos << 16);
                    }
                    else
                    {
                        acciontime = 805306368;
                        acciontime += (uint)(nx0340.DuracionPulso * 10);
                    }

                    _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                    _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);

                    //Envío el comando
                    _ControlLineas.Teleprogramar(terminal.ID, 1320 + (int)nx0340.ModuloBus, "2", null);
                }

                if (recurso.IDTipoRecurso == -17)
                {
                    PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125 lector = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125;
                    if (lector == null)
                        continue;

                    // The slot layout and encodings match the other reader above. Only the relay
                    // option and the masked command write differ.
                    int acceso = DarAccionBase(terminal, (int)lector.ModuloBus);

                    //Si es necesario, asigno las acciones para añadir la opción de elimina tarjeta.
                    if ((lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.Añadir || lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.AñadirGuardarControlAccesos)
                        && (lector.ActivarReleInterno || lector.ModuloDestinoCA != null))
                    {
                        uint accion, enablepuntual;
                        accion = 536870912; //Nos aseguramos que es en RL
                        accion += ((uint)lector.ModuloBus - 1) << 24; //Módulo bus        
                        accion += 131072; //Clear Management                   

                        // The internal relay takes precedence over any ModuloDestinoCA. It targets
                        // the reader's own module through command X21_2 with output field 0.
                        if (lector.ActivarReleInterno)
                        {
                            accion += 8192; //AccionX (Comando X21_2, rele Interno)
                            accion += ((uint)lector.ModuloBus - 1) << 8; //AccionX (Módulo Destino) 8-bit
                            accion += 0; //AccionX (Salida 1 (LED))
                        }
                        else if (lector.ModuloDestinoCA == 0)
                        { //Dispositivo cableado sobre el propio bus
                            accion += 4096; //AccionX (Comando LANIX)
                            accion += 64; //AccionX (Módulo Destino es este mismo)
                            accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                        }
                        else
                        {
                            if ((int)lector.ModuloDestinoCA.Value >= 128)
                            { //Bus extra
                                accion += 16384; //AccionX (Comando X21_3 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                                accion += ((uint)lector.ModuloDestinoCA & 15) << 8; //AccionX (Módulo Destino) 8-bit
                                accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                            }
                            else
                            { //Bus de 120Vac
                                accion += 8192; //AccionX (Comando X21_2 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                                accion += ((uint)lector.ModuloDestinoCA - 1) << 8; //AccionX (Módulo Destino) 8-bit
                                accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                            }
                        }

                        uint acciontime=0;
                        if (lector.NumeroPulsos > 1)
                        {
                            acciontime = 1073741824;
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                            acciontime += (uint)((double)lector.DuracionPulso * 10) << 8;
                            acciontime += (uint)((int)lector.NumeroPulsos << 16);
                        }
                        else
                        {
                            acciontime = 805306368;
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                        }

                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, "0", null);
                    }

                    //Envío el comando
                    _ControlLineas.TeleprogramarMascara(terminal.ID, 1320 + (int)lector.ModuloBus, ((uint)lector.Accion << 24).ToString(), (0xFFFFFF).ToString(), null);
                }

                if (recurso.IDTipoRecurso == -23)
                {
                    PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126 lector = recurso.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126;
                    if (lector == null)
                        continue;

                    // The shape matches the reader branch above, plus an output-polarity bit in
                    // the final command.
                    int acceso = DarAccionBase(terminal, (int)lector.ModuloBus);

                    //Si es necesario, asigno las acciones para añadir la opción de elimina tarjeta.
                    if ((lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.Añadir || lector.Accion == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.AñadirGuardarControlAccesos)
                        && (lector.ActivarReleInterno || lector.ModuloDestinoCA != null))
                    {
                        uint accion, enablepuntual;
                        accion = 536870912; //Nos aseguramos que es en RL
                        accion += ((uint)lector.ModuloBus - 1) << 24; //Módulo bus        
                        accion += 131072; //Clear Management                   

                        if (lector.ActivarReleInterno)
                        {
                            accion += 8192; //AccionX (Comando X21_2, rele Interno)
                            accion += ((uint)lector.ModuloBus - 1) << 8; //AccionX (Módulo Destino) 8-bit
                            accion += 0; //AccionX (Salida 1 (LED))
                        }
                        else if (lector.ModuloDestinoCA == 0)
                        { //Dispositivo cableado sobre el propio bus
                            accion += 4096; //AccionX (Comando LANIX)
                            accion += 64; //AccionX (Módulo Destino es este mismo)
                            accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                        }
                        else
                        {
                            if ((int)lector.ModuloDestinoCA.Value >= 128)
                            { //Bus extra
                                accion += 16384; //AccionX (Comando X21_3 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                                accion += ((uint)lector.ModuloDestinoCA & 15) << 8; //AccionX (Módulo Destino) 8-bit
                                accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                            }
                            else
                            { //Bus de 120Vac
                                accion += 8192; //AccionX (Comando X21_2 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                                accion += ((uint)lector.ModuloDestinoCA - 1) << 8; //AccionX (Módulo Destino) 8-bit
                                accion += (uint)lector.SalidaControlAccesos; //AccionX (Salida del módulo destino)
                            }
                        }

                        uint acciontime=0;
                        if (lector.NumeroPulsos > 1)
                        {
                            acciontime = 1073741824;
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                            acciontime += (uint)((double)lector.DuracionPulso * 10) << 8;
                            acciontime += (uint)((int)lector.NumeroPulsos << 16);
                        }
                        else
                        {
                            acciontime = 805306368;
                            acciontime += (uint)((double)lector.DuracionPulso * 10);
                        }

                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, "0", null);
                    }

                    //Envío el comando
                    _ControlLineas.TeleprogramarMascara(terminal.ID, 1320 + (int)lector.ModuloBus, (((uint)lector.Accion << 24) | (lector.InvertirPolaridadSalida ? (1u<<7) : 0u)).ToString(), (0xFFFFFF & ~(1 << 7)).ToString(), null);
                }

                if (recurso.IDTipoRecurso == -14)
                {
                    Luz_Pasillo_NX0171 luzPasillo = recurso.LeerConfiguracion() as Luz_Pasillo_NX0171;
                    //Compruebo que la configuración sea válida
                    if (luzPasillo == null)
                        continue;
                    //Obtengo la acción
                    int acceso = DarAccionBase(terminal, (int)luzPasillo.ModuloBus);

                    //Acción alarma
                    if (luzPasillo.AccionesLuz.ActivarEnAlarma)
                    {
                        //Nos aseguramos que es en RL
                        uint accion = (uint)(1 << 28) + (1u << 16);
                        //Módulo bus
                        accion += 8192u; //AccionX (Comando X21_2, rele Interno)
                        // This is the target module for command X21_2, 0-based. ModuloBus 2 goes
                        // in as 1 << 8 = 0x0100.
                        accion += ((uint)luzPasillo.ModuloBus - 1) << 8; //Módulo bus
                        if (luzPasillo.AccionesLuz.ProgresivoAlarma)
                        {
                            //Enable progresivo
                            accion += (1u << 3);
                        }
                        //Potencia
                        accion += (uint)luzPasillo.AccionesLuz.PotenciaLuzAlarma << 4;
                        //Color
                        accion += 1u; //Blanco                  

                        // The timing word selects the light mode. Bit 29 is toggle, bit 28 is on
                        // and bit 30 is temporal. Only the temporal mode carries timers.
                        uint acciontime;

                        //Modo luz
                        if (luzPasillo.AccionesLuz.ModoLuzAlarma == ConfiguracionAccionesLuz.ModoLuz.Toggle)
                        {
                            //Modo toggle
                            acciontime = (uint)(1 << 29);
                        }
                        else if (luzPasillo.AccionesLuz.ModoLuzAlarma == ConfiguracionAccionesLuz.ModoLuz.On)
                        {
                            //Modo on
                            acciontime = (uint)(1 << 28);
                        }
                        else
                        {
                            //Modo temporal
                            acciontime = (uint)(1 << 30);
                            
                            //Temporizador On
                            acciontime += (uint)luzPasillo.AccionesLuz.TiempoOnAlarma / 100;
                            //Temporizador Off
                            acciontime += ((uint)luzPasillo.AccionesLuz.TiempoOffAlarma / 100) << 8;

                            //Número de repeticiones, sin usar
                            acciontime += 0xFF << 16;
                        }

                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, "0", null);
                    }

                    //Acción aceptar
                    if (luzPasillo.AccionesLuz.ActivarEnAceptar)
                    {
                        //Nos aseguramos que es en RL
                        uint accion = (uint)(1 << 28) + (5u << 16);
                        //Módulo bus
                        accion += 8192u; //AccionX (Comando X21_2, rele Interno)
                        accion += ((uint)luzPasillo.ModuloBus - 1) << 8; //Módulo bus
                        if (luzPasillo.AccionesLuz.ProgresivoAceptar)
                        {
                            //Enable progresivo
                            accion += (1u << 3);
                        }
                        //Potencia
                        accion += (uint)luzPasillo.AccionesLuz.PotenciaLuzAceptar << 4;
                        //Color
                        accion += 1u; //Blanco                  

                        uint acciontime;

                        //Modo luz
                        if(luzPasillo.AccionesLuz.ModoLuzAceptar == ConfiguracionAccionesLuz.ModoLuz.Toggle)
                        {
                            //Modo toggle
                            acciontime = (uint)(1 << 29);
                        }
                        else if (luzPasillo.AccionesLuz.ModoLuzAceptar == ConfiguracionAccionesLuz.ModoLuz.On)
                        {
                            //Modo on
                            acciontime = (uint)(1 << 28);
                        }
                        else
                        {
                            //Modo temporal
                            acciontime = (uint)(1 << 30);
                            
                            //Temporizador On
                            acciontime += (uint)luzPasillo.AccionesLuz.TiempoOnAceptar / 100;
                            //Temporizador Off
                            acciontime += ((uint)luzPasillo.AccionesLuz.TiempoOffAceptar / 100) << 8;

                            //Número de repeticiones, sin usar
                            acciontime += 0xFF << 16;
                        }

                        // The accept action uses the second slot of the four, so it doesn't
                        // overwrite the alarm action in the first.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1 + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1 + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1 + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1 + 1, "0", null);
                    }

                    //Reset Final de las dos
                    if (luzPasillo.AccionesLuz.ActivarEnAceptar || luzPasillo.AccionesLuz.ActivarEnAlarma)
                    {
                        //Nos aseguramos que es en RL
                        uint accion = (uint)(1 << 28) + (2u << 16);
                        //Módulo bus
                        accion += 8192u; //AccionX (Comando X21_2, rele Interno)
                        accion += ((uint)luzPasillo.ModuloBus - 1) << 8; //Módulo bus
                        //Color, no importa
                        accion += 1u; //Blanco                  

                        // The reset entry always uses toggle timing (bit 29). It is written only
                        // when alarm or accept is active, and it is not cleared otherwise.
                        uint acciontime = (uint)1 << 29;

                        // The reset goes in the third slot. Its event field is 2 << 16, while
                        // alarm uses 1 << 16, accept 5 << 16 and tasks 16 << 16.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1 + 2, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1 + 2, acciontime.ToString(), null);
                    }

                    if (luzPasillo.AccionesLuz.ActivarEnTareas)
                    {
                        //Nos aseguramos que es en RL
                        uint accion = (uint)(1 << 28) + (16u << 16);
                        //Módulo bus
                        accion += 8192u; //AccionX (Comando X21_2, rele Interno)
                        accion += ((uint)luzPasillo.ModuloBus - 1) << 8; //Módulo bus
                        if (luzPasillo.AccionesLuz.ProgresivoTareas)
                        {
                            //Enable progresivo
                            accion += (1u << 3);
                        }
                        //Potencia
                        accion += (uint)luzPasillo.AccionesLuz.PotenciaLuzTareas << 4;
                        //Color
                        accion += (uint)luzPasillo.AccionesLuz.ColorTareas;

                        uint acciontime;

                        //Modo luz
                        if (luzPasillo.AccionesLuz.ModoLuzTareas == ConfiguracionAccionesLuz.ModoLuzOn.On)
                        {
                            //Modo on
                            acciontime = (uint)(1 << 28);
                        }
                        else
                        {
                            //Modo temporal
                            acciontime = (uint)(1 << 30);

                            //Temporizador On
                            acciontime += (uint)luzPasillo.AccionesLuz.TiempoOnTareas / 100;
                            //Temporizador Off
                            acciontime += ((uint)luzPasillo.AccionesLuz.TiempoOffTareas / 100) << 8;

                            //Número de repeticiones, sin usar
                            acciontime += 0xFF << 16;
                        }

                        // The tasks action uses the fourth slot.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1 + 3, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1 + 3, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1 + 3, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1 + 3, "0", null);
                    }
                }
                else if (recurso.IDTipoRecurso == -19)
                {
                    Boton_Enclavamiento botonEnclavamiento = recurso.LeerConfiguracion() as Boton_Enclavamiento;
                    // The latching button reads its base from Modulo rather than ModuloBus.
                    int accesoPulsador = DarAccionBase(terminal, (int)botonEnclavamiento.Modulo);

                    uint accion = 0,
                        enablepuntual = 0;

                    // The source input is encoded in bits 16 and up. An internal button is 232 +
                    // Posicion, so position 2 gives 234 << 16.
                    if (botonEnclavamiento.Modulo == Dispositivo_Cableado.ModuloCableado.Interno)
                    {
                        accion = 268435456;
                        accion += (uint)(232 + botonEnclavamiento.Posicion) << 16;
                    }
                    else if ((uint)botonEnclavamiento.Modulo < 128)
                    {
                        // On the 120Vac bus the input index is ((Modulo - 1) << 8) + 8 + (Posicion
                        // - 1). For example, module 3 position 2 gives 521, which is then shifted
                        // left by 16.
                        accion = (uint)1 << 29;
                        accion += (uint)((((int)(botonEnclavamiento.Modulo - 1) << 8) + 8
                                    + ((int)botonEnclavamiento.Posicion - 1)) << 16);
                    }
                    else
                    {
                        // On the extra bus only the low nibble of Modulo is used, as with the
                        // access-control destinations.
                        accion = (uint)1 << 30;
                        accion += (uint)(((((int)botonEnclavamiento.Modulo & 15) << 8) + 8
                                    + ((int)botonEnclavamiento.Posicion - 1)) << 16);
                    }

                    // The same low action field 0x1002 and the enable word 0x10000000 are written
                    // whatever the source module.
                    accion += 0x1002;
                    enablepuntual = 0x10000000;

                    _ControlLineas.Teleprogramar(terminal.ID, 1400 + accesoPulsador + 1, accion.ToString(), null);
                    _ControlLineas.Teleprogramar(terminal.ID, 1440 + accesoPulsador + 1, enablepuntual.ToString(), null);
                }
                else if (recurso.IDTipoRecurso == -25)
                {
                    Pulsador_Multifuncion pulsadorMultifuncion = recurso.LeerConfiguracion() as Pulsador_Multifuncion;
                    int accesoPulsador = DarAccionBase(terminal, (int)pulsadorMultifuncion.ModuloOrigen);

                    // The three inputs of the multifunction push-button take three consecutive
                    // action indexes starting at the module base.
                    ProgramarAccionMultifuncion(terminal, accesoPulsador, (int)pulsadorMultifuncion.ModuloOrigen, pulsadorMultifuncion.ConfigE1);
                    ProgramarAccionMultifuncion(terminal, accesoPulsador + 1, (int)pulsadorMultifuncion.ModuloOrigen, pulsadorMultifuncion.ConfigE2);
                    ProgramarAccionMultifuncion(terminal, accesoPulsador + 2, (int)pulsadorMultifuncion.ModuloOrigen, pulsadorMultifuncion.ConfigE3);
                }

                if (recurso.IDTipoRecurso == -33)
                {
                    Teclado_Antivandalico tecladoAntivandalico = recurso.LeerConfiguracion() as Teclado_Antivandalico;
                    if (tecladoAntivandalico == null)
                        continue;

                    int acceso = DarAccionBase(terminal, (int)tecladoAntivandalico.ModuloBus);

                    //Configuración del control de accesos
                    if (tecladoAntivandalico.ModuloDestinoCA != null && tecladoAntivandalico.ModoTeclado == PAComun.ConfiguracionRecursosXML.Teclado_Antivandalico.ModoLector.RFID)
                    {
                        uint accion = 0, enablepuntual = 0;
                        accion = 536870912; //Nos aseguramos que es en RL
                        accion += ((uint)tecladoAntivandalico.ModuloBus - 1) << 24; //Módulo bus        
                        accion += 131072; //Clear Management                   
                        if (tecladoAntivandalico.ModuloDestinoCA == 0)
                        { //Dispositivo cableado sobre el propio bus
                            accion += 4096; //AccionX (Comando LANIX)
                            accion += 64; //AccionX (Módulo Destino es este mismo)
                            accion += (uint)tecladoAntivandalico.SalidaModuloCA; //AccionX (Salida del módulo destino)
                        }
                        else if ((int)tecladoAntivandalico.ModuloDestinoCA.Value >= 128)
                        { //Bus extra para el Controlador de Accesos
                            accion += 16384; //AccionX (Comando X21_3 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                            accion += (((uint)tecladoAntivandalico.ModuloDestinoCA & 15) << 8); //AccionX (Módulo Destino) 8-bit
                            accion += (uint)tecladoAntivandalico.SalidaModuloCA; //AccionX (Salida del módulo destino)
                        }
                        else
                        { //Bus de 120Vac para el Controlador de Accesos
                            accion += 8192; //AccionX (Comando X21_2 - Implemented: No tiene usuario asociado, solo si se cumple la condición)
                            accion += (((uint)tecladoAntivandalico.ModuloDestinoCA - 1) << 8); //AccionX (Módulo Destino) 8-bit
                            accion += (uint)tecladoAntivandalico.SalidaModuloCA; //AccionX (Salida del módulo destino)
                        }

                        uint acciontime;
                        if (tecladoAntivandalico.NumeroPulsos > 1)
                        {
                            acciontime = 1073741824;
                            acciontime += (uint)(tecladoAntivandalico.DuracionPulso * 10);
                            acciontime += ((uint)(tecladoAntivandalico.DuracionPulso * 10) << 8);
                            acciontime += (uint)(tecladoAntivandalico.NumeroPulsos << 16);
                        }
                        else
                        {
                            acciontime = 805306368;
                            acciontime += (uint)(tecladoAntivandalico.DuracionPulso * 10);
                        }

                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, acciontime.ToString(), null);
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + acceso + 1, "0", null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + acceso + 1, "0", null);
                    }

                    //Configuración del comportamiento del lector asociado
                    int valor = (int)tecladoAntivandalico.LectorAsociado;
                    if (tecladoAntivandalico.ModoTeclado == PAComun.ConfiguracionRecursosXML.Teclado_Antivandalico.ModoLector.RFID)
                        valor |= 16;
                    if(tecladoAntivandalico.PermitirMarcacion)
                        valor |= 32;
                    if(tecladoAntivandalico.IntercambioAsterisco)
                        valor |= 64;
                    _ControlLineas.Teleprogramar(terminal.ID, 1320 + (int)tecladoAntivandalico.ModuloBus, valor.ToString(), null);
                }

                if (recurso.IDTipoRecurso == -34)
                {
                    Tirador_NX0062 tirador = recurso.LeerConfiguracion() as Tirador_NX0062;
                    if (tirador != null)
                    {
                        int accesoPulsador = DarAccionBase(terminal, (int)tirador.Modulo);

                        uint accion = 0,
                            enablepuntual = 0;

                        // The pull cord uses base 224 for internal inputs, where the latching
                        // button uses 232. External positions get no +8 offset.
                        if (tirador.Modulo == Dispositivo_Cableado.ModuloCableado.Interno)
                        {
                            accion = 268435456;
                            accion += (uint)(224 + tirador.Posicion) << 16;
                        }
                        else if ((uint)tirador.Modulo < 128)
                        {
                            accion = (uint)1 << 29;
                            accion += (uint)((((int)(tirador.Modulo - 1) << 8)
                                        + ((int)tirador.Posicion - 1)) << 16);
                        }
                        else
                        {
                            accion = (uint)1 << 30;
                            accion += (uint)(((((int)tirador.Modulo & 15) << 8)
                                        + ((int)tirador.Posicion - 1)) << 16);
                        }

                        // The light output goes in the low 16 bits. Internal means 4096 | (64 +
                        // position - 1), and the light input is set to action 15 with polarity 0.
                        if (tirador.ModuloLuz == PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado.ModuloCableado.Interno)
                        {
                            accion |= 4096;
                            accion += (uint)(64 + tirador.PosicionLuz - 1);
                            TeleprogramarAccionEntrada(terminal.ID, (int)tirador.ModuloLuz, tirador.PosicionLuz.Value, 15);
                            TeleprogramarPolaridadEntrada(terminal.ID, (int)tirador.ModuloLuz, tirador.PosicionLuz.Value, 0);
                        }
                        else
                        {
                            accion |= 8192;
                            accion += (uint)(((int)(tirador.ModuloLuz - 1) << 8) + (tirador.PosicionLuz.Value - 1));


                            // Only light positions above 4 get their input reprogrammed, using
                            // position minus 4 as the input index. Positions 1 to 4 are left as
                            // they are.
                            if (tirador.PosicionLuz > 4) //La posición de la luz no pertenece a una posición de La 0048
                            {
                                TeleprogramarAccionEntrada(terminal.ID, (int)tirador.ModuloLuz, tirador.PosicionLuz.Value - 4, 15);
                                TeleprogramarPolaridadEntrada(terminal.ID, (int)tirador.ModuloLuz, tirador.PosicionLuz.Value - 4, 0);
                            }

                        }

                        // The alarm priority becomes the input action value. Baja and any value
                        // not listed leave 0, Media gives 10, Alta gives 11 and Máxima gives
                        // _MaxElemsTrama.
                        int priorityValue = 0;
                        switch (tirador.Prioridad)
                        {
                            case Dispositivo_Cableado.TipoPrioridadAlarma.Baja:
                                priorityValue = 0;
                                break;
                            case Dispositivo_Cableado.TipoPrioridadAlarma.Media:
                                priorityValue = 10;
                                break;
                            case Dispositivo_Cableado.TipoPrioridadAlarma.Alta:
                                priorityValue = 11;
                                break;
                            case Dispositivo_Cableado.TipoPrioridadAlarma.Máxima:
                                priorityValue = _MaxElemsTrama;
                                break;
                            default:
                                break;
                        }
                        TeleprogramarAccionEntrada(terminal.ID, (int)tirador.Modulo, tirador.Posicion.Value, priorityValue);

                        enablepuntual = 0x10000000;

                        // The first slot is the pull-cord event with enable 0x10000000.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + accesoPulsador + 1, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + accesoPulsador + 1, enablepuntual.ToString(), null);

                        // The second slot reuses the light target in the low 16 bits but replaces
                        // the source with 0x10020000, which is 1 << 28 plus event 2 << 16. Its
                        // enable is 0x20000000.
                        accion &= (1 << 16) - 1;
                        accion |= 0x10020000;
                        enablepuntual = 0x20000000;

                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + accesoPulsador + 2, accion.ToString(), null);
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + accesoPulsador + 2, enablepuntual.ToString(), null);
                    }
                }
            }
        }
    }
}
