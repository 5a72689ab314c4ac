namespace Galsabex.Payments.Core.Logging
{
	/// <summary>
	/// Base class that should be used for all the appenders.
	/// 
	/// Ovveride the Open and Close methods is you need your appender to
	/// do soemthing at open or close time.
	/// </summary>
	public abstract class AppenderBase : IAppender
	{
		/// <summary>
		/// Required Append fucntion to write the event.
		/// </summary>
		/// <param name="theEvent">The event to write.</param>
		public abstract void Append(Event theEvent);

		/// <summary>
		/// Required Append fucntion to write the simple event.
		/// </summary>
		/// <param name="theEvent">The event to write.</param>
		public abstract void Append(SimpleEvent theEvent);

		/// <summary>
		/// Open and register the appender.
		/// </summary>
		public virtual void Open()
		{
			// An appender receives no events until Open has run, so overrides of Open must still
			// call base.Open.
			EventManager.RegisterAppender(this);
		}

		/// <summary>
		/// Close and deregister the appender.
		/// </summary>
		public virtual void Close()
		{
			// Once this returns, EventManager hands no further events to the appender.
			EventManager.DeRegisterAppender(this);
		}
	}
}
