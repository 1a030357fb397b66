/*
 * Keeps a terminal's contact directory and screen images in step with central data, working on the
 * terminal's own MySQL database at BDDireccionIP. ConfigurarAgendas builds the wanted directory
 * from the central data context through GetAgendasConfiguradas and reads the terminal's current
 * rows through GetAgendasProgramadas. Only when the two differ does it wipe TER_Agenda, rewrite it
 * and send a reload event for this terminal. The image methods follow a similar pattern: one reads
 * the main and screensaver images chosen in the core configuration, one reads TER_Imagen, and two
 * clear and refill that table. DentroPeriodoConfiguracion and EnviarPing report whether the
 * current time is inside the configured window and whether the terminal's address answers a ping.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

using PAComun;
using PGNucleo;
using BD;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.Agendas;
using MySql.Data.MySqlClient;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal;
using System.Xml.Linq;
using System.Drawing;

namespace NewServicioConfiguracionIPLib
{
    public partial class TerminalIP
    {


        /// <summary>
        /// Compares minutes since midnight, with the start inclusive and the end exclusive. Equal
        /// start and end, such as 08:00 to 08:00, is not shifted and gives 480 &lt;= x &lt; 480,
        /// which is always false, so that window is empty.
        /// </summary>
        public bool DentroPeriodoConfiguracion()
        {
            // A missing start or end hour means there is no restriction, so any time counts as
            // inside.
            if (HoraInicioConfiguracion == null) return true;
            if (HoraFinConfiguracion == null) return true;

            int minutosInicio;
            int minutosFin;
            // Only the hour and minute are used; the date and seconds of the stored values are
            // ignored. For example, 08:30 gives 510.
            minutosInicio = HoraInicioConfiguracion.Value.Hour * 60 + HoraInicioConfiguracion.Value.Minute; 
            minutosFin = HoraFinConfiguracion.Value.Hour * 60 + HoraFinConfiguracion.Value.Minute;

            // A window that crosses midnight, such as 22:00 to 06:00, becomes 1320 to 1800
            // minutes. After midnight, for example at 02:00 (120), minutosAhora is moved up by
            // 1440 as well, so it falls inside that range.
            if (minutosFin < minutosInicio) minutosFin += 1440; // 24 horas

            var ahora = DateTime.Now;
            var minutosAhora = ahora.Hour * 60 + ahora.Minute;
            // The current minute is shifted only for a window that wraps past midnight. For 22:00
            // to 06:00 (1320 to 1800), at 23:00 the value stays 1380 and is inside, while at 12:00
            // it becomes 2160 and is outside.
            if (minutosFin >= 1440 && minutosAhora < minutosInicio) minutosAhora += 1440;


            return minutosInicio <= minutosAhora && minutosAhora < minutosFin;
        }


        /// <summary>
        /// Returns true only when the terminal's TER_Agenda was rewritten and the reload event was
        /// sent; returns false when the stored rows already match the wanted ones.
        /// </summary>
        public bool ConfigurarAgendas()
        {
            bool cambios = false;

            string connectionString = string.Format("Data Source={0};" +
                                        "Initial Catalog={1};" +
                                        "User ID={2};Password={3};Connect Timeout=300",
                                        BDDireccionIP, "nex", "user", "<password>");

            using (var sqlConexion = new MySqlConnection(connectionString))
            {
                // Both the read of the current table and any rewrite run on this one connection.
                sqlConexion.Open();


                // Configuración de agendas

                var agendasConfiguradas = GetAgendasConfiguradas();
                var agendasProgramadas = GetAgendasProgramadas(sqlConexion);

                // A different count is enough to force a rewrite. When the counts match, every
                // configured entry must still find a stored row that EsIgual accepts.
                cambios = agendasConfiguradas.Count != agendasProgramadas.Count;

                if (!cambios)
                {
                    foreach (ItemAgendaConfigurada agendaConfigurada in agendasConfiguradas)
                    {
                        ItemAgendaProgramada agendaProgramada = agendasProgramadas.FirstOrDefault(x => x.EsIgual(agendaConfigurada));
                        if (agendaProgramada == null)
                        {
                            cambios = true;
                            break;
                        }
                        // Removing the matched stored row lets each row satisfy only one
                        // configured entry, so duplicates must pair one to one: two identical
                        // configured entries need two identical stored rows.
                        agendasProgramadas.Remove(agendaProgramada);
                    }
                }

                if (cambios)
                {
                    // Se borran existentes e insertan los seleccionados para esta zona
                    string sqlDelete = "DELETE FROM TER_Agenda";
                    string sqlInsert = "INSERT TER_Agenda ( Nombre , Telefono , Favorito , MascaraTiposPer , IdPaciente , TipoContacto ) VALUES ( @Nombre , @Telefono , @Favorito , @MascaraTiposPer , @IdPaciente , @TipoContacto ) ";

                    // The delete runs first and is followed by one insert per configured entry. If
                    // an insert throws, the loop stops, and the rows written before it stay in the
                    // table.
                    using (MySqlCommand deleteCommand = new MySqlCommand(sqlDelete, sqlConexion))
                    {
                        deleteCommand.ExecuteNonQuery();
                    }

                    foreach (ItemAgendaConfigurada agendaConfigurada in agendasConfiguradas)
                    {
                        using (MySqlCommand insertCommand = new MySqlCommand(sqlInsert, sqlConexion))
                        {
                            insertCommand.Parameters.AddWithValue("@Nombre", agendaConfigurada.Nombre);
                            insertCommand.Parameters.AddWithValue("@Telefono", agendaConfigurada.Telefono);
                            insertCommand.Parameters.AddWithValue("@Favorito", agendaConfigurada.Favorito);
                            // MascaraPersonal goes to MascaraTiposPer and IdCliente to IdPaciente,
                            // the same columns that GetAgendasProgramadas reads back for the
                            // comparison.
                            insertCommand.Parameters.AddWithValue("@MascaraTiposPer", agendaConfigurada.MascaraPersonal);
                            insertCommand.Parameters.AddWithValue("@IdPaciente", agendaConfigurada.IdCliente);
                            // The enum is stored as its integer value and cast back to the enum on
                            // read.
                            insertCommand.Parameters.AddWithValue("@TipoContacto", (int)agendaConfigurada.TipoContacto);
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                }

                sqlConexion.Close();
            }

            // The event is sent only after a rewrite and after the connection is closed, with this
            // terminal's Identificador as IDRecurso.
            if (cambios)
            {
                PAComun.Clases.EventoRecargarConfiguracionTerminal eventoRecargarConfiguracionTerminal = new PAComun.Clases.EventoRecargarConfiguracionTerminal();
                eventoRecargarConfiguracionTerminal.IDRecurso = Identificador;
                ServicioConfiguracion.EnviarEvento(eventoRecargarConfiguracionTerminal);
            }

            return cambios;
        }

        /// <summary>
        /// Builds the wanted directory in three steps. First it reads the per-client entries of
        /// clients in zone IdZona. Next it collapses entries shared by every such client into one
        /// entry with IdCliente 0. Last it appends staff-type centre phones with IdCliente -1,
        /// merged by phone id.
        /// </summary>
        private List<ItemAgendaConfigurada> GetAgendasConfiguradas()
        {
            List<ItemAgendaConfigurada> result = new List<ItemAgendaConfigurada>();

            using (BDDataContext bdDataContext = new BDDataContext())
            {
                // Agendas de clientes

                List<PLA_LeerClientesEnZonaResult> clientesZona = bdDataContext.PLA_LeerClientesEnZona(IdZona)
                                                                               .Where(x=> x.IDCliente.HasValue)
                                                                               .ToList();
                // This is the number of zone clients with an id, and it is used below to decide
                // whether an entry appears for all of them.
                var items = clientesZona.Count();

                // Holds the distinct phone numbers of the visible client entries, in the order
                // they were first seen.
                List<string> numerosTelefonos = new List<string>();

                foreach (var clienteZona in clientesZona)
                {
                    int idCliente = clienteZona.IDCliente.Value;
                    foreach (var itemAgendaBD in bdDataContext.VPAC_AgendaClientes.Where(x => x.IDCliente == idCliente)) // Agenda de los clientes: por cada telefono de cliente se crea una entrada con su propio nombre
                    {
                        // Hidden entries are skipped before their number is recorded, so they take
                        // no part in the shared-entry check.
                        if (!itemAgendaBD.Visible) continue;

                        ItemAgendaConfigurada itemAgenda = new ItemAgendaConfigurada();

                        itemAgenda.IdCliente = idCliente;
                        // A non-empty alias is used in place of the contact's name.
                        if (!string.IsNullOrEmpty(itemAgendaBD.Alias))
                        {
                            itemAgenda.Nombre = itemAgendaBD.Alias;
                        }
                        else
                        {
                            itemAgenda.Nombre = itemAgendaBD.Nombre;
                        }

                        if (numerosTelefonos.Where(x => x == itemAgendaBD.Telefono).Count() == 0)
                        {
                            numerosTelefonos.Add(itemAgendaBD.Telefono);
                        }

                        itemAgenda.Telefono = itemAgendaBD.Telefono;
                        itemAgenda.Favorito = itemAgendaBD.Favorito;
                        // A TelefonoCentro of 0 marks a personal contact; any other value marks a
                        // centre phone.
                        itemAgenda.TipoContacto = (itemAgendaBD.TelefonoCentro == 0) ? ItemAgendaConfigurada.EnumTipoContacto.ContactoPersonal : ItemAgendaConfigurada.EnumTipoContacto.TelefonoCentro;

                        result.Add(itemAgenda);
                    }
                }

                // Las entradas comunes a todos los clientes de la zona se dejan en una sola entrada sin cliente

                foreach (string numeroTelefono in numerosTelefonos)
                {
                    // The first entry with this number is the reference that
                    // EsMismaEntradaEnAgenda compares the others against.
                    ItemAgendaConfigurada itemAgenda = result.First(x => x.Telefono == numeroTelefono);
                    if (itemAgenda != null)
                    {
                        // When the number of matching entries equals the client count, the entry
                        // is treated as common to the zone. For example, 3 clients that each hold
                        // it give 3 == 3, so copies with another IdCliente are removed and the
                        // reference is kept with IdCliente 0. With 2 of 3, nothing changes.
                        if (items == result.Where(x => x.EsMismaEntradaEnAgenda(itemAgenda))
                                           .Count())
                        {
                            result.RemoveAll(x => x.EsMismaEntradaEnAgenda(itemAgenda) && (x.IdCliente != itemAgenda.IdCliente));
                            itemAgenda.IdCliente = 0;
                        }

                    }
                }

                // Agenda de los tipo de trabajador

                List<ItemAgendaConfigurada> telefonosCentroPersonal = new List<ItemAgendaConfigurada>();

                // These staff-type entries are read with no IdZona filter, so they do not depend
                // on the zone's clients.
                foreach (VPAC_AgendaTipoTrabajador itemAgenda in bdDataContext.VPAC_AgendaTipoTrabajadors)
                {
                    if (!itemAgenda.Visible) continue;

                    ItemAgendaConfigurada newItemAgenda = new ItemAgendaConfigurada();
                    // -1 marks an entry that belongs to no client, which keeps it apart from the 0
                    // used for shared client entries.
                    newItemAgenda.IdCliente = -1;

                    newItemAgenda.IdTelefono = itemAgenda.IDTelefonoCentro;
                    newItemAgenda.Nombre = itemAgenda.Expr1;
                    newItemAgenda.Telefono = itemAgenda.Telefono;
                    newItemAgenda.Favorito = itemAgenda.Favorito;
                    newItemAgenda.SetTipoPersonal(newItemAgenda.TransformarTipoPersonal(itemAgenda.IDTipoTrabajador));
                    newItemAgenda.TipoContacto = ItemAgendaConfigurada.EnumTipoContacto.TelefonoCentro;

                    ItemAgendaConfigurada itemFoundDuplicado = null;
                    foreach (ItemAgendaConfigurada itemAgendaExistente in telefonosCentroPersonal.Where(x => x.IdTelefono == newItemAgenda.IdTelefono))
                    {
                        ItemAgendaConfigurada itemAgendaTelefonoExistente = telefonosCentroPersonal.FirstOrDefault(x => x.IdTelefono == newItemAgenda.IdTelefono);

                        if (itemAgendaTelefonoExistente != null)
                        {
                            if (itemAgendaTelefonoExistente.Favorito == newItemAgenda.Favorito) // mismo numero y misma ventana de favoritos
                            {
                                itemFoundDuplicado = itemAgendaTelefonoExistente;
                                break;
                            }
                        }
                    }

                    // Entries with the same IdTelefono and the same Favorito become one row whose
                    // mask ORs together the staff types. A phone shown to two staff types yields
                    // one row carrying both types. The same phone with a different Favorito stays
                    // a separate row.
                    if (itemFoundDuplicado != null)
                    {
                        itemFoundDuplicado.MascaraPersonal |= newItemAgenda.MascaraPersonal;
                    }
                    else
                    {
                        telefonosCentroPersonal.Add(newItemAgenda);
                    }
                }

                // Staff entries come after all client entries in the result.
                result.AddRange(telefonosCentroPersonal);
            }

            return result;
        }

        /// <summary>
        /// Reads every TER_Agenda row into an ItemAgendaProgramada. Where GetInt gives null, the
        /// value defaults to 0, so Favorito reads as false, the mask and client as 0, and
        /// TipoContacto as enum value 0.
        /// </summary>
        private List<ItemAgendaProgramada> GetAgendasProgramadas(MySqlConnection sqlConexion)
        {
            List<ItemAgendaProgramada> result = new List<ItemAgendaProgramada>();

            using (MySqlCommand command = new MySqlCommand("SELECT Nombre , Telefono , Favorito , MascaraTiposPer ,Idpaciente , TipoContacto FROM TER_Agenda ", sqlConexion))
            {
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ItemAgendaProgramada itemAgenda = new ItemAgendaProgramada();

                    itemAgenda.Nombre = GetString(reader, 0);
                    itemAgenda.Telefono = GetString(reader, 1);
                    // Favorito is stored as an integer, and any nonzero value counts as true.
                    itemAgenda.Favorito = (GetInt(reader, 2) ?? 0) != 0;
                    itemAgenda.MascaraPersonal = GetInt(reader, 3) ?? 0;
                    itemAgenda.IdCliente = GetInt(reader, 4) ?? 0;
                    itemAgenda.TipoContacto = (ItemAgendaConfigurada.EnumTipoContacto)( GetInt(reader, 5) ?? 0 );

                    result.Add(itemAgenda);
                }

                reader.Close();
            }

            return result;
        }

        /// <summary>
        /// Waits at most MaxMiliSegundosRespuestaPING milliseconds. Any status other than Success,
        /// a timeout included, returns false. Exceptions thrown by Ping.Send are not caught here.
        /// </summary>
        public bool EnviarPing()
        {
            Ping ping = new Ping();
            PingReply pingReply = ping.Send(BDDireccionIP, MaxMiliSegundosRespuestaPING);

            return pingReply.Status == IPStatus.Success;
        }


        /// <summary>
        /// Takes the main and screensaver image ids from the core configuration and loads each one
        /// from PAC_Imagens. An id with no matching row is skipped, so the list holds 0, 1 or 2
        /// images, with the main image first when present.
        /// </summary>
        public List<Imagen> GetImagenesPantallaConfiguradas()
        {
            List<Imagen> result = new List<Imagen>();

            using(BD.BDDataContext bdDataContext = new BDDataContext())
            {
                var configuracionNucleo = PGConfiguracionNucleo.DeBD();

                var idImagenSalvaPantallas   = configuracionNucleo.IDImagenSalvaPantallaCentro;
                var idImagenPantallaPrincipal = configuracionNucleo.IDImagenFondoPantallaCentro;

                var imagenPantallaPrincipal = bdDataContext.PAC_Imagens.FirstOrDefault(x => x.ID == idImagenPantallaPrincipal);
                if(imagenPantallaPrincipal != null)
                {
                    Image img = imagenPantallaPrincipal.LeerImagen();

                    Imagen imagen = new Imagen();
                    result.Add(imagen);

                    imagen.Contenido = img;
                    imagen.Funcionalidad = Imagen.TipoFuncionalidadImagen.ImagenPrincipal;
                }
                var imagenSalvapantallas = bdDataContext.PAC_Imagens.FirstOrDefault(x => x.ID == idImagenSalvaPantallas);
                if (imagenSalvapantallas != null)
                {
                    Image img = imagenSalvapantallas.LeerImagen();

                    Imagen imagen = new Imagen();
                    result.Add(imagen);

                    imagen.Contenido = img;
                    imagen.Funcionalidad = Imagen.TipoFuncionalidadImagen.Salvapantallas;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads every TER_Imagen row into an Imagen holding the raw bytes. Any row with a nonzero
        /// Tiempo or Ampliar makes the method return a new empty list, and the rows already read
        /// are dropped.
        /// </summary>
        public List<Imagen> GetImagenesPantallaProgramadas()
        {
            List<Imagen> result = new List<Imagen>();


            string connectionString = string.Format("Data Source={0};" +
                                          "Initial Catalog={1};" +
                                          "User ID={2};Password={3};Connect Timeout=300",
                                          BDDireccionIP, "nex", "user", "<password>");

            using (var sqlConexion = new MySqlConnection(connectionString))
            {
                sqlConexion.Open();

                string sqlSelect = "SELECT IdImagen , Img  , Jpeg , Salvapantallas , MainPac , Tiempo , Ampliar  FROM TER_Imagen";

                using (MySqlCommand selectCommand = new MySqlCommand(sqlSelect, sqlConexion))
                {
                    var reader = selectCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // Columns are read by position from the SELECT list, so 5 is Tiempo, 6 is
                        // Ampliar, 1 is Img, 3 is Salvapantallas and 4 is MainPac.
                        int tiempo = reader.GetInt32(5);

                        if (tiempo != 0) return new List<Imagen>();

                        int ampliar = reader.GetInt32(6);

                        if (ampliar != 0) return new List<Imagen>();

                        Imagen imagen = new Imagen();

                        imagen.Buffer = (byte[])reader.GetValue(1);

                        int isSalva = reader.GetInt32(3);
                        int isMain = reader.GetInt32(4);

                        // If both flags are set, ImagenPrincipal wins because it is assigned
                        // second. If neither is set, Funcionalidad keeps the value a new Imagen
                        // starts with.
                        if (isSalva != 0)
                        {
                            imagen.Funcionalidad = Imagen.TipoFuncionalidadImagen.Salvapantallas;
                        }
                        if (isMain != 0)
                        {
                            imagen.Funcionalidad = Imagen.TipoFuncionalidadImagen.ImagenPrincipal;
                        }

                        result.Add(imagen);
                    }

                    reader.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// Removes all rows of TER_Imagen on a connection of its own, then reports an informational
        /// message through InterfazMensajeTexto.
        /// </summary>
        public void DelImagenesPantallaProgramadas()
        {
            string connectionString = string.Format("Data Source={0};" +
                                          "Initial Catalog={1};" +
                                          "User ID={2};Password={3};Connect Timeout=300",
                                          BDDireccionIP, "nex", "user", "<password>");

            string sqlDelete = "DELETE FROM TER_Imagen";

            using (var sqlConexion = new MySqlConnection(connectionString))
            {
                sqlConexion.Open();
                using (MySqlCommand deleteCommand = new MySqlCommand(sqlDelete, sqlConexion))
                {
                    deleteCommand.ExecuteNonQuery();
                    
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x83864342, "Se eliminan las imagenes configuradas en el terminal");

                }
            }
        }

         /// <summary>
         /// Inserts one TER_Imagen row per image in list order, each on the same connection. An
         /// empty list opens the connection and inserts nothing. The columns other than the image
         /// and its two flags get fixed values.
         /// </summary>
         public void SetImagenesPantallaProgramadas(List<Imagen> imagenes)
        {
            string connectionString = string.Format("Data Source={0};" +
                                          "Initial Catalog={1};" +
                                          "User ID={2};Password={3};Connect Timeout=300",
                                          BDDireccionIP, "nex", "user", "<password>");

            // {0} takes the image's hex text from ImagenToString after the 0x prefix, {1} the
            // screensaver flag and {2} the main flag. A screensaver image, for example, gives 1
            // and 0.
            string sqlInsert = "INSERT INTO TER_Imagen ( Img , Jpeg , Orden, Tiempo , Ampliar , ColorFg ,ColorBg , Salvapantallas , MainPAc) VALUES ( 0x{0} , 1 , 0 , 0 , 0 , null , 'e' , {1} , {2} )";

            using (var sqlConexion = new MySqlConnection(connectionString))
            {
                sqlConexion.Open();

                foreach (Imagen imagen in imagenes)
                {

                    string sqlInsertAux = string.Format(sqlInsert,
                                                        imagen.ImagenToString(),
                                                        imagen.Funcionalidad == Imagen.TipoFuncionalidadImagen.Salvapantallas ? 1 : 0,
                                                        imagen.Funcionalidad == Imagen.TipoFuncionalidadImagen.ImagenPrincipal ? 1 : 0);

                    // Each image gets its own command built from the formatted text, and the
                    // message is reported after each insert.
                    using (MySqlCommand insertCommand = new MySqlCommand(sqlInsertAux, sqlConexion))
                    {
                        insertCommand.ExecuteNonQuery();

                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x83864342, "Se eliminan las imagenes configuradas en el terminal");
                    }
                }
            }
        }
    }

}
