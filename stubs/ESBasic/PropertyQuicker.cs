// Stand-in for the outside ESBasic library: property access by name, done with reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using ESBasic.Emit.ForEntity;

namespace ESBasic.Emit.ForEntity
{
    /// <summary>
    /// Marks a property for the serializer: SerializeNullValue refuses a null value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityPropertyAttribute : Attribute
    {
        public bool SerializeNullValue { get; set; }
    }

    public interface IPropertyQuicker
    {
        object GetValue(object target, string propertyName);
        void SetValue(object target, string propertyName, object value);
        EntityPropertyAttribute GetCustomAttribute(string propertyName);
    }
}

namespace ESBasic.Emit
{
    public static class DynamicMethodBuilder
    {
        public static IPropertyQuicker CreatePropertyQuicker(PropertyInfo[] propertys)
        {
            return new ReflectionPropertyQuicker(propertys);
        }

        private class ReflectionPropertyQuicker : IPropertyQuicker
        {
            private Dictionary<string, PropertyInfo> propertys = new Dictionary<string, PropertyInfo>();

            public ReflectionPropertyQuicker(PropertyInfo[] propertyArray)
            {
                foreach (PropertyInfo p in propertyArray)
                {
                    this.propertys[p.Name] = p;
                }
            }

            public object GetValue(object target, string propertyName)
            {
                return this.propertys[propertyName].GetValue(target, null);
            }

            public void SetValue(object target, string propertyName, object value)
            {
                this.propertys[propertyName].SetValue(target, value, null);
            }

            public EntityPropertyAttribute GetCustomAttribute(string propertyName)
            {
                return (EntityPropertyAttribute)Attribute.GetCustomAttribute(this.propertys[propertyName], typeof(EntityPropertyAttribute));
            }
        }
    }
}
