// Stand-in for the common part of the ASAM HIL API assemblies, which no package registry serves:
// only the types and members that the MAPort layer and its callers use.
using System;
using ASAM.HILAPI.Interfaces.Common.ValueContainer;

namespace ASAM.HILAPI.Interfaces.Common.Port
{
    public interface IPort : IDisposable
    {
    }
}

namespace ASAM.HILAPI.Interfaces.Common.Enum
{
    public enum DataType { eFLOAT, eINT }
}

namespace ASAM.HILAPI.Interfaces.Common.ValueContainer
{
    public interface IBaseValue
    {
    }
}

namespace ASAM.HILAPI.Interfaces.Common.Capturing
{
    public interface ICapture
    {
    }
}

namespace ASAM.HILAPI.Interfaces.Common.Signal
{
    public interface ISignalDescriptionSet
    {
    }
}

namespace ASAM.HILAPI.Implementation.Common.Error
{
    public class HILAPIException : Exception
    {
        public HILAPIException(ulong code, string codeDescription, ulong vendorCode, string vendorCodeDescription)
            : base(codeDescription)
        {
        }
    }
}

namespace ASAM.HILAPI.Implementation.Common.ValueContainer
{
    public class FloatValue : IBaseValue
    {
        public FloatValue(double value) { Value = value; }

        public double Value { get; set; }
    }

    public class IntValue : IBaseValue
    {
        public IntValue(long value) { Value = value; }

        public long Value { get; set; }
    }
}
