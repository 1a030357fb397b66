using System;
using System.Collections.Generic;
using System.Linq;

namespace PGNucleo.Clases.Patrones
{
    /// <summary>A class that the factory can create, known by its key.</summary>
    public interface ICreadorFactory
    {
        object GetFactoryKey { get; }
    }

    /// <summary>Creates the ICreadorFactory class whose key is asked for, among those of the loaded assemblies.</summary>
    public class CreadorFactory
    {
        private readonly Dictionary<object, Type> _Clases = new Dictionary<object, Type>();

        /// <summary>Finds the concrete classes and reads each one's key from an instance.</summary>
        public void Initialize()
        {
            _Clases.Clear();
            foreach (Type clase in PGObjetoSerializableXML.ListarSubClases(typeof(ICreadorFactory)).Where(t => t.GetConstructor(Type.EmptyTypes) != null))
                _Clases[((ICreadorFactory)Activator.CreateInstance(clase)).GetFactoryKey] = clase;
        }

        /// <summary>A new object of the class whose key is clave; throws when none has it.</summary>
        public object CrearObjetoFactory(object clave)
        {
            if (!_Clases.TryGetValue(clave, out Type clase))
                throw new ArgumentException("No hay ninguna clase para la clave " + clave);
            return Activator.CreateInstance(clase);
        }
    }
}
