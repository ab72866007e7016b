// Stand-in for the Kactus application server, which can't be had here: each operation of
// IKNmMnoatWCF in its plainest form, over an in-memory SQLite database made from kactus.sql.
namespace KactusServer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using Mono.Data.Sqlite;
    using KNmMnoatBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusService : IKNmMnoatWCF
    {
        private static readonly SqliteConnection Database = OpenDatabase();

        private string user;

        private string company;

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (StreamReader script = new StreamReader(typeof(KactusService).Assembly.GetManifestResourceStream("kactus.sql")))
            using (SqliteCommand command = new SqliteCommand(script.ReadToEnd(), connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        // Runs sql with args bound in order to its ? marks: the rows of a query, or null and the rows changed.
        private static DataTable Run(string sql, IEnumerable<object> args, out int changed)
        {
            lock (Database)
            {
                using (SqliteCommand command = new SqliteCommand(sql, Database))
                {
                    foreach (object arg in args)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = arg });
                    }
                    try
                    {
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            changed = reader.RecordsAffected;
                            if (reader.FieldCount == 0)
                            {
                                return null;
                            }
                            DataTable table = new DataTable("rows");
                            table.Load(reader);
                            return table;
                        }
                    }
                    catch (SqliteException exception)
                    {
                        throw new FaultException(exception.Message);
                    }
                }
            }
        }

        private static DataTable Query(string sql, params object[] args)
        {
            int changed;
            return Run(sql, args, out changed);
        }

        private static object[] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => (object) row.ItemArray.Select(value => value is DBNull ? null : value).ToArray()).ToArray();
        }

        private static string Packet(DataTable table, string provider)
        {
            table.TableName = provider;
            StringWriter writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        private static DataColumnCollection Columns(string provider)
        {
            return Query("SELECT * FROM " + provider + " LIMIT 0").Columns;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable found = Query("SELECT code, type FROM users WHERE code = ? AND password = ?", pDataIN[0], pDataIN[1]);
            if (found.Rows.Count == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = (string) found.Rows[0][0];
            pDataOUT = (object[]) Rows(found)[0];
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO exits (user_code, program, exit_time) VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => Query("SELECT path FROM programs WHERE code = ?", code).Rows.Cast<DataRow>().Select(row => row[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Query("INSERT INTO rmt (company, data) VALUES (?, ?); SELECT last_insert_rowid()", company, string.Join(";", pDataIN)).Rows[0][0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Rows(Query((string) pDataIN[0], pDataIN.Skip(1).ToArray()));
            return pDataOUT.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                int changed;
                DataTable rows = Run((string) pDataIN[0], pDataIN.Skip(1), out changed);
                pDataOUT = rows == null ? new object[] { changed } : Rows(rows);
                return 0;
            }
            catch (FaultException exception)
            {
                pDataOUT = null;
                pStError = exception.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Rows.Cast<DataRow>().Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable table = CommandText == "" ? Query("SELECT * FROM " + ProviderName) : Query(CommandText, Params);
            while (Count >= 0 && table.Rows.Count > Count)
            {
                table.Rows.RemoveAt(Count);
            }
            RecsOut = table.Rows.Count;
            return Packet(table, ProviderName);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader((string) Delta));
            string columns = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            string marks = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(column => "?"));
            List<string> errors = new List<string>();
            foreach (DataRow row in delta.Rows)
            {
                try
                {
                    Query("INSERT OR REPLACE INTO " + ProviderName + " (" + columns + ") VALUES (" + marks + ")", row.ItemArray);
                }
                catch (FaultException exception)
                {
                    errors.Add(exception.Message);
                }
            }
            ErrorCount = errors.Count;
            return ErrorCount == 0 ? null : string.Join(Environment.NewLine, errors);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columns(ProviderName).Cast<DataColumn>().Select(column => column.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Query("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0].ColumnName + " = ?", Row), ProviderName);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string marks = string.Join(", ", Data.Select(value => "?"));
            return Query("SELECT count(*) FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0].ColumnName + " IN (" + marks + ")", Data).Rows[0][0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int changed;
            Run(CommandText, Params == null ? new object[0] : new object[] { Params }, out changed);
            OwnerData = changed;
        }
    }
}
