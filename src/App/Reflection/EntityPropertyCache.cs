/*
 * Pairs a property quicker with an array of PropertyInfo so that both can be stored and read
 * together.
 */
using System.Reflection;
using ESBasic.Emit.ForEntity;

namespace App.Reflection
{
    sealed class EntityPropertyCache
    {
        IPropertyQuicker quicker;
        PropertyInfo[] properties;

        /// <summary>
        /// Leaves both members null until the setters are called.
        /// </summary>
        public EntityPropertyCache()
        {

        }

        public EntityPropertyCache(IPropertyQuicker quicker, PropertyInfo[] ary)
        {
            this.quicker = quicker;
            // The array reference is kept as passed, so later changes to that array show through
            // Properties.
            properties = ary;
        }

        public IPropertyQuicker Quicker()
        {
            return this.quicker;
        }

        public void SetQuicker(IPropertyQuicker value)
        {
            this.quicker = value;
        }

        public PropertyInfo[] Properties()
        {
            return this.properties;
        }

        public void SetProperties(PropertyInfo[] value)
        {
            this.properties = value;
        }
    }
}
