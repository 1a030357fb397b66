namespace Servicio_IntegracionRoamAlert
{
    partial class FServicioRoamAlert
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicioRoamAlert));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            PGNucleo.GestorClase.CampoBoton campoBoton1 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.GestorClase.CampoSaltoColumna campoSaltoColumna1 = new PGNucleo.GestorClase.CampoSaltoColumna();
            PGNucleo.GestorClase.CampoBoton campoBoton2 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana3 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana4 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana5 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana6 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._DGReceivers = new PGNucleo.Controles.PGDataGridEnPanel();
            this._CReceiver = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CNSerie = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CTipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CEstado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CBus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CDir = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CTension = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CErrores = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CTest = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CPotMax = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAprenderPM = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn();
            this._CResetPM = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn();
            this._DGTags = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this._Col_Tag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Planta = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Zona = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Antenas = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_FechaUltimaTriang = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_MostrarEnPlano = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Alarma = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_X = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Y = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._Col_Fuera = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVPotencias = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this._DGVLog = new PGNucleo.Controles.PGDataGridEnPanel();
            this.C_Fecha = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this.C_Bus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Mensaje = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this.pgControlPanelGestion1 = new PGNucleo.PGControlPanelGestion();
            this._DGVFirmware = new PGNucleo.Controles.PGDataGridEnPanel();
            this.Col_FW_Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_FW_Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_FW_FechaCarga = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_FW_FechaFirmare = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._GCEstadoLocalizacion = new PGNucleo.GestorClase();
            this._DGVDispositivos = new PGNucleo.Controles.PGDataGridEnPanel();
            this.Col_Disp_NSerie = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Disp_Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Disp_Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Disp_Zona = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVAntenasUHF = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.C_Persona = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
            this.PanelCategoria1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
            this.PanelCategoria2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).BeginInit();
            this.PanelCategoria3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).BeginInit();
            this.PanelCategoria4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).BeginInit();
            this.PanelCategoria5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).BeginInit();
            this.PanelCategoria6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGReceivers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTags)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVPotencias)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).BeginInit();
            this.pgControlPanelGestion1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._DGVFirmware)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCEstadoLocalizacion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVDispositivos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAntenasUHF)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._DGReceivers);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._DGTags);
            this.PanelCategoria2.Controls.Add(this.panel1);
            // 
            // PanelCategoria3
            // 
            this.PanelCategoria3.Controls.Add(this._DGVPotencias);
            // 
            // PanelCategoria4
            // 
            this.PanelCategoria4.Controls.Add(this._DGVLog);
            // 
            // PanelCategoria5
            // 
            this.PanelCategoria5.Controls.Add(this.pgControlPanelGestion1);
            // 
            // PanelCategoria6
            // 
            this.PanelCategoria6.Controls.Add(this._DGVAntenasUHF);
            // 
            // _DGReceivers
            // 
            this._DGReceivers.AllowUserToAddRows = false;
            this._DGReceivers.AllowUserToDeleteRows = false;
            this._DGReceivers.AllowUserToResizeRows = false;
            this._DGReceivers.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGReceivers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CReceiver,
            this._CNSerie,
            this._CTipo,
            this._CEstado,
            this._CBus,
            this._CDir,
            this._CVersion,
            this._CTension,
            this._CErrores,
            this._CTest,
            this._CPotMax,
            this._CAprenderPM,
            this._CResetPM});
            resources.ApplyResources(this._DGReceivers, "_DGReceivers");
            this._DGReceivers.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGReceivers.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGReceivers.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGReceivers.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGReceivers.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGReceivers.MultiSelect = false;
            this._DGReceivers.Name = "_DGReceivers";
            this._DGReceivers.ReadOnly = true;
            this._DGReceivers.RowHeadersVisible = false;
            this._DGReceivers.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGReceivers.RowTemplate.Height = 27;
            this._DGReceivers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGReceivers.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this._DGReceivers.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGReceivers.StateCommon.HeaderColumn.Content.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._DGReceivers.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this._DGReceivers.SuspenderRepintado = false;
            this._DGReceivers.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._DGReceivers_CellContentClick);
            this._DGReceivers.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._DGReceivers_CellMouseClick);
            // 
            // _CReceiver
            // 
            resources.ApplyResources(this._CReceiver, "_CReceiver");
            this._CReceiver.Name = "_CReceiver";
            this._CReceiver.ReadOnly = true;
            this._CReceiver.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CNSerie
            // 
            resources.ApplyResources(this._CNSerie, "_CNSerie");
            this._CNSerie.Name = "_CNSerie";
            this._CNSerie.ReadOnly = true;
            // 
            // _CTipo
            // 
            resources.ApplyResources(this._CTipo, "_CTipo");
            this._CTipo.Name = "_CTipo";
            this._CTipo.ReadOnly = true;
            this._CTipo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CEstado
            // 
            resources.ApplyResources(this._CEstado, "_CEstado");
            this._CEstado.Name = "_CEstado";
            this._CEstado.ReadOnly = true;
            this._CEstado.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CBus
            // 
            resources.ApplyResources(this._CBus, "_CBus");
            this._CBus.Name = "_CBus";
            this._CBus.ReadOnly = true;
            this._CBus.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CDir
            // 
            resources.ApplyResources(this._CDir, "_CDir");
            this._CDir.Name = "_CDir";
            this._CDir.ReadOnly = true;
            this._CDir.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CVersion
            // 
            resources.ApplyResources(this._CVersion, "_CVersion");
            this._CVersion.Name = "_CVersion";
            this._CVersion.ReadOnly = true;
            // 
            // _CTension
            // 
            resources.ApplyResources(this._CTension, "_CTension");
            this._CTension.Name = "_CTension";
            this._CTension.ReadOnly = true;
            // 
            // _CErrores
            // 
            resources.ApplyResources(this._CErrores, "_CErrores");
            this._CErrores.Name = "_CErrores";
            this._CErrores.ReadOnly = true;
            // 
            // _CTest
            // 
            resources.ApplyResources(this._CTest, "_CTest");
            this._CTest.Name = "_CTest";
            this._CTest.ReadOnly = true;
            this._CTest.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CPotMax
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this._CPotMax.DefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this._CPotMax, "_CPotMax");
            this._CPotMax.Name = "_CPotMax";
            this._CPotMax.ReadOnly = true;
            this._CPotMax.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CAprenderPM
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._CAprenderPM.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this._CAprenderPM, "_CAprenderPM");
            this._CAprenderPM.Name = "_CAprenderPM";
            this._CAprenderPM.ReadOnly = true;
            this._CAprenderPM.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _CResetPM
            // 
            this._CResetPM.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this._CResetPM, "_CResetPM");
            this._CResetPM.Name = "_CResetPM";
            this._CResetPM.ReadOnly = true;
            this._CResetPM.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _DGTags
            // 
            this._DGTags.AllowUserToAddRows = false;
            this._DGTags.AllowUserToDeleteRows = false;
            this._DGTags.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._Col_Tag,
            this._Col_Tipo,
            this._Col_Planta,
            this._Col_Zona,
            this._Col_Antenas,
            this._Col_FechaUltimaTriang,
            this._Col_MostrarEnPlano,
            this._Col_Alarma,
            this._Col_X,
            this._Col_Y,
            this._Col_Fuera});
            resources.ApplyResources(this._DGTags, "_DGTags");
            this._DGTags.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGTags.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGTags.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGTags.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGTags.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGTags.Name = "_DGTags";
            this._DGTags.ReadOnly = true;
            this._DGTags.RowHeadersVisible = false;
            this._DGTags.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGTags.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this._DGTags.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGTags.StateCommon.HeaderColumn.Content.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._DGTags.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._DGTags_CellMouseClick);
            // 
            // _Col_Tag
            // 
            resources.ApplyResources(this._Col_Tag, "_Col_Tag");
            this._Col_Tag.Name = "_Col_Tag";
            this._Col_Tag.ReadOnly = true;
            // 
            // _Col_Tipo
            // 
            resources.ApplyResources(this._Col_Tipo, "_Col_Tipo");
            this._Col_Tipo.Name = "_Col_Tipo";
            this._Col_Tipo.ReadOnly = true;
            // 
            // _Col_Planta
            // 
            resources.ApplyResources(this._Col_Planta, "_Col_Planta");
            this._Col_Planta.Name = "_Col_Planta";
            this._Col_Planta.ReadOnly = true;
            // 
            // _Col_Zona
            // 
            this._Col_Zona.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this._Col_Zona, "_Col_Zona");
            this._Col_Zona.Name = "_Col_Zona";
            this._Col_Zona.ReadOnly = true;
            // 
            // _Col_Antenas
            // 
            resources.ApplyResources(this._Col_Antenas, "_Col_Antenas");
            this._Col_Antenas.Name = "_Col_Antenas";
            this._Col_Antenas.ReadOnly = true;
            // 
            // _Col_FechaUltimaTriang
            // 
            resources.ApplyResources(this._Col_FechaUltimaTriang, "_Col_FechaUltimaTriang");
            this._Col_FechaUltimaTriang.Name = "_Col_FechaUltimaTriang";
            this._Col_FechaUltimaTriang.ReadOnly = true;
            // 
            // _Col_MostrarEnPlano
            // 
            resources.ApplyResources(this._Col_MostrarEnPlano, "_Col_MostrarEnPlano");
            this._Col_MostrarEnPlano.Name = "_Col_MostrarEnPlano";
            this._Col_MostrarEnPlano.ReadOnly = true;
            // 
            // _Col_Alarma
            // 
            resources.ApplyResources(this._Col_Alarma, "_Col_Alarma");
            this._Col_Alarma.Name = "_Col_Alarma";
            this._Col_Alarma.ReadOnly = true;
            // 
            // _Col_X
            // 
            resources.ApplyResources(this._Col_X, "_Col_X");
            this._Col_X.Name = "_Col_X";
            this._Col_X.ReadOnly = true;
            // 
            // _Col_Y
            // 
            resources.ApplyResources(this._Col_Y, "_Col_Y");
            this._Col_Y.Name = "_Col_Y";
            this._Col_Y.ReadOnly = true;
            // 
            // _Col_Fuera
            // 
            resources.ApplyResources(this._Col_Fuera, "_Col_Fuera");
            this._Col_Fuera.Name = "_Col_Fuera";
            this._Col_Fuera.ReadOnly = true;
            // 
            // _DGVPotencias
            // 
            this._DGVPotencias.AllowUserToAddRows = false;
            this._DGVPotencias.AllowUserToDeleteRows = false;
            this._DGVPotencias.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn5});
            resources.ApplyResources(this._DGVPotencias, "_DGVPotencias");
            this._DGVPotencias.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVPotencias.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVPotencias.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVPotencias.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVPotencias.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVPotencias.Name = "_DGVPotencias";
            this._DGVPotencias.ReadOnly = true;
            this._DGVPotencias.RowHeadersVisible = false;
            this._DGVPotencias.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVPotencias.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this._DGVPotencias.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVPotencias.StateCommon.HeaderColumn.Content.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._DGVPotencias.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._DGVPotencias_CellMouseClick);
            // 
            // dataGridViewTextBoxColumn5
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn5, "dataGridViewTextBoxColumn5");
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // _DGVLog
            // 
            this._DGVLog.AllowUserToAddRows = false;
            this._DGVLog.AllowUserToDeleteRows = false;
            this._DGVLog.AllowUserToResizeRows = false;
            this._DGVLog.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Fecha,
            this.C_Bus,
            this.C_Mensaje});
            resources.ApplyResources(this._DGVLog, "_DGVLog");
            this._DGVLog.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVLog.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVLog.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.MultiSelect = false;
            this._DGVLog.Name = "_DGVLog";
            this._DGVLog.ReadOnly = true;
            this._DGVLog.RowHeadersVisible = false;
            this._DGVLog.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVLog.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVLog.SuspenderRepintado = false;
            this._DGVLog.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._DGVLog_CellMouseClick);
            // 
            // C_Fecha
            // 
            resources.ApplyResources(this.C_Fecha, "C_Fecha");
            this.C_Fecha.Name = "C_Fecha";
            this.C_Fecha.ReadOnly = true;
            // 
            // C_Bus
            // 
            resources.ApplyResources(this.C_Bus, "C_Bus");
            this.C_Bus.Name = "C_Bus";
            this.C_Bus.ReadOnly = true;
            // 
            // C_Mensaje
            // 
            this.C_Mensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.C_Mensaje, "C_Mensaje");
            this.C_Mensaje.Name = "C_Mensaje";
            this.C_Mensaje.ReadOnly = true;
            // 
            // pgControlPanelGestion1
            // 
            this.pgControlPanelGestion1.BackColor = System.Drawing.Color.Transparent;
            this.pgControlPanelGestion1.BotonBajarEnabled = true;
            resources.ApplyResources(this.pgControlPanelGestion1, "pgControlPanelGestion1");
            this.pgControlPanelGestion1.BotonBajarVisible = false;
            this.pgControlPanelGestion1.BotonEditarEnabled = true;
            this.pgControlPanelGestion1.BotonEditarVisible = false;
            this.pgControlPanelGestion1.BotonEliminarEnabled = true;
            this.pgControlPanelGestion1.BotonEliminarVisible = true;
            this.pgControlPanelGestion1.BotonExtra1Enabled = true;
            this.pgControlPanelGestion1.BotonExtra1Imagen = ((System.Drawing.Image)(resources.GetObject("pgControlPanelGestion1.BotonExtra1Imagen")));
            this.pgControlPanelGestion1.BotonExtra1Visible = false;
            this.pgControlPanelGestion1.BotonExtra2Enabled = true;
            this.pgControlPanelGestion1.BotonExtra2Imagen = ((System.Drawing.Image)(resources.GetObject("pgControlPanelGestion1.BotonExtra2Imagen")));
            this.pgControlPanelGestion1.BotonExtra2Visible = false;
            this.pgControlPanelGestion1.BotonNuevoEnabled = true;
            this.pgControlPanelGestion1.BotonNuevoVisible = true;
            this.pgControlPanelGestion1.BotonSubirEnabled = true;
            this.pgControlPanelGestion1.BotonSubirVisible = false;
            this.pgControlPanelGestion1.Controls.Add(this._DGVFirmware);
            this.pgControlPanelGestion1.Imagen = null;
            this.pgControlPanelGestion1.Name = "pgControlPanelGestion1";
            this.pgControlPanelGestion1.SoloLectura = false;
            this.pgControlPanelGestion1.BotonNuevoPulsado += new PGNucleo.PGControlPanelGestion.Delegate_BotonPulsado(this.pgControlPanelGestion1_BotonNuevoPulsado);
            this.pgControlPanelGestion1.BotonEliminarPulsado += new PGNucleo.PGControlPanelGestion.Delegate_BotonPulsado(this.pgControlPanelGestion1_BotonEliminarPulsado);
            // 
            // _DGVFirmware
            // 
            this._DGVFirmware.AllowUserToAddRows = false;
            this._DGVFirmware.AllowUserToDeleteRows = false;
            this._DGVFirmware.AllowUserToResizeRows = false;
            this._DGVFirmware.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVFirmware.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_FW_Tipo,
            this.Col_FW_Version,
            this.Col_FW_FechaCarga,
            this.Col_FW_FechaFirmare});
            resources.ApplyResources(this._DGVFirmware, "_DGVFirmware");
            this._DGVFirmware.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVFirmware.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVFirmware.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVFirmware.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVFirmware.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVFirmware.MultiSelect = false;
            this._DGVFirmware.Name = "_DGVFirmware";
            this._DGVFirmware.ReadOnly = true;
            this._DGVFirmware.RowHeadersVisible = false;
            this._DGVFirmware.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVFirmware.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVFirmware.SuspenderRepintado = false;
            // 
            // Col_FW_Tipo
            // 
            this.Col_FW_Tipo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_FW_Tipo, "Col_FW_Tipo");
            this.Col_FW_Tipo.Name = "Col_FW_Tipo";
            this.Col_FW_Tipo.ReadOnly = true;
            // 
            // Col_FW_Version
            // 
            resources.ApplyResources(this.Col_FW_Version, "Col_FW_Version");
            this.Col_FW_Version.Name = "Col_FW_Version";
            this.Col_FW_Version.ReadOnly = true;
            // 
            // Col_FW_FechaCarga
            // 
            resources.ApplyResources(this.Col_FW_FechaCarga, "Col_FW_FechaCarga");
            this.Col_FW_FechaCarga.Name = "Col_FW_FechaCarga";
            this.Col_FW_FechaCarga.ReadOnly = true;
            // 
            // Col_FW_FechaFirmare
            // 
            resources.ApplyResources(this.Col_FW_FechaFirmare, "Col_FW_FechaFirmare");
            this.Col_FW_FechaFirmare.Name = "Col_FW_FechaFirmare";
            this.Col_FW_FechaFirmare.ReadOnly = true;
            // 
            // _GCEstadoLocalizacion
            // 
            resources.ApplyResources(this._GCEstadoLocalizacion, "_GCEstadoLocalizacion");
            this._GCEstadoLocalizacion.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this._GCEstadoLocalizacion.BackColor = System.Drawing.Color.Transparent;
            campoBoton1.CentrarTexto = false;
            resources.ApplyResources(campoBoton1, "campoBoton1");
            campoBoton1.MostrarEtiqueta = false;
            campoBoton1.Nombre = "_BDetener";
            campoBoton1.SeparacionVertical = 3;
            campoBoton1.Tag = null;
            resources.ApplyResources(campoSaltoColumna1, "campoSaltoColumna1");
            campoSaltoColumna1.Nombre = null;
            campoSaltoColumna1.PorcentajeAncho = null;
            campoSaltoColumna1.SeparacionVertical = 3;
            campoSaltoColumna1.Tag = null;
            campoBoton2.CentrarTexto = false;
            resources.ApplyResources(campoBoton2, "campoBoton2");
            campoBoton2.MostrarEtiqueta = false;
            campoBoton2.Nombre = "_BLanzarLocalizacion";
            campoBoton2.SeparacionVertical = 3;
            campoBoton2.Tag = null;
            this._GCEstadoLocalizacion.Configuracion.Add(campoBoton1);
            this._GCEstadoLocalizacion.Configuracion.Add(campoSaltoColumna1);
            this._GCEstadoLocalizacion.Configuracion.Add(campoBoton2);
            this._GCEstadoLocalizacion.ImagenCabecera = null;
            this._GCEstadoLocalizacion.MostrarCabecera = true;
            this._GCEstadoLocalizacion.MostrarColumnaChecks = false;
            this._GCEstadoLocalizacion.Name = "_GCEstadoLocalizacion";
            this._GCEstadoLocalizacion.OrigenDatos = null;
            this._GCEstadoLocalizacion.SeparacionCabecera = 13;
            this._GCEstadoLocalizacion.SeparacionVertical = 3;
            this._GCEstadoLocalizacion.SoloLectura = false;
            // 
            // _DGVDispositivos
            // 
            this._DGVDispositivos.AllowUserToAddRows = false;
            this._DGVDispositivos.AllowUserToDeleteRows = false;
            this._DGVDispositivos.AllowUserToResizeRows = false;
            resources.ApplyResources(this._DGVDispositivos, "_DGVDispositivos");
            this._DGVDispositivos.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVDispositivos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_Disp_NSerie,
            this.Col_Disp_Tipo,
            this.Col_Disp_Version,
            this.Col_Disp_Zona});
            this._DGVDispositivos.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVDispositivos.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVDispositivos.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDispositivos.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDispositivos.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDispositivos.MultiSelect = false;
            this._DGVDispositivos.Name = "_DGVDispositivos";
            this._DGVDispositivos.ReadOnly = true;
            this._DGVDispositivos.RowHeadersVisible = false;
            this._DGVDispositivos.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVDispositivos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVDispositivos.SuspenderRepintado = false;
            // 
            // Col_Disp_NSerie
            // 
            resources.ApplyResources(this.Col_Disp_NSerie, "Col_Disp_NSerie");
            this.Col_Disp_NSerie.Name = "Col_Disp_NSerie";
            this.Col_Disp_NSerie.ReadOnly = true;
            // 
            // Col_Disp_Tipo
            // 
            resources.ApplyResources(this.Col_Disp_Tipo, "Col_Disp_Tipo");
            this.Col_Disp_Tipo.Name = "Col_Disp_Tipo";
            this.Col_Disp_Tipo.ReadOnly = true;
            // 
            // Col_Disp_Version
            // 
            resources.ApplyResources(this.Col_Disp_Version, "Col_Disp_Version");
            this.Col_Disp_Version.Name = "Col_Disp_Version";
            this.Col_Disp_Version.ReadOnly = true;
            // 
            // Col_Disp_Zona
            // 
            this.Col_Disp_Zona.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Disp_Zona, "Col_Disp_Zona");
            this.Col_Disp_Zona.Name = "Col_Disp_Zona";
            this.Col_Disp_Zona.ReadOnly = true;
            // 
            // _DGVAntenasUHF
            // 
            this._DGVAntenasUHF.AllowUserToAddRows = false;
            this._DGVAntenasUHF.AllowUserToDeleteRows = false;
            this._DGVAntenasUHF.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Persona});
            resources.ApplyResources(this._DGVAntenasUHF, "_DGVAntenasUHF");
            this._DGVAntenasUHF.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVAntenasUHF.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVAntenasUHF.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenasUHF.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenasUHF.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenasUHF.Name = "_DGVAntenasUHF";
            this._DGVAntenasUHF.ReadOnly = true;
            this._DGVAntenasUHF.RowHeadersVisible = false;
            this._DGVAntenasUHF.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVAntenasUHF.StateCommon.Background.Color1 = System.Drawing.Color.White;
            this._DGVAntenasUHF.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlCustom2;
            this._DGVAntenasUHF.StateCommon.HeaderColumn.Content.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // C_Persona
            // 
            resources.ApplyResources(this.C_Persona, "C_Persona");
            this.C_Persona.Name = "C_Persona";
            this.C_Persona.ReadOnly = true;
            // 
            // FServicioRoamAlert
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 3;
            pgCategoriaVentana1.Panel = this.PanelCategoria4;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 0;
            pgCategoriaVentana2.Panel = this.PanelCategoria1;
            pgCategoriaVentana2.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana3, "pgCategoriaVentana3");
            pgCategoriaVentana3.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana3.NumPanel = 1;
            pgCategoriaVentana3.Panel = this.PanelCategoria2;
            pgCategoriaVentana3.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana4, "pgCategoriaVentana4");
            pgCategoriaVentana4.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana4.NumPanel = 2;
            pgCategoriaVentana4.Panel = this.PanelCategoria3;
            pgCategoriaVentana4.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana5, "pgCategoriaVentana5");
            pgCategoriaVentana5.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana5.NumPanel = 4;
            pgCategoriaVentana5.Panel = this.PanelCategoria5;
            pgCategoriaVentana5.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana6, "pgCategoriaVentana6");
            pgCategoriaVentana6.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana6.NumPanel = 5;
            pgCategoriaVentana6.Panel = this.PanelCategoria6;
            pgCategoriaVentana6.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Categorias.Add(pgCategoriaVentana3);
            this.Categorias.Add(pgCategoriaVentana4);
            this.Categorias.Add(pgCategoriaVentana5);
            this.Categorias.Add(pgCategoriaVentana6);
            this.Name = "FServicioRoamAlert";
            this.Load += new System.EventHandler(this.FServicioRoamAlert_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            this.PanelCategoria2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
            this.PanelCategoria3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).EndInit();
            this.PanelCategoria4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).EndInit();
            this.PanelCategoria5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).EndInit();
            this.PanelCategoria6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGReceivers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTags)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVPotencias)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).EndInit();
            this.pgControlPanelGestion1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._DGVFirmware)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCEstadoLocalizacion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVDispositivos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAntenasUHF)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private PGNucleo.Controles.PGDataGridEnPanel _DGReceivers;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGTags;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVPotencias;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVLog;
        private PGNucleo.PGControlPanelGestion pgControlPanelGestion1;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVFirmware;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_FW_Tipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_FW_Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_FW_FechaCarga;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_FW_FechaFirmare;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVDispositivos;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Disp_NSerie;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Disp_Tipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Disp_Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Disp_Zona;
        private PGNucleo.GestorClase _GCEstadoLocalizacion;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CReceiver;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CNSerie;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CTipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CEstado;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CBus;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CDir;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CTension;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CErrores;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CTest;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CPotMax;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn _CAprenderPM;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn _CResetPM;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn C_Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Bus;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn C_Mensaje;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Tag;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Tipo;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Planta;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Zona;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Antenas;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_FechaUltimaTriang;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_MostrarEnPlano;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Alarma;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_X;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Y;
        private System.Windows.Forms.DataGridViewTextBoxColumn _Col_Fuera;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVAntenasUHF;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Persona;
    }
}
