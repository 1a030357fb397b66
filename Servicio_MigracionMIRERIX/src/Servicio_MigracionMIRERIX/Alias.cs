// The migrator names the values of a list parameter as the platform's SAValorParametroCodificacionLista.
global using SAConfigParametroCodificacionListaItem = PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista.SAValorParametroCodificacionLista;
