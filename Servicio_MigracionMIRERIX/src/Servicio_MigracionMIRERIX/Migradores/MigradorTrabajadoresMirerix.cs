/*
 * Builds the list of workers to import from the Mirerix web service for one residential center.
 * ListaObjetosAMigrar fetches the active employees and their basic data, joins the two lists by
 * ID, and maps each result into a PAC_Persona. Each person is wrapped with its access and
 * attendance profiles, RFID card and task group. A document that fails DNI/NIE validation falls
 * back to the Pasaporte document type when the database has one. IDQualetoAEliminar lists
 * migration rows not yet marked as migrated, and EliminarObjeto deregisters the worker behind one
 * such row.
 */
using SyteRen.Models;
using SyteRen.Services;
using Servicio_Migracion.Clases.ServicioMigracion;
using static Servicio_Migracion.Migrador;
using BD;
using PGNucleo;
using PAComun;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using System.Linq;
using ComponentFactory.Krypton.Toolkit;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Servicio_MigracionMIRERIX.Migradores
{
    /// <summary>
    /// Imports active staff from Mirerix as workers, with PIN, card, access and attendance profiles,
    /// and task group.
    /// </summary>
    public class MigradorTrabajadoresMirerix : MigradorObjetosMigrables
    {
        protected override bool EsMigradorClientes => false;
        protected override bool EsMigradorTrabajadores => true;
        protected override bool EsMigradorPlanes => false;



        private MirerixClient ClienteMirerix { get; set; }
        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }
        public int CenterId { get; set; }
        /// <summary>
        /// configuracion must be a ConfiguracionServicio_MigracionMIRERIX, because the as cast
        /// gives null otherwise and its properties are read at once. Only a client created here is
        /// logged in.
        /// </summary>
        public MigradorTrabajadoresMirerix(ConfiguracionServicioMigracion configuracion = null, MirerixClient clienteMirerix = null)
        {
            ClienteMirerix = clienteMirerix;
            if (configuracion != null)
            {
                ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
                Configuracion = configuracion;
                if (clienteMirerix is null)
                {
                    ClienteMirerix = new MirerixClient(ConfiguracionServicioMirerix.URLMirerixService,
                                                ConfiguracionServicioMirerix.MirerixUser,
                                                ConfiguracionServicioMirerix.MirerixPassword);

                    ClienteMirerix.Login();
                }
                CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;

            }
        }

        protected override void EliminarObjeto(int id)
        {
            // The incoming ID is a MIG_Migracion row ID, mapped here to a person ID. Rows with no
            // mapping, no person, or a person who is not a worker are skipped.
            int? idPersona = BuscarIDQualetoPorIDMigracion(id);
            if (idPersona != null)
            {
                PAC_Persona p = _DC.PAC_Personas.FirstOrDefault(x => x.ID == idPersona);
                if (p != null && p.TRA_Trabajador != null)
                {
                    // The worker is deregistered rather than deleted, and the change is saved at
                    // once.
                    p.TRA_Trabajador.DarDeBajaEnBD(_DC);
                    _DC.SubmitChanges();
                }
            }
        }

        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                List<int> l = new List<int>();

                // Created only to read the table name that worker rows use in MIG_Migracion.
                ObjetoMigrableTrabajadorMirerix omTrabajador = new ObjetoMigrableTrabajadorMirerix();

                l.AddRange(_DC.MIG_Migracions.Where(x => x.Migrado == false && x.Tabla == omTrabajador.TablaMigracion).Select(x => x.ID));

                return l;
            }
        }

        public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
        {

            get
            {
                List<Servicio_Migracion.Migrador.ObjetoMigrable> lista = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();

                try
                {

                    IEnumerable<EmployeeBasic> listaTrabajadoresBasicos = new List<EmployeeBasic>();
                    IEnumerable<Employee> listaTrabajadores = new List<Employee>();
                    // Both web calls run on the thread pool while this thread blocks on Wait. A
                    // failure surfaces as an AggregateException and is rewrapped by the outer
                    // catch.
                    Task.Run(async () =>
                    {

                        listaTrabajadoresBasicos = await ClienteMirerix.GetAsync<EmployeeBasic>($"{Properties.Resources.UriEmployeeActiveBasic}{CenterId}");
                        listaTrabajadores = await ClienteMirerix.GetAsync<Employee>($"{Properties.Resources.UriEmployeeActive}{CenterId}");

                    }).Wait();
                    // Inner join by ID, so an employee missing from the basic list is dropped.
                    // Each kept employee is rebuilt with the PIN, card and task flag from its
                    // basic record.
                    listaTrabajadores = listaTrabajadores.Join
                                     (
                                     listaTrabajadoresBasicos,
                                     employee => employee.Id,
                                     employeeBasic => employeeBasic.Id,
                                     (joinEmp, joinEmpBasic) =>
                                     new Employee(joinEmp, joinEmpBasic.Pin, joinEmpBasic.Tarjeta, joinEmpBasic.AtiendeTareas)
                                     );

                    foreach (Employee worker in listaTrabajadores)
                    {
                        try
                        {

                            // Missing names become empty strings, and the person ID is the Mirerix
                            // employee ID.
                            PAC_Persona oPer = new PAC_Persona
                            {
                                ID = worker.Id,
                                Nombre = worker.Name ?? "",
                                Apellido1 = worker.FirstSurname ?? "",
                                Apellido2 = worker.SecondSurname ?? "",
                                Activo = worker.Active == 1
                            };


                            try
                            {
                                oPer.Documento = PAC_Persona.NormalizarDocumento(worker.NifNie);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception($"Error normalizando el documento de identidad. {ex.Message}", ex);
                            }

                            // Validation runs on the normalized document. A value that passes as
                            // DNI or NIE gets type 1. A value that fails gets the Pasaporte type
                            // ID if that row exists, and otherwise also gets 1.
                            if (ValidarDocumentacion.ValidarDNI_NIE(oPer.Documento))
                            {//va primero dni_nie por que son los casos mas habituales en mirerix
                                oPer.IDTipoDocumento = 1;
                            }
                            else
                            {
                              // Queried once for each worker whose document fails validation.
                              int? IDTipoDocumentoPasaporte = BuscarTipoDocumentoPasaporte();
                              if (IDTipoDocumentoPasaporte == null)
                              {
                                oPer.IDTipoDocumento = 1;
                              }
                              else
                              {
                                oPer.IDTipoDocumento = IDTipoDocumentoPasaporte;
                              }
                            }


                            // Null when Mirerix sends no PIN.
                            oPer.PIN = worker.Pin?.ToString();


                            lista.Add(new ObjetoMigrableTrabajadorMirerix()
                            {
                                IDGrupo = ( worker.AtiendeTareas == 1) ? -5 : (int?)null,
                                IDPerfilAccesos = ((ConfiguracionServicio_MigracionMIRERIX)Configuracion).PerfilAccesoTrabajadores,
                                IDPerfilPresencia = ((ConfiguracionServicio_MigracionMIRERIX)Configuracion).PerfilPresenciaTrabajadores,
                                TarjetaRFID =  worker.Tarjeta,
                                ObjetoAMigrar = oPer
                            });

                        }
                        catch (Exception ex)
                        {
                            // Unlike the client import, one bad worker stops the whole list: the
                            // error is logged, rethrown, and wrapped again by the outer catch.
                            PGLog.LogError("ERROR: MigradorTrabajadoresMirerix.ListaObjetosAMigrar : " + ex.Message, ex);
                            throw;
                        }

                    }

                }
                catch (Exception ex)
                {
                    throw new Exception($"Error leyendo los datos de Trabajadores en el Web Service de Mirerix. {ex.Message}", ex);
                }

                return lista;
            }
        }
        /// <summary>
        /// Matches the type text case-insensitively, so "Pasaporte" and "PASAPORTE" both match. It
        /// returns null, not a new row, when no such type exists. Because the method is static, _DC
        /// must be static as well.
        /// </summary>
        private static int? BuscarTipoDocumentoPasaporte()
        {
            try
            {
                string cadenaTextoTipoDocumentoPasaporte = "Pasaporte";
                PAC_TipoDocumento oTDOc = _DC.PAC_TipoDocumentos.FirstOrDefault(td => (td.Texto.ToLower() == cadenaTextoTipoDocumentoPasaporte.ToLower()));
                if (oTDOc != null)
                {
                    return oTDOc.ID;
                }

                return null; // Retorno por defecto en caso de no encontrar el tipo de documento
            }
            catch (Exception ex)
            {
                throw new Exception($"Error buscando/creando el tipo de documento PASAPORTE en la BBDD de Qualeto. {ex.Message}", ex);
            }
        }
    }
}
