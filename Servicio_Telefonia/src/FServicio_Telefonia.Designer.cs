namespace Servicio_Telefonia
{
    partial class FServicio_Telefonia
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_Telefonia));
            PGNucleo.GestorClase.OrigenDatos_Objeto origenDatos_Objeto1 = new PGNucleo.GestorClase.OrigenDatos_Objeto();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana3 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana4 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana5 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.kryptonHeaderGroup1 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup1 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._EPuertoBase = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._EIPProxy = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._RBProxyExterno = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this._RBProxyLocal = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.kryptonHeaderGroup2 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup2 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._EIPCentral = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._EPrefijoEntrante = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this._EPrefijoSaliente = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonHeaderGroup4 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup4 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._ETamAccion = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._ETamPersonal = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this._ETamExtension = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonHeaderGroup5 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup5 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this.kryptonLabel17 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._CBAtenderDECT = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._LEstadoSIP = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._DGRegistrosSIP = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this._CRegistro = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this.kryptonHeaderGroup3 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup3 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._TActualizaSIP = new System.Windows.Forms.Timer(this.components);
            this._PGLineas = new PGNucleo.PGControlPanelGestion();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this._DGListaLineas = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonDataGridViewTextBoxColumn1 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CNombreTipo = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CRegistroOK = new System.Windows.Forms.DataGridViewImageColumn();
            this._CEstadoExt = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CEstadoLinea = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CMasEstado = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn();
            this._BGuardar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BGuardar2 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._DGTerminalesV = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonDataGridViewTextBoxColumn3 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this.kryptonDataGridViewTextBoxColumn2 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._DGDects = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonDataGridViewTextBoxColumn4 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CMonitorOK = new System.Windows.Forms.DataGridViewImageColumn();
            this.kryptonDataGridViewTextBoxColumn5 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CTipoAlarma = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CBActivarCSTA = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this._BGuardarCSTA = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._EIPCentralCSTA = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel18 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._HCabeceraError = new ComponentFactory.Krypton.Toolkit.KryptonHeader();
            this._DGTeleprogs = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.CBExtension = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CParametro = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CEstado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._GCParamsVelbevel = new PGNucleo.GestorClase();
            this._BTeleprog = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonHeader1 = new ComponentFactory.Krypton.Toolkit.KryptonHeader();
            this._RBTodas = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this._RBHabitacion = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this._BLimpiarTerminadas = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BEliminarSelec = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BSelTerminales = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._LBTerminales = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._CodManual = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this._GCParamsFenbenia = new PGNucleo.GestorClase();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._EValorIP = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._ECodigoIP = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonHeader2 = new ComponentFactory.Krypton.Toolkit.KryptonHeader();
            this._BActualizarFW = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BActualizar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonButton2 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._Botonxcfg = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.LVEstadoIP = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.CExtension = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CMac = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CConexion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CEstadoIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._TCParams = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this._TabNex = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this._TabST = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this._TabIP = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.kryptonGroupBox1 = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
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
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).BeginInit();
            this.kryptonHeaderGroup1.Panel.SuspendLayout();
            this.kryptonHeaderGroup1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup2.Panel)).BeginInit();
            this.kryptonHeaderGroup2.Panel.SuspendLayout();
            this.kryptonHeaderGroup2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup4.Panel)).BeginInit();
            this.kryptonHeaderGroup4.Panel.SuspendLayout();
            this.kryptonHeaderGroup4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup5.Panel)).BeginInit();
            this.kryptonHeaderGroup5.Panel.SuspendLayout();
            this.kryptonHeaderGroup5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._DGRegistrosSIP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3.Panel)).BeginInit();
            this.kryptonHeaderGroup3.Panel.SuspendLayout();
            this.kryptonHeaderGroup3.SuspendLayout();
            this._PGLineas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._DGListaLineas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTerminalesV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGDects)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTeleprogs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCParamsVelbevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCParamsFenbenia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LVEstadoIP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TCParams)).BeginInit();
            this._TCParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TabNex)).BeginInit();
            this._TabNex.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TabST)).BeginInit();
            this._TabST.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TabIP)).BeginInit();
            this._TabIP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox1.Panel)).BeginInit();
            this.kryptonGroupBox1.Panel.SuspendLayout();
            this.kryptonGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._PGLineas);
            this.PanelCategoria1.Controls.Add(this._BGuardar);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this.LVEstadoIP);
            // 
            // PanelCategoria3
            // 
            this.PanelCategoria3.Controls.Add(this.kryptonHeaderGroup3);
            this.PanelCategoria3.Controls.Add(this._LEstadoSIP);
            this.PanelCategoria3.Controls.Add(this.kryptonLabel4);
            // 
            // PanelCategoria4
            // 
            this.PanelCategoria4.Controls.Add(this._HCabeceraError);
            this.PanelCategoria4.Controls.Add(this.kryptonLabel18);
            this.PanelCategoria4.Controls.Add(this._EIPCentralCSTA);
            this.PanelCategoria4.Controls.Add(this._BGuardarCSTA);
            this.PanelCategoria4.Controls.Add(this._CBActivarCSTA);
            this.PanelCategoria4.Controls.Add(this._DGDects);
            this.PanelCategoria4.Controls.Add(this._DGTerminalesV);
            // 
            // PanelCategoria5
            // 
            this.PanelCategoria5.Controls.Add(this.kryptonGroupBox1);
            this.PanelCategoria5.Controls.Add(this._TCParams);
            this.PanelCategoria5.Controls.Add(this._Botonxcfg);
            this.PanelCategoria5.Controls.Add(this.kryptonButton2);
            this.PanelCategoria5.Controls.Add(this._BActualizar);
            this.PanelCategoria5.Controls.Add(this._BActualizarFW);
            this.PanelCategoria5.Controls.Add(this.kryptonHeader2);
            this.PanelCategoria5.Controls.Add(this._BEliminarSelec);
            this.PanelCategoria5.Controls.Add(this._BLimpiarTerminadas);
            this.PanelCategoria5.Controls.Add(this.kryptonHeader1);
            this.PanelCategoria5.Controls.Add(this._BTeleprog);
            this.PanelCategoria5.Controls.Add(this._DGTeleprogs);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.kryptonHeaderGroup1);
            this.flowLayoutPanel1.Controls.Add(this.kryptonHeaderGroup2);
            this.flowLayoutPanel1.Controls.Add(this.kryptonHeaderGroup4);
            this.flowLayoutPanel1.Controls.Add(this.kryptonHeaderGroup5);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // kryptonHeaderGroup1
            // 
            resources.ApplyResources(this.kryptonHeaderGroup1, "kryptonHeaderGroup1");
            this.kryptonHeaderGroup1.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup1});
            this.kryptonHeaderGroup1.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup1.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeaderGroup1.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup1.Name = "kryptonHeaderGroup1";
            // 
            // kryptonHeaderGroup1.Panel
            // 
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._EPuertoBase);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this.kryptonLabel6);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._EIPProxy);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this.kryptonLabel1);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._RBProxyExterno);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._RBProxyLocal);
            this.kryptonHeaderGroup1.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup1.ValuesPrimary.Heading");
            this.kryptonHeaderGroup1.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup1.ValuesPrimary.Image")));
            // 
            // buttonSpecHeaderGroup1
            // 
            this.buttonSpecHeaderGroup1.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _EPuertoBase
            // 
            resources.ApplyResources(this._EPuertoBase, "_EPuertoBase");
            this._EPuertoBase.Name = "_EPuertoBase";
            // 
            // kryptonLabel6
            // 
            resources.ApplyResources(this.kryptonLabel6, "kryptonLabel6");
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Values.Text = resources.GetString("kryptonLabel6.Values.Text");
            // 
            // _EIPProxy
            // 
            resources.ApplyResources(this._EIPProxy, "_EIPProxy");
            this._EIPProxy.Name = "_EIPProxy";
            // 
            // kryptonLabel1
            // 
            resources.ApplyResources(this.kryptonLabel1, "kryptonLabel1");
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Values.Text = resources.GetString("kryptonLabel1.Values.Text");
            // 
            // _RBProxyExterno
            // 
            resources.ApplyResources(this._RBProxyExterno, "_RBProxyExterno");
            this._RBProxyExterno.Name = "_RBProxyExterno";
            this._RBProxyExterno.Values.Text = resources.GetString("_RBProxyExterno.Values.Text");
            // 
            // _RBProxyLocal
            // 
            resources.ApplyResources(this._RBProxyLocal, "_RBProxyLocal");
            this._RBProxyLocal.Name = "_RBProxyLocal";
            this._RBProxyLocal.Values.Text = resources.GetString("_RBProxyLocal.Values.Text");
            // 
            // kryptonHeaderGroup2
            // 
            resources.ApplyResources(this.kryptonHeaderGroup2, "kryptonHeaderGroup2");
            this.kryptonHeaderGroup2.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup2});
            this.kryptonHeaderGroup2.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup2.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeaderGroup2.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup2.Name = "kryptonHeaderGroup2";
            // 
            // kryptonHeaderGroup2.Panel
            // 
            this.kryptonHeaderGroup2.Panel.Controls.Add(this._EIPCentral);
            this.kryptonHeaderGroup2.Panel.Controls.Add(this.kryptonLabel5);
            this.kryptonHeaderGroup2.Panel.Controls.Add(this._EPrefijoEntrante);
            this.kryptonHeaderGroup2.Panel.Controls.Add(this._EPrefijoSaliente);
            this.kryptonHeaderGroup2.Panel.Controls.Add(this.kryptonLabel3);
            this.kryptonHeaderGroup2.Panel.Controls.Add(this.kryptonLabel2);
            this.kryptonHeaderGroup2.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup2.ValuesPrimary.Heading");
            this.kryptonHeaderGroup2.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup2.ValuesPrimary.Image")));
            // 
            // buttonSpecHeaderGroup2
            // 
            this.buttonSpecHeaderGroup2.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _EIPCentral
            // 
            resources.ApplyResources(this._EIPCentral, "_EIPCentral");
            this._EIPCentral.Name = "_EIPCentral";
            // 
            // kryptonLabel5
            // 
            resources.ApplyResources(this.kryptonLabel5, "kryptonLabel5");
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Values.Text = resources.GetString("kryptonLabel5.Values.Text");
            // 
            // _EPrefijoEntrante
            // 
            resources.ApplyResources(this._EPrefijoEntrante, "_EPrefijoEntrante");
            this._EPrefijoEntrante.Name = "_EPrefijoEntrante";
            // 
            // _EPrefijoSaliente
            // 
            resources.ApplyResources(this._EPrefijoSaliente, "_EPrefijoSaliente");
            this._EPrefijoSaliente.Name = "_EPrefijoSaliente";
            // 
            // kryptonLabel3
            // 
            resources.ApplyResources(this.kryptonLabel3, "kryptonLabel3");
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Values.Text = resources.GetString("kryptonLabel3.Values.Text");
            // 
            // kryptonLabel2
            // 
            resources.ApplyResources(this.kryptonLabel2, "kryptonLabel2");
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Values.Text = resources.GetString("kryptonLabel2.Values.Text");
            // 
            // kryptonHeaderGroup4
            // 
            resources.ApplyResources(this.kryptonHeaderGroup4, "kryptonHeaderGroup4");
            this.kryptonHeaderGroup4.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup4});
            this.kryptonHeaderGroup4.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup4.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeaderGroup4.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup4.Name = "kryptonHeaderGroup4";
            // 
            // kryptonHeaderGroup4.Panel
            // 
            this.kryptonHeaderGroup4.Panel.Controls.Add(this._ETamAccion);
            this.kryptonHeaderGroup4.Panel.Controls.Add(this.kryptonLabel7);
            this.kryptonHeaderGroup4.Panel.Controls.Add(this._ETamPersonal);
            this.kryptonHeaderGroup4.Panel.Controls.Add(this._ETamExtension);
            this.kryptonHeaderGroup4.Panel.Controls.Add(this.kryptonLabel8);
            this.kryptonHeaderGroup4.Panel.Controls.Add(this.kryptonLabel9);
            this.kryptonHeaderGroup4.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup4.ValuesPrimary.Heading");
            this.kryptonHeaderGroup4.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup4.ValuesPrimary.Image")));
            // 
            // buttonSpecHeaderGroup4
            // 
            this.buttonSpecHeaderGroup4.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _ETamAccion
            // 
            resources.ApplyResources(this._ETamAccion, "_ETamAccion");
            this._ETamAccion.Name = "_ETamAccion";
            // 
            // kryptonLabel7
            // 
            resources.ApplyResources(this.kryptonLabel7, "kryptonLabel7");
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Values.Text = resources.GetString("kryptonLabel7.Values.Text");
            // 
            // _ETamPersonal
            // 
            resources.ApplyResources(this._ETamPersonal, "_ETamPersonal");
            this._ETamPersonal.Name = "_ETamPersonal";
            // 
            // _ETamExtension
            // 
            resources.ApplyResources(this._ETamExtension, "_ETamExtension");
            this._ETamExtension.Name = "_ETamExtension";
            this._ETamExtension.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._SoloNumeros_KeyPress);
            // 
            // kryptonLabel8
            // 
            resources.ApplyResources(this.kryptonLabel8, "kryptonLabel8");
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.Values.Text = resources.GetString("kryptonLabel8.Values.Text");
            // 
            // kryptonLabel9
            // 
            resources.ApplyResources(this.kryptonLabel9, "kryptonLabel9");
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Values.Text = resources.GetString("kryptonLabel9.Values.Text");
            // 
            // kryptonHeaderGroup5
            // 
            resources.ApplyResources(this.kryptonHeaderGroup5, "kryptonHeaderGroup5");
            this.kryptonHeaderGroup5.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup5});
            this.kryptonHeaderGroup5.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup5.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeaderGroup5.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup5.Name = "kryptonHeaderGroup5";
            // 
            // kryptonHeaderGroup5.Panel
            // 
            this.kryptonHeaderGroup5.Panel.Controls.Add(this.kryptonLabel17);
            this.kryptonHeaderGroup5.Panel.Controls.Add(this._CBAtenderDECT);
            this.kryptonHeaderGroup5.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup5.ValuesPrimary.Heading");
            this.kryptonHeaderGroup5.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup5.ValuesPrimary.Image")));
            // 
            // buttonSpecHeaderGroup5
            // 
            this.buttonSpecHeaderGroup5.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // kryptonLabel17
            // 
            resources.ApplyResources(this.kryptonLabel17, "kryptonLabel17");
            this.kryptonLabel17.Name = "kryptonLabel17";
            this.kryptonLabel17.Values.Text = resources.GetString("kryptonLabel17.Values.Text");
            // 
            // _CBAtenderDECT
            // 
            this._CBAtenderDECT.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            resources.ApplyResources(this._CBAtenderDECT, "_CBAtenderDECT");
            this._CBAtenderDECT.Name = "_CBAtenderDECT";
            this._CBAtenderDECT.Values.Text = resources.GetString("_CBAtenderDECT.Values.Text");
            // 
            // kryptonLabel4
            // 
            resources.ApplyResources(this.kryptonLabel4, "kryptonLabel4");
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Values.Text = resources.GetString("kryptonLabel4.Values.Text");
            // 
            // _LEstadoSIP
            // 
            resources.ApplyResources(this._LEstadoSIP, "_LEstadoSIP");
            this._LEstadoSIP.Name = "_LEstadoSIP";
            this._LEstadoSIP.Values.Text = resources.GetString("_LEstadoSIP.Values.Text");
            // 
            // _DGRegistrosSIP
            // 
            this._DGRegistrosSIP.AllowUserToAddRows = false;
            this._DGRegistrosSIP.AllowUserToDeleteRows = false;
            this._DGRegistrosSIP.AllowUserToOrderColumns = true;
            this._DGRegistrosSIP.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CRegistro});
            resources.ApplyResources(this._DGRegistrosSIP, "_DGRegistrosSIP");
            this._DGRegistrosSIP.Name = "_DGRegistrosSIP";
            this._DGRegistrosSIP.ReadOnly = true;
            this._DGRegistrosSIP.RowHeadersVisible = false;
            this._DGRegistrosSIP.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGRegistrosSIP.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            this._DGRegistrosSIP.StateCommon.Background.Color2 = System.Drawing.Color.Transparent;
            this._DGRegistrosSIP.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            // 
            // _CRegistro
            // 
            this._CRegistro.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this._CRegistro, "_CRegistro");
            this._CRegistro.Name = "_CRegistro";
            this._CRegistro.ReadOnly = true;
            // 
            // kryptonHeaderGroup3
            // 
            resources.ApplyResources(this.kryptonHeaderGroup3, "kryptonHeaderGroup3");
            this.kryptonHeaderGroup3.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup3});
            this.kryptonHeaderGroup3.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup3.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeaderGroup3.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup3.Name = "kryptonHeaderGroup3";
            // 
            // kryptonHeaderGroup3.Panel
            // 
            this.kryptonHeaderGroup3.Panel.Controls.Add(this._DGRegistrosSIP);
            this.kryptonHeaderGroup3.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup3.ValuesPrimary.Heading");
            this.kryptonHeaderGroup3.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup3.ValuesPrimary.Image")));
            // 
            // buttonSpecHeaderGroup3
            // 
            this.buttonSpecHeaderGroup3.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _TActualizaSIP
            // 
            this._TActualizaSIP.Interval = 2000;
            this._TActualizaSIP.Tick += new System.EventHandler(this._TActualizaSIP_Tick);
            // 
            // _PGLineas
            // 
            resources.ApplyResources(this._PGLineas, "_PGLineas");
            this._PGLineas.BackColor = System.Drawing.Color.Transparent;
            this._PGLineas.BotonBajarEnabled = true;
            this._PGLineas.BotonBajarVisible = false;
            this._PGLineas.BotonEditarEnabled = true;
            this._PGLineas.BotonEditarVisible = true;
            this._PGLineas.BotonEliminarEnabled = true;
            this._PGLineas.BotonEliminarVisible = true;
            this._PGLineas.BotonExtra1Enabled = true;
            this._PGLineas.BotonExtra1Imagen = ((System.Drawing.Image)(resources.GetObject("_PGLineas.BotonExtra1Imagen")));
            this._PGLineas.BotonExtra1Visible = false;
            this._PGLineas.BotonExtra2Enabled = true;
            this._PGLineas.BotonExtra2Imagen = ((System.Drawing.Image)(resources.GetObject("_PGLineas.BotonExtra2Imagen")));
            this._PGLineas.BotonExtra2Visible = false;
            this._PGLineas.BotonNuevoEnabled = true;
            this._PGLineas.BotonNuevoVisible = true;
            this._PGLineas.BotonSubirEnabled = true;
            this._PGLineas.BotonSubirVisible = false;
            this._PGLineas.Controls.Add(this.kryptonPanel1);
            this._PGLineas.Imagen = null;
            this._PGLineas.Name = "_PGLineas";
            this._PGLineas.SoloLectura = false;
            this.ToolTipVentana.SetTitulo(this._PGLineas, resources.GetString("_PGLineas.Titulo"));
            this._PGLineas.BotonNuevoPulsado += new PGNucleo.PGControlPanelGestion.Delegate_BotonPulsado(this._PGLineas_BotonNuevoPulsado);
            this._PGLineas.BotonEliminarPulsado += new PGNucleo.PGControlPanelGestion.Delegate_BotonPulsado(this._PGLineas_BotonEliminarPulsado);
            this._PGLineas.BotonEditarPulsado += new PGNucleo.PGControlPanelGestion.Delegate_BotonPulsado(this._PGLineas_BotonEditarPulsado);
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this._DGListaLineas);
            resources.ApplyResources(this.kryptonPanel1, "kryptonPanel1");
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.StateCommon.Color1 = System.Drawing.Color.White;
            // 
            // _DGListaLineas
            // 
            this._DGListaLineas.AllowUserToAddRows = false;
            this._DGListaLineas.AllowUserToDeleteRows = false;
            this._DGListaLineas.AllowUserToOrderColumns = true;
            this._DGListaLineas.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGListaLineas.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.kryptonDataGridViewTextBoxColumn1,
            this._CNombreTipo,
            this._CRegistroOK,
            this._CEstadoExt,
            this._CEstadoLinea,
            this._CMasEstado});
            resources.ApplyResources(this._DGListaLineas, "_DGListaLineas");
            this._DGListaLineas.Name = "_DGListaLineas";
            this._DGListaLineas.ReadOnly = true;
            this._DGListaLineas.RowHeadersVisible = false;
            this._DGListaLineas.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGListaLineas.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            this._DGListaLineas.StateCommon.Background.Color2 = System.Drawing.Color.Transparent;
            this._DGListaLineas.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this._DGListaLineas.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this._DGListaLineas.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._DGListaLineas_CellContentClick);
            // 
            // kryptonDataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.kryptonDataGridViewTextBoxColumn1, "kryptonDataGridViewTextBoxColumn1");
            this.kryptonDataGridViewTextBoxColumn1.Name = "kryptonDataGridViewTextBoxColumn1";
            this.kryptonDataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // _CNombreTipo
            // 
            this._CNombreTipo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this._CNombreTipo, "_CNombreTipo");
            this._CNombreTipo.Name = "_CNombreTipo";
            this._CNombreTipo.ReadOnly = true;
            // 
            // _CRegistroOK
            // 
            this._CRegistroOK.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._CRegistroOK, "_CRegistroOK");
            this._CRegistroOK.Name = "_CRegistroOK";
            this._CRegistroOK.ReadOnly = true;
            // 
            // _CEstadoExt
            // 
            resources.ApplyResources(this._CEstadoExt, "_CEstadoExt");
            this._CEstadoExt.Name = "_CEstadoExt";
            this._CEstadoExt.ReadOnly = true;
            // 
            // _CEstadoLinea
            // 
            resources.ApplyResources(this._CEstadoLinea, "_CEstadoLinea");
            this._CEstadoLinea.Name = "_CEstadoLinea";
            this._CEstadoLinea.ReadOnly = true;
            // 
            // _CMasEstado
            // 
            this._CMasEstado.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._CMasEstado, "_CMasEstado");
            this._CMasEstado.Name = "_CMasEstado";
            this._CMasEstado.ReadOnly = true;
            this._CMasEstado.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // _BGuardar
            // 
            resources.ApplyResources(this._BGuardar, "_BGuardar");
            this._BGuardar.Name = "_BGuardar";
            this._BGuardar.Values.Text = resources.GetString("_BGuardar.Values.Text");
            this._BGuardar.Click += new System.EventHandler(this._BGuardar_Click);
            // 
            // _BGuardar2
            // 
            resources.ApplyResources(this._BGuardar2, "_BGuardar2");
            this._BGuardar2.Name = "_BGuardar2";
            this._BGuardar2.Values.Text = resources.GetString("_BGuardar2.Values.Text");
            this._BGuardar2.Click += new System.EventHandler(this._BGuardar_Click);
            // 
            // _DGTerminalesV
            // 
            this._DGTerminalesV.AllowUserToAddRows = false;
            this._DGTerminalesV.AllowUserToDeleteRows = false;
            this._DGTerminalesV.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGTerminalesV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.kryptonDataGridViewTextBoxColumn3,
            this.kryptonDataGridViewTextBoxColumn2});
            resources.ApplyResources(this._DGTerminalesV, "_DGTerminalesV");
            this._DGTerminalesV.Name = "_DGTerminalesV";
            this._DGTerminalesV.RowHeadersVisible = false;
            this._DGTerminalesV.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGTerminalesV.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            this._DGTerminalesV.StateCommon.Background.Color2 = System.Drawing.Color.Transparent;
            this._DGTerminalesV.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this._DGTerminalesV.StateCommon.DataCell.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Far;
            this._DGTerminalesV.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            // 
            // kryptonDataGridViewTextBoxColumn3
            // 
            this.kryptonDataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this.kryptonDataGridViewTextBoxColumn3, "kryptonDataGridViewTextBoxColumn3");
            this.kryptonDataGridViewTextBoxColumn3.Name = "kryptonDataGridViewTextBoxColumn3";
            this.kryptonDataGridViewTextBoxColumn3.ReadOnly = true;
            this.kryptonDataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // kryptonDataGridViewTextBoxColumn2
            // 
            this.kryptonDataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this.kryptonDataGridViewTextBoxColumn2, "kryptonDataGridViewTextBoxColumn2");
            this.kryptonDataGridViewTextBoxColumn2.Name = "kryptonDataGridViewTextBoxColumn2";
            this.kryptonDataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _DGDects
            // 
            this._DGDects.AllowUserToAddRows = false;
            this._DGDects.AllowUserToDeleteRows = false;
            this._DGDects.AllowUserToOrderColumns = true;
            this._DGDects.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGDects.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.kryptonDataGridViewTextBoxColumn4,
            this._CMonitorOK,
            this.kryptonDataGridViewTextBoxColumn5,
            this._CTipoAlarma});
            resources.ApplyResources(this._DGDects, "_DGDects");
            this._DGDects.Name = "_DGDects";
            this._DGDects.ReadOnly = true;
            this._DGDects.RowHeadersVisible = false;
            this._DGDects.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGDects.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            this._DGDects.StateCommon.Background.Color2 = System.Drawing.Color.Transparent;
            this._DGDects.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this._DGDects.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            // 
            // kryptonDataGridViewTextBoxColumn4
            // 
            resources.ApplyResources(this.kryptonDataGridViewTextBoxColumn4, "kryptonDataGridViewTextBoxColumn4");
            this.kryptonDataGridViewTextBoxColumn4.Name = "kryptonDataGridViewTextBoxColumn4";
            this.kryptonDataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // _CMonitorOK
            // 
            this._CMonitorOK.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._CMonitorOK, "_CMonitorOK");
            this._CMonitorOK.Name = "_CMonitorOK";
            this._CMonitorOK.ReadOnly = true;
            // 
            // kryptonDataGridViewTextBoxColumn5
            // 
            resources.ApplyResources(this.kryptonDataGridViewTextBoxColumn5, "kryptonDataGridViewTextBoxColumn5");
            this.kryptonDataGridViewTextBoxColumn5.Name = "kryptonDataGridViewTextBoxColumn5";
            this.kryptonDataGridViewTextBoxColumn5.ReadOnly = true;
            // 
            // _CTipoAlarma
            // 
            resources.ApplyResources(this._CTipoAlarma, "_CTipoAlarma");
            this._CTipoAlarma.Name = "_CTipoAlarma";
            this._CTipoAlarma.ReadOnly = true;
            // 
            // _CBActivarCSTA
            // 
            this._CBActivarCSTA.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            resources.ApplyResources(this._CBActivarCSTA, "_CBActivarCSTA");
            this._CBActivarCSTA.Name = "_CBActivarCSTA";
            this._CBActivarCSTA.Values.Text = resources.GetString("_CBActivarCSTA.Values.Text");
            // 
            // _BGuardarCSTA
            // 
            resources.ApplyResources(this._BGuardarCSTA, "_BGuardarCSTA");
            this._BGuardarCSTA.Name = "_BGuardarCSTA";
            this._BGuardarCSTA.Values.Text = resources.GetString("_BGuardarCSTA.Values.Text");
            this._BGuardarCSTA.Click += new System.EventHandler(this._BGuardarCSTA_Click);
            // 
            // _EIPCentralCSTA
            // 
            resources.ApplyResources(this._EIPCentralCSTA, "_EIPCentralCSTA");
            this._EIPCentralCSTA.Name = "_EIPCentralCSTA";
            // 
            // kryptonLabel18
            // 
            resources.ApplyResources(this.kryptonLabel18, "kryptonLabel18");
            this.kryptonLabel18.Name = "kryptonLabel18";
            this.kryptonLabel18.Values.Text = resources.GetString("kryptonLabel18.Values.Text");
            // 
            // _HCabeceraError
            // 
            resources.ApplyResources(this._HCabeceraError, "_HCabeceraError");
            this._HCabeceraError.Name = "_HCabeceraError";
            this._HCabeceraError.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._HCabeceraError.Values.Description = resources.GetString("_HCabeceraError.Values.Description");
            this._HCabeceraError.Values.Heading = resources.GetString("_HCabeceraError.Values.Heading");
            this._HCabeceraError.Values.Image = ((System.Drawing.Image)(resources.GetObject("_HCabeceraError.Values.Image")));
            // 
            // _DGTeleprogs
            // 
            this._DGTeleprogs.AllowUserToAddRows = false;
            this._DGTeleprogs.AllowUserToDeleteRows = false;
            this._DGTeleprogs.AllowUserToResizeColumns = false;
            this._DGTeleprogs.AllowUserToResizeRows = false;
            this._DGTeleprogs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CBExtension,
            this.CParametro,
            this.CEstado});
            this._DGTeleprogs.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Mixed;
            this._DGTeleprogs.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlRibbon;
            resources.ApplyResources(this._DGTeleprogs, "_DGTeleprogs");
            this._DGTeleprogs.Name = "_DGTeleprogs";
            this._DGTeleprogs.RowHeadersVisible = false;
            this._DGTeleprogs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGTeleprogs.ShowEditingIcon = false;
            this._DGTeleprogs.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlRibbon;
            this._DGTeleprogs.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            // 
            // CBExtension
            // 
            resources.ApplyResources(this.CBExtension, "CBExtension");
            this.CBExtension.Name = "CBExtension";
            this.CBExtension.ReadOnly = true;
            // 
            // CParametro
            // 
            resources.ApplyResources(this.CParametro, "CParametro");
            this.CParametro.Name = "CParametro";
            this.CParametro.ReadOnly = true;
            // 
            // CEstado
            // 
            this.CEstado.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.CEstado, "CEstado");
            this.CEstado.Name = "CEstado";
            this.CEstado.ReadOnly = true;
            // 
            // _GCParamsVelbevel
            // 
            this._GCParamsVelbevel.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this._GCParamsVelbevel.BackColor = System.Drawing.Color.Transparent;
            this._GCParamsVelbevel.ImagenCabecera = null;
            resources.ApplyResources(this._GCParamsVelbevel, "_GCParamsVelbevel");
            this._GCParamsVelbevel.MostrarCabecera = false;
            this._GCParamsVelbevel.MostrarColumnaChecks = false;
            this._GCParamsVelbevel.Name = "_GCParamsVelbevel";
            origenDatos_Objeto1.ClaseOrigenString = "Servicio_Telefonia.FServicio_Telefonia,Servicio_Telefonia";
            origenDatos_Objeto1.Objeto = null;
            this._GCParamsVelbevel.OrigenDatos = origenDatos_Objeto1;
            this._GCParamsVelbevel.SeparacionCabecera = 13;
            this._GCParamsVelbevel.SeparacionVertical = 3;
            this._GCParamsVelbevel.SoloLectura = false;
            this._GCParamsVelbevel.ValorCambiado += new PGNucleo.GestorClase.Delegate_ValorCambiado(this._GCParams_ValorCambiado);
            // 
            // _BTeleprog
            // 
            resources.ApplyResources(this._BTeleprog, "_BTeleprog");
            this._BTeleprog.Name = "_BTeleprog";
            this.ToolTipVentana.SetTexto(this._BTeleprog, resources.GetString("_BTeleprog.Texto"));
            this.ToolTipVentana.SetTitulo(this._BTeleprog, resources.GetString("_BTeleprog.Titulo"));
            this._BTeleprog.Values.Text = resources.GetString("_BTeleprog.Values.Text");
            this._BTeleprog.Click += new System.EventHandler(this._BTeleprog_Click);
            // 
            // kryptonHeader1
            // 
            resources.ApplyResources(this.kryptonHeader1, "kryptonHeader1");
            this.kryptonHeader1.HeaderStyle = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeader1.Name = "kryptonHeader1";
            this.kryptonHeader1.Values.Description = resources.GetString("kryptonHeader1.Values.Description");
            this.kryptonHeader1.Values.Heading = resources.GetString("kryptonHeader1.Values.Heading");
            this.kryptonHeader1.Values.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeader1.Values.Image")));
            // 
            // _RBTodas
            // 
            resources.ApplyResources(this._RBTodas, "_RBTodas");
            this._RBTodas.Name = "_RBTodas";
            this._RBTodas.Values.Text = resources.GetString("_RBTodas.Values.Text");
            this._RBTodas.CheckedChanged += new System.EventHandler(this._RBTodas_CheckedChanged);
            // 
            // _RBHabitacion
            // 
            resources.ApplyResources(this._RBHabitacion, "_RBHabitacion");
            this._RBHabitacion.Name = "_RBHabitacion";
            this._RBHabitacion.Values.Text = resources.GetString("_RBHabitacion.Values.Text");
            this._RBHabitacion.CheckedChanged += new System.EventHandler(this._RBHabitacion_CheckedChanged);
            // 
            // _BLimpiarTerminadas
            // 
            resources.ApplyResources(this._BLimpiarTerminadas, "_BLimpiarTerminadas");
            this._BLimpiarTerminadas.Name = "_BLimpiarTerminadas";
            this.ToolTipVentana.SetTexto(this._BLimpiarTerminadas, resources.GetString("_BLimpiarTerminadas.Texto"));
            this.ToolTipVentana.SetTitulo(this._BLimpiarTerminadas, resources.GetString("_BLimpiarTerminadas.Titulo"));
            this._BLimpiarTerminadas.Values.Text = resources.GetString("_BLimpiarTerminadas.Values.Text");
            this._BLimpiarTerminadas.Click += new System.EventHandler(this._BLimpiarTerminadas_Click);
            // 
            // _BEliminarSelec
            // 
            resources.ApplyResources(this._BEliminarSelec, "_BEliminarSelec");
            this._BEliminarSelec.Name = "_BEliminarSelec";
            this.ToolTipVentana.SetTexto(this._BEliminarSelec, resources.GetString("_BEliminarSelec.Texto"));
            this.ToolTipVentana.SetTitulo(this._BEliminarSelec, resources.GetString("_BEliminarSelec.Titulo"));
            this._BEliminarSelec.Values.Text = resources.GetString("_BEliminarSelec.Values.Text");
            this._BEliminarSelec.Click += new System.EventHandler(this._BEliminarSelec_Click);
            // 
            // _BSelTerminales
            // 
            resources.ApplyResources(this._BSelTerminales, "_BSelTerminales");
            this._BSelTerminales.Name = "_BSelTerminales";
            this.ToolTipVentana.SetTexto(this._BSelTerminales, resources.GetString("_BSelTerminales.Texto"));
            this.ToolTipVentana.SetTitulo(this._BSelTerminales, resources.GetString("_BSelTerminales.Titulo"));
            this._BSelTerminales.Values.Text = resources.GetString("_BSelTerminales.Values.Text");
            this._BSelTerminales.Click += new System.EventHandler(this._BSelTerminales_Click);
            // 
            // _LBTerminales
            // 
            resources.ApplyResources(this._LBTerminales, "_LBTerminales");
            this._LBTerminales.Name = "_LBTerminales";
            // 
            // kryptonLabel10
            // 
            resources.ApplyResources(this.kryptonLabel10, "kryptonLabel10");
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Values.Text = resources.GetString("kryptonLabel10.Values.Text");
            // 
            // _CodManual
            // 
            resources.ApplyResources(this._CodManual, "_CodManual");
            this._CodManual.Name = "_CodManual";
            // 
            // _GCParamsFenbenia
            // 
            this._GCParamsFenbenia.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this._GCParamsFenbenia.BackColor = System.Drawing.Color.Transparent;
            this._GCParamsFenbenia.ImagenCabecera = null;
            resources.ApplyResources(this._GCParamsFenbenia, "_GCParamsFenbenia");
            this._GCParamsFenbenia.MostrarCabecera = false;
            this._GCParamsFenbenia.MostrarColumnaChecks = false;
            this._GCParamsFenbenia.Name = "_GCParamsFenbenia";
            this._GCParamsFenbenia.OrigenDatos = null;
            this._GCParamsFenbenia.SeparacionCabecera = 13;
            this._GCParamsFenbenia.SeparacionVertical = 3;
            this._GCParamsFenbenia.SoloLectura = false;
            this._GCParamsFenbenia.ValorCambiado += new PGNucleo.GestorClase.Delegate_ValorCambiado(this._GCParamsNex_ValorCambiado);
            // 
            // kryptonLabel12
            // 
            resources.ApplyResources(this.kryptonLabel12, "kryptonLabel12");
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Values.Text = resources.GetString("kryptonLabel12.Values.Text");
            // 
            // _EValorIP
            // 
            resources.ApplyResources(this._EValorIP, "_EValorIP");
            this._EValorIP.Name = "_EValorIP";
            // 
            // kryptonLabel11
            // 
            resources.ApplyResources(this.kryptonLabel11, "kryptonLabel11");
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Values.Text = resources.GetString("kryptonLabel11.Values.Text");
            // 
            // _ECodigoIP
            // 
            resources.ApplyResources(this._ECodigoIP, "_ECodigoIP");
            this._ECodigoIP.Name = "_ECodigoIP";
            // 
            // kryptonHeader2
            // 
            resources.ApplyResources(this.kryptonHeader2, "kryptonHeader2");
            this.kryptonHeader2.HeaderStyle = ComponentFactory.Krypton.Toolkit.HeaderStyle.Form;
            this.kryptonHeader2.Name = "kryptonHeader2";
            this.kryptonHeader2.Values.Description = resources.GetString("kryptonHeader2.Values.Description");
            this.kryptonHeader2.Values.Heading = resources.GetString("kryptonHeader2.Values.Heading");
            this.kryptonHeader2.Values.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeader2.Values.Image")));
            // 
            // _BActualizarFW
            // 
            resources.ApplyResources(this._BActualizarFW, "_BActualizarFW");
            this._BActualizarFW.Name = "_BActualizarFW";
            this.ToolTipVentana.SetTexto(this._BActualizarFW, resources.GetString("_BActualizarFW.Texto"));
            this.ToolTipVentana.SetTitulo(this._BActualizarFW, resources.GetString("_BActualizarFW.Titulo"));
            this._BActualizarFW.Values.Text = resources.GetString("_BActualizarFW.Values.Text");
            this._BActualizarFW.Click += new System.EventHandler(this.BActualizarFW_Click_1);
            // 
            // _BActualizar
            // 
            resources.ApplyResources(this._BActualizar, "_BActualizar");
            this._BActualizar.Name = "_BActualizar";
            this.ToolTipVentana.SetTexto(this._BActualizar, resources.GetString("_BActualizar.Texto"));
            this.ToolTipVentana.SetTitulo(this._BActualizar, resources.GetString("_BActualizar.Titulo"));
            this._BActualizar.Values.Text = resources.GetString("_BActualizar.Values.Text");
            this._BActualizar.Click += new System.EventHandler(this._BActualizar_Click);
            // 
            // kryptonButton2
            // 
            resources.ApplyResources(this.kryptonButton2, "kryptonButton2");
            this.kryptonButton2.Name = "kryptonButton2";
            this.ToolTipVentana.SetTexto(this.kryptonButton2, resources.GetString("kryptonButton2.Texto"));
            this.ToolTipVentana.SetTitulo(this.kryptonButton2, resources.GetString("kryptonButton2.Titulo"));
            this.kryptonButton2.Values.Text = resources.GetString("kryptonButton2.Values.Text");
            this.kryptonButton2.Click += new System.EventHandler(this.kryptonButton2_Click);
            // 
            // _Botonxcfg
            // 
            resources.ApplyResources(this._Botonxcfg, "_Botonxcfg");
            this._Botonxcfg.Name = "_Botonxcfg";
            this.ToolTipVentana.SetTexto(this._Botonxcfg, resources.GetString("_Botonxcfg.Texto"));
            this.ToolTipVentana.SetTitulo(this._Botonxcfg, resources.GetString("_Botonxcfg.Titulo"));
            this._Botonxcfg.Values.Text = resources.GetString("_Botonxcfg.Values.Text");
            this._Botonxcfg.Click += new System.EventHandler(this._Botonxcfg_Click);
            // 
            // LVEstadoIP
            // 
            this.LVEstadoIP.AllowUserToAddRows = false;
            this.LVEstadoIP.AllowUserToDeleteRows = false;
            this.LVEstadoIP.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.CExtension,
            this.CIP,
            this.CMac,
            this.CConexion,
            this.CEstadoIP});
            this.LVEstadoIP.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Mixed;
            this.LVEstadoIP.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlRibbon;
            resources.ApplyResources(this.LVEstadoIP, "LVEstadoIP");
            this.LVEstadoIP.Name = "LVEstadoIP";
            this.LVEstadoIP.ReadOnly = true;
            this.LVEstadoIP.RowHeadersVisible = false;
            // 
            // CExtension
            // 
            resources.ApplyResources(this.CExtension, "CExtension");
            this.CExtension.Name = "CExtension";
            this.CExtension.ReadOnly = true;
            // 
            // CIP
            // 
            resources.ApplyResources(this.CIP, "CIP");
            this.CIP.Name = "CIP";
            this.CIP.ReadOnly = true;
            // 
            // CMac
            // 
            resources.ApplyResources(this.CMac, "CMac");
            this.CMac.Name = "CMac";
            this.CMac.ReadOnly = true;
            // 
            // CConexion
            // 
            resources.ApplyResources(this.CConexion, "CConexion");
            this.CConexion.Name = "CConexion";
            this.CConexion.ReadOnly = true;
            // 
            // CEstadoIP
            // 
            this.CEstadoIP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.CEstadoIP, "CEstadoIP");
            this.CEstadoIP.Name = "CEstadoIP";
            this.CEstadoIP.ReadOnly = true;
            // 
            // _TCParams
            // 
            this._TCParams.Button.ButtonDisplayLogic = ComponentFactory.Krypton.Navigator.ButtonDisplayLogic.None;
            this._TCParams.Button.CloseButtonAction = ComponentFactory.Krypton.Navigator.CloseButtonAction.None;
            this._TCParams.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            resources.ApplyResources(this._TCParams, "_TCParams");
            this._TCParams.Name = "_TCParams";
            this._TCParams.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this._TabNex,
            this._TabST,
            this._TabIP});
            this._TCParams.Panel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlRibbon;
            this._TCParams.SelectedIndex = 2;
            this._TCParams.SelectedPageChanged += new System.EventHandler(this._TCParams_SelectedPageChanged);
            // 
            // _TabNex
            // 
            this._TabNex.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this._TabNex.Controls.Add(this.kryptonLabel10);
            this._TabNex.Controls.Add(this._GCParamsFenbenia);
            this._TabNex.Controls.Add(this._CodManual);
            this._TabNex.Flags = 65534;
            this._TabNex.LastVisibleSet = true;
            resources.ApplyResources(this._TabNex, "_TabNex");
            this._TabNex.Name = "_TabNex";
            this._TabNex.UniqueName = "DA3E7887349546C2C0837E40D82F353C";
            // 
            // _TabST
            // 
            this._TabST.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this._TabST.Controls.Add(this._GCParamsVelbevel);
            this._TabST.Flags = 65534;
            this._TabST.LastVisibleSet = true;
            resources.ApplyResources(this._TabST, "_TabST");
            this._TabST.Name = "_TabST";
            this._TabST.UniqueName = "F7EEEA2DA1554E7353BC946006AC0141";
            // 
            // _TabIP
            // 
            this._TabIP.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this._TabIP.Controls.Add(this.kryptonLabel12);
            this._TabIP.Controls.Add(this._EValorIP);
            this._TabIP.Controls.Add(this._ECodigoIP);
            this._TabIP.Controls.Add(this.kryptonLabel11);
            this._TabIP.Flags = 65534;
            this._TabIP.LastVisibleSet = true;
            resources.ApplyResources(this._TabIP, "_TabIP");
            this._TabIP.Name = "_TabIP";
            this._TabIP.UniqueName = "66974EC33C964C9A9980672BC0685BE1";
            // 
            // kryptonGroupBox1
            // 
            this.kryptonGroupBox1.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.HeaderForm;
            this.kryptonGroupBox1.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            resources.ApplyResources(this.kryptonGroupBox1, "kryptonGroupBox1");
            this.kryptonGroupBox1.Name = "kryptonGroupBox1";
            // 
            // kryptonGroupBox1.Panel
            // 
            this.kryptonGroupBox1.Panel.Controls.Add(this._RBTodas);
            this.kryptonGroupBox1.Panel.Controls.Add(this._RBHabitacion);
            this.kryptonGroupBox1.Panel.Controls.Add(this._LBTerminales);
            this.kryptonGroupBox1.Panel.Controls.Add(this._BSelTerminales);
            this.kryptonGroupBox1.StateNormal.Back.Color1 = System.Drawing.Color.White;
            this.kryptonGroupBox1.Values.Heading = resources.GetString("kryptonGroupBox1.Values.Heading");
            // 
            // FServicio_Telefonia
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 2;
            pgCategoriaVentana2.Panel = this.PanelCategoria3;
            pgCategoriaVentana2.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana3, "pgCategoriaVentana3");
            pgCategoriaVentana3.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana3.NumPanel = 3;
            pgCategoriaVentana3.Panel = this.PanelCategoria4;
            pgCategoriaVentana3.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana4, "pgCategoriaVentana4");
            pgCategoriaVentana4.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana4.NumPanel = 4;
            pgCategoriaVentana4.Panel = this.PanelCategoria5;
            pgCategoriaVentana4.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana5, "pgCategoriaVentana5");
            pgCategoriaVentana5.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana5.NumPanel = 1;
            pgCategoriaVentana5.Panel = this.PanelCategoria2;
            pgCategoriaVentana5.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Categorias.Add(pgCategoriaVentana3);
            this.Categorias.Add(pgCategoriaVentana4);
            this.Categorias.Add(pgCategoriaVentana5);
            this.Name = "FServicio_Telefonia";
            this.Load += new System.EventHandler(this.FServicio_AlarmasTelefonia_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            this.PanelCategoria2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
            this.PanelCategoria3.ResumeLayout(false);
            this.PanelCategoria3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).EndInit();
            this.PanelCategoria4.ResumeLayout(false);
            this.PanelCategoria4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).EndInit();
            this.PanelCategoria5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).EndInit();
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
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).EndInit();
            this.kryptonHeaderGroup1.Panel.ResumeLayout(false);
            this.kryptonHeaderGroup1.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).EndInit();
            this.kryptonHeaderGroup1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup2.Panel)).EndInit();
            this.kryptonHeaderGroup2.Panel.ResumeLayout(false);
            this.kryptonHeaderGroup2.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup2)).EndInit();
            this.kryptonHeaderGroup2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup4.Panel)).EndInit();
            this.kryptonHeaderGroup4.Panel.ResumeLayout(false);
            this.kryptonHeaderGroup4.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup4)).EndInit();
            this.kryptonHeaderGroup4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup5.Panel)).EndInit();
            this.kryptonHeaderGroup5.Panel.ResumeLayout(false);
            this.kryptonHeaderGroup5.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup5)).EndInit();
            this.kryptonHeaderGroup5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._DGRegistrosSIP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3.Panel)).EndInit();
            this.kryptonHeaderGroup3.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3)).EndInit();
            this.kryptonHeaderGroup3.ResumeLayout(false);
            this._PGLineas.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._DGListaLineas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTerminalesV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGDects)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGTeleprogs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCParamsVelbevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GCParamsFenbenia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LVEstadoIP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TCParams)).EndInit();
            this._TCParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._TabNex)).EndInit();
            this._TabNex.ResumeLayout(false);
            this._TabNex.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TabST)).EndInit();
            this._TabST.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._TabIP)).EndInit();
            this._TabIP.ResumeLayout(false);
            this._TabIP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox1.Panel)).EndInit();
            this.kryptonGroupBox1.Panel.ResumeLayout(false);
            this.kryptonGroupBox1.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonGroupBox1)).EndInit();
            this.kryptonGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup1;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup1;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EIPProxy;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton _RBProxyExterno;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton _RBProxyLocal;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup2;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EPrefijoEntrante;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EPrefijoSaliente;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGRegistrosSIP;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel _LEstadoSIP;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup3;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup3;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CRegistro;
        private System.Windows.Forms.Timer _TActualizaSIP;
        private PGNucleo.PGControlPanelGestion _PGLineas;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BGuardar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BGuardar2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EIPCentral;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGListaLineas;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EPuertoBase;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup4;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup4;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _ETamAccion;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _ETamPersonal;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _ETamExtension;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel8;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel9;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup5;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup5;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel17;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox _CBAtenderDECT;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGTerminalesV;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGDects;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox _CBActivarCSTA;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BGuardarCSTA;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn kryptonDataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewImageColumn _CMonitorOK;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn kryptonDataGridViewTextBoxColumn5;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CTipoAlarma;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel18;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EIPCentralCSTA;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn kryptonDataGridViewTextBoxColumn3;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn kryptonDataGridViewTextBoxColumn2;
        private ComponentFactory.Krypton.Toolkit.KryptonHeader _HCabeceraError;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGTeleprogs;
        private PGNucleo.GestorClase _GCParamsVelbevel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BTeleprog;
        private ComponentFactory.Krypton.Toolkit.KryptonHeader kryptonHeader1;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton _RBHabitacion;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton _RBTodas;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BEliminarSelec;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BLimpiarTerminadas;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BSelTerminales;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox _LBTerminales;
        private PGNucleo.GestorClase _GCParamsFenbenia;
        private ComponentFactory.Krypton.Toolkit.KryptonHeader kryptonHeader2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BActualizarFW;
		private ComponentFactory.Krypton.Toolkit.KryptonButton _BActualizar;
		private ComponentFactory.Krypton.Toolkit.KryptonButton kryptonButton2;
		private ComponentFactory.Krypton.Toolkit.KryptonButton _Botonxcfg;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel10;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox _CodManual;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridView LVEstadoIP;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel12;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EValorIP;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel11;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox _ECodigoIP;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn kryptonDataGridViewTextBoxColumn1;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CNombreTipo;
		private System.Windows.Forms.DataGridViewImageColumn _CRegistroOK;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CEstadoExt;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CEstadoLinea;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn _CMasEstado;
		private ComponentFactory.Krypton.Navigator.KryptonNavigator _TCParams;
		private ComponentFactory.Krypton.Navigator.KryptonPage _TabNex;
		private ComponentFactory.Krypton.Navigator.KryptonPage _TabST;
		private ComponentFactory.Krypton.Navigator.KryptonPage _TabIP;
		private ComponentFactory.Krypton.Toolkit.KryptonGroupBox kryptonGroupBox1;
		private System.Windows.Forms.DataGridViewTextBoxColumn CBExtension;
		private System.Windows.Forms.DataGridViewTextBoxColumn CParametro;
		private System.Windows.Forms.DataGridViewTextBoxColumn CEstado;
		private System.Windows.Forms.DataGridViewTextBoxColumn CExtension;
		private System.Windows.Forms.DataGridViewTextBoxColumn CIP;
		private System.Windows.Forms.DataGridViewTextBoxColumn CMac;
		private System.Windows.Forms.DataGridViewTextBoxColumn CConexion;
		private System.Windows.Forms.DataGridViewTextBoxColumn CEstadoIP;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
    }
}
