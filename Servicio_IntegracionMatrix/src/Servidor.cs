// The code names the server both as the member Servidor (EnviarEvento) and as the type of TipoServicioIntegracion,
// and names PAComun's resource configurations as ConfiguracionRecursosXML.X where only PAComun is imported.
global using Servidor = PGNucleo.PGIContenedorServidor;
global using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
