/*
 * Models a worker's configuration on the service side and turns it into the form a terminal is
 * programmed with. The type and permission setters receive negative source codes and translate
 * them. The type keeps the highest-priority value seen, permissions build up as OR-ed bit flags,
 * and menu slots are filled by 1-based position. The image is stored only as converted bytes,
 * using the shared static size and format. EsIgual compares against another configured worker or a
 * programmed snapshot, and GetFuncionProgramada builds that snapshot, so both rely on the same
 * serialized type, menu and card forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracion
{
    class FuncionTrabajadorConfigurada
    {
        public int IdTrabajador;
        public string NombreCompleto;
        public List<Tarjeta> Tarjetas;
        public int Permisos;
        /// <summary>
        /// Null until the first SetTipoTrabajadorConPrioridad call; after that it changes only
        /// according to the priority rules there.
        /// </summary>
        public TipoTrabajador? Tipo;
        public int? MaxTiempoPresencia;
        /// <summary>
        /// Source codes for the worker type: these are the negative integers received by
        /// SetTipoTrabajadorConPrioridad, and GetTipoEnTerminal translates them to terminal codes.
        /// </summary>
        public enum TipoTrabajador
        {
            Enfermera = -1,
            Medico = -2,
            Limpieza = -3,
            Mantenimiento = -4,
            Auxiliar = -5
        }

        /// <summary>
        /// Null and empty are both stored as the empty string, so EsIgual treats a missing PIN and
        /// an empty one as equal.
        /// </summary>
        public string PIN
        {
            get { return _PIN; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _PIN = "";
                }
                else
                {
                    _PIN = value;
                }
            }
        }
        public bool Procesado;
        /// <summary>
        /// Static, so every instance shares the size and format; the Imagen setter and
        /// EsMismaImagen(Image) both convert with these values, and changing them makes new
        /// conversions differ from buffers already stored.
        /// </summary>
        public static int DimImagenX = 150;
        public static int DimImagenY = 200;
        public static int FormatoImagen = 4;
        private string _PIN = "";

        /// <summary>
        /// Starts with ten menu slots, all SinConfigurar, which OpcionesMenuToString treats as
        /// trailing empties to trim.
        /// </summary>
        public FuncionTrabajadorConfigurada()
        {
            _NumOpcionesMenuPantallaTactil = 10;
            _OpcionesMenuPantallaTactil = new TipoOpcionMenu[_NumOpcionesMenuPantallaTactil];
            for (int i = 0; i < _NumOpcionesMenuPantallaTactil; i++)
            {
                _OpcionesMenuPantallaTactil[i] = TipoOpcionMenu.SinConfigurar;
            }
        }

        /// <summary>
        /// Merges a new type with the current one instead of overwriting it. The first value is
        /// taken as is. After that, Medico is never replaced, Enfermera gives way only to Medico,
        /// Auxiliar only to Enfermera or Medico, Mantenimiento to anything except Limpieza, and
        /// Limpieza to anything. Example: Auxiliar, then Enfermera, then Medico, then Limpieza ends
        /// as Medico.
        /// </summary>
        public void SetTipoTrabajadorConPrioridad(int tipo)
        {
            // The int is cast without a range check, so a value outside -1..-5 becomes an unnamed
            // enum value, which GetTipoEnTerminal maps to null.
            TipoTrabajador tipoNew = (TipoTrabajador)tipo;
            if (!Tipo.HasValue)
            {
                Tipo = tipoNew;
                return;
            }
            //Establezco prioridad
            if (Tipo.Equals(TipoTrabajador.Enfermera) && tipoNew.Equals(TipoTrabajador.Medico))
            {
                Tipo = TipoTrabajador.Medico;
            }
            else if (Tipo.Equals(TipoTrabajador.Limpieza))
            {
                Tipo = tipoNew;
            }
            else if (Tipo.Equals(TipoTrabajador.Mantenimiento) && !tipoNew.Equals(TipoTrabajador.Limpieza))
            {
                Tipo = tipoNew;
            }
            else if ((Tipo.Equals(TipoTrabajador.Auxiliar)) && (tipoNew.Equals(TipoTrabajador.Enfermera) || tipoNew.Equals(TipoTrabajador.Medico)))
            {
                Tipo = tipoNew;
            }
        }

        /// <summary>
        /// Translates the source type to the terminal's numbering: Enfermera 1, Limpieza 2, Medico
        /// 3, Mantenimiento 4, Auxiliar 5; an unset or unnamed value gives null.
        /// </summary>
        public int? GetTipoEnTerminal()
        {
            if (!Tipo.HasValue) return null;
            if (Tipo.Equals(TipoTrabajador.Enfermera)) return 1;
            if (Tipo.Equals(TipoTrabajador.Medico)) return 3;
            if (Tipo.Equals(TipoTrabajador.Limpieza)) return 2;
            if (Tipo.Equals(TipoTrabajador.Mantenimiento)) return 4;
            if (Tipo.Equals(TipoTrabajador.Auxiliar)) return 5;
            return null;
        }

        /// <summary>
        /// Bit values that SetPermiso ORs into Permisos. GenerarPresenciaAzul (196608) is the sum
        /// of the yellow (131072) and green (65536) bits, so setting it sets both of those too.
        /// </summary>
        public enum TipoPermiso
        {
            GenerarPresenciaAzul = 196608,
            GenerarPresenciaAmarilla = 131072,
            GenerarPresenciaVerde = 65536,
            SeleccionarHabitacionParaCodificar = 2048,
            SeleccionarPacienteParaCodificar = 1024,
            VerHistoricoPaciente = 512,
            VerHistoricoTareas=256,
            VerHistoricoAlarmas=128,
            CodificarAlarmas=64,
            AtenderAlarmasMedico = 32,
            AtenderAlarmas = 16,
            AceptarAlarmas = 8,
            SupervisorGlobal = 4,
            SupervisorLocal = 2
        }

        /// <summary>
        /// Translates a source permission code into its TipoPermiso bit and ORs it into Permisos.
        /// Codes -8 to -14 map to 8, 16, 32, 64, 128, 256 and 512; -15 to -17 map to the three
        /// presence values; -18 maps to 1024 and -19 to 2048; 2 and 4 pass through unchanged. Any
        /// other code is ignored, a repeated code changes nothing, and no call clears a bit.
        /// Example: -8 then -10 gives 8 | 32 = 40.
        /// </summary>
        public void SetPermiso(int tipoPermiso)
        {
            if (tipoPermiso == -18)
            {
                Permisos |= 1024;
            }
            else if (tipoPermiso == -19)
            {
                Permisos |= 2048;
            }
            else if (tipoPermiso == -17)
            {
                Permisos |= 196608;
            }
            else if (tipoPermiso == -16)
            {
                Permisos |= 131072;
            }
            else if (tipoPermiso == -15)
            {
                Permisos |= 65536;
            }
            else if (tipoPermiso == -14)
            {
                Permisos |= 512;
            }
            else if (tipoPermiso == -13)
            {
                Permisos |= 256;
            }
            else if (tipoPermiso == -12)
            {
                Permisos |= 128;
            }
            else if (tipoPermiso == -11)
            {
                Permisos |= 64;
            }
            else if (tipoPermiso == -10)
            {
                Permisos |= 32;
            }
            else if (tipoPermiso == -9)
            {
                Permisos |= 16;
            }
            else if (tipoPermiso == -8)
            {
                Permisos |= 8;
            }
            else if (tipoPermiso == 2)
            {
                Permisos |= 2;
            }
            else if (tipoPermiso == 4)
            {
                Permisos |= 4;
            }
        }

        /// <summary>
        /// Set to 10 by the constructor; it bounds both SeOpcionMenuEnPosicion and
        /// OpcionesMenuToString.
        /// </summary>
        private int _NumOpcionesMenuPantallaTactil;
        /// <summary>
        /// Item codes written into the serialized menu string; Hueco (255) marks an explicit gap
        /// and SinConfigurar (0) a slot never set.
        /// </summary>
        enum TipoOpcionMenu
        {
            MenuConfiguracion = 7,
            MenuHistoricos = 6,
            MenuTareasProgramadas = 5,
            MenuTareas = 4, 
            MenuLlamadas = 3, 
            MenuPresencias = 2, 
            MenuAlarmas = 1,
            Hueco = 255,   
            SinConfigurar = 0
        };
        private TipoOpcionMenu[] _OpcionesMenuPantallaTactil;
        /// <summary>
        /// Maps source menu codes -1 to -7 to items 1 to 7; any other code becomes Hueco, so an
        /// unknown code still takes its slot as a gap.
        /// </summary>
        private TipoOpcionMenu TransformarOpcionesMenu(int opcionMenu)
        {
            if (opcionMenu == -1) return TipoOpcionMenu.MenuAlarmas;
            if (opcionMenu == -2) return TipoOpcionMenu.MenuPresencias;
            if (opcionMenu == -3) return TipoOpcionMenu.MenuLlamadas;
            if (opcionMenu == -4) return TipoOpcionMenu.MenuTareas;
            if (opcionMenu == -5) return TipoOpcionMenu.MenuTareasProgramadas;
            if (opcionMenu == -6) return TipoOpcionMenu.MenuHistoricos;
            if (opcionMenu == -7) return TipoOpcionMenu.MenuConfiguracion;
            return TipoOpcionMenu.Hueco;
        }

        /// <summary>
        /// posicion is 1-based, so 1 writes slot 0 and 10 writes slot 9; values outside 1..10 are
        /// ignored without error. A later call on the same position overwrites the earlier one.
        /// </summary>
        public void SeOpcionMenuEnPosicion(int opcionMenu, int posicion)
        {
            posicion--;
            if (posicion < 0 || posicion >= _NumOpcionesMenuPantallaTactil) return;
            TipoOpcionMenu tipoOpcionMenu = TransformarOpcionesMenu(opcionMenu);
            _OpcionesMenuPantallaTactil[posicion] = tipoOpcionMenu;
        }

        /// <summary>
        /// Serializes the slots as comma-separated codes, dropping the trailing run of
        /// SinConfigurar slots and writing inner ones as 255. Example: slots 1, 0, 3 followed by
        /// seven zeros give "1,255,3". Ten unconfigured slots give the empty string, and with no
        /// unconfigured slot all ten codes are written.
        /// </summary>
        private string OpcionesMenuToString()
        {
            string resul = "";
            // Records where the current run of unconfigured slots began and goes back to -1
            // whenever a configured slot follows. After the loop it holds the start of the
            // trailing run, or -1 if the last slot is configured.
            int finOpciones = -1;
            for (int i = 0; i < _NumOpcionesMenuPantallaTactil; i++)
            {
                if (_OpcionesMenuPantallaTactil[i] == TipoOpcionMenu.SinConfigurar)
                {
                    if (finOpciones == -1)
                    {
                        finOpciones = i;
                    }
                }
                else
                {
                    finOpciones = -1;
                }
            }
            if(finOpciones == -1)
            {
                finOpciones = _NumOpcionesMenuPantallaTactil;
            }
            for (int i = 0; i < finOpciones; i++)
            {
                int opcion = (int)_OpcionesMenuPantallaTactil[i];
                // An unconfigured slot that comes before the last configured one is sent as a gap.
                if (opcion == 0)
                {
                    opcion = 255;
                }
                if (i != 0)
                {
                    resul += ("," + opcion.ToString());
                }
                else
                {
                    resul = opcion.ToString();
                }
            }
            return resul;
        }

        /// <summary>
        /// Holds the converted image; comparisons and the programmed snapshot use these bytes, not
        /// an Image.
        /// </summary>
        public byte[] BufferImagen { get; set; }
        /// <summary>
        /// Write-only: null clears the buffer, and any other image is converted with the static
        /// size and format before it is stored.
        /// </summary>
        public Image Imagen
        {
            set 
            {
                if (value == null)
                {
                    BufferImagen = null;
                    return;
                }
                BufferImagen = Servicio_ConfiguracionIP.GestorImagen.TransformarImagen(value, DimImagenX, DimImagenY, (Servicio_ConfiguracionIP.GestorImagen.TipoFormato)FormatoImagen); 
            }
        }

        /// <summary>
        /// Two null buffers count as equal and one null buffer as different; otherwise the lengths
        /// and every byte must match.
        /// </summary>
        public bool EsMismaImagen(byte[] newImagen)
        {
            if (BufferImagen == null && newImagen == null) return true;
            if (BufferImagen == null && newImagen != null) return false;
            if (BufferImagen != null && newImagen == null) return false;
            if (BufferImagen.Length != newImagen.Length) return false;
            for (int i = 0; i < BufferImagen.Length; i++)
            {
                if (BufferImagen[i] != newImagen[i]) return false;
            }
            return true;
        }
        /// <summary>
        /// Converts the given image with the same static size and format as the Imagen setter, so
        /// the result is comparable with the stored buffer.
        /// </summary>
        public bool EsMismaImagen(Image imagen)
        {
            byte[] newImagen = Servicio_ConfiguracionIP.GestorImagen.TransformarImagen(imagen,DimImagenX,DimImagenY,(Servicio_ConfiguracionIP.GestorImagen.TipoFormato)FormatoImagen); 
            return EsMismaImagen(newImagen);
        }

        /// <summary>
        /// Ignores order: the counts must match and each code in codigoTarjetas must appear in
        /// tarjetas, compared through ToUpper so case is ignored. This is the overload used against
        /// a programmed snapshot, whose cards are plain strings.
        /// </summary>
        private bool SonIguales(List<Tarjeta> tarjetas, List<string> codigoTarjetas)
        {
            if (tarjetas.Count != codigoTarjetas.Count) return false;
            foreach (string codigoTarjeta in codigoTarjetas)
            {
                Tarjeta tarjetaEncontrada = tarjetas.FirstOrDefault(x => x.Codigo.ToUpper() == codigoTarjeta.ToUpper());
                if (tarjetaEncontrada == null) return false;
            }
            return true;
        }
        /// <summary>
        /// Same rule for two card lists: equal counts, and each code of tarjetasA found in
        /// tarjetasB ignoring case.
        /// </summary>
        private bool SonIguales(List<Tarjeta> tarjetasA, List<Tarjeta> tarjetasB)
        {
            if (tarjetasA.Count != tarjetasB.Count) return false;
            foreach (Tarjeta tarjetaA in tarjetasA)
            {
                Tarjeta tarjetaEncontrada = tarjetasB.FirstOrDefault(x => x.Codigo.ToUpper() == tarjetaA.Codigo.ToUpper());
                if (tarjetaEncontrada == null) return false;
            }
            return true;
        }

        /// <summary>
        /// Compares field by field with another configured worker. The type is compared through its
        /// terminal code and the menu through its serialized string, so a middle slot left
        /// unconfigured and one set to Hueco both give 255 and match. The image and Procesado are
        /// not compared.
        /// </summary>
        internal bool EsIgual(FuncionTrabajadorConfigurada funcionTrabajador)
        {
            if (IdTrabajador != funcionTrabajador.IdTrabajador) return false;
            if (NombreCompleto != funcionTrabajador.NombreCompleto) return false;
            if (PIN != funcionTrabajador.PIN) return false;
            if (!SonIguales(this.Tarjetas, funcionTrabajador.Tarjetas)) return false;
            if (GetTipoEnTerminal() != funcionTrabajador.GetTipoEnTerminal()) return false;
            if (Permisos != funcionTrabajador.Permisos) return false;
            if (OpcionesMenuToString() != funcionTrabajador.OpcionesMenuToString()) return false;
            if (MaxTiempoPresencia != funcionTrabajador.MaxTiempoPresencia) return false;
            return true;
        }

        /// <summary>
        /// Checks whether a programmed snapshot already matches this configuration, image bytes
        /// included; a null terminal type never equals the snapshot's int IdTipo.
        /// </summary>
        internal bool EsIgual(ObjetosConfiguracionTerminal.FuncionTrabajadorProgramada funcionProgramada)
        {
            if (IdTrabajador != funcionProgramada.IdTrabajador) return false;
            if (NombreCompleto != funcionProgramada.NombreCompleto) return false;
            if (PIN != funcionProgramada.PIN) return false;
            if (MaxTiempoPresencia != funcionProgramada.MaxTiempoPresencia) return false;
            if (!SonIguales(this.Tarjetas, funcionProgramada.Tarjetas)) return false;
            if (GetTipoEnTerminal() != funcionProgramada.IdTipo) return false;
            if (Permisos != funcionProgramada.Permiso) return false;
            if (OpcionesMenuToString() != funcionProgramada.OpcionesMenu) return false;
            if (!EsMismaImagen(funcionProgramada.BufferImagen)) return false;
            return true;
        }

        /// <summary>
        /// Keeps only the codes; card ids do not reach the snapshot.
        /// </summary>
        private List<string> TarjetasToString()
        {
            List<string> resultado = new List<string>();
            foreach(Tarjeta tarjeta in Tarjetas)
            {
                resultado.Add(tarjeta.Codigo);
            }
            return resultado;
        }

        internal ObjetosConfiguracionTerminal.FuncionTrabajadorProgramada GetFuncionProgramada()
        {
            ObjetosConfiguracionTerminal.FuncionTrabajadorProgramada funcionProgramada = new ObjetosConfiguracionTerminal.FuncionTrabajadorProgramada();
            funcionProgramada.IdTrabajador = IdTrabajador;
            funcionProgramada.NombreCompleto = NombreCompleto;
            funcionProgramada.PIN = PIN;
            funcionProgramada.MaxTiempoPresencia = MaxTiempoPresencia;
            funcionProgramada.Tarjetas = TarjetasToString();
            // Requires Tipo to hold one of the five named types; otherwise .Value throws
            // InvalidOperationException.
            funcionProgramada.IdTipo = GetTipoEnTerminal().Value;
            funcionProgramada.Permiso = Permisos;
            funcionProgramada.OpcionesMenu = OpcionesMenuToString();
            // The array reference is assigned, not copied, so the snapshot and this object share
            // the same bytes.
            funcionProgramada.BufferImagen = BufferImagen;
            return funcionProgramada;
        }
    }
}
