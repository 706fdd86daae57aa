// Starts the stand-in for a CRM 3.0 server (see CrmServer.cs): CrmServer.exe PORT [USER PASSWORD]
using System;
using System.Threading;

namespace CrmServerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string user = args.Length > 2 ? args[1] : null;
            new CrmServer(port, user, args.Length > 2 ? args[2] : null).Start();
            Console.WriteLine("CRM stand-in on http://127.0.0.1:" + port + "/" + (user == null ? " (no sign-in)" : " (Basic, user " + user + ")"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
