using System.Collections.Generic;

namespace Protocolo
{
    /// <summary>Number of an access table of a terminal (the staff cards or codes it accepts); the attention-tag table
    /// is always table 9.</summary>
    public enum TablaAccesos
    {
        SAR_36_00_12_00_TagsAtencion = 9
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
        public byte Resultado { get; set; }
        public ushort ChecksumActual { get; set; }
    }

    public class RespuestaEscribirElementoAccesos : Respuesta
    {
        public byte Resultado { get; set; }
        public ushort ChecksumActual { get; set; }
    }
}
