/*
 * Declares read access to Paciente records, either one by id or all of them.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Pacientes.Dominio
{
    public interface IPacientesPersistence
    {
        Paciente Get(int idPaciente);

        List<Paciente> GetAll();
    }
}
