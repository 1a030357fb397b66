/*
 * Loads phone books into lists of PATelefonoAgenda. The whole centre's numbers come from a raw SQL
 * query; the numbers as one worker type sees them come from VPAC_AgendaTipoTrabajadors, with
 * favourite and visibility flags per row. Both loaders build a fresh object on every call and use
 * a data context that the caller owns and disposes.
 */
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.NewSistemaCodificaciones.AgendaTelefonica.PATelefonoAgendaTelefonica;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.AgendaTelefonica.PATelefonoAgendaTelefonica
{
    /// <summary>A phone-book entry.</summary>
    public class PATelefonoAgenda
    {
        public string Nombre { get; set; }
        public string Telefono { get; set; }
        public bool Favorito { get; set; }
        /// <summary>
        /// Defaults to true, so a loader that never sets it (as the centre query doesn't) yields
        /// visible entries.
        /// </summary>
        public bool Visible { get; set; } = true;
    }
}

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.AgendaTelefonica.PAAgenda
{
    /// <summary>Who may see a phone-book entry on a device (bit per worker type).</summary>
    public enum EnumPermisoApdPersonalAgenda : uint
    {
        /// <summary>
        /// Each worker type is one bit, from 2 to 32, so several can be combined with OR; for
        /// example APDMedico | APDEnfermeria is 10.
        /// </summary>
        APDMedico = 1 << 1,
        APDAuxiliar = 1 << 2,
        APDEnfermeria = 1 << 3,
        APDAdministracion = 1 << 4,
        APDLimpieza = 1 << 5
    }

    /// <summary>The centre's phone book (PAC_TelefonoCentros).</summary>
    public class PAAgendaCentro
    {
        public List<PATelefonoAgenda> ListaTelefonos { get; } = new List<PATelefonoAgenda>();

        public static PAAgendaCentro DeBD(BDDataContext dc)
        {
            var agenda = new PAAgendaCentro();
            // ExecuteQuery fills properties by matching column names, so only Nombre and Telefono
            // are set: Favorito stays false and Visible stays true. Rows arrive sorted by Nombre.
            agenda.ListaTelefonos.AddRange(dc.ExecuteQuery<PATelefonoAgenda>("SELECT Nombre, Telefono FROM PAC_TelefonoCentros ORDER BY Nombre"));
            return agenda;
        }
    }

    /// <summary>The centre's numbers as a worker type sees them (PAC_TelefonoCentro_TipoTrabajadors).</summary>
    public class PAAgendaTipoTrabajador
    {
        public List<PATelefonoAgenda> ListaTelefonos { get; } = new List<PATelefonoAgenda>();

        public static PAAgendaTipoTrabajador DeBD(BDDataContext dc, SBA_TipoTrabajador tipo)
        {
            var agenda = new PAAgendaTipoTrabajador();
            // The Where runs in the database. ToList then materialises the rows, so the projection
            // runs in memory and takes the name from Expr1.
            agenda.ListaTelefonos.AddRange(dc.VPAC_AgendaTipoTrabajadors.Where(x => x.IDTipoTrabajador == tipo.ID).ToList()
                .Select(x => new PATelefonoAgenda { Nombre = x.Expr1, Telefono = x.Telefono, Favorito = x.Favorito, Visible = x.Visible }));
            return agenda;
        }
    }
}
