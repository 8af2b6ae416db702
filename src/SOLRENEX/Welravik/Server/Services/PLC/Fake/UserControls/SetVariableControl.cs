/*
 * Lets the user write a value into a named variable of the fake PLC. It also holds FakeVariables,
 * the text conversions that this control, the variables list and the protocol share. Reading turns
 * a variable into text according to its config kind and type; writing parses that text back into
 * words at the variable's address. DoubleVarCfg variables have no address here and are left out of
 * all three controls.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SOLRENEX.Hardware.PLC;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	/// <summary>
	/// Sets one variable of the fake PLC: its name, the value, "Set"
	/// </summary>
	public class SetVariableControl : UserControl {
		PlcConfig cfg;
		FakePLC fakePlc;

		ComboBox comboName = new ComboBox() { Location = new Point( 3, 12 ), Width = 140 };
		TextBox textValue = new TextBox() { Location = new Point( 149, 12 ), Width = 80 };
		Button buttonSet = new Button() { Location = new Point( 235, 11 ), Width = 70, Text = "Set" };

		public SetVariableControl() {
			Controls.AddRange( new Control[] { comboName, textValue, buttonSet } );
			buttonSet.Click += buttonSet_Click;
		}

		public void SetProperties( PlcConfig cfg, FakePLC fakePlc ) {
			this.cfg = cfg;
			this.fakePlc = fakePlc;
			comboName.Items.AddRange( cfg.Variables.Where( FakeVariables.HasAddress ).Select( v => v.Name ).ToArray() );
		}

		/// <summary>Takes the variable chosen in the list of variables</summary>
		public void Select( string name, string value ) {
			comboName.Text = name;
			textValue.Text = value;
		}

		void buttonSet_Click( object sender, EventArgs e ) {
			// The lookup uses the typed name, so a name typed by hand works as well as one picked
			// from the list.
			var var = cfg.Variables.FirstOrDefault( v => v.Name == comboName.Text && FakeVariables.HasAddress( v ) );
			try {
				// An unknown name and any parse error from Write end in the same error box.
				if ( var == null )
					throw new Exception( "Unknown variable: " + comboName.Text );
				FakeVariables.Write( fakePlc, var, textValue.Text );
			} catch ( Exception ex ) {
				MessageBox.Show( ex.Message, "Fake PLC", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}
	}

	/// <summary>
	/// The value of a configured variable in the memory of the fake PLC, as text
	/// </summary>
	static class FakeVariables {
		public static bool HasAddress( PlcConfig.VariableConfig var ) {
			// Only DoubleVarCfg entries are excluded.
			return !( var is PlcConfig.DoubleVarCfg );
		}

		public static string Read( FakePLC fake, PlcConfig.VariableConfig var ) {
			if ( var is PlcConfig.BoolVarCfg ) {
				var b = (PlcConfig.BoolVarCfg)var;
				// A bool is one bit of a word, shown as True or False.
				return fake[ b.Address, b.Bit ].ToString();
			}
			if ( var is PlcConfig.IntArrayVarCfg ) {
				var a = (PlcConfig.IntArrayVarCfg)var;
				// Reads Length words starting at Address, joined with commas, for example
				// "1,0,42".
				return string.Join( ",", Enumerable.Range( a.Address, a.Length ).Select( i => fake[ i ] ) );
			}
			if ( var is PlcConfig.IntVarCfg ) {
				var i = (PlcConfig.IntVarCfg)var;
				// plclong reads a 32-bit value through ReadInt32. plcint and intinput show the
				// word as signed, so 65535 reads as -1. Other int types show it unsigned.
				if ( var.Type == "plclong" )
					return fake.ReadInt32( i.Address, (int)DataType.WORD ).ToString();
				if ( var.Type == "plcint" || var.Type == "intinput" )
					return ( (short)fake[ i.Address ] ).ToString();
				return fake[ i.Address ].ToString();
			}
			// Any other kind reads as empty text.
			return string.Empty;
		}

		public static void Write( FakePLC fake, PlcConfig.VariableConfig var, string text ) {
			if ( var is PlcConfig.BoolVarCfg ) {
				var b = (PlcConfig.BoolVarCfg)var;
				// "1" is true and "0" is false; other text goes to bool.Parse, which accepts True
				// or False in any case and throws on anything else.
				fake[ b.Address, b.Bit ] = text == "1" || ( text != "0" && bool.Parse( text ) );
			} else if ( var is PlcConfig.IntArrayVarCfg ) {
				var a = (PlcConfig.IntArrayVarCfg)var;
				var values = text.Split( ',' );
				// Values beyond Length are ignored, and missing values leave their words
				// unchanged. Each value is cut to 16 bits, so -1 writes 65535.
				for ( int i = 0; i < values.Length && i < a.Length; i++ )
					fake[ a.Address + i ] = (ushort)int.Parse( values[ i ] );
			} else if ( var.Type == "plclong" ) {
				// The int is split into two words from its bytes. On a little-endian machine
				// 0x12345678 gives bytes 78 56 34 12, so the first word is 0x7856 and the second
				// 0x3412.
				var data = BitConverter.GetBytes( int.Parse( text ) );
				int addr = ( (PlcConfig.IntVarCfg)var ).Address;
				fake[ addr ] = (ushort)( ( data[ 0 ] << 8 ) | data[ 1 ] );
				fake[ addr + 1 ] = (ushort)( ( data[ 2 ] << 8 ) | data[ 3 ] );
			} else {
				// Any remaining kind is treated as an IntVarCfg: the cast throws for another kind,
				// and only the low 16 bits of the value are kept.
				fake[ ( (PlcConfig.IntVarCfg)var ).Address ] = (ushort)int.Parse( text );
			}
		}
	}
}
