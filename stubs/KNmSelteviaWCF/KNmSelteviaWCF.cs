// Stand-in for the KNmSelteviaWCF application server, which is not part of this project:
// it serves the IKNmSelteviaWCF contract over net.tcp with sessions, keeps the Midas
// records in memory and answers each call from what it sends. Not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmSelteviaBD.ServiceReference;

namespace KNmSelteviaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmSelteviaServicio : IKNmSelteviaWCF
    {
        // Registros de cada proveedor, compartidos por todas las sesiones mientras corre el programa.
        static readonly Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        object[] login;

        static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? (valor ?? "null").ToString() : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }

        // Escribe la llamada con sus argumentos; fuera de una sesion iniciada, la rechaza.
        void Escribir(string operacion, bool requiereSesion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (requiereSesion && login == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Escribir("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            lock (registros)
            {
                List<object> lista;
                if (!registros.TryGetValue(ProviderName, out lista))
                {
                    registros[ProviderName] = lista = new List<object>();
                }
                var filas = Delta as object[];
                lista.AddRange(filas ?? new[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Escribir("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] filas;
            lock (registros)
            {
                List<object> lista;
                filas = registros.TryGetValue(ProviderName, out lista) ? lista.ToArray() : new object[0];
            }
            if (Count >= 0)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Escribir("AS_DataRequest", true, ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Escribir("AS_GetProviderNames", true);
            // El contrato no declara object[] para esta respuesta: los nombres van separados por comas.
            lock (registros)
            {
                return string.Join(",", registros.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Escribir("AS_GetParams", true, ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Escribir("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Escribir("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Escribir("ProgramLogin", false, (object) pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "El usuario es obligatorio";
                return 1;
            }
            login = pDataIN;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Escribir("Generic", true, (object) pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Escribir("BuscarFechaServidor", true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Escribir("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Escribir("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Escribir("GenerarRMT", true, (object) pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Escribir("AsignaEmpresa", true, (object) pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Escribir("EjecutarSQL", true, (object) pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    public static class Programa
    {
        // Abre el servicio en net.tcp://127.0.0.1:puerto/IKNmSelteviaWCF, el punto que arma ServiceWrapper.
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(KNmSelteviaServicio));
            OperationKnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmSelteviaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + puerto + "/" + typeof(IKNmSelteviaWCF).Name));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8731);
            Console.WriteLine("KNmSelteviaWCF escuchando en " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
