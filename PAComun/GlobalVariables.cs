using System.Collections.Generic;

namespace PAComun
{
    /// <summary>Values shared by the services.</summary>
    public static class GlobalVariables
    {
        /// <summary>Resource types of the room terminals (bedside terminals -44, IP terminals -500 and -516).</summary>
        public static readonly List<int> ListaTiposRecursoTerminal = new List<int> { -44, -500, -516 };
    }
}
