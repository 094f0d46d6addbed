// Does the desktop client's part: creates KNmCmaco (through COM on Windows), points it at the
// application server, logs in and asks for the server's date.
// Usage: Example.exe host:port service user password
using System;
using KNmCmacoBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmCmaco cmaco = new KNmCmaco();
            cmaco.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            int result = cmaco.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            if (result == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + result + " " + string.Join(", ", (object[])data));
            Console.WriteLine("BuscarFechaServidor: " + cmaco.BuscarFechaServidor());
            cmaco.Dispose();
            return 0;
        }
    }
}
