/*
 * A terminal state that, when its periodic method runs, copies the two configured screen images
 * onto the terminal, reloads the terminal's configuration and then moves to the next state. UDP
 * datagrams that arrive during this state are reported but not otherwise acted on. If the image
 * count is wrong, the update is reported as cancelled, yet the state still advances through
 * CambiarEstado. Only an exception sends the terminal to its error state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    class EstadoConfigurarSalvapantallas : IEstadoTerminalIP
    {
        public EstadoConfigurarSalvapantallas(TerminalIP terminal)
            : base(terminal)
        {
        }

        /// <summary>
        /// Reports the raw bytes and a text line, both as warnings; the datagram does not alter
        /// this state's work.
        /// </summary>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Atencion, (uint)ComentariosDepuracion.RecepcionUDPEnEstadoConfigurarIma, false, "Recibido UDP estando configurando el salvapantalla y la imagen principal", bRecepcion);
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, (uint)ComentariosDepuracion.RecepcionUDPEnEstadoConfigurarIma, "Recibido UDP estando configurando el salvapantalla y la imagen principal");
        }

        protected override void MetodoPeriodicoExt()
        {
            try
            {
                List<Imagen> imagenes = _Terminal.GetImagenesPantallaConfiguradas();
                // Exactly two images are required; with one or three, the programmed images on the
                // terminal are left as they were.
                if (imagenes.Count() != 2)
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarImagenesError1, "No se han configurado todas las imagenes en QUALETO a usar por los terminales");
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarImagenesError2, "Cancelado el proceso de actualización de imagenes en el terminal");
                }
                else
                {
                    // Deleting first makes the new pair replace the old one rather than add to it,
                    // and the reload comes after so the terminal picks up the new set.
                    _Terminal.DelImagenesPantallaProgramadas();
                    _Terminal.SetImagenesPantallaProgramadas(imagenes);

                    _Terminal.RecargarConfiguracion();

                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarImagenesOk, "Actualizadas las imagenes en el terminal");
                }
                // Reached in both branches, so a wrong image count ends this step without going to
                // the error state.
                CambiarEstado();
            }
            catch (Exception e)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarImagenesError4, "Excepción actualizando iamgenes en el terminal");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarImagenesError4, e.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarImagenesError4, "Se cancela el proceso de configuración de las imagenes en el terminal");

                // An exception skips CambiarEstado; the terminal instead goes to its error state
                // with this description.
                _Terminal.CambiarEstadoError("Error actualizando la información de la imagenes");
            }
        }
    }
}
