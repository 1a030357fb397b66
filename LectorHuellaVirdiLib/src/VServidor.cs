/*
 * Runs the terminal server through UCSAPIClass and keeps one VDispositivo per terminal id in
 * _Dispositivos, guarded by _Lock. Terminals enter the dictionary two ways: the Set methods
 * register them explicitly with Registrado true, and the connect handler adds unknown terminals as
 * unregistered. Each private On handler looks up the terminal id under the lock and forwards the
 * event to that device, ignoring ids that are not present. OnMetodoPeriodico keeps one connected
 * device active, rotating to the next connected one when the current one is disconnected or
 * inactive, and otherwise lets the active device run its own periodic step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia;

namespace LectorHuellaVirdiLib
{
    public partial class VServidor
    {
        private Dictionary<int, VDispositivo> _Dispositivos;
        /// <summary>
        /// Position, in the dictionary's enumeration order, of the device OnMetodoPeriodico treats
        /// as current; it is reduced modulo Count before use.
        /// </summary>
        private int _IndiceActivo;
        private VNotificadorInterfazBasico _vNotificadorInterfaz;
        private object _Lock;
        private UCSAPIClass _Virdi = null;
		/// <summary>
		/// Listening port that Iniciar hands to ServerStart.
		/// </summary>
		private int _Puerto = 9870;
        private IServerUserData _ServerUserData;
        private ITerminalUserData _TerminalUserData;
        private IAccessLogData _AccessLogData;

        public UCSAPIClass Virdi
        {
            get { return _Virdi; }
            set { _Virdi = value; }
        }

        public VNotificadorInterfazBasico vNotificadorInterfaz
        {
            get { return _vNotificadorInterfaz; }
            // Also pushes the new notifier into every device already stored; devices added later
            // receive it when Set or the connect handler stores them.
            set { _vNotificadorInterfaz = value; 
                    foreach(VDispositivo dispositivo in _Dispositivos.Values )
                        {
                            dispositivo.vNotificadorInterfaz = _vNotificadorInterfaz;
                        }
            }
        }

        public IServerUserData ServerUserData
        {
            get { return _ServerUserData; }
        }
        public ITerminalUserData TerminalUserData
        {
            get { return _TerminalUserData; }
        }

        public IAccessLogData AccessLogData
        {
            get { return _AccessLogData; }
        }
        

        public VServidor()
        {
            try
            {
                // If construction throws, the exception is swallowed and _Virdi stays null.
                _Virdi = new UCSAPIClass();
            }
            catch(Exception ) 
            {
            }
            _Dispositivos = new Dictionary<int,VDispositivo>();
            RegitrarEventos();
            _IndiceActivo = 0;
            _Lock = new object();

            // The as casts yield null rather than throwing when a returned object does not
            // implement the interface.
            _ServerUserData = _Virdi.ServerUserData as IServerUserData;
            _TerminalUserData = _Virdi.TerminalUserData as ITerminalUserData;
            _AccessLogData = _Virdi.AccessLogData as IAccessLogData;
        }

        public void Iniciar()
        {
			_Virdi.ServerStart( 0, _Puerto );
        }

        public void Finalizar()
        {
            _Virdi.ServerStop();
        }

        public void Set( VDispositivo dispositivo )
        {
            lock( _Lock )
            {
                // For an id already stored, the passed object is dropped and only the stored
                // device is updated.
                if( _Dispositivos.ContainsKey( dispositivo.Identificador ) )
                {
                    // ActualizarEstadoActivo runs only on the change from unregistered to
                    // registered, so repeated calls for a registered id do nothing.
                    if( !_Dispositivos[ dispositivo.Identificador ].Registrado )
                    {
                        _Dispositivos[ dispositivo.Identificador ].Registrado = true;
                        _Dispositivos[ dispositivo.Identificador ].ActualizarEstadoActivo();
                    }
                }
                else
                {
                    dispositivo.Registrado = true;
                    dispositivo.vNotificadorInterfaz = _vNotificadorInterfaz;
                   _Dispositivos[ dispositivo.Identificador ] = dispositivo;
                }
            
            }
        }

        public void Set( int identificador )
        {
            lock( _Lock )
            {
                if( !_Dispositivos.ContainsKey( identificador ) )
                {
                    // Same rule as the other overload, but here the device is built from the id.
                    VDispositivo nuevo = new VDispositivo( this, identificador );
                    nuevo.Registrado = true;
                    _Dispositivos[ identificador ] = nuevo; 
                    nuevo.vNotificadorInterfaz = _vNotificadorInterfaz;
                }
                else
                {
                    VDispositivo disp = _Dispositivos[ identificador ];
                    if( !disp.Registrado )
                    {
                        disp.Registrado = true;
                        disp.ActualizarEstadoActivo();
                    }
                }
            }
        }

        public bool EsIdentificador( int identificador )
        {
            lock( _Lock )
            {
                return _Dispositivos.ContainsKey( identificador ) ;
            }
        }

        private void OnConectarDispositivo( Int32 IdTerminal, string direccionIP )
        {
            lock( _Lock )
            {
                // A terminal that connects before being registered gets an entry with Registrado
                // false, which a later Set flips to true.
                if( !_Dispositivos.ContainsKey( IdTerminal ) )
                {
                    VDispositivo disp = new VDispositivo( this, IdTerminal );
                    _Dispositivos[ IdTerminal ] = disp;
                    disp.vNotificadorInterfaz = _vNotificadorInterfaz;
                    _Dispositivos[ IdTerminal ].Registrado = false;
                }
                // The address is stored first so the device's own connect handling sees the
                // current IP.
                _Dispositivos[ IdTerminal ].DireccionIP = direccionIP;
                _Dispositivos[ IdTerminal ].OnConectarDispositivo();
            }
        }

        private void OnRecibirNumeroUsuarios( Int32 ClientID, Int32 TerminalID, Int32 AdminCount, Int32 UserCount )
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirNumeroUsuarios( AdminCount, UserCount );
                }
            }
        }
        private void OnRecibirListaUsuarios( Int32 ClientID, Int32 TerminalID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirListaUsuariosDispositivo();
                }
            }
        }

        private void OnRecibirUsuario( Int32 ClientID, Int32 TerminalID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirUsuarioDispositivo();
                }
            }
        }

        private void OnRecibirAltaUsuario( Int32 ClientID, Int32 TerminalID, Int32 UserID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirAltaUsuarioDispositivo( UserID );
                }
            }
        }

        private void OnRecibirBajaUsuario( Int32 ClientID, Int32 TerminalID, Int32 UserID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirBajaUsuarioDispositivo( UserID );
                }
            }
        }

        private void OnRecibirNumeroFichajesSinDescargar( Int32 ClientID, Int32 TerminalID, Int32 LogCount )
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirNumeroFichajesSinDescargar( LogCount );
                }
            }
        }

        private void OnRecibirFichaje( Int32 ClientID, Int32 TerminalID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnRecibirFichaje();
                }
            }
        }

        private void OnFichajeTiempoReal(  Int32 TerminalID)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    _Dispositivos[ TerminalID ].OnFichajeTiempoReal();
                }
            }
        }
  
        private void OnRecibirVersion( Int32 ClientID, Int32 TerminalID, string Version)
        {
            lock( _Lock )
            {
                if( _Dispositivos.ContainsKey( TerminalID ) )
                {
                    // Unlike the other forwards, this one also passes ClientID on to the device.
                    _Dispositivos[ TerminalID ].OnRecibirVersion( ClientID, Version );
                }
            }
        }

        public void OnMetodoPeriodico()
        {
            lock( _Lock )
            {
                if( _Dispositivos.Count == 0 )
                    return;

                // The modulo maps the stored position onto the current number of devices before
                // indexing the value list.
                int numero = _IndiceActivo % _Dispositivos.Count;
                VDispositivo actual = _Dispositivos.Values.ToList()[ numero ];

                //Si el actual no esta conectado necesitamos otro
                if( !actual.EstaConectado() )
                {
                    // In both search branches, messages are written under the current device's id
                    // and IP, even the one naming the device about to be activated.
                    _vNotificadorInterfaz.Escribir( actual.Identificador, actual.DireccionIP, string.Format( "El dispositivo con identificador {0} esta desconectado. Se busca otro para activar", actual.Identificador ) );
                    // Steps through every position once, wrapping around, and activates the first
                    // connected device. With three devices, current at 0 and only device 2
                    // connected, the index moves to 1, then to 2, and device 2 is activated. If
                    // none is connected, the index ends where it started after Count steps.
                    for( int i = 0; i < _Dispositivos.Count; i++ )
                    {
                        _IndiceActivo = ( _IndiceActivo + 1 ) % _Dispositivos.Count;
                        if( _Dispositivos.Values.ToList()[ _IndiceActivo ].EstaConectado() )
                        {
                            _vNotificadorInterfaz.Escribir( actual.Identificador, actual.DireccionIP, string.Format( "Se va a activar el dispositivo con identificador {0} ", _Dispositivos.Values.ToList()[ _IndiceActivo ].Identificador ) );
                                _Dispositivos.Values.ToList()[ _IndiceActivo ].Activar();
                            break;
                        }
                    }
                }
                else
                {
					if (!actual.EstaActivo())
					{
						_vNotificadorInterfaz.Escribir(actual.Identificador, actual.DireccionIP, string.Format("El dispositivo con identificador {0} no esta activo. Se busca otro para activar", actual.Identificador));
						// The current device is connected, so at worst the circular search ends on
						// it: with devices 1 and 2 disconnected, the index runs 1, 2, 0 and
						// Activar is called on the current device again.
						for (int i = 0; i < _Dispositivos.Count; i++)
						{
							_IndiceActivo = (_IndiceActivo + 1) % _Dispositivos.Count;
							if (_Dispositivos.Values.ToList()[_IndiceActivo].EstaConectado())
							{
								_vNotificadorInterfaz.Escribir(actual.Identificador, actual.DireccionIP, string.Format("Se va a activar el dispositivo con identificador {0} ", _Dispositivos.Values.ToList()[_IndiceActivo].Identificador));
								_Dispositivos.Values.ToList()[_IndiceActivo].Activar();
								break;
							}
						}
					}
					else
					{
						// Only a device that is both connected and active gets its own periodic
						// step; the other branches just choose a device to activate.
						actual.OnMetodoPeriodico();
					}

				}
            }//lock
        } //fin metodo
    }//fin clase
}
