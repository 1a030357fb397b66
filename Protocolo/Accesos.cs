using System.Collections.Generic;

namespace Protocolo
{
    /// <summary>An access table of a terminal (the staff cards or codes it accepts).</summary>
    public class TablaAccesos
    {
    }

    /// <summary>One element (position and data) of an access table.</summary>
    public class ElementoAccesos
    {
        public int Posicion { get; set; }
        public byte[] Datos { get; set; }
    }

    /// <summary>Operates on an access table of the terminal.</summary>
    public class PeticionTablaAccesos : Peticion
    {
        public OperacionTablaAccesos Operacion { get; set; }
        public TablaAccesos Tabla { get; set; }

        public PeticionTablaAccesos(OperacionTablaAccesos operacion, TablaAccesos tabla)
        {
            Operacion = operacion;
            Tabla = tabla;
        }
    }

    /// <summary>Writes elements of an access table.</summary>
    public class PeticionEscribirElementoAccesos : Peticion
    {
        public List<ElementoAccesos> Elementos { get; set; }

        public PeticionEscribirElementoAccesos(List<ElementoAccesos> elementos)
        {
            Elementos = elementos;
        }
    }

    public class RespuestaTablaAccesos : Respuesta
    {
        public ResultadoOperacionTablaAccesos Resultado { get; set; }
        public ushort ChecksumActual { get; set; }
    }

    public class RespuestaEscribirElementoAccesos : Respuesta
    {
        public ResultadoOperacionTablaAccesos Resultado { get; set; }
        public ushort ChecksumActual { get; set; }
    }
}
