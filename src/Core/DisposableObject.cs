using System;
using System.Collections.Generic;
using System.IO;

using Galsabex.Payments.Core.Logging;

namespace Galsabex.Payments.Core
{
    /// <summary>
    /// Base class for objects whose live instances are counted per type.
    /// </summary>
    public abstract class DisposableObject : IDisposable 
    {
		private static Dictionary<Type, long> counts_ = new Dictionary<Type, long>();
        
        private static int failedDisposeCount_ = 0;


        private static SimpleLogger logger_ = new SimpleLogger("DisposableObject");

		/// <summary>
		/// CTOR.
		/// </summary>
		public DisposableObject() 
		{
			// Counts are kept per concrete runtime type, so each subclass is tallied separately.
			// The same dictionary also serves as the lock for all count access.
			lock(DisposableObject.counts_) 
			{
				Type type = this.GetType();
				if(!DisposableObject.counts_.ContainsKey(type)) 
				{
					DisposableObject.counts_.Add(type, 0L);
				}
				
				DisposableObject.counts_[type] = DisposableObject.counts_[type] + 1L;
			}
		}
		
		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose() 
		{
			lock(this.lockObject_) 
			{
				Type type = this.GetType();
				if(this.disposed_) 
				{
					DisposableObject.logger_.LogDebug(
						"Attempt to dispose object more than once. Class='{0}'", type.Name);
					return;
				}

				// Marked disposed before OnDispose runs, so a throwing OnDispose still counts as
				// disposed and a second Dispose call only logs a message.
				this.disposed_ = true;

				try
				{
					OnDispose();
				}
				catch
				{
					// Exceptions from OnDispose are swallowed and only counted, and the live count
					// is still decremented below. The count is shared by all instances, so it is
					// incremented atomically.
					System.Threading.Interlocked.Increment(ref failedDisposeCount_);
				}

				lock(DisposableObject.counts_) 
				{
					// After ResetCounts the key may be gone, so a disposal can drive a type's
					// count negative.
					if(!DisposableObject.counts_.ContainsKey(type)) 
					{
						DisposableObject.counts_.Add(type, 0L);
					}
					DisposableObject.counts_[type] = DisposableObject.counts_[type] - 1L;
				}
			}
		}
		
		/// <summary>
		/// Whether this instance has been disposed.
		/// </summary>
		public bool Disposed 
		{
			get 
			{
				bool result;
				lock(this.lockObject_) 
				{
					result = this.disposed_;
				}
				return result;
			}
		}
		
		/// <summary>
		/// Clears all instance counts.
		/// </summary>
		public static void ResetCounts() 
		{
			lock(DisposableObject.counts_) 
			{
				DisposableObject.failedDisposeCount_ = 0;
				DisposableObject.counts_.Clear();
			}
		}
		
		/// <summary>
		/// Total number of live instances.
		/// </summary>
		public static int ActiveCount 
		{
			get 
			{
				int total = 0;
				lock(DisposableObject.counts_) 
				{
					foreach(Type current in DisposableObject.counts_.Keys) 
					{
						// Each per-type long is cast to int before summing, so very large counts
						// would be truncated.
						total += (int)DisposableObject.counts_[current];
					}
				}
				return total;
			}
		}
		
		/// <summary>
		/// Number of disposals that threw.
		/// </summary>
		public static int FailedDisposeCount 
		{
			get 
			{
				// Read without taking a lock; the increment in Dispose is atomic.
				return failedDisposeCount_;
			}
		}
		
		/// <summary>
		/// Writes the live instance count of each type.
		/// </summary>
		/// <param name="writer"></param>
		public static void WriteCounts(TextWriter writer) 
		{
			lock(DisposableObject.counts_) 
			{
				foreach(Type current in DisposableObject.counts_.Keys) 
				{
					writer.WriteLine("ACTIVE: {0} x {1}", DisposableObject.counts_[current], current.FullName);
				}
			}
		}
		
		/// <summary>
		/// Releases the resources of this instance.
		/// </summary>
		protected abstract void OnDispose();
		
		/// <summary>
		/// Throws if this instance has been disposed.
		/// </summary>
		protected void ThrowOnDisposed() 
		{
			if(this.disposed_) 
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}
		}
		
		/// <summary>
		/// Removes this instance from the counts when its constructor failed.
		/// </summary>
		protected void HandleConstructorException() 
		{
			lock(DisposableObject.counts_) 
			{
				Type type = this.GetType();
				
				if(!DisposableObject.counts_.ContainsKey(type)) 
				{
					DisposableObject.counts_.Add(type, 0L);
				}
				
				// A subclass that calls this and then is disposed decrements its count twice.
				int count = (int)DisposableObject.counts_[type];

				DisposableObject.counts_[type] = count - 1;
			}
		}
	
		protected object lockObject_ = new object();
		
		private bool disposed_;
	}
}
