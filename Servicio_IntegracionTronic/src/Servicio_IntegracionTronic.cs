namespace Servicio_IntegracionTronic
{
    using BD;
    using Eventos;
    using PAComun;
    using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
    using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
    using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
    using PAComun.ConfiguracionRecursosXML;
    using PAComun.ServicioAlarmas;
    using PAComun.SistemaAvisos;
    using PGNucleo;
    using global::Servicio_IntegracionTronic.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// El servicio se encarga de hacer de interfaz entre los automatas del sistema (conectados por Ethernet) y
    /// el resto de servicios.
    /// Tanto notifica evenos de entradas de automatas al servidor, como puede escribir informacion para encender/apagar luces o reles.
    /// </summary>
    public class Servicio_IntegracionTronic : PGServicio, DispositivoModBus.InterfaceNotificacionModBus
    {
        // La lista de automatas
        private List<DispositivoModBus> _Automatas;

        // El filtrado de entradas para solo disparar eventos a las 5 segundos del evento de la entrada
        private List<FiltradoEntrada> _Filtrado;

        // Las alarmas en curso
        private List<AlarmaEnCurso> _Alarmas;


        /// <summary>
        /// El evento que es disparado cuando I/O se activa.
        /// </summary>
        public class EventoEntradaActivada : PGEvento
        {
            public int ID { get; set; }

            public int NEntrada { get; set; }

        }


        /// <summary>
        /// El filtro de eventos.
        /// </summary>
        public class FiltradoEntrada
        {
            // El recurso del automata
            public int ID { get; set; }

            // El numero de la entrada
            public int NEntrada { get; set; }

            // Para detectar si no ha llegado un activado para corroborar que ya se deja de pulsar
            public DateTime TiempoInicio { get; set; }
        }


        /// <summary>
        /// La alarma en curso.
        /// </summary>
        public class AlarmaEnCurso
        {
            public enum _Estado { PENDIENTE,DISPARADA };

            public _Estado EstadoAlarma;
            public DateTime TiempoEstado; // El tiempo que se lleva en pendiente para verificar si se debe descartar
            public int IDAviso;
            public int IDRecurso;
            public Guid Referencia;
        }

        /// <summary>
        /// El constructor por defecto. 
        /// Solo se llama una vez al inicio. Debe usarse para crear todos los objetos que se usen en el servicio y no 
        /// dependan de la configuracion del servicio
        /// </summary>
        public Servicio_IntegracionTronic() 
        {

        }

        /// <summary>
        /// Obtiene la clase de la configuracion.
        /// Puede ser null si el servicio no tiene configuracion
        /// </summary>
        protected override Type ClaseConfiguracion
        {
            get { return base.ClaseConfiguracion; }
        }

        /// <summary>
        /// Obtiene los automatas asociados a este servicio.
        /// </summary>
        internal IEnumerable<DispositivoModBus> Automatas
        {
            get
            {
                if (_Automatas == null)
                {
                    return new List<DispositivoModBus>();
                }
                // If OnIniciar has not run yet, _Automatas is null and an empty list is returned
                // instead of locking on null.
                lock (_Automatas)
                {
                    // Devolvemos una copia de la lista para que no pueda manipularse fuera del lock
                    if (_Automatas != null)
                    {
                        // The copy lets callers enumerate the list while the 1 minute timer adds
                        // or replaces automatas.
                        return _Automatas.ToList();
                    }
                    return new List<DispositivoModBus>();
                }
            }
        }


        /// <summary>
        /// El identificador del servicio
        /// </summary>
        public override int IDServicio
        {
            get { return 18; }
        }


        /// <summary>
        /// El nombre en cristiano del servicio
        /// </summary>
        public override string Nombre
        {
            get
            {
                return Resources.Servicio_IntegracionTronic_ServicioIntegracionTronic;
            }
        }

        /// <summary>
        /// La descripcion del servicio
        /// </summary>
        public override string Descripcion
        {
            get
            {
                return Resources.Servicio_IntegracionTronic_ServicioDeComunicacionConAutomatasDelSistemaDe_Etc;
            }
        }

        /// <summary>
        /// Obtiene la imagen del servidor.
        /// Es el icono que aparecera en la ventana de servidores y en las propiedades
        /// </summary>
        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_IntegracionTronic; }
        }

        /// <summary>
        /// Obtiene las clases de eventos que este servicio admite como recepcion.
        /// Solo acepta eventos de estos tipos.
        /// Si es null no se procesara ningun evento
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>() { 
                    typeof(EventoEntradaActivada),
                    typeof(PGEvento_Timer1m),
                    typeof(PGEvento_Timer1s),
                    typeof(AlarmaCreada),
                    typeof(PAComun.SistemaAvisos.SAEvento_AccionRealizada),
                    typeof(PAComun.SistemaAvisos.SAEvento_AvisoEliminado)
                };
            }
        }


        /// <summary>
        /// Si este servicio necesita de licencia o no
        /// </summary>
        public override bool RequiereLicencia
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Es la clase de la ventana del servicio aunque siempre usaremos el mismo formulario generico.
        /// </summary>
        protected override Type ClaseVentana
        {
            get { return typeof(FServicio_IntegracionTronic); }
        }


        /// <summary>
        /// Este evento es llamado para indicar que el servicio se esta poniendo en marcha.
        /// Este evento nunca puede alongarse en el tiempo. Si requiere de rutinas que pueden demorarse
        /// iniciar un hilo para estas rutinas. El hacerlo asi es importante para no bloquear el arranque del
        /// servidor
        /// </summary>
        protected override void OnIniciar()
        {
            // The lists are recreated on every start, so no filters or alarms survive from a
            // previous run.
            _Automatas = new List<DispositivoModBus>();
            _Filtrado = new List<FiltradoEntrada>();
            _Alarmas = new List<AlarmaEnCurso>();

            using (BDDataContext dc = new BDDataContext())
            {
                IQueryable<REC_Recurso> recursos_automatas = from x in dc.REC_Recursos where x.IDTipoRecurso == (int)TipoRecurso.Fijo.AUTOMATA_TRONIC select x;
                lock (_Automatas)
                {
                    foreach (REC_Recurso r_automata in recursos_automatas)
                    {
                        // Obtenemos los datos del recurso
                        DispositivoModBus automata = new DispositivoModBus(this);

                        Automata_Tronic automata_xml = (Automata_Tronic)r_automata.LeerConfiguracion();
                        if(automata_xml!=null)
                        {
                            // Automatas whose configuration reads as null are skipped. The 1
                            // minute check will retry them.
                            automata.Iniciar(r_automata.ID, automata_xml.IP, automata_xml.Puerto);
                            _Automatas.Add(automata);

                            // Todas las luces se apagan
                            ApagarLuces(automata);
                        }
                        
                    }
                }
            }
        }


        /// <summary>
        /// Este evento es llamado cuando el servidor esta finalizando. 
        /// Ya no se va a procesar ningun evento una vez que esto suceda 
        /// </summary>
        protected override void OnFinalizar()
        {
            // Cerramos todos los dispositivos
            lock (_Automatas)
            {
                foreach (DispositivoModBus automata in _Automatas)
                {
                    // Each device is closed before the list is cleared. After this, Automatas
                    // returns an empty list.
                    automata.Finalizar();
                }
                _Automatas.Clear();
            }
        }


        /// <summary>
        /// Devuelve el recurso cableado en la entrada y modulo indicados del automata.
        /// Si no se encuentra, registra una incidencia y devuelve el propio automata.
        /// </summary>
        internal static REC_Recurso DarDispositivoCableado(REC_Recurso automata, int numero, int modulo, out string nombre, BDDataContext dc)
        {
            // The first child resource of the automata whose configuration matches both the
            // position and the module wins.
            foreach (REC_Recurso r_cableado in from x in dc.REC_Recursos where x.IDRecursoPadre == automata.ID select x)
            {
                Dispositivo_Cableado dispositivo = r_cableado.LeerConfiguracion() as Dispositivo_Cableado;
                if (dispositivo != null && dispositivo.Posicion == numero && (int)dispositivo.Modulo == modulo)
                {
                    nombre = null;
                    // Generic inputs show their configured display name. All other types show the
                    // name of their resource type.
                    if (r_cableado.IDTipoRecurso == (int)TipoRecurso.Fijo.ENTRADA_CABLEADO_GENERICO)
                    {
                        Dispositivo_CableadoGenerico generico = dispositivo as Dispositivo_CableadoGenerico;
                        if (generico != null)
                        {
                            nombre = generico.NombreAMostrar;
                            return r_cableado;
                        }
                    }
                    nombre = r_cableado.REC_TipoRecurso.Nombre;
                    return r_cableado;
                }
            }


            // An incidence is stored in its own context and submitted at once, so the caller's
            // context is not affected.
            using (BDDataContext dcIncidencia = new BDDataContext())
            {
                dcIncidencia.REC_CrearNuevaIncidencia(DateTime.Now, automata.ID, (int)TipoRecurso.Fijo.ORIGEN_SERVICIO, string.Format("No se ha encontrado el recurso cableado en la entrada {0} del módulo {1} en el automata {2}",numero,modulo,automata.ID));
                dcIncidencia.SubmitChanges();
                // The fallback name gives module and input, e.g. "Mod 1 Ent 6".
                nombre = string.Format("Mod {0} Ent {1}", modulo, numero);
                return automata;
            }
        }

        // Acorta el texto aplicando las abreviaturas
        internal static string AcortarNombre(string texto)
        {
            // Each entry in Resources.Abreviaturas has the form "text=abbreviation", and entries
            // are separated by ';'. An entry without '=' makes partes[1] throw.
            string[] abreviaturas = Resources.Abreviaturas.Split(';');
            foreach (string abr in abreviaturas)
            {
                string[] partes = abr.Split('=');
                // Replacements are applied in list order, so an earlier abbreviation can change
                // the text that later ones look for.
                texto = texto.Replace(partes[0], partes[1]);
            }
            return texto;
        }


        /// <summary>
        /// Enciende la luz de alarma asociada a una alarma
        /// </summary>
        private void EncenderLuzAlarma(int idRecursoOrigen)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso origen = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecursoOrigen);
                if (origen != null)
                {
                    // Obtenemos la zona del origen
                    REC_Recurso luz = dc.REC_Recursos.FirstOrDefault(x => x.IDZona==origen.IDZona &&
                                                                          x.NSerie.StartsWith("LUZ"));
                    if (luz != null)
                    {
                        Dispositivo_Cableado dispositivo = (Dispositivo_Cableado)luz.LeerConfiguracion();
                        if (dispositivo!=null)
                        {
                            if(dispositivo.Posicion!=null)
                            {
                                // Enviamos la orden indicada (las luces son normalmente cables unidos a una ethernet)
                                string valorEscribir = "O" + dispositivo.Posicion.Value.ToString("D3");

                                byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(valorEscribir);
                                short[] v = new short[2];
                                // Two characters are packed per 16-bit register, with the first
                                // one in the high byte. For example, "O0" gives 0x4F30.
                                v[0] = (short)((bytes[0] << 8) | bytes[1]);
                                v[1] = (short)((bytes[2] << 8) | bytes[3]);

                                // The light is written through the automata that is the light's
                                // parent resource. If that automata is not loaded, nothing is
                                // sent.
                                DispositivoModBus automata = _Automatas.FirstOrDefault(x => x.ID == luz.IDRecursoPadre);
                                if (automata != null)
                                {
                                    automata.EscribirRegistro(0, v);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Apaga la luz de alarma asociada a una alarma
        /// </summary>
        private void ApagarLuzAlarma(int idRecursoOrigen)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso origen = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecursoOrigen);
                if (origen != null)
                {
                    // Obtenemos la zona del origen
                    REC_Recurso luz = dc.REC_Recursos.FirstOrDefault(x => x.IDZona == origen.IDZona &&
                                                                          x.NSerie.StartsWith("LUZ"));
                    if (luz != null)
                    {
                        Dispositivo_Cableado dispositivo = (Dispositivo_Cableado)luz.LeerConfiguracion();
                        if (dispositivo != null)
                        {
                            if (dispositivo.Posicion != null)
                            {
                                // The same 4-character format with "K" switches the light at that
                                // position off.
                                string valorEscribir = "K" + dispositivo.Posicion.Value.ToString("D3");

                                byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(valorEscribir);
                                short[] v = new short[2];
                                v[0] = (short)((bytes[0] << 8) | bytes[1]);
                                v[1] = (short)((bytes[2] << 8) | bytes[3]);

                                DispositivoModBus automata = _Automatas.FirstOrDefault(x => x.ID == luz.IDRecursoPadre);
                                if (automata != null)
                                {
                                    automata.EscribirRegistro(0, v);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Apaga las luces de alarma al inicio del servidor
        /// </summary>
        private void ApagarLuces(DispositivoModBus a)
        {
            // "ALL0" fills exactly the two registers and switches every light on the automata off.
            string valorEscribir = "ALL0";

            byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(valorEscribir);
            short[] v = new short[2];
            v[0] = (short)((bytes[0] << 8) | bytes[1]);
            v[1] = (short)((bytes[2] << 8) | bytes[3]);

            a.EscribirRegistro(0, v);
        }


        /// <summary>
        /// Este evento es llamado cuando un nuevo evento se recibe.
        /// Siempre se llama para eventos de tiempo a tiempos fijos y para los eventos
        /// indicados en la propiedad ClasesEventoRecepcion
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is EventoEntradaActivada)
            {
                EventoEntradaActivada entradaActivada = evento as EventoEntradaActivada;

                // Comprobamos que la entrada activada no existe ya en el filtro
                FiltradoEntrada fe = _Filtrado.FirstOrDefault(x => x.ID == entradaActivada.ID && x.NEntrada == entradaActivada.NEntrada);
                // A repeat of the same automata and input within the filter window refreshes the
                // start time and raises nothing. The entry only expires 5 seconds after the last
                // repeat, so an input held active fires once.
                if (fe != null)
                {
                    // Actualizamos el tiempo del filtrado
                    fe.TiempoInicio = DateTime.Now;
                    return;
                }

                // Añadimos el nuevo filtrado
                FiltradoEntrada nuevoFiltradoEntrada = new FiltradoEntrada();
                nuevoFiltradoEntrada.ID = entradaActivada.ID;
                nuevoFiltradoEntrada.NEntrada = entradaActivada.NEntrada;
                nuevoFiltradoEntrada.TiempoInicio = DateTime.Now;
                // The filter entry is added before the database lookups, so a repeat arriving
                // during processing is already suppressed.
                _Filtrado.Add(nuevoFiltradoEntrada);

                // Calculamos el número de entrada
                BDDataContext dc = new BDDataContext();
                int modulo = 0;
                int numero = 0;
                // Inputs at 800 or above use a flat numbering: the first module holds 24 inputs
                // and each later one holds 32. For example, 830 gives avance 30, which becomes 6
                // after taking off 24, so module 1 and input 6. Likewise 860 gives 36, then 12, so
                // module 2 and input 4.
                if (entradaActivada.NEntrada >= 800)
                {
                    // Ejemplo modulo 0: 800 = modulo 0 entrada 0, 823 = modulo 0, entrada 23 
                    // Ejemplo modulo 1: 824 = modulo 1 entrada 0, 855 = modulo 1, entrada 31
                    // Ejemplo modulo 2: 856 = modulo 2 entrada 0, 887 = modulo 2, entrada 31
                    int avance = entradaActivada.NEntrada - 800;
                    if (avance < 24)
                    {
                        modulo = 0;
                        numero = avance;
                    }
                    else
                    {
                        avance -= 24;
                        modulo = avance / 32 + 1;
                        numero = avance % 32;
                    }
                }
                else
                {
                    // Below 800 the hundreds digit is the module and the last two digits are the
                    // input. The & 0x7 keeps the module between 0 and 7, so 1203 becomes module 4
                    // (12 & 7) and input 3.
                    modulo = (entradaActivada.NEntrada / 100) & 0x7;
                    numero = (entradaActivada.NEntrada % 100);
                }

                // Obtenemos el automata que ha notificado la entrada
                REC_Recurso automata = dc.REC_Recursos.FirstOrDefault(x => x.ID == entradaActivada.ID);
                if (automata != null)
                {
                    // Ahora comprobamos los recursos asociados a el
                    string nombreRecurso;
                    // DarDispositivoCableado never returns null. When no wired device matches, it
                    // returns the automata itself, so the code below then takes the alarm branch
                    // with the automata as origin.
                    REC_Recurso entrada = DarDispositivoCableado(automata, numero, modulo,out nombreRecurso,dc);
                    if (entrada.IDTipoRecurso == (int)TipoRecurso.Fijo.BOTON_ATENDIDO)
                    {
                        // Disparamos el atendido
                        Atencion atencion = new Atencion();
                        atencion.PuedeSerActividad = false;
                        atencion.PuedeSerAtencion = true;
                        atencion.AccionActividad = TipoAccionActividad.CONTESTADO;
                        atencion.FechaAtencion = DateTime.Now;
                        // IDZona.Value throws if the wired resource has no zone assigned.
                        atencion.IDHabitacion = entrada.IDZona.Value;
                        atencion.IDTerminal=entrada.IDRecursoPadre;
                        atencion.IDPersona = null;
                        atencion.IDRecursoMedio = null;
                        atencion.FechaRecepcion = DateTime.Now;
                        atencion.EncolarSiNoPendientes = false;
                        atencion.AtenderTodo = true;

                        GenerarAtencion ga = new GenerarAtencion();
                        ga.Atencion = atencion;

                        Servidor.EnviarEvento(this, ga);
                    }
                    else
                    {
                        // Añadimos la nueva alarma
                        CrearAlarma evAlarma = new CrearAlarma();
                        evAlarma.Aviso = new SAAviso();
                        evAlarma.Aviso.IDTipoAviso = (int)TipoAviso.ALARMA_TECNICA;
                        evAlarma.Aviso.Origen = SAActorAviso.De(SATipoActor.RECURSO, entrada.ID);
                        evAlarma.Aviso.IDZona = entrada.IDZona.Value;
                        evAlarma.Aviso.Programacion = new SAProgramacionAviso_Inmediato();
                        evAlarma.Aviso.TipoAsignacion = SATipoAsignacionAviso.SOLO_AGENTES_ASIGNADOS;
                        evAlarma.Aviso.Texto = string.Format(Resources.Servicio_IntegracionTronic_AlarmaDe0En1, nombreRecurso, entrada.PLA_Zona.Nombre);
                        evAlarma.EjecutarAcciones = true;
                        evAlarma.EsRedisparo = false;
                        evAlarma.DescripcionAlarmaCorto = string.Format("{1}.{0}",AcortarNombre(nombreRecurso),AcortarNombre(entrada.PLA_Zona.Nombre));
                        evAlarma.TipoAlarma = (int)ServicioAlarmas.TiposAlarmasPredefinidos.CUSTOM;
                        evAlarma.Solo1Disparo = true;
                        evAlarma.SinAudio = true;

                        // Obtenemos el cliente
                        int? zona = evAlarma.Aviso.IDZona;
                        // The zone is taken again from the origin resource. With a resource origin
                        // this is the same entrada, so it normally equals the zone set above.
                        if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == (int)SATipoActor.RECURSO)
                        {
                            REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == evAlarma.Aviso.Origen.ID);
                            if (r != null)
                            {
                                zona = r.IDZona;
                            }
                        }

                        // Si hay un solo cliente de ha zona lo informamos
                        if (zona != null)
                        {
                            // The query counts clients of the zone or of any child zone. A client
                            // reference is set only when exactly one client matches, and none is
                            // set when there are zero or several.
                            IEnumerable<VPLA_ClienteZona> clientes = (from x in dc.VPLA_ClienteZonas where x.IDZona == zona || dc.PLA_LeerZonasHijas(zona).Count(w => w.IDZona == x.IDZona) > 0 select x).ToList();
                            if (clientes.Count() == 1)
                            {
                                evAlarma.Aviso.Referencia = new SAActorAviso_Cliente();
                                evAlarma.Aviso.Referencia.ID = clientes.ElementAt(0).IDCliente;
                            }
                        }



                        // Añadimos la nueva alarma
                        AlarmaEnCurso a = new AlarmaEnCurso();
                        a.EstadoAlarma = AlarmaEnCurso._Estado.PENDIENTE;
                        a.TiempoEstado = DateTime.Now;
                        a.Referencia = evAlarma.GUID;
                        a.IDRecurso = evAlarma.Aviso.Origen.ID;
                        _Alarmas.Add(a);

                        // Encendemos la luz
                        EncenderLuzAlarma(a.IDRecurso);

                        Servidor.EnviarEvento(this, evAlarma);
                    }

                }
            }
            else if (evento is PGEvento_Timer1m)
            {
                // Comprobamos si han aparecido o han cambiado los automatas cada minuto
                using (BDDataContext dc = new BDDataContext())
                {
                    // Unlike at start, only automatas that are DISPONIBLE and have a zone are
                    // kept. Automatas outside this query are closed by the removal loop below.
                    IQueryable<REC_Recurso> recursos_automatas = from x in dc.REC_Recursos where x.IDTipoRecurso == (int)TipoRecurso.Fijo.AUTOMATA_TRONIC && x.IDTipoEstadoRecurso==(int)PAComun.EstadoRecurso.DISPONIBLE && x.IDZona!=null select x;
                    lock (_Automatas)
                    {
                        foreach (REC_Recurso r_automata in recursos_automatas)
                        {
                            // Comprobamos que el automata ya existe en la colección de la memoria
                            DispositivoModBus aEncontrado = null;
                            foreach (DispositivoModBus a in _Automatas)
                            {
                                if (a.ID == r_automata.ID)
                                {
                                    aEncontrado = a;
                                    break;
                                }
                            }

                            if (aEncontrado == null)
                            {
                                // Obtenemos la configuracion del automata y ponemos en marcha la conexion con él
                                DispositivoModBus automata = new DispositivoModBus(this);
                                Automata_Tronic automata_xml = (Automata_Tronic)r_automata.LeerConfiguracion();
                                if (automata_xml != null)
                                {
                                    automata.Iniciar(r_automata.ID, automata_xml.IP, automata_xml.Puerto);
                                    _Automatas.Add(automata);
                                }
                            }
                            else
                            {
                                // La configuración del automata ha cambiado?
                                Automata_Tronic config = (Automata_Tronic)r_automata.LeerConfiguracion();
                                if (config != null)
                                {
                                    // A change of IP or port closes the connection and opens a new
                                    // one with the same resource ID.
                                    if (aEncontrado.IP != config.IP || aEncontrado.Puerto != config.Puerto)
                                    {
                                        // Las propiedades son distintas lo reemplazamos
                                        aEncontrado.Finalizar();
                                        _Automatas.Remove(aEncontrado);
                                        DispositivoModBus a = new DispositivoModBus(this);
                                        a.Iniciar(r_automata.ID, config.IP, config.Puerto);
                                        _Automatas.Add(a);
                                    }
                                }
                            }
                        }

                        // Comprobamos si han desaparecido automatas en la base de datos para quitarlos de la memoria
                        List<DispositivoModBus> borrado = new List<DispositivoModBus>();
                        // Removals are collected first and applied afterwards, because _Automatas
                        // cannot be changed while it is being enumerated.
                        foreach (DispositivoModBus automataEnMemoria in _Automatas)
                        {
                            DispositivoModBus aEncontrado = null;
                            // The query is executed again against the database on each pass of
                            // this loop.
                            foreach (REC_Recurso r_automataEnDB in recursos_automatas)
                            {
                                if (r_automataEnDB.ID == automataEnMemoria.ID)
                                {
                                    aEncontrado = automataEnMemoria;
                                    break;
                                }
                            }

                            if (aEncontrado == null)
                            {
                                borrado.Add(automataEnMemoria);
                            }
                        }
                        foreach (DispositivoModBus a in borrado)
                        {
                            a.Finalizar();
                            _Automatas.Remove(a);
                        }
                    }
                }


            }
            else if (evento is PGEvento_Timer1s)
            {
                // Filtrado borramos elementos de más de 5 segundos
                _Filtrado.RemoveAll(x => (DateTime.Now - x.TiempoInicio).TotalSeconds >= 5);

                // Alarmas que se generaron (pero no confirmaron) sucesivamente en el tiempo las borramos
                _Alarmas.RemoveAll(x => (DateTime.Now - x.TiempoEstado).TotalSeconds >= 10 && x.EstadoAlarma==AlarmaEnCurso._Estado.PENDIENTE);
            }
            else if (evento is AlarmaCreada)
            {
                AlarmaCreada ev = evento as AlarmaCreada;

                // Comprobamos si es resultado en primera instancia
                AlarmaEnCurso a = _Alarmas.FirstOrDefault(x => x.Referencia == ev.Referencia);
                if (a != null)
                {
                    // A false result leaves the entry PENDIENTE, so the 1 s timer removes it. The
                    // light that was switched on stays on.
                    if (ev.Resultado)
                    {
                        a.EstadoAlarma = AlarmaEnCurso._Estado.DISPARADA;
                        a.TiempoEstado = DateTime.Now;
                        // IDAviso is set only here, so it stays 0 until confirmation.
                        // IDAviso.Value throws if a successful result carries no aviso.
                        a.IDAviso = ev.IDAviso.Value;

                        // Ya se han disparado las acciones. Las reacciones se encargaran de apagar la alarma si esta solo tiene una acción
                        
                        return;
                    }                    
                }
                else
                {
                    // No es de nosotros
                    return;
                }
            }
            else if (evento is PAComun.SistemaAvisos.SAEvento_AccionRealizada)
            {
                PAComun.SistemaAvisos.SAEvento_AccionRealizada ev = evento as PAComun.SistemaAvisos.SAEvento_AccionRealizada;
                // Only the total-notification and limit-reached actions switch the light off. The
                // alarm itself stays in the list until its aviso is deleted.
                if(ev.AccionRealizada.IDTipoAccion== (int)TipoAccion.NOTIFICACION_TOTAL || ev.AccionRealizada.IDTipoAccion== (int)TipoAccion.NOTIFICACION_LIMITE_ALCANZADO)
                {
                    // Comprobamos si somos nosotros
                    AlarmaEnCurso a = _Alarmas.FirstOrDefault(x => x.IDAviso == ev.Aviso.IDAviso.Value);
                    if (a!=null)
                    {
                        // Apagamos las luces de alarma
                        ApagarLuzAlarma(a.IDRecurso);
                    }
                }
            }
            else if(evento is PAComun.SistemaAvisos.SAEvento_AvisoEliminado)
            {
                PAComun.SistemaAvisos.SAEvento_AvisoEliminado ev = evento as PAComun.SistemaAvisos.SAEvento_AvisoEliminado;

                // Apagamos las luces de alarma
                AlarmaEnCurso a = _Alarmas.FirstOrDefault(x => x.IDAviso == ev.Aviso.IDAviso.Value);
                if(a!=null)
                {
                    // Apagamos las luces de alarma
                    ApagarLuzAlarma(a.IDRecurso);
                }

                // Borramos las alarmas
                _Alarmas.RemoveAll(x => x.IDAviso == ev.Aviso.IDAviso.Value);
            }
        }



        /// <summary>
        /// La implementacion de la interfaz para recibir eventos de entrada modificados
        /// </summary>
        public void NotificarEntrada(int id, int nEntrada)
        {
            EventoEntradaActivada evento = new EventoEntradaActivada();
            evento.ID = id;
            evento.NEntrada = nEntrada;
            // The input is passed on as an event, so filtering and database work run in
            // OnProcesarEvento and not in the ModBus callback.
            Servidor.EnviarEvento(this, evento);
        }

    }
}
