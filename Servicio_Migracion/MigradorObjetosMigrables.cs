using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PGNucleo;
using Servicio_Migracion.Clases.ServicioMigracion;

namespace Servicio_Migracion
{
    public abstract partial class Migrador
    {
        /// <summary>
        /// Migrates one kind of objects: MigrarObjetos writes every object of ListaObjetosAMigrar (the workers' and
        /// clients' rows in MIG_Migracion are first unmarked, so those not seen again stay so); EliminarObjetosDeHelpex
        /// removes here what IDQualetoAEliminar names.
        /// </summary>
        public abstract class MigradorObjetosMigrables
        {
            public delegate void Delegate_MensajeLog(string mensaje);

            public event Delegate_MensajeLog MensajeLog;

            public ConfiguracionServicioMigracion Configuracion { get; set; }

            public abstract List<ObjetoMigrable> ListaObjetosAMigrar { get; }

            protected abstract bool EsMigradorTrabajadores { get; }

            protected abstract bool EsMigradorClientes { get; }

            protected abstract bool EsMigradorPlanes { get; }

            /// <summary>Whether the configuration migrates zones (clients then get their beds).</summary>
            protected bool MigrarZonas => Configuracion?.MigrarZonas == true;

            /// <summary>IDs (of MIG_Migracion rows) of what the delete pass removes.</summary>
            protected abstract List<int> IDQualetoAEliminar { get; }

            protected abstract void EliminarObjeto(int id);

            protected void EnviarMensajeLog(string mensaje)
            {
                PGLog.LogInfo(mensaje);
                MensajeLog?.Invoke(mensaje);
            }

            public void MigrarObjetos()
            {
                if (_DC == null)
                    CrearDC();
                List<ObjetoMigrable> lista = ListaObjetosAMigrar ?? new List<ObjetoMigrable>();
                if (EsMigradorTrabajadores || EsMigradorClientes)
                {
                    List<string> tablas = lista.Select(o => o.TablaMigracion).Append(EsMigradorTrabajadores ? ObjetoMigrableTrabajador.NombreTablaMigracion : ObjetoMigrableCliente.NombreTablaMigracion).Distinct().ToList();
                    foreach (MIG_Migracion m in _DC.MIG_Migracions.Where(m => tablas.Contains(m.Tabla) && m.Migrado))
                        m.Migrado = false;
                    _DC.SubmitChanges();
                }
                foreach (ObjetoMigrable objeto in lista)
                {
                    try
                    {
                        objeto.Migrar();
                    }
                    catch (Exception e)
                    {
                        EnviarMensajeLog("Error migrando " + objeto.TablaMigracion + " " + objeto.IDObjetoAMigrar + ": " + e.Message);
                        _DC = new BDDataContext();
                    }
                }
            }

            /// <summary>Removes what is gone from the source; a removed worker or client loses its MIG_Migracion row.</summary>
            public void EliminarObjetosDeHelpex()
            {
                foreach (int id in IDQualetoAEliminar)
                {
                    try
                    {
                        EliminarObjeto(id);
                        if (EsMigradorTrabajadores || EsMigradorClientes)
                        {
                            _DC.MIG_Migracions.DeleteAllOnSubmit(_DC.MIG_Migracions.Where(m => m.ID == id));
                            _DC.SubmitChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        EnviarMensajeLog("Error eliminando " + id + ": " + e.Message);
                        _DC = new BDDataContext();
                    }
                }
            }
        }
    }
}
