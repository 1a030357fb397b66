/*
 * Turns XML messages from a networked alarm terminal into service events and sends commands back
 * to it. ProcesarMensaje dispatches on the message id. INFO_TERMINAL derives an AES key from the
 * terminal's MAC, sends the clock and re-pushes pending alarms and tasks. Presence, alarm-state
 * and codification messages become events built from database lookups, and history questions are
 * tracked in _PeticionesHistorico until they are answered. The Dar* helpers work out which wired,
 * wireless, UCR or bed-sensor child resource raised an alarm, with its long, medium and short
 * texts, zone and image. Outgoing commands are built with CrearMensaje and SetParam* and sent with
 * EnviarMensaje.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Xml;

using PGNucleo;
using PAComun;

using Servicio_Telefonia.Drivers_Lineas;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PAComun.ConfiguracionRecursosXML;
using Servicio_Telefonia.PeticionesHistorico;
using Servicio_Telefonia.PeticionesHistorico.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Servicio_Telefonia.IP
{
    /// <summary>
    /// Extends LineaFenbeniaIP_NX0015 and overrides ProcesarMensaje, ComunicacionEstablecida and
    /// OnTramaUDP. Any message id this class does not handle falls through to the base
    /// ProcesarMensaje. Connection fields such as _IP, _Puerto, _Encriptacion and _ControlLineas
    /// are not declared here, so they come from the base types. NewSetParams and the INFO_TERMINAL
    /// handshake fill them in; this class adds only the pending history list, the message-id
    /// strings and the night-opening origin id.
    /// </summary>
    class LineaFenbeniaTerminalIP : LineaFenbeniaIP_NX0015
    {
        #region Informacion alarmas
        /// <summary>
        /// Id of the alarm state change message. ProcesarMensaje routes it to
        /// ProcesarEventoInformacionAlarma, which splits it by EstadoAlarma into trigger,
        /// acceptance and attention. The type mask described in the summary below arrives in that
        /// message as TipoMascara and is turned into an alarm type by GetTipoAlarma.
        /// </summary>
        private const string InformacionAlarma = "CAMBIO_ALARMA";
        /// <summary>
        /// Tipo de alarma (int)
        /// 0 - Desconocido
        /// 1 - Residencial
        /// 2 - Hospital
        /// 3 - Telefono
        /// 4 - Flag ayuda
        /// 8 - Flag medico
        /// Lo que llega en el mensaje es una máscara que indica si solo es una petición de ayuda, de médico o si es una ayuda prioritaria o y médico prioritario.
        /// La traducción a esta informacion se haría así:
        /// [0] -> 1
        /// [4] -> 4
        /// [8] -> 5
        /// [8+4] -> 7 
        /// </summary>
        /// 

        /// <summary>
        /// Informacion del evento
        /// </summary>
        private const String InformacionPresencia = "CAMBIO_PRESENCIA_EX";

        /// <summary>
        /// Informacion del evento
        /// </summary>
        private const String InformacionCodificacion = "CODIFICACION_INTRODUCIDA";

        #endregion


        #region Funciones privadas de uso comun
        /// <summary>
        /// Reads the long, medium and short names of a zone from the resource configuration under
        /// keys built by appending idZona. For example, idZona 3 reads "NombreLargoZona3",
        /// "NombreMedioZona3" and "NombreCortoZona3". Each name falls back on its own to the
        /// matching "Nombre*Defecto" key when it is null or empty. If the default is empty too, the
        /// out value stays empty, and most callers then substitute terminal.PLA_Zona.Nombre for the
        /// long name.
        /// </summary>
        private void GetNombreZona(BD.REC_Recurso terminalIP, int idZona, out string nombreLargoZona, out string nombreMedioZona, out string nombreCortoZona)
        {
            // The three defaults are read before the per-zone names, even when none of them ends
            // up being used, so every call makes six configuration reads.
            string textoZonaLargoDefecto = ATControlLineas.GetCampoConfig(terminalIP, "NombreLargoDefecto");
            string textoZonaMedioDefecto = ATControlLineas.GetCampoConfig(terminalIP, "NombreMedioDefecto");
            string textoZonaCortoDefecto = ATControlLineas.GetCampoConfig(terminalIP, "NombreCortoDefecto");

            string campoConfigNombreLargoZona = "NombreLargoZona" + idZona;
            string campoConfigNombreMedioZona = "NombreMedioZona" + idZona;
            string campoConfigNombreCortoZona = "NombreCortoZona" + idZona;

            nombreLargoZona = ATControlLineas.GetCampoConfig(terminalIP, campoConfigNombreLargoZona);
            nombreMedioZona = ATControlLineas.GetCampoConfig(terminalIP, campoConfigNombreMedioZona);
            nombreCortoZona = ATControlLineas.GetCampoConfig(terminalIP, campoConfigNombreCortoZona);

            if (string.IsNullOrEmpty(nombreLargoZona))
            {
                nombreLargoZona = textoZonaLargoDefecto;
            }

            if (string.IsNullOrEmpty(nombreMedioZona))
            {
                nombreMedioZona = textoZonaMedioDefecto;
            }

            if (string.IsNullOrEmpty(nombreCortoZona))
            {
                nombreCortoZona = textoZonaCortoDefecto;
            }
        }

        /// <summary>
        /// Returns the raw configuration fragment stored under "Entrada" plus the position, for
        /// example "Entrada4" for input 4. The fragment is itself a small config string, which
        /// callers parse again with GetCampoConfig(string, key) for keys such as TextoLargo,
        /// TextoCorto, Zona, Imagen and ZonaPlano.
        /// </summary>
        private string GetStrEntrada(BD.REC_Recurso recurso, int posicionEntrada)
        {
            return ATControlLineas.GetCampoConfig(recurso, "Entrada" + posicionEntrada);
        }

        /// <summary>
        /// Gets a child device's position on the terminal bus from the "Posicion" field nested
        /// inside its "DispositivoBus" config entry. It returns -1 when that entry is missing or
        /// the position is not an integer. Callers compare the result with their own
        /// noDispostivoBus constant of -1, so a device without a valid position never matches any
        /// bus position.
        /// </summary>
        private int GetPosicionDispositivo(BD.REC_Recurso dispositivo)
        {
            string strValorConfig = ATControlLineas.GetCampoConfig(dispositivo, "DispositivoBus");

            if (string.IsNullOrEmpty(strValorConfig))
            {
                return -1;
            }

            int posicionBus;
            if (!int.TryParse(ATControlLineas.GetCampoConfig(strValorConfig, "Posicion"), out posicionBus))
            {
                return -1;
            }

            return posicionBus;
        }

        /// <summary>
        /// Converts the 0-based "Zona" of an input fragment into the 1-based number that
        /// GetNombreZona expects. For example, "Zona" 2 returns 3. A missing or unparseable value
        /// returns 0, which GetNombreZona then looks up as "NombreLargoZona0" and so on.
        /// </summary>
        private int GetZonaEntrada(string configEntrada)
        {
            int zona = 0;
            string strValorConfig = ATControlLineas.GetCampoConfig(configEntrada, "Zona");
            if (!string.IsNullOrEmpty(strValorConfig))
            {
                if (!int.TryParse(strValorConfig, out zona))
                {
                    // int.TryParse has already written 0 into zona on failure; this assignment
                    // only makes the 0 result explicit.
                    zona = 0;
                }
                else
                {
                    zona += 1;
                }
            }

            return zona;
        }

        /// <summary>
        /// Finds the wired source of an alarm and builds its long and short texts. Bus position 0
        /// means one of the terminal's own inputs. Any other position is matched against the
        /// terminal's child resources, and the branch depends on the device type: button-style
        /// devices use their AlarmaBotonRojo texts, while input devices read the per-input
        /// fragment. It returns the device found, or the terminal itself. idZonaEntrada is set only
        /// when a numeric ZonaPlano is configured.
        /// </summary>
        internal BD.REC_Recurso DarDispositivoCableado(BD.REC_Recurso terminal, int posicionEntrada, int posicionBus, out string textoAlarmaLargo, out string textoAlarmaCorto, out int idImagen, out int? idZonaEntrada, BD.BDDataContext conexionDatos)
        {
            // -5 is the "no image" value used across this class; it is also reset to -5 when an
            // Imagen entry cannot be parsed.
            idImagen = -5;
            idZonaEntrada = null;

            BD.REC_Recurso dispositivoAlarma = terminal;
            string configEntradaDispositivo = null;

            string strTextoAlarmaEntradaLargo = null;
            string strTextoAlarmaEntradaCorto = null;

            string strTextoZonaEntradaLargo = null;
            string strTextoZonaEntradaMedio = null;
            string strTextoZonaEntradaCorto = null;

            // Resource format used for every composed long text: {0} takes the alarm or device
            // text and {1} takes the zone name.
            string strTextoAlarmaConOrigen = Properties.Resources.LineaVelbevel_AlarmaDe0En1;

            if (posicionBus == 0)
            {
                //Es la propia terminal
                configEntradaDispositivo = GetStrEntrada(terminal, posicionEntrada);

                // In this terminal branch the fragment's Zona value goes to GetNombreZona
                // unchanged. The bus-device branches below add 1 to their Zona values first.
                int numeroZona = 1;

                if (!string.IsNullOrEmpty(configEntradaDispositivo))
                {
                    string strValorConfig = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "Imagen");

                    // int.TryParse writes 0 to idImagen when parsing fails, so the -5 "no image"
                    // value has to be restored. An empty Imagen entry skips the parse and leaves
                    // -5.
                    if (!string.IsNullOrEmpty(strValorConfig) && !int.TryParse(strValorConfig, out idImagen))
                    {
                        idImagen = -5;
                    }

                    strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "TextoLargo");

                    strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "TextoCorto");

                    strValorConfig = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "Zona");

                    // Same restore pattern: a failed parse has set numeroZona to 0, so it goes
                    // back to the default zone 1.
                    if (!string.IsNullOrEmpty(strValorConfig) && !int.TryParse(strValorConfig, out numeroZona))
                    {
                        numeroZona = 1;
                    }

                }

                GetNombreZona(terminal, numeroZona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                {
                    // PLA_Zona must be loaded for the terminal here; its name is the last fallback
                    // for the long zone name.
                    strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                }

                //Buscamos la info de la zona plano
                if (!string.IsNullOrEmpty(configEntradaDispositivo))
                {
                    // ZonaPlano is optional, and idZonaEntrada stays null unless it parses as an
                    // integer.
                    string strValorConfig = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "ZonaPlano");
                    int zonaPlano;
                    if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out zonaPlano))
                    {
                        idZonaEntrada = zonaPlano;
                    }
                }
            }
            else
            {
                //Buscamos el dispositivo que ha generado la alarma
                List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID).ToList();

                const int noDispostivoBus = -1;
                foreach (BD.REC_Recurso recurso in recursos)
                {
                    string strEntradaRecurso = null;
                    int posicionBusEnRecurso = noDispostivoBus;
                    int numeroZona = 1;

                    posicionBusEnRecurso = GetPosicionDispositivo(recurso);
                    // A child matches only when it has a valid bus position equal to the reported
                    // one. The first match whose type leads to a break ends the search.
                    if (posicionBusEnRecurso != noDispostivoBus && posicionBus == posicionBusEnRecurso)
                    {
                        // The matched child becomes the returned device straight away, even if no
                        // input entry is found for it later, so the caller sees the device rather
                        // than the terminal.
                        dispositivoAlarma = recurso;

                        //Buscamos que tipo de dispositivo es
                        if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0016 || //Comun a entrada/salida base
                            recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0014 || //Comun a entrada a base
                            recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0015 || //Comun a salida a base
                            recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0017 || //Comun a entrada/salida auxiliar
                            recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0019)   //Comun a entrda/salida expansion
                        {
                            //Es un dispostivo que tiene entradas y salidas
                            strEntradaRecurso = GetStrEntrada(recurso, posicionEntrada);
                        }
                        else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0004)
                        {
                            // On NX0004 devices input 1 is the button, and the real inputs are
                            // numbered from 16 in the message. For example, reported input 20
                            // becomes 20 - 16 = 4, and "Entrada4" is read.
                            const int posicionBoton = 1;
                            const int posicionInicioEntradasNX0004 = 16;

                            //Es un dispostivo que tiene 80 entradas y 4 salidas
                            if (posicionBoton == posicionEntrada)
                            {
                                // A device's Zona is 0-based and is turned into a 1-based zone for
                                // GetNombreZona. For example, 0 becomes 1; a non-numeric value
                                // falls back to 1.
                                string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");
                                if (!string.IsNullOrEmpty(strValorConfig))
                                {
                                    if (!int.TryParse(strValorConfig, out numeroZona))
                                    {
                                        numeroZona = 1;
                                    }
                                    else
                                    {
                                        numeroZona += 1;
                                    }
                                }

                                GetNombreZona(terminal, numeroZona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                                if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                                {
                                    strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                                }

                                // Button devices carry their own alarm texts under
                                // AlarmaBotonRojoTextoLargo and AlarmaBotonRojoTextoCorto instead
                                // of per-input fragments.
                                strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                                strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                                if (string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                                {
                                    // With no configured long text, the alarm name registered for
                                    // the NX0004 type in SAT_TipoRecursoNombreAlarmas is used, and
                                    // failing that the literal "Botón".
                                    BD.SAT_TipoRecursoNombreAlarma recursoNombreAlarma = conexionDatos.SAT_TipoRecursoNombreAlarmas.FirstOrDefault(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0004);
                                    if (recursoNombreAlarma != null)
                                    {
                                        strTextoAlarmaEntradaLargo = recursoNombreAlarma.TextoAlarma;
                                    }
                                    else
                                    {
                                        strTextoAlarmaEntradaLargo = "Botón";
                                    }
                                }

                                // In this method the image value for button devices is the
                                // resource type's ID, not its IDImagen.
                                idImagen = recurso.REC_TipoRecurso.ID;

                                // Leaves the foreach with strEntradaRecurso still null, so the
                                // input-fragment block below is skipped for the button.
                                break;
                            }

                            // posicionEntrada is changed in place, so the "Bus/Ent" fallback texts
                            // at the end show the offset number, not the one the terminal
                            // reported.
                            posicionEntrada -= posicionInicioEntradasNX0004;
                            //Es una entrada
                            strEntradaRecurso = GetStrEntrada(recurso, posicionEntrada);
                        }
                        else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0005)
                        {
                            //Es un dispostivo que tiene una entrada (la del boton)
                            //Cojemos los datos del boton
                            string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");
                            // The NX0005 branch has no break. The loop goes on to later children,
                            // and the texts set here stay unless a later child with the same bus
                            // position replaces them; idImagen is not changed here.
                            if (!string.IsNullOrEmpty(strValorConfig))
                            {
                                if (!int.TryParse(strValorConfig, out numeroZona))
                                {
                                    numeroZona = 1;
                                }
                                else
                                {
                                    numeroZona += 1;
                                }
                            }


                            GetNombreZona(terminal, numeroZona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                            if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                            {
                                strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                            }

                            strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                            strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                            if (string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                            {
                                BD.SAT_TipoRecursoNombreAlarma recursoNombreAlarma = conexionDatos.SAT_TipoRecursoNombreAlarmas.FirstOrDefault(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0004);
                                if (recursoNombreAlarma != null)
                                {
                                    strTextoAlarmaEntradaLargo = recursoNombreAlarma.TextoAlarma;
                                }
                                else
                                {
                                    strTextoAlarmaEntradaLargo = "Botón";
                                }
                            }
                        }
                        else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0011 ||
                                 recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0008 ||
                                 recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0007 ||
                                 recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0009)
                        {
                            // NX0011, NX0008, NX0007 and NX0009 are handled as single-button
                            // devices: zone and texts come from the device itself, and the search
                            // ends.
                            string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");
                            if (!string.IsNullOrEmpty(strValorConfig))
                            {
                                if (!int.TryParse(strValorConfig, out numeroZona))
                                {
                                    numeroZona = 1;
                                }
                                else
                                {
                                    numeroZona += 1;
                                }
                            }

                            GetNombreZona(terminal, numeroZona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                            if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                            {
                                strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                            }

                            strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                            strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                            if (string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                            {
                                BD.SAT_TipoRecursoNombreAlarma recursoNombreAlarma = conexionDatos.SAT_TipoRecursoNombreAlarmas.FirstOrDefault(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0011);
                                if (recursoNombreAlarma != null)
                                {
                                    strTextoAlarmaEntradaLargo = recursoNombreAlarma.TextoAlarma;
                                }
                                else
                                {
                                    strTextoAlarmaEntradaLargo = "Botón";
                                }
                            }

                            // As in the NX0004 button case, the image value is the resource type's
                            // ID.
                            idImagen = recurso.REC_TipoRecurso.ID;
                            dispositivoAlarma = recurso;
                            break;
                        }

                        // Only reached when a multi-input device type produced an input fragment.
                        // Its zone, texts, image and ZonaPlano then override the defaults.
                        if (strEntradaRecurso != null)
                        {
                            // GetZonaEntrada already adds 1 to the fragment's Zona, so no extra
                            // adjustment is needed before GetNombreZona.
                            var zona = GetZonaEntrada(strEntradaRecurso);

                            GetNombreZona(terminal, zona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                            //Cogemos toda la informacion de la entrada
                            strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(strEntradaRecurso, "TextoLargo");

                            strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(strEntradaRecurso, "TextoCorto");

                            if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                            {
                                strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                            }

                            string strValorConfig = ATControlLineas.GetCampoConfig(strEntradaRecurso, "Imagen");

                            // Same TryParse restore as above: a non-numeric Imagen leaves -5
                            // instead of the 0 that TryParse writes.
                            if (!string.IsNullOrEmpty(strValorConfig) && !int.TryParse(strValorConfig, out idImagen))
                            {
                                idImagen = -5;
                            }

                            //Buscamos la info de la zona plano
                            strValorConfig = ATControlLineas.GetCampoConfig(strEntradaRecurso, "ZonaPlano");
                            int zonaPlano;
                            if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out zonaPlano))
                            {
                                idZonaEntrada = zonaPlano;
                            }

                            // An input fragment was found, so the search is over; later children
                            // with the same position are not examined.
                            break;
                        }
                    }
                }
            }

            // The long text uses the resource format only when both the alarm text and the zone
            // name exist. Otherwise it falls back to terminal name, bus and input, for example
            // "Planta1/Bus3/Ent2" for a terminal named Planta1.
            if (!string.IsNullOrEmpty(strTextoZonaEntradaLargo) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
            {
                textoAlarmaLargo = string.Format(strTextoAlarmaConOrigen, strTextoAlarmaEntradaLargo, strTextoZonaEntradaLargo);
            }
            else
            {
                textoAlarmaLargo = string.Format("{2}/Bus{0}/Ent{1}", posicionBus, posicionEntrada, terminal.Nombre);
            }

            // Missing short names are derived with LineaFenbenia.AcortarNombre from the long ones,
            // first for the zone and then for the alarm.
            if ((string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoZonaEntradaLargo)))
            {
                strTextoZonaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoZonaEntradaLargo);
            }

            if (string.IsNullOrEmpty(strTextoAlarmaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
            {
                strTextoAlarmaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoAlarmaEntradaLargo);
            }

            if (!string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaCorto))
            {
                // The short text is "alarm.zone"; if either part is still empty it becomes "Bus"
                // plus the bus position, a dot and the input, for example "Bus3.2".
                textoAlarmaCorto = string.Format("{0}.{1}", strTextoAlarmaEntradaCorto, strTextoZonaEntradaCorto);
            }
            else
            {
                textoAlarmaCorto = string.Format("Bus{0}.{1}", posicionBus, posicionEntrada);
            }

            return dispositivoAlarma;
        }

        /// <summary>
        /// Builds the texts for the terminal's own red button. The zone is fixed to 1, and the
        /// alarm text comes from the terminal's AlarmaBotonRojo entries, then the name registered
        /// for the NX0005 type, then the literal "Boton". The image output is always -5 in this
        /// method.
        /// </summary>
        internal void DarInformacionAlarmaBoton(BD.REC_Recurso terminal, out string textoLargoAlarma, out string textoCortoAlarma, out int idImagen, BD.BDDataContext conexionDatos)
        {
            idImagen = -5;
            string strTextoAlarmaEntradaLargo = ATControlLineas.GetCampoConfig(terminal, "AlarmaBotonRojoTextoLargo");
            string strTextoAlarmaEntradaCorto = ATControlLineas.GetCampoConfig(terminal, "AlarmaBotonRojoTextoCorto");

            string strTextoZonaEntradaLargo;
            string strTextoZonaEntradaMedio;
            string strTextoZonaEntradaCorto;

            GetNombreZona(terminal, 1, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

            if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
            {
                strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
            }

            if (string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
            {
                // Unlike the bus-device branches, the fallback name here is the one registered for
                // NX0005, and the literal has no accent.
                BD.SAT_TipoRecursoNombreAlarma recursoNombreAlarma = conexionDatos.SAT_TipoRecursoNombreAlarmas.FirstOrDefault(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0005);
                if (recursoNombreAlarma != null)
                {
                    strTextoAlarmaEntradaLargo = recursoNombreAlarma.TextoAlarma;
                }
                else
                {
                    strTextoAlarmaEntradaLargo = "Boton";
                }
            }

            // There is no terminal/bus fallback here: both parts of the long text have been filled
            // by the defaults above, so the resource format is applied directly.
            textoLargoAlarma = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, strTextoAlarmaEntradaLargo, strTextoZonaEntradaLargo);

            if (string.IsNullOrEmpty(strTextoZonaEntradaCorto))
            {
                strTextoZonaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoZonaEntradaLargo);
            }

            if (string.IsNullOrEmpty(strTextoAlarmaEntradaCorto))
            {
                strTextoAlarmaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoAlarmaEntradaLargo);
            }

            textoCortoAlarma = string.Format("{0}.{1}", strTextoAlarmaEntradaCorto, strTextoZonaEntradaCorto);

        }

        /// <summary>
        /// Finds the wireless child resource whose configured RF code equals codigoRF among the
        /// terminal's NX0061, NX0081 and NX1301 children. It builds the long and short texts from
        /// that child's configuration. The first match is returned; if none matches, the terminal
        /// is returned with texts built from the terminal name and the code.
        /// </summary>
        internal BD.REC_Recurso DarDispositivoInalambrico(BD.REC_Recurso terminal, UInt32 codigoRF, out string textoAlarmaLargo, out string textoAlarmaCorto, out int idImagen, BD.BDDataContext conexionDatos)
        {
            idImagen = -5;
            string strTextoAlarmaConOrigen = Properties.Resources.LineaVelbevel_AlarmaDe0En1;
            List<BD.REC_Recurso> recursos;
            int numeroZona = 0;

            // The type filter runs in the database query, so only the three wireless types are
            // deserialised with LeerConfiguracion in the loop.
            recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID && (x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0061 || x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0081 || x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NX1301)).ToList();

            string strTextoZonaEntradaLargo;
            string strTextoZonaEntradaMedio;
            string strTextoZonaEntradaCorto;

            string strTextoAlarmaEntradaLargo;
            string strTextoAlarmaEntradaCorto;

            NewTerminalIP configuracionTerminal = (NewTerminalIP)terminal.LeerConfiguracion();

            foreach (BD.REC_Recurso recurso in recursos)
            {
                ConfiguracionRecursoXML confgiguracionRecurso = recurso.LeerConfiguracion();

                // NX0061 and NX0081 children are expected to deserialise to
                // NewDispositivoInalambrico, and NX1301 children to NX1301. Any other
                // configuration class is skipped.
                if (confgiguracionRecurso is NewDispositivoInalambrico)
                {
                    NewDispositivoInalambrico configDispositivoInalambrioc = confgiguracionRecurso as NewDispositivoInalambrico;

                    if (configDispositivoInalambrioc == null || configDispositivoInalambrioc.Codigo != codigoRF)
                    {
                        continue;
                    }

                    // Imagen is optional in the device configuration; without it the image stays
                    // at -5.
                    idImagen = configDispositivoInalambrioc.Imagen ?? idImagen;

                    // The configured Zona is 0-based, so 1 is added for GetNombreZona. For
                    // example, Zona 0 reads the "NombreLargoZona1" names.
                    numeroZona = configDispositivoInalambrioc.Zona + 1;

                    strTextoAlarmaEntradaLargo = configDispositivoInalambrioc.TextoLargo;
                    strTextoAlarmaEntradaCorto = configDispositivoInalambrioc.TextoCorto;
                }
                else
                {
                    if (!(confgiguracionRecurso is NX1301))
                    {
                        continue;
                    }

                    NX1301 configNX1301 = (NX1301)confgiguracionRecurso;


                    if (configNX1301.Codigo != codigoRF)
                    {
                        continue;
                    }

                    idImagen = configNX1301.Imagen ?? idImagen;

                    numeroZona = configNX1301.Zona + 1;

                    strTextoAlarmaEntradaLargo = configNX1301.TextoLargo;
                    strTextoAlarmaEntradaCorto = configNX1301.TextoCorto;
                }

                // From here on both configuration shapes are handled the same way, with the zone
                // and alarm texts already taken from the matched child.
                GetNombreZona(terminal, numeroZona, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                {
                    strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                }


                if (!string.IsNullOrEmpty(strTextoZonaEntradaLargo) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                {
                    textoAlarmaLargo = string.Format(strTextoAlarmaConOrigen, strTextoAlarmaEntradaLargo, strTextoZonaEntradaLargo);
                }
                else
                {
                    // Fallback long text for a match without usable texts: terminal name, "/RF"
                    // and the decimal code, for example "Planta1/RF1234".
                    textoAlarmaLargo = string.Format("{1}/RF{0}", codigoRF, terminal.Nombre);
                }

                if ((string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoZonaEntradaLargo)))
                {
                    strTextoZonaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoZonaEntradaLargo);
                }

                if (string.IsNullOrEmpty(strTextoAlarmaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                {
                    strTextoAlarmaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoAlarmaEntradaLargo);
                }

                if (!string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaCorto))
                {
                    textoAlarmaCorto = string.Format("{0}.{1}", strTextoAlarmaEntradaCorto, strTextoZonaEntradaCorto);
                }
                else
                {
                    textoAlarmaCorto = string.Format("RF.{0}", codigoRF);
                }
                // Returns on the first child whose code matches; duplicates with the same code
                // further down the list are never seen.
                return recurso;
            }

            // Texts when no child carries the code. The long form uses a dot here
            // ("Planta1.RF1234") instead of the slash used for a match without texts.
            textoAlarmaLargo = string.Format("{1}.RF{0}", codigoRF, terminal.Nombre);
            textoAlarmaCorto = string.Format("RF.{0}", codigoRF);
            return terminal;
        }

        /// <summary>
        /// Builds alarm texts for a UCR code. The view VREC_Persona_NewUCRs links the code to a
        /// person and a resource. The resource's NewNX0130 configuration supplies the texts, and
        /// the person's client name is added to the long text when that person is a client. Zone
        /// names always come from terminal zone 1, and the method returns the terminal resource.
        /// </summary>
        internal BD.REC_Recurso DarUCR(BD.REC_Recurso terminal, UInt32 codigoRF, out string textoAlarmaLargo, out string textoAlarmaCorto, BD.BDDataContext conexionDatos)
        {
            const int numeroZonaUCR = 1;
            const string strTextoLargoUCRDefecto = "UCR";
            const string strTextoCortoUCRDefecto = "UCR";

            string strTextoAlarmaConOrigen = Properties.Resources.LineaVelbevel_AlarmaDe0En1;

            string strTextoLargoUCR = strTextoLargoUCRDefecto;
            string strTextoCortoUCR = strTextoCortoUCRDefecto;

            string strTextoZonaEntradaLargo;
            string strTextoZonaEntradaMedio;
            string strTextoZonaEntradaCorto;

            BD.CLI_Cliente clienteUCR = null;

            // The code is matched as its decimal string. With no row, the int? projection gives
            // null, and the int projection below gives 0.
            int? idPersona = conexionDatos.VREC_Persona_NewUCRs.Where(x => x.Codigo == codigoRF.ToString()).Select(x => x.IDPersona).FirstOrDefault();

            int idRecurso = conexionDatos.VREC_Persona_NewUCRs.Where(x => x.Codigo == codigoRF.ToString()).Select(x => x.IDRecurso).FirstOrDefault();


            BD.REC_Recurso recursoUCR = terminal;

            BD.REC_Recurso recursoUCRConf = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
            if (recursoUCRConf != null)
            {
                recursoUCR = recursoUCRConf;
                // The cast requires the resource's configuration to deserialise as NewNX0130; any
                // other type throws InvalidCastException.
                NewNX0130 configUCR = (NewNX0130)recursoUCRConf.LeerConfiguracion();

                strTextoLargoUCR = configUCR.TextoLargo;
                strTextoCortoUCR = configUCR.TextoCorto;
            }

            if (idPersona != null)
            {
                clienteUCR = conexionDatos.CLI_Clientes.Where(x => x.IDPersona == idPersona).FirstOrDefault();
            }

            if (clienteUCR != null)
            {
                // The client's full name is added after the UCR text. For example, the text "UCR"
                // and a client named Ana give "UCR de Ana".
                strTextoLargoUCR = string.Format("{1} de {0}", clienteUCR.PAC_Persona.NombreCompleto, strTextoLargoUCR);
            }

            NewTerminalIP configuracionTerminal = (NewTerminalIP)terminal.LeerConfiguracion();

            GetNombreZona(terminal, numeroZonaUCR, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

            if (string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoZonaEntradaLargo))
            {
                strTextoZonaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoZonaEntradaLargo);
            }

            if (!string.IsNullOrEmpty(strTextoZonaEntradaLargo) && !string.IsNullOrEmpty(strTextoLargoUCR))
            {
                textoAlarmaLargo = string.Format(strTextoAlarmaConOrigen, strTextoLargoUCR, strTextoZonaEntradaLargo);
            }
            else
            {
                // Fallback when the zone name or the UCR text is empty: terminal name, "/UCR" and
                // the decimal code.
                textoAlarmaLargo = string.Format("{1}/UCR{0}", codigoRF, terminal.Nombre);
            }

            if (!string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoCortoUCR))
            {
                textoAlarmaCorto = string.Format("{0}.{1}", strTextoCortoUCR, strTextoZonaEntradaCorto);
            }
            else
            {
                textoAlarmaCorto = string.Format("RF.{0}", codigoRF);
            }

            return terminal;

        }

        /// <summary>
        /// Builds alarm texts for a wireless bed sensor: an NX0320 child of the terminal whose
        /// configured Codigo equals codigoRF. If the sensor is found, its zone, texts and optional
        /// image are used and the sensor is returned. Otherwise generic "SensorCama" texts with the
        /// code are produced and the terminal is returned.
        /// </summary>
        internal BD.REC_Recurso DarSensorCamaInalambrico(BD.REC_Recurso terminal, UInt32 codigoRF, out string textoAlarmaLargo, out string textoAlarmaCorto, out int idImagen, BD.BDDataContext conexionDatos)
        {
            // This starting value is always replaced below by the terminal type's IDImagen (or 0),
            // before any sensor image is applied.
            idImagen = (int)Sys.NewRecursoAlarmaLinea.NewBotonPulsado;

            string strTextoAlarmaConOrigen = Properties.Resources.LineaVelbevel_AlarmaDe0En1;
            string strTextoZonaEntradaLargo;
            string strTextoZonaEntradaMedio;
            string strTextoZonaEntradaCorto;

            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID && x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0320).ToList();
            BD.REC_Recurso sensorCama = null;
            NewNX0320 confSensorCamaInalambrico = null;

            foreach (BD.REC_Recurso recurso in recursos)
            {
                // The as-cast returns null for configurations that are not NewNX0320, and those
                // children are skipped.
                NewNX0320 configuracionRecuso = recurso.LeerConfiguracion() as NewNX0320;

                if (configuracionRecuso == null || configuracionRecuso.Codigo != codigoRF)
                {
                    continue;
                }

                sensorCama = recurso;
                confSensorCamaInalambrico = configuracionRecuso;
                break;
            }

            NewTerminalIP configuracionTerminal = (NewTerminalIP)terminal.LeerConfiguracion();

            idImagen = terminal.REC_TipoRecurso.IDImagen ?? 0;

            string strTextoAlarmaEntradaLargo = "Sensor de cama";
            string strTextoAlarmaEntradaCorto = "Cama";

            if (sensorCama != null)
            {
                // The sensor's Zona is 0-based, hence the + 1 before the zone names are read.
                GetNombreZona(terminal, confSensorCamaInalambrico.Zona + 1, out strTextoZonaEntradaLargo, out strTextoZonaEntradaMedio, out strTextoZonaEntradaCorto);

                strTextoAlarmaEntradaLargo = confSensorCamaInalambrico.TextoLargo;
                strTextoAlarmaEntradaCorto = confSensorCamaInalambrico.TextoCorto;

                if (string.IsNullOrEmpty(strTextoZonaEntradaLargo))
                {
                    strTextoZonaEntradaLargo = terminal.PLA_Zona.Nombre;
                }

                // An image set in the sensor configuration overrides the terminal type's image.
                idImagen = confSensorCamaInalambrico.Imagen ?? idImagen;

                strTextoAlarmaEntradaLargo = confSensorCamaInalambrico.TextoLargo;
                strTextoAlarmaEntradaCorto = confSensorCamaInalambrico.TextoCorto;

                if (!string.IsNullOrEmpty(strTextoZonaEntradaLargo) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                {
                    textoAlarmaLargo = string.Format(strTextoAlarmaConOrigen, strTextoAlarmaEntradaLargo, strTextoZonaEntradaLargo);
                }
                else
                {
                    // Used when the zone name or the sensor's long text is empty, for example
                    // "Planta1/SensorCama1234".
                    textoAlarmaLargo = string.Format("{1}/SensorCama{0}", codigoRF, terminal.Nombre);
                }

                if ((string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoZonaEntradaLargo)))
                {
                    strTextoZonaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoZonaEntradaLargo);
                }

                if (string.IsNullOrEmpty(strTextoAlarmaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaLargo))
                {
                    strTextoAlarmaEntradaCorto = LineaFenbenia.AcortarNombre(strTextoAlarmaEntradaLargo);
                }


                if (!string.IsNullOrEmpty(strTextoZonaEntradaCorto) && !string.IsNullOrEmpty(strTextoAlarmaEntradaCorto))
                {
                    textoAlarmaCorto = string.Format("{0}.{1}", strTextoAlarmaEntradaCorto, strTextoZonaEntradaCorto);
                }
                else
                {
                    textoAlarmaCorto = string.Format("SensorCama.{0}", codigoRF);
                }

                return sensorCama;
            }
            else
            {
                // No sensor with this code: the texts are built from the terminal name and the
                // code, and the terminal is returned below.
                textoAlarmaLargo = string.Format("{1}.SensorCama{0}", codigoRF, terminal.Nombre);
                textoAlarmaCorto = string.Format("SensorCama.{0}", codigoRF);
            }

            return terminal;
        }


        #endregion


        #region Distintos tipo de dispositivos o configuraciones
        /// <summary>
        /// Sets the connection and identity fields from the resource data. direccionIP may carry a
        /// port after a colon: "host:7000" gives _IP "host" and _Puerto 7000, while a value without
        /// a colon uses port 6660. int.Parse throws if the text after the first colon is not a
        /// number. Both _ID and _IDTerminalPadre take idRecurso.
        /// </summary>
        public void NewSetParams(string direccionIP, string direccionMAC, int idRecurso, int idTipoRecurso, string extensionSIP, System.Globalization.CultureInfo idioma, string mascara, string gateway)
        {
            int posDosPuntos = direccionIP.IndexOf(':');
            if (posDosPuntos == -1)
            {
                _Puerto = 6660;
                _IP = direccionIP;
            }
            else
            {
                _Puerto = int.Parse(direccionIP.Substring(posDosPuntos + 1));
                _IP = direccionIP.Substring(0, posDosPuntos);
            }

            _Mascara = mascara;
            _Gateway = gateway;
            _Mac = direccionMAC;
            _ID = idRecurso;
            _IDTerminalPadre = idRecurso;
            _ExtensionPadre = extensionSIP;
            _Idioma = idioma;
            _TipoRecurso = idTipoRecurso;
        }

        #endregion

        #region Sobrecarga de comunicacion
        /// <summary>
        /// Entry point for every XML message from the terminal. It compares the message id with the
        /// ids this class handles, in order. Each branch returns or ends the method, so only one
        /// handler runs. The presence, alarm and codification handlers catch and log any exception
        /// so one bad message does not stop later ones. The history handlers are called without a
        /// try block, and unknown ids go to the base class.
        /// </summary>
        public override void ProcesarMensaje(XmlDocument infoMensaje, bool esTiempoReal, DateTime fechaEvento)
        {
            string strIdMensaje = GetIDMensaje(infoMensaje);

            if (strIdMensaje == "ALARMA")
            {
                //No queremos! Aqui llegan mensajes propios del hardware no de la IBW
                return;
            }

            // INFO_TERMINAL is the handshake: it may set up encryption, queries log download,
            // sends the clock, schedules the next time sync and finally re-sends the codification
            // queues through ComunicacionEstablecida.
            if (strIdMensaje == "INFO_TERMINAL")
            {
                int? versionProtocolo = GetParamInt(infoMensaje, "Version");
                // A missing Version counts as 256. Only versions of 259 or higher get the AES
                // setup, so older or silent terminals keep whatever _Encriptacion already held.
                if ((versionProtocolo ?? 256) >= 259)
                {
                    string macTerminal = GetParamStr(infoMensaje, "Mac");

                    using (SHA256 sha256 = new SHA256Managed())
                    {
                        // The key is the SHA-256 of the MAC text's ASCII bytes, so it is 32 bytes
                        // and AES works with a 256-bit key. Zero padding fills the last block with
                        // zero bytes instead of PKCS7 bytes.
                        byte[] hashMac = sha256.ComputeHash(Encoding.ASCII.GetBytes(macTerminal));
                        _Encriptacion = new System.Security.Cryptography.AesManaged();
                        _Encriptacion.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                        _Encriptacion.Key = hashMac;

                        // The IV is the first 16 bytes of a second SHA-256 applied to the key, so
                        // terminal and server can derive the same IV from the MAC alone.
                        hashMac = sha256.ComputeHash(hashMac);
                        byte[] iv = new byte[16];
                        Array.Copy(hashMac, iv, 16);
                        _Encriptacion.IV = iv;
                    }
                }

                //Último mensaje
                //Enviamos la consulta
                ComprobarDescargaLog();
                //Envia la hora y la fecha
                DateTime now = DateTime.Now;

                // Builds the local time as two-digit month, day, hour and minute, then the
                // four-digit year, a dot and two-digit seconds (MMddHHmmyyyy.ss), the layout sent
                // in the Hora parameter.
                string strFecHor = now.Month.ToString("D2") + now.Day.ToString("D2") + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Year.ToString("D4") + "." + now.Second.ToString("D2");
                XmlDocument xmlStrCmndPonerHora = CrearMensaje("PONER_HORA");
                SetParamStr(xmlStrCmndPonerHora, "Hora", strFecHor);
                // HoraTime is the number of seconds since the Unix epoch in UTC, written as a
                // double, so it may include a fractional part. ZonaHoraria carries the local
                // Windows time zone id.
                SetParamStr(xmlStrCmndPonerHora, "HoraTime", (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString());
                SetParamStr(xmlStrCmndPonerHora, "ZonaHoraria", TimeZoneInfo.Local.Id);
                EnviarMensaje(xmlStrCmndPonerHora);

                var random = new Random();
                // The next clock push is scheduled one hour ahead plus a random even number of
                // seconds from 0 to 118, because random.Next(60) returns 0 to 59.
                _TiempoSiguientePuestaEnHora = DateTime.Now.AddHours(1).AddSeconds(2 * (random.Next(60)));

                // Called last, after the clock has been sent, so the codification queues are
                // rebuilt only once the handshake messages are out.
                ComunicacionEstablecida();

                return;
            }

            if (strIdMensaje == InformacionPresencia)
            {
                try
                {
                    // The presence event is built inside its own data context and sent through the
                    // server-level EnviarEvento of this class.
                    PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoPresencia eventoPresencia = GenerarNewEventoPresencia(esTiempoReal, infoMensaje);

                    EnviarEvento(eventoPresencia);
                }
                catch (Exception exception)
                {
                    PGLog.LogError(string.Format("Excepcion en terminal <{0}> procesando mensaje <{1}>", ID, strIdMensaje), exception);
                }

            }
            else if (strIdMensaje == InformacionAlarma)
            {
                try
                {
                    // Exceptions from trigger, acceptance or attention handling are logged with
                    // the terminal id and the message id and then swallowed.
                    ProcesarEventoInformacionAlarma(esTiempoReal, infoMensaje, fechaEvento);
                }
                catch (Exception exception)
                {
                    PGLog.LogError(string.Format("Excepcion en terminal <{0}> procesando mensaje <{1}>", ID, strIdMensaje), exception);
                }
            }
            else if (strIdMensaje == InformacionCodificacion)
            {
                try
                {
                    // A single data context serves the whole codification and is disposed when
                    // handling ends or throws.
                    using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
                    {
                        ProcesarCodificacion(esTiempoReal, infoMensaje, fechaEvento, conexionDatos);
                    }

                }
                catch (Exception exception)
                {
                    PGLog.LogError(string.Format("Excepcion en terminal <{0}> procesando mensaje <{1}>", ID, strIdMensaje), exception);
                }
            }
            else if (strIdMensaje == PeticionHistorico)
            {
                // Question and cancellation ids are the HISTORICO_* constants declared in the
                // history region.
                ProcesarPeticicionHistorico(infoMensaje);
            }
            else if (strIdMensaje == CancelarPeticionHistorico)
            {
                ProcesarCancelacionPeticionHistorico(infoMensaje);
            }
            else
            {
                // Any other message id, including ones handled by ancestor types, goes to the base
                // implementation.
                base.ProcesarMensaje(infoMensaje, esTiempoReal, fechaEvento);
            }
        }



        /// <summary>
        /// Builds a NewEventoPresencia from a presence message. The start, restart and end phases
        /// each carry a Unix time, a bus node, an identification type and a code. Node 0 means the
        /// terminal itself; any other node is resolved to a child resource with
        /// GetRecursoByPosicion. Restart and end reuse the resource and zone already found when
        /// their node equals an earlier one. The SIP extension is built from _ExtensionSIP and _IP.
        /// </summary>
        private PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoPresencia GenerarNewEventoPresencia(bool eventoTiempoReal, XmlDocument xmlInfoPresencia)
        {

            using (BD.BDDataContext conexionBD = new BD.BDDataContext())
            {
                PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoPresencia nuevoEvento = new PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoPresencia();

                PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia presencia = new PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia();
                nuevoEvento.Presencia = presencia;
                presencia.Online = eventoTiempoReal;

                // A missing Accion counts as 0; the value is cast to TipoPresencia without a range
                // check.
                int opcionPresencia = GetParamInt(xmlInfoPresencia, "Accion") ?? 0;

                presencia.Accion = (PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia.TipoPresencia)opcionPresencia;
                presencia.UUIDInternoPresencia = Guid.Empty;

                Guid uuid;
                if (Guid.TryParse(GetParamStr(xmlInfoPresencia, "IDInternoPresencia"), out uuid))
                {
                    presencia.UUIDInternoPresencia = uuid;
                }

                // All three resource ids start as this ID. The node handling below replaces the
                // start, restart and end resources when a child device is found.
                presencia.IdRecursoFin = presencia.IdRecursoInicio = presencia.IdTerminal = this.ID;

                presencia.IdZonaTerminal = GetParamInt(xmlInfoPresencia, "Zona") ?? 0;

                presencia.IdTrabajador = GetParamInt(xmlInfoPresencia, "IdPersonal") ?? 0;
                if (presencia.IdTrabajador == 0)
                {
                    presencia.IdTrabajador = 0;
                }

                uint timeInicio = (uint)(GetParamUInt(xmlInfoPresencia, "TimeInicio") ?? 0);
                // new DateTime(1970,1,1) has Unspecified kind, which ToLocalTime treats as UTC, so
                // the epoch seconds become local time. A missing TimeInicio yields the epoch
                // itself.
                presencia.FechaInicio = new DateTime(1970, 1, 1).AddSeconds(timeInicio).ToLocalTime();

                int origenInicioArgNodo = GetParamInt(xmlInfoPresencia, "OrigenInicioArgNodo") ?? 0;
                // Node 0 means the terminal, so its own zone is read from the database. A missing
                // node also counts as 0.
                if (origenInicioArgNodo == 0)
                {
                    //El origen es la propia terminal
                    presencia.IdRecursoInicio = presencia.IdTerminal;
                    BD.REC_Recurso origenInicio = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == presencia.IdTerminal);
                    if (origenInicio != null && origenInicio.PLA_Zona != null)
                    {
                        presencia.IdZonaInicio = origenInicio.PLA_Zona.ID;
                    }
                }

                else
                {
                    //El origen es un dispositivo (admitimos sólo uno)
                    BD.REC_Recurso origenInicio = GetRecursoByPosicion(conexionBD, presencia.IdTerminal, origenInicioArgNodo);
                    // If no child sits at that bus position, IdRecursoInicio keeps the terminal id
                    // and IdZonaInicio stays unset.
                    if (origenInicio != null)
                    {
                        presencia.IdRecursoInicio = origenInicio.ID;
                        if (origenInicio.PLA_Zona != null)
                        {
                            presencia.IdZonaInicio = origenInicio.PLA_Zona.ID;
                        }
                    }
                }

                presencia.TipoIdentificacionInicio = (PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia.TipoIdentificacion)(GetParamInt(xmlInfoPresencia, "TipoPresenciaInicio") ?? 0);
                // The start code comes from the first non-empty of the wireless code, the PIN and
                // the tag, in that order.
                presencia.CodigoInicio = GetParamStr(xmlInfoPresencia, "OrigenInicioArgCodigoInalambrico");
                if (string.IsNullOrEmpty(presencia.CodigoInicio))
                {
                    presencia.CodigoInicio = GetParamStr(xmlInfoPresencia, "OrigenInicioArgPin");
                }

                if (string.IsNullOrEmpty(presencia.CodigoInicio))
                {
                    presencia.CodigoInicio = GetParamStr(xmlInfoPresencia, "OrigenInicioArgTag");
                }

                int? origenReinicioArgNodo = null;

                // The restart phase is optional; when TimeReinicio is absent, its resource, zone,
                // type and code stay unset.
                uint? timeReinicio = GetParamUInt(xmlInfoPresencia, "TimeReinicio");
                if (timeReinicio != null)
                {
                    presencia.FechaActualizacion = new DateTime(1970, 1, 1).AddSeconds(timeReinicio.Value).ToLocalTime();

                    origenReinicioArgNodo = GetParamInt(xmlInfoPresencia, "OrigenReinicioArgNodo");
                    if (origenReinicioArgNodo != null)
                    {
                        // Same node as the start: the resource and zone found for the start are
                        // reused without another lookup.
                        if (origenInicioArgNodo == origenReinicioArgNodo)
                        {
                            presencia.IdRecursoActualizacion = presencia.IdRecursoInicio;
                            presencia.IdZonaActualizacion = presencia.IdZonaInicio;
                        }
                        else if (origenReinicioArgNodo == 0)
                        {
                            //El origen es la propia terminal
                            presencia.IdRecursoActualizacion = presencia.IdTerminal;
                            BD.REC_Recurso origenInicio = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == presencia.IdTerminal);
                            if (origenInicio != null && origenInicio.PLA_Zona != null)
                            {
                                presencia.IdZonaActualizacion = origenInicio.PLA_Zona.ID;
                            }
                        }

                        else
                        {
                            //El origen es un dispositivo (admitimos sólo uno)
                            BD.REC_Recurso origenInicio = GetRecursoByPosicion(conexionBD, presencia.IdTerminal, origenReinicioArgNodo.Value);
                            if (origenInicio != null)
                            {
                                presencia.IdRecursoActualizacion = origenInicio.ID;
                                if (origenInicio.PLA_Zona != null)
                                {
                                    presencia.IdZonaActualizacion = origenInicio.PLA_Zona.ID;
                                }
                            }
                        }
                    }

                    int? tipoPresenciaReinicio = GetParamInt(xmlInfoPresencia, "TipoPresenciaReinicio");
                    if (tipoPresenciaReinicio != null)
                    {
                        // TipoPresenciaReinicio is applied only when present, cast to
                        // TipoIdentificacion without a range check.
                        presencia.TipoIdentificacionActualizacion = (PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia.TipoIdentificacion)tipoPresenciaReinicio.Value;
                    }

                    // Same code order as for the start: wireless code, then PIN, then tag.
                    presencia.CodigoActualizacion = GetParamStr(xmlInfoPresencia, "OrigenReinicioArgCodigoInalambrico");
                    if (string.IsNullOrEmpty(presencia.CodigoActualizacion))
                    {
                        presencia.CodigoActualizacion = GetParamStr(xmlInfoPresencia, "OrigenReinicioArgPin");
                    }

                    if (string.IsNullOrEmpty(presencia.CodigoActualizacion))
                    {
                        presencia.CodigoActualizacion = GetParamStr(xmlInfoPresencia, "OrigenReinicioArgTag");
                    }
                }

                // The end phase is optional. When present, its node reuses the start or the
                // restart result if it equals one of those nodes.
                uint? timeFin = GetParamUInt(xmlInfoPresencia, "TimeFin");
                if (timeFin != null)
                {
                    presencia.FechaFin = new DateTime(1970, 1, 1).AddSeconds(timeFin.Value).ToLocalTime();

                    int? origenFinArgNodo = GetParamInt(xmlInfoPresencia, "OrigenFinArgNodo");
                    if (origenFinArgNodo != null)
                    {
                        if (origenFinArgNodo == origenInicioArgNodo)
                        {
                            presencia.IdZonaFin = presencia.IdZonaInicio;
                            presencia.IdRecursoFin = presencia.IdRecursoInicio;
                        }
                        else if (origenReinicioArgNodo != null && origenReinicioArgNodo.Value == origenFinArgNodo.Value)
                        {
                            presencia.IdZonaFin = presencia.IdZonaActualizacion;
                            presencia.IdRecursoFin = presencia.IdRecursoActualizacion;

                        }

                        // The lookup also runs when the reused zone was null, so an end on the
                        // start node with no start zone is resolved again from the database.
                        if (presencia.IdZonaFin == null)
                        {
                            if (origenFinArgNodo == 0)
                            {
                                //El origen es la propia terminal
                                presencia.IdRecursoFin = presencia.IdTerminal;
                                BD.REC_Recurso origenInicio = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == presencia.IdTerminal);
                                if (origenInicio != null && origenInicio.PLA_Zona != null)
                                {
                                    presencia.IdZonaFin = origenInicio.PLA_Zona.ID;
                                }
                            }

                            else
                            {
                                //El origen es un dispositivo (admitimos sólo uno)
                                BD.REC_Recurso origenInicio = GetRecursoByPosicion(conexionBD, presencia.IdTerminal, origenFinArgNodo.Value);
                                if (origenInicio != null)
                                {
                                    presencia.IdRecursoFin = origenInicio.ID;
                                    if (origenInicio.PLA_Zona != null)
                                    {
                                        presencia.IdZonaFin = origenInicio.PLA_Zona.ID;
                                    }
                                }
                            }
                        }
                    }

                    int? tipoPresenciaFin = GetParamInt(xmlInfoPresencia, "TipoPresenciaFin");
                    if (tipoPresenciaFin != null)
                    {
                        presencia.TipoIdentificacionFin = (PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia.TipoIdentificacion)tipoPresenciaFin.Value;
                    }

                    // End code order, as above: wireless code, then PIN, then tag.
                    presencia.CodigoFin = GetParamStr(xmlInfoPresencia, "OrigenFinArgCodigoInalambrico");
                    if (string.IsNullOrEmpty(presencia.CodigoFin))
                    {
                        presencia.CodigoFin = GetParamStr(xmlInfoPresencia, "OrigenFinArgPin");
                    }

                    if (string.IsNullOrEmpty(presencia.CodigoFin))
                    {
                        presencia.CodigoFin = GetParamStr(xmlInfoPresencia, "OrigenFinArgTag");
                    }
                }

                // Without a configured SIP extension, "200" is used, so Extension becomes for
                // example "sip:200@" followed by _IP.
                string extension = _ExtensionSIP;

                if (string.IsNullOrEmpty(extension))
                {
                    extension = "200";
                }

                presencia.Extension = "sip:" + extension + "@" + _IP;
                presencia.IDTipoTerminal = _TipoRecurso;

                return nuevoEvento;
            }
        }

        /// <summary>
        /// Chooses the handler from EstadoAlarma: 3 goes to attention, 2 to acceptance, and any
        /// other value, including a missing one, is treated as a new trigger. All three share one
        /// data context that is disposed afterwards.
        /// </summary>
        private void ProcesarEventoInformacionAlarma(bool eventoTiempoReal, XmlDocument xmlInfoAlarma, DateTime fechaEvento)
        {
            using (BD.BDDataContext conexionBD = new BD.BDDataContext())
            {
                int? estado = GetParamInt(xmlInfoAlarma, "EstadoAlarma");
                if (estado == 3)  //Abortada
                {
                    ProcesarAtencionAlarma(eventoTiempoReal, xmlInfoAlarma, fechaEvento, conexionBD);
                }
                else if (estado == 2) //Sonando
                {
                    ProcesarAceptacionAlarma(eventoTiempoReal, xmlInfoAlarma, fechaEvento, conexionBD);
                }
                else //Alarma
                {
                    ProcesarDisparoAlarma(eventoTiempoReal, xmlInfoAlarma, fechaEvento, conexionBD);
                }
            }
        }

        /// <summary>
        /// Describes an alarm from one of the terminal's own inputs, using the fragment stored
        /// under "Entrada" plus the position. The outputs start from the terminal's zone, zone 1
        /// and the terminal type's image, and configured values replace them. Imagen in the
        /// fragment is a resource type id whose IDImagen becomes the image. Missing texts get
        /// per-input defaults. The terminal must have an IDZona, because .Value throws without one.
        /// </summary>
        private void DarInformacionEntradaTerminal(BD.BDDataContext conexionDatos, BD.REC_Recurso recursoTerminal, int posicionEntrada,
            out string descripcionOrigenAlarmaLargo, out string descripcionOrigenAlarmaMedio, out string descripcionOrigenAlarmaCorto,
            out int idZonaPlano, out int idZonaTerminalSW,
            out int idImagen)
        {
            idZonaPlano = recursoTerminal.IDZona.Value;
            idZonaTerminalSW = 1;
            idImagen = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;
            descripcionOrigenAlarmaLargo = null;
            descripcionOrigenAlarmaMedio = null;
            descripcionOrigenAlarmaCorto = null;

            //Buscamos la entrada que ha generado la alarma
            string configEntradaDispositivo = GetStrEntrada(recursoTerminal, posicionEntrada);
            if (!string.IsNullOrEmpty(configEntradaDispositivo))
            {
                string strValorConfig = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "Imagen");

                if (!string.IsNullOrEmpty(strValorConfig))
                {
                    if (!int.TryParse(strValorConfig, out idImagen))
                    {
                        idImagen = -5;
                    }
                    else
                    {
                        // An out parameter cannot be used inside a lambda in C#, so the parsed id
                        // is copied to a local before the REC_TipoRecursos query.
                        int idImagenAux = idImagen;
                        BD.REC_TipoRecurso tipoRecurso = conexionDatos.REC_TipoRecursos.FirstOrDefault(x => x.ID == idImagenAux);

                        // Example: Imagen "12" looks up resource type 12 and returns its IDImagen,
                        // or 0 if that is null; if no type 12 exists, the image becomes -5.
                        if (tipoRecurso != null)
                        {
                            idImagen = tipoRecurso.IDImagen ?? 0;
                        }
                        else
                        {
                            idImagen = -5;
                        }
                    }
                }

                descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "TextoLargo");

                descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "TextoMedio");

                descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "TextoCorto");

                if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
                {
                    PGLog.LogInfo(string.Format("No hay definido un nombre largo para el origen de la alarma del terminal <0>. Se usará la opción por defecto", recursoTerminal.Descripcion));
                    // For input 3, the defaults are "Entrada del terminal 3", "Entrada 3" and
                    // "Ent.3".
                    descripcionOrigenAlarmaLargo = string.Format("Entrada del terminal {0}", posicionEntrada);
                }

                if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
                {
                    PGLog.LogInfo(string.Format("No hay definido un nombre medio para el origen de la alarma del terminal <0>. Se usará la opción por defecto", recursoTerminal.Descripcion));
                    descripcionOrigenAlarmaMedio = string.Format("Entrada {0}", posicionEntrada);
                }

                if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
                {
                    PGLog.LogInfo(string.Format("No hay definido un nombre corto para el origen de la alarma del terminal <0>. Se usará la opción por defecto", recursoTerminal.Descripcion));
                    descripcionOrigenAlarmaCorto = string.Format("Ent.{0}", posicionEntrada);
                }


                string strValorConfigAux = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "Zona");

                int auxIntZona;
                if (!string.IsNullOrEmpty(strValorConfigAux) && int.TryParse(strValorConfigAux, out auxIntZona))
                {
                    // Here the fragment's Zona is used unchanged as the terminal zone number, with
                    // no + 1.
                    idZonaTerminalSW = auxIntZona;
                }

                strValorConfigAux = ATControlLineas.GetCampoConfig(configEntradaDispositivo, "ZonaPlano");

                if (!string.IsNullOrEmpty(strValorConfigAux) && int.TryParse(strValorConfigAux, out auxIntZona))
                {
                    idZonaPlano = auxIntZona;
                }

            }

            // These defaults apply only when there was no input fragment at all, since the branch
            // above fills every empty text.
            if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
            {
                descripcionOrigenAlarmaLargo = string.Format("Entrada {0} del terminal {1}", posicionEntrada, recursoTerminal.Descripcion);
            }

            if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
            {
                descripcionOrigenAlarmaMedio = string.Format("Entrada {0} de terminal {1}", posicionEntrada, recursoTerminal.ID);
            }

            if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
            {
                descripcionOrigenAlarmaCorto = string.Format("E.{0}/T.{1}", posicionEntrada, recursoTerminal.Descripcion);
            }
        }

        /// <summary>
        /// Describes an alarm from a device on the terminal bus, the counterpart of
        /// DarDispositivoCableado with medium texts and an image resolved through the resource
        /// type. The outputs start from the terminal and generic "Bus/Entrada" texts. The matching
        /// child device and its type then refine the texts, the software zone, the map zone and the
        /// image. It returns the matched device or the terminal.
        /// </summary>
        private BD.REC_Recurso DarInformacionDispositivo(BD.BDDataContext conexionDatos, BD.REC_Recurso recursoTerminal, int posicionBus, int posicionEntrada,
            out string descripcionOrigenAlarmaLargo, out string descripcionOrigenAlarmaMedio, out string descripcionOrigenAlarmaCorto,
            out int idZonaPlano, out int idZonaTerminalSW,
            out int idImagen)
        {
            // The starting map zone is the terminal's; IDZona must have a value here.
            idZonaPlano = recursoTerminal.IDZona.Value;
            idZonaTerminalSW = 1;
            idImagen = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;
            BD.REC_Recurso dispositivoAlarma = recursoTerminal;

            const int noDispostivoBus = -1;
            const int posicionBoton = 1;
            // Generic texts used when no device or entry is found. For example, bus 3 and input 2
            // on a terminal with Descripcion "Planta1" give "Planta1/Dispositivo en posicion en
            // Bus 3/Entrada 2".
            descripcionOrigenAlarmaLargo = string.Format("{2}/Dispositivo en posicion en Bus {0}/Entrada {1}", posicionBus, posicionEntrada, recursoTerminal.Descripcion);
            descripcionOrigenAlarmaMedio = string.Format("{2}/Bus.{0}/Ent.{1}", posicionBus, posicionEntrada, recursoTerminal.ID);
            descripcionOrigenAlarmaCorto = string.Format("{2}/Bus{0}/Ent{1}", posicionBus, posicionEntrada, recursoTerminal.ID);

            //Buscamos el dispositivo que ha generado la alarma
            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == recursoTerminal.ID).ToList();

            foreach (BD.REC_Recurso recurso in recursos)
            {
                string strEntradaRecurso = null;
                int posicionBusEnRecurso = noDispostivoBus;

                posicionBusEnRecurso = GetPosicionDispositivo(recurso);
                if (posicionBusEnRecurso != noDispostivoBus && posicionBus == posicionBusEnRecurso)
                {
                    dispositivoAlarma = recurso;

                    // A matched device with its own zone moves the map zone to that zone;
                    // otherwise the terminal's zone stays.
                    if (dispositivoAlarma.PLA_Zona != null)
                    {
                        idZonaPlano = dispositivoAlarma.IDZona.Value;
                    }

                    //Buscamos que tipo de dispositivo es
                    if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0016 || //Comun a 0014 y 0015 (entrada/salida a base)
                        recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0014 || //Comun a 0013
                        recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0015 || //Comun a 0011, 0008, 0007 y 0009
                        recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0017 || //Comun a 0003
                        recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0019)   //Comun a entrda/salida expansion
                    {
                        //Es un dispostivo que tiene entradas y salidas
                        strEntradaRecurso = GetStrEntrada(recurso, posicionEntrada);
                    }
                    else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0004)
                    {
                        const int posicionInicioEntradasNX0004 = 16;

                        //Es un dispostivo que tiene 80 entradas y 4 salidas
                        if (posicionBoton == posicionEntrada)
                        {
                            //Esproque siempre la entrada es 1
                            string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");
                            // A successful parse is shifted from 0-based to 1-based. A failed
                            // parse leaves 0 (written by TryParse), not the default 1, while an
                            // empty value keeps 1.
                            if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out idZonaTerminalSW))
                            {
                                idZonaTerminalSW = idZonaTerminalSW + 1;
                            }


                            descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                            descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoMedio");
                            descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
                            {
                                descripcionOrigenAlarmaLargo = "Botón rojo";
                            }

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
                            {
                                descripcionOrigenAlarmaMedio = "Botón";
                            }

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
                            {
                                descripcionOrigenAlarmaCorto = "Boton";
                            }

                            // For bus devices the image is the device type's IDImagen, or 0 when
                            // that is null.
                            idImagen = recurso.REC_TipoRecurso.IDImagen ?? 0;

                            break;
                        }

                        // Same 16 offset as in DarDispositivoCableado: reported input 18 reads
                        // "Entrada2".
                        posicionEntrada -= posicionInicioEntradasNX0004;
                        //Es una entrada
                        strEntradaRecurso = GetStrEntrada(recurso, posicionEntrada);
                    }
                    else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0005)
                    {
                        //Es un dispostivo que tiene una entrada (la del boton)
                        //Cojemos los datos del boton
                        string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");

                        // No break in the NX0005 branch, so the loop continues with later children
                        // after the button texts are set.
                        if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out idZonaTerminalSW))
                        {
                            idZonaTerminalSW = idZonaTerminalSW + 1;
                        }

                        descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                        descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoMedio");
                        descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
                        {
                            descripcionOrigenAlarmaLargo = "Botón rojo";
                        }

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
                        {
                            descripcionOrigenAlarmaMedio = "Botón";
                        }

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
                        {
                            descripcionOrigenAlarmaCorto = "Boton";
                        }
                    }
                    else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0011 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0008 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0007 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0009)
                    {
                        string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");
                        if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out idZonaTerminalSW))
                        {
                            idZonaTerminalSW = idZonaTerminalSW + 1;
                        }

                        descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                        descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoMedio");
                        descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
                        {
                            descripcionOrigenAlarmaLargo = "Botón rojo";
                        }

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
                        {
                            descripcionOrigenAlarmaMedio = "Botón";
                        }

                        if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
                        {
                            descripcionOrigenAlarmaCorto = "Boton";
                        }

                        idImagen = recurso.REC_TipoRecurso.IDImagen ?? 0;

                        dispositivoAlarma = recurso;

                        break;
                    }
                    else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0020 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0021 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0022 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0023 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0024 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0025 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0026 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0027 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0028 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0029 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0030 ||
                             recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0031)
                    {
                        // On NX0020 to NX0031 devices, inputs 1 and 2 have their own input
                        // fragments. Any other input is treated as the residential push button and
                        // uses the device's button texts.
                        const int ultimaEntradaEntradaBoton = 2;
                        if (posicionEntrada == posicionBoton || posicionEntrada == ultimaEntradaEntradaBoton)
                        {
                            //Es un boton basico y un boton residencial
                            strEntradaRecurso = GetStrEntrada(recurso, posicionEntrada);
                        }
                        else
                        {
                            //Es un pulsador residencial
                            string strValorConfig = ATControlLineas.GetCampoConfig(recurso, "Zona");

                            if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out idZonaTerminalSW))
                            {
                                idZonaTerminalSW = idZonaTerminalSW + 1;
                            }


                            descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoLargo");
                            descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoMedio");
                            descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(recurso, "AlarmaBotonRojoTextoCorto");

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaLargo))
                            {
                                descripcionOrigenAlarmaLargo = "Botón rojo";
                            }

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaMedio))
                            {
                                descripcionOrigenAlarmaMedio = "Botón";
                            }

                            if (string.IsNullOrEmpty(descripcionOrigenAlarmaCorto))
                            {
                                descripcionOrigenAlarmaCorto = "Boton";
                            }

                            idImagen = recurso.REC_TipoRecurso.IDImagen ?? 0;

                            break;
                        }
                    }

                    // Texts from the input fragment replace the generic ones. Empty entries are
                    // left empty here, and the caller fills them from the message.
                    if (strEntradaRecurso != null)
                    {
                        //Cogemos toda la informacion de la entrada
                        descripcionOrigenAlarmaLargo = ATControlLineas.GetCampoConfig(strEntradaRecurso, "TextoLargo");

                        descripcionOrigenAlarmaMedio = ATControlLineas.GetCampoConfig(strEntradaRecurso, "TextoMedio");

                        descripcionOrigenAlarmaCorto = ATControlLineas.GetCampoConfig(strEntradaRecurso, "TextoCorto");

                        string strValorConfig = ATControlLineas.GetCampoConfig(strEntradaRecurso, "Imagen");

                        if (!string.IsNullOrEmpty(strValorConfig))
                        {
                            if (!int.TryParse(strValorConfig, out idImagen))
                            {
                                idImagen = -5;
                            }
                            else
                            {
                                // Same lambda restriction as above: the out parameter is copied to
                                // a local before the query.
                                int idTipoRecurso = idImagen;
                                BD.REC_TipoRecurso tipoRecurso = conexionDatos.REC_TipoRecursos.FirstOrDefault(x => x.ID == idTipoRecurso);

                                if (tipoRecurso != null)
                                {
                                    idImagen = tipoRecurso.IDImagen ?? 0;
                                }
                                else
                                {
                                    idImagen = -5;
                                }
                            }
                        }

                        strValorConfig = ATControlLineas.GetCampoConfig(strEntradaRecurso, "Zona");

                        if (!string.IsNullOrEmpty(strValorConfig))
                        {
                            // Zona in an input fragment is 0-based: "0" gives zone 1, and a
                            // non-numeric value falls back to 1.
                            if (!int.TryParse(strValorConfig, out idZonaTerminalSW))
                            {
                                idZonaTerminalSW = 1;
                            }
                            else
                            {
                                idZonaTerminalSW = idZonaTerminalSW + 1;
                            }
                        }

                        // A numeric ZonaPlano in the fragment overrides the map zone taken from
                        // the device or the terminal.
                        strValorConfig = ATControlLineas.GetCampoConfig(strEntradaRecurso, "ZonaPlano");
                        int numeroZonaSw;
                        if (!string.IsNullOrEmpty(strValorConfig) && int.TryParse(strValorConfig, out numeroZonaSw))
                        {
                            idZonaPlano = numeroZonaSw;
                        }

                        break;
                    }
                }
            }

            return dispositivoAlarma;
        }

        /// <summary>
        /// Describes a UCR alarm. VREC_Persona_NewUCRs maps the decimal code to a person and a
        /// resource. The resource's NewNX0130 configuration supplies the texts, software zone and
        /// image. If the person is a client, the map zone moves to the first zone of the client's
        /// current place and the texts are prefixed with the client's name. It returns the UCR
        /// resource when one exists, otherwise the terminal.
        /// </summary>
        public BD.REC_Recurso DarInformacionUCR(BD.BDDataContext conexionDatos, BD.REC_Recurso recursoTerminal, UInt32 codigoRF,
            out string descripcionOrigenAlarmaLargo, out string descripcionOrigenAlarmaMedio, out string descripcionOrigenAlarmaCorto,
            out int idZonaPlano, out int idZonaTerminalSW,
            out int idImagen)
        {
            const string strTextoLargoUCRDefecto = "Pulsación de UCR";
            const string strTextoMedioUCRDefecto = "Pul. UCR";
            const string strTextoCortoUCRDefecto = "UCR";

            idImagen = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;

            idZonaTerminalSW = 1;
            // Unlike the sibling methods, a terminal without IDZona is tolerated here and gives
            // map zone 0.
            if (recursoTerminal.IDZona != null)
            {
                idZonaPlano = recursoTerminal.IDZona.Value;
            }
            else
            {
                idZonaPlano = 0;
            }

            descripcionOrigenAlarmaLargo = strTextoLargoUCRDefecto;
            descripcionOrigenAlarmaMedio = strTextoMedioUCRDefecto;
            descripcionOrigenAlarmaCorto = strTextoCortoUCRDefecto;
            BD.CLI_Cliente clienteUCR = null;

            BD.REC_Recurso dispositivoUCR = recursoTerminal;

            // Two separate queries on the same view; with no matching code, idPersona is null and
            // idRecurso is 0.
            int? idPersona = conexionDatos.VREC_Persona_NewUCRs.Where(x => x.Codigo == codigoRF.ToString()).Select(x => x.IDPersona).FirstOrDefault();

            int idRecurso = conexionDatos.VREC_Persona_NewUCRs.Where(x => x.Codigo == codigoRF.ToString()).Select(x => x.IDRecurso).FirstOrDefault();


            BD.REC_Recurso recursoUCR = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
            if (recursoUCR != null)
            {
                dispositivoUCR = recursoUCR;

                // The resource's configuration must be NewNX0130; a different type makes the cast
                // throw.
                NewNX0130 configUCR = (NewNX0130)recursoUCR.LeerConfiguracion();

                descripcionOrigenAlarmaLargo = configUCR.TextoLargo;
                descripcionOrigenAlarmaMedio = configUCR.TextoMedio;
                descripcionOrigenAlarmaCorto = configUCR.TextoCorto;

                // The UCR's Zona is used unchanged as the software zone, without the + 1 that the
                // bus devices apply.
                idZonaTerminalSW = configUCR.Zona;
                idImagen = recursoUCR.REC_TipoRecurso.IDImagen ?? 0;
            }

            if (idPersona != null)
            {
                clienteUCR = conexionDatos.CLI_Clientes.Where(x => x.IDPersona == idPersona).FirstOrDefault();

                //Buscamos la zona del cliente
                BD.PLA_AsignacionPlaza asignacionActualPlaza = clienteUCR?.PlazaActual();

                if (asignacionActualPlaza != null)
                {
                    // Takes the first zone of the plaza currently assigned to the client. Any
                    // missing link in the chain keeps the zone worked out earlier.
                    idZonaPlano = asignacionActualPlaza?.PLA_Plaza?.PLA_Zonas?.FirstOrDefault()?.ID ?? idZonaPlano;
                }
            }

            if (clienteUCR != null)
            {
                descripcionOrigenAlarmaLargo = string.Format("{1} de {0}", clienteUCR.PAC_Persona.NombreCompleto, descripcionOrigenAlarmaLargo);
                descripcionOrigenAlarmaMedio = string.Format("{1} de {0}", clienteUCR.PAC_Persona.NombreCompleto, descripcionOrigenAlarmaMedio);
                // The short text is replaced by "UCR/" plus the terminal's zone name, which
                // requires the terminal's PLA_Zona to be loaded.
                descripcionOrigenAlarmaCorto = string.Format("UCR/{0}", recursoTerminal.PLA_Zona.Nombre);
            }

            return dispositivoUCR;
        }

        /// <summary>
        /// Bed-sensor counterpart for the alarm-trigger path: it finds the NX0320 child with the
        /// matching code and uses its texts, 0-based Zona, zone and type image. Without a match,
        /// fixed "Sensor de cama" texts, zone 1 and the terminal's image and zone are returned
        /// together with the terminal.
        /// </summary>
        public BD.REC_Recurso DarInformacionSensorCamaInalambrico(BD.BDDataContext conexionDatos, BD.REC_Recurso recursoTerminal, UInt32 codigoRF,
            out string descripcionOrigenAlarmaLargo, out string descripcionOrigenAlarmaMedio, out string descripcionOrigenAlarmaCorto,
            out int idZonaPlano, out int idZonaTerminalSW,
            out int idImagen)
        {
            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == recursoTerminal.ID && x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0320).ToList();
            BD.REC_Recurso dispositivoSensorCama = null;
            NewNX0320 confSensorCamaInalambrico = null;

            foreach (BD.REC_Recurso recurso in recursos)
            {
                NewNX0320 configuracionRecuso = recurso.LeerConfiguracion() as NewNX0320;

                if (configuracionRecuso == null || configuracionRecuso.Codigo != codigoRF)
                {
                    continue;
                }

                dispositivoSensorCama = recurso;
                confSensorCamaInalambrico = configuracionRecuso;
                break;
            }

            //Tomamos por defecto nombres descriptivos de la linea.
            idImagen = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;
            idZonaTerminalSW = 1;
            idZonaPlano = recursoTerminal.IDZona.Value;
            descripcionOrigenAlarmaLargo = "Sensor de cama";
            descripcionOrigenAlarmaMedio = "Sensor Cama";
            descripcionOrigenAlarmaCorto = "Cama";

            //Si el dispositivo se encuentra, recuperamos su información de la configuración.
            if (dispositivoSensorCama != null)
            {
                descripcionOrigenAlarmaLargo = confSensorCamaInalambrico.TextoLargo;
                descripcionOrigenAlarmaMedio = confSensorCamaInalambrico.TextoMedio;
                descripcionOrigenAlarmaCorto = confSensorCamaInalambrico.TextoCorto;
                // The sensor's Zona is passed through as stored, unlike DarSensorCamaInalambrico,
                // which adds 1 before reading zone names.
                idZonaTerminalSW = confSensorCamaInalambrico.Zona;
                if (dispositivoSensorCama.PLA_Zona != null)
                {
                    idZonaPlano = dispositivoSensorCama.IDZona.Value;
                }
                idImagen = dispositivoSensorCama.REC_TipoRecurso.IDImagen ?? 0;
            }

            if (dispositivoSensorCama == null)
                return recursoTerminal;

            return dispositivoSensorCama;
        }

        /// <summary>
        /// Generic wireless counterpart for the alarm-trigger path: each NX1301, NX0061 or NX0081
        /// child is read with its own configuration class and compared on Codigo. The first match
        /// supplies the texts and the software zone. Its zone and type image then override the
        /// terminal's. Without a match, the "Dispositivo inalámbrico" defaults, software zone 0 and
        /// the terminal are returned.
        /// </summary>
        public BD.REC_Recurso DarInformacionDispositivoInalambrico(BD.BDDataContext conexionDatos, BD.REC_Recurso recursoTerminal, UInt32 codigoRF,
            out string descripcionOrigenAlarmaLargo, out string descripcionOrigenAlarmaMedio, out string descripcionOrigenAlarmaCorto,
            out int idZonaPlano, out int idZonaTerminalSW,
            out int idImagen)     
        {
            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == recursoTerminal.ID && (x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0061 || x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0081 || x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NX1301)).ToList();
            BD.REC_Recurso dispositivoInalambrico = null;

            descripcionOrigenAlarmaLargo = "Dispositivo inalámbrico";
            descripcionOrigenAlarmaMedio = "Dispos. Inalambrico";
            descripcionOrigenAlarmaCorto = "Inalambrico";
            idZonaTerminalSW = 0;

            foreach (BD.REC_Recurso recurso in recursos)
            {
                if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NX1301)
                {
                    // The as-casts return null for an unexpected configuration class, and such
                    // children are skipped the same way as a code mismatch.
                    NX1301 configNX1301 = recurso.LeerConfiguracion() as NX1301;

                    if (configNX1301 == null || configNX1301.Codigo != codigoRF)
                    {
                        continue;
                    }

                    descripcionOrigenAlarmaLargo = configNX1301.TextoLargo;
                    descripcionOrigenAlarmaMedio = configNX1301.TextoMedio;
                    descripcionOrigenAlarmaCorto = configNX1301.TextoCorto;
                    idZonaTerminalSW = configNX1301.Zona;
                }
                else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0061)
                {
                    NewNX0061 configRF = recurso.LeerConfiguracion() as NewNX0061;
                    if (configRF == null || configRF.Codigo != codigoRF)
                    {
                        continue;
                    }

                    descripcionOrigenAlarmaLargo = configRF.TextoLargo;
                    descripcionOrigenAlarmaMedio = configRF.TextoMedio;
                    descripcionOrigenAlarmaCorto = configRF.TextoCorto;
                    idZonaTerminalSW = configRF.Zona;
                }
                else if (recurso.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0081)
                {
                    NewNX0081 configRF = recurso.LeerConfiguracion() as NewNX0081;
                    if (configRF == null || configRF.Codigo != codigoRF)
                    {
                        continue;
                    }

                    descripcionOrigenAlarmaLargo = configRF.TextoLargo;
                    descripcionOrigenAlarmaMedio = configRF.TextoMedio;
                    descripcionOrigenAlarmaCorto = configRF.TextoCorto;
                    idZonaTerminalSW = configRF.Zona;
                }

                // Only reached when the code matched, because every mismatch continues the loop
                // first.
                dispositivoInalambrico = recurso;
                break;
            }

            idImagen = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;

            // The terminal must have an IDZona here; .Value throws otherwise.
            idZonaPlano = recursoTerminal.IDZona.Value;

            if (dispositivoInalambrico != null)
            {

                if (dispositivoInalambrico.PLA_Zona != null)
                {
                    idZonaPlano = dispositivoInalambrico.IDZona.Value;
                }

                idImagen = dispositivoInalambrico.REC_TipoRecurso.IDImagen ?? 0;
            }

            if (dispositivoInalambrico == null)
                return recursoTerminal;

            return dispositivoInalambrico;
        }

        /// <summary>
        /// Procesa un disparo de alarma
        /// </summary>
        /// <param name="esTiempoReal"></param>
        /// <param name="xmlInfoAlarma"></param>
        /// <param name="fechaEvento"></param>
        /// <param name="conexionBD"></param>
        private void ProcesarDisparoAlarma(bool esTiempoReal, XmlDocument xmlInfoAlarma, DateTime fechaEvento, BD.BDDataContext conexionBD)
        {

            // The notice is created as an immediate, directly assigned alarm of type 3. Its
            // creation time is now for real-time messages and the reported event time for replayed
            // ones.
            SAAviso aviso = new SAAviso();
            aviso.Prioridad = 0;
            aviso.IDTipoAviso = 3; //Alarma
            aviso.FechaCreacion = esTiempoReal ? DateTime.Now : fechaEvento;
            aviso.TipoAsignacion = SATipoAsignacionAviso.Directa;
            aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();

            string strPreOrigen = "OrigenDisparo";

            // OrigenDisparoTipoArg selects how the source is described. Values outside 0 to 8 and
            // a missing value both become 0, the terminal's own button.
            int? tipoAlarmaOrigenAux = GetParamInt(xmlInfoAlarma, strPreOrigen + "TipoArg");

            if (tipoAlarmaOrigenAux == null)
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe informacion de <OrigenInicioTipoArg>");
                PGLog.LogInfo("Se le asigna el valor <0>");
                tipoAlarmaOrigenAux = 0;
            }
            else if (tipoAlarmaOrigenAux < 0 || tipoAlarmaOrigenAux > 8)
            {
                PGLog.LogInfo(string.Format("En el nuevo evento (CAMBIO_ALARMA) <OrigenInicioTipoArg> toma un valor desconocido <{0}> ", tipoAlarmaOrigenAux));
                PGLog.LogInfo("    Se le asigna el valor por defecto <0>");
                tipoAlarmaOrigenAux = 0;
            }

            // The terminal record must still exist; without it the method logs and returns below
            // without raising an alarm.
            BD.REC_Recurso recursoTerminal = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == ID);
            BD.REC_Recurso dispositivoAlarma = recursoTerminal;


            // Zona is the hardware zone or input number reported by the terminal. Only 0 to 15 is
            // accepted, and anything else becomes 0.
            int? posicionEntrada = GetParamInt(xmlInfoAlarma, "Zona");
            int zonaTerminalSW = 0;
            // The explicit cast of IDZona throws if the terminal has no zone, so a zone is
            // required here.
            int zonaPlano = recursoTerminal != null ? (int)(recursoTerminal.IDZona) : 0;

            if (posicionEntrada == null)
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe informacion de la zona del terminal origen del evento");
                PGLog.LogInfo("Se le asigna el valor <0>");
                posicionEntrada = 0;
            }
            else if (posicionEntrada < 0 || posicionEntrada > 15)
            {
                posicionEntrada = 0;
                PGLog.LogInfo(string.Format("En el nuevo evento (CAMBIO_ALARMA) el valor de la zona del terminal es <{0}>. El valor es incorrecto", posicionEntrada));
                PGLog.LogInfo("Se le asigna el valor <0>");
            }

            int? idClienteOrigenAviso = null;
            int idImagenEventoAlarmante = -5;

            string strTextoZonaTerminalL = "";
            string strTextoZonaTerminalM = "";
            string strTextoZonaTerminalC = "";

            string strTextoOrigenAlarmaL = "";
            string strTextoOrigenAlarmaM = "";
            string strTextoOrigenAlarmaC = "";

            string strTextoEventoAlarmanteL = "";
            string strTextoEventoAlarmanteM = "";
            string strTextoEventoAlarmanteC = "";


            string strTextoZonaAlarmanteL = "Desconocido";
            string strTextoZonaAlarmanteM = "Desconocido";
            string strTextoZonaAlarmanteC = "Desconocido";

            // No alarm is produced for a terminal that has been removed from the database.
            if (recursoTerminal == null)
            {
                PGLog.LogInfo(string.Format("Se ha recibido un mensaje (CAMBIO_ALARMA) desde un terminal que ya no está incluido en la base de datos con Identificador <{0}>", ID));
                PGLog.LogInfo("***********************************");
                PGLog.LogInfo("ATENCION: NO SE VA A GENERAR ALARMA");
                PGLog.LogInfo("***********************************");
                return;
            }

            if (tipoAlarmaOrigenAux != null)
            {
                switch (tipoAlarmaOrigenAux)
                {
                    // Case 0 is the terminal's own red button: its configured texts, with "Botón
                    // rojo del terminal", "Botón" and "Boton" as defaults, and the terminal type's
                    // image.
                    case 0:
                        //La entrada es la propia terminal
                        strTextoOrigenAlarmaL = ATControlLineas.GetCampoConfig(recursoTerminal, "AlarmaBotonRojoTextoLargo");
                        strTextoOrigenAlarmaM = ATControlLineas.GetCampoConfig(recursoTerminal, "AlarmaBotonRojoTextoMedio");
                        strTextoOrigenAlarmaC = ATControlLineas.GetCampoConfig(recursoTerminal, "AlarmaBotonRojoTextoCorto");

                        if (string.IsNullOrEmpty(strTextoOrigenAlarmaL))
                        {
                            strTextoOrigenAlarmaL = "Botón rojo del terminal";
                        }
                        if (string.IsNullOrEmpty(strTextoOrigenAlarmaM))
                        {
                            strTextoOrigenAlarmaM = "Botón";
                        }
                        if (string.IsNullOrEmpty(strTextoOrigenAlarmaC))
                        {
                            strTextoOrigenAlarmaC = "Boton";
                        }

                        idImagenEventoAlarmante = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;
                        break;

                    case 1: //Boton diferido de dispositivo bus
                            //No hacemos nada

                        break;

                    // Case 2 decides between a wired and a wireless source. ArgInalambrico 1 means
                    // wireless. If ArgInalambrico is absent, a present ArgNodo means wired, else a
                    // present ArgCodigoInalambrico means wireless, else the terminal itself is
                    // assumed.
                    case 2:
                        {
                            //La entrada es la propia terminal o de un dispositivo conectado

                            int? argInalambricoTipoNumerico = GetParamInt(xmlInfoAlarma, strPreOrigen + "ArgInalambrico");
                            int? nodoInt = GetParamInt(xmlInfoAlarma, strPreOrigen + "ArgNodo");
                            int? inalambricoCodigoNumerico = GetParamInt(xmlInfoAlarma, strPreOrigen + "ArgCodigoInalambrico");
                            int? OrigenDispardoEntrada = GetParamInt(xmlInfoAlarma, strPreOrigen + "ArgEntrada");

                            bool argInalambricoTipoBool = false;
                            int nodoInt2;
                            int OrigenDispardoEntrada2;

                            if (argInalambricoTipoNumerico == null)
                            {
                                PGLog.LogInfo(string.Format("Se ha recibido un mensaje (CAMBIO_ALARMA) desde el terminal {0} con OrigenDisparoTipoArg tomando valor <2>" +
                                    "pero no hay valor para el parametro OrigenDispadoArgInalambrico", ID));

                                if (nodoInt != null)
                                {
                                    PGLog.LogInfo("Como OrigenDisparoArgNodo tiene asignado un valor, se considera" +
                                        "que el origen de la alarma esta en un dispositvo cableado");
                                    argInalambricoTipoBool = false;
                                }
                                else
                                {
                                    if (inalambricoCodigoNumerico != null)
                                    {
                                        PGLog.LogInfo("Como OrigenDisparoArgInalambrico tiene asignado un valor, se considera " +
                                            "que el origen de la alarma esta en un dispositvo inalambrico");
                                        argInalambricoTipoBool = true;
                                    }
                                    else
                                    {
                                        PGLog.LogInfo("Ni OrigenDisparoArgInalambrico ni OrigenDisparoArgNodo tienen asignado un valor. Se considera " +
                                            "que el terminal como origen de la alarma");
                                        nodoInt = 0;
                                        argInalambricoTipoBool = false;
                                    }
                                }
                            }
                            else
                            {
                                argInalambricoTipoBool = argInalambricoTipoNumerico.Value == 1;
                            }

                            // A missing node becomes 0, the terminal itself; a missing input
                            // becomes 0.
                            if (nodoInt == null)
                            {
                                PGLog.LogInfo("Como ArgNodo no tiene asignado un valor, se considera " +
                                    "que el origen de la alarma esta el proprio terminal <0>");
                                nodoInt2 = 0;
                            }
                            else
                            {
                                nodoInt2 = nodoInt.Value;
                            }

                            if (OrigenDispardoEntrada == null)
                            {
                                PGLog.LogInfo("Como OrigenDisparoArgEntrada no tiene asignado un valor, se considera " +
                                    "que el origen de la alarma esta en la entrada <0>");
                                OrigenDispardoEntrada2 = 0;
                            }
                            else
                            {
                                OrigenDispardoEntrada2 = OrigenDispardoEntrada.Value;
                            }

                            if (!argInalambricoTipoBool)
                            {
                                if (nodoInt2 == 0)
                                {
                                    // Input numbers arrive 0-based but the "Entrada" keys are
                                    // 1-based, so reported input 0 reads "Entrada1".
                                    DarInformacionEntradaTerminal(conexionBD, recursoTerminal, OrigenDispardoEntrada2 + 1,
                                        out strTextoOrigenAlarmaL, out strTextoOrigenAlarmaM, out strTextoOrigenAlarmaC,
                                        out zonaPlano, out zonaTerminalSW,
                                        out idImagenEventoAlarmante);
                                }
                                else
                                {
                                    // For a bus device the resolved child replaces the terminal as
                                    // the alarm's origin resource.
                                    dispositivoAlarma = DarInformacionDispositivo(conexionBD, recursoTerminal, nodoInt2, OrigenDispardoEntrada2 + 1,
                                        out strTextoOrigenAlarmaL, out strTextoOrigenAlarmaM, out strTextoOrigenAlarmaC,
                                        out zonaPlano, out zonaTerminalSW,
                                        out idImagenEventoAlarmante);
                                }
                            }
                            else
                            {
                                // The code is read as an int and reinterpreted as unsigned; its
                                // top byte then picks the handler.
                                UInt32 codigoRF = (UInt32)inalambricoCodigoNumerico.Value;

                                // A top byte of 0x41 goes to the UCR lookup, 0x45 to the
                                // bed-sensor lookup, and every other code to the generic wireless
                                // lookup.
                                if ((codigoRF & 0xFF000000) == (0x41000000))  //UCR 65
                                {
                                    dispositivoAlarma = DarInformacionUCR(conexionBD, recursoTerminal, codigoRF,
                                        out strTextoOrigenAlarmaL, out strTextoOrigenAlarmaM, out strTextoOrigenAlarmaC,
                                        out zonaPlano, out zonaTerminalSW,
                                        out idImagenEventoAlarmante);
                                    //NOTA: Aquí no hay que incluir nada aunque varía mucho respecto a las 406: No existe la opción de "AlarmaBotonRojoTextoLargo", "AlarmaBotonRojoTextoMedio" y "AlarmaBotonRojoTextoCorto", y Se cogen el 
                                    //Path de Imagen del dispositivo y no el de la entrada y no se recibe la información de zona plano desde el dispositivo por tanto se consulta en Base de Datos (caso especial UCR).
                                }
                                else if ((codigoRF & 0xFF000000) == (0x45000000)) //SensorCama
                                {
                                    dispositivoAlarma = DarInformacionSensorCamaInalambrico(conexionBD, recursoTerminal, codigoRF,
                                        out strTextoOrigenAlarmaL, out strTextoOrigenAlarmaM, out strTextoOrigenAlarmaC,
                                        out zonaPlano, out zonaTerminalSW,
                                        out idImagenEventoAlarmante);
                                    //NOTA: Aquí no hay que incluir nada aunque varía mucho respecto a las 406: No existe la opción de "AlarmaBotonRojoTextoLargo", "AlarmaBotonRojoTextoMedio" y "AlarmaBotonRojoTextoCorto", y Se cogen el 
                                    //Path de Imagen del dispositivo y no el de la entrada y no se recibe la información de zona plano desde el dispositivo por tanto se consulta en Base de Datos (caso especial UCR).
                                }
                                else
                                {
                                    dispositivoAlarma = DarInformacionDispositivoInalambrico(conexionBD, recursoTerminal, codigoRF,
                                        out strTextoOrigenAlarmaL, out strTextoOrigenAlarmaM, out strTextoOrigenAlarmaC,
                                        out zonaPlano, out zonaTerminalSW,
                                        out idImagenEventoAlarmante);
                                }
                            }
                            break;
                        }

                    case 4: //Flag de ayuda para terminal en recepción
                        break;

                    case 5: //Flag de médico para terminar en recepción
                        break;

                    case 6: //Boton para terminal en recepción
                        break;
                    case 7: //Flag de ayuda y médico para terminal en recepción
                        break;
                    // Case 8 takes the event texts directly from the message's TextoAlarmante
                    // fields and uses the terminal type's image. Cases 1 and 4 to 7 leave every
                    // text empty for the fallbacks below.
                    case 8:
                        {
                            //El evento alamante viene del driver
                            strTextoEventoAlarmanteL = GetParamStr(xmlInfoAlarma, "TextoAlarmanteL");
                            strTextoEventoAlarmanteM = GetParamStr(xmlInfoAlarma, "TextoAlarmanteM");
                            strTextoEventoAlarmanteC = GetParamStr(xmlInfoAlarma, "TextoAlarmanteC");
                            idImagenEventoAlarmante = recursoTerminal.REC_TipoRecurso.IDImagen ?? 0;
                        }
                        break;
                }
            }

            // The image id found above is stored as the notice's origin type; it is still -5 when
            // no case set it.
            aviso.IdTipoRecursoOrigen = idImagenEventoAlarmante;
            // The origin is the resolved child device when one was found, otherwise the terminal.
            aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Recurso, dispositivoAlarma.ID);

            aviso.IDZona = zonaPlano;

            // The hardware's internal alarm id is used both as the notice GUID and as GuidAlarma
            // of the created alarm.
            aviso.GuidAviso = GetParamStr(xmlInfoAlarma, "IDAlarmaInterno");

            // Collects client-zone rows whose zone is the alarm zone or one of its child zones
            // from PLA_LeerZonasHijas. A client reference is attached only when exactly one row
            // matches, so a shared or empty zone gives no client.
            var clienteZonas = conexionBD.VPLA_ClienteZonas.Where(x => ((int?)x.IDZona == aviso.IDZona)
                                                            || conexionBD.PLA_LeerZonasHijas(aviso.IDZona).Where(w => w.IDZona == x.IDZona).Count() != 0).ToList();
            if (clienteZonas.Count == 1)
            {
                idClienteOrigenAviso = (int?)clienteZonas[0].IDCliente;
            }
            if (idClienteOrigenAviso != null)
            {
                aviso.Referencia = new SAActorAviso_Cliente();
                aviso.Referencia.ID = idClienteOrigenAviso.Value;
            }


            // When the software zone differs from the reported one, the software value wins. In
            // the cases that never set zonaTerminalSW it stays 0. For example, case 0 with
            // reported Zona 3 looks up the "NombreLargoZona0" names.
            int numeroZonaTerminal = posicionEntrada.Value;
            if (zonaTerminalSW != posicionEntrada)
            {
                PGLog.LogInfo(string.Format("¡¡¡ Configura el terminal !!!!. La configuración del terminal <{0}> no coincide con la almacenada en la base de datos", recursoTerminal.Descripcion));
                PGLog.LogInfo(string.Format("Terminal <{0}>. Se usa la informacion de la zona configurada en el software", recursoTerminal.Descripcion));
                numeroZonaTerminal = zonaTerminalSW;

            }

            GetNombreZona(recursoTerminal, numeroZonaTerminal, out strTextoZonaTerminalL, out strTextoZonaTerminalM, out strTextoZonaTerminalC);


            if (string.IsNullOrEmpty(strTextoZonaTerminalL))
            {
                PGLog.LogInfo(string.Format("No hay definido un nombre largo para la zona <{0}> del terminal: <{1}>", posicionEntrada, recursoTerminal.Descripcion));
                // The long zone name falls back to the origin device's installed zone, then to the
                // message's TextoZonaL, and finally to " Zona no definida".
                if (dispositivoAlarma.PLA_Zona != null)
                {
                    strTextoZonaTerminalL = dispositivoAlarma.PLA_Zona.Nombre;
                    PGLog.LogInfo("Se va a usar el de la zona de instalación del dispositivo origen de la alarma");
                }
                else
                {
                    strTextoZonaTerminalL = GetParamStr(xmlInfoAlarma, "TextoZonaL");
                    PGLog.LogInfo("Se va a usar el nombre de la zona largo configurado en el terminal");
                }

                if (string.IsNullOrEmpty(strTextoZonaTerminalL))
                {
                    PGLog.LogInfo("Como no hay otra posibilidad de usa <Zona no definida>");
                    strTextoZonaTerminalL = " Zona no definida";
                }
            }


            if (string.IsNullOrEmpty(strTextoZonaTerminalC))
            {
                PGLog.LogInfo(string.Format("No hay definido un nombre corto para la zona <{0}> del terminal: <{1}>", posicionEntrada, recursoTerminal.Descripcion));
                // The short zone name falls back to the message's TextoZonaC, then to the
                // shortened long name. If that result is longer than 12 characters, "No definida"
                // is used instead.
                strTextoZonaTerminalC = GetParamStr(xmlInfoAlarma, "TextoZonaC");
                PGLog.LogInfo("Se va a usar el nombre de la zona corto configurado en el terminal");
                if (string.IsNullOrEmpty(strTextoZonaTerminalC))
                {
                    PGLog.LogInfo("Como no hay otra posibilidad se trata de acortar el nombre largo");
                    strTextoZonaTerminalC = LineaFenbenia.AcortarNombre(strTextoZonaTerminalL);
                    if (strTextoZonaTerminalC.Length > 12)
                    {
                        PGLog.LogInfo("Como el resultado tiene un longitud superior a 12 caracteres se usa <No definida>");
                        strTextoZonaTerminalC = "No definida";
                    }
                }
            }

            if (string.IsNullOrEmpty(strTextoZonaTerminalM))
            {
                PGLog.LogInfo(string.Format("No hay definido un nombre medio para la zona <0> del terminal: <{1}>", posicionEntrada, recursoTerminal.Descripcion));
                PGLog.LogInfo("Se va a usar el nombre de la zona medio configurado en el terminal");
                // The medium zone name falls back to the message's TextoZonaM (whitespace counts
                // as empty), and then to the short name.
                strTextoZonaTerminalM = GetParamStr(xmlInfoAlarma, "TextoZonaM");
                if (string.IsNullOrWhiteSpace(strTextoZonaTerminalM))
                {
                    PGLog.LogInfo("Se va a usar el nombre de la zona corto como medio");
                    strTextoZonaTerminalM = strTextoZonaTerminalC;
                }
            }

            //Ahora ya tenemos toda la información que necesitamos y completamos ya por fin el aviso
            CrearAlarma creacionAlarma = new CrearAlarma();

            // A missing TipoMascara uses the residential mask value, which GetTipoAlarma maps to
            // an alarm type.
            creacionAlarma.TipoAlarma = GetTipoAlarma(GetParamInt(xmlInfoAlarma, "TipoMascara") ?? (int)Sys.NewMascaraTipoAlarma.NewAlarmaResidencial);
            // Each origin text still empty takes the message's TextoAlarmante text of the same
            // size, and then the "Desconocido" default.
            if (string.IsNullOrEmpty(strTextoOrigenAlarmaL))
            {
                PGLog.LogInfo("Se usa el nombre largo configurado en el terminal");
                strTextoOrigenAlarmaL = GetParamStr(xmlInfoAlarma, "TextoAlarmanteL");
                if (string.IsNullOrEmpty(strTextoOrigenAlarmaL))
                {
                    PGLog.LogInfo(string.Format("No esta configurado ningún valor. Se usa la opcion por defecto <0>", strTextoZonaAlarmanteL));
                    strTextoOrigenAlarmaL = strTextoZonaAlarmanteL;
                }
            }

            if (string.IsNullOrEmpty(strTextoOrigenAlarmaM))
            {
                PGLog.LogInfo("Se usa el nombre medio configurado en el terminal");
                strTextoOrigenAlarmaM = GetParamStr(xmlInfoAlarma, "TextoAlarmanteM");
                if (string.IsNullOrEmpty(strTextoOrigenAlarmaM))
                {
                    PGLog.LogInfo(string.Format("No esta configurado ningún valor. Se usa la opcion por defecto <0>", strTextoZonaAlarmanteM));
                    strTextoOrigenAlarmaM = strTextoZonaAlarmanteM;
                }
            }

            if (string.IsNullOrEmpty(strTextoOrigenAlarmaC))
            {
                PGLog.LogInfo("Se usa el nombre corto configurado en el terminal");
                strTextoOrigenAlarmaC = GetParamStr(xmlInfoAlarma, "TextoAlarmanteC");
                if (string.IsNullOrEmpty(strTextoOrigenAlarmaC))
                {
                    PGLog.LogInfo(string.Format("No esta configurado ningún valor. Se usa la opcion por defecto <0>", strTextoZonaAlarmanteC));
                    strTextoOrigenAlarmaC = strTextoZonaAlarmanteC;
                }
            }

            // Doctor and help types get fixed event and origin texts built around the zone name.
            // Every other type, including the combined help-and-doctor type, formats "alarm of
            // origin in zone" with the resource format and builds the short text as "origin.zone".
            switch (creacionAlarma.TipoAlarma)
            {
                case (int)Sys.TiposAlarma.NewAlarmaMedico:
                    strTextoEventoAlarmanteL = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeMedicoEn0, strTextoZonaTerminalL);
                    strTextoEventoAlarmanteM = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(strTextoZonaTerminalL), Properties.Resources.LineaFenbenia_Medico);
                    strTextoEventoAlarmanteC = strTextoEventoAlarmanteM;

                    strTextoOrigenAlarmaL = "Alarma de médico";
                    strTextoOrigenAlarmaM = "Alarma de médico";
                    strTextoOrigenAlarmaC = "Medico";
                    break;
                case (int)Sys.TiposAlarma.NewAlarmaAyuda:
                    strTextoEventoAlarmanteL = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeAyudaEn0, strTextoZonaTerminalL);
                    strTextoEventoAlarmanteM = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(strTextoZonaTerminalL), Properties.Resources.LineaFenbenia_Ayuda);
                    strTextoEventoAlarmanteC = strTextoEventoAlarmanteM;

                    strTextoOrigenAlarmaL = "Alarma de ayuda";
                    strTextoOrigenAlarmaM = "Alarma de ayuda";
                    strTextoOrigenAlarmaC = "Ayuda";
                    break;
                case (int)Sys.TiposAlarma.NewAlarmaAyudaHospital:
                    strTextoEventoAlarmanteL = string.Format(Properties.Resources.LineaFenbenia_AlarmaDeAyudaEn0, strTextoZonaTerminalL);
                    strTextoEventoAlarmanteM = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(strTextoZonaTerminalL), Properties.Resources.LineaFenbenia_Ayuda);
                    strTextoEventoAlarmanteC = strTextoEventoAlarmanteM;

                    strTextoOrigenAlarmaL = "Alarma de ayuda";
                    strTextoOrigenAlarmaM = "Alarma de ayuda";
                    strTextoOrigenAlarmaC = "Ayuda";
                    break;
                default:
                    strTextoEventoAlarmanteL = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, strTextoOrigenAlarmaL, strTextoZonaTerminalL);
                    strTextoEventoAlarmanteM = string.Format(Properties.Resources.LineaVelbevel_AlarmaDe0En1, strTextoOrigenAlarmaM, strTextoZonaTerminalM);
                    strTextoEventoAlarmanteC = string.Format("{0}.{1}", strTextoOrigenAlarmaC, strTextoZonaTerminalC);
                    break;
            }

            creacionAlarma.Aviso = aviso;
            creacionAlarma.LineaOrigen = GUID;
            creacionAlarma.EjecutarAcciones = esTiempoReal;
            // EsRedisparo is true only when Redisparo is exactly 1. SinAudio is true unless Audio
            // is exactly 1, so a missing Audio gives a silent alarm.
            creacionAlarma.EsRedisparo = GetParamInt(xmlInfoAlarma, "Redisparo") == 1;
            creacionAlarma.SinAudio = GetParamInt(xmlInfoAlarma, "Audio") != 1;

            // The long event text serves both as the notice text and as the alarm's long
            // description.
            aviso.Texto = creacionAlarma.DescripcionAlarmaLargo = strTextoEventoAlarmanteL;
            creacionAlarma.DescripcionAlarmaMedio = strTextoEventoAlarmanteM;
            creacionAlarma.DescripcionAlarmaCorto = strTextoEventoAlarmanteC;

            creacionAlarma.DescripcionOrigenLargo = strTextoOrigenAlarmaL;
            creacionAlarma.DescripcionOrigenMedio = strTextoOrigenAlarmaM;
            creacionAlarma.DescripcionOrigenCorto = strTextoOrigenAlarmaC;
            creacionAlarma.NombreZonaLargo = strTextoZonaTerminalL;
            creacionAlarma.NombreZonaMedio = strTextoZonaTerminalM;
            creacionAlarma.NombreZonaCorto = strTextoZonaTerminalC;

            creacionAlarma.IDTerminalOrigen = recursoTerminal.ID;

            // Uses the Extension property, with "200" as the default, to build the sip: address
            // together with _IP.
            string strExtensionOrigen = Extension;
            if (string.IsNullOrEmpty(strExtensionOrigen))
            {
                strExtensionOrigen = "200";
            }

            creacionAlarma.ExtensionOrigen = "sip:" + strExtensionOrigen + "@" + this._IP;
            // The terminal is the only destination resource of the created alarm.
            creacionAlarma.IDRecursosDestino = new List<int>();
            creacionAlarma.IDRecursosDestino.Add(recursoTerminal.ID);
            creacionAlarma.NombreOrigen = dispositivoAlarma.Descripcion;

            creacionAlarma.GuidAlarma = GetParamStr(xmlInfoAlarma, "IDAlarmaInterno");

            creacionAlarma.GUID = Guid.NewGuid();
            //El evento de disparo en el driver lo pasea la estructura especial por eso lo mantenemos en otra variable, pero cuando llega de la alarma ya viene con la GUID por eso lo forzo.
            this._IDAlarmaEsperada = creacionAlarma.GUID;

            // The alarm goes straight to the service's EnviarEvento, not through the server-level
            // EnviarEvento of this class that presence events use.
            this._ControlLineas.Servicio.EnviarEvento(creacionAlarma);
        }

        /// <summary>
        /// Informacion sobre la aceptacion de una alarma
        /// </summary>
        /// <param name="esTiempoReal"></param>
        /// <param name="xmlInfoAlarma"></param>
        /// <param name="fechaEvento"></param>
        /// <param name="conexionBD"></param>
        /// <returns></returns>
        private void ProcesarAceptacionAlarma(bool esTiempoReal, XmlDocument xmlInfoAlarma, DateTime fechaEvento, BD.BDDataContext conexionBD)
        {
            // Loads the terminal's record, if it exists, by this ID.
            BD.REC_Recurso dispositivoEmisor = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == ID);

            string strPrefijoOrigen = "OrigenAceptar";

            // OrigenAceptarTipoArg says where the acceptance came from. Only 0 to 7 is accepted,
            // and a missing or out-of-range value becomes 0, the terminal itself.
            int? tipoTerminalOrigen = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "TipoArg");

            if (tipoTerminalOrigen == null)
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de <OrigenAceptarTipoArg>");
                PGLog.LogInfo("Se le asigna el valor <0>");
                tipoTerminalOrigen = 0;
            }
            else if (tipoTerminalOrigen < 0 || tipoTerminalOrigen > 7)
            {
                PGLog.LogInfo(string.Format("En el nuevo evento (CAMBIO_ALARMA) <OrigenAceptarTipoArg> toma un valor desconocido <{0}> ", tipoTerminalOrigen));
                PGLog.LogInfo("    Se le asigna el valor por defecto <0>");
                tipoTerminalOrigen = 0;
            }

            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.GenerarAceptacion generarAceptacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.GenerarAceptacion();
            generarAceptacion.Aceptacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion();
            DateTime ahora = DateTime.Now;
            // The acceptance time is now for real-time messages and the reported time otherwise,
            // while the reception time is always now.
            generarAceptacion.Aceptacion.FechaAceptacion = esTiempoReal ? ahora : fechaEvento;
            generarAceptacion.Aceptacion.FechaRecepcion = ahora;

            generarAceptacion.Aceptacion.IDTerminal = ID;

            // An external alarm id of 0 is treated as absent, so IDAviso becomes null and the
            // internal GUID must identify the alarm.
            int? idAlarmaAceptadaExterno = GetParamInt(xmlInfoAlarma, "IDAlarmaExterno");
            if (idAlarmaAceptadaExterno != null)
            {
                if (idAlarmaAceptadaExterno == 0)
                {
                    idAlarmaAceptadaExterno = null;
                }
            }

            generarAceptacion.Aceptacion.IDAviso = idAlarmaAceptadaExterno;

            string strGuidAEtendidaInterno = GetParamStr(xmlInfoAlarma, "IDAlarmaInterno");
            if (string.IsNullOrEmpty(strGuidAEtendidaInterno))
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información del identificador de la alarma aceptada asignado por el hardware ");
            }

            generarAceptacion.Aceptacion.GuidAlarma = strGuidAEtendidaInterno;

            // Marked to be queued when nothing is pending to match it.
            generarAceptacion.Aceptacion.EncolarSiNoPendientes = true;

            if (tipoTerminalOrigen != null)
            {
                switch (tipoTerminalOrigen.Value)
                {
                    case 0: //Aceptado desde la propia terminal
                        break;

                    case 1: //Aceptado desde un aparato conectado
                        {
                            // Case 1 records the terminal itself as the medium and takes the
                            // person from ArgIdPersona.
                            generarAceptacion.Aceptacion.IDRecursoMedio = ID;

                            int? idPersonaAceptado = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");
                            generarAceptacion.Aceptacion.IDPersona = idPersonaAceptado;

                            if (idPersonaAceptado == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha aceptado la alarma ");
                            }
                        }
                        break;

                    case 2: //Aceptado desde un dispositivo secundario
                        break;

                    case 3: //Aceptado desde una consola conectada, en este caso llega IP y no hay que generarla
                        {
                            string strIpOrigen = GetParamStr(xmlInfoAlarma, strPrefijoOrigen + "ArgIp");
                            int? IdPersonaAceptado = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");

                            if (string.IsNullOrEmpty(strIpOrigen))
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la aceptacion es una consola pero no se recibe informacion de su direccion");
                            }

                            // The console is found by comparing its configured IP with the
                            // reported one. If none matches, the medium stays unset and only the
                            // person is recorded.
                            BD.REC_Recurso consola = GetConsolaByIP(conexionBD, strIpOrigen);

                            if (consola == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la aceptacion es una consola cuya IP no esta registrada en la base de datos");
                            }
                            else
                            {
                                generarAceptacion.Aceptacion.IDRecursoMedio = consola.ID;
                            }

                            generarAceptacion.Aceptacion.IDPersona = IdPersonaAceptado;

                            if (IdPersonaAceptado == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha aceptado la alarma ");
                            }
                        }
                        break;

                    case 4: //Aceptado desde un periferico
                        {
                            int? posicionPeriferico = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgNodo");
                            int? IdPersonaAceptado = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");

                            // ArgNodo is required here: without it .Value throws, the catch in
                            // ProcesarMensaje logs the error, and no acceptance event is sent.
                            BD.REC_Recurso periferico = GetDispositivoByPosicion(conexionBD, ID, posicionPeriferico.Value);

                            if (periferico == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la aceptación es un periferico que no esta registrado en la base de datos");
                            }
                            else
                            {
                                generarAceptacion.Aceptacion.IDRecursoMedio = periferico.ID;
                            }

                            generarAceptacion.Aceptacion.IDPersona = IdPersonaAceptado;

                            if (IdPersonaAceptado == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha aceptado la alarma ");
                            }
                        }
                        break;

                    case 5: //Tarjeta

                        break;

                    case 6:
                        {
                            //Telefono
                            string strTelefonoOrigen = GetParamStr(xmlInfoAlarma, strPrefijoOrigen + "ArgTelefono");

                            if (string.IsNullOrEmpty(strTelefonoOrigen))
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la aceptación es una teléfono pero no se recibe informacion de su número");
                            }
                            else
                            {
                                // For a phone, both the medium and the accepting person come from
                                // the telephone resource whose number matches the part before any
                                // '@'.
                                BD.REC_Recurso telefono = GetTelefonoByNumero(conexionBD, strTelefonoOrigen);

                                if (telefono != null)
                                {
                                    generarAceptacion.Aceptacion.IDRecursoMedio = telefono.ID;

                                    generarAceptacion.Aceptacion.IDPersona = telefono.IDPersona;
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            //Puesto que generamos un evento tardío lo mandamos directamente
            this._ControlLineas.Servicio.EnviarEvento(generarAceptacion);
        }

        /// <summary>
        /// Atencion de la alarma. Ya dicha alarma no sonará mas
        /// </summary>
        /// <param name="esTiempoReal"></param>
        /// <param name="xmlInfoAlarma"></param>
        /// <param name="fechaEvento"></param>
        /// <param name="conexionBD"></param>
        /// <returns></returns>
        private void ProcesarAtencionAlarma(bool esTiempoReal, XmlDocument xmlInfoAlarma, DateTime fechaEvento, BD.BDDataContext conexionBD)
        {
            // Builds and sends the attention event that ends an alarm. The medium and person come
            // from OrigenFin*, with the same source codes as acceptance: terminal, attached
            // device, secondary device, console by IP, PIN, card or phone. The terminal record
            // must exist, because its ID is read directly.
            GenerarAtencionTerminal atencion = new PAComun.ServicioAlarmas.GenerarAtencionTerminal();
            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencionAux = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
            atencion.Atencion = atencionAux;
            BD.REC_Recurso dispositivoEmisor = conexionBD.REC_Recursos.FirstOrDefault(x => x.ID == ID);

            // IdPresenciaFin links the attention to a presence and is set only when present.
            string strIdPresencia = GetParamStr(xmlInfoAlarma, "IdPresenciaFin");

            if (!string.IsNullOrEmpty(strIdPresencia))
            {
                atencionAux.IdPresenciaFin = strIdPresencia;
            }

            DateTime ahora = DateTime.Now;
            atencionAux.FechaAtencion = esTiempoReal ? ahora : fechaEvento;
            atencionAux.FechaRecepcion = ahora;
            atencionAux.IDTerminal = dispositivoEmisor.ID;

            atencionAux.PuedeSerActividad = false;
            atencionAux.PuedeSerAtencion = true;
            atencionAux.SinRango = false;
            atencionAux.PuedeSerActividad = false;
            atencionAux.PuedeSerAtencion = true;


            // As in acceptance, external id 0 counts as no id.
            int? idAlarmaAtendida = GetParamInt(xmlInfoAlarma, "IDAlarmaExterno");
            if (idAlarmaAtendida != null)
            {
                if (idAlarmaAtendida == 0)
                {
                    idAlarmaAtendida = null;
                }
            }

            atencionAux.IDAviso = idAlarmaAtendida;

            string strGuidAEtendidaInterno = GetParamStr(xmlInfoAlarma, "IDAlarmaInterno");
            if (string.IsNullOrEmpty(strGuidAEtendidaInterno))
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información del identificador de la alarma atendida asignado por el hardware ");
            }

            atencionAux.GuidAlarma = strGuidAEtendidaInterno;

            string strPrefijoOrigen = "OrigenFin";

            // OrigenFinTipoArg selects the source. A missing or out-of-range value becomes 0, so
            // the event is sent in every case.
            int? tipoTerminalOrigen = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "TipoArg");

            if (tipoTerminalOrigen == null)
            {
                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de <OrigenFinTipoArg>");
                PGLog.LogInfo("Se le asigna el valor <0>");
                tipoTerminalOrigen = 0;
            }
            else if (tipoTerminalOrigen < 0 || tipoTerminalOrigen > 7)
            {
                PGLog.LogInfo(string.Format("En el nuevo evento (CAMBIO_ALARMA) <OrigenFinTipoArg> toma un valor desconocido <{0}> ", tipoTerminalOrigen));
                PGLog.LogInfo("    Se le asigna el valor por defecto <0>");
                tipoTerminalOrigen = 0;
            }

            if (tipoTerminalOrigen != null)
            {
                switch (tipoTerminalOrigen.Value)
                {
                    case 0: //Atendida desde la propia terminal
                        // Case 0 records the terminal itself as the medium.
                        atencionAux.IDRecursoMedio = dispositivoEmisor.ID;
                        break;

                    case 1: //Atendida desde un aparato conectado
                        {
                            atencionAux.IDRecursoMedio = ID;

                            int? idPersonaAtendido = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");
                            atencionAux.IDPersona = idPersonaAtendido;

                            if (idPersonaAtendido == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha atendido la alarma ");
                            }
                        }
                        break;

                    case 2: //Atendida desde un dispositivo secundario
                        {
                            int? posicionPeriferico = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgNodo");

                            // For a secondary device that cannot be found, the terminal is
                            // recorded as the medium instead. ArgNodo must be present, because
                            // .Value throws without it.
                            BD.REC_Recurso periferico = GetDispositivoByPosicion(conexionBD, ID, posicionPeriferico.Value);

                            if (periferico == null)
                            {
                                atencionAux.IDRecursoMedio = dispositivoEmisor.ID;
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atención es un periferico que no esta registrado en la base de datos");
                            }
                            else
                            {
                                atencionAux.IDRecursoMedio = periferico.ID;
                            }
                        }
                        break;

                    case 3: //Atendida desde una consola conectada, en este caso llega IP y no hay que generarla
                        {
                            string strIpOrigen = GetParamStr(xmlInfoAlarma, strPrefijoOrigen + "ArgIp");
                            int? IdPersonaAceptado = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");

                            if (string.IsNullOrEmpty(strIpOrigen))
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atención es una consola pero no se recibe informacion de su direccion");
                            }

                            // Console attention: the medium is the console whose configured IP
                            // matches, and the person comes from ArgIdPersona.
                            BD.REC_Recurso consola = GetConsolaByIP(conexionBD, strIpOrigen);

                            if (consola == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atencion es una consola cuya IP no esta registrada en la base de datos");
                            }
                            else
                            {
                                atencionAux.IDRecursoMedio = consola.ID;
                            }

                            atencionAux.IDPersona = IdPersonaAceptado;

                            if (IdPersonaAceptado == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha atendido la alarma ");
                            }
                        }
                        break;

                    case 4: //Atendida con el pin
                        {
                            int? posicionPeriferico = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgNodo");
                            int? IdPersonaAceptado = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");

                            // PIN attention needs ArgNodo; the peripheral found at that bus
                            // position becomes the medium.
                            BD.REC_Recurso periferico = GetDispositivoByPosicion(conexionBD, ID, posicionPeriferico.Value);

                            if (periferico == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atención es un periferico que no esta registrado en la base de datos");
                            }
                            else
                            {
                                atencionAux.IDRecursoMedio = periferico.ID;
                            }

                            atencionAux.IDPersona = IdPersonaAceptado;

                            if (IdPersonaAceptado == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) no se recibe información de la persona que ha atendido la alarma ");
                            }
                        }
                        break;

                    case 5: //Atendida con la tarjeta
                        {
                            int? posicionPeriferico = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgNodo");
                            int? IdPersonaAutendido = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgIdPersona");
                            int? PinLeido = GetParamInt(xmlInfoAlarma, strPrefijoOrigen + "ArgPin");
                            string strTagLeido = GetParamStr(xmlInfoAlarma, strPrefijoOrigen + "ArgTag");

                            BD.REC_Recurso periferico = GetDispositivoByPosicion(conexionBD, ID, posicionPeriferico.Value);

                            if (periferico == null)
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atención es un periferico que no esta registrado en la base de datos");
                            }
                            else
                            {
                                atencionAux.IDRecursoMedio = periferico.ID;
                            }

                            // Card attention records the person only when ArgIdPersona is given.
                            // The log line is written only when no PIN arrived but a tag did.
                            if (IdPersonaAutendido != null)
                            {
                                atencionAux.IDPersona = IdPersonaAutendido;
                            }
                            else if (PinLeido == null && !string.IsNullOrEmpty(strTagLeido))
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen debería indicar el mecanismo usador para la identificación del trabajador pero llega vacio ");
                            }
                        }
                        break;

                    case 6:
                        {
                            //Telefono

                            string strTelefonoOrigen = GetParamStr(xmlInfoAlarma, strPrefijoOrigen + "ArgTelefono");

                            if (string.IsNullOrEmpty(strTelefonoOrigen))
                            {
                                PGLog.LogInfo("En el nuevo evento (CAMBIO_ALARMA) el origen de la atencion es una teléfono pero no se recibe informacion de su número");
                            }
                            else
                            {
                                // Phone attention takes both the medium and the person from the
                                // matching telephone resource.
                                BD.REC_Recurso telefono = GetTelefonoByNumero(conexionBD, strTelefonoOrigen);

                                if (telefono != null)
                                {
                                    atencionAux.IDRecursoMedio = telefono.ID;

                                    atencionAux.IDPersona = telefono.IDPersona;
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }

                //Puesto que generamos evebnto tardío lanzamos ya el evento
                this._ControlLineas.Servicio.EnviarEvento(atencion);
            }
        }

        /// <summary>
        /// Codificacion de una alarma o tarea
        /// </summary>
        /// <param name="esTiempoReal"></param>
        /// <param name="xmlInfoAlarma"></param>
        /// <param name="fechaEvento"></param>
        /// <param name="conexionDatos"></param>
        private void ProcesarCodificacion(bool esTiempoReal, XmlDocument xmlInfoAlarma, DateTime fechaEvento, BD.BDDataContext conexionDatos)
        {
            // Tipo selects whether an alarm or a task was codified; a missing value is treated as
            // 0, an alarm.
            int? intTipoCodificacion = GetParamInt(xmlInfoAlarma, "Tipo");

            if (intTipoCodificacion == null)
            {
                PGLog.LogInfo("En el nuevo evento (CODIFICACION_INTRDUCIDA) no se recibe información sobre si es una codificacion de alarma  de una tarea");
                PGLog.LogInfo("Se va a considerar que es una alarma");

                intTipoCodificacion = 0;
            }

            int? intIDEmpleado = GetParamInt(xmlInfoAlarma, "IDEmpleado");
            int? intIDPaciente = GetParamInt(xmlInfoAlarma, "IDPaciente");
            string strIdCodificacionInterno = GetParamStr(xmlInfoAlarma, "IDInternoCodificacion");
            string strIdPresenciaInterno = GetParamStr(xmlInfoAlarma, "IDInternoPresencia");
            string strIdAlarmaInterno = GetParamStr(xmlInfoAlarma, "IDInternoAlarma");
            int? intIdTareaAlarma = GetParamInt(xmlInfoAlarma, "IDCodificacion");
            int? intTimeCodificacion = GetParamInt(xmlInfoAlarma, "Time");
            DateTime fechaCodificacion = DateTime.Now;
            if (intTimeCodificacion != null)
            {
                // Codification time is Unix seconds and is not converted to local time, unlike the
                // presence timestamps. Without it, the current time is used.
                fechaCodificacion = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(intTimeCodificacion.Value);
            }
            else
            {
                PGLog.LogInfo("En el nuevo evento (CODIFICACION_INTRDUCIDA) no se recibe información sobre la fecha de codificación. Se usa la fecha actual");
            }

            string strCodificacion = GetParamStr(xmlInfoAlarma, "Resultado");

            BD.REC_Recurso dispositivoEmisor = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == ID);

            PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoCodificacionTerminal evento = new PAComun.Clases.NewSistemaCodificaciones.Eventos.NewEventoCodificacionTerminal();

            // Resultado is the codification string parsed by GetMotivosCodificaciones. A null
            // result, from an empty or unparseable string, yields a single codification without
            // any motive.
            List<PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion> motivos = GetMotivosCodificaciones(conexionDatos, strCodificacion);
            if (motivos == null)
            {
                var codificacion = new PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad.SACodificacion();

                evento.Codificaciones.Add(codificacion);

                codificacion.Tipo = (PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad.SACodificacion.TipoElementoCodificado)intTipoCodificacion.Value;

                // IDInternoCodificacion and IDInternoPresencia must be valid GUIDs and IDEmpleado
                // must be present; otherwise Guid.Parse or .Value throws and ProcesarMensaje logs
                // the error.
                codificacion.UUIDInternoCodificacion = Guid.Parse(strIdCodificacionInterno);
                codificacion.IdentificadorQualeto = intIdTareaAlarma ?? 0;

                if (!string.IsNullOrEmpty(strIdAlarmaInterno))
                {
                    codificacion.UUIDInternoAlarma = Guid.Parse(strIdAlarmaInterno);
                }

                codificacion.UUIDInternoPresencia = Guid.Parse(strIdPresenciaInterno);
                codificacion.FechaCodificacion = fechaCodificacion;
                codificacion.IDPersonalCodificador = intIDEmpleado.Value;
                codificacion.IDPaciente = intIDPaciente;

                // Without a terminal record, the codification keeps this ID and has no zone.
                if (dispositivoEmisor == null)
                {
                    codificacion.IDTerminal = ID;
                    codificacion.IDZona = null;
                }
                else
                {
                    codificacion.IDTerminal = dispositivoEmisor.ID;
                    codificacion.IDZona = dispositivoEmisor.IDZona;
                }

                this._ControlLineas.Servicio.EnviarEvento(evento);
            }
            else
            {
                // One codification is created for each parsed motive; all share the same ids, time
                // and people and are sent in a single event.
                foreach (var motivo in motivos)
                {
                    var codificacion = new PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad.SACodificacion();

                    evento.Codificaciones.Add(codificacion);

                    codificacion.Tipo = (PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad.SACodificacion.TipoElementoCodificado)intTipoCodificacion.Value;

                    codificacion.UUIDInternoCodificacion = Guid.Parse(strIdCodificacionInterno);
                    codificacion.IdentificadorQualeto = intIdTareaAlarma ?? 0;

                    if (!string.IsNullOrEmpty(strIdAlarmaInterno))
                    {
                        codificacion.UUIDInternoAlarma = Guid.Parse(strIdAlarmaInterno);
                    }

                    codificacion.UUIDInternoPresencia = Guid.Parse(strIdPresenciaInterno);
                    codificacion.FechaCodificacion = fechaCodificacion;
                    codificacion.IDPersonalCodificador = intIDEmpleado.Value;
                    codificacion.IDPaciente = intIDPaciente;
                    if (!string.IsNullOrEmpty(motivo.Observaciones))
                    {
                        // Observations of the form "[note]rest" are split: "[abc]def" gives
                        // NotaDeVoz "abc" and Observaciones "def", while "[abc]" leaves
                        // Observaciones empty. Without a closing bracket, or without a leading
                        // one, the whole text is kept as observations.
                        if (motivo.Observaciones[0] == '[')
                        {
                            int indexDelimitador = motivo.Observaciones.LastIndexOf(']');
                            if (indexDelimitador != -1)
                            {
                                codificacion.NotaDeVoz = motivo.Observaciones.Substring(1, indexDelimitador - 1);
                                if (motivo.Observaciones.Length > indexDelimitador)
                                {
                                    codificacion.Observaciones = motivo.Observaciones.Substring(indexDelimitador + 1);
                                }
                            }

                            else
                            {
                                codificacion.Observaciones = motivo.Observaciones;
                            }
                        }
                        else
                        {
                            codificacion.Observaciones = motivo.Observaciones;
                        }
                    }

                    if (dispositivoEmisor == null)
                    {
                        codificacion.IDTerminal = ID;
                        codificacion.IDZona = null;
                    }
                    else
                    {
                        codificacion.IDTerminal = dispositivoEmisor.ID;
                        codificacion.IDZona = dispositivoEmisor.IDZona;
                    }

                    codificacion.MotivoCodificacion = motivo;
                }

                this._ControlLineas.Servicio.EnviarEvento(evento);
            }
        }

        /// <summary>
        /// Loads a motive by id from SBA_TipoMotivoAccions and converts it with DeBD for the
        /// codification use. It returns null for an unknown id, which makes the caller reject the
        /// whole string.
        /// </summary>
        private PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion GetMotivoCodificacion(BD.BDDataContext conexionBD, int idMotivo)
        {
            BD.SBA_TipoMotivoAccion motivoBD = conexionBD.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == idMotivo);

            if (motivoBD == null)
            {
                return null;
            }

            return PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion.DeBD(motivoBD, new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.UsoDelTipoMotivoAccion(PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.UsoDelTipoMotivoAccion.UsoDelTipo.Codificacion), true);
        }

        /// <summary>
        /// Parses a codification string of items separated by ';', each an id with an optional
        /// '=value'. A motive id opens a motive; parameter ids, offset by NewParametroCodificacion,
        /// set values on it; after a list parameter, ids offset by NewItemLista add entries. An id
        /// that fits the current context is retried as the next level up. Any malformed item or
        /// unknown motive makes the whole result null.
        /// </summary>
        private List<PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion> GetMotivosCodificaciones(BD.BDDataContext conexionBD, string infoCodificacion)
        {
            if (string.IsNullOrEmpty(infoCodificacion))
            {
                return null;
            }

            List<PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion> resultado = new List<PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion>();

            PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion codificacionActual = null;
            PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionLista parametroListaActual = null;

            // Empty items are dropped, so "5;;7" is read as two items.
            string[] items = infoCodificacion.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < items.Count(); ++i)
            {
                string[] item = items[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                // "a=b=c" splits into three parts and rejects the whole string, whereas "5="
                // splits into one part and is read as the bare id 5.
                if (item.Count() > 2)
                {
                    //Esto no vale
                    return null;
                }

                int idItem;
                if (!int.TryParse(item[0], out idItem))
                {
                    //No es un ID
                    return null;
                }

                // The loop re-examines the same item after resetting the current list or motive,
                // until one level accepts it or a motive lookup fails.
                while (true)
                {
                    // With no current motive, the item must be a motive id. Its optional value
                    // becomes the motive's observations, and the motive is added to the result.
                    if (codificacionActual == null)
                    {
                        codificacionActual = GetMotivoCodificacion(conexionBD, idItem);

                        if (codificacionActual == null)
                        {
                            return null;
                        }

                        if (item.Count() == 2)
                        {
                            codificacionActual.Observaciones = item[1];
                        }

                        resultado.Add(codificacionActual);
                        break;
                    }

                    if (parametroListaActual == null)
                    {
                        // With P the NewParametroCodificacion offset, item "P+3=hello" selects
                        // parameter 3 of the current motive. No such parameter closes the motive,
                        // and the loop retries the item as a new motive id.
                        PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion parametroActual = codificacionActual.ListaParametros.FirstOrDefault(x => x.ID + (int)Sys.NewItemsCodificacion.NewParametroCodificacion == idItem);
                        if (parametroActual == null)
                        {
                            codificacionActual = null;
                            continue;
                        }

                        if (parametroActual is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionTexto)
                        {
                            // Text and numeric parameters without '=value' are ignored, and the
                            // item is consumed.
                            if (item.Count() != 2)
                            {
                                break;
                            }

                            parametroActual.Valor = item[1];
                        }
                        else if (parametroActual is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionNumerico)
                        {
                            if (item.Count() != 2)
                            {
                                break;
                            }

                            // A value with '.' is parsed as a double after swapping the dot for
                            // the current culture's decimal separator.
                            // NumberStyles.AllowDecimalPoint allows no sign, so negative values
                            // fail and leave the parameter unset.
                            if (item[1].Contains("."))
                            {
                                //Se trata de un double
                                System.Globalization.NumberFormatInfo numberFormat = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                                item[1] = item[1].Replace(".", numberFormat.NumberDecimalSeparator);
                                double valor = 0;
                                if (!double.TryParse(item[1], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out valor))
                                {
                                    break;
                                }

                                parametroActual.Valor = valor;
                            }
                            else
                            {
                                var valor = 0;
                                if (!int.TryParse(item[1], out valor))
                                {
                                    break;
                                }

                                parametroActual.Valor = valor;
                            }
                        }

                        else if (parametroActual is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionCheck)
                        {
                            bool valor = false;
                            if (item.Count() == 2 && !string.IsNullOrEmpty(item[1]))
                            {
                                // A check parameter is true only for the value "1"; any other
                                // value, or none, gives false.
                                valor = item[1] == "1";
                            }

                            parametroActual.Valor = valor;
                        }

                        else if (parametroActual is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionLista)
                        {
                            // A list parameter becomes current and its existing entries are
                            // cleared. When its Valor is null, the first list item creates a new
                            // list.
                            parametroListaActual = parametroActual as PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionLista;

                            if (parametroListaActual.Valor == null)
                            {
                                break;
                            }

                            ((List<int>)parametroListaActual.Valor).Clear();
                        }
                        else
                        {
                            continue;
                        }

                        break;
                    }

                    // With a current list, the item is accepted as an entry when a list value's ID
                    // plus NewItemLista equals it. The stored value is the item minus that offset.
                    // Otherwise the list is closed and the item is retried as a parameter.
                    PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionLista confCodificacionLista = (PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionLista)parametroListaActual.ConfiguracionParametro;

                    if (confCodificacionLista.ListaValores.FirstOrDefault(x => x.ID + (int)Sys.NewItemsCodificacion.NewItemLista == idItem) == null)
                    {
                        parametroListaActual = null;
                    }
                    else
                    {
                        if (parametroListaActual.Valor == null)
                        {
                            parametroListaActual.Valor = new List<int>();
                        }

                        ((List<int>)parametroListaActual.Valor).Add(idItem - (int)Sys.NewItemsCodificacion.NewItemLista);

                        break;
                    }
                }
            }

            return resultado;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="direccionIP"></param>
        /// <returns></returns>
        private BD.REC_Recurso GetConsolaByIP(BD.BDDataContext conexionDatos, string direccionIP)
        {
            // Scans every resource of type NX0103 and compares the IP in its NX0418 configuration
            // with the given address, returning the first match or null.
            List<BD.REC_Recurso> consolasCliente = conexionDatos.REC_Recursos.Where(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.NewNX0103).ToList();

            foreach (BD.REC_Recurso consola in consolasCliente)
            {

                NX0418 configConsola = (NX0418)consola.LeerConfiguracion();

                if (configConsola != null && configConsola.IP == direccionIP)
                {
                    return consola;
                }

            }


            return null;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="numeroTelefono"></param>
        /// <returns></returns>
        private BD.REC_Recurso GetTelefonoByNumero(BD.BDDataContext conexionDatos, string numeroTelefono)
        {
            //Quitamos lo que va tras la arroba
            int posicionDelimitador = numeroTelefono.IndexOf('@');
            // Anything from '@' onwards is removed, so "2001@host" is compared as "2001".
            if (posicionDelimitador != -1)
            {
                numeroTelefono = numeroTelefono.Substring(0, posicionDelimitador);
            }

            // Returns the first Telefono resource whose Dispositivo_Telefonico configuration has
            // exactly this number, or null.
            List<BD.REC_Recurso> dispositivosTelefono = conexionDatos.REC_Recursos.Where(x => x.IDTipoRecurso == (int)Sys.NewTiposRecursos.Telefono).ToList();

            foreach (BD.REC_Recurso telefono in dispositivosTelefono)
            {
                Dispositivo_Telefonico configTelefono = (Dispositivo_Telefonico)telefono.LeerConfiguracion();

                if (configTelefono != null && configTelefono.Telefono == numeroTelefono)
                {
                    return telefono;
                }
            }


            return null;
        }

        /// <summary>
        /// Resolves a bus position for a terminal record: a null terminal gives null, position 0
        /// gives the terminal itself, and any other position goes to the id-based overload.
        /// </summary>
        private BD.REC_Recurso GetDispositivoByPosicion(BD.BDDataContext conexionDatos, BD.REC_Recurso terminal, int posicionBus)
        {
            if (terminal == null)
            {
                return null;
            }

            if (posicionBus == 0)
            {
                //Es la propia terminal
                return terminal;
            }

            return GetDispositivoByPosicion(conexionDatos, terminal.ID, posicionBus);
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="idTerminal"></param>
        /// <param name="posicionBus"></param>
        /// <returns></returns>
        private BD.REC_Recurso GetDispositivoByPosicion(BD.BDDataContext conexionDatos, int idTerminal, int posicionBus)
        {
            // Position 0 reloads the terminal by id. Other positions search the children for the
            // first one with that bus position, or return null.
            const int noPosicion = 0;

            if (posicionBus == noPosicion)
            {
                //Es la propia terminal
                return conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal);
            }

            BD.REC_Recurso consultaDispostivo = null;

            //Buscamos el dispositivo que ha generado la alarma
            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == IDTerminalPadre).ToList();

            const int noDispostivoBus = -1;
            foreach (BD.REC_Recurso recurso in recursos)
            {
                int posicionBusEnRecurso = GetPosicionDispositivo(recurso);
                if (noDispostivoBus != posicionBusEnRecurso && posicionBus == posicionBusEnRecurso)
                {
                    consultaDispostivo = recurso;
                    break;
                }
            }

            return consultaDispostivo;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexiondatos"></param>
        /// <param name="PIN"></param>
        /// <returns></returns>
        private BD.PAC_Persona GetPersonaByPin(BD.BDDataContext conexiondatos, int PIN)
        {
            // The PIN is padded to four digits before comparing, so 42 matches a stored "0042".
            string strPin = PIN.ToString("D4"); //La tarjeta no usa porque el PIN se puede meter mediante el teclado.
            BD.PAC_Persona persona = conexiondatos.PAC_Personas.FirstOrDefault(x => x.PIN == strPin);

            return persona;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="PIN"></param>
        /// <returns></returns>
        private int? GetIdPersonaByPin(BD.BDDataContext conexionDatos, int PIN)
        {
            // Returns the id of the person with that padded PIN, or null.
            BD.PAC_Persona persona = GetPersonaByPin(conexionDatos, PIN);

            if (persona == null)
            {
                return null;
            }

            return persona.ID;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="codigoTarjeta"></param>
        /// <returns></returns>
        private int? GetIdPersonaByCodigoTarjeta(BD.BDDataContext conexionDatos, string codigoTarjeta)
        {
            // Card codes are compared case-insensitively by upper-casing both sides.
            BD.VREC_Persona_Tarjeta personaTarjeta = conexionDatos.VREC_Persona_Tarjetas.FirstOrDefault(x => x.Codigo.ToUpper() == codigoTarjeta.ToUpper());
            if (personaTarjeta == null)
            {
                return null;
            }

            return personaTarjeta.IDPersona;
        }

        /// <summary>
        /// Gerstion de conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="codigoTarjeta"></param>
        /// <returns></returns>
        private BD.PAC_Persona GetPersonaByCodigoTarjeta(BD.BDDataContext conexionDatos, string codigoTarjeta)
        {
            // Returns the person for a card code in two steps, first the id from the card view and
            // then the person record, or null if either is missing.
            int? idPersona = GetIdPersonaByCodigoTarjeta(conexionDatos, codigoTarjeta);
            if (idPersona == null)
            {
                return null;
            }

            return conexionDatos.PAC_Personas.FirstOrDefault(x => x.ID == idPersona);
        }

        /// <summary>
        /// Gerstion de conocimiento.
        /// </summary>
        /// <param name="mascaraTipoAlarma"></param>
        /// <returns></returns>
        private int GetTipoAlarma(int mascaraTipoAlarma)
        {
            // Decodes the alarm type mask. Doctor plus help gives NewAlarmaAyudaMedico; doctor
            // alone gives NewAlarmaMedico; help alone gives NewAlarmaAyudaHospital; the button bit
            // alone gives NewAlarmaHospital; and no known bit gives NewAlarmaResidencial. The
            // doctor bit is tested first, so it takes precedence over the button bit.
            if ((mascaraTipoAlarma & (int)Sys.MascaraTipoAlarma.Medico) != 0)
            {
                if ((mascaraTipoAlarma & (int)Sys.MascaraTipoAlarma.Ayuda) != 0)
                {
                    //Ayuda y medico
                    return (int)Sys.TiposAlarma.NewAlarmaAyudaMedico;
                }
                else
                {
                    //Solo medico
                    return (int)Sys.TiposAlarma.NewAlarmaMedico;
                }
            }
            else
            {
                if ((mascaraTipoAlarma & (int)Sys.MascaraTipoAlarma.Ayuda) != 0)
                {
                    return (int)Sys.TiposAlarma.NewAlarmaAyudaHospital;
                }
                else if ((mascaraTipoAlarma & (int)Sys.MascaraTipoAlarma.Boton) != 0)
                {
                    return (int)Sys.TiposAlarma.NewAlarmaHospital;
                }
                else //Residencial
                {
                    return (int)Sys.TiposAlarma.NewAlarmaResidencial;
                }
            }
        }

        /// <summary>
        /// Gestion conocimiento
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="idTerminal"></param>
        /// <param name="posicionBus"></param>
        /// <returns></returns>
        private BD.REC_Recurso GetRecursoByPosicion(BD.BDDataContext conexionDatos, int idTerminal, int posicionBus)
        {
            // Returns the first child of idTerminal whose bus position equals posicionBus, or
            // null. There is no special case for 0, so position 0 matches only a child configured
            // with that position.
            const int noDispostivoBus = -1;

            List<BD.REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x => x.IDRecursoPadre == idTerminal).ToList();
            foreach (BD.REC_Recurso recurso in recursos)
            {
                int posicionBusEnRecurso = GetPosicionDispositivo(recurso);
                if (noDispostivoBus != posicionBusEnRecurso && posicionBus == posicionBusEnRecurso)
                {
                    return recurso;
                }
            }

            return null;
        }

        #endregion

        #region Alarma y tareas en terminal
        /// <summary>
        /// Message ids for the codification queue kept on the terminal: clear all tasks or alarms,
        /// add one, or remove one that has been codified.
        /// </summary>
        private string DeleteTareasCodificar = "BORRAR_TAREAS_CODIFICAR";
        private string DeleteAlarmasCodificar = "BORRAR_ALARMAS_CODIFICAR";
        private string NuevaAlarma = "NUEVA_ALARMA_CODIFICAR";
        private string nuevaTarea = "NUEVA_TAREA_CODIFICAR";
        private String EliminarAlarma = "ALARMA_CODIFICADA";
        private String EliminarTarea = "TAREA_CODIFICADA";

        /// <summary>
        /// Sends an event through the server, with this line's service as the sender; presence
        /// events use this path.
        /// </summary>
        private void EnviarEvento(PGEvento evento)
        {
            _ControlLineas.Servicio.Servidor.EnviarEvento(this._ControlLineas.Servicio, evento);
        }

        /// <summary>
        /// Envia a recargar la configuracion.
        /// </summary>
        public virtual void RecargarConfiguracion()
        {
            // Asks the terminal to reload its configuration with a RECARGARCFG message that has no
            // parameters.
            XmlDocument dRecargarCFG = CrearMensaje("RECARGARCFG");
            EnviarMensaje(dRecargarCFG);
        }

        /// <summary>
        /// UDP frames are discarded by this override, so the base handling does not run for them.
        /// </summary>
        public override void OnTramaUDP(byte[] b)
        {
        }

        #endregion

        #region Tareas y alarmas codificables
        /// <summary>
        /// Borra las tareas a codificar del terminal
        /// </summary>
        public virtual void InicializarTareasCodificar()
        {
            // Sends the command that empties the terminal's list of tasks waiting to be codified.
            XmlDocument xmlRespuesta = CrearMensaje(DeleteTareasCodificar);
            EnviarMensaje(xmlRespuesta);
        }

        /// <summary>
        /// Borra las alarmas a codificar del terminal
        /// </summary>
        public virtual void InicializarAlarmasCodificar()
        {
            // Sends the command that empties the terminal's list of alarms waiting to be codified.
            XmlDocument xmlRespuesta = CrearMensaje(DeleteAlarmasCodificar);
            EnviarMensaje(xmlRespuesta);
        }
        
        /// <summary>
        /// Queues one alarm for codification on the terminal. Time is the seconds from the epoch to
        /// FechaGeneracion, cast to int, with no time zone conversion. MotivoDefecto is always 0.
        /// IDTrabajador lists each worker id once followed by ';', so workers 4, 7, 4 are sent as
        /// "4;7;".
        /// </summary>
        public virtual void SetAlarmaCodificar(AlarmaCodificar alarma)
        {
            XmlDocument xmlRespuesta = CrearMensaje(NuevaAlarma);
            SetParamInt(xmlRespuesta, "ID", alarma.Identificador);
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            SetParamInt(xmlRespuesta, "Time", (int)(alarma.FechaGeneracion - dateTime).TotalSeconds);
            SetParamInt(xmlRespuesta, "MotivoDefecto", 0);
            SetParamInt(xmlRespuesta, "PacienteDefecto", alarma.IdCliente);

            if (!string.IsNullOrEmpty(alarma.GuidAlarma))
            {
                SetParamStr(xmlRespuesta, "IDAlarmaInterno", alarma.GuidAlarma);
            }
            string Trabajadores = "";
            foreach (var tr in alarma.Trabajadores.Distinct())
            {
                Trabajadores += tr.ToString() + ";";
            }
            SetParamStr(xmlRespuesta, "IDTrabajador", Trabajadores);
            SetParamStr(xmlRespuesta, "Descriptor", alarma.Texto);
            EnviarMensaje(xmlRespuesta);
        }
        /// <summary>
        /// Queues one task for codification: the task type goes in Flags, and the default motive
        /// and its configuration go in MotivoDefecto and ResultadoDefecto. Time and workers are
        /// encoded as for alarms.
        /// </summary>
        public virtual void SetTareaCodificar(TareaCodificar tarea)
        {
            XmlDocument xmlRespuesta = CrearMensaje(nuevaTarea);
            SetParamInt(xmlRespuesta, "ID", tarea.Identificador);
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            SetParamInt(xmlRespuesta, "Time", (int)(tarea.FechaGeneracion - dateTime).TotalSeconds);
            SetParamInt(xmlRespuesta, "Flags", tarea.IdTipo);
            SetParamInt(xmlRespuesta, "PacienteDefecto", tarea.IdCliente);

            SetParamStr(xmlRespuesta, "Descriptor", tarea.Texto);

            string Trabajadores = "";
            foreach (var tr in tarea.Trabajadores.Distinct())
            {
                Trabajadores += tr.ToString() + ";";
            }
            SetParamStr(xmlRespuesta, "IDTrabajador", Trabajadores);

            SetParamInt(xmlRespuesta, "MotivoDefecto", tarea.IdMotivo);
            SetParamStr(xmlRespuesta, "ResultadoDefecto", tarea.ConfiguracionMotivo);

            EnviarMensaje(xmlRespuesta);
        }

        /// <summary>
        /// Removes one alarm from the terminal's codification list, identified only by its
        /// Identificador.
        /// </summary>
        public virtual void EliminarAlarmaCodificar(AlarmaCodificar alarma)
        {
            XmlDocument eliminarAlarma = CrearMensaje(EliminarAlarma);
            SetParamInt(eliminarAlarma, "ID", alarma.Identificador);

            EnviarMensaje(eliminarAlarma);
        }

        /// <summary>
        /// Removes one task from the terminal's codification list by Identificador.
        /// </summary>
        public virtual void EliminarTareaCodificar(TareaCodificar tarea)
        {
            XmlDocument eliminarTarea = CrearMensaje(EliminarTarea);
            SetParamInt(eliminarTarea, "ID", tarea.Identificador);
            EnviarMensaje(eliminarTarea);
        }
        /// <summary>
        /// Rebuilds the terminal's codification queues. Both lists are cleared first, so re-sent
        /// items do not pile up on old ones, and then every alarm and task the service holds for
        /// this terminal is sent again.
        /// </summary>
        protected override void ComunicacionEstablecida()
        {
            //Siempre que recibamos una actualizacion de la comunicacion enviaremos a programar las alarmas y tareas
            //Eliinar tareas
            //Eliminar alarmas

            InicializarAlarmasCodificar();
            InicializarTareasCodificar();

            foreach (var alarma in this._ControlLineas.Servicio.GetAlarmasByIdTerminal(this.ID))
            {
                SetAlarmaCodificar(alarma);
            }

            foreach (var tarea in this._ControlLineas.Servicio.GetTareasByIdTerminal(this.ID))
            {
                SetTareaCodificar(tarea);
            }
        }

        #endregion

        #region Historico

        /// <summary>
        /// Ids of the history question and cancellation messages. _PeticionesHistorico keeps the
        /// questions in progress, so replies can find them by IdPeticion until
        /// FinalizadoProcesamientoPeticionHistorico removes them.
        /// </summary>
        private const string PeticionHistorico = "HISTORICO_PREGUNTA";
        private const string CancelarPeticionHistorico = "HISTORICO_CANCELAR";
        private List<PeticionHistorico> _PeticionesHistorico = new List<PeticionHistorico>();

        /// <summary>
        /// Handles a history question. Only Tipo 1 to 4 is accepted. Types 1 and 3 cover today to
        /// tomorrow, and types 2 and 4 cover yesterday to today. The request is stored before
        /// ProcesarPeticion runs, so the reply methods of this class can find it by IdPeticion.
        /// </summary>
        private void ProcesarPeticicionHistorico(XmlDocument xmlInfoPeticion)
        {
            PeticionHistorico peticion = new PeticionHistorico();

            peticion.IdPeticion = GetParamStr(xmlInfoPeticion, "IDInternoPregunta");

            peticion.IdPaciente = GetParamInt(xmlInfoPeticion, "IDPaciente") ?? 0;
            peticion.IdTerminal = ID;

            peticion.TipoPeticion = GetParamInt(xmlInfoPeticion, "Tipo") ?? 0;
            peticion.IdTrabajador = GetParamInt(xmlInfoPeticion, "IDPersonal") ?? 0;

            peticion.Servidor = _ControlLineas.Servicio.Servidor;
            peticion.ServicioTelefonia = _ControlLineas.Servicio;

            if (peticion.TipoPeticion < 1 || peticion.TipoPeticion > 4)
            {
                PGLog.LogInfo(string.Format("Se ha recibido un tipo de consulta al historico desconocido <{0}>", peticion.TipoPeticion));
                return;
            }

            if (peticion.TipoPeticion == 1 || peticion.TipoPeticion == 3)
            {
                peticion.FechaInicioPeriodo = DateTime.Today;
                peticion.FechaFinPeriodo = peticion.FechaInicioPeriodo.AddDays(1);
            }
            else
            {
                peticion.FechaFinPeriodo = DateTime.Today;
                peticion.FechaInicioPeriodo = peticion.FechaFinPeriodo.AddDays(-1);
            }

            this._PeticionesHistorico.Add(peticion);

            peticion.ProcesarPeticion();
        }

        /// <summary>
        /// Cancels a tracked question; an unknown id is ignored. The request stays in the list
        /// until completion removes it.
        /// </summary>
        private void ProcesarCancelacionPeticionHistorico(XmlDocument xmlInfoCancelacion)
        {
            string idPeticion = GetParamStr(xmlInfoCancelacion, "IDInternoPregunta");

            PeticionHistorico peticion = this._PeticionesHistorico.FirstOrDefault(x => x.IdPeticion == idPeticion);

            if (peticion == null)
            {
                return;
            }

            peticion.CancelarPeticion();
        }

        /// <summary>
        /// Removes every tracked question with this id, so duplicate ids are all dropped at once.
        /// </summary>
        public void FinalizadoProcesamientoPeticionHistorico(string idPeticion)
        {
            this._PeticionesHistorico.RemoveAll(x => x.IdPeticion == idPeticion);
        }

        /// <summary>
        /// Sends the "No se han encontrado registros" reply. The question must still be tracked,
        /// because its titles are read without a null check.
        /// </summary>
        public void NotificarNoInformacionPeticionHistorico(string idPeticion)
        {
            PeticionHistorico peticion = this._PeticionesHistorico.FirstOrDefault(x => x.IdPeticion == idPeticion);

            XmlDocument RespuestaXmlDoc = CrearMensaje("HISTORICO_RESPUESTA");

            SetParamStr(RespuestaXmlDoc, "IDInternoPregunta", peticion.IdPeticion);
            SetParamStr(RespuestaXmlDoc, "Titulo1LA", peticion.GetTituloPrincipal());
            SetParamStr(RespuestaXmlDoc, "Titulo2", peticion.GetTituloSecundario());
            SetParamStr(RespuestaXmlDoc, "Titulo1LB", "No se han encontrado registros");

            EnviarMensaje(RespuestaXmlDoc);
        }

        /// <summary>
        /// Sends one alarm row of a history reply. Contador numbers the rows, and row 1 also
        /// carries the titles. For a patient question the row shows motive and date. Otherwise it
        /// shows time plus motive, and the patient, where the time is FechaDisparo without its
        /// first ten characters. The detail lines use keys P{row}_{n} and V{row}_{n}: with row 2
        /// and two parameters, P2_1 is PACIENTE, P2_3 and P2_4 the parameters, and P2_10
        /// OBSERVACIONES.
        /// </summary>
        public void EnviarInformacionAlarma(EventoInformacionAlarma informacionAlarma)
        {
            PeticionHistorico peticion = this._PeticionesHistorico.FirstOrDefault(x => x.IdPeticion == informacionAlarma.IdPeticion);

            if (peticion == null)
            {
                return;
            }

            XmlDocument RespuestaXmlDoc = CrearMensaje("HISTORICO_RESPUESTA");
            SetParamStr(RespuestaXmlDoc, "IDInternoPregunta", peticion.IdPeticion);

            if (informacionAlarma.Contador == 1)
            {
                SetParamStr(RespuestaXmlDoc, "Titulo1LA", peticion.GetTituloPrincipal());
                if (peticion.IdPaciente != 0)
                {
                    SetParamStr(RespuestaXmlDoc, "Titulo1LB", string.Format("Paciente: {0}", informacionAlarma.Paciente));
                }
                else
                {
                    SetParamStr(RespuestaXmlDoc, "Titulo1LB", "");
                }
                SetParamStr(RespuestaXmlDoc, "Titulo2", peticion.GetTituloSecundario());
            }

            if (peticion.IdPaciente != 0)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("LA{0}", informacionAlarma.Contador), informacionAlarma.Motivo);
                SetParamStr(RespuestaXmlDoc, string.Format("LB{0}", informacionAlarma.Contador), informacionAlarma.FechaDisparo);
            }
            else
            {
                string solohora = informacionAlarma.FechaDisparo.Substring(10);

                SetParamStr(RespuestaXmlDoc, string.Format("LA{0}", informacionAlarma.Contador), string.Format("{0} {1}", solohora, informacionAlarma.Motivo));
                SetParamStr(RespuestaXmlDoc, string.Format("LB{0}", informacionAlarma.Contador), informacionAlarma.Paciente);
            }

            if (informacionAlarma.IdImagenMotivo.HasValue)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("IDMotivo{0}", informacionAlarma.Contador), informacionAlarma.IdImagenMotivo.Value.ToString());
            }

            int lineasDescripcion = 1;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "PACIENTE");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.Paciente);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "MOTIVO");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.Motivo);
            lineasDescripcion++;

            // NombreParametros is indexed in step with ValorParametros, so it needs at least as
            // many entries.
            for (int i = 0; i < (informacionAlarma.ValorParametros?.Count() ?? 0); ++i)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.NombreParametros[i].ToUpper());
                SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.ValorParametros[i]);
                lineasDescripcion++;
            }

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "SE AVISA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.FechaDisparo);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "SE ACEPTADA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.FechaAceptacion);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "SE ATENDIDA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.FechaAtencion);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "SE CODIFICA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.FechaCodificacion);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "TRABAJADOR");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.Trabajador);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionAlarma.Contador, lineasDescripcion), "OBSERVACIONES");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionAlarma.Contador, lineasDescripcion), informacionAlarma.Observaciones);
            lineasDescripcion++;

            EnviarMensaje(RespuestaXmlDoc);
        }

        /// <summary>
        /// Task version of the history row. The layout matches the alarm row, but without the
        /// accepted and attended lines, so with two parameters the last key of row 2 is P2_8
        /// (OBSERVACIONES).
        /// </summary>
        public void EnviarInformacionTarea(EventoInformacionTarea informacionTarea)
        {
            PeticionHistorico peticion = this._PeticionesHistorico.FirstOrDefault(x => x.IdPeticion == informacionTarea.IdPeticion);

            if (peticion == null)
            {
                return;
            }

            XmlDocument RespuestaXmlDoc = CrearMensaje("HISTORICO_RESPUESTA");
            SetParamStr(RespuestaXmlDoc, "IDInternoPregunta", peticion.IdPeticion);
            if (informacionTarea.Contador == 1)
            {
                SetParamStr(RespuestaXmlDoc, "Titulo1LA", peticion.GetTituloPrincipal());
                if (peticion.IdPaciente != 0)
                {
                    SetParamStr(RespuestaXmlDoc, "Titulo1LB", string.Format("Paciente: {0}", informacionTarea.Paciente));
                }
                else
                {
                    SetParamStr(RespuestaXmlDoc, "Titulo1LB", "");
                }
                SetParamStr(RespuestaXmlDoc, "Titulo2", peticion.GetTituloSecundario());
            }

            if (peticion.IdPaciente != 0)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("LA{0}", informacionTarea.Contador), informacionTarea.Motivo);
                SetParamStr(RespuestaXmlDoc, string.Format("LB{0}", informacionTarea.Contador), informacionTarea.FechaDisparo);
            }
            else
            {
                string solohora = informacionTarea.FechaDisparo.Substring(10);

                SetParamStr(RespuestaXmlDoc, string.Format("LA{0}", informacionTarea.Contador), string.Format("{0} {1}", solohora, informacionTarea.Motivo));
                SetParamStr(RespuestaXmlDoc, string.Format("LB{0}", informacionTarea.Contador), informacionTarea.Paciente);
            }

            if (informacionTarea.IdImagenMotivo.HasValue)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("IDMotivo{0}", informacionTarea.Contador), informacionTarea.IdImagenMotivo.Value.ToString());
            }

            int lineasDescripcion = 1;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "PACIENTE");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.Paciente);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "MOTIVO");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.Motivo);
            lineasDescripcion++;

            for (int i = 0; i < (informacionTarea.ValorParametros?.Count() ?? 0); ++i)
            {
                SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.NombreParametros[i].ToUpper());
                SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.ValorParametros[i]);
                lineasDescripcion++;
            }

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "SE AVISA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.FechaDisparo);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "SE CODIFICA");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.FechaCodificacion);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "TRABAJADOR");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.Trabajador);
            lineasDescripcion++;

            SetParamStr(RespuestaXmlDoc, string.Format("P{0}_{1}", informacionTarea.Contador, lineasDescripcion), "OBSERVACIONES");
            SetParamStr(RespuestaXmlDoc, string.Format("V{0}_{1}", informacionTarea.Contador, lineasDescripcion), informacionTarea.Observaciones);
            lineasDescripcion++;

            EnviarMensaje(RespuestaXmlDoc);
        }

        #endregion

        #region Enviar notificacion acceso desde la mobil

        /// <summary>
        /// Tells the terminal that a worker has signed in from the mobile app; SoloInicioSesion is
        /// sent as "1" or "0".
        /// </summary>
        public void NotificarAcceso(int idTrabajador, bool SoloInicioSesion)
        {
            XmlDocument eventoAVisa = CrearMensaje("INI_PRESENCIA");


            SetParamInt(eventoAVisa, "IDEmpleado", idTrabajador);
            SetParamStr(eventoAVisa, "SoloInicioSesion", SoloInicioSesion ? "1" : "0");

            EnviarMensaje(eventoAVisa);
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Sent as IDOrigen in the night-opening alarm message.
        /// </summary>
        private int _IdOrigenAperturaNocturna;

        /// <summary>
        /// Asks the terminal to fire a night-opening alarm. Accion is 0 with audio and 4 without.
        /// Empty texts are filled with defaults on the caller's event object itself. Each text is
        /// encoded as code page 1251 bytes for SetParamStrBase64, so characters outside that code
        /// page are replaced.
        /// </summary>
        public void CrearAlarmaAperturaNocturna(Eventos.EventoAlarmaAperturaNocturna alarmaAperturaNocturna)
        {
            XmlDocument xmlEventoAlarma = CrearMensaje("DISPARAR_ALARMA");
            SetParamInt(xmlEventoAlarma, "IDOrigen", _IdOrigenAperturaNocturna);
            SetParamInt(xmlEventoAlarma, "Accion", alarmaAperturaNocturna.GenerarAlarmaAudio ? 0 : 4);
            if (string.IsNullOrEmpty(alarmaAperturaNocturna.TextoAlarmaLargo))
            {
                alarmaAperturaNocturna.TextoAlarmaLargo = "Apertura nocturna";
            }
            if (string.IsNullOrEmpty(alarmaAperturaNocturna.TextoAlarmaMedio))
            {
                alarmaAperturaNocturna.TextoAlarmaMedio = "Apertura.Nocturna";
            }
            if (string.IsNullOrEmpty(alarmaAperturaNocturna.TextoAlarmaCorto))
            {
                alarmaAperturaNocturna.TextoAlarmaCorto = "Apertura";
            }
            SetParamStrBase64(xmlEventoAlarma, "NombreOrigenLargo", System.Text.Encoding.GetEncoding(1251).GetBytes(alarmaAperturaNocturna.TextoAlarmaLargo));
            SetParamStrBase64(xmlEventoAlarma, "NombreOrigenMedio", System.Text.Encoding.GetEncoding(1251).GetBytes(alarmaAperturaNocturna.TextoAlarmaMedio));
            SetParamStrBase64(xmlEventoAlarma, "NombreOrigenCorto", System.Text.Encoding.GetEncoding(1251).GetBytes(alarmaAperturaNocturna.TextoAlarmaCorto));
            EnviarMensaje(xmlEventoAlarma);
        }
        #endregion

    }
}
