// Stand-in for the installed HIL implementation, which drives real-time hardware that these
// machines lack: a port to one of the platforms that Platforms.xml beside this assembly lists,
// keeping the variables' values in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ASAM.HILAPI.Implementation.Common.Error;
using ASAM.HILAPI.Implementation.Common.ValueContainer;
using ASAM.HILAPI.Interfaces.Common.Capturing;
using ASAM.HILAPI.Interfaces.Common.Enum;
using ASAM.HILAPI.Interfaces.Common.ValueContainer;
using ASAM.HILAPI.Interfaces.MAPort;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;

namespace ASAM.HILAPI.torneTec.Implementation
{
    public enum ConnectionType { BUS = 1, NET = 2 }

    public class Capture : ICapture
    {
        public Capture(string task) { Task = task; }

        public string Task { get; }
    }

    public class MAPort : IMAPort
    {
        private readonly XElement platform;
        private readonly Dictionary<string, IBaseValue> values = new Dictionary<string, IBaseValue>();
        private bool closed;

        public MAPort(IDictionary<string, string> configuration)
        {
            string name;
            if (!configuration.TryGetValue("PlatformName", out name))
                throw Error("The configuration names no PlatformName");
            try
            {
                platform = Platform(name);
            }
            catch (HILAPIException e)
            {
                throw new InvalidOperationException("Could not open a port to <" + name + ">", e);
            }
            foreach (XElement variable in platform.Elements("Variable"))
            {
                string value = (string)variable.Attribute("Value");
                values[(string)variable.Attribute("Name")] = (string)variable.Attribute("DataType") == "eINT"
                    ? (IBaseValue)new IntValue(long.Parse(value, CultureInfo.InvariantCulture))
                    : new FloatValue(double.Parse(value, CultureInfo.InvariantCulture));
            }
        }

        internal static HILAPIException Error(string text)
        {
            return new HILAPIException(1, text, 1, text);
        }

        public static Dictionary<string, string> createConfigurationDict(string xmlPath)
        {
            return XDocument.Load(xmlPath).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        public static List<string> getAvailablePlatforms()
        {
            return Platforms().Select(p => (string)p.Attribute("Name")).ToList();
        }

        public static void getPlatformInformation(string platformIdentifier, out string applicationPath,
                                                  out DateTime applDate, out ConnectionType conType)
        {
            XElement found = Platform(platformIdentifier);
            applicationPath = (string)found.Attribute("ApplicationPath");
            applDate = (DateTime)found.Attribute("ApplicationDate");
            conType = (ConnectionType)Enum.Parse(typeof(ConnectionType), (string)found.Attribute("ConnectionType"));
        }

        private static IEnumerable<XElement> Platforms()
        {
            string directory = Path.GetDirectoryName(typeof(MAPort).Assembly.Location);
            return XDocument.Load(Path.Combine(directory, "Platforms.xml")).Root.Elements("Platform");
        }

        private static XElement Named(IEnumerable<XElement> elements, string kind, string name)
        {
            XElement found = elements.FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (found == null)
                throw Error("Unknown " + kind + " <" + name + ">");
            return found;
        }

        private static XElement Platform(string name)
        {
            return Named(Platforms(), "platform", name);
        }

        private void Open()
        {
            if (closed)
                throw Error("The port is closed");
        }

        private IList<string> Names(string kind)
        {
            Open();
            return platform.Elements(kind).Select(e => (string)e.Attribute("Name")).ToList();
        }

        private XElement Variable(string name)
        {
            Open();
            return Named(platform.Elements("Variable"), "variable", name);
        }

        public IList<string> TaskNames { get { return Names("Task"); } }

        public IList<string> VariableNames { get { return Names("Variable"); } }

        public DataType GetDataType(string variableName)
        {
            return (DataType)Enum.Parse(typeof(DataType), (string)Variable(variableName).Attribute("DataType"));
        }

        public bool IsReadable(string variableName)
        {
            return VariableNames.Contains(variableName);
        }

        public bool IsWritable(string variableName)
        {
            return (bool)Variable(variableName).Attribute("Writable");
        }

        public IBaseValue Read(string variableName)
        {
            Variable(variableName);
            return values[variableName];
        }

        public void Write(string variableName, IBaseValue value)
        {
            if (!IsWritable(variableName))
                throw Error("Variable <" + variableName + "> is read-only");
            if (value == null || value.GetType() != values[variableName].GetType())
                throw Error("The value does not fit the data type of <" + variableName + ">");
            values[variableName] = value;
        }

        public ICapture CreateCapture(string task)
        {
            Open();
            Named(platform.Elements("Task"), "task", task);
            return new Capture(task);
        }

        public ISignalGenerator CreateSignalGenerator()
        {
            Open();
            return new SignalGenerator();
        }

        public void Close()
        {
            closed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
