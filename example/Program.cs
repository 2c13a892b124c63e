/*
 * Connects to the application server named on the command line and logs in. It then picks company
 * 01, writes one record to provider Ejemplo and reads that provider back, runs one SQL statement
 * and prints the server's date. Every call goes through one KNmPaich, which the using block
 * disposes.
 */
using System;
using KNmPaichBD;

namespace Example
{
    /// <summary>
    /// Does a COM client's part: creates KNmPaich, logs in and calls the application server.
    /// Usage: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var paich = new KNmPaich())
            {
                paich.Set_Appserver(args[0], args[1]);
                // A result of 1 means the login was refused, so the program ends with exit code 1
                // before making any other call.
                if (paich.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                Console.WriteLine("Login data: " + string.Join(", ", (object[])datos));

                paich.AsignaEmpresa(new object[] { "01" });

                object owner = null;
                paich.AS_ApplyUpdates("Ejemplo", "registro de " + args[2], 0, out int errores, ref owner);
                object parametros = DBNull.Value;
                var registros = (object[])paich.AS_GetRecords("Ejemplo", -1, out int cuantos, 0, null, ref parametros, ref owner);
                Console.WriteLine("Records read back (" + cuantos + "): " + string.Join(", ", registros));

                // Like ProgramLogin, EjecutarSQL gives 0 or 1, but here the result is only printed
                // and not checked.
                int sql = paich.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out error);
                Console.WriteLine("SQL result " + sql + ": " + string.Join(", ", (object[])salida));

                Console.WriteLine("Server date: " + paich.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
