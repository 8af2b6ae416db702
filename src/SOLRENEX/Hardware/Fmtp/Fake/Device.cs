/*
 * Base of the fake device classes. Subclass constructors append parts to a list, and the parts are
 * asked in insertion order. The first non-null reply wins, and a command that no part answers
 * throws.
 */
using System;
using SOLRENEX.Utils;
using System.Collections.Generic;

namespace SOLRENEX.Hardware.Fmtp.Fake {

	abstract class Device : IFakePart {

		protected List<IFakePart> list = new List<IFakePart>();

		public Device() {}

		public virtual Command Process(Command message) {
			foreach (IFakePart part in list) {
				Command answer = part.Process(message);
				if (answer != null) {
					return answer;
				}
			}
			throw new Exception("Not served message!");
		}

		public void LoadFrom(ValueConfig cfg) {
		}

		public void SaveTo(ValueConfig cfg) {
		}
	}

}
