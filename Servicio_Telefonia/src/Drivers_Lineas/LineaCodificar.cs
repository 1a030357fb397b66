/*
 * Runs a phone line on which a caller records a coding by keying DTMF digits for room, staff code,
 * bed and action, guided by prerecorded prompts. OnLlamando decides whether to accept a call, or
 * hands an alarm attention to the service when the extension belongs to a terminal. OnDescolgar
 * pre-fills fields from the calling phone or from SetDatos and prompts the first empty field.
 * OnDTMF then collects and validates digits field by field and can open a browsable menu of action
 * codes. Once room and staff are known, a pending-coding query goes out as an event; its reply in
 * OnEventoRecibido sets alarm or task mode, which limits the action codes DarAccion accepts, and
 * may submit the coding itself. Worker handles the keying timeout, prompt repeats and the hang-up
 * after a closing message.
 */
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PGNucleo;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using VoIP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    //Linea para dar de alta una codificacion
    internal sealed class LineaCodificar : LineaLogGenerico, ICodificacionDirecta
    {
        /// <summary>
        /// Caller number after ProcesarTelefonoRecibido, set in OnLlamando. It is later used to
        /// find the caller's room, its DECT and the media resource stored with the coding.
        /// </summary>
        private string _Telefono;

        /// <summary>
        /// Ids of the prerecorded messages. Each value is cast to int and passed to Decir or
        /// DecirDespues, and ListaMensajes pairs each one with its resource texts.
        /// </summary>
        internal enum Mensajes
        {
            CODIGO_HABITACION = 2001,
            CODIGO_CAMA = 2002,
            CODIGO_PERSONAL = 2003,
            CODIGO_ACCION = 2004,
            NO_SE_PUEDE = 2005,
            CODIGO_HABITACION_MAL = 2006,
            CODIGO_CAMA_MAL = 2007,
            CODIGO_PERSONAL_MAL = 2008,
            CODIGO_ACCION_MAL = 2009,
            CODIFICACION_CORRECTA = 2010,
            CODIFICACION_INCORRECTA = 2011,
            FIN_ALARMA = 2012,
            INICIO_TAREA = 2013,
            FIN_TAREA = 2014,
            COD_INICIO_TAREA = 2015,
            COD_FIN_TAREA = 2016
        }

        /// <summary>
        /// Static table returned by OnPeticionMensajesPregrabados. It has one entry for each of the
        /// sixteen Mensajes values, each built from the id and two resource strings.
        /// </summary>
        private static MensajePregrabado[] ListaMensajes = new MensajePregrabado[]
        {
            new MensajePregrabado((int)Mensajes.CODIGO_HABITACION,Resources.LineaCodificar_PedirNpmeroDeHabitacion,Resources.LineaCodificar_TecleeElNpmeroDeHabitacion),
            new MensajePregrabado((int)Mensajes.CODIGO_CAMA,Resources.LineaCodificar_PedirNpmeroDeCama,Resources.LineaCodificar_TecleeElNpmeroDeCama ),
            new MensajePregrabado((int)Mensajes.CODIGO_PERSONAL,Resources.LineaCodificar_PedirCodigoDePersonal,Resources.LineaCodificar_TecleeElCodigoDePersonal   ),
            new MensajePregrabado((int)Mensajes.CODIGO_ACCION,Resources.LineaCodificar_PedirCodigoDeAccion,Resources.LineaCodificar_TecleeElCodigoDeAccion ),
            new MensajePregrabado((int)Mensajes.NO_SE_PUEDE,Resources.LineaCodificar_CodificacionSoloDesdeDECTOHabitacion,Resources.LineaCodificar_SoloSePuedenHacerCodificacionesDesdeLosDECTsOLosTelefonosDeLasHabitaciones   ),
            new MensajePregrabado((int)Mensajes.CODIGO_HABITACION_MAL,Resources.LineaCodificar_NpmeroDeHabitacionIncorrecto,Resources.LineaCodificar_ElNpmeroDeHabitacionIntroducidoNoEsValido  ),
            new MensajePregrabado((int)Mensajes.CODIGO_CAMA_MAL,Resources.LineaCodificar_NpmeroDeCamaIncorrecto,Resources.LineaCodificar_ElNpmeroDeCamaIntroducidoNoEsValido  ),
            new MensajePregrabado((int)Mensajes.CODIGO_PERSONAL_MAL,Resources.LineaCodificar_CodigoDePersonalIncorrecto,Resources.LineaCodificar_ElCodigoDePersonalIntroducidoNoEsValido   ),
            new MensajePregrabado((int)Mensajes.CODIGO_ACCION_MAL,Resources.LineaCodificar_CodigoDeAccionIncorrecto,Resources.LineaCodificar_ElCodigoDeAccionIntroducidoNoEsValido    ),
            new MensajePregrabado((int)Mensajes.CODIFICACION_CORRECTA,Resources.LineaCodificar_CodificacionCorrecta,Resources.LineaCodificar_LaCodificacionSeHaRealizadoCorrectamente  ),
            new MensajePregrabado((int)Mensajes.CODIFICACION_INCORRECTA,Resources.LineaCodificar_NoHayAlarmasPendientes,Resources.LineaCodificar_NoSeHanEncontradoEnLaHabitacionAlarmasPendientesDeCodificar  ),
            new MensajePregrabado((int)Mensajes.FIN_ALARMA,Resources.LineaCodificar_SeVaACodificarUnaAlarma,Resources.LineaCodificar_SeVaACodificarUnaAlarma  ),
            new MensajePregrabado((int)Mensajes.INICIO_TAREA,Resources.LineaCodificar_SeVaAIniciarUnaTarea,Resources.LineaCodificar_SeVaAIniciarUnaTarea   ),
            new MensajePregrabado((int)Mensajes.FIN_TAREA,Resources.LineaCodificar_SeVaAFinalizarUnaTarea,Resources.LineaCodificar_SeVaAFinalizarUnaTarea   ),
            new MensajePregrabado((int)Mensajes.COD_INICIO_TAREA,Resources.LineaCodificar_SeHaIniciadoUnaTarea,Resources.LineaCodificar_SeHaIniciadoUnaNuevaTarea ),
            new MensajePregrabado((int)Mensajes.COD_FIN_TAREA,Resources.LineaCodificar_SeHaFinalizadoUnaTarea,Resources.LineaCodificar_SeHaFinalizadoUnaTarea   )

        };

        //Estado del colgado de las llamadas
        private enum EstadoColgarAcabar
        {
            /// <summary>
            /// The state moves from COLGAR to ESPERANDOFIN in OnMensajeAudioRecibido, and from
            /// ESPERANDOFIN back to NO in Worker once BufferTerminado reports the audio done and
            /// the call has been hung up.
            /// </summary>
            NO, //No hay que colgar de forma especial
            COLGAR, //Hay que colgar en cuanto se acabe el reproducir la última parte del texto en la que se pide el número de titular
            ESPERANDOFIN //Se esta esperando al fin para colgar
        }

        /// <summary>
        /// One field the caller must key in. A Valor of exactly "" means it still has to be asked,
        /// because SiguienteCampo skips any other value. ResetCampos in OnDescolgar sets every
        /// Valor to "" before a call uses the fields.
        /// </summary>
        internal class CampoCodificacion
        {
            public enum TipoCampo
            {
                HABITACION,
                CAMA,
                PERSONAL,
                ACCION
            }

            public TipoCampo Campo;

            /// <summary>
            /// Digit count that triggers validation in OnDTMF, which tests Valor.Length &gt;=
            /// Tamano. For example, PERSONAL has Tamano 4, so the PIN is checked on the fourth key.
            /// </summary>
            public int Tamano;

            //Valor que he recibido
            public string Valor;

            /// <summary>
            /// Valor is left null here, so a field built by LeerConfiguracionCampos only counts as
            /// empty after ResetCampos has run.
            /// </summary>
            public CampoCodificacion(TipoCampo campo, int tamano)
            {
                Campo = campo;
                Tamano = tamano;
            }
        }

        /// <summary>
        /// Digits typed while browsing the action menu (CONSULTACODIGOS). When its length equals
        /// DigitosAccion the code is looked up and the buffer is cleared, whatever the outcome.
        /// </summary>
        private string _TonosCodigo = "";

        private string _Valor;
        /// <summary>
        /// Time of the last key or pick-up. Worker hangs up once more than 15 seconds have passed
        /// since it, except while the menu is open.
        /// </summary>
        private DateTime _TiempoUltimoTono;
        /// <summary>
        /// A null value means no finished message is being timed. Worker sets it when the buffer
        /// ends, and three seconds later it repeats the current prompt.
        /// </summary>
        private DateTime? _TiempoUltimoMensaje; //La ocupación del canal empezamos a contarla desde que finaliza un mensaje hasta que empieza otro
        /// <summary>
        /// Set by OnMensajeAudioRecibido. Worker then waits for the buffer to finish before
        /// starting the three-second repeat timer.
        /// </summary>
        private bool _MensajeSonando;
        private EstadoColgarAcabar _ColgarAlAcabar;
        /// <summary>
        /// Kept in the order HABITACION, PERSONAL, CAMA, ACCION. SiguienteCampo walks it by index,
        /// so this order decides the order of the prompts.
        /// </summary>
        private CampoCodificacion[] _ConfiguracionCampos;
        /// <summary>
        /// Snapshot of the field values after OnDescolgar's pre-fill. A '#' during field entry
        /// restores it, so pre-filled fields are not asked again.
        /// </summary>
        private string[] _ValoresInicio;
        /// <summary>
        /// Pick-up time. It is sent as the date of both the pending-coding query and the coding
        /// itself, not the time of submission.
        /// </summary>
        private DateTime _FechaDescolgado;
        /// <summary>
        /// True once SiguienteCampo has found no empty field left. OnEventoRecibido uses it to
        /// decide whether a task reply should submit the coding at once instead of prompting.
        /// </summary>
        private bool _NoHayMas;

        //Se resetea el acumulado de time out
        private void ResetTimeout()
        {
            // Worker measures the 15-second keying timeout from this value, so each key and each
            // pick-up restarts it.
            _TiempoUltimoTono = DateTime.Now;
        }

        /// <summary>
        /// Index into _ConfiguracionCampos. It is -1 before the first SiguienteCampo call. OnDTMF
        /// indexes with it on every key, and an out-of-range value there ends up in that method's
        /// catch.
        /// </summary>
        private int _CampoActual;

        /// <summary>
        /// OnDTMF handles RECIBIENDO and CODIFICANDO alike for keys; only CONSULTACODIGOS changes
        /// key handling. Worker also suspends the timeout and the prompt repeat while
        /// CONSULTACODIGOS is active.
        /// </summary>
        private enum EstadoCodificacion
        {
            RECIBIENDO,
            CODIFICANDO,
            CONSULTACODIGOS
        }

        private EstadoCodificacion _EstadoCodificacion;


        /// <summary>
        /// GUID of the ConsultarCodificacionPendiente that is awaiting a reply. Replies carrying
        /// any other Referencia are ignored. It is cleared on reply, on hang-up and on pick-up.
        /// </summary>
        private Guid? _ConsultaEsperada;
        /// <summary>
        /// GUID returned by EjecutarCodificacion, matched against RespuestaCodificacion.Referencia.
        /// The reply handler reads it under lock(this).
        /// </summary>
        private Guid? _EjecucionEsperada;

        //Lee la configuración de los campos
        private void LeerConfiguracionCampos()
        {
            // Room and action lengths come from the service configuration; staff has a fixed 4
            // digits and bed 1. Building new objects discards any values held by the previous
            // array.
            _ConfiguracionCampos = new CampoCodificacion[] {
                new CampoCodificacion( CampoCodificacion.TipoCampo.HABITACION,_ControlLineas.Servicio.MiConfiguracion.DigitosHabitacion),
                new CampoCodificacion(CampoCodificacion.TipoCampo.PERSONAL,4),
                new CampoCodificacion(CampoCodificacion.TipoCampo.CAMA,1),
                new CampoCodificacion(CampoCodificacion.TipoCampo.ACCION,_ControlLineas.Servicio.MiConfiguracion.DigitosAccion)
            };
            // The snapshot array is kept the same length as the field array, because OnDescolgar
            // and the '#' handler copy between them index by index.
            _ValoresInicio = new string[_ConfiguracionCampos.Length];
        }

        //DATOS pasados al llamar
        private int? _IDCodigoPadre;
        

        /// <summary>
        /// DESCONOCIDO is set at pick-up, and OnEventoRecibido later switches it. In alarm mode
        /// DarAccion and DecirCodigos accept only IDTipoAccion 5, and in task mode only 2; in
        /// DESCONOCIDO, DecirCodigos lists both.
        /// </summary>
        private enum ModoCodificacion {  DESCONOCIDO,MODO_TAREA,MODO_ALARMA }
        private ModoCodificacion _ModoCodificacion;
        /// <summary>
        /// These three values come from SetDatos. OnLlamando sets all three to null when it accepts
        /// a call that is not an alarm attention.
        /// </summary>
        private int? _IDAviso;
        private int? _IDPersona;
        private int? _IDZona;
        /// <summary>
        /// Finds the worker for the person, walks the ids of the user's profiles, and treats each
        /// one as a worker group id. It returns the configuration of the first group found with a
        /// non-null Configuracion, or null when there is no worker or no such group.
        /// </summary>
        private PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador DarConfiguracionTareas(int idPersona)
        {
            using (var dc = new BDDataContext())
            {
                var p = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idPersona);

                if (p != null)
                {
                    foreach (var grupo in p.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList())
                    {
                        var g = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo);
                        if (g != null && g.Configuracion != null)
                        {
                            return g.LeerConfiguracion();
                        }
                    }
                }
                return null;
            }
        }

        //Siguiente campo. Retorna falso si no hay más campos
        private bool SiguienteCampo()
        {
            // Looks for the next empty field after the current one. Example: with values
            // HAB="101", PER="", CAMA="0", ACC="" and _CampoActual -1, it lands on index 1. Called
            // again from 1, it skips index 2 because it holds "0" and lands on 3. When it returns
            // false, _CampoActual stays unchanged.
            int siguiente = _CampoActual + 1;
            while (true)
            {
                if (siguiente >= _ConfiguracionCampos.Length)
                {
                    Log("No hay mas campos que rellenar");
                    return false;
                }

                if (_ConfiguracionCampos[siguiente].Valor == "")
                {
                    break;
                }
                siguiente++;
            }

            Log("Siguiente Campo: " + _ConfiguracionCampos[siguiente].Campo.ToString());

            _CampoActual = siguiente;
            return true;
        }

        private BD.PLA_Zona DarHabitacionPorNumero(string numero, BDDataContext dc)
        {
            // Matches by name suffix within zones of IDTipoZona 1 and returns the first hit. For
            // example, "01" matches zones named "101" and "201" alike, and only the first one
            // returned is used.
            return dc.PLA_Zonas.FirstOrDefault(x => x.Nombre.EndsWith(numero) && x.IDTipoZona == 1);

        }

        //Busca la habitación a partir del teléfono de usuario
        private BD.PLA_Zona DarHabitacion(string telefono, BDDataContext dc)
        {
            // The phone is first looked up as a terminal. If one is found, that resource's zone is
            // returned; otherwise the digits are matched against zone names. Any exception,
            // including a missing resource for the returned id, yields null. It is used both for
            // the caller's number and for keyed room digits.
            Log("Buscando habitación por teléfono " + telefono);
            try
            {
                int? idRecurso = ATControlLineas.GetIDTerminalPorTelefono(telefono);
                if (idRecurso != null)
                {
                    return dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso.Value).PLA_Zona;
                }
                else
                {
                    return DarHabitacionPorNumero(telefono, dc);
                }
            }
            catch
            {
                return null;
            }
        }

        //Busca el terminal a partir del teléfono de usuario
        private BD.REC_Recurso DarTerminal(string extension, BDDataContext dc)
        {

            // Searches resources of type -5 that have a configuration, by their "Telefono" field,
            // then resources of type -44. If neither matches, it records an incidence through a
            // separate context and throws. The callers in this class catch the throw and store a
            // null media resource.
            var aux = dc.REC_Recursos.Where(x => x.IDTipoRecurso == -5 && x.Configuracion != null).ToList();

            var r1 = ATControlLineas.BuscarTerminalPorCampo(aux, "Telefono", extension);
            if (r1 != null)
            {
                return r1;
            }
            var r2 = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x => x.IDTipoRecurso == -44 && x.Configuracion != null).ToList(), "Telefono", extension);
            if (r2 != null)
            {
                return r2;
            }
            else
            {
                using (BDDataContext dc2 = new BDDataContext())
                {
                    dc2.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Resources.LineaFenbenia_Extension + " " + extension);
                    dc2.SubmitChanges();
                }
                throw new Exception("No se ha encontrado el terminal a partir de la extension");
            }
        }

        //Busca una acción a partir de su código
        private BD.SBA_TipoMotivoAccion DarAccion(string codigo, BDDataContext dc)
        {
            // Compares the trimmed Codigo with the keyed digits, then checks the linked
            // SBA_TipoMotivoAccion against the current mode. Example: in MODO_ALARMA, a code whose
            // linked type has IDTipoAccion 2 returns null. Any exception also returns null.
            try
            {
                var aux = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.Codigo.Trim() == codigo);
                if ( aux == null)
                {
                    return null;
                }
                if (this._ModoCodificacion == ModoCodificacion.MODO_ALARMA && aux.SBA_TipoMotivoAccion.IDTipoAccion != 5)
                {
                    return null;
                }
                if (_ModoCodificacion == ModoCodificacion.MODO_TAREA && aux.SBA_TipoMotivoAccion.IDTipoAccion != 2)
                {
                    return null;
                }
                else
                {
                    return aux.SBA_TipoMotivoAccion;
                }

            }
            catch
            {
                return null;
            }

        }

        //Busca una persona a partir de su código
        private BD.PAC_Persona DarPersona(string codigo, BDDataContext dc)
        {
            // Exact PIN match, first row only. ValidarPersona and OnDTMF's PERSONAL branch both
            // rely on it.
            return dc.PAC_Personas.FirstOrDefault(x => x.PIN == codigo);
        }


        //Valida que la cama exista
        private bool ValidarCama(string extension, string cama)
        {
            // A bed of 0 or 1 is accepted without any lookup. Any other number is valid only when
            // a child zone of the room has that Posicion; for example, "3" needs a child zone with
            // Posicion 3. A non-numeric value lands in the catch and returns false. The extension
            // argument receives the room field value.
            int numCama;

            try
            {
                numCama = int.Parse(cama);
                if (numCama == 1 || numCama == 0)
                {
                    return true;
                }
                else
                {
                    BDDataContext dc = new BDDataContext();
                    BD.PLA_Zona zona = DarHabitacion(extension, dc);
                    if (zona == null)
                    {
                        //Si no hay ninguna habitación con ese número de teléfono, la cama no es válida
                        return false;
                    }

                    // Each child id is loaded again to read its Posicion. The loop returns at the
                    // first match.
                    foreach (var idzona in dc.PLA_Zonas.Where(z => z.IDPadre == zona.ID).Select(x => x.ID))
                    {
                        var camz = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idzona);
                        if (camz.Posicion == numCama)
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception)
            {
                Log("Error convirtiendo el valor de la cama");
                return false;
            }
            return false;
        }

        //Busca si un dect esta asignado a una persona o no
        private BD.PAC_Persona DarPersonaDECT(string extension, BDDataContext dc)
        {
            // Returns null when the extension has no DECT. Otherwise it returns the person linked
            // to that DECT, which can itself be null.
            Log("Buscando trabajador que tiene asociado el telefono " + extension);

            var dect = ATControlLineas.DarDect(extension, dc);
            if(dect == null)
            {
                return null;
            }
            return dect.PAC_Persona;
        }

        //Decir el mensaje correspondientes a un campo
        private void DecirTextoCampo(bool encolar)
        {
            // Maps the current field to its prompt. With encolar true the prompt is queued after
            // any audio already pending; otherwise it is spoken at once. It then clears the repeat
            // timer, so Worker starts counting again only after this new message ends.
            int mensaje = 0;
            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case CampoCodificacion.TipoCampo.HABITACION:
                    mensaje = (int)Mensajes.CODIGO_HABITACION;
                    break;
                case CampoCodificacion.TipoCampo.CAMA:
                    mensaje = (int)Mensajes.CODIGO_CAMA;
                    break;
                case CampoCodificacion.TipoCampo.PERSONAL:
                    mensaje = (int)Mensajes.CODIGO_PERSONAL;
                    break;
                case CampoCodificacion.TipoCampo.ACCION:
                    mensaje = (int)Mensajes.CODIGO_ACCION;
                    break;
            }

            if (mensaje != 0)
            {
                if (encolar)
                {
                    this.DecirDespues(mensaje);
                }
                else
                {
                    this.Decir(mensaje);
                }
            }

            _TiempoUltimoMensaje = null;
            _MensajeSonando = false;
        }

        //Decir el mensaje de error correspondientes a un campo
        private void DecirTextoCampoMal()
        {
            // The error message is always spoken at once. OnDTMF queues the field prompt right
            // after it, so the caller hears the error first and then the question again.
            int mensaje = 0;
            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case CampoCodificacion.TipoCampo.HABITACION:
                    mensaje = (int)Mensajes.CODIGO_HABITACION_MAL;
                    break;
                case CampoCodificacion.TipoCampo.CAMA:
                    mensaje = (int)Mensajes.CODIGO_CAMA_MAL;
                    break;
                case CampoCodificacion.TipoCampo.PERSONAL:
                    mensaje = (int)Mensajes.CODIGO_PERSONAL_MAL;
                    break;
                case CampoCodificacion.TipoCampo.ACCION:
                    mensaje = (int)Mensajes.CODIGO_ACCION_MAL;
                    break;
            }

            if (mensaje != 0)
            {
                this.Decir(mensaje);
            }
        }

        //La persona existe
        private bool ValidarPersona(string codigoPersona, BDDataContext dc)
        {
            return (DarPersona(codigoPersona, dc) != null);
        }

        //Valida que la accion exista
        private bool ValidarAccion(string codigoAccion, BD.PAC_Persona persona, BDDataContext dc)
        {
            // The result depends only on whether DarAccion finds the code under the current mode.
            return DarAccion(codigoAccion, dc) != null;
        }

        //Valida que un campo es correcto
        private bool ValidarCampo()
        {
            // Room digits go through DarHabitacion, so they can match either a terminal phone or a
            // zone name suffix. The bed is checked against the room field's value, the staff code
            // by PIN, and the action by DarAccion under the current mode.
            BDDataContext dc = new BDDataContext();

            switch (_ConfiguracionCampos[_CampoActual].Campo)
            {
                case CampoCodificacion.TipoCampo.HABITACION:
                    return DarHabitacion(_ConfiguracionCampos[_CampoActual].Valor, dc) != null;

                case CampoCodificacion.TipoCampo.CAMA:
                    return ValidarCama(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor, _ConfiguracionCampos[_CampoActual].Valor);

                case CampoCodificacion.TipoCampo.PERSONAL:
                    return ValidarPersona(_ConfiguracionCampos[_CampoActual].Valor, dc);

                case CampoCodificacion.TipoCampo.ACCION:
                    BD.PAC_Persona _persona = DarPersona(_ConfiguracionCampos[_CampoActual].Valor, dc);
                    return ValidarAccion(_ConfiguracionCampos[_CampoActual].Valor, _persona, dc);

                default:
                    return false;
            }
        }

        //Resetea el valor de los campos
        private void ResetCampos()
        {
            // Clears every field to "", the value SiguienteCampo treats as still to ask.
            foreach (CampoCodificacion campo in _ConfiguracionCampos)
            {
                campo.Valor = "";
            }
        }

        //Separa en tonos los caracteres de un texto

        private string CodigoSeparado(string codigo)
        {
            // Puts a space after each character. Example: "123" becomes "1 2 3 ".
            string codigoFinal = "";
            foreach (char c in codigo)
            {
                codigoFinal += c.ToString();
                codigoFinal += " ";
            }

            return codigoFinal;
        }



        //Envia los codigos de un temrinal
        private void DecirCodigos(int? idCodigoPadre, bool encolar)
        {

            // Builds a single text listing the children of idCodigoPadre, where null means the top
            // level, filtered by the current mode. Entries are joined by ". " and the text ends
            // with the hint for '#'. encolar decides between queueing and interrupting the audio,
            // as in DecirTextoCampo.
            using (BDDataContext dc = new BDDataContext())
            {
                string codigos = "";
                bool primero = true;
                var motivos = dc.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == 5 || x.IDTipoAccion == 2);
                if (this._ModoCodificacion == ModoCodificacion.MODO_ALARMA)
                {
                    motivos = motivos.Where(x => x.IDTipoAccion == 5);
                }
                else if (_ModoCodificacion == ModoCodificacion.MODO_TAREA)
                {
                    motivos = motivos.Where(x => x.IDTipoAccion == 2);
                }
                foreach (var motivo in motivos)
                {
                    // This comparison runs in memory over the motives already filtered by mode. A
                    // null idCodigoPadre matches motives whose IDPadre is null, which is what
                    // gives the top level.
                    if (motivo.IDPadre == idCodigoPadre)
                    {
                        var accion = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.IDTipoMotivoAccion == motivo.ID);
                        if (!primero)
                        {
                            codigos += ". ";
                        }
                        primero = false;
                        if (accion != null)
                        {
                            if (dc.SBA_TipoMotivoAccions.Where(x => x.IDPadre == motivo.ID).Count() > 0)
                            {
                                // Example: code "12" named "Cleaning" with children reads "1 2  "
                                // followed by the submenu word and "Cleaning". Without children it
                                // reads "1 2 Cleaning".
                                codigos += CodigoSeparado(accion.Codigo) + " " + Resources.LineaCodificar_Submenp + " " + motivo.Nombre;
                            }
                            else
                            {
                                codigos += CodigoSeparado(accion.Codigo) + motivo.Nombre;
                            }
                        }
                    }
                }

                // At the top level the hint refers to returning to coding; in a submenu it refers
                // to the previous menu. This matches the two '#' branches in OnDTMF.
                if (!idCodigoPadre.HasValue)
                {
                    codigos += ". " + Resources.LineaCodificar_PuseAlmohadillaParaVolverAlMenpDeCodificacion;
                }
                else
                {
                    codigos += ". " + Resources.LineaCodificar_PulseAlmohadillaParaVolverAlMenpAnterior;
                }

                if (encolar)
                {
                    this.DecirDespues(codigos);
                }
                else
                {
                    this.Decir(codigos);
                }

            }
        }


        //El estado de la línea

        public override string TextoEstado
        {
            // RECIBIENDO shows the name of the field being keyed and CODIFICANDO a fixed text.
            // CONSULTACODIGOS falls through to the final return, and a line that is not SIP_ACTIVA
            // reports idle.
            get
            {
                if (Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
                {
                    switch (_EstadoCodificacion)
                    {
                        case EstadoCodificacion.RECIBIENDO:
                            return Resources.LineaCodificar_RecibiendoCampo + _ConfiguracionCampos[_CampoActual].Campo.ToString();

                        case EstadoCodificacion.CODIFICANDO:
                            return Resources.LineaCodificar_EfectuandoCodificacion;
                    }
                }
                else
                {
                    return Resources.ATLinea_Reposo;
                }

                return Resources.LineaFenbenia_PruebaDesconocida;
            }
        }

        //La configuración

        public override string ConfiguracionXML
        {
            get
            {
                // This line type has no configuration of its own: the getter returns "" and the
                // setter ignores the value.
                return "";
            }
            set
            {

            }
        }

        //El nombre de este tipo de linea

        public override string NombreTipoLinea
        {
            get
            {
                return Resources.LineaCodificar_LineaDeCodificacionDeAcciones;
            }
        }


        //Se ha colgado la llamada
        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            // Clearing both GUIDs makes OnEventoRecibido ignore replies that arrive after the call
            // has ended.
            _EjecucionEsperada = null;
            _ConsultaEsperada = null;
            Log("Colgado: {0}", Razon.ToString());

        }

        //Cuando se recibe una entrada par DTMF
        public override void OnDTMF(char tono, int duracion)
        {
            // Each key silences playback, stops the repeat timer and restarts the timeout. The key
            // is then handled either as menu navigation or as field entry. Any exception, for
            // example a room or action lookup returning null before .ID, is logged, and no coding
            // is sent for that key.
            try
            {
                CampoCodificacion campo = _ConfiguracionCampos[_CampoActual];
                
                _TiempoUltimoMensaje = null; //No sonando ningún mensaje
                _MensajeSonando = false;
                ResetTimeout();

                // Cutting the current audio lets the caller type ahead without waiting for the
                // prompt to finish.
                base.StopBuffer(); //Cortamos los mensajes en curso

                Log("Tono Recibido " + tono.ToString());
                if (_EstadoCodificacion == EstadoCodificacion.CONSULTACODIGOS)
                {
                    //Si he pulsado almohadilla, si el padre es nulo significa que hay que pasar a codificar, en caso contrario significa que tengo que ir a su codigo padre y cargar los hijos
                    if (tono == '#')
                    {
                        // '#' at the top level leaves the menu. The state becomes CODIFICANDO
                        // rather than RECIBIENDO, but OnDTMF handles keys the same way in both
                        // states.
                        if (!_IDCodigoPadre.HasValue) //Pasar a codificar
                        {
                            _EstadoCodificacion = EstadoCodificacion.CODIFICANDO;
                            DecirTextoCampo(false);
                            // This clears the '*' that was appended to the action field before the
                            // menu opened, so the action is keyed again from empty.
                            campo.Valor = "";
                        }
                        else
                        {
                            using (BDDataContext dc = new BDDataContext())
                            {
                                // '#' in a submenu climbs to the parent of the current parent. If
                                // the stored id no longer exists, it falls back to the top level.
                                // The same level's listing is then read at once.
                                var accion = dc.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == _IDCodigoPadre.Value);
                                if (accion == null)
                                {
                                    _IDCodigoPadre = null;
                                }
                                else
                                {
                                    _IDCodigoPadre = accion.IDPadre;
                                }
                                DecirCodigos(_IDCodigoPadre, false);
                                campo.Valor = "";
                            }
                        }
                    }
                    else
                    {
                        // In the menu every key other than '#', '*' included, is added to the code
                        // buffer.
                        _TonosCodigo += tono.ToString();

                        //Si he llegado al tamaño máximo, compruebo si la acción existe y comprueo si tiene hijos
                        if (_TonosCodigo.Length == _ControlLineas.Servicio.MiConfiguracion.DigitosAccion)
                        {
                            // The lookup runs when the buffer reaches exactly DigitosAccion
                            // digits. Example: with DigitosAccion 2, keys '1' then '2' look up
                            // "12" on the second key.
                            using (BDDataContext dc = new BDDataContext())
                            {
                                var accion = DarAccion(_TonosCodigo, dc);
                                if (accion == null) //Accion no encontrada, vuelvo a cargar los códigos en el padre
                                {
                                    // An unknown code is reported at once, and the same menu level
                                    // is queued to be read again after it.
                                    this.Decir((int)Mensajes.CODIGO_ACCION_MAL);
                                    _TonosCodigo = "";
                                    DecirCodigos(_IDCodigoPadre, true);
                                }
                                else
                                {
                                    //Accion encontrada, buscamos si tiene hijos
                                    using (BDDataContext dc2 = new BDDataContext())
                                    {
                                        // A code without children only produces the "no more
                                        // motives" message and a repeat of the same menu. The
                                        // typed code is not written into the action field here.
                                        if (dc2.SBA_TipoMotivoAccions.Where(x => x.IDPadre == accion.ID).Count() == 0) //No tiene submenu
                                        {
                                            _TonosCodigo = "";
                                            this.Decir(Resources.LineaCodificar_ElCodigoIndicadoNoContieneMasMotivos);
                                            DecirCodigos(_IDCodigoPadre, true);
                                        }
                                        else
                                        {
                                            //Tiene submenu
                                            _IDCodigoPadre = accion.ID;
                                            // A code with children becomes the new parent, and its
                                            // children are read at once.
                                            _TonosCodigo = "";
                                            DecirCodigos(_IDCodigoPadre, false);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    //Estado de recibiendo campos
                    if (tono == '#')
                    {
                        // '#' during field entry restarts the form. It restores the pre-fill
                        // snapshot, moves to the first empty field and asks for it at once,
                        // discarding all digits keyed so far.
                        _CampoActual = -1;
                        for (int i = 0; i < _ConfiguracionCampos.Length; i++)
                        {
                            _ConfiguracionCampos[i].Valor = _ValoresInicio[i];
                        }
                        SiguienteCampo();
                        DecirTextoCampo(false);
                        return;
                    }

                    // The key is appended before the '*' test, so the '*' stays in the action
                    // field's value while the menu is open.
                    campo.Valor += tono.ToString();
                    //Compruebo si soy un campo de acción y he pulsado asterisco, en tal caso mando codigo padre a null y salto a la interfaz de menú
                    if (campo.Campo == CampoCodificacion.TipoCampo.ACCION && tono == '*')
                    {
                        // '*' opens the menu only on the ACCION field. On any other field it stays
                        // in the value and is validated with the other digits.
                        _EstadoCodificacion = EstadoCodificacion.CONSULTACODIGOS;
                        _IDCodigoPadre = null;
                        _TonosCodigo = "";
                        DecirCodigos(_IDCodigoPadre, false);

                        return;
                    }

                    //Si el valor del campo llega o supera el valor minimo que debe tener ese campo, lo compruebo
                    if (campo.Valor.Length >= campo.Tamano)
                    {
                        // Validation runs as soon as the value reaches the field's Tamano, so a
                        // keyed value is never longer than that before it is checked.
                        Log("Validando " + campo.Campo.ToString() + "=" + campo.Valor);
                        if (!ValidarCampo())
                        {
                            // On a wrong value the field is emptied, the error is spoken at once
                            // and the prompt is queued after it. The caller stays on the same
                            // field.
                            Log("Valor incorrecto");
                            //Valor no correcto
                            campo.Valor = "";
                            DecirTextoCampoMal();
                            DecirTextoCampo(true);
                            return;
                        }
                        else
                        {
                            //Valor correcto
                            Log("Valor correcto");

                            //Si estoy en persona, consulto si la persona tiene algún tipo de restricción que me obligue a ir codificando cama o acción
                            if (campo.Campo == CampoCodificacion.TipoCampo.PERSONAL)
                            {
                                // After a valid PIN, the field value is replaced with the person's
                                // ID. Later int.Parse calls on this field therefore read the ID,
                                // not the PIN.
                                using (BDDataContext dc = new BDDataContext())
                                {

                                    BD.PAC_Persona persona = DarPersona(campo.Valor, dc);
                                    if (persona != null)
                                    {
                                        campo.Valor = persona.ID.ToString();
                                    }
                                    var campoHabitacion = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION);
                                    using (BDDataContext dc2 = new BDDataContext())
                                    {
                                        // The room field's value, whether caller phone or keyed
                                        // digits, is resolved again to a zone to fill the query.
                                        var habitacion = DarHabitacion(campoHabitacion.Valor, dc2);
                                        ConsultarCodificacionPendiente consulta = new ConsultarCodificacionPendiente();
                                        consulta.IDZona = habitacion.ID;
                                        consulta.Fecha = _FechaDescolgado;
                                        var campoPersona = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL);
                                        //Compruebo la configuración de grupo
                                        PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador cfg = DarConfiguracionTareas(persona.ID);
                                     
                                        // A group that cannot code tasks but has a default action
                                        // pre-fills the action field with that code, so
                                        // SiguienteCampo skips it. A group that does not require a
                                        // bed pre-fills "0", which ValidarCama accepts and
                                        // int.Parse reads as 0.
                                        if(cfg != null)
                                        {
                                            if(cfg.PuedeCodificarTareas == false)
                                            {
                                                if(cfg.CodigoAccionPorDefecto != null)
                                                {
                                                    //El grupo del trabajador especifica cual debería ser su código por defecto, por tanto, le asignamos el código guardado
                                                    using (BDDataContext dc3 = new BDDataContext())
                                                    {
                                                        var codigoAccion = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.ACCION);
                                                        var accion = dc3.SAT_TipoMotivoAccions.FirstOrDefault(x => x.IDTipoMotivoAccion == cfg.CodigoAccionPorDefecto.Value);
                                                        if(codigoAccion != null && accion != null)
                                                        {
                                                            codigoAccion.Valor = accion.Codigo;
                                                        }
                                                    }
                                                }
                                            }
                                            if(cfg.RequiereCodigoCama == false)
                                            {
                                                //Como no pide código de cama, lo ponemos a cero
                                               var codigoCama= _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.CAMA).Valor = "0";
                                            }
                                            
                                        }
                                        // With person and room both known, the query GUID is
                                        // stored, the field is advanced and the query is sent. The
                                        // method returns without prompting, because the reply
                                        // handler in OnEventoRecibido either speaks the next
                                        // prompt or submits. _NoHayMas tells that handler no field
                                        // is left.
                                        if (!String.IsNullOrEmpty(campoPersona.Valor) && !String.IsNullOrEmpty(campoHabitacion.Valor))
                                        {
                                            consulta.IDPersona = int.Parse(campoPersona.Valor);
                                            _ConsultaEsperada = consulta.GUID;
                                            if (!SiguienteCampo())
                                            {
                                                _NoHayMas = true;
                                            }
                                            // Sent once the field has moved on: its reply (OnEventoRecibido,
                                            // on the event thread) may come before this thread goes on.
                                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, consulta);
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (campo.Campo == CampoCodificacion.TipoCampo.HABITACION)
                            {
                                using (var dc = new BDDataContext())
                                {
                                    // A valid room sends the query only when the person is already
                                    // known, for example pre-filled from a DECT. Otherwise the
                                    // flow falls through to the normal advance below.
                                    BD.PLA_Zona habitacion = DarHabitacion(_ConfiguracionCampos[_CampoActual].Valor, dc);
                                    ConsultarCodificacionPendiente consulta = new ConsultarCodificacionPendiente();
                                    consulta.IDZona = habitacion.ID;
                                    consulta.Fecha = _FechaDescolgado;
                                    var campoPersona = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL);
                                    if (!String.IsNullOrEmpty(campoPersona.Valor))
                                    {
                                        consulta.IDPersona = int.Parse(campoPersona.Valor);
                                        _ConsultaEsperada = consulta.GUID;
                                        if (!SiguienteCampo())
                                        {
                                            _NoHayMas = true;
                                        }
                                        // Sent once the field has moved on, as above.
                                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, consulta);
                                        return;
                                    }

                                }
                            }

                            // On the normal advance the status text is refreshed, 500 ms of
                            // silence is added and the next prompt is queued.
                            if (SiguienteCampo())
                            {
                                this.OnCambioEstado();
                                base.GeneraSilencio(500);
                                DecirTextoCampo(true);
                                _NoHayMas = false;
                            }
                            else
                            {
                                // All fields are filled, so the Codificacion is built from the
                                // field values and the data from SetDatos.
                                _NoHayMas = true;
                                Log("Petición de campos completada, efectuando codificación");
                                _EstadoCodificacion = EstadoCodificacion.CODIFICANDO;
                                OnCambioEstado();
                                Codificacion codificar = new Codificacion();
                                BDDataContext dc = new BDDataContext();
                                // A person from SetDatos takes precedence. Otherwise the field is
                                // parsed, since it holds the person ID after the PIN check or the
                                // DECT pre-fill; a value that does not parse is stored as null.
                                if (_IDPersona.HasValue)
                                {
                                    codificar.IDPersona = _IDPersona.Value;
                                    
                                }
                                else
                                {
                                    var campopersona = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL).Valor;
                                    int _IDPersonaAux = 0;
                                    if (int.TryParse(campopersona, out _IDPersonaAux))
                                    {
                                        codificar.IDPersona = _IDPersonaAux;
                                    }
                                    else
                                    {
                                        codificar.IDPersona = null;
                                    }
                                }
                                codificar.IDAviso = _IDAviso;

                                // The action code is resolved under the current mode. If DarAccion
                                // returns null, reading .ID throws, the catch at the end of OnDTMF
                                // logs it and nothing is submitted.
                                codificar.IDAccion = DarAccion(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.ACCION).Valor, dc).ID;
                                // A zone from SetDatos takes precedence over the room field.
                                if (_IDZona.HasValue)
                                {
                                    codificar.IDHabitacion = _IDZona.Value;
                                }
                                else
                                {
                                    codificar.IDHabitacion = DarHabitacion(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor, dc).ID;
                                }

                                // The bed field always holds digits here: keyed ones that passed
                                // ValidarCama, or the "0" pre-fill.
                                codificar.Cama = int.Parse(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.CAMA).Valor);

                                // The media resource is the caller's DECT if there is one.
                                // Otherwise it is the terminal found from the room field's value,
                                // and null when DarTerminal throws.
                                REC_Recurso terminal = ATControlLineas.DarDect(_Telefono, dc);

                                if (terminal != null)
                                {
                                    codificar.IDRecursoMedio = terminal.ID;
                                }
                                else
                                {
                                    try
                                    {
                                        terminal = DarTerminal(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor, dc);
                                        codificar.IDRecursoMedio = terminal.ID;
                                    }
                                    catch
                                    {
                                        codificar.IDRecursoMedio = null;
                                    }
                                }
                                codificar.FechaCodificacion = _FechaDescolgado;
                                // Its reply may come (on the event thread) before the GUID is noted: it
                                // waits for this lock in OnEventoRecibido.
                                lock (this)
                                {
                                    _EjecucionEsperada = _ControlLineas.Servicio.EjecutarCodificacion(codificar);
                                }


                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                PGLog.LogError("Error procesando DTMF", e);
            }
        }

        //Se ha descolgado
        public override void OnDescolgar(string CallID)
        {
            // Resets the per-call state, pre-fills the fields the caller does not need to key,
            // takes the snapshot used by '#', and queues the first prompt. A caller from a phone
            // that is not allowed gets a refusal instead.
            _EjecucionEsperada = null;
            _ConsultaEsperada = null;
            _TiempoUltimoMensaje = null;
            _NoHayMas = false;
            ResetTimeout();

            // Drops any messages still queued from an earlier call.
            VaciarColaMensajes();


            //Propiedades
            _EstadoCodificacion = EstadoCodificacion.RECIBIENDO;
            OnCambioEstado();
            _FechaDescolgado = DateTime.Now;
            _ModoCodificacion = ModoCodificacion.DESCONOCIDO;
            Log("Descolgando");


            // Clearing the fields first means every value left over from the previous call becomes
            // "" and is asked again, unless the pre-fill below sets it.
            ResetCampos();

            // One second of silence comes before the first prompt.
            base.GeneraSilencio(1000);
            BDDataContext dc = new BDDataContext();

            //Compruebo si la llamada es por id persona,
            if (_IDPersona.HasValue)
            {
                // SetDatos always provides both person and zone, so _IDZona.Value below has a
                // value. The room is set to "-1" and the person to the ID, so neither field is
                // asked.
                _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor = "-1"; //Mando la habitación a -1
                _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL).Valor = _IDPersona.Value.ToString();

                ConsultarCodificacionPendiente consulta = new ConsultarCodificacionPendiente();
                consulta.IDZona = _IDZona.Value;
                consulta.Fecha = _FechaDescolgado;
                consulta.IDPersona = _IDPersona.Value;
                _ConsultaEsperada = consulta.GUID;
                // The query is sent right away. Execution then continues below to the snapshot and
                // the first empty-field prompt, which is the bed unless something else is empty,
                // while the reply is awaited.
                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, consulta);

            }
            //Compruebo si el teléfono es de una habitación, si es así, no pido ese campo
            else if (DarHabitacion(_Telefono, dc) != null)
            {
                // When the caller's phone resolves to a room, the room field holds the phone
                // number. Later lookups pass that number back through DarHabitacion, which finds
                // the same zone.
                Log("Llamada recibida desde habitación");
                var campoHab = _ConfiguracionCampos
                                        .FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION);
                if (campoHab != null)
                {
                    campoHab.Valor = _Telefono;
                }
            }
            else if (ATControlLineas.DarDect(_Telefono, dc) != null) //Además compruebo si el teléfono es de tipo dect y, en ese caso, compruebo si esta asignado a una persona
            {
                // A DECT linked to a person pre-fills the staff field with the person ID and
                // applies the group rules, the same ones OnDTMF applies after a PIN. A DECT with
                // no person leaves every field to be asked.
                Log("Llamada recibida desde DECT");
                var persona = DarPersonaDECT(_Telefono, dc);
                if (persona != null)
                {
                    Log("El DECT está asignado a una persona, saltando el campo PERSONAL");
                    //Si el telefono es un detc asignado a una persona, saltamos al siguiente campo y le añadimos el valor por defecto 
                    var campoPersona = _ConfiguracionCampos
                                            .FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL);
                    if (campoPersona != null)
                    {
                        campoPersona.Valor = persona.ID.ToString();
                    }
                    //Compruebo la configuración de grupo
                    PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador cfg = DarConfiguracionTareas(persona.ID);

                    if (cfg != null)
                    {
                        if (cfg.PuedeCodificarTareas == false)
                        {
                            if (cfg.CodigoAccionPorDefecto != null)
                            {
                                //El grupo del trabajador especifica cual debería ser su código por defecto, por tanto, le asignamos el código guardado
                                using(BDDataContext dc3 = new BDDataContext())
                                {
                                    var codigoAccion = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.ACCION);
                                    var accion = dc3.SAT_TipoMotivoAccions.FirstOrDefault(x => x.IDTipoMotivoAccion == cfg.CodigoAccionPorDefecto.Value);
                                    if (codigoAccion != null && accion != null)
                                    {
                                        codigoAccion.Valor = accion.Codigo;
                                    }
                                }
                            }
                        }
                        if (cfg.RequiereCodigoCama == false)
                        {
                            //Como no pide código de cama, lo ponemos a cero
                            var codigoCama = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.CAMA).Valor = "0";
                        }

                    }
                }
            }
            else if (!_ControlLineas.Servicio.MiConfiguracion.PermitirCodExtDesc) //Si no es ninguna de esas opciones, sólo podremos hacer la codificacion si el sistema lo tiene activado como sistema
            {
                // The refusal is queued with the state set to COLGAR. OnMensajeAudioRecibido then
                // moves it to ESPERANDOFIN, and Worker hangs up when the buffer ends. The early
                // return skips the snapshot and the first prompt.
                Log("La llamada proviene de un teléfono no permitido");
                _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                this.DecirDespues((int)Mensajes.NO_SE_PUEDE);
                return;
            }


            // Every accepted path clears any hang-up left pending and starts before the first
            // field.
            _ColgarAlAcabar = EstadoColgarAcabar.NO;
            _CampoActual = -1;

            for (int i = 0; i < _ConfiguracionCampos.Length; i++)
            {
                // Snapshot of the pre-filled values, restored by '#' during field entry.
                _ValoresInicio[i] = _ConfiguracionCampos[i].Valor;
            }

            // Moves to the first empty field and queues its prompt after the initial silence.
            SiguienteCampo();
            DecirTextoCampo(true);

        }

        //Se recibe un paquete de datos FSK
        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
            //No utilizamos FSK

        }

        /// <summary>
        /// Returns the part before '@' after trimming. Example: " 201@host " becomes "201", and a
        /// value without '@' comes back trimmed. A null or blank input returns null.
        /// </summary>
        private string DarExtension(string telefono)
        {
            if (String.IsNullOrEmpty(telefono))
            {
                return null;
            }
            telefono = telefono.Trim();
            if (String.IsNullOrEmpty(telefono))
            {
                return null;
            }

            int aa = telefono.IndexOf('@');

            if (aa == -1)
            {
                return telefono;
            }

            return telefono.Substring(0, aa);
        }

        /// <summary>
        /// Looks through resources of type -61 whose configuration is a TelefonoAtencion with this
        /// extension and whose parent is a resource of type -44. For the first such parent, it
        /// builds an Atencion on that parent's zone and submits it. It returns false when no match
        /// is found.
        /// </summary>
        private bool AtenderAlarma(string telefono)
        {
            Log("Se recibe llamada para codificación desde el teléfono {0}", telefono);
            telefono = DarExtension(telefono);
            Log("Extension asociada {0}", telefono);


            //Buscar si se ha conectado a una alarma y consultar el terminal físico al que está conectado
            using (var dc = new BDDataContext())
            {
                var terminal = dc.REC_Recursos.Where(x => x.IDTipoRecurso == -61);

                BD.REC_Recurso recursoOrigen = null;
                foreach (var recTelefono in terminal)
                {
                    var aux = recTelefono.LeerConfiguracion();
                    if ((aux as PAComun.ConfiguracionRecursosXML.TelefonoAtencion)?.Extension == telefono) // other -61 resources (no settings) are skipped
                    {
                        //extension conectada a terminal
                        if (recTelefono.IDRecursoPadre != null)
                        {
                            // Only a parent of type -44 counts. The first match stops the search.
                            recursoOrigen = dc.REC_Recursos.FirstOrDefault(x => x.ID == recTelefono.IDRecursoPadre.Value && x.IDTipoRecurso == -44);
                            if (recursoOrigen != null)
                            {
                                Log("Conectada al terminal {0}", recursoOrigen.Nombre);
                                Log("Se van a atender las alarmas generadas desde el terminal {0}", recursoOrigen.Nombre);
                                break;
                            }
                        }
                    }
                }

                if (recursoOrigen == null)
                {
                    Log("No tiene asociado ningun terminal");
                    Log("No se atienden alarmas");
                    return false;
                }
                // The attention is flagged as attention only, not activity, and covers everything
                // pending without queuing when nothing is pending. Person and media resource are
                // left null.
                Atencion atencion = new Atencion();
                atencion.PuedeSerActividad = false;
                atencion.PuedeSerAtencion = true;
                atencion.AccionActividad = 0;
                atencion.FechaAtencion = DateTime.Now;
                atencion.IDHabitacion = recursoOrigen.PLA_Zona.ID;
                atencion.IDTerminal = recursoOrigen.ID;
                atencion.IDPersona = null;
                atencion.IDRecursoMedio = null;
                atencion.FechaRecepcion = DateTime.Now;
                atencion.EncolarSiNoPendientes = false;
                atencion.AtenderTodo = true;

                _ControlLineas.Servicio.EjecutarAtencion(atencion);
                return true;
            }

        }

        //Llamando
        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            // Alarm attention is checked first and accepts at once, before the busy check and
            // before _Telefono and the SetDatos fields are touched. A call arriving on an active
            // line is answered as busy.
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);

            if (AtenderAlarma(Numero))
            {
                return LineaVoIP.RespuestaEntrante.ACEPTAR;
            }
            //Si estoy ocupado, no acepto llamadas
            if (base.Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return LineaVoIP.RespuestaEntrante.OCUPADO;
            }

            // For that central type the caller number is taken from CallID instead of Numero.
            // Either way the result then passes through ProcesarTelefonoRecibido.
            if (this._ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.OJO_EL_SIP_TRUNK_NO_SE_EN_QUE_CONSISTE)
            {
                this._Telefono = String.Copy(CallID);
            }
            else
            {
                this._Telefono = String.Copy(Numero);
            }
            _Telefono = ProcesarTelefonoRecibido(this._Telefono);
            Log("Extensión: {0}", _Telefono);
            Log("Respuesta: ACEPTAR");
            //Este tipo de llamada puede tener campos como persona pasados de la lamada
            _IDAviso = null;
            // Clearing the SetDatos values means an accepted incoming call does not reuse data
            // left by an earlier SetDatos call.
            _IDPersona = null;
            _IDZona = null;
            return LineaVoIP.RespuestaEntrante.ACEPTAR;
        }

        //El worker
        public override void Worker()
        {

            //Compruebo si el tiempo de teclear ha expirado y en tal caso, cuelgo la llamada
            if (Estado != LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                // Worker does nothing unless a call is active.
                return;
            }

            // Example: after a pick-up with no keys, the first Worker pass more than 15 seconds
            // later hangs up. The menu is exempt from this timeout.
            if (((DateTime.Now - _TiempoUltimoTono).TotalSeconds > 15) && (_EstadoCodificacion != EstadoCodificacion.CONSULTACODIGOS))
            {
                Log("Colgando por timeout");
                Colgar();
            }


            if (_MensajeSonando) //Indica que se esta reproduciendo un mensaje
            {
                if (BufferTerminado() && _TiempoUltimoMensaje == null) //Si FinMensaje ha ocurrido mientras no nos ha dado tiempo a cambiar el valor del sonando, lo cambiamos aquí, no tiene mucho sentido pero bueno, alguna vez puede que ocurra
                {
                    _TiempoUltimoMensaje = DateTime.Now;
                    _MensajeSonando = false;
                }
            }

            //Compruebo si la finalización del mensaje se ha producido hace más de 3 segundos y hay que repetir el último mensaje efectuado
            if (_TiempoUltimoMensaje != null && (_ColgarAlAcabar == EstadoColgarAcabar.NO) && (_EstadoCodificacion != EstadoCodificacion.CONSULTACODIGOS))
            {
                // Example: if a prompt ends at t=10 s with nothing spoken after it, the first
                // Worker pass from t=13 s repeats the current prompt at once. DecirTextoCampo then
                // clears the timer, so the next repeat waits for that prompt to end. Repeats are
                // suppressed while a hang-up is pending or the menu is open.
                if ((DateTime.Now - _TiempoUltimoMensaje.Value).TotalSeconds >= 3)
                {
                    DecirTextoCampo(false);
                }
            }

            if (_ColgarAlAcabar == EstadoColgarAcabar.ESPERANDOFIN)
            {
                // Hangs up once the closing message has fully played, then returns the state to
                // NO.
                if (BufferTerminado())
                {
                    Log("Colgando por finalización de mensaje de texto");
                    base.Colgar();
                    _ColgarAlAcabar = EstadoColgarAcabar.NO;
                }
            }
        }



        //Se piden los mensajes pregrabados que puede necesitar esta línea
        public override List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            // Returns a new list built from the static table on each request.
            return ListaMensajes.ToList();
        }

        //Configurara linea
        public override string Configurar(string config)
        {

            // This line takes no configuration; the input is ignored and "" is returned.
            return "";
        }

        //Indica si hay configurar o no
        public override bool TieneConfiguracion
        {
            get
            {
                return false;
            }
        }

        private void RealizarCodificacion()
        {
            // Submits a coding with no action and bed 0. OnEventoRecibido calls it in task modes.
            // The person comes from the field, the zone from SetDatos or the room field, and the
            // media resource is chosen as in OnDTMF. Setting COLGAR first ends the call after the
            // result message.
            _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
            Codificacion codificar = new Codificacion();
            BDDataContext dc = new BDDataContext();

            var campopersona = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL).Valor;
            int _IDPersonaAux = 0;
            if (int.TryParse(campopersona, out _IDPersonaAux))
            {
                codificar.IDPersona = _IDPersonaAux;
            }
            else
            {
                codificar.IDPersona = null;
            }
            codificar.IDAccion = null;
            if (_IDZona.HasValue)
            {
                codificar.IDHabitacion = _IDZona.Value;
            }
            else
            {
                codificar.IDHabitacion = DarHabitacion(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor, dc).ID;
            }


            codificar.IDAviso = _IDAviso;

            codificar.Cama = 0;

            REC_Recurso terminal = ATControlLineas.DarDect(_Telefono, dc);

            if (terminal != null)
            {
                codificar.IDRecursoMedio = terminal.ID;
            }
            else
            {

                try
                {
                    terminal = DarTerminal(_ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION).Valor, dc);
                    codificar.IDRecursoMedio = terminal.ID;
                }
                catch
                {
                    codificar.IDRecursoMedio = null;
                }
            }
            codificar.FechaCodificacion = _FechaDescolgado;
            Guid petGUID = _ControlLineas.Servicio.EjecutarCodificacion(codificar);
            _EjecucionEsperada = petGUID;
        }

        //Al recibir un evento de la cuenta se le informa a esta linea
        public override void OnEventoRecibido(PGEvento evento)
        {
            // Handles the replies to the two requests this line sends, matched to the current call
            // by GUID.
            if (evento is RespuestaConsultaCodificacion)
            {

                var res = evento as RespuestaConsultaCodificacion;
                // A reply is handled only when it matches the stored query GUID, so replies after
                // a hang-up or for another line are ignored.
                if (_ConsultaEsperada.HasValue && (_ConsultaEsperada.Value == res.Referencia))
                {

                    switch (res.Resultado)
                    {
                        // With nothing pending, the current audio is cut, the message is spoken
                        // and the call ends after it.
                        case RespuestaConsultaCodificacion.ResultadoConsulta.NO_EXISTEN_CODIFICACIONES_PENDIENTES:
                            this.StopBuffer();
                            _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                            Decir((int)Mensajes.CODIFICACION_INCORRECTA);

                            break;
                        case RespuestaConsultaCodificacion.ResultadoConsulta.CODIFICACIONES_PENDIENTES_ALARMA:
                            // Alarm mode restricts action codes to IDTipoAccion 5. Bed and action
                            // are cleared even if a group rule pre-filled them, and entry jumps
                            // back to the bed field.
                            _ModoCodificacion = ModoCodificacion.MODO_ALARMA;
                            this.StopBuffer();
                            Decir((int)Mensajes.FIN_ALARMA);
                            //Vaciar los campos cama y acción y mandar a codificar cama
                            var campoCama = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.CAMA);
                            var campoAccion = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.ACCION);

                            campoCama.Valor = "";
                            campoAccion.Valor = "";

                            for (int i = 0; i < _ConfiguracionCampos.Length; i++)
                            {
                                if (_ConfiguracionCampos[i].Campo == CampoCodificacion.TipoCampo.CAMA)
                                {
                                    _CampoActual = i;
                                    break;
                                }
                            }

                            DecirTextoCampo(true);
                            break;
                        case RespuestaConsultaCodificacion.ResultadoConsulta.CODIFICACIONES_PENDIENTES_PUEDE_INICIAR_TAREAS:
                            // In task-start mode, a completed form is submitted at once without an
                            // action. Otherwise the announcement is spoken and the field already
                            // selected in OnDTMF is queued.
                            _ModoCodificacion = ModoCodificacion.MODO_TAREA;
                            if(_NoHayMas)
                            {
                                RealizarCodificacion();
                            }
                            else
                            {
                                this.StopBuffer();
                                Decir((int)Mensajes.INICIO_TAREA);
                                DecirTextoCampo(true);
                            }
                         
                            break;

                        case RespuestaConsultaCodificacion.ResultadoConsulta.CODIFICACIONES_PENDIENTES_PUEDE_FINALIZAR_TAREAS:

                            // This branch speaks the INICIO_TAREA message. It submits at once when
                            // the current field is the action or the bed, or when nothing is left,
                            // and both person and room are known. Otherwise it prompts for the
                            // current field.
                            var psersona = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.PERSONAL);
                            var thab = _ConfiguracionCampos.FirstOrDefault(x => x.Campo == CampoCodificacion.TipoCampo.HABITACION);
                            _ModoCodificacion = ModoCodificacion.MODO_TAREA;
                            this.StopBuffer();
                            Decir((int)Mensajes.INICIO_TAREA);
                           
                            if (_ConfiguracionCampos[_CampoActual].Campo == CampoCodificacion.TipoCampo.ACCION ||_ConfiguracionCampos[_CampoActual].Campo == CampoCodificacion.TipoCampo.CAMA || _NoHayMas)
                            {
                                if (!String.IsNullOrEmpty(psersona.Valor) && !String.IsNullOrEmpty(thab.Valor))
                                {
                                    //Envio la codificación además
                                    RealizarCodificacion();
                                    break;
                                }
                            }
                            DecirTextoCampo(true);
                            break;

                        case RespuestaConsultaCodificacion.ResultadoConsulta.CODIFICACIONES_PENDIENTES_CAMBIA_ESTADO:
                            // This branch follows the same pattern as task start but speaks
                            // FIN_TAREA before prompting.
                            _ModoCodificacion = ModoCodificacion.MODO_TAREA;
                            if (_NoHayMas)
                            {
                                RealizarCodificacion();
                            }
                            else
                            {
                                this.StopBuffer();
                                Decir((int)Mensajes.FIN_TAREA);
                                DecirTextoCampo(true);
                            }
                            break;
                    }

                    // The query GUID is cleared after any result, so a second copy of the reply is
                    // ignored.
                    _ConsultaEsperada = null;
                }
            }
            else if (evento is RespuestaCodificacion)
            {
                var res = evento as RespuestaCodificacion;
                bool esperada;
                // The GUID is read under the same lock that OnDTMF holds while storing it, so this
                // check sees the stored value.
                lock (this)
                    esperada = _EjecucionEsperada.HasValue && (_EjecucionEsperada.Value == res.Referencia);
                if (esperada)
                {
                    // Every matched result ends the call after its message. OK, AVISO_CODIFICADO
                    // and AVISO_CODIFICADO_CON_TAREA_FINALIZADA each have their own message. Any
                    // other result speaks CODIFICACION_INCORRECTA, the same message used when no
                    // coding is pending.
                    this.StopBuffer();
                    _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                    if (res.Resultado == RespuestaCodificacion.ResultadoCodificacion.OK)
                    {
                        Decir((int)Mensajes.CODIFICACION_CORRECTA);
                    }
                    else if (res.Resultado == RespuestaCodificacion.ResultadoCodificacion.AVISO_CODIFICADO)
                    {
                        Decir((int)Mensajes.COD_INICIO_TAREA);
                    }
                    else if (res.Resultado == RespuestaCodificacion.ResultadoCodificacion.AVISO_CODIFICADO_CON_TAREA_FINALIZADA)
                    {
                        Decir((int)Mensajes.COD_FIN_TAREA);
                    }
                    else
                    {
                        Decir((int)Mensajes.CODIFICACION_INCORRECTA);
                    }


                    _EjecucionEsperada = null;
                }
            }
        }

        //Que eventos debería recibir esta linea
        public override List<Type> OnPeticionEventos()
        {
            // Subscribes to exactly the two reply types that OnEventoRecibido handles.
            return new List<Type>() { typeof(RespuestaConsultaCodificacion), typeof(RespuestaCodificacion) };
        }

        //Al acabarse de recibir un mensaje se le informa a esta linea
        public override void OnMensajeAudioRecibido()
        {
            // Moving COLGAR to ESPERANDOFIN here lets Worker hang up once the buffer drains.
            // _MensajeSonando starts the chain that leads to the prompt repeat.
            if (_ColgarAlAcabar == EstadoColgarAcabar.COLGAR)
            {
                _ColgarAlAcabar = EstadoColgarAcabar.ESPERANDOFIN;
            }
            _MensajeSonando = true;
        }

        //Cuando se ha cambiado la configuración de la línea externamente
        internal override void OnConfiguracionCambiada()
        {
            // Rebuilds the fields so new digit lengths from the configuration take effect.
            LeerConfiguracionCampos();
        }

        //Cuando se inicia la línea
        public override void OnIniciar()
        {
            // The field array must exist before the first call arrives, because OnDescolgar and
            // OnDTMF index into it.
            LeerConfiguracionCampos();
        }

        //Cuando se conecta o se desconecta un terminal de esta línea
        public override void OnConexion(ATLinea linea, bool ip)
        {

        }




        #region ICodificacionDirecta Members

        /// <summary>
        /// Person and zone are always set together and the notice is optional. OnDescolgar uses
        /// them to skip the room and person fields and send the query at once.
        /// </summary>
        public void SetDatos(int idpersona, int idzona, int? idaviso)
        {
            _IDAviso = idaviso;
            _IDPersona = idpersona;
            _IDZona = idzona;
        }
        #endregion

        public void LlamarCodificar(string extension)
        {
            // Passes the extension and the literal "CODIFICAR" to Llamar.
            Llamar(extension, "CODIFICAR");
        }
    }
}
