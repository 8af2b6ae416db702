/*
 * Typed property. Set converts and adjusts a raw value through overridable hooks and then goes to
 * SetModel. SetModel raises OnChange, and OnChangeValue with it, only when the value differs, and
 * raises OnValueSet every time. The async variants run the same work on a thread-pool task.
 */
using System;
using System.Threading.Tasks;

using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel
{
	public class Prop<T> : Property
	{
		static readonly ILogger logger = Logger.GetLogger(typeof(Prop<T>));

		public delegate void ChangeValueEvent(T value);
		public event ChangeValueEvent OnChangeValue;

		public T Value { get; protected set; }

		public Prop(string name, T init)
			: base(name)
		{
			Value = init;
			OnChange += new ChangeEvent(prop => { if (OnChangeValue != null) OnChangeValue(Value); });
		}

		public override void Set(object value)
		{
			var newValue = Convert(value);
			newValue = AdjustValue(newValue);
			SetModel(newValue);
		}

		public Task SetAsync(object value)
		{
			return Task.Factory.StartNew(() => Set(value));
		}

		public override object Get()
		{
			return Value;
		}

		public virtual void SetModel(T value)
		{
			// Equality uses object.Equals, so setting an equal value raises only OnValueSet.
			if (!object.Equals(Value, value))
			{
				Value = value;
				InvokeChange();
			}
			InvokeValueSet();
		}

		public Task SetModelAsync(T value)
		{
			return Task.Factory.StartNew(() => SetModel(value));
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		protected virtual T Convert(object value)
		{
			// Default conversion is a plain cast; a boxed int given to a Prop<long> throws
			// InvalidCastException because unboxing needs the exact type.
			return (T)value;
		}

		protected virtual T AdjustValue(T value)
		{
			return value;
		}
	}


}
