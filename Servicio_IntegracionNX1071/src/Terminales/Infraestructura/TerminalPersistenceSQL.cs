/*
 * Builds Terminal domain objects from the database, either one resource by ID or the whole set
 * derived from alarm rules. Get loads one resource row, checks that its type is an allowed
 * terminal type and hands it to Convert. GetAll walks the general alarm rules in Orden sequence
 * and expands each rule's zone into a zone list. It keeps only the zones no earlier rule claimed,
 * then links every allowed terminal in those zones to each console named in the rule's
 * nurse-console actions, as PRINCIPAL or RESERVA. Convert is shared by both methods and throws
 * when a row lacks a zone or an IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases;
using PAComun.Clases.Areas.NewSistemaCodificaciones;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP;
using PAComun.ServicioAlarmas;
using PGNucleo;
using Servicio_IntegracionNX1071.Consolas.Dominio.Enum;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Terminales.Dominio.Enum;
using Servicio_IntegracionNX1071.Tools;

namespace Servicio_IntegracionNX1071.Terminales.Infraestructura
{
  public class TerminalPersistenceSQL : ITerminalPersistence
  {
    /// <summary>
    /// Throws ExceptionTerminalNotFound for an unknown ID and ExceptionTerminalIncorrectType when
    /// the resource type is not in TiposTerminalPermitidos; Convert can still throw for a missing
    /// zone or IP.
    /// </summary>
    public Terminal Get(int idTerminal)
    {
      using (BDDataContext dc = new BDDataContext())
      {
        REC_Recurso l_Terminal = dc.REC_Recursos.FirstOrDefault(x =>
          x.ID == idTerminal);
        if (l_Terminal == null) throw new
            ExceptionTerminalNotFound(idTerminal);
        if (!Enum.IsDefined(
            typeof(TiposTerminalPermitidos), l_Terminal.IDTipoRecurso))
          throw new
            ExceptionTerminalIncorrectType(
              l_Terminal.ID, l_Terminal.IDTipoRecurso);
        var result = Convert(dc, l_Terminal);
        return result;
      }
    }

    /// <summary>
    /// Each terminal appears once, carrying the console links gathered from every rule that reached
    /// it; a terminal in no claimed zone, or reached by no console action, is left out.
    /// </summary>
    public List<Terminal> GetAll()
    {
      // Zones already claimed by an earlier rule, so each zone is served only by the first
      // matching rule in Orden order.
      List<int> l_Zonas = new List<int>();
      List<Terminal> result = new List<Terminal>();
      using (BDDataContext dc = new BDDataContext())
      {
        foreach (var item in dc.SAT_ReglaAlarmas.OrderBy(x => x.Orden))
        {
          // Only general rules take part: a rule bound to an alarm type, a resource type or a
          // single resource is skipped.
          if (item.SBA_TipoAlarma != null) continue;
          if (item.REC_TipoRecurso != null) continue;
          if (item.REC_TipoRecurso != null) continue;
          if (item.REC_Recurso != null) continue;
          // A rule with a calendar counts only when the stored procedure reports the current date
          // as a calendar day; a null answer is treated as false.
          if (item.PAC_Calendario != null)
          {
            if (!dc.PAC_EsDiaDeCalendario(item.IDCalendario,
                  DateTime.Now).GetValueOrDefault())
              continue;
          }
          List<int> l_ZonasItem = new List<int>();
          List<int> l_ZonasItemDelta = new List<int>();
          // No zone, or zone 1, makes the rule cover every zone; otherwise it covers the zone's
          // children plus the zone itself.
          if (!item.IDZona.HasValue || item.IDZona.Value == 1)
          {
            l_ZonasItem = dc.PLA_Zonas.Select(x => x.ID).ToList();
          }
          else
          {
            l_ZonasItem = dc.PLA_LeerZonasHijas(item.IDZona)
              .Select(x => (int)x.IDZona).ToList();
            l_ZonasItem.Add(item.IDZona.Value);
          }
          // Example: if rule A already claimed zones {2,3} and rule B covers {3,4,5}, B's delta is
          // {4,5}, and only terminals in 4 and 5 receive B's consoles.
          l_ZonasItemDelta =
            l_ZonasItem.Where(x => !l_Zonas.Contains(x)).ToList();
          if (l_ZonasItemDelta == null || l_ZonasItemDelta.Count == 0)
            continue;  // Nada nuevo que aportar
          // Se añaden las nuevas zonas a la lista de zonas ya tratadas
          l_Zonas.AddRange(l_ZonasItemDelta);
          // The rule's Configuracion XML is deserialized into its alarm actions; only
          // nurse-console actions matter here.
          var config = (ConfiguracionAccionesAlarma)
            PGObjetoSerializableXML.Deserializar(item.Configuracion.ToString());
          var listaAccionesConsolaEnfermeras =
            config.AccionesAlarma.Where(
              x => x is AccionAlarma_EnviarConsolaEnfermeraNX0418)
              .ToList();
          foreach (var accionEnfermeras in listaAccionesConsolaEnfermeras)
          {
            // Comprobación del tipo
            var accionConsolasEnfermeras =
              accionEnfermeras as AccionAlarma_EnviarConsolaEnfermeraNX0418;
            if (accionConsolasEnfermeras == null) continue;
            // Establecer el tipo de conexión
            foreach (int idConsola in accionConsolasEnfermeras.Consolas)
            {
              REC_Recurso l_Consola = dc.REC_Recursos.FirstOrDefault(
                x => x.ID == idConsola);
              if (l_Consola == null) continue;
              // Consoles that no longer exist, or whose type is not an allowed console type, are
              // ignored.
              if (!Enum.IsDefined(
                  typeof(Consolas.Dominio.Enum.TipoConsolasPermitidas),
                  l_Consola.IDTipoRecurso)) continue;
              // Recopilación de la información de las cónosolas incluidas
              // en la AccionAlarma_EnviarConsolaEnfermeraNX0418
              TipoConexionAConsola l_Tipo = (accionConsolasEnfermeras.Tipo ==
                AccionAlarma_EnviarConsolaEnfermeraNX0418.TipoConsola.PRINCIPAL) ?
                TipoConexionAConsola.PRINCIPAL : TipoConexionAConsola.RESERVA;
              // Terminals are all zoned resources of an allowed terminal type; ToList makes the
              // Enum.IsDefined check run in memory rather than in the query.
              foreach (var terminalBD in dc.REC_Recursos
                .Where(x => x.PLA_Zona != null).ToList().Where(
                  x => Enum.IsDefined(typeof(TiposTerminalPermitidos),
                                               x.IDTipoRecurso)))
              {
                // Only terminals in the zones this rule newly claimed receive its consoles.
                if (!l_ZonasItemDelta.Contains(terminalBD.IDZona.Value))
                  continue;
                // A terminal already built for an earlier console or rule is reused, so its links
                // accumulate instead of the terminal being added twice.
                Terminal terminal = result.FirstOrDefault(
                  x => x.ID == terminalBD.ID);
                if (terminal == null)
                {
                  // Convert throws on a terminal with no IP; such a terminal is skipped so the
                  // rest of the list is still returned.
                  try
                  {
                    terminal = Convert(dc, terminalBD);
                  }
                  catch (ExceptionTerminalNoIP)
                  {
                    continue;
                  }
                  result.Add(terminal);
                }
                // NuevaConexionAConsola ignores a console already linked with the same connection
                // type.
                terminal.NuevaConexionAConsola(idConsola, l_Tipo);
              }
            }
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Both data checks run before any field is set, so a failing row never yields a half-filled
    /// Terminal.
    /// </summary>
    private Terminal Convert(BDDataContext dc, REC_Recurso terminal)
    {
      Terminal result = new Terminal();

      // Problemas de datos
      if (terminal.PLA_Zona == null)
        throw new ExceptionTerminalNotInstalled(terminal.ID);
      if (terminal.Configuracion == null)
        throw new ExceptionTerminalNoIP(terminal.ID);
      // The IP is read from the configuration text; an empty result counts as no IP.
      string l_IP = terminal.Configuracion.ToString()
        .LeerIPDeConfigString(true);
      if (string.IsNullOrEmpty(l_IP)) throw new
          ExceptionTerminalNoIP(terminal.ID);

      // Se rellenan los datos del terminal
      result.ID = terminal.ID;
      result.IP = l_IP;
      result.IDZona = terminal.IDZona.Value;
      result.Zona = terminal.PLA_Zona.Nombre;

      return result;
    }
  }
}
