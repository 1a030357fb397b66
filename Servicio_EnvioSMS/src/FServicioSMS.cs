/*
 * Shows one grid row per configured modem, holding its port, state text and SMS count. Iniciar
 * must run first to create the rows; OnActualizarControles then updates them by position, so the
 * Modems list must follow the configuration order.
 */
using PGNucleo;
using PAComun;
using System.Windows.Forms;
using PGNucleo.PGVentana;

namespace Servicio_EnvioSMS
{
    public partial class FServicioSMS : PGVentanaServicio
    {
        public FServicioSMS()
        {
            InitializeComponent();
        }
        public void Iniciar()
        {
            this._DGPuertos.Rows.Clear();
            foreach (PAComun.ServicioEnvioSMS.ConfiguracionServicioEnvioSMS.ModemGSM modem in (this.Servicio as Servicio_EnvioSMS).MiConfiguracion.ModemsGSM)
            {
                this._DGPuertos.Rows.Add(new object[] { modem.Puerto, "INICIAL",0 });
            }
        }

        protected override void OnActualizarControles(PGNucleo.PGServicio servicio)
        {
            int i = 0;
            foreach (ModemGSM modem in (servicio as Servicio_EnvioSMS).Modems)
            {
                this._DGPuertos.Rows[i].Cells[1].Value = modem.TextoEstado;
                this._DGPuertos.Rows[i].Cells[2].Value = modem.NumSMS.ToString();
                i++;
            }
        }
    }
}
