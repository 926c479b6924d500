/*
 * Logs in to an application server through KNmTipno with the host, port, user and password given
 * as the first four arguments, then prints the provider names and the server date. When a fifth
 * argument names a provider, it also prints that provider's records. Any further arguments are
 * each applied to that provider as one record before that. The exit code is 1 when login fails or
 * a COMException reaches Main, and 0 otherwise. The object is disposed in every case.
 */
using System;
using System.Runtime.InteropServices;
using KNmTipnoBD;

namespace Example
{
    /// <summary>
    /// Does what the COM client does: Example.exe HOST PORT USER PASSWORD [PROVIDER RECORD...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var tipno = new KNmTipno();
            try
            {
                tipno.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int login = tipno.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login);
                if (login != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                object ownerData = null;
                int errorCount;
                // Records start at the sixth argument, so nothing is applied with five arguments
                // or fewer. Each argument is one AS_ApplyUpdates call on the provider in args[4].
                for (int i = 5; i < args.Length; i++)
                    tipno.AS_ApplyUpdates(args[4], args[i], 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_GetProviderNames: " + tipno.AS_GetProviderNames());
                if (args.Length > 4)
                {
                    object parameters = DBNull.Value;
                    int recsOut;
                    // Count -1 asks for every record, as the tests show. DBNull parameters go to
                    // the server as one empty string.
                    object records = tipno.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parameters, ref ownerData);
                    Console.WriteLine("AS_GetRecords (RecsOut " + recsOut + "):\n" + records);
                }
                Console.WriteLine("BuscarFechaServidor: " + tipno.BuscarFechaServidor());
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                tipno.Dispose();
            }
        }
    }
}
