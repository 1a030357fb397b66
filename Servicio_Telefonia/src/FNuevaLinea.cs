/*
 * Dialog for creating or editing a phone line: it collects an extension, a line type and that
 * type's XML settings, and returns them as a ConfigLinea. On load it finds every concrete ATLinea
 * subclass in the executing assembly, creates one instance of each, and binds them to the combo.
 * For editing, the caller sets Editando and the Configuracion setter before the form loads, so
 * Load can preselect the stored type. Accepting checks the selection and extension uniqueness
 * against _Control.Lineas before closing with OK.
 */
using ComponentFactory.Krypton.Toolkit;
using static PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia;
using PGNucleo;
using Servicio_Telefonia.Properties;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Servicio_Telefonia {
    public partial class FNuevaLinea : KryptonForm {
        private ATControlLineas _Control;
        private String _ConfiguracionXML = "";
        /// <summary>
        /// A new line gets a fresh GUID; the Configuracion setter replaces it when editing, which
        /// is what lets the duplicate-extension check skip the line itself.
        /// </summary>
        private Guid _GUID = Guid.NewGuid();
        private Type _TipoLinea;

        public FNuevaLinea(ATControlLineas control) {
            _Control = control;
            InitializeComponent();
        }

        internal bool Editando { get; set; }

        public ConfigLinea Configuracion {
            get {
                ConfigLinea configLinea = new ConfigLinea();
                configLinea.GUID = _GUID;
                configLinea.Extension = _EExtension.Text;
                // SelectedValue is the ATLinea instance (ValueMember "Valor"), so the stored type
                // name is that subclass's full name, which the setter later resolves with
                // Type.GetType.
                Type t = _CBTipoLinea.SelectedValue.GetType();
                configLinea.TipoLinea = t.FullName;
                configLinea.Configuracion = _ConfiguracionXML;
                return configLinea;
            }
            set {
                _GUID            = value.GUID;
                _EExtension.Text = value.Extension;
                // _TipoLinea is only read during Load to preselect the combo, so the setter must
                // run before the form is shown.
                _TipoLinea       = Type.GetType(value.TipoLinea);
                _ConfiguracionXML = value.Configuracion;
            }
        }

        private void _BCrearLinea_Click(Object sender, EventArgs e) {
            if (_CBTipoLinea.SelectedIndex == -1) {
                PGMessageBox.Error(Resources.FNuevaLinea_HayQueSeleccionarUnTipoDeLinea, Resources.FServicio_Telefonia_Error);
                return;
            }
        
            // The line being edited (same GUID) keeps its own extension; the match is exact and
            // case-sensitive.
            if (_Control.Lineas.Count(x => x.Extension == _EExtension.Text && x.GUID != _GUID) != 0) {
                PGMessageBox.Error(Resources.FNuevaLinea_NoSePuedenCrearDosLineasConLaMismaExtension, Resources.FServicio_Telefonia_Error);
                return;
            }
            
            DialogResult = DialogResult.OK;
        }

        private void _BCancelar_Click(Object sender, EventArgs e){
            DialogResult = DialogResult.Cancel;
        }

        private void _CBTipoLinea_SelectedIndexChanged(Object sender, EventArgs e) {
            if (_CBTipoLinea.SelectedValue != null) {
                // Configure is only enabled for line types that report having settings.
                if (!((ATLinea)((ParCombo)_CBTipoLinea.SelectedItem).Valor).TieneConfiguracion)
                    _BConfigurar.Enabled = false;
                else {
                    _BConfigurar.Enabled = true;
                }
            }
        }

        private void _BConfigurar_Click(Object sender, EventArgs e){
            if (_CBTipoLinea.SelectedValue != null) {
                // The current XML is passed in so the line type edits existing settings; its
                // return value replaces them.
                _ConfiguracionXML = ((ATLinea)((ParCombo)_CBTipoLinea.SelectedItem).Valor).Configurar(_ConfiguracionXML);
            }
        }

        private void FNuevaLinea_Load(Object sender, EventArgs e){
            // Each type is created through its parameterless constructor; Texto starts empty
            // because the display name comes from the instance.
            var lista = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(ATLinea)) && !x.IsAbstract).Select(x => new ParCombo("", Activator.CreateInstance(x))).ToList();

            foreach (ParCombo parCombo in lista) {
                ATLinea linea = (ATLinea)parCombo.Valor;
                parCombo.Texto = linea.NombreTipoLinea;
            }

            _CBTipoLinea.DataSource = lista;
            _CBTipoLinea.DisplayMember = "Texto";
            _CBTipoLinea.ValueMember = "Valor";

            if (Editando) {
                Text = Resources.FNuevaLinea_EditarLinea;
                _EExtension.Text = Configuracion.Extension;

                foreach (ParCombo item in _CBTipoLinea.Items) {
                    // Types are compared exactly; if none matches, the combo keeps its default
                    // selection.
                    if (item.Valor.GetType().Equals(_TipoLinea)) {
                        _CBTipoLinea.SelectedItem = item;
                        break;
                    }
                }

                _BCrearLinea.Text = Resources.FNuevaLinea_Aceptar;
            }
        }
    }
}
