/*
 * AgendaRepository.Get throws this when no cached entry has the requested number. The base
 * constructor gets no text, so Message builds its text from the stored number on each read.
 */
using System;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Dominio.Exceptions
{
    public class ExceptionTelefonoNotFound : Exception
    {
        private string _Telefono;

        public ExceptionTelefonoNotFound(string telefono) : base()
        {
            this._Telefono = telefono;
        }

        public override string Message
        {
            get => $"No se ha encontrado el telefono {_Telefono} en la agenda";
        }
    }
}
