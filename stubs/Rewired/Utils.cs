// Stands in for Rewired's core (outside input plug-in): its utility classes (math, arrays,
// dictionaries, strings, guids, native buffers, a worker-thread queue, an instance tracker, a pool).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Rewired.Utils {
	public static class MathTools {
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static int Abs(int value) { return value < 0 ? -value : value; }
		public static float Abs(float value) { return value < 0f ? -value : value; }
		public static int Sign(int value) { return value > 0 ? 1 : (value < 0 ? -1 : 0); }
		public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static bool Approximately(float a, float b) {
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1E-44f);
		}

		// Maps value from [min, max] onto [newMin, newMax] linearly.
		public static float ValueInNewRange(float value, float min, float max, float newMin, float newMax) {
			if (max == min) return newMin;
			return newMin + (value - min) * (newMax - newMin) / (max - min);
		}
	}

	public static class ArrayTools {
		public static void Fill<T>(T[] array, T value) {
			if (array == null) return;
			for (int i = 0; i < array.Length; i++) array[i] = value;
		}
	}

	public static class CollectionTools {
		// The value under key converted to T, or default(T) when it is missing or of another kind.
		public static T GetDictionaryValueSafe<T>(Dictionary<string, object> dictionary, string key) {
			object value;
			if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value) || value == null) return default(T);
			if (value is T) return (T)value;
			try {
				return (T)Convert.ChangeType(value, typeof(T));
			} catch {
				return default(T);
			}
		}

		public static TValue GetDictionaryValueSafe<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key) {
			TValue value;
			if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value)) return default(TValue);
			return value;
		}
	}

	public static class StringTools {
		// Never null: control characters are dropped and the ends trimmed.
		public static string SanitizeDeviceString(string value) {
			if (value == null) return string.Empty;
			var sb = new StringBuilder(value.Length);
			foreach (char c in value) {
				if (!char.IsControl(c)) sb.Append(c);
			}
			return sb.ToString().Trim();
		}
	}

	public static class MiscTools {
		public static Guid CreateGuidHashSHA1(string value) {
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
			byte[] bytes = new byte[16];
			Array.Copy(hash, bytes, 16);
			return new Guid(bytes);
		}

		// The same vendor and product always give the same guid.
		public static Guid CreateHIDProductGuid(int vendorId, int productId) {
			return CreateGuidHashSHA1("HID:" + vendorId.ToString("x4") + ":" + productId.ToString("x4"));
		}
	}
}

namespace Rewired.Utils.Attributes {
	// Marks a static method that native code calls back (needed by ahead-of-time compilers).
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute {
		public Type type;
		public MonoPInvokeCallbackAttribute(Type type) { this.type = type; }
	}
}

namespace Rewired.Utils.Classes.Data {
	// A block of unmanaged memory, zeroed when made.
	public class NativeBuffer : IDisposable {
		private IntPtr _pointer;
		private int _length;

		public NativeBuffer(int size) {
			if (size < 0) throw new ArgumentOutOfRangeException("size");
			_length = size;
			_pointer = Marshal.AllocHGlobal(size > 0 ? size : 1);
			for (int i = 0; i < size; i++) Marshal.WriteByte(_pointer, i, 0);
		}

		~NativeBuffer() {
			Free();
		}

		public int Length { get { return _length; } }
		public IntPtr Pointer { get { return _pointer; } }

		public byte this[int index] {
			get { Check(index, 1); return Marshal.ReadByte(_pointer, index); }
			set { Check(index, 1); Marshal.WriteByte(_pointer, index, value); }
		}

		public void Write(byte value, int offset) { Check(offset, 1); Marshal.WriteByte(_pointer, offset, value); }
		public void Write(short value, int offset) { Check(offset, 2); Marshal.WriteInt16(_pointer, offset, value); }
		public void Write(ushort value, int offset) { Check(offset, 2); Marshal.WriteInt16(_pointer, offset, unchecked((short)value)); }
		public void Write(int value, int offset) { Check(offset, 4); Marshal.WriteInt32(_pointer, offset, value); }
		public short ReadShort(int offset) { Check(offset, 2); return Marshal.ReadInt16(_pointer, offset); }
		public ushort ReadUShort(int offset) { Check(offset, 2); return unchecked((ushort)Marshal.ReadInt16(_pointer, offset)); }

		public static explicit operator IntPtr(NativeBuffer buffer) {
			return buffer == null ? IntPtr.Zero : buffer._pointer;
		}

		public void Dispose() {
			Free();
			GC.SuppressFinalize(this);
		}

		private void Free() {
			if (_pointer == IntPtr.Zero) return;
			Marshal.FreeHGlobal(_pointer);
			_pointer = IntPtr.Zero;
		}

		private void Check(int offset, int size) {
			if (_pointer == IntPtr.Zero) throw new ObjectDisposedException("NativeBuffer");
			if (offset < 0 || offset + size > _length) throw new ArgumentOutOfRangeException("offset");
		}
	}

	// Hands messages to a handler on a worker thread. When maxQueueLength messages wait, Enqueue
	// waits for room if blocking, else the oldest message is dropped for the new one.
	public class ThreadedMessageQueue<T> : IDisposable {
		private readonly Queue<T> _queue = new Queue<T>();
		private readonly int _maxQueueLength;
		private readonly int _waitTimeoutMs;
		private readonly int _sleepMs;
		private readonly bool _blocking;
		private readonly Action<T> _handler;
		private readonly Thread _thread;
		private volatile bool _disposed;

		public ThreadedMessageQueue(int maxQueueLength, int waitTimeoutMs, int sleepMs, bool blocking, Action<T> handler) {
			_maxQueueLength = maxQueueLength > 0 ? maxQueueLength : 1;
			_waitTimeoutMs = waitTimeoutMs > 0 ? waitTimeoutMs : 1;
			_sleepMs = sleepMs;
			_blocking = blocking;
			_handler = handler;
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Enqueue(T message) {
			if (_disposed) return;
			lock (_queue) {
				while (_queue.Count >= _maxQueueLength) {
					if (!_blocking) _queue.Dequeue();
					else if (!Monitor.Wait(_queue, _waitTimeoutMs) || _disposed) return;
				}
				_queue.Enqueue(message);
				Monitor.PulseAll(_queue);
			}
		}

		private void Run() {
			while (!_disposed) {
				T message;
				lock (_queue) {
					if (_queue.Count == 0) Monitor.Wait(_queue, _waitTimeoutMs);
					if (_disposed || _queue.Count == 0) continue;
					message = _queue.Dequeue();
					Monitor.PulseAll(_queue);
				}
				try {
					if (_handler != null) _handler(message);
				} catch (Exception e) {
					Logger.LogError(e.ToString());
				}
				if (_sleepMs > 0) Thread.Sleep(_sleepMs);
			}
		}

		public void Dispose() {
			if (_disposed) return;
			_disposed = true;
			lock (_queue) {
				_queue.Clear();
				Monitor.PulseAll(_queue);
			}
			if (Thread.CurrentThread != _thread) _thread.Join(1000);
		}
	}
}

namespace Rewired.Utils.Classes.Utility {
	// Gives objects a number that native callbacks carry as their context, and finds them again.
	public class ObjectInstanceTracker {
		public static readonly ObjectInstanceTracker Default = new ObjectInstanceTracker();

		private readonly Dictionary<uint, object> _instances = new Dictionary<uint, object>();
		private uint _nextId = 1;

		public uint Register(object instance) {
			lock (_instances) {
				uint id = _nextId++;
				_instances[id] = instance;
				return id;
			}
		}

		public void Unregister(uint id) {
			lock (_instances) {
				_instances.Remove(id);
			}
		}

		public bool TryGetInstance<T>(uint id, out T instance) where T : class {
			lock (_instances) {
				object value;
				if (_instances.TryGetValue(id, out value)) {
					instance = value as T;
					return instance != null;
				}
			}
			instance = null;
			return false;
		}
	}

	public class ObjectPool<T> where T : class {
		private readonly Stack<T> _items;
		private readonly Func<T> _create;
		private readonly Action<T> _onReturn;

		public ObjectPool(int capacity, Func<T> create, Action<T> onReturn) {
			_items = new Stack<T>(capacity);
			_create = create;
			_onReturn = onReturn;
			for (int i = 0; i < capacity; i++) _items.Push(create());
		}

		public T Get() {
			lock (_items) {
				if (_items.Count > 0) return _items.Pop();
			}
			return _create();
		}

		public void Return(T item) {
			if (item == null) return;
			if (_onReturn != null) _onReturn(item);
			lock (_items) {
				_items.Push(item);
			}
		}
	}
}
