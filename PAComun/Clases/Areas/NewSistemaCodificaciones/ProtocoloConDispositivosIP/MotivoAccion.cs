using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using static PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.MotivosCodificacion
{
    /// <summary>
    /// A coding reason as IP devices know it. Devices answer a coding with <c>Resultado</c>: the reasons chosen,
    /// separated by ';', each "IDMotivo" or "IDMotivo:Observaciones".
    /// </summary>
    public class MotivoAccion
    {
        /// <summary>Reason ID that marks the list as the new coding version (the device then answers with Resultado).</summary>
        public const int IDMarcaNuevaVersion = -1;

        public int Identificador { get; set; }
        public string Texto { get; set; }
        public int IdTipo { get; set; }
        public int? IdPadre { get; set; }
        public int? MascaraPersonal { get; set; }
        public int? Prioridad { get; set; }
        public int? PermitirVacio { get; set; }
        public string Parametros { get; set; }
        public int? IdCodigoIcono { get; set; }
        public byte[] Imagen { get; set; }

        public static List<MotivoAccion> GetMotivoCodificionMarcaNuevaVersión()
        {
            return new List<MotivoAccion> { new MotivoAccion { Identificador = IDMarcaNuevaVersion, Texto = "", PermitirVacio = 1 } };
        }

        /// <summary>The reason, with a bit per worker type that has it assigned and its parameter IDs separated by ','.</summary>
        public static List<MotivoAccion> Convert(SAMotivoCodificacion motivo, int alto, int ancho, TipoFormato formato)
        {
            int mascara = 0;
            foreach (var tipo in motivo.QuienLoTieneAsignado.Where(x => x.Value.Alarmas || x.Value.Tareas))
                mascara |= 1 << System.Math.Abs((int)tipo.Key);
            return new List<MotivoAccion>
            {
                new MotivoAccion
                {
                    Identificador = motivo.ID, Texto = motivo.Nombre, IdTipo = motivo.IDTipoAccion, IdPadre = motivo.IDPadre,
                    MascaraPersonal = mascara, PermitirVacio = motivo.ListaParametros.Any(x => x.Obligatorio) ? 0 : 1,
                    Parametros = string.Join(",", motivo.ListaParametros.Select(x => x.ID)), IdCodigoIcono = motivo.CodigoImagen,
                    Imagen = motivo.Imagen?.TransformarImagen(ancho, alto, formato)
                }
            };
        }

        /// <summary>The reasons that a device's Resultado names, read from BD (unknown IDs are left out).</summary>
        public static List<SAMotivoCodificacion> GetMotivosCodificaciones(string resultado)
        {
            var lista = new List<SAMotivoCodificacion>();
            if (string.IsNullOrEmpty(resultado)) return lista;
            using (BDDataContext dc = new BDDataContext())
            {
                foreach (string item in resultado.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] partes = item.Split(new[] { ':' }, 2);
                    if (!int.TryParse(partes[0], out int id) || id == IDMarcaNuevaVersion) continue;
                    var motivo = SAMotivoCodificacion.DeBD(id, dc, null, true);
                    if (motivo == null) continue;
                    motivo.Observaciones = partes.Length > 1 ? partes[1] : null;
                    lista.Add(motivo);
                }
            }
            return lista;
        }
    }
}
