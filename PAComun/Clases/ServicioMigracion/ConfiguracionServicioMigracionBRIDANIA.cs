namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>Configuration of the BRIDANIA migration (part 042): Tabla, the source table (IdUsuario, CodPerfil, RFID, DNI,
    /// Nombre, Apellido1, Apellido2), is the one group of tablas the base reads.</summary>
    public class ConfiguracionServicioMigracionBRIDANIA : ConfiguracionServicioMigracionBase
    {
        private string _Tabla;

        public ConfiguracionServicioMigracionBRIDANIA()
        {
            Tabla = "USUARIOS";
        }

        public string Tabla
        {
            get { return _Tabla; }
            set { _Tabla = value; tablas = new[] { new[] { value } }; }
        }
    }
}
