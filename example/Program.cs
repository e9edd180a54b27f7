/*
 * Logs in to the application server named by the first two arguments, using the next two as user
 * and password, then runs the SQL with any further arguments as its values and prints each row
 * tab-separated. A login result of 1 prints the error and exits with 1.
 */
using System;
using System.Linq;
using KNmPasupBD;

namespace Example
{
    /// <summary>
    /// Does the host program's part: Example.exe HOST PORT USER PASSWORD SQL [VALUE…]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var pasup = new KNmPasup())
            {
                pasup.Set_Appserver(args[0], args[1]);
                object data_out;
                string txtError;
                if (pasup.ProgramLogin(new object[] { args[2], args[3] }, out data_out, out txtError) == 1)
                {
                    Console.WriteLine(txtError);
                    return 1;
                }
                object rows;
                // The SQL text stays first in the array and its values follow, which is the order
                // EjecutarSQL reads them in.
                pasup.EjecutarSQL(args.Skip(4).ToArray<object>(), out rows, out txtError);
                foreach (object[] row in (object[])rows)
                {
                    Console.WriteLine(string.Join("\t", row));
                }
            }
            return 0;
        }
    }
}
