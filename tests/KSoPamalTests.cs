using System;
using System.Runtime.InteropServices;
using KSoPamalBD;
using Xunit;

namespace KSoPamalBD.Tests
{
    public class KSoPamalTests
    {
        [Fact]
        public void CallBeforeSetAppserverEndsInComException()
        {
            IKSoPamal client = new KSoPamal();
            var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.StartsWith("System.NullReferenceException", ex.Message);
        }
    }
}
