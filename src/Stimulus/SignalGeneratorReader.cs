/*
 * Public reader wrappers around implementation readers created from the implementation assembly.
 * SignalGeneratorSTIReader gets its reader from AssemblyLoader.Creator, which checks the
 * interface. SignalGeneratorSTZReader uses createSTZReader with the class name SignalZIPReader and
 * turns a null result into a HILAPIException. Both forward FileName and Load, and the archive
 * reader reaches SchemaFilePath by reflection.
 */
using ASAM.HILAPI.Implementation.Common.Error;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.torneTec.MAPort.Properties;
using System.Configuration.Assemblies;
using System.Reflection;
using System;

namespace ASAM.HILAPI.torneTec.MAPort.Stimulus
{
    public class SignalGeneratorSTIReader : ISignalGeneratorSTIReader
    {
        #region DATAMEMBERS

        internal ISignalGeneratorSTIReader internalSigGenReader;

        #endregion DATAMEMBERS

        #region CONSTRUCTOR / DESTRUCTOR

        public SignalGeneratorSTIReader(string fileName)
        {
            try
            {
                // Creator checks the interface only by name; the as cast checks the real type, and
                // a null from it is reported with code 1.
                internalSigGenReader = AssemblyLoader.Creator("SignalGeneratorSTIReader", "ISignalGeneratorSTIReader", Resources.SIGNAL_IMPL, Resources.SIGNAL_IMPL_VER, fileName) as ISignalGeneratorSTIReader;
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGenReader)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGeneratorSTIReader";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        #endregion CONSTRUCTOR / DESTRUCTOR

        #region PROPERTIES

        public string FileName
        {
            get { return internalSigGenReader.FileName; }
            set { internalSigGenReader.FileName = value; }
        }

        #endregion PROPERTIES

        #region METHODS

        /// <summary>
        /// The generator comes straight from the implementation reader and is not wrapped in the
        /// public SignalGenerator class.
        /// </summary>
        public void Load(out ISignalGenerator signalGenerator)
        {
            internalSigGenReader.Load(out signalGenerator);
        }

        #endregion METHODS
    }

    public class SignalGeneratorSTZReader : ISignalGeneratorSTIReader
    {
        #region DATAMEMBERS

        /// <summary>
        /// Read by SignalGenerator.Load, which gives this inner reader, not the wrapper, to the
        /// implementation.
        /// </summary>
        internal ISignalGeneratorSTIReader internalSigGenReader;

        #endregion DATAMEMBERS

        #region CONSTRUCTOR / DESTRUCTOR

        public SignalGeneratorSTZReader(string fileName)
        {
            try
            {

                // SignalZIPReader is matched by name among all types, with no interface check. A
                // missing class, or one that is not an ISignalGeneratorSTIReader, yields null,
                // which the check below reports.
                internalSigGenReader = AssemblyLoader.createSTZReader("SignalZIPReader", Resources.SIGNAL_IMPL, Resources.SIGNAL_IMPL_VER, fileName);
            }
            catch (HILAPIException h) { throw h; }

            if (null == internalSigGenReader)
            {
                ulong uCode = 1;
                string uRef = "Could not create SignalGeneratorSTZReader";
                throw new HILAPIException(uCode, uRef, uCode, uRef);
            }
        }

        #endregion CONSTRUCTOR / DESTRUCTOR

        #region PROPERTIES

        public string FileName
        {
            get { return internalSigGenReader.FileName; }
            set { internalSigGenReader.FileName = value; }
        }

        #endregion PROPERTIES

        #region METHODS

        public void Load(out ISignalGenerator signalGenerator)
        {
            internalSigGenReader.Load(out signalGenerator);
        }

        /// <summary>
        /// Resolved by reflection on the implementation reader's runtime type on every access.
        /// </summary>
        public string SchemaFilePath
        {
            get
            {
                return getSchemaFilePath(internalSigGenReader);
            }
            set
            {
                setSchemaFilePath(ref internalSigGenReader, value);
            }
        }

        /// <summary>
        /// PropertyInfo.SetValue wraps an exception from the property's setter in
        /// TargetInvocationException, which is unwrapped here. A missing property leaves schemaP
        /// null, and the resulting NullReferenceException, having no inner exception, is rethrown
        /// as it is.
        /// </summary>
        private static void setSchemaFilePath(ref ISignalGeneratorSTIReader theReader, string schemaFilePath)
        {
            try
            {
                PropertyInfo schemaP = null;
                schemaP = theReader.GetType().GetProperty("SchemaFilePath");
                schemaP.SetValue(theReader, schemaFilePath, null);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Same lookup and unwrapping as the setter; the cast needs the property value to be a
        /// string or null.
        /// </summary>
        private static string getSchemaFilePath(ISignalGeneratorSTIReader theReader)
        {
            string schemaFilePath = null;
            try
            {
                PropertyInfo schemaP = null;
                schemaP = theReader.GetType().GetProperty("SchemaFilePath");
                schemaFilePath = (string)schemaP.GetValue(theReader, null);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
            return schemaFilePath;
        }

        #endregion METHODS
    }

    /// <summary>
    /// Subclasses supply Load; internalSigGenReader is visible to them and to other types in this
    /// assembly.
    /// </summary>
    public abstract class SignalGeneratorReader : ISignalGeneratorReader
    {
        #region DATAMEMBERS

        internal ISignalGeneratorSTIReader internalSigGenReader;

        #endregion DATAMEMBERS

        #region METHODS

        public abstract void Load(out ISignalGenerator signalGenerator);

        #endregion METHODS
    }
}
