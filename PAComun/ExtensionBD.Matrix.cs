namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>Resource types (REC_TipoRecursos) of what hangs from the access-control hubs (the same numbers as ConfiguracionRecursoXML.TIPO_RECURSO_*: LectorActivos is the NX0120, NX0010 the NX0131).</summary>
        public enum TipoRecurso
        {
            LectorAccesos = -17,
            NX0126 = -23,
            NX0010 = -47,
            NX0340 = -46,
            NX0346 = -49,
            NX0361 = -48,
            AntenaUDL500 = -50,
            AntenaRCRD = -51,
            Teclado = -52,
            LectorActivos = -120,
            PuntoAcceso = -55,
        }
    }
}

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>Keeps configuracion as the resource's XML configuration.</summary>
        public static void EscribirConfiguracion(this BD.REC_Recurso recurso, object configuracion)
        {
            recurso.Configuracion = PGNucleo.PGObjetoSerializableXML.Serializar(configuracion);
        }
    }
}
