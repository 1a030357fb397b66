/*
 * Builds the NX0015 terminal's configuration form from MySQL, turns codification messages from the
 * terminal into realized-action events for the server, and maps a resource's zone to a slot among
 * the terminal's zone children. ConfiguracionDeMySql opens its own connection and fills the
 * caller's enum list first, because combo fields built later look their values up in it. While
 * reading parameters it also sends batched GETPARAMSCORE requests. ProcesarCodificacionExt
 * dispatches by Tipo to the alarm or task method. Both resolve the bus child by position and match
 * a pending action, one by type 5 and the other by type 2.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Protocolo;
using PAComun;
using BD;
using PGNucleo;
using MySql.Data.MySqlClient;
using System.Xml.Serialization;
using PAComun.SistemaAvisos;

namespace Servicio_Telefonia.IP
{
    internal partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        /// <summary>
        /// Returns the index, within the terminal's zone children, of the nearest zone that
        /// contains the resource, walking up the resource's zone ancestors. It returns 0 when
        /// either side has no zone or the terminal has no zone children, and 15 when no ancestor
        /// matches.
        /// </summary>
        private uint DarZonaDeRecurso(REC_Recurso recurso, REC_Recurso terminal)
        {
            if (recurso.PLA_Zona == null || terminal.PLA_Zona == null)
                return 0;

            // Children of type -14 or -46 whose zone equals their parent's zone sort with key -1,
            // so they come first, and the rest follow by ID. For example, A (same zone), B (ID 40)
            // and C (ID 35) give the order A, C, B, so a match on C returns 1.
            List<REC_Recurso> Zonas = terminal.REC_Recurso_REC_Recursos
                .Where(x => x.IDTipoRecurso == -14 || x.IDTipoRecurso == -46)
                .OrderBy(x => (x.IDZona != x.IDRecursoPadreREC_Recurso.IDZona) ? x.ID : -1)
                .ToList();

            int NumZona = Zonas.Count();
            if (NumZona == 0)
                return 0;


            // Recorremos los padres del recurso buscando una zona accesible;
            for (PLA_Zona z = recurso.PLA_Zona; z != null && z.ID != -1; z = z.IDPadrePLA_Zona)
            {
                for (int i = 0; i < NumZona; i++)
                {
                    if (z.ID == Zonas.ElementAt(i).IDZona)
                        return (uint)i;
                }
            }

            return 15;
        }

        /// <summary>
        /// Refills enums in place and returns the configuration form as an XML string. When rows
        /// include modem parameters, it also sends GETPARAMSCORE requests to the terminal. A
        /// failure while reading parameters is logged, and the form built so far is still returned.
        /// </summary>
        protected string ConfiguracionDeMySql(List<ParamEnum> enums, bool leerSoloEstructura)
        {
            // Leemos los Enum;
            MySqlConnection mysqlconnection = ConexionMysql();
            mysqlconnection.Open();

            // Columns are read by position: 0 is the enum ID, 1 the value and 2 its description.
            // The ORDER BY keeps each enum's values together and sorted.
            using (MySqlCommand command = new MySqlCommand("SELECT * FROM TER_Enums ORDER BY IDEnum,Valor", mysqlconnection))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                // Clearing first means a second call does not duplicate enum entries.
                enums.Clear();
                while (reader.Read())
                {
                    int idEnum = reader.GetInt32(0);
                    string valor = reader.GetString(1);
                    string descripcion = reader.GetString(2);

                    // Rows are grouped by IDEnum with a linear search. The first row of each ID
                    // creates its ParamEnum, and later rows append to it.
                    ParamEnum Enum = enums.FirstOrDefault(x => x.IDEnum == idEnum);
                    if (Enum == null)
                    {
                        Enum = new ParamEnum();
                        Enum.IDEnum = idEnum;
                        Enum.Valores = new List<ParCombo>();
                        enums.Add(Enum);
                    }

                    Enum.Valores.Add(new ParCombo(descripcion, valor));
                }
                reader.Close();
            }

            // Leemos la configuracion.
            using (MySqlCommand command = new MySqlCommand("SELECT * FROM VTER_TodoConfiguracion ORDER BY TipoParam,OrdenCat,Orden,IDParametro", mysqlconnection))
            using (MySqlDataReader reader = command.ExecuteReader())
            using (GestorClase gestor = new GestorClase())
            {
                try
                {
                    // Collects parameter IDs 8000–8899 that pass the filters below, so they can be
                    // requested from the terminal after all rows are read.
                    List<int> ParadasDeEepromOff = new List<int>();

                    string categAnyt = "";
                    while (reader.Read())
                    {
                        int idparametro = reader.GetInt32(reader.GetOrdinal("IDParametro"));

                        string nombre = reader.GetString(reader.GetOrdinal("Nombre"));

                        string descripcion = "";
                        if (!reader.IsDBNull(reader.GetOrdinal("Descripcion")))
                            descripcion = reader.GetString(reader.GetOrdinal("Descripcion"));

                        string tipo = reader.GetString(reader.GetOrdinal("Tipo"));

                        string parametros = "";
                        if (!reader.IsDBNull(reader.GetOrdinal("Params")))
                            parametros = reader.GetString(reader.GetOrdinal("Params"));

                        int idcateg = reader.GetInt32(reader.GetOrdinal("IDCategoria"));
                        string categoria = reader.GetString(reader.GetOrdinal("Categoria"));

                        string valor = "";
                        if (!reader.IsDBNull(reader.GetOrdinal("Valor")))
                            valor = reader.GetString(reader.GetOrdinal("Valor"));

                        int tipoparam = reader.GetInt32(reader.GetOrdinal("TipoParam"));

                        int columna = reader.GetInt32(reader.GetOrdinal("Columna"));

                        int flagtipo = reader.GetInt32(reader.GetOrdinal("FlagsTipoTerminal"));

                        if (idparametro >= 8900 && idparametro <= 8999) // Configuración avanzada del NX0014 o NX0015
                            continue;

                        // Si no estan los flags del tipo de terminal
                        if ((flagtipo & 23) == 0)
                            continue;

                        if ((tipoparam == 1) && (idcateg == 1)) // Avanzado.
                            continue;
                        if (idcateg == 10) // Numeros de wiegand comertial.
                            continue;

                        // This check comes before the 8101–8103 skip, so those three IDs are still
                        // requested from the terminal even though they get no form field.
                        if (idparametro >= 8000 && idparametro <= 8899) // GSM del modem;
                        {
                            ParadasDeEepromOff.Add(idparametro);
                        }
                        if (idparametro == 8102 || idparametro == 8101 || idparametro == 8103)
                            continue;

                        // A label is added whenever the category differs from the previous row's.
                        // It relies on the query's ordering: a category that reappears after
                        // another one would get a second label.
                        if (categAnyt != categoria)
                        {
                            GestorClase.CampoRotulo rotulo = new GestorClase.CampoRotulo(categoria);
                            gestor.Configuracion.Add(rotulo);
                            categAnyt = categoria;
                        }

                        // An empty Tipo throws here. The catch below logs it, and no further rows
                        // are read. Type letters other than N, B, C and T add no field.
                        switch (tipo[0])
                        {
                            case 'N':
                                GestorClase.CampoNumero ncampo = new GestorClase.CampoNumero(nombre, idparametro.ToString(), descripcion, false);
                                gestor.Configuracion.Add(ncampo);
                                break;
                            case 'B':
                                GestorClase.CampoCheck ccampo = new GestorClase.CampoCheck(nombre, idparametro.ToString(), descripcion, false);
                                gestor.Configuracion.Add(ccampo);
                                break;
                            case 'C':
                                // A combo is built only when Params is '#' followed by an enum ID,
                                // for example "#7" gives enum 7. A non-numeric remainder throws
                                // and ends reading the same way. An ID missing from enums passes
                                // null to the combo.
                                if (parametros.StartsWith("#"))
                                {
                                    int idenum = int.Parse(parametros.Substring(1));
                                    GestorClase.CampoCombo enumcampo = new GestorClase.CampoCombo(nombre, idparametro.ToString(), descripcion,
                                        enums.FirstOrDefault(x => x.IDEnum == idenum),
                                        "Texto", idenum.ToString(), false);
                                    gestor.Configuracion.Add(enumcampo);
                                }
                                break;
                            case 'T':
                                GestorClase.CampoTexto tcampo = new GestorClase.CampoTexto(nombre, idparametro.ToString(), descripcion, false);
                                gestor.Configuracion.Add(tcampo);
                                break;
                        }
                    }

                    if (ParadasDeEepromOff.Count != 0)
                    {
                        // i advances only inside the inner loop, so each message carries at most
                        // 10 parameters. For example, 23 queued IDs produce messages with 10, 10
                        // and 3 entries, named Parametro_0 onward.
                        for (int i = 0; i < ParadasDeEepromOff.Count; )
                        {
                            XmlDocument message = CrearMensaje("GETPARAMSCORE");
                            int contador = ParadasDeEepromOff.Count - i;
                            if (contador > 10)
                                contador = 10;
                            SetParamInt(message, "Num_Params", contador);
                            for (int f = 0; f < contador; ++f, ++i)
                            {
                                SetParamInt(message, "Parametro_" + f, ParadasDeEepromOff[i]);
                            }
                            // NumPregunta is added only in structure-only mode, and it is then
                            // always 1.
                            if (leerSoloEstructura)
                                SetParamInt(message, "NumPregunta", (leerSoloEstructura ? 1 : 0));
                            EnviarMensaje(message); // Ignoramos la respuesta
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Swallowing the exception lets the method still close the reader and
                    // connection and export whatever fields were added before the failure.
                    PGLog.LogError("Excepcionen ConfiguracionDeMySql", ex);
                }

                reader.Close();
                mysqlconnection.Close();

                // The gestor's fields are exported through an XmlTextWriter into an in-memory
                // string, which is the method's result.
                StringWriter sw = new StringWriter();
                XmlWriter writer = new XmlTextWriter(sw);
                gestor.ExportarConfiguracion(writer);
                string res = sw.ToString();
                sw.Close();

                return res;
            }
        }

        /// <summary>
        /// Sends a bare LLAMADAS_EFECTUADAS message with no parameters and does not read a reply.
        /// </summary>
        public override void SetLlamadaEnCurso()
        {
            XmlDocument mensaje = CrearMensaje("LLAMADAS_EFECTUADAS");
            EnviarMensaje(mensaje);
        }

        /// <summary>
        /// Missing numeric fields default to 0. Tipo 0 routes to alarm codification and 1 to task
        /// codification, and any other value is ignored. Modulo is passed on as the bus position,
        /// where 0 means the terminal itself.
        /// </summary>
        private void ProcesarCodificacionExt(XmlDocument xml)
        {
            int ID = GetParamInt(xml, "ID") ?? 0;
            int Modulo = GetParamInt(xml, "Modulo") ?? 0;
            int Tipo = GetParamInt(xml, "Tipo") ?? 0;
            int paciente = GetParamInt(xml, "Paciente") ?? 0;
            int motivo = GetParamInt(xml, "Motivo") ?? 0;
            string observaciones = GetParamStr(xml, "Observaciones");
            int idTrabajador = GetParamInt(xml, "IDEmpleado") ?? 0;
            string codigoTareas = GetParamStr(xml, "TareasProg");

            if (Tipo == 0)
            {
                SolicitarCodificacionAlarma(ID, Modulo, idTrabajador, paciente, motivo, observaciones);
            }
            else if (Tipo == 1)
            {
                SolicitarCodificacionTarea(ID, codigoTareas, Modulo, idTrabajador, paciente, motivo, observaciones);
            }
        }

        /// <summary>
        /// Sends a realized-action event for the alarm-ratification pending action of the given
        /// trigger. Nothing is sent when no such pending action exists.
        /// </summary>
        protected void SolicitarCodificacionAlarma(int identificador, int posicionBus, int idTrabajador, int idCliente, int idMotivo, string comentarios)
        {
            SAEvento_RealizarAccion ev = new SAEvento_RealizarAccion();
            ev.AccionRealizada = new SAAccion_Realizada();

            // The event's medium defaults to this line's resource ID and is replaced by a bus
            // child's ID only when one matches posicionBus.
            int idTerminalAva = ID;

            using (BDDataContext dc = new BDDataContext())
            {
                // Buscamos si el bus está anyadido al terminal o es directamente al terminal.
                if (posicionBus != 0)
                {
                    // Each child's DispositivoBus config is read, then its Posicion field. The
                    // first child whose position parses and equals posicionBus wins, and
                    // unparsable positions are skipped.
                    foreach (REC_Recurso bus in dc.REC_Recursos.Where(x => x.IDRecursoPadre == ID).ToList())
                    {
                        string dispBus = ATControlLineas.GetCampoConfig(bus, "DispositivoBus");
                        if (!string.IsNullOrEmpty(dispBus))
                        {
                            int posBus;
                            if (int.TryParse(ATControlLineas.GetCampoConfig(dispBus, "Posicion"), out posBus) && posBus == posicionBus)
                            {
                                idTerminalAva = bus.ID;
                                break;
                            }
                        }
                    }
                }

                // Mandamos el evento que ha seleccionado el usuario
                SBA_AccionPendiente aviso = dc.SBA_AccionPendientes.Where(x => x.SBA_DisparoAviso.ID == identificador && x.IDTipoAccion == 5).FirstOrDefault(); // 5 = avisotipoaccion.RatificarAlarma
                if (aviso == null)
                    return; // Si el aviso ya no es accesible, no enviamos el mensaje.

                ev.AccionRealizada.IDAccionPendiente = aviso.ID;
                ev.AccionRealizada.DisparoAviso = new SADisparoAviso();
                // The trigger date is stamped with the local clock at sending time.
                ev.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                ev.AccionRealizada.DisparoAviso.IDAviso = aviso.SBA_DisparoAviso.IDAviso;
                ev.AccionRealizada.DisparoAviso.IDDisparoAviso = aviso.IDDisparoAviso;
                ev.AccionRealizada.IDTipoAccion = aviso.IDTipoAccion;
            }

            // The worker ID is set even when it is 0. The client reference, comments and reason
            // are left unset when they are 0 or empty.
            ev.AccionRealizada.Realizador = new SAActorAviso_Trabajador();
            ev.AccionRealizada.Realizador.ID = idTrabajador;

            if (idCliente != 0)
            {
                ev.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                ev.AccionRealizada.Referencia.ID = idCliente;
            }
            ev.AccionRealizada.IDRecursoMedio = idTerminalAva;

            if (!String.IsNullOrEmpty(comentarios))
                ev.AccionRealizada.Observaciones = comentarios;

            if (idMotivo != 0)
                ev.AccionRealizada.IDMotivoAccion = idMotivo;

            // The event is sent after the data context has been disposed, using only values
            // already copied out of it.
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
        }

        /// <summary>
        /// Same flow as SolicitarCodificacionAlarma, but it matches pending actions of type 2 and
        /// also attaches the scheduled task codes.
        /// </summary>
        protected void SolicitarCodificacionTarea(int identificador, string codigoTareas, int posicionBus, int idTrabajador, int idCliente, int idMotivo, string comentarios)
        {
            SAEvento_RealizarAccion ev = new SAEvento_RealizarAccion();
            ev.AccionRealizada = new SAAccion_Realizada();

            int idTerminalAva = ID;

            using (BDDataContext dc = new BDDataContext())
            {
                // Buscamos si el bus está anyadido al terminal o es directamente al terminal.
                if (posicionBus != 0)
                {
                    foreach (REC_Recurso bus in dc.REC_Recursos.Where(x => x.IDRecursoPadre == ID).ToList())
                    {
                        string dispBus = ATControlLineas.GetCampoConfig(bus, "DispositivoBus");
                        if (!string.IsNullOrEmpty(dispBus))
                        {
                            int posBus;
                            if (int.TryParse(ATControlLineas.GetCampoConfig(dispBus, "Posicion"), out posBus) && posBus == posicionBus)
                            {
                                idTerminalAva = bus.ID;
                                break;
                            }
                        }
                    }
                }

                // Mandamos el evento que ha seleccionado el usuario
                SBA_AccionPendiente aviso = dc.SBA_AccionPendientes.Where(x => x.SBA_DisparoAviso.ID == identificador && x.IDTipoAccion == 2).FirstOrDefault(); // 2 = avisotipoaccion.Tarea
                if (aviso == null)
                    return; // Si el aviso ya no es accesible, no enviamos el mensaje.

                ev.AccionRealizada.IDAccionPendiente = aviso.ID;
                ev.AccionRealizada.DisparoAviso = new SADisparoAviso();
                ev.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                ev.AccionRealizada.DisparoAviso.IDAviso = aviso.SBA_DisparoAviso.IDAviso;
                ev.AccionRealizada.DisparoAviso.IDDisparoAviso = aviso.IDDisparoAviso;
                ev.AccionRealizada.IDTipoAccion = aviso.IDTipoAccion;
                if (!String.IsNullOrEmpty(codigoTareas))
                {
                    // Codes are separated by ';', and pieces that are not integers are dropped, so
                    // "12;;x;7" gives [12, 7]. Split on a non-empty string always returns at least
                    // one piece, so the list is created, possibly empty, whenever codigoTareas is
                    // non-empty.
                    string[] codigosStr = codigoTareas.Split(';');
                    if ((codigosStr != null) && (codigosStr.Length != 0))
                    {
                        ev.tareasProgramadas = new List<int>();
                        for (int i = 0; i < codigosStr.Length; ++i)
                        {
                            int valor;
                            if (int.TryParse(codigosStr[i], out valor))
                                ev.tareasProgramadas.Add(valor);
                        }
                    }
                }
            }

            ev.AccionRealizada.Realizador = new SAActorAviso_Trabajador();
            ev.AccionRealizada.Realizador.ID = idTrabajador;

            if (idCliente != 0)
            {
                ev.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                ev.AccionRealizada.Referencia.ID = idCliente;
            }

            // Set outside the using block, so the bus lookup above must have finished first.
            ev.AccionRealizada.IDRecursoMedio = idTerminalAva;

            if (!String.IsNullOrEmpty(comentarios))
                ev.AccionRealizada.Observaciones = comentarios;

            if (idMotivo != 0)
                ev.AccionRealizada.IDMotivoAccion = idMotivo;

            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
        }

        #region ModoCodificacion

        protected enum ModoCodificacion
        {
            DESCONOCIDO = 0,
            MODO_TAREA = 1,
            MODO_ALARMA = 2
        }

        #endregion ModoCodificacion

        #region _TipoLuz

        /// <summary>
        /// The light codes jump from 14 to 18, so 15–17 have no names here.
        /// </summary>
        protected enum _TipoLuz
        {
            LUZ_LLAMADA_OFF = 0,
            LUZ_LLAMADA_NORMAL = 1,
            LUZ_LLAMADA_BANYO = 2,
            LUZ_LLAMADA_MONITOR = 3,
            LUZ_LLAMADA_PRIO_BANYO = 4,
            LUZ_LLAMADA_URGENCIA_1 = 5,
            LUZ_LLAMADA_URGENCIA_2 = 6,
            LUZ_LLAMADA_MEDICO = 7,
            LUZ_LLAMADA_URGENCIA_BANYO_1 = 8,
            LUZ_LLAMADA_URGENCIA_BANYO_2 = 9,
            LUZ_ESPERA = 10,
            LUZ_TELEFONO = 11,
            LUZ_PRESENCIA_1 = 12,
            LUZ_PRESENCIA_2 = 13,
            LUZ_TAREAS = 14,
            LUZ_LLAMADA_URGENCIA_MEDICO = 18,
            LUZ_LLAMADA_URGENCIA_MEDICO_ENFERMERA = 19,
        }

        /// <summary>
        /// States of the line's connection, numbered 0 to 4.
        /// </summary>
        private enum EstadoConexion
        {
            NO_CONECTADO = 0,
            CONECTADO = 1,
            BUSCAR_UDP   = 2,
            SET_IP_UDP = 3,
            RESET_UDP = 4,
        }

        #endregion _TipoLuz

        /// <summary>
        /// Static, so this single list is shared by every instance of the class.
        /// </summary>
        private static List<int> _ListaTerminalesFenbenia = new List<int>(){-44};
    }
}
