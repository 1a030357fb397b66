/*
 * Contract for programming and unprogramming a resource on a terminal, and for reading or writing
 * all parameters of a terminal given by its id.
 */
using PAComun;
using VoIP;
using PAComun.ServicioVoz;
using Servicio_Telefonia.IP;
using PAComun.ServicioTelefonia;

namespace Servicio_Telefonia
{
    internal interface IProgramacion
    {
        void ProgramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal);
        void DesprogramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal);
        void LeerTodosLosParametros(int idTerminal);

        void ProgramarTodosLosParametros(int idTerminal);
    }
}
