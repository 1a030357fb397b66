/*
 * Rebuilds the hub's element graph in its MySQL tables from the reader resources stored in the
 * database, and also rewrites the bus or intercom configuration rows. Control runs in a fixed
 * order: clear the tables, call the three Concentrador initialisers, load the resources through
 * BDDataContext, then for each resource decode its configuration into shared locals before
 * inserting its elements, parameters and connections. After the resource loop, the input actions
 * and configuration rows for the hub's hardware version are written. Two pieces of state tie all
 * of this together: the running id Primaria and the list ListaPuntosAcceso, which lets readers,
 * keypads and actions share one access-point element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using MySql.Data.MySqlClient;

namespace Servicio_IntegracionMatrix
{
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Rebuilds the hub's local element graph from scratch. It wipes device state, connections,
        /// element parameters and elements, then recreates one chain per reader resource: a reader
        /// element, a relay output or shared access point, and the connections between them. Every
        /// new row id comes from the single counter Primaria, which starts at 1024 and is passed by
        /// ref to every Insertar helper. Any exception leaves the tables as far as they got, marks
        /// the hub unconfigured and moves it to the error state.
        /// </summary>
        private void RehacerConfiguracionMatrix()
        {
            // The deletes sit inside the same try as the inserts. The first command that throws
            // skips every later statement and goes straight to the catch at the end, which leaves
            // the tables partly cleared or partly rebuilt.
            try
            {
                // cadena holds the SQL text of whichever statement runs next. It is reused for
                // every command and echoed to the console after most inserts, so the console shows
                // each statement in the order it ran.
                string cadena = "";
                // The event is sent before any table is touched. A log therefore shows that the
                // rebuild started even when the very first delete throws.
                Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se rehace la configuracion del concentrador");

                // Every command below runs on this one connection from the hub object. The method
                // never opens or closes it, so it has to be open already, or the first
                // ExecuteNonQuery throws and control goes to the catch.
                MySqlConnection cnConsulta = Concentrador.SqlConexion;
                // The tables are cleared children first: device state, connections, element
                // parameters, then the elements they refer to. Reordering these deletes could
                // leave rows pointing at elements that no longer exist.
                cadena = "DELETE FROM _EstadoDispositivo";
                // Each command is disposed as soon as it has run. The connection it used stays
                // open, so the next statement can run on it straight away.
                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                {
                    // The row count that ExecuteNonQuery returns is ignored. Deleting from an
                    // empty table is not an error, and the rebuild carries on.
                    command.ExecuteNonQuery();
                }

                // Connections name both an origin and a destination element, so they are cleared
                // before the elements they point at.
                cadena = "DELETE FROM _ConexionElementos";
                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                {
                    command.ExecuteNonQuery();
                }
                // Element parameters are keyed by element id, so they are removed before _Elemento
                // and none are left attached to a deleted id.
                cadena = "DELETE FROM _ParametroElemento";
                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                {
                    command.ExecuteNonQuery();
                }

                // Once this delete has run, _Elemento holds no rows from an earlier build. Ids can
                // then be handed out again from the fixed start value of Primaria.
                cadena = "DELETE FROM _Elemento";
                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                {
                    command.ExecuteNonQuery();
                }

                // Only the bus-type parameters (2001 to 2004), the intercom parameters (7000 to
                // 7005) and parameter 0 are removed. These are exactly the keys this method writes
                // again further down, so the other configuration rows survive a rebuild.
                cadena = "DELETE FROM _Configuracion WHERE " +
                            "(IdParametro >= 2001 " +
                            "AND IdParametro <= 2004) OR " +
                            "( IdParametro >= 7000 " +
                            "AND IdParametro <= 7005) OR " +
                            "( IdParametro = 0) ";

                // The ranges are literals in the SQL text. If the method ever writes a new
                // configuration key, this WHERE clause has to list it too, or a second rebuild
                // inserts a duplicate row for that key.
                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                {
                    command.ExecuteNonQuery();
                }

                // These calls run after the deletes and before any reader is inserted. Whatever
                // they create occupies the tables before the per-resource rows are added.
                Concentrador.InicialializarElementos();
                // The initialisers run between the deletes and the per-resource inserts. Whatever
                // they insert is in place before the first reader gets its ids from Primaria.
                Concentrador.InicialializarParametros();
                Concentrador.InicialializarConexiones();

                // Every lookup that follows goes through this context: the resource list, the
                // access-point and keypad checks inside the loop, and the hub record read again
                // for each hardware version. They all have to finish before the using block
                // disposes it.
                using (BDDataContext dc = new BDDataContext())
                {
                    // Only resources whose parent is this hub and whose type is one of the listed
                    // reader or keypad kinds are loaded. The query is materialised with ToList so
                    // the hub's own record can be appended to it below.
                    List<REC_Recurso> ListRecursos = dc.REC_Recursos.Where(r =>
                        (r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorActivos
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorAccesos
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0126
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0010
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaUDL500
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0361
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0340
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.Teclado
                        || r.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaRCRD)
                        && r.IDRecursoPadre == Concentrador.Identificador).ToList();


                    /* para añadir en modelo IP insertamos el concentrador como lector de accesos de exterior para crear el
                     * punto de acceso asociado, tb se lee desde la base de datos de matrix */
                    if (Concentrador.VersionHardware == 1)
                    {
                        // On hardware version 1 the hub's own record is added to the reader list,
                        // so its access point is built like any other reader's. If the record is
                        // missing, only an event is logged and the rebuild goes on without it.
                        REC_Recurso rec = dc.REC_Recursos.FirstOrDefault(x => x.ID == Concentrador.Identificador);
                        // Without this null check a null entry would join the list, and the loop
                        // would throw on its NSerie as soon as it reached it.
                        if (rec != null)
                        {
                            // Because the record is appended after ToList, the hub is processed
                            // last. Its chain can therefore reuse an access-point element that an
                            // earlier reader already put into ListaPuntosAcceso.
                            ListRecursos.Add(rec);
                        }
                        else
                        {
                            // This is sent as an event, not an error, and the hub is not marked
                            // unconfigured. The rebuild simply ends up with no chain for the hub's
                            // own record.
                            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "No se puede cargar desde la base de datos la información del propio concentradror");
                        }
                    }

                    // These variables are declared outside the loop and several of them are not
                    // reset on each pass. NSerieModuloESExt, TipoInfo, NumeroPulsos, the pulse
                    // durations, calendarioExterior, CalendarioAperturaUCR and InvertirPolaridad
                    // can therefore carry a value over from the previous resource into any branch
                    // that does not assign them.
                    int IdLectorAccesos = 1;
                    // NSerieSalida is set from the current resource at the top of every pass. It
                    // is the serial stored on the reader elements and the value written as order
                    // 26 of the incident element.
                    string NSerieSalida;
                    // NSerieModuloESExt is the module serial handed to InsertarControlSalida for a
                    // relay output. The UCR, call and code outputs and the input actions overwrite
                    // it again for their own outputs, so it always holds the value of whichever
                    // output was built last.
                    string NSerieModuloESExt = "";
                    // TipoInfo is the output number on that module. It is 1 or 2 for most readers
                    // and up to 4 for NX0346. It is passed to InsertarControlSalida and is also
                    // written as order 1 of a plain action output element.
                    int TipoInfo = 0;
                    // DuracionON and DuracionOFF are the pulse on and off times handed to
                    // InsertarControlSalida. Each relay path assigns them from its own
                    // configuration before the call.
                    double DuracionON = 0;
                    double DuracionOFF = 0;
                    // NumeroPulsos is the pulse count for the same relay output. The access-point
                    // path does not touch it, because the access point uses its own cycle count
                    // instead.
                    int NumeroPulsos = 0;
                    // The incident serial and output are both reset at the start of each resource.
                    // Only a reader whose configuration sets both gets an incident element.
                    string NSerieModuloESIncidencia = "";
                    int SalidaModuloIncidencia = 0;
                    // calendarioExterior is the opening calendar passed to InsertarLectorAccesos.
                    // Every opening branch assigns it, from the reader on the relay path or from
                    // the access point otherwise, before the reader element is inserted.
                    int calendarioExterior = 0;
                    // CalendarioAperturaUCR is assigned only in the opening NX0010 case and read
                    // only in the NX0010 UCR block. That block runs only for an opening NX0010, so
                    // the value it reads always belongs to the current reader.
                    int CalendarioAperturaUCR = 0;
                    // Primaria is the single running id for elements, parameters, connections and
                    // configuration rows. Every insert takes the current value and then increments
                    // it, so with a start of 1024 the first reader element gets 1024 and the next
                    // row gets 1025.
                    int Primaria = 1024;
                    // InvertirPolaridad is assigned only in the opening NX0126 branch. It is read
                    // only when NX0126 order 11 is written.
                    bool InvertirPolaridad = false;
                    // The default of 1 is the antenna kind passed for readers whose branch sets
                    // none: LectorAccesos, NX0126, NX0346 and the NX0120 family.
                    int AntenaRFID = 1;

                    // When UsarPuntoAcceso is true, the primary output goes to a shared
                    // access-point element found or created through ListaPuntosAcceso instead of a
                    // relay output element of its own.
                    bool UsarPuntoAcceso = false;
                    // After any branch, PuntoAccesoRecurso is non-null exactly when
                    // UsarPuntoAcceso is true, because the flag is computed from this lookup. The
                    // access-point path reads its ID and configuration without checking for null
                    // again.
                    REC_Recurso PuntoAccesoRecurso = null;
                    // idPuntoAcceso is handed to InsertarElementosSeguridad together with the new
                    // access-point element. The UCR, call and code blocks reassign it for their
                    // own access points, so after those blocks it no longer holds the main
                    // reader's id.
                    int idPuntoAcceso = 0;

                    // This value is overwritten to false at the start of each resource. The
                    // initial true is therefore never read inside the loop.
                    bool EsLectorGeneral = true;

                    // This list remembers which access-point resources already have an element,
                    // mapping the resource id to its element id. A door shared by several readers,
                    // keypads or actions gets exactly one access-point element plus its security
                    // elements, and later users only add connections to it.
                    List<TransPuntoAcceso> ListaPuntosAcceso = new List<TransPuntoAcceso>();


                    // Ids come from Primaria in the order this loop visits the resources. A
                    // different query order, or an extra resource, shifts every id generated after
                    // it.
                    foreach (REC_Recurso rec in ListRecursos)
                    {

                        // These fields are reset for every resource so that one reader's incident
                        // output or access-point choice does not leak into the next reader.
                        AntenaRFID = 1;
                        IdLectorAccesos = 1;
                        NSerieModuloESIncidencia = "";
                        SalidaModuloIncidencia = 0;
                        UsarPuntoAcceso = false;
                        PuntoAccesoRecurso = null;
                        // Resetting idPuntoAcceso here keeps a previous reader's access-point id
                        // from reaching InsertarElementosSeguridad for a reader that uses a relay
                        // output.
                        idPuntoAcceso = 0;


                        // The serial is taken before the type branches. A keypad that is skipped
                        // further down has still set it, although nothing uses it in that case.
                        NSerieSalida = rec.NSerie;
                        // The as-cast yields null when the stored configuration object is not a
                        // ConfiguracionRecursoXML. Each type branch then casts configuracion again
                        // to its own concrete class.
                        ConfiguracionRecursoXML configuracion = ExtensionBD.LeerConfiguracion(rec) as ConfiguracionRecursoXML;

                        // Secondary-output state is declared inside the loop body, so it always
                        // starts empty for each resource.
                        bool HaySalidaSecundaria = false;
                        string NSerieModuloESExtSecundaria = "";
                        int SalidaModuloExtSecundaria = 0;
                        double DuracionONSecundario = 0;
                        double DuracionOFFSecundario = 0;
                        int NumeroPulsosNSerieModuloSecundaria = 0;
                        // The secondary flag follows the same rule as the primary one: it becomes
                        // true only when the secondary id passes GetPuntoAcceso and a resource of
                        // type PuntoAcceso exists with that id.
                        bool UsarPuntoAccesoSecundaria = false;
                        REC_Recurso PuntoAccesoSecundarioRecurso = null;
                        // idPuntoAccesoSecundario is the id handed to InsertarElementosSeguridad
                        // when the secondary access-point element is first created.
                        int idPuntoAccesoSecundario = 0;

                        // Clearing the flag before the branches means only a log-only reader
                        // marked EsLectorEspecial can set it. Parameter 36 therefore reflects the
                        // current resource alone.
                        EsLectorGeneral = false;


                        // IdLectorAccesos selects the element shape created further down. 0 means
                        // a reader with an access output, 1 means a reader that only logs
                        // movements, and 2 means an asset reader. It defaults to 1 for each
                        // resource.
                        if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorAccesos)
                        {
                            // This is a direct cast, so a stored configuration of another type
                            // throws InvalidCastException. That exception aborts the whole rebuild
                            // through the outer catch.
                            NX0125_En_NX0410 en = (NX0125_En_NX0410)configuracion;


                            // Acceso and Acceso_y_ajustar_calendario are handled the same way
                            // here. Any action other than these two and Solo_guardar_movimiento
                            // leaves IdLectorAccesos at 1 and EsLectorGeneral at false, so the
                            // reader is stored as a plain log-only element.
                            if (en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso || en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario)
                            {
                                // With IdLectorAccesos at 0, the block after the branches builds
                                // the reader element, its primary output and, when configured, the
                                // secondary output.
                                IdLectorAccesos = 0;

                                // The access point is used only when all three checks pass: the
                                // flag is set, GetPuntoAcceso finds a configuration for the id,
                                // and a resource of type PuntoAcceso with that id exists. In every
                                // other case the reader falls back to its own relay settings.
                                if (en.UsarPuntoAcceso == true)
                                {
                                    // A missing access-point id becomes 0 here. The lookup then
                                    // decides whether anything is used at all.
                                    idPuntoAcceso = en.PuntoAcceso ?? 0;
                                    // Here GetPuntoAcceso only decides whether the id is usable,
                                    // and the configuration it returns is not kept. If the
                                    // resource lookup succeeds, the access-point configuration is
                                    // read again from that resource below.
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        // The type filter means an id that belongs to some other
                                        // kind of resource is not taken as an access point. The
                                        // reader then falls back to its relay output.
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                // This is false both when the flag is off and when either lookup
                                // failed. A reader set to use an access point that no longer
                                // exists therefore drives its own relay settings instead.
                                if (UsarPuntoAcceso == false)
                                {
                                    // With the internal relay enabled, the output module is the
                                    // reader itself, identified by its own serial, and output 1 is
                                    // used.
                                    if (en.ActivarReleInterno == true)
                                    {
                                        NSerieModuloESExt = rec.NSerie;
                                        TipoInfo = 1;
                                    }
                                    else
                                    {
                                        // The external module serial is copied as configured, even
                                        // if it is null. Any handling of a missing serial is left
                                        // to InsertarControlSalida.
                                        NSerieModuloESExt = en.NSerieModuloES;
                                        // Only K1 maps to output 1. Every other SalidaModulo value
                                        // maps to output 2.
                                        if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                        {
                                            TipoInfo = 1;
                                        }
                                        else
                                        {
                                            TipoInfo = 2;
                                        }
                                    }

                                    // These casts unbox nullable values, so a null pulse count or
                                    // duration in the configuration throws and aborts the rebuild.
                                    NumeroPulsos = (int)en.NumeroPulsos;
                                    DuracionON = (double)en.DuracionPulsoON;
                                    DuracionOFF = (double)en.DuracionPulsoOFF;
                                    // The calendar is cleared before it is read, so a reader with
                                    // no calendar of its own gets 0 and not the previous reader's
                                    // value.
                                    calendarioExterior = 0;
                                    if (en.CalendarioApertura != null)
                                    {
                                        // A configured calendar is passed unchanged as the
                                        // calendar of the reader element.
                                        calendarioExterior = en.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    // When an access point is used, the reader's opening calendar
                                    // comes from the access point's configuration, not from the
                                    // reader's own. A null calendar there becomes 0.
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    // Only the access point's calendar is read here. Its module,
                                    // output and pulse settings are read later, and only if the
                                    // access-point element has not been created yet.
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }

                            }
                            else if (en.Accion == NX0120_En_NX0410.AccionTarjeta.Solo_guardar_movimiento)
                            {
                                // IdLectorAccesos is already 1 from the reset. Setting it again
                                // keeps this branch independent of that reset.
                                IdLectorAccesos = 1;
                                // Log-only readers store whether they are a special reader, and
                                // that value is later written as parameter 36.
                                EsLectorGeneral = en.EsLectorEspecial;
                            }

                            // Incident output fields are taken regardless of the card action. An
                            // incident element is created further down only when both the serial
                            // and the output are set.
                            if (en.NSerieModuloESIncidencia != null)
                            {
                                // A null serial in the configuration leaves the empty value set at
                                // the top of the pass, so no incident element is built from this
                                // field.
                                NSerieModuloESIncidencia = en.NSerieModuloESIncidencia;
                            }
                            if (en.SalidaIncidencia != null)
                            {
                                // The enum is compared only against K1. For example, a K1 incident
                                // output gives 1 and any other configured value gives 2.
                                if (en.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.K1)
                                {
                                    SalidaModuloIncidencia = 1;
                                }
                                else
                                {
                                    SalidaModuloIncidencia = 2;
                                }
                            }

                            // A secondary output exists if a secondary module serial is configured
                            // or a secondary access-point id is present. For this reader type it
                            // is built only when the action opens the door.
                            HaySalidaSecundaria = string.IsNullOrEmpty(en.NSerieModuloESSecundario) == false || en.PuntoAccesoSecundario != null;

                            // For a log-only LectorAccesos, HaySalidaSecundaria can still be true.
                            // It is read only inside the opening block after the branches, though,
                            // so no secondary output is built.
                            if (HaySalidaSecundaria == true && (en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso || en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario))
                            {

                                if (en.UsarPuntoAccesoSecundario == true)
                                {
                                    // A missing secondary id becomes 0. The lookups that follow
                                    // then decide whether it is used.
                                    idPuntoAccesoSecundario = en.PuntoAccesoSecundario ?? 0;
                                    if (GetPuntoAcceso(idPuntoAccesoSecundario) != null)
                                    {
                                        PuntoAccesoSecundarioRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAccesoSecundario && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAccesoSecundaria = (PuntoAccesoSecundarioRecurso != null);
                                    }
                                }
                                // This relay path also runs when only a secondary access-point id
                                // is set and the flag is off or a lookup fails. The secondary
                                // serial is then taken as configured, whatever it holds.
                                if (UsarPuntoAccesoSecundaria == false)
                                {
                                    // The secondary internal relay always uses output 1 on the
                                    // reader's own serial.
                                    if (en.ActivarReleInternoSecundario == true)
                                    {
                                        NSerieModuloESExtSecundaria = rec.NSerie;
                                        SalidaModuloExtSecundaria = 1;
                                    }
                                    else
                                    {
                                        // Unlike the internal-relay case, the external secondary
                                        // output follows SalidaModuloCASecundario: K1 gives output
                                        // 1 and any other value gives 2.
                                        NSerieModuloESExtSecundaria = en.NSerieModuloESSecundario;
                                        if (en.SalidaModuloCASecundario == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                        {
                                            SalidaModuloExtSecundaria = 1;
                                        }
                                        else
                                        {
                                            SalidaModuloExtSecundaria = 2;
                                        }
                                    }
                                    // These casts also throw when the secondary pulse values are
                                    // null.
                                    NumeroPulsosNSerieModuloSecundaria = (int)en.NumeroPulsosSecundario;
                                    // The secondary pulse values are read only on the relay path.
                                    // The access-point path leaves them at 0, and
                                    // InsertarControlSalida never receives them in that case.
                                    DuracionONSecundario = (double)en.DuracionPulsoONSecundario;
                                    DuracionOFFSecundario = (double)en.DuracionPulsoOFFSecundario;
                                }
                            }
                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.Teclado)
                        {
                            // With another configuration type the as-cast yields null. Reading
                            // FuncionalidadAccesosPIN on the next line then throws, and the
                            // rebuild ends in the catch.
                            Teclado teclado = configuracion as Teclado;
                            // Keypads are handled here only when they do PIN access alone. A
                            // keypad that also works as a card reader or does dialling is skipped.
                            // Such a keypad may instead be picked up further down as the input of
                            // the reader it is associated with.
                            if (!teclado.FuncionalidadAccesosPIN || teclado.FuncionalidadAccesosTarjetero || teclado.FuncionalidadMarcacion)
                            {
                                // This continue comes before the reader id is reserved, so a
                                // skipped keypad does not advance Primaria at all.
                                continue;
                            }

                            // The keypad goes straight to its access point through two
                            // connections: positions 1 to 1, and 4 to 2. Continue then skips the
                            // generic reader element, the incident element and the parameters
                            // below.
                            // A keypad with no access point configured has nothing to connect to.
                            if (teclado.PuntoAcceso == null)
                            {
                                continue;
                            }
                            // The keypad element is created first and its id is taken from
                            // Primaria through the ref argument. The access-point element, if it
                            // is new, gets the ids that follow.
                            int idTeclado = InsertarTeclado(NSerieSalida, teclado, ref Primaria);
                            // The null case has already hit continue, so this cast always reads a
                            // present id.
                            idPuntoAcceso = (int)teclado.PuntoAcceso;
                            // ComprobarPuntoAcceso shares ListaPuntosAcceso with the readers, so a
                            // keypad and a reader on the same door connect to a single
                            // access-point element.
                            int PuntoAccesoElement = ComprobarPuntoAcceso(ListaPuntosAcceso, idPuntoAcceso, ref Primaria);

                            // Both of the keypad's links go to the access-point element. A reader
                            // on an access point gets only the 1-to-1 link, and the 4-to-2 link is
                            // used only toward a relay output.
                            InsertarConexion(idTeclado, PuntoAccesoElement, 1, 1, ref Primaria);
                            InsertarConexion(idTeclado, PuntoAccesoElement, 4, 2, ref Primaria);
                            // Because of this continue, a PIN keypad never gets a reserved reader
                            // id, parameter 12, an incident element or any of the type-specific
                            // parameters below.
                            continue;

                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0126)
                        {
                            // NX0126 follows the LectorAccesos branch step for step, except that
                            // it has no secondary output and it also records the output polarity.
                            NX0126_En_NX0410 en = (NX0126_En_NX0410)configuracion;

                            // The same two opening actions are recognised as for LectorAccesos.
                            // Any other action leaves the resource as a log-only reader.
                            if (en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso || en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario)
                            {
                                // Polarity is kept only for opening readers. It is written as
                                // parameter 11 once the element exists.
                                InvertirPolaridad = en.InvertirPolaridadSalida;
                                IdLectorAccesos = 0;

                                if (en.UsarPuntoAcceso == true)
                                {
                                    // A missing access-point id becomes 0 and is then rejected or
                                    // accepted by the same two lookups used for the other readers.
                                    idPuntoAcceso = en.PuntoAcceso ?? 0;
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                // As in the LectorAccesos branch, this relay path runs whenever
                                // the access point is not used, whether because the flag is off or
                                // because a lookup failed.
                                if (UsarPuntoAcceso == false)
                                {
                                    if (en.ActivarReleInterno == true)
                                    {
                                        NSerieModuloESExt = rec.NSerie;
                                        TipoInfo = 1;
                                    }
                                    else
                                    {
                                        NSerieModuloESExt = en.NSerieModuloES;
                                        if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                        {
                                            TipoInfo = 1;
                                        }
                                        else
                                        {
                                            TipoInfo = 2;
                                        }
                                    }

                                    // These nullable casts read the reader's own pulse settings,
                                    // so an NX0126 on the relay path needs all three values set or
                                    // the rebuild ends here.
                                    NumeroPulsos = (int)en.NumeroPulsos;
                                    DuracionON = (double)en.DuracionPulsoON;
                                    DuracionOFF = (double)en.DuracionPulsoOFF;
                                    calendarioExterior = 0;
                                    if (en.CalendarioApertura != null)
                                    {
                                        calendarioExterior = en.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    // On the access-point path only the calendar is taken from the
                                    // access point, and the relay variables keep whatever they
                                    // held before.
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }
                            }
                            else if (en.Accion == NX0120_En_NX0410.AccionTarjeta.Solo_guardar_movimiento)
                            {
                                IdLectorAccesos = 1;
                                EsLectorGeneral = en.EsLectorEspecial;
                            }

                            // The incident fields are read whatever the action is, so even a
                            // log-only NX0126 can get an incident element.
                            if (en.NSerieModuloESIncidencia != null)
                            {
                                NSerieModuloESIncidencia = en.NSerieModuloESIncidencia;
                            }
                            if (en.SalidaIncidencia != null)
                            {
                                if (en.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.K1)
                                {
                                    SalidaModuloIncidencia = 1;
                                }
                                else
                                {
                                    SalidaModuloIncidencia = 2;
                                }
                            }
                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaRCRD)
                        {
                            // An RCRD antenna acts as an access reader only in card-reading mode.
                            // In any other mode IdLectorAccesos stays 1 and it is stored as a
                            // movement-logging reader.
                            AntenaRCRD antena = (AntenaRCRD)configuracion;
                            // An antenna in any other mode keeps IdLectorAccesos at 1 and
                            // AntenaRFID at 1. Its incident fields are never read, so it gets no
                            // incident element.
                            if (antena.Funcionalidad == AntenaRCRD.FuncionalidadAntena.Lectura_tarjetas)
                            {
                                IdLectorAccesos = 0;
                                // This value is passed to InsertarLectorAccesos as the antenna
                                // kind.
                                AntenaRFID = 40;
                                // The access-point choice uses the same two checks as the card
                                // readers: GetPuntoAcceso must return a configuration and a
                                // PuntoAcceso resource with that id must exist.
                                if (antena.UsarPuntoAcceso == true)
                                {
                                    idPuntoAcceso = antena.PuntoAcceso ?? 0;
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                // Unlike the card readers, RCRD and UDL500 antennas have no
                                // internal-relay option. Without an access point they always take
                                // the external module serial.
                                if (UsarPuntoAcceso == false)
                                {
                                    // The module serial and output come straight from the
                                    // antenna's configuration. K1 maps to output 1 and every other
                                    // value to output 2.
                                    NSerieModuloESExt = antena.NSerieModuloES;
                                    if (antena.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        TipoInfo = 1;
                                    }
                                    else
                                    {
                                        TipoInfo = 2;
                                    }
                                    // .Value throws InvalidOperationException when the pulse count
                                    // is null.
                                    NumeroPulsos = antena.NumeroPulsos.Value;
                                    DuracionON = (double)antena.DuracionPulsoON;
                                    DuracionOFF = (double)antena.DuracionPulsoOFF;
                                    calendarioExterior = 0;
                                    if (antena.CalendarioApertura != null)
                                    {
                                        // A configured calendar replaces the 0 set just above.
                                        // Otherwise the antenna's reader element gets calendar 0.
                                        calendarioExterior = antena.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    // As for the readers, only the calendar is taken from the
                                    // access point at this stage.
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }
                            }
                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaUDL500)
                        {
                            Antena_UDL500 Antena_UDL500 = (Antena_UDL500)configuracion;
                            // Unlike an RCRD antenna, a UDL500 outside card-reading mode is not
                            // stored as a log-only reader. It becomes an asset reader in the else
                            // branch below.
                            if (Antena_UDL500.Funcionalidad == Antena_UDL500.FuncionalidadAntena.Lectura_tarjetas)
                            {
                                // The RC model overrides the default UDL500 antenna kind.
                                AntenaRFID = 15; // UDL500
                                // The model is checked after the default is set, so any model
                                // other than UDL500RC keeps 15.
                                if(Antena_UDL500.Modelo == Antena_UDL500.TModelo.UDL500RC)
                                {
                                    AntenaRFID = 17; // UDL500 RC
                                }
                                IdLectorAccesos = 0;
                                // From here on the UDL500 card-reading path matches the RCRD one,
                                // apart from the antenna kind and the incident fields read below.
                                if (Antena_UDL500.UsarPuntoAcceso == true)
                                {
                                    idPuntoAcceso = Antena_UDL500.PuntoAcceso ?? 0;
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                if (UsarPuntoAcceso == false)
                                {
                                    NSerieModuloESExt = Antena_UDL500.NSerieModuloES;
                                    if (Antena_UDL500.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        TipoInfo = 1;
                                    }
                                    else
                                    {
                                        TipoInfo = 2;
                                    }
                                    // The pulse count goes through .Value, while the durations are
                                    // cast. Either way a missing value throws and the rebuild
                                    // ends.
                                    NumeroPulsos = Antena_UDL500.NumeroPulsos.Value;
                                    DuracionON = (double)Antena_UDL500.DuracionPulsoON;
                                    DuracionOFF = (double)Antena_UDL500.DuracionPulsoOFF;

                                    calendarioExterior = 0;
                                    if (Antena_UDL500.CalendarioApertura != null)
                                    {
                                        calendarioExterior = Antena_UDL500.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    // Only the calendar is taken from the access point here. The
                                    // access-point element itself is built, or reused, after the
                                    // branches.
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }

                                // The incident fields are read only in card-reading mode, so an
                                // asset-reading UDL500 never gets an incident element.
                                if (Antena_UDL500.NSerieModuloESIncidencia != null)
                                {
                                    NSerieModuloESIncidencia = Antena_UDL500.NSerieModuloESIncidencia;
                                }
                                if (Antena_UDL500.SalidaIncidencia != null)
                                {
                                    if (Antena_UDL500.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        SalidaModuloIncidencia = 1;
                                    }
                                    else
                                    {
                                        SalidaModuloIncidencia = 2;
                                    }
                                }
                            }
                            else
                            {
                                // A UDL500 that is not reading cards becomes an asset reader
                                // (IdLectorAccesos 2). It uses 17, or 18 for the USB model.
                                IdLectorAccesos = 2;
                                // IdLectorAccesos 2 skips the output block entirely. The element
                                // is created by InsertarLectorActivos with this antenna kind and
                                // has no connections.
                                AntenaRFID = 17;
                                if (Antena_UDL500.Modelo == Antena_UDL500.TModelo.UDL500USB)
                                {
                                    AntenaRFID = 18; // UDL500 USB
                                }

                            }
                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0361)
                        {
                            // The direct cast means an NX0361 resource whose stored configuration
                            // is of another class ends the rebuild. Its extra parameters are
                            // written only after its element exists.
                            NX0361 lector = (NX0361)configuracion;
                            // An NX0361 is always an opening reader, whatever its configuration.
                            IdLectorAccesos = 0;
                            AntenaRFID = 16;

                            if (lector.UsarPuntoAcceso == true)
                            {
                                // A missing access-point id becomes 0 and is then checked by the
                                // same two lookups as for the other readers.
                                idPuntoAcceso = lector.PuntoAcceso ?? 0;
                                if (GetPuntoAcceso(idPuntoAcceso) != null)
                                {
                                    PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                    UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                }
                            }
                            if (UsarPuntoAcceso == false)
                            {
                                // NX0361 has no internal-relay flag for its primary output, so the
                                // configured module serial is always used.
                                NSerieModuloESExt = lector.NSerieModuloES;
                                if (lector.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                {
                                    TipoInfo = 1;
                                }
                                else
                                {
                                    TipoInfo = 2;
                                }

                                // These casts read the reader's own pulse settings and throw when
                                // one of them is missing.
                                NumeroPulsos = (int)lector.NumeroPulsos;
                                DuracionON = (double)lector.DuracionPulsoON;
                                DuracionOFF = (double)lector.DuracionPulsoOFF;
                                // The antenna kind 16 is set for both the relay and the
                                // access-point paths.
                                AntenaRFID = 16;
                                calendarioExterior = 0;
                                if (lector.CalendarioApertura != null)
                                {
                                    calendarioExterior = lector.CalendarioApertura.Value;
                                }
                            }
                            else
                            {
                                PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                // With an access point, the reader's calendar comes from that
                                // access point, and a null calendar there gives 0.
                                calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                            }

                            // The incident fields are read on both output paths, so an NX0361
                            // using an access point can still get an incident element.
                            if (lector.NSerieModuloESIncidencia != null)
                            {
                                NSerieModuloESIncidencia = lector.NSerieModuloESIncidencia;
                            }
                            if (lector.SalidaIncidencia != null)
                            {
                                if (lector.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.K1)
                                {
                                    SalidaModuloIncidencia = 1;
                                }
                                else
                                {
                                    SalidaModuloIncidencia = 2;
                                }
                            }

                            //Hay que crear los elementos de la segunda salida
                            HaySalidaSecundaria = string.IsNullOrEmpty(lector.NSerieModuloESSecundario) == false || lector.PuntoAccesoSecundario != null;

                            // For NX0361 the secondary output does not depend on a card action. It
                            // also has no internal-relay option.
                            if (HaySalidaSecundaria == true)
                            {
                                // The secondary access point is tried only when its own flag is
                                // set. Otherwise the relay path below is used.
                                if (lector.UsarPuntoAccesoSecundario == true)
                                {
                                    idPuntoAccesoSecundario = lector.PuntoAccesoSecundario ?? 0;
                                    if (GetPuntoAcceso(idPuntoAccesoSecundario) != null)
                                    {
                                        PuntoAccesoSecundarioRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAccesoSecundario && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAccesoSecundaria = (PuntoAccesoSecundarioRecurso != null);
                                    }
                                }
                                if (UsarPuntoAccesoSecundaria == false)
                                {
                                    // If only a secondary access-point id was set and it was not
                                    // usable, this assigns the secondary serial as configured,
                                    // even if it is empty, and still builds a relay output.
                                    NSerieModuloESExtSecundaria = lector.NSerieModuloESSecundario;
                                    if (lector.SalidaModuloCASecundario == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        SalidaModuloExtSecundaria = 1;
                                    }
                                    else
                                    {
                                        SalidaModuloExtSecundaria = 2;
                                    }
                                    // The secondary pulse values are read only on this relay path,
                                    // and a missing one throws.
                                    NumeroPulsosNSerieModuloSecundaria = (int)lector.NumeroPulsosSecundario;
                                    DuracionONSecundario = (double)lector.DuracionPulsoONSecundario;
                                    DuracionOFFSecundario = (double)lector.DuracionPulsoOFFSecundario;
                                }
                            }
                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0346)
                        {
                            // NX0346 is not among the types loaded by the query, but the hub's own
                            // record is appended on hardware version 1. That record is expected to
                            // carry an NX0346 configuration, and this cast and the branch below
                            // depend on it.
                            NX0346 en = (NX0346)configuracion;

                            // NX0346 has its own AccionTarjeta enum, so the two opening values are
                            // compared against that type and not against the NX0120_En_NX0410 one.
                            if (en.Accion == PAComun.ConfiguracionRecursosXML.NX0346.AccionTarjeta.Acceso || en.Accion == PAComun.ConfiguracionRecursosXML.NX0346.AccionTarjeta.Acceso_y_ajustar_calendario)
                            {
                                IdLectorAccesos = 0;

                                if (en.UsarPuntoAcceso == true)
                                {
                                    idPuntoAcceso = en.PuntoAcceso ?? 0;
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                if (UsarPuntoAcceso == false)
                                {
                                    if (en.ActivarReleInterno == true)
                                    {
                                        // Here the internal relay only changes the serial. The
                                        // output number still follows SalidaModuloCA below,
                                        // whereas the other readers force output 1 when the
                                        // internal relay is on.
                                        NSerieModuloESExt = rec.NSerie;
                                    }
                                    else
                                    {
                                        NSerieModuloESExt = en.NSerieModuloES;
                                    }

                                    // The NX0346 module has four outputs. Any value other than K1
                                    // to K4 keeps the default of 1.
                                    TipoInfo = 1;

                                    // For example, a configured K3 gives TipoInfo 3, which is then
                                    // passed to InsertarControlSalida as the output number.
                                    if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        TipoInfo = 1;
                                    }
                                    else if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K2)
                                    {
                                        TipoInfo = 2;
                                    }
                                    else if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K3)
                                    {
                                        TipoInfo = 3;
                                    }
                                    else if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K4)
                                    {
                                        TipoInfo = 4;
                                    }

                                    // The pulse values are read only on the relay path, and a
                                    // missing one throws.
                                    NumeroPulsos = (int)en.NumeroPulsos;
                                    DuracionON = (double)en.DuracionPulsoON;
                                    DuracionOFF = (double)en.DuracionPulsoOFF;
                                    calendarioExterior = 0;
                                    if (en.CalendarioApertura != null)
                                    {
                                        calendarioExterior = en.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    // The access point's calendar becomes the calendar of the
                                    // NX0346 reader element.
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }

                            }
                            else
                            {
                                // Any NX0346 action other than opening becomes a log-only reader.
                                // EsLectorGeneral is not read from the configuration here, so it
                                // stays false.
                                IdLectorAccesos = 1;
                            }

                        }
                        else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorActivos
                            || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0010
                            || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0340)
                        {
                            // LectorActivos, NX0010 and NX0340 share this branch and this cast.
                            // Their stored configuration objects have to cast to NX0120_En_NX0410,
                            // or the rebuild ends here.
                            NX0120_En_NX0410 en = (NX0120_En_NX0410)configuracion;

                            if (en.Accion == PAComun.ConfiguracionRecursosXML.NX0120_En_NX0410.AccionTarjeta.Acceso || en.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario)
                            {
                                IdLectorAccesos = 0;

                                if (en.UsarPuntoAcceso == true)
                                {
                                    idPuntoAcceso = en.PuntoAcceso ?? 0;
                                    if (GetPuntoAcceso(idPuntoAcceso) != null)
                                    {
                                        PuntoAccesoRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                        UsarPuntoAcceso = (PuntoAccesoRecurso != null);
                                    }
                                }
                                if (UsarPuntoAcceso == false)
                                {
                                    // This family has no internal-relay option for the primary
                                    // output, so the module serial is always the configured one.
                                    NSerieModuloESExt = en.NSerieModuloES;
                                    if (en.SalidaModuloCA == PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.SalidaModulo.K1)
                                    {
                                        TipoInfo = 1;
                                    }
                                    else
                                    {
                                        TipoInfo = 2;
                                    }


                                    NumeroPulsos = (int)en.NumeroPulsos;
                                    DuracionON = (double)en.DuracionPulsoON;
                                    DuracionOFF = (double)en.DuracionPulsoOFF;
                                    calendarioExterior = 0;
                                    if (en.CalendarioApertura != null)
                                    {
                                        calendarioExterior = en.CalendarioApertura.Value;
                                    }
                                }
                                else
                                {
                                    // On the access-point path only the calendar is read here. The
                                    // access-point element is built or reused after the branches.
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    calendarioExterior = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;
                                }

                                // NX0010 readers also keep a UCR calendar, which is used below
                                // when a second reader element is created for the UCR.
                                if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0010)
                                {
                                    // The same configuration object is cast to its NX0010-specific
                                    // class to reach the UCR calendar, which the NX0120_En_NX0410
                                    // view does not expose.
                                    PAComun.ConfiguracionRecursosXML.NX0010_En_NX0410 nx0010 = (PAComun.ConfiguracionRecursosXML.NX0010_En_NX0410)configuracion;
                                    CalendarioAperturaUCR = 0;
                                    // A null UCR calendar leaves 0. Otherwise the value is passed
                                    // to the UCR reader element created further down.
                                    if (nx0010.CalendarioAperturaUCR != null)
                                    {
                                        CalendarioAperturaUCR = nx0010.CalendarioAperturaUCR.Value;
                                    }
                                }
                            }
                            else if (en.Accion == NX0120_En_NX0410.AccionTarjeta.Solo_guardar_movimiento)
                            {
                                IdLectorAccesos = 1;
                                EsLectorGeneral = en.EsLectorEspecial;
                            }

                            // The incident fields are read for every action in this family,
                            // including log-only readers.
                            if (en.NSerieModuloESIncidencia != null)
                            {
                                NSerieModuloESIncidencia = en.NSerieModuloESIncidencia;
                            }
                            if (en.SalidaIncidencia != null)
                            {
                                if (en.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.K1)
                                {
                                    SalidaModuloIncidencia = 1;
                                }
                                else
                                {
                                    SalidaModuloIncidencia = 2;
                                }
                            }
                        }


                        // The reader's id is reserved before its kind is known. Log-only readers
                        // insert it directly as element 1. For opening and asset readers the
                        // helpers allocate their own id from Primaria, so this reserved number is
                        // replaced and stays unused.
                        int IdElementoLector = Primaria;
                        Primaria++;

                        // An opening reader gets an input element, a primary output and possibly a
                        // secondary one. The log-only and asset cases below each create a single
                        // element with no output.
                        if (IdLectorAccesos == 0)
                        {
                            // For these reader types, a keypad whose associated device is this
                            // resource replaces the reader as the input element. This scans every
                            // keypad resource in the database, not only this hub's, and the first
                            // match wins.
                            bool encontradoPunTeclado = false;
                            // NX0361, NX0010, NX0340 and the two antenna types are not in this
                            // list, so an opening reader of those types always gets its own reader
                            // element.
                            if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorActivos
                                || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorAccesos
                                || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0126
                                || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0346)
                            {
                                // Comprobamos si hay algún teclado que tenga esta entrada como asociada
                                IQueryable<REC_Recurso> Lteclado = dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.Teclado);
                                foreach (REC_Recurso recTeclado in Lteclado)
                                {
                                    // Each keypad's configuration is cast directly. One keypad
                                    // resource whose stored configuration is not a Teclado
                                    // therefore ends the rebuild, even if it belongs to another
                                    // hub.
                                    Teclado teclado = (PAComun.ConfiguracionRecursosXML.Teclado)ExtensionBD.LeerConfiguracion(recTeclado);

                                    // A keypad with no associated device compares as 0 and never
                                    // matches.
                                    if ((teclado.DispositivoAsociado ?? 0) == rec.ID)
                                    {
                                        // En caso afirmativo guardamos el teclado como entrada
                                        encontradoPunTeclado = true;
                                        // The keypad's serial, not the reader's, goes on the input
                                        // element. All of this reader's connections below start
                                        // from the keypad element.
                                        IdElementoLector = InsertarTeclado(recTeclado.NSerie, teclado, ref Primaria);
                                        break;
                                    }
                                }
                            }

                            // When no keypad claims this resource, the reader gets its own
                            // element. A reader type outside the keypad list always reaches this
                            // call.
                            if (encontradoPunTeclado==false)
                            { 
                                // The reader element carries its serial, antenna kind and opening
                                // calendar. The returned id replaces the reserved one.
                                IdElementoLector = InsertarLectorAccesos(NSerieSalida, AntenaRFID, calendarioExterior, ref Primaria);
                            }

                            int SalidaPuntoAcceso;
                            // Without a usable access point, the reader gets a relay output
                            // element of its own, built from the relay variables its branch just
                            // set.
                            if (UsarPuntoAcceso == false)
                            {
                                // Direct relay wiring: reader position 4 goes to output position
                                // 2, and then, below, reader position 1 goes to output position 1
                                // on the same element.
                                SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, TipoInfo, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos

                                // Primaria++ inside the format call gives the connection the
                                // current value and then moves the counter on. For example, with
                                // Primaria at 1030 the connection id is 1030 and the counter
                                // becomes 1031.
                                cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                    "VALUES  ({0},{1},{2},{3},{4})", Primaria++, IdElementoLector, SalidaPuntoAcceso, 4, 2);

                                // This connection is inserted straight after its output element,
                                // so the output exists before any row refers to it.
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                // The statement is written to the console only after it has run,
                                // so the last line printed before an error is the last statement
                                // that succeeded.
                                Console.WriteLine(cadena);
                            }
                            else
                            {
                                // The access-point element is created on first use only. It takes
                                // its settings from the access point's own configuration, with
                                // defaults when values are missing: 1 cycle, 1 for ON, 0 for OFF
                                // and calendar 0.
                                TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoRecurso.ID);
                                // A null entry means no reader, keypad or action has created an
                                // element for this access point yet. The element and its security
                                // elements are built once, here.
                                if (puntoAccesoElem == null)
                                {
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoRecurso);
                                    // The module serial is taken from the access point's
                                    // configuration as stored, even if it is null.
                                    string NSerieModuloES = punac.NSerieModuloES;
                                    // The stored output enum is zero-based and the element numbers
                                    // outputs from 1. For example, an enum value of 0 becomes
                                    // output 1. .Value throws if no output is set.
                                    int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                    int NumeroCiclos = punac.NumeroCiclos == null ? 1 : punac.NumeroCiclos.Value;
                                    // Missing values get defaults on this path: ON is 1 and OFF is
                                    // 0. For example, a configuration with no pulse times gives ON
                                    // 1 and OFF 0.
                                    double DuracionPulsoON = punac.DuracionPulsoON == null ? 1 : punac.DuracionPulsoON.Value;
                                    double DuracionPulsoOFF = punac.DuracionPulsoOFF == null ? 0 : punac.DuracionPulsoOFF.Value;
                                    int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                    // The returned element id becomes this reader's destination
                                    // and is stored in the list for any later reader or action on
                                    // the same door.
                                    SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                    // The security elements are created only together with a new
                                    // access-point element. Readers that reuse it do not add them
                                    // again.
                                    InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                    puntoAccesoElem = new TransPuntoAcceso();
                                    // The key is the resource ID. It equals idPuntoAcceso here
                                    // because the resource lookup matched on that id.
                                    puntoAccesoElem.IdRecurso = PuntoAccesoRecurso.ID;
                                    puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                    ListaPuntosAcceso.Add(puntoAccesoElem);
                                }
                                else
                                {
                                    // Reuse inserts no new element. Only the 1-to-1 connection
                                    // below is added for this reader.
                                    SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                }
                            }


                            // This connection (position 1 to 1) is made for both the relay path
                            // and the access-point path. SalidaPuntoAcceso is always assigned by
                            // one of the branches before it is used here.
                            cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                "VALUES  ({0},{1},{2},{3},{4})", Primaria++, IdElementoLector, SalidaPuntoAcceso, 1, 1);

                            // One 1-to-1 connection per reader is inserted into the shared
                            // element. A door shared by three readers therefore ends up with three
                            // connection rows pointing at one element.
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);


                            // Only LectorAccesos and NX0361 ever set HaySalidaSecundaria, and it
                            // starts false each pass, so no other reader type enters this block.
                            if (HaySalidaSecundaria == true)
                            {
                                if (UsarPuntoAccesoSecundaria == false)
                                {
                                    // SalidaPuntoAcceso is reused for the secondary destination.
                                    // The primary connection has already been written, so
                                    // overwriting the variable does not change it.
                                    SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExtSecundaria, SalidaModuloExtSecundaria, NumeroPulsosNSerieModuloSecundaria, DuracionONSecundario, DuracionOFFSecundario, ref Primaria);// Salida de accesos
                                }
                                else
                                {
                                    // The secondary access point is looked up in the same list as
                                    // the primary ones. A door used as one reader's primary and
                                    // another's secondary gets a single element.
                                    TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoSecundarioRecurso.ID);
                                    if (puntoAccesoElem == null)
                                    {
                                        PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = (PAComun.ConfiguracionRecursosXML.PuntoAcceso)ExtensionBD.LeerConfiguracion(PuntoAccesoSecundarioRecurso);
                                        string NSerieModuloES = punac.NSerieModuloES;
                                        int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                        int NumeroCiclos = punac.NumeroCiclos == null ? 1 : punac.NumeroCiclos.Value;
                                        double DuracionPulsoON = punac.DuracionPulsoON == null ? 1 : punac.DuracionPulsoON.Value;
                                        double DuracionPulsoOFF = punac.DuracionPulsoOFF == null ? 0 : punac.DuracionPulsoOFF.Value;
                                        int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                        SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                        // idPuntoAccesoSecundario equals
                                        // PuntoAccesoSecundarioRecurso.ID here, because the lookup
                                        // filtered on it.
                                        InsertarElementosSeguridad(idPuntoAccesoSecundario, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                        puntoAccesoElem = new TransPuntoAcceso();
                                        puntoAccesoElem.IdRecurso = PuntoAccesoSecundarioRecurso.ID;
                                        puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                        ListaPuntosAcceso.Add(puntoAccesoElem);
                                    }
                                    else
                                    {
                                        SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                    }
                                }

                                // The secondary output is wired from reader position 5 to its
                                // position 1. The relay-versus-access-point choice is the same as
                                // for the primary output.
                                cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                                        "VALUES ({0},{1},{2},{3},{4})", Primaria++, IdElementoLector, SalidaPuntoAcceso,
                                                         5, 1);

                                // Unlike the primary output, the secondary relay output gets no
                                // 4-to-2 connection. This 5-to-1 link is the only row that reaches
                                // it.
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                            }
                        }

                        //Lector de accesos
                        else if (IdLectorAccesos == 1)
                        {
                            // A log-only reader is a bare element of type 1 under the id reserved
                            // earlier. It has parameter 0 (serial) and parameter 36
                            // (special-reader flag, '1' or '0') and no output.
                            cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) " +
                                "VALUE ( {0} , 1)", IdElementoLector);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                // A log-only reader's element is the id reserved before the
                                // branches. The numbers it skipped were not taken by anything, so
                                // this id does not collide.
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);


                            // The serial is passed as a bound parameter, while the numeric ids are
                            // formatted into the SQL text.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , @Valor )",
                                Primaria++, IdElementoLector, 0);

                            // The serial is sent as a bound parameter, so quotes or other
                            // characters in it do not change the SQL text. A null serial is stored
                            // as an empty string.
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", NSerieSalida ?? "");
                                command.ExecuteNonQuery();
                            }

                            // Statements with a bound value are printed with the @Valor
                            // placeholder, so the console shows the SQL text but not the serial
                            // itself.
                            Console.WriteLine(cadena);


                            // The flag is written as the quoted text '1' or '0', as are the other
                            // numeric values formatted into these statements.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )",
                                Primaria++, IdElementoLector, 36, EsLectorGeneral==true?"1":"0");

                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);
                        }
                        else if (IdLectorAccesos == 2)
                        {
                            // Asset readers get their own element with the serial and antenna kind
                            // and no output connections.
                            IdElementoLector = InsertarLectorActivos(NSerieSalida, AntenaRFID, ref Primaria);  // Lector de activos
                        }



                        // The incident element (type 19) is created only when both the module
                        // serial and its output are set. It stores the module serial (0), the
                        // output 1 or 2 (1) and the reader's serial (26).
                        if (NSerieModuloESIncidencia != "" && SalidaModuloIncidencia != 0)
                        {
                            // The incident element takes the next id and its three parameters the
                            // next three. For example, with Primaria at 1100 the element is 1100
                            // and its parameters are 1101, 1102 and 1103.
                            int IdIncidencia = Primaria++;
                            cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) VALUE ( {0} , {1} )", IdIncidencia, 19);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);

                            // Order 0 holds the incident module's serial as a bound value. A null
                            // serial cannot reach this point, because the guard requires a
                            // non-empty value.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , @Valor )", Primaria++, IdIncidencia, 0);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", NSerieModuloESIncidencia ?? "");
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);

                            // SalidaModuloIncidencia is 1 or 2 here, because the guard above
                            // excluded 0.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdIncidencia, 1, SalidaModuloIncidencia);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);

                            // Order 26 repeats the reader's own serial. No connection row is
                            // inserted for the incident element, so this parameter is the only
                            // link between it and its reader.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , @Valor )", Primaria++, IdIncidencia, 26);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", NSerieSalida ?? "");
                                command.ExecuteNonQuery();
                            }

                            Console.WriteLine(cadena);
                        }

                        // For these two types parameter 12 = 1 is attached to IdElementoLector,
                        // whichever of the three shapes the element was given.
                        if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.LectorAccesos || rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0126)
                        {
                            // When a keypad replaced the reader, IdElementoLector is the keypad's
                            // element, so parameter 12 is attached to that element. A log-only
                            // reader gets it on its reserved id.
                            cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 12, 1);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                        }

                        // The type-specific parameters below apply only to opening readers, and
                        // they are attached to the element returned by the insert helpers.
                        if (IdLectorAccesos == 0)
                        {
                            // configuracion is cast again here. The earlier branch already went
                            // through the same cast for this resource.
                            if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0361)
                            {
                                NX0361 lector = (NX0361)configuracion;

                                // The seconds values go at orders 13, 15, 16, 18 and 19, with 14
                                // holding the opening mode. No order 17 row is written for this
                                // reader.
                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 13, lector.SegundosEntreApertura);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);

                                int tipoApertura = 1;
                                // Lifetime-control mode is stored as 0. Every other opening mode
                                // is stored as 1.
                                if (lector.TipoApertura == PAComun.ConfiguracionRecursosXML.NX0361.ModoApertura.Control_de_vida_util)
                                {
                                    tipoApertura = 0;
                                }
                                // tipoApertura is 0 for lifetime control and 1 otherwise. For
                                // example, any other ModoApertura value is stored as '1'.
                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 14, tipoApertura);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);

                                // Each value is formatted into quoted text, so the stored value is
                                // the string form of the configured number.
                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 15, lector.SegundosMinimo);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);

                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 16, lector.SegundosMaximo);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);

                                // Orders 18 and 19 follow 16 directly, and each row takes the next
                                // Primaria value in sequence.
                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 18, lector.SegundosPulsacion);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);

                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 19, lector.SegundosComprobacion);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);
                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0126)
                            {
                                // The opening NX0126 branch always assigns InvertirPolaridad
                                // before setting IdLectorAccesos to 0, so the value read here
                                // belongs to this reader.
                                if (InvertirPolaridad == true)
                                {
                                    // Nothing is written when polarity is not inverted, so order
                                    // 11 is either absent or '1'.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, IdElementoLector, 11, 1);
                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }
                                    Console.WriteLine(cadena);
                                }
                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaRCRD)
                            {
                                // An RCRD antenna reaches here only in card-reading mode, because
                                // that is the only mode that sets IdLectorAccesos to 0.
                                AntenaRCRD antena = (AntenaRCRD)configuracion;

                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", Primaria++, IdElementoLector, 13, antena.MinTiempoEntreLecturas);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);


                                // The IP address goes at order 20 as a bound value, after the
                                // minimum read interval at order 13.
                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,@Valor)", Primaria++, IdElementoLector, 20);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    // The IP address is formatted to a string. A null address
                                    // becomes an empty string.
                                    command.Parameters.AddWithValue("@Valor", string.Format("{0}", antena.DireccionIP));
                                    command.ExecuteNonQuery();
                                }
                                Console.WriteLine(cadena);
                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.AntenaUDL500)
                            {
                                // Only a card-reading UDL500 reaches here. An asset-reading one
                                // has IdLectorAccesos 2 and gets no order 13 row.
                                Antena_UDL500 Antena_UDL500 = (Antena_UDL500)configuracion;

                                cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')", Primaria++, IdElementoLector, 13, Antena_UDL500.MinTiempoEntreLecturas);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0010)
                            {
                                // Reaching this block already implies an opening NX0010, because
                                // only an opening action sets IdLectorAccesos to 0 for that type,
                                // so this test always passes.
                                PAComun.ConfiguracionRecursosXML.NX0010_En_NX0410 nx0010 = (PAComun.ConfiguracionRecursosXML.NX0010_En_NX0410)configuracion;
                                if (nx0010.Accion == PAComun.ConfiguracionRecursosXML.NX0120_En_NX0410.AccionTarjeta.Acceso || nx0010.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario)
                                {
                                    // An opening NX0010 gets a second reader element for the UCR,
                                    // with antenna kind 14 and the UCR calendar. That element has
                                    // its own output chain, separate from the main reader.
                                    AntenaRFID = 14;
                                    // The UCR element takes a fresh id from Primaria and stores
                                    // the same reader serial as the main NX0010 element.
                                    int UCRId = InsertarLectorAccesos(NSerieSalida, AntenaRFID, CalendarioAperturaUCR, ref Primaria);

                                    // Order 13 is attached to the UCR element, not to
                                    // IdElementoLector. The main NX0010 element gets no order 13
                                    // row.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, UCRId, 13, nx0010.MinTiempoEntreLecturas);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // usamos un punto de acceso para la salida de UCR
                                    bool UCRUsarPuntoAcceso = false;
                                    REC_Recurso PuntoAccesoUCRRecurso = null;
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punacConfigUCR = null;
                                    // The UCR access point is considered only when its own flag is
                                    // set. Otherwise the UCR relay fields are used.
                                    if (nx0010.UsarPuntoAccesoUCR == true)
                                    {
                                        // The UCR reuses idPuntoAcceso. From here on the variable
                                        // holds the UCR's access point, not the main reader's.
                                        idPuntoAcceso = nx0010.PuntoAccesoUCR ?? 0;
                                        // Unlike the reader branches, the configuration returned
                                        // by GetPuntoAcceso is kept and used below when the
                                        // element is first created, so it is not read from the
                                        // resource a second time.
                                        punacConfigUCR = GetPuntoAcceso(idPuntoAcceso);
                                        if (punacConfigUCR != null)
                                        {
                                            PuntoAccesoUCRRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                            UCRUsarPuntoAcceso = (PuntoAccesoUCRRecurso != null);

                                        }
                                    }
                                    int SalidaPuntoAcceso;
                                    // Without an access point, the UCR output is built from the
                                    // UCR fields. These overwrite the shared relay variables, so
                                    // after this block they hold the UCR's values.
                                    if (UCRUsarPuntoAcceso == false)
                                    {
                                        NSerieModuloESExt = nx0010.NSerieModuloESUCR;
                                        NumeroPulsos = (int)nx0010.NumeroPulsosUCR;
                                        DuracionON = (double)nx0010.DuracionPulsoONUCR;
                                        DuracionOFF = (double)nx0010.DuracionPulsoOFFUCR;

                                        // The UCR relay output is the zero-based enum plus 1. It
                                        // throws if no UCR output is configured.
                                        SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)nx0010.SalidaModuloCAUCR.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos
                                        // The UCR relay gets the same pair of links as a main
                                        // reader's relay output: 4 to 2 here, and 1 to 1 after the
                                        // branches.
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, UCRId, SalidaPuntoAcceso, 4, 2);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {
                                        // The UCR access point shares the list with every other
                                        // output, so a door that already has an element is reused.
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoUCRRecurso.ID);
                                        if (puntoAccesoElem == null)
                                        {
                                            // This is the configuration GetPuntoAcceso returned
                                            // earlier, and it is non-null because
                                            // UCRUsarPuntoAcceso required it.
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punacConfigUCR;
                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                            // Unlike the main reader path, these .Value reads have
                                            // no defaults. A null cycle count or duration throws
                                            // here.
                                            int NumeroCiclos = punac.NumeroCiclos.Value;
                                            double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                            double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            // idPuntoAcceso now holds the UCR access-point id,
                                            // which equals PuntoAccesoUCRRecurso.ID.
                                            InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            puntoAccesoElem.IdRecurso = PuntoAccesoUCRRecurso.ID;
                                            puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                        }
                                    }


                                    // This 1-to-1 link runs on both UCR paths and starts from the
                                    // UCR element, not from IdElementoLector.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, UCRId, SalidaPuntoAcceso, 1, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                }
                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0340)
                            {
                                // The NX0340 configuration is cast to its specific class here to
                                // reach the call and code outputs that the shared NX0120_En_NX0410
                                // view does not expose.
                                PAComun.ConfiguracionRecursosXML.NX0340_En_NX0410 lector340 = (PAComun.ConfiguracionRecursosXML.NX0340_En_NX0410)configuracion;

                                // As with NX0010, an NX0340 reaches this block only with an
                                // opening action, so this test always passes.
                                if (lector340.Accion == PAComun.ConfiguracionRecursosXML.NX0120_En_NX0410.AccionTarjeta.Acceso || lector340.Accion == NX0120_En_NX0410.AccionTarjeta.Acceso_y_ajustar_calendario)
                                {

                                    // An opening NX0340 becomes an intercom-style element with
                                    // three possible outputs: call, main code and secondary code.
                                    // Parameter 27 records whether opening by call is enabled.
                                    AntenaRFID = 21;
                                    // A null call calendar becomes 0. Otherwise the nullable value
                                    // is cast to int and becomes the calendar of the new element.
                                    int CalendarioAperturaLlamada = lector340.CalendarioAperturaLlamada == null ? 0 : (int)lector340.CalendarioAperturaLlamada;
                                    // This is a second reader element for the NX0340, in addition
                                    // to IdElementoLector, and the call, main-code and
                                    // secondary-code outputs all connect from it.
                                    int NX0380 = InsertarLectorAccesos(NSerieSalida, AntenaRFID, CalendarioAperturaLlamada, ref Primaria);
                                    // SalidaPuntoAcceso is scoped to this block and reassigned for
                                    // each of the three outputs in turn.
                                    int SalidaPuntoAcceso;

                                    // With call opening off, only the flag is written. No call
                                    // output or connection is created.
                                    if (lector340.AperturaPorLlamada == false)
                                    {
                                        // Writing '0' means order 27 is present whether call
                                        // opening is on or off.
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )",
                                            Primaria++, NX0380, 27, 0);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {

                                        // With call opening on, '1' is written before the call
                                        // output and its connections are built.
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )",
                                            Primaria++, NX0380, 27, 1);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);

                                        bool UsarPuntoAccesoLlamada = false;
                                        REC_Recurso PuntoAccesoLlamadaRecurso = null;
                                        PAComun.ConfiguracionRecursosXML.PuntoAcceso punACNX0380 = null;
                                        // From here idPuntoAcceso holds the call access-point id.
                                        // The main-code and secondary-code blocks overwrite it
                                        // again with their own ids.
                                        if (lector340.UsarPuntoAccesoLlamada == true)
                                        {
                                            idPuntoAcceso = lector340.PuntoAccesoLlamada ?? 0;
                                            // The returned configuration is kept and used below if
                                            // the access-point element has to be created.
                                            punACNX0380 = GetPuntoAcceso(idPuntoAcceso);
                                            if (punACNX0380 != null)
                                            {
                                                PuntoAccesoLlamadaRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                                UsarPuntoAccesoLlamada = (PuntoAccesoLlamadaRecurso != null);
                                            }
                                        }

                                        // The call relay path fills the shared relay variables
                                        // from the call fields. These values stay in the variables
                                        // until the next output overwrites them.
                                        if (UsarPuntoAccesoLlamada == false)
                                        {
                                            NSerieModuloESExt = lector340.NSerieModuloESLlamada;
                                            NumeroPulsos = (int)lector340.NumeroPulsosLlamada;
                                            DuracionON = (double)lector340.DuracionPulsoONLlamada;
                                            DuracionOFF = (double)lector340.DuracionPulsoOFFLlamada;
                                            // The call output enum is zero-based. For example, 0
                                            // becomes output 1, and an unset value throws on
                                            // .Value.
                                            SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)lector340.SalidaModuloCALlamada.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);

                                            // Each output uses its own pair of positions. Relay
                                            // wiring uses reader positions 4, 5 and 6 to output
                                            // position 2. Connections to the access point use
                                            // reader positions 1, 2 and 3 to position 1, in the
                                            // order call, main, secondary.
                                            cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                                     "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 4, 2);

                                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                            {
                                                command.ExecuteNonQuery();
                                            }

                                            Console.WriteLine(cadena);

                                        }
                                        else
                                        {
                                            // The call access point shares the list with every
                                            // other output, so an existing door element is reused.
                                            TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoLlamadaRecurso.ID);
                                            if (puntoAccesoElem == null)
                                            {
                                                // punACNX0380 is non-null here, because
                                                // UsarPuntoAccesoLlamada required it.
                                                PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punACNX0380;
                                                string NSerieModuloES = punac.NSerieModuloES;
                                                int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                                int NumeroCiclos = punac.NumeroCiclos.Value;
                                                double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                                double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                                int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                                SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                                // The security elements are created only on this
                                                // first-use path, exactly as for the reader outputs.
                                                InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                                puntoAccesoElem = new TransPuntoAcceso();
                                                puntoAccesoElem.IdRecurso = PuntoAccesoLlamadaRecurso.ID;
                                                puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                                ListaPuntosAcceso.Add(puntoAccesoElem);
                                            }
                                            else
                                            {
                                                SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                            }
                                        }


                                        // With call opening on, the call output always gets this
                                        // 1-to-1 link. With it off, none of the call rows exist.
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 1, 1);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }

                                    //Código principal
                                    bool UsarPuntoAccesoCodigoPrincipal = false;
                                    REC_Recurso PuntoAccesoCodigoPrincipalRecurso = null;
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punacConfigCodigoPrincipal = null;
                                    // The main-code output is built whether call opening is on or
                                    // off.
                                    if (lector340.UsarPuntoAccesoPrincipal == true)
                                    {
                                        idPuntoAcceso = lector340.PuntoAccesoPrincipal ?? 0;
                                        // The configuration returned here is kept and used below
                                        // if the access-point element is created.
                                        punacConfigCodigoPrincipal = GetPuntoAcceso(idPuntoAcceso);
                                        if (punacConfigCodigoPrincipal != null)
                                        {
                                            PuntoAccesoCodigoPrincipalRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                            UsarPuntoAccesoCodigoPrincipal = (PuntoAccesoCodigoPrincipalRecurso != null);

                                        }
                                    }
                                    if (UsarPuntoAccesoCodigoPrincipal == false)
                                    {
                                        // The main-code relay values come from the Principal
                                        // fields of the NX0340 configuration.
                                        NSerieModuloESExt = lector340.NSerieModuloESPrincipal;
                                        NumeroPulsos = (int)lector340.NumeroPulsosPrincipal;
                                        DuracionON = (double)lector340.DuracionPulsoONPrincipal;
                                        DuracionOFF = (double)lector340.DuracionPulsoOFFPrincipal;

                                        // The output number is the zero-based main-code enum plus
                                        // 1, and it throws when unset.
                                        SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)lector340.SalidaModuloCAPrincipal.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 5, 2);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {
                                        // A door already created by any earlier output is reused
                                        // for the main code.
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoCodigoPrincipalRecurso.ID);
                                        if (puntoAccesoElem == null)
                                        {
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punacConfigCodigoPrincipal;
                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = punac.SalidaModuloES.Value + 1;
                                            int NumeroCiclos = punac.NumeroCiclos.Value;
                                            double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                            double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            puntoAccesoElem.IdRecurso = PuntoAccesoCodigoPrincipalRecurso.ID;
                                            puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                        }
                                    }


                                    // The main code links from reader position 2 to position 1 on
                                    // whichever element was chosen, the relay output or the access
                                    // point.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 2, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    //Código secundario
                                    bool UsarPuntoAccesoCodigoSecundario = false;
                                    REC_Recurso PuntoAccesoCodigoSecundarioRecurso = null;
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punacConfigCodigoSecundario = null;
                                    // The secondary-code output is also built unconditionally.
                                    // When neither its access point nor its relay fields are set,
                                    // the relay path still runs and reads them.
                                    if (lector340.UsarPuntoAccesoSecundario == true)
                                    {
                                        idPuntoAcceso = lector340.PuntoAccesoSecundario ?? 0;
                                        punacConfigCodigoSecundario = GetPuntoAcceso(idPuntoAcceso);
                                        if (punacConfigCodigoSecundario != null)
                                        {
                                            PuntoAccesoCodigoSecundarioRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                            UsarPuntoAccesoCodigoSecundario = (PuntoAccesoCodigoSecundarioRecurso != null);

                                        }
                                    }
                                    if (UsarPuntoAccesoCodigoSecundario == false)
                                    {
                                        // The secondary-code relay values come from the Secundario
                                        // fields and overwrite the shared relay variables once
                                        // more.
                                        NSerieModuloESExt = lector340.NSerieModuloESSecundario;
                                        NumeroPulsos = (int)lector340.NumeroPulsosSecundario;
                                        DuracionON = (double)lector340.DuracionPulsoONSecundario;
                                        DuracionOFF = (double)lector340.DuracionPulsoOFFSecundario;

                                        SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)lector340.SalidaModuloCASecundario.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 6, 2);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {
                                        // A door already created by any earlier output is reused
                                        // for the secondary code.
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoCodigoSecundarioRecurso.ID);
                                        if (puntoAccesoElem == null)
                                        {
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punacConfigCodigoSecundario;
                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                            int NumeroCiclos = punac.NumeroCiclos.Value;
                                            double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                            double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            puntoAccesoElem.IdRecurso = PuntoAccesoCodigoSecundarioRecurso.ID;
                                            puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                        }
                                    }


                                    // The secondary code links from reader position 3 to position
                                    // 1 on its chosen element.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, NX0380, SalidaPuntoAcceso, 3, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                }
                               

                            }
                            else if (rec.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.NX0346)
                            {
                                // NX0346 resources are not loaded by the query, so this block runs
                                // only when the appended hub record carries that type. It mirrors
                                // the NX0340 layout, with the same orders and positions.
                                PAComun.ConfiguracionRecursosXML.NX0346 en = (PAComun.ConfiguracionRecursosXML.NX0346)configuracion;
                                if (en.Accion == PAComun.ConfiguracionRecursosXML.NX0346.AccionTarjeta.Acceso || en.Accion == PAComun.ConfiguracionRecursosXML.NX0346.AccionTarjeta.Acceso_y_ajustar_calendario)
                                {
                                    AntenaRFID = 21;
                                    int CalendarioAperturaLlamada = en.CalendarioAperturaLlamada == null ? 0 : (int)en.CalendarioAperturaLlamada;
                                    // As for NX0340, this is a second reader element created in
                                    // addition to IdElementoLector, and all three outputs below
                                    // connect from it.
                                    int idLector = InsertarLectorAccesos(NSerieSalida, AntenaRFID, CalendarioAperturaLlamada, ref Primaria);
                                    int SalidaPuntoAcceso;

                                    // Order 27 is written in both cases: '0' when call opening is
                                    // off and '1' when it is on.
                                    if (en.AperturaPorLlamada == false)
                                    {
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )",
                                            Primaria++, idLector, 27, 0);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {

                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )",
                                            Primaria++, idLector, 27, 1);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);

                                        bool UsarPuntoAccesoLlamada = false;
                                        REC_Recurso PuntoAccesoLlamadaRecurso = null;
                                        PAComun.ConfiguracionRecursosXML.PuntoAcceso punAC = null;
                                        // The call access point is tried only when its own flag is
                                        // set. Otherwise the relay path below is used.
                                        if (en.UsarPuntoAccesoLlamada == true)
                                        {
                                            idPuntoAcceso = en.PuntoAccesoLlamada ?? 0;
                                            punAC = GetPuntoAcceso(idPuntoAcceso);
                                            if (punAC != null)
                                            {
                                                PuntoAccesoLlamadaRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                                UsarPuntoAccesoLlamada = (PuntoAccesoLlamadaRecurso != null);
                                            }
                                        }

                                        if (UsarPuntoAccesoLlamada == false)
                                        {
                                            NSerieModuloESExt = en.NSerieModuloESLlamada;
                                            NumeroPulsos = (int)en.NumeroPulsosLlamada;
                                            DuracionON = (double)en.DuracionPulsoONLlamada;
                                            DuracionOFF = (double)en.DuracionPulsoOFFLlamada;
                                            // For NX0346 the internal-relay flag picks the hub's
                                            // own serial. Otherwise the general module serial is
                                            // used, replacing the call-specific serial assigned
                                            // just above.
                                            if (en.ActivarReleInternoLlamada == true)
                                            {
                                                NSerieModuloESExt = rec.NSerie;
                                            }
                                            else
                                            {
                                                NSerieModuloESExt = en.NSerieModuloES;
                                            }

                                            // The call output number is the zero-based call enum
                                            // plus 1, whichever serial was chosen above.
                                            SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)en.SalidaModuloCALlamada.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);

                                            cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                                     "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 4, 2);

                                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                            {
                                                command.ExecuteNonQuery();
                                            }

                                            Console.WriteLine(cadena);

                                        }
                                        else
                                        {
                                            // A door already created by a reader or an earlier
                                            // output is reused for the call output.
                                            TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoLlamadaRecurso.ID);
                                            if (puntoAccesoElem == null)
                                            {
                                                PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punAC;
                                                string NSerieModuloES = punac.NSerieModuloES;
                                                int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                                int NumeroCiclos = punac.NumeroCiclos.Value;
                                                double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                                double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                                int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                                SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                                InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                                puntoAccesoElem = new TransPuntoAcceso();
                                                puntoAccesoElem.IdRecurso = PuntoAccesoLlamadaRecurso.ID;
                                                puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                                ListaPuntosAcceso.Add(puntoAccesoElem);
                                            }
                                            else
                                            {
                                                SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                            }
                                        }


                                        // The call output always gets this 1-to-1 link when call
                                        // opening is on.
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 1, 1);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }




                                    //Código principal
                                    bool UsarPuntoAccesoCodigoPrincipal = false;
                                    REC_Recurso PuntoAccesoCodigoPrincipalRecurso = null;
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punacConfigCodigoPrincipal = null;
                                    // The main code is built whether or not call opening is
                                    // enabled.
                                    if (en.UsarPuntoAccesoPrincipal == true)
                                    {
                                        idPuntoAcceso = en.PuntoAccesoPrincipal ?? 0;
                                        punacConfigCodigoPrincipal = GetPuntoAcceso(idPuntoAcceso);
                                        if (punacConfigCodigoPrincipal != null)
                                        {
                                            PuntoAccesoCodigoPrincipalRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                            UsarPuntoAccesoCodigoPrincipal = (PuntoAccesoCodigoPrincipalRecurso != null);

                                        }
                                    }
                                    if (UsarPuntoAccesoCodigoPrincipal == false)
                                    {
                                        NSerieModuloESExt = en.NSerieModuloESPrincipal;
                                        NumeroPulsos = (int)en.NumeroPulsosPrincipal;
                                        DuracionON = (double)en.DuracionPulsoONPrincipal;
                                        DuracionOFF = (double)en.DuracionPulsoOFFPrincipal;
                                        // As in the call path, the internal-relay flag picks the
                                        // hub's own serial. Otherwise the general module serial is
                                        // used, replacing the Principal serial assigned just
                                        // above.
                                        if (en.ActivarReleInternoPrincipal == true)
                                        {
                                            NSerieModuloESExt = rec.NSerie;
                                        }
                                        else
                                        {
                                            NSerieModuloESExt = en.NSerieModuloES;
                                        }


                                        // The main-code output number is the zero-based enum plus
                                        // 1, and it throws when unset.
                                        SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)en.SalidaModuloCAPrincipal.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 5, 2);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoCodigoPrincipalRecurso.ID);
                                        if (puntoAccesoElem == null)
                                        {
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punacConfigCodigoPrincipal;
                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = punac.SalidaModuloES.Value + 1;
                                            int NumeroCiclos = punac.NumeroCiclos.Value;
                                            double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                            double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            puntoAccesoElem.IdRecurso = PuntoAccesoCodigoPrincipalRecurso.ID;
                                            puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                        }
                                    }


                                    // The main code links from position 2 to position 1, as for
                                    // NX0340.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 2, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    //Código secundario
                                    bool UsarPuntoAccesoCodigoSecundario = false;
                                    REC_Recurso PuntoAccesoCodigoSecundarioRecurso = null;
                                    PAComun.ConfiguracionRecursosXML.PuntoAcceso punacConfigCodigoSecundario = null;
                                    // The secondary code is built unconditionally, like the main
                                    // code.
                                    if (en.UsarPuntoAccesoSecundario == true)
                                    {
                                        idPuntoAcceso = en.PuntoAccesoSecundario ?? 0;
                                        punacConfigCodigoSecundario = GetPuntoAcceso(idPuntoAcceso);
                                        if (punacConfigCodigoSecundario != null)
                                        {
                                            PuntoAccesoCodigoSecundarioRecurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idPuntoAcceso && x.IDTipoRecurso == (int)ExtensionBD.TipoRecurso.PuntoAcceso);
                                            UsarPuntoAccesoCodigoSecundario = (PuntoAccesoCodigoSecundarioRecurso != null);

                                        }
                                    }
                                    if (UsarPuntoAccesoCodigoSecundario == false)
                                    {
                                        NSerieModuloESExt = en.NSerieModuloESSecundario;
                                        NumeroPulsos = (int)en.NumeroPulsosSecundario;
                                        DuracionON = (double)en.DuracionPulsoONSecundario;
                                        DuracionOFF = (double)en.DuracionPulsoOFFSecundario;
                                        // The secondary internal-relay flag chooses between the
                                        // hub's serial and the general module serial, again
                                        // replacing the Secundario serial just assigned.
                                        if (en.ActivarReleInternoSecundario == true)
                                        {
                                            NSerieModuloESExt = rec.NSerie;
                                        }
                                        else
                                        {
                                            NSerieModuloESExt = en.NSerieModuloES;
                                        }

                                        SalidaPuntoAcceso = InsertarControlSalida(NSerieModuloESExt, (int)en.SalidaModuloCASecundario.Value + 1, NumeroPulsos, DuracionON, DuracionOFF, ref Primaria);// Salida de accesos
                                        cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                            "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 6, 2);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    else
                                    {
                                        // A door already created by any earlier output is reused
                                        // for the secondary code.
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == PuntoAccesoCodigoSecundarioRecurso.ID);
                                        if (puntoAccesoElem == null)
                                        {
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = punacConfigCodigoSecundario;
                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                            int NumeroCiclos = punac.NumeroCiclos.Value;
                                            double DuracionPulsoON = punac.DuracionPulsoON.Value;
                                            double DuracionPulsoOFF = punac.DuracionPulsoOFF.Value;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            SalidaPuntoAcceso = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            InsertarElementosSeguridad(idPuntoAcceso, SalidaPuntoAcceso, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            puntoAccesoElem.IdRecurso = PuntoAccesoCodigoSecundarioRecurso.ID;
                                            puntoAccesoElem.IdElemento = SalidaPuntoAcceso;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            SalidaPuntoAcceso = puntoAccesoElem.IdElemento;
                                        }
                                    }


                                    // The hub's record is appended after the query results, so for
                                    // an NX0346 hub this link is the last row of the resource
                                    // loop.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, idLector, SalidaPuntoAcceso, 3, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                }
                            }
                        }
                    }

                    // Input actions. Version 0 reads them from the NX0410 configuration. Each
                    // action becomes an input element (type 10) holding the origin and input
                    // number, an output element (type 2) holding the module, output, cycles and
                    // ON/OFF times, and a connection between them from position 1 to 1.
                    if (Concentrador.VersionHardware == 0)
                    {
                        // If the hub's record is missing, LeerConfiguracion receives null. The
                        // cast then yields null only if that call returns null.
                        NX0410 nx0410 = (NX0410)ExtensionBD.LeerConfiguracion(dc.REC_Recursos.FirstOrDefault(x => x.ID == Concentrador.Identificador));
                        // A null configuration skips all version-0 actions without raising an
                        // error.
                        if (nx0410 != null)
                        {                            
                            // A null action list also writes nothing. Otherwise the actions are
                            // processed in stored order, each taking ids after the last reader
                            // row.
                            List<PAComun.ConfiguracionRecursosXML.NX0410.Accion> finalAcciones = nx0410.Acciones;

                            if (finalAcciones != null)
                            {
                                foreach (PAComun.ConfiguracionRecursosXML.NX0410.Accion accion in finalAcciones)
                                {
                                    // The origin and input number describe the input element. The
                                    // destination, output, times and cycles describe the output
                                    // element.
                                    String origen = accion.Origen;
                                    int entrada = accion.Entrada;
                                    // The shared NSerieModuloESExt and TipoInfo are reused as
                                    // working values for the action's destination and output.
                                    NSerieModuloESExt = accion.Destino;
                                    TipoInfo = accion.Salida;
                                    int tiempoAbierto = accion.TiempoAbierto;
                                    int tiempoCerrado = accion.TiempoCerrado;
                                    int NumCiclos = accion.NumCiclos;

                                    // Both element ids are taken before any parameter id. For
                                    // example, with Primaria at 2000 the input element is 2000,
                                    // the output element 2001, and the first parameter 2002.
                                    int OrigenE = Primaria;
                                    Primaria++;
                                    int OrigenESalida = Primaria;
                                    Primaria++;

                                    cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) " +
                                        "VALUE ( {0} , 10 )", OrigenE);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // Order 0 of the input element stores the origin text as a
                                    // bound value, and a null origin is stored as an empty string.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,@Valor)",
                                        Primaria++, OrigenE, 0);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.Parameters.AddWithValue("@Valor", origen ?? "");
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // Order 1 stores the input number as quoted text.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, OrigenE, 1, entrada);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);


                                    // The output element is inserted after the input element's two
                                    // parameters but takes the id reserved before them.
                                    cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) " +
                                        "VALUE ( {0} , 2 )", OrigenESalida);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // This increment uses up one id without using it, so each
                                    // version-0 action advances Primaria by 11. For example, an
                                    // action starting at 2000 leaves Primaria at 2011.
                                    Primaria++;

                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,@Valor)",
                                        Primaria++, OrigenESalida, 0);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.Parameters.AddWithValue("@Valor", NSerieModuloESExt ?? "");
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // The output element gets orders 0, 1, 4, 5 and 6. Orders 2
                                    // and 3 are not written for it.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, OrigenESalida, 1, TipoInfo);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, OrigenESalida, 4, NumCiclos);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, OrigenESalida, 5, tiempoAbierto);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                    // The closed time at order 6 is the last parameter, and the
                                    // connection then takes the next id.
                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, OrigenESalida, 6, tiempoCerrado);
                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    // Each action connects its input element to its own output
                                    // element, from position 1 to 1. Version-0 actions never use
                                    // an access point.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, OrigenE, OrigenESalida, 1, 1);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                }
                            }
                        }
                    }
                    else if (Concentrador.VersionHardware == 1)
                    {
                        // Version 1 actions come from the NX0346 configuration. An action may
                        // target a shared access point instead of creating its own output element.
                        PAComun.ConfiguracionRecursosXML.NX0346 nx0346 = (PAComun.ConfiguracionRecursosXML.NX0346)ExtensionBD.LeerConfiguracion(dc.REC_Recursos.FirstOrDefault(x => x.ID == Concentrador.Identificador));
                        // A null configuration skips all version-1 actions without raising an
                        // error.
                        if (nx0346 != null)
                        {
                            // A null action list writes nothing. Otherwise each action is handled
                            // in stored order.
                            List<PAComun.ConfiguracionRecursosXML.NX0346.TipoAccion> finalAcciones = nx0346.Acciones;

                            if (finalAcciones != null)
                            {
                                foreach (PAComun.ConfiguracionRecursosXML.NX0346.TipoAccion accion in finalAcciones)
                                {
                                    String origen = accion.Origen;
                                    int entrada = accion.Entrada;

                                    // Only the input element id is taken up front. The destination
                                    // id depends on which path is chosen below.
                                    int OrigenE = Primaria;
                                    Primaria++;
                                    int OrigenESalida = 0;

                                    cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) " +
                                        "VALUE ( {0} , 10 )", OrigenE);
                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,@Valor)",
                                        Primaria++, OrigenE, 0);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.Parameters.AddWithValue("@Valor", origen ?? "");
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);

                                    cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                        Primaria++, OrigenE, 1, entrada);

                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                    // The access-point flag is nullable in the action. It starts
                                    // false and is replaced only by a present value.
                                    bool UsarPuntoAccesoAccion = false;

                                    // A null flag keeps false, so the action builds a plain output
                                    // element.
                                    if (accion.UsarPuntoAcceso != null)
                                    {
                                        UsarPuntoAccesoAccion = accion.UsarPuntoAcceso.Value;
                                    }

                                    // The flag is checked a second time after the null-id
                                    // fallback, so both conditions must hold before an access
                                    // point is used.
                                    if (UsarPuntoAccesoAccion == true)
                                    {
                                        // If the access-point flag is set but no access point is
                                        // given, the action falls back to a plain output element.
                                        if (accion.PuntoAcceso == null)
                                        {
                                            UsarPuntoAccesoAccion = false;
                                        }
                                    }

                                    if (UsarPuntoAccesoAccion == true)
                                    {
                                        // Actions share ListaPuntosAcceso with the readers, so a
                                        // door already created for a reader is reused and no new
                                        // security elements are added.
                                        TransPuntoAcceso puntoAccesoElem = ListaPuntosAcceso.FirstOrDefault(x => x.IdRecurso == (int)accion.PuntoAcceso.Value);
                                        if (puntoAccesoElem == null)
                                        {
                                            // The id is present here, because the flag was cleared
                                            // when it was null.
                                            int idPuntoAccesoAux = (int)accion.PuntoAcceso;
                                            // The access point is looked up only through
                                            // GetPuntoAcceso, without the resource-type check used
                                            // for readers. A null result throws on the next line.
                                            PAComun.ConfiguracionRecursosXML.PuntoAcceso punac = GetPuntoAcceso(idPuntoAccesoAux);

                                            string NSerieModuloES = punac.NSerieModuloES;
                                            int SalidaModuloES = (punac.SalidaModuloES.Value + 1);
                                            // These casts have no defaults, unlike the main reader
                                            // path, so a missing cycle count or pulse time throws.
                                            int NumeroCiclos = (int)punac.NumeroCiclos;
                                            double DuracionPulsoON = (double)punac.DuracionPulsoON;
                                            double DuracionPulsoOFF = (double)punac.DuracionPulsoOFF;
                                            int calendarioPuntoAcceso = punac.CalendarioApertura == null ? 0 : punac.CalendarioApertura.Value;

                                            OrigenESalida = InsertarPuntoAcceso(NSerieModuloES, SalidaModuloES, NumeroCiclos, DuracionPulsoON, DuracionPulsoOFF, calendarioPuntoAcceso, ref Primaria);

                                            // The security elements are created only with a new
                                            // access-point element, as for the readers.
                                            InsertarElementosSeguridad(idPuntoAccesoAux, OrigenESalida, 1, punac, ref Primaria);

                                            puntoAccesoElem = new TransPuntoAcceso();
                                            // The entry is keyed by the action's access-point id,
                                            // which later readers never look up because the loop
                                            // has already finished.
                                            puntoAccesoElem.IdRecurso = idPuntoAccesoAux;
                                            puntoAccesoElem.IdElemento = OrigenESalida;
                                            ListaPuntosAcceso.Add(puntoAccesoElem);
                                        }
                                        else
                                        {
                                            // Reuse adds no element, and only the connection below
                                            // is written for this action.
                                            OrigenESalida = puntoAccesoElem.IdElemento;
                                        }
                                    }
                                    else
                                    {
                                        // The plain path writes the same output element layout as
                                        // version 0, with the same orders.
                                        NSerieModuloESExt = accion.Destino;
                                        TipoInfo = accion.Salida;
                                        int tiempoAbierto = accion.TiempoAbierto;
                                        int tiempoCerrado = accion.TiempoCerrado;
                                        int NumCiclos = accion.NumCiclos;

                                        // Here the output id is taken after the input's two
                                        // parameters. For example, with Primaria at 2000 the input
                                        // is 2000, its parameters 2001 and 2002, and the output
                                        // element 2003.
                                        OrigenESalida = Primaria;
                                        Primaria++;

                                        cadena = string.Format("INSERT _Elemento  ( idElemento , idTipo ) " +
                                        "VALUE ( {0} , 2 )", OrigenESalida);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);

                                        // As in the version-0 path, one id is used up here without
                                        // being used.
                                        Primaria++;

                                        // The destination serial is a bound value, and a null
                                        // destination is stored as an empty string.
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,@Valor)",
                                            Primaria++, OrigenESalida, 0);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.Parameters.AddWithValue("@Valor", NSerieModuloESExt ?? "");
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);

                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                            Primaria++, OrigenESalida, 1, TipoInfo);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                            Primaria++, OrigenESalida, 4, NumCiclos);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} ,'{3}')",
                                            Primaria++, OrigenESalida, 5, tiempoAbierto);

                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                        // The closed time at order 6 is the last parameter of the
                                        // plain output element.
                                        cadena = string.Format("INSERT _ParametroElemento( idParametro , idElemento , Orden , Valor) VALUE ( {0} , {1} , {2} , '{3}' )", Primaria++, OrigenESalida, 6, tiempoCerrado);
                                        using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                        {
                                            command.ExecuteNonQuery();
                                        }

                                        Console.WriteLine(cadena);
                                    }
                                    // OrigenESalida holds either the new output element or the
                                    // shared access-point element when this connection is
                                    // inserted.
                                    cadena = string.Format("INSERT _ConexionElementos ( idConexion , idElementoOrigen , idElementoDestino , idPosicionOrigen , idPosicionDestino ) " +
                                        "VALUES  ({0},{1},{2},{3},{4})", Primaria++, OrigenE, OrigenESalida, 1, 1);

                                    // The connection runs from position 1 of the input element to
                                    // position 1 of either the new output element or the shared
                                    // access-point element.
                                    using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                    {
                                        command.ExecuteNonQuery();
                                    }

                                    Console.WriteLine(cadena);
                                }
                            }
                        }
                    }

                    // Bus types are written as parameters 2001 to 2004: '1' for M-Bus and '0' for
                    // anything else. They use Primaria as the configuration row id, matching the
                    // delete at the start.
                    if (Concentrador.VersionHardware == 0)
                    {
                        // The hub configuration is read again here. A null result writes no bus
                        // rows, and the keys deleted at the start stay absent.
                        NX0410 nx0410 = (NX0410)ExtensionBD.LeerConfiguracion(dc.REC_Recursos.FirstOrDefault(x => x.ID == Concentrador.Identificador));
                        if (nx0410 != null)
                        {                            
                            /* Primer bus */
                            if (nx0410.TipoDeBus1 == NX0410.TTipoDeBus.M_Bus)
                            {
                                // Primaria gives the row id and is incremented after the insert,
                                // so the four bus rows take four consecutive ids.
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2001 ,'1')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }
                            else
                            {
                                // Any TipoDeBus value other than M_Bus is written as '0'.
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2001 ,'0')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }

                            /* Segundo bus */
                            if (nx0410.TipoDeBus2 == NX0410.TTipoDeBus.M_Bus)
                            {
                                // The second bus uses key 2002 with the same '1' or '0' rule.
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2002 ,'1')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }
                            else
                            {
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2002 ,'0')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }

                            /* Tercer Bus */
                            if (nx0410.TipoDeBus3 == NX0410.TTipoDeBus.M_Bus)
                            {
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2003 ,'1')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }
                            else
                            {
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2003 ,'0')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }

                            /* Cuarto Bus */
                            if (nx0410.TipoDeBus4 == NX0410.TTipoDeBus.M_Bus)
                            {
                                // The fourth bus is the last row for version 0. Keys 7000 to 7005
                                // and 0 are not rewritten on this version, so after the delete
                                // they are absent.
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2004 ,'1')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }
                            else
                            {
                                cadena = string.Format("INSERT _Configuracion ( idConfiguracion , idParametro , Valor) VALUES  ({0} , 2004 ,'0')", Primaria);
                                using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                                {
                                    command.ExecuteNonQuery();
                                }

                                Console.WriteLine(cadena);
                                Primaria++;
                            }
                        }
                    }
                    else if (Concentrador.VersionHardware == 1)
                    {
                        // Intercom settings for version 1 are written as parameters 7000 to 7005
                        // and 0. If the hub's record is missing, rec is null and reading its
                        // serial throws, which sends control to the catch.
                        REC_Recurso rec = dc.REC_Recursos.FirstOrDefault(x => x.ID == Concentrador.Identificador);

                        // A null configuration writes none of the intercom rows, so those deleted
                        // keys stay absent.
                        NX0346 nx0346 = (NX0346)ExtensionBD.LeerConfiguracion(rec);
                        if (nx0346 != null)
                        {
                            //------------------- 09-10-2020 Configuracion porteros
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 7000 ,@Valor , 'Número de teléfono al que llama el portero de día')", Primaria);
                            // The row id is the current Primaria, incremented after the insert,
                            // and the Descripcion text is stored alongside the value.
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                // The day and night numbers, times and codes are formatted to
                                // strings, so a null value is stored as an empty string.
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.TelefonoDia));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;

                            //------------------- 09-10-2020 Configuracion porteros
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 7001 ,@Valor , 'Número de teléfono al que llama el portero de noche' )", Primaria);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                // The night number is formatted to text the same way, so a null
                                // value is stored as an empty string.
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.TelefonoNoche));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;
                            //------------------- 09-10-2020 Configuracion porteros
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion) VALUES  ({0} , 7002 ,@Valor, 'Hora de fin del horario noche')", Primaria);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                // Parameter 7002 stores HoraInicioDia, which its description calls
                                // the end of the night period. Parameter 7003 stores the start of
                                // the night period.
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.HoraInicioDia));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;
                            // 7003 takes HoraInicioNoche directly, so 7002 and 7003 together store
                            // both ends of the night period.
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 7003 ,@Valor , 'Hora de inicio del horario noche' )", Primaria);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.HoraInicioNoche));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;

                            //------------------- 09-10-2020 Configuracion porteros
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 0 , @Valor , 'Número de seríe del portero IP')", Primaria);
                            // Key 0 stores the hub record's serial rather than a configuration
                            // value. A null serial becomes an empty string.
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", rec.NSerie ?? "");
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;
                            // The opening codes are stored as formatted text, like the phone
                            // numbers and times.
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 7004 , @Valor , 'Código de apertura principal')", Primaria);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.CodigoAperturaPrincipal));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            Primaria++;
                            cadena = string.Format("INSERT _Configuracion( idConfiguracion , idParametro , Valor , Descripcion ) VALUES  ({0} , 7005 , @Valor , 'Código de apertura secundario')", Primaria);
                            using (MySqlCommand command = new MySqlCommand(cadena, cnConsulta))
                            {
                                // The secondary code is the last configuration row written, at key
                                // 7005.
                                command.Parameters.AddWithValue("@Valor", string.Format("{0}", nx0346.CodigoAperturaSecundario));
                                command.ExecuteNonQuery();
                            }
                            Console.WriteLine(cadena);
                            // The counter is not read again after this, and the data context is
                            // disposed when its using block ends.
                            Primaria++;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The hub is marked unconfigured before the error is reported. Whatever was
                // already deleted or inserted stays in place, because none of these commands runs
                // in a transaction.
                Concentrador.Configurado = false;
                // Two errors are sent: first a fixed message, then the exception's own message.
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Salta una excepcion actualizando la configuración del concentrador");
                Notificador.Error(Concentrador.DireccionMAC, Concentrador.DireccionIP, err.Message);
                // CambiarEstadoError is called last, after Configurado is already false and both
                // errors have been sent.
                Concentrador.CambiarEstadoError();
            }
        }
    }
}
