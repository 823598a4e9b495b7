/*
 * Carries an object instance and its key to event handlers, and checks each assigned value against
 * the types fixed by the constructor. Assigning null is ignored, so a value cannot be cleared once
 * set. A value whose runtime type is not assignable to Type or KeyType makes the setter throw
 * ArgumentException, and the stored value stays as it was.
 */
using System;

namespace ObjectViews
{
    public class InstanceEventArgs : EventArgs
    {
        private object instance;
        private object key;

        private Type type;
        private Type keyType;

        public object Instance
        {
            get
            {
                return instance;
            }
            set
            {
                if (value != null)
                {
                    // Subtypes are accepted; for example, with Type set to
                    // typeof(System.IO.Stream), a FileStream passes. A non-null value needs type
                    // to be non-null.
                    if (type.IsAssignableFrom(value.GetType()))
                    {
                        instance = value;
                    }
                    else
                    {
                        throw new ArgumentException("The assigned object has an invalid type.");
                    }
                }
            }
        }

        public object Key
        {
            get
            {
                return key;
            }
            set
            {
                if (value != null)
                {
                    // Same rule as Instance, checked against keyType.
                    if (keyType.IsAssignableFrom(value.GetType()))
                    {
                        key = value;
                    }
                    else
                    {
                        throw new ArgumentException("The assigned object key has an invalid type.");
                    }
                }
            }
        }

        public Type Type
        {
            get
            {
                return type;
            }
        }

        public Type KeyType
        {
            get
            {
                return keyType;
            }
        }

        public InstanceEventArgs(Type type, Type keyType)
        {
            this.type = type;
            this.keyType = keyType;
        }
    }
}
