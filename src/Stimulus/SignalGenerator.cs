/*
 * Public stimulus types that forward calls to implementation objects created by AssemblyLoader
 * from the implementation assembly. SignalGenerator holds one implementation generator and mostly
 * delegates to it directly. Assignments, SetStimulusMemberApplication and the SignalDescriptionSet
 * getter use reflection instead. Load and Save pass the implementation the inner objects of the
 * archive reader and writer wrappers rather than the wrappers themselves. The two writer classes
 * differ only in the class name they request from the loader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using ASAM.HILAPI.torneTec.MAPort.Properties;
using ASAM.HILAPI.Implementation.Common.Error;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus.Enum;

using ASAM.HILAPI.Interfaces.Common.Signal;
using ASAM.HILAPI.torneTec.Common.Signal;

namespace ASAM.HILAPI.torneTec.MAPort.Stimulus
{
    /// <summary>
    /// internalSigGen is assigned only in the constructors, and both throw when it would be null.
    /// </summary>
    public class SignalGenerator : ISignalGenerator
    {
        #region METHODS

        public SignalGenerator()
        {
            try
            {
                // Creator matches the interface only by name, so the as cast is what checks the
                // real ISignalGenerator type; a null result is reported below as a HILAPIException
                // with code 1.
                internalSigGen = AssemblyLoader.Creator("SignalGenerator", "ISignalGenerator",
                Resources.SIGNAL_IMPL, Resources.SIGNAL_IMPL_VER) as ISignalGenerator;
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGen)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGenerator";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        /// <summary>
        /// Wraps an implementation that already exists; null is rejected with the same
        /// HILAPIException as a failed load.
        /// </summary>
        internal SignalGenerator(ISignalGenerator sigGen)
        {
            try
            {
                internalSigGen = sigGen;
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGen)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGenerator";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        #region DATAMEMBERS

        private ISignalGenerator internalSigGen;
        #endregion

        #region MEMBERLEVEL-PROPERTIES

        #region ASSIGNMENTS
        /// <summary>
        /// Assignments
        /// </summary>
        public Dictionary<string, string> Assignments
        {
            get
            {
                return this.internalSigGen.Assignments;
            }
            // Rewrites the implementation's Mapping property, which is found by reflection on its
            // runtime type: RemoveAll empties it, then Add runs once per pair. A null value only
            // clears it. The getter reads Assignments, not Mapping.
            set
            {
                PropertyInfo pInfoMapping = null;
                pInfoMapping = this.internalSigGen.GetType().GetProperty("Mapping");
                Trace.Assert(pInfoMapping != null, "Could not get < Mapping > - property");

                Dictionary<string, string> assignTmp = null;
                if (null != value)
                {
                    // The pairs are copied before RemoveAll runs, so the set to add stays fixed
                    // even if value shares storage with the mapping being cleared.
                    assignTmp = new Dictionary<string, string>(value);
                }

                MethodInfo mInfoRemove = pInfoMapping.PropertyType.GetMethod("RemoveAll");
                Trace.Assert(mInfoRemove != null, "Could not get < RemoveAll > - method");
                mInfoRemove.Invoke(pInfoMapping.GetValue(this.internalSigGen, null), null);

                if (null != value)
                {
                    MethodInfo mInfoAdd = pInfoMapping.PropertyType.GetMethod("Add");
                    Trace.Assert(mInfoAdd != null, "Could not get < Add > - method");
                    foreach (KeyValuePair<string, string> kvp in assignTmp)
                    {
                        // Mapping is read again for each pair, and Add receives the key and the
                        // value as two arguments.
                        mInfoAdd.Invoke(pInfoMapping.GetValue(this.internalSigGen, null), new object[] { kvp.Key, kvp.Value });
                    }
                }
            }
        }
        #endregion ASSIGNMENTS

        public void DestroyOnTarget()
        {
            this.internalSigGen.DestroyOnTarget();
        }

        #region ELAPSEDTIME
        /// <summary>
        /// ElapsedTime
        /// </summary>
        public double ElapsedTime
        {
            get
            {
                return this.internalSigGen.ElapsedTime;
            }
        }
        #endregion ELAPSEDTIME

        /// <summary>
        /// Only an archive reader wrapper is swapped for its inner implementation reader. Any other
        /// reader, including a SignalGeneratorSTIReader wrapper, is passed through unchanged.
        /// </summary>
        public void Load(ISignalGeneratorReader reader)
        {
            if (reader is SignalGeneratorSTZReader)
            {
                SignalGeneratorSTZReader specReader = reader as SignalGeneratorSTZReader;
                this.internalSigGen.Load(specReader.internalSigGenReader);
            }
            else
            {
                this.internalSigGen.Load(reader);
            }
        }

        public void LoadToTarget()
        {
            this.internalSigGen.LoadToTarget();
        }

        public void Pause()
        {
            this.internalSigGen.Pause();
        }

        /// <summary>
        /// Mirrors Load: only a SignalGeneratorSTZWriter is unwrapped; SignalGeneratorSTIWriter and
        /// other writers pass through as they are.
        /// </summary>
        public void Save(ISignalGeneratorWriter writer)
        {
            if (writer is SignalGeneratorSTZWriter)
            {
                SignalGeneratorSTZWriter specWriter = writer as SignalGeneratorSTZWriter;
                this.internalSigGen.Save(specWriter.internalSigGenWriter);
            }
            else
            {
                this.internalSigGen.Save(writer);
            }
        }

        #region SIGNALDESCRIPTIONSET
        /// <summary>
        /// SignalDescriptionSet
        /// </summary>
        public ISignalDescriptionSet SignalDescriptionSet
        {
            get
            {
                // Each read builds a new wrapper and uses reflection to store the implementation's
                // set in the wrapper's private internalSigDescSet field. Any failure, including a
                // missing field, becomes a SystemException with a fixed message, and the original
                // exception is dropped.
                SignalDescriptionSet sigDescSet = null;
                try
                {
                    sigDescSet = new SignalDescriptionSet();
                    ISignalDescriptionSet setTmp = this.internalSigGen.SignalDescriptionSet;
                    FieldInfo fInfo = sigDescSet.GetType().GetField("internalSigDescSet", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);
                    fInfo.SetValue(sigDescSet, setTmp);
                }
                catch (Exception)
                {
                    throw new SystemException("Could not get SignalDescriptionSet");
                }
                return sigDescSet;
            }
            set
            {
                // The value is passed on unchanged, so a wrapper taken from the getter reaches the
                // implementation as the wrapper, not its inner set.
                this.internalSigGen.SignalDescriptionSet = value;
            }
        }
        #endregion SIGNALDESCRIPTIONSET

        public void Start()
        {
            this.internalSigGen.Start();
        }

        #region STATE
        /// <summary>
        /// State
        /// </summary>
        public SignalGeneratorState State
        {
            get { return this.internalSigGen.State; }
        }
        #endregion STATE

        public void Stop()
        {
            this.internalSigGen.Stop();
        }
        #endregion MEMBERLEVEL-PROPERTIES
        #endregion METHODS

        /// <summary>
        /// Looks up a public method of this name on the implementation's runtime type and invokes
        /// it with the name as its only argument. Several overloads make GetMethod throw
        /// AmbiguousMatchException. Errors from the method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public void SetStimulusMemberApplication(string memberAppName)
        {
            MethodInfo setStimMemberAppMI = null;
            setStimMemberAppMI = this.internalSigGen.GetType().GetMethod("SetStimulusMemberApplication");
            if (null != setStimMemberAppMI)
            {
                setStimMemberAppMI.Invoke(this.internalSigGen, new object[] { memberAppName });
            }
            else
            {
                throw new SystemException("Could not get < SetStimulusMemberApplication > - method");
            }
        }
    }

    /// <summary>
    /// The file name goes to the implementation constructor, and FileName reads and writes the
    /// implementation's property directly.
    /// </summary>
    public class SignalGeneratorSTIWriter : ISignalGeneratorSTIWriter
    {
        #region DATAMEMBERS

        internal ISignalGeneratorSTIWriter internalSigGenWriter;

        #endregion DATAMEMBERS

        #region CONSTRUCTOR / DESTRUCTOR

        public SignalGeneratorSTIWriter(string fileName)
        {
            try
            {
                internalSigGenWriter =
                    AssemblyLoader.Creator("SignalGeneratorSTIWriter", "ISignalGeneratorSTIWriter",
                 Resources.SIGNAL_IMPL, Resources.SIGNAL_IMPL_VER, fileName) as ISignalGeneratorSTIWriter;
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGenWriter)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGeneratorSTIWriter";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        #endregion CONSTRUCTOR / DESTRUCTOR

        #region PROPERTIES

        public string FileName
        {
            get { return internalSigGenWriter.FileName; }
            set { internalSigGenWriter.FileName = value; }
        }

        #endregion PROPERTIES

        #region METHODS

        /// <summary>
        /// The generator is passed unchanged, so a public SignalGenerator reaches the
        /// implementation writer as the wrapper.
        /// </summary>
        public void Save(ISignalGenerator signalGenerator)
        {
            this.internalSigGenWriter.Save(signalGenerator);
        }

        #endregion METHODS
    }

    /// <summary>
    /// Requests the class SignalGeneratorSTZWriter but still requires ISignalGeneratorSTIWriter.
    /// SignalGenerator.Save reads the internal internalSigGenWriter and hands it, not this wrapper,
    /// to the implementation.
    /// </summary>
    public class SignalGeneratorSTZWriter : ISignalGeneratorSTIWriter
    {
        #region DATAMEMBERS

        internal ISignalGeneratorSTIWriter internalSigGenWriter;

        #endregion DATAMEMBERS

        #region CONSTRUCTOR / DESTRUCTOR

        public SignalGeneratorSTZWriter(string fileName)
        {
            try
            {
                internalSigGenWriter =
                    AssemblyLoader.Creator("SignalGeneratorSTZWriter", "ISignalGeneratorSTIWriter",
                 Resources.SIGNAL_IMPL, Resources.SIGNAL_IMPL_VER, fileName) as ISignalGeneratorSTIWriter;
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGenWriter)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGeneratorSTZWriter";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        #endregion CONSTRUCTOR / DESTRUCTOR

        #region PROPERTIES

        public string FileName
        {
            get { return internalSigGenWriter.FileName; }
            set { internalSigGenWriter.FileName = value; }
        }

        #endregion PROPERTIES

        #region METHODS

        public void Save(ISignalGenerator signalGenerator)
        {
            this.internalSigGenWriter.Save(signalGenerator);
        }

        #endregion METHODS
    }
}
