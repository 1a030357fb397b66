/*
 * Checks that the event interfaces of the UCSAPI interop library connect C# event handlers to COM
 * connection points. The test reads each `_Event` interface's `ComEventInterfaceAttribute` to find
 * its event provider type. It builds that provider over a fake server that serves as both the
 * connection point container and the point. Adding a handler makes the provider request a
 * connection point and advise a sink. Calling the advised sink's method directly plays the server
 * raising the event. The test then checks the handler's output and the interface id that was
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using RentaLia;
using Xunit;

namespace PAServidor.Tests.Part007
{
    public class EventosUCSAPITests
    {
        // A handler added through the provider that each event interface names is advised
        // as a sink at the server's connection point and gets the event raised there.
        [Fact]
        public void ElManejadorRecibeElEventoDelPuntoDeConexion()
        {
            // Each provider gets its own server, so `Pedido` and `Sumideros[0]` hold what that one
            // interface asked for and advised.
            ServidorSimulado servidorDI = new ServidorSimulado(), servidorI = new ServidorSimulado();
            // The handlers only append text, so the list's order shows the order the sink calls
            // reached them.
            List<string> recibidos = new List<string>();
            ((_DIUCSAPIEvents_Event)Proveedor(typeof(_DIUCSAPIEvents_Event), servidorDI)).EventTerminalConnected += (id, ip) => recibidos.Add(id + " " + ip);
            ((IUCSAPIEvents_Event)Proveedor(typeof(IUCSAPIEvents_Event), servidorI)).EventTerminalDisconnected += id => recibidos.Add("baja " + id);

            ((_DIUCSAPIEvents)servidorDI.Sumideros[0]).EventTerminalConnected(7, "127.0.0.1");
            ((IUCSAPIEvents)servidorI.Sumideros[0]).EventTerminalDisconnected(8);

            // The connection point is requested by the GUID of the source interface the sink
            // implements, not the GUID of the `_Event` interface the handler was added through.
            Assert.Equal(typeof(_DIUCSAPIEvents).GUID, servidorDI.Pedido);
            Assert.Equal(typeof(IUCSAPIEvents).GUID, servidorI.Pedido);
            Assert.Equal(new[] { "7 127.0.0.1", "baja 8" }, recibidos);
        }

        /// <summary>
        /// Builds the event provider named by the interface's `ComEventInterfaceAttribute`, handing
        /// it the server object as its connection point container.
        /// </summary>
        private static object Proveedor(Type interfazEventos, object servidor)
        {
            // The cast throws if the type has no such attribute.
            ComEventInterfaceAttribute atributo = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(interfazEventos, typeof(ComEventInterfaceAttribute));
            return Activator.CreateInstance(atributo.EventProvider, servidor);
        }

        // Connection point container and point of the UCSAPI server, played by the test.
        private class ServidorSimulado : IConnectionPointContainer, IConnectionPoint
        {
            /// <summary>
            /// The last interface id passed to `FindConnectionPoint`, which
            /// `GetConnectionInterface` also reports back; it is `Guid.Empty` until the first
            /// request.
            /// </summary>
            public Guid Pedido;
            /// <summary>
            /// Advised sinks in order; a sink's cookie is its position plus one.
            /// </summary>
            public List<object> Sumideros = new List<object>();

            /// <summary>
            /// Accepts any interface id, records it and returns this same object as the point.
            /// </summary>
            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { Pedido = riid; ppCP = this; }
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
            /// <summary>
            /// The first sink gets cookie 1, the second 2, matching `Sumideros[cookie - 1]`.
            /// </summary>
            public void Advise(object pUnkSink, out int pdwCookie) { Sumideros.Add(pUnkSink); pdwCookie = Sumideros.Count; }
            /// <summary>
            /// The slot is set to null rather than removed, so the cookies of later sinks still
            /// index the right entry.
            /// </summary>
            public void Unadvise(int dwCookie) { Sumideros[dwCookie - 1] = null; }
            /// <summary>
            /// Reports whatever id was last requested rather than a fixed one.
            /// </summary>
            public void GetConnectionInterface(out Guid pIID) { pIID = Pedido; }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
        }
    }
}
