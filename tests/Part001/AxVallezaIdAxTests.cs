/*
 * Exercises AxVallezaIdAx with no control behind it. Reflection collects every public instance
 * method declared on the type whose name starts with VALLEZA. Each is called with empty strings or
 * zeros, and each must fail with InvalidActiveXStateException whose text names that method.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AxZalraDor;
using Xunit;

namespace PAServidor.Tests.Part001
{
    public class AxVallezaIdAxTests
    {
        // As it runs here, the control is never attached, so every forwarding member throws
        // InvalidActiveXStateException naming itself.
        [Fact]
        public void SinControlCadaMiembroLanzaNombrandoseASiMismo()
        {
            using (AxVallezaIdAx lector = new AxVallezaIdAx())
            {
                // CreateControl must throw NotSupportedException, which leaves the wrapper without
                // a control for the calls below.
                Assert.Throws<NotSupportedException>(() => lector.CreateControl());
                MethodInfo[] miembros = typeof(AxVallezaIdAx).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name.StartsWith("VALLEZA")).ToArray();
                // This count fixes the wrapper's surface, so adding or removing a VALLEZA method
                // makes this line fail.
                Assert.Equal(42, miembros.Length);
                foreach (MethodInfo m in miembros)
                {
                    // Every parameter that is not a string gets a boxed int 0. A parameter type
                    // that cannot take it would make Invoke throw an argument error instead.
                    object[] argumentos = m.GetParameters().Select(p => p.ParameterType == typeof(string) ? (object)"" : 0).ToArray();
                    TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => m.Invoke(lector, argumentos));
                    Assert.IsType<AxHost.InvalidActiveXStateException>(ex.InnerException);
                    // The \b bounds stop a name from matching inside a longer method name.
                    Assert.Matches(@"\b" + m.Name + @"\b", ex.InnerException.ToString());
                }
            }
        }
    }
}
