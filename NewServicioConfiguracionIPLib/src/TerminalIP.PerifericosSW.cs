/*
 * Builds the software-side configuration of a terminal's bus peripherals from its child resources
 * in the database. The assistance generator reads each stored peripheral configuration and casts
 * it to the class its type id selects. Each configuration appends its parameters to
 * _NewConfiguracionSW. Wired peripherals are then registered in _PerifericosSW together with a
 * serial-number parameter. Wireless ones go only to _PerifericosInalambricosSW. The access-control
 * generator handles types -21, -22 and -24, which the assistance switch skips, and builds new
 * reader configurations for them at the first bus position not yet taken in _PerifericosSW.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocolo;
using PAComun;
using static Protocolo.Configuracion;
using BD;
using PAComun.ConfiguracionRecursosXML;
using System.Xml.Serialization;
using System.Windows.Forms;
using static PAComun.ConfiguracionRecursosXML.NewConfiguracionZona;

namespace NewServicioConfiguracionIPLib
{
    public partial class TerminalIP
    {
        /// <summary>
        /// For each child resource of this terminal that has a zone, reads its stored configuration
        /// by type id. The reader configuration appends its parameters to _NewConfiguracionSW.
        /// Wired peripherals continue after the switch: serial-number update, registration in
        /// _PerifericosSW and a position parameter. Wireless and skipped types leave the loop
        /// iteration inside the switch with continue.
        /// </summary>
        private void GenerarConfiguracionPerifericosSWAsistencial()
        {
            // The context is disposed when the using block ends. The query is run with ToList
            // inside it, so the loop works on an in-memory list.
            using (BDDataContext dbBD = new BDDataContext())
            {
                // Only resources whose IDRecursoPadre equals this terminal's Identificador and
                // whose PLA_Zona is set are taken. Resources without a zone produce no
                // configuration and no message.
                List<REC_Recurso> perifericosBD = dbBD.REC_Recursos.Where(x => x.IDRecursoPadre == this.Identificador && x.PLA_Zona != null).ToList();

                foreach (REC_Recurso perifericoBD in perifericosBD)
                {
                    try
                    {
                        // The bus peripheral starts with serial number, name and type id copied
                        // from the record. Posicion is filled per type inside the switch, and
                        // wireless cases replace NumeroSerie.
                        PerifericoBus periferico = new PerifericoBus(this);
                        periferico.NumeroSerie = perifericoBD.NSerie;
                        periferico.Nombre = perifericoBD.Nombre;
                        periferico.IdTipo = perifericoBD.IDTipoRecurso;

                        // The type id picks the concrete class expected from LeerConfiguracion. If
                        // the stored object is of another class, the cast throws
                        // InvalidCastException, which the catch below reports and rethrows, ending
                        // the whole method.
                        switch (perifericoBD.IDTipoRecurso)
                        {
                            // Types -300 to -311 each map to one NX0590 or NX0591 variant class.
                            // All follow the same three steps: cast, copy DispositivoBus.Posicion,
                            // append parameters.
                            case -300:
                                {
                                    NewNX0590R nuewlector = (NewNX0590R)perifericoBD.LeerConfiguracion();

                                    // Wired readers keep their bus position in DispositivoBus.
                                    // That position later keys the serial-number parameter and is
                                    // what GetPrimeraPosicionLibre sees as taken.
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    // Parameters are appended here, before the serial-number check
                                    // after the switch. They stay in _NewConfiguracionSW whatever
                                    // that check returns.
                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -301:
                                {
                                    NewNX0590G nuewlector = (NewNX0590G)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -302:
                                {
                                    NewNX0590B nuewlector = (NewNX0590B)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -303:
                                {
                                    NewNX0590RG nuewlector = (NewNX0590RG)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -304:
                                {
                                    NewNX0590GB nuewlector = (NewNX0590GB)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -305:
                                {
                                    NewNX0590RB nuewlector = (NewNX0590RB)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -306:
                                {
                                    NewNX0591R nuewlector = (NewNX0591R)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -307:
                                {
                                    NewNX0591G nuewlector = (NewNX0591G)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -308:
                                {
                                    NewNX0591B nuewlector = (NewNX0591B)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -309:
                                {
                                    NewNX0591RG nuewlector = (NewNX0591RG)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -310:
                                {
                                    NewNX0591GB nuewlector = (NewNX0591GB)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -311:
                                {
                                    NewNX0591RB nuewlector = (NewNX0591RB)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            // Type -99 uses the same wired pattern with NewNX0389.
                            case -99:
                                {
                                    NewNX0389 nuewlector = (NewNX0389)perifericoBD.LeerConfiguracion();

                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            // The -5xx ids below, plus -93 and -72 to -74, follow the same wired
                            // pattern, each with its own configuration class.
                            case -508:
                                {
                                    NewNX0030 nuewlector = (NewNX0030)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -510:
                                {
                                    NewNX0034 nuewlector = (NewNX0034)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -509:
                                {
                                    NewNX0037 nuewlector = (NewNX0037)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -505:
                                {
                                    NewNX0120 nuewlector = (NewNX0120)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            // Types -506 and -507 are both read as NewNX0125. These are the same
                            // ids the access-control generator assigns to the readers it creates
                            // for types -22 and -24.
                            case -506:
                                {
                                    NewNX0125 nuewlector = (NewNX0125)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -507:
                                {
                                    NewNX0125 nuewlector = (NewNX0125)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -504:
                                {
                                    NewNX0171 nuewlector = (NewNX0171)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -502:
                                {
                                    NewNX0173 nuewlector = (NewNX0173)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            // Type -93 is read as NewNX0172, although its id lies outside the -5xx
                            // range used by the neighbouring cases.
                            case -93:
                                {
                                    NewNX0172 nuewlector = (NewNX0172)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);

                                    break;

                                }
                            case -503:
                                {
                                    NewNX0390 nuewlector = (NewNX0390)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -501:
                                {
                                    NewNX0392 nuewlector = (NewNX0392)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -72:
                                {
                                    NewNX0397R nuewlector = (NewNX0397R)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -73:
                                {
                                    NewNX0397G nuewlector = (NewNX0397G)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }
                            case -74:
                                {
                                    NewNX0397B nuewlector = (NewNX0397B)perifericoBD.LeerConfiguracion();
                                    periferico.Posicion = nuewlector.DispositivoBus.Posicion;

                                    nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    break;
                                }

                            /// Dispositivos inalámbricos
                            case -513 /* ACCESORIO_ASISTENCIAL_INALAMBRICO */:
                                {
                                    // The wireless accessory keeps its position on the
                                    // configuration object itself rather than in DispositivoBus.
                                    NewNX0320 nuewlector = (NewNX0320)perifericoBD.LeerConfiguracion();

                                    /// Restaura el código de vinculación,
                                    periferico.NumeroSerie = nuewlector.Codigo.ToString();
                                    periferico.Posicion = nuewlector.Posicion;

                                    // Valid code: the peripheral goes to
                                    // _PerifericosInalambricosSW and its parameters are appended.
                                    // Otherwise two error messages are sent and nothing is added
                                    // for it.
                                    if (periferico.ComprobarCodigoInalambrico())
                                    {
                                        _PerifericosInalambricosSW.Add(periferico);
                                        nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    }
                                    else
                                    {
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3416126002, String.Format("En el software , el terminal {0} tiene el periferico inalámbrico {1} con un código incorrecto.", this.DireccionMAC, periferico.Nombre, periferico.NumeroSerie));
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3416126002, String.Format("No se incluye en el proceso de configuración"));

                                    };

                                    // Leaving here skips ActualizarNumeroSerieByTipo,
                                    // _PerifericosSW and the 1300-range parameter. Wireless
                                    // peripherals therefore never count as occupied positions in
                                    // GetPrimeraPosicionLibre.
                                    continue;
                                }
                            case -82:
                                {
                                    // Type -82 uses NX1301 with the same wireless flow: code as
                                    // serial number, own Posicion, code check, then separate list.
                                    NX1301 nuewlector = (NX1301)perifericoBD.LeerConfiguracion();

                                    /// Restaura el código de vinculación,
                                    periferico.NumeroSerie = nuewlector.Codigo.ToString();
                                    periferico.Posicion = nuewlector.Posicion;

                                    if (periferico.ComprobarCodigoInalambrico())
                                    {
                                        _PerifericosInalambricosSW.Add(periferico);
                                        nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    }
                                    else
                                    {
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2862480642, String.Format("En el software , el terminal {0} tiene el periferico inalámbrico {1} con un código incorrecto.", this.DireccionMAC, periferico.Nombre, periferico.NumeroSerie));
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2862480642, String.Format("No se incluye en el proceso de configuración"));

                                    };

                                    continue;
                                }
                            // Both wireless support types share NewDispositivoInalambrico, so one
                            // block serves the two ids.
                            case -514 /* SOP_BOT_INALAMBRICO */:
                            case -515 /* SOP_CIR_INALAMBRICO*/:
                                {
                                    NewDispositivoInalambrico nuewlector = (NewDispositivoInalambrico)perifericoBD.LeerConfiguracion();

                                    /// Restaura el código de vinculación,
                                    periferico.NumeroSerie = nuewlector.Codigo.ToString();
                                    periferico.Posicion = nuewlector.Posicion;

                                    if (periferico.ComprobarCodigoInalambrico())
                                    {
                                        _PerifericosInalambricosSW.Add(periferico);
                                        nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                                    }
                                    else
                                    {
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2862480642, String.Format("En el software , el terminal {0} tiene el periferico inalámbrico{1}con un código incorrecto.", this.DireccionMAC, periferico.Nombre, periferico.NumeroSerie));
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2862480642, String.Format("No se incluye en el proceso de configuración"));

                                    };

                                    continue;
                                }

                            // These three types are skipped here without any message.
                            // GenerarConfiguracionPerifericosSWControlAccesos builds their
                            // configuration instead.
                            case -21:
                            case -22:
                            case -24:
                                continue;

                            // Unknown type ids are reported with two error messages and skipped.
                            // They do not throw, so the remaining peripherals are still processed.
                            default:
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2275278081, String.Format("En el software, el terminal {0} tiene el periferico {1} de un tipo desconocido {2}.", this.DireccionMAC, periferico.Nombre, periferico.IdTipo));
                                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2275278081, String.Format("No se incluye en el proceso de configuración"));
                                continue;

                        }

                        // Reached only by wired cases. When the update returns false, the
                        // peripheral is not registered and gets no position parameter.
                        if (periferico.ActualizarNumeroSerieByTipo() == false)
                            continue;

                        this._PerifericosSW.Add(periferico);
                        /// ATENCION: Esperamos que el periférico tenga definido el código de serie.
                        ParConfig NewParametroEstablecido = new ParConfig(1300 + periferico.Posicion, periferico.NumeroSerie);
                        _NewConfiguracionSW.Add(NewParametroEstablecido);
                    }
                    catch (Exception e)
                    {
                        // The message names the resource and terminal before the exception is
                        // rethrown. The exception leaves the method and stops the remaining
                        // peripherals, and the using block still disposes the context.
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 345336321, String.Format("Excepción leyendo la configuración del periferico {1} del terminal {0}", this.DireccionMAC, perifericoBD.Nombre));
                        throw e;
                    }
                }
            }

        }

        /// <summary>
        /// Scans positions from 1 upward and returns the lowest one no peripheral in the list
        /// holds. For example, occupied positions {1, 2, 4} give 3, and an empty list gives 1.
        /// </summary>
        private int GetPrimeraPosicionLibre(List<PerifericoBus> perifericos)
        {
            int PosicionLibre = 1;

            // The upper bound means positions run from 1 to 31 at most.
            while (PosicionLibre < 32)
            {

                // Each step searches the whole list, so the cost grows with list size times the
                // returned position. Duplicated positions in the list are harmless here.
                PerifericoBus PerifericoEnUso = perifericos.FirstOrDefault(x => x.Posicion == PosicionLibre);
                if (PerifericoEnUso == null)
                {
                    return PosicionLibre;
                }
                ++PosicionLibre;
            }

            // Reached only when every position from 1 to 31 is taken, so callers get 0 in that
            // case.
            return 0;

        }

        /// <summary>
        /// Creates new reader configurations for the access-control resource types instead of
        /// reading stored ones. Each reader is placed at the first free bus position. Afterwards
        /// the peripheral is registered and a serial-number parameter is added, as in the
        /// assistance generator.
        /// </summary>
        private void GenerarConfiguracionPerifericosSWControlAccesos()
        {
            using (BDDataContext dbBD = new BDDataContext())
            {
                // The query keeps only types -21, -22 and -24 that have a zone, matching the ids
                // the assistance switch skips.
                List<REC_Recurso> perifericosBD = dbBD.REC_Recursos.Where(x => x.IDRecursoPadre == this.Identificador && (x.IDTipoRecurso == -22 || x.IDTipoRecurso == -24 || x.IDTipoRecurso == -21) && (x.PLA_Zona != null)).ToList();

                foreach (REC_Recurso perifericoBD in perifericosBD)
                {
                    try
                    {
                        // The position is recomputed for each resource against _PerifericosSW,
                        // which grows at the registration below. If the assistance generator
                        // registered positions 1 and 2, the first reader here gets 3 and the next
                        // 4. A peripheral rejected by the serial-number check leaves its position
                        // free for the next one.
                        int PosicionLibre = GetPrimeraPosicionLibre(_PerifericosSW);
                        PerifericoBus periferico = new PerifericoBus(this);
                        periferico.NumeroSerie = perifericoBD.NSerie;
                        periferico.Nombre = perifericoBD.Nombre;
                        periferico.Posicion = PosicionLibre;
                        // The reader's parameters are deferred in this delegate. They are appended
                        // only after the serial-number check passes, unlike in the assistance
                        // method.
                        Action configurarLector = null;
                        // Each branch builds a new reader at the free position with
                        // TarjeteroRFID.Accion set to 2. The mapping is -22 to NewNX0125 with id
                        // -506, -24 to NewNX0125 with id -507, and -21 to NewNX0120 with id -505.
                        if (perifericoBD.IDTipoRecurso == -22)
                        {
                            NewNX0125 nuewlector = new NewNX0125();

                            nuewlector.DispositivoBus.Posicion = PosicionLibre;
                            nuewlector.TarjeteroRFID.Accion = 2;

                            // IdTipo is replaced by the id of the reader class used, so
                            // ActualizarNumeroSerieByTipo below runs against -506 rather than the
                            // resource's own type.
                            periferico.IdTipo = -506;
                            configurarLector = () => nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                        }
                        else if (perifericoBD.IDTipoRecurso == -24)
                        {
                            NewNX0125 nuewlector = new NewNX0125();

                            nuewlector.DispositivoBus.Posicion = PosicionLibre;
                            nuewlector.TarjeteroRFID.Accion = 2;
                            periferico.IdTipo = -507;

                            configurarLector = () => nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                        }
                        else if (perifericoBD.IDTipoRecurso == -21)
                        {
                            NewNX0120 nuewlector = new NewNX0120();

                            nuewlector.DispositivoBus.Posicion = PosicionLibre;
                            nuewlector.TarjeteroRFID.Accion = 2;
                            periferico.IdTipo = -505;

                            configurarLector = () => nuewlector.GetConfiguracion(this._NewConfiguracionSW);
                        }
                        else
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2275278081, String.Format("En el software, el terminal {0} tiene el periferico {1} de un tipo desconocido {2}.", this.DireccionMAC, periferico.Nombre, periferico.IdTipo));
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2275278081, String.Format("No se incluye en el proceso de configuración"));
                            continue;
                        }

                        // On false, nothing is appended and the chosen position stays free.
                        if (periferico.ActualizarNumeroSerieByTipo() == false)
                            continue;
                        // The reader parameters are appended first, then the peripheral is
                        // registered. The 1300-range serial parameter comes last, in the same key
                        // form as in the assistance method.
                        configurarLector();
                        this._PerifericosSW.Add(periferico);

                        ParConfig NewParametroEstablecido = new ParConfig(1300 + periferico.Posicion, periferico.NumeroSerie);
                        _NewConfiguracionSW.Add(NewParametroEstablecido);

                    }

                    catch (Exception e)
                    {
                        // The exception is reported with this method's own message code and then
                        // rethrown, ending the loop. The context is disposed on the way out.
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3609420961, String.Format("Excepción leyendo la configuración del periferico {1} del terminal {0}", this.DireccionMAC, perifericoBD.Nombre));
                        throw e;
                    }
                }
            }
        }
    }
}
