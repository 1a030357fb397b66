using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Aplicacion.UseCases
{
    /// <summary>
    /// The alarm rules changed: the terminals' links to the consoles come from them, so the terminals are reloaded and
    /// each connected console gets its connections again (as when the zone tree changes).
    /// </summary>
    public class UseCaseAlarmRulesModified
    {
        private InterfacesServicio _Repo;

        public UseCaseAlarmRulesModified(InterfacesServicio repo)
        {
            _Repo = repo;
        }

        public void DoAction()
        {
            new UseCaseZonesTreeModified(_Repo).DoAction();
        }
    }
}
