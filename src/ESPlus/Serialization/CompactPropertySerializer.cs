/*
 * Implements the complex-type layout as the value of every public instance property, written in
 * ordinal name order with no names or counts in the stream. Property lists and their accessors are
 * built once per type and kept in a locked per-instance cache, so every user of Default shares one
 * cache. Writing and reading walk the same sorted list and recurse through DoSerialize and
 * DoDeserialize for nested values, so both sides must declare identical properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ESBasic.Emit.ForEntity;
using ESBasic.Emit;
using PropertyCacheEmit;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 低层次的属性序列化。它将根据对象上属性名的顺序进行序列化。所以：被序列化和反序列化的两个类，
    /// 对属性的定义，需要完全一致。
    /// </summary>
    public class CompactPropertySerializer : BaseCompactSerializer
    {
        #region 静态属性

        /// <summary>
        /// Shared instance behind Default; every caller that uses it fills and reads one property
        /// cache.
        /// </summary>
        private static ICompactSerializer defaultInstance = new CompactPropertySerializer();

        public static ICompactSerializer Default
        {
            get
            {
                return defaultInstance;
            }
        }

        #endregion

        /// <summary>
        /// Orders by ordinal character codes, independent of culture: "Age" sorts before "age"
        /// because 'A' is 65 and 'a' is 97. A null paired with a non-null property throws.
        /// </summary>
        private static int CompareBytePropertyName(PropertyInfo x, PropertyInfo y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null || y == null)
            {
                throw new ArgumentNullException("不能为空");
            }

            return String.CompareOrdinal(x.Name, y.Name);
        }

        //存储已经获取过的属性。
        private Dictionary<Type, PropertyCacheEntry> cachedPropertys = new Dictionary<Type, PropertyCacheEntry>();
        //属性排序对象。[属性名ASCII码]
        private static Comparison<PropertyInfo> propertyComparer = new Comparison<PropertyInfo>(CompareBytePropertyName);

        //缓存已经获取的属性。
        private PropertyCacheEntry GetCachedPropertys(Type type)
        {
            // Look-up and insert share one lock, and the reflection and accessor build also run
            // under it, so each type is built at most once per instance.
            lock (this.cachedPropertys)
            {
                PropertyCacheEntry fields = null;

                if (cachedPropertys.TryGetValue(type, out fields))
                {
                    return fields;
                }

                PropertyInfo[] propertys = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                // GetProperties does not promise an order, so sorting gives writer and reader the
                // same sequence.
                Array.Sort(propertys, propertyComparer);

                fields = new PropertyCacheEntry(DynamicMethodBuilder.CreatePropertyQuicker(propertys), propertys);

                cachedPropertys.Add(type, fields);

                return fields;
            }
        }

        /// <summary>
        /// 序列化复杂类型。
        /// </summary>
        protected override void DoSerializeComplicatedType(Type type, object obj, MemoryStream stream)
        {
            PropertyCacheEntry field = GetCachedPropertys(type);
            IPropertyQuicker quicker = field.PropertyQuicker;
            PropertyInfo[] propertys = field.Propertys;

            foreach (var p in propertys)
            {
                this.SerializeProperty(type, quicker, obj, p.Name, stream);
            }
        }

        //按顺序一个一个序列化属性值。
        private void SerializeProperty(Type type, IPropertyQuicker quicker, object obj, string fieldName, MemoryStream stream)
        {
            object propertyValue = quicker.GetValue(obj, fieldName);
            if (propertyValue == null)
            {
                var serAttr = quicker.GetCustomAttribute(fieldName);
                if (serAttr != null && serAttr.SerializeNullValue)
                {
                    throw new SerializeException(String.Format("对象{0}上的属性{1}值为null，这是不允许的。", type.Name, fieldName));
                }
                // A null value is written using the declared property type, since no runtime type
                // can be taken from null.
                DoSerialize(stream, type.GetProperty(fieldName).PropertyType, null);
                return;
            }

            // The writer uses the runtime type here while the reader uses the declared type, so
            // the bytes only line up when both give the same layout.
            Type pType = propertyValue.GetType();

            //对枚举类型进行转换。
            if (typeof(ESCommunicationEnum).IsAssignableFrom(pType) && 
                Enum.GetUnderlyingType(pType) == typeof(ushort))
            {
                // Matching enums are stored as their raw two-byte ushort value with no null
                // marker, and the reader picks this branch from the declared property type.
                stream.WriteUshort((ushort)propertyValue);
            }
            else
            {
                DoSerialize(stream, pType, propertyValue);
            }

        }

        /// <summary>
        /// 反序列化复杂类型。
        /// </summary>
        protected override object DoDeserializeComplicatedType(Type type, byte[] buff, ref int offset)
        {
            // Needs a parameterless constructor on every nested complex type, not only on the
            // top-level T that the new() constraint covers.
            object obj = Activator.CreateInstance(type);

            PropertyCacheEntry field = GetCachedPropertys(type);
            IPropertyQuicker quicker = field.PropertyQuicker;
            PropertyInfo[] propertys = field.Propertys;

            foreach (var p in propertys)
            {
                string fieldName = p.Name;
                Type pType = p.PropertyType;

                //对枚举类型进行转换。
                if (typeof(ESCommunicationEnum).IsAssignableFrom(pType) && 
                    Enum.GetUnderlyingType(pType) == typeof(ushort))
                {
                    quicker.SetValue(obj, fieldName, buff.ReadUshort(ref offset));
                    continue;
                }

                // Each read moves offset forward, so the next property starts where this one
                // ended.
                object value = this.DoDeserialize(pType, buff, ref offset);

                if (value == null)
                {
                    var serAttr = quicker.GetCustomAttribute(fieldName);
                    if (serAttr != null && serAttr.SerializeNullValue)
                    {
                        throw new SerializeException(String.Format("反序列化对象{0}时，字段{1}没有找到匹配的数据。", type.Name, fieldName));
                    }
                    // A null read leaves the property at whatever value the constructor set,
                    // instead of assigning null.
                    continue;
                }

                quicker.SetValue(obj, fieldName, value);
            }

            return obj;
        }

        #region 调试

        /// <summary>
        /// 列出指定的类型，序列化后，每个字段所在的偏移及格式。
        /// </summary>
        public void GetFromat(string fieldName, Type type, ref int startOffet, StringBuilder offsetBuilder, StringBuilder formats)
        {
            formats.AppendLine("-----------------------------------------------------------------");
            foreach (PropertyInfo p in this.GetCachedPropertys(type).Propertys)
            {
                //变长字段（string、byte[]、列表、复杂类型）以int长度或null标记开头，其后的偏移随内容而变。
                int size = Global.GetFixedSize(p.PropertyType);
                // The offset is recorded before this field's size is added, so it is the field's
                // start: two 4-byte fields starting at 10 print 10 and 14.
                offsetBuilder.AppendLine(String.Format("{0}.{1}:{2}", fieldName, p.Name, startOffet));
                formats.AppendLine(String.Format("{0}.{1}:{2}({3})", fieldName, p.Name, p.PropertyType.Name, size > 0 ? size.ToString() : "variable"));
                startOffet += size;
            }
        }
        #endregion
    }
}
