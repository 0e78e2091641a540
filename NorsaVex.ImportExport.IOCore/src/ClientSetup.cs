/*
 * Writes an object graph to a file with BinaryFormatter and reads one back, limiting on load which
 * types the stream may name. SaveBinaryDocument logs a failure and rethrows it, while
 * LoadBinaryDocument logs a failure and returns null, so callers see errors differently on each
 * path. Every type name met during loading passes through the nested ConfigurationBinder before an
 * instance of it is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    public class ClientSetup
    {
        private static readonly ILog log = LogManager.GetLogger("ClientSetup");

        public static void SaveBinaryDocument(object obj, string filename)
        {
            // Declared outside the try so the finally block can close whatever was opened, even
            // when Serialize throws partway through.
            FileStream stream = null;
            IFormatter formatter = new BinaryFormatter();
            try
            {
                // FileMode.Create truncates an existing file of the same name before writing
                // starts.
                stream = new FileStream(filename, FileMode.Create);
                formatter.Serialize(stream, obj);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error serializing object: {0}", ex);
                // Rethrown after logging so the caller still learns that the save failed.
                throw;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        public static object LoadBinaryDocument(string filename)
        {
            object result = null;
            Stream stream = null;
            try
            {
                WebClient client = new WebClient();
                // WebClient resolves the name as a URI, so a local path and a web address are both
                // read through this one call.
                stream = client.OpenRead(filename);
                // The binder is set before Deserialize, so each type named in the stream is
                // checked against the allowed set before it is bound.
                IFormatter formatter = new BinaryFormatter { Binder = new ConfigurationBinder() };
                result = formatter.Deserialize(stream);
            }
            catch (Exception ex)
            {
                // Deserialization errors often arrive wrapped; the inner message is logged when
                // there is one.
                Exception cause = ex.InnerException ?? ex;
                log.Error("Serialization Problem (incompatible .cxport file) :" + cause.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            // Null whenever opening or deserializing failed, so callers must check for it.
            return result;
        }

        /// <summary>
        /// Lets a configuration hold only the types of IOCore and of the assemblies built on it,
        /// and the framework types that their fields and collections are written with.
        /// </summary>
        private class ConfigurationBinder : SerializationBinder
        {
            /// <summary>
            /// Compared against generic definitions, so List&lt;&gt; covers List&lt;T&gt; for any T
            /// that is itself allowed.
            /// </summary>
            private static readonly Type[] FrameworkTypes = { typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(decimal), typeof(Type), typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>) };
            private static readonly string[] FrameworkHolders = { "System.UnitySerializationHolder", "System.DelegateSerializationHolder", "System.DelegateSerializationHolder+DelegateEntry", "System.Reflection.MemberInfoSerializationHolder", "System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1" };

            /// <summary>
            /// Resolves the type from its assembly-qualified name. A name that does not resolve and
            /// a type outside the allowed set both raise SerializationException, which ends
            /// Deserialize and is then logged by LoadBinaryDocument.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !Allowed(type))
                    throw new SerializationException("Type not allowed in a configuration: " + typeName);
                return type;
            }

            /// <summary>
            /// An array is judged by its element type, and a generic type first by every type
            /// argument and then by its generic definition. The definition passes if it is a
            /// primitive, one of FrameworkTypes, a listed holder from the core library, IOCore
            /// itself, or any assembly that references IOCore by name. Example: Nullable&lt;int&gt;
            /// passes because int is primitive and Nullable&lt;&gt; is listed, while List&lt;T&gt;
            /// fails when T comes from an assembly that does not reference IOCore.
            /// </summary>
            private static bool Allowed(Type type)
            {
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                if (type.IsGenericType && !type.GetGenericArguments().All(Allowed))
                    return false;
                Type definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
                Assembly core = typeof(ClientSetup).Assembly;
                return type.IsPrimitive || FrameworkTypes.Contains(definition)
                    || definition.Assembly == typeof(object).Assembly && FrameworkHolders.Contains(definition.FullName)
                    || definition.Assembly == core || definition.Assembly.GetReferencedAssemblies().Any(a => a.Name == core.GetName().Name);
            }
        }
    }
}
