using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ServicioIntegracionBelrimex.Nucleo {    

    /// <summary>
    /// Clase que controla la recepción de los mensajes por UDP
    /// </summary>
    class Controlador {

        /// <summary>
        /// Acceso al servidor UDP.
        /// </summary>
        private ComunicacionUDP.ServidorUDP _Servidor;

        /// <summary>
        /// Referencia al Servicio
        /// </summary>
        private PGServicio _Servicio;

        /// <summary>
        /// Referencia al servidor de eventos
        /// </summary>
        private PGIContenedorServidor _ServidorEventos;

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public Controlador(PGIContenedorServidor servidorEventos, PGServicio servicio) {
            _ServidorEventos = servidorEventos;
            _Servicio = servicio;
            _Servidor = new ComunicacionUDP.ServidorUDP();
            // The handlers are attached before Start, so start and start-error notifications are
            // not lost.
            _Servidor.InicioRecepcion += new ComunicacionUDP.ServidorUDP.NotificarInicioRecepcion(InicioRecepcionUDP);
            _Servidor.RecibidoMensaje += new ComunicacionUDP.ServidorUDP.NotificarRecepcionMensaje(RecibidoMensajeUDP);
            _Servidor.RecibidoEvento += new ComunicacionUDP.ServidorUDP.NotificarRecepcionEvento(RecibidoEventoUDP);
            _Servidor.FinRecepcion += new ComunicacionUDP.ServidorUDP.NotificarFinRecepcion(FinRecepcionUDP);
            _Servidor.ErrorRecepcion += new ComunicacionUDP.ServidorUDP.NotificarErrorRecepcion(ErrorRecepcionMensajeUDP);
            _Servidor.ErrorInicioRecepcion += new ComunicacionUDP.ServidorUDP.NotificarErrorInicioRecepcion(ErrorInicioRecepcionUDP);
        }

        /// <summary>
        /// Iniciar al controlador
        /// </summary>
        public void Start(string direccionIP, int puertoUDP) {
            IncluirVisorSucesosAtencion(371413284u, "Controlador: Se inicia la actividad", DateTime.Now);

            using (BDDataContext conexionDatos = new BDDataContext()) {
                // This only warns. Reception still starts below, and each call later checks again
                // for a terminal.
                REC_Recurso terminalDefecto = conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX);
                if (terminalDefecto == null) {
                    IncluirVisorSucesosError(392500128u, "Integracion BELRIMEX: No hay configurado un terminal BELRIMEX", DateTime.Now);
                    IncluirVisorSucesosError(392500128u, "Integracion BELRIMEX: No se generaran alarmas", DateTime.Now);
                }
            }

            _Servidor.Start(direccionIP, puertoUDP);
        }

        /// <summary>
        /// Parar in controlador
        /// </summary>
        public void Stop() {
            // Reception is stopped before the end is logged, so no event is processed after that
            // entry.
            _Servidor.Stop();
            IncluirVisorSucesosAtencion(427905316u, "Controlador: Finaliza la actividad", DateTime.Now);
        }

        /// <summary>
        /// Función invocada cuando comienza la recepción de mensajes UDP.
        /// </summary>
        /// <param name="fechaUTC">Fecha de Inicio de recepción</param>
        /// <param name="direccionIP">Dirección IP por la que se reciben los mensajes UDP</param>
        /// <param name="puertoUDP">Puerto por el que se reciben los mensajes UDP</param>
        private void InicioRecepcionUDP(DateTime fechaUTC, string direccionIP, int puertoUDP) {
            // An empty address means the server listens on every local address. The UTC time is
            // turned into local time for the viewer.
            if (string.IsNullOrEmpty(direccionIP)) IncluirVisorSucesosInformacion(10958437u, string.Format("Comunicacion UDP: Se inicia la recepción de mensajes UDP por cualquier direccion IP pero por el puerto {0}", puertoUDP), fechaUTC.ToLocalTime());
            else IncluirVisorSucesosInformacion(10958437u, string.Format("Comunicacion UDP: Se inicia la recepción de mensajes UDP por {0}:{1}", direccionIP, puertoUDP), fechaUTC.ToLocalTime());
        }

        /// <summary>
        /// Función invocada cuando se produce un error en la recepción de mensajes UDP.
        /// </summary>
        /// <param name="fechaUTC">Fecha de Inicio de recepción</param>
        /// <param name="descripcionError">Descripción del error</param>
        /// <param name="tamMensaje">Tamaño de los datos recibidos en bytes. Datos recibidos en el parámetro "mensaje"</param>
        /// <param name="mensaje">Mensaje que se ha recibido</param>
        private void ErrorRecepcionMensajeUDP(DateTime fechaUTC, string descripcionError, int tamMensaje, byte[] mensaje) {
            IncluirVisorSucesosError(24269925u, string.Format("Comunicacion UDP: Error en la recepción del mensaje de tamaño {0}. {1}", tamMensaje, descripcionError), fechaUTC.ToLocalTime());
            IncluirVisorSucesosError(24269925u, string.Format("Comunicacion UDP: Mensaje erroneo {0}", BytesToStringHex(tamMensaje, mensaje)), fechaUTC.ToLocalTime());
        }

        /// <summary>
        /// Función invocada cuando se produce un error al iniciar la recepción de para UDP
        /// </summary>
        /// <param name="fechaUTC">Fecha del evento</param>
        /// <param name="descripcionError">Descripción del error</param>
        private void ErrorInicioRecepcionUDP(DateTime fechaUTC, string descripcionError) {
            IncluirVisorSucesosError(179307621u, string.Format("Comunicacion UDP: Error iniciando recepción UDP. {0}", descripcionError), fechaUTC.ToLocalTime());
        }

        /// <summary>
        /// Función invocada cuando se ha recibido un mensaje UDP completo y valido
        /// </summary>
        /// <param name="fechaUTC">Fecha de recepción</param>
        /// <param name="mensaje">Mensaje recibido</param>
        private void RecibidoMensajeUDP(DateTime fechaUTC, byte[] mensaje) {
            // EL PROTOCOLO UDP DE BELRIMEX YA NO ENVÍA "MENSAJES", SENCILLAMENTE ENVÍA "EVENTOS"
        }

        /// <summary>
        /// Función invocada cuando se ha recibido un evento UDP
        /// </summary>
        /// <param name="fechaUTC">Fecha de recepción</param>
        /// <param name="eventoUDP">Evento recibido</param>
        private void RecibidoEventoUDP(DateTime fechaUTC, ComunicacionUDP.EventoUDP eventoUDP) {
            ProcesarEventoUDP(eventoUDP);
        }

        /// <summary>
        /// Función invocada cuando finaliza la recepción de mensajes UDP
        /// </summary>
        /// <param name="fechaUTC">Fecha de fin de recepción</param>
        /// <param name="descripcion">Descripción del fin de recepción</param>
        private void FinRecepcionUDP(DateTime fechaUTC, string descripcion) {
            IncluirVisorSucesosInformacion(2918339685u, "Comunicacion UDP: Finaliza la recepción de mensajes UDP ", fechaUTC.ToLocalTime());
        }

        /// <summary>
        /// Función que procesa los eventos recibidos por los UDP
        /// </summary>
        /// <param name="eventoUDP">Evento a procesar</param>
        private void ProcesarEventoUDP(ComunicacionUDP.EventoUDP eventoUDP) {
            // Event names are matched exactly and are case-sensitive. Any other spelling falls
            // into default and creates an incident.
            switch (eventoUDP.Evento) {
                case "System Broadcast":{
                        IncluirVisorSucesosInformacion(181556325u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                    }
                    break;
                case "LLAMADA": {
                        IncluirVisorSucesosInformacion(24593765u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarLlamada(eventoUDP, false, false, false);
                    }
                    break;
                case "PRESENCIA": {
                        IncluirVisorSucesosInformacion(123950181u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarPresencia(eventoUDP);
                    }
                    break;
                case "RESET": {
                        IncluirVisorSucesosInformacion(8616069u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarReset(eventoUDP);
                    }
                    break;
                case "EMERGENCIA": {
                        IncluirVisorSucesosInformacion(73772794u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarEmergencia(eventoUDP);
                    }
                    break;
                case "PRIORIDAD": {
                        IncluirVisorSucesosInformacion(696469421u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        // PRIORIDAD is sent as a repeat of a normal call, with esRedisparo set.
                        ProcesarLlamada(eventoUDP, false, true, false);
                    }
                    break;
                case "ASISTENCIA": {
                        IncluirVisorSucesosInformacion(1854096160u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        // ASISTENCIA is sent as a help alarm, with esAyuda set.
                        ProcesarLlamada(eventoUDP, false, false, true);
                    }
                    break;
                // VOZ and System Broadcast are only logged and produce no event to the server.
                case "VOZ": {
                        IncluirVisorSucesosInformacion(41116781u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                    }
                    break;
                case "ACEPTADA": {
                        IncluirVisorSucesosInformacion(58084051u,  string.Format("Comunicacion UDP: Se recibe un evento de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarAceptacion(eventoUDP);
                    }
                    break;
                default: {
                        IncluirVisorSucesosError(8803087u,  string.Format("Comunicacion UDP: Se recibe un evento dessconocido de tipo {0} de la zona {1}", eventoUDP.Evento, eventoUDP.ZonaOrigen), eventoUDP.FechaRecepcion);
                        ProcesarDesconocido(eventoUDP);
                    }
                    break;
            }            
        }

        /// <summary>
        /// Fución que devuelve el número de la zona en forma de string
        /// 
        /// Entrada: "HABITACION 306 CAMA 1 "
        /// Devolvera:"306"
        /// </summary>
        private string GetNumeroHabitacion(string txtZonaAlarma) {
            // The result holds only the first run of digits. "HABITACION 306 CAMA 1 " gives "306",
            // and text with no digits gives "".
            string numeroHabitacion = "";
            bool esPrimerDigito = true;
            foreach (char chr in txtZonaAlarma) {
                if ((chr >= '0') && (chr <= '9')) {
                    numeroHabitacion += chr.ToString();
                    esPrimerDigito = false;
                }
                else {
                    // Importante que los numeros, si existen, aparezcan separados. Es decir que no esten mezclados entre
                    // caracteres. Por ejemplo si la cadena contiene ALARMASAL1LA, la llamada devolveria 1 y no "SAL1LA"
                    if (!esPrimerDigito) break;
                }
            }
            return numeroHabitacion;
        }

        /// <summary>
        /// Función que devuelve la referencia al terminal Belrimex a partir de la zona origen de una alarma
        /// </summary>
        /// <param name="txtZonaOrigen">Texto de la zona recibida</param>
        /// <returns></returns>
        private REC_Recurso GetTerminalBelrimex(BDDataContext conexionDatos, string txtZonaOrigen) {
            // Matching goes from strict to loose: exact serial, exact description, then serial or
            // description containing the room number. Each step runs only when the one before
            // found nothing.
            REC_Recurso terminal = conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX && x.NSerie.ToUpper() == txtZonaOrigen.ToUpper());
            if (terminal == null) {
                terminal = conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX && x.Descripcion.ToUpper() == txtZonaOrigen.ToUpper());
                if (terminal == null) {
                    // If the text has no digits this is "", and Contains("") matches any row, so
                    // the first BELRIMEX terminal is returned.
                    string numeroHabitacion = GetNumeroHabitacion(txtZonaOrigen);
                    terminal = conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX && x.NSerie.ToUpper().Contains(numeroHabitacion));
                    if (terminal == null) {
                        terminal = conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX && x.Descripcion.ToUpper().Contains(numeroHabitacion));
                    }                   
                }                      
            }
            return terminal;
        }

        /// <summary>
        /// Función que devuelve el terminal Belrimex por defecto. Se supondrá que solo hay un terminal
        /// </summary>
        private REC_Recurso GetTerminalBelrimexDefecto(BDDataContext conexionDatos) {
            return conexionDatos.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)PARecursoTipo.TerminalBELRIMEX);
        }

        /// <summary>
        /// Función que devuelve la zona de una cama ya que puede cambiar en el dispositivo por motivos de presencia
        /// 
        /// Entrada: Una zona será: HABITACION 306 CAMA 1
        /// Salida: esta función devolverá la zona de nombre Cama 306 1
        /// </summary>
        /// <param name="txtZonaOrigen">Texto de la habitación original recibida desde el terminal Belrimex</param>
        /// <returns></returns>
        private PLA_Zona GetZona(BDDataContext conexionDatos, string txtZonaOrigen ) {
            string nombreZona;
            // Trimming first lets an exact name with stray spaces still match on the first query.
            // Both sides are uppercased, so the lookup ignores case.
            txtZonaOrigen = txtZonaOrigen.Trim();

            PLA_Zona zonaOrigen = conexionDatos.PLA_Zonas.FirstOrDefault(x => x.Nombre.ToUpper() == txtZonaOrigen.ToUpper());
            // A zone configured under the exact received text always wins over the bed-name
            // rebuild below.
            if (zonaOrigen != null) return zonaOrigen;
                                    
            // Estos valores se obtienen a partir del texto de la zona en formato "Habitacion X Cama Y NombreCama"
            string textoHabitacion = "";
            string textoCama = "";
            string nombreCama = ""; 

            // Three states: 0 is before the first digit, 1 is inside the first digit run, and 2 is
            // after it. For "HABITACION 306 CAMA 1" this gives textoCama "306" and nombreCama "
            // CAMA 1", which becomes "1" below.
            int estado = 0;
            foreach (char chr in txtZonaOrigen) {
                switch (estado) {
                    case 0: {
                            textoHabitacion += chr.ToString();
                            if ((chr >= '0') && (chr <= '9')) {
                                // The first digit goes to both accumulators. textoHabitacion keeps
                                // the prefix as well, while textoCama holds only the digits.
                                textoCama += chr.ToString();
                                estado = 1;
                            }
                        }
                        break;
                    case 1: {
                            if ((chr >= '0') && (chr <= '9')) {
                                textoHabitacion += chr.ToString();
                                textoCama += chr.ToString();
                            }
                            else {
                                // The character that ends the digit run is kept in nombreCama. It
                                // is usually a space, and the Trim below removes it.
                                nombreCama += chr;
                                estado = 2;
                            }
                        }
                        break;
                    case 2: {
                            nombreCama += chr;
                        }
                        break;
                }
            }
            textoHabitacion = textoHabitacion.Trim();
            textoCama = textoCama.Trim();
            nombreCama = nombreCama.Trim();
            
            // This check is case-sensitive and expects the upper-case "CAMA" that BELRIMEX sends.
            // Other casings keep the word in the bed name.
            if (nombreCama.StartsWith("CAMA")) {
                nombreCama = nombreCama.Substring(4).Trim();
            }

            // Si no existe primer numero significa que es una zona configurada a mano en Belrimex y eso por defecto lo ponemos en el centro
            if ((estado == 0) || (estado == 1)) {
                nombreZona = txtZonaOrigen;
            }
            else {
                // Example: "HABITACION 306 CAMA 1" is looked up as "Cama 306 1". The lookup again
                // ignores case.
                nombreZona = string.Format("Cama {0} {1}", textoCama, nombreCama);
            }

            return conexionDatos.PLA_Zonas.FirstOrDefault(x => x.Nombre.ToUpper() == nombreZona.ToUpper());
        }        

        /// <summary>
        /// Función que acorta el nombre de una zona para mostrarla en el panel BELRIMEX
        /// </summary>
        /// <param name="texto"></param>
        /// <returns></returns>
        internal static string AcortarNombreZona(string texto) {
            // Returns "" for null or empty text, so callers never get null.
            if (string.IsNullOrEmpty(texto)) return "";

            // The replacements run in this order, and spaces are turned into dots last, so each
            // word is still whole when it is replaced. Example: "Cama 306 1" becomes "C.306.1" and
            // "HABITACION 306" becomes "H.306".
            texto = texto.ToUpper().Replace("HABITACION", "H");
            texto = texto.ToUpper().Replace("CAMA", "C");
            texto = texto.ToUpper().Replace("ENFERMERIA", "ENF");
            texto = texto.ToUpper().Replace(" ", ".");
            return texto;
        }

        /// <summary>
        /// Función que genera una nueva alarma
        /// </summary>
        /// <param name="descripcionAlarmaLargo">Texto largo de la alarma. Si es null se genera a partir de la configuración del terminal</param>
        /// <param name="descripcionAlarmaMedio">Texto corto de la alarma</param>
        /// <param name="descripcionAlarmaCorto">Texto corto de la alabrma</param>
        /// <param name="esAyuda">true. Se incluirá la palabra "Ayuda" en la descripcion de la alarma</param>
        private void GenerarAlarma(BDDataContext conexionDatos, REC_Recurso terminalBelrimex, PLA_Zona zonaAlarma, string descripcionAlarmaLargo, string descripcionAlarmaMedio, string descripcionAlarmaCorto, bool esAseo, bool esRedisparo, bool esAyuda) {
            CrearAlarma evento;            

            PAAtributos.ETipoAlarma tipoAlarma;
            SAAviso avisoAlarma = new SAAviso();
            avisoAlarma.IDTipoAviso = (int)PAAtributos.ETipoAviso.Alarma;
            avisoAlarma.Origen = SAActorAviso.De(SATipoActor.Terminal, terminalBelrimex.ID);
            avisoAlarma.IDZona = zonaAlarma.ID;
            avisoAlarma.Programacion = new SAProgramacionAviso_Inmediato();
            avisoAlarma.TipoAsignacion = SATipoAsignacionAviso.RecursoEspecifico;

            evento = new CrearAlarma();
            evento.Aviso = avisoAlarma;
            evento.EjecutarAcciones = true;
            evento.EsRedisparo = esRedisparo;

            // This cast throws if the terminal's configuration is another type. The exception
            // reaches the catch in ProcesarLlamada and no alarm is sent.
            NewTerminalBelrimex iNewTerminalBelrimex = (NewTerminalBelrimex)terminalBelrimex.LeerConfiguracion();
          
            // Descripciones largas de las alarmas
            if (string.IsNullOrEmpty(descripcionAlarmaLargo)) {
                if (esAyuda) {
                    if (esAseo) descripcionAlarmaLargo = string.Format("Ayuda desde {0} en {1}", iNewTerminalBelrimex.TextoAlarmaAseoLargo, zonaAlarma.Nombre);
                    else descripcionAlarmaLargo = string.Format("Ayuda desde {0} en {1}", iNewTerminalBelrimex.TextoAlarmaLargo, zonaAlarma.Nombre);
                }
                else {
                    if (esAseo) descripcionAlarmaLargo = string.Format("Alarma de {0} en {1}", iNewTerminalBelrimex.TextoAlarmaAseoLargo, zonaAlarma.Nombre);
                    else descripcionAlarmaLargo = string.Format("Alarma de {0} en {1}", iNewTerminalBelrimex.TextoAlarmaLargo, zonaAlarma.Nombre);
                }
            }            

            // Descripcion intermedia
            if (string.IsNullOrEmpty(descripcionAlarmaMedio)) {
                // The shortened zone name goes first. Example: zone "Cama 306 1" gives
                // "C.306.1.<TextoAlarmaMedio>".
                if (esAseo) descripcionAlarmaMedio = string.Format("{1}.{0}", iNewTerminalBelrimex.TextoAlarmaAseoMedio, AcortarNombreZona(zonaAlarma.Nombre));
                else descripcionAlarmaMedio = string.Format("{1}.{0}", iNewTerminalBelrimex.TextoAlarmaMedio, AcortarNombreZona(zonaAlarma.Nombre));
            }

            // Descripción corta
            if (string.IsNullOrEmpty(descripcionAlarmaCorto)) {
                if (esAseo) descripcionAlarmaCorto = string.Format("{1}.{0}", iNewTerminalBelrimex.TextoAlarmaAseoCorto, AcortarNombreZona(zonaAlarma.Nombre));
                else descripcionAlarmaCorto = string.Format("{1}.{0}", iNewTerminalBelrimex.TextoAlarmaCorto, AcortarNombreZona(zonaAlarma.Nombre));
            }

            // Se le asigna la misma descripcion a todos los ambitos
            avisoAlarma.Texto = descripcionAlarmaLargo;                        
            evento.DescripcionAlarmaCorto = descripcionAlarmaCorto;
            evento.DescripcionAlarmaMedio = descripcionAlarmaMedio;

            // Help takes priority over the toilet flag when choosing the type, although the help
            // descriptions above still use the toilet texts when esAseo is set.
            if (esAyuda) tipoAlarma = PAAtributos.ETipoAlarma.ayuda;
            else tipoAlarma = (esAseo) ? PAAtributos.ETipoAlarma.aseo : PAAtributos.ETipoAlarma.normal;

            evento.TipoAlarma = (int)tipoAlarma;
            evento.Solo1Disparo = false;
            evento.SinAudio = true;
            evento.IDTerminalOrigen = terminalBelrimex.ID;

            // Obtenemos las zonas hijas de esta zona, esto es importantes para saber el cliente en las habitaciones dobles
            var zonasHijas = conexionDatos.VPLA_ClienteZonas
                .Where(x => x.IDZona == zonaAlarma.ID || conexionDatos.PLA_LeerZonasHijas(zonaAlarma.ID).Count(w => w.IDZona == x.IDZona) != 0)
                .ToList();
            // A client is set as reference only when exactly one client row is found. With none,
            // or with several, as in a shared room, the alarm has no client reference.
            if (zonasHijas.Count() == 1) {
                avisoAlarma.Referencia = new SAActorAviso_Cliente();
                avisoAlarma.Referencia.ID = zonasHijas.ElementAt(0).IDCliente;
            }

            // Insertamos el TerminalBelrimex como destinatario de las alarmas     
            evento.IDRecursosDestino = new List<int>();
            // The same BELRIMEX terminal is both origin and only destination of the alarm.
            evento.IDRecursosDestino.Add(terminalBelrimex.ID);

            // Finalmente enviamos la alarma
            _ServidorEventos.EnviarEvento(_Servicio, evento);
            if (esRedisparo) IncluirVisorSucesosDebug(672613941u, string.Format("Se envia evento CrearAlarma por Redisparo con {0}", descripcionAlarmaLargo), DateTime.Now);
            else IncluirVisorSucesosDebug(672613941u, string.Format("Se envia evento CrearAlarma con {0}", descripcionAlarmaLargo), DateTime.Now);
        }
        
        /// <summary>
        /// Esta función proce per de el evento UDP de tipo Aceptacion
        /// </summary>
        /// <param name="evento">Evento UDP que se ha recibido</param>
        private void ProcesarAceptacion(ComunicacionUDP.EventoUDP evento) {
            using (BDDataContext conexionDatos = new BDDataContext()) {
                try {
                    PLA_Zona zona = GetZona(conexionDatos, evento.ZonaOrigen);
                    if (zona == null) {
                        // An acceptance from an unknown zone is recorded as an incident and
                        // dropped. No fallback zone is used, unlike calls.
                        conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)PAAtributos.EReferenciaCodigosIncidencia.ErrorSimulador, string.Format("Desde BELRIMEX llega un mensaje de tipo {0} desde zona {1} no configurada en QUALETO", evento.Evento, evento.ZonaOrigen));
                        IncluirVisorSucesosError(16732974u, string.Format("{0}: Se ha recibido desde zona {1} no configurada en QUALETO",evento.Evento, evento.ZonaOrigen), evento.FechaRecepcion);
                        return;
                    }

                    EventoAlarmaBelrimexAceptada iEventoAlarmaBelrimexAceptada = new EventoAlarmaBelrimexAceptada();
                    iEventoAlarmaBelrimexAceptada.IdZona = zona.ID;
                    // The acceptance keeps the reception time of the UDP event, while presence
                    // events below are stamped with the current time.
                    iEventoAlarmaBelrimexAceptada.Fecha = evento.FechaRecepcion;

                    // Finalmente anviamos el evento
                    _ServidorEventos.EnviarEvento(_Servicio, iEventoAlarmaBelrimexAceptada);
                    IncluirVisorSucesosDebug(674646767u, string.Format("Se envia evento EventoAlarmaBelrimexAceptada de la zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);
                }
                catch (Exception ex) {
                    PGLog.LogError("Error en el servicio de BELRIMEX procesando una ACEPTACION.", ex);
                    IncluirVisorSucesosError(933930853u, string.Format("ACEPTACION: Excepcion generando una alarma desde la zona {0}. {1}", evento.ZonaOrigen, ex.Message), evento.FechaRecepcion);
                }
            }
        }

        /// <summary>
        /// Esta función proce per de el evento UDP de tipo Llamada.
        /// </summary>
        /// <param name="evento">Evento UDP que se ha recibido</param>
        /// <param name="esAlarmaAseo">true. La alarma se manifestará de color NARANJA false. La alarma se manifestará de color ROJO</param>
        /// <param name="esRedisparo">true. Esll redisparo de una llamada false. Es una llama</param>
        private void ProcesarLlamada(ComunicacionUDP.EventoUDP evento, bool esAlarmaAseo, bool esRedisparo, bool esAyuda) {

            using (BDDataContext conexionDatos = new BDDataContext()) {
                try {
                    string descripcionAlarmaLargo = null;
                    string descripcionAlarmaMedio = null;
                    string descripcionAlarmaCorto = null;

                    PLA_Zona zonaAlarma = GetZona(conexionDatos, evento.ZonaOrigen);
                    // An unknown zone does not stop the alarm. It is raised on the root zone and
                    // uses the raw received text for all three descriptions, so GenerarAlarma does
                    // not build them from the terminal configuration.
                    if (zonaAlarma == null) {
                        // Aqui tambien se podría decidir no mandar la alarma, o podríamos generar la alarma en una zona "Varios"
                        descripcionAlarmaLargo = evento.ZonaOrigen;
                        descripcionAlarmaMedio = evento.ZonaOrigen;
                        descripcionAlarmaCorto = evento.ZonaOrigen;
                        zonaAlarma = conexionDatos.PLA_Zonas.FirstOrDefault(x => x.ID == (int)PAAtributos.PlaZonaIDEspecial.RaizDePlanosCasa);
                        conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)PAAtributos.EReferenciaCodigosIncidencia.ErrorSimulador, string.Format("No se ha encontrado la zona {0} origen de una alarma. Se asocia al centro", evento.ZonaOrigen));
                        IncluirVisorSucesosError(209649525u, string.Format("Generacion de alarma: No se ha encontrado la zona {0}. Se asocia al centro", evento.ZonaOrigen), evento.FechaRecepcion);
                    }
                    else {
                        IncluirVisorSucesosAtencion(125072485u, string.Format("Generacion de alarma: Se va a generar una alarma en la zona {0}", zonaAlarma.Nombre), evento.FechaRecepcion);
                    }

                    // The destination is always the first BELRIMEX terminal. The zone text is not
                    // used to choose it.
                    REC_Recurso terminalBelrimexDestino = GetTerminalBelrimexDefecto(conexionDatos);
                    if (terminalBelrimexDestino == null) {
                        IncluirVisorSucesosError(12445237u, "Generacion de alarma: No hay configurado un terminal de tipo BELRIMEX", evento.FechaRecepcion);
                        IncluirVisorSucesosError(12445237u, "Generacion de alarma: No se va a generar una alarma", evento.FechaRecepcion);
                        // Returning here still disposes the data context because of the using
                        // block.
                        return;
                    }

                    GenerarAlarma(conexionDatos, terminalBelrimexDestino, zonaAlarma, descripcionAlarmaLargo, descripcionAlarmaMedio, descripcionAlarmaCorto, esAlarmaAseo, esRedisparo, esAyuda);
                }
                catch (Exception ex) {
                    PGLog.LogError("Error en el servicio de BELRIMEX generando una nueva alarma.", ex);
                    IncluirVisorSucesosError(933930853u, string.Format("Generacion de alarma: Excepcion generando una alarma desde la zona {0}. {1}", evento.ZonaOrigen, ex.Message), evento.FechaRecepcion);
                }
            }
        }

        /// <summary>
        /// Esta función proce per de el evento UDP de tipo inicio de presencia.
        /// </summary>
        /// <param name="evento">Evento UDP que se ha recibido</param>
        private void ProcesarPresencia(ComunicacionUDP.EventoUDP evento) {
            using (BDDataContext conexionDatos = new BDDataContext()) {
                try {
                    PLA_Zona zonaPresencia = GetZona(conexionDatos, evento.ZonaOrigen);
                    if (zonaPresencia == null) {
                        IncluirVisorSucesosError(7807845u,  string.Format("Generacion Presencia: No se ha encontrado la zona {0} donde se inicia una presencia", evento.ZonaOrigen), evento.FechaRecepcion);
                        IncluirVisorSucesosError(7807845u, "Generacion Presencia: La persencia no se va a generar", evento.FechaRecepcion);
                        conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)PAAtributos.EReferenciaCodigosIncidencia.ErrorSimulador, string.Format("No se ha encontrado la zona {0} donde se inicia una presencia", evento.ZonaOrigen));
                        return;
                    }

                    EventoPresenciaBelrimex iEventoPresenciaBelrimex = new EventoPresenciaBelrimex();
                    iEventoPresenciaBelrimex.IdZona = zonaPresencia.ID;
                    iEventoPresenciaBelrimex.Inicio = true;
                    // Stamped with the current time, not with evento.FechaRecepcion.
                    iEventoPresenciaBelrimex.Fecha = DateTime.Now;
                    IncluirVisorSucesosAtencion(60326u, string.Format("Generacion Presencia: Se ha iniciado la presencia en la zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);                                        
                    
                    _ServidorEventos.EnviarEvento(_Servicio, iEventoPresenciaBelrimex);
                    IncluirVisorSucesosDebug(11527526u, string.Format("Se envia EventoPresenciaBelrimex con inicio de presencia en zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);
                }
                catch (Exception ex) {
                    PGLog.LogError("Error en el servicicio de BELRIMEX iniciando una nueva presencia.", ex);
                    IncluirVisorSucesosError(5566282u, string.Format("Generacion presencia: Excepcion generando una presencia en la zona {0}. {1}", evento.ZonaOrigen, ex.Message), evento.FechaRecepcion);
                }
            }
        }

        /// <summary>
        /// Esta función proce per de el evento UDP de tipo fin de presencia
        /// </summary>
        /// <param name="evento">Evento UDP que se ha recibido</param>
        private void ProcesarReset(ComunicacionUDP.EventoUDP evento) {

            using (BDDataContext conexionDatos = new BDDataContext()) {
                try {
                    PLA_Zona zonaPresencia = GetZona(conexionDatos, evento.ZonaOrigen);
                    if (zonaPresencia == null) {
                        IncluirVisorSucesosError(7807845u, string.Format("Generacion Presencia: No se ha encontrado la zona {0} donde finaliza una presencia", evento.ZonaOrigen), evento.FechaRecepcion);
                        IncluirVisorSucesosError(7807845u, "Generacion Presencia: El fin de la presencia no se va a procesar", evento.FechaRecepcion);
                        conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)PAAtributos.EReferenciaCodigosIncidencia.ErrorSimulador, string.Format("No se ha encontrado la zona {0} donde finaliza una presencia", evento.ZonaOrigen));
                        return;
                    }

                    // The same event type as a presence start, with Inicio set to false to mark
                    // its end.
                    EventoPresenciaBelrimex iEventoPresenciaBelrimex = new EventoPresenciaBelrimex();
                    iEventoPresenciaBelrimex.IdZona = zonaPresencia.ID;
                    iEventoPresenciaBelrimex.Inicio = false;
                    iEventoPresenciaBelrimex.Fecha = DateTime.Now;
                    IncluirVisorSucesosAtencion(128333651u, string.Format("Generacion Presencia: Finaliza la presencia en la zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);

                    _ServidorEventos.EnviarEvento(_Servicio, iEventoPresenciaBelrimex);
                    IncluirVisorSucesosDebug(11527526u, string.Format("Se envia EventoPresenciaBelrimex con fin de presencia en zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);
                }
                catch (Exception ex) {
                    PGLog.LogError("Error en el servicicio de BELRIMEX cerrando una presencia.", ex);
                    IncluirVisorSucesosError(161787493u, string.Format("Generacion presencia: Excepcion finalizando una presencia en la zona {0}. {1}", evento.ZonaOrigen, ex.Message), evento.FechaRecepcion);
                }
            }
        }

        /// <summary>
        /// Esta función proce per de el evento UDP de tipo Emergencia
        /// </summary>
        /// <param name="mensaje">Evento UDP que se ha recibido</param>
        private void ProcesarEmergencia(ComunicacionUDP.EventoUDP mensaje) {
            // Realmente una "EMERGENCIA" no es lo que queremos decir que es, así esta recibido desde Belrimex, es una alarma de aseo
            ProcesarLlamada(mensaje, true, false, false);
        }      

        /// <summary>
        /// Esta función procesa el evento UDP de tipo desconocido
        /// </summary>
        /// <param name="evento">Evento UDP que se ha recibido</param>
        private void ProcesarDesconocido(ComunicacionUDP.EventoUDP evento) {            
            using (BDDataContext conexionDatos = new BDDataContext()) {
                // Unknown event types are recorded as a warning incident. The unknown zone cases
                // above are recorded as the error kind.
                conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)PAAtributos.EReferenciaCodigosIncidencia.Advertencia, string.Format("Desde BELRIMEX llega un mensaje inesperado de tipo {0}", evento.Evento));
                IncluirVisorSucesosError(16732974u, string.Format("Mensaje desconocido: Se ha recibido un mensaje desconocido de la zona {0}", evento.ZonaOrigen), evento.FechaRecepcion);
            }            
        }

        /// <summary>
        /// Método estático que traduce un buffer de bytes a un string de flags en hexadecimal
        /// </summary>
        /// <param name="tamBuffer">Tamaño del buffer</param>
        /// <param name="buffer">Buffer de bytes de donde partir</param>
        /// <returns>Representación en forma de string con los bytes del buffer en hexadecimal</returns>
        public static string BytesToStringHex(int tamBuffer, byte[] buffer) {
            // The length is clamped to the real buffer size, so a larger tamMensaje cannot index
            // past the end. A null buffer still throws here.
            if (buffer.Count() < tamBuffer) tamBuffer = buffer.Count(); //Por seguridad miramos que el buffer contenga por lo menos el número de bytes indicado por tamBuffer

            // Each byte becomes two lower-case hex digits, for example {0x0A, 0xFF} gives "0aff".
            StringBuilder sb = new StringBuilder(tamBuffer * 2);
            for (int i = 0; i < tamBuffer; i++)
                sb.AppendFormat("{0:x2}", buffer[i]);

            return sb.ToString();
        }

        #region Métodos privados de añadir entradas al VisorSucesos

        /// <summary>
        /// Método privado que incluye una entrada en forma de tipo Error en el visor de Sucesos
        /// </summary>
        /// <param name="idEntrada">Id de la entrada que se desea incluir</param>
        /// <param name="mensaje">mensaje asociado a la entrada</param>
        /// <param name="fecha">Fecha en la que se desea que aparezca la entrada</param>
        private void IncluirVisorSucesosError(uint idEntrada, string mensaje, DateTime fecha) {
            VisorSucesosLib.VisorSucesos.Instancia.SetError(idEntrada, mensaje, fecha);
        }

        /// <summary>
        /// Método privado que incluye una entrada en forma de tipo Atencion en el visor de Sucesos
        /// </summary>
        /// <param name="idEntrada">Id de la entrada que se desea incluir</param>
        /// <param name="mensaje">mensaje asociado a la entrada</param>
        /// <param name="fecha">Fecha en la que se desea que aparezca la entrada</param>
        private void IncluirVisorSucesosAtencion(uint idEntrada, string mensaje, DateTime fecha) {
            VisorSucesosLib.VisorSucesos.Instancia.SetAtencion(idEntrada, mensaje, fecha);
        }

        /// <summary>
        /// Método privado que incluye una entrada en forma de tipo Informacion en el visor de Sucesos
        /// </summary>
        /// <param name="idEntrada">Id de la entrada que se desea incluir</param>
        /// <param name="mensaje">mensaje asociado a la entrada</param>
        /// <param name="fecha">Fecha en la que se desea que aparezca la entrada</param>
        private void IncluirVisorSucesosInformacion(uint idEntrada, string mensaje, DateTime fecha) {
            VisorSucesosLib.VisorSucesos.Instancia.SetInformacion(idEntrada, mensaje, fecha);
        }

        /// <summary>
        /// Método privado que incluye una entrada en forma de tipo Debug en el visor de Sucesos
        /// </summary>
        /// <param name="idEntrada">Id de la entrada que se desea incluir</param>
        /// <param name="mensaje">mensaje asociado a la entrada</param>
        /// <param name="fecha">Fecha en la que se desea que aparezca la entrada</param>
        private void IncluirVisorSucesosDebug(uint idEntrada, string mensaje, DateTime fecha) {
            VisorSucesosLib.VisorSucesos.Instancia.SetDebug(idEntrada, mensaje, fecha);
        }
        #endregion
    }
}
