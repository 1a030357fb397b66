namespace Servicio_Migracion.Clases.ObjetosMigrables
{
    /// <summary>A floor: a zone at the top of the tree that the migrations make.</summary>
    public class ObjetoMigrablePlanta : Migrador.ObjetoMigrableZona
    {
        public static new string NombreTablaMigracion => "Planta";

        public override string TablaMigracion => NombreTablaMigracion;
    }
}
