/*
 * A single shared generator hands out increasing integer task IDs. The counter is seeded from the
 * highest ID stored in SBA_Avisos. A one-slot SemaphoreSlim lets only one caller at a time read
 * the database maximum and advance the counter. Because the in-memory counter is kept between
 * calls, IDs stay unique even when earlier IDs have not yet been saved as rows.
 */
using BD;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Tools
{
    internal class GalteviaTaskIDGenerator
    {
        private static readonly GalteviaTaskIDGenerator instance = new GalteviaTaskIDGenerator();
        private int lastIDGenerated = 0;
        private BDDataContext DataContext;
        private SemaphoreSlim semaphore;
        static GalteviaTaskIDGenerator()
        {
        }
        private GalteviaTaskIDGenerator()
        {
            DataContext = new BDDataContext();
            semaphore = new SemaphoreSlim(1);
        }
        public static GalteviaTaskIDGenerator Instance
        {
            get
            {
                return instance;
            }
        }
        public async Task<int> GenerateTaskID()
        {
            await semaphore.WaitAsync();
            try
            {
                // Obtener el ID máximo de los avisos desde la base de datos
                int maxID = this.DataContext.SBA_Avisos.Any() ? this.DataContext.SBA_Avisos.Where(p => p != null).Max(x => x.ID) : 0;
                // Jumps past rows inserted by others, so with a stored maximum of 50 and
                // lastIDGenerated at 42, the call returns 51.
                if (lastIDGenerated < maxID)
                {
                    lastIDGenerated = maxID;
                }
                return ++lastIDGenerated;
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
