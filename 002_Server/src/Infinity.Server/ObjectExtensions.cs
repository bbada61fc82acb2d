using System.Reflection;

namespace Infinity.Server
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// this takes two of the same "object" and populates this one with the donor properties
        /// not including nested objects
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="target"></param>
        /// <param name="donor"></param>
        public static void TranslateProperties<TTarget>(this object? target, object donor)
        {
            // should list only propeties 
            var targetProperties = typeof(TTarget).GetProperties().Where(p => p.CanWrite);

            // Properties are taken from TTarget, not from the runtime types. The donor must expose
            // each writable TTarget property. Reference-type values end up shared, not copied.
            foreach (var property in targetProperties)
            {
                property.SetValue(target, property.GetValue(donor, null), null);
            }
        }

        /// <summary>
        /// this takes and object and returns an object of the same type
        /// not including nested objects
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="donor"></param>
        public static TTarget Clone<TTarget>(this object donor)
        {
            // should list only simple propeties 
            var targetProperties = typeof(TTarget).GetProperties().Where(p => p.CanWrite);
            // TTarget needs a public parameterless constructor, or Activator.CreateInstance
            // throws.
            var newTarget = (TTarget?)Activator.CreateInstance(typeof(TTarget));

            // Same shallow, TTarget-driven copy as TranslateProperties.
            foreach (var property in targetProperties)
            {
                property.SetValue(newTarget, property.GetValue(donor, null), null);
            }

            if (newTarget == null)
                throw new NullReferenceException();

            return newTarget;
        }
    }
}
