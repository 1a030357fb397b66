/*
 * Decides, on each periodic tick of the configuration-update state, whether the setup stored on a
 * hub still matches the resource records in the database, and rebuilds it when it does not. All
 * hub elements and connections are first marked unprocessed. Each child reader resource is then
 * turned into a set of shared door variables: module serial, 1-based output, pulse count and
 * durations, calendar, incident output and secondary door. Those values are looked up on the hub,
 * and every element and connection that matches is marked. Later stages compare actions, bus
 * types, phone and code parameters and the hub serial number, and a final sweep rejects anything
 * left unmarked. A single falloConfiguracion flag carries the result through every stage, so the
 * first mismatch skips the remaining checks and leads to RehacerConfiguracionMatrix and an
 * application reset, while hardware version 2 takes its own path and any exception ends in the
 * error state.
 */
using BD;
using MySql.Data.MySqlClient;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Servicio_IntegracionMatrix
{
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Runs one pass that compares the hub's stored setup with the database. It ends in exactly
        /// one of three ways: the state is left unchanged when everything matches, the hub is
        /// rebuilt and moved to EstadoLeerConfiguracion when something differs, or the error state
        /// is set when an exception is thrown or the reset fails.
        /// </summary>
        public override void OnMetodoPeriodico()
        {
            // Reused for every log message built with string.Format below. Each use assigns it
            // just before the Notificador.Evento call that prints it, so no text carries over from
            // one message to the next, and nothing ever reads it before a branch has assigned it.
            string e;

            // Logged before the data context is created, so the start of a pass is recorded even
            // when creating the context or any later step throws and the pass ends in the error
            // state.
            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se inicia la actualización de la configuracion del Concentrador");

            // One data context serves every query in this pass, including the keypad lookup inside
            // the resource loop and the repeated reads of the hub record near the end. It is
            // created before the try so the finally block can always reach it and dispose it,
            // whichever return is taken.
            BDDataContext bd = new BDDataContext();
            try
            {
                // Every element and connection starts unmarked. Each check below marks the ones it
                // matches, and the final sweep treats anything still unmarked as a leftover that
                // forces a rebuild. Because of that, this call must come before any lookup sets
                // procesado.
                this.Concentrador.MarcarElementosComoNoProcesados();
                // Connections are reset as well as elements, because the final sweep checks both
                // lists in that order and stops at the first unmarked entry. A connection left
                // marked from an earlier pass would otherwise hide one that no resource claims any
                // more.
                this.Concentrador.MarcarConexionesComoNoProcesadas();

                // Hardware version 2 (terminal IP) uses its own check and rebuild. It returns
                // before the reader loop, and its exceptions are handled separately from the ones
                // in the main check.
                if (this.Concentrador.VersionHardware == 2)
                {
                    // This inner try keeps terminal IP failures apart from the main check. Its own
                    // catch always returns, so the outer catch never sees exceptions raised in
                    // this branch, and the reader loop below is never entered for version 2.
                    try
                    {
                        // A false result from ComprobarConfiguracionTerminalIP is taken as a
                        // mismatch and triggers the rebuild. A true result leaves the hub setup as
                        // it is and moves on without any further comparison for this version.
                        if (!this.ComprobarConfiguracionTerminalIP())
                        {
                            // Unlike the main path further down, this rebuild is not followed by a
                            // call to ResetearAplicacion, and Configurado is set as soon as
                            // RehacerConfiguracionTerminalIP returns without throwing.
                            this.RehacerConfiguracionTerminalIP();
                            this.Concentrador.Configurado = true;
                            // After a rebuild the hub configuration is read back. If the setup
                            // matched, CambiarEstado() is called with no target instead.
                            this.Concentrador.CambiarEstado(typeof(EstadoLeerConfiguracion));
                        }
                        else
                        {
                            this.Concentrador.CambiarEstado();
                        }
                        // Returning here skips the whole reader loop and every later stage. The
                        // finally block still runs and disposes the data context.
                        return;
                    }
                    catch(Exception ex)
                    {
                        // Two separate error entries are written, a fixed description followed by
                        // the exception message, the same pattern the outer handler uses.
                        Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion actualizando la configuración del terminal IP");
                        Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ex.Message);
                        // Unlike the outer handler, this path does not clear Configurado before
                        // switching to the error state, so whatever value it held before the pass
                        // is kept.
                        this.Concentrador.CambiarEstadoError();
                        return;
                    }
                }



                // The query below loads every resource of eight reader and antenna types whose
                // parent is this hub's Identificador. ToList runs it once, so adding the hub
                // record to the list later does not touch the database again. Keypads and NX0346
                // resources are not part of this filter, and an empty result simply means the loop
                // does nothing and the sweep decides.
                try
                {
                    // Los lectores o antenas con seguridad o en modo especial para activos tienen que estar en la consulta
                    List<REC_Recurso> listRecursos = bd.REC_Recursos.
                                                    Where(r => (r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0120 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0125 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0126 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0340 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0131 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0361 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_UDL500 ||
                                                                r.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_ANTENA_RCRD) &&
                                                                r.IDRecursoPadre == this.Concentrador.Identificador).
                                                    ToList();

                    // Single outcome flag for the whole pass. Once it is true, each later block is
                    // skipped by its own guard, the loop ends at the next iteration at the latest,
                    // and the method goes on to the rebuild and reset.
                    bool falloConfiguracion = false;
                    // Declared outside the loop because the per-type branches fill them and the
                    // shared lookup code reads them. AccesoTarjetero is always given its default
                    // at the top of each iteration before anything reads it.
                    int AccesoTarjetero, numSalidaModuloCA = 0;
                    // telefono, numSerieTarjeteroIncidencia and
                    // NumSerieModuloESLectorCodigoSecundario hold module serial numbers. telefono
                    // starts as an empty string and is not cleared at the top of each iteration,
                    // unlike the incident and secondary values, so it keeps whatever the last
                    // assignment left in it.
                    string numSerieTarjetero, telefono = "", numSerieTarjeteroIncidencia = "", NumSerieModuloESLectorCodigoSecundario;
                    int numSalidaModuloEsIncidencia = 0;
                    // The primary pulse count, ON and OFF durations and calendar start at zero
                    // and, like telefono, keep their last assigned value from one resource to the
                    // next unless a branch sets them again.
                    int NumeroPulsos = 0;
                    double DuracionPulsoON = 0, DuracionPulsoOFF = 0;
                    int CalendarioApertura = 0, CalendarioAperturaUCR = 0;
                    // Only the RCRD antenna and keypad branches use this, to hold the access point
                    // number before it is resolved with GetPuntoAcceso.
                    int puntoAccesoInterno;
                    bool UsarPuntoAccesoSecundario = false;
                    // Set to true only in the NX0126 direct-module branch. Together with
                    // bInvertirPolaridadSalida it decides whether the polarity comparison runs for
                    // the current resource, and both are reset at the top of every iteration.
                    bool bComprobarInversionSalida = false;
                    int numSalidaModuloCASecundario, puntoAccesoSecundario;
                    double DuracionPulsoONSecundario, DuracionPulsoOFFSecundario;
                    int NumeroPulsosSecundario, CalendarioAperturaSecundario;
                    bool bInvertirPolaridadSalida;
                    // Compared later with EsTarjeteroEspecial for plain readers of types NX0125,
                    // NX0120 and NX0126. Only the asset-mode branches set it from the
                    // configuration, so every other resource compares false against the hub.
                    Boolean bLectorEspecial;
                    // Holds the access point whose settings were used last. A non-null value makes
                    // ComprobarElementosSeguridad run, and several type-specific blocks overwrite
                    // it with their own access point before that call.
                    PuntoAcceso pa;

                    // Also reused after the loop, where it is read again to get the hub's own
                    // NX0346 configuration and serial number on hardware version 1.
                    REC_Recurso recursoAntena;
                    // On hardware version 1 the hub record itself is added to the list, so its own
                    // NX0346 access settings go through the same per-resource checks as its child
                    // readers.
                    if (this.Concentrador.VersionHardware == 1)
                    {
                        // FirstOrDefault returns null when no record has this ID, and in that case
                        // the hub is simply left out of the list instead of raising an exception.
                        recursoAntena = bd.REC_Recursos.
                                            Where(x => x.ID == this.Concentrador.Identificador).
                                            FirstOrDefault();
                        if (recursoAntena != null)
                        {
                            listRecursos.Add(recursoAntena);
                        }

                    }

                    // Each resource fills the shared door variables: telefono holds the I/O module
                    // serial, numSalidaModuloCA is 1-based, and there are pulse and calendar
                    // values. The variables are reset at the top of each iteration or in each
                    // branch. Any failure sets falloConfiguracion and exits the loop, because one
                    // difference is enough to force a full rebuild.
                    foreach (var recurso in listRecursos)
                    {
                        // These two are reset before the early-exit test, so a leftover access
                        // point or special-reader flag from the previous resource is never read in
                        // this iteration.
                        bLectorEspecial = false;
                        pa = null;
                        // Several checks set falloConfiguracion without leaving the loop, such as
                        // the calendar, security, incident, special-reader and keypad comparisons.
                        // This test ends the loop at the start of the next resource in those
                        // cases, before any of its variables are touched.
                        if(falloConfiguracion)
                        {
                            break;
                        }

                        bInvertirPolaridadSalida = false;
                        bComprobarInversionSalida = false;
                        // The resource's serial number is the key passed to every hub lookup below
                        // to find this reader's element, whichever opening is being checked.
                        numSerieTarjetero = recurso.NSerie;
                        // The AccesoTarjetero codes are: 0 means the reader opens a door through a
                        // module output, 1 means a plain card reader with no output check, and 2
                        // means an asset reader tied to the asset control point. The default is 1,
                        // so resource types without a branch below are checked only as plain
                        // readers.
                        AccesoTarjetero = 1;
                        numSerieTarjeteroIncidencia = "";
                        numSalidaModuloEsIncidencia = 0;
                        // The as cast gives null when the stored configuration is not a
                        // ConfiguracionRecursoXML. Each branch then casts to its own concrete
                        // type, and a cast to the wrong type throws InvalidCastException, which
                        // the outer catch turns into the error state.
                        ConfiguracionRecursoXML config = recurso.LeerConfiguracion() as ConfiguracionRecursoXML;

                        // All secondary door values are zeroed for every resource, so only NX0125
                        // and NX0361, the two types that fill them, ever run the secondary door
                        // lookup.
                        UsarPuntoAccesoSecundario = false;
                        NumSerieModuloESLectorCodigoSecundario = "";
                        numSalidaModuloCASecundario = 0;
                        puntoAccesoSecundario = 0;
                        DuracionPulsoONSecundario = 0;
                        DuracionPulsoOFFSecundario = 0;
                        NumeroPulsosSecundario = 0;
                        CalendarioAperturaSecundario = 0;

                        if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0125)
                        {
                            // Both opening actions tested below come from
                            // NX0120_En_NX0410.AccionTarjeta, so the NX0125 configuration shares
                            // that action set with the NX0120 family.
                            NX0125_En_NX0410 ConfNX0125 = (NX0125_En_NX0410)config;

                            // Card-authorised and PIN-authorised openings are checked the same
                            // way: both need a module output, pulse settings and a calendar on the
                            // hub. Any other action leaves AccesoTarjetero at 1.
                            if ((ConfNX0125.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_PUNTO_ACCESO) ||
                                (ConfNX0125.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_CODIGO_PIN))
                            {
                                AccesoTarjetero = 0;
                                // UsarPuntoAcceso is nullable and read with .Value, so a missing
                                // value throws InvalidOperationException and the outer catch ends
                                // the pass in the error state.
                                if (ConfNX0125.UsarPuntoAcceso.Value)
                                {
                                    // A missing access point number is looked up as 0. When
                                    // GetPuntoAcceso returns null, pa stays null and no door
                                    // variable is changed here, so they keep what an earlier
                                    // resource left and the security check is skipped for this
                                    // reader.
                                    pa = GetPuntoAcceso(ConfNX0125.PuntoAcceso ?? 0);
                                    if (pa != null)
                                    {
                                        telefono = pa.NSerieModuloES;
                                        // Access points store the module output as 0-based, while
                                        // the hub numbers outputs from 1. For example,
                                        // SalidaModuloES 0 becomes output 1, which is relay A.
                                        numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                        // Missing access point values fall back to 1 cycle, 1
                                        // second ON and 0 seconds OFF. These are the same defaults
                                        // used everywhere an access point feeds the pulse check.
                                        NumeroPulsos = pa.NumeroCiclos ?? 1;
                                        DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                        CalendarioApertura = pa.CalendarioApertura ?? 0;
                                    }
                                }
                                else
                                {
                                    // Comparing with true treats a null ActivarReleInterno the
                                    // same as false, so the module serial and output then come
                                    // from the configuration.
                                    if (ConfNX0125.ActivarReleInterno == true)
                                    {
                                        // The internal relay is addressed through the reader's own
                                        // serial number as the module, always on output 1.
                                        telefono = recurso.NSerie;
                                        numSalidaModuloCA = 1;
                                    }
                                    else
                                    {
                                        // Any value other than RELE_CA maps to output 2, so only
                                        // relays A and B can be expressed for this type. For
                                        // example, RELE_CB gives output 2, and so does any other
                                        // relay value.
                                        telefono = ConfNX0125.NSerieModuloES;
                                        // Solo salida A o B
                                        if (ConfNX0125.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else
                                        {
                                            numSalidaModuloCA = 2;
                                        }
                                    }

                                    // These three nullable values are read with .Value and must be
                                    // present whenever the reader drives a module directly. A
                                    // missing one throws and the pass ends in the error state.
                                    NumeroPulsos = ConfNX0125.NumeroPulsos.Value;
                                    DuracionPulsoON = ConfNX0125.DuracionPulsoON.Value;
                                    DuracionPulsoOFF = ConfNX0125.DuracionPulsoOFF.Value;
                                    // Reset before the optional read, so a calendar from an
                                    // earlier resource is never compared when this one has none; 0
                                    // is then the value compared on the hub.
                                    CalendarioApertura = 0;
                                    if (ConfNX0125.CalendarioApertura.HasValue)
                                    {
                                        CalendarioApertura = ConfNX0125.CalendarioApertura.Value;
                                    }

                                }

                                // A secondary door is checked either when it is flagged to use an
                                // access point or when a secondary module serial is set. The flag
                                // decides which of those two sources is read.
                                UsarPuntoAccesoSecundario = ConfNX0125.UsarPuntoAccesoSecundario.GetValueOrDefault() || !string.IsNullOrEmpty(ConfNX0125.NSerieModuloESSecundario);
                                // Acceso secundario selección de punto de acceso 
                                if (UsarPuntoAccesoSecundario && ConfNX0125.UsarPuntoAccesoSecundario == true)
                                {

                                    // A missing secondary access point number is looked up as 0,
                                    // the same convention the main door uses.
                                    puntoAccesoSecundario = ConfNX0125.PuntoAccesoSecundario ?? 0;

                                    // If this lookup returns null, the secondary values stay at
                                    // the zeros set at the top of the iteration while
                                    // UsarPuntoAccesoSecundario is still true, so the secondary
                                    // lookup later runs with an empty module serial and output 0.
                                    PuntoAcceso pa2 = GetPuntoAcceso(puntoAccesoSecundario);
                                    if (pa2 != null)
                                    {
                                        NumSerieModuloESLectorCodigoSecundario = pa2.NSerieModuloES;
                                        numSalidaModuloCASecundario = Convert.ToInt32(pa2.SalidaModuloES.Value) + 1;
                                        NumeroPulsosSecundario = pa2.NumeroCiclos ?? 1;
                                        DuracionPulsoOFFSecundario = pa2.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoONSecundario = pa2.DuracionPulsoON ?? 1;
                                        CalendarioAperturaSecundario = pa2.CalendarioApertura ?? 0;  // de momento para ese punto de acceso no cal. de liobre
                                    }
                                }
                                else if (UsarPuntoAccesoSecundario)
                                {

                                    // The internal relay for the secondary door is addressed the
                                    // same way as for the main door: the reader's own serial
                                    // stands for the module, on output 1.
                                    if (ConfNX0125.ActivarReleInternoSecundario == true)
                                    {
                                        NumSerieModuloESLectorCodigoSecundario = recurso.NSerie;
                                        numSalidaModuloCASecundario = 1;
                                    }
                                    else
                                    {
                                        NumSerieModuloESLectorCodigoSecundario = ConfNX0125.NSerieModuloESSecundario;

                                        // Solo salida A o B
                                        if (ConfNX0125.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCASecundario = 1;
                                        }
                                        else
                                        {
                                            numSalidaModuloCASecundario = 2;
                                        }
                                    }

                                    // Read with .Value, so these secondary pulse settings must be
                                    // present whenever a secondary module serial is set without an
                                    // access point.
                                    NumeroPulsosSecundario = ConfNX0125.NumeroPulsosSecundario.Value;
                                    DuracionPulsoONSecundario = ConfNX0125.DuracionPulsoONSecundario.Value;
                                    DuracionPulsoOFFSecundario = ConfNX0125.DuracionPulsoOFFSecundario.Value;

                                    if (ConfNX0125.CalendarioAperturaSecundario.HasValue)
                                    {
                                        CalendarioAperturaSecundario = ConfNX0125.CalendarioAperturaSecundario.Value;
                                    }
                                }
                            }

                            // An asset-mode reader goes back to plain reader checks, and it also
                            // compares the special-reader flag.
                            if (ConfNX0125.Accion == NX0120_En_NX0410.AccionTarjeta.USO_LECTOR_ACTIVOS)
                            {
                                // This repeats the default set at the top of the iteration. Its
                                // effect is that an asset-mode NX0125 goes through the
                                // plain-reader branch, where bLectorEspecial is compared with the
                                // hub.
                                AccesoTarjetero = 1;
                                bLectorEspecial = ConfNX0125.EsLectorEspecial;
                            }


                            // The incident module and output are read for every NX0125 whatever
                            // its action, and both are later passed to GestionIncidencia.
                            if (ConfNX0125.NSerieModuloESIncidencia != null) { numSerieTarjeteroIncidencia = ConfNX0125.NSerieModuloESIncidencia; }
                            // An unset incident output leaves numSalidaModuloEsIncidencia at the 0
                            // set at the top of the iteration, and that 0 is what gets compared.
                            if(ConfNX0125.SalidaIncidencia.HasValue)
                            {
                                // Solo salida A o B
                                if (ConfNX0125.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloEsIncidencia = 1;
                                }
                                else
                                {
                                    numSalidaModuloEsIncidencia = 2;
                                }
                            }

                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_ANTENA_RCRD)
                        {
                            // The antenna is checked twice: here for the door output, and again in
                            // the type-specific block for its minimum time between reads and its
                            // IP address.
                            AntenaRCRD ConfAntenaRCRD = (AntenaRCRD)config;

                            // An RCRD antenna always opens through an output, so it never falls
                            // into the plain-reader path.
                            AccesoTarjetero = 0;
                            
                            // Acceso selección de punto de acceso 
                            if (ConfAntenaRCRD.UsarPuntoAcceso)
                            {
                                // A missing access point number is resolved as point 0. A null
                                // result leaves pa null and the door variables unchanged from the
                                // previous resource.
                                puntoAccesoInterno = ConfAntenaRCRD.PuntoAcceso ?? 0;
                                PuntoAcceso pa2 = this.GetPuntoAcceso(puntoAccesoInterno);
                                if (pa2 != null)
                                {
                                    telefono = pa2.NSerieModuloES;
                                    numSalidaModuloCA = Convert.ToInt32(pa2.SalidaModuloES.Value) + 1;
                                    NumeroPulsos = pa2.NumeroCiclos ?? 1;
                                    DuracionPulsoOFF = pa2.DuracionPulsoOFF ?? 0;
                                    DuracionPulsoON = pa2.DuracionPulsoON ?? 1;
                                    CalendarioApertura = pa2.CalendarioApertura ?? 0;
                                    // Keeping the resolved point in pa is what makes
                                    // ComprobarElementosSeguridad run later for this antenna.
                                    pa = pa2;
                                }
                            }
                            else
                            {
                                // In direct mode the antenna names its module by serial number,
                                // and the relay enum below is the same one the NX0125 uses.
                                telefono = ConfAntenaRCRD.NSerieModuloES;

                                // Unlike the NX0125, this antenna can drive relays A to D (outputs
                                // 1 to 4). Any other value leaves the previous numSalidaModuloCA
                                // in place.
                                if (ConfAntenaRCRD.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloCA = 1;
                                }
                                else if (ConfAntenaRCRD.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                {
                                    numSalidaModuloCA = 2;
                                }
                                else if (ConfAntenaRCRD.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CC)
                                {
                                    numSalidaModuloCA = 3;
                                }
                                else if (ConfAntenaRCRD.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CD)
                                {
                                    numSalidaModuloCA = 4;
                                }

                                // .Value on these nullable settings throws when one of them is
                                // missing, which sends the pass to the error state through the
                                // outer catch.
                                NumeroPulsos = ConfAntenaRCRD.NumeroPulsos.Value;
                                DuracionPulsoON = ConfAntenaRCRD.DuracionPulsoON.Value;
                                DuracionPulsoOFF = ConfAntenaRCRD.DuracionPulsoOFF.Value;
                                CalendarioApertura = 0;
                                if (ConfAntenaRCRD.CalendarioApertura.HasValue)
                                {
                                    CalendarioApertura = ConfAntenaRCRD.CalendarioApertura.Value; ;
                                }
                            }
                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_TECLADO)
                        {
                            // The keypad branch shares the output lookup with the readers: a
                            // PIN-only keypad is treated as a door opener bound to an access
                            // point.
                            Teclado ConfTeclado = (Teclado)config;

                            // Only keypads set up for PIN access alone get an access check here.
                            // Keypads combined with card reading or attendance marking are
                            // skipped.
                            if (!(ConfTeclado.FuncionalidadAccesosPIN && !ConfTeclado.FuncionalidadAccesosTarjetero && !ConfTeclado.FuncionalidadMarcacion))
                            {
                                // continue skips every later check for this keypad, including the
                                // incident comparison at the end of the iteration.
                                continue;
                            }

                            // Keypads have no direct-module option. Their door settings always
                            // come from the access point, and the extra braces below only limit
                            // the scope of pa2.
                            AccesoTarjetero = 0;
                            {
                                // A missing access point number is resolved as 0. If no point is
                                // found, the door variables keep the earlier resource's values and
                                // pa stays null.
                                puntoAccesoInterno = ConfTeclado.PuntoAcceso ?? 0;
                                PuntoAcceso pa2 = this.GetPuntoAcceso(puntoAccesoInterno);
                                if (pa2 != null)
                                {
                                    telefono = pa2.NSerieModuloES;
                                    numSalidaModuloCA = Convert.ToInt32(pa2.SalidaModuloES.Value) + 1;
                                    NumeroPulsos = pa2.NumeroCiclos ?? 1;
                                    DuracionPulsoOFF = pa2.DuracionPulsoOFF ?? 0;
                                    DuracionPulsoON = pa2.DuracionPulsoON ?? 1;
                                    CalendarioApertura = pa2.CalendarioApertura ?? 0;
                                    pa = pa2;
                                }
                            }

                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0126)
                        {
                            // The NX0126 follows the NX0125 pattern but has no secondary door, and
                            // it adds the output polarity setting.
                            NX0126_En_NX0410 ConfNX0126 = (NX0126_En_NX0410)config;

                            if ((ConfNX0126.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_PUNTO_ACCESO) ||
                                (ConfNX0126.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_CODIGO_PIN))
                            {
                                AccesoTarjetero = 0;
                                // Read with .Value, so a missing UsarPuntoAcceso throws and the
                                // outer catch moves the hub to the error state.
                                if (ConfNX0126.UsarPuntoAcceso.Value)
                                {
                                    pa = GetPuntoAcceso(ConfNX0126.PuntoAcceso ?? 0);
                                    if (pa != null)
                                    {
                                        telefono = pa.NSerieModuloES;
                                        numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                        NumeroPulsos = pa.NumeroCiclos ?? 1;
                                        DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                        CalendarioApertura = pa.CalendarioApertura ?? 0;
                                    }
                                }
                                else
                                {
                                    // With the internal relay, the reader's own serial stands for
                                    // the module and output 1 is used.
                                    if (ConfNX0126.ActivarReleInterno == true)
                                    {
                                        telefono = recurso.NSerie;
                                        numSalidaModuloCA = 1;
                                    }
                                    else
                                    {
                                        telefono = ConfNX0126.NSerieModuloES;
                                        // Solo salida A o B
                                        if (ConfNX0126.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else
                                        {
                                            numSalidaModuloCA = 2;
                                        }
                                    }

                                    NumeroPulsos = ConfNX0126.NumeroPulsos.Value;
                                    DuracionPulsoON = ConfNX0126.DuracionPulsoON.Value;
                                    DuracionPulsoOFF = ConfNX0126.DuracionPulsoOFF.Value;
                                    // Only set in this direct-module branch. When an access point
                                    // is used, the polarity stays false and the comparison is not
                                    // made.
                                    bInvertirPolaridadSalida = ConfNX0126.InvertirPolaridadSalida;
                                    // Output polarity is only compared for the NX0126 when it
                                    // drives a module directly. bComprobarInversionSalida gates
                                    // that comparison further down.
                                    bComprobarInversionSalida = true;

                                    CalendarioApertura = 0;
                                    if (ConfNX0126.CalendarioApertura.HasValue)
                                    {
                                        CalendarioApertura = ConfNX0126.CalendarioApertura.Value;
                                    }
                                }


                            }
                            else if (ConfNX0126.Accion == NX0120_En_NX0410.AccionTarjeta.USO_LECTOR_ACTIVOS)
                            {
                                // Asset-mode NX0126 readers keep the special-reader flag for the
                                // plain-reader comparison. Other actions leave AccesoTarjetero at
                                // 1 and bLectorEspecial false.
                                AccesoTarjetero = 1;
                                bLectorEspecial = ConfNX0126.EsLectorEspecial;
                            }

                            // Incident settings are read whatever the action, as for the NX0125.
                            if (ConfNX0126.NSerieModuloESIncidencia != null) { numSerieTarjeteroIncidencia = ConfNX0126.NSerieModuloESIncidencia; }
                            if (ConfNX0126.SalidaIncidencia.HasValue)
                            {
                                if (ConfNX0126.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloEsIncidencia = 1;
                                }
                                else
                                {
                                    numSalidaModuloEsIncidencia = 2;
                                }
                            }

                        }
                        else if ((recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0120) ||
                                 (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0340) ||
                                 (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0131))
                        {
                            // The same configuration object is later cast to NX0010_En_NX0410 for
                            // the NX0131 and to NX0340_En_NX0410 for the NX0340. Those
                            // configuration types must therefore also be castable to
                            // NX0120_En_NX0410, or this cast throws.
                            NX0120_En_NX0410 ConfNX0120 = (NX0120_En_NX0410)config;

                            // For these three types, any action other than the two openings or
                            // asset use leaves AccesoTarjetero at 1, so the resource is checked
                            // only as a plain reader.
                            if ((ConfNX0120.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_PUNTO_ACCESO) ||
                                (ConfNX0120.Accion == NX0120_En_NX0410.AccionTarjeta.APERTURA_AUTORIZADA_CODIGO_PIN))
                            {
                                AccesoTarjetero = 0;
                                if (ConfNX0120.UsarPuntoAcceso.Value)
                                {
                                    pa = GetPuntoAcceso(ConfNX0120.PuntoAcceso ?? 0);
                                    if (pa != null)
                                    {
                                        telefono = pa.NSerieModuloES;
                                        numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                        NumeroPulsos = pa.NumeroCiclos ?? 1;
                                        DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                        CalendarioApertura = pa.CalendarioApertura ?? 0;
                                    }
                                }
                                else
                                {
                                    // These types have no internal-relay option, so the module
                                    // serial always comes from the configuration.
                                    telefono = ConfNX0120.NSerieModuloES;
                                    // Solo salida A o B
                                    if (ConfNX0120.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                    {
                                        numSalidaModuloCA = 1;
                                    }
                                    else
                                    {
                                        numSalidaModuloCA = 2;
                                    }

                                    // Read with .Value. A missing setting throws and ends the pass
                                    // in the error state.
                                    NumeroPulsos = ConfNX0120.NumeroPulsos.Value;
                                    DuracionPulsoON = ConfNX0120.DuracionPulsoON.Value;
                                    DuracionPulsoOFF = ConfNX0120.DuracionPulsoOFF.Value;
                                    CalendarioApertura = 0;
                                    if (ConfNX0120.CalendarioApertura.HasValue)
                                    {
                                        CalendarioApertura = ConfNX0120.CalendarioApertura.Value;
                                    }

                                }

                                // The UCR calendar is reset for every reader type in this branch.
                                // Only the NX0131 sets it, and only the NX0131 uses it later.
                                CalendarioAperturaUCR = 0;

                                // Apertura por puerta cerrada
                                if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0131)
                                {
                                    // A second cast of the same configuration, needed to reach the
                                    // NX0131's own fields.
                                    NX0010_En_NX0410 ConfNX0131 = (NX0010_En_NX0410)config;

                                    CalendarioAperturaUCR = 0;
                                    // UsarPuntoAcceso is nullable and read with .Value, so it must
                                    // be set on every NX0131 that opens a door.
                                    if (ConfNX0131.UsarPuntoAcceso.Value)
                                    {
                                        GetPuntoAcceso(ConfNX0131.PuntoAcceso ?? 0);
                                        // The rebuild writes the reader's own UCR calendar, with or without an access point.
                                        CalendarioAperturaUCR = ConfNX0131.CalendarioAperturaUCR ?? 0;
                                    }
                                    else
                                    {
                                        if (ConfNX0131.CalendarioAperturaUCR.HasValue)
                                        {
                                            CalendarioAperturaUCR = ConfNX0131.CalendarioAperturaUCR.Value;
                                        }
                                    }
                                }
                            }
                            else if (ConfNX0120.Accion == NX0120_En_NX0410.AccionTarjeta.USO_LECTOR_ACTIVOS)
                            {
                                // For the NX0340 and NX0131 in asset mode, bLectorEspecial stays
                                // false. The later special-reader comparison only covers NX0125,
                                // NX0120 and NX0126, so those two types are not compared at all.
                                if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0120)
                                {
                                    bLectorEspecial = ConfNX0120.EsLectorEspecial;
                                }

                            }

                            // Incident settings are read for all three types and for every action.
                            if (ConfNX0120.NSerieModuloESIncidencia != null) { numSerieTarjeteroIncidencia = ConfNX0120.NSerieModuloESIncidencia; }
                            if (ConfNX0120.SalidaIncidencia.HasValue)
                            {
                                // Solo salida A o B
                                if (ConfNX0120.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloEsIncidencia = 1;
                                }
                                else
                                {
                                    numSalidaModuloEsIncidencia = 2;
                                }
                            }

                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_UDL500)
                        {
                            // The UDL500 uses Funcionalidad instead of an action enum to choose
                            // how the antenna is checked.
                            Antena_UDL500 Conf500 = (Antena_UDL500)config;
                            // In asset mode the antenna drives a module output, so it joins the
                            // door-output checks with AccesoTarjetero set to 0.
                            if (Conf500.Funcionalidad == Antena_UDL500.FuncionalidadAntena.ACTIVOS)
                            {
                                AccesoTarjetero = 0;
                                // Comparing with true treats an unset UsarPuntoAcceso as false, so
                                // the direct-module settings are used.
                                if (Conf500.UsarPuntoAcceso == true)
                                {
                                    pa = GetPuntoAcceso(Conf500.PuntoAcceso ?? 0);
                                    if (pa != null)
                                    {
                                        telefono = pa.NSerieModuloES;
                                        numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                        NumeroPulsos = pa.NumeroCiclos ?? 1;
                                        DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                        CalendarioApertura = pa.CalendarioApertura ?? 0;
                                    }
                                }
                                else
                                {
                                    telefono = Conf500.NSerieModuloES;
                                    // Solo salida A o B
                                    if (Conf500.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                    {
                                        numSalidaModuloCA = 1;
                                    }
                                    else
                                    {
                                        numSalidaModuloCA = 2;
                                    }

                                    NumeroPulsos = Conf500.NumeroPulsos.Value;
                                    DuracionPulsoON = Conf500.DuracionPulsoON.Value;
                                    DuracionPulsoOFF = Conf500.DuracionPulsoOFF.Value;
                                    CalendarioApertura = 0;
                                    if (Conf500.CalendarioApertura.HasValue)
                                    {
                                        CalendarioApertura = Conf500.CalendarioApertura.Value;
                                    }

                                }

                                // Incident settings are only read in asset mode. Otherwise they
                                // stay at the empty string and 0 from the top of the iteration.
                                if (Conf500.NSerieModuloESIncidencia != null) { numSerieTarjeteroIncidencia = Conf500.NSerieModuloESIncidencia; }
                                if (Conf500.SalidaIncidencia.HasValue)
                                {
                                    // Solo salida A o B
                                    if (Conf500.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                    {
                                        numSalidaModuloEsIncidencia = 1;
                                    }
                                    else
                                    {
                                        numSalidaModuloEsIncidencia = 2;
                                    }
                                }
                            }
                            else
                            {
                                // A UDL500 that is not in asset mode is checked as an asset reader
                                // linked to the control point.
                                AccesoTarjetero = 2;
                            }
                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0346)
                        {
                            // NX0346 is not in the resource query, so this branch is only reached
                            // through the hub record added on hardware version 1.
                            NX0346 ConfNX0346 = (NX0346)config;

                            // The NX0346 has its own AccionTarjeta enum, unlike the reader types,
                            // which share the NX0120_En_NX0410 one.
                            if ((ConfNX0346.Accion == NX0346.AccionTarjeta.APERTURA_AUTORIZADA_PUNTO_ACCESO) ||
                                (ConfNX0346.Accion == NX0346.AccionTarjeta.APERTURA_AUTORIZADA_CODIGO_PIN))
                            {
                                AccesoTarjetero = 0;
                                if (ConfNX0346.UsarPuntoAcceso.Value)
                                {
                                    pa = GetPuntoAcceso(ConfNX0346.PuntoAcceso ?? 0);
                                    if (pa != null)
                                    {
                                        telefono = pa.NSerieModuloES;
                                        numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                        NumeroPulsos = pa.NumeroCiclos ?? 1;
                                        DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                        DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                        CalendarioApertura = pa.CalendarioApertura ?? 0;
                                    }
                                }
                                else
                                {
                                    // ActivarReleInterno is a plain bool here. Unlike the NX0125
                                    // and NX0126, the internal relay does not force output 1: the
                                    // output still comes from SalidaModuloCA below.
                                    if (ConfNX0346.ActivarReleInterno)
                                    {
                                        telefono = recurso.NSerie;
                                    }
                                    else
                                    {
                                        telefono = ConfNX0346.NSerieModuloES;
                                    }

                                    // Relays A to D map to outputs 1 to 4. A value outside these
                                    // four leaves numSalidaModuloCA at its previous value.
                                    if (ConfNX0346.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                    {
                                        numSalidaModuloCA = 1;
                                    }
                                    else if (ConfNX0346.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                    {
                                        numSalidaModuloCA = 2;
                                    }
                                    else if (ConfNX0346.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CC)
                                    {
                                        numSalidaModuloCA = 3;
                                    }
                                    else if (ConfNX0346.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CD)
                                    {
                                        numSalidaModuloCA = 4;
                                    }

                                    // Read with .Value, so missing pulse settings throw and end
                                    // the pass in the error state.
                                    NumeroPulsos = ConfNX0346.NumeroPulsos.Value;
                                    DuracionPulsoON = ConfNX0346.DuracionPulsoON.Value;
                                    DuracionPulsoOFF = ConfNX0346.DuracionPulsoOFF.Value;
                                    CalendarioApertura = 0;
                                    if (ConfNX0346.CalendarioApertura.HasValue)
                                    {
                                        CalendarioApertura = ConfNX0346.CalendarioApertura.Value;
                                    }
                                }
                            }
                        }
                        else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0361)
                        {
                            // The NX0361 has no action check and is always handled as a door
                            // opener with AccesoTarjetero set to 0.
                            NX0361 ConfNX0361 = (NX0361)config;

                            AccesoTarjetero = 0;
                            // Comparing with true treats an unset flag as false, so the
                            // direct-module settings below are used.
                            if (ConfNX0361.UsarPuntoAcceso == true)
                            {
                                pa = GetPuntoAcceso(ConfNX0361.PuntoAcceso ?? 0);
                                if (pa != null)
                                {
                                    telefono = pa.NSerieModuloES;
                                    numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                    NumeroPulsos = pa.NumeroCiclos ?? 1;
                                    DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                    DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                    CalendarioApertura = pa.CalendarioApertura ?? 0;
                                }
                            }
                            else
                            {
                                telefono = ConfNX0361.NSerieModuloES;
                                // Solo salida A o B
                                if (ConfNX0361.SalidaModuloCA == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloCA = 1;
                                }
                                else
                                {
                                    numSalidaModuloCA = 2;
                                }

                                NumeroPulsos = ConfNX0361.NumeroPulsos.Value;
                                DuracionPulsoON = ConfNX0361.DuracionPulsoON.Value;
                                DuracionPulsoOFF = ConfNX0361.DuracionPulsoOFF.Value;

                                CalendarioApertura = 0;
                                if (ConfNX0361.CalendarioApertura.HasValue)
                                {
                                    CalendarioApertura = ConfNX0361.CalendarioApertura.Value;
                                }

                                // For this type, incident settings are only read in direct-module
                                // mode. With an access point they stay at the empty string and 0.
                                if (ConfNX0361.NSerieModuloESIncidencia != null) { numSerieTarjeteroIncidencia = ConfNX0361.NSerieModuloESIncidencia; }
                                if (ConfNX0361.SalidaIncidencia.HasValue)
                                {
                                    // Solo salida A o B
                                    if (ConfNX0361.SalidaIncidencia == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                    {
                                        numSalidaModuloEsIncidencia = 1;
                                    }
                                    else
                                    {
                                        numSalidaModuloEsIncidencia = 2;
                                    }
                                }
                            }

                            // The same two sources as on the NX0125 enable a secondary door: a
                            // secondary module serial or the access point flag.
                            UsarPuntoAccesoSecundario = !string.IsNullOrEmpty(ConfNX0361.NSerieModuloESSecundario) || ConfNX0361.UsarPuntoAccesoSecundario == true;
                            // Acceso secundario selección de punto de acceso 
                            if (UsarPuntoAccesoSecundario && ConfNX0361.UsarPuntoAccesoSecundario == true)
                            {

                                puntoAccesoSecundario = ConfNX0361.PuntoAccesoSecundario ?? 0;

                                PuntoAcceso pa2 = GetPuntoAcceso(puntoAccesoSecundario);
                                if (pa2 != null)
                                {
                                    NumSerieModuloESLectorCodigoSecundario = pa2.NSerieModuloES;
                                    numSalidaModuloCASecundario = Convert.ToInt32(pa2.SalidaModuloES.Value) + 1;
                                    NumeroPulsosSecundario = pa2.NumeroCiclos ?? 1;
                                    DuracionPulsoOFFSecundario = pa2.DuracionPulsoOFF ?? 0;
                                    DuracionPulsoONSecundario = pa2.DuracionPulsoON ?? 1;
                                    CalendarioAperturaSecundario = pa2.CalendarioApertura ?? 0;  // de momento para ese punto de acceso no cal. de liobre
                                }
                            }
                            else if (UsarPuntoAccesoSecundario)
                            {

                                // The NX0361 secondary door has no internal-relay option, so its
                                // module serial always comes from the configuration.
                                NumSerieModuloESLectorCodigoSecundario = ConfNX0361.NSerieModuloESSecundario;

                                // Solo salida A o B
                                if (ConfNX0361.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                {
                                    numSalidaModuloCASecundario = 1;
                                }
                                else
                                {
                                    numSalidaModuloCASecundario = 2;
                                }

                                // .Value again requires these settings to be present whenever the
                                // secondary door uses a module directly.
                                NumeroPulsosSecundario = ConfNX0361.NumeroPulsosSecundario.Value;
                                DuracionPulsoONSecundario = ConfNX0361.DuracionPulsoONSecundario.Value;
                                DuracionPulsoOFFSecundario = ConfNX0361.DuracionPulsoOFFSecundario.Value;

                                if (ConfNX0361.CalendarioAperturaSecundario.HasValue)
                                {
                                    CalendarioAperturaSecundario = ConfNX0361.CalendarioAperturaSecundario.Value;
                                }
                            }
                        }

                        // Door openers are checked in a fixed order: reader and module lookup,
                        // connection, pulse settings, polarity, calendar, security elements,
                        // secondary door, then type-specific settings and the keypad. Each step
                        // only runs while falloConfiguracion is still false.
                        if (AccesoTarjetero == 0)
                        {
                            // Both out values are set by the lookup. Either one being null means
                            // the door described in the database has no match on the hub.
                            Elemento lector = null;
                            Elemento modulo = null;
                            //Buscamos el lector de la tarjeta : numSerieTarjetero
                            this.Concentrador.GetSalidaConectadaTarjeteroAccesoPrincipal(numSerieTarjetero, telefono, numSalidaModuloCA, out lector, out modulo);

                            // Each missing element gets its own log entry before the shared
                            // failure, so a pass can log two reasons when neither element is
                            // found.
                            if ((lector == null) || (modulo == null))
                            {
                                if(lector == null)
                                {
                                    e = string.Format("Se rehace la configuracion porque no se ha encontrado tarjetero <{0}>", numSerieTarjetero);
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                }
                                if (modulo == null)
                                {
                                    e = string.Format("Se rehace la configuracion porque no se ha encontrado el modulo de E/S  <{0}> conectado  a un tarjetero  ", telefono);
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                }
                                falloConfiguracion = true;
                                break;
                            }
                            // Marking happens only after both elements are found, so a partial
                            // match never protects an element from the final sweep.
                            lector.procesado = true;
                            modulo.procesado = true;
                            Int64 numSerieLectorInt64 = lector.Identificador;
                            if(!falloConfiguracion)
                            {
                                // Port 1 on the reader and port 1 on the module must be connected.
                                // The port 4 to port 2 access link is optional: it is marked when
                                // present but not required.
                                ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lector.Identificador, 1, modulo.Identificador, 1);
                                // A missing port 1 link alone is enough to force a rebuild, even
                                // when both elements exist.
                                if (conElementos == null)
                                {
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexion en concentrador");
                                    falloConfiguracion = true;
                                    break;
                                }
                                conElementos.procesado = true;
                                conElementos = this.Concentrador.GetConexionByElementos(lector.Identificador, 4, modulo.Identificador, 2);  //Acceso
                                if (conElementos != null)
                                {
                                    conElementos.procesado = true;
                                }
                            }

                            // A false result from ComprobarParametrosAcceso is taken as a
                            // mismatch, and the comparison is made against the module element
                            // found above. For example, an NX0125 with 2 pulses, 1.5 s ON and 0.5
                            // s OFF passes those three numbers for that module.
                            if(!falloConfiguracion && !this.Concentrador.ComprobarParametrosAcceso(modulo.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque han cambiado los parametros de apertura de un acceso de concentrador");
                                falloConfiguracion = true;
                                break;
                            }

                            if(!falloConfiguracion)
                            {
                                // Polarity is compared only for NX0126 resources that set
                                // bComprobarInversionSalida.
                                if(bComprobarInversionSalida && !this.Concentrador.InvertirSalida(numSerieTarjetero, bInvertirPolaridadSalida))
                                {
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque hay que invertir la salida de un NX0126 de un acceso de concentrador");
                                    falloConfiguracion = true;
                                    break;
                                }
                            }

                            if (!falloConfiguracion)
                            {
                                // The calendar check returns true when the stored calendar
                                // differs, so its result goes straight into falloConfiguracion.
                                falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_1(lector.Identificador, CalendarioApertura);
                                // Only the calendar mismatch is logged here. The value compared is
                                // whatever the type branch resolved, or 0 when none was set.
                                if(falloConfiguracion)
                                {
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en el dispositivo {0}", lector.NumeroSerie));
                                }
                            }

                            // The result of ComprobarElementosSeguridad is stored directly, so
                            // true forces the rebuild. It is called with the module found above,
                            // port 1 and the resolved access point, and no log message is written
                            // here.
                            if (!falloConfiguracion && pa != null)
                            {
                                falloConfiguracion = this.ComprobarElementosSeguridad(modulo.Identificador, 1, pa);
                            }

                            // The secondary door on NX0125 and NX0361 uses port 5 on the reader
                            // instead of port 1.
                            if (UsarPuntoAccesoSecundario)
                            {
                                // The secondary lookup uses the same reader serial as the main
                                // door, with the secondary module serial and output from the type
                                // branch.
                                Elemento moduloSecundario = null;
                                Elemento lectorSecundario = null;
                                //Buscamos el lector secundario de la tarjeta : numSerieTarjetero
                                this.Concentrador.GetSalidaConectadaTarjeteroAccesoSecundario(numSerieTarjetero, NumSerieModuloESLectorCodigoSecundario, numSalidaModuloCASecundario, out lectorSecundario, out moduloSecundario);

                                // As with the main door, both missing cases are logged before the
                                // single failure.
                                if ((lectorSecundario == null) || (moduloSecundario == null))
                                {
                                    if(lectorSecundario == null)
                                    {
                                        e = string.Format("Se rehace la configuracion porque no se ha encontrado tarjetero <{0}> relacionado con acceso secundario", numSerieTarjetero);
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                    }
                                    if(moduloSecundario == null)
                                    {
                                        e = string.Format("Se rehace la configuracion porque no se ha encontrado el modulo de E/S  <{0}> conectado a un tarjetero para habilitar acceso secundario ", NumSerieModuloESLectorCodigoSecundario);
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                    }                                    
                                    falloConfiguracion = true;
                                    break;
                                }
                                // If the secondary door resolves to the same elements as the main
                                // door, marking them again changes nothing.
                                lectorSecundario.procesado = true;
                                moduloSecundario.procesado = true;
                                //Buscamos la conexion entre la salida de un modulo de E/S y la entrada de un punto de control
                                Int64 numSerieLectorInt64Sec = lectorSecundario.Identificador;
                                if (!falloConfiguracion)
                                {
                                    // Only the port 5 to port 1 link is checked for the secondary
                                    // door. There is no optional second link to mark, as there is
                                    // for the main door.
                                    ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorSecundario.Identificador, 5, moduloSecundario.Identificador, 1);
                                    if (conElementos == null)
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexion en concentrador relacionado con acceso secundario");
                                        falloConfiguracion = true;
                                        break;
                                    }
                                    conElementos.procesado = true;
                                }

                                // The secondary door compares its own pulse values, so a change on
                                // either door alone forces a rebuild. No calendar or security
                                // check follows for it.
                                if (!falloConfiguracion && !this.Concentrador.ComprobarParametrosAcceso(moduloSecundario.Identificador, NumeroPulsosSecundario, DuracionPulsoONSecundario, DuracionPulsoOFFSecundario))
                                {
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque han cambiado los parametros de apertura de un acceso de concentrador");
                                    falloConfiguracion = true;
                                    break;
                                }
                            }

                            // Todos los accesos : Tiempo entre aperturas
                            if (!falloConfiguracion)
                            {
                                // Resource types not listed in this chain, such as NX0125, NX0126
                                // and the keypad, have no type-specific settings and go straight
                                // to the keypad check below.
                                if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0361)
                                {
                                    // The configuration is cast again here because the typed
                                    // variable from the earlier branch is out of scope.
                                    NX0361 ConfNX0361 = (NX0361)config;

                                    // Each of these Comprobar calls stores its result straight in
                                    // falloConfiguracion, so a true result is treated as a
                                    // mismatch. None of them writes a log message.
                                    falloConfiguracion = this.Concentrador.ComprobarTiempoReapertura(lector.Identificador, ConfNX0361.SegundosEntreApertura);
                                    if (!falloConfiguracion)
                                    {
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoReapertura(lector.Identificador, ConfNX0361.SegundosEntreApertura);
                                    }
                                    if (!falloConfiguracion)
                                    {
                                        // The opening mode is passed as a number: 0 for TOTAL and
                                        // 1 for any other ModoApertura value.
                                        int modo = 1;
                                        if (ConfNX0361.TipoApertura == NX0361.ModoApertura.TOTAL)
                                        {
                                            modo = 0;
                                        }
                                        falloConfiguracion = this.Concentrador.ComprobarModoApertura(lector.Identificador, modo);
                                    }
                                    if (!falloConfiguracion)
                                    {
                                        // Minimum stay, maximum stay, press time and time between
                                        // checks follow in that order, and each one only runs
                                        // while the previous ones matched.
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoMinimoPermanencia(lector.Identificador, ConfNX0361.SegundosMinimo);
                                    }
                                    if (!falloConfiguracion)
                                    {
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoMaximoPermanencia(lector.Identificador, ConfNX0361.SegundosMaximo);
                                    }
                                    if (!falloConfiguracion)
                                    {
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoPulsacion(lector.Identificador, ConfNX0361.SegundosPulsacion);
                                    }
                                    if (!falloConfiguracion)
                                    {
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoEntreComprobaciones(lector.Identificador, ConfNX0361.SegundosComprobacion);
                                    }
                                }
                                else if(recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_ANTENA_RCRD)
                                {
                                    // Cast again from the shared configuration, since the typed
                                    // variable from the earlier branch is out of scope.
                                    AntenaRCRD ConfAntenaRCRD = (AntenaRCRD)config;
                                    int tiempoReapertura = ConfAntenaRCRD.MinTiempoEntreLecturas;
                                    falloConfiguracion = this.Concentrador.ComprobarTiempoReapertura(lector.Identificador, tiempoReapertura);
                                    if (falloConfiguracion)
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en el tiempo de reapertura en la antena {0}", lector.NumeroSerie));
                                    }
                                    else
                                    {
                                        // The IP address is only compared when the re-open time
                                        // matched, and its result sets falloConfiguracion without
                                        // a log message.
                                        falloConfiguracion = this.Concentrador.ComprobarDireccionIP(lector.Identificador, ConfAntenaRCRD.DireccionIP);
                                    }
                                }
                                else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_UDL500)
                                {
                                    // A UDL500 only reaches this block in asset mode, because its
                                    // other mode takes AccesoTarjetero 2.
                                    Antena_UDL500 Conf500 = (Antena_UDL500)config;
                                    int tiempoReapertura = Conf500.MinTiempoEntreLecturas;
                                    falloConfiguracion = this.Concentrador.ComprobarTiempoReapertura(lector.Identificador, tiempoReapertura);
                                    if (falloConfiguracion)
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en el tiempo de reapertura en la antena {0}", lector.NumeroSerie));
                                    }
                                    else
                                    {
                                        // The hub identifies UDL500 models by code. The short
                                        // model is 15 and the long model is 17.
                                        int modeloAntena = 15;   // UDL-500 corta
                                        // Any model other than Larga is checked as the short
                                        // model.
                                        if (Conf500.Modelo == Antena_UDL500.TModelo.Larga)
                                        {
                                            modeloAntena = 17;
                                        }
                                        falloConfiguracion = this.Concentrador.ComprobarModeloAntena(lector.Identificador, modeloAntena);
                                        if (falloConfiguracion)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en el modelo de antena {0}",lector.NumeroSerie));
                                        }
                                    }
                                }
                                else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0131)
                                {
                                    // This block reuses telefono, numSalidaModuloCA and the
                                    // primary pulse variables, so afterwards they describe the UCR
                                    // door, not the main door already checked above.
                                    Elemento lectorUCR = null;
                                    Elemento moduloUCR = null;
                                    NX0010_En_NX0410 ConfNX0131 = (NX0010_En_NX0410)config;

                                    // UsarPuntoAccesoUCR is a plain bool. If no matching point is
                                    // found, the shared variables keep the main door values and
                                    // the UCR lookup then searches for that module and output.
                                    if(ConfNX0131.UsarPuntoAccesoUCR)
                                    {
                                        PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0131.PuntoAccesoUCR ?? 0);
                                        if (pa2 != null)
                                        {
                                            pa = pa2;
                                            telefono = pa.NSerieModuloES;
                                            numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                            NumeroPulsos = pa.NumeroCiclos ?? 1;
                                            DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                            DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                            CalendarioApertura = pa.CalendarioApertura ?? 0;
                                        }
                                    }
                                    else
                                    {
                                        // Any value other than RELE_CA selects output 2.
                                        telefono = ConfNX0131.NSerieModuloESUCR;
                                        // Solo salida A o B
                                        if (ConfNX0131.SalidaModuloCAUCR == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else
                                        {
                                            numSalidaModuloCA = 2;
                                        }

                                        // These UCR settings are read with .Value and must be
                                        // present in direct mode. The calendar is not set here:
                                        // CalendarioAperturaUCR was resolved earlier in the NX0120
                                        // family branch.
                                        NumeroPulsos = ConfNX0131.NumeroPulsosUCR.Value;
                                        DuracionPulsoON = ConfNX0131.DuracionPulsoONUCR.Value;
                                        DuracionPulsoOFF = ConfNX0131.DuracionPulsoOFFUCR.Value;
                                    }

                                    // The NX0131 opening on a closed door is a separate reader and
                                    // module pair, with its own pulses, re-open time and calendar.
                                    this.Concentrador.GetSalidaConectadaLectorUCR(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorUCR, out moduloUCR);

                                    // Both missing cases are logged, and both name the main reader
                                    // serial, because the UCR reader is found through it.
                                    if ((lectorUCR == null) || (moduloUCR == null))
                                    {
                                        if(lectorUCR == null)
                                        {
                                            e = string.Format("Se rehace la configuracion porque no se ha encontrado el lector de UCrs <{0}>", numSerieTarjetero);
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                        }
                                        if (moduloUCR == null)
                                        {
                                            e = string.Format("Se rehace la configuracion porque no se ha encontrado el modulo de E/S  <{0}> conectado a un tarjetero  ", telefono);
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                        }
                                        falloConfiguracion = true;
                                        break;
                                    }
                                    // The UCR elements are marked only after both are found.
                                    lectorUCR.procesado = true;
                                    moduloUCR.procesado = true;
                                    //Buscamos la conexion entre la salida de un modulo de E/S y la entrada de un punto de control
                                    if (!falloConfiguracion)
                                    {
                                        // The UCR door uses the same ports as the main door: port
                                        // 1 is required, while the port 4 to port 2 link is
                                        // optional and only marked.
                                        ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorUCR.Identificador, 1, moduloUCR.Identificador, 1);
                                        if (conElementos == null)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexion en concentrador");
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        conElementos.procesado = true;
                                        conElementos = this.Concentrador.GetConexionByElementos(lectorUCR.Identificador, 4, moduloUCR.Identificador, 2);
                                        if (conElementos != null)
                                        {
                                            conElementos.procesado = true;
                                        }

                                    }


                                    // This pulse check has no falloConfiguracion guard. Every
                                    // failure before it in this block leaves the loop with break,
                                    // so the flag is still false here.
                                    if (!this.Concentrador.ComprobarParametrosAcceso(moduloUCR.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque han cambiado los parametros de apertura de un acceso de concentrador");
                                        falloConfiguracion = true;
                                        break;
                                    }

                                    if (!falloConfiguracion)
                                    {
                                        // MinTiempoEntreLecturas is compared on the UCR reader,
                                        // not on the main reader.
                                        int tiempoReapertura = ConfNX0131.MinTiempoEntreLecturas;
                                        falloConfiguracion = this.Concentrador.ComprobarTiempoReapertura(lectorUCR.Identificador, tiempoReapertura);
                                    }


                                    if (!falloConfiguracion)
                                    {
                                        // CalendarioAccesoLibre_1 is the same check used for the
                                        // main door, applied here to the UCR reader with
                                        // CalendarioAperturaUCR.
                                        falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_1(lectorUCR.Identificador, CalendarioAperturaUCR);
                                        if (falloConfiguracion)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso total en el NX0010 por UCR {0}", lectorUCR.NumeroSerie));
                                        }
                                    }


                                    // pa is the UCR access point when one was resolved above, and
                                    // otherwise the main door's point from the type branch.
                                    if (!falloConfiguracion && pa != null)
                                    {
                                        falloConfiguracion = this.ComprobarElementosSeguridad(modulo.Identificador, 1, pa);
                                    }

                                }
                                else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0340)
                                {

                                    // The NX0340 call-opening path is only checked when it is
                                    // enabled. The main-code and secondary-code paths below are
                                    // always checked.
                                    if (((NX0340_En_NX0410)config).AperturaPorLlamada == true)
                                    {
                                        // The call opening keeps its own calendar value, and 0 is
                                        // compared when nothing sets it.
                                        Elemento lectorLlamada = null;
                                        Elemento moduloLlamada = null;
                                        int CalendarioAperturaLlamada = 0;
                                        NX0340_En_NX0410 ConfNX0340 = (NX0340_En_NX0410)config;

                                        // UsarPuntoAccesoLlamada is a plain bool. With an access
                                        // point, the pulse values and calendar come from it with
                                        // the usual defaults.
                                        if(ConfNX0340.UsarPuntoAccesoLlamada)
                                        {
                                            PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0340.PuntoAccesoLlamada ?? 0);
                                            if(pa2 != null)
                                            {
                                                pa = pa2;
                                                telefono = pa.NSerieModuloES;
                                                numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                                NumeroPulsos = pa.NumeroCiclos ?? 1;
                                                DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                                DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                                CalendarioAperturaLlamada = pa.CalendarioApertura ?? 0;
                                            }
                                        }
                                        else
                                        {
                                            // A null or empty module serial here makes the guard
                                            // below skip the pulse settings, but the call lookup
                                            // still runs with those values.
                                            telefono = ConfNX0340.NSerieModuloESLlamada;
                                            if (ConfNX0340.CalendarioAperturaLlamada.HasValue) { CalendarioAperturaLlamada = ConfNX0340.CalendarioAperturaLlamada.Value; }

                                            // Solo salida A o B
                                            numSalidaModuloCA = 0;
                                            // Only relays A and B are accepted. Anything else
                                            // leaves the output at 0 from the assignment above.
                                            if (ConfNX0340.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                            {
                                                numSalidaModuloCA = 1;
                                            }
                                            else if (ConfNX0340.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                            {
                                                numSalidaModuloCA = 2;
                                            }

                                            // Pulse values are taken from the call settings only
                                            // when both a module and an output were resolved.
                                            // Otherwise the values already in the shared variables
                                            // are what get compared below.
                                            if (!String.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                            {
                                                NumeroPulsos = ConfNX0340.NumeroPulsosLlamada.Value;
                                                DuracionPulsoON = ConfNX0340.DuracionPulsoONLlamada.Value;
                                                DuracionPulsoOFF = ConfNX0340.DuracionPulsoOFFLlamada.Value;
                                            }
                                        }

                                        // Unlike the NX0346, this lookup has no guard on module
                                        // serial and output, so an enabled call opening must
                                        // always resolve on the hub.
                                        this.Concentrador.GetSalidaConectadaLectorLlamada(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorLlamada, out moduloLlamada);
                                        // A failed call lookup forces a rebuild even though it is
                                        // only one of the NX0340's three openings.
                                        if ((lectorLlamada == null) || (moduloLlamada == null))
                                        {
                                            if(lectorLlamada == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR LLAMADA  del NX0340 <{0}>", numSerieTarjetero);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            if (moduloLlamada == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre el NX0340 <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por llamada ", numSerieTarjetero, telefono);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        // The call-opening elements are marked only after both are
                                        // found.
                                        lectorLlamada.procesado = true;
                                        moduloLlamada.procesado = true;

                                        if (!falloConfiguracion)
                                        {
                                            // Port 1 is required, while the port 4 to port 2 link
                                            // is optional and only marked, the same pattern as the
                                            // card door.
                                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorLlamada.Identificador, 1, moduloLlamada.Identificador, 1);
                                            if (conElementos == null)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre NX0340 <{0}> y Modulo E/S <{1}> relacionado con apertura por Llamda", numSerieTarjetero, telefono));
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            conElementos.procesado = true;
                                            conElementos = this.Concentrador.GetConexionByElementos(lectorLlamada.Identificador, 4, moduloLlamada.Identificador, 2);
                                            if (conElementos != null)
                                            {
                                                conElementos.procesado = true;
                                            }
                                        }

                                        // No falloConfiguracion guard is needed here: every
                                        // failure before it in the call block leaves the loop with
                                        // break.
                                        if (!this.Concentrador.ComprobarParametrosAcceso(moduloLlamada.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de NX0340 <{0}> por acceso con llamada", telefono));
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        if (!falloConfiguracion)
                                        {
                                            // The call opening compares against the first calendar
                                            // check. The main-code and secondary-code openings use
                                            // the second and third.
                                            falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_1(lectorLlamada.Identificador, CalendarioAperturaLlamada);
                                            if (falloConfiguracion)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en NX0340 {0} por codigo principal", numSerieTarjetero));
                                            }
                                        }

                                        // At this point pa is the call access point when one was
                                        // resolved, and otherwise the one from the type branch.
                                        if(!falloConfiguracion && pa != null)
                                        {
                                            falloConfiguracion = this.ComprobarElementosSeguridad(modulo.Identificador, 1, pa);
                                        }

                                    }

                                    // The main-code opening is always checked for the NX0340,
                                    // whatever AperturaPorLlamada says.
                                    Elemento lectorPrincipal = null;
                                    Elemento moduloPrincipal = null;
                                    int CalendarioAperturaPrincipal = 0;
                                    // A separate cast to the same configuration, kept in its own
                                    // variable for the main-code settings.
                                    NX0340_En_NX0410 ConfNX0340P = (NX0340_En_NX0410)config;
                                    // UsarPuntoAccesoPrincipal is a plain bool. A failed lookup
                                    // leaves the shared variables as the call opening or the main
                                    // door left them.
                                    if(ConfNX0340P.UsarPuntoAccesoPrincipal)
                                    {
                                        PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0340P.PuntoAccesoPrincipal ?? 0);
                                        if (pa2 != null)
                                        {
                                            pa = pa2;
                                            telefono = pa.NSerieModuloES;
                                            numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                            NumeroPulsos = pa.NumeroCiclos ?? 1;
                                            DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                            DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                            CalendarioAperturaPrincipal = pa.CalendarioApertura ?? 0;
                                        }
                                    }
                                    else
                                    {
                                        // CalendarioAperturaPrincipal starts at 0 and is only
                                        // replaced when a value is set, so an unset calendar
                                        // compares as 0.
                                        telefono = ConfNX0340P.NSerieModuloESPrincipal;
                                        if (ConfNX0340P.CalendarioAperturaPrincipal.HasValue) { CalendarioAperturaPrincipal = ConfNX0340P.CalendarioAperturaPrincipal.Value; }

                                        // Solo salida A o B
                                        numSalidaModuloCA = 0;
                                        if (ConfNX0340P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else if (ConfNX0340P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                        {
                                            numSalidaModuloCA = 2;
                                        }

                                        // As with the call opening, pulse values are only taken
                                        // when both a module and an output resolved.
                                        if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                        {
                                            NumeroPulsos = ConfNX0340P.NumeroPulsosPrincipal.Value;
                                            DuracionPulsoON = ConfNX0340P.DuracionPulsoONPrincipal.Value;
                                            DuracionPulsoOFF = ConfNX0340P.DuracionPulsoOFFPrincipal.Value;
                                        }

                                    }

                                    // The main-code lookup runs without a guard, so a missing
                                    // module serial or an output of 0 here also forces a rebuild.
                                    this.Concentrador.GetSalidaConectadaLectorCodigoPrincipal(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorPrincipal, out moduloPrincipal);
                                    // Both missing cases are logged before the single failure.
                                    if ((lectorPrincipal == null) || (moduloPrincipal == null))
                                    {
                                        if(lectorPrincipal == null)
                                        {
                                            e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR CODIGO PRINCIPAL del NX0340 <{0}>", numSerieTarjetero);
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                        }
                                        if (moduloPrincipal == null)
                                        {
                                            e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre el NX0340 <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por codigo principal ", numSerieTarjetero, telefono);
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                        }
                                        falloConfiguracion = true;
                                        break;
                                    }

                                    // Marked only after both elements are found.
                                    lectorPrincipal.procesado = true;
                                    moduloPrincipal.procesado = true;

                                    if (!falloConfiguracion)
                                    {
                                        // Main-code openings use reader port 2, with an optional
                                        // port 5 to port 2 link. Secondary-code openings use port
                                        // 3, with an optional port 6 to port 2 link. These ports
                                        // separate the three openings that can share a single
                                        // reader.
                                        ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorPrincipal.Identificador, 2, moduloPrincipal.Identificador, 1);
                                        if (conElementos == null)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre NX0340 <{0}> y Modulo E/S <{1}> relacionado con apertura por codigo principal", numSerieTarjetero, telefono));
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        conElementos.procesado = true;
                                        conElementos = this.Concentrador.GetConexionByElementos(lectorPrincipal.Identificador, 5, moduloPrincipal.Identificador, 2);
                                        if (conElementos != null)
                                        {
                                            conElementos.procesado = true;
                                        }
                                    }

                                    // This compares the module used by the main code, and a
                                    // mismatch ends the loop.
                                    if (!this.Concentrador.ComprobarParametrosAcceso(moduloPrincipal.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de NX0340 <{0}> por acceso con codigo principal", telefono));
                                        falloConfiguracion = true;
                                        break;
                                    }

                                    if (!falloConfiguracion)
                                    {
                                        // A true result means the stored calendar for the main
                                        // code differs.
                                        falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_2(lectorPrincipal.Identificador, CalendarioAperturaPrincipal);
                                        if (falloConfiguracion)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en NX0340 {0} por codigo principal", numSerieTarjetero));
                                        }
                                    }

                                    // The security check here uses the main-code module, not the
                                    // card door module.
                                    if (!falloConfiguracion && pa != null)
                                    {
                                        falloConfiguracion = this.ComprobarElementosSeguridad(moduloPrincipal.Identificador, 1, pa);
                                    }

                                    // The secondary code is the last of the three NX0340 openings.
                                    // Unlike the other two, it is only looked up when a module and
                                    // an output were resolved.
                                    Elemento lectorSecundario = null;
                                    Elemento moduloSecundario = null;
                                    int CalendarioAperturaCodigoSecundario = 0;
                                    NX0340_En_NX0410 ConfNX0340S = (NX0340_En_NX0410)config;
                                    // GetValueOrDefault treats an unset flag as false, so the
                                    // direct-module settings are read.
                                    if (ConfNX0340S.UsarPuntoAccesoSecundario.GetValueOrDefault())
                                    {
                                        PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0340S.PuntoAccesoSecundario ?? 0);
                                        if (pa2 != null)
                                        {
                                            pa = pa2;
                                            telefono = pa.NSerieModuloES;
                                            numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                            NumeroPulsos = pa.NumeroCiclos ?? 1;
                                            DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                            DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                            CalendarioAperturaCodigoSecundario = pa.CalendarioApertura ?? 0;
                                        }
                                    }
                                    else
                                    {
                                        // An empty secondary module serial is how this opening
                                        // shows up as absent, as the guard below relies on.
                                        telefono = ConfNX0340S.NSerieModuloESSecundario;
                                        if (ConfNX0340S.CalendarioAperturaSecundario.HasValue) { CalendarioAperturaCodigoSecundario = ConfNX0340S.CalendarioAperturaSecundario.Value; }

                                        // Solo salida A o B
                                        numSalidaModuloCA = 0;
                                        if (ConfNX0340S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else if (ConfNX0340S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                        {
                                            numSalidaModuloCA = 2;
                                        }

                                        // These are read with .Value even when the secondary
                                        // opening is not in use, so all three values must still be
                                        // present in direct mode or the pass throws.
                                        NumeroPulsos = ConfNX0340S.NumeroPulsosSecundario.Value;
                                        DuracionPulsoON = ConfNX0340S.DuracionPulsoONSecundario.Value;
                                        DuracionPulsoOFF = ConfNX0340S.DuracionPulsoOFFSecundario.Value;
                                    }

                                    // The secondary code is only checked when both a module and an
                                    // output were resolved. An unset secondary path means there is
                                    // nothing to compare.
                                    if (!String.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                    {
                                        // The lookup combines the reader serial with the
                                        // secondary-code module and output.
                                        this.Concentrador.GetSalidaConectadaLectorCodigoSecundario(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorSecundario, out moduloSecundario); 
                                        if ((lectorSecundario == null) || (moduloSecundario == null))
                                        {
                                            if(lectorSecundario == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR CODIGO SECUNDARIO del NX0340 <{0}>", numSerieTarjetero);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            if (moduloSecundario == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre el NX0340 <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por codigo secundario ", numSerieTarjetero, telefono);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        // Marked only after both elements are found.
                                        lectorSecundario.procesado = true;
                                        moduloSecundario.procesado = true;

                                        if (!falloConfiguracion)
                                        {
                                            // Port 3 is required, while the port 6 to port 2 link
                                            // is optional and only marked.
                                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorSecundario.Identificador, 3, moduloSecundario.Identificador, 1);
                                            if (conElementos == null)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre NX0340 <{0}> y Modulo E/S <{1}> relacionado con apertura por codigo secundario", numSerieTarjetero, telefono));
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            conElementos.procesado = true;
                                            conElementos = this.Concentrador.GetConexionByElementos(lectorSecundario.Identificador, 6, moduloSecundario.Identificador, 2);
                                            if (conElementos != null)
                                            {
                                                conElementos.procesado = true;
                                            }
                                        }
                                        // Compared on the secondary-code module.
                                        if (!this.Concentrador.ComprobarParametrosAcceso(moduloSecundario.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de NX0340 <{0}> por acceso con codigo secundario", telefono));
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        if (!falloConfiguracion)
                                        {
                                            // The third calendar check belongs to the secondary
                                            // code.
                                            falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_3(lectorSecundario.Identificador, CalendarioAperturaCodigoSecundario);
                                            if (falloConfiguracion)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en NX0340 {0} por codigo secundario", numSerieTarjetero));
                                            }
                                        }

                                        // pa is the secondary access point when one was resolved,
                                        // and otherwise whatever earlier blocks left.
                                        if (!falloConfiguracion && pa != null)
                                        {
                                            falloConfiguracion = this.ComprobarElementosSeguridad(moduloSecundario.Identificador, 1, pa);
                                        }
                                    }
                                }
                                else if (recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0346)
                                {
                                    // The NX0346 block mirrors the NX0340 one but is reached
                                    // through the hub record, and each of its three openings is
                                    // guarded by a module serial and output check.
                                    Elemento lectorLlamada = null;
                                    Elemento moduloLlamada = null;
                                    int CalendarioAperturaLlamada = 0;
                                    // Cast again because the typed variable from the earlier
                                    // branch is out of scope.
                                    NX0346 ConfNX0346 = (NX0346)config;

                                    // The call-opening enable flag stored in the hub is compared
                                    // first, and this happens whether or not the flag is on.
                                    falloConfiguracion = this.Concentrador.AperturaPorLlamada(numSerieTarjetero, ConfNX0346.AperturaPorLlamada);
                                    // Only this call-enable mismatch is logged, and the
                                    // call-opening details below are skipped when it is found.
                                    if (falloConfiguracion)
                                    {
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en al acceso por llamada perdida en concentrador {0}", numSerieTarjetero));
                                    }

                                    // The call opening is only examined when it is enabled and the
                                    // enable flag matched.
                                    if (ConfNX0346.AperturaPorLlamada == true && !falloConfiguracion)
                                    {
                                        if (ConfNX0346.UsarPuntoAccesoLlamada)
                                        {
                                            PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0346.PuntoAccesoLlamada ?? 0);
                                            if (pa2 != null)
                                            {
                                                pa = pa2;
                                                telefono = pa.NSerieModuloES;
                                                numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                                NumeroPulsos = pa.NumeroCiclos ?? 1;
                                                DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                                DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                                CalendarioAperturaLlamada = pa.CalendarioApertura ?? 0;
                                            }
                                        }
                                        else
                                        {
                                            // The internal relay uses the hub's own serial as the
                                            // module.
                                            if(ConfNX0346.ActivarReleInternoLlamada)
                                            {
                                                telefono = recurso.NSerie;
                                            }
                                            else
                                            {
                                                telefono = ConfNX0346.NSerieModuloESLlamada;
                                            }

                                            // An unset calendar leaves CalendarioAperturaLlamada
                                            // at 0.
                                            if (ConfNX0346.CalendarioAperturaLlamada.HasValue) { CalendarioAperturaLlamada = ConfNX0346.CalendarioAperturaLlamada.Value; }

                                            // Solo salida A o B
                                            numSalidaModuloCA = 0;
                                            // The NX0346 accepts relays A to D for the call
                                            // opening, outputs 1 to 4. Anything else leaves 0, and
                                            // the call lookup is then skipped.
                                            if (ConfNX0346.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                            {
                                                numSalidaModuloCA = 1;
                                            }
                                            else if (ConfNX0346.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                            {
                                                numSalidaModuloCA = 2;
                                            }
                                            else if (ConfNX0346.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CC)
                                            {
                                                numSalidaModuloCA = 3;
                                            }
                                            else if (ConfNX0346.SalidaModuloCALlamada == Lector_RFID_NX0125.SalidaModulo.RELE_CD)
                                            {
                                                numSalidaModuloCA = 4;
                                            }

                                            // Pulse values are replaced only when the call opening
                                            // has both a module and an output.
                                            if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                            {
                                                NumeroPulsos = ConfNX0346.NumeroPulsosLlamada.Value;
                                                DuracionPulsoON = ConfNX0346.DuracionPulsoONLlamada.Value;
                                                DuracionPulsoOFF = ConfNX0346.DuracionPulsoOFFLlamada.Value;
                                            }
                                        }

                                        // With no module or output, the call opening is not looked
                                        // up at all, so an unresolved call opening does not force
                                        // a rebuild here.
                                        if (!String.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                        {

                                            // The same lookup as the NX0340 call opening.
                                            this.Concentrador.GetSalidaConectadaLectorLlamada(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorLlamada, out moduloLlamada);
                                            if ((lectorLlamada == null) || (moduloLlamada == null))
                                            {
                                                if (lectorLlamada == null)
                                                {
                                                    e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR LLAMADA PERDIDA de concentrador <{0}>", numSerieTarjetero);
                                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                                }
                                                if (moduloLlamada == null)
                                                {
                                                    e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre concentrador <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por llamada perdida ", numSerieTarjetero, telefono);
                                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                                }
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            // Marked only after both elements are found.
                                            lectorLlamada.procesado = true;
                                            moduloLlamada.procesado = true;

                                            if (!falloConfiguracion)
                                            {
                                                // Port 1 is required, while the port 4 to port 2
                                                // link is optional and only marked.
                                                ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorLlamada.Identificador, 1, moduloLlamada.Identificador, 1);
                                                if (conElementos == null)
                                                {
                                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre <{0}> y <{1}> relacionado con apertura por llamada perdida en concentrador", numSerieTarjetero, telefono));
                                                    falloConfiguracion = true;
                                                    break;
                                                }
                                                conElementos.procesado = true;
                                                conElementos = this.Concentrador.GetConexionByElementos(lectorLlamada.Identificador, 4, moduloLlamada.Identificador, 2);
                                                if (conElementos != null)
                                                {
                                                    conElementos.procesado = true;
                                                }
                                            }

                                            // A false result means the stored pulse settings for
                                            // the call module differ.
                                            if (!this.Concentrador.ComprobarParametrosAcceso(moduloLlamada.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de concentrador <{0}> por acceso con llamada perdida", telefono));
                                                falloConfiguracion = true;
                                                break;
                                            }

                                            if (!falloConfiguracion)
                                            {
                                                // The first calendar check is used for the call
                                                // opening.
                                                falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_1(lectorLlamada.Identificador, CalendarioAperturaLlamada);
                                                if (falloConfiguracion)
                                                {
                                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en concentrador {0} por llamada perdida", numSerieTarjetero));
                                                }
                                            }

                                        }

                                    }

                                    // This security check runs after the call block whether or not
                                    // the call opening was enabled, using the card door module and
                                    // the latest pa.
                                    if (!falloConfiguracion && pa != null)
                                    {
                                        falloConfiguracion = this.ComprobarElementosSeguridad(modulo.Identificador, 1, pa);
                                    }

                                    // State for the main-code opening. The elements stay null when
                                    // the guarded lookup below is skipped.
                                    Elemento lectorPrincipal = null;
                                    Elemento moduloPrincipal = null;
                                    int CalendarioAperturaPrincipal = 0;
                                    NX0346 ConfNX0346P = (NX0346)config;
                                    // A plain bool. A failed lookup keeps the previous shared
                                    // values.
                                    if (ConfNX0346P.UsarPuntoAccesoPrincipal)
                                    {
                                        PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0346P.PuntoAccesoPrincipal ?? 0);
                                        if (pa2 != null)
                                        {
                                            pa = pa2;
                                            telefono = pa.NSerieModuloES;
                                            numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                            NumeroPulsos = pa.NumeroCiclos ?? 1;
                                            DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                            DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                            CalendarioAperturaPrincipal = pa.CalendarioApertura ?? 0;
                                        }
                                    }
                                    else
                                    {
                                        // The internal relay uses the hub's own serial as the
                                        // module for the main code.
                                        if (ConfNX0346P.ActivarReleInternoPrincipal)
                                        {
                                            telefono = recurso.NSerie;
                                        }
                                        else
                                        {
                                            telefono = ConfNX0346P.NSerieModuloESPrincipal;
                                        }

                                        if (ConfNX0346P.CalendarioAperturaPrincipal.HasValue) { CalendarioAperturaPrincipal = ConfNX0346P.CalendarioAperturaPrincipal.Value; }

                                        // Solo salida A o B
                                        numSalidaModuloCA = 0;
                                        if (ConfNX0346P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else if (ConfNX0346P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                        {
                                            numSalidaModuloCA = 2;
                                        }
                                        else if (ConfNX0346P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CC)
                                        {
                                            numSalidaModuloCA = 3;
                                        }
                                        else if (ConfNX0346P.SalidaModuloCAPrincipal == Lector_RFID_NX0125.SalidaModulo.RELE_CD)
                                        {
                                            numSalidaModuloCA = 4;
                                        }

                                        // Pulse values are replaced only when a module and an
                                        // output resolved.
                                        if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                        {
                                            NumeroPulsos = ConfNX0346P.NumeroPulsosPrincipal.Value;
                                            DuracionPulsoON = ConfNX0346P.DuracionPulsoONPrincipal.Value;
                                            DuracionPulsoOFF = ConfNX0346P.DuracionPulsoOFFPrincipal.Value;
                                        }
                                    }

                                    // The main-code opening is skipped entirely when it has no
                                    // module or output, which leaves lectorPrincipal and
                                    // moduloPrincipal null.
                                    if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                    {
                                        // The same lookup as for the NX0340.
                                        this.Concentrador.GetSalidaConectadaLectorCodigoPrincipal(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorPrincipal, out moduloPrincipal);
                                        if ((lectorPrincipal == null) || (moduloPrincipal == null))
                                        {
                                            if (lectorPrincipal == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR CODIGO PRINCIPAL del NX0340 <{0}>", numSerieTarjetero);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            if (moduloPrincipal == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre el NX0340 <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por codigo principal ", numSerieTarjetero, telefono);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        lectorPrincipal.procesado = true;
                                        moduloPrincipal.procesado = true;

                                        if (!falloConfiguracion)
                                        {
                                            // Port 2 is required, while the port 5 to port 2 link
                                            // is optional and only marked.
                                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorPrincipal.Identificador, 2, moduloPrincipal.Identificador, 1);
                                            if (conElementos == null)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre NX0340 <{0}> y Modulo E/S <{1}> relacionado con apertura por codigo principal", numSerieTarjetero, telefono));
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            conElementos.procesado = true;
                                            conElementos = this.Concentrador.GetConexionByElementos(lectorPrincipal.Identificador, 5, moduloPrincipal.Identificador, 2);
                                            if (conElementos != null)
                                            {
                                                conElementos.procesado = true;
                                            }
                                        }

                                        // A false result means the stored pulse settings differ.
                                        if (!this.Concentrador.ComprobarParametrosAcceso(moduloPrincipal.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de nX0346 <{0}> por acceso con codigo principal", telefono));
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        if (!falloConfiguracion)
                                        {
                                            // The second calendar check is used for the main code.
                                            falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_2(lectorPrincipal.Identificador, CalendarioAperturaPrincipal);
                                            if (falloConfiguracion)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en NX0346 {0} por codigo principal", numSerieTarjetero));
                                            }
                                        }
                                    }

                                    if (!falloConfiguracion && pa != null)
                                    {
                                        // When the main-code lookup was skipped, moduloPrincipal
                                        // is null and the card door module is used instead.
                                        falloConfiguracion = this.ComprobarElementosSeguridad((moduloPrincipal ?? modulo).Identificador, 1, pa);
                                    }

                                    // State for the secondary-code opening. The elements stay null
                                    // when the guarded lookup below is skipped.
                                    Elemento lectorSecundario = null;
                                    Elemento moduloSecundario = null;
                                    int CalendarioAperturaCodigoSecundario = 0;
                                    NX0346 ConfNX0346S = (NX0346)config;
                                    // Comparing with true treats an unset flag as false.
                                    if (ConfNX0346S.UsarPuntoAccesoSecundario == true)
                                    {
                                        PuntoAcceso pa2 = GetPuntoAcceso(ConfNX0346S.PuntoAccesoSecundario ?? 0);
                                        if (pa2 != null)
                                        {
                                            pa = pa2;
                                            telefono = pa.NSerieModuloES;
                                            numSalidaModuloCA = Convert.ToInt32(pa.SalidaModuloES.Value) + 1;
                                            NumeroPulsos = pa.NumeroCiclos ?? 1;
                                            DuracionPulsoON = pa.DuracionPulsoON ?? 1;
                                            DuracionPulsoOFF = pa.DuracionPulsoOFF ?? 0;
                                            CalendarioAperturaCodigoSecundario = pa.CalendarioApertura ?? 0;
                                        }
                                    }
                                    else
                                    {
                                        // The internal relay uses the hub's own serial as the
                                        // module for the secondary code.
                                        if (ConfNX0346S.ActivarReleInternoSecundario)
                                        {
                                            telefono = recurso.NSerie;
                                        }
                                        else
                                        {
                                            telefono = ConfNX0346S.NSerieModuloESSecundario;
                                        }
                                        if (ConfNX0346S.CalendarioAperturaSecundario.HasValue) { CalendarioAperturaCodigoSecundario = ConfNX0346S.CalendarioAperturaSecundario.Value; }

                                        // Solo salida A o B
                                        numSalidaModuloCA = 0;
                                        if (ConfNX0346S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CA)
                                        {
                                            numSalidaModuloCA = 1;
                                        }
                                        else if (ConfNX0346S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CB)
                                        {
                                            numSalidaModuloCA = 2;
                                        }
                                        else if (ConfNX0346S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CC)
                                        {
                                            numSalidaModuloCA = 3;
                                        }
                                        else if (ConfNX0346S.SalidaModuloCASecundario == Lector_RFID_NX0125.SalidaModulo.RELE_CD)
                                        {
                                            numSalidaModuloCA = 4;
                                        }

                                        // Pulse values are replaced only when a module and an
                                        // output resolved.
                                        if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                        {
                                            NumeroPulsos = ConfNX0346S.NumeroPulsosSecundario.Value;
                                            DuracionPulsoON = ConfNX0346S.DuracionPulsoONSecundario.Value;
                                            DuracionPulsoOFF = ConfNX0346S.DuracionPulsoOFFSecundario.Value;
                                        }
                                    }

                                    // Skipped entirely when the secondary code has no module or
                                    // output.
                                    if (!string.IsNullOrEmpty(telefono) && numSalidaModuloCA != 0)
                                    {
                                        this.Concentrador.GetSalidaConectadaLectorCodigoSecundario(numSerieTarjetero, telefono, numSalidaModuloCA, out lectorSecundario, out moduloSecundario);
                                        if ((lectorSecundario == null) || (moduloSecundario == null))
                                        {
                                            if (lectorSecundario == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado el elemento relacionado con la APERTURA POR CODIGO SECUNDARIO del NX0346 <{0}>", numSerieTarjetero);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            if (moduloSecundario == null)
                                            {
                                                e = string.Format("Se rehace la configuracion porque no se ha encontrado la conexión entre el NX0346 <{0}>  y el modulo de E/S  <{1}> relacionada con apertura por codigo secundario ", numSerieTarjetero, telefono);
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                            }
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        lectorSecundario.procesado = true;
                                        moduloSecundario.procesado = true;

                                        if (!falloConfiguracion)
                                        {
                                            // Port 3 is required, while the port 6 to port 2 link
                                            // is optional and only marked.
                                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lectorSecundario.Identificador, 3, moduloSecundario.Identificador, 1);
                                            if (conElementos == null)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una conexion entre NX0346 <{0}> y Modulo E/S <{1}> relacionado con apertura por codigo secundario", numSerieTarjetero, telefono));
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            conElementos.procesado = true;
                                            conElementos = this.Concentrador.GetConexionByElementos(lectorSecundario.Identificador, 6, moduloSecundario.Identificador, 2);
                                            if (conElementos != null)
                                            {
                                                conElementos.procesado = true;
                                            }
                                        }

                                        // Compared on the secondary-code module.
                                        if (!this.Concentrador.ComprobarParametrosAcceso(moduloSecundario.Identificador, NumeroPulsos, DuracionPulsoON, DuracionPulsoOFF))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque han cambiado los parametros de apertura de NX0346 <{0}> por acceso con codigo secundario", telefono));
                                            falloConfiguracion = true;
                                            break;
                                        }

                                        if (!falloConfiguracion)
                                        {
                                            // The third calendar check is used for the secondary
                                            // code.
                                            falloConfiguracion = this.Concentrador.CalendarioAccesoLibre_3(lectorSecundario.Identificador, CalendarioAperturaCodigoSecundario);
                                            if (falloConfiguracion)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario de acceso libre en NX0346 {0} por codigo secundario", numSerieTarjetero));
                                            }
                                        }
                                    }

                                    if (!falloConfiguracion && pa != null)
                                    {
                                        // Falls back to the card door module when the secondary
                                        // lookup was skipped.
                                        falloConfiguracion = this.ComprobarElementosSeguridad((moduloSecundario ?? modulo).Identificador, 1, pa);
                                    }

                                }

                                // Acceso con codigo o con tarjeta mas teclado en lector de activos
                                if ( recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0126 ||
                                     recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0125 ||
                                     recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0120 ||
                                     recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0346 )
                                {
                                    // A keypad attached to this reader is found by
                                    // DispositivoAsociado, and only the first match is compared.
                                    var listTeclado = bd.REC_Recursos
                                                        .Where(x => x.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_TECLADO);

                                    // The keypad query is not filtered by hub. Every keypad in the
                                    // database is read until one names this reader, the first
                                    // match decides, and the loop stops there whatever the result.
                                    foreach (var refTeclado in listTeclado)
                                    {
                                        // Each keypad's configuration is read and cast to Teclado.
                                        // A keypad whose configuration has another type throws and
                                        // ends the pass in the error state.
                                        Teclado ConfTeclado = (Teclado)PAComun.ExtensionBD.LeerConfiguracion(refTeclado);
                                        // An unset DispositivoAsociado is compared as 0.
                                        if ((ConfTeclado.DispositivoAsociado ?? 0) == recurso.ID)
                                        {
                                            // A true result is taken as a mismatch, and no log
                                            // message is written for keypad differences. When no
                                            // keypad matches, falloConfiguracion keeps the value
                                            // left by the checks above.
                                            falloConfiguracion = this.Concentrador.ComprobarParametrosTeclado(lector.Identificador, refTeclado.NSerie, ConfTeclado);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (AccesoTarjetero == 1)
                        {
                            // Plain readers are only looked up and marked. No module, connection
                            // or pulse check applies to them.
                            Elemento lector = this.Concentrador.GetTarjeteroByNumeroSerie(numSerieTarjetero);
                            if (lector == null)
                            {
                                e = string.Format("Se rehace la configuracion porque no se ha encontrado tarjetero <{0}> de concentrador", numSerieTarjetero);
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                falloConfiguracion = true;
                                break;
                            }
                            Int64 numSerieTarjetero64 = lector.Identificador;
                            // Only the reader element is marked, since a plain reader has no
                            // connection to claim.
                            lector.procesado = true;

                            // 18/5/24
                            // Para la comprobación de un fallo al contar con la opción TAC o Activos el tarjetero está o está configurado
                            // pero no cumple consistencia en que los parámetros de marcación de presencia estén bien configurados.
                            // p0 0 -> primera parte de ls datos para TAC ó Activos
                            // p0 1 -> segunda parte de los datos
                            if ((recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0125 ||
                                recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0120 ||
                                recurso.IDTipoRecurso == ConfiguracionRecursoXML.TIPO_RECURSO_NX0126) && bLectorEspecial != this.Concentrador.EsTarjeteroEspecial((int)numSerieTarjetero64))
                            {
                                // For these types the special-reader flag must match the hub. This
                                // covers presence or asset settings that can be misconfigured even
                                // while the reader itself is present.
                                falloConfiguracion = true;
                            }

                        }
                        else if (AccesoTarjetero == 2)
                        {
                            // The reader and the single asset control point are both looked up
                            // before either is tested, so the reader is reported first when both
                            // are missing.
                            Elemento lector = this.Concentrador.GetLectorActivosByNumeroSerie(numSerieTarjetero);
                            Elemento puntoControl = this.Concentrador.GetPuntoControlActivos();
                            if (lector == null)
                            {
                                e = string.Format("Se rehace la configuracion porque no se ha encontrado lector de activos <{0}>", numSerieTarjetero);
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                falloConfiguracion = true;
                                break;
                            }
                            // The control point is looked up again for every UDL500 that is not in
                            // asset mode, and its absence forces a rebuild.
                            if (puntoControl == null)
                            {
                                e = "Se rehace la configuracion porque no se ha encontrado el punto de control de activos";
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                falloConfiguracion = true;
                                break;
                            }
                            Int64 numSerieTarjetero64 = lector.Identificador;
                            Int64 numSeriePc64 = puntoControl.Identificador;

                            // Both elements are marked before the connection check, so they count
                            // as claimed even when the connection is missing and the loop ends.
                            lector.procesado = true;
                            puntoControl.procesado = true;

                            // A link from reader port 1 to control point port 1 must exist.
                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(lector.Identificador, 1, puntoControl.Identificador, 1);
                            if (conElementos == null)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexión entre un lector de activos y el punto de control");
                                falloConfiguracion = true;
                                break;
                            }
                            conElementos.procesado = true;
                        }

                        // The result of GestionIncidencia is stored directly, so a true result is
                        // treated as an incident mismatch.
                        if(!falloConfiguracion)
                        {
                            // The incident output is checked for every resource. When no module or
                            // output is set, the empty string and 0 are what get compared.
                            falloConfiguracion = this.Concentrador.GestionIncidencia(numSerieTarjetero, numSerieTarjeteroIncidencia, numSalidaModuloEsIncidencia);
                            if (falloConfiguracion)
                            {
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque hay cambio en calendario el modulo relacionado con las incidencias"));
                            }
                        }
                    }

                    


                    // Actions are only compared when every resource matched.
                    if (!falloConfiguracion)
                    {
                        // Revisamos las acciones
                        REC_Recurso config = bd.REC_Recursos.Where(x => x.ID == this.Concentrador.Identificador).FirstOrDefault();
                        if (config == null)
                        {
                            // If the hub record is missing, the method returns without changing
                            // state, so the same check runs again on the next pass.
                            return;
                        }

                        // Version 0 hubs keep their actions in the NX0410 configuration, and
                        // version 1 uses NX0346 below. Other versions have no action check.
                        if (this.Concentrador.VersionHardware == 0)
                        {
                            // The cast throws when the hub's configuration is not an NX0410, which
                            // ends the pass in the error state. A null configuration skips the
                            // action check.
                            NX0410 NX0410 = (NX0410)config.LeerConfiguracion();
                            if (NX0410 != null)
                            {
                                List<NX0410.Accion> acciones = NX0410.Acciones;
                                if (acciones != null)
                                {
                                    foreach (NX0410.Accion a in acciones)
                                    {
                                        // Each NX0410 action links a reader input to a module
                                        // output. Its timings are compared on the input side
                                        // (modulo2), using cycles, time open and time closed.
                                        string NumSerieTarjetero = a.Origen;
                                        // idEntrada is the reader input the action is attached to.
                                        int idEntrada = a.Entrada;
                                        telefono = a.Destino;
                                        numSalidaModuloCA = a.Salida;
                                        int tiempoA = a.TiempoAbierto;
                                        int tiempoC = a.TiempoCerrado;
                                        int numCiclos = a.NumCiclos;


                                        Elemento modulo1 = null;
                                        Elemento modulo2 = null;

                                        //Buscamos que el tarjetero tenga conectada una salida de un M.E/S 
                                        this.Concentrador.GetSalidaConectadaEntrada(NumSerieTarjetero, idEntrada, telefono, numSalidaModuloCA, out modulo1, out modulo2);
                                        // Both ends of the action must exist, otherwise the hub is
                                        // rebuilt. The log entry shows the module, output, reader
                                        // and input.
                                        if ((modulo1 == null) || (modulo2 == null))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una salida ({0}-{1})conectada a una entrada({2}-{3})",
                                                                                                                           telefono, numSalidaModuloCA, NumSerieTarjetero, idEntrada));
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        modulo1.procesado = true;   // El tarjetero
                                        modulo2.procesado = true;   // La entrada

                                        //Buscamos la conexion entre la salida de un modulo de E/S y una entrada.
                                        ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(modulo1.Identificador, 1, modulo2.Identificador, 1);
                                        if (conElementos == null)
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexión entre una salida y una entradaconectada a una entrada");
                                            falloConfiguracion = true;
                                            break;
                                        }
                                        conElementos.procesado = true;

                                        // tiempoA and tiempoC are whole numbers from the action,
                                        // passed where durations are compared. A mismatch forces a
                                        // rebuild.
                                        if (!falloConfiguracion && !this.Concentrador.ComprobarParametrosAcceso(modulo2.Identificador, numCiclos, tiempoA, tiempoC))
                                        {
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque han cambiado los parametros de una accion");
                                            falloConfiguracion = true;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // Version 1 hubs keep their actions in the NX0346 configuration, read
                            // from the same hub record.
                            if (this.Concentrador.VersionHardware == 1)
                            {
                                NX0346 NX0346 = (NX0346)config.LeerConfiguracion();
                                if (NX0346 != null)
                                {
                                    List<NX0346.TipoAccion> acciones = NX0346.Acciones;
                                    if (acciones != null)
                                    {
                                        foreach (NX0346.TipoAccion a in acciones)
                                        {
                                            // An unset UsarPuntoAcceso counts as false.
                                            bool usarPuntoAcceso = false;
                                            if (a.UsarPuntoAcceso.HasValue)
                                            {
                                                usarPuntoAcceso = a.UsarPuntoAcceso.Value;
                                            }
                                            if (usarPuntoAcceso)
                                            {
                                                // Access-point mode is only used when an access
                                                // point number is actually set. Otherwise the
                                                // action's own destination and timings are used.
                                                usarPuntoAcceso = a.PuntoAcceso.HasValue;
                                            }
                                            string NumSerieTarjetero = a.Origen;
                                            int idEntrada = a.Entrada;
                                            int TiempoA = 0;
                                            int TiempoC = 0;
                                            int numCiclos = 0;
                                            PuntoAcceso punto = null;
                                            // With an access point, telefono and the output come
                                            // from it. If GetPuntoAcceso returns null, the shared
                                            // variables keep their previous values and the timings
                                            // stay at 0.
                                            if (usarPuntoAcceso)
                                            {
                                                int puntoAcceso = a.PuntoAcceso ?? 0;
                                                punto = GetPuntoAcceso(puntoAcceso);
                                                if (punto != null)
                                                {
                                                    telefono = punto.NSerieModuloES;
                                                    numSalidaModuloCA = Convert.ToInt32(punto.SalidaModuloES.Value) + 1;
                                                    numCiclos = punto.NumeroCiclos ?? 1;
                                                    // Durations are truncated to whole numbers for the
                                                    // action comparison: for example, 2.7 becomes 2.
                                                    // Unset values fall back to 0 OFF and 1 ON.
                                                    TiempoC = (int)(punto.DuracionPulsoOFF ?? 0);
                                                    TiempoA = (int)(punto.DuracionPulsoON ?? 1);
                                                    CalendarioApertura = punto.CalendarioApertura ?? 0;
                                                }
                                            }
                                            else
                                            {
                                                // Without an access point, the action's own
                                                // destination, output and timings are used.
                                                telefono = a.Destino;
                                                numSalidaModuloCA = a.Salida;
                                                TiempoA = a.TiempoAbierto;
                                                TiempoC = a.TiempoCerrado;
                                                numCiclos = a.NumCiclos;
                                            }

                                            Elemento modulo1 = null;
                                            Elemento modulo2 = null;

                                            //Buscamos que el tarjetero tenga conectada una salida de un M.E/S 
                                            this.Concentrador.GetSalidaConectadaEntrada(NumSerieTarjetero, idEntrada, telefono, numSalidaModuloCA, out modulo1, out modulo2);
                                            // The same failure handling as for version 0.
                                            if ((modulo1 == null) || (modulo2 == null))
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, string.Format("Se rehace la configuracion porque no se ha encontrado una salida ({0}-{1})conectada a una entrada({2}-{3})",
                                                                                                                               telefono, numSalidaModuloCA, NumSerieTarjetero, idEntrada));
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            modulo1.procesado = true;   // El tarjetero
                                            modulo2.procesado = true;   // La entrada

                                            //Buscamos la conexion entre la salida de un modulo de E/S y una entrada.
                                            ConexionElementos conElementos = this.Concentrador.GetConexionByElementos(modulo1.Identificador, 1, modulo2.Identificador, 1);
                                            if (conElementos == null)
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque no se ha encontrado una conexión entre una salida y una entradaconectada a una entrada");
                                                falloConfiguracion = true;
                                                break;
                                            }
                                            conElementos.procesado = true;

                                            if (!falloConfiguracion && !this.Concentrador.ComprobarParametrosAcceso(modulo2.Identificador, numCiclos, TiempoA, TiempoC))
                                            {
                                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Se rehace la configuracion porque han cambiado los parametros de una accion");
                                                falloConfiguracion = true;
                                                break;
                                            }

                                            // Only actions tied to an access point get the
                                            // security check, made on the input element.
                                            if (!falloConfiguracion && punto != null)
                                            {
                                                falloConfiguracion = this.ComprobarElementosSeguridad(modulo2.Identificador, 1, punto);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // v. 1.1.5 16-05-2023   En NX0410 en el caso de TAC y Activos puede ser que ninguna de las antenas tengan la opción de activados o TAC asociada
                    //                       pero el TAC ó Activos podrian estar configurados
                    if (!falloConfiguracion)
                    {
                        // The bus check only applies to version 0 hubs.
                        if (this.Concentrador.VersionHardware == 0)
                        {
                            // The hub record is read again through the same data context.
                            var cRecurso = bd.REC_Recursos.Where(x => x.ID == this.Concentrador.Identificador).FirstOrDefault();
                            NX0410 configNX0410 = (NX0410)cRecurso.LeerConfiguracion();
                            if (configNX0410 != null)
                            {
                                // numElementos stays 0 when parameter 1000 returns no row, and
                                // then the loop below does not run.
                                int numElementos = 0;
                                var sql = string.Format("SELECT Valor FROM _Configuracion WHERE idParametro =  1000");
                                // Each GetDataReader is paired with CerrarDataReader before the
                                // next query is issued.
                                MySqlDataReader reader = this.Concentrador.GetDataReader(sql);
                                while (reader.Read())
                                {
                                    // When several rows come back, the last one wins.
                                    numElementos = reader.GetInt32(0);
                                }
                                this.Concentrador.CerrarDataReader();

                                int tb;
                                // The four bus types configured in the database, in bus order.
                                NX0410.TTipoDeBus[] vTipoBus = new NX0410.TTipoDeBus[] { configNX0410.TipoDeBus1,
                                                                                     configNX0410.TipoDeBus2,
                                                                                     configNX0410.TipoDeBus3,
                                                                                     configNX0410.TipoDeBus4 };

                                // Parameter 1000 holds how many buses the hub reports, and
                                // parameters 2001, 2002 and so on hold each bus type. For example,
                                // bus 3 is read from 2000 + 2 + 1 = 2003. vTipoBus has four
                                // entries, so numElementos is expected to be 4 or fewer.
                                for (int i = 0; i < numElementos; i++)
                                {
                                    // Reset for each bus, so a missing row compares as RS485
                                    // instead of reusing the previous bus value.
                                    tb = 0;
                                    sql = string.Format("SELECT Valor FROM _Configuracion WHERE idParametro = {0}", (2000 + i + 1));
                                    reader = this.Concentrador.GetDataReader(sql);
                                    while (reader.Read())
                                    {
                                        tb = reader.GetInt32(0);
                                    }
                                    this.Concentrador.CerrarDataReader();

                                    // A stored value of 1 must match RBUS and a stored value of 0
                                    // must match RS485. If the query returns no row, tb stays 0
                                    // and is compared as RS485.
                                    if (((tb == 1) && (vTipoBus[i] != NX0410.TTipoDeBus.RBUS)) ||
                                        ((tb == 0) && (vTipoBus[i] != NX0410.TTipoDeBus.RS485)))
                                    {
                                        // Only the first bus that differs is logged.
                                        falloConfiguracion = true;
                                        string mensaje = string.Format("Se rehace la configuración proque se ha detectado un cambio en la velocidad del bus {0}", i + 1);
                                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, mensaje);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (!falloConfiguracion)
                    {
                        // Phone, code and serial checks apply to version 1 hubs only.
                        if (this.Concentrador.VersionHardware == 1)
                        {
                            string sql;
                            MySqlDataReader reader;
                            // These default to an empty string or 0, so a missing stored parameter
                            // compares as empty or zero.
                            string telefonoDia = "", telefonoNoche = "";
                            int horaInicioDia = 0, horaInicioNoche = 0;
                            string codigoAperturaPrincipal = "";
                            string codigoAperturaSecundario = "";

                            // The hub record is read again for the configuration and serial
                            // checks.
                            recursoAntena = bd.REC_Recursos.
                                            Where(x => x.ID == this.Concentrador.Identificador).
                                            FirstOrDefault();

                            // The cast throws when the hub configuration has another type.
                            NX0346 ConfigNXu346 = (NX0346)PAComun.ExtensionBD.LeerConfiguracion(recursoAntena);

                            // A null configuration skips both the phone check and the serial
                            // check.
                            if (ConfigNXu346 != null)
                            {
                                // En caso de que el concentrador tenga algún acceso al que no se hace referencia en los MS o
                                // no está customizado
                                for (int i = 0; i < 6; i++)
                                {
                                    // Parameters 7000 to 7005 map in order to day phone, night
                                    // phone, day start hour, night start hour, main code and
                                    // secondary code. The switch index and this offset must stay
                                    // in step.
                                    sql = string.Format("SELECT Valor FROM _Configuracion WHERE idParametro = {0}", (7000 + i));
                                    // A missing parameter row leaves its variable at the default.
                                    reader = this.Concentrador.GetDataReader(sql);
                                    while (reader.Read())
                                    {
                                        // The loop index decides which variable receives this
                                        // parameter.
                                        switch (i)
                                        {
                                            case 0:
                                                telefonoDia = reader.GetString(0);
                                                break;
                                            case 1:
                                                telefonoNoche = reader.GetString(0);
                                                break;
                                            case 2:
                                                horaInicioDia = reader.GetInt32(0);
                                                break;
                                            case 3:
                                                horaInicioNoche = reader.GetInt32(0);
                                                break;
                                            case 4:
                                                codigoAperturaPrincipal = reader.GetString(0);
                                                break;
                                            case 5:
                                                codigoAperturaSecundario = reader.GetString(0);
                                                break;
                                            default: break;

                                        }
                                    }
                                    // Closed after each parameter read and before the next query.
                                    this.Concentrador.CerrarDataReader();
                                }

                                // A null code in the configuration is compared as an empty string,
                                // because a missing stored value also leaves the local variable at
                                // "".
                                string telefonoDiaConfig = (ConfigNXu346.CodigoAperturaPrincipal != null) ? ConfigNXu346.CodigoAperturaPrincipal : "";
                                string codigoAperturaSecundarioConfig = (ConfigNXu346.CodigoAperturaSecundario != null) ? ConfigNXu346.CodigoAperturaSecundario : "";

                                if ((telefonoDia != ConfigNXu346.TelefonoDia) ||
                                    (telefonoNoche != ConfigNXu346.TelefonoNoche) ||
                                    (horaInicioDia != ConfigNXu346.HoraInicioDia) ||
                                    (horaInicioNoche != ConfigNXu346.HoraInicioNoche) ||
                                    (codigoAperturaPrincipal != telefonoDiaConfig) ||
                                    (codigoAperturaSecundario != codigoAperturaSecundarioConfig))
                                {
                                    // One message covers all six differences.
                                    falloConfiguracion = true;
                                    string mensaje = string.Format("Se rehace la configuracion. Cambio en la configuracion de parametros telefónicos de un concentrador");
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, mensaje);
                                }

                                // A posteriori la comprobación del número de serie -> variable falloConfiguracion
                                if (!falloConfiguracion)
                                {
                                    // Parameter 0 holds the serial number stored on the hub. It is
                                    // only read after the phone settings match, so each pass logs
                                    // a single rebuild reason.
                                    sql = string.Format("SELECT Valor FROM _Configuracion WHERE idParametro = 0");
                                    // When no row is returned, the serial is not compared and no
                                    // rebuild follows.
                                    reader = this.Concentrador.GetDataReader(sql);
                                    while (reader.Read())
                                    {
                                        // The serial numbers are compared as strings.
                                        if (recursoAntena.NSerie != reader.GetString(0))
                                        {
                                            falloConfiguracion = true;
                                            string mensaje = string.Format("Se rehace la configuracion. Cambio en el numero de serie del concentrador");
                                            Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, mensaje);
                                            break;
                                        }
                                    }
                                    this.Concentrador.CerrarDataReader();
                                }
                            }

                        }
                    }
 
                    // Revisamos que todos los elementos han sido encontrados
                    if (!falloConfiguracion)
                    {
                        int numElementos;
                        int numConexiones;
                        Elemento element;
                        ConexionElementos con;

                        // The counts are read once, and the loops below index elements and
                        // connections from 0.
                        numElementos = this.Concentrador.GetNumElementos();
                        numConexiones = this.Concentrador.GetNumConexiones();

                        // Final sweep. Any element or connection that no check above claimed is
                        // treated as configuration the database no longer describes, so the hub is
                        // rebuilt.
                        for (int i = 0; i < numElementos; ++i)
                        {
                            // Index order decides which unclaimed element is reported first.
                            element = this.Concentrador.GetElementoByIndice(i);
                            if (!element.procesado)
                            {
                                e = string.Format("Se rehace la configuracion porque no se ha procesado el elemento <{0}> de concentrador", element.Identificador);
                                Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                falloConfiguracion = true;
                                break;
                            }

                        }

                        if (!falloConfiguracion)
                        {
                            // Connections are only swept when every element was claimed.
                            for (int i = 0; i < numConexiones; ++i)
                            {
                                con = this.Concentrador.GetConexionByIndice(i);
                                if (!con.procesado)
                                {
                                    e = string.Format("Se rehace la configuracion porque no se ha procesado la conexion <{0}> de concentrador", con.Identificador);
                                    Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, e);
                                    falloConfiguracion = true;
                                    break;
                                }
                            }
                        }
                    }




                    // A matching setup leaves the hub as it is.
                    if (!falloConfiguracion)
                    {
                        Notificador.Evento(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "No hay que rehacer la configuracion del concentrador");
                        // Called with no target state, the same call used when the terminal IP
                        // setup matches.
                        this.Concentrador.CambiarEstado();
                        return;
                    }

                    // The rebuild is applied first and the hub application is reset afterwards.
                    // The reset is what loads the new setup, so Configurado is only set once the
                    // reset reports success.
                    this.RehacerConfiguracionMatrix();
                    // A false result from ResetearAplicacion ends the pass in the error state.
                    if (!this.Concentrador.ResetearAplicacion())
                    {
                        Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Error reseteando el concentrador");
                        this.Concentrador.CambiarEstadoError();
                        return;
                    }
                    // Setting Configurado only after a successful reset means a failed reset
                    // leaves it unchanged.
                    this.Concentrador.Configurado = true;
                    this.Concentrador.CambiarEstado(typeof(EstadoLeerConfiguracion));
                }
                catch (Exception ex)
                {
                    // Configurado is cleared so that an interrupted check or rebuild is not taken
                    // as a valid setup.
                    this.Concentrador.Configurado = false;
                    // The exception text is logged separately after the fixed description.
                    Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, "Salta una excepcion actualizando la configuración del concentrador");
                    Notificador.Error(this.Concentrador.DireccionMAC, this.Concentrador.DireccionIP, ex.Message);
                    this.Concentrador.CambiarEstadoError();
                    return;
                }
            }
            finally
            {
				// The data context is disposed on every exit path, including the early returns
				// inside the try.
				if (bd != null)
					bd.Dispose();
            }
        }       
    }
}
