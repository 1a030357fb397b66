using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Aplicacion.UseCases
{
    /// <summary>The consoles changed in BD: reload them (new ones connect, gone or changed ones close).</summary>
    public class UseCaseConsolesModified
    {
        private InterfacesServicio _Repo;

        public UseCaseConsolesModified(InterfacesServicio repo)
        {
            _Repo = repo;
        }

        public void DoAction()
        {
            _Repo.RepoConsolas.RefreshAll();
        }
    }
}
