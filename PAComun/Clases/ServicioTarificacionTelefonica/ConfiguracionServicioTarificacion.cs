using System.Collections.Generic;
using PGNucleo;

namespace PAComun.Clases.ServicioTarificacionTelefonica
{
    /// <summary>The PBX drivers of the call accounting service (part 054); the driver's factory key.</summary>
    public enum TipoCentralita
    {
        NEC,
        Aastra_A5000,
        OXE,
        OXO,
        Alcatel_Oxo_V4_0,
        Siemens_Picafax_eTelWin
    }

    /// <summary>How calls are priced: not at all (internal only), by the PBX's pulses, by the operator's tariff (with or without billing).</summary>
    public enum TipoTarificacion
    {
        SoloInterna,
        PulsoCentralita,
        No_Facturacion,
        Si_Facturacion_PPV
    }

    /// <summary>The unit of BusquedaTarifas: hours, or days.</summary>
    public enum TiempoBusqueda
    {
        MinutosHoras,
        Dias
    }

    /// <summary>What the business code of a call record holds: the whole code, a bed digit and the code, or the room extension and the code.</summary>
    public enum TipoCodigoNegocio
    {
        NumeroCompleto,
        CamaCodigo,
        Automatico
    }

    /// <summary>Configuration of the call accounting service (part 054, PGT_Servicios row 12).</summary>
    public class ConfiguracionServicioTarificacion : PGConfiguracion
    {
        /// <summary>The record formats of the Aastra A5000 family.</summary>
        public enum Versiones_Aastra_A5000
        {
            Aastra_A5000,
            Aastra_HD_v1_4,
            Aastra_v12,
            Aastra_v12_SIP,
            Aastra_v13,
            Aastra_V14,
            Error
        }

        /// <summary>An extension whose calls are not stored.</summary>
        public class Extensiones
        {
            public string Extension { get; set; }

            public Extensiones()
            {
            }

            public Extensiones(string extension)
            {
                Extension = extension;
            }
        }

        /// <summary>A routing prefix removed from dialled numbers.</summary>
        public class PrefijoEnrutamiento
        {
            public string Prefijo { get; set; }
        }

        public TipoCentralita Centralita { get; set; }

        public Versiones_Aastra_A5000 Version_A5000 { get; set; }

        public TipoTarificacion Tarificacion { get; set; }

        public TipoCodigoNegocio CodigoNegocio { get; set; }

        /// <summary>The PBX's address: the one connected to, or the local one listened on.</summary>
        public string DireccionIP { get; set; } = "127.0.0.1";

        public int PuertoIP { get; set; }

        public string Usuario { get; set; } = "";

        public string Password { get; set; } = "";

        public string PrefijoInternacional { get; set; } = "00";

        /// <summary>A phone number of the country: longer dialled numbers carry a code before it.</summary>
        public string Tfno { get; set; } = "912345678";

        public List<PrefijoEnrutamiento> PrefijosEnrutamiento { get; set; } = new List<PrefijoEnrutamiento>();

        public List<Extensiones> LlamadasIPInternas { get; set; } = new List<Extensiones>();

        /// <summary>The operator's login on the tariff server.</summary>
        public string UsuarioDescargas { get; set; } = "";

        public string PasswordDescargas { get; set; } = "";

        /// <summary>Time between two tariff downloads, in TipoTiempoBusquedaTarifas units.</summary>
        public int BusquedaTarifas { get; set; } = 1;

        public TiempoBusqueda TipoTiempoBusquedaTarifas { get; set; } = TiempoBusqueda.Dias;
    }
}
