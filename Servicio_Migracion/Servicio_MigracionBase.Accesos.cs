using System;
using System.Data;
using System.Linq;
using BD;

namespace Servicio_Migracion
{
    /// <summary>Access profiles (ACC_Perfils) of the migrated workers (ACC_Personas).</summary>
    public abstract partial class Servicio_MigracionBase
    {
        /// <summary>The access profile of the source object under way, made when crea.</summary>
        protected bool DatosAcceso(string id, string nombre, bool crea)
        {
            ACC_Perfil perfil = crea ? new ACC_Perfil() : _DC.ACC_Perfils.FirstOrDefault(p => p.ID == _IDQualeto);
            if (perfil == null)
                return false;
            perfil.Nombre = nombre;
            if (crea)
            {
                _DC.ACC_Perfils.InsertOnSubmit(perfil);
                _DC.SubmitChanges();
                Registra(perfil.ID);
            }
            return true;
        }

        /// <summary>
        /// Gives each worker of the table the access profile whose source code its row holds; a code not migrated yet
        /// becomes the profile "Perfil code". With mantenerPerfil a worker that has a profile keeps it.
        /// </summary>
        protected void AsociaAccesosATrabajadores(string tabla, Func<DataRow, string> getIDPerfil, Func<DataRow, string> getID, Func<DataRow, string> nombre, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, bool mantenerPerfil)
        {
            foreach (DataRow row in Filas(tabla))
            {
                string codigo = getIDPerfil(row);
                if (string.IsNullOrEmpty(codigo))
                    continue;
                _Tabla = tabla + "_Acceso";
                _IDOrigen = codigo;
                _IDQualeto = IDQualeto(codigo, _Tabla);
                if (_IDQualeto == null && DatosAcceso(codigo, "Perfil " + codigo, true))
                {
                    _DC.SubmitChanges();
                    Migrador_EventoLog("Creado perfil de acceso: Perfil " + codigo);
                }
                AsignaPerfil(row, _IDQualeto, tabla, getID, nombre, fechaAlta, fechaBaja, mantenerPerfil);
            }
        }

        /// <summary>Gives each worker of the table the access profile here whose ID its row holds (none for null).</summary>
        protected void AsociaAccesosATrabajadoresDesdeTabla(string tabla, Func<DataRow, string> getIDPerfil, Func<DataRow, string> getID, Func<DataRow, string> nombre, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja)
        {
            foreach (DataRow row in Filas(tabla))
            {
                int idPerfil;
                if (int.TryParse(getIDPerfil(row), out idPerfil) && _DC.ACC_Perfils.Any(p => p.ID == idPerfil))
                    AsignaPerfil(row, idPerfil, tabla, getID, nombre, fechaAlta, fechaBaja, false);
            }
        }

        /// <summary>The worker's profile from fechaAlta (not before) until fechaBaja.</summary>
        private void AsignaPerfil(DataRow row, int? idPerfil, string tabla, Func<DataRow, string> getID, Func<DataRow, string> nombre, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, bool mantenerPerfil)
        {
            PAC_Persona persona = PersonaMigrada(getID(row), tabla);
            DateTime? alta = fechaAlta?.Invoke(row);
            if (persona == null || idPerfil == null || (alta.HasValue && alta.Value > DateTime.Now))
                return;
            DateTime? baja = fechaBaja?.Invoke(row);
            ACC_Persona acceso = _DC.ACC_Personas.FirstOrDefault(a => a.IDPersona == persona.ID);
            if (acceso == null)
                _DC.ACC_Personas.InsertOnSubmit(acceso = new ACC_Persona { IDPersona = persona.ID });
            else if ((mantenerPerfil && acceso.IDPerfil != null) || (acceso.IDPerfil == idPerfil && acceso.FechaFin == baja))
                return;
            acceso.IDPerfil = idPerfil;
            acceso.FechaFin = baja;
            _DC.SubmitChanges();
            Migrador_EventoLog("Perfil de acceso de " + nombre(row) + ": " + _DC.ACC_Perfils.Where(p => p.ID == idPerfil).Select(p => p.Nombre).FirstOrDefault());
        }
    }
}
