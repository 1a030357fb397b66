/*
 * Constructors for SADisparoAviso: an empty one, and one that sets the date, alert ID and firing
 * ID together.
 */
using System;

namespace PAComun.SistemaAvisos
{
    public partial class SADisparoAviso
    {
        public SADisparoAviso()
        {
        }

        public SADisparoAviso(DateTime fecha, int idAviso, int idDisparoAviso)
        {
            Fecha = fecha;
            IDAviso = idAviso;
            IDDisparoAviso = idDisparoAviso;
        }
    }
}
