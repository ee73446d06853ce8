// Stand-in host: starts the stand-ins for the servers that PhoneHomeCapability talks to (the console's REST
// service, the vendor's servers, an SMTP server) on loopback, and runs a command beside them when one is given.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PhoneHomeStubs;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: PhoneHomeStubs HTTP-PORT SMTP-PORT CONSOLE-DATA.xml [COMMAND ARGS...]");
    return 2;
}

using (StubServers stubs = new StubServers(int.Parse(args[0]), int.Parse(args[1]), args[2]))
{
    Console.WriteLine($"stand-ins listening on 127.0.0.1:{args[0]} (HTTP) and 127.0.0.1:{args[1]} (SMTP)");
    if (args.Length == 3)
    {
        Thread.Sleep(Timeout.Infinite);
    }

    using (Process command = Process.Start(new ProcessStartInfo(args[3], args.Skip(4))))
    {
        command.WaitForExit();
        return command.ExitCode;
    }
}
