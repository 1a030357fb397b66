using System;
using System.Collections.Generic;
using System.Linq;
using BD;

namespace PAServidor.Tests
{
    /// <summary>The other parts' workers (active people with a worker row, but one) set aside (inactive) while a collection
    /// runs; Dispose gives each its state back.</summary>
    public class Apartados : IDisposable
    {
        private readonly Dictionary<int, bool?> _Activo;

        public Apartados(BDDataContext dc, int salvo)
        {
            List<PAC_Persona> otras = dc.PAC_Personas.Where(p => (p.Activo == null || p.Activo == true) && p.ID != salvo && dc.TRA_Trabajadors.Any(t => t.IDPersona == p.ID)).ToList();
            _Activo = otras.ToDictionary(p => p.ID, p => p.Activo);
            otras.ForEach(p => p.Activo = false);
            dc.SubmitChanges();
        }

        public void Dispose()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                List<int> ids = _Activo.Keys.ToList();
                foreach (PAC_Persona otra in dc.PAC_Personas.Where(p => ids.Contains(p.ID)))
                    otra.Activo = _Activo[otra.ID];
                dc.SubmitChanges();
            }
        }
    }
}
