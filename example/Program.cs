// Does what a COM caller of KNmMnoatBD.KNmMnoat does: points it at the server, logs in,
// asks the server's date and, when sql is given, runs it.
namespace Example
{
    using System;
    using System.Linq;
    using KNmMnoatBD;

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Needs host:port, service, user and password, so four arguments at least; a fifth
            // one, if given, is run as sql.
            if (args.Length < 4)
            {
                Console.WriteLine("usage: mono Example.exe <host:port> <service> <user> <password> [sql]");
                return 2;
            }
            using (KNmMnoat kactus = new KNmMnoat())
            {
                object data;
                string error;
                kactus.Set_Appserver(args[0], args[1]);
                // A return other than 0 means the login failed, and error then holds the server's
                // reason; this path exits with code 1, and bad usage exits with 2.
                if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) != 0)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                Console.WriteLine("Logged in: " + Text(data));
                Console.WriteLine("Server date: " + kactus.BuscarFechaServidor());
                if (args.Length > 4)
                {
                    if (kactus.EjecutarSQL(new object[] { args[4] }, out data, out error) != 0)
                    {
                        Console.WriteLine("SQL error: " + error);
                        return 1;
                    }
                    // Each element is printed as one line; an element that is itself an object[]
                    // is printed with its values joined.
                    foreach (object row in (object[]) data)
                    {
                        Console.WriteLine(Text(row));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Recursive: {"ADMIN", "A"} gives "ADMIN | A", and an array nested inside a row is
        /// flattened with the same separator; a null value gives an empty string.
        /// </summary>
        private static string Text(object value)
        {
            return value is object[] ? string.Join(" | ", ((object[]) value).Select(Text)) : Convert.ToString(value);
        }
    }
}
