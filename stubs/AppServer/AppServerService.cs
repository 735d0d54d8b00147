// Stand-in for the application server, which can't be had here. One instance per session: it
// keeps the user that ProgramLogin named, faults every other call until then, and answers each
// call from what it was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoPamalBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKSoPamalWCF
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        private static string Text(object value)
        {
            return value is object[] items ? string.Join("|", items) : Convert.ToString(value);
        }

        /// <summary>
        /// Writes the call's line, faults when the session has not logged in, and keeps the
        /// provider that an AS_* call names.
        /// </summary>
        private void Recibir(string operation, object argument)
        {
            Console.WriteLine(operation + " " + Text(argument));
            if (user == null)
                throw new FaultException("La sesión no ha hecho ProgramLogin");
            if (operation.StartsWith("AS_") && argument != null && !providers.Contains((string)argument))
                providers.Add((string)argument);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Text(pDataIN));
            string usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (usuario == "")
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = usuario;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName);
            RecsOut = Params.Length;
            return string.Join("|", new object[] { ProviderName, CommandText }.Concat(Params));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName);
            return Text(Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames", null);
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName);
            return Text(OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName);
            return Text(Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int ProcesarMatriz(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Recibir("ProcesarMatriz", pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }
}
