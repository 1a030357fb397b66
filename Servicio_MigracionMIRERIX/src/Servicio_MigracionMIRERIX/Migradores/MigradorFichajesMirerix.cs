/*
 * Collects clock-in records from the local database to send to Mirerix, one exportable object per
 * record. ListaObjetosAMigrar runs a single SQL query for records after the last exported ID. It
 * wraps each row with the center, configuration and shared Mirerix client that the object needs to
 * send itself, then links each record to the ID before it. Records are not written to the
 * migration table, and nothing is removed: IDQualetoAEliminar is empty and EliminarObjeto does
 * nothing.
 */
using SyteRen.Models;
using SyteRen.Services;
using BD;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;
using static Servicio_Migracion.Migrador;
using Servicio_Migracion.Clases.ServicioMigracion;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using System.Data.Linq;

namespace Servicio_MigracionMIRERIX.Migradores
{
    /// <summary>
    /// Exports new local clock-in records to Mirerix. It reads them from the database incrementally,
    /// ordered by ID, starting after the last ID already exported.
    /// </summary>
    public class MigradorFichajesMirerix: MigradorObjetosMigrables

    {
        /// <summary>
        /// The numeric values match the 'type' codes that the query produces, with entries as 0 and
        /// exits as 1.
        /// </summary>
        public enum TipoFichaje 
        { 
          Entrada = 0,
          Salida = 1,
          Ninguno = -1
        }

        private MirerixClient ClienteMirerix { get; set; }

        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }

        public int CenterId { get; set; }

        /// <summary>
        /// Same setup as the client migrator: the configuration must be the Mirerix type, a client
        /// passed in is used as given, and only a client created here is logged in.
        /// </summary>
        public MigradorFichajesMirerix(ConfiguracionServicioMigracion configuracion = null, MirerixClient clienteMirerix = null)
            {
                ClienteMirerix = clienteMirerix;
                if (configuracion != null)
                {
                    ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
                    Configuracion = configuracion;
                    if (ClienteMirerix is null)
                    {
                        ClienteMirerix = new MirerixClient(ConfiguracionServicioMirerix.URLMirerixService,
                                                    ConfiguracionServicioMirerix.MirerixUser,
                                                    ConfiguracionServicioMirerix.MirerixPassword);

                        ClienteMirerix.Login();
                    }
                    CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;

                }
            }

        public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
        {
                   
       
            get
            {
                List<Servicio_Migracion.Migrador.ObjetoMigrable> lista = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();

                try
                {
                    PGLog.LogInfo("MigradorFichajes: inicio de lectura de info para MigradorFichajes..");
                    // Query para extraer la lista de ObjetosMigrableFichajes
                    string sql = @"SELECT Fichaje.ID,
                            Fichaje.IDTrabajador,
                            CONVERT(VARCHAR(10), CONVERT(DATE, Fichaje.Fecha)) 'date',
                            CONVERT(VARCHAR(5), Fichaje.Fecha, 8) 'time',
                             CONVERT(INT,migracion.Objeto) 'employeeId',
		                    CASE  TipoAccion.ID WHEN 1 THEN 0 WHEN 2 THEN 1 WHEN 4 THEN 1 ELSE TipoAccion.ID END 'type',
                            CASE  AccTipoIdentifacion.ID WHEN 1 THEN 0 WHEN 3 THEN 1 ELSE AccTipoIdentifacion.ID END 'data'
                            FROM PREA_Fichaje Fichaje
                            INNER JOIN MIG_Migracion migracion ON migracion.IDQualeto = Fichaje.IDTrabajador AND migracion.Tabla='Trabajador'
                            INNER JOIN ACC_TipoIdentificacion AccTipoIdentifacion ON AccTipoIdentifacion.ID = Fichaje.IDTipoIdentificacion
                            LEFT JOIN PREA_TipoIncidencia TipoIncidencia ON Fichaje.IDTipoIncidencia = TipoIncidencia.ID
							LEFT JOIN PREA_TipoAccion TipoAccion ON TipoAccion.ID = TipoIncidencia.IDTipoAccion
                            WHERE Fichaje.ID>{0} AND ISNULL(Fichaje.Deshabilitado,0) = 0
                            ORDER BY Fichaje.ID";

                    // ExecuteQuery passes IDUltimoFichajeMigrado as the {0} parameter. The query
                    // keeps only records that are not disabled and whose worker has a 'Trabajador'
                    // migration row; that row's Objeto gives the employeeId. 'date' is the day as
                    // yyyy-mm-dd, and 'time' is the first five characters of style 8, so 07:45:30
                    // becomes 07:45. Action 1 maps to 0, and actions 2 and 4 map to 1.
                    // Identification 1 maps to 0 and 3 maps to 1. Other IDs pass through
                    // unchanged, and a missing action stays NULL.
                    IEnumerable<ObjetoMigrableFichajes> objMigrableFichajes = _DC.ExecuteQuery<EmployeeFichaje>(sql, ConfiguracionServicioMirerix.IDUltimoFichajeMigrado).Select(fichaje =>new ObjetoMigrableFichajes()
                    {
                        ObjetoAMigrar = fichaje,
                        GuardarObjetoEnTablaMigracion = false,
                        CenterId = CenterId,
                        ConfiguracionServicio = ConfiguracionServicioMirerix,
                        ClienteMirerix = ClienteMirerix


                    });

                    // Select is lazy, so the query actually runs here while AddRange enumerates
                    // it, inside the try.
                    lista.AddRange(objMigrableFichajes);

                    // The query is ordered by ID. Each record is sent only after the one before it
                    // (the last exported for the first) and then saves its own ID as the last
                    // exported, so a failed send or a stop leaves the rest for the next run.
                    for (int i = 0; i < lista.Count; i++)
                        ((ObjetoMigrableFichajes)lista[i]).IDAnterior = i == 0 ? ConfiguracionServicioMirerix.IDUltimoFichajeMigrado : ((EmployeeFichaje)lista[i - 1].ObjetoAMigrar).Id;
                
                } catch(Exception ex) { 

                    // Errors are logged and not rethrown, so the getter returns an empty list.
                    // Nothing in this getter changes IDUltimoFichajeMigrado.
                    PGLog.LogError(ex.Message, ex);
                    this.EnviarMensajeLog("Error: MigradorFichajesMirerix.ListaObjetosAMigrar: " + ex.Message);

                }

                PGLog.LogInfo("MigradorFichajes: fin de lectura de info para MigradorFichajes..");
                

                return lista;
            }

        }

        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorClientes => false;
        protected override bool EsMigradorPlanes => false;

        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                List<int> l = new List<int>();

                // al ser un migrador de movimientos de registro inicialmente no puede borrar nada
                return l;
            }
        }



        /// <summary>
        /// Left empty; IDQualetoAEliminar in this class returns no IDs.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {

        }

    }
}
