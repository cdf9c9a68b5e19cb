// Does the Delphi MIDAS client's part: Example HOST PORT USER PASSWORD [SQL]
using System;
using KNmConheBD;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            KNmConhe conhe = new KNmConhe();
            conhe.Set_Appserver(args[0], args[1]);
            object user;
            string message;
            // ProgramLogin answers 1 when the login fails and puts the reason in message, so the
            // program prints it and exits with code 1.
            if (conhe.ProgramLogin(new object[] { args[2], args[3] }, out user, out message) == 1)
            {
                Console.WriteLine(message);
                return 1;
            }
            Console.WriteLine("Server date: " + conhe.BuscarFechaServidor());
            string providers = (string)conhe.AS_GetProviderNames();
            Console.WriteLine("Providers: " + providers);
            // The names come joined by commas, so the first one is taken; an empty list splits
            // into one empty name.
            string provider = providers.Split(',')[0];
            int records;
            // DBNull.Value passes no parameters; the tests expect it to come back in parameters as
            // an empty string.
            object parameters = DBNull.Value, ownerData = null;
            conhe.AS_GetRecords(provider, -1, out records, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("Records of " + provider + ": " + records);
            if (args.Length > 4)
            {
                object rows;
                string error;
                if (conhe.EjecutarSQL(new object[] { args[4] }, out rows, out error) == 1)
                {
                    Console.WriteLine(error);
                }
                else
                {
                    foreach (object row in (object[])rows)
                    {
                        // Query rows arrive as object arrays and are joined with " | "; a
                        // statement without columns gives one bare count of affected rows, printed
                        // as it is.
                        Console.WriteLine(row is object[] ? string.Join(" | ", (object[])row) : row);
                    }
                }
            }
            conhe.Dispose();
            return 0;
        }
    }
}
