/*
 * Migrates Galtevia clients into the platform's person and client records. The base class feeds
 * ProcessData either from GetChangedData, which covers only the trigger rows, or from a full
 * fetch. ProcessData turns each fetched client into a PAC_Persona with surnames, a document type,
 * an optional bed assignment and, when available, a photo, wrapped in an
 * ObjetoMigrableClienteGaltevia. A trigger row whose user no longer comes back from the API leads
 * to EliminarObjeto. That method maps the migration ID to the person, removes contacts, finalizes
 * pending alarms and deletes the person through the shared data context Migrador._DC.
 */
using BD;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.Migradores.MigradorGalteviaBase;
using Servicio_MigracionGaltevia.Model.ObjetosMigrables.Clientes;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Clientes;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores.Clientes
{
    public class MigradorClientesGaltevia : MigradorGalteviaBase<ClienteGaltevia>
    {
        public MigradorClientesGaltevia(GalteviaApiManager galteviaApiManager, System.Action<string> logMethod) : base(galteviaApiManager, logMethod) { }
        
        /// <summary>
        /// Used both as the API endpoint and, in GetChangedData, as the name of the query parameter
        /// that carries the user ID.
        /// </summary>
        public override string WebserviceExtension => "usuario";

        public override string MigrationLogDataString => "clientes";

        protected override async Task<List<ClienteGaltevia>> GetChangedData()
        {
            List<ClienteGaltevia> clientes = new List<ClienteGaltevia>();
            if (triggerData.Count != 0)
            {
                foreach (var item in triggerData)
                {
                    // Asks the API for this one user; a null or empty reply is taken to mean the
                    // user no longer exists at the source.
                    var currentUser = await galteviaApiManager.GetDataAsType<ClienteGaltevia>(this.WebserviceExtension, new Dictionary<string, string> { { this.WebserviceExtension, item.IdAfectado.ToString() } }).ConfigureAwait(false);

                    if (currentUser != null && currentUser.Count > 0)
                    {
                        // Only the first returned record is used.
                        clientes.Add(currentUser[0]);
                    }
                    else
                    {
                        // Only users migrated earlier have a migration ID; for them the local
                        // record is deleted, otherwise the trigger row is simply skipped.
                        var idMig = Migrador.BuscarIDMigracionDesdeIDOrigen(item.IdAfectado, ObjetoMigrableCliente.NombreTablaMigracion);
                        if (idMig != null)
                            EliminarObjeto((int)idMig);
                    }
                }
            }
            return clientes;
        }

        protected override async Task<List<ObjetoMigrable>> ProcessData(List<ClienteGaltevia> clientes)
        {
            List<ObjetoMigrable> listaOM = new List<ObjetoMigrable>();
            
            foreach (var clienteGaltevia in clientes)
            {
                // Only the first two space-separated words are kept: "García López Ruiz" gives
                // Apellido1 García and Apellido2 López, and a single word leaves Apellido2 empty.
                string[] splitted_surname = clienteGaltevia.Apellidos.Split(' ');
                var persona = new PAC_Persona()
                {
                    ID = clienteGaltevia.Id,
                    Nombre = clienteGaltevia.Nombre,
                    Apellido1 = splitted_surname.Count() > 0 ? splitted_surname[0] : "",
                    Apellido2 = splitted_surname.Count() > 1 ? splitted_surname[1] : "",
                    Activo = true,
                };

                // A blank NIF is copied unchanged and leaves IDTipoDocumento unset.
                if (!string.IsNullOrWhiteSpace(clienteGaltevia.Nif))
                {
                    persona.Documento = PAC_Persona.NormalizarDocumento(clienteGaltevia.Nif);
                    // A document that fails NIF/NIE validation gets the passport type, which is
                    // created if missing; 1 is the fallback when no ID comes back.
                    if (persona.ValidarNumeroNIFNIE())
                        persona.IDTipoDocumento = 1; // Si el documento se valida como NIF/NIE se deja como DNI.
                    else
                        persona.IDTipoDocumento = GalteviaTools.BuscarTipoDocumentoPasaporte(Migrador._DC) ?? 1;
                }
                else
                    persona.Documento = clienteGaltevia.Nif;
                
                persona.CLI_Cliente = new CLI_Cliente();
                if (!string.IsNullOrWhiteSpace(clienteGaltevia.Habitacion))
                {
                    // Habitacion only decides whether an assignment is attempted; the place itself
                    // is derived from Cama.
                    var asig = AsignacionActual(persona.ID, clienteGaltevia.Habitacion, clienteGaltevia.Cama);
                    if (asig != null)
                    {
                        persona.CLI_Cliente.PLA_AsignacionPlazas.Add(asig);
                    }
                }

                var clienteMigrable = new ObjetoMigrableClienteGaltevia
                {
                    ObjetoAMigrar = persona
                };
                
                // A failed photo request or an invalid Base64 string is only logged, and the
                // client is still added without an image.
                try
                {
                    GalteviaPhoto foto = (await galteviaApiManager.GetDataAsType<GalteviaPhoto>("usuario_foto", new Dictionary<string, string>() { { "usuario", clienteGaltevia.Id.ToString() } }).ConfigureAwait(false)).FirstOrDefault();

                    if (foto != null && foto.Foto != null)
                    {
                        clienteMigrable.Imagen = Convert.FromBase64String(foto.Foto);
                    }
                }
                catch(Exception ex)
                {
                    logMethod?.Invoke($"No se ha podido migrar la foto del usuario {clienteGaltevia.Nombre}: {ex.Message}");
                }
                listaOM.Add(clienteMigrable);
            }
            return listaOM;
        }

        // Herencia de la clase base ObjetosMigrables
        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorClientes => true;

        protected override bool EsMigradorPlanes => false;

        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                List<int> lista = new List<int>();
                // Migration rows of the client table that are not yet marked as migrated.
                lista.AddRange(Migrador._DC.MIG_Migracions.Where(x => !x.Migrado && x.Tabla == Migrador.ObjetoMigrableCliente.NombreTablaMigracion).Select(x => x.ID));
                return lista;
            }
        }
        /// <summary>
        /// id is a migration ID, mapped to the person's ID before anything is removed; if no person
        /// matches, nothing is deleted or submitted.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {
            var idmig = Migrador.BuscarIDQualetoPorIDMigracion(id);
            if (idmig is int idmig_value)
            {
                //mirar si tiene dependencias.
                var registroPersona = Migrador._DC.PAC_Personas.FirstOrDefault(x => x.ID == idmig_value);
                if (registroPersona is PAC_Persona persona)
                {
                    if (persona.CLI_Contacto != null)
                    {
                        // Contacts are deleted one at a time, re-querying after each deletion,
                        // until none referencing this person is left.
                        while (persona.CLI_Cliente_Contactos.Count(x => x.PAC_Persona.ID == persona.ID) > 0)
                        {
                            persona.CLI_Cliente_Contactos.First(x => x.PAC_Persona.ID == persona.ID).EliminarDeBD(Migrador._DC);
                        }
                    }
                    
                    // Pending alarms that refer to this person with assignment and reference type
                    // 1 get a finalize event before the person is deleted.
                    foreach (var avisopendiente in Migrador._DC.SBA_Avisos.Where(aviso => aviso.IDReferencia == idmig_value && aviso.IDTipoAsignacion == 1 && aviso.IDTipoReferencia == 1))
                    {
                        var evento = new PAComun.SistemaAvisos.SAEvento_FinalizarAviso
                        {
                            IDAviso = avisopendiente.ID
                        };
                        Migrador.ServicioMigracion.Servidor.EnviarEvento(Migrador.ServicioMigracion, evento);
                    }

                    persona.EliminarDeBD(Migrador._DC);
                    // The deletions above are persisted only here.
                    Migrador._DC.SubmitChanges();
                }
            }
        }

        private PLA_AsignacionPlaza AsignacionActual(int idResidente, string IDHabitacion, string IDCama)
        {
            PLA_AsignacionPlaza asig = null;
            int id_hab, id_cama;
            // Both values must parse as integers, or no assignment is made. The place ID is the
            // bed number plus 10000, so Cama "12" gives IDPlaza 10012, active every weekday from
            // now.
            if (int.TryParse(IDHabitacion, out id_hab) && int.TryParse(IDCama, out id_cama))
            {
                asig = new PLA_AsignacionPlaza
                {
                    IDCliente = idResidente,
                    FechaInicio = DateTime.Now,
                    Lunes = true,
                    Martes = true,
                    Miercoles = true,
                    Jueves = true,
                    Viernes = true,
                    Sabado = true,
                    Domingo = true,
                    IDPlaza = id_cama + 10000
                };
            }
            return asig;
        }
    }
}
