/*
 * Drives the monitoring window of the location service. It fills and updates grids of receivers,
 * tag positions, received power, UHF antenna sightings, a capped message log and stored firmware
 * images, mostly through public Set, Indicar and Escribir methods that find rows by the ID kept in
 * each row's Tag. Right-click handlers rebuild one shared context menu whose Tag holds the clicked
 * ID, and the item handlers read that ID back to act on the right device. Firmware and
 * configuration updates run one device at a time: the "all of this type" items fill a queue and
 * start its first entry, and ActualizacionFWFinalizada or ActualizacionConfigFinalizada start the
 * next entry whenever no update is flagged as running. Handlers that edit the database open their
 * own short-lived BDDataContext, and the log writers move to the UI thread before touching any
 * grid.
 */
#region Using

using BD;
using ComponentFactory.Krypton.Toolkit;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using PGNucleo.Controles;
using Servicio_IntegracionRoamAlert.Eventos;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

#endregion

namespace Servicio_IntegracionRoamAlert
{
    public partial class FServicioRoamAlert : PGVentanaServicio, Interfaces.INotificacionActualizacionFW
    {

        #region Variables

        /// <summary>
        /// SetEstadoReceivers, SetTensionBus and IndicarInfoPosicionFijada all choose among these
        /// three colours, so a receiver's or tag's state is read from its row or column colour.
        /// </summary>
        private Color COLOR_CORRECTO = Color.White;        // El color de las rows de la tabla cuando van bien
        private Color COLOR_INICIAL = Color.FromArgb(255, 255, 168);  // El color de las rows de la tabla cuando aún no tienen el dato
        private Color COLOR_ERROR = Color.FromArgb(255, 168, 168);    // El coor de las rows de la tabla cuando ha habido algún error

        /// <summary>
        /// Also acts as the disabled marker for the two button columns.
        /// _DGReceivers_CellContentClick compares the cell text with this value and ignores the
        /// click when they match, so this text must stay different from the real button captions.
        /// </summary>
        private string ANTENA_NO_APRENDE = "--";  // Si no lo esta aprendiendo, escribe esto en las 2 columnas del datagrig

        /// <summary>
        /// One menu instance is reused by every grid. Each right-click clears its items, stores the
        /// clicked row's ID in its Tag and rebuilds the entries. The item handlers later cast that
        /// Tag back to uint, so they always act on the row that was last right-clicked.
        /// </summary>
        private KryptonContextMenu _Menu = new KryptonContextMenu();  // El menu que se muestra para hacer las cosas

        public bool _IgnorarMensajesTagDesconocido; // Si está a true, no envía los mensajes que hay un Tag no enrolado

        /// <summary>
        /// Both flags start as true, so the log context menu first offers the "Mostrar" wording for
        /// them. Each click on the matching item flips the value and logs the new setting.
        /// </summary>
        public bool _IgnorarMensajesNX036x = true;
        public bool _IgnorarMensajesDebug = true;

        #region Actualizacion FW
        // Para actualizacion FW
        private FVisorSucesos _VisorSucesosActualizacionFW;     // Ventana para mostrar el avance de la actualización de FW
        /// <summary>
        /// The viewer is created on first access and then kept for the life of the form, so every
        /// firmware and configuration message lands in the same viewer. The receiver menu reads its
        /// VentanaMostrada flag to disable the "show" entry while the viewer is open.
        /// </summary>
        private FVisorSucesos VisorSucesosActualizacionFW       // Propiedad para poner el visor de sucesos o crear si todavía no existe
        {
            get
            {
                if (_VisorSucesosActualizacionFW == null)
                    _VisorSucesosActualizacionFW = new FVisorSucesos();
                return _VisorSucesosActualizacionFW;
            }
        }


        /// <summary>
        /// Queue entry for a batch firmware update. NSerie is the receiver ID, Bus and Posicion
        /// come from the hidden cell Tags of the receivers grid, and Tipo selects the updatable
        /// device kind in ActualizarFWDispositivo.
        /// </summary>
        public class AntenaActualizarFW
        {
            public uint NSerie { get; set; }
            public string Bus { get; set; }
            public int Posicion { get; set; }
            public BusRoamAlert.Receiver.TipoReceiver Tipo { get; set; }
        }
        /// <summary>
        /// Queue entry for a batch configuration update. It carries the NX0950 configuration
        /// already read from the database, so the queue can advance without another lookup.
        /// </summary>
        public class NX0950ActualizarConfig
        {
            public uint NSerie { get; set; }
            public string Bus { get; set; }
            public int Posicion { get; set; }

            public NX0950 Config { get; set; }

        }

        /// <summary>
        /// Holds the pending firmware updates. ItemActualizarFirmwareTodos clears and refills it.
        /// The first entry is removed there, and each later entry is removed in
        /// ActualizacionFWFinalizada.
        /// </summary>
        private List<AntenaActualizarFW> _ListaActualizarFW = new List<AntenaActualizarFW>();

        /// <summary>
        /// Holds the pending configuration updates. ItemActualizarConfiguracionTodos fills it, and
        /// ActualizacionConfigFinalizada drains it one entry at a time.
        /// </summary>
        private List<NX0950ActualizarConfig> _ListaActualizarConfig = new List<NX0950ActualizarConfig>();

        #endregion

        #region Visores de sucesos

        // Lista de visores de sucesos de cada Tag y de cada antena
        public Dictionary<uint, FVisorSucesos> _ListaVisorSucesosTag = new Dictionary<uint, FVisorSucesos>();
        /// <summary>
        /// Entries are keyed by tag code and by antenna ID. AbrirVisorSucesosTag and
        /// AbrirVisorSucesosAntena add them, and EscribirMensajeVisorSucesosTagAntena removes them
        /// lazily once a viewer reports it is no longer shown.
        /// </summary>
        public Dictionary<uint, FVisorSucesos> _ListaVisorSucesosAntena = new Dictionary<uint, FVisorSucesos>();
        #endregion

        /// <summary>
        /// EscribirMensaje trims the oldest rows before each add, so the log holds at most this
        /// many entries. For example, at 200 rows one row is removed and the new one is added, and
        /// the count stays at 200.
        /// </summary>
        private int _NumMaximoSucesos = 200; // Número máximo de sucesos que se guardarán en la tabla del Log

        #endregion

        #region Constructor

        public FServicioRoamAlert()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos
        private void FServicioRoamAlert_Load(object sender, EventArgs e)
        {
            // Assigns this form to ActualizacionFW.InterfaceFinalizacion when the form loads. The
            // form implements INotificacionActualizacionFW, and its ActualizacionFWFinalizada and
            // ActualizacionConfigFinalizada methods are what advance the queued updates.
            ActualizacionFW.InterfaceFinalizacion = this;
        }

        #endregion


        #region Métodos privados

        /// <summary>
        /// Classifies a tag by the top hex digit of its 24-bit code, because the mask keeps only
        /// bits 20 to 23. For example, 0xA12345 &amp; 0xF00000 gives 0xA00000 and returns PERSONAL,
        /// while 0xC12345 matches no case and falls through to Desconocido.
        /// </summary>
        private string DarTipoTag(uint codigo)
        {
            switch (codigo & 0xF00000)
            {
                case 0xA00000:
                    return Properties.Resources.PERSONAL;
                case 0xB00000:
                    return Properties.Resources.BIENES;
                case 0xD00000:
                    return Properties.Resources.SEGURIDAD;
                case 0xF00000:
                    return Properties.Resources.RESIDENTE;
            }

            return Properties.Resources.Desconocido;
        }

        // Método para escribir la planta
        private string DarPlanta(int? idplanta, BDDataContext dc)
        {
            // Gives the plant name for the tags grid. A null ID gives an empty cell, and an ID
            // missing from PLA_Zonas is shown as the bare number so the value is still visible.
            if (idplanta == null)
                return "";
            PLA_Zona planta = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idplanta.Value);
            if (planta != null)
                return planta.Nombre;
            else
                return idplanta.ToString();
        }

        // Método para escribir la zona
        private string DarZona(int? idZona, BDDataContext dc)
        {
            // Unlike DarPlanta, both a null ID and an ID that isn't found give the Desconocido
            // text.
            if (idZona == null)
                return Properties.Resources.Desconocido;
            PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idZona.Value);
            if (zona != null)
                return zona.Nombre;
            else
                return Properties.Resources.Desconocido;
        }

        // Método para pillar el tiempo del test para este receiver
        private DateTime DarTiempoTest(Servicio_IntegracionRoamAlert.Receiver r)
        {
            // Scans each bus's current receiver list for the entry whose NumSerie equals this
            // receiver's ID and returns its test time. Buses that return null are skipped. When no
            // bus knows the receiver, the current time is returned instead.
            foreach (BusRoamAlert bus in (Servicio as Servicio_IntegracionRoamAlert).Buses)
            {
                List<BusRoamAlert.Receiver> estado = bus.DarEstadoReceivers();
                if (estado != null)
                {
                    BusRoamAlert.Receiver receiver = estado.FirstOrDefault(x => x.NumSerie == r.ID);
                    if (receiver != null)
                        return receiver.TiempoTest;
                }
            }
            return DateTime.Now;
        }

        private int DarPotenciaMaxima(Servicio_IntegracionRoamAlert.Receiver r)
        {
            // A receiver with no stored maximum shows 0 in the grid, the same value that a reset
            // writes.
            if (r.PotenciaMaxima == null)
                return 0;
            else
                return r.PotenciaMaxima.Value;
        }

        #endregion

        #region Receivers

        /// <summary>
        /// Método para cargar la lista de recivers en el Grig
        /// </summary>
        public void CargarListaReceivers()
        {
            // Limpiamos los datos
            _DGReceivers.Rows.Clear();
            // The rows of the tags, potencias and UHF grids are emptied as well. Only rows are
            // cleared: the columns added to _DGVPotencias earlier stay, and
            // InsertarAntenaPotencias skips any column whose name already exists.
            _DGTags.Rows.Clear();
            _DGVPotencias.Rows.Clear();
            _DGVAntenasUHF.Rows.Clear();

            // Pasamos cada uno de los receivers
            foreach (Servicio_IntegracionRoamAlert.Receiver r in (Servicio as Servicio_IntegracionRoamAlert).Receivers.ToList().OrderBy(x => x.NSerie))
            {
                // Each receiver is added inside its own try. An exception for one receiver skips
                // only that receiver, and the rest of the list, ordered by NSerie, is still
                // loaded.
                try
                {
                    // Every row's Tag is set to the receiver ID as a uint right after the row is
                    // added. FilaReceiversPorID and the context menu unbox that Tag directly, so
                    // rows must only be added to this grid here. The ID column shows six hex
                    // digits, so 0x01A2B3 shows as 01A2B3.
                    DataGridViewRow fila = _DGReceivers.Rows[_DGReceivers.Rows.Add()];

                    // Guardamos su ID en la row
                    fila.Tag = r.ID;

                    // La escribimos
                    fila.Cells[_CReceiver.Name].Value = r.ID.ToString("X6");
                    // The bus cell shows Desconocido and the Dir cell shows "---" until
                    // SetPosicionBus runs. Only SetPosicionBus sets the Tags of these cells, and
                    // the firmware and configuration menu items read those Tags.
                    fila.Cells[_CNSerie.Name].Value = r.NSerie;
                    fila.Cells[_CEstado.Name].Value = BusRoamAlert.Receiver.EstadoError.INICIAL;
                    fila.Cells[_CBus.Name].Value = Properties.Resources.Desconocido;
                    fila.Cells[_CDir.Name].Value = "---";
                    fila.Cells[_CPotMax.Name].Value = DarPotenciaMaxima(r);
                    fila.Cells[_CVersion.Name].Value = r.Version;

                    // Both button cells start as the disabled marker. SetEstadoReceivers replaces
                    // them with real captions only when the receiver turns CORRECTO and its type
                    // cell holds a type that can learn.
                    fila.Cells[_CAprenderPM.Name].Value = ANTENA_NO_APRENDE;
                    fila.Cells[_CResetPM.Name].Value = ANTENA_NO_APRENDE;

                    // Indico que estoy iniciando el servicio
                    SetEstadoReceivers(r.ID, BusRoamAlert.Receiver.EstadoError.INICIAL, r.AprenderPotenciaMaxima);

                    // Receivers with an ID above 0xFFFF get a column in the potencias grid.
                    // Smaller IDs are listed as UHF antennas instead: their bus cell shows "---"
                    // and they get a column in _DGVAntenasUHF headed by the six-digit hex ID, so
                    // 0x00ABCD gives 00ABCD.
                    if (r.ID > 0xFFFF)
                        InsertarAntenaPotencias(r);
                    else
                    {
                        fila.Cells[_CBus.Name].Value = "---";
                        NuevaAntenaUHF(r.ID, r.ID.ToString("X6"));
                    }
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Évento de click en los botones de in grig de los receivers
        /// </summary>
        private void _DGReceivers_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Handles clicks on the two button columns only. Header clicks (RowIndex -1) and
            // clicks on text columns are ignored. A cell that still holds the disabled marker
            // means the receiver is not in a state that allows learning, so the click does
            // nothing.
            KryptonDataGridView g = (KryptonDataGridView)sender;
            if (g.Columns[e.ColumnIndex] is KryptonDataGridViewButtonColumn && e.RowIndex >= 0)
            {
                // Miramos a ver si el botón ese estaba habilitado para poder aprender
                // Si la celda tiene el simbolo ese, entonces sale ya que el botón estará deshabilitado
                if (g[e.ColumnIndex, e.RowIndex].Value.ToString() == ANTENA_NO_APRENDE)
                    return;
                else if (g.Columns[e.ColumnIndex].Name == _CResetPM.Name)// Pulsado el botón de resetear la potencia máxima
                    ResetearPotenciaMaximaReceiver(e.RowIndex);
                else if (g.Columns[e.ColumnIndex].Name == _CAprenderPM.Name)// Pulsado el botón de aprender/parar
                    AprenderODetenerPotenciaMaxima(e.RowIndex);
            }
        }

        // Pulsado el botón para resetear la potencia máxima
        private void ResetearPotenciaMaximaReceiver(int fila)
        {
            // Preguntamos a ver
            if (!PGMessageBox.Preguntar(Properties.Resources.DeseaEliminarElValorDeLaPotenciaMaximaDetectadaPorEsteReceiver))
                return;

            // After the user confirms, the maximum is set to zero in memory and in the grid first,
            // and then saved. The receiver's REC_Recurso configuration is read, its PotenciaMaxima
            // is overwritten with 0 and it is written back. Any exception here is swallowed, so
            // the in-memory reset stays even if the database step fails.
            try
            {


                // Buscamos el receiver de la fila
                List<Servicio_IntegracionRoamAlert.Receiver> recs = (Servicio as Servicio_IntegracionRoamAlert).Receivers.ToList();
                // The row's Tag holds the receiver ID set by CargarListaReceivers. The as-cast
                // gives null instead of throwing when the Tag is not a uint.
                uint? idRec = _DGReceivers.Rows[fila].Tag as uint?;

                // Reseteamos su potencia máxima
                Servicio_IntegracionRoamAlert.Receiver rec = recs.FirstOrDefault(x => x.ID == idRec);
                if (rec != null)
                {
                    rec.PotenciaMaxima = 0;
                    SetPotenciaMaxima(rec.ID, 0);
                }

                // Hacemos un paron a la BBDD para acualizarlo
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso recBD = dc.REC_Recursos.FirstOrDefault(x => x.ID == rec.IDRecurso);
                    if (recBD == null)
                        return;
                    ConfiguracionRecursoXML conf = recBD.LeerConfiguracion() as ConfiguracionRecursoXML;
                    // Only ReceiverRoamAlert configurations carry a maximum. Other configuration
                    // types are left untouched, and nothing is submitted for them.
                    if (conf is ReceiverRoamAlert)
                    {
                        // Le machacamos la la potencia máxima
                        ((ReceiverRoamAlert)conf).PotenciaMaxima = 0;
                        recBD.EscribirConfiguracion(conf);
                        dc.SubmitChanges();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Evento para hacer que un receiver aprenda o deje de aprender la potencia máxima recibida
        /// </summary>
        private void AprenderODetenerPotenciaMaxima(int fila)
        {
            // Buscamos el receiver de la fila
            List<Servicio_IntegracionRoamAlert.Receiver> recs = (Servicio as Servicio_IntegracionRoamAlert).Receivers.ToList();
            // Toggles learning for the receiver in the clicked row. Turning learning off saves the
            // maximum learnt so far (0 if there is none) into the receiver's stored configuration.
            // Turning it on only sets the in-memory flag and writes nothing to the database.
            uint? idRec = _DGReceivers.Rows[fila].Tag as uint?;
            if (idRec == null)
                return;

            Servicio_IntegracionRoamAlert.Receiver rec = recs.FirstOrDefault(x => x.ID == idRec.Value);
            if (rec == null)
                return;

            if (rec.AprenderPotenciaMaxima)
            {
                rec.AprenderPotenciaMaxima = false;
                // The button caption names the next action: Aprender while idle and Detener while
                // learning. This matches what SetEstadoReceivers writes for a CORRECTO receiver.
                _DGReceivers.Rows[fila].Cells[_CAprenderPM.Index].Value = Properties.Resources.Aprender;

                // Hacemos un paron a la BBDD para acualizarlo
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso recBD = dc.REC_Recursos.FirstOrDefault(x => x.ID == rec.IDRecurso);
                    if (recBD == null)
                        return;
                    // The configuration is read fresh from the database, changed, written back
                    // whole and then submitted on the same context.
                    ConfiguracionRecursoXML conf = recBD.LeerConfiguracion() as ConfiguracionRecursoXML;
                    if (conf is ReceiverRoamAlert)
                    {
                        // Le machacamos la la potencia máxima
                        ((ReceiverRoamAlert)conf).PotenciaMaxima = rec.PotenciaMaxima ?? 0;
                        recBD.EscribirConfiguracion(conf);
                        dc.SubmitChanges();
                    }
                }
            }
            else
            {
                rec.AprenderPotenciaMaxima = true;
                _DGReceivers.Rows[fila].Cells[_CAprenderPM.Index].Value = Properties.Resources.Detener;
            }
        }

        /// <summary>
        /// Evento para marcar error en uno de los receivers
        /// </summary>
        public void SetErroresReceiver(uint receiver, double errores)
        {
            // Every Set updater finds the row by receiver ID and ignores IDs that are not in the
            // grid, so calls for receivers that CargarListaReceivers did not load have no effect.
            // Errors show as a two-decimal percentage, so 3.456 becomes "3.46%".
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            _DGReceivers.Rows[fila].Cells[_CErrores.Name].Value = errores.ToString("0.00") + "%";
        }

        /// <summary>
        /// Evento para cambiar el tipo de dispositivo a Receiver o Satélite
        /// </summary>
        public void SetTipoReceiver(uint receiver, BusRoamAlert.Receiver.TipoReceiver tipo)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // The translated text is what the grid shows, and SetEstadoReceivers compares against
            // that text to decide whether the learning buttons are enabled. The raw enum goes into
            // the cell Tag for the firmware and configuration menu items, which need the value
            // rather than the text.
            _DGReceivers.Rows[fila].Cells[_CTipo.Name].Value = tipo.ToStringTrans();
            _DGReceivers.Rows[fila].Cells[_CTipo.Name].Tag = tipo;
        }

        /// <summary>
        /// Evento para cambiar tensión del bus
        /// </summary>
        public void SetTensionBus(uint receiver, int valor)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // A new style object on each call colours only the tension cell. Raw values up to 50
            // get the error colour and higher values get the normal colour, regardless of the
            // row's state colour.
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            // Según el valor
            if (valor <= 50)
                style.BackColor = COLOR_ERROR;
            else
                style.BackColor = COLOR_CORRECTO;
            // The raw byte is scaled to volts as valor * 36.3 / 255. So 255 gives "36.30V", 128
            // gives "18.22V", and the error threshold of 50 gives "7.12V".
            _DGReceivers.Rows[fila].Cells[_CTension.Name].Style = style;
            // Convertimos el valor a voltios
            _DGReceivers.Rows[fila].Cells[_CTension.Name].Value = ((valor * 36.3) / 255.0).ToString("0.00") + "V";
        }

        /// <summary>
        /// Evento para cambiar la versión de FW de un receiver
        /// </summary>
        public void SetVersionFW(uint receiver, byte version, byte subversion)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // Version and subversion are joined with a dot, so 2 and 15 show as "2.15".
            _DGReceivers.Rows[fila].Cells[_CVersion.Name].Value = String.Format("{0}.{1}", version, subversion);
        }

        /// <summary>
        /// Evento para poner la hora del último test a un receiver
        /// </summary>
        public void SetTiempoTest(uint receiver, DateTime tiempoTest)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // The DateTime itself is stored as the cell value rather than as preformatted text.
            _DGReceivers.Rows[fila].Cells[_CTest.Name].Value = tiempoTest;
        }

        /// <summary>
        /// Evento para ewscribir la potencia máxima que sabe el receiver de un Tag
        /// </summary>
        public void SetPotenciaMaxima(uint receiver, int potencia)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // A reset calls this with 0, and ActualizarPotenciasTag calls it when learning raises
            // the maximum. After either path the grid matches the in-memory PotenciaMaxima.
            _DGReceivers.Rows[fila].Cells[_CPotMax.Name].Value = potencia;
        }

        /// <summary>
        /// Evento para cambiar los datos del bus y la posición de un receiver
        /// </summary>
        public void SetPosicionBus(uint receiver, string bus, int posicion)
        {
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;
            // Both the shown values and the Tags are written. The Tags are what the firmware and
            // configuration menu items read, and they accept a device only if its bus Tag contains
            // "COM".
            _DGReceivers.Rows[fila].Cells[_CBus.Name].Value = bus;
            _DGReceivers.Rows[fila].Cells[_CDir.Name].Value = posicion;
            // Guardamos los datos en disimulo
            _DGReceivers.Rows[fila].Cells[_CBus.Name].Tag = bus;
            _DGReceivers.Rows[fila].Cells[_CDir.Name].Tag = posicion;
        }

        /// <summary>
        /// Evento para cambiar el error de un receiver
        /// </summary>
        public void SetEstadoReceivers(uint receiver, BusRoamAlert.Receiver.EstadoError estado, bool estaAprendiendo)
        {
            // Sets the row colour, the state text and the button captions for one receiver, then
            // colours the matching potencias column the same way. Any state other than INICIAL or
            // CORRECTO is shown as ERROR.
            int fila = FilaReceiversPorID(receiver);
            if (fila == -1)
                return;

            DataGridViewRow row = _DGReceivers.Rows[fila];
            switch (estado)
            {
                case BusRoamAlert.Receiver.EstadoError.INICIAL:
                    row.DefaultCellStyle.BackColor = COLOR_INICIAL;
                    row.Cells[_CEstado.Name].Value = BusRoamAlert.Receiver.EstadoError.INICIAL;

                    // Se deshabilitan los botones de la potencia máxima
                    ((DataGridViewButtonCell)row.Cells[_CAprenderPM.Name]).Value = ANTENA_NO_APRENDE;
                    ((DataGridViewButtonCell)row.Cells[_CResetPM.Name]).Value = ANTENA_NO_APRENDE;
                    break;
                // The buttons are enabled only when the type cell already holds the translated
                // SATELITE, RECEIVER or NX0950 text. If SetTipoReceiver has not run yet, the cell
                // is empty and the buttons stay disabled until the next CORRECTO report.
                case BusRoamAlert.Receiver.EstadoError.CORRECTO:
                    row.DefaultCellStyle.BackColor = COLOR_CORRECTO;
                    row.Cells[_CEstado.Name].Value = BusRoamAlert.Receiver.EstadoError.CORRECTO;

                    // Según el tipo, se habilitan los botones
                    if (row.Cells[_CTipo.Name].Value?.ToString() == BusRoamAlert.Receiver.TipoReceiver.SATELITE.ToStringTrans() ||
                        row.Cells[_CTipo.Name].Value?.ToString() == BusRoamAlert.Receiver.TipoReceiver.RECEIVER.ToStringTrans() ||
                        row.Cells[_CTipo.Name].Value?.ToString() == BusRoamAlert.Receiver.TipoReceiver.NX0950.ToStringTrans())
                    {
                        ((DataGridViewButtonCell)row.Cells[_CAprenderPM.Name]).Value = estaAprendiendo ? Properties.Resources.Detener : Properties.Resources.Aprender;
                        ((DataGridViewButtonCell)row.Cells[_CResetPM.Name]).Value = "Reset";
                    }
                    else
                    {
                        ((DataGridViewButtonCell)row.Cells[_CAprenderPM.Name]).Value = ANTENA_NO_APRENDE;
                        ((DataGridViewButtonCell)row.Cells[_CResetPM.Name]).Value = ANTENA_NO_APRENDE;
                    }
                    break;
                default:
                    row.DefaultCellStyle.BackColor = COLOR_ERROR;
                    row.Cells[_CEstado.Name].Value = BusRoamAlert.Receiver.EstadoError.ERROR;

                    // Se deshabilitan los botones de la potencia máxima
                    ((DataGridViewButtonCell)row.Cells[_CAprenderPM.Name]).Value = ANTENA_NO_APRENDE;
                    ((DataGridViewButtonCell)row.Cells[_CResetPM.Name]).Value = ANTENA_NO_APRENDE;
                    break;
            }

            // También lo indico en el grig de los datos de la potencia
            foreach (DataGridViewColumn c in _DGVPotencias.Columns)
            {
                // The potencias column is found by its header text, which is the six-digit hex ID
                // written by InsertarAntenaPotencias. IDs up to 0xFFFF have no such column, so the
                // loop finds nothing for them.
                if (c.HeaderText == receiver.ToString("X6"))
                {
                    switch (estado)
                    {
                        case BusRoamAlert.Receiver.EstadoError.CORRECTO:
                            c.DefaultCellStyle.BackColor = COLOR_CORRECTO;
                            break;
                        case BusRoamAlert.Receiver.EstadoError.INICIAL:
                            c.DefaultCellStyle.BackColor = COLOR_INICIAL;
                            break;
                        default:
                            c.DefaultCellStyle.BackColor = COLOR_ERROR;
                            break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Método para pillar la fila donde está un receiver con una ID
        /// </summary>
        private int FilaReceiversPorID(uint id)
        {
            // Linear scan that returns the grid index, or -1 when the ID is not found. Every row
            // Tag must be a boxed uint, as CargarListaReceivers sets it, because the cast here
            // unboxes it directly.
            int fila = -1;
            foreach (DataGridViewRow r in _DGReceivers.Rows)
            {
                if ((uint)r.Tag == id)
                {
                    fila = r.Index;
                    break;
                }
            }
            return fila;
        }

        /// <summary>
        /// Evento de click sobre la lista de los Receivers
        /// </summary>
        private void _DGReceivers_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Builds the receiver menu on right-click. Item availability follows the static flags
            // on ActualizacionFW. Stopping needs localisation to be active. Starting needs it
            // inactive and no update running. Every firmware or configuration item also needs
            // localisation stopped, no update running, and the receiver's PuedeActualizarFW or
            // PuedeActualizarCfg flag.
            if (e.Button == MouseButtons.Right)
            {
                if (e.RowIndex < 0)
                    return;

                // The clicked receiver's ID is stored in the menu's Tag, so the item handlers that
                // run later know which row was chosen.
                uint id = (uint)_DGReceivers.Rows[e.RowIndex].Tag;

                // Guardamos el ID en el menú
                _Menu.Tag = id;

                // Cogemos el receiver
                Servicio_IntegracionRoamAlert.Receiver rec = (Servicio as Servicio_IntegracionRoamAlert).Receivers.FirstOrDefault(x => x.ID == id);
                // If the service no longer lists this ID, the menu is not shown at all.
                if (rec == null)
                    return;

                // Editamos el menú
                KryptonContextMenuItems items = new KryptonContextMenuItems();
                // Clearing first leaves a single item group in the shared menu. Without it, the
                // items from the menu of the last grid clicked would remain.
                _Menu.Items.Clear();
                _Menu.Items.Add(items);



                // Detener localización //
                var it = PGUtilidades.CrearMenuItem(
                    "Detener localización",
                    "Detiene el sistema de localización para actualizar los receivers",
                    PGNucleo.Properties.Resources.PGMessageBox_Error,
                    id,
                    ItemDetenerLocalizacion);
                it.Enabled = ActualizacionFW.LocalizacionActiva;
                items.Items.Add(it);


                // Lanzar proceso de localización //
                it = PGUtilidades.CrearMenuItem(
                    "Iniciar localización",
                    "Inicia el sistema de localización",
                    PGNucleo.Properties.Resources.Asignar,
                    id,
                    ItemIniciarLocalizacion);
                it.Enabled = !ActualizacionFW.ActualizacionEnCurso && !ActualizacionFW.LocalizacionActiva;
                items.Items.Add(it);

                items.Items.Add(new KryptonContextMenuSeparator());

                // Ver visor de sucesos relativo a la actualización //
                it = PGUtilidades.CrearMenuItem(
                    "Mostrar visor de sucesos de programación",
                    "Muestra el visor de sucesos para ver el avence de las programaciones",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemMostrarVisorProgramarFW);
                // This item is disabled while the update viewer is already shown.
                // ItemMostrarVisorProgramarFW sets VentanaMostrada to true when it opens the
                // viewer.
                it.Enabled = !VisorSucesosActualizacionFW.VentanaMostrada;
                items.Items.Add(it);

                // Mostrar visor de detección de tags
                it = PGUtilidades.CrearMenuItem(
                    "Mostrar visor de sucesos de detección de tags",
                    "Abre una ventana en la que se mostrarán todos los tags que se detecten",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemMostrarVisorAntena);
                items.Items.Add(it);

                items.Items.Add(new KryptonContextMenuSeparator());

                // Poner versión del FW de un NX0360 o NX0362 //
                it = PGUtilidades.CrearMenuItem(
                    "Actualizar firmware",
                    "Actualiza el firmware del dispositivo a la última versión disponible",
                    PGNucleo.Properties.Resources.Actualizar,
                    id,
                    ItemActualizarFirmware);
                it.Enabled = !ActualizacionFW.LocalizacionActiva && !ActualizacionFW.ActualizacionEnCurso && rec.PuedeActualizarFW;
                items.Items.Add(it);

                // Poner versión del FW de todos los NX0360, los NX0362 o los NX0950 //
                it = PGUtilidades.CrearMenuItem(
                    "Actualizar firmware a todos dispositivo de este tipo",
                    "Actualiza el firmware de todos los dispositivos de este tipo a la última versión disponible",
                    PGNucleo.Properties.Resources.Actualizar,
                    id,
                    ItemActualizarFirmwareTodos);
                it.Enabled = !ActualizacionFW.LocalizacionActiva && !ActualizacionFW.ActualizacionEnCurso && rec.PuedeActualizarFW;
                items.Items.Add(it);



                // Poner config. de un NX0950 //
                it = PGUtilidades.CrearMenuItem(
                    "Actualizar configuración",
                    "Actualiza la configuración interna del dispositivo con los datos de Qualeto",
                    PGNucleo.Properties.Resources.Iteracion,
                    id,
                    ItemActualizarConfiguracion);
                it.Enabled = !ActualizacionFW.LocalizacionActiva && !ActualizacionFW.ActualizacionEnCurso && rec.PuedeActualizarCfg;
                items.Items.Add(it);

                // Poner config. de todos los NX0950 //
                it = PGUtilidades.CrearMenuItem(
                    "Actualizar configuración de todos dispositivos de este tipo",
                    "Actualiza la configuración interna de los dispositivos de este tipo con los datos de Qualeto",
                    PGNucleo.Properties.Resources.Iteracion,
                    id,
                    ItemActualizarConfiguracionTodos);
                it.Enabled = !ActualizacionFW.LocalizacionActiva && !ActualizacionFW.ActualizacionEnCurso && rec.PuedeActualizarCfg;
                items.Items.Add(it);


                _Menu.Show(this);
            }
        }

        private void ItemDetenerLocalizacion(object sender, EventArgs e)
        {
            // The updater's Interface is set to this service before the confirmation, so it is set
            // even if the user then cancels.
            if (ActualizacionFW.Interface == null)
                ActualizacionFW.Interface = Servicio as Servicio_IntegracionRoamAlert;

            // After confirmation, the stop is logged, the service stops localisation and
            // LocalizacionActiva is cleared. This enables the firmware and configuration menu
            // items on the next right-click.
            if (!PGMessageBox.Preguntar("El sistema de localización se detendrá hasta que lo vuelva a arrancar o reinicie el servicio. Durante este tiempo no se actualizarán las posiciones.\n¿Desea continuar?"))
                return;
            EscribirMensaje("", "Deteniendo el sistema de localización para realizar configuraciones de antenas", FServicioRoamAlert.TipoMensajeLog.ATENCION);
            (Servicio as Servicio_IntegracionRoamAlert).DetenerLocalizacion();
            ActualizacionFW.LocalizacionActiva = false;
            PGLog.LogInfo("Deteniendo el sistema de localización para realizar actualizaciones");
        }

        private void ItemIniciarLocalizacion(object sender, EventArgs e)
        {
            // A restart is refused while an update runs. Otherwise the restart is requested by
            // sending EventoReiniciarSistemaLocalizacion through the service's Servidor, and
            // LocalizacionActiva is not changed here.
            if (ActualizacionFW.ActualizacionEnCurso)
            {
                PGMessageBox.Error("Hay una actualización en curso. Debe esperar a que finalice para iniciar el sistema de localización");
                return;
            }
            EscribirMensaje("", "Reiniciando el sistema de localización", FServicioRoamAlert.TipoMensajeLog.ATENCION);
            Servicio.Servidor.EnviarEvento(Servicio, new EventoReiniciarSistemaLocalizacion());
            PGLog.LogInfo("Reiniciando el sistema de localización");
        }

        private void ItemActualizarFirmware(object sender, EventArgs e)
        {
            // Single-device firmware update for the receiver stored in the menu Tag. The type
            // comes from the type cell's Tag, and the bus and position come from the hidden Tags
            // written by SetPosicionBus. A bus without "COM" in its name, such as an empty Tag, is
            // rejected with a message.
            if (ActualizacionFW.ActualizacionEnCurso)
            {
                PGMessageBox.Error("Hay una actualización en curso. Debe esperar a que finalice para lanzar una nueva actualización");
                return;
            }

            // Cogemos la fila
            int fila = FilaReceiversPorID((uint)_Menu.Tag);
            if (fila == -1)
                return;

            BusRoamAlert.Receiver.TipoReceiver? tipo = _DGReceivers.Rows[fila].Cells[_CTipo.Name].Tag as BusRoamAlert.Receiver.TipoReceiver?;
            string bus = _DGReceivers.Rows[fila].Cells[_CBus.Name].Tag?.ToString();
            if (String.IsNullOrEmpty(bus) || !bus.Contains("COM"))
            {
                // No está enrolado en un bus, no se puede actualizar
                PGMessageBox.Error("El dispositivo no está enrolado en ningún bus. Para actualizarlo tiene que estar enrolado");
                return;
            }
            // The position Tag is unboxed as an int and narrowed to a byte for the update call. A
            // missing type aborts without any message.
            int posicion = (int)_DGReceivers.Rows[fila].Cells[_CDir.Name].Tag;
            if (tipo == null)
                return;

            ActualizarFWDispositivo(tipo.Value, (uint)_Menu.Tag, (byte)posicion, bus);
        }

        /// <summary>
        /// Collects every receiver whose type Tag equals the clicked receiver's type. It queues
        /// those on a COM bus with a numeric position, and logs and skips rows that fail either
        /// check. Only the first queued device is started here; later ones start from
        /// ActualizacionFWFinalizada.
        /// </summary>
        private void ItemActualizarFirmwareTodos(object sender, EventArgs e)
        {
            // Limpiamos las listas de actualización
            _ListaActualizarFW.Clear();

            // The queue is cleared before the in-progress check, so a refused request also drops
            // any entries left from an earlier batch.
            if (ActualizacionFW.ActualizacionEnCurso)
            {
                PGMessageBox.Error("Hay una actualización en curso. Debe esperar a que finalice para lanzar una nueva actualización");
                return;
            }

            int fila = FilaReceiversPorID((uint)_Menu.Tag);
            if (fila == -1)
                return;

            BusRoamAlert.Receiver.TipoReceiver? tipo = _DGReceivers.Rows[fila].Cells[_CTipo.Name].Tag as BusRoamAlert.Receiver.TipoReceiver?;
            if (tipo == null)
            {
                EscribirMensaje("", "El dispositivo " + ((uint)_DGReceivers.Rows[fila].Tag).ToString("X6") + " no tiene tipo. Revise la configuración", TipoMensajeLog.ERROR);
                return;
            }

            // Pasamos por todas las filas
            foreach (DataGridViewRow r in _DGReceivers.Rows)
            {
                // Cogemos el tipo
                BusRoamAlert.Receiver.TipoReceiver? rowtipo = (BusRoamAlert.Receiver.TipoReceiver?)r.Cells[_CTipo.Name].Tag;

                // The comparison is between nullable enums. Rows without a type Tag are null and
                // never equal the clicked type, which is known to be non-null at this point.
                if (tipo == rowtipo)
                {
                    // Es del mismo tipo, miramos si está conectado en un bus
                    string bus = r.Cells[_CBus.Name].Tag?.ToString();
                    if (String.IsNullOrEmpty(bus) || !bus.Contains("COM"))
                    {
                        // No está enrolado en un bus, no se puede actualizar
                        EscribirMensaje("", "El dispositivo " + ((uint)r.Tag).ToString("X6") + " no está enrolado en ningún bus. Para actualizarlo tiene que estar enrolado", TipoMensajeLog.ERROR);
                        continue;
                    }
                    int posicion;
                    try
                    {
                        // A position Tag that is missing or is not a boxed int throws on this
                        // cast. The exception is caught and reported as a device without a bus
                        // position.
                        posicion = (int)r.Cells[_CDir.Name].Tag;
                    }
                    catch
                    {
                        EscribirMensaje("", "El dispositivo " + ((uint)r.Tag).ToString("X6") + " no tiene posición en el bus. Para actualizarlo tiene tener una posición", TipoMensajeLog.ERROR);
                        continue;
                    }
                    AntenaActualizarFW l = new AntenaActualizarFW();
                    l.Bus = bus;
                    l.Posicion = posicion;
                    l.NSerie = (uint)r.Tag;
                    l.Tipo = tipo.Value;

                    _ListaActualizarFW.Add(l);
                }
            }

            // When at least one device is queued, the batch start is written to the update viewer,
            // and also to the log because it is ATENCION. An empty queue writes nothing.
            if (_ListaActualizarFW.Count > 0)
            {
                EscribirMensajeVisorSucesos("", "Iniciando el proceso de actualización de los dispositivos de tipo " + tipo.ToStringTrans(), TipoMensajeLog.ATENCION);

                // Pillamos el primero
                AntenaActualizarFW a = _ListaActualizarFW.First();
                // The first entry is removed before it starts, so the queue holds only devices
                // still waiting. ActualizacionFWFinalizada relies on this when it takes the next
                // entry.
                _ListaActualizarFW.RemoveAt(0);
                ActualizarFWDispositivo(a.Tipo, a.NSerie, (byte)a.Posicion, a.Bus);
            }
        }

        /// <summary>
        /// Configuration update for one device. After the bus and position checks, the resource is
        /// found through VREC_CodigoRecursos by the ID in six hex digits and its stored
        /// configuration is read. The update goes ahead only if that configuration is an NX0950.
        /// </summary>
        private void ItemActualizarConfiguracion(object sender, EventArgs e)
        {
            if (ActualizacionFW.ActualizacionEnCurso)
            {
                PGMessageBox.Error("Hay una actualización en curso. Debe esperar a que finalice para lanzar una configuración");
                return;
            }

            // Cogemos la fila
            int fila = FilaReceiversPorID((uint)_Menu.Tag);
            if (fila == -1)
                return;
            // A null bus Tag means SetPosicionBus never ran for this receiver.
            if (_DGReceivers.Rows[fila].Cells[_CBus.Name].Tag == null)
            {
                // No está enrolado en un bus, no se puede actualizar
                PGMessageBox.Error("El dispositivo no está enrolado en ningún bus. Para actualizarlo tiene que estar enrolado");
                return;
            }
            string bus = _DGReceivers.Rows[fila].Cells[_CBus.Name].Tag?.ToString();
            if (String.IsNullOrEmpty(bus) || !bus.Contains("COM"))
            {
                // No está enrolado en un bus, no se puede actualizar
                PGMessageBox.Error("El dispositivo no está enrolado en ningún bus. Para actualizarlo tiene que estar enrolado");
                return;
            }
            int posicion = (int)_DGReceivers.Rows[fila].Cells[_CDir.Name].Tag;

            // Buscamos la configuración de Qualeto
            ConfiguracionRecursoXML config;
            using (BDDataContext dc = new BDDataContext())
            {
                // The lookup key is the formatted ID, so receiver 0x00ABCD is searched as the code
                // "00ABCD".
                VREC_CodigoRecurso recCodigo = dc.VREC_CodigoRecursos.FirstOrDefault(x => x.Codigo == ((uint)_Menu.Tag).ToString("X6"));
                if (recCodigo == null)
                {
                    PGMessageBox.Error("Error buscando la configuración del recurso en la BD.");
                    return;
                }
                REC_Recurso reccurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == recCodigo.IDRecurso);
                config = reccurso?.LeerConfiguracion() as ConfiguracionRecursoXML;
                if (config == null)
                {
                    PGMessageBox.Error("Error cargando la configuración del recurso en la BD.");
                    return;
                }

                // La configuración tiene que ser del tipo NX0950
                if (!(config is NX0950))
                {
                    PGMessageBox.Error("La antena se ha registrado en Qualeto como un recurso NX9180 - Receiver. Para poder actualizar su configuración tiene que registrarse como NX0950");
                    return;
                }
            }

            // The configuration read above is passed on together with the position, narrowed to a
            // byte, and the COM bus name.
            ActualizacionFW.Instancia.ActualizarConfig(ActualizacionFW.TipoDispositivoActualizable.NX0950, (uint)_Menu.Tag, config, (byte)posicion, bus);
        }

        /// <summary>
        /// Batch configuration update. Every row of the receivers grid is examined, not only rows
        /// of the clicked type. A row is queued only if its bus is a COM port, its position is an
        /// int, its resource is found and its configuration is an NX0950. The clicked type is used
        /// only in the start message.
        /// </summary>
        private void ItemActualizarConfiguracionTodos(object sender, EventArgs e)
        {
            // Limpiamos las listas de actualización
            _ListaActualizarConfig.Clear();

            if (ActualizacionFW.ActualizacionEnCurso)
            {
                PGMessageBox.Error("Hay una actualización en curso. Debe esperar a que finalice para lanzar una configuración");
                return;
            }

            int fila = FilaReceiversPorID((uint)_Menu.Tag);
            if (fila == -1)
                return;

            BusRoamAlert.Receiver.TipoReceiver? tipo = _DGReceivers.Rows[fila].Cells[_CTipo.Name].Tag as BusRoamAlert.Receiver.TipoReceiver?;

            if (tipo == null)
            {
                EscribirMensaje("", "El dispositivo " + ((uint)_DGReceivers.Rows[fila].Tag).ToString("X6") + " no tiene tipo. Revise la configuración", TipoMensajeLog.ERROR);
                return;
            }

            // Buscamos la configuración de Qualeto de todos los receivers
            using (BDDataContext dc = new BDDataContext())
            {
                // One database context serves the whole scan. Rows that fail any check get an
                // ERROR line in the log and are skipped.
                foreach (DataGridViewRow fila2 in _DGReceivers.Rows)
                {
                    // Miramos a ver si esta conectado en un bus
                    string bus = fila2.Cells[_CBus.Name].Tag?.ToString();
                    if (String.IsNullOrEmpty(bus) || !bus.Contains("COM"))
                    {
                        // No está enrolado en un bus, no se puede actualizar
                        EscribirMensaje("", "El dispositivo " + ((uint)fila2.Tag).ToString("X6") + " no está enrolado en ningún bus. Para actualizarlo tiene que estar enrolado", TipoMensajeLog.ERROR);
                        continue;
                    }
                    int posicion;
                    try
                    {
                        posicion = (int)fila2.Cells[_CDir.Name].Tag;
                    }
                    catch
                    {
                        EscribirMensaje("", "El dispositivo " + ((uint)fila2.Tag).ToString("X6") + " no tiene posición en el bus. Para actualizarlo tiene tener una posición", TipoMensajeLog.ERROR);
                        continue;
                    }
                    VREC_CodigoRecurso recCodigo = dc.VREC_CodigoRecursos.FirstOrDefault(x => x.Codigo == ((uint)fila2.Tag).ToString("X6"));
                    if (recCodigo == null)
                    {
                        EscribirMensaje("", "Error buscando la configuración del recurso " + ((uint)fila2.Tag).ToString("X6") + " en la BD.", TipoMensajeLog.ERROR);
                        continue;
                    }
                    REC_Recurso reccurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == recCodigo.IDRecurso);
                    ConfiguracionRecursoXML config = reccurso?.LeerConfiguracion() as ConfiguracionRecursoXML;
                    if (config == null)
                    {
                        EscribirMensaje("", "Error cargando la configuración del recurso " + ((uint)fila2.Tag).ToString("X6") + " en la BD.", TipoMensajeLog.ERROR);
                        continue;
                    }

                    if (!(config is NX0950))
                    {
                        EscribirMensaje("", "La antena " + ((uint)fila2.Tag).ToString("X6") + " se ha registrado en Qualeto como un recurso NX9180 - Receiver. Para poder actualizar su configuración tiene que registrarse como NX0950", TipoMensajeLog.ERROR);
                        continue;
                    }


                    NX0950ActualizarConfig l = new NX0950ActualizarConfig();
                    l.Bus = bus;
                    l.Posicion = posicion;
                    l.NSerie = (uint)fila2.Tag;
                    l.Config = config as NX0950;

                    _ListaActualizarConfig.Add(l);
                }

                // The first queued device starts inside the using block, after the context has
                // been used for every row. ActualizacionConfigFinalizada takes the remaining
                // entries one by one.
                if (_ListaActualizarConfig.Count > 0)
                {
                    EscribirMensajeVisorSucesos("", "Iniciando el proceso de actualización de configuración de los dispositivos " + tipo.ToStringTrans(), TipoMensajeLog.ATENCION);
                    // Cogemos el primero
                    NX0950ActualizarConfig l2 = _ListaActualizarConfig.First();
                    _ListaActualizarConfig.RemoveAt(0);
                    ActualizarConfigNX0950(l2.NSerie, (byte)l2.Posicion, l2.Bus, l2.Config);
                }
            }
        }

        private void ItemMostrarVisorProgramarFW(object sender, EventArgs e)
        {
            // Marks the shared update viewer as shown before displaying it. This disables the
            // matching menu item until VentanaMostrada is cleared again.
            VisorSucesosActualizacionFW.VentanaMostrada = true;
            VisorSucesosActualizacionFW.Show(this);
        }

        private void ItemMostrarVisorAntena(object sender, EventArgs e)
        {
            // Both viewer items use the ID that the right-click handler stored in the menu Tag: a
            // receiver ID from the receivers grid, or a tag code from the tags grid.
            AbrirVisorSucesosAntena((uint)_Menu.Tag);
        }

        private void ItemMostrarVisorTag(object sender, EventArgs e)
        {
            AbrirVisorSucesosTag((uint)_Menu.Tag);
        }


        /// <summary>
        /// Método para lanzar la actualización de un dispositivo
        /// </summary>
        private void ActualizarFWDispositivo(BusRoamAlert.Receiver.TipoReceiver tipo, uint nSerie, byte posicion, string bus)
        {
            try
            {
                // Only NX0950, NX0360 and NX0362 have firmware updates. Other types do nothing,
                // and exceptions are logged before the batch queue moves on to the next device.
                switch (tipo)
                {
                    case BusRoamAlert.Receiver.TipoReceiver.NX0950:
                        ActualizacionFW.Instancia.ActualizarFW(ActualizacionFW.TipoDispositivoActualizable.NX0950, nSerie, posicion, bus);
                        break;
                    case BusRoamAlert.Receiver.TipoReceiver.NX0360:
                        ActualizacionFW.Instancia.ActualizarFW(ActualizacionFW.TipoDispositivoActualizable.NX0360, nSerie, posicion, bus);
                        break;
                    case BusRoamAlert.Receiver.TipoReceiver.NX0362:
                        ActualizacionFW.Instancia.ActualizarFW(ActualizacionFW.TipoDispositivoActualizable.NX0362, nSerie, posicion, bus);
                        break;
                }
            }
            catch (Exception ex)
            {
                // ActualizacionEnCurso is cleared before ActualizacionFWFinalizada is called
                // because that method returns at once while the flag is set.
                EscribirMensajeVisorSucesos(nSerie.ToString("X6"), "Error actualizando el firmware del dispositivo " + nSerie.ToString("X6") + ": " + ex.Message, TipoMensajeLog.ERROR);
                ActualizacionFW.ActualizacionEnCurso = false;
                ActualizacionFWFinalizada(nSerie);
            }
        }

        /// <summary>
        /// Método para lanzar la actualización de la configuración de un NX0950
        /// </summary>
        private void ActualizarConfigNX0950(uint nSerie, byte posicion, string bus, NX0950 config)
        {
            try
            {
                ActualizacionFW.Instancia.ActualizarConfig(ActualizacionFW.TipoDispositivoActualizable.NX0950, nSerie, config, posicion, bus);
            }
            catch (Exception ex)
            {
                // The failure handling matches ActualizarFWDispositivo. The flag is cleared first
                // because ActualizacionConfigFinalizada does nothing while an update is flagged as
                // running, and then the next queued configuration starts.
                EscribirMensajeVisorSucesos(nSerie.ToString("X6"), "Error actualizando la configuración del dispositivo " + nSerie.ToString("X6") + ": " + ex.Message, TipoMensajeLog.ERROR);
                ActualizacionFW.ActualizacionEnCurso = false;
                ActualizacionConfigFinalizada(nSerie);
            }

        }

        #endregion


        #region Potencias

        /// <summary>
        /// Método para pillar la fila donde está el código de un tag
        /// </summary>
        private int GetPosicionFilaPotencias(uint codigoTag)
        {
            // Tag rows in the potencias grid carry the tag code as a uint Tag, set when
            // ActualizarPotenciasTag adds them.
            int fila = -1;
            foreach (DataGridViewRow r in _DGVPotencias.Rows)
            {
                if ((uint)r.Tag == codigoTag)
                {
                    fila = r.Index;
                    break;
                }
            }
            return fila;
        }

        /// <summary>
        /// Método para insertar una antena en el visor de potencias
        /// </summary>
        private void InsertarAntenaPotencias(Servicio_IntegracionRoamAlert.Receiver r)
        {
            // Si es un Tag, no lo pasamos
            if (r.ID <= 0xFFFF)
                return;
            // The column name and header both come from the hex ID, so receiver 0x12AB34 gives the
            // column "Col_12AB34" headed "12AB34". If that name already exists, the receiver
            // already has a column and nothing is added, which keeps repeated loads from
            // duplicating columns.
            string nombrecol = "Col_" + r.ID.ToString("X6");
            foreach (DataGridViewColumn col in _DGVPotencias.Columns)
                if (col.Name == nombrecol)
                    return;
            DataGridViewColumn cl = new DataGridViewColumn();
            cl.Name = nombrecol;
            cl.HeaderText = r.ID.ToString("X6");
            cl.ReadOnly = true;
            // Cells copy the template of column 0, the designer's tag code column. The column Tag
            // holds the receiver ID that ActualizarPotenciasTag matches readings against.
            cl.CellTemplate = _DGVPotencias.Columns[0].CellTemplate;
            cl.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            cl.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            cl.Tag = r.ID;
            _DGVPotencias.Columns.Add(cl);
        }

        /// <summary>
        /// Método para actualizar las potencias de un Tag
        /// </summary>
        public void ActualizarPotenciasTag(uint codigoTag, int idZonaPlanta, List<BusRoamAlert.PotenciaRecibida> l)
        {
            // Si es un Receiver, no estamos interesados en sus potencias recibidas
            if (codigoTag <= 0xFFFF)
                return;

            // Buscamos su codigo
            int fila = GetPosicionFilaPotencias(codigoTag);
            // A tag seen for the first time gets a new row whose first cell is the hex code and
            // whose Tag is the code itself.
            if (fila == -1)
            {
                fila = _DGVPotencias.Rows.Add(1);
                _DGVPotencias.Rows[fila].Cells[0].Value = codigoTag.ToString("X6");
                _DGVPotencias.Rows[fila].Tag = codigoTag;
            }
            // Every receiver column is refreshed from this reading list: a receiver missing from
            // the list gets 0 and a receiver in it gets its RSSI. Exceptions in one column are
            // caught so the other columns still update.
            foreach (DataGridViewColumn col in _DGVPotencias.Columns)
            {
                try
                {
                    // Saltamos la 0
                    if (col.Index == 0)
                        continue;

                    // Miramos a ver la potencia correspondiente
                    BusRoamAlert.PotenciaRecibida pot = l.FirstOrDefault(x => x.Receiver == (uint)col.Tag);
                    if (pot == null)
                        _DGVPotencias.Rows[fila].Cells[col.Index].Value = 0;
                    else
                        _DGVPotencias.Rows[fila].Cells[col.Index].Value = pot.RSSI;

                    // Miramos el tema de la potencia máxima para ese receiver
                    Servicio_IntegracionRoamAlert.Receiver rec = (Servicio as Servicio_IntegracionRoamAlert).Receivers.FirstOrDefault(x => x.ID == pot.Receiver);
                    // While learning, the maximum only rises. It is replaced when the stored value
                    // is non-null and not above the new RSSI. For example, a stored 40 and an RSSI
                    // of 55 set 55 and refresh the grid, while an RSSI of 30 leaves 40.
                    if (rec != null && rec.AprenderPotenciaMaxima)
                    {
                        int? potenciaMaxima = rec.PotenciaMaxima;
                        if (potenciaMaxima != null && potenciaMaxima.Value <= pot.RSSI)
                        {
                            rec.PotenciaMaxima = pot.RSSI;
                            SetPotenciaMaxima(rec.ID, rec.PotenciaMaxima.Value);
                        }
                    }
                }
                catch { }
            }
            // Buscamos datos relevvantes del Tag
            fila = GetPosicionFilaTags(codigoTag);
            if (fila == -1)
                fila = NuevaFilaTags(codigoTag);
            // The antennas cell shows "(readings from receivers on the tag's plant) total
            // readings". Three readings, two of them from receivers whose IDZonaPlanta equals
            // idZonaPlanta, show as "(2) 3".
            DataGridViewCell c = _DGTags.Rows[fila].Cells[_Col_Antenas.Name];
            c.Value = String.Format("({0}) {1}",
                NumAntenasEnPlanta(idZonaPlanta, l.Select(x => x.Receiver).ToList()),
                l.Count.ToString());

            // Ponemos la hora de la última triangulación
            _DGTags.Rows[fila].Cells[_Col_FechaUltimaTriang.Name].Value = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Evento click en el grig de las potencias
        /// </summary>
        private void _DGVPotencias_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Offers CSV recording of the right-clicked tag's power readings. The tag code from
            // the row Tag is kept in the menu Tag for the handlers.
            if (e.Button == MouseButtons.Right)
            {
                if (e.RowIndex < 0)
                    return;

                uint id = (uint)_DGVPotencias.Rows[e.RowIndex].Tag;

                // Guardamos el ID en el menú
                _Menu.Tag = id;

                // Editamos el menú
                KryptonContextMenuItems items = new KryptonContextMenuItems();
                _Menu.Items.Clear();
                _Menu.Items.Add(items);

                // Guardar en CSV los próximos 10 minutos
                var it = PGUtilidades.CrearMenuItem(
                    "Guardar en CSV los próximos 10 minutos",
                    "Guarda las potencias en un fichero CSV durante los próximos 10 minutos",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemGuardar10min);
                items.Items.Add(it);

                // Guardar en CSV los próximos 30 minutos
                it = PGUtilidades.CrearMenuItem(
                    "Guardar en CSV los próximos 30 minutos",
                    "Guarda las potencias en un fichero CSV durante los próximos 30 minutos",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemGuardar30min);
                items.Items.Add(it);

                // Guardar en CSV la próxima hora
                it = PGUtilidades.CrearMenuItem(
                    "Guardar en CSV la próxima hora",
                    "Guarda las potencias en un fichero CSV durante la próxima hora",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemGuardar1h);
                items.Items.Add(it);

                // Guardar en CSV durante 1 día
                it = PGUtilidades.CrearMenuItem(
                    "Guardar en CSV durante 1 día",
                    "Guarda las potencias en un fichero CSV durante 1 día",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemGuardar1dia);
                items.Items.Add(it);

                // Dejar de guardar en CSV
                it = PGUtilidades.CrearMenuItem(
                    "Dejar de guardar en CSV",
                    "Deja de guardar las potencias en el fichero CSV",
                    PGNucleo.Properties.Resources.BotonEliminar,
                    id,
                    ItemFinalizarGuardar);
                items.Items.Add(it);

                _Menu.Show(this);
            }
        }

        /// <summary>
        /// Each duration item passes an end time measured from the click, so at 10:00 the 30-minute
        /// item passes 10:30. The service's ComenzarAEscribirPotenciasEnCSV does the recording.
        /// </summary>
        private void ItemGuardar10min(object sender, EventArgs e)
        {
            (Servicio as Servicio_IntegracionRoamAlert).ComenzarAEscribirPotenciasEnCSV((uint)_Menu.Tag, DateTime.Now.AddMinutes(10));
        }
        private void ItemGuardar30min(object sender, EventArgs e)
        {
            (Servicio as Servicio_IntegracionRoamAlert).ComenzarAEscribirPotenciasEnCSV((uint)_Menu.Tag, DateTime.Now.AddMinutes(30));
        }
        private void ItemGuardar1h(object sender, EventArgs e)
        {
            (Servicio as Servicio_IntegracionRoamAlert).ComenzarAEscribirPotenciasEnCSV((uint)_Menu.Tag, DateTime.Now.AddHours(1));
        }
        private void ItemGuardar1dia(object sender, EventArgs e)
        {
            (Servicio as Servicio_IntegracionRoamAlert).ComenzarAEscribirPotenciasEnCSV((uint)_Menu.Tag, DateTime.Now.AddDays(1));
        }

        /// <summary>
        /// Stops CSV recording for the tag in the menu Tag through FinEscribirPotenciasEnCSV.
        /// </summary>
        private void ItemFinalizarGuardar(object sender, EventArgs e)
        {
            (Servicio as Servicio_IntegracionRoamAlert).FinEscribirPotenciasEnCSV((uint)_Menu.Tag);
        }

        #endregion


        #region Grig Tags

        /// <summary>
        /// Método para pillar la fila donde está el código de un tag
        /// </summary>
        private int GetPosicionFilaTags(uint codigoTag)
        {
            // Same linear lookup as for the other grids. Tag rows must carry the code as a uint
            // Tag, as NuevaFilaTags sets it.
            int fila = -1;
            foreach (DataGridViewRow r in _DGTags.Rows)
            {
                if ((uint)r.Tag == codigoTag)
                {
                    fila = r.Index;
                    break;
                }
            }
            return fila;
        }

        /// <summary>
        /// Método para crear una nueva fila en el grid de tags
        /// </summary>
        private int NuevaFilaTags(uint codigoTag)
        {
            // A new tag row starts with the hex code, the type taken from the code's top hex
            // digit, the alarm and outside flags set to No, and 0 antennas. Position, plant and
            // zone stay empty until IndicarNuevaPosicion runs.
            int fila = _DGTags.Rows.Add(1);
            DataGridViewRow rw = _DGTags.Rows[fila];
            rw.Cells[_Col_Tag.Name].Value = codigoTag.ToString("X6");
            rw.Cells[_Col_Tipo.Name].Value = DarTipoTag(codigoTag);
            rw.Cells[_Col_Alarma.Name].Value = Properties.Resources.No;
            rw.Cells[_Col_Fuera.Name].Value = Properties.Resources.No;
            rw.Cells[_Col_Antenas.Name].Value = 0;
            _DGTags.Rows[fila].Tag = codigoTag;
            return fila;
        }

        /// <summary>
        /// Método para indicar en el grid la información de todo el proceso aplicado a una posición
        /// </summary>
        public void IndicarInfoPosicionFijada(uint codigoTag, InfoPosicionTag info)
        {
            // Solo se pasan los tags
            if (codigoTag <= 0xFFFF)
                return;

            // Updates the "shown on plan" text and colours the tag row and, if it exists, the
            // tag's potencias row. Codes up to 0xFFFF are ignored, and a missing tag row is
            // created when needed.
            string texto = "";

            // Buscamos su codigo
            int fila = GetPosicionFilaTags(codigoTag);
            if (fila == -1)
                fila = NuevaFilaTags(codigoTag);
            int filaPot = GetPosicionFilaPotencias(codigoTag);

            // Indicamos que todo va bien
            _DGTags.Rows[fila].DefaultCellStyle.BackColor = COLOR_CORRECTO;
            // Both rows are reset to the normal colour first, so only POCAS_ANTENAS and
            // SIN_POTENCIA leave a warning colour. Any other result clears an earlier warning.
            if (filaPot != -1)
                _DGVPotencias.Rows[filaPot].DefaultCellStyle.BackColor = COLOR_CORRECTO;

            // Escribimos información sobre la posición que se le ha puesto al Tag
            switch (info)
            {
                case InfoPosicionTag.AJUSTE_PLAZA:
                    texto = "Si: Ajustando a plaza";
                    break;
                case InfoPosicionTag.COORDENADAS_INCORR:
                    texto = "No: Coord.mal";
                    break;
                case InfoPosicionTag.NO_PLANTA:
                    texto = "No: Sin planta";
                    break;
                case InfoPosicionTag.NO_VARIACION:
                    texto = "No: Poca variación";
                    break;
                case InfoPosicionTag.OK:
                    texto = "Si: OK";
                    break;
                case InfoPosicionTag.POCAS_ANTENAS:
                    texto = "No: Antenas insufic.";
                    _DGTags.Rows[fila].DefaultCellStyle.BackColor = COLOR_INICIAL;
                    if (filaPot != -1)
                        _DGVPotencias.Rows[filaPot].DefaultCellStyle.BackColor = COLOR_INICIAL;
                    break;
                case InfoPosicionTag.SIN_POTENCIA:
                    texto = "No: sin comunicación";
                    _DGTags.Rows[fila].DefaultCellStyle.BackColor = COLOR_ERROR;
                    if (filaPot != -1)
                        _DGVPotencias.Rows[filaPot].DefaultCellStyle.BackColor = COLOR_ERROR;
                    break;
                // Values without a case are shown as unknown and keep the normal colour set above.
                default:
                    texto = "No: Desconocido";
                    break;
            }
            _DGTags.Rows[fila].Cells[_Col_MostrarEnPlano.Name].Value = texto;
        }

        /// <summary>
        /// Método para poner una nueva posición a un tag
        /// </summary>
        public void IndicarNuevaPosicion(uint codigoTag, BDDataContext dc, int? x, int? y, int? idZonaPlano, int? idZona)
        {
            // Solo se pasan los Tags
            if (codigoTag <= 0xFFFF)
                return;

            // Buscamos su codigo
            int fila = GetPosicionFilaTags(codigoTag);
            // Creates the row if needed, then writes the coordinates and looks up the plant and
            // zone names with the caller's database context. Null coordinates give empty cells.
            if (fila == -1)
                fila = NuevaFilaTags(codigoTag);
            _DGTags.Rows[fila].Cells[_Col_X.Name].Value = x;
            _DGTags.Rows[fila].Cells[_Col_Y.Name].Value = y;
            _DGTags.Rows[fila].Cells[_Col_Planta.Name].Value = DarPlanta(idZonaPlano, dc);
            _DGTags.Rows[fila].Cells[_Col_Zona.Name].Value = DarZona(idZona, dc);
        }

        /// <summary>
        /// Ponemos si un Tag está fuera del centro o no
        /// </summary>
        public void IndicarTagFueraCentro(uint codigoTag, bool fuera)
        {
            // Solo se pasan los Tags
            if (codigoTag <= 0xFFFF)
                return;

            // Buscamos su codigo
            int fila = GetPosicionFilaTags(codigoTag);
            if (fila == -1)
                fila = NuevaFilaTags(codigoTag);
            // The outside flag is shown as the translated Si or No text.
            _DGTags.Rows[fila].Cells[_Col_Fuera.Name].Value = fuera ? Properties.Resources.Si : Properties.Resources.No;
        }

        /// <summary>
        /// Ponemos si un Tag está en alarma o no
        /// </summary>
        public void IndicarTagEnAlarma(uint codigoTag, bool enAlarma)
        {
            // Solo se pasan los Tags
            if (codigoTag <= 0xFFFF)
                return;

            // Buscamos su codigo
            int fila = GetPosicionFilaTags(codigoTag);
            if (fila == -1)
                fila = NuevaFilaTags(codigoTag);
            // Same pattern as IndicarTagFueraCentro, applied to the alarm column.
            _DGTags.Rows[fila].Cells[_Col_Alarma.Name].Value = enAlarma ? Properties.Resources.Si : Properties.Resources.No;
        }

        /// <summary>
        /// Evento de click sobre el grig de los Tags
        /// </summary>
        private void _DGTags_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The tags menu has a single entry, which opens the event viewer for the right-clicked
            // tag code.
            if (e.Button == MouseButtons.Right)
            {
                if (e.RowIndex < 0)
                    return;

                uint id = (uint)_DGTags.Rows[e.RowIndex].Tag;

                // Guardamos el ID en el menú
                _Menu.Tag = id;

                // Editamos el menú
                KryptonContextMenuItems items = new KryptonContextMenuItems();
                _Menu.Items.Clear();
                _Menu.Items.Add(items);

                // Mostrar visor de sucesos //
                var it = PGUtilidades.CrearMenuItem(
                    "Mostrar visor de sucesos de detección de tags",
                    "Abre una ventana en la que se mostrarán todas las antenas que detecten este tag",
                    PGNucleo.Properties.Resources.BotonNuevo,
                    id,
                    ItemMostrarVisorTag);
                items.Items.Add(it);

                _Menu.Show(this);
            }
        }

        /// <summary>
        /// Método para saber cuántos receivers detectan el Tag en esta planta
        /// </summary>
        private int NumAntenasEnPlanta(int idPlanta, List<uint> idAntenas)
        {
            // Counts how many of the reporting receiver IDs belong to receivers set on the given
            // plant. IDs the service does not know don't count. With receivers A and B on plant 5
            // and readings from A, B and C, the result is 2.
            Servicio_IntegracionRoamAlert s = Servicio as Servicio_IntegracionRoamAlert;
            List<uint> receivers = s.Receivers.Where(x => x.IDZonaPlanta == idPlanta).Select(y => y.ID).ToList();
            return idAntenas.Count(x => receivers.Contains(x));
        }
        #endregion






        #region Ventana de log
        public void EscribirMensaje(string bus, string mensaje, TipoMensajeLog tipo)
        {
            // This method can be called from any thread. Off the UI thread, the call is repeated
            // through Invoke with the same arguments and this call returns.
            if (InvokeRequired)
            {
                Invoke(new Action<string, string, TipoMensajeLog>(EscribirMensaje), bus, mensaje, tipo);
                return;
            }

            // Any exception while writing is swallowed, so writing to the log never fails the
            // caller.
            try
            {
                // The scroll position is read before the grid changes. If the last visible row was
                // the last row, the view scrolls down one row after the add so the log keeps
                // following new entries; if the user has scrolled up, the view stays put. For
                // example, first shown row 10 with 20 visible rows gives last shown 29, which
                // equals the last index 29 of 30 rows, so the first shown row becomes 11.
                int index = _DGVLog.FirstDisplayedScrollingRowIndex;
                int clientRowCount = _DGVLog.DisplayedRowCount(true);
                int totalRowCount = _DGVLog.RowCount - 1;
                int indexUltimaRowMostrada = index + clientRowCount - 1;
                DateTime fecha = DateTime.Now;

                string mensaje2 = fecha.ToString("dd.MM.yyyy HH:mm:ss.fff");

                // The oldest rows are dropped from the top until there is room for one more, which
                // keeps the log at no more than _NumMaximoSucesos rows.
                while (_NumMaximoSucesos <= _DGVLog.Rows.Count)
                    _DGVLog.Rows.RemoveAt(0);

                int index2 = _DGVLog.Rows.Add();
                DataGridViewRow r = _DGVLog.Rows[index2];
                r.Cells[0].Value = mensaje2;
                r.Cells[1].Value = bus;
                r.Cells[2].Value = mensaje;
                // The colour depends on the type: DEBUG uses grey text, INFO black on white,
                // ATENCION a light green background and ERROR a light red background.
                switch (tipo)
                {
                    case TipoMensajeLog.DEBUG:
                        r.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                        r.DefaultCellStyle.ForeColor = Color.FromArgb(150, 150, 150);
                        break;
                    case TipoMensajeLog.INFO:
                        r.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                        r.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                    case TipoMensajeLog.ATENCION:
                        r.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                        r.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                    case TipoMensajeLog.ERROR:
                        r.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                        r.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                }

                if (indexUltimaRowMostrada == totalRowCount)
                    _DGVLog.FirstDisplayedScrollingRowIndex = index + 1;
            }
            catch (Exception ex)
            {

            }
        }

        public void EscribirMensajeVisorSucesos(string dispositivo, string mensaje, TipoMensajeLog tipo)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, string, TipoMensajeLog>(EscribirMensajeVisorSucesos), dispositivo, mensaje, tipo);
                return;
            }

            // Every message goes to the shared update viewer. ATENCION and ERROR messages are also
            // copied to the main log with an empty bus column.
            VisorSucesosActualizacionFW.EscribirMensaje(dispositivo, mensaje, tipo);
            // Si es un suceso de atención o de error, también se escribe en el log
            if (tipo == TipoMensajeLog.ATENCION || tipo == TipoMensajeLog.ERROR)
                EscribirMensaje("", mensaje, tipo);
        }

        public void EscribirMensajeVisorSucesosTagAntena(uint tag, uint antena, int potencia, bool mismaPlanta, string mensaje, TipoMensajeLog? tipo)
        {
            // Sends one detection to the viewer opened for the tag and to the viewer opened for
            // the antenna, after moving to the UI thread. A viewer whose VentanaMostrada is false
            // is closed, disposed and removed from its dictionary instead of being written to, so
            // a closed viewer stops receiving messages.
            if (InvokeRequired)
            {
                Invoke(new Action<uint, uint, int, bool, string, TipoMensajeLog?>(EscribirMensajeVisorSucesosTagAntena), tag, antena, potencia, mismaPlanta, mensaje, tipo);
                return;
            }

            // Mostramos a Tag
            if (_ListaVisorSucesosTag.ContainsKey(tag))
            {
                // Si no hay una ventana abierta, lo quitamos de la lista
                if (!_ListaVisorSucesosTag[tag].VentanaMostrada)
                {
                    _ListaVisorSucesosTag[tag].Close();
                    _ListaVisorSucesosTag[tag].Dispose();
                    _ListaVisorSucesosTag.Remove(tag);
                }
                else
                {
                    string mensaje3 = "";
                    // A non-zero antenna turns the call into a detection line whose type depends
                    // on the plant: INFO when the antenna is on the tag's plant, DEBUG otherwise.
                    // With antenna 0, the caller's own text is used if it is not empty, typed
                    // DEBUG when no type was given.
                    if (antena != 0)
                    {
                        mensaje3 = String.Format("Tag detectado en antena {0} con potencia {1}", antena.ToString("X6"), potencia);
                        if (mismaPlanta)
                            tipo = TipoMensajeLog.INFO;
                        else
                            tipo = TipoMensajeLog.DEBUG;
                        _ListaVisorSucesosTag[tag].EscribirMensaje(tag.ToString("X6"), mensaje3, tipo.Value);
                    }
                    else if (!String.IsNullOrEmpty(mensaje))
                        // Si tiene un mensaje, le paso el color, sino le paso lo que haya aparecido por defecto
                        _ListaVisorSucesosTag[tag].EscribirMensaje(tag.ToString("X6"), mensaje, tipo ?? TipoMensajeLog.DEBUG);
                }
            }

            // Mostramos a nivel de antena
            if (_ListaVisorSucesosAntena.ContainsKey(antena))
            {
                // Si no hay una ventana abierta, lo quitamos de la lista
                if (!_ListaVisorSucesosAntena[antena].VentanaMostrada)
                {
                    _ListaVisorSucesosAntena[antena].Close();
                    _ListaVisorSucesosAntena[antena].Dispose();
                    _ListaVisorSucesosAntena.Remove(antena);
                }
                else
                {
                    string mensaje2 = "";
                    // Mirror of the tag branch: a non-zero tag builds the detection line for the
                    // antenna's viewer, and otherwise the caller's text is written.
                    if (tag != 0)
                    {
                        mensaje2 = String.Format("Detectado tag {0} con potencia {1}", tag.ToString("X6"), potencia);
                        if (mismaPlanta)
                            tipo = TipoMensajeLog.INFO;
                        else
                            tipo = TipoMensajeLog.DEBUG;
                        _ListaVisorSucesosAntena[antena].EscribirMensaje(antena.ToString("X6"), mensaje2, tipo.Value);
                    }
                    else if (!String.IsNullOrEmpty(mensaje))
                        // Si tiene un mensaje, le paso el color, sino le paso lo que haya aparecido por defecto
                        _ListaVisorSucesosAntena[antena].EscribirMensaje(antena.ToString("X6"), mensaje, tipo ?? TipoMensajeLog.DEBUG);
                }
            }
        }


        private void _DGVLog_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The log menu has a clear item and three toggles whose titles name the action a click
            // will perform: with a flag set the title offers "Mostrar", otherwise "Ignorar". No ID
            // is stored in the menu Tag here, and the items pass null as their data.
            if (e.Button == MouseButtons.Right)
            {

                if (e.RowIndex < 0)
                    return;

                // Editamos el menú
                KryptonContextMenuItems items = new KryptonContextMenuItems();
                _Menu.Items.Clear();
                _Menu.Items.Add(items);

                // Limpiar
                var it = PGUtilidades.CrearMenuItem(
                    "Limpiar ventana de Log",
                    "Elimina todas las entradas de la ventana de log",
                    PGNucleo.Properties.Resources.BotonEliminar,
                    null,
                    ItemLimpiarLog);
                items.Items.Add(it);

                items.Items.Add(new KryptonContextMenuSeparator());

                String titulo = "Ignorar mensajes de Tag desconocido";
                String tooltip = "No muestra en la ventana los mensajes de error relacionados con tags desconocidos";
                if (_IgnorarMensajesTagDesconocido)
                {
                    titulo = "Mostrar mensajes de Tag desconocido";
                    tooltip = "Muestra en la ventana los mensajes de error relacionados con tags desconocidos";
                }
                // Ignorar mensajes Tag desconocido
                it = PGUtilidades.CrearMenuItem(
                    titulo,
                    tooltip,
                    PGNucleo.Properties.Resources.PGMessageBox_Aviso,
                    null,
                    ItemIgnorarMensajeTagDesconocido);
                items.Items.Add(it);


                titulo = "Ignorar mensajes de antenas NX036x";
                tooltip = "No muestra en la ventana los mensajes recibidos de los NX036x";
                if (_IgnorarMensajesNX036x)
                {
                    titulo = "Mostrar mensajes de antenas NX036x";
                    tooltip = "Muestra en la ventana los mensajes recibidos de los NX036x";
                }
                // Ignorar mensajes de los NX036x
                it = PGUtilidades.CrearMenuItem(
                    titulo,
                    tooltip,
                    PGNucleo.Properties.Resources.PGMessageBox_Info,
                    null,
                    ItemIgnorarMensajeNX036x);
                items.Items.Add(it);



                titulo = "Ignorar mensajes de Debug";
                tooltip = "No muestra en la ventana los mensajes de debug generados por el servicio";
                if (_IgnorarMensajesDebug)
                {
                    titulo = "Mostrar mensajes de Debug";
                    tooltip = "Muestra en la ventana los mensajes de debug generados por el servicio";
                }
                // Ignorar mensajes de debug
                it = PGUtilidades.CrearMenuItem(
                    titulo,
                    tooltip,
                    PGNucleo.Properties.Resources.Editar,
                    null,
                    ItemIgnorarMensajeDebug);
                items.Items.Add(it);

                _Menu.Show(this);
            }
        }

        private void ItemLimpiarLog(object sender, EventArgs e)
        {
            // Removes every row of the on-screen log grid.
            _DGVLog.Rows.Clear();
        }

        private void ItemIgnorarMensajeTagDesconocido(object sender, EventArgs e)
        {
            // Each toggle flips its flag and records the new setting as an ATENCION entry, so the
            // change shows in the same grid.
            _IgnorarMensajesTagDesconocido = !_IgnorarMensajesTagDesconocido;
            if (_IgnorarMensajesTagDesconocido)
                EscribirMensaje("", "A partir de este momento no se mostrarán los mensajes de tag desconocidos", TipoMensajeLog.ATENCION);
            else
                EscribirMensaje("", "A partir de este se volverán a mostrar los mensajes de tag desconocidos", TipoMensajeLog.ATENCION);
        }

        private void ItemIgnorarMensajeNX036x(object sender, EventArgs e)
        {
            _IgnorarMensajesNX036x = !_IgnorarMensajesNX036x;
            if (_IgnorarMensajesNX036x)
                EscribirMensaje("", "A partir de este momento no se mostrarán los mensajes recibidos de los NX036x", TipoMensajeLog.ATENCION);
            else
                EscribirMensaje("", "A partir de este se volverán a mostrar los mensajes recibidos de los NX036x", TipoMensajeLog.ATENCION);
        }
        private void ItemIgnorarMensajeDebug(object sender, EventArgs e)
        {
            _IgnorarMensajesDebug = !_IgnorarMensajesDebug;
            if (_IgnorarMensajesDebug)
                EscribirMensaje("", "A partir de este momento no se mostrarán los mensajes de debug ", TipoMensajeLog.ATENCION);
            else
                EscribirMensaje("", "A partir de este se volverán a mostrar los mensajes de debug", TipoMensajeLog.ATENCION);
        }

        /// <summary>
        /// Método para abrir el visor de sucesos de un Tag concreto
        /// </summary>
        private void AbrirVisorSucesosTag(uint tag)
        {
            // Si ya esta la ventana abierta, no hacemos nada
            if (_ListaVisorSucesosTag.ContainsKey(tag))
                return;

            // Creamos el visor y le asignamos el tipo de visión
            FVisorSucesos visorSucesos = new FVisorSucesos();
            // Opens one viewer per tag, and while an entry exists in the dictionary a second
            // request does nothing. The entry is removed only when
            // EscribirMensajeVisorSucesosTagAntena finds the viewer no longer shown, so a closed
            // viewer can be reopened only after that cleanup has run.
            visorSucesos.TagMostrado = tag;
            _ListaVisorSucesosTag[tag] = visorSucesos;
            visorSucesos.VentanaMostrada = true;
            visorSucesos.Show(this);
        }

        /// <summary>
        /// Método para abrir el visor de sucesos de una antena concreta
        /// </summary>
        private void AbrirVisorSucesosAntena(uint antena)
        {
            // Si ya esta la ventana abierta, no hacemos nada
            if (_ListaVisorSucesosAntena.ContainsKey(antena))
                return;

            // Creamos el visor y le asignamos el tipo de visión
            FVisorSucesos visorSucesos = new FVisorSucesos();
            // Antenna version of AbrirVisorSucesosTag, keyed by antenna ID and using
            // AntenaMostrada.
            visorSucesos.AntenaMostrada = antena;
            _ListaVisorSucesosAntena[antena] = visorSucesos;
            visorSucesos.VentanaMostrada = true;
            visorSucesos.Show(this);
        }



        #endregion

        #region Antenas UHF


        /// <summary>
        /// Este receiver ha detectado un Tag UHF
        /// </summary>
        internal void TagUHFDetectado(int idPersona, string nombre, uint idReceiver)
        {
            // 1. Se indica en el estado del receiver que un Tag UHF ha pasado por él
            SetEstadoReceivers(idReceiver, BusRoamAlert.Receiver.EstadoError.CORRECTO, false);
            // A UHF sighting counts as proof that the receiver works. It is marked CORRECTO with
            // learning off and its test time is set to now. For a RECEIVER, SATELITE or NX0950
            // type this enables the learning buttons with the Aprender caption.
            SetTiempoTest(idReceiver, DateTime.Now);

            // 2. Colocamos la hora en la celda de este receiver dentro de la persona
            int pos = BuscarPersonaPorID(idPersona);
            // Each person has one row, created on the first sighting with the name in column 0 and
            // the person ID as an int Tag.
            if (pos == -1)
                pos = NuevaPersonaErrantesUHF(idPersona, nombre);

            // 3. Buscamos este receiver y ponemos la hora que ha pasado por él el Tag UHF
            // Limpiamos todas las del resto y ponemos el sello para mostrarlo en esta
            bool encontrado = false;
            // Only the cell of the sighting antenna gets the time (HH:mm:ss); every other antenna
            // cell in the person's row is blanked, so the row shows just the latest antenna.
            // Antenna columns carry the receiver ID as a uint Tag, set by NuevaAntenaUHF.
            foreach (DataGridViewColumn c in _DGVAntenasUHF.Columns)
            {
                if (c.Index != 0)
                {
                    if ((uint)c.Tag == idReceiver)
                    {
                        encontrado = true;
                        _DGVAntenasUHF.Rows[pos].Cells[c.Index].Value = DateTime.Now.ToString("HH:mm:ss");
                    }
                    else
                        _DGVAntenasUHF.Rows[pos].Cells[c.Index].Value = "";
                }
            }

            // 4. Si no hay la antena, se crea y se le pone el sello
            if (!encontrado)
            {
                // A receiver with no column gets one on the spot and is stamped through the index
                // that NuevaAntenaUHF returns.
                int index = NuevaAntenaUHF(idReceiver, idReceiver.ToString("X6"));
                _DGVAntenasUHF.Rows[pos].Cells[index].Value = DateTime.Now.ToString("HH:mm:ss");
            }
        }

        /// <summary>
        /// Método para poner a limpio las filas que detectan tags UHF
        /// </summary>
        internal void ListaPersonasUHFDectectadas(List<int> personas)
        {
            // 1. Buscamos las personas que no están en la lista 
            // Si el grid de momento no tiene nada, salimos
            if (_DGVAntenasUHF.Rows.Count == 0)
                return;
            // Blanks every antenna cell of the persons not in the given list, keeping their rows
            // and names. An empty grid returns early. Row Tags are the int person IDs set by
            // NuevaPersonaErrantesUHF.
            foreach (DataGridViewRow r in _DGVAntenasUHF.Rows)
            {
                if (!personas.Contains((int)r.Tag))
                    foreach (DataGridViewColumn c in _DGVAntenasUHF.Columns)
                        if (c.Index != 0)
                            _DGVAntenasUHF.Rows[r.Index].Cells[c.Index].Value = "";
            }
        }




        /// <summary>
        /// Método para buscar en el grid de tags UHF un Receiver a través de su ID
        /// </summary>
        private int BuscarAntenaUHFPorID(int id)
        {
            // Returns the index of the column whose Tag equals the ID, skipping column 0 and
            // columns without a Tag, or -1 when none matches.
            foreach (DataGridViewColumn c in _DGVAntenasUHF.Columns)
                if (c.Index != 0 && c.Tag != null && (int)c.Tag == id)
                    return c.Index;
            return -1;
        }

        /// <summary>
        /// Método para buscar en el grid de tags UHF la persona con idPersona
        /// </summary>
        private int BuscarPersonaPorID(int id)
        {
            // Returns the row index of the person ID, or -1 when it is not found. Rows without a
            // Tag are skipped.
            foreach (DataGridViewRow r in _DGVAntenasUHF.Rows)
                if (r.Tag != null && (int)r.Tag == id)
                    return r.Index;
            return -1;
        }
        #endregion

        #region Métodos para las columnas de antenas UHF

        /// <summary>
        /// Nueva columna de antena en el grid de tags UHF
        /// </summary>
        private int NuevaAntenaUHF(uint id, string nSerie)
        {
            // Creamos la columna con el ID del receiver en la pestaña de las antenas UHF
            DataGridViewColumn col = new DataGridViewColumn();
            // The name and header are both the text passed in, which in both callers here is the
            // six-digit hex ID. The column has a fixed 80-pixel width, and the returned index is
            // the column's position after it is added.
            col.Name = nSerie;
            col.HeaderText = nSerie;
            col.ReadOnly = true;
            col.CellTemplate = _DGVAntenasUHF.Columns[0].CellTemplate;
            col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            col.Width = 80;
            col.Tag = id;
            _DGVAntenasUHF.Columns.Add(col);

            return col.Index;
        }
        #endregion


        #region Métodos para la lista de personas detectadas con la antena UHF

        private int NuevaPersonaErrantesUHF(int id, string nombre)
        {
            // Adds the row and returns its index, so the caller can write times into it straight
            // away.
            int index = _DGVAntenasUHF.Rows.Add(1);
            _DGVAntenasUHF.Rows[index].Tag = id;
            _DGVAntenasUHF.Rows[index].Cells[0].Value = nombre;
            return index;
        }





        #endregion




        public void CargarListaFirmwares()
        {
            // Shows one row per entry of DispositivosFW, in dictionary order, with the enum value
            // as an int row Tag. The version and dates come from the LOC_Firmwares record with
            // that IDTipoDispositivo, or the version shows "NO FIRMWARE" when there is no record.
            _DGVFirmware.Rows.Clear();

            // Recorremos la base de datos
            using (BDDataContext dc = new BDDataContext())
            {
                // This is a query, not a list, so each FirstOrDefault below runs its own lookup on
                // the open context, one per device type.
                var l = dc.LOC_Firmwares.Select(x => new { x.IDTipoDispositivo, x.Version, x.FechaCarga, x.FechaFichero });
                foreach (var dispositivo in DispositivosFW.Keys)
                {
                    int index = _DGVFirmware.Rows.Add();
                    DataGridViewRow r = _DGVFirmware.Rows[index];
                    r.Tag = (int)dispositivo;
                    r.Cells[Col_FW_Tipo.Name].Value = DispositivosFW[dispositivo];

                    var fw = l.FirstOrDefault(x => x.IDTipoDispositivo == (int)dispositivo);
                    if (fw != null)
                    {
                        r.Cells[Col_FW_Version.Name].Value = fw.Version;
                        r.Cells[Col_FW_FechaCarga.Name].Value = fw.FechaCarga.ToString();
                        r.Cells[Col_FW_FechaFirmare.Name].Value = fw.FechaFichero.ToString();
                    }
                    else
                    {
                        r.Cells[Col_FW_Version.Name].Value = "NO FIRMWARE";
                    }
                }
            }
        }

        private void pgControlPanelGestion1_BotonEliminarPulsado(object sender)
        {
            //Borrar una línea de FW
            if (_DGVFirmware.SelectedRows.Count != 1)
                return;
            if (_DGVFirmware.SelectedRows[0].Index < 0)
                return;
            using (BDDataContext dc = new BDDataContext())
            {
                LOC_Firmware fw = dc.LOC_Firmwares.FirstOrDefault(x => x.IDTipoDispositivo == (int)_DGVFirmware.SelectedRows[0].Tag);
                if (fw != null)
                {
                    if (!PGMessageBox.Preguntar("¿Está seguro de que desea eliminar la entrada de firmware?"))
                        return;
                    dc.LOC_Firmwares.DeleteOnSubmit(fw);
                    dc.SubmitChanges();
                }
                _DGVFirmware.SelectedRows[0].Cells[Col_FW_Version.Name].Value = "NO FIRMWARE";
                _DGVFirmware.SelectedRows[0].Cells[Col_FW_FechaCarga.Name].Value = "";
                _DGVFirmware.SelectedRows[0].Cells[Col_FW_FechaFirmare.Name].Value = "";
            }
        }

        private void pgControlPanelGestion1_BotonNuevoPulsado(object sender)
        {
            // Loads a firmware file for the selected device type. GetFirmwareFromFile receives the
            // type ID, and a null result aborts without changes. Otherwise the stored record for
            // the firmware's device type is created, or overwritten after the user confirms the
            // version change.
            if (_DGVFirmware.SelectedRows.Count == 0)
                return;
            if (_DGVFirmware.SelectedRows[0].Index < 0)
                return;
            int idTipo = (int)_DGVFirmware.SelectedRows[0].Tag;
            // The current version text is read before the dialog, so the replacement prompt can
            // show both the old and the new version.
            string dispo = _DGVFirmware.SelectedRows[0].Cells[0].Value.ToString();
            string ver = _DGVFirmware.SelectedRows[0].Cells[Col_FW_Version.Name].Value.ToString();

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.AddExtension = true;
                ofd.Filter = Properties.Resources.ArchivosDeFirmware + @" (*.bin,*.fw)|*.bin;*.fw";
                ofd.DefaultExt = ".bin";
                ofd.Multiselect = false;
                ofd.Title = Properties.Resources.BuscadorFicherosFirmware;
                ofd.CheckFileExists = true;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    //Verificar que el fw corresponde al instrumento seleccionado
                    Firmware fw = Firmware.GetFirmwareFromFile(ofd.FileName, idTipo);
                    if (fw == null)
                        return;

                    using (BDDataContext dc = new BDDataContext())
                    {
                        // The lookup uses the type reported by the file (IdDeviceType), while a
                        // new record gets the selected row's type ID.
                        LOC_Firmware firmare = dc.LOC_Firmwares.FirstOrDefault(x => x.IDTipoDispositivo == fw.IdDeviceType);
                        if (firmare == null)
                        {
                            firmare = new LOC_Firmware();
                            dc.LOC_Firmwares.InsertOnSubmit(firmare);
                            firmare.IDTipoDispositivo = idTipo;

                            PGMessageBox.Informar(String.Format(Properties.Resources.ElFicheroSeleccionadoContieneLaVersion0DeFirmware, fw.Version));
                        }
                        else
                            if (!PGMessageBox.Preguntar(String.Format(Properties.Resources.SeVaASustituirLaVersion0DelFirmwarePorLaVersion1DeseaContinuar, ver, fw.Version)))
                            return;

                        // The binary content, file date, version and load time are written
                        // together and submitted once.
                        firmare.Firmware = new System.Data.Linq.Binary(fw.FW);
                        firmare.FechaFichero = fw.CreationDate;
                        firmare.Version = fw.Version;
                        firmare.FechaCarga = DateTime.Now;
                        dc.SubmitChanges();
                    }

                    //Buscamos la fila correspondiente
                    DataGridViewRow r = BuscaFilaFirmwarePorIDTipoDispositivo(idTipo);
                    // The grid row is found by the selected type ID and refreshed with the file's
                    // creation date and the load time.
                    if (r != null)
                    {
                        r.Cells[Col_FW_Version.Name].Value = fw.Version;
                        r.Cells[Col_FW_FechaFirmare.Name].Value = fw.CreationDate;
                        r.Cells[Col_FW_FechaCarga.Name].Value = DateTime.Now;
                    }
                }
            }
        }

        private DataGridViewRow BuscaFilaFirmwarePorIDTipoDispositivo(int idTipo)
        {
            // Row Tags are the int type IDs set by CargarListaFirmwares.
            foreach (DataGridViewRow r in _DGVFirmware.Rows)
            {
                if ((int)r.Tag == idTipo)
                    return r;
            }
            return null;
        }

        public void ActualizacionFWFinalizada(uint nSerie)
        {
            // Advances the firmware queue. While ActualizacionFW reports an update in progress,
            // nothing happens. Otherwise the next queued device is removed and started, and only
            // when the queue is empty is the batch end written to the viewer and the application
            // log. The nSerie argument plays no part in this.
            if (ActualizacionFW.ActualizacionEnCurso)
                return;
            if(_ListaActualizarFW.Count > 0)
            {                

                // Pillamos el primero
                var a = _ListaActualizarFW.First();
                _ListaActualizarFW.RemoveAt(0);
                ActualizarFWDispositivo(a.Tipo, a.NSerie, (byte)a.Posicion, a.Bus);
                return;
            }

            EscribirMensajeVisorSucesos("", "Finalizado el proceso de actualización de los dispositivos", TipoMensajeLog.ATENCION);
            PGLog.LogInfo("Fin del proceso de actualización");
        }

        public void ActualizacionConfigFinalizada(uint NSerie)
        {
            // Configuration version of ActualizacionFWFinalizada, draining _ListaActualizarConfig
            // in the same way.
            if (ActualizacionFW.ActualizacionEnCurso)
                return;
            if (_ListaActualizarConfig.Count > 0)
            {

                // Pillamos el primero
                var a = _ListaActualizarConfig.First();
                _ListaActualizarConfig.RemoveAt(0);
                ActualizarConfigNX0950(a.NSerie, (byte)a.Posicion, a.Bus, a.Config);
                return;
            }

            EscribirMensajeVisorSucesos("", "Finalizado el proceso de actualización de los dispositivos", TipoMensajeLog.ATENCION);
            PGLog.LogInfo("Fin del proceso de actualización");
        }

        /// <summary>
        /// Result codes shown by IndicarInfoPosicionFijada; only POCAS_ANTENAS and SIN_POTENCIA
        /// change the row colours.
        /// </summary>
        public enum InfoPosicionTag
        {
            POCAS_ANTENAS,
            NO_PLANTA,
            COORDENADAS_INCORR,
            NO_VARIACION,
            AJUSTE_PLAZA,
            OK,
            SIN_POTENCIA,
        }

        /// <summary>
        /// Message severity used by every log and viewer writer; EscribirMensaje maps each value to
        /// a row colour.
        /// </summary>
        public enum TipoMensajeLog { DEBUG, INFO, ATENCION, ERROR };

        #region devices fw variables
        /// <summary>
        /// These numeric values are stored as IDTipoDispositivo in LOC_Firmwares and used as
        /// firmware row Tags, so they must stay the same for existing records to match.
        /// </summary>
        public enum TipoDispositivoFW
        {
            NX0360=0x20,
            NX0362=0x22,
            NX0950=0x30,
        }
        /// <summary>
        /// Display names for the firmware grid. Each key becomes one row in CargarListaFirmwares,
        /// so a device type missing here has no row to load firmware into.
        /// </summary>
        public Dictionary<TipoDispositivoFW, string> DispositivosFW = new Dictionary<TipoDispositivoFW, string>()
        {
            {TipoDispositivoFW.NX0360, "NX0360/NX0363"},
            {TipoDispositivoFW.NX0362, "NX0362/NX0364"},
            {TipoDispositivoFW.NX0950, "NX0950"},
        };
        #endregion
    }
}
