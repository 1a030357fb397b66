/*
 * Migrates worker accounts from the Galtevia "cuenta" endpoint into local person records.
 * GetChangedData fetches each account named in triggerData and, when the service returns nothing,
 * deletes the locally migrated copy through EliminarObjeto. ProcessData maps the fetched accounts
 * to PAC_Persona objects, each wrapped with its account id and RFID card. The flag overrides mark
 * this as the worker migrator, and all database work goes through the shared Migrador._DC context.
 */
using BD;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.Migradores.MigradorGalteviaBase;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores.Clientes
{
    public class MigradorTrabajadoresGaltevia : MigradorGalteviaBase<TrabajadorGaltevia>
    {
        public MigradorTrabajadoresGaltevia(GalteviaApiManager galteviaApiManager, System.Action<string> logMethod) : base(galteviaApiManager, logMethod) { }
     
        public override string WebserviceExtension => "cuenta";

        public override string MigrationLogDataString => "trabajadores";

        /// <summary>
        /// Runs the mapping on the thread pool; a null or empty input returns an empty list instead
        /// of null.
        /// </summary>
        protected override Task<List<ObjetoMigrable>> ProcessData(List<TrabajadorGaltevia> trabajadores)
        {
            // The null-conditional makes a null list compare as false, so both null and empty
            // input fall through to the completed empty task below.
            if (trabajadores?.Count > 0)
            {
                return Task.Run(() =>
                {
                    List<ObjetoMigrable> lista = new List<ObjetoMigrable>();
                    foreach (var item in trabajadores)
                    {
                        // Only the first two space-separated parts become surnames; a null
                        // Apellidos throws inside the task and faults it.
                        string[] splitted_surname = item.Apellidos.Split(' ');

                        // int.Parse throws on a non-numeric Id such as "A12", which faults the
                        // returned task rather than skipping that account.
                        var persona = new PAC_Persona
                        {
                            ID = int.Parse(item.Id), //El ID del trabajador es la propia Id de su cuenta
                            Nombre = item.Nombre,
                            Apellido1 = splitted_surname.Count() > 0 ? splitted_surname[0] : "",
                            Apellido2 = splitted_surname.Count() > 1 ? splitted_surname[1] : "",
                            Activo = true,
                        };

                        if (!string.IsNullOrWhiteSpace(item.Nif))
                        {
                            // Normalising first means the NIF/NIE check and the stored value
                            // agree; a failed check selects the passport type, creating it if
                            // absent, and falls back to 1 only if that lookup returns null.
                            persona.Documento = PAC_Persona.NormalizarDocumento(item.Nif);
                            if (persona.ValidarNumeroNIFNIE())
                                persona.IDTipoDocumento = 1; // Si se valida el documento se deja como DNI.
                            else
                                persona.IDTipoDocumento = GalteviaTools.BuscarTipoDocumentoPasaporte(Migrador._DC) ?? 1;
                        }
                        else
                            persona.Documento = item.Nif;
                        

                        // IDUsuario repeats the person ID, so the account id serves both as the
                        // person key and as the worker's user id.
                        lista.Add( new ObjetoMigrableTrabajador
                        {
                            IDUsuario = persona.ID,
                            ObjetoAMigrar = persona,
                            TarjetaRFID = item.TarjetaRFID
                        });
                    }
                    return lista;
                });
            }
            else
            {
                return Task.FromResult<List<ObjetoMigrable>>(new List<ObjetoMigrable>());
            }
        }

        /// <summary>
        /// Same per-id fetch as for residents: missing accounts are deleted locally if they were
        /// migrated, otherwise the first record is kept.
        /// </summary>
        protected override async Task<List<TrabajadorGaltevia>> GetChangedData()
        {
            List<TrabajadorGaltevia> trabajadores = new List<TrabajadorGaltevia>();
            if (triggerData.Count != 0)
            {
                foreach (var item in triggerData)
                {
                    // The account id is sent under the same key as the endpoint name, with one
                    // request per trigger entry, awaited in order.
                    var currentUser = await galteviaApiManager.GetDataAsType<TrabajadorGaltevia>(this.WebserviceExtension, new Dictionary<string, string> { { this.WebserviceExtension, item.IdAfectado.ToString() } }).ConfigureAwait(false);

                    if (currentUser == null || currentUser.Count == 0)
                    {
                        // A missing account is mapped back through its origin id in the worker
                        // migration table; with no migration row, nothing is deleted.
                        var idMig = Migrador.BuscarIDMigracionDesdeIDOrigen(item.IdAfectado, ObjetoMigrableTrabajador.NombreTablaMigracion);
                        if (idMig != null)
                            EliminarObjeto((int)idMig);
                    }
                    else if (currentUser.Count > 0)
                    {
                        // Any extra records returned for the same id are ignored.
                        trabajadores.Add(currentUser[0]);
                    }
                }
            }
            return trabajadores;
        }

        // Herencia de la clase base ObjetosMigrables
        protected override bool EsMigradorTrabajadores => true;

        protected override bool EsMigradorClientes => false;

        protected override bool EsMigradorPlanes => false;

        /// <summary>
        /// The list is rebuilt from the database on every read.
        /// </summary>
        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                List<int> lista = new List<int>();
                // Migration ids of worker rows not marked as migrated.
                lista.AddRange(Migrador._DC.MIG_Migracions.Where(x => !x.Migrado && x.Tabla == Migrador.ObjetoMigrableTrabajador.NombreTablaMigracion).Select(x => x.ID));
                return lista;
            }
        }
        /// <summary>
        /// Unlike the resident version, no pending alerts are closed before the person is deleted.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {
            // The migration id is turned into the local person id; a null result leaves everything
            // untouched.
            var idP = Migrador.BuscarIDQualetoPorIDMigracion(id);
            if (idP is int idP_value)
            {
                //mirar si tiene dependencias.
                var registroPersona = Migrador._DC.PAC_Personas.FirstOrDefault(x => x.ID == idP_value);
                if (registroPersona is PAC_Persona persona)
                {
                    // Contact links are removed only when the person has a contact record; each
                    // pass deletes one link and recounts, so the set is never enumerated while it
                    // shrinks.
                    if (persona.CLI_Contacto != null)
                    {
                        while (persona.CLI_Cliente_Contactos.Count(x => x.PAC_Persona.ID == persona.ID) > 0)
                        {
                            persona.CLI_Cliente_Contactos.First(x => x.PAC_Persona.ID == persona.ID).EliminarDeBD(Migrador._DC);
                        }
                    }
                    persona.EliminarDeBD(Migrador._DC);
                    // Changes are submitted per deletion, so deletions made earlier in a
                    // GetChangedData pass stay saved even if a later one fails.
                    Migrador._DC.SubmitChanges();
                }
            }
        }
    }
}
