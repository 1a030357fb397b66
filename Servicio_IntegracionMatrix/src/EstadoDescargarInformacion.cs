/*
 * Downloads the punches, accesses, low-battery incidents and asset locations that a controller
 * keeps in its own MySQL tables, and stores them in the application database while the controller
 * is in this state. OnMetodoPeriodico reads _PasoTarjeta in blocks of up to 500 rows. For each row
 * it turns the card code into a person and then into a presence punch, an access record or a
 * special mark. It then handles the type 5 rows of _Incidencia, and finally calls
 * DescargarInformacionActivos for _HistoricoLocalizacion. The punch and asset stages submit their
 * inserts before deleting the controller rows they read, and the lookup helpers for readers,
 * incident types and employee numbers each open a data context separate from the one that collects
 * the inserts. On success the controller records the download time and moves to its next state; an
 * uncaught exception moves it to the error state instead.
 */
using System;
using BD;
using MySql.Data.MySqlClient;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Linq;
using Servicio_IntegracionMatrix.Properties;
using PGNucleo;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// One of the controller's states. It overrides Activar, OnMetodoPeriodico and Desactivar of
    /// EstadoConcentrador and ends its work by calling either CambiarEstado or CambiarEstadoError
    /// on the controller.
    /// </summary>
    class EstadoDescargarInformacion : EstadoConcentrador
    {
        bool _ModoDebug = true;
        /// <summary>
        /// Keeps the controller in the inherited Concentrador property. Every method uses it for
        /// the MySQL readers and commands and for the MAC and IP passed to each notification.
        /// </summary>
        public EstadoDescargarInformacion(Concentrador concentrador)
        {
            this.Concentrador = concentrador;
        }

        /// <summary>
        /// Only announces the state; the download itself runs in OnMetodoPeriodico.
        /// </summary>
        public override void Activar()
        {
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se activa la descarga de informacion del concentrador");
        }

        /// <summary>
        /// Returns the incident type that a presence reader is configured to record, or null. The
        /// reader must exist, must be one of the three TarjetasPresencia resource types, must have
        /// an NX0120_En_NX0410 configuration, and its AccionPresencia must match an existing
        /// PREA_TipoIncidencia. Failing any of these checks gives null, and that value is stored as
        /// the punch's IDTipoIncidencia.
        /// </summary>
        private int? GetTipoIncidenciaAsociadaLector(int idLector)
        {

            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == idLector);

                if (r == null)
                    return null;

                if (r.IDTipoRecurso != (int)TiposRecursos.TarjetasPresencia_3 && r.IDTipoRecurso != (int)TiposRecursos.TarjetasPresencia_5 && r.IDTipoRecurso != (int)TiposRecursos.TarjetasPresencia_6)
                    return null;

                NX0120_En_NX0410 configLector = r.LeerConfiguracion() as NX0120_En_NX0410;


                // Checking the ID against PREA_TipoIncidencias means a configured action that
                // names no existing incident type is stored as null rather than as a dangling ID.
                if (configLector == null || dc.PREA_TipoIncidencias.FirstOrDefault(x => x.ID == configLector.AccionPresencia) == null)
                    return null;
                else
                    return configLector.AccionPresencia;
            }
        }

        /// <summary>
        /// Devuelve si un lector está dado de alta en la aplicación
        /// OutDatos:
        /// Si la marca ha qedado pendiente entonces es un lector especial
        /// Si devuelve false entonces es que hay que descatar la marca
        /// </summary>
        private bool EsLectorValido(int idLector, out bool lectorEspecial)
        {
            // Set before the lookup, so a missing resource, or one with another configuration
            // type, reports a normal reader.
            lectorEspecial = false;
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == idLector);

                if (r != null)
                {
                    ConfiguracionRecursoXML conf = r.LeerConfiguracion() as ConfiguracionRecursoXML;
                    if (conf is NX0120_En_NX0410)
                    {
                        lectorEspecial = ((NX0120_En_NX0410)conf).EsLectorEspecial;
                    }
                }

                // Validity here only means that a resource with this ID exists; its type is not
                // checked.
                return r != null;
            }
        }

        /// <summary>
        /// Returns the value of the extra field labelled NEmpleado on TRA_Trabajador for this ID,
        /// or null when no such field is configured. The label lookup gives the column name, and
        /// DatosInfoPersonalizada loads the custom data for that ID so the column can be read. The
        /// result is only used as the additional information on special marks.
        /// </summary>
        private string GetNumeroEmpleado(int idtrabajador)
        {
            using (BDDataContext dc = new BD.BDDataContext())
            {
                PAC_Configuracion_CamposExtra info = dc.PAC_Configuracion_CamposExtras.FirstOrDefault(x => x.Tabla == "TRA_Trabajador" && x.Etiqueta == "NEmpleado");

                if (info == null)
                    return null;

                DatosInfoPersonalizada dip = new DatosInfoPersonalizada();

                dip.TablaGestionada = "TRA_Trabajador";
                // TablaGestionada must be set before LeerDatosDeBD so the data is read from the
                // worker table.
                dip.LeerDatosDeBD(idtrabajador);


                return dip.GetValorCampo(info.NombreCampo);
            }
        }

        /// <summary>
        /// Decuelve el ModeIdentificacion asociado a un modo del servicio de integración
        /// 
        /// 1 - Tarjeta
        /// 2 - tag Vehiculos
        /// 3 - Telefono
        /// 4 - Localizacion tags
        /// 5 - PIN
        /// </summary>
        private byte GetModoIdentificacion(int idModo)
        {
            // Maps the mode set while parsing a card code to the IDTipoIdentificacion stored on an
            // access: 1 gives 7, 2 gives 5, 3 gives 4, 4 gives 6 and 5 gives 3. Anything else
            // gives 1, including the 0 left by the plain employee card branch.
            switch (idModo)
            {

                default:
                    return 1;

                case 1:
                    return 7;

                case 2:
                    return 5;

                case 3:
                    return 4;

                case 4:
                    return 6;

                case 5:
                    return 3;
            }
        }

        /// <summary>
        /// Keeps only the digits of a phone number and, if more than nine remain, only the last
        /// nine. For example "00 1234 567 890" becomes "001234567890" and then "234567890". Nine
        /// digits always fit in an int, so the callers' Int32.TryParse fails only on an empty
        /// result.
        /// </summary>
        public string TransformarTelefono(string Numero)
        {
            String nuevoTel = "";
            foreach (char l in Numero)
            {
                if (l >= '0' && l <= '9')
                {
                    // Non-digit characters such as spaces, dashes, brackets and plus signs are
                    // dropped.
                    nuevoTel += l;
                }
            }
            Numero = nuevoTel;

            if (nuevoTel.Length > 9)
            {
                Numero = nuevoTel.Substring(nuevoTel.Length - 9, 9);
            }

            return Numero;
        }

        /// <summary>
        /// MEtodo que descarga la informacion sobre los activos a través de la tabla _HistoricoLocalizaciones
        /// </summary>
        private bool DescargarInformacionActivos()
        {
            // For versions below 400 nothing is read and success is returned, so OnMetodoPeriodico
            // carries on to the state change.
            if (this.Concentrador.NumeroVersion < 400)
            {
                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "No hay que descargar localizaciones de activos ");
                return true;
            }

            
            // Holds the Identificador of the last row read. It stays 0 when the table is empty,
            // and that skips the delete.
            int indice = 0;

            try
            {
                string codigoEtiqueta;
                int idLector;
                DateTime fecha;

                using (BDDataContext db = new BDDataContext())
                {
                    // Rows are read in ascending Identificador order, so the last row read has the
                    // highest identifier, and the delete below uses it as its bound.
                    MySqlDataReader reader = Concentrador.GetDataReader("SELECT A.Identificador , A.Codigo , A.IdLector , A.Fecha FROM _HistoricoLocalizacion AS A ORDER BY A.Identificador ASC");

                    while (reader.Read())
                    {
                        // Overwritten on every row, so after the loop it holds the last
                        // identifier.
                        indice = reader.GetInt32(0);

                        codigoEtiqueta = reader.GetString(1);
                        idLector = reader.GetInt32(2);
                        fecha = reader.GetDateTime(3);

                        //Buscamos el recurso con la etiqueta
                        REC_Recurso rec = db.REC_Recursos.FirstOrDefault(x => x.NSerie == codigoEtiqueta);

                        // A location is kept only when the tag's serial number belongs to a
                        // resource linked to an asset and the reader ID names an existing
                        // resource. Rows failing either check are not stored, but they are still
                        // deleted along with the rest.
                        if (rec != null && rec.ACT_Activo_Recurso != null && rec.ACT_Activo_Recurso.ACT_Activo != null)
                        {
                            REC_Recurso tagLector = db.REC_Recursos.FirstOrDefault(x => x.ID == idLector);
                            if (tagLector != null)
                            {
                                //El activo asociado a la etiqueta
                                ACT_Activo activo = rec.ACT_Activo_Recurso.ACT_Activo;

                                ACT_Historico localizacion = new ACT_Historico();
                                localizacion.IDActivo = activo.ID;
                                // The worker ID is copied only when the asset's TRA_Trabajador
                                // reference resolves to a row; otherwise the location is stored
                                // with no worker.
                                if (activo.TRA_Trabajador == null)
                                {
                                    localizacion.IDTrabajador = null;
                                }
                                else
                                {
                                    localizacion.IDTrabajador = activo.IDTrabajador;
                                }
                                localizacion.Fecha = fecha;
                                localizacion.IDUsuario = activo.IDUsuario;
                                // IDRecursoAntena stores the controller's reader ID as it was
                                // read, which the lookup above confirmed is an existing resource.
                                localizacion.IDRecursoAntena = idLector;

                                db.ACT_Historicos.InsertOnSubmit(localizacion);
                            }
                        }                     
                    }
                    reader.Close();
                    // The rows are stored together, before the table is deleted, so a row that
                    // throws leaves none stored to be inserted again on the next pass.
                    db.SubmitChanges();

                    if (indice != 0)
                    {
                        // Deletes every row up to and including the last one read; rows with
                        // higher identifiers stay for the next download.
                        using (MySqlCommand deleteCmd = new MySqlCommand("DELETE FROM _HistoricoLocalizacion WHERE identificador <= @indice", Concentrador.SqlConexion))
                        {
                            deleteCmd.Parameters.AddWithValue("@indice", indice);
                            deleteCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in SubmitChanges or in the delete, is reported and
                // returns false. OnMetodoPeriodico then switches the controller to the error state
                // without setting FechaUltimaDescarga.
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Salta una excepcion descargando informacion sobre los activos desde el concentrador");
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the whole download in one pass: punch blocks, then low-battery incidents, then
        /// asset locations, then the state change. The punch loop repeats while the previous block
        /// returned at least one row, so it stops after the first empty block. For 1200 pending
        /// rows it reads blocks of 500, 500 and 200, then one empty block.
        /// </summary>
        public override void OnMetodoPeriodico()
        {
            

            
            int indice;
            int marcasDescargadas;
            int marcasDescargadasRepetidas;
            int resultadoMarca;
            int accesosDescargados;
            string mensaje;

            try
            {
                // Collects every punch, access and special mark of a block; it is submitted once
                // per block.
                using (BDDataContext dc = new BDDataContext())
                {
                    bool leerMasDatos = true;
                    int numeroBloque = 1;
                    MySqlDataReader reader;

                    while (leerMasDatos)
                    {
                        marcasDescargadas = 0;
                        marcasDescargadasRepetidas = 0;
                        resultadoMarca = 0;
                        accesosDescargados = 0;
                        // Reads at most 500 rows, oldest first by idPasoTarjeta, so the block's
                        // last ID bounds the delete that follows.
                        reader = Concentrador.GetDataReader("SELECT A.idPasoTarjeta , A.CodigoTarjeta , A.IdTarjetero , A.Fecha , A.Resultado FROM _PasoTarjeta AS A ORDER BY A.idPasoTarjeta ASC LIMIT 500");
                        indice = 0;
                        // Hold the first and last idPasoTarjeta of the block. Both stay 0 when the
                        // block is empty, and a zero finDescarga skips the delete.
                        uint inicioDescarga = 0, finDescarga = 0;

                        string infoAdicional = null;

                        leerMasDatos = false; //Se asume que no hay que leer mas datos y se comprueba
                        Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, string.Format("Descargando el bloque {0} de 500 pasos de tarjeta como máximo", numeroBloque));
                        numeroBloque += 1;
                        while (reader.Read())
                        {
                            // registrarEnLogPresenciaErroneo is cleared only by the TAG branch;
                            // every other row goes through the result switch.
                            bool registrarEnLogPresenciaErroneo = true;
                            int? idReferenciaRecursoPresencia = null;
                            leerMasDatos = true;
                            finDescarga = (uint)reader.GetInt32(0);
                            // The first ID read becomes inicioDescarga, while finDescarga moves to
                            // each later ID.
                            if (inicioDescarga == 0) inicioDescarga = finDescarga;
                            string codigoTarjeta = reader.GetString(1);
                            // 0 means no person was found. Each branch below leaves it at 0 when
                            // its lookup fails, and the result switch uses that to tell known
                            // codes from unknown ones.
                            int idPersonaLocal = default(int);
                            bool existeTrabajadorPersona = false;
                            infoAdicional = null;

                            // Asumimos que los primeros cuatro digitos son ceros en el caso de que sea un PIN de 4 digitos
                            int modoIdentificacion = 0;

                            // A 4-character code is treated as a PIN. The other branches read
                            // Substring(8, 2) or Substring(7, 3) only for codes of at least 10
                            // characters; shorter codes are looked up as employee cards.
                            if (codigoTarjeta.Length == 4)
                            {
                                //PIN de 4 digitos
                                PAC_Persona persona = dc.PAC_Personas.FirstOrDefault(x => x.PIN == codigoTarjeta);

                                if (persona != null)
                                    idPersonaLocal = persona.ID;

                                // Mode 5 is stored as identification type 3 by
                                // GetModoIdentificacion.
                                modoIdentificacion = 5;
                            }
                            else if (codigoTarjeta.Length >= 10 && codigoTarjeta.Substring(8, 2) == "UU")
                            {
                                // Codes with UU at positions 8 and 9 carry eight hexadecimal
                                // digits, which are turned into their decimal text before the
                                // lookup. For example "0000FF0AUU" becomes "65290".
                                codigoTarjeta = codigoTarjeta.Substring(0, 8);
                                int valorCodigo = int.Parse(codigoTarjeta, System.Globalization.NumberStyles.HexNumber);
                                codigoTarjeta = valorCodigo.ToString();
                                //Mando 2 digitos a cero, UC es un valor que siempre se manda para identificar que es un UC, es info sobrante
                                VREC_Persona_UCR UCRecurso = dc.VREC_Persona_UCRs.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);
                                if (UCRecurso != null)
                                {
                                    idPersonaLocal = UCRecurso.IDPersona.Value;
                                    idReferenciaRecursoPresencia = UCRecurso.IDRecurso;
                                }
                                modoIdentificacion = 1; //Credencial
                            }
                            else if (codigoTarjeta.Length >= 10 && codigoTarjeta.Substring(7, 3) == "TAG") // Tratamos los cinco caracteres y miramos si son TAG
                            {
                                // Only the first six characters are kept, and the location tag
                                // lookup compares both sides in upper case.
                                codigoTarjeta = codigoTarjeta.Substring(0, 6);
                                VREC_Persona_TAGLocalizacion TAGRecurso = dc.VREC_Persona_TAGLocalizacions.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta.ToUpper());
                                if (TAGRecurso != null)
                                {
                                    idPersonaLocal = TAGRecurso.IDPersona.Value;
                                    idReferenciaRecursoPresencia = TAGRecurso.IDRecurso;
                                }

                                modoIdentificacion = 4;

                                // Column 4 is the result that the controller recorded for the row.
                                int resultadoLector = reader.GetInt32(4);
                                // For TAG codes, results 4 and 5 clear the flag, so the row is
                                // neither counted nor stored, although it is still deleted with
                                // its block.
                                registrarEnLogPresenciaErroneo = !(resultadoLector == 4 || resultadoLector == 5);

                            }
                            else if (codigoTarjeta.Length >= 10 && codigoTarjeta.Substring(8, 2) == "RR") //Los códigos que contienen las 10RR
                            {
                                // Phone codes are also eight hexadecimal digits; for example
                                // "00BC614ERR" decodes to 12345678, which is then compared with
                                // each person's numbers.
                                codigoTarjeta = codigoTarjeta.Substring(0, 8);
                                int telefonoRecibido = int.Parse(codigoTarjeta, System.Globalization.NumberStyles.HexNumber);//Convertimos de hexadecimal a decimal, previo quitar el RR del final
                                codigoTarjeta = telefonoRecibido.ToString();

                                //Buscamos el teléfono entre los de las personas
                                foreach (PAC_Persona p in dc.PAC_Personas)
                                {
                                    if (p.ACC_Persona != null)
                                    {
                                        int telefono;
                                        if (!string.IsNullOrEmpty(p.TelefonoFijo) && p.ACC_Persona.AccesoConTelefonoFijo)
                                        {
                                            if (Int32.TryParse(TransformarTelefono(p.TelefonoFijo), out telefono))
                                            {
                                                if (telefonoRecibido == telefono)
                                                {
                                                    idPersonaLocal = p.ID;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(p.TelefonoMovil) && p.ACC_Persona.AccesoConTelefonoMovil)
                                        {
                                            if (Int32.TryParse(TransformarTelefono(p.TelefonoMovil), out telefono))
                                            {
                                                if (telefonoRecibido == telefono)
                                                {
                                                    idPersonaLocal = p.ID;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(p.TelefonoAdicional) && p.ACC_Persona.AccesoConTelefonoAdicional)
                                        {
                                            if (Int32.TryParse(TransformarTelefono(p.TelefonoAdicional), out telefono))
                                            {
                                                if (telefonoRecibido == telefono)
                                                {
                                                    idPersonaLocal = p.ID;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(p.TelefonoTrabajo) && p.ACC_Persona.AccesoConTelefonoTrabajo)
                                        {
                                            if (Int32.TryParse(TransformarTelefono(p.TelefonoTrabajo), out telefono))
                                            {
                                                if (telefonoRecibido == telefono)
                                                {
                                                    idPersonaLocal = p.ID;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                modoIdentificacion = 3;
                            }
                            else if (codigoTarjeta.Length >= 10 && codigoTarjeta.Substring(8, 2) == "TT")
                            {
                                // TT codes keep their first eight characters and are matched
                                // against vehicle tags in one of three ways, chosen by their
                                // prefix.
                                codigoTarjeta = codigoTarjeta.Substring(0, 8);

                                if (codigoTarjeta.Substring(0, 4) == "0111")//Un TAG por la cabecera
                                {
                                    //Dejamos el TAG entero para buscar por el, y sino le quitamos 4 digitos para buscar solo por el TAG de 4 digitos
                                    if (Int32.Parse(codigoTarjeta.Substring(4, 4)) <= 500)
                                    {
                                        // With the 0111 prefix and a last-four value of 500 or
                                        // less, the four digits are tried first, and then the full
                                        // code with "00" put in front. For example "01110042"
                                        // tries "0042" and then "0001110042". The last four
                                        // characters must be decimal, because Int32.Parse throws
                                        // otherwise and the outer catch puts the controller into
                                        // the error state.
                                        string codigoTarjetaEntero = codigoTarjeta;//TAG con los 8 digitos
                                        //Le quitamos los 4 ultimos digitos
                                        codigoTarjeta = codigoTarjeta.Substring(4, 4);//Solo el codigo

                                        // The stored code is upper-cased and compared with the
                                        // four digits exactly.
                                        VREC_Persona_TAGVehiculo TAGVehiculo = dc.VREC_Persona_TAGVehiculos.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);
                                        if (TAGVehiculo != null)
                                        {
                                            idPersonaLocal = TAGVehiculo.IDPersona.Value;
                                        }
                                        else //Probamos con el código entero
                                        {
                                            //Ponemos que es entero con los dos ceros del prefijo
                                            codigoTarjeta = "00" + codigoTarjetaEntero;

                                            TAGVehiculo = dc.VREC_Persona_TAGVehiculos.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);
                                            if (TAGVehiculo != null)
                                            {
                                                idPersonaLocal = TAGVehiculo.IDPersona.Value;
                                            }
                                        }
                                    }
                                    else //Miramos el entero directamente
                                    {
                                        // Above 500, the eight characters are looked up exactly as
                                        // they stand.
                                        VREC_Persona_TAGVehiculo TAGVehiculo = dc.VREC_Persona_TAGVehiculos.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);

                                        if (TAGVehiculo != null)
                                        {
                                            idPersonaLocal = TAGVehiculo.IDPersona.Value;
                                        }
                                    }

                                }
                                else if (codigoTarjeta.Substring(0, 6) == "0D0673")//Es el formato específico de MIFARE
                                {
                                    //eliminamos el cero de delante
                                    codigoTarjeta = codigoTarjeta.Substring(1);
                                    // Dropping the first character leaves seven characters, which
                                    // must match a stored vehicle code exactly.
                                    VREC_Persona_TAGVehiculo TAGVehiculo = dc.VREC_Persona_TAGVehiculos.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);

                                    if (TAGVehiculo != null)
                                    {
                                        idPersonaLocal = TAGVehiculo.IDPersona.Value;
                                    }
                                }
                                else //Comportamiento "normal"
                                {
                                    // Any other TT code matches the first vehicle tag whose
                                    // upper-cased code ends with the eight characters, so a stored
                                    // code with a longer prefix still matches.
                                    VREC_Persona_TAGVehiculo TAGVehiculo = dc.VREC_Persona_TAGVehiculos.FirstOrDefault(r => r.Codigo.ToUpper().EndsWith(codigoTarjeta));

                                    if (TAGVehiculo != null)
                                    {
                                        idPersonaLocal = TAGVehiculo.IDPersona.Value;
                                    }
                                }

                                modoIdentificacion = 2;
                            }
                            else
                            {
                                // Only this branch fills infoAdicional, so special marks carry an
                                // employee number only for employee cards. modoIdentificacion
                                // stays 0 here, which GetModoIdentificacion turns into 1.
                                VREC_Persona_Tarjeta tarjetaEmpleado = dc.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo.ToUpper() == codigoTarjeta);

                                if (tarjetaEmpleado != null)
                                {
                                    infoAdicional = GetNumeroEmpleado(tarjetaEmpleado.IDPersona.Value);
                                    idPersonaLocal = tarjetaEmpleado.IDPersona.Value;
                                    idReferenciaRecursoPresencia = tarjetaEmpleado.IDRecurso;

                                }
                            }

                            // Checks whether the person is also a worker. When no person was found
                            // the ID is 0, so this looks for a worker with IDPersona 0. The flag
                            // decides whether a special reader gets a MAR_MarcaEspecial.
                            if (dc.TRA_Trabajadors.Count(x => x.IDPersona == idPersonaLocal) != 0)
                                existeTrabajadorPersona = true;

                            if (registrarEnLogPresenciaErroneo)
                            {
                                // Every row that reaches this point is counted in the block's
                                // download message, whatever its result.
                                marcasDescargadas += 1;
                                int modoResultado = reader.GetInt32(4);
                                modoResultado = reader.GetInt32(4);

                                // A continue inside the switch goes straight to the next reader
                                // row; cases 5 and 6 end with break, which reaches the same point.
                                // A result with no case stores nothing.
                                switch (modoResultado)
                                {
                                    case (int)TipoResultadosMarca.ERROR_DESCONOCIDO:

                                        Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Error en el procesamiento de un paso de tarjeta en concentrador");
                                        // Controller errors and unknown readers are only notified
                                        // and counted in marcasDescargadasRepetidas, which the
                                        // summary reports as errors.
                                        marcasDescargadasRepetidas += 1;
                                        continue;

                                    case (int)TipoResultadosMarca.TarjetaDesconocida_TarjeteroDesconocido:  //Lector de acceso

                                        Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta por un tarjetero desconocido en concentrador");
                                        marcasDescargadasRepetidas += 1;
                                        continue;

                                    case (int)TipoResultadosMarca.Presencia:

                                        // An unrecognised code on a presence result is counted as
                                        // an error and nothing is stored.
                                        if (idPersonaLocal == default(int))
                                        {
                                            marcasDescargadasRepetidas += 1;
                                        }
                                        else
                                        {
                                            bool esLectorEspecial = false;
                                            PREA_Fichaje fichaje = new PREA_Fichaje();
                                            // The person ID found above is stored as the punch's
                                            // worker.
                                            fichaje.IDTrabajador = idPersonaLocal;
                                            fichaje.Fecha = reader.GetDateTime(3);
                                            // The controller's IdTarjetero column is used directly
                                            // as the resource ID of the reader.
                                            fichaje.IDRecursoLector = reader.GetInt32(2);

                                            if (fichaje.IDRecursoLector != null)
                                            {

                                                //Si es un tarjetero válido
                                                if (!EsLectorValido(fichaje.IDRecursoLector.Value, out esLectorEspecial))
                                                {
                                                    Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta por un tarjetero de presencia desconocido");
                                                    marcasDescargadasRepetidas += 1;
                                                    continue;
                                                }


                                            }

                                            // The incident type comes from the reader's own
                                            // configuration, so punches on readers without a valid
                                            // action get null.
                                            fichaje.IDTipoIncidencia = GetTipoIncidenciaAsociadaLector(fichaje.IDRecursoLector.Value);

                                            // Normal readers get a PREA_Fichaje. Special readers
                                            // get a MAR_MarcaEspecial marked correct, but only
                                            // when the person is a worker; otherwise the punch is
                                            // counted and not stored.
                                            if (!esLectorEspecial)
                                            {
                                                dc.PREA_Fichajes.InsertOnSubmit(fichaje);
                                            }
                                            else if (existeTrabajadorPersona)
                                            {
                                                MAR_MarcaEspecial mar = new MAR_MarcaEspecial();
                                                mar.IDRecurso = fichaje.IDRecursoLector;
                                                mar.Fecha = fichaje.Fecha;
                                                mar.IDTrabajador = fichaje.IDTrabajador;
                                                mar.InformacionAdicional = infoAdicional;
                                                mar.Correcto = true;
                                                dc.MAR_MarcaEspecials.InsertOnSubmit(mar);
                                            }

                                            // Counted as a presence both when something is stored
                                            // and when a special reader had no worker to mark.
                                            resultadoMarca += 1;
                                        }

                                        continue; // pasamos al siguiente item

                                    case (int)TipoResultadosMarca.TarjetaDesconocida_TarjeteroDesconocido_2:  // Lector de presencia

                                        Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta desconocida por un tarjetero de presencia en concentrador");

                                        // Unknown cards on presence readers are only notified, yet
                                        // they are counted as presences in the summary.
                                        resultadoMarca += 1;
                                        continue;

                                    // Result 4 records a denied access: state 3 when the code
                                    // matched a person, and state 2 when it did not.
                                    case 4:
                                        {
                                            bool esLectorEspecial = false;
                                            ACC_Acceso acceso = new ACC_Acceso();
                                            acceso.IDPersona = null;
                                            acceso.IDTipoEstado = 2;

                                            if (idPersonaLocal != default(int))
                                            {
                                                acceso.IDPersona = idPersonaLocal;
                                                acceso.IDTipoEstado = 3;
                                            }

                                            acceso.Fecha = reader.GetDateTime(3);
                                            acceso.IDRecurso = reader.GetInt32(2);

                                            // An unknown reader drops the row as an error before
                                            // any identification or code is set.
                                            if (!EsLectorValido(acceso.IDRecurso.Value, out esLectorEspecial))
                                            {
                                                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta desconocida por un tarjetero de accesos desconocido");
                                                marcasDescargadasRepetidas += 1;
                                                continue;
                                            }

                                            acceso.IDTipoIdentificacion = GetModoIdentificacion(modoIdentificacion);
                                            // Codigo is the code after the rewriting above, for
                                            // example the decimal text for UU and RR codes, not
                                            // the raw value that was read.
                                            acceso.Codigo = codigoTarjeta;
                                            acceso.Permitido = false;

                                            // As with punches, special readers get a mark instead,
                                            // here with Correcto false, and only for workers.
                                            if (!esLectorEspecial)
                                            {
                                                dc.ACC_Accesos.InsertOnSubmit(acceso);
                                            }
                                            else if (existeTrabajadorPersona)
                                            {
                                                MAR_MarcaEspecial mar = new MAR_MarcaEspecial();
                                                mar.IDRecurso = acceso.IDRecurso;
                                                mar.Fecha = acceso.Fecha;
                                                mar.IDTrabajador = acceso.IDPersona;
                                                mar.InformacionAdicional = infoAdicional;
                                                mar.Correcto = false;
                                                dc.MAR_MarcaEspecials.InsertOnSubmit(mar);
                                            }

                                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta desconocida por un tarjetero de accesos en concentrador");

                                            // These denied accesses are counted with the errors,
                                            // not in accesosDescargados.
                                            marcasDescargadasRepetidas += 1;
                                        }
                                        continue;

                                    case 5:   //Durante el periodo de franquicia un código desconocido se marca como permitido
                                    case 6:

                                        // Results 5 and 6 share one record whose state and
                                        // permission come from reading column 4 again. Result 5
                                        // gives state 3, not permitted. Result 6 gives state 1 for
                                        // a known person or state 5 for an unknown one, and is
                                        // permitted.
                                        bool esLectorEspecialAccesoAcceso = false;
                                        ACC_Acceso accs = new ACC_Acceso();
                                        accs.IDPersona = null;

                                        if (idPersonaLocal != default(int))
                                            accs.IDPersona = idPersonaLocal;

                                        accs.Fecha = reader.GetDateTime(3);
                                        accs.IDRecurso = reader.GetInt32(2);

                                        // An unknown reader is notified and counted as an error,
                                        // and nothing is stored for the row.
                                        if (!EsLectorValido(accs.IDRecurso.Value, out esLectorEspecialAccesoAcceso))
                                        {
                                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Paso de tarjeta por un tarjetero de accesos desconocido");
                                            marcasDescargadasRepetidas += 1;
                                            continue;
                                        }

                                        accs.IDTipoIdentificacion = accs.IDTipoIdentificacion = GetModoIdentificacion(modoIdentificacion);
                                        accs.Codigo = codigoTarjeta;

                                        if (reader.GetInt32(4) == 4)
                                        {
                                            accs.IDTipoEstado = 2;
                                            accs.Permitido = false;
                                        }
                                        else if (reader.GetInt32(4) == 5)
                                        {
                                            accs.IDTipoEstado = 3;
                                            accs.Permitido = false;
                                        }
                                        else if (reader.GetInt32(4) == 6)
                                        {
                                            if (idPersonaLocal != default(int))
                                            {
                                                accs.IDTipoEstado = 1;
                                            }
                                            else
                                            {
                                                accs.IDTipoEstado = 5;
                                            }
                                            accs.Permitido = true;
                                        }


                                        // Special readers copy the access permission into the
                                        // mark's Correcto field.
                                        if (!esLectorEspecialAccesoAcceso)
                                        {
                                            dc.ACC_Accesos.InsertOnSubmit(accs);
                                        }
                                        else if (existeTrabajadorPersona)
                                        {
                                            MAR_MarcaEspecial mar = new MAR_MarcaEspecial();
                                            mar.IDRecurso = accs.IDRecurso;
                                            mar.Fecha = accs.Fecha;
                                            mar.IDTrabajador = accs.IDPersona;
                                            mar.InformacionAdicional = infoAdicional;
                                            mar.Correcto = accs.Permitido;
                                            dc.MAR_MarcaEspecials.InsertOnSubmit(mar);
                                        }
                                        // Only results 5 and 6 count as accesses in the summary.
                                        accesosDescargados += 1;
                                        break;
                                }
                            }

                        }
                        Concentrador.CerrarDataReader();
                        // The block's punches, accesses and marks are stored together, just before the
                        // block is deleted from the controller, so a row that throws leaves none of them
                        // stored to be inserted again on the next pass.
                        dc.SubmitChanges();

                        // The range shown is the block's first and last idPasoTarjeta; for example
                        // 500 rows from 1001 to 1500 give "Se han descargado 500 entre 1001 y
                        // 1500".
                        if (marcasDescargadas != 0)
                        {
                            //Hubo algo que descargar del general
                            mensaje = string.Format("Se han descargado {0} entre {1} y {2} marcas del concentrador", marcasDescargadas, inicioDescarga, finDescarga);
                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, mensaje);
                        }
                        else
                        {
                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "No hay marcas que descargar del concentrador");
                        }

                        // The arguments are passed as accesses, presences and errors but placed by
                        // index, so the message reads errors, presences, accesses.
                        if (accesosDescargados != 0 || resultadoMarca != 0 || marcasDescargadasRepetidas != 0)
                        {
                            //Hubo algo que descargar de errores ,presencias o accesos 
                            mensaje = string.Format("Se han descargado Errores {2} /Presencias {1} / Accesos {0} del concentrador", accesosDescargados, resultadoMarca, marcasDescargadasRepetidas);
                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, mensaje);
                        }


                        // Runs once per non-empty block, after SubmitChanges has succeeded. If
                        // SubmitChanges throws, the block stays on the controller and the outer
                        // catch switches the controller to the error state.
                        if (finDescarga != 0)
                        {
                            using (MySqlCommand deleteCmd = new MySqlCommand("DELETE FROM _PasoTarjeta WHERE idPasoTarjeta <= @finDescarga", Concentrador.SqlConexion))
                            {
                                deleteCmd.Parameters.AddWithValue("@finDescarga", finDescarga);
                                deleteCmd.ExecuteNonQuery();
                                mensaje = string.Format("Borrando la marcas de accesos y presencia descargadas anteriores a {0} (incluida) del concentrador", finDescarga);
                                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, mensaje);
                            }
                        }
                    }


                    #region Incidencias
                    // Only type 5 incidents are read; Parametro1 is parsed below as a hexadecimal
                    // tag code.
                    reader = Concentrador.GetDataReader("SELECT A.Parametro1 , A.Fecha FROM _Incidencia AS A WHERE A.Tipo = 5");
                    indice = 0;
                    while (reader.Read())
                    {
                        string codigoTAG = reader.GetString(0);
                        DateTime fecha = reader.GetDateTime(1);

                        try
                        {
                            // A parse, lookup or insert failure for one row is caught below, so a
                            // bad code only adds a notification and the remaining rows carry on.
                            uint codigo = uint.Parse(codigoTAG, System.Globalization.NumberStyles.HexNumber);
                            // Each incident row gets its own context, which is submitted right
                            // after its incident is created.
                            BDDataContext db = new BDDataContext();
                            REC_Recurso recursoTag = DarTag(db, codigo);

                            if (recursoTag != null)
                            {
                                //Creamos la nueva incidencia usando el procedimiento pasandole el recurso obtenido
                                db.REC_CrearNuevaIncidencia(fecha, recursoTag.ID, (int)Incidencia.BateriaBajaReceptor, Resources.EstadoDescargarMarcas_Codigo + " " + codigo.ToString("X6"));
                                db.SubmitChanges();
                            }
                        }
                        catch
                        {
                            mensaje = string.Format("Error descargando las incidencias de baja bateria ");
                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, mensaje);
                        }
                        // Counts every row read, including rows whose tag was unknown or that
                        // failed.
                        indice++;
                    }
                    Concentrador.CerrarDataReader();

                    // Deletes every type 5 row, including any that failed above, so those
                    // incidents are not read again.
                    using (MySqlCommand deleteCmd = new MySqlCommand("DELETE FROM _Incidencia WHERE Tipo = 5", Concentrador.SqlConexion))
                    {
                        deleteCmd.ExecuteNonQuery();
                    }

                    if (indice != 0)
                    {
                        mensaje = string.Format("Se han descargado {0} incidencias del concentrador", indice);
                        Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, mensaje);
                    }
                    #endregion

                    //Descargamos la información de los activos
                    if (!DescargarInformacionActivos())
                    {
                        // A failed asset download leaves FechaUltimaDescarga unchanged and goes to
                        // the error state; the punches and incidents already submitted stay
                        // stored.
                        Concentrador.CambiarEstadoError();
                        return;
                    }
                        

                    // Reached only when every stage has finished; the download time is set before
                    // the state changes.
                    Concentrador.FechaUltimaDescarga = DateTime.Now;
                    Concentrador.CambiarEstado();
                }

            }
            catch (Exception ex)
            {
                // Any uncaught exception, including one from a punch block, is logged with the
                // device IP and moves the controller to the error state. Blocks that were already
                // submitted and deleted stay that way.
                PGLog.LogError(String.Format("Salta una excepcion descargando información desde el dispositivo {0}", Concentrador.DireccionIP), ex);
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, String.Format("Salta una excepcion descargando información desde el dispositivo {0}", Concentrador.DireccionIP));
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, ex.Message);
                PGLog.LogError(String.Format("El dispositivo {0} pasará al modo error", Concentrador.DireccionIP), ex);
                Concentrador.CambiarEstadoError();
            }
        }

        /// <summary>
        /// Finds the resource of type TransmisioresDeAlarma, TrasmisoresTelemandoRoamAlert or PHONY
        /// whose DispositivoRoamAlert configuration has Codigo_UInt equal to the tag. The
        /// candidates are loaded with ToList because the match needs each resource's configuration,
        /// which LeerConfiguracion reads in memory. When none matches, a TagNoConfigurado incident
        /// with no resource is created and submitted in a separate context, and null is returned.
        /// </summary>
        private REC_Recurso DarTag(BDDataContext dc, uint tag)
        {
            var result = (from o in dc.REC_Recursos
                          where (o.IDTipoRecurso == (int)TiposRecursos.TransmisioresDeAlarma) || (o.IDTipoRecurso == (int)TiposRecursos.TrasmisoresTelemandoRoamAlert) || (o.IDTipoRecurso == (int)TiposRecursos.PHONY)
                          select o);
            REC_Recurso recursoTag = result.ToList().FirstOrDefault(x =>
            {
                DispositivoRoamAlert configuracion = x.LeerConfiguracion() as DispositivoRoamAlert;
                // Candidates with another configuration type never match.
                if (configuracion == null)
                    return false;
                return configuracion.Codigo_UInt == tag;
            });

            if (recursoTag == null)
            {
                using (BDDataContext dc2 = new BDDataContext())
                {
                    dc2.REC_CrearNuevaIncidencia(DateTime.Now, null, (int)Incidencia.TagNoConfigurado, Resources.EstadoDescargarMarcas_Codigo + " " + tag.ToString("X6"));
                    dc2.SubmitChanges();
                }
            }


            return recursoTag;
        }

        public override void Desactivar()
        {
            // Stamps FechaUltimaDescarga again when the state is left.
            Concentrador.FechaUltimaDescarga = DateTime.Now;
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se desactiva la descarga de marcas del concentrador");
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, ".............................................");
        }
    }
}
