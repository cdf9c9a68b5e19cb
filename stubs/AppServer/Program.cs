// Stand-in for the remote application server that KNmConhe talks to (not the real one): it hosts
// the project's own WCF contract IKNmConheWCF on net.tcp and answers every call from one
// in-memory SQLite database, created from datos.sql at start.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmConheBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmConheWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmConheWCF");
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmConheWCF
    {
        // one database for the process, shared by all sessions: every use holds its lock
        static readonly SqliteConnection Db = CreateDb();

        private string user;
        private string company;

        static SqliteConnection CreateDb()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")), db).ExecuteNonQuery();
            return db;
        }

        // the values are bound in order to the ? of the statement
        static SqliteCommand Sql(string sql, IEnumerable<object> values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, Db);
            foreach (object value in values)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            }
            return cmd;
        }

        static SqliteCommand Sql(string sql, params object[] values)
        {
            return Sql(sql, (IEnumerable<object>)values);
        }

        private void Check()
        {
            if (user == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        static string[] Columns(string provider)
        {
            using (SqliteDataReader reader = Sql("select * from " + provider + " limit 0").ExecuteReader())
            {
                return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            }
        }

        // a data packet: the rows as a DataTable named after the provider, XML with its schema, UTF-8 bytes
        static byte[] Packet(string provider, SqliteCommand cmd, int count, out int rows)
        {
            DataTable table = new DataTable(provider);
            rows = new SqliteDataAdapter(cmd).Fill(0, count < 0 ? 0 : count, table);
            MemoryStream stream = new MemoryStream();
            table.WriteXml(stream, XmlWriteMode.WriteSchema);
            return stream.ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            lock (Db)
            {
                using (SqliteDataReader reader = Sql("select cod_usua, nom_usua, tip_usua from usuarios where cod_usua = ? and clave = ?", pDataIN[0], pDataIN[1]).ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        pDataOUT = new object[0];
                        pStError = "Usuario o clave no válidos";
                        return 1;
                    }
                    pDataOUT = new object[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) };
                    pStError = "";
                    user = reader.GetString(0);
                    return 0;
                }
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            lock (Db)
            {
                if (Convert.ToInt32(Sql("select count(*) from empresas where cod_empr = ?", pDataIN[0]).ExecuteScalar()) == 0)
                {
                    throw new FaultException("Empresa no existe: " + pDataIN[0]);
                }
                company = (string)pDataIN[0];
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            lock (Db)
            {
                Sql("insert into salidas values (?, ?, ?, ?)", pStCodProg, user, company, DateTime.Now).ExecuteNonQuery();
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            lock (Db)
            {
                pDataOUT = pArrPrograma.Select(program => Sql("select path from programas where cod_prog = ?", program).ExecuteScalar())
                    .Select(path => path == null ? "" : (object)string.Join(" ", path, pStParams, pStTipUsua, pStCodUsua)).ToArray();
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            lock (Db)
            {
                return Convert.ToInt32(Sql("insert into rmt (cod_usua, cod_empr, datos) values (?, ?, ?); select last_insert_rowid()",
                    user, company, string.Join("|", pDataIN)).ExecuteScalar());
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            lock (Db)
            {
                try
                {
                    using (SqliteDataReader reader = Sql((string)pDataIN[0], pDataIN.Skip(1)).ExecuteReader())
                    {
                        List<object> rows = new List<object>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                        }
                        pDataOUT = reader.FieldCount > 0 ? rows.ToArray() : new object[] { reader.RecordsAffected };
                        pStError = "";
                        return 0;
                    }
                }
                catch (SqliteException ex)
                {
                    pDataOUT = new object[0];
                    pStError = ex.Message;
                    return 1;
                }
            }
        }

        public object AS_GetProviderNames()
        {
            Check();
            lock (Db)
            {
                List<string> names = new List<string>();
                using (SqliteDataReader reader = Sql("select name from sqlite_master where type = 'table' order by name").ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
                return string.Join(",", names);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            lock (Db)
            {
                // the client sends [""] when it has no params
                object[] values = Params.Length == 1 && "".Equals(Params[0]) ? new object[0] : Params;
                return Packet(ProviderName, Sql(CommandText == "" ? "select * from " + ProviderName : CommandText, values), Count, out RecsOut);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            lock (Db)
            {
                SqliteDataAdapter adapter = new SqliteDataAdapter("select * from " + ProviderName, Db) { ContinueUpdateOnError = true };
                new SqliteCommandBuilder(adapter);
                DataSet delta = new DataSet();
                adapter.FillSchema(delta, SchemaType.Source, ProviderName);
                delta.ReadXml(new MemoryStream((byte[])Delta), XmlReadMode.DiffGram);
                adapter.Update(delta, ProviderName);
                string[] errors = delta.Tables[ProviderName].GetErrors().Select(row => row.RowError).ToArray();
                ErrorCount = errors.Length;
                return errors.Length == 0 ? null : string.Join("\n", errors);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            lock (Db)
            {
                return string.Join(",", Columns(ProviderName));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            lock (Db)
            {
                return Packet(ProviderName, Sql("select * from " + ProviderName + " where " + Columns(ProviderName)[0] + " = ?", Row), -1, out _);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            lock (Db)
            {
                return Convert.ToInt32(Sql("select count(*) from " + ProviderName + " where " + Columns(ProviderName)[0]
                    + " in (" + string.Join(", ", Data.Select(value => "?")) + ")", Data).ExecuteScalar());
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            lock (Db)
            {
                Params = Sql(CommandText, Params == null ? new object[0] : new object[] { Params }).ExecuteNonQuery();
            }
        }
    }
}
