/*
 * Builds the list of clients to import from the Mirerix web service for one residential center.
 * ListaObjetosAMigrar fetches the active residents and their room and bed data, joins the two
 * lists by resident ID, and maps each result into a PAC_Persona. Each person carries a
 * CLI_Cliente, an address and an initial client situation, plus a bed assignment when zones are
 * migrated. IDQualetoAEliminar and EliminarObjeto work as a pair: the first lists migration rows
 * not yet marked as migrated, and the second turns one such row into a person and deregisters that
 * client.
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
    /// Imports active residents from the Mirerix web service as clients, each with an address and,
    /// optionally, a room and bed assignment.
    /// </summary>
    public class MigradorClientesMirerix : MigradorObjetosMigrables
    {
        protected override bool EsMigradorClientes => true;

        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorPlanes => false;

        private MirerixClient ClienteMirerix { get; set; }
        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }
        public int CenterId { get; set; }
        /// <summary>
        /// configuracion must be a ConfiguracionServicio_MigracionMIRERIX, because the as cast
        /// gives null for any other type and its properties are read right away. A client passed in
        /// is used as given, and only a client created here gets a Login call. With no
        /// configuracion, only the client is set and CenterId stays 0.
        /// </summary>
        public MigradorClientesMirerix(ConfiguracionServicioMigracion configuracion = null, MirerixClient clienteMirerix = null)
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

        /// <summary>
        /// Holds IDs of MIG_Migracion rows, not person IDs: the client-table rows whose Migrado
        /// flag is false. EliminarObjeto expects exactly this kind of ID and maps it back to a
        /// person.
        /// </summary>
        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                List<int> l = new List<int>();

                // Created only to read the table name that client rows use in MIG_Migracion.
                ObjetoMigrableCliente omCliente = new ObjetoMigrableCliente();

                l.AddRange(_DC.MIG_Migracions.Where(x => x.Migrado == false && x.Tabla == omCliente.TablaMigracion).Select(x => x.ID));

                return l;
            }
        }

        protected override void EliminarObjeto(int id)
        {
            //la key en este caso es IDPersona
            int? idPersona = BuscarIDQualetoPorIDMigracion(id);
            // A migration row with no mapped person, or a mapped ID with no PAC_Persona, is
            // skipped without error.
            if (idPersona != null)
            {
                PAC_Persona p = _DC.PAC_Personas.FirstOrDefault(x => x.ID == idPersona.Value);
                if (p != null)
                {
                    if (p.CLI_Contacto != null)
                    {
                        // Count is read again on each pass, so the loop ends only as EliminarDeBD
                        // takes each matching link out of p.CLI_Cliente_Contactos. It runs only
                        // when the person is also a contact.
                        while (p.CLI_Cliente_Contactos.Count(x => x.PAC_Persona.ID == p.ID) > 0)
                        {
                            p.CLI_Cliente_Contactos.First(x => x.PAC_Persona.ID == p.ID).EliminarDeBD(_DC);
                        }
                    }

                    // The client is deregistered rather than deleted. The contact removals and the
                    // deregistration are saved together in this one SubmitChanges call.
                    p.CLI_Cliente.DarDeBajaEnBD(_DC);
                    _DC.SubmitChanges();
                }
            }
        }

        public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
        {
            get
            {

                List<Servicio_Migracion.Migrador.ObjetoMigrable> lista = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();

                IEnumerable<Resident> listaResidentes = new List<Resident>();
                IEnumerable<ResidentWithRoomAndBed> listaResidentesRoomBed = new List<ResidentWithRoomAndBed>();
                // Runs both web calls on the thread pool and blocks on Wait, so the getter stays
                // synchronous. A failure here comes out of Wait as an AggregateException, is not
                // caught, and ends the whole getter.
                Task.Run(async () =>
                {

                    listaResidentes = await ClienteMirerix.GetAsync<Resident>($"{Properties.Resources.UriResidentActive}{CenterId}");
                    listaResidentesRoomBed = await ClienteMirerix.GetAsync<ResidentWithRoomAndBed>($"{Properties.Resources.UriResidentRoombed}{CenterId}");

                    // Inner join by ID, so a resident missing from the room and bed list is
                    // dropped. For example, active IDs 1, 2, 3 and room and bed IDs 1, 3 give
                    // residents 1 and 3 only, each rebuilt with its room, bed and start date.
                    listaResidentes = listaResidentes.Join
                                     (
                                     listaResidentesRoomBed,
                                     resident => resident.Id,
                                     residentrb => residentrb.Id,
                                     (joinResident, joinResidentRB) =>
                                     new Resident(joinResident, joinResidentRB.Room, joinResidentRB.Bed, joinResidentRB.Start_Date)
                                     );

                }).Wait();

                foreach (Resident objResidente in listaResidentes)
                {
                    // An error for one resident is logged and only that resident is skipped, so
                    // the rest of the list still migrates.
                    try
                    {
                        // The local person ID is the Mirerix resident ID, which ProcesarDireccion
                        // also reuses for the address ID.
                        PAC_Persona oPer = new PAC_Persona
                        {
                            ID = objResidente.Id,
                            Nombre = objResidente.Name,
                            Apellido1 = objResidente.Surname,
                            Apellido2 = objResidente.Surname2,
                            FechaNacimiento = objResidente.BirthDate,
                            TelefonoFijo = objResidente.Telephone.ToString(),
                            Activo = objResidente.Active == 1
                        };

                        try
                        {
                            oPer.Documento = PAC_Persona.NormalizarDocumento(objResidente.Nif);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception($"Error normalizando el documento de identidad. {ex.Message}", ex);
                        }

                        // Exact, case-sensitive match: only the string "DNI" gives -1, and any
                        // other value, null included, gives 1.
                        if (objResidente.Document == "DNI")
                        { oPer.IDTipoDocumento = -1; }
                        else { oPer.IDTipoDocumento = 1; }

                        oPer.NSS = objResidente.Nss;

                        oPer.CLI_Cliente = new CLI_Cliente();

                        //Si el cliente está asignado a una zona y una plaza, y se quiere migrar zonas
                        if (MigrarZonas && string.IsNullOrEmpty(objResidente.Room) == false && string.IsNullOrEmpty(objResidente.Bed) == false)
                        {
                            // Looks up the local ID already mapped to this resident's Mirerix ID
                            // in the client migration table. GetValueOrDefault passes 0 when there
                            // is none.
                            int? IDCentro = BuscarIDQualetoDesdeIDOrigen(objResidente.Id, ObjetoMigrableCliente.NombreTablaMigracion);
                            MigradorZonasMirerix mz = new MigradorZonasMirerix();
                            PLA_AsignacionPlaza asignacionPlaza = mz.AsignacionActual(IDCentro.GetValueOrDefault(), objResidente.Room, objResidente.Bed, objResidente.DatePlaceWasAssigned);
                            // No assignment is added when AsignacionActual returns null.
                            if (asignacionPlaza != null)
                            {
                                oPer.CLI_Cliente.PLA_AsignacionPlazas.Add(asignacionPlaza);
                            }

                        }

                        ProcesarDireccion(objResidente, oPer);

                        //Procesar la situacion del cliente para que se puedan generar los recibos en Precio asignado
                        CLI_SituacionCliente oSituacionCliente = new CLI_SituacionCliente()
                        {
                            IDCliente = oPer.CLI_Cliente.IDPersona,
                            IDTipoSituacionCliente = 2,
                            IDTipoMotivoSituacionCliente = 1,
                            Fecha = DateTime.Now,
                            Observaciones = $"migración inicial desde mirerix"
                        };

                        oPer.CLI_Cliente.CLI_SituacionClientes.Add(oSituacionCliente);

                        // Only the person is wrapped; the client, address, situation and bed
                        // assignment travel with it through its navigation properties.
                        lista.Add(new ObjetoMigrableClienteMirerix()
                        {
                            ObjetoAMigrar = oPer
                        });
                    }
                    catch (Exception ex)
                    {
                        EnviarMensajeLog($"Error leyendo los datos del cliente '{objResidente.Name}' en el Web Service de Mirerix. {ex.Message}");
                    }


                }

                return lista;
            }
        }

        /// <summary>
        /// Does nothing when either argument is null. Street and full address both get the whole
        /// Address string, the postal code is left empty, and the province ID stays null when the
        /// resident has no province.
        /// </summary>
        private static void ProcesarDireccion(Resident objResidente, PAC_Persona persona)
        {
            if (objResidente != null && persona != null)
            {
                PAC_Direccion dir = new PAC_Direccion();

                dir.ID = objResidente.Id;
                dir.Calle = objResidente.Address;
                dir.Direccion = objResidente.Address;
                dir.CodigoPostal = null;
                string poblacion = objResidente?.Province?.Name;
                dir.IDProvincia = objResidente?.Province?.Id ?? null;
                dir.Ciudad = objResidente.Locality;

                // The address ID equals both the resident ID and the person ID set earlier.
                persona.IDDireccion = objResidente.Id;
                persona.PAC_Direccion = dir;
            }
        }

    }
}
