// Stand-in of the L# interpreter (CLRSharp): the environment that loads a module. The module is read with
// Mono.Cecil for its type list and run through reflection on the same bytes loaded as an assembly.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CLRSharp
{
    public class CLRSharp_Environment
    {
        ICLRSharp_Logger m_logger;
        // Types the loaded module defines, by their Cecil full name.
        Dictionary<string, ICLRType> m_moduleTypes = new Dictionary<string, ICLRType>();
        // Every type handed out, by its system type.
        Dictionary<System.Type, ICLRType> m_types = new Dictionary<System.Type, ICLRType>();

        public CLRSharp_Environment(ICLRSharp_Logger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Reads the module in dll; no symbols are read. Throws when the bytes are not a module.
        /// </summary>
        public void LoadModule(Stream dll, Stream pdb, ISymbolReaderProvider debugProvider)
        {
            MemoryStream buffer = new MemoryStream();
            dll.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();

            ModuleDefinition module = ModuleDefinition.ReadModule(new MemoryStream(bytes));
            Assembly assembly = Assembly.Load(bytes);

            foreach (TypeDefinition typeDef in module.GetTypes())
            {
                // Cecil writes nested types as Outer/Inner, reflection as Outer+Inner.
                System.Type type = assembly.GetType(typeDef.FullName.Replace('/', '+'));
                if (type == null)
                {
                    continue;
                }
                ICLRType clrType = new CLRType(type);
                m_moduleTypes[typeDef.FullName] = clrType;
                m_types[type] = clrType;
            }
            m_logger.Log("LoadModule " + module.Name + ": " + m_moduleTypes.Count + " types");
        }

        /// <summary>
        /// A type the loaded module defines, else null.
        /// </summary>
        public ICLRType GetType(string name)
        {
            ICLRType type;
            return m_moduleTypes.TryGetValue(name, out type) ? type : null;
        }

        /// <summary>
        /// The type for any system type, the module's own or not.
        /// </summary>
        public ICLRType GetType(System.Type systemType)
        {
            ICLRType type;
            if (!m_types.TryGetValue(systemType, out type))
            {
                type = new CLRType(systemType);
                m_types[systemType] = type;
            }
            return type;
        }
    }
}
