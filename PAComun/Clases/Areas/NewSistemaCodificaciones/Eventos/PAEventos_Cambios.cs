using System.Collections.Generic;
using PGNucleo;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos
{
    /// <summary>An agenda entry changed.</summary>
    public class PAEvento_AgendaModificada : PGEvento
    {
        public enum TipoAgendaModificada
        {
            Cliente,
            Centro,
            ModificadaNumero,
            NumeroEliminado
        }

        public TipoAgendaModificada Tipo { get; set; }
        /// <summary>The clients whose agenda changed (Tipo Cliente).</summary>
        public List<int> IDElementosModificados { get; set; }
    }

    /// <summary>Workers (their functions, cards, menus or photos) changed.</summary>
    public class PAEvento_TrabajadoresModificados : PGEvento
    {
    }

    /// <summary>A worker's information (name, type...) changed.</summary>
    public class PAEvento_CambioInformacionTrabajador : PGEvento
    {
        public int IDTrabajador { get; set; }
        public string Nombre { get; set; }
    }

    /// <summary>A client's (patient's) information changed.</summary>
    public class PAEvento_CambioInformacionCliente : PGEvento
    {
        public int IDCliente { get; set; }
    }
}
