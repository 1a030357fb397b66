using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Terminales.Dominio.Enum;

namespace Servicio_IntegracionNX1071.Terminales.Dominio
{
  public class Terminal
  {
    /// <summary>
    /// El identificador del terminal
    /// </summary>
    public int ID { get; set; }
    /// <summary>
    /// La dirección IP del terminal
    /// </summary>
    public string IP { get; set; }
    /// <summary>
    /// Identificador de la zona
    /// </summary>
    public int IDZona { get; set; }
    /// <summary>
    /// El nombre de la zona
    /// </summary>
    public string Zona { get; set; }
    /// <summary>
    /// Las consolas conectadas a este terminal según el tipo de conexión
    /// </summary>
    public Dictionary<TipoConexionAConsola, List<int>>
      ConexionConConsolas { get; set; } =
      new Dictionary<TipoConexionAConsola, List<int>>();
    /// <summary>
    /// Las consolas asociadas este terminal
    /// </summary>
    public List<int> ConsolasAsociadas =>
      ConexionConConsolas.Values.SelectMany(x => x).Distinct().ToList();

    public Terminal()
    {
    }

    public void NuevaConexionAConsola(int idConsola,
        TipoConexionAConsola tipoConexion)
    {
      // The list for a type is created when first needed, so ContainsKey tells whether a terminal
      // has any link of that type.
      if(!ConexionConConsolas.ContainsKey(tipoConexion))
        ConexionConConsolas[tipoConexion] = new List<int>();

      // Adding the same console twice for one type is ignored.
      if (!ConexionConConsolas[tipoConexion].Contains(idConsola))
        ConexionConConsolas[tipoConexion].Add(idConsola);
    }

    public bool TieneLaMismaConfiguracion(Terminal t)
    {
      return IP == t.IP;
    }
  }
}
