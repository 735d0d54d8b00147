/*
 * Drives one KSoPamal through a session as a COM client would. It sets the application server's
 * host and port from the first two arguments and logs in with the third. Only when login returns 0
 * does it go on to Generic, EjecutarSQL, a Midas AS_GetRecords and BuscarFechaServidor, printing
 * each result. Failures are caught as COMException, and the object is disposed whatever happens.
 */
using System;
using System.Runtime.InteropServices;
using KSoPamalBD;

namespace Example
{
    /// <summary>
    /// A COM client's part: Example host port user.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var cliente = new KSoPamal();
            // Both interface views are of the one object, so the Midas call below runs in the
            // session that ProgramLogin opens.
            IKSoPamal kSoPamal = cliente;
            Midas.IAppServer appServer = cliente;
            try
            {
                kSoPamal.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int ret = kSoPamal.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + ret + " [" + error + "]");
                if (ret != 0) return;
                Console.WriteLine("  " + string.Join(",", (object[])datos));
                ret = kSoPamal.Generic(new object[] { "uno", "dos" }, out datos);
                Console.WriteLine("Generic: " + ret + " " + string.Join(",", (object[])datos));
                ret = kSoPamal.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + ret + " " + string.Join(",", (object[])datos) + " [" + error + "]");
                int recsOut;
                object parametros = 5, ownerData = "";
                object registros = appServer.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + registros + " (" + recsOut + ")");
                Console.WriteLine("BuscarFechaServidor: " + kSoPamal.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                // Dispose closes the object's channel; the tests show that later calls on a
                // disposed object fail as COMException.
                cliente.Dispose();
            }
        }
    }
}
