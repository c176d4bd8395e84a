using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;

namespace RALROZA.Model.Attributes
{
    /// <summary>
    /// Applies the model property attributes (IModelPropertyAttribute, e.g. SpecifyDateTime) of a
    /// model read from the database to its properties, and returns the model. Sequences are read
    /// once and processed element by element; lists are processed in place.
    /// </summary>
    public static class ModelProcessor
    {
        public static T Process<T>(this T model)
        {
            if (model == null)
            {
                return model;
            }
            foreach (PropertyInfo property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                foreach (IModelPropertyAttribute attribute in property.GetCustomAttributes(true).OfType<IModelPropertyAttribute>())
                {
                    attribute.Apply(model, property);
                }
            }
            return model;
        }

        public static List<T> Process<T>(this List<T> models)
        {
            if (models != null)
            {
                models.ForEach(model => Process(model));
            }
            return models;
        }

        public static List<T> Process<T>(this TableQuery<T> query) where T : new()
        {
            return query?.ToList().Process();
        }

        public static IEnumerable<T> Process<T>(this IEnumerable<T> models)
        {
            return models?.ToList().Process();
        }
    }
}
