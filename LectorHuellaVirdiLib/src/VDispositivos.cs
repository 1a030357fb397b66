/*
 * Keeps devices keyed by id and tracks one "active" device as a position in the dictionary's
 * enumeration order, not as a key. Set stores a device and, when none is active yet and the new
 * one is connected, activates it. GetActivo returns the active device, or scans positions in a
 * circle for the next connected one and activates it. Positions are read through Values.ToList(),
 * which follows the same order as Keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LectorHuellaVirdiLib
{
    internal class VDispositivos
    {
        private Dictionary<int, VDispositivo> _Contenido;
        /// <summary>
        /// Position in the enumeration order of _Contenido, or -1 while no device has been chosen.
        /// </summary>
        private int _IndiceActivo;
        private object _Lock;

        public VDispositivos()
        {
            _Contenido = new Dictionary<int, VDispositivo>();
            _IndiceActivo = -1;
            _Lock = new object();
        }

        public void Set( int idDispositivo, VDispositivo dispositivo )
        {
            _Contenido[idDispositivo] = dispositivo;
            if( _IndiceActivo== -1 )
            {
                if( dispositivo.EstaConectado() )
                {
                    // Turns the key into its position: with keys 7, 3, 9 and id 9, the loop stops
                    // at i = 2.
                    int i = 0;
                    foreach( int indice in _Contenido.Keys )
                    {
                        if( indice == idDispositivo ) 
                            break;
                        i++;
                    }
                    _IndiceActivo = i;
                    dispositivo.Activar();
                }
            }
        }

        public void OnMetodoPeriodico()
        {
            lock( _Lock )
            {
            }
        }

        public VDispositivo GetActivo()
        {
			// Si no existe ningun dispositivo. 
			if (_Contenido.Count == 0)
			{
				return null;
			}  

            //El primer intento es que no esta seleccionado ninguno
            if( _IndiceActivo == -1 )
            {
                // Activates and returns the first connected device; if none is connected, control
                // falls through to return null with the index still -1.
                for( int i = 0; i < _Contenido.Count; i++)
                {
                    if( _Contenido.Values.ToList()[i].EstaConectado() )
                    {
                        _Contenido.Values.ToList()[i].Activar();
                        _IndiceActivo = i;
                        return _Contenido.Values.ToList()[i];
                    }
                }
                
            }
            else
            {
				if( _Contenido.Values.ToList()[_IndiceActivo].EstaActivo() )
				{
					return _Contenido.Values.ToList()[_IndiceActivo];
				}

				// Moves one past the inactive device and tries every position once, wrapping
				// around, so the old one is checked last: with 3 devices and index 1, j runs 2, 0,
				// 1.
				_IndiceActivo = ( _IndiceActivo + 1 ) % _Contenido.Count;
				int j = _IndiceActivo % _Contenido.Count();
                for( int i = 0; i < _Contenido.Count; i++ )
                {
                    j = ( _IndiceActivo + i ) % _Contenido.Count();
                    if( _Contenido.Values.ToList()[j].EstaConectado() )
                    {
                        // The new choice is activated and returned, as in the
                        // first-choice path.
                        _Contenido.Values.ToList()[j].Activar();
                        _IndiceActivo = j;
                        return _Contenido.Values.ToList()[j];
                    }
                }
            }
            // Reached when no stored device is connected.
            return null;
        } //end method GetActivo
    }//end class
}//end namespace
