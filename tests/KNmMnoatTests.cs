/*
 * Drives KNmMnoat through xUnit against a server that ServerFixture hosts in this process on a
 * fixed port. Each test logs in, makes calls and checks what comes back. Some tests read the
 * result through EjecutarSQL, and others go through the Midas.IAppServer view of the same object.
 * One fixture is shared by every test in the class, and KactusService keeps its SQLite database in
 * a static field, so rows written by one test stay there for the others and also survive Restart.
 */
namespace KNmMnoatBD.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using KNmMnoatBD;
    using Xunit;

    /// <summary>
    /// xUnit creates this once for the test class and calls Dispose after its last test; the field
    /// initializer opens the host.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const int Port = 8531;

        public ServiceHost Host = KactusServer.Program.Open(Port);

        /// <summary>
        /// Closes the host and opens a new one on the same port. Sessions that are already open
        /// lose their per-session user and company, but the static database is kept.
        /// </summary>
        public void Restart()
        {
            Host.Close();
            Host = KactusServer.Program.Open(Port);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KNmMnoatTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public KNmMnoatTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Asserting a return of 0 makes a refused login fail the test at once; the caller disposes
        /// the object it gets back.
        /// </summary>
        private static KNmMnoat Login(string user, string password)
        {
            KNmMnoat kactus = new KNmMnoat();
            kactus.Set_Appserver("localhost:" + ServerFixture.Port, "KNmMnoatWCF");
            object data;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { user, password }, out data, out error));
            return kactus;
        }

        /// <summary>
        /// The first element is the SQL, and the rest bind in order to its ? marks. A query gives
        /// one object[] per row, and other statements give a one-element array with the count of
        /// rows changed.
        /// </summary>
        private static object[] Sql(KNmMnoat kactus, params object[] sqlAndArgs)
        {
            object rows;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(sqlAndArgs, out rows, out error));
            return (object[]) rows;
        }

        // A value that takes the server's database about a second to work out.
        private const string Slow = "(WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 3000000) SELECT max(x) FROM c)";

        // Makes the next call of kactus time out long before the server answers.
        private static void ShortTimeout(KNmMnoat kactus)
        {
            ((IContextChannel) typeof(KNmMnoat).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus)).OperationTimeout = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Packets are DataTable XML written with their schema, so ReadXml rebuilds both the
        /// columns and the rows.
        /// </summary>
        private static DataTable Read(object packet)
        {
            DataTable table = new DataTable();
            table.ReadXml(new StringReader((string) packet));
            return table;
        }

        [Fact]
        public void ProgramLoginAnswersKnownUserAndRefusesWrongPassword()
        {
            KNmMnoat kactus = new KNmMnoat();
            kactus.Set_Appserver("localhost:" + ServerFixture.Port, "KNmMnoatWCF");
            object data;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ADMIN", "kactus" }, out data, out error));
            // The row holds the user's code and type as selected in ProgramLogin.
            Assert.Equal(new object[] { "ADMIN", "A" }, data);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ADMIN", "wrong" }, out data, out error));
            Assert.Equal("Usuario o clave no validos", error);
            kactus.Dispose();
        }

        [Fact]
        public void SessionCallsReachTheServerWithTheSessionsData()
        {
            using (KNmMnoat kactus = Login("NOMINA", "nomina"))
            {
                // The company set here is stored by GenerarRMT together with the values joined by
                // ";", so {"2026", "12"} is stored as "2026;12"; the number returned is the new
                // rowid.
                kactus.AsignaEmpresa(new object[] { "EMP01" });
                int number = kactus.GenerarRMT(new object[] { "2026", "12" });
                Assert.Equal(new object[] { new object[] { "EMP01", "2026;12" } }, Sql(kactus, "SELECT company, data FROM rmt WHERE number = ?", number));

                kactus.ActualizarSalidas("KNmLiqui");
                // SQLite integers come back as long, hence 1L.
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(kactus, "SELECT count(*) FROM exits WHERE user_code = 'NOMINA' AND program = 'KNmLiqui'"));

                object paths;
                // The results keep the order of the input, and an unknown code gives null in its
                // place.
                kactus.BuscarPathProgramaArreglo(new object[] { "KNmMnoat", "NOEXISTE" }, "", "U", "NOMINA", out paths);
                Assert.Equal(new object[] { @"C:\Kactus\Nomina\KNmMnoat.exe", null }, paths);

                Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                object rows;
                // The return value is the row count, here matching the two rows checked below.
                Assert.Equal(2, kactus.Generic(new object[] { "SELECT code FROM programs WHERE path LIKE ? ORDER BY code", @"%\Nomina\%" }, out rows));
                Assert.Equal(new object[] { new object[] { "KNmLiqui" }, new object[] { "KNmMnoat" } }, rows);
            }
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheDatabasesMessage()
        {
            using (KNmMnoat kactus = Login("ADMIN", "kactus"))
            {
                Assert.Equal(new object[] { new object[] { "NOMINA", "U" } }, Sql(kactus, "SELECT code, type FROM users WHERE code = ?", "NOMINA"));
                object rows;
                string error;
                Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELEC code FROM users" }, out rows, out error));
                // A database error comes back as return value 1 with SQLite's message, not as an
                // exception.
                Assert.Contains("syntax error", error);

                ShortTimeout(kactus);
                // The client gives up after 100 ms and this surfaces as COMException. The server
                // still finishes the insert, which the next line confirms.
                Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "INSERT INTO exits (user_code, program) VALUES ('TIMEOUT', " + Slow + ")" }, out rows, out error));
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(kactus, "SELECT count(*) FROM exits WHERE user_code = 'TIMEOUT'"));
            }
        }

        [Fact]
        public void ProviderReadsThroughIAppServer()
        {
            using (KNmMnoat kactus = Login("ADMIN", "kactus"))
            {
                // KNmMnoat is used through the interface, as a Midas provider client would use it.
                Midas.IAppServer appServer = kactus;
                object owner = null;
                int recsOut;
                Assert.Equal("exits,programs,rmt,users", appServer.AS_GetProviderNames());

                object parameters = DBNull.Value;
                // With Count 1 only one row is kept. The test also expects DBNull parameters to
                // come back as "".
                Assert.Equal(1, Read(appServer.AS_GetRecords("programs", 1, out recsOut, 0, null, ref parameters, ref owner)).Rows.Count);
                Assert.Equal(1, recsOut);
                Assert.Equal("", parameters);

                parameters = "KGeEmpre";
                // Count -1 removes no rows, and the single parameter value binds to the one ?
                // mark.
                DataTable table = Read(appServer.AS_GetRecords("programs", -1, out recsOut, 0, "SELECT path FROM programs WHERE code = ?", ref parameters, ref owner));
                Assert.Equal(@"C:\Kactus\General\KGeEmpre.exe", table.Rows[0][0]);
                Assert.Equal(1, recsOut);

                Assert.Equal("code,path", appServer.AS_GetParams("programs", ref owner));
                Assert.Equal("KNmMnoat", Read(appServer.AS_RowRequest("programs", "KNmMnoat", 0, ref owner)).Rows[0]["code"]);
                // Counts rows whose first column is among the values: two of the three codes
                // exist, giving 2L, and DBNull gives 0L.
                Assert.Equal(2L, appServer.AS_DataRequest("programs", new object[] { "KNmMnoat", "KNmLiqui", "NOEXISTE" }));
                Assert.Equal(0L, appServer.AS_DataRequest("programs", DBNull.Value));
            }
        }

        [Fact]
        public void ProviderWritesThroughIAppServer()
        {
            using (KNmMnoat kactus = Login("ADMIN", "kactus"))
            {
                Midas.IAppServer appServer = kactus;
                // Each row of the delta becomes an INSERT OR REPLACE into the table named by the
                // provider, using the column names of the delta.
                DataTable delta = new DataTable("exits");
                delta.Columns.Add("user_code");
                delta.Columns.Add("program");
                delta.Rows.Add("DELTA", "KNmMnoat");
                StringWriter packet = new StringWriter();
                delta.WriteXml(packet, XmlWriteMode.WriteSchema);
                object owner = null;
                int errorCount;
                // When there are no errors, the test expects DBNull.Value back.
                Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("exits", packet.ToString(), 0, out errorCount, ref owner));
                Assert.Equal(0, errorCount);

                object parameters = "DELTA";
                int recsOut;
                DataTable table = Read(appServer.AS_GetRecords("exits", -1, out recsOut, 0, "SELECT program FROM exits WHERE user_code = ?", ref parameters, ref owner));
                Assert.Equal("KNmMnoat", table.Rows[0][0]);

                parameters = "DELTA";
                appServer.AS_Execute("exits", "DELETE FROM exits WHERE user_code = ?", ref parameters, ref owner);
                // AS_Execute reports the number of rows changed through owner; one DELETE row
                // gives 1.
                Assert.Equal(1, owner);

                using (KNmMnoat busy = Login("ADMIN", "kactus"))
                {
                    // busy's slow query holds the server's lock on the database, so the next
                    // update from kactus waits behind it longer than 100 ms and times out. The
                    // server applies that update afterwards, so after the DELETE above exactly one
                    // DELTA row is counted.
                    Task slow = Task.Run(() => Sql(busy, "SELECT " + Slow));
                    Thread.Sleep(200);
                    ShortTimeout(kactus);
                    Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("exits", packet.ToString(), 0, out errorCount, ref owner));
                    slow.Wait();
                }
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(kactus, "SELECT count(*) FROM exits WHERE user_code = 'DELTA'"));
            }
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsCOMException()
        {
            using (KNmMnoat kactus = Login("ADMIN", "kactus"))
            {
                object owner = null;
                COMException exception = Assert.Throws<COMException>(() => kactus.AS_GetParams("noexiste", ref owner));
                // The server fault text reaches the caller as the message of the COMException.
                Assert.Contains("no such table: noexiste", exception.Message);
            }
        }

        [Fact]
        public void ReconnectLogsInAgainWithTheSameData()
        {
            using (KNmMnoat admin = Login("ADMIN", "kactus"))
            {
                // This user is added through another session; because the database is static, the
                // user still exists after each Restart.
                Sql(admin, "INSERT INTO users VALUES ('TEMPORAL', 'temporal', 'U')");
            }
            KNmMnoat kactus = Login("TEMPORAL", "temporal");
            object parameters = DBNull.Value;
            object owner = null;
            int recsOut;

            server.Restart();
            // This call follows a restart, and the test expects KNmMnoat to log in again on its
            // own; recsOut 3 is the count of programs rows.
            kactus.AS_GetRecords("programs", -1, out recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(3, recsOut);

            server.Restart();
            Assert.Equal(new object[] { new object[] { "TEMPORAL" } }, Sql(kactus, "SELECT code FROM users WHERE code = 'TEMPORAL'"));

            Sql(kactus, "DELETE FROM users WHERE code = 'TEMPORAL'");
            // Once the user has been deleted, the automatic re-login is refused, and its error
            // text comes back as the message of the COMException.
            server.Restart();
            COMException exception = Assert.Throws<COMException>(() => kactus.AS_GetRecords("programs", -1, out recsOut, 0, "", ref parameters, ref owner));
            Assert.Equal("Usuario o clave no validos", exception.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmMnoat kactus = Login("ADMIN", "kactus");
            kactus.Dispose();
            // After Dispose, a call fails as COMException whose message names
            // ObjectDisposedException.
            COMException exception = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", exception.Message);
        }
    }
}
