// Stand-in for the device: starts its web server. Settings: --port N, --version 0x........ (the
// version it starts with), --status CODE (a damaged device: every GET answers that status).
using System;
using System.Threading;

namespace Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            string version = null;
            int status = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--version":
                        version = args[i + 1];
                        break;
                    case "--status":
                        status = int.Parse(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: Device [--port N] [--version 0x........] [--status CODE]");
                        return;
                }
            }
            var device = new DeviceServer(port) { Status = status };
            device.Version = version ?? device.Version;
            device.Start();
            Console.WriteLine("Device stand-in on http://127.0.0.1:" + port + "/ with firmware " + device.Version
                + (device.Status != 0 ? ", status " + device.Status : ""));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
