// Stand-in for Mapster's Adapt, whose served versions need .NET 6 or later: copies the properties that
// the source and the new object share by name.
using System.Linq;

namespace Mapster
{
    public static class TypeAdapterExtensions
    {
        public static T Adapt<T>(this object source) where T : new()
        {
            var target = new T();
            foreach (var from in source.GetType().GetProperties().Where(p => p.CanRead))
            {
                var to = typeof(T).GetProperty(from.Name);
                if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(from.PropertyType))
                    to.SetValue(target, from.GetValue(source));
            }
            return target;
        }
    }
}
