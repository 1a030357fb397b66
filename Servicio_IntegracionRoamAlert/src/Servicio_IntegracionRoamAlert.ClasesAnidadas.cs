using BD;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using System;
using System.Collections.Generic;
using System.Drawing;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Eventos;
using Servicio_IntegracionRoamAlert.Interfaces;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        public partial class ReceiverRecibido
        {
            public uint ID { get; set; }
            public System.Drawing.Point Posicion { get; set; }
            public byte RSSI { get; set; }

            public float M { get; set; }

            public float B { get; set; }
            public int IDZonaPlanta { get; set; }

            public int Ancho { get; set; }

            public int Alto { get; set; }

            public ReceiverRecibido(UInt32 id, System.Drawing.Point posicion, int ancho, int alto, byte rssi, float m, float b, int idZonaPlanta)
            {
                ID = id;
                Posicion = posicion;
                RSSI = rssi;
                M = m;
                B = b;
                IDZonaPlanta = idZonaPlanta;
                Ancho = ancho;
                Alto = alto;
            }

            public ReceiverRecibido()
            {
            }
        }

        private class AreaReceiver
        {
            public int X { get; set; }
            public int Y { get; set; }

            public int Ancho { get; set; }

            public int Alto { get; set; }

            /// <summary>
            /// The edges use integer division, so an odd width loses one unit. With X = 10 and
            /// Ancho = 5, Izq is 8 and Der is 12, giving a span of 4.
            /// </summary>
            public int Izq { get { return X - Ancho / 2; } }

            public int Der { get { return X + Ancho / 2; } }

            /// <summary>
            /// Arriba is Y minus half the height. It is the smaller Y value, which is the top when
            /// Y grows downwards as in System.Drawing.
            /// </summary>
            public int Arriba { get { return Y - Alto / 2; } }

            public int Abajo { get { return Y + Alto / 2; } }

            public AreaReceiver(int x, int y, int ancho, int alto)
            {
                X = x;
                Y = y;
                Ancho = ancho;
                Alto = alto;
            }

            /// <summary>
            /// Copies the receiver's position and size, so the area is centred on the receiver's
            /// point.
            /// </summary>
            public AreaReceiver(ReceiverRecibido r)
            {
                X = r.Posicion.X;
                Y = r.Posicion.Y;
                Ancho = r.Ancho;
                Alto = r.Alto;
            }
        }

        private class Recta
        {
            public double a;

            public double b;

            public Recta(double pendiente, double desplazamiento)
            {
                a = pendiente;
                b = desplazamiento;
            }

            /// <summary>
            /// Evaluates the line a*x + b. With a = 2, b = 1 and x = 3 the result is 7.
            /// </summary>
            public double Y(double x)
            {
                return a * x + b;
            }
        }

        internal class PresenciaZona
        {
            public int IDZona { get; set; }

            //Si es null es que no está en esta planta
            public DateTime? FechaEntrada { get; set; }

            /// <summary>
            /// Unlike FechaEntrada this value is never null, so it keeps the last time the tag was
            /// seen in this zone.
            /// </summary>
            public DateTime UltimaDeteccion { get; set; }

            public bool EsPermitida { get; set; }
        }

        internal class PosicionTag
        {
            private bool _EstaFuera;

            private bool _EnAlarma;

            public int? UltimoPiso { get; set; }

            public int? X { get; set; }

            public int? Y { get; set; }

            public DateTime UltimaDeteccionZonaPermitida { get; set; }

            /// <summary>
            /// Esta es la planta en la que el tag se ha detectado la última vez.
            /// Si el tag sale de la estancia, esto no variará respecto a su valor
            /// a no ser que el tag se detecte en otra planta
            /// </summary>
            public int? IDPlanta { get; set; }

            /// <summary>
            /// Mantenemos un puntero a la última zona en la que el dispositivo estubo en alarma
            /// Sirve para cuando un anciano tiene una demencia progresiva pueda oscilar entre
            /// 2 zonas, salte la alarma correspondiente a ambas
            /// </summary>
            public int? UltimaZonaAlarma;

            /// <summary>
            /// Lista de zonas en las que hemos estado
            /// </summary>
            public List<PresenciaZona> ListaZonas { get; set; }

            public DateTime? UltimaVezVisto { get; set; }

            public DateTime? UltimaDeteccion { get; set; }

            public DateTime? UltimaVezAlarma { get; set; }

            public DateTime UltimaPulsacion { get; set; }

            public bool EstaFuera
            {
                get { return _EstaFuera; }
            }

            public bool EnAlarma
            {
                get { return _EnAlarma; }
            }


            public List<Point> Anteriores { get; set; }

            public int? UltimoX { get; set; }
            public int? UltimoY { get; set; }

            public int NumVecesQuieto { get; set; }

            public DateTime? UltimaVezDoorController { get; set; }

            public uint? UltimoDoorController { get; set; }

            public DateTime? UltimaVezWTR { get; set; }

            /// <summary>
            /// Este atributo es de uso interno para llevar controlado el tiempo que lleva
            /// fuera el tag del edificio y saber cuando hay que contabilizar que el Tag está fuera del centro
            /// </summary>
            public DateTime? TiempoFuera { get; set; }

            /// <summary>
            /// Este campo lo podemos utilizar para poner un filtro y que el tag no varie de habitación
            /// si sólo se detecta una vez fuera de la habitación fijada.
            /// </summary>
            public int? IDZonaHabitacionFijada { get; set; }

            public int? IDUltimaZona { get; set; }

            private List<PotenciaRecibida> _ListaPotencias = new List<PotenciaRecibida>();
            
            public List<PotenciaRecibida> ListaPotencias
            {
                get { return _ListaPotencias; }
                // Replacing the list also stamps UltimaVezProcesado, so assigning the list marks
                // the tag as processed now. Adding to the existing list does not.
                set 
                { 
                    _ListaPotencias = value;
                    UltimaVezProcesado = DateTime.Now;
                }
            }

            /// <summary>
            /// Static, so it is shared by every PosicionTag. It must be set before any call with a
            /// non-zero tag code, or those calls have no service to notify.
            /// </summary>
            public static Servicio_IntegracionRoamAlert Servicio { get; set; }

            public DateTime UltimaVezProcesado { get; set; }

            public bool AlarmaDiferida { get; set; }

            public int UltimoIDLocalizacion { get; set; }

            /// <summary>
            /// Starts not outside and not in alarm, with empty zone and history lists.
            /// UltimaDeteccionZonaPermitida starts at the creation time rather than at
            /// DateTime.MinValue.
            /// </summary>
            public PosicionTag()
            {
                ListaZonas = new List<PresenciaZona>();
                Anteriores = new List<Point>();
                UltimaDeteccionZonaPermitida = DateTime.Now;
                // Passing zero sets the flag without touching the service.
                SetEstaFuera(0, false);
                UltimaVezVisto = null;
                UltimaZonaAlarma = null;
                ListaPotencias = new List<PotenciaRecibida>();
                UltimaVezProcesado = DateTime.Now;
            }

            /// <summary>
            /// Devuelve si ha habido cambios
            /// </summary>
            public bool SetEstaFuera(uint codigoTag, bool estaFuera)
            {
                // The return value reports only whether the flag changed, so callers can react to
                // transitions and ignore repeated calls with the same state.
                bool r = _EstaFuera != estaFuera;

                _EstaFuera = estaFuera;
                // A tag code of zero updates the local flag without notifying the service. The
                // constructor relies on this, because it runs before any tag code is known and
                // possibly before the static Servicio is assigned.
                if (codigoTag != 0)
                {
                    Servicio.SetTagFueraCentro(codigoTag, estaFuera);
                }
                return r;
            }

            public void SetEstaEnAlarma(uint codigoTag, bool estaEnAlarma)
            {
                // Both branches run on every call, even when the state is unchanged. Setting the
                // alarm again therefore restarts UltimaVezAlarma, and clearing it always discards
                // UltimaZonaAlarma.
                _EnAlarma = estaEnAlarma;
                if (_EnAlarma)
                {
                    UltimaVezAlarma = DateTime.Now;
                }
                else
                {
                    // Forgetting the last alarm zone only on clear means a tag still in alarm
                    // keeps that zone, so the alarm for both zones can fire while it oscillates
                    // between them.
                    UltimaZonaAlarma = null;
                }

                // As in SetEstaFuera, zero means change only the local state and send no
                // notification.
                if (codigoTag != 0)
                {
                    Servicio.SetTagEnAlarma(codigoTag, estaEnAlarma);
                }
            }
        }

        private class Zona
        {
            public int IDZona { get; set; }

            public int IDPlanta { get; set; }
            
            public bool EsPermitida { get; set; }
        }

        internal class Planta
        {
            public string Nombre { get; set; }

            public System.Drawing.Size Tamano { get; set; }
        }

        /// <summary>
        /// Esta clase contendrá una lista de las zonas y el tiempo máximo que
        /// un tag puede estar fuera antes de lanzar una alarma.
        /// </summary>
        private class ZonasPerfil
        {
            /// <summary>
            /// This is the limit for time outside the zones. The limit for each zone is in
            /// ZonaPerfil.TiempoMax.
            /// </summary>
            public int MaxTiempoFuera { get; set; }

            public List<ZonaPerfil> Zonas { get; set; }

            public ZonasPerfil(int maxTiempo, List<ZonaPerfil> zonas)
            {
                MaxTiempoFuera = maxTiempo;
                Zonas = zonas;
            }
        }

        /// <summary>
        /// Esta clase será utilizada para ver si el Tag ha estado presente en un área demasiado
        /// tiempo
        /// </summary>
        private class ZonaPerfil
        {
            public bool Aplica { get; set; }

            public bool EsPermitida { get; set; }

            public int IDZona { get; set; }

            /// <summary>
            /// Tiempo máximo que puede estar en una zona el tag
            /// </summary>
            public int TiempoMax { get; set; }
        }

        private class ZonaPlaza
        {
            public int IDZona { get; set; }

            /// <summary>
            /// Posición en la que queremos que la bounding box me empiece a avisar
            /// </summary>
            public Rectangle Posicion { get; set; }

            public ZonaPlaza(int idZona, Rectangle posicion)
            {
                IDZona = idZona;
                Posicion = posicion;
            }
        }

        private class AcompañantePendiente
        {
            public uint IDTag { get; set; }

            public int IDZona { get; set; }

            public DateTime FechaEntrada { get; set; }

            public bool AlarmaEnviada { get; set; }
        }

        private class _EventoEncolado
        {
            /// <summary>
            /// The time is captured when the object is created, not when the event is assigned or
            /// sent.
            /// </summary>
            public DateTime Tiempo = DateTime.Now;
            public PGNucleo.PGEvento Evento;
        }

        private class Persona
        {
            public int ID;
            public string Nombre;
        }

        private class PerfilPersona
        {
            public int? IDPerfilGlobal { get; set; } //Apunta a un perfil global. Solo uno de los 2 campos será distinto de null.
            public int? IDPerfilIndividual { get; set; } //Apunta a un perfil individual (no global).
            public int IDPersona { get; set; }
            /// <summary>
            /// This value is held separately from the referenced profile.
            /// </summary>
            public int TiempoMaxFueraZona { get; set; }
        }

        private class PerfilRecurso
        {
            public int? IDPerfilGlobal { get; set; } //Apunta a un perfil global. Solo uno de los 2 campos será distinto de null.
            public int? IDPerfilIndividual { get; set; } //Apunta a un perfil individual (no global).
            public int IDRecurso { get; set; }
            /// <summary>
            /// This value is held separately from the referenced profile.
            /// </summary>
            public int TiempoMaxFueraZona { get; set; }
        }
    }
}
