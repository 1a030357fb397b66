using PGNucleo;

namespace PAComun.Clases.ServicioTarificacionTelefonica
{
    /// <summary>The licensed modules whose settings PGT_Modulos keeps (row = value).</summary>
    public enum ModulosInformesTarificacionTelefonica
    {
        Tarificacion = 12
    }

    /// <summary>Settings of the call accounting module: the operator whose tariff prices the calls, and the price increment.</summary>
    public class ModuloTarificacionTelefonica : PGObjetoSerializableXML
    {
        public int? IDOperador { get; set; }

        /// <summary>Added to the price of each call (fraction, e.g. 0.1 is 10 %).</summary>
        public double Incremento { get; set; }
    }
}
