using System;
using System.Collections.Generic;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos
{
    /// <summary>Part 016's further data on an alarm asked for with CrearAlarma: texts, origin, zone names, the line and GUID that identify it.</summary>
    public partial class CrearAlarma
    {
        public Guid? LineaOrigen { get; set; }

        public string GuidAlarma { get; set; }

        public string ExtensionOrigen { get; set; }

        public string NombreOrigen { get; set; }

        public string DescripcionAlarmaLargo { get; set; }

        public string DescripcionOrigenMedio { get; set; }

        public string NombreZonaLargo { get; set; }

        public string NombreZonaMedio { get; set; }

        public string NombreZonaCorto { get; set; }

        /// <summary>The alarm is shown to the users' clients.</summary>
        public bool EnviarAUsuario { get; set; } = true;
    }

    /// <summary>Part 016's answer to CrearAlarma (Referencia: the request's GUID): whether the alarm was created, its notice and texts.</summary>
    public partial class AlarmaCreada : PGEvento
    {
        public Guid Referencia { get; set; }

        public bool Resultado { get; set; }

        public int? IDAviso { get; set; }

        public SAAviso Aviso { get; set; }

        public string GuidAlarma { get; set; }

        public string Texto { get; set; }

        public string TextoMedio { get; set; }

        public string TextoCorto { get; set; }

        public string Zona { get; set; }

        public string ZonaMedio { get; set; }

        public string ZonaCorto { get; set; }

        public string NombreOrigen { get; set; }

        public string NombreOrigenMedio { get; set; }

        public string NombreOrigenCorto { get; set; }
    }

    /// <summary>Asks part 016 to record the acceptance Aceptacion of an alarm.</summary>
    public partial class GenerarAceptacion : PGEvento
    {
        public Aceptacion Aceptacion { get; set; }
    }

    /// <summary>Asks part 016 for the state of the presences in rooms.</summary>
    public partial class PAEvento_SolicitarEstadoPresencias : PGEvento
    {
    }

    /// <summary>Part 016 tells the presences open in rooms (on request or as they change).</summary>
    public partial class PAEvento_NotificarEstadoPresencias : PGEvento
    {
        public enum TipoAccion
        {
            Mantenimiento,
            Alta,
            Baja,
            Modificacion,
            PresenciaCaducada,
            /// <summary>Part 017's names: the whole list (Mantenimiento), a new presence (Alta), an ended one (Baja).</summary>
            Inicio = Mantenimiento,
            Nueva = Alta,
            EliminarUltima = Baja,
            InicioActualizado
        }

        public TipoAccion Accion { get; set; }

        public List<PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia> Presencias { get; set; } = new List<PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia>();

        /// <summary>Part 017's names: the presences, and the one presence that changed.</summary>
        public List<PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia> ListaPresencias => Presencias;

        public PAComun.Clases.NewSistemaCodificaciones.Presencia.SAPresencia PresenciaModificada => Presencias.Count > 0 ? Presencias[0] : null;
    }

    /// <summary>Part 016 refused an action on the firing IDDisparoAviso (MensajeError says why).</summary>
    public partial class PAEvento_ErrorAtendiendoAviso : PGEvento
    {
        public int IDDisparoAviso { get; set; }

        public int? IDAccionPendiente { get; set; }

        public string MensajeError { get; set; }
    }
}
