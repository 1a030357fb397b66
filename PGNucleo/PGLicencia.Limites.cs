using System.Collections.Generic;

namespace PGNucleo
{
    /// <summary>The limits that a licence sets; with no licence they are all 0.</summary>
    public partial class PGLicencia
    {
        /// <summary>The limit value of a module that has none.</summary>
        public const int TramoSinLimite = -1;

        /// <summary>Users (items) allowed per licensed module.</summary>
        public Dictionary<int, int> LimitesModulos { get; } = new Dictionary<int, int>();

        public int NumeroEmpresasClientesLavanderia { get; }

        public int NumeroPantallasTactiles { get; }

        /// <summary>Mobile devices (staff app) that may be connected at once.</summary>
        public int DispositivosMoviles { get; }

        /// <summary>A development (demo) licence.</summary>
        public bool ModoDesarrollo { get; }

        /// <summary>The MIRERIX tasks module (part 045: reasons, plans and the exports).</summary>
        public bool TareasMIRERIX { get; }

        public int GetLimiteUsuariosModulo(int modulo)
        {
            return LimitesModulos.TryGetValue(modulo, out int limite) ? limite : 0;
        }
    }
}
