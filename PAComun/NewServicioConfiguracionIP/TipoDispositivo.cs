namespace PAComun.NewServicioConfiguracionIP
{
    /// <summary>Resource types of the IP boards whose firmware SAT_Firmwares keeps (IDTipoTerminal); NX0015 is -44 as the
    /// telephony service reads it, the others are this build's numbers.</summary>
    public enum TipoDispositivo
    {
        NX0015 = -44,
        NX0016 = -45,
        NX0017 = -46,
        NX0018 = -47,
        NX0019 = -48,
        NX1021 = -49,
        NX1041 = -50
    }
}
