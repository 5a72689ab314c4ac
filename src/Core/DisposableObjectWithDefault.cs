namespace Galsabex.Payments.Core
{
    /// <summary>Creates an instance of a type which is initially the sole (static) instance of such an object.
    /// When the object is disposed the reference to the default instance is removed.  When the default
    /// instance is required again a new one is created to replace the disposed one.</summary>
    public abstract class DisposableObjectWithDefault<T> : DisposableObject where T : DisposableObject, new()
    {
        /// <summary>lock when accessing the default object to avoid having several instances at a time</summary>
        static object lockTarget_ = new object();
        /// <summary>The default instance</summary>
        private static T defaultObject_ = null;

        /// <summary>Access the default instance if there is one.</summary>
        public static T Default
        {
            get
            {
                T retObject;
                lock(lockTarget_)
                {
                    // A null or disposed default is replaced under the lock, so callers never get
                    // a disposed instance unless it is disposed after return.
                    if (DisposableObjectWithDefault<T>.defaultObject_ == null)
                    {
                        defaultObject_ = new T();
                    }
                    else if (defaultObject_.Disposed)
                    {
                        defaultObject_ = new T();
                    }
                    retObject = defaultObject_;
                }
                return retObject;
            }
        }

        /// <summary>Dispose the default singleton object of this type.</summary>
        public static void StaticDispose()
        {
            lock(lockTarget_)
            {
                if (defaultObject_ != null)
                {
                    // The reference is kept; the next Default access sees Disposed and builds a
                    // new instance.
                    defaultObject_.Dispose();
                }
            }
        }
    }
}
