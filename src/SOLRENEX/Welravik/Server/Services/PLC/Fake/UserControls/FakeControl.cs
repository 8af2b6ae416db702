/*
 * Default panel for a fake PLC: a variable list linked to a setter control, both bound to the same
 * config and fake PLC.
 */
using System.Windows.Forms;
using SOLRENEX.Hardware.PLC.Fake;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
  public partial class FakeControl : UserControl {
    PlcConfig cfg;
    FakePLC   fakePlc;

    public FakeControl( PlcConfig cfg, FakePLC fakePlc ) {
      InitializeComponent();
			
			this.cfg     = cfg;
      this.fakePlc = fakePlc;

			varControl.SetProperties( cfg, fakePlc );
			varControl.AttachVariableControl( setVariableControl );
			setVariableControl.SetProperties( cfg, fakePlc );
		}
	}
}
