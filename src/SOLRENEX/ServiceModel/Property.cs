/*
 * Abstract named property with untyped Get and Set and two events: OnChange for a changed value
 * and OnValueSet for each set. Refresh raises both without any change.
 */
using System;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel
{
	public abstract class Property : Named
	{
		static readonly ILogger logger = Logger.GetLogger<Property>();

		public delegate void ChangeEvent(Property prop);

		public event ChangeEvent OnChange;
		public event ChangeEvent OnValueSet;

		public Property(string name)
			: base(name)
		{
		}

		public abstract void Set(object value);

		public abstract object Get();

		public void Refresh()
		{
			InvokeChange();
			InvokeValueSet();
		}

		protected void InvokeValueSet()
		{
			try
			{
				if (OnValueSet != null) OnValueSet(this);
			}
			catch (Exception exc)
			{
				logger.Error(exc.ToString());
			}
		}

		/// <summary>
		/// Handler exceptions are logged; a handler that throws also stops the rest of that
		/// invocation list.
		/// </summary>
		protected void InvokeChange()
		{
			try
			{
				if (OnChange != null) OnChange(this);
			}
			catch (Exception exc)
			{
				logger.Error(exc.ToString());
			}
		}
	}
}
