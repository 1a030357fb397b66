using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>A presence of staff (IDPersonal, or anonymous of a worker type) in a zone, open while FechaFin is null.</summary>
    [Table(Name = "dbo.SBA_Presencias")]
    public partial class SBA_Presencia
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string UUIDInterno { get; set; }
        [Column] public int? IDPersonal { get; set; }
        [Column] public int? IDTipoTrabajador { get; set; }
        [Column] public int IDZona { get; set; }
        [Column] public int IDTerminal { get; set; }
        [Column] public int? IDTipoTerminal { get; set; }
        [Column] public DateTime FechaInicio { get; set; }
        [Column] public DateTime? FechaActualizacion { get; set; }
        [Column] public DateTime? FechaFin { get; set; }
    }

    /// <summary>Links a firing (an attended alarm, a task) to the presence during which it was attended.</summary>
    [Table(Name = "dbo.SBA_Presencia_Atencions")]
    public partial class SBA_Presencia_Atencion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPresencia { get; set; }
        [Column] public int IDDisparo { get; set; }
    }

    /// <summary>The last download of a terminal's records.</summary>
    [Table(Name = "dbo.SAT_TerminalUltimaDescargas")]
    public partial class SAT_TerminalUltimaDescarga
    {
        [Column(IsPrimaryKey = true)] public int IDRecurso { get; set; }
        [Column] public DateTime FechaUltimaDescarga { get; set; }
    }

    /// <summary>A users' profile (the groups of workers hang from them).</summary>
    [Table(Name = "dbo.PGT_Perfils")]
    public partial class PGT_Perfil
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }
    }

    public partial class SBA_TipoTrabajador
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
    }

    public partial class SBA_TipoAviso
    {
        /// <summary>The system's notice types (SBA_TipoAvisos.ID).</summary>
        public enum EnumTipoSistema
        {
            Notificacion = PAComun.SistemaAvisos.TipoAviso.TIPO1_Notificacion,
            TareaUnitaria = PAComun.SistemaAvisos.TipoAviso.TIPO2_TareaUnitaria,
            Alarma = PAComun.SistemaAvisos.TipoAviso.TIPO3_Alarma
        }
    }

    public partial class TRA_Trabajador
    {
        /// <summary>The worker's type: that of the first of its groups that has one.</summary>
        public SBA_TipoTrabajador GetTipoTrabajador()
        {
            int? tipo = ListaGruposTrabajadores.Select(g => g.IDTipoTrabajador).FirstOrDefault(t => t != null);
            return tipo == null ? null : new SBA_TipoTrabajador { ID = tipo.Value };
        }
    }

    public partial class SAT_ReglaAlarma
    {
        /// <summary>Whether the alarms the rule applies to may be attended / codified (null: not said).</summary>
        [Column] public bool? Atender { get; set; }
        [Column] public bool? Codificar { get; set; }
    }

    public partial class SAT_ReglaCicloVidaDeAlarmaResult
    {
        public int ID { get; set; }
        public bool? Atender { get; set; }
        public bool? Codificar { get; set; }
    }

    public partial class PLA_LeerClientesEnZonaResult
    {
        public int? IDCliente { get; set; }
    }

    public partial class REC_TipoRecurso
    {
        [Column] public int? IDImagen { get; set; }

        /// <summary>Resource types by name (this build's values).</summary>
        public enum Enum
        {
            TerminalTelefonia = EnumTipoSistema.TERMINALFISICO_INTELIGENTE
        }

        /// <summary>Whether resources of the type are room terminals (the bedside and IP terminals, and Belrimex's).</summary>
        public static bool EsTerminal(int idTipoRecurso) =>
            PAComun.GlobalVariables.ListaTiposRecursoTerminal.Contains(idTipoRecurso) || idTipoRecurso == (int)PAComun.PARecursoTipo.TerminalBELRIMEX;
    }

    /// <summary>The kinds of action a terminal reports on an alarm (the alarm's action types).</summary>
    public partial class REC_TipoEvento
    {
        public enum Enum
        {
            Atender = 4,
            Codificar = 5,
            Busqueda = 3
        }
    }

    public partial class REC_TipoIncidencia
    {
        public enum EnumTipoSistema
        {
            /// <summary>A terminal has not downloaded its records for too long.</summary>
            TOMAESTADOPENDIENTE = -300
        }
    }

    public partial class REC_Recurso
    {
        private EntityRef<REC_Recurso> _IDRecursoPadreREC_Recurso;

        [Association(Storage = "_IDRecursoPadreREC_Recurso", ThisKey = "IDRecursoPadre", OtherKey = "ID", IsForeignKey = true)]
        public REC_Recurso IDRecursoPadreREC_Recurso
        {
            get { return _IDRecursoPadreREC_Recurso.Entity; }
            set { _IDRecursoPadreREC_Recurso.Entity = value; IDRecursoPadre = value?.ID; }
        }
    }

    public partial class PLA_Zona
    {
        private EntityRef<PLA_Plaza> _PLA_Plaza;

        /// <summary>The bed's position in the room (beds are numbered by it; part 054 keys them by it).</summary>
        [Column] public int Posicion { get; set; }

        [Association(Storage = "_PLA_Plaza", ThisKey = "IDPlaza", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Plaza PLA_Plaza
        {
            get { return _PLA_Plaza.Entity; }
            set { _PLA_Plaza.Entity = value; IDPlaza = value?.ID; }
        }

        /// <summary>The room terminal of the zone, or of one of its zones.</summary>
        public REC_Recurso DaTerminalPorHabitacion(BDDataContext db)
        {
            List<int?> zonas = db.PLA_LeerZonasHijas(ID).Select(x => x.IDZona).ToList();
            zonas.Add(ID);
            return db.REC_Recursos.Where(r => zonas.Contains(r.IDZona)).ToList().FirstOrDefault(r => REC_TipoRecurso.EsTerminal(r.IDTipoRecurso));
        }
    }

    public partial class PLA_Plaza
    {
        private EntitySet<PLA_Zona> _PLA_Zonas = new EntitySet<PLA_Zona>();

        [Association(Storage = "_PLA_Zonas", ThisKey = "ID", OtherKey = "IDPlaza")]
        public EntitySet<PLA_Zona> PLA_Zonas
        {
            get { return _PLA_Zonas; }
            set { _PLA_Zonas.Assign(value); }
        }
    }

    public partial class CLI_Cliente
    {
        private EntitySet<PLA_AsignacionPlaza> _PLA_AsignacionPlazas = new EntitySet<PLA_AsignacionPlaza>();

        [Association(Storage = "_PLA_AsignacionPlazas", ThisKey = "IDPersona", OtherKey = "IDCliente")]
        public EntitySet<PLA_AsignacionPlaza> PLA_AsignacionPlazas
        {
            get { return _PLA_AsignacionPlazas; }
            set { _PLA_AsignacionPlazas.Assign(value); }
        }

        /// <summary>The client's open place (bed), if any.</summary>
        public PLA_AsignacionPlaza PlazaActual() => PLA_AsignacionPlazas.Where(a => a.FechaFin == null).OrderByDescending(a => a.FechaInicio).FirstOrDefault();

        /// <summary>The room (zone of type Zona) that holds the client's place, if any.</summary>
        public PLA_Zona HabitacionActual(BDDataContext db)
        {
            int? idZona = db.VPLA_ClienteZonas.Where(x => x.IDCliente == IDPersona).Select(x => (int?)x.IDZona).FirstOrDefault();
            int? idHabitacion = db.PLA_LeerHabitacionPadreDeZona(idZona);
            return idHabitacion == null ? null : db.PLA_Zonas.FirstOrDefault(z => z.ID == idHabitacion);
        }
    }

    public partial class BDDataContext
    {
        public Table<SBA_Presencia> SBA_Presencias => GetTable<SBA_Presencia>();

        public Table<SBA_Presencia_Atencion> SBA_Presencia_Atencions => GetTable<SBA_Presencia_Atencion>();

        public Table<SAT_TerminalUltimaDescarga> SAT_TerminalUltimaDescargas => GetTable<SAT_TerminalUltimaDescarga>();

        public Table<PGT_Perfil> PGT_Perfils => GetTable<PGT_Perfil>();

        public Table<PAComun.Clases.Areas.NewSistemaCodificaciones.Accion> HORARIO_Codificaciones => GetTable<PAComun.Clases.Areas.NewSistemaCodificaciones.Accion>();

        /// <summary>Stored procedure: the room (nearest zone of type Zona, the zone itself included) above a zone.</summary>
        public int? PLA_LeerHabitacionPadreDeZona(int? idZona)
        {
            List<int> vistas = new List<int>();
            for (int? z = idZona; z.HasValue && !vistas.Contains(z.Value);)
            {
                vistas.Add(z.Value);
                PLA_Zona zona = PLA_Zonas.FirstOrDefault(x => x.ID == z.Value);
                if (zona == null) return null;
                if (zona.IDTipoZona == (int)PAComun.TipoZona.Zona) return zona.ID;
                z = zona.IDPadre;
            }
            return null;
        }

        /// <summary>Stored procedure: the clients whose place is in the zone or in one of its zones.</summary>
        public IQueryable<PLA_LeerClientesEnZonaResult> PLA_LeerClientesEnZona(int? idZona)
        {
            if (idZona == null) return new List<PLA_LeerClientesEnZonaResult>().AsQueryable();
            return PLA_Zonas.First(z => z.ID == idZona).ListaPacientesHabitacion(this).Select(c => new PLA_LeerClientesEnZonaResult { IDCliente = c }).ToList().AsQueryable();
        }

        /// <summary>Stored procedure: which steps (attend, codify) the alarm rules that apply to an alarm allow, the first rule first.</summary>
        public IEnumerable<SAT_ReglaCicloVidaDeAlarmaResult> SAT_ReglaCicloVidaDeAlarma(int? idRecurso, int? idZona, int? idTipoAlarma)
        {
            List<int> reglas = SAT_ReglaAccionesDeAlama(idRecurso, idZona, idTipoAlarma).OrderBy(r => r.Orden).Select(r => r.ID).ToList();
            return reglas.Select(id => SAT_ReglaAlarmas.First(r => r.ID == id)).Where(r => r.Atender != null || r.Codificar != null)
                .Select(r => new SAT_ReglaCicloVidaDeAlarmaResult { ID = r.ID, Atender = r.Atender, Codificar = r.Codificar }).ToList();
        }

        /// <summary>Stored procedure: the live alarms (notices of type Alarma), to be shown again at the consoles.</summary>
        public List<SBA_Aviso> AVISOS_ObtenerAlarmasPendientesConsola0(bool soloVivas)
        {
            return SBA_Avisos.Where(a => a.IDTipoAviso == PAComun.SistemaAvisos.TipoAviso.TIPO3_Alarma && (!soloVivas || a.Vivo)).ToList();
        }
    }
}
