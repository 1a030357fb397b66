/*
 * Builds the flat agenda list from the database inside one data context. Entries from the centre
 * agenda come first, each given the administration permission value as its mask. Then, for each
 * worker type row, the visible entries of that type's agenda are appended with a single-bit mask
 * chosen from the type. A number present in several agendas appears once per agenda, each copy
 * with its own mask. CrearTelefono copies only name, number and favourite, so both loops set the
 * mask themselves.
 */
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.NewSistemaCodificaciones.AgendaTelefonica.PAAgenda;
using PAComun.Clases.Areas.NewSistemaCodificaciones.AgendaTelefonica.PATelefonoAgendaTelefonica;
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio;
using static BD.SBA_TipoTrabajador;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Infraestructura
{
    class AgendaPersistenceSQL : IAgendaPersistence
    {
        public List<TelefonoAgenda> GetAll()
        {
            var lTelefonos = new List<TelefonoAgenda>();

            using (var ctx = new BDDataContext())
            {
                var agenda = PAAgendaCentro.DeBD(ctx);

                foreach (var tel in agenda.ListaTelefonos)
                {
                    var telefonoBD = CrearTelefono(tel);
                    // Centre entries take the enum value itself as their mask, not a shifted bit.
                    telefonoBD.MascaraTiposPersonal = (uint)EnumPermisoApdPersonalAgenda.APDAdministracion;
                    lTelefonos.Add(telefonoBD);
                }

                var tiposTrabajador = ctx.SBA_TipoTrabajadors;

                foreach (var tipo in tiposTrabajador)
                {
                    // The row ID is cast directly to EnumTipoSistema, so IDs must match that
                    // enum's values to get a specific bit.
                    var mascaraPermisos = CrearMascaraPermisosPorTipoTrabajador((EnumTipoSistema)tipo.ID);

                    var agendaTipoTrabajador = PAAgendaTipoTrabajador.DeBD(ctx, tipo);

                    // Only entries flagged Visible are taken from worker-type agendas; the centre
                    // agenda above is not filtered.
                    foreach (var tel in agendaTipoTrabajador.ListaTelefonos.Where(x => x.Visible))
                    {
                        var telefonoBD = CrearTelefono(tel);
                        telefonoBD.MascaraTiposPersonal = mascaraPermisos;
                        lTelefonos.Add(telefonoBD);
                    }
                }

                return lTelefonos;
            }
        }

        private TelefonoAgenda CrearTelefono(PATelefonoAgenda telefonoBD)
        {
            var telefonoQS = new TelefonoAgenda();
            telefonoQS.Favorito = telefonoBD.Favorito;
            telefonoQS.Nombre = telefonoBD.Nombre;
            telefonoQS.Telefono = telefonoBD.Telefono;
            return telefonoQS;
        }

        /// <summary>
        /// Maps a worker type to one bit of 1 shifted left: Medico 2, Auxiliar 4, Enfermeria 8,
        /// Administracion 16, and Limpieza or any unlisted value 32 (for example Enfermeria is 1
        /// &lt;&lt; 3 = 8).
        /// </summary>
        private uint CrearMascaraPermisosPorTipoTrabajador(EnumTipoSistema tipo)
        {
            uint mascara = (uint)1;
            switch (tipo)
            {
                case EnumTipoSistema.Administracion:
                    return mascara << (int)4;

                case EnumTipoSistema.Auxiliar:
                    return mascara << (int)2;

                case EnumTipoSistema.Enfermeria:
                    return mascara << (int)3;

                case EnumTipoSistema.Medico:
                    return mascara << (int)1;

                case EnumTipoSistema.Limpieza:
                default:
                    return mascara << (int)5;
            }
        }
    }
}
