namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio
{
  public class TipoEmpleado
  {
    /// <summary>
    /// El identificador del tipo de trabajador
    /// </summary>
    public int ID { get; }

    /// <summary>
    /// Los permisos del tipo de trabajador
    /// </summary>
    public uint Permisos { get; set; }

    /// <summary>
    /// La información del tipo de trabajador
    /// </summary>
    public string Info { get; set; }

    /// <inheritdoc cref="PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.TipoDeTrabajador.TipoTrabajadorParaDispositivosIP"/>
    public string Menus { get; set; }
    public int Timeout { get; set; }
    public string PermisosConsola { get; set; }

    /// <summary>
    /// Only the ID is fixed at construction; the other fields are filled in after creation by the
    /// persistence layer.
    /// </summary>
    public TipoEmpleado(int idTipo)
    {
      ID = idTipo;
    }

  }
}
