/*
 * Hides selected properties of an object from TypeDescriptor-based consumers, letting the object
 * decide which ones. The provider wraps a parent provider. For each request it returns a
 * descriptor that pairs the parent's descriptor for the type with the instance, cast to
 * IProvideInvisibleProperty. That descriptor passes through the parent's properties, except any
 * the instance both lists by name and reports as not visible. An instance that does not implement
 * the interface gets no properties at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace torneTec.PlatformObjects
{
    #region InvisiblePropertyTypeDescriptonProvider class

    public class InvisiblePropertyTypeDescriptonProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Chaining to the provider for object puts the filtering on top of whatever provider is
        /// registered for object.
        /// </summary>
        public InvisiblePropertyTypeDescriptonProvider()
            : this(typeof(object))
        {
        }

        public InvisiblePropertyTypeDescriptonProvider(Type type)
            : this(TypeDescriptor.GetProvider(type))
        {
        }

        public InvisiblePropertyTypeDescriptonProvider(TypeDescriptionProvider parent)
            : base(parent)
        {
        }

        public sealed override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // Passing null instead of the instance means the parent describes only the type, so
            // any per-instance customization from the parent is not applied.
            ICustomTypeDescriptor d = base.GetTypeDescriptor(objectType, null);
            return new InvisiblePropertyTypeDescriptor(d, instance as IProvideInvisibleProperty);
        }
    }

    #endregion

    #region InvisiblePropertyTypeDescriptor class

    public class InvisiblePropertyTypeDescriptor : CustomTypeDescriptor
    {

        private IProvideInvisibleProperty m_Instance;
        private ICustomTypeDescriptor m_Parent;

        public InvisiblePropertyTypeDescriptor(ICustomTypeDescriptor parent, IProvideInvisibleProperty instance)
        {
            m_Parent = parent;
            m_Instance = instance;
        }

        public IProvideInvisibleProperty Instance
        {
            get { return m_Instance; }
            set { m_Instance = value; }
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            // A null instance, such as one not implementing the interface, yields an empty
            // collection rather than the unfiltered list.
            if (m_Instance == null)
            {
                return PropertyDescriptorCollection.Empty;
            }
            PropertyDescriptorCollection pdc = m_Parent.GetProperties();
            List<PropertyDescriptor> props = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor prop in pdc)
            {
                bool add = true;
                // A property is dropped only if its name equals PropertyName(i) for some i below
                // Count and IsPropertyVisible then returns false. For example, with Count 1, name
                // "Foo" and IsPropertyVisible("Foo") false, "Foo" is removed and "Bar" is kept.
                for (int i = 0; i < m_Instance.Count; i++)
                {
                    if (prop.Name == 
                        m_Instance.PropertyName(i))
                    {
                        add = m_Instance.IsPropertyVisible(
                            prop.Name);
                        break;
                    }
                }
                if (add)
                {
                    props.Add(prop);
                }
               
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        public override PropertyDescriptorCollection
            GetProperties(Attribute[] attributes)
        {
            if (m_Instance == null)
            {
                return PropertyDescriptorCollection.Empty;
            }
            // The same name filter runs over the parent's attribute-filtered list.
            PropertyDescriptorCollection pdc =
                m_Parent.GetProperties(attributes);
            List<PropertyDescriptor> props = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor prop in pdc)
            {
                bool add = true;
                for (int i = 0; i < m_Instance.Count; i++)
                {
                    if (prop.Name == 
                        m_Instance.PropertyName(i))
                    {
                        add = m_Instance.IsPropertyVisible(
                            prop.Name);
                        break;
                    }
                }
                if (add)
                {
                    props.Add(prop);
                }
            }
            return new PropertyDescriptorCollection(props.ToArray());
        }

        public override Object GetPropertyOwner(
            PropertyDescriptor pd)
        {
            // Property values are read and written on the instance, whatever pd is.
            return m_Instance;
        }
    }

    #endregion

    public interface IProvideInvisibleProperty
    {
        int Count { get; }
        string PropertyName(int index);
        bool IsPropertyVisible(string propertyName);
    }

}
