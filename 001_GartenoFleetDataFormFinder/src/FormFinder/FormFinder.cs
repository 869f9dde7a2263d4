#define COM_INTEROP

using System;
using System.Runtime.InteropServices;

namespace Garteno.Fleetdata.FormFinder
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFormFinder
    {
        string[,] FindForms(string manifestFileName, string tierName, ref string[] uiids);
    }

#if COM_INTEROP
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1149A835-7B81-3CAD-BD99-4341860985C3")]
    [ComVisible(true)]
#endif
    public class FormFinder : IFormFinder
    {
        public string[,] FindForms(string manifestFileName, string tierName, ref string[] uiids)
        {
            // deserialize manifest
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new ManifestBinder();

            System.IO.FileStream fileStream = new System.IO.FileStream(manifestFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Object manifestgraph = formatter.Deserialize(fileStream);
            fileStream.Close();

            var manifest = manifestgraph as System.Collections.Generic.Dictionary<string, string>;
            if (manifest == null)
            {
                throw new ArgumentException("manifestFileName");
            }

            // manifest will list dependency .bin files as relative to the manifest file, so need to pass absolute path to Deserialize.
            var depFileName = manifest[tierName];
            var directory = System.IO.Path.GetDirectoryName(manifestFileName);
            fileStream = new System.IO.FileStream(System.IO.Path.Combine(directory, depFileName), System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Object dependgraph = formatter.Deserialize(fileStream);
            fileStream.Close();

            var graph = dependgraph as System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>>;
            if (graph == null)
            {
                throw new ArgumentException("fileName");
            }

            // keep only the requested uiids that appear in the graph
            var subgraph = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>>();
            System.Collections.Generic.IList<string> deps;
            foreach (string uiid in uiids)
            {
                try
                {
                    deps = graph[uiid];
                    subgraph.Add(uiid, deps);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                }
            }

            // first reverse this graph via a sorted list
            var rgraph = new System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.IList<string>>();
            int count = 0;
            foreach (var kv in subgraph)
            {
                foreach (string uiid in kv.Value)
                {
                    System.Collections.Generic.IList<string> rvalue = null;
                    if (rgraph.ContainsKey(uiid))
                    {
                        rvalue = rgraph[uiid];
                    }
                    else
                    {
                        rvalue = new System.Collections.Generic.List<string>();
                        rgraph.Add( uiid, rvalue );
                    }
                    ++count;
                    rvalue.Add(kv.Key);
                }
            }

            var result = new string[count, 2];
            int j = 0;
            foreach (var kv in rgraph)
            {
                foreach (string uiid in kv.Value)
                {
                    result[j,0] = kv.Key;
                    result[j,1] = uiid;
                    ++j;
                }
            }
            return result;
        }

        // restricts deserialization to strings, primitives and the generic collections of the core library
        private sealed class ManifestBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type == typeof(string) || type.IsPrimitive)
                {
                    return true;
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition.Assembly != typeof(object).Assembly || definition.Namespace != "System.Collections.Generic")
                    {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
    }
}
