/*
 * Checks that events raised by TorsaVoBSPSimulado reach handlers subscribed through a TorsaVoBSP
 * reference. It also checks that one handler added twice runs twice per event, and that removing
 * it once leaves a single subscription.
 */
using System.Collections.Generic;
using BrariVia;
using UCBioBSP;
using Xunit;

namespace PAServidor.Tests.Part005
{
    public class EventosUCBioBSPTests
    {
        // OnEnrollEvent/OnCaptureEvent reach handlers through _IUCBioBSPEvents_EventProvider
        // and one _IUCBioBSPEvents_SinkHelper per handler; a removal unadvises one matching helper.
        [Fact]
        public void LosEventosLleganPorElProveedorYCadaBajaQuitaUnSumidero()
        {
            TorsaVoBSPSimulado simulado = new TorsaVoBSPSimulado();
            TorsaVoBSP bsp = simulado;
            List<int> capturas = new List<int>(), altas = new List<int>(), repetido = new List<int>();
            _IUCBioBSPEvents_OnCaptureEventEventHandler manejador = q => repetido.Add(q);
            bsp.OnCaptureEvent += q => capturas.Add(q);
            bsp.OnEnrollEvent += e => altas.Add(e);
            bsp.OnCaptureEvent += manejador;
            // The same delegate is added twice, which creates two subscriptions.
            bsp.OnCaptureEvent += manejador;

            simulado.NotificarCaptura(72);
            simulado.NotificarAlta(5);
            // One removal leaves one subscription, so repetido gets 72 twice but 30 once.
            bsp.OnCaptureEvent -= manejador;
            simulado.NotificarCaptura(30);

            // capturas holds each capture once, which shows the removal did not touch the other
            // capture handler.
            Assert.Equal(new[] { 72, 30 }, capturas);
            Assert.Equal(new[] { 5 }, altas);
            Assert.Equal(new[] { 72, 72, 30 }, repetido);
        }
    }
}
