/*
 * Loads an optional plug-in assembly named after moduleName from a path relative to the current
 * directory, then creates its ModuleEntry class with no constructor arguments and returns it as T.
 * GetModuleEntry returns null when the file is missing, the assembly cannot be loaded or no
 * instance is created, but an object that is not a T makes the final cast throw.
 */
using System;
using System.IO;
using System.Reflection;

namespace ModuleLibrary.DelegateBase
{
    public abstract class ModuleDelegateBase<T> where T : class
    {
        public abstract String moduleName { get; }

        public String assemblyName
        {
            // For a moduleName of "Foo" this gives "Foo.dll", and entryClassName gives
            // "Foo.ModuleEntry".
            get { return moduleName + ".dll"; }
        }

        public String entryClassName
        {
            get { return moduleName + ".ModuleEntry"; }
        }

        public bool ModuleEnabled()
        {
            return File.Exists(assemblyName);
        }

        public T GetModuleEntry()
        {
            if (!ModuleEnabled())
                return null;
            Assembly moduleAssembly = null;
            try
            {
                moduleAssembly = Assembly.LoadFile(Path.GetFullPath(assemblyName));
            }
            catch (Exception) { return null; }

            object obj = null;
            try
            {
                obj = moduleAssembly.CreateInstance(entryClassName, false, BindingFlags.CreateInstance, null, new object[0], null, null);
            }
            catch (Exception) { }
            if (obj == null)
                return null;
            return (T)obj;
        }
    }
}
