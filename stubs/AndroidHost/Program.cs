// Starts the app under the host example; see Host.cs and the README.
using System;
using System.IO;
using WELVAVEX.Device;

namespace WELVAVEX.AndroidHost
{
    public static class Program
    {
        /// <summary>Options: --device TYPE (a CASSYTypes number, default 3), --box ARTICLE (on input A), --data FOLDER.</summary>
        public static int Main(string[] args)
        {
            int type = 3, box = 0;
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welvavex-androidhost");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--device": type = int.Parse(args[i + 1]); break;
                    case "--box": box = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                }
            }
            // What the app and the library print for themselves goes to standard error.
            TextWriter output = Console.Out;
            Console.SetOut(Console.Error);

            var device = new SimulatedDevice(type);
            device.SensorBoxes[0] = box;
            var host = new Host(device, data, output);
            host.Start();
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();
            while (true)
            {
                output.Write("> ");
                output.Flush();
                string line;
                while (!lines.TryTake(out line, 10))
                    host.Run(0);
                output.WriteLine(line);
                try
                {
                    if (!host.Execute(line))
                        break;
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + e.Message);
                }
                output.Flush();
            }
            output.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
