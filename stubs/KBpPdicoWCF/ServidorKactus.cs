// Stand-in for the Kactus application server, which can't be had here: implements the contract
// IKBpPdicoWCF over net.tcp, one instance a session, every answer computed from the request and from
// what earlier requests stored in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;

using KBpPdicoBD.ServiceReference;

namespace KBpPdicoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKBpPdicoWCF
    {
        private static readonly object g_bloqueo = new object();
        private static readonly SortedDictionary<string, List<string>> g_proveedores = new SortedDictionary<string, List<string>>();
        private static readonly Dictionary<int, int[]> g_procesos = new Dictionary<int, int[]>();
        public static readonly List<string> Salidas = new List<string>();

        private bool g_sesionIniciada = false;
        private string g_empresa = "";
        private int g_sentencias = 0;

        #region Servidor
        /// <summary>Abre el servidor en net.tcp://localhost:pInPuerto/IKBpPdicoWCF.</summary>
        public static ServiceHost Abrir(int pInPuerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKBpPdicoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pInPuerto + "/IKBpPdicoWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus de prueba en net.tcp://localhost:" + args[0] + "/IKBpPdicoWCF; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        private void Atender(string pStOperacion, params object[] pArrDatos)
        {
            Console.WriteLine(pStOperacion + "(" + string.Join(", ", pArrDatos) + ")");
            if (!g_sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        private static List<string> Registros(string pStProveedor)
        {
            List<string> registros;
            if (!g_proveedores.TryGetValue(pStProveedor, out registros))
                throw new FaultException("Proveedor desconocido: " + pStProveedor);
            return registros;
        }
        #endregion

        #region MIDAS
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates", ProviderName);
            lock (g_bloqueo)
            {
                if (!g_proveedores.ContainsKey(ProviderName))
                    g_proveedores[ProviderName] = new List<string>();
                g_proveedores[ProviderName].AddRange(Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords", ProviderName, Count);
            lock (g_bloqueo)
            {
                List<string> registros = Registros(ProviderName);
                List<string> enviados = Count > 0 ? registros.Take(Count).ToList() : registros;
                RecsOut = enviados.Count;
                return Encoding.UTF8.GetBytes(string.Join("\n", enviados));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest", ProviderName, Data[0]);
            lock (g_bloqueo)
                return Registros(ProviderName).Count(r => r.Contains(Convert.ToString(Data[0])));
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            lock (g_bloqueo)
                return string.Join(",", g_proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams", ProviderName);
            lock (g_bloqueo)
                return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest", ProviderName, Row);
            lock (g_bloqueo)
                return Registros(ProviderName)[Convert.ToInt32(Row) - 1];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute", ProviderName, CommandText);
            lock (g_bloqueo)
                Registros(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }
        #endregion

        #region Metodos de la Interface
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + pDataIN[0] + ")");
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            g_sesionIniciada = true;
            pDataOUT = new object[] { pDataIN[0], DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic", pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas", pStCodProg);
            lock (g_bloqueo)
                Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Select(p => (object)(g_empresa + "\\" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa", pDataIN);
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL", pDataIN);
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            return ++g_sentencias;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Atender("Procesar", pDataIn);
            lock (g_bloqueo)
            {
                int id = g_procesos.Count + 1;
                g_procesos[id] = new int[] { 0, Convert.ToInt32(pDataIn[1]) };
                pDataOut = new object[] { id };
            }
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Atender("Progreso", pDataIn);
            pDataOut = null;
            pStError = "";
            int[] pasos;
            lock (g_bloqueo)
            {
                if (!g_procesos.TryGetValue(Convert.ToInt32(pDataIn[0]), out pasos))
                {
                    pStError = "Proceso desconocido: " + pDataIn[0];
                    return 1;
                }
                pasos[0] = Math.Min(pasos[0] + 1, pasos[1]);
                pDataOut = new object[] { pasos[0], pasos[1] };
            }
            return 0;
        }
        #endregion
    }
}
