/*
 * Creates enum types at runtime from a list of names and keeps them in a static cache keyed by
 * full type name, so each name is built once per process. The one-argument CreatenewEnum only
 * looks in the cache. The two-argument form returns a cached type or calls DefineEnumType, which
 * emits a new dynamic assembly holding the enum and adds the result to the cache. Each build
 * overwrites the static builder fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.IO;


namespace NorsaVex.ImportExport.CompassDb
{
    public class RuntimeEnumBuilder
    {
        private static readonly Dictionary<String, Type> typeLib = new Dictionary<string, Type>();
        static AssemblyBuilder myAssemblyBuilder;
        static ModuleBuilder myModuleBuilder;
        static EnumBuilder myEnumBuilder;

        /// <summary>
        /// Returns null when no enum has been built under this name.
        /// </summary>
        public static Type CreatenewEnum(string fullName)
        {
            if (typeLib.ContainsKey(fullName))
                return typeLib[fullName];
            else
                return null;
        }

        public static Type CreatenewEnum(List<String> enumEntries, String fullName)
        {
            Type retType;
            try
            {
                // A cached type is returned even if enumEntries differ from the entries it was
                // built with.
                if (typeLib.ContainsKey(fullName))
                {
                    retType = typeLib[fullName];
                }
                else
                {
                    Directory.GetCurrentDirectory();
                    retType = DefineEnumType(Thread.GetDomain(),
                        AssemblyBuilderAccess.Save, enumEntries, fullName);
                }
            }
            catch (NotSupportedException exp)
            {
                // Any build failure is written to the console and reported to the caller as null.
                Console.WriteLine("The following is the exception is raised: " + exp.Message);
                retType = null;    
            }
            catch (Exception exp)
            {
                Console.WriteLine("The following is the exception raised: " + exp.Message);
                retType = null;    
            }
            return retType;
        }

        // This method creates a dynamic assembly holding the enum type.
        static Type DefineEnumType(AppDomain myAppDomain,
            AssemblyBuilderAccess access, IEnumerable<String> entries, String fullName)
        {
            var assemblyName = new AssemblyName();
            assemblyName.Name = "RuntimeHandler";

            // Create an assembly.
            myAssemblyBuilder =
                myAppDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);

            // Given a runtime assembly, make a dynamic module
            myModuleBuilder = myAssemblyBuilder.DefineDynamicModule("RuntimeHandler", "RuntimeHandler.mod");

            // Define a named enumeration type.
            myEnumBuilder = myModuleBuilder.DefineEnum(fullName, TypeAttributes.Public, typeof(int));
            // Literals take int values in list order, starting at 0: entries Off, On give Off = 0
            // and On = 1. An empty list gives an enum with no members.
            int i = 0;
            foreach (var entry in entries)
                myEnumBuilder.DefineLiteral(entry, i++);
             
            // Create the type.
            Type finished = myEnumBuilder.CreateType();

            Array entryArray = Enum.GetValues(finished);

            // The cache key is the created type's FullName, which matches the fullName passed to
            // DefineEnum and used by both lookups.
            if (finished != null) 
                if (!typeLib.ContainsKey(finished.FullName))
                    typeLib.Add(finished.FullName, finished);
            return finished;
        }
    }
}
