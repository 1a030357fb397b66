/*
 * Static lookup helpers for the LineaFenbenia line driver. They find a person from an RFID or
 * MiFare card code, a numeric tag or a phone number, shorten text using abbreviation pairs from
 * resources, find the zone for an alarm, and find the reader resource at a bus position under a
 * terminal. Most lookups load candidate resources from the data context into memory, then read
 * each resource's configuration to match it. When a card, room or reader is missing, an incident
 * is written through a fresh BDDataContext and submitted at once, apart from the caller's context.
 * The method then either throws or returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocolo;
using BD;
using System.Data.Linq;
using Servicio_Telefonia.Properties;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Net.NetworkInformation;
using System.Globalization;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {

        #region Funciones Internas

        #region Acceso
        /// <summary>
        /// Finds the card's owner by code. A tipo of 0 searches RFID resources and 1 searches
        /// MiFare ones; any other tipo leaves recurso null and is handled as an unassigned card. A
        /// null codigo throws at ToUpper.
        /// </summary>
        public static PAC_Persona DarPersonaPorCodigoRFID(BDDataContext conexionDatos, int tipo, string codigo, bool excepcion)
        {
            REC_Recurso recurso = null;

            codigo = codigo.ToUpper();
            if (tipo == 0)
            {
                // ToList runs the SQL part first so LeerConfiguracion can be called on each loaded
                // entity. Both codes are upper-cased, so "ab12" matches "AB12". The direct cast
                // throws if a resource of this type holds another configuration class.
                recurso = conexionDatos.REC_Recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID && x.Configuracion != null).ToList().Where(x => ((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID.ToUpper() == codigo).FirstOrDefault();    
            }
            else if (tipo == 1)
            {
                recurso = conexionDatos.REC_Recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_MIFARE && x.Configuracion != null).ToList().Where(x => ((Dispositivo_MiFare)x.LeerConfiguracion()).CodigoRFID.ToUpper() == codigo).FirstOrDefault();                
            }

            // There are two failure cases: no resource at all (incident without resource id) or a
            // card with no person (incident tied to the card). The incident is recorded even when
            // excepcion is false.
            if (recurso == null)
            {
                // The incident goes through its own context, so submitting it does not also submit
                // pending changes in conexionDatos.
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)REC_Incidencia.Incidencias.TarjetaNoAsignada, String.Format(Resources.LineaFenbenia_Tarjeta0, codigo)); dc.SubmitChanges();
                }

                if (excepcion)
                {
                    throw new Exception(string.Format("No se ha encontrado la tarjeta {0} en la BD", codigo));
                }
                return null;
            }
            else if (recurso.PAC_Persona == null)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.REC_CrearNuevaIncidencia(DateTime.Now, recurso.ID, (int)REC_Incidencia.Incidencias.TarjetaSinReservaOPersona, String.Format(Resources.LineaFenbenia_Tarjeta0, codigo)); dc.SubmitChanges();
                }
                if (excepcion)
                {                    
                    // Both failure cases throw the same message; only the incident type tells them
                    // apart.
                    throw new Exception(string.Format("No se ha encontrado la tarjeta {0} en la BD", codigo));
                }
                return null;
            }
            else
            {
                return recurso.PAC_Persona;
            }
        }
        /// <summary>
        /// Matches a numeric tag against RFID codes stored as hex text. For example, the stored
        /// code "1A2B" parses to 6699 and matches tag 6699. Codes that do not parse as hex are
        /// skipped, not treated as errors.
        /// </summary>
        internal static BD.PAC_Persona DarPersonaPorTag(string extension, ulong tag, BDDataContext dc, bool excepcion, ref Protocolo.MotivoFinalizacion motivo)
        {
            ulong id2;
            BD.REC_Recurso recurso = dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID && x.Configuracion != null).ToList().Where(x => ulong.TryParse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber, null, out id2) && id2 == tag).FirstOrDefault();
            if (recurso == null)
            {
                using (BDDataContext dc1 = new BDDataContext())
                {
                    // X10 pads the tag to ten hex digits for the incident text, so 6699 becomes
                    // "0000001A2B".
                    dc1.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)REC_Incidencia.Incidencias.TarjetaNoAsignada, String.Format(Resources.LineaFenbenia_Tarjeta0, tag.ToString("X10"))); dc1.SubmitChanges();

                    if (excepcion)
                    {
                        throw new Exception(string.Format("No se ha encontrado la tarjeta {0} en la BD", tag.ToString("X10")));
                    }
                    else
                    {
                        return null;
                    }                  
                }
            }

            // Unlike DarPersonaPorCodigoRFID, when excepcion is false this path logs the incident
            // and then falls through, returning the null person.
            if (recurso.PAC_Persona == null)
            {
                using (BDDataContext dc1 = new BDDataContext())
                {
                    dc1.REC_CrearNuevaIncidencia(DateTime.Now, recurso.ID, (int)REC_Incidencia.Incidencias.TarjetaSinReservaOPersona, String.Format(Resources.LineaFenbenia_Tarjeta0, tag.ToString("X10"))); dc1.SubmitChanges();
                    if (excepcion)
                    {                        
                        throw new Exception(string.Format("La tarjeta no está asociada a ninguna persona {0} en la BD", tag));
                    }
                }
            }
            return recurso.PAC_Persona;

        }
        /// <summary>
        /// Normalises a phone string to a uint so numbers can be compared whatever their
        /// formatting. Non-digits are dropped and only the last nine digits are kept. For example,
        /// "+34 600-123-456" gives "34600123456", then "600123456". Nine digits always fit in a
        /// uint.
        /// </summary>
        internal static uint ConvierteTelefono(string telefono)
        {
            string telefo = "";
            if (telefono != null)
            {
                foreach (char c in telefono)
                {
                    if (c >= '0' && c <= '9') telefo += c;
                }
                if (telefo.Length > 9)
                {
                    telefo = telefo.Substring(telefo.Length - 9, 9);
                }
                // A null input, or one with no digits, leaves an empty string. Parse then fails
                // and UInt32.MaxValue is returned as the "no number" value.
                try
                {
                    return UInt32.Parse(telefo);
                }
                catch (Exception)
                {
                }
            }
            return UInt32.MaxValue;

        }
        /// <summary>
        /// Returns the first person whose normalised phone matches telef in a field that their
        /// ACC_Persona allows for access. People without ACC_Persona never match. Returns null when
        /// nobody matches, and logs no incident.
        /// </summary>
        internal static BD.PAC_Persona DarPersonaPorTelef(string extension, uint telef, BDDataContext dc1, bool excepcion, ref Protocolo.MotivoFinalizacion motivo)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // All persons are loaded into memory, because ConvierteTelefono is a local method
                // applied to each of the four phone fields.
                return dc.PAC_Personas.ToList().FirstOrDefault(x => x.ACC_Persona != null && ((ConvierteTelefono(x.TelefonoAdicional) == telef && x.ACC_Persona.AccesoConTelefonoAdicional) || (ConvierteTelefono(x.TelefonoMovil) == telef && x.ACC_Persona.AccesoConTelefonoMovil) || (ConvierteTelefono(x.TelefonoFijo) == telef && x.ACC_Persona.AccesoConTelefonoFijo) || (ConvierteTelefono(x.TelefonoTrabajo) == telef && x.ACC_Persona.AccesoConTelefonoTrabajo)));
            }
        }
        #endregion

        /// <summary>
        /// Resources.Abreviaturas holds "from=to" pairs separated by ';'. They are applied in
        /// order, so a later pair sees the output of earlier ones.
        /// </summary>
        internal static string AcortarNombre(string texto)
        {
            try
            {
                foreach (string abre in Resources.Abreviaturas.Split(';'))
                {
                    string[] sabre = abre.Split('=');
                    texto = texto.Replace(sabre[0], sabre[1]);
                }
                return texto;
            }
            catch (Exception)
            {
                return texto;
            }
        }

        #region Alarma

        /// <summary>
        /// The alarm resource's own zone is used first. If it has none, the zone is taken from the
        /// room terminal (-5, -26), else from the police post or agent, whose phone matches the extension.
        /// </summary>
        internal static PLA_Zona DarZonaAlarma(string extension, REC_Recurso recursoAlarma, BDDataContext dc)
        {
            // A null recursoAlarma skips straight to the search by extension.
            if(recursoAlarma != null && recursoAlarma.PLA_Zona != null)
            {
                return recursoAlarma.PLA_Zona;
            }
            //Un puesto de policia no está en una habitación, para los agentes de policia configuramos el telefono movil del recurso para asociarlo a la zona en la qeu se encuentran después de buscarlo por habitacion
            REC_Recurso habitacion = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x => x.IDTipoRecurso == -5 || x.IDTipoRecurso == -26).ToList(), "Telefono", extension);
            // A room found without a zone does not end the search; it falls through to police
            // posts and agents.
            if (habitacion?.PLA_Zona != null)
                return habitacion.PLA_Zona;
            REC_Recurso puestoPolicia = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x=> x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.PuestoPolicia || x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.AgentePolicia).ToList(), "Telefono", extension);
            // Only when no police post or agent has this extension is the search a failure. A
            // match with a null zone is returned as null.
            if (puestoPolicia == null)
            {
                using (BDDataContext dc2 = new BDDataContext())
                {
                    // The incident is recorded with no resource id, since no resource was found.
                    dc2.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)REC_Incidencia.Incidencias.LineaHabitacion, Resources.LineaFenbenia_Extension + " " + extension);
                    dc2.SubmitChanges();
                    throw new Exception("No se ha encontrado la habitación a partir de la extension");
                }
            }
            else
            {
                return puestoPolicia.PLA_Zona;
            }
        }
        #endregion

        /// <summary>
        /// Returns the ID of the terminal's child reader whose bus position equals posicion. Reader
        /// families are checked in a fixed order, so if two readers share a position, the family
        /// checked first wins. A null terminal throws at the query.
        /// </summary>
        internal static int DarLectorRFIDPorPos(BDDataContext conexionDatos, REC_Recurso terminal, int posicion)
        {
            // Children are loaded once and each family loop filters this in-memory list by
            // resource type.
            List<REC_Recurso> recursos = conexionDatos.REC_Recursos.Where(x=> x.IDRecursoPadre == terminal.ID).ToList();
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID).ToList())
            {
                // The "as" cast skips resources whose configuration is another class, rather than
                // throwing.
                Lector_RFID_Fenbenia config = recurso.LeerConfiguracion() as Lector_RFID_Fenbenia;
                if (config != null && config.ModuloBus == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NX0125 || x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Reded).ToList())
            {
                Lector_RFID_NX0125 config = recurso.LeerConfiguracion() as Lector_RFID_NX0125;
                if (config != null && config.ModuloBus == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Reded_Esclava).ToList())
            {
                NX0340Esclavo config = recurso.LeerConfiguracion() as NX0340Esclavo;
                if (config != null && config.ModuloBus == posicion)
                {
                    return recurso.ID;
                }
            }

            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NX0390).ToList())
            {
                NX0390 config = recurso.LeerConfiguracion() as NX0390;
                // Here ModuloBus is converted to int before the comparison. The same conversion
                // appears in the NX0392 loop.
                if (config != null && (int)config.ModuloBus == posicion)
                {
                    return recurso.ID;
                }
            }
            // MiFare resources are read as NX0392 configurations, alongside NX0392 resources.
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NX0392 || x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_MIFARE).ToList())
            {
                NX0392 config = recurso.LeerConfiguracion() as NX0392;
                if (config != null && (int)config.ModuloBus == posicion)
                {
                    return recurso.ID;
                }
            }
            // From here on, newer reader classes store the position in DispositivoBus.Posicion
            // instead of ModuloBus.
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NewNX0392).ToList())
            {
                NewNX0392 config = recurso.LeerConfiguracion() as NewNX0392;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }

            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NewNX0120).ToList())
            {
                NewNX0120 config = recurso.LeerConfiguracion() as NewNX0120;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            // RFID_Born resources share the NewNX0125 configuration class with NewNX0125
            // resources.
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NewNX0125 || x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Born).ToList())
            {
                NewNX0125 config = recurso.LeerConfiguracion() as NewNX0125;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Fenbenia_Xreader).ToList())
            {
                NewNX0389 config = recurso.LeerConfiguracion() as NewNX0389;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Born_Reader).ToList())
            {
                NewNX0397R config = recurso.LeerConfiguracion() as NewNX0397R;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Born_Gateway).ToList())
            {
                NewNX0397G config = recurso.LeerConfiguracion() as NewNX0397G;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.RFID_Born_GW_S500).ToList())
            {
                NewNX0397B config = recurso.LeerConfiguracion() as NewNX0397B;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            foreach (REC_Recurso recurso in recursos.Where(x => x.IDTipoRecurso == (int)REC_RecursoSet.ElementosBD.NX0390S).ToList())
            {
                NewNX0390 config = recurso.LeerConfiguracion() as NewNX0390;
                if (config != null && config.DispositivoBus.Posicion == posicion)
                {
                    return recurso.ID;
                }
            }
            // Not finding a reader is always an error: an incident tied to the terminal is
            // submitted, then an exception is thrown. No sentinel ID is ever returned.
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, (int)REC_Incidencia.Incidencias.LectorRFIDHabitacion, string.Format(Resources.LineaFenbenia_LectorPosicion0, posicion));
                dc.SubmitChanges();
                throw new Exception(string.Format("No se ha encontrado el lector RFID en la posicion {0} en el terminal {1}", posicion, terminal.Descripcion));
            }
        }

        #endregion
    }
}
