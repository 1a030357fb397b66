/*
 * Reconciles a destination person's current place assignment with the first assignment on the
 * source person. If the source has none, the current assignment is closed today. Otherwise the
 * source's zone ID is translated into a place ID. The current assignment is then kept and re-dated
 * if the place matches. If the place differs, later or overlapping assignments are deleted, the
 * one left is closed the day before the new start, and a new assignment is created.
 */
using BD;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using System;
using System.Linq;

namespace Servicio_MigracionGaltevia.Model.ObjetosMigrables.Clientes
{
    public class ObjetoMigrableClienteGaltevia : ObjetoMigrableCliente
    {
        public override void ActualizarPlazaCliente(PAC_Persona destino, PAC_Persona origen)
        {
            // A person without a client record has no place to update.
            if (destino.CLI_Cliente == null)
                return;

            var asig_plaza = destino.CLI_Cliente.PlazaActual();
            // Only the first source assignment is considered.
            var asig_origen = origen.CLI_Cliente.PLA_AsignacionPlazas.FirstOrDefault();
            if (asig_origen == null)
            {
                if (asig_plaza == null)
                    return;

                // With no source assignment, the open assignment ends today, with the time part
                // dropped.
                asig_plaza.FechaFin = DateTime.Now.Date;
            }
            else
            {
                // Here IDPlaza still holds a zone ID, which is looked up in PLA_Zonas. If the zone
                // or its place is missing, nothing changes.
                var zona = Migrador._DC.PLA_Zonas.FirstOrDefault(x => x.ID == asig_origen.IDPlaza);
                if (zona == null || zona.PLA_Plaza == null)
                    return;
                else
                    asig_origen.IDPlaza = zona.IDPlaza.Value;

                if (asig_plaza == null)
                {
                    ObjetoMigrablePersona.AsignarPlaza(destino.CLI_Cliente, asig_origen.IDPlaza, asig_origen.Observaciones, asig_origen.FechaInicio);
                }
                else
                {
                    // Same place: only the end date is copied, truncated to a date, and no new
                    // assignment is made.
                    if (asig_origen.IDPlaza == asig_plaza.IDPlaza)
                    {
                        asig_plaza.FechaFin = asig_origen.FechaFin;
                        if (asig_plaza.FechaFin.HasValue)
                            asig_plaza.FechaFin = asig_plaza.FechaFin.Value.Date;
                    }
                    else
                    {
                        // Removes every current assignment starting on or after the new start. For
                        // a new start on day 10, the cutoff is day 9, so assignments starting on
                        // day 10 or later are deleted. The loop relies on PlazaActual returning
                        // the next assignment after each removal.
                        while (asig_plaza != null && asig_plaza.FechaInicio.Date > asig_origen.FechaInicio.Date.AddDays(-1))
                        {
                            destino.CLI_Cliente.PLA_AsignacionPlazas.Remove(asig_plaza);
                            Migrador._DC.PLA_AsignacionPlazas.DeleteOnSubmit(asig_plaza);
                            asig_plaza = destino.CLI_Cliente.PlazaActual();
                        }

                        // The deletions are committed before the remaining assignment is re-dated.
                        Migrador._DC.SubmitChanges();

                        if (asig_plaza != null)
                        {
                            // The surviving assignment ends the day before the new one starts, for
                            // example day 9 for a start on day 10, so the two don't overlap.
                            asig_plaza.FechaFin = asig_origen.FechaInicio.Date.AddDays(-1);
                            Migrador._DC.SubmitChanges();
                        }

                        ObjetoMigrablePersona.AsignarPlaza(destino.CLI_Cliente, asig_origen.IDPlaza, asig_origen.Observaciones, asig_origen.FechaInicio);
                    }
                }
            }

        }
    }
}
