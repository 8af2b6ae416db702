/*
 * Blocking waits until a property holds a value, built on PropertyEvent. Overloads add a timeout,
 * which raises TimeoutException, and a stop handle, which raises StopException. Get<T> casts the
 * untyped value of a property.
 */
using System;
using System.Threading;

namespace SOLRENEX.ServiceModel
{
	public static class PropertyExtension
	{
		public static void WaitFor<T>(this Prop<T> prop, T value)
		{
			using (var pe = new PropertyEvent<T>(prop, value)) pe.WaitOne();
		}

		public static void WaitFor<T>(this Prop<T> prop, T value, TimeSpan timeout)
		{
			using (var pe = new PropertyEvent<T>(prop, value))
				if (!pe.WaitOne(timeout)) throw new TimeoutException(string.Format("Timeout: {0} wait for {1}", prop.Name, value));
		}

		public static void WaitFor<T>(this Prop<T> prop, T value, WaitHandle stop, TimeSpan timeout)
		{
			using (var pe = new PropertyEvent<T>(prop, value))
			{
				// Index 0 means the value was reached and index 1 means stop was signalled. If
				// both are set, WaitAny returns the lower index, so reaching the value wins.
				var index = WaitHandle.WaitAny(new WaitHandle[] { pe, stop }, timeout);
				if (index == WaitHandle.WaitTimeout) throw new TimeoutException(string.Format("Timeout: {0} wait for {1}", prop.Name, value.ToString()));
				if (index == 1) throw new StopException();
			}
		}

		public static void WaitFor<T>(this Prop<T> prop, T value, WaitHandle stop, TimeSpan timeout, string message)
		{
			using (var pe = new PropertyEvent<T>(prop, value))
			{
				var index = WaitHandle.WaitAny(new WaitHandle[] { pe, stop }, timeout);
				if (index == WaitHandle.WaitTimeout) throw new TimeoutException("Timeout:" + message);
				if (index == 1) throw new StopException();
			}
		}

		public static void WaitFor<T>(this Prop<T> prop, T value, WaitHandle stop)
		{
			using (var pe = new PropertyEvent<T>(prop, value))
			{
				// With no timeout this waits until one of the two handles is set.
				var index = WaitHandle.WaitAny(new WaitHandle[] { pe, stop });
				if (index == 1) throw new StopException();
			}
		}

		public static T Get<T>(this Property prop)
		{
			return (T)prop.Get();
		}
	}
}
