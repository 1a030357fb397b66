/*
 * Patient use case outcomes: refresh error (0), refresh success (1), or patient deleted (2).
 */
namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.Enum
{
    public enum UseCasePacienteResult
    {
        REFRESH_ERROR = 0,
        REFRESH_OK = 1,
        PATIENT_DELETED = 2
    }
}
