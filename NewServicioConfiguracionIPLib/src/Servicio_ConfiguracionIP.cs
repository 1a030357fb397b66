// The part's files name its namespace also as Servicio_ConfiguracionIP (Servicio_ConfiguracionIP.GestorImagen).
global using Servicio_ConfiguracionIP = NewServicioConfiguracionIPLib;
global using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
