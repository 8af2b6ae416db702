/*
 * Panel for the EVROTEC fake: a variable setter, a variable list and a protocol control, each
 * bound to the same config and fake PLC.
 */
using System.Windows.Forms;
using SOLRENEX.Welravik.Server.Services.PLC.Fake;
using SOLRENEX.Welravik.Server.Services.PLC;
using SOLRENEX.Hardware.PLC.Fake;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	public partial class EVROTECFakeControl : UserControl {
		PlcConfig cfg;
		FakePLC fakePlc;
		
		public EVROTECFakeControl(PlcConfig cfg, FakePLC fakePlc) {
			InitializeComponent();

			setVariableControl1.SetProperties( cfg, fakePlc );
			variablesControl1.SetProperties( cfg, fakePlc );
			// This links the list to the setter control.
			variablesControl1.AttachVariableControl( setVariableControl1 );
      protocolControl1.SetProperties( cfg, fakePlc );
			this.cfg = cfg;
			this.fakePlc = fakePlc;
		}
	}
}
