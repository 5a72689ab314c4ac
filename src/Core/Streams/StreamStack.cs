using System;
using System.Collections.Generic;

namespace Galsabex.Payments.Core.Streams
{
	/// <summary>
	/// An <see cref="IStream"/> made of a base stream with <see cref="IStreamModifier"/> layers
	/// stacked on top of it. Reads and writes go through the top layer.
	/// </summary>
	public class StreamStack : StreamBase
	{
		/// <summary>
		/// Initialize a stack holding only the base stream.
		/// </summary>
		/// <param name="baseStream">The bottom of the stack; the stack owns it and disposes it.</param>
		public StreamStack(IStream baseStream)
		{
			baseStream_ = baseStream;
			top_ = baseStream;
		}

		/// <summary>
		/// Attach a layer to the current top of the stack, then make it the top.
		/// </summary>
		/// <param name="modifier">The layer to push; the stack owns it once it is attached.</param>
		public void PushModifier(IStreamModifier modifier)
		{
			ThrowOnDisposed();

			modifier.AttachModifiedStream(top_);
			modifiers_.Push(modifier);
			top_ = modifier;
		}

		/// <summary>
		/// Read through the top of the stack.
		/// </summary>
		public override int Read(ByteArray buffer, int index, int minCount, int maxCount, TimeSpan timeout)
		{
			ThrowOnDisposed();
			return top_.Read(buffer, index, minCount, maxCount, timeout);
		}

		/// <summary>
		/// Write through the top of the stack.
		/// </summary>
		public override int Write(ByteArray buffer, int index, int count, TimeSpan timeout)
		{
			ThrowOnDisposed();
			return top_.Write(buffer, index, count, timeout);
		}

		/// <summary>
		/// Release the layers from the top down, then the base stream.
		/// </summary>
		protected override void OnDispose()
		{
			while (modifiers_.Count > 0)
			{
				modifiers_.Pop().Dispose();
			}
			baseStream_.Dispose();
		}

		/// <summary>
		/// The stream at the bottom of the stack
		/// </summary>
		private IStream baseStream_;

		/// <summary>
		/// The layer that reads and writes go through; the base stream while no layer is pushed
		/// </summary>
		private IStream top_;

		/// <summary>
		/// The pushed layers, the top one last in
		/// </summary>
		private Stack<IStreamModifier> modifiers_ = new Stack<IStreamModifier>();
	}
}
