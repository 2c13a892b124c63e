using System;
using System.Reflection;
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
        /// <summary>
        /// Field initializers run before the constructor body, so the host is already open when
        /// Set_Appserver points the client at it.
        /// </summary>
        private ServiceHost host = AppServer.Abrir(Puerto);
        private readonly KNmPaich paich = new KNmPaich();
        private object owner;

        public KNmPaichTests()
        {
            paich.Set_Appserver("localhost", Puerto.ToString());
        }

        public void Dispose()
        {
            paich.Dispose();
            host.Close();
            // Demora is static, so without this reset the next test would inherit the 2000 ms
            // delay.
            AppServer.Demora = 0;
        }

        private int Login(string usuario, out object datos, out string error)
        {
            return paich.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        private void Login(string usuario)
        {
            Assert.Equal(0, Login(usuario, out object datos, out string error));
        }

        /// <summary>
        /// The server now answers after the client's call has timed out.
        /// </summary>
        private void ServidorLento()
        {
            var canal = (IContextChannel)typeof(KNmPaich).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(paich);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            AppServer.Demora = 2000;
        }

        private void ReiniciarServidor()
        {
            // The old host must close before the new one opens, because both listen on the same
            // port.
            host.Close();
            host = AppServer.Abrir(Puerto);
        }

        [Fact]
        public void LoginReturnsServerDataOrRefusal()
        {
            Assert.Equal(0, Login("ana", out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("Usuario vacio", error);
        }

        [Fact]
        public void ReadsProviderData()
        {
            Login("ana");
            paich.AS_ApplyUpdates("Lectura", "r1", 0, out int errores, ref owner);
            paich.AS_ApplyUpdates("Lectura", "r2", 0, out errores, ref owner);
            object parametros = new object[] { "p", 7 };
            var registros = paich.AS_GetRecords("Lectura", 1, out int cuantos, 0, "SELECT", ref parametros, ref owner);
            Assert.Equal(new object[] { "r1" }, registros);
            Assert.Equal(1, cuantos);
            Assert.Contains("Lectura", (object[])paich.AS_GetProviderNames());
            Assert.Equal(new object[] { "p", 7 }, paich.AS_GetParams("Lectura", ref owner));
            Assert.Equal("fila", paich.AS_RowRequest("Lectura", "fila", 0, ref owner));
            Assert.Equal(new object[] { "d" }, paich.AS_DataRequest("Lectura", new object[] { "d" }));
            Assert.Equal(new object[] { "" }, paich.AS_DataRequest("Lectura", DBNull.Value));
        }

        [Fact]
        public void WritesProviderData()
        {
            Login("ana");
            Assert.Equal(DBNull.Value, paich.AS_ApplyUpdates("Escritura", "nuevo", 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { "nuevo" }, paich.AS_GetRecords("Escritura", -1, out int cuantos, 0, "", ref parametros, ref owner));
            parametros = "x";
            paich.AS_Execute("Escritura", "UPDATE", ref parametros, ref owner);
            Assert.Equal("x", paich.AS_GetParams("Escritura", ref owner));
            ServidorLento();
            Assert.Throws<COMException>(() => paich.AS_ApplyUpdates("Lenta", "una vez", 0, out errores, ref owner));
            paich.Set_Appserver("localhost", Puerto.ToString());
            Login("ana");
            Assert.Equal(new object[] { "una vez" }, paich.AS_GetRecords("Lenta", -1, out cuantos, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void GetRecordsWrapsParamsAndCommandText()
        {
            Login("ana");
            paich.AS_ApplyUpdates("Reglas", "r", 0, out int errores, ref owner);
            object parametros = 5;
            paich.AS_GetRecords("Reglas", -1, out int cuantos, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { 5 }, paich.AS_GetParams("Reglas", ref owner));
            parametros = DBNull.Value;
            paich.AS_GetRecords("Reglas", -1, out cuantos, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { "" }, paich.AS_GetParams("Reglas", ref owner));
        }

        [Fact]
        public void GenericEchoesAndSendsDBNullAsEmptyString()
        {
            Login("ana");
            Assert.Equal(2, paich.Generic(new object[] { "a", 1 }, out object salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
            Assert.Equal(1, paich.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void ReturnsServerDate()
        {
            Login("ana");
            Assert.True(Math.Abs((paich.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void FindsProgramPathsAndRecordsExits()
        {
            Login("ana");
            paich.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "base", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "base/P1", "base/P2" }, rutas);
            paich.ActualizarSalidas("P9");
            // Contains is used rather than Equal because Salidas is static and keeps entries from
            // earlier tests.
            Assert.Contains("ana P9", AppServer.Salidas);
        }

        [Fact]
        public void GeneratesRmt()
        {
            Login("ana");
            Assert.Equal(3, paich.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ExecutesSqlForTheAssignedCompany()
        {
            Login("ana");
            paich.AsignaEmpresa(new object[] { "07" });
            Assert.Equal(0, paich.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out string error));
            Assert.Equal(new object[] { "07", "SELECT 1" }, salida);
            Assert.Equal(1, paich.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia SQL vacia", error);
            ServidorLento();
            // EjecutarSQL sleeps 2000 ms after its work, which passes the 1 s timeout that
            // ServidorLento set.
            Assert.Throws<COMException>(() => paich.EjecutarSQL(new object[] { "UPDATE" }, out salida, out error));
        }

        [Fact]
        public void ServerFaultsBecomeComExceptionsWithTheServerMessage()
        {
            Login("ana");
            object parametros = DBNull.Value;
            // The fault's own text reaches the client only because Abrir turns on
            // IncludeExceptionDetailInFaults.
            var desconocido = Assert.Throws<COMException>(() => paich.AS_GetRecords("Nadie", -1, out int cuantos, 0, "", ref parametros, ref owner));
            Assert.Equal("Proveedor desconocido: Nadie", desconocido.Message);
            var vacio = Assert.Throws<COMException>(() => paich.AS_Execute("Nadie", "", ref parametros, ref owner));
            Assert.Equal("Comando vacio para Nadie", vacio.Message);
        }

        [Fact]
        public void NonArrayIsComExceptionInsideTryAndInvalidCastOutside()
        {
            Login("ana");
            // A non-array argument is expected to surface as COMException from these two calls,
            // while AS_DataRequest lets the InvalidCastException through.
            Assert.Throws<COMException>(() => paich.GenerarRMT("x"));
            Assert.Throws<COMException>(() => paich.BuscarPathProgramaArreglo("x", "", "", "", out object rutas));
            Assert.Throws<InvalidCastException>(() => paich.AS_DataRequest("Lectura", "x"));
        }

        [Fact]
        public void ReconnectsAndReplaysTheLogin()
        {
            Login("ana");
            paich.AS_ApplyUpdates("Reconexion", "r", 0, out int errores, ref owner);
            // The restart drops the session, but the Reconexion records survive because Registros
            // is static in the process. The read therefore succeeds only if KNmPaich reconnects
            // and logs in again by itself.
            ReiniciarServidor();
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { "r" }, paich.AS_GetRecords("Reconexion", -1, out int cuantos, 0, "", ref parametros, ref owner));
            Assert.Equal(1, Login("", out object datos, out string error));
            ReiniciarServidor();
            var rechazo = Assert.Throws<COMException>(() => paich.AS_GetRecords("Reconexion", -1, out cuantos, 0, "", ref parametros, ref owner));
            Assert.Equal("Usuario vacio", rechazo.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login("ana");
            paich.Dispose();
            var cerrado = Assert.Throws<COMException>(() => paich.BuscarFechaServidor());
            // The test expects the COMException message to name ObjectDisposedException rather
            // than repeat it word for word.
            Assert.Contains("ObjectDisposedException", cerrado.Message);
        }
    }
}
