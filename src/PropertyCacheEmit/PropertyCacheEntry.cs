/*
 * Pairs a type's sorted public properties with the accessor built for them;
 * CompactPropertySerializer stores one per type so both are created only once.
 */
using System.Reflection;
using ESBasic.Emit.ForEntity;

namespace PropertyCacheEmit
{
    internal sealed class PropertyCacheEntry
    {
        public PropertyCacheEntry()
        {
        }

        public PropertyCacheEntry(IPropertyQuicker quicker, PropertyInfo[] propertys)
        {
            this.PropertyQuicker = quicker;
            this.Propertys = propertys;
        }

        public IPropertyQuicker PropertyQuicker { get; set; }
        public PropertyInfo[] Propertys { get; set; }
    }
}
