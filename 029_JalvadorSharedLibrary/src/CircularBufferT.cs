namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Circular buffer.
	/// </summary>
	public class CircularBufferT<T> where T : new()
	{
		/// <summary>
		/// A singly linked node. The last node's Next always points back to the first.
		/// </summary>
		private class BufferNode
		{
			public BufferNode Next { get; set; }
			public T Value { get; set; }
		}

		/// <summary> The first node of the circular buffer. </summary> <see cref="CircularBufferT{T}"/>
		private BufferNode _firstNode = null;
		/// <summary> The current node of the circular buffer. </summary> <see cref="CircularBufferT{T}"/>
		private BufferNode _currentNode = null;

		public CircularBufferT() : this(0) { }
		public CircularBufferT(uint size) : this(size, new T()) { }
		public CircularBufferT(uint size, T initialValue)
		{
			this.Resize(size, initialValue);
		}

		public void Resize(uint size)
		{
			this.Resize(size, new T());
		}

		/// <summary>
		/// Resizes the buffer to a certain size.
		/// </summary>
		public void Resize(uint size, T initialValue)
		{
			if (null != _firstNode)
			{
				// The old ring is dropped entirely, so Resize never keeps existing values.
				_firstNode = null;
				_currentNode = null;
			}

			if (size > 0)
			{
				for (uint index = 0; index < size; index++)
				{
					var node = _currentNode;

					// Every node gets the same initialValue instance. For a reference T, all slots
					// share one object until Next overwrites them.
					_currentNode = new BufferNode() { Value = initialValue };

					if (null == node)
						node = this._firstNode = _currentNode;
					else
						node.Next = this._currentNode;

					// The ring is re-closed after each append, so it stays circular at every step.
					this._currentNode.Next = _firstNode;
				}
			}
		}

		/// <summary>
		/// Move to the next position in the buffer.
		/// </summary>
		/// <param name="value">Value that will be inserted in the buffer.</param>
		public void Next(T value)
		{
			// Advances before writing, so the value overwrites the oldest slot. A size-0 buffer
			// has no nodes, and this throws NullReferenceException.
			this._currentNode = this._currentNode.Next;
			this._currentNode.Value = value;
		}

		public delegate void NodePeekFunc(T value);

		/// <summary>
		/// Peeks the entire contents of the buffer.
		/// </summary>
		/// <param name="func">A function to call for each position.</param>
		public void Peek(NodePeekFunc func)
		{
			BufferNode node = _firstNode;
			while (node != null)
			{
				func(node.Value);

				// The walk stops when it wraps back to the first node. It always starts at
				// _firstNode, not at the newest value, so the order is by slot.
				node = (node.Next == _firstNode) ? null : node.Next;
			}
		}
  }
}
