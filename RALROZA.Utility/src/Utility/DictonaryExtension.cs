using System;
using System.Collections.Generic;

namespace Utility
{
    public static class DictonaryExtension
    {

        public static Y GetOrInit<T, Y>(this Dictionary<T, Y> self, T key)
        {
            Type type = typeof(Y);
            Y value;
            if (!self.TryGetValue(key, out value))
            {
                value = (Y)Activator.CreateInstance(type);
                self.Add(key, value);
            }
            return value;
        }

        public static void AddSubMember<T, Y>(this Dictionary<T, List<Y>> self, T key, Y value)
        {
            if (!self.ContainsKey(key))
            {
                self.Add(key, new List<Y>());
            }
            self[key].Add(value);
        }

        public static bool AddSubMember<T, Y, Z>(this Dictionary<T, Dictionary<Y, Z>> self, T category, Y key, Z value)
        {
            if (!self.ContainsKey(category))
            {
                self.Add(category, new Dictionary<Y, Z>());
            }
            if (self[category].ContainsKey(key))
            {
                return false;
            }
            self[category].Add(key, value);
            return true;
        }
    }


}
