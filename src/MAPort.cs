/*
 * Wraps an IMAPort implementation that is loaded by reflection from an assembly in the
 * installation directory, and forwards most calls to it unchanged. The constructor obtains the
 * instance from AssemblyLoader.Creator, and the instance members then delegate to it.
 * CreateCapture and CreateSignalGenerator instead wrap the implementation's results in this
 * library's own Capture and SignalGenerator types. The static helpers load the implementation
 * assembly themselves, take its first exported type that implements an interface named IMAPort,
 * and invoke that type's static methods by name. The static fields maportType and maPortAssembly
 * are shared caches: whichever method runs first fills them, and later calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASAM.HILAPI.Interfaces.Common.Port;
using ASAM.HILAPI.Interfaces.MAPort;
using ASAM.HILAPI.torneTec.MAPort.Properties;
using ASAM.HILAPI.Interfaces.Common.ValueContainer;
using System.Reflection;
using ASAM.HILAPI.Interfaces.Common.Enum;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using ASAM.HILAPI.torneTec.MAPort.Stimulus;
using System.Configuration.Assemblies;
using System.Globalization;
using ASAM.HILAPI.Interfaces.Common.Capturing;
using System.Diagnostics;

namespace ASAM.HILAPI.torneTec.MAPort
{
    public class MAPort : IMAPort
    {
        /// <summary>
        /// The wrapped implementation. The constructor sets it once, and it is the target of
        /// Dispose and of every forwarding member.
        /// </summary>
        private IMAPort internalMAPort;
        /// <summary>
        /// The implementation type shared by all instances and static helpers. Dispose fills it
        /// from the instance's runtime type, and the static helpers fill it from a search of the
        /// loaded assembly. Once it is non-null, no method replaces it.
        /// </summary>
        private static Type maportType = null;
        /// <summary>
        /// The assembly loaded from maportAssemblyPath, either by createConfigurationDict or lazily
        /// by getPlatformInformation, and reused afterwards.
        /// </summary>
        private static Assembly maPortAssembly = null;

        /// <summary>
        /// Built once at type initialization by joining the installation directory, the resource
        /// name and ".dll" with no separator inserted. Any path separator must therefore already
        /// end the directory string.
        /// </summary>
        private static String maportAssemblyPath= AssemblyLoader.GetInstallationDirectory()+Resources.MAPORT_IMPL+".dll";


        /// <summary>
        /// The configuration dictionary goes straight to the loader, together with the
        /// implementation's assembly name and version taken from resources.
        /// </summary>
        public MAPort(IDictionary<string, string> configurationDict)
        {
            try
            {
                internalMAPort = (IMAPort)AssemblyLoader.Creator(    "MAPort"
                                                                    ,"IMAPort"
                                                                    ,Resources.MAPORT_IMPL
                                                                    ,Resources.MAPORT_IMPL_VER
                                                                    ,configurationDict);
            }
            catch (TargetInvocationException e)
            {
                // Creator already unwraps the implementation's own errors, which pass through
                // untouched; only a reflection wrapper that still arrives is unwrapped here,
                // though its stack trace restarts here.
                if (null != e.InnerException)
                {
                    throw e.InnerException;
                }
                throw e;
            }

        }

        /// <summary>
        /// Close is looked up by name on the cached maportType and invoked on the wrapped instance.
        /// The cached type is used whenever it is set, and the instance's own runtime type is used
        /// otherwise.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (null == maportType)
                {
                    maportType = this.internalMAPort.GetType();
                }

                if (null != maportType)
                {
                    MethodInfo method = null;
                    method = maportType.GetMethod("Close");
                    // Trace.Assert only reports the problem. If Close is missing, the Invoke below
                    // throws NullReferenceException, and the catch rethrows it as is because it
                    // has no inner exception.
                    Trace.Assert(method != null, "Could not get < Close > - method");
                    method.Invoke(this.internalMAPort, null);
                }
            }
            catch (Exception ex)
            {
                // Invoke reports an error thrown inside Close as a TargetInvocationException, so
                // the inner error is rethrown in its place.
                if (null != ex.InnerException)
                {
                    throw ex.InnerException;
                }
                throw ex;
            }
        } 

        /// <summary>
        /// Gets configuration dictionary from an xml path.
        /// </summary>
        public static Dictionary<string, string> createConfigurationDict(string xmlPath)
        {
            Dictionary<string, string> createdDict = null;
            Type implementationType = null;

            try
            {
                Type foundInterface = null;
                // Each call loads from the path again and overwrites the shared field that
                // getPlatformInformation later reuses.
                maPortAssembly = Assembly.LoadFrom(maportAssemblyPath);                

                if (null != maPortAssembly)
                {
                    foreach (Type type in maPortAssembly.GetExportedTypes())
                    {
                        // The lookup ignores case, and the first match ends the loop. If several
                        // exported types implement IMAPort, the order of GetExportedTypes decides
                        // which one is used.
                        foundInterface = type.GetInterface("IMAPort", true);

                        if (null != foundInterface)
                        {
                            implementationType = type;
                            break;
                        }
                    }
                }
                else
                {
                    throw new SystemException(string.Format("Could not load assembly <{0}>",maportAssemblyPath));
                }

                if (null != implementationType)
                {
                    MethodInfo method = null;
                    // The method is invoked below with a null target, so the implementation must
                    // declare it as a public static method that takes the XML path as its only
                    // argument.
                    method = implementationType.GetMethod("createConfigurationDict");
                    Trace.Assert(method != null, "Could not get < createConfigurationDict > - method");

                    object[] args = new object[1];
                    args[0] = xmlPath;

                    // A return value of any other type fails this cast with InvalidCastException,
                    // and that exception has no inner exception to unwrap.
                    createdDict = (Dictionary<string, string>)(method.Invoke(null, args));
                }
                else
                {
                    throw new SystemException(string.Format("Assembly <{0}> does not implement IMAPort-Interface"
                                                            , maportAssemblyPath));
                }
            }
            catch (Exception e)
            {
                // An error from inside the reflected call arrives wrapped in a
                // TargetInvocationException and is rethrown unwrapped.
                if (null != e.InnerException)
                {
                    throw e.InnerException;
                }
                throw e;
            }

            return createdDict;
        }

        public ICapture CreateCapture(string task)
        {
            Common.Capturing.Capture capt = new Common.Capturing.Capture();
            ICapture iCapt = null;

            // The implementation's capture is created outside the try, so its exceptions reach the
            // caller unchanged.
            iCapt = internalMAPort.CreateCapture(task);

            try
            {
                // The implementation capture is injected into the wrapper's private instance field
                // internalCapture. The field must be declared on Capture itself, not inherited,
                // because of DeclaredOnly.
                FieldInfo field = capt.GetType().GetField("internalCapture",
                                            BindingFlags.NonPublic |
                                            BindingFlags.Instance |
                                            BindingFlags.DeclaredOnly
                                        );
                field.SetValue(capt, iCapt);
            }
            catch (Exception)
            {
                // Any failure here, including a missing field (GetField returns null) or a type
                // mismatch in SetValue, becomes this SystemException, and the original detail is
                // lost.
                throw new SystemException("Could not create Capture");
            }
            return capt;
        }

        public ISignalGenerator CreateSignalGenerator()
        {
            // The implementation's generator is wrapped so that callers get this library's
            // SignalGenerator type.
            ISignalGenerator signalGenFrom_torneTec = internalMAPort.CreateSignalGenerator();
            return new SignalGenerator(signalGenFrom_torneTec);
        }

        /// <summary>
        /// This member and the ones below forward directly to the implementation with no checks of
        /// their own. Null names and unknown variables behave however the implementation decides.
        /// </summary>
        public DataType GetDataType(string variableName)
        {
            return this.internalMAPort.GetDataType(variableName);
        }

        public bool IsReadable(string variableName)
        {
            return this.internalMAPort.IsReadable(variableName);
        }

        public bool IsWritable(string variableName)
        {
            return this.internalMAPort.IsWritable(variableName);
        }

        public IBaseValue Read(string variableName)
        {
            return this.internalMAPort.Read(variableName);
        }

        public IList<string> TaskNames
        {
            get { return this.internalMAPort.TaskNames; }
        }

        public IList<string> VariableNames
        {
            get { return this.internalMAPort.VariableNames; }
        }

        public void Write(string variableName, IBaseValue value)
        {
            this.internalMAPort.Write(variableName, value);
        }

        /// <summary>
        /// Calls the MAPort-Implementation method to retrieve the platforms
        /// to connect to on the system where the plugin is installed
        /// </summary>
        public static List<String> getAvailablePlatforms()
        {
            try
            {
                Type foundInterface = null;

                // The strong-name load runs only while no type is cached. Once Dispose,
                // getPlatformInformation or an earlier call has set maportType, the block is
                // skipped.
                if (null == maportType)
                {

                    Assembly interfaceAssembly = null;

                    // The full assembly identity comes from resources: name, version, neutral
                    // culture and public key token. Assembly.Load must find an assembly with a
                    // matching identity, and CodeBase supplies the file location.
                    AssemblyName assName = new AssemblyName();

                    assName.CodeBase = maportAssemblyPath;

                    assName.Name = Resources.MAPORT_IMPL;
                    assName.Version = new Version(Resources.MAPORT_IMPL_VER);
                    assName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;

                    // An empty culture name gives the invariant culture, which marks the assembly
                    // as culture-neutral.
                    assName.CultureInfo = new CultureInfo(string.Empty);
                    assName.SetPublicKeyToken(new byte[]{0xF9,0x60,0x48,0x47,0xD8
                                                        ,0xAF,0xBF,0xBB});

                    interfaceAssembly = Assembly.Load(assName);

                    if (null != interfaceAssembly)
                    {
                        foreach (Type type in interfaceAssembly.GetExportedTypes())
                        {
                            foundInterface = type.GetInterface("IMAPort", true);

                            if (null != foundInterface)
                            {
                                maportType = type;
                                break;
                            }
                        }
                    }
                    else
                    {
                        throw new SystemException(string.Format("Could not load assembly <{0}>"
                                                                    ,maportAssemblyPath));
                    }
                }


                if (maportType != null)
                {

                    MethodInfo method = null;
                    // The method is invoked with no target and no arguments, so it must be public,
                    // static and parameterless.
                    method = maportType.GetMethod("getAvailablePlatforms");
                    Trace.Assert(method != null, "Could not get < getAvailablePlatforms > - method");

                    return (List<String>)(method.Invoke(null, null));
                    
                }
                else
                {
                    throw new SystemException(string.Format("Assembly <{0}> does not implement IMAPort-Interface"
                                                            , maportAssemblyPath));
                }
            }
            catch (Exception ex)
            {
                // An error thrown inside the implementation's method is rethrown without its
                // TargetInvocationException wrapper.
                if (null != ex.InnerException)
                {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }

        /// <summary>
        /// The implementation's static getPlatformInformation is called with an argument array, and
        /// the values that reflection writes back into that array become the out parameters. The
        /// fourth argument is an instance of the implementation assembly's own exported
        /// ConnectionType type, not of the enum declared in this file.
        /// </summary>
        public static void getPlatformInformation(string platformIdentifier,
                                                    out string applicationPath,
                                                    out DateTime applDate,
                                                    out ConnectionType conType)
        {
            try
            {
                Type foundInterface = null;

                // The type lookup is the same as in getAvailablePlatforms and fills the same
                // shared cache.
                if (null == maportType)
                {

                    Assembly interfaceAssembly = null;

                    AssemblyName assName = new AssemblyName();

                    assName.CodeBase = maportAssemblyPath;

                    assName.Name = Resources.MAPORT_IMPL;
                    assName.Version = new Version(Resources.MAPORT_IMPL_VER);
                    assName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;

                    assName.CultureInfo = new CultureInfo(string.Empty);
                    assName.SetPublicKeyToken(new byte[]{0xF9,0x60,0x48,0x47,0xD8
                                                        ,0xAF,0xBF,0xBB});

                    interfaceAssembly = Assembly.Load(assName);

                    if (null != interfaceAssembly)
                    {
                        foreach (Type type in interfaceAssembly.GetExportedTypes())
                        {
                            foundInterface = type.GetInterface("IMAPort", true);

                            if (null != foundInterface)
                            {
                                maportType = type;
                                break;
                            }
                        }
                    }
                    else
                    {
                        throw new SystemException(string.Format("Could not load assembly <{0}>"
                                                                    ,maportAssemblyPath));
                    }
                }

                if( null != maportType )
                {
                    Type instanceType = null;

                    // The ConnectionType search needs the assembly loaded by LoadFrom. If
                    // createConfigurationDict has already run, its assembly is reused.
                    if (null == maPortAssembly)
                    {
                        try
                        {
                            maPortAssembly = Assembly.LoadFrom(maportAssemblyPath);
                        }
                        catch(Exception ex)
                        {
                            throw ex;
                        }
                    }

                    if (null != maPortAssembly)
                    {
                        foreach (Type type in maPortAssembly.GetExportedTypes())
                        {
                            // The name comparison is exact and case-sensitive on the simple name,
                            // and the namespace is not checked.
                            if (type.Name == "ConnectionType")
                            {
                                instanceType = type;
                                break;
                            }
                        }
                    }

                    if (null == instanceType)
                    {
                        throw new SystemException(string.Format("Could not getPlatformInformation for Platform <{0}>\n"
                                                                + "Code: 1", platformIdentifier));
                    }

                    // For an enum type, this yields a boxed value of zero, which is only a
                    // placeholder for the implementation to overwrite.
                    object conT = Activator.CreateInstance(instanceType);

                    if (conT == null )
                    {
                        throw new SystemException(string.Format("Could not getPlatformInformation for Platform <{0}>\n"
                                                                + "Code: 2", platformIdentifier));
                    }

                    // The out parameters must be assigned on every normal path. These placeholder
                    // values also seed args[1] and args[2].
                    applDate = System.DateTime.Now;
                    applicationPath = "";

                    object[] args = new object[4];
                    args[0] = platformIdentifier;
                    args[1] = applicationPath;
                    args[2] = applDate;
                    args[3] = conT;

                    MethodInfo method = null;
                    method = maportType.GetMethod("getPlatformInformation");
                    Trace.Assert(method != null, "Could not get < getPlatformInformation > - method");
                    // Reflection copies out and ref results back into the args array, which is why
                    // the values are read from the array afterwards.
                    method.Invoke(null, args);


                    applicationPath = (string)args[1];
                    applDate = (DateTime)args[2];
                    // conType is assigned only after a successful Invoke. The boxed result is read
                    // back as this file's ConnectionType by its numeric value.
                    conType = (ConnectionType)args[3];
                        
                }
                else
                {
                    throw new SystemException(string.Format("Assembly <{0}> does not implement IMAPort-Interface"
                                                            , maportAssemblyPath));
                }
            }
            catch (Exception ex)
            {
                // Errors from the reflected call are rethrown without their
                // TargetInvocationException wrapper, as in the other static helpers.
                if (null != ex.InnerException)
                {
                    throw ex.InnerException;
                }
                throw ex;
            }
        }
    }

    /// <summary>
    /// The enum that getPlatformInformation's conType is read back into. Its explicit numbers are
    /// the values that callers receive.
    /// </summary>
    public enum ConnectionType { NET = 2, BUS = 1};
    public enum PlatformTypes { DS1005 = 3, DS1006 = 17, DS1401 = 0, SCALEXIO = 22 };
}
