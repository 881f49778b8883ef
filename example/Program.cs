/*
 * Lists every available platform with its application path, date and connection type. It then
 * opens a port from the configuration XML whose path is the first argument, prints the port's task
 * and variable names, writes a speed value and reads it back, and creates a capture on the first
 * task. Next it saves a signal generator's assignment to an STI file in the temp folder and loads
 * that file into a fresh generator. That generator is stepped through LoadToTarget, Start and Stop
 * with its state printed after each step, and the port is disposed last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ASAM.HILAPI.Implementation.Common.ValueContainer;
using ASAM.HILAPI.torneTec.MAPort;
using ASAM.HILAPI.torneTec.MAPort.Stimulus;

namespace Example
{
    /// <summary>
    /// Runs each job of the MAPort layer once on the platform that the configuration XML names.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (string platform in MAPort.getAvailablePlatforms())
            {
                string applicationPath;
                DateTime applicationDate;
                ConnectionType connection;
                MAPort.getPlatformInformation(platform, out applicationPath, out applicationDate, out connection);
                // The "s" format prints the date in the sortable pattern, year-month-day, then T,
                // then hour:minute:second.
                Console.WriteLine("Platform {0}: {1}, {2:s}, {3}", platform, applicationPath, applicationDate, connection);
            }

            // Without a command-line argument, args[0] throws IndexOutOfRangeException here, after
            // the platform list is printed but before any port opens.
            MAPort port = new MAPort(MAPort.createConfigurationDict(args[0]));
            Console.WriteLine("Tasks: " + string.Join(", ", port.TaskNames));
            Console.WriteLine("Variables: " + string.Join(", ", port.VariableNames));

            string speed = "Model Root/Engine/Speed";
            port.Write(speed, new FloatValue(1500.25));
            // The cast assumes Read returns a FloatValue, as written on the line above; any other
            // value type throws InvalidCastException.
            Console.WriteLine("Read {0} = {1}", speed, ((FloatValue)port.Read(speed)).Value);
            // A port with no tasks makes TaskNames[0] throw before the capture is created.
            Console.WriteLine("Capture on {0}: {1}", port.TaskNames[0], port.CreateCapture(port.TaskNames[0]));

            // The cast throws InvalidCastException if the port hands out a generator of another
            // type.
            SignalGenerator generator = (SignalGenerator)port.CreateSignalGenerator();
            generator.Assignments = new Dictionary<string, string> { { "SpeedRamp", speed } };
            // The name is fixed, so every run uses the same path in the temp folder.
            string stiFile = Path.Combine(Path.GetTempPath(), "MAPortExample.sti");
            generator.Save(new SignalGeneratorSTIWriter(stiFile));
            Console.WriteLine("Saved assignments to " + stiFile);

            // This generator is fresh rather than one from the port, so the assignments printed
            // below come only from the file.
            SignalGenerator loaded = new SignalGenerator();
            loaded.Load(new SignalGeneratorSTIReader(stiFile));
            foreach (KeyValuePair<string, string> assignment in loaded.Assignments)
            {
                Console.WriteLine("Loaded assignment {0} -> {1}", assignment.Key, assignment.Value);
            }
            // LoadToTarget must come before Start: the port tests expect Start on a generator that
            // was never loaded to throw HILAPIException.
            loaded.LoadToTarget();
            Console.WriteLine("State after LoadToTarget: " + loaded.State);
            loaded.Start();
            Console.WriteLine("State after Start: " + loaded.State);
            loaded.Stop();
            Console.WriteLine("State after Stop: " + loaded.State);

            port.Dispose();
            Console.WriteLine("Port disposed");
        }
    }
}
