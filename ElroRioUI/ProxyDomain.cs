/*
 * Loads an assembly from a path and returns null if loading throws; deriving from
 * MarshalByRefObject lets calls cross application domains.
 */
using System;
using System.Reflection;
namespace ElroRioUI
{
    class ProxyDomain : MarshalByRefObject
    {
        public Assembly GetAssembly(string AssemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(AssemblyPath);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
