/*
 * Holds the name of a stimulus member application and hands it to a SignalGenerator through
 * Attach. The name starts as an empty string and can be set by the constructor or the property.
 */
using System;
using ASAM.HILAPI.Interfaces.Common.ValueContainer;
using ASAM.HILAPI.Interfaces.Common.Enum;

namespace ASAM.HILAPI.torneTec.MAPort.Stimulus
{
    public class SignalGeneratorConfiguration
    {
        private String stimulusMemberApplication = "";

        public SignalGeneratorConfiguration()
        {
        }

        public SignalGeneratorConfiguration(String memberAppName)
        {
            this.stimulusMemberApplication = memberAppName;
        }

        public String StimulusMemberApplication
        {
            get
            {
                return stimulusMemberApplication;
            }
            set
            {
                stimulusMemberApplication = value;
            }
        }

        /// <summary>
        /// Only the name current at call time is passed on. A later change to the property reaches
        /// the generator only if Attach is called again, and a null generator throws
        /// NullReferenceException.
        /// </summary>
        public void Attach(SignalGenerator signalGen)
        {
            signalGen.SetStimulusMemberApplication(stimulusMemberApplication);
        }

    }
}
