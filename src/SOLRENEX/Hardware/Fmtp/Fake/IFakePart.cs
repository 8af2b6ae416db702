using SOLRENEX.Utils;

namespace SOLRENEX.Hardware.Fmtp.Fake {

	// A part of a fake FMTP device: answers its own commands (null for the others)
	public interface IFakePart {

		/// <summary>
		/// The shown parts echo the request's SeqID in every reply.
		/// </summary>
		Command Process(Command message);

		void LoadFrom(ValueConfig cfg);

		void SaveTo(ValueConfig cfg);
	}
}
