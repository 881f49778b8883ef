/*
 * Finds the installation directory through the session manager and creates objects from a
 * strong-named implementation assembly in its Main\bin folder. Each factory first calls
 * GetInstallationDirectory, then loads the assembly by full name (name, version, neutral culture,
 * fixed public key token), with the DLL path as code base. The three Creator overloads accept only
 * an exported type whose name matches ignoring case and which implements the named interface, and
 * they differ only in the constructor arguments. createSTZReader searches all types with no
 * interface check and returns null instead of throwing when nothing fits. Exceptions from
 * constructors are unwrapped, so callers see the original error.
 */
using ASAM.HILAPI.torneTec.MAPort.Properties;
using ASAM.HILAPI.Interfaces.MAPort.Stimulus;
using global::torneTec.SessionManager;
using global::torneTec.SessionManagerInterfaces;
using System;
using System.Collections.Generic;
using System.Configuration.Assemblies;
using System.Globalization;
using System.Reflection;

namespace ASAM.HILAPI.torneTec.MAPort
{
    /// <summary>
    /// Holds no state; every method is static, and each factory call repeats the installation
    /// lookup.
    /// </summary>
    class AssemblyLoader
    {
        #region MEMBERLEVEL-METHODS

        /// <summary>
        /// Creates the named class, passing fileName as its single constructor argument. For
        /// example, className "reader" with interfaceString "IReader" accepts an exported type
        /// named Reader that implements IReader, and it skips an exported Reader that does not.
        /// When no exported type passes both tests, it throws a SystemException naming the path and
        /// the interface.
        /// </summary>
        public static object Creator(string className, string interfaceString, string assemblyStr, string versionStr, string fileName)
        {
            string installationDir = GetInstallationDirectory();
            // The installation directory already ends with a backslash, so the name is appended
            // directly; with root R the DLL looked for is R\Main\bin\<assemblyStr>.dll.
            string path = installationDir + assemblyStr;
            Object theInstance = null;

            try
            {
                Type type = null;
                Type classType = null;
                Assembly assembly = null;
                AssemblyName assemblyName = new AssemblyName();

                assemblyName.CodeBase = path + ".dll";
                assemblyName.Name = assemblyStr;
                assemblyName.Version = new Version(versionStr);
                assemblyName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;
                // An empty culture name gives the invariant culture, which marks the requested
                // assembly as culture neutral.
                assemblyName.CultureInfo = new CultureInfo("");
                // This is the public key token the loaded assembly must carry; an assembly signed
                // with a different key has a different token and does not match this name.
                byte[] token = new byte[8];
                token[0] = 0xF9; token[1] = 0x60; token[2] = 0x48; token[3] = 0x47; 
                token[4] = 0xD8; token[5] = 0xAF; token[6] = 0xBF; token[7] = 0xBB; 
                assemblyName.SetPublicKeyToken(token);
                assembly = Assembly.Load(assemblyName);

                if (assembly != null)
                {
                    // Only public types are searched, and the first one that passes both tests
                    // ends the loop.
                    foreach (Type t in assembly.GetExportedTypes())
                    {
                        // The interface is matched by name, ignoring case; null means this type
                        // has no such interface.
                        type = t.GetInterface(interfaceString, true);
                        if (null != type)
                        {
                            // Both names are lower-cased with the current culture, so the class
                            // name match ignores case.
                            if (t.Name.ToLower() == className.ToLower())
                            {
                                classType = t;
                                break;
                            }
                        }
                    }

                    if (classType != null)
                    {
                        try
                        {
                            // Activator wraps an exception thrown by the constructor in
                            // TargetInvocationException. The handler rethrows the inner exception,
                            // so callers see the constructor's own error. An exception with no
                            // inner one, such as MissingMethodException when no constructor takes
                            // one string, is rethrown as it is.
                            theInstance = Activator.CreateInstance(classType, fileName);
                        }
                        catch (Exception ex)
                        {
                            if (ex.InnerException != null)
                                throw ex.InnerException;
                            throw ex;
                        }
                    }
                    else
                    {
                        throw new SystemException(String.Format("Assembly <{0}> does not implement {1}-Interface", path, interfaceString));
                    }

                }
                else
                {
                    throw new SystemException(String.Format("Could not load assembly <{0}>", path));
                }
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps a TargetInvocationException raised anywhere in the block, including one
                // rethrown by the inner handler. Other exceptions, such as load failures from
                // Assembly.Load, pass through unchanged.
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw ex;
            }
            return theInstance;
        }

        /// <summary>
        /// Same lookup as the first overload, but calls the public parameterless constructor.
        /// </summary>
        public static object Creator(string className, string interfaceString, string assemblyStr, string versionStr)
        {
            string installationDir = GetInstallationDirectory();
            string path = installationDir + assemblyStr;
            Object theInstance = null;

            try
            {
                Type type = null;
                Type classType = null;
                Assembly assembly = null;
                AssemblyName assemblyName = new AssemblyName();

                assemblyName.CodeBase = path + ".dll";
                assemblyName.Name = assemblyStr;
                assemblyName.Version = new Version(versionStr);
                assemblyName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;
                assemblyName.CultureInfo = new CultureInfo("");
                byte[] token = new byte[8];
                token[0] = 0xF9; token[1] = 0x60; token[2] = 0x48; token[3] = 0x47; 
                token[4] = 0xD8; token[5] = 0xAF; token[6] = 0xBF; token[7] = 0xBB; 
                assemblyName.SetPublicKeyToken(token);
                assembly = Assembly.Load(assemblyName);

                if (assembly != null)
                {
                    foreach (Type t in assembly.GetExportedTypes())
                    {
                        type = t.GetInterface(interfaceString, true);
                        if (null != type)
                        {
                            if (t.Name.ToLower() == className.ToLower())
                            {
                                classType = t;
                                break;
                            }
                        }
                    }

                    if (classType != null)
                    {
                        try
                        {
                            theInstance = Activator.CreateInstance(classType);
                        }
                        catch (Exception ex)
                        {
                            if (ex.InnerException != null)
                                throw ex.InnerException;
                            throw ex;
                        }
                    }
                    else
                    {
                        throw new SystemException(String.Format("Assembly <{0}> does not implement {1}-Interface", path, interfaceString));
                    }
                }
                else
                {
                    throw new SystemException(String.Format("Could not load assembly <{0}>", path));
                }
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw ex;
            }
            return theInstance;
        }

        /// <summary>
        /// Same lookup again, but hands the whole dictionary to the constructor as one argument, so
        /// the class needs a constructor whose single parameter accepts it.
        /// </summary>
        public static object Creator(string className, string interfaceString, string assemblyStr, string versionStr, IDictionary<string, string> confDict)
        {
            string installationDir = GetInstallationDirectory();
            string path = installationDir + assemblyStr;
            Object theInstance = null;

            try
            {
                Type type = null;
                Type classType = null;
                Assembly assembly = null;
                AssemblyName assemblyName = new AssemblyName();

                assemblyName.CodeBase = path + ".dll";
                assemblyName.Name = assemblyStr;
                assemblyName.Version = new Version(versionStr);
                assemblyName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;
                assemblyName.CultureInfo = new CultureInfo("");
                byte[] token = new byte[8];
                token[0] = 0xF9; token[1] = 0x60; token[2] = 0x48; token[3] = 0x47; 
                token[4] = 0xD8; token[5] = 0xAF; token[6] = 0xBF; token[7] = 0xBB; 
                assemblyName.SetPublicKeyToken(token);
                assembly = Assembly.Load(assemblyName);

                if (assembly != null)
                {
                    foreach (Type t in assembly.GetExportedTypes())
                    {
                        type = t.GetInterface(interfaceString, true);
                        if (null != type)
                        {
                            if (t.Name.ToLower() == className.ToLower())
                            {
                                classType = t;
                                break;
                            }
                        }
                    }

                    if (classType != null)
                    {
                        try
                        {
                            theInstance = Activator.CreateInstance(classType, confDict);
                        }
                        catch (Exception ex)
                        {
                            if (ex.InnerException != null)
                                throw ex.InnerException;
                            throw ex;
                        }
                    }
                    else
                    {
                        throw new SystemException(String.Format("Assembly <{0}> does not implement {1}-Interface", path, interfaceString));
                    }
                }
                else
                {
                    throw new SystemException(String.Format("Could not load assembly <{0}>", path));
                }
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw ex;
            }

            return theInstance;
        }

        /// <summary>
        /// Initializes a new session manager on each call and returns the root of the first
        /// installation set whose GUID equals the release or the debug implementation GUID from
        /// resources, compared ignoring case. If no set matches, or the matching root is empty, it
        /// throws an Exception whose message names only the release GUID.
        /// </summary>
        public static string GetInstallationDirectory()
        {
            string installationDir = String.Empty;
            string IID = Resources.GUID_IMPLEMENTATION;
            string IID_Debug = Resources.GUID_IMPLEMENTATION_DEBUG;

            InstallationSetServer svr = new InstallationSetServer();
            ISessionManager sessionMgr = svr;
            sessionMgr.Initialize();

            /* get all installation set names */
            foreach (IInstallationSet isEntry in sessionMgr.InstallationSets)
            {
                /* set installation paths */
                if (IID.ToLower().CompareTo(isEntry.GUID.ToLower()) == 0 ||
                    IID_Debug.ToLower().CompareTo(isEntry.GUID.ToLower()) == 0)
                {
                    installationDir = isEntry.RootDirectory;
                    break;
                }
            }

            if (String.IsNullOrEmpty(installationDir))
            {
                throw new Exception(String.Format(Resources.TEXT_CANNOT_FIND_INSTALLATION_SET, IID));
            }

            // The subfolder is appended only after the emptiness check, so a missing root cannot
            // turn into the bare relative path \Main\bin\.
            installationDir += @"\Main\bin\";

            return installationDir;
        }

        /// <summary>
        /// Differs from Creator in two ways. It scans GetTypes, so non-public classes are found
        /// too, and it matches only the class name, ignoring case. The instance is cast with as, so
        /// a class that does not implement ISignalGeneratorSTIReader, or no matching class at all,
        /// gives null instead of an exception.
        /// </summary>
        public static ISignalGeneratorSTIReader createSTZReader(string className, string assemblyStr, string versionStr, string fileName)
        {
            string installationDir = GetInstallationDirectory();
            string path = installationDir + assemblyStr;
            ISignalGeneratorSTIReader theInstance = null;

            try
            {
                Assembly assembly = null;
                AssemblyName assemblyName = new AssemblyName();

                assemblyName.CodeBase = path + ".dll";
                assemblyName.Name = assemblyStr;
                assemblyName.Version = new Version(versionStr);
                assemblyName.HashAlgorithm = AssemblyHashAlgorithm.SHA1;
                assemblyName.CultureInfo = new CultureInfo("");
                byte[] token = new byte[8];
                token[0] = 0xF9; token[1] = 0x60; token[2] = 0x48; token[3] = 0x47;
                token[4] = 0xD8; token[5] = 0xAF; token[6] = 0xBF; token[7] = 0xBB;
                assemblyName.SetPublicKeyToken(token);
                assembly = Assembly.Load(assemblyName);

                Type classType = null;
                if (assembly != null)
                {
                    foreach (Type t in assembly.GetTypes())
                    {
                        if (t.Name.ToLower() == className.ToLower())
                        {
                            classType = t;
                            break;
                        }
                    }

                    if (classType != null)
                    {
                        try
                        {
                            // CreateInstance with arguments binds only public constructors, so
                            // even a non-public class found above needs a public constructor that
                            // takes one string.
                            theInstance = Activator.CreateInstance(classType, fileName) as ISignalGeneratorSTIReader;
                        }
                        catch (Exception ex)
                        {
                            if (ex.InnerException != null)
                                throw ex.InnerException;
                            throw ex;
                        }
                    }
                }
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;
                throw ex;
            }
            return theInstance;
        }

        #endregion MEMBERLEVEL-METHODS
    }
}
