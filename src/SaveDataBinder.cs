using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

/// <summary>
/// The binder every formatter that reads a save file uses: a save may only name the game's own
/// types and, from the core library, primitives, enums, strings, decimal, DateTime, TimeSpan, Guid,
/// Nullable and the System.Collections.Generic types, arrays of these, with allowed generic
/// arguments. Any other type (a delegate, for example) throws a SerializationException, which the
/// loaders treat as a corrupted save, so a file supplied by someone else cannot build other objects.
/// </summary>
public class SaveDataBinder : SerializationBinder
{
    static readonly Assembly GameAssembly = typeof(SaveData).Assembly;
    static readonly Assembly CoreLibrary = typeof(object).Assembly;

    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = Type.GetType(typeName + ", " + assemblyName, FindAssembly, null, false);
        if (type == null || !IsAllowed(type))
        {
            throw new SerializationException("A save cannot hold the type " + typeName + ", " + assemblyName);
        }
        return type;
    }

    // Saves name the core library's types by their older assemblies, "mscorlib" (and "System.Core"
    // for HashSet); any other assembly is not looked up at all.
    static Assembly FindAssembly(AssemblyName name)
    {
        if (name.Name == GameAssembly.GetName().Name)
        {
            return GameAssembly;
        }
        if (name.Name == "mscorlib" || name.Name == "System.Core" || name.Name == CoreLibrary.GetName().Name)
        {
            return CoreLibrary;
        }
        return null;
    }

    static bool IsAllowed(Type type)
    {
        if (type.IsArray)
        {
            return IsAllowed(type.GetElementType());
        }
        if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
        {
            return false;
        }
        if (type.Assembly == GameAssembly || type.IsPrimitive || type.IsEnum)
        {
            return true;
        }
        if (type.IsGenericType)
        {
            Type definition = type.GetGenericTypeDefinition();
            return definition == typeof(Nullable<>) || definition.Namespace == "System.Collections.Generic";
        }
        return type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
    }
}
