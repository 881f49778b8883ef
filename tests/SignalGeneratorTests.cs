/*
 * Tests the signal generators of the MAPort layer. It covers where generators come from and their
 * first state, how the Assignments property handles replacement, self-assignment and null, and
 * saving and loading assignments as STI and STZ files. It also covers the state and elapsed-time
 * sequence from LoadToTarget through DestroyOnTarget. Reflection checks that the signal
 * description set comes back in its wrapper and that a configuration attaches its member
 * application to the generator's inner object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus.Enum;
using ASAM.HILAPI.torneTec.MAPort.Stimulus;
using Xunit;

namespace ASAM.HILAPI.torneTec.MAPort.Tests
{
    public class SignalGeneratorTests
    {
        /// <summary>
        /// Two assignments, each from a signal name to a variable path; every file and comparison
        /// test uses this pair.
        /// </summary>
        private static readonly Dictionary<string, string> Ramp = new Dictionary<string, string>
        {
            { "SpeedRamp", "Model Root/Engine/Speed" }, { "GearStep", "Model Root/Engine/Gear" }
        };

        private static string TempFile(string extension)
        {
            // A new GUID as the file name keeps the files of separate tests and runs from
            // colliding in the shared temp folder.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        [Fact]
        public void GeneratorsComeFromThePortOrStandAlone()
        {
            MAPort port = new MAPort(new Dictionary<string, string> { { "PlatformName", "BodyRig" } });
            Assert.IsType<SignalGenerator>(port.CreateSignalGenerator());
            // A generator made directly, without a port, starts in eCONFIGURED.
            Assert.Equal(SignalGeneratorState.eCONFIGURED, new SignalGenerator().State);
        }

        [Fact]
        public void AssignmentsAreReplacedEmptiedAndKept()
        {
            SignalGenerator generator = new SignalGenerator();
            generator.Assignments = Ramp;
            Assert.Equal(Ramp, generator.Assignments);
            // Assigning the property its own value must keep the two entries.
            generator.Assignments = generator.Assignments;
            Assert.Equal(Ramp, generator.Assignments);
            // Null is expected to leave an empty dictionary rather than null, so Assert.Empty can
            // enumerate it.
            generator.Assignments = null;
            Assert.Empty(generator.Assignments);
        }

        [Fact]
        public void AssignmentsAreSavedAndLoadedAsStiAndStz()
        {
            SignalGenerator generator = new SignalGenerator { Assignments = Ramp };
            string sti = TempFile(".sti"), stz = TempFile(".stz");
            generator.Save(new SignalGeneratorSTIWriter(sti));
            // The same assignments go both to a plain STI file and to an STZ archive, so each
            // reader can be checked against Ramp.
            generator.Save(new SignalGeneratorSTZWriter(stz));

            SignalGenerator fromSti = new SignalGenerator(), fromStz = new SignalGenerator();
            fromSti.Load(new SignalGeneratorSTIReader(sti));
            fromStz.Load(new SignalGeneratorSTZReader(stz));
            Assert.Equal(Ramp, fromSti.Assignments);
            Assert.Equal(Ramp, fromStz.Assignments);

            // This calls the reader directly, not through a generator, so read is the generator
            // the reader itself builds from the archive.
            SignalGeneratorSTZReader reader = new SignalGeneratorSTZReader(stz);
            ISignalGenerator read;
            reader.Load(out read);
            Assert.Equal(Ramp, read.Assignments);
            // SchemaFilePath is only set and read back here; nothing is loaded after it changes.
            reader.SchemaFilePath = "stimulus.xsd";
            Assert.Equal("stimulus.xsd", reader.SchemaFilePath);
        }

        [Fact]
        public void StateAndElapsedTimeFollowTheGenerator()
        {
            SignalGenerator generator = new SignalGenerator();
            generator.LoadToTarget();
            Assert.Equal(SignalGeneratorState.eDOWNLOADED, generator.State);
            generator.Start();
            Assert.Equal(SignalGeneratorState.eRUNNING, generator.State);
            // A 50 ms sleep against a 0.04 s threshold leaves 10 ms of slack for timer
            // granularity, since ElapsedTime counts seconds.
            Thread.Sleep(50);
            generator.Pause();
            Assert.Equal(SignalGeneratorState.ePAUSED, generator.State);
            // ElapsedTime is read after Pause, so the time spent running stays counted.
            Assert.True(generator.ElapsedTime >= 0.04);
            generator.Stop();
            Assert.Equal(SignalGeneratorState.eSTOPPED, generator.State);
            generator.DestroyOnTarget();
            Assert.Equal(SignalGeneratorState.eCONFIGURED, generator.State);
        }

        [Fact]
        public void SignalDescriptionSetIsHandedOutInTheWrapper()
        {
            SignalGenerator generator = new SignalGenerator();
            Common.Signal.SignalDescriptionSet set = new Common.Signal.SignalDescriptionSet();
            generator.SignalDescriptionSet = set;
            object wrapper = generator.SignalDescriptionSet;
            Assert.IsType<Common.Signal.SignalDescriptionSet>(wrapper);
            // The getter returns a wrapper whose private internalSigDescSet is the very object
            // that was assigned, not a copy.
            Assert.Same(set, MAPortTests.Inner(wrapper, "internalSigDescSet"));
        }

        [Fact]
        public void ConfigurationAttachesTheMemberApplication()
        {
            SignalGenerator generator = new SignalGenerator();
            // The generator's private internalSigGen object carries StimulusMemberApplication,
            // which is read through reflection after each Attach.
            object inner = MAPortTests.Inner(generator, "internalSigGen");
            Func<object> attached = () => inner.GetType().GetProperty("StimulusMemberApplication").GetValue(inner);
            new SignalGeneratorConfiguration().Attach(generator);
            // A configuration made without a name attaches the empty string; the named one below
            // attaches "Stimulus".
            Assert.Equal("", attached());
            new SignalGeneratorConfiguration("Stimulus").Attach(generator);
            Assert.Equal("Stimulus", attached());
        }
    }
}
