/*
 * Scans an assembly for types that implement IDtoRenderer<T> and records one renderer per DTO type
 * T in a shared static dictionary. Each entry holds the renderer type and the names of its public
 * instance properties.
 */
using System.Reflection;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components
{
    public static class DtoRendererRegistry
    {
        public static Dictionary<Type, RendererInfo> DtoRenderers { get; } =
            new Dictionary<Type, RendererInfo>();

        public class RendererInfo
        {
            public RendererInfo(Type componentType)
            {
                ComponentType = componentType;
                SupportedParameters = new HashSet<string>();
            }

            public Type ComponentType { get; set; }
            public HashSet<string> SupportedParameters { get; set; }
        }

        public static void RegisterRenderersFromAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t =>
                t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDtoRenderer<>))))
            {
                // If a type implements IDtoRenderer<> for several DTO types, only the first
                // matching interface is used.
                var dtoType = type.GetInterfaces()
                    .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDtoRenderer<>))
                    .GetGenericArguments()[0];
                var parameterNames = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(p => p.Name)
                    .ToHashSet();
                // A later renderer for the same DTO type overwrites an earlier one, including
                // across repeated calls.
                DtoRenderers[dtoType] = new RendererInfo(type) { SupportedParameters = parameterNames };
            }
        }
    }
}
