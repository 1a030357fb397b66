/*
 * Pushes teleprogramming commands to a terminal when one of its resources is programmed, and keeps
 * the list of programmed resources stored in the terminal's configuration in step.
 * ProgramarRecurso reads the resource's configuration and loads the physical terminal through a
 * data context. It then picks a branch by configuration type: the terminal itself, RF devices,
 * readers and similar devices, attention buttons, wired devices, or the NX0390 module. Each branch
 * writes numbered slots through _ControlLineas; the two private helpers turn a module and input
 * number into a slot address and a bit mask. When the terminal's own configuration changed, it is
 * saved and its configuration-change flag is put back in a second context.
 */
using BD;
using Servicio_Telefonia;
using PAComun;
using PGNucleo;
using Protocolo;
using System;
using System.Linq;
using PAComun.ConfiguracionRecursosXML;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        #region IProgramacion Members

        /// <summary>
        /// Does nothing unless the service allows automatic teleprogramming. Porteros are handed to
        /// ProgramarRecursoPortero and skip everything else, including the save. For every other
        /// terminal, bDatosTerminalModificados decides whether the terminal configuration is
        /// written back at the end.
        /// </summary>
        public void ProgramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return; //Si no puede Autoteleprogramar, no hacemos nada!

            //Obtenemos la configuración del recurso en cuestión.
            object oconfig = recurso.LeerConfiguracion();

            // One context holds the physical terminal record so that the EscribirConfiguracion and
            // SubmitChanges at the end write through the same context that loaded it.
            using (BDDataContext ctx = new BDDataContext())
            {
                // Set whenever configSiVa is changed; the terminal branch always sets it, so
                // programming the terminal itself always ends in a save.
                Boolean bDatosTerminalModificados = false;

                //Cogemos el terminal virtual con el que hay que programar al terminal físico
                REC_Recurso recTerminalFisico = ctx.REC_Recursos.FirstOrDefault(x => x.ID == terminal.ID);
                // The `as` cast gives null for a record whose configuration is not a Terminal;
                // every later use of terminalFisico is then guarded or skipped.
                Terminal terminalFisico = recTerminalFisico.LeerConfiguracion() as Terminal;

                //Si el terminal es un portero (que no está interconectado!) llamamos a un programa específico y terminamos.
                if (terminalFisico != null && terminalFisico.TipoTerminal == Terminal.TipoModeloTerminal.Portero)
                {
                    ProgramarRecursoPortero(recurso, terminal);
                    return;
                }

                //Recuperamos la configuración del terminal físico, que realmente es el que nos importa:
                //En esta configuración, están almacenados los "RecursosProgramados". El resto de valores ya vienen del "recurso" parámetro.
                ConfiguracionTerminalFenbenia configSiVa = null;
                // configSiVa stays null when the terminal has no configuration of this family; the
                // terminal branch below dereferences it without a check, so that branch relies on
                // it being set.
                if (terminalFisico != null)
                    configSiVa = terminalFisico.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;

                // The ID comparison keeps the terminal from listing itself as one of its own
                // programmed resources; Exists stops a resource being added twice.
                if ((configSiVa != null) && (recurso.ID != terminal.ID))
                {
                    //Si el recurso no está ya programado, lo añadimos...
                    if (!configSiVa.RecursosProgramados.Exists(x => x.IDRecurso == recurso.ID))
                    {
                        //Añadimos el recurso a su terminal "real" para que quede constancia
                        configSiVa.RecursosProgramados.Add(new ConfiguracionTerminalFenbenia.RecursoProgramado(recurso.ID));
                        bDatosTerminalModificados = true;
                    }
                }

                // Programming the terminal itself: its phone number goes to slot 1, UCRs and
                // resource actions are reprogrammed, and the card reader action goes to slot 75
                // before the card slots are set.
                if (oconfig is Terminal)
                {
                    Terminal t = oconfig as Terminal;

                    #region Si es un Terminal

                    //Si es el propio terminal, lo que hacemos es teleprogramar la extensión, y reprogramamos sus recursos
                    _ControlLineas.Teleprogramar(terminal.ID, 1, t.Telefono.ToString(), default(Int32?));
                    ReprogramarTodasUCRs(terminal);
                    ProgramarAccionesRecursos(terminal);

                    //Vemos qué tipo de tarjetero lleva montado, y actuamos en consecuencia
                    _ControlLineas.Teleprogramar(terminal.ID, 75, ((int)configSiVa.AccionTarjeteroInterno).ToString(), default(Int32?));

                    // Only these two card actions need a lock output; any other action writes 0 to
                    // both slot registers instead.
                    if ((configSiVa.AccionTarjeteroInterno == Lector_RFID_Fenbenia.AccionTarjeta.AbrirCerradura) || (configSiVa.AccionTarjeteroInterno == Lector_RFID_Fenbenia.AccionTarjeta.AbrirEntradaCanalAudio))
                    {
                        // Hay que configurar la apertura de cerradura por tarjeta ...

                        Int32 slot = DarAccionBase(recurso, 16);
                        UInt32 u1 = 0;
                        UInt32 u2 = 0;

                        // Bit 28 and the 0x13 in bits 16 and up are fixed; the branch then sets
                        // bit 14 or bit 13, the module in bits 8–11 and the zero-based output in
                        // the low bits. Module 130 with output 2 gives 0x10134201; module 3 with
                        // output 1 gives 0x10132200.
                        u1 = (UInt32)1 << 28;
                        u1 |= ((UInt32)0x13 << 16); // Hemos usado DOM=1s, DOS=300ms con lo que 10000000010011
                        if ((int)configSiVa.ModuloDestinoCA.Value >= 128)
                        {
                            u1 |= ((UInt32)1 << 14); // Se usa la salida del módulo 16
                            u1 |= (((UInt32)configSiVa.ModuloDestinoCA.Value & 0xF) << 8);
                            u1 |= (((UInt32)configSiVa.SalidaModuloCA.Value) - 1);
                        }
                        else
                        {
                            u1 |= ((UInt32)1 << 13); // Se usa la salida del módulo 17
                            u1 |= ((((UInt32)configSiVa.ModuloDestinoCA.Value) - 1) << 8);
                            u1 |= (((UInt32)configSiVa.SalidaModuloCA.Value) - 1);
                        }

                        // A null NumeroPulsos makes the comparison false and falls through to the
                        // single-pulse form. Pulse length is DuracionPulso times 10, so a length
                        // of 2 gives 20. Three pulses give 0x40031414 (low and high times in the
                        // two low bytes, count in bits 16 and up); a single pulse gives
                        // 0x30000014.
                        if (configSiVa.NumeroPulsos > 1)
                        {
                            u2 = (UInt32)1 << 30;
                            u2 |= (UInt32)(configSiVa.DuracionPulso * 10).Value; // Duración impulso a low
                            u2 |= ((UInt32)(configSiVa.DuracionPulso * 10).Value << 8); // Duración impulso a high
                            u2 |= ((UInt32)(configSiVa.NumeroPulsos.Value << 16));
                        }
                        else
                        {
                            u2 = (UInt32)3 << 28;
                            u2 |= (UInt32)(configSiVa.DuracionPulso * 10).Value;
                        }

                        // Both registers are indexed by the same slot from DarAccionBase, one
                        // block starting at 1400 and one at 1440, each offset by slot + 1.
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + slot + 1, u1.ToString(), default(Int32?));
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + slot + 1, u2.ToString(), default(Int32?));

                    }
                    else //Sino apagamos la configuración del slot
                    {
                        Int32 slot = DarAccionBase(recurso, 16);
                        _ControlLineas.Teleprogramar(terminal.ID, 1400 + slot + 1, "0", default(Int32?));
                        _ControlLineas.Teleprogramar(terminal.ID, 1440 + slot + 1, "0", default(Int32?));
                    }

                    bDatosTerminalModificados = true;

                    // Rebuilt from the database children of the terminal, replacing whatever the
                    // list held before, including the entry added above.
                    configSiVa.RecursosProgramados = (from x in ctx.REC_Recursos
                                                      where x.IDRecursoPadre == terminal.ID
                                                      select new ConfiguracionTerminalFenbenia.RecursoProgramado(x.ID)).ToList();

                    if (configSiVa != null)
                    {
                        #region Paso de Accesos

                        // Any pending access configuration is discarded and an empty access
                        // programming is sent to the physical terminal.
                        if (configSiVa.ConfiguracionAccesos.AccesosAnterior != null || configSiVa.ConfiguracionAccesos.AccesosAAplicar != null)
                        {
                            configSiVa.ConfiguracionAccesos.AccesosAAplicar = null;
                            configSiVa.ConfiguracionAccesos.AccesosAnterior = null;
                            configSiVa.ConfiguracionAccesos.ProgAccesosPendiente = false;
                            _ControlLineas.Teleprogramar(recTerminalFisico.ID, ATControlLineas.PROG_ACCESOS_ARTEMIS, "");
                            bDatosTerminalModificados = true;
                        }

                        #endregion

                        #region Refresco de temperatura

                        //Programamos la modificación del refresco de temperatura en solicitud de alarmas
                        if (configSiVa.GenerarAlarmasTemperatura)
                            _ControlLineas.Teleprogramar(terminal.ID, 69, "1");
                        else
                            _ControlLineas.Teleprogramar(terminal.ID, 69, "0");

                        #endregion

                        #region Modo Hospital

                        if (configSiVa.ModoHospital)
                            _ControlLineas.Teleprogramar(terminal.ID, 84, "1");
                        else
                            _ControlLineas.Teleprogramar(terminal.ID, 84, "0");

                        #endregion

                        // Teleprogramamos las temperaturas
                        _ControlLineas.Teleprogramar(terminal.ID, 70, ((Int32)(configSiVa.TempMin * 256)).ToString());
                        // Temperatures are scaled by 256 and cast to Int32, so a limit of 21 is
                        // sent as 5376.
                        _ControlLineas.Teleprogramar(terminal.ID, 71, ((Int32)(configSiVa.TempMax * 256)).ToString());

                        // Teleprogramamos el modo nocturno
                        _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_INICIO_HORA_NOCTURNO, configSiVa.GetHoraInicioNoche().ToString());
                        // Night mode is sent as four values: start hour, end hour, then start and
                        // end minutes in slots 90 and 91.
                        _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_FIN_HORA_NOCTURNO, configSiVa.GetHoraFinNoche().ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 90, configSiVa.GetMinutoInicioNoche().ToString());
                        _ControlLineas.Teleprogramar(terminal.ID, 91, configSiVa.GetMinutoFinNoche().ToString());
                    }

                    #endregion
                }
                else if (oconfig is Dispositivo_RF)
                {
                    #region Si es un Dispositivo_RF (Mando a distancia)

                    // The numeric IDTipoRecurso chooses the RF handling; an RF device whose type
                    // matches neither value falls to the Tirador_Inalambrico check below, and any
                    // other RF device sends nothing.
                    if (recurso.IDTipoRecurso == -3)
                    {
                        //Es un mando a distancia, rellamamos a la programación de los UCRs, que no es difícil, ¡cojon* ya!
                        ReprogramarTodasUCRs(terminal);
                    }
                    else if (recurso.IDTipoRecurso == -16)
                    {
                        Sensor_Cama_NX0320 sensorCama = oconfig as Sensor_Cama_NX0320;
                        // Bit 7 is added to the minute count, so 15 minutes becomes 143; zero
                        // minutes clears the whole value, flag included.
                        Int32 configurarTemporizacion = sensorCama.MinutosFuera | (1 << 7);
                        Int32 modoGeneracion = 0;
                        Int32 rango = 0;

                        //Sin minutos fuera no se dan avisos
                        if (sensorCama.MinutosFuera == 0)
                            configurarTemporizacion = 0;

                        //Si no queremos programar audio, modificamos el modo de generación a signo de vida, aviso o programación de rango horario
                        if (!sensorCama.AbrirCanalAudio)
                        {
                            // With no audio, Programacion, Aviso and SignoVida map to 4, 2 and 8;
                            // with audio they map to 0, 2 and 7. Any other mode leaves 0.
                            switch (sensorCama.ModoGeneracionAlarma)
                            {
                                case Sensor_Cama_NX0320.ModoAlarma.Programacion:
                                    modoGeneracion = 4;
                                    break;
                                case Sensor_Cama_NX0320.ModoAlarma.Aviso:
                                    modoGeneracion = 2;
                                    break;
                                case Sensor_Cama_NX0320.ModoAlarma.SignoVida:
                                    modoGeneracion = 8;
                                    break;
                            }
                        }
                        else //Si queremos programar audio, ya depende del modo...
                        {
                            if (sensorCama.ModoGeneracionAlarma == Sensor_Cama_NX0320.ModoAlarma.Programacion)
                                modoGeneracion = 0;
                            else if (sensorCama.ModoGeneracionAlarma == Sensor_Cama_NX0320.ModoAlarma.Aviso)
                                modoGeneracion = 2;
                            else if (sensorCama.ModoGeneracionAlarma == Sensor_Cama_NX0320.ModoAlarma.SignoVida)
                                modoGeneracion = 7;
                        }

                        // Each range packs start and end as ten-minute steps, start in the high
                        // byte. 08:00–20:30 gives 48 and 123, so (48 << 8) | 123 = 12411. A
                        // missing range or endpoint gives 0.
                        uint beginTime1 = (uint)(sensorCama.Rango1.HasValue && sensorCama.Rango1.Value.Desde.HasValue && sensorCama.Rango1.Value.Hasta.HasValue ?
                           (((sensorCama.Rango1.Value.Desde.Value.Hour * 60 + sensorCama.Rango1.Value.Desde.Value.Minute) / 10) << 8)
                         | (((sensorCama.Rango1.Value.Hasta.Value.Hour * 60 + sensorCama.Rango1.Value.Hasta.Value.Minute) / 10)) : 0);

                        uint beginTime2 = (uint)(sensorCama.Rango2.HasValue && sensorCama.Rango2.Value.Desde.HasValue && sensorCama.Rango2.Value.Hasta.HasValue ?
                            (((sensorCama.Rango2.Value.Desde.Value.Hour * 60 + sensorCama.Rango2.Value.Desde.Value.Minute) / 10) << 8)
                          | (((sensorCama.Rango2.Value.Hasta.Value.Hour * 60 + sensorCama.Rango2.Value.Hasta.Value.Minute) / 10)) : 0);

                        // Range 2 goes into the upper 16 bits and range 1 into the lower 16.
                        rango = (Int32)(beginTime1 | (beginTime2 << 16));

                        //Enviamos los comandos al telefonillo.
                        if (sensorCama.Posicion != null)
                        {
                            // The range, timing and generation mode go to three register blocks
                            // indexed by the sensor position; with no position nothing is sent.
                            _ControlLineas.Teleprogramar(terminal.ID, 1220 + (int)sensorCama.Posicion, rango.ToString(), default(Int32?));
                            _ControlLineas.Teleprogramar(terminal.ID, 1240 + (int)sensorCama.Posicion, configurarTemporizacion.ToString(), default(Int32?));
                            _ControlLineas.Teleprogramar(terminal.ID, 1200 + (int)sensorCama.Posicion, modoGeneracion.ToString(), default(Int32?));
                        }

                        //Si tenemos su número de serie, lo teleprogramamos.
                        if (String.IsNullOrEmpty(sensorCama.CodigoRF))
                        {
                            // With no stored RF code, the code is read back from the terminal and
                            // tied to this resource's ID; with a code, it is written to the same
                            // position slot.
                            if (sensorCama.Posicion != null)
                                _ControlLineas.TeleLeer(terminal.ID, 1100 + (int)sensorCama.Posicion, recurso.ID);
                        }
                        else
                        {
                            if (sensorCama.Posicion != null)
                                _ControlLineas.Teleprogramar(terminal.ID, 1100 + (int)sensorCama.Posicion, sensorCama.CodigoRF);
                        }
                    }
                    else if (oconfig is Tirador_Inalambrico)
                    {
                        /*Estos tiradores comparten bits con los tiradores NX0062. Por motivos de programación el último Recurso Programado
                        * debe ser un Tirador Inalámbrico*/

                        Tirador_Inalambrico tiradorInalambrico = oconfig as Tirador_Inalambrico;
                        // Defaults to 0 and stays 0 for any priority not listed below.
                        int modoGeneracion = 0;

                        //Si tenemos su número de serie, lo teleprogramamos.
                        if (String.IsNullOrEmpty(tiradorInalambrico.CodigoRF))
                        {
                            if (tiradorInalambrico.Posicion != null)
                                _ControlLineas.TeleLeer(terminal.ID, 1100 + (int)tiradorInalambrico.Posicion, recurso.ID);
                        }
                        else
                        {
                            if (tiradorInalambrico.Posicion != null)
                                _ControlLineas.Teleprogramar(terminal.ID, 1100 + (int)tiradorInalambrico.Posicion, tiradorInalambrico.CodigoRF);
                        }

                        //Dirección técnica de generación de alarmas para el Tirador Inalámbrico
                        switch (tiradorInalambrico.Prioridad)
                        {
                            case Tirador_Inalambrico.TipoPrioridadAlarma.Wez:
                                modoGeneracion = 0;
                                break;
                            case Tirador_Inalambrico.TipoPrioridadAlarma.Media:
                                modoGeneracion = 10;
                                break;
                            case Tirador_Inalambrico.TipoPrioridadAlarma.Alta:
                                modoGeneracion = 11;
                                break;
                            case Tirador_Inalambrico.TipoPrioridadAlarma.Critica:
                                modoGeneracion = _MaxElemsTrama;
                                break;
                        }

                        // Unlike the sensor, the tirador only has its generation mode written, in
                        // the 1200 block by position.
                        if (tiradorInalambrico.Posicion != null)
                            _ControlLineas.Teleprogramar(terminal.ID, 1200 + (int)tiradorInalambrico.Posicion, modoGeneracion.ToString(), default(Int32?));
                    }
                    #endregion
                }
                else if (oconfig is Lector_RFID_Fenbenia
                      || oconfig is Lector_RFID_NX0125
                      || oconfig is Lector_RFID_NX0126
                      || oconfig is Luz_Pasillo_NX0171
                      || oconfig is Boton_Enclavamiento
                      || oconfig is Pulsador_Multifuncion
                      || oconfig is Tirador_NX0062
                      || oconfig is NX0340Esclavo)
                {
                    //Lo que hacemos es recorrer todos los recursos del terminal y los reprogramamos
                    //Esto es válido sólo en modo FSK, y estamos seguros que es un terminal FSK en este programa
                    ProgramarAccionesRecursos(terminal);
                }
                else if (oconfig is Boton_Atencion)
                {
                    Boton_Atencion boton_atencion = oconfig as Boton_Atencion;
                    // Attention buttons always get action 9 on their input; Posicion must be set,
                    // because .Value throws on a null nullable.
                    TeleprogramarAccionEntrada(terminal.ID, (int)boton_atencion.Modulo, (int)boton_atencion.Posicion.Value, 9);

                }
                else if (oconfig is Dispositivo_Cableado)
                {
                    #region Entradas

                    int tipo = 0;

                    Dispositivo_Cableado dispCABL = oconfig as Dispositivo_Cableado;

                    // Same priority-to-action mapping as the wireless tirador; an unlisted
                    // priority keeps 0.
                    switch (dispCABL.Prioridad)
                    {
                        case Dispositivo_Cableado.TipoPrioridadAlarma.Wez:
                            tipo = 0;
                            break;
                        case Dispositivo_Cableado.TipoPrioridadAlarma.Media:
                            tipo = 10;
                            break;
                        case Dispositivo_Cableado.TipoPrioridadAlarma.Alta:
                            tipo = 11;
                            break;
                        case Dispositivo_Cableado.TipoPrioridadAlarma.Critica:
                            tipo = _MaxElemsTrama;
                            break;
                    }

                    // Posicion must be set for wired devices as well, for the same reason.
                    TeleprogramarAccionEntrada(terminal.ID, (int)dispCABL.Modulo, dispCABL.Posicion.Value, tipo);
                    #endregion
                }
                else if (oconfig is NX0390)
                {
                    #region Modulo Docente

                    if (recurso.PLA_Zona != null)
                    {
                        // The zone name is cut to at most 19 characters, so a 25-character name
                        // sends its first 19; a resource with no zone sends an empty string to
                        // slot 2004.
                        var textoPlanoa = recurso.PLA_Zona.Nombre;
                        int tamTrocoTexto = textoPlanoa.Length;
                        if (tamTrocoTexto > 19)
                            tamTrocoTexto = 19;

                        _ControlLineas.Teleprogramar(terminal.ID, 2004, textoPlanoa.Substring(0, tamTrocoTexto));
                    }
                    else
                    {
                        _ControlLineas.Teleprogramar(terminal.ID, 2004, "");
                    }


                    #endregion
                }

                #region Actualización de cambio de configuración total...

                //Si se han realizado cambios en la configuración del propio terminal...
                //lo guardamos en la base de datos

                if (bDatosTerminalModificados)
                {
                    //Guardamos estado de configuración del recurso original...
                    //Además, conservamos el estado de "Cambio de configuración", así lo controlan los módulos que usen este módulo
                    BD.REC_EstadoConfiguracionRecurso estadoRecurso = ctx.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                    //Actualizamos la configuración...
                    recTerminalFisico.EscribirConfiguracion(terminalFisico);

                    // The configuration is saved first, and only afterwards is the change flag
                    // read before the save written back through a fresh context, so whatever the
                    // save did to the flag, its earlier value is restored.
                    ctx.SubmitChanges();

                    //Reescribimos el estado de cambios también después de cambiar la configuración!
                    using (BDDataContext ctx2 = new BDDataContext())
                    {
                        // A new context is used so this update works on the row as stored after
                        // the first SubmitChanges.
                        ctx2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID).CambioConfiguracion = estadoRecurso.CambioConfiguracion;
                        ctx2.SubmitChanges();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Module 0 has one fixed slot per input 1–8, and any other input number sends nothing.
        /// Modules below 128 use register 1320 + module, and modules of 128 and up use 1220 +
        /// (module &amp; 127) + 1, so module 130 uses 1223. In both of those, only inputs 1–4 are
        /// written, as a 4-bit field in byte (input − 1).
        /// </summary>
        private void TeleprogramarAccionEntrada(Int32 idterminal, Int32 modulo, Int32 entrada, Int32 accion = 0)
        {
            if (modulo == 0)
            {
                //Si el módulo es TP-10Q, entonces no hay máscara
                //sino "slots" específicos para las 8 entradas.
                int slot = 0;

                switch (entrada)
                {
                    case 1:
                        slot = 23;
                        break;

                    case 2:
                        slot = 24;
                        break;

                    case 3:
                        slot = 25;
                        break;

                    case 4:
                        slot = 26;
                        break;

                    case 5:
                        slot = 21;
                        break;

                    case 6:
                        slot = 22;
                        break;

                    case 7:
                        slot = 80;
                        break;

                    case 8:
                        slot = 81;
                        break;
                }

                if (slot != 0)
                    _ControlLineas.Teleprogramar(idterminal, slot, accion.ToString());
            }
            else if (modulo < 128)
            {
                //Si el módulo es alguno de extensión, entonces hay que modificar bits de máscara

                uint bAValor = (UInt32)accion;
                uint bAMascara = (UInt32)0xF;
                // Input 3 with action 10 gives value 10 << 16 = 655360 and mask ~(0xF << 16) =
                // 4293984255. Only the target nibble is zero in the mask.
                Int32 iDir = 1320 + (Int32)modulo;

                //Si la entrada es del 1 al 4, es directa.
                if (entrada <= 4)
                {
                    bAValor = bAValor << 8 * (entrada - 1);
                    bAMascara = bAMascara << 8 * (entrada - 1);
                    bAMascara = ~bAMascara;

                    // Inputs above 4 on an extension module send nothing.
                    _ControlLineas.TeleprogramarMascara(idterminal, iDir, bAValor.ToString(), bAMascara.ToString());
                }
            }
            else
            {
                uint b2Valor = (UInt32)accion;
                uint b2Mascara = (UInt32)0xF;
                // The top bit of the module number selects this register block; the lower seven
                // bits plus one give its offset.
                Int32 iDir2 = 1220 + ((Int32)modulo & 127) + 1;

                //Si la entrada es del 1 al 4, es directa.
                if (entrada <= 4)
                {
                    b2Valor = b2Valor << 8 * (entrada - 1);
                    b2Mascara = b2Mascara << 8 * (entrada - 1);
                    b2Mascara = ~b2Mascara;

                    _ControlLineas.TeleprogramarMascara(idterminal, iDir2, b2Valor.ToString(), b2Mascara.ToString());
                }
            }
        }

        /// <summary>
        /// Uses the same module and input dispatch as TeleprogramarAccionEntrada, with its own
        /// fixed slots for module 0 and a 2-bit polarity field placed 4 bits above the action
        /// nibble in the same register.
        /// </summary>
        private void TeleprogramarPolaridadEntrada(Int32 idterminal, Int32 modulo, Int32 entrada, Int32 polaridad)
        {
            if (modulo == 0)
            {
                int slot = 0;

                switch (entrada)
                {
                    case 1:
                        slot = 17;
                        break;

                    case 2:
                        slot = 18;
                        break;

                    case 3:
                        slot = 19;
                        break;

                    case 4:
                        slot = 20;
                        break;

                    case 5:
                        slot = 15;
                        break;

                    case 6:
                        slot = 16;
                        break;

                    case 7:
                        slot = 78;
                        break;

                    case 8:
                        slot = 79;
                        break;
                }

                // Input numbers outside 1–8 leave slot at 0 and send nothing.
                if (slot != 0)
                    _ControlLineas.Teleprogramar(idterminal, slot, polaridad.ToString());
            }
            else if (modulo < 128)
            {
                uint bAValor = (UInt32)polaridad;
                uint bAMascara = (UInt32)1 | (UInt32)2;
                Int32 iDir = 1320 + (Int32)modulo;

                //Si la entrada es del 1 al 4, es directa.
                if (entrada <= 4)
                {
                    // The + binds tighter than <<, so the shift is 8 × (input − 1) + 4. Input 2
                    // with polarity 1 gives 4096, and mask ~(3 << 12) = 4294955007.
                    bAValor = bAValor << 8 * (entrada - 1) + 4;
                    bAMascara = bAMascara << 8 * (entrada - 1) + 4;
                    bAMascara = ~bAMascara;

                    _ControlLineas.TeleprogramarMascara(idterminal, iDir, bAValor.ToString(), bAMascara.ToString());
                }
            }
            else
            {
                uint b2Valor = (UInt32)polaridad;
                uint b2Mascara = (UInt32)1 | (UInt32)2;
                // Same address rule as the action helper, so a polarity write for module 130 also
                // targets register 1223.
                Int32 iDir2 = 1220 + ((Int32)modulo & 127) + 1;

                //Si la entrada es del 1 al 4, es directa.
                if (entrada <= 4)
                {
                    b2Valor = b2Valor << 8 * (entrada - 1) + 4;
                    b2Mascara = b2Mascara << 8 * (entrada - 1) + 4;
                    b2Mascara = ~b2Mascara;

                    _ControlLineas.TeleprogramarMascara(idterminal, iDir2, b2Valor.ToString(), b2Mascara.ToString());
                }
            }
        }

        #endregion


    }
}
