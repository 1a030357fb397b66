/*
 * Copies the incident types from the database to the terminal each time OnMetodoPeriodico runs.
 * First it marks every cached terminal entry as unprocessed. Then, for each database type with a
 * code, it builds a plain 19-character text, sends a SetIncidencia frame when the entry is new or
 * changed, and stores the entry as processed. Entries left unprocessed are deleted from the
 * terminal and dropped from the cache, and then CambiarEstado is called. The first unexpected
 * reply calls NotificarError and CambiarEstadoError(true) and ends the pass; Activar and
 * Desactivar do nothing.
 */
using System;
using System.Linq;
using BD;

namespace Servicio_IntegracionBravero
{
    class EstadoActualizarIncidenciasTerminal : EstadoDispositivo
    {
        public EstadoActualizarIncidenciasTerminal(kDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }
        /// <summary>
        /// A reply counts as a successful insert only if it has at least 7 bytes and characters 1–5
        /// are "64411": the "544" request code with its first digit raised to 6, followed by "11".
        /// Byte 0 and anything after index 5 are not checked.
        /// </summary>
        private bool EsRespuestaCorrectaInsertar(byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            if (buffer.Length < 7)
            {
                return false;
            }
            return ((buffer[1] == 0x36) && (buffer[2] == 0x34) && (buffer[3] == 0x34) && (buffer[4] == 0x31) && (buffer[5] == 0x31));
        }
        /// <summary>
        /// Same test for a delete reply, which must carry "64211" after the "542" request.
        /// </summary>
        private bool EsRespuestaCorrectaEliminacion(byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            if (buffer.Length < 7)
            {
                return false;
            }
            return ((buffer[1] == 0x36) && (buffer[2] == 0x34) && (buffer[3] == 0x32) && (buffer[4] == 0x31) && (buffer[5] == 0x31));
        }
        public override void Activar()
        {
        }
        /// <summary>
        /// Normalises a name to the 19-character field that SetIncidencia sends: null or empty
        /// becomes 19 spaces, longer text is cut and shorter text padded, so "Medico" gets 13
        /// trailing spaces. Comparing both sides through this method stops padding differences from
        /// counting as a change.
        /// </summary>
        private string ProcesarTextoIncidencia(string texto)
        {
            string retorno = string.IsNullOrEmpty(texto) ? "" : texto;
            if (retorno.Length > 19)
            {
                return retorno.Substring(0, 19);
            }
            for (int oLid = retorno.Length; oLid < 19; oLid++)
            {
                retorno += " ";
            }
            return retorno;
        }

        public override void OnMetodoPeriodico()
        {
            //Marcamos a todos como no procesados
            Dispositivo.InitRecorridoIncidenciasTerminal();
            kIncidencia incidencia;

            // Every cached entry is marked unprocessed first; entries that still match a database
            // type are marked again below, and the rest are deleted from the terminal at the end.
            while ((incidencia = Dispositivo.GetNextIncidenciaTerminal()) != null)
            {
                incidencia.Procesado = false;
            }
            //Recorremos las incidencias
            using (BDDataContext bd = new BDDataContext())
            {
                // Only types whose IDTipoAccion is not 3 are copied, and the list is loaded with
                // ToList before any request is sent.
                foreach (PREA_TipoIncidencia tipoIncidencia in bd.PREA_TipoIncidencias.Where(x => x.IDTipoAccion != 3).ToList())
                {
                    if (tipoIncidencia.Codigo != null)
                    {
                        // Codigo is parsed as a decimal integer and later sent as four hex digits,
                        // so "26" goes out as "001A"; a code that is not numeric makes int.Parse
                        // throw.
                        incidencia = Dispositivo.GetIncidencia(int.Parse(tipoIncidencia.Codigo));

                        bool hayCambios = false;
                        bool ActivarSalida = true;

                        if (!tipoIncidencia.ActivarSalida)
                        {
                            ActivarSalida = false;
                        }

                        // Accented vowels, Ç and Ñ are mapped to their plain letters before
                        // padding, because ConstructorMensajes casts each char to a single byte;
                        // characters not listed here pass through unchanged.
                        string texto = tipoIncidencia.Nombre;
                        texto = texto.Replace('á', 'a');
                        texto = texto.Replace('é', 'e');
                        texto = texto.Replace('í', 'i');
                        texto = texto.Replace('ó', 'o');
                        texto = texto.Replace('ú', 'u');
                        texto = texto.Replace('à', 'a');
                        texto = texto.Replace('è', 'e');
                        texto = texto.Replace('ì', 'i');
                        texto = texto.Replace('ò', 'o');
                        texto = texto.Replace('ù', 'u');
                        texto = texto.Replace('ä', 'a');
                        texto = texto.Replace('ë', 'e');
                        texto = texto.Replace('ï', 'i');
                        texto = texto.Replace('ö', 'o');
                        texto = texto.Replace('ü', 'u');
                        texto = texto.Replace('â', 'a');
                        texto = texto.Replace('ê', 'e');
                        texto = texto.Replace('î', 'i');
                        texto = texto.Replace('ô', 'o');
                        texto = texto.Replace('û', 'u');
                        texto = texto.Replace('Á', 'A');
                        texto = texto.Replace('É', 'E');
                        texto = texto.Replace('Í', 'I');
                        texto = texto.Replace('Ó', 'O');
                        texto = texto.Replace('Ú', 'U');
                        texto = texto.Replace('À', 'A');
                        texto = texto.Replace('È', 'E');
                        texto = texto.Replace('Ì', 'I');
                        texto = texto.Replace('Ò', 'O');
                        texto = texto.Replace('Ù', 'U');
                        texto = texto.Replace('Ä', 'A');
                        texto = texto.Replace('Ë', 'E');
                        texto = texto.Replace('Ï', 'I');
                        texto = texto.Replace('Ö', 'O');
                        texto = texto.Replace('Ü', 'U');
                        texto = texto.Replace('Â', 'A');
                        texto = texto.Replace('Ê', 'E');
                        texto = texto.Replace('Î', 'I');
                        texto = texto.Replace('Ô', 'O');
                        texto = texto.Replace('Û', 'U');
                        texto = texto.Replace('Ç', 'C');
                        texto = texto.Replace('ç', 'c');
                        texto = texto.Replace('ñ', 'n');
                        texto = texto.Replace('Ñ', 'N');
                        texto = ProcesarTextoIncidencia(texto);
                        // A code with no cached entry is always sent; an existing entry is sent
                        // again only when its padded text or output flag differs.
                        if (incidencia == null)
                        {
                            incidencia = new kIncidencia();
                            incidencia.Identificador = int.Parse(tipoIncidencia.Codigo);
                            incidencia.Texto = texto;
                            incidencia.ActivarSalida = ActivarSalida;

                            hayCambios = true;
                        }
                        else
                        {
                            //Si cambia el texto lo enviamos y activamos el flag de que procesado
                            if ((ProcesarTextoIncidencia(incidencia.Texto) != texto) || (incidencia.ActivarSalida != ActivarSalida))
                            {
                                hayCambios = true;
                            }
                        }
                        if (hayCambios)
                        {
                            byte[] MsgConstr = ConstructorMensajes.SetIncidencia(incidencia.Identificador, texto, ActivarSalida);
                            byte[] buffer = Dispositivo.EmitirPeticion(MsgConstr);
                            // After a failed insert the pass stops and the entry is not stored,
                            // so it is sent again on the next pass.
                            if (!EsRespuestaCorrectaInsertar(buffer))
                            {
                                Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo insertando incidencias");
                                Dispositivo.CambiarEstadoError(true);
                                return;
                            }
                            // The cached values are updated only after the terminal accepts them,
                            // and every matched entry is stored through Set whether or not it was
                            // sent.
                            incidencia.Texto = texto;
                            incidencia.ActivarSalida = ActivarSalida;
                        }
                        incidencia.Procesado = true;
                        Dispositivo.Set(incidencia);
                    }
                }
            }
            // Second pass over the cache: any entry not marked again belongs to no current
            // database type and gets a "542" delete request.
            Dispositivo.InitRecorridoIncidenciasTerminal();

            while ((incidencia = Dispositivo.GetNextIncidenciaTerminal()) != null)
            {
                if (!incidencia.Procesado)
                {
                    //No se ha procesado
                    byte[] MsgConstrEliPerm = ConstructorMensajes.EliminarIncidencia(incidencia.Identificador);
                    byte[] buffer = Dispositivo.EmitirPeticion(MsgConstrEliPerm);
                    // On a failed delete the method returns before
                    // EliminarIncidenciasTerminalNoProcesados, so the unprocessed entries stay in
                    // the cache.
                    if (!EsRespuestaCorrectaEliminacion(buffer))
                    {
                        Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo eliminando incidencias");
                        Dispositivo.CambiarEstadoError(true);
                        return;
                    }
                }
            }
            //Eliminamos aquellos que no han sido procesados
            Dispositivo.EliminarIncidenciasTerminalNoProcesados();

            // Reached only when every insert and delete in this pass got the expected reply.
            Dispositivo.CambiarEstado();
        }
        public override void Desactivar()
        {
        }
    }
}
