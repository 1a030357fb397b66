using ComponentFactory.Krypton.Toolkit;

namespace PGNucleo.Controles
{
    /// <summary>The grid that the service windows place in their category panels.</summary>
    public class PGDataGridEnPanel : KryptonDataGridView
    {
        /// <summary>While true the grid is not repainted (set by callers around bulk updates).</summary>
        public bool SuspenderRepintado { get; set; }
    }
}
