/*
 * Simulates three motion axes. Commands read positions, limits, error and status bytes, or set a
 * target. A background thread moves each actual position one unit toward its target on every loop
 * pass. The command handler and that thread share the axis array.
 */
using SOLRENEX.Utils;
using System.Threading;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts {
	class AxisPart : IFakePart {

		const short ReadActualPosition = 1020;
		const short ReadTargetPosition = 1022;
		const short SetTargetPosition = 1023;
		const short ReadMaxPosition = 1026;
		const short ReadError = 1050;
		const short ReadStatus = 1052;

		const short OK_ID = 100;
		const short RetByteSingle = 110;
		const short RetIntSingle = 115;

		struct Axis {
			public int Actual;
			public int Target;
			public int Max;
			public byte Error;
			public byte Status;
		}

		/// <summary>
		/// Indexed by the first data byte of each command; an index of 3 or more throws
		/// IndexOutOfRangeException.
		/// </summary>
		Axis[] axis = new Axis[3];

		public AxisPart() {
			// setup axis
			axis[0].Max = 10000;
			axis[1].Max = 11000;
			axis[2].Max = 5000;
			// Marked as background so the endless loop does not keep the process alive; it starts
			// as soon as the part is built.
			new Thread(() => {
				Simulate();
			}){ IsBackground = true }.Start();
		}

		public Command Process(Command message) {
			switch (message.CommandID) {
				case ReadActualPosition: {
					int index = (byte)message.Data[0];
					return new Command(RetIntSingle, message.SeqID, axis[index].Actual);
				}
				case ReadTargetPosition: {
					int index = (byte)message.Data[0];
					return new Command(RetIntSingle, message.SeqID, axis[index].Target);
				}
				case SetTargetPosition: {
					int index = (byte)message.Data[0];
					// Unboxing requires the boxed value to be exactly an int, so the command's
					// definition must declare that type, or InvalidCastException follows.
					int pos = (int)message.Data[1];
					axis[index].Target = pos;
					return new Command(OK_ID, message.SeqID);
				}
				case ReadMaxPosition: {
					int index = (byte)message.Data[0];
					return new Command(RetIntSingle, message.SeqID, axis[index].Max);
				}
				case ReadError: {
					int index = (byte)message.Data[0];
					return new Command(RetByteSingle, message.SeqID, axis[index].Error);
				}
				case ReadStatus: {
					int index = (byte)message.Data[0];
					return new Command(RetByteSingle, message.SeqID, axis[index].Status);
				}
				default: {	
					// Null lets the owning device try its next part.
					return null;
				}
			}
		}

		// Симуляция перемещения осей со скоростью 1000 шаг/с
		void Simulate() {
			// Axis is a struct, so changes must go through the array element; copying ax[i] into a
			// local would move nothing. Example: reaching target 500 from 0 takes 500 passes, so
			// at least half a second given the 1 ms sleep.
			Axis[] ax = axis;
			while (true) {
				if (ax[0].Actual < ax[0].Target) {
					ax[0].Actual++;
				}
				if (ax[0].Actual > ax[0].Target) {
					ax[0].Actual--;
				}
				if (ax[1].Actual < ax[1].Target) {
					ax[1].Actual++;
				}
				if (ax[1].Actual > ax[1].Target) {
					ax[1].Actual--;
				}
				if (ax[2].Actual < ax[2].Target) {
					ax[2].Actual++;
				}
				if (ax[2].Actual > ax[2].Target) {
					ax[2].Actual--;
				}
				Thread.Sleep(1);
			}
		}

		public void LoadFrom(ValueConfig cfg) {}
		public void SaveTo(ValueConfig cfg) {}

	}
}
