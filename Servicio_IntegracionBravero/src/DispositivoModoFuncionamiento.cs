namespace Servicio_IntegracionBravero
{
    /// <summary>Operating modes of a Bravero terminal (kDispositivo.ModoFuncionamiento, the configuration's
    /// TipoDispositivo): LeerPermisosBD reads access rights for 0, attendance for 1, both for 2 and 3.</summary>
    static class DispositivoModoFuncionamiento
    {
        public const int SoloAccesos = 0;
        public const int SoloPresencia = 1;
        public const int PresenciaYAccesos = 2;
        public const int PresenciaOAccesos = 3;
    }
}
