/*
 * Lists each addressable variable of the fake PLC with its type and current value, refreshing
 * values every half second. It copies the clicked row's name and value into the attached
 * SetVariableControl. RefreshValues indexes rows by the vars array, which holds because
 * SetProperties adds one row per variable in that order.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	/// <summary>
	/// The variables of the fake PLC with their values (refreshed twice a second); a click passes one to the SetVariableControl
	/// </summary>
	public class VariablesControl : UserControl {
		PlcConfig.VariableConfig[] vars = new PlcConfig.VariableConfig[ 0 ];
		FakePLC fakePlc;
		SetVariableControl setControl;

		ListView list = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
		Timer timer = new Timer() { Interval = 500 };

		public VariablesControl() {
			list.Columns.Add( "Name", 150 );
			list.Columns.Add( "Type", 70 );
			list.Columns.Add( "Value", 110 );
			Controls.Add( list );
			timer.Tick += ( sender, e ) => RefreshValues();
			list.SelectedIndexChanged += list_SelectedIndexChanged;
		}

		public void SetProperties( PlcConfig cfg, FakePLC fakePlc ) {
			this.fakePlc = fakePlc;
			vars = cfg.Variables.Where( FakeVariables.HasAddress ).ToArray();
			foreach ( var var in vars )
				list.Items.Add( new ListViewItem( new[] { var.Name, var.Type, string.Empty } ) );
			RefreshValues();
			timer.Start();
		}

		public void AttachVariableControl( SetVariableControl control ) {
			setControl = control;
		}

		void RefreshValues() {
			for ( int i = 0; i < vars.Length; i++ )
				list.Items[ i ].SubItems[ 2 ].Text = FakeVariables.Read( fakePlc, vars[ i ] );
		}

		void list_SelectedIndexChanged( object sender, EventArgs e ) {
			// A click before a SetVariableControl is attached does nothing, as does a change that
			// clears the selection.
			if ( setControl == null || list.SelectedIndices.Count == 0 )
				return;
			var item = list.Items[ list.SelectedIndices[ 0 ] ];
			// The value passed is the text last shown, which can be up to half a second old.
			setControl.Select( item.SubItems[ 0 ].Text, item.SubItems[ 2 ].Text );
		}

		protected override void Dispose( bool disposing ) {
			if ( disposing )
				timer.Dispose();
			base.Dispose( disposing );
		}
	}
}
