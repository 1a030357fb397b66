using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;

namespace PAServidor.Tests
{
    /// <summary>
    /// A listening service that a test joins to the program's server, to see the events that the services send.
    /// </summary>
    public class Sonda : PGServicio
    {
        private readonly List<Type> _Tipos;

        public BlockingCollection<PGEvento> Recibidos { get; } = new BlockingCollection<PGEvento>();

        private Sonda(Type[] tipos)
        {
            _Tipos = tipos.ToList();
        }

        public static Sonda Escuchar(params Type[] tipos)
        {
            Sonda sonda = new Sonda(tipos);
            Programa.EnVentana(() => { Programa.Servidor.CargarServicio(sonda); return 0; });
            sonda.Iniciar();
            return sonda;
        }

        /// <summary>The first event of type T received (within ms) that meets the condition, or null.</summary>
        public T Esperar<T>(Func<T, bool> condicion = null, int ms = 5000) where T : PGEvento
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                if (Recibidos.TryTake(out PGEvento e, 100) && e is T t && (condicion == null || condicion(t)))
                    return t;
            }
            return null;
        }

        public override int IDServicio => -1;
        public override string Nombre => "Sonda";
        public override string Descripcion => "";
        public override System.Drawing.Image Imagen => null;
        public override List<Type> ClasesEventoRecepcion => _Tipos;
        public override bool RequiereLicencia => false;
        protected override void OnIniciar() { }
        protected override void OnFinalizar() { }
        protected override void OnProcesarEvento(PGEvento evento) => Recibidos.Add(evento);
    }
}
