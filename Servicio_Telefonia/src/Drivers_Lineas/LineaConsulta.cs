/*
 * Answers incoming SIP calls with a keypad menu of data queries: locating people or resources,
 * pending tasks, hours worked, room temperature and recording a clock-in. At hook-off the line
 * reads the menu entries whose module and service gates pass. The first valid digit creates the
 * matching Consultor by reflection, and every later tone, Worker tick and received event is
 * forwarded to that one object until the next call. A consultor answers by speaking through
 * DecirFrase and can set SolicitarColgarAlAcabar. OnMensajeAudioRecibido then arms
 * _ColgarAlAcabar, and Worker hangs up once playback has finished. Worker also hangs up after 15
 * seconds with no tones and no audio playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using BD;
using PGNucleo;
using PAComun;
using PAComun.Clases;
using System.Globalization;

namespace Servicio_Telefonia.Drivers_Lineas
{
    /// <summary>
    /// Line driver built on LineaLogGenerico, whose Log, Decir, DecirDespues, Colgar and
    /// playback-buffer calls carry all audio and call control here. Each call moves through
    /// _EstadoGeneral, and the nested consultors keep their own sub-states.
    /// </summary>
    internal sealed class LineaConsulta : LineaLogGenerico
    {
        /// <summary>
        /// INICIAL while waiting for the menu digit. CONSULTANDO once a Consultor has been chosen;
        /// from then on every tone goes to that consultor until OnDescolgar resets the line for the
        /// next call.
        /// </summary>
        enum EstadoGeneral
        {
            INICIAL,
            CONSULTANDO
        }

        /// <summary>
        /// Kind of query chosen, copied from the selected Consulta into _ModoGeneral. NINGUNA is
        /// restored at each hook-off.
        /// </summary>
        enum TipoConsulta
        {
            NINGUNA = 0,
            LOCALIZACION = 1,
            TAREAS = 2,
            HORAS = 3,
            TEMPERATURA = 4,
            FICHAJE = 5
        }

        /// <summary>
        /// One menu entry: the digit that selects it, the sentence read in the menu, a module gate
        /// and a service gate (-1 means no requirement), and the type created when it is picked.
        /// That type must implement Consultor and have a parameterless constructor, or
        /// Activator.CreateInstance or the cast in OnDTMF throws.
        /// </summary>
        private class Consulta
        {
            public char Tono;
            public string Texto;
            public int ModuloLicencia;
            public int Servicio;
            public TipoConsulta TipoConsulta;
            public Type Consultor;

            public Consulta(char tono, string texto, int modulo, int servicio, TipoConsulta consulta, Type consultor)
            {
                Tono = tono;
                Texto = texto;
                ModuloLicencia = modulo;
                this.TipoConsulta = consulta;
                this.Consultor = consultor;
                this.Servicio = servicio;
            }
        }

        /// <summary>
        /// Contract between the line and a query handler. OnIniciar is called once, right after
        /// creation, with the parent line. OnTono receives every later tone, OnWorker runs on each
        /// Worker pass while the call is active, and OnEvento receives every event passed to
        /// OnEventoRecibido.
        /// </summary>
        interface Consultor
        {
            String Estado { get; }
            void OnIniciar(LineaConsulta lineaPadre);
            void OnTono(char tono);
            void OnWorker();
            void OnEvento(PGEvento evento);
        }

        /// <summary>
        /// Filled in OnIniciar. Its order is the order the menu is read, and on a repeated digit
        /// the first entry that passes its gates wins.
        /// </summary>
        List<Consulta> ListaConsultas;

        /// <summary>
        /// Reference time for the 15-second inactivity hang-up in Worker. Hook-off, every tone,
        /// audio still playing, and ConsultorTemperatura while it waits for a reply all refresh it.
        /// </summary>
        private DateTime _TiempoUltimoTono;
        /// <summary>
        /// Caller identity taken in OnLlamando. Consultors match it against a resource's configured
        /// telephone to recognise the caller's own device.
        /// </summary>
        private string _Telefono;
        private EstadoGeneral _EstadoGeneral;
        private TipoConsulta _ModoGeneral;
        private Consultor _Consultor;
        /// <summary>
        /// Two-step hang-up: a consultor sets _SolicitarColgarAlAcabar, OnMensajeAudioRecibido
        /// turns it into _ColgarAlAcabar, and Worker hangs up once the buffer is finished.
        /// OnDescolgar clears both flags for each new call.
        /// </summary>
        private bool _ColgarAlAcabar;
        private bool _SolicitarColgarAlAcabar;

        /// <summary>
        /// At rest the idle resource text is shown. During a call it shows either the general state
        /// name or the consultor's class name and its own state, for example "ConsultorFichaje:
        /// CONFIRMAR".
        /// </summary>
        public override string TextoEstado
        {
            get
            {
                if (Estado == LineaVoIP.EstadoLinea.SIP_REPOSO)
                {


                    return Properties.Resources.ATLinea_Reposo;
                }
                else
                {
                    if (_Consultor == null)
                        return _EstadoGeneral.ToString();
                    else
                        return _Consultor.GetType().Name + ": " + _Consultor.Estado;
                }
            }
        }

        /// <summary>
        /// The line has no configuration: the getter returns an empty string and the setter ignores
        /// its value.
        /// </summary>
        public override string ConfiguracionXML
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public override string NombreTipoLinea
        {
            get
            {
                return Properties.Resources.LineaConsulta_LineaDeConsultaDeDatos;
            }
        }

        /// <summary>
        /// Write-only hook through which consultors ask for the call to end after their answer has
        /// been spoken.
        /// </summary>
        internal bool SolicitarColgarAlAcabar
        {
            set
            {
                _SolicitarColgarAlAcabar = value;
            }
        }
        internal string Telefono
        {
            get
            {
                return _Telefono;
            }
        }

        /// <summary>
        /// Logs the sentence and then plays it with Decir, so the log shows every answer a
        /// consultor speaks.
        /// </summary>
        private void DecirFrase(string frase)
        {
            Log("Diciendo: " + frase);
            Decir(frase, false);
        }

        /// <summary>
        /// Only logs the reason. The call state is not reset here but at the next OnDescolgar.
        /// </summary>
        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            Log("Colgado: {0}", Razon.ToString());
        }

        /// <summary>
        /// Routes each keypad tone. In INICIAL it selects a menu entry; in CONSULTANDO it forwards
        /// the tone to the active consultor.
        /// </summary>
        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}", tono);
            // Every key press restarts the 15-second inactivity window checked in Worker.
            ResetTimeout();

            // A key press cuts off any prompt still playing, so a caller who already knows the
            // menu does not have to wait for it.
            if (!BufferTerminado())
            {
                StopBuffer();
            }

            if (_EstadoGeneral == EstadoGeneral.INICIAL)
            {
                // Scans the entries in list order and takes the first whose digit matches and
                // whose module and service gates pass. An entry failing either gate behaves
                // exactly like an unknown digit.
                foreach (Consulta consulta in ListaConsultas)
                {
                    if (consulta.Tono == tono && ModuloConPermiso(consulta.ModuloLicencia) && ExisteServicio(consulta.Servicio))
                    {
                        _ModoGeneral = consulta.TipoConsulta;
                        _EstadoGeneral = EstadoGeneral.CONSULTANDO;
                        // A fresh consultor instance is created for each call, so no query state
                        // carries over from a previous caller.
                        _Consultor = (Consultor)Activator.CreateInstance(consulta.Consultor);

                        if (_Consultor != null)
                            _Consultor.OnIniciar(this);

                        OnCambioEstado();

                        break;
                    }
                }
                // Still INICIAL means no entry matched: the caller hears the error sentence and
                // then the menu again.
                if (_EstadoGeneral == EstadoGeneral.INICIAL)
                {
                    Decir(Properties.Resources.LineaConsulta_ElValorIntroducidoNoEsCorrecto, false);
                    DecirOpcionesConsulta();
                }
            }
            else
            {
                // Once a query is chosen, every tone goes to it. There is no way back to the menu
                // within the same call.
                if (_Consultor != null)
                    _Consultor.OnTono(tono);
            }
        }

        /// <summary>
        /// -1 switches the check off. Otherwise the module must be in the licence's module list;
        /// for example, entry '1' with module 12000 is offered only when 12000 is listed.
        /// </summary>
        bool ModuloConPermiso(int modulo)
        {
            if (modulo == -1)
                return true;

            if (_ControlLineas.Servicio.Servidor.Licencia.ModulosLicenciados.Contains(modulo))
                return true;

            return false;
        }

        /// <summary>
        /// Same rule as ModuloConPermiso but against the licensed service list. Entry '2' here
        /// depends on service 5.
        /// </summary>
        bool ExisteServicio(int servicio)
        {
            if (servicio == -1)
                return true;

            if (_ControlLineas.Servicio.Servidor.Licencia.ServiciosLicenciados.Contains(servicio))
                return true;

            return false;
        }


        /// <summary>
        /// Joins the text of every entry passing both gates, each followed by ". "; two valid
        /// entries A and B give "A. B. ". If none pass, an empty string is queued. The text is
        /// queued with DecirDespues rather than spoken with Decir.
        /// </summary>
        void DecirOpcionesConsulta()
        {
            string texto = "";
            foreach (Consulta consulta in ListaConsultas)
            {
                if (ModuloConPermiso(consulta.ModuloLicencia) && ExisteServicio(consulta.Servicio))
                    texto += consulta.Texto + ". ";
            }

            DecirDespues(texto);
        }

        /// <summary>
        /// Starts each call. It resets the timer, drops queued messages, clears both hang-up flags,
        /// returns to INICIAL and discards any consultor from the previous call before reading the
        /// menu.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {
            ResetTimeout();

            VaciarColaMensajes();

            Log("Descolgando");
            _ColgarAlAcabar = false;
            _SolicitarColgarAlAcabar = false;

            _EstadoGeneral = EstadoGeneral.INICIAL;
            _ModoGeneral = TipoConsulta.NINGUNA;
            _Consultor = null;
            OnCambioEstado();

            // A silence is generated before the menu is queued.
            GeneraSilencio(1000);
            DecirOpcionesConsulta();
        }

        void ResetTimeout()
        {
            _TiempoUltimoTono = DateTime.Now;
        }

        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
        }

        /// <summary>
        /// Decides whether to answer: an already active line replies busy. Otherwise it stores the
        /// caller identity that consultors later use to recognise the caller's device.
        /// </summary>
        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);
            if (Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return LineaVoIP.RespuestaEntrante.OCUPADO;
            }

            // For the exchange type checked here, the caller is identified by the call ID instead
            // of the number. Both are copied into a new string and then normalised by
            // ProcesarTelefonoRecibido.
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.MitelSip)
                _Telefono = string.Copy(CallID);
            else
                _Telefono = string.Copy(Numero);

            _Telefono = ProcesarTelefonoRecibido(_Telefono);

            Log("Extensión: {0}", _Telefono);

            Log("Respuesta: ACEPTAR");
            return LineaVoIP.RespuestaEntrante.ACEPTAR;
        }

        /// <summary>
        /// Periodic pass that does nothing unless a call is active. The consultor tick runs after
        /// the line's own checks, even in a pass where Colgar was just called.
        /// </summary>
        public override void Worker()
        {
            if (Estado != LineaVoIP.EstadoLinea.SIP_ACTIVA)
                return;

            // More than 15 seconds since the last refresh of _TiempoUltimoTono hangs up.
            if ((DateTime.Now - _TiempoUltimoTono).TotalSeconds > 15)
            {
                Log("Colgando por timeout");
                Colgar();
            }

            // While audio is still playing the timer keeps being refreshed, so a long answer never
            // counts as caller inactivity; the 15 seconds effectively run from the end of playback
            // or from the last tone.
            if (!BufferTerminado())
                ResetTimeout();

            // Ends the call only after the requested final answer has fully played.
            if (_ColgarAlAcabar && BufferTerminado())
            {
                Log("Colgando por finalización de mensaje de texto");
                Colgar();
            }

            if (_Consultor != null)
                _Consultor.OnWorker();
        }

        /// <summary>
        /// No prerecorded messages: a new empty list is returned on each call.
        /// </summary>
        public override List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            List<PAComun.ServicioVoz.MensajePregrabado> lista = new List<PAComun.ServicioVoz.MensajePregrabado>();

            return lista;
        }
        /// <summary>
        /// Configuration is not supported: Configurar returns an empty string and
        /// TieneConfiguracion is false.
        /// </summary>
        public override string Configurar(string config)
        {
            return "";
        }
        public override bool TieneConfiguracion
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Events are passed only to the active consultor. While the line is in INICIAL, or between
        /// calls, they are dropped.
        /// </summary>
        public override void OnEventoRecibido(PGEvento evento)
        {
            if (_Consultor != null)
                _Consultor.OnEvento(evento);
        }
        /// <summary>
        /// Asks for the two reply types the consultors wait for: the pending-tasks reply handled by
        /// ConsultorTareasPendientes and the terminal-datum reply handled by ConsultorTemperatura.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            List<Type> lista = new List<Type>();
            lista.Add(typeof(PAComun.ServicioAlarmas.RespuestaTareasPendientesTarjeta));
            lista.Add(typeof(PAComun.ServicioTelefonia.RespuestaDatoTerminal));
            return lista;
        }
        /// <summary>
        /// Arms the hang-up only when a consultor has already requested it, so a request made by a
        /// consultor takes effect at the next call of this method.
        /// </summary>
        public override void OnMensajeAudioRecibido()
        {
            if (_SolicitarColgarAlAcabar)
                _ColgarAlAcabar = true;
        }
        /// <summary>
        /// Builds the menu: digits 1 to 5, each with its prompt, its module and service gates (-1
        /// meaning none) and its handler type. Reordering these entries changes the spoken menu
        /// order.
        /// </summary>
        public override void OnIniciar()
        {
            ListaConsultas = new List<Consulta>();
            ListaConsultas.Add(new Consulta('1', Properties.Resources.LineaConsulta_Pulse1ParaConsultarLaLocalizacionDeUsuarios, 12000, -1, TipoConsulta.LOCALIZACION, typeof(ConsultorLocalizacion)));
            ListaConsultas.Add(new Consulta('2', Properties.Resources.LineaConsulta_Pulse2ParaConsultarLasTareasPendientes, -1, 5, TipoConsulta.TAREAS, typeof(ConsultorTareasPendientes)));
            ListaConsultas.Add(new Consulta('3', Properties.Resources.LineaConsulta_Pulse3ParaConsultarLasHorasTrabajadas, 11000, -1, TipoConsulta.HORAS, typeof(ConsultorHorasTrabajadas)));
            ListaConsultas.Add(new Consulta('4', Properties.Resources.LineaConsulta_Pulse4ParaConsultarLaTemperaturaEnUnaHabitacio_Etc, -1, -1, TipoConsulta.TEMPERATURA, typeof(ConsultorTemperatura)));
            ListaConsultas.Add(new Consulta('5', Properties.Resources.LineaConsulta_Pulse5ParaFichar, 11000, -1, TipoConsulta.FICHAJE, typeof(ConsultorFichaje)));
        }
        public override void OnConexion(ATLinea linea, bool ip)
        {
        }

        /// <summary>
        /// Location query. The caller types a room number, or a name spelled on the phone keypad,
        /// and presses '*'; '#' clears the input. Last known positions from the previous five days
        /// are spoken, followed by the prompt again. It never asks for a hang-up, so the call ends
        /// when the caller hangs up or on the inactivity timeout.
        /// </summary>
        private class ConsultorLocalizacion : Consultor
        {
            private LineaConsulta _LineaPadre;
            private string _Tonos;

            /// <summary>
            /// Keypad letter groups in upper case, including accented vowels and Ñ on 6. '1' maps
            /// to an empty group, so a digit string containing '1' never matches a name. '0', '*'
            /// and '#' map to a space.
            /// </summary>
            Dictionary<char, string> _NumerosALetra = new Dictionary<char, string>()
                    {
                    {'0', " "},
                    {'1', ""},
                    {'2', "ABCÁÀÄÂ"},
                    {'3', "DEFÉÈËÊ"},
                    {'4', "GHIÍÌÏÎ"},
                    {'5', "JKL"},
                    {'6', "MNÑOÓÒÖÔ"},
                    {'7', "PQRS"},
                    {'8', "TUVÚÙÜÛ"},
                    {'9', "WXYZ"},
                    {'*',  " "},
                    {'#', " "}
                    };

            enum EstadoConsulta
            {
                RECIBIENDO,
                CONSULTANDO,
                RESULTADO
            }

            /// <summary>
            /// Only ever set to RECIBIENDO in this class; it is reported through Estado.
            /// </summary>
            EstadoConsulta _EstadoConsulta;

            public string Estado
            {
                get { return _EstadoConsulta.ToString(); }
            }
            /// <summary>
            /// Keeps the parent line, clears the typed digits and speaks the room-or-name prompt.
            /// </summary>
            public void OnIniciar(LineaConsulta lineaPadre)
            {
                _LineaPadre = lineaPadre;
                _EstadoConsulta = EstadoConsulta.RECIBIENDO;
                _Tonos = "";

                _LineaPadre.Decir(Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc, false);
                _LineaPadre.OnCambioEstado();
            }
            /// <summary>
            /// First zone of type 1 whose name ends with a space plus the number. For example, "12"
            /// matches "Room 12" but not "Room 112".
            /// </summary>
            private PLA_Zona DarHabitacionPorNumero(string numero, BDDataContext dc)
            {
                return (from x in dc.PLA_Zonas
                        where x.Nombre.EndsWith(" " + numero) && x.IDTipoZona == 1
                        select x).FirstOrDefault();
            }
            /// <summary>
            /// First looks for a telephone-device resource of type -5 whose configured Telefono
            /// equals the typed digits and returns that resource's zone. If none matches, it falls
            /// back to the name match. Any exception returns null. All resources of that type are
            /// loaded with ToList before their configuration is read in memory.
            /// </summary>
            private PLA_Zona DarHabitacion(string telefono, BDDataContext dc)
            {
                try
                {
                    List<REC_Recurso> lista = (from x in dc.REC_Recursos
                                               where x.IDTipoRecurso == -5
                                               select x).ToList();
                    if (lista != null)
                    {
                        REC_Recurso rec = lista.FirstOrDefault(x => ((PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico)x.LeerConfiguracion()).Telefono == telefono);
                        if (rec == null)
                            return DarHabitacionPorNumero(telefono, dc);
                        return rec.PLA_Zona;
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
            /// <summary>
            /// True when the person has any VLOC_Personas row dated less than five days before now.
            /// </summary>
            public bool TieneLocalizacion(BDDataContext dc, PAC_Persona persona)
            {
                return (from x in dc.VLOC_Personas
                        where x.IDPersona == persona.ID && (DateTime.Now - x.Fecha).TotalDays < 5
                        select x).FirstOrDefault() != null;
            }
            /// <summary>
            /// Builds the spoken sentence for a person's position. When both zone ids are null, the
            /// person is reported outside the centre since the stored hour and minute. Otherwise
            /// IDZona is tried first and IDZonaPlano is used when that lookup finds nothing.
            /// </summary>
            private string DarPosicion(BDDataContext dc, VLOC_Persona posicion, PAC_Persona persona)
            {
                if (posicion.IDZona == null && posicion.IDZonaPlano == null)
                {
                    string texto = string.Format(Properties.Resources.LineaConsulta_ElUsuario0SeEncuentraFueraDelCentroDesdeLas1Y2, new object[]{
                                    persona.NombreCompleto,
                                    posicion.Fecha.Hour,
                                    posicion.Fecha.Minute});
                    // The date suffix is added only when the day of the month differs from today.
                    // For example, a position from the 3rd read on the 4th adds day 3 and the
                    // current culture's name of that month, taken from MonthNames[Month - 1]
                    // because that array is zero-based.
                    if (posicion.Fecha.Day != DateTime.Now.Day)
                        texto += " " + string.Format(Properties.Resources.LineaConsulta_DelDia0De1, posicion.Fecha.Day, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[posicion.Fecha.Month - 1]);
                    return texto;
                }
                PLA_Zona zona = null;
                if (posicion.IDZona != null)
                    zona = (from x in dc.PLA_Zonas
                            where x.ID == posicion.IDZona.Value
                            select x).FirstOrDefault();
                if (zona == null)
                {
                    zona = (from x in dc.PLA_Zonas
                            where x.ID == posicion.IDZonaPlano.Value
                            select x).FirstOrDefault();
                }
                string texto2 = string.Format(Properties.Resources.LineaConsulta_ElUsuario0SeEncuentraEn1DesdeLas2Y3, new object[]{
                                    persona.NombreCompleto,
                                    zona.Nombre,
                                    posicion.Fecha.Hour,
                                    posicion.Fecha.Minute});
                if (posicion.Fecha.Day != DateTime.Now.Day)
                    texto2 += " " + string.Format(Properties.Resources.LineaConsulta_DelDia0De1, posicion.Fecha.Day, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[posicion.Fecha.Month - 1]);
                return texto2;
            }
            /// <summary>
            /// Same sentence rules as the person overload, but using the resource's Descripcion and
            /// the resource-specific resource strings.
            /// </summary>
            private string DarPosicion(BDDataContext dc, VLOC_Recurso posicion, REC_Recurso recurso)
            {
                if (posicion.IDZona == null && posicion.IDZonaPlano == null)
                {
                    string texto = string.Format(Properties.Resources.LineaConsulta_ElRecurso0SeEncuentraFueraDelCentroDesdeLas1Y2, new object[]{
                                    recurso.Descripcion,
                                    posicion.Fecha.Hour,
                                    posicion.Fecha.Minute});
                    if (posicion.Fecha.Day != DateTime.Now.Day)
                        texto += " " + string.Format(Properties.Resources.LineaConsulta_DelDia0De1, posicion.Fecha.Day, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[posicion.Fecha.Month - 1]);
                    return texto;
                }
                PLA_Zona zona = null;
                if (posicion.IDZona != null)
                    zona = (from x in dc.PLA_Zonas
                            where x.ID == posicion.IDZona.Value
                            select x).FirstOrDefault();
                if (zona == null)
                {
                    zona = (from x in dc.PLA_Zonas
                            where x.ID == posicion.IDZonaPlano.Value
                            select x).FirstOrDefault();
                }
                string texto2 = string.Format(Properties.Resources.LineaConsulta_ElRecurso0SeEncuentraEn1DesdeLas2Y3, new object[]{
                                    recurso.Descripcion,
                                    zona.Nombre,
                                    posicion.Fecha.Hour,
                                    posicion.Fecha.Minute});
                if (posicion.Fecha.Day != DateTime.Now.Day)
                    texto2 += " " + string.Format(Properties.Resources.LineaConsulta_DelDia0De1, posicion.Fecha.Day, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[posicion.Fecha.Month - 1]);
                return texto2;
            }
            /// <summary>
            /// Prefix match between typed digits and a name. Each digit must cover the upper-cased
            /// letter at the same position; for example, "26" matches "Ana" because A is in group 2
            /// and N in group 6. A null or empty name, or one shorter than the digits, fails. An
            /// empty digit string matches every non-empty name.
            /// </summary>
            private bool EsNombreEquivalente(string numeros, string nombre)
            {
                int index = 0;
                if (string.IsNullOrEmpty(nombre))
                    return false;

                if (nombre.Length < numeros.Length)
                    return false;

                foreach (char c in numeros)
                {
                    string validos = _NumerosALetra[c];
                    char letra = Char.ToUpper(nombre[index]);
                    if (!validos.Contains(letra))
                        return false;
                    index++;
                }
                return true;
            }
            /// <summary>
            /// A person matches if the digits fit the start of the full name, the first name or
            /// either surname.
            /// </summary>
            private bool EsNombreEquivalente(string numeros, PAC_Persona persona)
            {
                return EsNombreEquivalente(numeros, persona.NombreCompleto) ||
                    EsNombreEquivalente(numeros, persona.Nombre) ||
                    EsNombreEquivalente(numeros, persona.Apellido1) ||
                    EsNombreEquivalente(numeros, persona.Apellido2);
            }
            /// <summary>
            /// '#' discards the typed digits, '*' submits them and any other tone is appended. The
            /// digit buffer is cleared after every submission, whatever the outcome.
            /// </summary>
            public void OnTono(char tono)
            {
                if (tono == '#')
                {
                    _Tonos = "";
                }
                else
                    if (tono == '*')
                    {
                        // The length alone decides the branch. Exactly DigitosHabitacion digits
                        // are taken as a room; any other length is taken as a name. With 3
                        // configured digits, "101*" looks up room 101 and "2626*" searches names.
                        if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosHabitacion)
                        {
                            try
                            {
                                using (BDDataContext dc = new BDDataContext())
                                {
                                    PLA_Zona habitacion = DarHabitacion(_Tonos, dc);
                                    if (habitacion == null)
                                    {
                                        _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_LaHabitacionEspecificadaNoExiste + ". " +
                                            Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                                        _Tonos = "";
                                    }
                                    else
                                    {
                                        string grabacion = "";
                                        // Clients assigned to the room itself or to any zone
                                        // returned by PLA_LeerZonasHijas for it. Each client with
                                        // a position in the last five days contributes one
                                        // sentence.
                                        foreach (VPLA_ClienteZona cliente in (from x in dc.VPLA_ClienteZonas
                                                                              where x.IDZona == habitacion.ID || dc.PLA_LeerZonasHijas(habitacion.ID).Count(w => w.IDZona.Value == x.IDZona) > 0
                                                                              select x).ToList())
                                        {
                                            PAC_Persona persona = (from x in dc.PAC_Personas
                                                                   where x.ID == cliente.IDCliente
                                                                   select x).FirstOrDefault();

                                            if (TieneLocalizacion(dc, persona))
                                            {
                                                VLOC_Persona posicion = (from x in dc.VLOC_Personas
                                                                         where x.IDPersona == persona.ID && (DateTime.Now - x.Fecha).TotalDays < 5
                                                                         select x).FirstOrDefault();
                                                if (posicion != null)
                                                    grabacion += DarPosicion(dc, posicion, persona) + ". ";
                                            }
                                        }
                                        if (grabacion != "")
                                        {
                                            // Positions found are spoken followed by the prompt,
                                            // so the caller can run another search in the same
                                            // call.
                                            _LineaPadre.DecirFrase(grabacion + ". " + Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                                        }
                                        else
                                        {
                                            _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoHayLocalizacionesParaLosUsuariosDeLaHabitaci_Etc + ". " +
                                                Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception while querying a room is reported with a failure
                                // sentence and the prompt again.
                                _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoSeHaPodidoConsultarLaPosicionDeLosUsuariosDe_Etc + ". " +
                                    Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                            }
                        }
                        else
                        {
                            // Name search. People with location rows are checked first; resources
                            // are searched only when no person produced a position sentence.
                            using (BDDataContext dc = new BDDataContext())
                            {
                                string respuesta = "";
                                foreach (PAC_Persona persona in (from x in dc.PAC_Personas where dc.VLOC_Personas.Count(y => y.IDPersona == x.ID) > 0 select x))
                                {
                                    if (EsNombreEquivalente(_Tonos, persona))
                                    {
                                        VLOC_Persona posicion = (from x in dc.VLOC_Personas
                                                                 where x.IDPersona == persona.ID && (DateTime.Now - x.Fecha).TotalDays < 5
                                                                 select x).FirstOrDefault();
                                        if (posicion != null)
                                            respuesta += DarPosicion(dc, posicion, persona) + ". ";
                                    }
                                }

                                if (string.IsNullOrEmpty(respuesta))
                                {
                                    foreach (REC_Recurso recurso in (from x in dc.REC_Recursos where dc.VLOC_Recursos.Count(y => y.IDRecurso == x.ID) > 0 select x))
                                    {
                                        if (EsNombreEquivalente(_Tonos, recurso.Descripcion))
                                        {
                                            VLOC_Recurso posicion = (from x in dc.VLOC_Recursos
                                                                     where x.IDRecurso == recurso.ID && (DateTime.Now - x.Fecha).TotalDays < 5
                                                                     select x).FirstOrDefault();
                                            if (posicion != null)
                                                respuesta += DarPosicion(dc, posicion, recurso) + ". ";
                                        }
                                    }
                                }
                                if (respuesta != "")
                                {
                                    _LineaPadre.DecirFrase(respuesta + ". " + Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                                }
                                else
                                {
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoHayLocalizacionesParaDatosIntroducidos + ". " +
                                        Properties.Resources.LineaConsulta_TecleeElNpmeroDeHabitacionONombreDeUsuarioYDes_Etc);
                                }
                            }
                        }

                        _Tonos = "";
                    }
                    else
                        _Tonos += tono.ToString();
            }
            /// <summary>
            /// This query needs no periodic work and reacts to no events; both methods are empty.
            /// </summary>
            public void OnWorker()
            {
            }
            public void OnEvento(PGEvento evento)
            {
            }
        }

        /// <summary>
        /// Hours-worked query. The caller is identified by their own device through
        /// ATControlLineas.DarDect, or otherwise by a personal code of DigitosPersonal digits.
        /// Daily, monthly and yearly totals are then spoken and a hang-up is requested.
        /// </summary>
        private class ConsultorHorasTrabajadas : Consultor
        {
            private LineaConsulta _LineaPadre;
            private string _Tonos;
            enum EstadoConsulta
            {
                RECIBIENDO,
                CONSULTANDO,
                RESULTADO
            }
            EstadoConsulta _EstadoConsulta;
            public string Estado
            {
                get { return _EstadoConsulta.ToString(); }
            }
            /// <summary>
            /// Returns the person linked to the device resource that ATControlLineas.DarDect finds
            /// for the extension, or null when there is no such resource.
            /// </summary>
            PAC_Persona DarPersonaDECT(string extension, BDDataContext dc)
            {
                REC_Recurso rec = ATControlLineas.DarDect(extension, dc);
                if (rec == null) return null;
                return rec.PAC_Persona;
            }
            /// <summary>
            /// Takes the counter of type TIEMPO with id -100001, truncates its Valor to an int and
            /// multiplies by 60, so Valor is handled as minutes. For example, Valor 135 gives 8100,
            /// read as 2 hours and 15 minutes. Null input gives 0 and 0. If the counter is absent,
            /// the access throws and the catch in DecirHorasTrabajadas speaks the failure sentence.
            /// </summary>
            private string HorasTrabajadas(PAComun.Buscadores.BuscadoresPresencia.DatosPresencia horas)
            {
                int tiempo = 0;
                if (horas != null)
                    tiempo = (int)horas.ListaTH.FirstOrDefault(x => x.Tipo == PAComun.Buscadores.BuscadoresPresencia.Info_Contador.TipoContador.TIEMPO && x.ID == -100001).Valor * 60;

                return string.Format(Properties.Resources.LineaConsulta_HorasY1Minutos, tiempo / 3600, (tiempo / 60) % 60);
            }
            /// <summary>
            /// Runs three presence reports for today (accumulated, monthly and annual) and uses the
            /// first entry of each. An empty report is read as zero time. Any exception is spoken
            /// as a failure.
            /// </summary>
            void DecirHorasTrabajadas(BDDataContext dc, PAC_Persona persona)
            {
                try
                {
                    List<PAComun.Buscadores.BuscadoresPresencia.DatosPresencia> horasHoy = PAComun.Buscadores.BuscadoresPresencia.LeerPresencia(dc, null, PAComun.Buscadores.BuscadoresPresencia.TipoInforme.Acumulado, persona.TRA_Trabajador, DateTime.Now, DateTime.Now, true);
                    List<PAComun.Buscadores.BuscadoresPresencia.DatosPresencia> horasMes = PAComun.Buscadores.BuscadoresPresencia.LeerPresencia(dc, null, PAComun.Buscadores.BuscadoresPresencia.TipoInforme.Mensual, persona.TRA_Trabajador, DateTime.Now, DateTime.Now, true);
                    List<PAComun.Buscadores.BuscadoresPresencia.DatosPresencia> horasAnio = PAComun.Buscadores.BuscadoresPresencia.LeerPresencia(dc, null, PAComun.Buscadores.BuscadoresPresencia.TipoInforme.Anual, persona.TRA_Trabajador, DateTime.Now, DateTime.Now, true);

                    string horasDia, horasMensuales, horasAnuales;
                    if (horasHoy.Count == 0)
                        horasDia = HorasTrabajadas(null);
                    else
                        horasDia = HorasTrabajadas(horasHoy.First());
                    if (horasMes.Count == 0)
                        horasMensuales = HorasTrabajadas(null);
                    else
                        horasMensuales = HorasTrabajadas(horasMes.First());
                    if (horasAnio.Count == 0)
                        horasAnuales = HorasTrabajadas(null);
                    else
                        horasAnuales = HorasTrabajadas(horasAnio.First());

                    string texto = string.Format(Properties.Resources.LineaConsulta_Trabajador0HorasTrabajadasHoy1HorasTrabajadasE_Etc,
                            new object[] {
                            persona.NombreCompleto,
                            horasDia,
                            horasMensuales,
                            horasAnuales});

                    _LineaPadre.DecirFrase(texto);
                }
                catch
                {
                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoSeHanPodidoConsultarLasHorasTrabajadas);
                }
            }
            /// <summary>
            /// If the calling device belongs to a person, the totals are read at once and a hang-up
            /// is requested. Otherwise the caller is asked for a personal code. The state stays
            /// RECIBIENDO in both cases, so later tones are still collected.
            /// </summary>
            public void OnIniciar(LineaConsulta lineaPadre)
            {
                _LineaPadre = lineaPadre;
                _EstadoConsulta = EstadoConsulta.RECIBIENDO;
                _Tonos = "";

                BDDataContext dc = new BDDataContext();
                PAC_Persona persona = DarPersonaDECT(_LineaPadre.Telefono, dc);

                if (persona != null)
                {
                    DecirHorasTrabajadas(dc, persona);
                    _LineaPadre.SolicitarColgarAlAcabar = true;
                }
                else
                {
                    _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                    _LineaPadre.OnCambioEstado();
                }

            }
            private PAC_Persona DarPersona(string codigoPersona, BDDataContext dc)
            {
                return (from x in dc.PAC_Personas
                        where x.PIN == codigoPersona
                        select x).FirstOrDefault();
            }
            /// <summary>
            /// Appends each tone. At exactly DigitosPersonal digits, looks up the person by PIN. A
            /// wrong code clears the buffer and asks again. After a match the buffer is not
            /// cleared, so further tones only lengthen it and trigger no new lookup.
            /// </summary>
            public void OnTono(char tono)
            {
                if (_EstadoConsulta == EstadoConsulta.RECIBIENDO)
                {
                    _Tonos += tono.ToString();

                    if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosPersonal)
                    {
                        BDDataContext dc = new BDDataContext();

                        PAC_Persona persona = DarPersona(_Tonos, dc);
                        if (persona != null)
                        {
                            DecirHorasTrabajadas(dc, persona);
                            _LineaPadre.SolicitarColgarAlAcabar = true;
                        }
                        else
                        {
                            _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_CodigoDePersonalIncorrecto + ". " + Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                            _Tonos = "";
                        }
                    }
                }
            }
            public void OnWorker()
            {
            }
            public void OnEvento(PGEvento evento)
            {
            }
        }
        /// <summary>
        /// Pending-tasks query in two steps: a room number, or '*' to skip, then a personal code,
        /// or '*' to skip. It sends ConsultarTareasPendientesTarjeta and waits for
        /// RespuestaTareasPendientesTarjeta to arrive through OnEvento.
        /// </summary>
        private class ConsultorTareasPendientes : Consultor
        {
            LineaConsulta _LineaPadre;
            string _Tonos;
            /// <summary>
            /// Each is null when the caller skipped that step with '*'. They are copied as-is into
            /// the outgoing query.
            /// </summary>
            int? _IDZona;
            int? _IDPersona;
            enum EstadoConsulta
            {
                RECIBIENDOHAB,
                RECIBIENDOPIN,
                CONSULTANDO,
                RESULTADO
            }
            EstadoConsulta _EstadoConsulta;
            public string Estado
            {
                get { return _EstadoConsulta.ToString(); }
            }
            /// <summary>
            /// Starts in the room step with nothing selected and speaks the room prompt.
            /// </summary>
            public void OnIniciar(LineaConsulta lineaPadre)
            {
                _LineaPadre = lineaPadre;
                _EstadoConsulta = EstadoConsulta.RECIBIENDOHAB;
                _Tonos = "";
                _IDZona = null;
                _IDPersona = null;

                _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElNpmeroDeHabitacion);
                _LineaPadre.OnCambioEstado();
            }
            private PAC_Persona DarPersona(string codigoPersona, BDDataContext dc)
            {
                return (from x in dc.PAC_Personas
                        where x.PIN == codigoPersona
                        select x).FirstOrDefault();
            }
            private PLA_Zona DarHabitacionPorNumero(string numero, BDDataContext dc)
            {
                return (from x in dc.PLA_Zonas
                        where x.Nombre.EndsWith(" " + numero) && x.IDTipoZona == 1
                        select x).FirstOrDefault();
            }
            /// <summary>
            /// Same device-then-name lookup as in ConsultorLocalizacion, except that an exception
            /// here also falls back to the name match instead of returning null.
            /// </summary>
            private PLA_Zona DarHabitacion(string telefono, BDDataContext dc)
            {
                try
                {
                    REC_Recurso rec = (from x in dc.REC_Recursos
                                       where x.IDTipoRecurso == -5
                                       select x).ToList().FirstOrDefault(x => ((PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico)x.LeerConfiguracion()).Telefono == telefono);

                    if (rec == null)
                    {
                        return DarHabitacionPorNumero(telefono, dc);
                    }
                    else
                        return rec.PLA_Zona;
                }
                catch
                {
                    return DarHabitacionPorNumero(telefono, dc);
                }
            }
            /// <summary>
            /// Builds the query from the chosen zone and person with the current time and sends it
            /// through the server's EnviarEvento, with this line's service as the sender.
            /// </summary>
            private void EnviarConsultaTareas(BDDataContext dc)
            {
                PAComun.ServicioAlarmas.ConsultarTareasPendientesTarjeta consulta = new PAComun.ServicioAlarmas.ConsultarTareasPendientesTarjeta();
                consulta.IDPersona = _IDPersona;
                consulta.IDZona = _IDZona;
                consulta.Fecha = DateTime.Now;
                _LineaPadre._ControlLineas.Servicio.Servidor.EnviarEvento(_LineaPadre._ControlLineas.Servicio, consulta);
            }
            /// <summary>
            /// Only the two input steps react to tones. In CONSULTANDO and RESULTADO tones are
            /// ignored.
            /// </summary>
            public void OnTono(char tono)
            {
                switch (_EstadoConsulta)
                {
                    // '*' skips the room. Otherwise digits are collected until exactly
                    // DigitosHabitacion have been typed; a valid room moves on to the code step,
                    // and an invalid one clears the buffer and asks again.
                    case EstadoConsulta.RECIBIENDOHAB:
                        if (tono == '*')
                        {
                            _Tonos = "";
                            _IDZona = null;
                            _EstadoConsulta = EstadoConsulta.RECIBIENDOPIN;
                            _LineaPadre.OnCambioEstado();
                            _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                        }
                        else
                        {
                            _Tonos += tono.ToString();
                            if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosHabitacion)
                            {
                                BDDataContext dc = new BDDataContext();
                                PLA_Zona habitacion = DarHabitacion(_Tonos, dc);

                                if (habitacion != null)
                                {
                                    _IDZona = habitacion.ID;
                                    _EstadoConsulta = EstadoConsulta.RECIBIENDOPIN;
                                    _Tonos = "";
                                    _LineaPadre.OnCambioEstado();
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                                }
                                else
                                {
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_ElNpmeroDeHabitacionIntroducidoNoEsValido + ". Teclee el número de habitación");
                                    _Tonos = "";
                                }
                            }
                        }
                        break;
                    // '*' sends the query without a person. Otherwise, at exactly DigitosPersonal
                    // digits, a matching PIN sends the query for that person, and a wrong one
                    // clears the buffer and re-prompts.
                    case EstadoConsulta.RECIBIENDOPIN:
                        if (tono == '*')
                        {
                            BDDataContext dc = new BDDataContext();

                            _IDPersona = null;

                            _EstadoConsulta = EstadoConsulta.CONSULTANDO;
                            EnviarConsultaTareas(dc);
                            _LineaPadre.OnCambioEstado();
                        }
                        else
                        {
                            _Tonos += tono.ToString();

                            if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosPersonal)
                            {
                                BDDataContext dc = new BDDataContext();
                                PAC_Persona persona = DarPersona(_Tonos, dc);

                                if (persona != null)
                                {
                                    _IDPersona = persona.ID;
                                    _EstadoConsulta = EstadoConsulta.CONSULTANDO;
                                    _Tonos = "";
                                    EnviarConsultaTareas(dc);
                                    _LineaPadre.OnCambioEstado();
                                }
                                else
                                {
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_CodigoDePersonalIncorrecto + ". Teclee el código de personal");
                                    _Tonos = "";
                                }
                            }
                        }
                        break;
                }
            }
            public void OnWorker()
            {
            }
            /// <summary>
            /// Handles every RespuestaTareasPendientesTarjeta forwarded while this consultor is
            /// active. With no tasks it says so; otherwise it reads each task. Either way it then
            /// requests a hang-up.
            /// </summary>
            public void OnEvento(PGEvento evento)
            {
                if (evento is PAComun.ServicioAlarmas.RespuestaTareasPendientesTarjeta)
                {
                    PAComun.ServicioAlarmas.RespuestaTareasPendientesTarjeta respuesta = evento as PAComun.ServicioAlarmas.RespuestaTareasPendientesTarjeta;

                    if (respuesta.Tareas.Count == 0)
                    {
                        _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoSeHanEncontradoTareasPendientes);
                        _LineaPadre.SolicitarColgarAlAcabar = true;
                    }
                    else
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            string texto = "";
                            foreach (PAComun.ServicioAlarmas.RespuestaTareasPendientesTarjeta.Tarea tarea in respuesta.Tareas)
                            {
                                // One sentence per task from its text, hour and two-digit minute;
                                // 9:05 is passed as "9" and "05".
                                texto += string.Format(Properties.Resources.LineaConsulta_ALas12,
                                    tarea.Texto,
                                    tarea.Fecha.Hour.ToString(),
                                    tarea.Fecha.Minute.ToString("D2"));
                                // The task's zone name is added only when no room was entered.
                                // Tasks without a zone, or with an unknown zone id, get no
                                // location.
                                if (_IDZona == null)
                                {
                                    if (tarea.IDZona != null)
                                    {
                                        PLA_Zona zona = (from x in dc.PLA_Zonas
                                                         where x.ID == tarea.IDZona.Value
                                                         select x).FirstOrDefault();
                                        if (zona != null)
                                        {
                                            texto += " " + Properties.Resources.LineaConsulta_En + " " + zona.Nombre;
                                        }
                                    }
                                }
                                texto += ". ";
                            }
                            _LineaPadre.DecirFrase(texto);
                            _LineaPadre.SolicitarColgarAlAcabar = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Temperature query. The room digits must equal the configured telephone of a device
        /// resource of type -5. A ConsultarDatoTerminal request is then sent, and the reply
        /// carrying the same reference is awaited for up to 20 seconds.
        /// </summary>
        private class ConsultorTemperatura : Consultor
        {
            LineaConsulta _LineaPadre;
            string _Tonos;
            /// <summary>
            /// GUID of the outgoing request. Replies with any other Referencia are ignored.
            /// </summary>
            Guid _ReferenciaPeticion;
            enum EstadoConsulta
            {
                RECIBIENDOHAB,
                CONSULTANDO,
                RESULTADO
            }
            EstadoConsulta _EstadoConsulta;
            /// <summary>
            /// Start of the wait, used by OnWorker for the 20-second limit. _Extension keeps the
            /// digits so the terminal can be looked up again when the reply arrives.
            /// </summary>
            DateTime _TiempoConsulta;
            string _Extension;

            public string Estado
            {
                get { return _EstadoConsulta.ToString(); }
            }
            /// <summary>
            /// Starts in the room step with an empty buffer and speaks the room prompt.
            /// </summary>
            public void OnIniciar(LineaConsulta lineaPadre)
            {
                _LineaPadre = lineaPadre;
                _EstadoConsulta = EstadoConsulta.RECIBIENDOHAB;
                _Tonos = "";

                _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElNpmeroDeHabitacion);
                _LineaPadre.OnCambioEstado();
            }
            /// <summary>
            /// First resource of type -5 whose configured Telefono equals the digits; null when
            /// none matches or on any exception.
            /// </summary>
            private REC_Recurso DarTerminal(string telefono, BDDataContext dc)
            {
                try
                {
                    return (from x in dc.REC_Recursos
                            where x.IDTipoRecurso == -5
                            select x).ToList().FirstOrDefault(x => ((PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico)x.LeerConfiguracion()).Telefono == telefono);
                }
                catch
                {
                    return null;
                }
            }
            /// <summary>
            /// Every tone is appended, with no special meaning for '*' or '#'. At exactly
            /// DigitosHabitacion digits, a known terminal triggers the request, and an unknown one
            /// clears the buffer and asks again.
            /// </summary>
            public void OnTono(char tono)
            {
                if (_EstadoConsulta == EstadoConsulta.RECIBIENDOHAB)
                {
                    _Tonos += tono.ToString();

                    if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosHabitacion)
                    {
                        BDDataContext dc = new BDDataContext();

                        _Extension = _Tonos;
                        REC_Recurso terminal = DarTerminal(_Extension, dc);

                        if (terminal != null)
                        {
                            _EstadoConsulta = EstadoConsulta.CONSULTANDO;
                            _LineaPadre.OnCambioEstado();
                            PAComun.ServicioTelefonia.ConsultarDatoTerminal consulta = new PAComun.ServicioTelefonia.ConsultarDatoTerminal();
                            consulta.IDTerminal = terminal.ID;
                            consulta.Consulta = PAComun.ServicioTelefonia.ConsultarDatoTerminal.TipoConsulta.TemperaturaAmbiente;
                            // The reference and start time are stored before the request is sent,
                            // so OnEvento and OnWorker have them for matching and timing.
                            _ReferenciaPeticion = consulta.GUID;
                            _TiempoConsulta = DateTime.Now;
                            _LineaPadre._ControlLineas.Servicio.Servidor.EnviarEvento(_LineaPadre._ControlLineas.Servicio, consulta);
                            _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_SeEstaRealizandoLaConsulta);
                        }
                        else
                        {
                            _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_ElNpmeroDeHabitacionIntroducidoNoEsValido + ". " + Properties.Resources.LineaCodificar_TecleeElNpmeroDeHabitacion);
                            _Tonos = "";
                        }
                    }
                }
            }
            /// <summary>
            /// While waiting, it keeps refreshing the parent's timer so the 15-second line timeout
            /// cannot end the call. After 20 seconds it moves to RESULTADO, speaks the failure
            /// sentence and requests a hang-up.
            /// </summary>
            public void OnWorker()
            {
                if (_EstadoConsulta == EstadoConsulta.CONSULTANDO)
                {
                    _LineaPadre.ResetTimeout();
                    if ((DateTime.Now - _TiempoConsulta).TotalSeconds > 20 && _EstadoConsulta != EstadoConsulta.RESULTADO)
                    {
                        _EstadoConsulta = EstadoConsulta.RESULTADO;
                        _LineaPadre.OnCambioEstado();
                        _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoSeHaPodidoConsultarLaInformacionEnLaHabitaci_Etc);
                        _LineaPadre.SolicitarColgarAlAcabar = true;
                    }
                }
            }
            /// <summary>
            /// Acts only on RespuestaDatoTerminal whose Referencia equals the stored GUID. An error
            /// reply speaks the failure once, guarded by RESULTADO.
            /// </summary>
            public void OnEvento(PGEvento evento)
            {
                if (evento is PAComun.ServicioTelefonia.RespuestaDatoTerminal)
                {
                    PAComun.ServicioTelefonia.RespuestaDatoTerminal respuesta = evento as PAComun.ServicioTelefonia.RespuestaDatoTerminal;
                    if (_ReferenciaPeticion == respuesta.Referencia)
                    {
                        if (respuesta.Respuesta == PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.Error)
                        {
                            if (_EstadoConsulta != EstadoConsulta.RESULTADO)
                            {
                                _EstadoConsulta = EstadoConsulta.RESULTADO;
                                _LineaPadre.OnCambioEstado();
                                _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_NoSeHaPodidoConsultarLaInformacionEnLaHabitaci_Etc);
                                _LineaPadre.SolicitarColgarAlAcabar = true;
                            }
                        }
                        else
                        {
                            BDDataContext dc = new BDDataContext();
                            REC_Recurso terminal = DarTerminal(_Extension, dc);
                            string texto = "";
                            // The terminal's zone name, when it has one, is spoken before the
                            // temperature.
                            if (terminal.PLA_Zona != null)
                                texto += terminal.PLA_Zona.Nombre + " ";
                            float temp;
                            // Valor divided by 128, rounded to a whole number (midpoints go to
                            // even, as Math.Round does by default), then halved, which gives steps
                            // of 0.5. For example, 2900 gives 22.66, then 23, then 11.5, formatted
                            // as "11.50" in the current culture.
                            temp = (float)respuesta.Valor / 128;
                            temp = (float)Math.Round(temp);
                            temp /= 2;
                            texto += string.Format(Properties.Resources.LineaConsulta_Temperatura0Grados, temp.ToString("0.00"));
                            _EstadoConsulta = EstadoConsulta.RESULTADO;
                            _LineaPadre.OnCambioEstado();
                            _LineaPadre.DecirFrase(texto);
                            _LineaPadre.SolicitarColgarAlAcabar = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clock-in. The caller is identified by a device resource of type -1 linked to the calling
        /// number, or by a personal code. They then type an incidence code, hear its name, and
        /// press '*' to store a PREA_Fichaje or '#' to choose another incidence.
        /// </summary>
        private class ConsultorFichaje : Consultor
        {
            /// <summary>
            /// Length of an incidence code. It starts at 2 and is replaced in OnIniciar by
            /// TamañoCodigoIncidencia when module 11000 has a readable configuration.
            /// </summary>
            int _NumDigitosIncidencia = 2;
            LineaConsulta _LineaPadre;
            string _Tonos;
            /// <summary>
            /// Person recorded as IDTrabajador when the clock-in is stored, and the incidence type
            /// chosen by code. Both stay null until their step succeeds.
            /// </summary>
            int? _IDPersona;
            int? _IDTipoIncidencia;
            enum EstadoConsulta
            {
                RECIBIENDOPIN,
                RECIBIENDOINCIDENCIA,
                CONFIRMAR,
                FICHANDO
            }
            EstadoConsulta _EstadoConsulta;
            public string Estado
            {
                get { return _EstadoConsulta.ToString(); }
            }
            /// <summary>
            /// First resource of type -1 whose configured Telefono equals the number; null when
            /// none matches or on any exception. It is also used at confirmation to record the
            /// reading device.
            /// </summary>
            REC_Recurso DarDect(string telefono, BDDataContext dc)
            {
                try
                {
                    return (from x in dc.REC_Recursos
                            where x.IDTipoRecurso == -1
                            select x).ToList().FirstOrDefault(x => ((PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico)x.LeerConfiguracion()).Telefono == telefono);
                }
                catch
                {
                    return null;
                }
            }
            PAC_Persona DarPersonaDECT(string extension, BDDataContext dc)
            {
                REC_Recurso rec = DarDect(extension, dc);
                if (rec == null) return null;
                return rec.PAC_Persona;
            }
            /// <summary>
            /// A recognised calling device skips the code step and goes straight to the incidence
            /// prompt; otherwise the caller is asked for a personal code. The incidence-code length
            /// is read only after that first prompt.
            /// </summary>
            public void OnIniciar(LineaConsulta lineaPadre)
            {
                _LineaPadre = lineaPadre;
                _Tonos = "";

                BDDataContext dc = new BDDataContext();
                PAC_Persona persona = DarPersonaDECT(_LineaPadre.Telefono, dc);
                if (persona != null)
                {
                    _IDPersona = persona.ID;
                    _EstadoConsulta = EstadoConsulta.RECIBIENDOINCIDENCIA;
                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_TecleeElCodigoDeIncidencia);
                    _LineaPadre.OnCambioEstado();
                }
                else
                {
                    _IDPersona = null;
                    _EstadoConsulta = EstadoConsulta.RECIBIENDOPIN;
                    _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                    _LineaPadre.OnCambioEstado();
                }

                PGT_Modulo modulo = (from x in dc.PGT_Modulos
                                     where x.ID == 11000
                                     select x).FirstOrDefault();
                if (modulo != null)
                {
                    ConfiguracionModuloPresencia configModulo = (ConfiguracionModuloPresencia)modulo.LeerConfiguracion();

                    if (configModulo != null)
                        _NumDigitosIncidencia = configModulo.TamañoCodigoIncidencia;
                }
            }
            private PAC_Persona DarPersona(string codigoPersona, BDDataContext dc)
            {
                return (from x in dc.PAC_Personas
                        where x.PIN == codigoPersona
                        select x).FirstOrDefault();
            }
            private PREA_TipoIncidencia DarIncidencia(string codigoIncidencia, BDDataContext dc)
            {
                return (from x in dc.PREA_TipoIncidencias
                        where x.Codigo == codigoIncidencia
                        select x).FirstOrDefault();
            }
            /// <summary>
            /// Three input steps, and FICHANDO ignores all tones. In the two typing steps, '#'
            /// clears the buffer and repeats that step's prompt; any other tone counts toward the
            /// required length.
            /// </summary>
            public void OnTono(char tono)
            {
                if (_EstadoConsulta == EstadoConsulta.RECIBIENDOPIN)
                {
                    _Tonos += tono.ToString();

                    // The '#' was appended just above, but the buffer is emptied here before any
                    // length check.
                    if (tono == '#')
                    {
                        _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                        _Tonos = "";
                        return;
                    }
                    else
                        if (_Tonos.Length == _LineaPadre._ControlLineas.Servicio.MiConfiguracion.DigitosPersonal)
                        {
                            BDDataContext dc = new BDDataContext();

                            PAC_Persona persona = DarPersona(_Tonos, dc);
                            if (persona != null)
                            {
                                _Tonos = "";
                                _IDPersona = persona.ID;
                                _EstadoConsulta = EstadoConsulta.RECIBIENDOINCIDENCIA;
                                _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_TecleeElCodigoDeIncidencia);
                                _LineaPadre.OnCambioEstado();
                            }
                            else
                            {
                                _LineaPadre.DecirFrase(Properties.Resources.LineaCodificar_CodigoDePersonalIncorrecto + ". " + Properties.Resources.LineaCodificar_TecleeElCodigoDePersonal);
                                _Tonos = "";
                            }
                            return;
                        }
                }
                else
                    if (_EstadoConsulta == EstadoConsulta.RECIBIENDOINCIDENCIA)
                    {
                        _Tonos += tono.ToString();

                        if (tono == '#')
                        {
                            _Tonos = "";
                            _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_TecleeElCodigoDeIncidencia);
                            return;
                        }
                        else
                            if (_Tonos.Length == _NumDigitosIncidencia)
                            {
                                BDDataContext dc = new BDDataContext();
                                PREA_TipoIncidencia incidencia = DarIncidencia(_Tonos, dc);
                                if (incidencia != null)
                                {
                                    _IDTipoIncidencia = incidencia.ID;
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_SeVaAIntroducirUnFichajeDeTipo + " " + incidencia.Nombre + ". " + Properties.Resources.LineaConsulta_PulseParaConfirmar);
                                    _EstadoConsulta = EstadoConsulta.CONFIRMAR;
                                    _LineaPadre.OnCambioEstado();
                                }
                                else
                                {
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_LaIncidenciaEspecificadaNoExiste + ". " + Properties.Resources.LineaConsulta_TecleeElCodigoDeIncidencia);
                                    _Tonos = "";
                                }
                                return;
                            }
                    }
                    else
                        if (_EstadoConsulta == EstadoConsulta.CONFIRMAR)
                        {
                            // '*' stores the clock-in with the chosen person, the current time,
                            // the caller's device when one is found and the incidence type, writes
                            // it with SubmitChanges, and then requests a hang-up. '#' goes back to
                            // the incidence step; other tones are ignored.
                            if (tono == '*')
                            {
                                BDDataContext dc = new BDDataContext();
                                PREA_Fichaje fichaje = new PREA_Fichaje();
                                fichaje.IDTrabajador = _IDPersona.Value;
                                fichaje.Fecha = DateTime.Now;
                                REC_Recurso dect = DarDect(_LineaPadre.Telefono, dc);
                                if (dect != null)
                                    fichaje.IDRecursoLector = dect.ID;
                                fichaje.IDTipoIncidencia = _IDTipoIncidencia;
                                dc.PREA_Fichajes.InsertOnSubmit(fichaje);
                                dc.SubmitChanges();
                                _EstadoConsulta = EstadoConsulta.FICHANDO;
                                _LineaPadre.OnCambioEstado();
                                _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_ElFichajeSeHaIntroducidoCorrectamente);
                                _LineaPadre.SolicitarColgarAlAcabar = true;
                            }
                            else
                                if (tono == '#')
                                {
                                    _Tonos = "";
                                    _EstadoConsulta = EstadoConsulta.RECIBIENDOINCIDENCIA;
                                    _LineaPadre.DecirFrase(Properties.Resources.LineaConsulta_TecleeElCodigoDeIncidencia);
                                    _LineaPadre.OnCambioEstado();
                                }
                        }
            }
            /// <summary>
            /// This handler needs no periodic work and reacts to no events; both methods are empty.
            /// </summary>
            public void OnWorker()
            {
            }
            public void OnEvento(PGEvento evento)
            {
            }
        }
    }
}
