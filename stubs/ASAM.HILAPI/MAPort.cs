// Stand-in for the MAPort part of the ASAM HIL API assemblies, which no package registry serves:
// only the types and members that the MAPort layer calls.
using System.Collections.Generic;
using ASAM.HILAPI.Interfaces.Common.Capturing;
using ASAM.HILAPI.Interfaces.Common.Enum;
using ASAM.HILAPI.Interfaces.Common.Port;
using ASAM.HILAPI.Interfaces.Common.Signal;
using ASAM.HILAPI.Interfaces.Common.ValueContainer;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus.Enum;

namespace ASAM.HILAPI.Interfaces.MAPort
{
    public interface IMAPort : IPort
    {
        ICapture CreateCapture(string task);
        ISignalGenerator CreateSignalGenerator();
        DataType GetDataType(string variableName);
        bool IsReadable(string variableName);
        bool IsWritable(string variableName);
        IBaseValue Read(string variableName);
        void Write(string variableName, IBaseValue value);
        IList<string> TaskNames { get; }
        IList<string> VariableNames { get; }
    }
}

namespace ASAM.HILAPI.Interfaces.MAPort.Stimulus.Enum
{
    public enum SignalGeneratorState { eCONFIGURED, eDOWNLOADED, eRUNNING, ePAUSED, eSTOPPED }
}

namespace ASAM.HILAPI.Interfaces.MAPort.Stimulus
{
    public interface ISignalGenerator
    {
        Dictionary<string, string> Assignments { get; set; }
        void DestroyOnTarget();
        double ElapsedTime { get; }
        void Load(ISignalGeneratorReader reader);
        void LoadToTarget();
        void Pause();
        void Save(ISignalGeneratorWriter writer);
        ISignalDescriptionSet SignalDescriptionSet { get; set; }
        void Start();
        SignalGeneratorState State { get; }
        void Stop();
    }

    public interface ISignalGeneratorReader
    {
        void Load(out ISignalGenerator signalGenerator);
    }

    public interface ISignalGeneratorWriter
    {
        void Save(ISignalGenerator signalGenerator);
    }

    public interface ISignalGeneratorSTIReader : ISignalGeneratorReader
    {
        string FileName { get; set; }
    }

    public interface ISignalGeneratorSTIWriter : ISignalGeneratorWriter
    {
        string FileName { get; set; }
    }
}
