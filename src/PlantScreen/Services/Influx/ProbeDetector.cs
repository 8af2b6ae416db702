/*
 * Turns a watched IntProp or BoolProp into a Detector: each change sets State and a numeric Value,
 * then raises the signal. A bool true maps to error with Value 1. An int outside [min, max] maps
 * to error, and Value holds the number. Besides OnChange, the first OnValueSet is handled once.
 */
using SOLRENEX.Welravik.Server.Services.Monitor;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System;

namespace PlantScreen.Services.Influx
{
	/// <summary>
	/// Detector that watches a probe value.
	/// </summary>
	public class ProbeDetector : Detector
	{
		private readonly string message;
		private Property prop;
		// needed level
		private double levelMin = double.MinValue;
		/// <summary>
		/// Only the int constructors set these thresholds; the bool path never reads them.
		/// </summary>
		private double levelMax = double.MaxValue;

		public double Value { get; protected set; }

		/// <summary>
		/// Constructor specifying some option and thresholds.
		/// </summary>
		public ProbeDetector(string name, IntProp prop, string caption, String message)
			: this(name, prop, caption, message, int.MinValue, int.MaxValue)
		{ }

		/// <summary>
		/// Constructor specifying some option and thresholds.
		/// </summary>
		public ProbeDetector(string name, IntProp prop, string caption, String message, int min, int max)
			: base(name, DetectorState.init, caption)
		{
			this.prop = prop;
			this.message = message;
			levelMin = min;
			levelMax = max;
			prop.OnChange += IntChange;
			prop.OnValueSet += Prop_OnValueSet;
		}

		/// <summary>
		/// Constructor specifying some option and thresholds.
		/// </summary>
		public ProbeDetector(string name, BoolProp prop, string caption, String message)
			: base(name, DetectorState.init, caption)
		{
			this.prop = prop;
			this.message = message;
			prop.OnChange += BoolChange;
			prop.OnValueSet += Prop_OnValueSet;
		}

		private void Prop_OnValueSet(Property prop)
		{
			// Detaching first makes this handler run for a single value set; later updates depend
			// on OnChange.
			prop.OnValueSet -= Prop_OnValueSet;
			if (this.prop is BoolProp)
				BoolChange(prop);
			if (this.prop is IntProp)
				IntChange(prop);
		}

		private void BoolChange(Property prop)
		{
			var value = (bool)prop.Get();
			State = value ? DetectorState.error : DetectorState.ok;
			Value = value ? 1 : 0;
			InvokeSignal(this);
		}
		
		private void IntChange(Property prop)
		{
			var value = (int)prop.Get();
			// For example, with min 0 and max 100, a value of 150 gives error with Value 150, and
			// 100 gives ok. The four-argument constructor uses the full int range, so its result
			// is always ok.
			var outOfRange = value < levelMin ||
				value > levelMax;
			State = outOfRange ? DetectorState.error : DetectorState.ok;
			Value = value;
			InvokeSignal(this);
		}

		public override string GetMessage()
		{
			return message;
		}
	}
}
