// Stand-in for the remote application server, which can't be had here: it serves IKNmPasupWCF
// over NetTcp from one in-memory SQLite database, and answers the other calls from what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPasupBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPasupServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession)]
    public class Program : IKNmPasupWCF
    {
        private static SqliteConnection database;
        private static string g_user;
        private static string g_password;
        private bool logueado;

        public static void Main(string[] args)
        {
            ServiceHost serviceHost = Start(args[0], args[1], args[2], args[3]);
            Console.WriteLine("KNmPasupServer listens on " + serviceHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at the address ServiceWrapper builds from (host, port); user and
        /// password are the only ones ProgramLogin accepts.
        /// </summary>
        public static ServiceHost Start(string host, string port, string user, string password)
        {
            g_user = user;
            g_password = password;
            if (database == null)
            {
                database = new SqliteConnection("Data Source=:memory:");
                database.Open();
            }
            var serviceHost = new ServiceHost(typeof(Program));
            var endpoint = serviceHost.AddServiceEndpoint(typeof(IKNmPasupWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/" + typeof(IKNmPasupWCF).Name);
            KnownArraysBehavior.Apply(endpoint.Contract);
            serviceHost.Open();
            return serviceHost;
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a session that has logged in.
        /// </summary>
        private void Check()
        {
            if (!logueado)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
        }

        /// <summary>
        /// Runs sql with values as its parameters and returns the rows, each an object[].
        /// </summary>
        private object[] Run(string sql, object[] values)
        {
            Check();
            lock (database)
            {
                using (var command = new SqliteCommand(sql, database))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    var rows = new List<object>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            foreach (object[] row in (object[])Delta)
            {
                Run("INSERT INTO \"" + ProviderName + "\" VALUES (" + string.Join(", ", Array.ConvertAll(row, v => "?")) + ")", row);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = CommandText == "" ? Run("SELECT * FROM \"" + ProviderName + "\"", new object[0]) : Run(CommandText, Params);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return Array.ConvertAll(Run("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]), row => ((object[])row)[0]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Run(CommandText, (object[])Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            logueado = (string)pDataIN[0] == g_user && (string)pDataIN[1] == g_password;
            pDataOUT = logueado ? new object[] { g_user } : new object[0];
            pStError = logueado ? "" : "Usuario o contraseña incorrectos";
            return logueado ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            Console.WriteLine("AsignaEmpresa: " + string.Join(", ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
            pStError = "";
            return 0;
        }
    }
}
