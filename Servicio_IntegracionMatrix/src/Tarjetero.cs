/*
 * Holds a set of public mutable fields with no logic of its own; the empty constructor leaves the
 * strings null, the integers zero and the flags false until callers assign them.
 */
using System;

namespace Servicio_IntegracionMatrix
{
    public class Tarjetero
    {
        public String _NumeroSerie;
        public Boolean _Accesos;
        public Int32 _NumImpulsos;
        public Int32 _DurImpulsos;

        public String _NumeroSerieApertura;
        public Int32 _PosicionApertura;
        public Boolean _AlarmaTiempoAperturaMaximo;
        public Int32 _NumSegundosTiempoAperturaMaximo;

        public String _NumeroSerieSensor;
        public Int32 _PosicionSensor;

        public Boolean _NormalmenteAbierto;
        public Boolean _Procesado;

        public Tarjetero()
        {
        }
    }
}
