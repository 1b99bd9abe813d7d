using System.Linq;

namespace Talrenia.Common.Helpers;

/// <summary>
/// Reflection helpers
/// </summary>
public static class Reflection
{
    /// <summary>
    /// Copies each public readable property of source onto the writable property of the same name on target
    /// </summary>
    /// <param name="source">The object to copy from</param>
    /// <param name="target">The object to copy onto</param>
    /// <param name="excludedProperties">Names of the properties to leave alone</param>
    public static void ReflectionCopy(object source, object target, params string[] excludedProperties)
    {
        // Reads properties of the source's runtime type. Excluded names must match exactly,
        // including case.
        foreach (var sourceProperty in source.GetType().GetProperties().Where(p => p.CanRead && !excludedProperties.Contains(p.Name)))
        {
            var targetProperty = target.GetType().GetProperty(sourceProperty.Name);
            // Skips missing, read-only or incompatible targets. For example, int copies onto int?,
            // but int? does not copy onto int. Reference-type values are shared, not cloned.
            if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                targetProperty.SetValue(target, sourceProperty.GetValue(source));
        }
    }
}
