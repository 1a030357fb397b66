/*
 * Collects power readings per antenna for one tag, grouped into rows keyed by the time of the last
 * NuevaFila call, and exports them as CSV with one column per antenna. The calls go NuevaFila,
 * then InsertarFilaPotencias for each reading in that row, and finally EscribirEnFichero.
 */
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionRoamAlert
{
	public class LogPotencias
	{
		public class FilaLogPotencia
		{
			public uint Antena { get; set; }

			public int Potencia { get; set; }

			public FilaLogPotencia(uint antena, int potencia)
			{
				Antena = antena;
				Potencia = potencia;
			}
		}

		public uint Tag { get; set; }

		public DateTime FechaFin { get; set; }

		public Dictionary<DateTime, List<FilaLogPotencia>> ListaPotencias { get; set; } = new Dictionary<DateTime, List<FilaLogPotencia>>();

		public bool FechaFinExpirada => DateTime.Now > FechaFin;

		/// <summary>
		/// Key of the current row; it starts at construction time, so readings inserted before any
		/// NuevaFila call land in that row.
		/// </summary>
		private DateTime _FechaFilaPotencias = DateTime.Now;

		public void NuevaFila()
		{
			_FechaFilaPotencias = DateTime.Now;
		}

		public void InsertarFilaPotencias(uint antena, int potencia)
		{
			if (!ListaPotencias.ContainsKey(_FechaFilaPotencias))
			{
				ListaPotencias[_FechaFilaPotencias] = new List<FilaLogPotencia>();
			}
			ListaPotencias[_FechaFilaPotencias].Add(new FilaLogPotencia(antena, potencia));
		}

		public bool EscribirEnFichero()
		{
			List<uint> antenas = new List<uint>();
			foreach (KeyValuePair<DateTime, List<FilaLogPotencia>> listaPotencia in ListaPotencias)
			{
				antenas.AddRange(listaPotencia.Value.Select((FilaLogPotencia x) => x.Antena));
			}
			// The columns are the distinct antenna ids across all rows, in ascending order. An
			// antenna missing from a row is written as 0, and when one appears twice in a row only
			// its first reading is used.
			antenas = antenas.Distinct().OrderBy((uint x) => x).ToList();
			ExportarACSV exportarACSV = new ExportarACSV();
			exportarACSV.NuevaFila();
			exportarACSV.NuevoCampo("TAG");
			exportarACSV.NuevoCampo("Fecha");
			foreach (uint idAntena in antenas)
			{
				int r = (int)idAntena;
				exportarACSV.NuevoCampo(r.ToString("X6"));
			}
			foreach (KeyValuePair<DateTime, List<FilaLogPotencia>> listaPotenciaOrdenada in ListaPotencias.OrderBy((KeyValuePair<DateTime, List<FilaLogPotencia>> x) => x.Key))
			{
				exportarACSV.NuevaFila();
				exportarACSV.NuevoCampo(Tag.ToString("X6"));
				// Rows are sorted by time but shown only to the second, so two rows within the
				// same second print the same time.
				exportarACSV.NuevoCampo(listaPotenciaOrdenada.Key.ToString("HH:mm:ss"));
				List<FilaLogPotencia> filas = listaPotenciaOrdenada.Value;
				foreach (uint idAntena in antenas)
				{
					int antena = (int)idAntena;
					FilaLogPotencia filaLogPotencia = filas.FirstOrDefault((FilaLogPotencia x) => x.Antena == antena);
					if (filaLogPotencia == null)
					{
						exportarACSV.NuevoCampo("0");
					}
					else
					{
						exportarACSV.NuevoCampo(filaLogPotencia.Potencia.ToString());
					}
				}
			}
			// The file name uses FechaFin, not the row times; a save error is swallowed and true
			// is returned either way.
			string txtFichero = "./LOG/LogPotencias_" + Tag.ToString("X6") + "_" + FechaFin.ToString("HHmmss") + ".csv";
			try
			{
				exportarACSV.GuardarFichero(txtFichero, OpenFile: false);
			}
			catch
			{
			}
			return true;
		}
	}
}
