/*
 * Connects a Virdi-type terminal, handled through the VDispositivo base, to the BDDataContext
 * database in both directions. Going to the device, LeerPermisosAccesosBaseDatos and
 * LeerPermisosPresenciaBaseDatos build one VPermiso for each eligible person, with PIN, card codes
 * and fingerprint samples, and register each one through SetPermisoBaseDatos. Coming from the
 * device, GuardarAccesoEnBaseDatos and GuardarFichajeEnBaseDatos turn a VFichaje into an access
 * row or an attendance row, and GuardarHuellasEnBaseDatos stores enrolled fingerprints.
 * IdEnBaseDatos must be set to the reader's resource ID before these run, because the resource
 * lookups, the access-profile query and both saved row types use it. _ModoDescarga and
 * _LectorMiFare are fixed in the constructor and decide the download mode and which cards are
 * sent.
 */
using System.Collections.Generic;
using System.Linq;
using ComponentFactory.Krypton.Toolkit;
using BD;
using Modulo_ControlPresencia;
using PAComun;
using LectorHuellaVirdiLib;
using PGNucleo;
using System;

namespace Servicio_IntegracionBravero
{
    
    /// <summary>
    /// Reader-specific subclass that replaces the database side of the base device logic and
    /// forwards everything else to the base.
    /// </summary>
    class VLectorHuellaVirdi : VDispositivo
    {
        /// <summary>
        /// Primary key of this reader's row in REC_Recursos. When no such row exists, both save
        /// methods return true without writing anything, and the presence sync drops its site
        /// filter.
        /// </summary>
        public int IdEnBaseDatos { get; set; }
        

        /// <summary>
        /// 0 keeps whatever real-time download flag the base class holds, 1 forces real-time
        /// download and 2 forces periodic download. It is read only in OnRecibirVersion.
        /// </summary>
        private int _ModoDescarga;
        /// <summary>
        /// When true, proximity cards are left out of the permissions sent; when false, MiFare
        /// cards are left out instead.
        /// </summary>
        private bool _LectorMiFare;        
        
        /// <summary>
        /// Applies the configured download mode once the terminal reports its version.
        /// </summary>
        public override void OnRecibirVersion(int clienteID, string version)
        {
            // The base handler runs first, so the value set by the switch below is the one left
            // when this method returns.
            base.OnRecibirVersion(clienteID, version);
            // A value other than 0, 1 or 2 matches no case, so nothing is changed or shown.
            switch (_ModoDescarga)
            {
                case 0:
                    if (this._DescargaTiempoReal)
                        MostrarInterfaz("El modo de descarga es automático: Se descarga en tiempo real");
                    else
                        MostrarInterfaz("El modo de desacarga es automático: No se descarga en tiempo real");
                    break;
                case 1:
                    this._DescargaTiempoReal = true;
                    MostrarInterfaz("Se fuerza la descarga en tiempo real");
                    break;
                case 2:
                    this._DescargaTiempoReal = false;
                    MostrarInterfaz("Se fuerza la descarga de forma periodica");
                    break;
                
            }
        }
        
        /// <summary>
        /// Adds nothing to the base behaviour. The same holds for the three overrides below, which
        /// only forward to the base.
        /// </summary>
        public override void OnFichajeTiempoReal()
        {
            base.OnFichajeTiempoReal();
        }
        /// <summary>
        /// Both settings are stored as given and any integer is accepted; OnRecibirVersion and the
        /// card filters in the permission readers are where they take effect.
        /// </summary>
        public VLectorHuellaVirdi(VServidor virdi, int idTerminal, int modoDescarga, bool lectorMiFare) : base(virdi, idTerminal)
        {
            _ModoDescarga = modoDescarga;
            _LectorMiFare = lectorMiFare;
        }

        public override bool ComprobarAltaUsuarioBaseDatos(int indiceUsuario)
        {
            return base.ComprobarAltaUsuarioBaseDatos(indiceUsuario);
        }

        public override bool SolicitarAltaUsuarioDispositivo(VPermiso permiso)
        {
            return base.SolicitarAltaUsuarioDispositivo(permiso);
        }

        public override bool SolicitarUsuarioDispositivo(int idUsuario)
        {
            return base.SolicitarUsuarioDispositivo(idUsuario);
        }

        /// <summary>
        /// En este evento se guarda el identificador del usuario y la fecha del acceso.
        /// </summary>
        /// <param name="fichaje"></param>
        /// <returns></returns>
        public override bool GuardarAccesoEnBaseDatos(VFichaje fichaje)
        {

            // Each call opens its own data context, and the access row is inserted and submitted
            // inside it.
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                //comprobamos que el lector existe en la base de datos
                var recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdEnBaseDatos);
                // When the reader has no resource row, nothing is recorded but true is still
                // returned, so the return value does not tell a skipped access from a saved one.
                if (recurso == null)
                    return true;

                // The explicit cast throws InvalidCastException if the resource's stored
                // configuration is not a LectorVirdi.
                PAComun.ConfiguracionRecursosXML.LectorVirdi configuracion = (PAComun.ConfiguracionRecursosXML.LectorVirdi)recurso.LeerConfiguracion();


                //Si el lector es de fichaje de accesos, no -> tengo que guardar todos los accesos                
                ACC_Acceso acceso = new ACC_Acceso();
                acceso.IDPersona = fichaje.IdTrabajador;
                acceso.Fecha = fichaje.Fecha;
                acceso.IDRecurso = IdEnBaseDatos;

                // Maps the device identification mode to the stored identification type. Any mode
                // other than mixed, card or fingerprint is stored as manual.
                // GuardarFichajeEnBaseDatos repeats the same mapping.
                switch (fichaje.ModoIdentificacion)
                {
                    case VFichaje.TipoModoIdentificacion.Mixto:
                        acceso.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Multiple;
                        break;
                    case VFichaje.TipoModoIdentificacion.Tarjeta:
                        acceso.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Tarjeta;
                        break;
                    case VFichaje.TipoModoIdentificacion.Huella:
                        acceso.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Huella;
                        break;
                    default:
                        //indentificacion manual
                        acceso.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Manual;
                        break;
                }

                // Access rows carry no defined clock-in or clock-out state and are always marked
                // as allowed.
                acceso.IDTipoEstado = (byte)PAComun.Clases.BD_Fichajes.TipoFichaje_Enum.NoDefinido;
                acceso.Permitido = true;

                //guarda la información en la base de datos
                conexionDatos.ACC_Accesos.InsertOnSubmit(acceso);
                // SubmitChanges writes the row. A database error comes out as an exception rather
                // than as a false return.
                conexionDatos.SubmitChanges();


            }//using

            return true;
        }

        /// <summary>
        /// Guarda el fichaje en la base de datos
        /// </summary>
        /// <param name="fichaje"></param>
        /// <returns></returns>
        public override bool GuardarFichajeEnBaseDatos(VFichaje fichaje)
        {
            // Uses the same resource check and cast as GuardarAccesoEnBaseDatos, but builds a
            // PREA_Fichaje attendance row and also resolves an incidence type.
            using (BDDataContext conexionDatos = new BDDataContext())
            {


                //Determina el tipo de indentificación virdi y guarda la indentificación en el fichaje
                var recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdEnBaseDatos);
                if (recurso == null)
                    return true;

                PAComun.ConfiguracionRecursosXML.LectorVirdi configuracion = (PAComun.ConfiguracionRecursosXML.LectorVirdi)recurso.LeerConfiguracion();


                //los datos del fichaje no cambian se guarda directamente
                //guarda el fichaje                
                PREA_Fichaje fich = new PREA_Fichaje();
                fich.IDTrabajador = fichaje.IdTrabajador;
                fich.Fecha = fichaje.Fecha;
                fich.IDRecursoLector = IdEnBaseDatos;

                switch (fichaje.ModoIdentificacion)
                {
                    case VFichaje.TipoModoIdentificacion.Mixto:
                        fich.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Multiple;
                        break;
                    case VFichaje.TipoModoIdentificacion.Tarjeta:
                        fich.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Tarjeta;
                        break;
                    case VFichaje.TipoModoIdentificacion.Huella:
                        fich.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Huella;
                        break;
                    default:
                        //indentificacion manual
                        fich.IDTipoIdentificacion = (byte)PAComun.Clases.BD_Fichajes.TipoIndentificacion_Enum.Manual;
                        break;
                }

                // Each incidence resolves to a PREA_TipoIncidencias row through its CodigoVirdi
                // text. When no row has that code, the attendance is still saved, with no
                // incidence type.
                switch (fichaje.Incidencia)
                {
                    case VFichaje.TipoIncidencia.Normal:
                        fich.IDTipoIncidencia = null;
                        break;
                    case VFichaje.TipoIncidencia.ManualTipo1:
                        // For manual types 1 to 3, the lookup code comes from ToStringTrans on the
                        // matching Tipo_CodigoVirdi value.
                        var tipoIncidencia1 = PAComun.Clases.BD_Fichajes.Tipo_CodigoVirdi.ManualTipo1.ToStringTrans();
                        var tipo1 = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == tipoIncidencia1);
                        if (tipo1 == null)
                            fich.IDTipoIncidencia = null;
                        else
                            fich.IDTipoIncidencia = tipo1.ID;
                        break;
                    case VFichaje.TipoIncidencia.ManualTipo2:
                        var tipoIncidencia2 = PAComun.Clases.BD_Fichajes.Tipo_CodigoVirdi.ManualTipo2.ToStringTrans();
                        var tipo2 = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == tipoIncidencia2);
                        if (tipo2 == null)
                            fich.IDTipoIncidencia = null;
                        else
                            fich.IDTipoIncidencia = tipo2.ID;
                        break;
                    case VFichaje.TipoIncidencia.ManualTipo3:
                        var tipoIncidencia3 = PAComun.Clases.BD_Fichajes.Tipo_CodigoVirdi.ManualTipo3.ToStringTrans();
                        var tipo3 = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == tipoIncidencia3);
                        if (tipo3 == null)
                            fich.IDTipoIncidencia = null;
                        else
                            fich.IDTipoIncidencia = tipo3.ID;
                        break;
                    case VFichaje.TipoIncidencia.ManualTipo4:
                        // Manual type 4 uses the fixed code "F4/ExtTipo1", the same one used below
                        // for ExtendidoTipo1, so both resolve to the same incidence type.
                        var tipo4 = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == "F4/ExtTipo1");
                        if (tipo4 == null)
                            fich.IDTipoIncidencia = null;
                        else
                            fich.IDTipoIncidencia = tipo4.ID;
                        //Se busca el tipo de incidencia de fichaje manual Tipo 4
                        break;                    
                    default:
                        //si el Tipo es un extendido                         
                        if (fichaje.Incidencia > VFichaje.TipoIncidencia.ExtendidoTipo1 && fichaje.Incidencia <= VFichaje.TipoIncidencia.ExtendidoTipo40)
                        {                             
                            int tipo = (int)fichaje.Incidencia;
                            // The code is "ExtTipo" followed by the offset from ExtendidoTipo1
                            // plus one. For example, an incidence two values above ExtendidoTipo1
                            // gives offset 2 and the code "ExtTipo3".
                            string codigoVirdi = "ExtTipo" + (tipo - (int)VFichaje.TipoIncidencia.ExtendidoTipo1 + 1).ToString();
                            var tipoManual = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == codigoVirdi);
                            if (tipoManual == null)
                                fich.IDTipoIncidencia = null;
                            else
                                fich.IDTipoIncidencia = tipoManual.ID;
                        }
                        else if (fichaje.Incidencia == VFichaje.TipoIncidencia.ExtendidoTipo1)
                        {
                            var tipoManual = conexionDatos.PREA_TipoIncidencias.FirstOrDefault(x => x.CodigoVirdi == "F4/ExtTipo1");
                            if (tipoManual == null)
                                fich.IDTipoIncidencia = null;
                            else
                                fich.IDTipoIncidencia = tipoManual.ID;
                        }
                        break;
                }


                // Attendance rows saved from the terminal have no supervising worker and are not
                // marked as manual entries.
                fich.IDTrabajadorSupervisor = null;
                fich.EsFichajeManual = false;

                //guarda la información en la base de datos
                conexionDatos.PREA_Fichajes.InsertOnSubmit(fich);
                conexionDatos.SubmitChanges();

                // Returns true after the insert; a failure comes out as an exception from
                // SubmitChanges.
                return true;
            }
        }

        /// <summary>
        /// El lector de Virdi muestra el código de la tarjeta al revés. Hay que hacerle una transformación para que sea 
        /// correcto
        /// </summary>
        /// <param name="codigo"></param>
        /// <returns></returns>
        string CambiarOrdenCodigoTarjeta(string codigo)
        {
            // Walks the code from its end two characters at a time and appends each pair in its
            // own internal order, so only the order of the pairs is reversed. For example,
            // "A1B2C3" is read as "C3", "B2", "A1" and becomes "C3B2A1". An empty code returns an
            // empty string.
            string nuevoCodigo = "";

            // i starts at the last index and stops before 0, so codigo[i - 1] and codigo[i] always
            // stay within bounds.
            for (int i = codigo.Count() - 1; i >0; i-=2)
            {
                //hay que coger dos caracteres a la vez                                                
                nuevoCodigo += codigo[i - 1].ToString();            
                nuevoCodigo += codigo[i].ToString();
            }

            return nuevoCodigo;
        }

        /// <summary>
        /// Esta función lee todos los usuarios de la base de datos que acceden por el lector de Virdi correspondiente
        /// </summary>
        /// <returns></returns>
        public override bool LeerPermisosAccesosBaseDatos()
        {
            MostrarInterfaz(string.Format("Leyendo los permisos de accesos de la base de datos"));
            

            using (BDDataContext conexionDatos = new BDDataContext())
            {          

                //obtiene todos los usuarios que puede acceder por este terminal
                var perfilPersona = from x in conexionDatos.ACC_Perfil_Recursos where x.IDRecurso == IdEnBaseDatos select x;

                // A person who belongs to several profiles linked to this reader is visited, and
                // registered, once per profile.
                foreach (var perfilRecurso in perfilPersona)
                {

                    foreach (var persona in perfilRecurso.ACC_Perfil.ACC_Personas)
                    {
                        //crea el permiso                        
                        VPermiso permisoBD = new VPermiso();
                        permisoBD.Identificador = persona.IDPersona;

                        {

                            // Persons with no VIR_Persona row are skipped and get no permission.
                            if (persona.PAC_Persona.VIR_Persona != null)
                            {
                                permisoBD.UsarHuella = persona.PAC_Persona.VIR_Persona.FichajeConHuella;
                                permisoBD.UsarPassword = persona.PAC_Persona.VIR_Persona.FichajeConPIN;
                                permisoBD.UsarTarjeta = persona.PAC_Persona.VIR_Persona.FichajeConTarjeta;
                                // A null UsarTodosMecanismos counts as false.
                                permisoBD.UsarTodosIndicados = persona.PAC_Persona.VIR_Persona.UsarTodosMecanismos ?? false;

                                // The short card format switches fingerprint use off before the
                                // check below, so a person with only fingerprint enabled gets no
                                // permission.
                                if (FormatoCortoTarjeta)
                                {
                                    permisoBD.UsarHuella = false;
                                }

                                //comprueba que el usuario me ha indicado algún método de indentificación. Si no es así no le envía
                                if (permisoBD.UsarHuella || permisoBD.UsarPassword || permisoBD.UsarTarjeta)
                                {
                                    // The permission is registered here, before the administrator,
                                    // deferred-enrolment, PIN, card and fingerprint fields below
                                    // are filled in.
                                    SetPermisoBaseDatos(permisoBD);
                                    MostrarInterfaz(string.Format("Permiso de accesos {0} en la base de datos", permisoBD.Identificador));


                                    permisoBD.EsAdministrador = persona.PAC_Persona.VIR_Persona.EsAdministradorVirdi;
                                    permisoBD.EsAltaDiferida = persona.PAC_Persona.VIR_Persona.AltaDiferida;
                                    
                                    // The short card format also turns off deferred enrolment.
                                    if(FormatoCortoTarjeta)
                                    {
                                        permisoBD.EsAltaDiferida = false;
                                    }

                                    if (permisoBD.UsarTodosIndicados)
                                        MostrarInterfaz("USA TODOS LOS MECANISMOS DE IDENTIFICACIÓN INDICADOS");

                                    if (permisoBD.UsarPassword)
                                    {
                                        permisoBD.Password = persona.PAC_Persona.PIN;
                                        MostrarInterfaz("Usa el password");
                                    }

                                    if (permisoBD.UsarTarjeta)
                                    {
                                        // Each card linked to the person is filtered by reader
                                        // type: a MiFare reader skips proximity cards and any
                                        // other reader skips MiFare cards. Card types other than
                                        // these two pass on either reader.
                                        var tarjetas = conexionDatos.VREC_Persona_Tarjetas.Where(x => x.IDPersona == permisoBD.Identificador);
                                        foreach (var itemTarjeta in tarjetas)
                                        {
                                            if (_LectorMiFare)
                                            {
                                                //En caso de existir varios lectores solo cogo la tarjeta adecuada
                                                if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardProximidad)
                                                    continue;
                                            }
                                            else
                                            {
                                                //En algunos lectores los códigos no multiplican por 100 (en la mayoría los códigos son autoincrementales)
                                                if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardMiFare)
                                                    continue;
                                            }

                                            // MiFare cards have their character pairs reversed by
                                            // CambiarOrdenCodigoTarjeta. Other cards are sent
                                            // unchanged unless the short format is on.
                                            if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardMiFare)
                                            {
                                                //Lector MiFare: el código se al revés y no se multiplica por 100. Hay que cambiar el orden del código
                                                MostrarInterfaz(string.Format("Usa la tarjeta Mifare {0}. Hay que cambiar el orden del código", itemTarjeta.Codigo));
                                                string codigo = CambiarOrdenCodigoTarjeta(itemTarjeta.Codigo);

                                                permisoBD.CodigosTarjetas.Add(codigo);
                                            }
                                            else
                                            {
                                                MostrarInterfaz(string.Format("Usa la tarjeta {0} ", itemTarjeta.Codigo));

                                                // The short format keeps six characters starting at
                                                // index 4, so the stored code must be at least ten
                                                // characters long or Substring throws
                                                // ArgumentOutOfRangeException. For example,
                                                // "0012345678" gives "345678".
                                                string codigo = FormatoCortoTarjeta ? itemTarjeta.Codigo.Substring(4, 6) : itemTarjeta.Codigo;
                                                //Lector autoincremental: el código binario no se multiplica y el orden es correcto
                                                permisoBD.CodigosTarjetas.Add(codigo);
                                            }

                                        }
                                    }

                                    // These counters only feed the progress message.
                                    int numHuellas = 0, numSamples = 0;
                                    if (permisoBD.UsarHuella)
                                    {
                                        // A new list replaces any fingerprints the permission held
                                        // before.
                                        permisoBD.Huellas = new List<VPermiso.Huella>();
                                        foreach (var itemHuella in conexionDatos.VIR_Huellas.Where(x => x.IDPersona == permisoBD.Identificador))
                                        {
                                            // DatosHuella holds a serialized Huella_Virdi. Each of
                                            // its samples becomes one SampleHuella under the
                                            // finger ID stored on the row.
                                            Huella_Virdi huella = (Huella_Virdi)PGObjetoSerializableXML.Deserializar(itemHuella.DatosHuella);
                                            VPermiso.Huella virHuella = new VPermiso.Huella();
                                            virHuella.IdDedo = itemHuella.FingerID;
                                            permisoBD.Huellas.Add(virHuella);
                                            numHuellas++;

                                            //Añade las samples
                                            foreach (byte[] sample in huella.ListaSamples)
                                            {
                                                VPermiso.SampleHuella virSample = new VPermiso.SampleHuella();
                                                // Every sample is declared as 400 bytes, whatever
                                                // the length of the array actually read.
                                                virSample.TamDatos = 400;
                                                virSample.Datos = sample;

                                                virHuella.ListaSampleHuella.Add(virSample);
                                                numSamples++;
                                            }
                                        }

                                        MostrarInterfaz(string.Format("Usa {0} huellas y {1} samples", numHuellas, numSamples));
                                    }
                                }
                            }
                        }                        
                    }
                }                 

            }//using

            // The count shown comes from the base class's GetNumPermisosBaseDatos once this pass
            // is done.
            MostrarInterfaz(string.Format("Se han leido {0} permisos de accesos en la base de datos", GetNumPermisosBaseDatos()));

            return true;
        }

        public override bool LeerPermisosPresenciaBaseDatos()
        {            
            // Site filter for the query below. It stays null when the reader has no resource row,
            // and then persons from every site are read.
            int? sede = null;
            MostrarInterfaz(string.Format("Leyendo los permisos de presencia de la base de datos"));
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                //comprobamos que el lector existe en la base de datos
                var recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == IdEnBaseDatos);
                if (recurso == null)
                    sede = null;
                else
                {
                    PAComun.ConfiguracionRecursosXML.LectorVirdi configuracion = (PAComun.ConfiguracionRecursosXML.LectorVirdi)recurso.LeerConfiguracion();
                    sede = configuracion.Sede;
                }

                //Debe tener indicado un Perfil de Presencia para que se sincronize en la BD del dispositivo Virdi
                var persona = from x in conexionDatos.VIR_Personas
                              where (from y in conexionDatos.PREA_Perfil_Trabajadors where y.IDTrabajador == x.IDPersona select y).FirstOrDefault() != null &&
                              //en este caso, solo obtengo las personas de la sede correspondiente al Lector
                              (sede == null || (x.PAC_Persona.TRA_Trabajador.SedeAsociada.ID == sede.Value))
                              select new
                              {
                                  IDPersona = x.IDPersona,
                                  AltaDiferida = x.AltaDiferida,
                                  EsAdministradorVirdi = x.EsAdministradorVirdi,
                                  PIN = x.PAC_Persona.PIN,
                                  FichajeConHuella = x.FichajeConHuella,
                                  FichajeConPIN = x.FichajeConPIN,
                                  FichajeConTarjeta = x.FichajeConTarjeta,
                                  ID = x.PAC_Persona.TRA_Trabajador.SedeAsociada.ID,
                                  UsarTodosMecanismos = x.UsarTodosMecanismos
                              };

                // Enumerating runs the query built above. It returns only VIR_Personas that have
                // at least one PREA_Perfil_Trabajador row and, when sede is set, whose worker's
                // associated site has that ID.
                foreach (var item in persona)
                {

                    //crea el permiso
                    VPermiso permisoBD = new VPermiso();
                    // Membership here comes from the presence profile rather than from this
                    // reader's access profiles. From this point, the permission is built the same
                    // way as in LeerPermisosAccesosBaseDatos, including the short-format
                    // overrides, the card filters and the 400-byte samples.
                    permisoBD.Identificador = item.IDPersona;
                    permisoBD.UsarHuella = item.FichajeConHuella;
                    permisoBD.UsarPassword = item.FichajeConPIN;
                    permisoBD.UsarTarjeta = item.FichajeConTarjeta;
                    permisoBD.UsarTodosIndicados = item.UsarTodosMecanismos ?? false;

                    if (FormatoCortoTarjeta)
                    {
                        permisoBD.UsarHuella = false;
                    }

                    {

                        //comprueba que el usuario me ha indicado algún método de indentificación. Si no es así no le envía
                        if (permisoBD.UsarHuella || permisoBD.UsarPassword || permisoBD.UsarTarjeta)
                        {
                            // As in the access sync, registration happens before the remaining
                            // fields are filled in.
                            SetPermisoBaseDatos(permisoBD);
                            MostrarInterfaz(string.Format("Permiso {0} de presencia en la base de datos", permisoBD.Identificador));

                            permisoBD.EsAdministrador = item.EsAdministradorVirdi;
                            permisoBD.EsAltaDiferida = item.AltaDiferida;

                            if (FormatoCortoTarjeta)
                            {
                                permisoBD.EsAltaDiferida = false;
                            }

                            if (permisoBD.UsarTodosIndicados)
                                MostrarInterfaz("USA TODOS LOS MECANISMOS DE IDENTIFICACIÓN INDICADOS");

                            if (permisoBD.UsarPassword)
                            {
                                permisoBD.Password = item.PIN;
                                MostrarInterfaz("Usa el password");
                            }

                            if (permisoBD.UsarTarjeta)
                            {
                                var tarjetas = conexionDatos.VREC_Persona_Tarjetas.Where(x => x.IDPersona == permisoBD.Identificador);
                                foreach (var itemTarjeta in tarjetas)
                                {
                                    if (_LectorMiFare)
                                    {
                                        //En caso de existir varios lectores solo cogo la tarjeta adecuada
                                        if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardProximidad)
                                            continue;
                                    }
                                    else
                                    {
                                        //En algunos lectores los códigos no multiplican por 100 (en la mayoría los códigos son autoincrementales)
                                        if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardMiFare)
                                            continue;
                                    }

                                    if (itemTarjeta.IDTipoRecurso == (int)PAComun.Clases.BD_ControlPresencia.TipoRecurso_Enum.CardMiFare)
                                    {
                                        //Lector MiFare: el código se al revés y no se multiplica por 100. Hay que cambiar el orden del código
                                        MostrarInterfaz(string.Format("Usa la tarjeta Mifare {0}. Hay que cambiar el orden del código", itemTarjeta.Codigo));
                                        string codigo = CambiarOrdenCodigoTarjeta(itemTarjeta.Codigo);

                                        permisoBD.CodigosTarjetas.Add(codigo);
                                    }
                                    else
                                    {
                                        MostrarInterfaz(string.Format("Usa la tarjeta {0} ", itemTarjeta.Codigo));
                                        // The short format needs codes of at least ten characters
                                        // here too, the same as in the access sync.
                                        string codigo = FormatoCortoTarjeta ? itemTarjeta.Codigo.Substring(4, 6) : itemTarjeta.Codigo;
                                        //Lector autoincremental: el código binario no se multiplica y el orden es correcto
                                        permisoBD.CodigosTarjetas.Add(codigo);
                                    }
                                }
                            }

                            int numHuellas = 0, numSamples = 0;
                            if (permisoBD.UsarHuella)
                            {
                                permisoBD.Huellas = new List<VPermiso.Huella>();
                                foreach (var itemHuella in conexionDatos.VIR_Huellas.Where(x => x.IDPersona == permisoBD.Identificador))
                                {
                                    Huella_Virdi huella = (Huella_Virdi)PGObjetoSerializableXML.Deserializar(itemHuella.DatosHuella);
                                    VPermiso.Huella virHuella = new VPermiso.Huella();
                                    virHuella.IdDedo = itemHuella.FingerID;
                                    permisoBD.Huellas.Add(virHuella);
                                    numHuellas++;

                                    //Añade las samples
                                    foreach (byte[] sample in huella.ListaSamples)
                                    {
                                        VPermiso.SampleHuella virSample = new VPermiso.SampleHuella();
                                        virSample.TamDatos = 400;
                                        virSample.Datos = sample;

                                        virHuella.ListaSampleHuella.Add(virSample);
                                        numSamples++;
                                    }
                                }

                                MostrarInterfaz(string.Format("Usa {0} huellas y {1} samples", numHuellas, numSamples));
                            }
                        }
                    }
                }

            }//using

            MostrarInterfaz(string.Format("Se han leido {0} permisos de presencia en la base de datos", GetNumPermisosBaseDatos()));

            return true;
        }

        /// <summary>
        /// Stores each fingerprint of permiso as a new VIR_Huella row. permiso.Huellas must not be
        /// null, or the foreach below throws NullReferenceException.
        /// </summary>
        public override void GuardarHuellasEnBaseDatos(VPermiso permiso)
        {
            //Guarda las huellas en la base de datos

            var huellas = permiso.Huellas;
            using (BDDataContext conexionDatos = new BDDataContext())
            {

                foreach (var item in huellas)
                {
                    //crea la huella
                    VIR_Huella huella = new VIR_Huella();
                    // Each call inserts new rows; no existing VIR_Huella row is looked up or
                    // updated here.
                    huella.IDPersona = permiso.Identificador;
                    // Each fingerprint saved from a terminal keeps the finger ID it was enrolled with.
                    huella.FingerID = item.IdDedo;

                    Huella_Virdi virdi = new Huella_Virdi();
                    virdi.ListaSamples = new List<byte[]>();
                    foreach (var sample in item.ListaSampleHuella)
                    {
                        // TamañoSample is overwritten on every pass, so it ends as the last
                        // sample's TamDatos. A fingerprint with no samples keeps the value a new
                        // Huella_Virdi starts with.
                        virdi.TamañoSample = sample.TamDatos;
                        virdi.ListaSamples.Add(sample.Datos);
                    }
                    // This serialized form is what the permission readers later deserialize with
                    // PGObjetoSerializableXML.Deserializar and cast to Huella_Virdi.
                    huella.DatosHuella = virdi.Serializar();
                    conexionDatos.VIR_Huellas.InsertOnSubmit(huella);
                }
                // All new fingerprint rows are submitted together before the deferred-enrolment
                // flag is touched, so the flag changes only after the fingerprints are written.
                conexionDatos.SubmitChanges();

                //para que no lo reenvíe de nuevo se le pone que ya está enviado
                var personaVirdi = conexionDatos.VIR_Personas.FirstOrDefault(x => x.IDPersona == permiso.Identificador);
                // Clearing AltaDiferida takes a second SubmitChanges. A person without a
                // VIR_Persona row keeps the new fingerprints, and no flag changes.
                if (personaVirdi != null)
                {
                    personaVirdi.AltaDiferida = false;
                    conexionDatos.SubmitChanges();
                }
            }//using
        }
    }
}
