using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PGNucleo;

namespace PAComun.SistemaAvisos
{
    /// <summary>What part 016 keeps of a notice besides its origin and schedule.</summary>
    public partial class SAAviso
    {
        public int? IDHabitacion { get; set; }

        public int? IDTerminal { get; set; }

        /// <summary>The room terminal that gets the notice's tasks.</summary>
        public int? IDTerminalDestinoTareas { get; set; }

        /// <summary>Resource type of the origin (or, as sent by devices, its image ID).</summary>
        public int? IdTipoRecursoOrigen { get; set; }

        public List<SAActorAviso> Destinos { get; set; } = new List<SAActorAviso>();

        public SADatosAvisoXML DatosXML { get; set; } = new SADatosAvisoXML();

        /// <summary>Identifies the notice across systems (SBA_Avisos.UUIDInterno).</summary>
        public string GuidAviso { get; set; }

        public string TextoExtra { get; set; }

        public DateTime? HoraFinEsperada { get; set; }

        public SAMotivoCodificacion Motivo { get; set; }

        public bool? AtenderAlarmaSoloDesdeTerminal { get; set; }

        /// <summary>When the notice fired again while live.</summary>
        public List<DateTime> FechasRedisparo { get; set; } = new List<DateTime>();

        /// <summary>When its pending actions are expected to be done.</summary>
        public DateTime? CalcularFechaFinEsperada()
        {
            return HoraFinEsperada;
        }

        /// <summary>The notice of the SBA_Avisos row (as of the firing, when given).</summary>
        public static SAAviso DeBD(SBA_Aviso bdAviso, SBA_DisparoAviso bdDisparo)
        {
            SAAviso aviso = new SAAviso
            {
                IDAviso = bdAviso.ID,
                IDTipoAviso = bdAviso.IDTipoAviso,
                TipoAsignacion = (SATipoAsignacionAviso)bdAviso.IDTipoAsignacion,
                FechaCreacion = bdAviso.FechaCreacion,
                Texto = bdAviso.Texto,
                TextoExtra = bdAviso.TextoExtra,
                HoraFinEsperada = bdAviso.HoraFinEsperada,
                Prioridad = bdAviso.Prioridad,
                IDZona = bdAviso.IDZona,
                GuidAviso = bdAviso.UUIDInterno?.ToString(),
                Programacion = bdAviso.LeerProgramacion(),
                DatosXML = bdAviso.LeerDatosXml() ?? new SADatosAvisoXML()
            };
            if (bdAviso.IDTipoOrigen != null && bdAviso.IDOrigen != null)
                aviso.Origen = SAActorAviso.De((SATipoActor)bdAviso.IDTipoOrigen.Value, bdAviso.IDOrigen.Value);
            if (bdAviso.IDTipoReferencia != null && bdAviso.IDReferencia != null)
                aviso.Referencia = SAActorAviso.De((SATipoActor)bdAviso.IDTipoReferencia.Value, bdAviso.IDReferencia.Value);
            if (bdAviso.Destinos != null)
                aviso.Destinos = (List<SAActorAviso>)PGObjetoSerializableXML.Deserializar(typeof(List<SAActorAviso>), bdAviso.Destinos.ToString());
            return aviso;
        }
    }

    /// <summary>What part 016 keeps of a pending action.</summary>
    public partial class SAAccion_Pendiente
    {
        // An alarm's pending actions as part 016's queries name them: its coding once attended (the note left to whoever
        // attended it) and its acceptance.
        public const int INT_TipoAccion_Notificacion = 5;
        public const int INT_TipoAccion_Aceptacion = 3;

        public List<SAActorAviso> Destinos { get; set; } = new List<SAActorAviso>();

        public DateTime Fecha { get; set; } = DateTime.Now;

        public DateTime? FechaFinEsperada { get; set; }

        public bool FechaFinEsperadaSuperada
        {
            get { return FechaFinEsperada != null && DateTime.Now > FechaFinEsperada.Value; }
        }

        public bool NotificadoFechaFinEsperadaSuperada { get; set; }

        /// <summary>The notice of the action, when the sender gives it.</summary>
        public SAAviso Aviso { get; set; }
    }

    /// <summary>What part 016 keeps of an action done.</summary>
    public partial class SAAccion_Realizada
    {
        public int IDAccionRealizada { get; set; }

        public DateTime? FechaFinEsperada { get; set; }

        public SAMotivoCodificacion Motivo { get; set; }
    }

    /// <summary>Whether the firing is told to the rest of the system.</summary>
    public partial class SADisparoAviso
    {
        public bool NotificarDisparo { get; set; } = true;
    }
}
