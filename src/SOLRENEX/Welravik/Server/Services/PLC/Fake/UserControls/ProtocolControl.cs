/*
 * Every half second, reads each addressable variable of the fake PLC as text. For any variable
 * whose text differs from the last reading, it puts a timestamped old -> new line at the top of
 * the list. SetProperties takes the baseline reading and starts the timer, so no lines appear
 * before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	/// <summary>
	/// Protocol of the fake PLC: a line for each change of a variable's value, newest first
	/// </summary>
	public class ProtocolControl : UserControl {
		PlcConfig.VariableConfig[] vars = new PlcConfig.VariableConfig[ 0 ];
		FakePLC fakePlc;
		Dictionary<string, string> last = new Dictionary<string, string>();

		ListBox list = new ListBox() { Dock = DockStyle.Fill };
		Timer timer = new Timer() { Interval = 500 };

		public ProtocolControl() {
			Controls.Add( list );
			timer.Tick += ( sender, e ) => Check();
		}

		public void SetProperties( PlcConfig cfg, FakePLC fakePlc ) {
			this.fakePlc = fakePlc;
			vars = cfg.Variables.Where( FakeVariables.HasAddress ).ToArray();
			foreach ( var var in vars )
				last[ var.Name ] = FakeVariables.Read( fakePlc, var );
			timer.Start();
		}

		void Check() {
			foreach ( var var in vars ) {
				var value = FakeVariables.Read( fakePlc, var );
				// Values are compared as text, so for an int array a change in any element shows
				// as a whole new joined line.
				if ( value == last[ var.Name ] )
					continue;
				// A line looks like "14:03:07 Pump: 0 -> 5".
				list.Items.Insert( 0, string.Format( "{0:HH:mm:ss} {1}: {2} -> {3}", DateTime.Now, var.Name, last[ var.Name ], value ) );
				last[ var.Name ] = value;
			}
		}

		protected override void Dispose( bool disposing ) {
			if ( disposing )
				timer.Dispose();
			base.Dispose( disposing );
		}
	}
}
