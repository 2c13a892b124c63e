// Stand-in for the application server behind IKNmPaichWCF, which is a whole server that can't be
// had here. Each answer is computed from the call's input; provider data lives in memory, shared by
// all sessions, and is lost when the process ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmPaichBD.ServiceReference;
using KactusDiscovery;

namespace StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmPaichWCF
    {
        private static readonly Dictionary<string, List<object>> Registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        /// <summary>
        /// One entry for each ActualizarSalidas call: the session's user and the program code.
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();

        /// <summary>
        /// Milliseconds that AS_ApplyUpdates and EjecutarSQL wait after their work, before they
        /// answer, as a slow server does.
        /// </summary>
        public static int Demora;

        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPaichWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmPaichWCF");
            ObjectArraySerializerBehavior.Apply(endpoint);
            // Mono sends a fault's own message only with the exception details.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha ingresado");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                    Registros[ProviderName] = new List<object>();
                Registros[ProviderName].Add(Delta);
            }
            Thread.Sleep(Demora);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            // The contract expects a string here.
            if (CommandText == null)
                throw new FaultException("CommandText no es un texto");
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                var registros = Registros[ProviderName];
                object[] resultado = (Count == -1 ? registros : registros.Take(Count)).ToArray();
                Parametros[ProviderName] = Params;
                RecsOut = resultado.Length;
                return resultado;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (Registros)
            {
                return Registros.Keys.ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            lock (Registros)
            {
                object valor;
                Parametros.TryGetValue(ProviderName, out valor);
                return valor;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("Comando vacio para " + ProviderName);
            lock (Registros)
            {
                Parametros[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacio";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            lock (Salidas)
            {
                Salidas.Add(usuario + " " + pStCodProg);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo => (object)(pStParams + "/" + codigo)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            string sentencia = Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = new object[] { empresa, sentencia };
            pStError = "";
            Thread.Sleep(Demora);
            return 0;
        }
    }
}
