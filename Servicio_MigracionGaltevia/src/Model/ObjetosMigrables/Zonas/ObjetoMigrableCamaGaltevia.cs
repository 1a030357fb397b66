/*
 * Runs the base cama validation and rethrows any failure as an exception whose message names the
 * parent ID.
 */
using Servicio_MigracionGaltevia.Properties;
using static Servicio_Migracion.Migrador;
using System;

namespace Servicio_MigracionGaltevia.Model.ObjetosMigrables.Zonas
{
    public class ObjetoMigrableCamaGaltevia : ObjetoMigrableCama
    {
        protected override void Validar()
        {
            try
            {
                base.Validar();
            }
            catch (Exception)
            {
                // The base exception is replaced, not attached as the inner exception.
                throw new Exception(string.Format(Resources.Migrador_ErrorMigrandoUnaCamaPadre, IDPadre));
            }
        }
    }
}
