/*
 * Runs the ProfaceX push service. On start it loads every reader resource of the ProfaceX type
 * from the database and wraps each one in a ZKDevice that reports through the shared notifier. It
 * loads each device's permissions with the same data context, and only then starts the HTTP server
 * on the configured port. On stop it halts and drops that server. Received events are ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios;
using PGNucleo;
using Servicio_IntegracionZKTecoProfaceX.Clases;

namespace Servicio_IntegracionZKTecoProfaceX
{
    /// <summary>Push server of the ZKTeco ProfaceX readers: one ZKDevice per reader resource (type -238, LectorZKTecoProfaceX
    /// configuration), the HTTP server on Puerto, and the window as the devices' notifier.</summary>
    public class Servicio_IntegracionZKTecoProfaceX : PGServicio
    {
        private ZKHttpServer _Servidor;

        public List<ZKDevice> DeviceList { get; private set; } = new List<ZKDevice>();

        public ZKTecoNotificationInterface InterfaceNotifier { get; } = new ZKTecoNotificationInterface();

        public ConfiguracionServicioZKTecoProfaceX MiConfiguracion => Configuracion as ConfiguracionServicioZKTecoProfaceX;

        public override int IDServicio => 60;

        public override string Nombre => "Servicio de integración ZKTeco ProfaceX";

        public override string Descripcion => "Sincroniza usuarios, biometría y eventos con los lectores ZKTeco ProfaceX";

        public override Image Imagen => null;

        public override List<Type> ClasesEventoRecepcion => new List<Type>();

        public override bool RequiereLicencia => true;

        protected override Type ClaseVentana => typeof(FServicio_IntegracionZKTecoProfaceX);

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioZKTecoProfaceX);

        protected override void OnIniciar()
        {
            // The notifier must point at the window before the devices are built, because each
            // ZKDevice receives this notifier. If the window is not of this form type, the "as"
            // cast leaves FService null.
            InterfaceNotifier.FService = Ventana as FServicio_IntegracionZKTecoProfaceX;
            using (BDDataContext dc = new BDDataContext())
            {
                // ToList before Select runs the query in the database, so the ZKDevice constructor
                // runs on the loaded rows in memory rather than being translated to SQL.
                DeviceList = dc.REC_Recursos.Where(r => r.IDTipoRecurso == (int)SIdentificadoresRecursos.LectorZKTecoProfaceX).ToList()
                    .Select(r => new ZKDevice(InterfaceNotifier, r)).ToList();
                foreach (ZKDevice d in DeviceList)
                    d.GetPermissionsBD(dc);
            }
            // The server is created only after the device list is filled and permissions are
            // loaded, and it receives this service, so it starts with every device ready.
            _Servidor = new ZKHttpServer(MiConfiguracion.Puerto, this);
            _Servidor.Start();
        }

        protected override void OnFinalizar()
        {
            // The null-conditional call makes a stop without a successful start do nothing.
            // Clearing the field lets a later OnIniciar create a new server.
            _Servidor?.Stop();
            _Servidor = null;
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
        }
    }

    /// <summary>Configuration of the ProfaceX push server: its HTTP port (this build's default).</summary>
    public class ConfiguracionServicioZKTecoProfaceX : PGConfiguracion
    {
        public int Puerto { get; set; } = 8088;
    }
}
