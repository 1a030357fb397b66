/*
 * Links one ZKTeco fingerprint terminal to its database resource record, identified by
 * IdEnBaseDatos, an alias for the device's identifier. Depending on TipoControl, users are loaded
 * into UsuariosBBDD keyed by EnrollNumber (the person ID as text), taken either from the access
 * profiles bound to this resource or from the presence profiles filtered by the resource's
 * configured site. In the other direction, enrolled fingerprints are appended to the person's
 * record, and each reading from the terminal becomes an access row or a time-punch row. Incidence
 * types that carry a ZKTeco code are also read out for the terminal. Each operation opens and
 * disposes its own data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LectorHuellaZKTecoLib;
using System.Windows.Forms;
using PAComun;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;

namespace Servicio_IntegracionBravero.ZKTeco
{
    class ZKLectorHuellaZKTeco : ZKDispositivo
    {
        public int IdEnBaseDatos
        {
            get { return IdentificadorDispositivo; }
            set { IdentificadorDispositivo = value; }
        }

        public ZKLectorHuellaZKTeco(ZKServidor servidor, string direccionIP) : base(servidor, direccionIP)
        {
        }

        override public bool LeerUsuariosBaseDatos()
        {
            // Only presence and access control are handled; any other value throws
            // ArgumentException.
            switch (TipoControl)
            {
                case TipoControlDispositivo.Dispositivo_Presencia:
                    return LeerPermisosPresenciaBaseDatos();
                case TipoControlDispositivo.Dispositivo_Acceso:
                    return LeerPermisosAccesosBaseDatos();
                default:
                    throw new ArgumentException(string.Format("Valor desconocido del tipo de control del dispositivo:{0}", TipoControl));
            }
        }

        override public void GuardarHuellasEnBaseDatos(ZKUsuario usuario)
        {
            MostrarInterfaz("Guardando las huellas del usuario con id " + usuario.EnrollNumber + " y nombre '" + usuario.Name + "'");
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                // EnrollNumber holds the person ID written by CrearZKUsuario, so it is converted
                // back to an int to find the record.
                BD.ZK_Persona zkPersona = conexionDatos.ZK_Personas.FirstOrDefault(x => x.IDPersona == Convert.ToInt32(usuario.EnrollNumber));
                // Each received fingerprint is added as a new row; existing rows are left in
                // place.
                foreach (ZKUsuario.Huella huella in usuario.Huellas)
                {
                    zkPersona.ZK_Huellas.Add(new BD.ZK_Huella()
                    {
                        FingerID = huella.IdDedo,
                        Plantilla = huella.Plantilla
                    });
                }
                // Clears the deferred-enrolment flag in the same SubmitChanges as the new
                // fingerprints.
                zkPersona.AltaDiferida = false;
                conexionDatos.SubmitChanges();
            }
        }

        /// <summary>
        /// Returns true on every path; when this resource or the person is missing from the
        /// database, the reading is skipped without inserting anything.
        /// </summary>
        override public bool GuardarAccesoEnBaseDatos(ZKAcceso zKAcceso)
        {
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                if (!conexionDatos.REC_Recursos.Any(x => x.ID == IdEnBaseDatos))
                {
                    return true;
                }
                int idPersona = Convert.ToInt32(zKAcceso.EnrollNumber);
                if (!conexionDatos.PAC_Personas.Any(p => p.ID == idPersona))
                {
                    MostrarInterfaz(string.Format("No existe la persona {0}", idPersona));
                    return true;
                }
                BD.ACC_Acceso acceso = new BD.ACC_Acceso();
                acceso.IDPersona = idPersona;
                acceso.Fecha = zKAcceso.Fecha;
                acceso.IDRecurso = IdEnBaseDatos;
                acceso.IDTipoIdentificacion = (byte)TipoIdentificacionParaAcceso(zKAcceso);
                // Every reading stored here is recorded as permitted.
                acceso.IDTipoEstado = (byte)BD.ACC_TipoEstado.EnumTipoSistema.Permitido;
                acceso.Permitido = true;
                conexionDatos.ACC_Accesos.InsertOnSubmit(acceso);
                conexionDatos.SubmitChanges();
                return true;
            }
        }

        /// <summary>
        /// Like GuardarAccesoEnBaseDatos, returns true on every path and skips the insert when the
        /// resource or the worker (looked up by IDPersona) is missing.
        /// </summary>
        override public bool GuardarFichajeEnBaseDatos(ZKAcceso zKAcceso)
        {
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                if (!conexionDatos.REC_Recursos.Any(x => x.ID == IdEnBaseDatos))
                {
                    return true;
                }
                int idTrabajador = Convert.ToInt32(zKAcceso.EnrollNumber);
                if (!conexionDatos.TRA_Trabajadors.Any(t => t.IDPersona == idTrabajador))
                {
                    MostrarInterfaz(string.Format("No existe el trabajador {0}", idTrabajador));
                    return true;
                }
                BD.PREA_Fichaje fichaje = new BD.PREA_Fichaje();
                fichaje.IDTrabajador = idTrabajador;
                fichaje.Fecha = zKAcceso.Fecha;
                fichaje.IDRecursoLector = IdEnBaseDatos;
                fichaje.IDTipoIdentificacion = (byte)TipoIdentificacionParaAcceso(zKAcceso);
                // Null when no incidence type has a ZKTeco code equal to the reading's WorkCode.
                fichaje.IDTipoIncidencia = TipoIncidenciaParaFichaje(zKAcceso, conexionDatos);
                fichaje.IDTrabajadorSupervisor = null;
                fichaje.EsFichajeManual = false;
                conexionDatos.PREA_Fichajes.InsertOnSubmit(fichaje);
                conexionDatos.SubmitChanges();
                return true;
            }
        }

        /// <summary>
        /// Walks every profile bound to this resource and every person in those profiles, keeping
        /// only persons with a ZK_Persona record.
        /// </summary>
        private bool LeerPermisosAccesosBaseDatos()
        {
            MostrarInterfaz("Leyendo los permisos de accesos de la base de datos");
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                foreach (BD.ACC_Perfil_Recurso perfilRecurso in conexionDatos.ACC_Perfil_Recursos.Where(x => x.IDRecurso == IdEnBaseDatos))
                {
                    foreach (BD.ACC_Persona persona in perfilRecurso.ACC_Perfil.ACC_Personas)
                    {
                        BD.ZK_Persona zkPersona = persona.PAC_Persona.ZK_Persona;
                        if (zkPersona != null)
                        {
                            ZKUsuario usuario = CrearZKUsuario(zkPersona, conexionDatos);
                            // Stored by key, so a person reached through several profiles ends up
                            // under a single EnrollNumber.
                            UsuariosBBDD[usuario.EnrollNumber] = usuario;
                        }
                    }
                }
                return true;
            }
        }

        private bool LeerPermisosPresenciaBaseDatos()
        {
            int? sede;
            MostrarInterfaz("Leyendo los permisos de presencia de la base de datos");
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                // The site comes from this resource's LectorZKTeco configuration; it is null when
                // the resource is missing or has no site set.
                sede = ((ConfiguracionRecursosXML.LectorZKTeco)conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdEnBaseDatos)?.LeerConfiguracion())?.Sede; 

                // Selects only ZK persons with at least one presence-profile row, each paired with
                // the ID of its worker's associated site.
                var personasZK = from x in conexionDatos.ZK_Personas
                                 where (from y in conexionDatos.PREA_Perfil_Trabajadors where y.IDTrabajador == x.IDPersona select y).FirstOrDefault() != null
                                 select new { ZKPersona = x,
                                              IDSede = x.PAC_Persona.TRA_Trabajador.SedeAsociada.ID};

                foreach(var personaZK in personasZK)
                {
                    // With no configured site, everyone selected is loaded; otherwise only
                    // matching sites are, e.g. site 3 keeps a person whose IDSede is 3 and skips
                    // one whose IDSede is 5.
                    if (!sede.HasValue || personaZK.IDSede == sede.Value)
                    {
                        ZKUsuario usuario = CrearZKUsuario(personaZK.ZKPersona, conexionDatos);
                        UsuariosBBDD[usuario.EnrollNumber] = usuario;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Builds the terminal user from the person and ZK records; users are always enabled, and
        /// EsAdministrador maps to SuperAdministrador, otherwise to Usuario.
        /// </summary>
        private ZKUsuario CrearZKUsuario(BD.ZK_Persona zkPersona, BD.BDDataContext conexionDatos)
        {
            ZKUsuario usuario = new ZKUsuario()
            {
                EnrollNumber = zkPersona.PAC_Persona.ID.ToString(),
                Name = zkPersona.PAC_Persona.NombreCompleto,
                EsAltaDiferida = zkPersona.AltaDiferida,
                Password = zkPersona.PAC_Persona.PIN,
                UsarHuella = zkPersona.FichajeConHuella,
                UsarPassword = zkPersona.FichajeConPIN,
                UsarTarjeta = zkPersona.FichajeConTarjeta,
                Privilege = zkPersona.EsAdministrador ? ZKUsuario.Privilegio.SuperAdministrador : ZKUsuario.Privilegio.Usuario,
                Enabled = true,
                Huellas = zkPersona.ZK_Huellas.Select(CrearZKHuella).ToList(),
                VerifyStyle = (ZKUsuario.EstiloVerificacion)zkPersona.EstiloVerificacion,
            };
            // Uses the first card row found for the person; with none, CodigoTarjetaRFID keeps its
            // default.
            BD.VREC_Persona_Tarjeta vrec_Persona_Tarjeta = conexionDatos.VREC_Persona_Tarjetas.FirstOrDefault(x => x.IDPersona == zkPersona.IDPersona);
            if(vrec_Persona_Tarjeta != null)
            {
                MostrarInterfaz("Usando la tarjeta " + vrec_Persona_Tarjeta.Codigo);
                usuario.CodigoTarjetaRFID = vrec_Persona_Tarjeta.Codigo;
            }
            return usuario;
        }

        /// <summary>
        /// Longitud is taken from the stored template's byte count.
        /// </summary>
        private ZKUsuario.Huella CrearZKHuella(BD.ZK_Huella huellaBD)
        {
            return new ZKUsuario.Huella()
            {
                IdDedo = huellaBD.FingerID,
                Plantilla = huellaBD.Plantilla,
                Longitud = huellaBD.Plantilla.Length
            };
        }

        /// <summary>
        /// Combined modes map to their first factor: card-and-fingerprint to Tarjeta,
        /// fingerprint-and-PIN to Huella; any unlisted mode gives Desconocido.
        /// </summary>
        private BD.ACC_TipoIdentificacion.EnumTipoSistema TipoIdentificacionParaAcceso(ZKAcceso zKAcceso)
        {
            switch (zKAcceso.ModoVerificacion)
            {
                case ZKAcceso.ModoVerificacionAcceso.PIN:
                    return BD.ACC_TipoIdentificacion.EnumTipoSistema.PIN;
                case ZKAcceso.ModoVerificacionAcceso.Tarjeta:
                case ZKAcceso.ModoVerificacionAcceso.Tarjeta_y_huella:
                    return BD.ACC_TipoIdentificacion.EnumTipoSistema.Tarjeta;
                case ZKAcceso.ModoVerificacionAcceso.Huella:
                case ZKAcceso.ModoVerificacionAcceso.Huella_y_PIN:
                    return BD.ACC_TipoIdentificacion.EnumTipoSistema.Huella;
                default:
                    return BD.ACC_TipoIdentificacion.EnumTipoSistema.Desconocido;
            }
        }
        private int? TipoIncidenciaParaFichaje(ZKAcceso zKAcceso, BD.BDDataContext conexionDatos)
        {
            return conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoZKTeco == (int)zKAcceso.WorkCode)?.ID;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ProcesarUsuario(int indice)
        {
            base.ProcesarUsuario(indice);
        }

        /// <summary>
        /// Reads only types that have a ZKTeco code, ordered by that code; the code becomes
        /// Identificador and the type name Texto. Returns an empty list when no type has a code.
        /// </summary>
        public override List<ZKIncidencia> LeerIncidenciasBaseDatos()
        {
            List<ZKIncidencia> res = new List<ZKIncidencia>();
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                foreach (BD.PREA_TipoIncidencia tipoIncidencia in conexionDatos.PREA_TipoIncidencias.Where(x => x.CodigoZKTeco.HasValue).OrderBy(x => x.CodigoZKTeco).ToList())
                {
                    ZKIncidencia incidencia = new ZKIncidencia();
                    res.Add(incidencia);
                    incidencia.Identificador = tipoIncidencia.CodigoZKTeco.Value;
                    incidencia.Texto = tipoIncidencia.Nombre;

                }
            }
            return res;
        }


    }
}
