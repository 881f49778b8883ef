/*
 * Runs the MAPort layer against the platforms of the installed platform list. It covers reading a
 * configuration XML into a dictionary, listing platforms and their information, listing tasks and
 * variables until the port is disposed, typed reads and writes, and the capture wrapper. It also
 * checks the path of errors: the HILAPIException reaches the caller as is, except from the
 * constructor, where an unknown platform becomes an InvalidOperationException. Port() opens
 * EngineRig for most tests, and Inner reads private fields by reflection so tests can look inside
 * wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ASAM.HILAPI.Implementation.Common.Error;
using ASAM.HILAPI.Implementation.Common.ValueContainer;
using ASAM.HILAPI.Interfaces.Common.Enum;
using ASAM.HILAPI.torneTec.MAPort.Stimulus;
using Xunit;

namespace ASAM.HILAPI.torneTec.MAPort.Tests
{
    public class MAPortTests
    {
        /// <summary>
        /// GetField with NonPublic and Instance finds only fields declared on the runtime type
        /// itself. An unknown name gives null, and GetValue on that null throws
        /// NullReferenceException.
        /// </summary>
        internal static object Inner(object wrapper, string field)
        {
            return wrapper.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
        }

        private static MAPort Port()
        {
            return new MAPort(new Dictionary<string, string> { { "PlatformName", "EngineRig" } });
        }

        [Fact]
        public void CreateConfigurationDictReadsTheXmlFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Config><PlatformName>BodyRig</PlatformName><Timeout>5</Timeout></Config>");
            Dictionary<string, string> config = MAPort.createConfigurationDict(file);
            // Each child element of the root becomes one entry, from local name to text, so
            // Timeout stays the string "5". Assert.Equal compares the dictionaries by content.
            Assert.Equal(new Dictionary<string, string> { { "PlatformName", "BodyRig" }, { "Timeout", "5" } }, config);
        }

        [Fact]
        public void GetAvailablePlatformsListsThePlatforms()
        {
            // The expected order is EngineRig then BodyRig, so the platform list must keep the
            // order of the platforms file.
            Assert.Equal(new[] { "EngineRig", "BodyRig" }, MAPort.getAvailablePlatforms());
        }

        [Fact]
        public void GetPlatformInformationMapsTheConnectionTypeByNumber()
        {
            string path;
            DateTime date;
            ConnectionType connection;
            MAPort.getPlatformInformation("EngineRig", out path, out date, out connection);
            Assert.Equal(@"Applications\EngineControl.sdf", path);
            Assert.Equal(new DateTime(2026, 3, 2, 8, 15, 0), date);
            // EngineRig is expected to report NET and BodyRig BUS.
            Assert.Equal(ConnectionType.NET, connection);
            MAPort.getPlatformInformation("BodyRig", out path, out date, out connection);
            Assert.Equal(ConnectionType.BUS, connection);
        }

        [Fact]
        public void PortListsTasksAndVariablesUntilDisposed()
        {
            MAPort port = Port();
            Assert.Equal(new[] { "HostService", "Periodic Task 1" }, port.TaskNames);
            // EngineRig is expected to have three variables.
            Assert.Equal(3, port.VariableNames.Count);
            port.Dispose();
            // The lambda returns the property, so xUnit uses its Func overload; after Dispose, the
            // getter is expected to throw HILAPIException.
            Assert.Throws<HILAPIException>(() => port.TaskNames);
        }

        [Fact]
        public void VariablesAreTypedAndWrittenValuesAreReadBack()
        {
            MAPort port = Port();
            Assert.Equal(DataType.eINT, port.GetDataType("Model Root/Engine/Gear"));
            Assert.True(port.IsReadable("Model Root/Engine/Temperature"));
            // Temperature is readable but read-only, so a Write to it would be refused.
            Assert.False(port.IsWritable("Model Root/Engine/Temperature"));
            port.Write("Model Root/Engine/Gear", new IntValue(3));
            // The IntValue 3 written above must come back unchanged from Read.
            Assert.Equal(3, ((IntValue)port.Read("Model Root/Engine/Gear")).Value);
        }

        [Fact]
        public void CreateCaptureWrapsTheImplementationsCapture()
        {
            object capture = Port().CreateCapture("HostService");
            Assert.IsType<Common.Capturing.Capture>(capture);
            // Reflection confirms that the wrapper's private internalCapture field was filled.
            Assert.NotNull(Inner(capture, "internalCapture"));
        }

        [Fact]
        public void ImplementationErrorsReachTheCallerUnwrapped()
        {
            string path;
            DateTime date;
            ConnectionType connection;
            Assert.Throws<HILAPIException>(() => MAPort.getPlatformInformation("NoRig", out path, out date, out connection));
            // Only the constructor wraps: its HILAPIException arrives as the InnerException of an
            // InvalidOperationException.
            Exception error = Assert.Throws<InvalidOperationException>(() => new MAPort(new Dictionary<string, string> { { "PlatformName", "NoRig" } }));
            Assert.IsType<HILAPIException>(error.InnerException);
            MAPort port = Port();
            Assert.Throws<HILAPIException>(() => port.Read("Model Root/NoVariable"));
            Assert.Throws<HILAPIException>(() => port.CreateCapture("NoTask"));
            // The generator was never loaded to the target, so Start must throw.
            Assert.Throws<HILAPIException>(() => port.CreateSignalGenerator().Start());
        }
    }
}
