/*
 * Holds a wait handle that is set once a typed property's value passes a test, either when the
 * handle is created or on a later OnChange. Also holds TrueToFalse, which detects a falling edge
 * between calls.
 */
using System;
using System.Threading;

namespace SOLRENEX.ServiceModel
{
	public class PropertyEvent<T> : EventWaitHandle
	{
		Prop<T> prop;
		Func<T, bool> test;

		public PropertyEvent(Prop<T> prop, T value)
			: this(prop, v => object.Equals(v, value))
		{
		}
		public PropertyEvent(Prop<T> prop, Func<T, bool> test)
			: base(false, EventResetMode.ManualReset)
		{
			this.prop = prop;
			this.test = test;
			prop.OnChange += new Property.ChangeEvent(Test);
			// The current value is tested at once, so a property that already matches sets the
			// handle without waiting for a change.
			if (test(this.prop.Value)) Set();
		}

		private void Test(Property prop)
		{
			if (test(this.prop.Value)) Set();
		}

		protected override void Dispose(bool explicitDisposing)
		{
			// Removal with a new delegate works because delegates compare equal when they have the
			// same target and method.
			prop.OnChange -= new Property.ChangeEvent(Test);
			base.Dispose(explicitDisposing);
		}
	}

	public class TrueToFalse
	{
		bool last;
		public TrueToFalse(bool actual)
		{
			last = actual;
		}

		/// <summary>
		/// Returns true only on a true-to-false step: after true, Test(false) gives true, and a
		/// second Test(false) gives false.
		/// </summary>
		public bool Test(bool value)
		{
			var result = last && !value;
			last = value;
			return result;
		}
	}
}
