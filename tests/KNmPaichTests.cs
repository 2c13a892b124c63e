using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPaichBD;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on one port and calls it through KNmPaich,
    /// as a COM client does.
    /// </summary>
    public class KNmPaichTests : IDisposable
    {
        private const int Puerto = 18097;
        private readonly ServiceHost host = AppServer.Abrir(Puerto);
        private readonly KNmPaich paich = new KNmPaich();

        public KNmPaichTests()
        {
            paich.Set_Appserver("localhost", Puerto.ToString());
        }

        public void Dispose()
        {
            paich.Dispose();
            host.Close();
        }

        private int Login(string usuario, out object datos, out string error)
        {
            return paich.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        [Fact]
        public void LoginReturnsServerDataOrRefusal()
        {
            Assert.Equal(0, Login("ana", out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("Usuario vacio", error);
        }
    }
}
