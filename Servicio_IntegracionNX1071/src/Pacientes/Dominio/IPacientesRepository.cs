/*
 * Declares patient lookup, removal, and refresh of one or all patients, each of those three
 * changes returning a UseCaseResult. RefreshAll needs the terminal repository passed in as an
 * argument.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Pacientes.Dominio
{
    public interface IPacientesRepository
    {
        Paciente Get(int idPaciente);
        List<Paciente> GetAll();

        UseCaseResult Remove(int id);

        UseCaseResult Refresh(int idPaciente);
        UseCaseResult RefreshAll(Terminales.Dominio.ITerminalRepository repoTerminales);
    }
}
