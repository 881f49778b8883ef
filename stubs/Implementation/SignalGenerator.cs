// Stand-in for the installed HIL implementation's stimulus part, which runs signals on real-time
// hardware that these machines lack: a signal generator that keeps its assignments and state, and
// STI files (XML of the assignments) and STZ files (the same XML as one entry of a zip archive).
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using ASAM.HILAPI.Interfaces.Common.Signal;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus.Enum;

namespace ASAM.HILAPI.torneTec.Implementation
{
    public class Mapping
    {
        private readonly SignalGenerator owner;

        internal Mapping(SignalGenerator owner) { this.owner = owner; }

        public void RemoveAll() { owner.Assignments.Clear(); }

        public void Add(string signal, string variable) { owner.Assignments.Add(signal, variable); }
    }

    public class SignalGenerator : ISignalGenerator
    {
        private readonly Stopwatch running = new Stopwatch();

        public SignalGenerator() { Mapping = new Mapping(this); }

        public Dictionary<string, string> Assignments { get; set; } = new Dictionary<string, string>();

        public Mapping Mapping { get; }

        public ISignalDescriptionSet SignalDescriptionSet { get; set; }

        public string StimulusMemberApplication { get; private set; }

        public SignalGeneratorState State { get; private set; }

        public double ElapsedTime { get { return running.Elapsed.TotalSeconds; } }

        public void SetStimulusMemberApplication(string memberAppName)
        {
            StimulusMemberApplication = memberAppName;
        }

        public void LoadToTarget()
        {
            State = SignalGeneratorState.eDOWNLOADED;
        }

        public void Start()
        {
            if (State == SignalGeneratorState.eCONFIGURED)
                throw MAPort.Error("The signal generator is not loaded to the target");
            if (State != SignalGeneratorState.ePAUSED)
                running.Reset();
            running.Start();
            State = SignalGeneratorState.eRUNNING;
        }

        public void Pause()
        {
            running.Stop();
            State = SignalGeneratorState.ePAUSED;
        }

        public void Stop()
        {
            running.Stop();
            State = SignalGeneratorState.eSTOPPED;
        }

        public void DestroyOnTarget()
        {
            running.Reset();
            State = SignalGeneratorState.eCONFIGURED;
        }

        public void Load(ISignalGeneratorReader reader)
        {
            ISignalGenerator loaded;
            reader.Load(out loaded);
            Assignments = new Dictionary<string, string>(loaded.Assignments);
        }

        public void Save(ISignalGeneratorWriter writer)
        {
            writer.Save(this);
        }
    }

    public class SignalGeneratorSTIWriter : ISignalGeneratorSTIWriter
    {
        public SignalGeneratorSTIWriter(string fileName) { FileName = fileName; }

        public string FileName { get; set; }

        public void Save(ISignalGenerator signalGenerator)
        {
            Write(new XElement("Assignments", signalGenerator.Assignments.Select(a =>
                new XElement("Assignment", new XAttribute("Signal", a.Key), new XAttribute("Variable", a.Value)))));
        }

        protected virtual void Write(XElement content)
        {
            content.Save(FileName);
        }
    }

    public class SignalGeneratorSTZWriter : SignalGeneratorSTIWriter
    {
        public SignalGeneratorSTZWriter(string fileName) : base(fileName) { }

        protected override void Write(XElement content)
        {
            using (ZipArchive archive = new ZipArchive(File.Create(FileName), ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry(Path.ChangeExtension(Path.GetFileName(FileName), ".sti")).Open())
                content.Save(entry);
        }
    }

    public class SignalGeneratorSTIReader : ISignalGeneratorSTIReader
    {
        public SignalGeneratorSTIReader(string fileName) { FileName = fileName; }

        public string FileName { get; set; }

        public void Load(out ISignalGenerator signalGenerator)
        {
            SignalGenerator loaded = new SignalGenerator();
            foreach (XElement assignment in Read().Elements("Assignment"))
                loaded.Assignments.Add((string)assignment.Attribute("Signal"), (string)assignment.Attribute("Variable"));
            signalGenerator = loaded;
        }

        protected virtual XElement Read()
        {
            return XElement.Load(FileName);
        }
    }

    public class SignalZIPReader : SignalGeneratorSTIReader
    {
        public SignalZIPReader(string fileName) : base(fileName) { }

        public string SchemaFilePath { get; set; }

        protected override XElement Read()
        {
            using (ZipArchive archive = new ZipArchive(File.OpenRead(FileName), ZipArchiveMode.Read))
            using (Stream entry = archive.Entries[0].Open())
                return XElement.Load(entry);
        }
    }
}
