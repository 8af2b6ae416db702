/*
 * Simulates a two-valve gas mixer held in memory. Write commands store the mode, per-valve gas
 * type and target flow, warning threshold, init flag and CO2 settings, and read commands return
 * them. Mixer-wide flows are summed over the valves on every read. Valve-specific commands take
 * the valve id as their first data item and reply NoValve for ids other than 1 and 2. Commands
 * outside the switch return null, so the owning device tries its other parts.
 */
using System;
using SOLRENEX.Utils;
using System.Collections.Generic;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts {

	class GasMixer : IFakePart {

		/// <summary>
		/// Command IDs this part answers; any other ID falls through to the default case.
		/// </summary>
		const short ReadMixerMode = 1000;
		const short WriteMixerMode = 1001;
		const short ReadFlowmeterActFlow = 1010;
		const short IsReadyReadFillFlowmeter = 1011;
		const short ReadFillFlowmeter = 1012;
		const short WriteFlowmeterTargetFlow = 1013;
		const short ReadValveInfo = 1020;
		const short WriteValveGasType = 1021;
		const short WriteValvesInit = 1030;
		const short ReadValvesInit = 1031;
		const short ReadMixerFlow = 1040;
		const short WriteMixerFlow = 1041;
		const short ReadFlowWarn = 1050;
		const short WriteFlowWarn = 1051;
		const short GasIntoTheAir = 1070;
		const short GasIntoTheAirWrite = 1071;
		const short CO2InAirPpCRead = 1072;
		const short CO2InAirPpCWrite = 1073;

		/// <summary>
		/// Reply command IDs. Error replies carry the request's SeqID just as successful ones do.
		/// </summary>
		const short Ok = 100;
		const short RetBoolSingle = 102;
		const short RetIntegerSingle = 110;
		const short RetUShortSingle = 111;
		const short RetFloatSingle = 116;
		const short BadValFromFlowMeter = 130;
		const short NoValve = 302;
		const short BadGasMixerConfing = 307;
		const short NonMixerMode6 = 701;
		const short busyFilled = 2010;
		const short RetValveInfo = 2020;
		const short busyMixerFilledFlow = 2040;


		/// <summary>
		/// Per-valve state. Commands write only TargetFlow and UserGasType; the other values keep
		/// their defaults of 0 or false.
		/// </summary>
		private class Valve {

			public Byte ID { get; private set; }
            public float MaxFlow  { get; set; }      
            public bool Warning  { get; private set; }
            public Single TargetFlow   { get; set; }    
            public Single ActualFlow  { get; set; }      
            public byte FactoryGasType   { get; set; }   
            public byte UserGasType   { get;  set; }     

			public Valve(Byte id) {
				ID = id;
            }
		}

        /// <summary>
        /// While Mode is 0, the fill-ready query and the mixer-flow write both answer
        /// NonMixerMode6.
        /// </summary>
        public byte Mode { get; private set; }     
        public bool ValveInit { get; private set; }  
        public float FlowWarn { get; private set; }  
        public bool CO2InAir { get; private set; }   
        public UInt16 CO2InAirPpm { get; private set; }
        public Single TotalFlow { get { return getTotalActFlow(); } private set { } } // "Suma" całkowitego przepływu CALKOWITY NADMIAR (ActualFlow) lub całkowite zapotrzebowanie (TargetFlow).
        /// <summary>
        /// Both totals are recomputed from the valves on each read. For example, targets of 0.5 and
        /// 0.25 give a TargetFlow of 0.75.
        /// </summary>
        public Single TargetFlow { get { return getTotalTargetFlow(); } private set { } }

        /// <summary>
        /// Keyed by the same byte as each valve's ID, so looking up the id from a command finds the
        /// matching valve.
        /// </summary>
        private Dictionary<byte, Valve> valves = new Dictionary<byte, Valve>();

		public GasMixer() {
            //default values
            Mode = 0x00;
            ValveInit = false;
            FlowWarn = 0.05f;
            // Only valves 1 and 2 exist, and no command adds or removes valves.
            valves.Add(1, new Valve(0x01));
            valves.Add(2, new Valve(0x02));
            CO2InAir = false;
            CO2InAirPpm = 0x00;
        }
	
		public Command Process(Command message) {
			switch (message.CommandID) {
                // Mode is a byte, so the reply carries a boxed byte under RetIntegerSingle.
                case Parts.GasMixer.ReadMixerMode:
                    return new Command(GasMixer.RetIntegerSingle, message.SeqID, Mode);

                case Parts.GasMixer.WriteMixerMode:
                    // The first data item must unbox as exactly a byte, or InvalidCastException
                    // follows. Any byte is accepted, and a nonzero value unblocks the commands
                    // gated on mode.
                    Mode = (byte)message.Data[0];
                    return new Command(GasMixer.Ok, message.SeqID);

                case Parts.GasMixer.ReadValveInfo: {
					byte id = (byte)message.Data[0];
					if (!valves.ContainsKey(id)) {
						return new Command(GasMixer.NoValve, message.SeqID);
					}
					Valve valve = valves[id];
					// The reply holds max flow, factory gas type and user gas type, in that order.
					return new Command(GasMixer.RetValveInfo, message.SeqID, valve.MaxFlow, valve.FactoryGasType, valve.UserGasType);
				}

				// Zapis typ gazu aktualnie jaki jest używany przez zawór
				case Parts.GasMixer.WriteValveGasType: {
                    byte id = (byte)message.Data[0];
                    byte type = (byte)message.Data[1];
                    if (!valves.ContainsKey(id))
                    {
                        return new Command(GasMixer.NoValve, message.SeqID);
                    }
                    // Codes 0 to 8 pass. A code of 9, for example, gets BadValFromFlowMeter with
                    // the code list as text, and the valve keeps its old type.
                    if (type < 0 || type > 8)
                    {
                        return new Command(GasMixer.BadValFromFlowMeter, message.SeqID, "Value out of range <0;8> (0 - CO2| 1 - Air| 2 - N2| 3 - Ar| 4 - H2| 5 - CH4| 6 - He| 7 - O2| 8 - N/A)");         
                    }
                    Valve valve = valves[id];
                    valve.UserGasType = type;
                    return new Command(GasMixer.Ok, message.SeqID);
                }

                //Odczyt informacji o napełnieniu gwintu.
                case Parts.GasMixer.ReadFlowmeterActFlow: {
                    byte id = (byte)message.Data[0];
                    if (!valves.ContainsKey(id))
                    {
                        return new Command(GasMixer.NoValve, message.SeqID);
                    }
                    Valve valve = valves[id];         
                    // Replies with actual flow, target flow and warning under busyFilled, the same
                    // shape ReadFillFlowmeter uses.
                    return new Command(busyFilled, message.SeqID, valve.ActualFlow, valve.TargetFlow, valve.Warning);
                }

				//Odczyt czy nowa wartość wypełnienia jest gotowa do odczytu.
				case Parts.GasMixer.IsReadyReadFillFlowmeter: {
                    byte id = (byte)message.Data[0];
                    if (!valves.ContainsKey(id))
                    {
                        return new Command(GasMixer.NoValve, message.SeqID);
                    }
                    // Checked after the valve lookup, so a bad id answers NoValve even when Mode
                    // is 0.
                    if (Mode == 0)
                    {
                        return new Command(GasMixer.NonMixerMode6, message.SeqID);
                    }
                    Valve valve = valves[id];               
                    // Sends the fill ratio; actual 0.3 over target 0.6 gives 0.5. When both are 0,
                    // the float division yields NaN instead of throwing.
                    return new Command(busyFilled, message.SeqID,  valve.ActualFlow / valve.TargetFlow, 1.0f, valve.Warning);
                }

				//Odczyt właściwy wypełnienia rotametru.
				case Parts.GasMixer.ReadFillFlowmeter: {
                    byte id = (byte)message.Data[0];
                    byte ready = (byte)message.Data[1];
                    if (!valves.ContainsKey(id))
                    {
                        return new Command(GasMixer.NoValve, message.SeqID);
                    }
                    Valve valve = valves[id];                    
                    return new Command(busyFilled, message.SeqID, valve.ActualFlow, valve.TargetFlow, valve.Warning);
                }

                //Wartość docelowego przepływu dla rotametru. Wartość podana w wartościach rzeczywistych (np. 0,65 l/min)
                case Parts.GasMixer.WriteFlowmeterTargetFlow: {
                    byte id = (byte)message.Data[0];
                    // The value goes through ToString and float.TryParse, both in the current
                    // culture, so a float round-trips: 0.65 becomes "0.65" and back. Text that
                    // fails to parse gets BadGasMixerConfing.
                    string target = message.Data[1].ToString();
                    if (!valves.ContainsKey(id)) {
						return new Command(GasMixer.NoValve, message.SeqID);
					}
                    float val;
                    bool res = float.TryParse(target, out val);
                    if (res == false)
                    {
                        return new Command(GasMixer.BadGasMixerConfing, message.SeqID);
                    }
                    Valve valve = valves[id];
                    valve.TargetFlow = val; 
                    return new Command(GasMixer.Ok, message.SeqID);
                }

				//Określa czy zawory zostały adoptowane pod nowe przepływomierze i czy podano im minimalny i maksymalny przepływ.
                case Parts.GasMixer.ReadValvesInit:
                    return new Command(RetBoolSingle, message.SeqID, ValveInit);

				//Ustawia czy zawory zostały adoptowane pod nowe przepływomierze. 
				case Parts.GasMixer.WriteValvesInit: {
                        // The first data item must unbox as a bool.
                        ValveInit = (bool)message.Data[0];
                        return new Command(GasMixer.Ok, message.SeqID);
                }

                //Odczyt peencentowej wartości dla oflagowania za duży przepływ.
                case Parts.GasMixer.ReadFlowWarn:
                    return new Command(GasMixer.RetFloatSingle, message.SeqID, FlowWarn);

                //Zapis Odczyt peenetowej wartości dla oflagowania za duży przepływ.
                case Parts.GasMixer.WriteFlowWarn: {
					// Stored without a range check; ReadFlowWarn returns it unchanged.
					FlowWarn = (float)message.Data[0];
                    return new Command(GasMixer.Ok, message.SeqID);                   
                }

                //Odczyt całkowitego wypełnienia rotametru.
                case Parts.GasMixer.ReadMixerFlow: {
                    // Both values are sums over the two valves at the moment of the read.
                    return new Command(busyMixerFilledFlow, message.SeqID, TotalFlow, TargetFlow);
                }

                //Zapis całkowitego wypełnienia rotametru.
                case Parts.GasMixer.WriteMixerFlow: {
					float t = (float)message.Data[0];
                    // When Mode is 0, the reply is NonMixerMode6 and nothing is stored.
                    if(Mode == 0x00)
                    {
                        return new Command(GasMixer.NonMixerMode6, message.SeqID);
                    }
                    
                    TotalFlow = t;
                    return new Command(GasMixer.Ok, message.SeqID);
                }

                //Odczyt czy gaz "CO2" wchodzi z "air"
                case Parts.GasMixer.GasIntoTheAir:
                    return new Command(RetBoolSingle, message.SeqID, CO2InAir);

                //Zapis czy gaz "CO2" wchodzi z "air"
                case Parts.GasMixer.GasIntoTheAirWrite: {
                    CO2InAir = (bool)message.Data[0];
                    return new Command(GasMixer.Ok, message.SeqID);
                }

                //odczyt ppm zawatrtosci CO2 w gazie
                case Parts.GasMixer.CO2InAirPpCRead:
                    // Returned as a boxed UInt16 under RetUShortSingle.
                    return new Command(GasMixer.RetUShortSingle, message.SeqID, CO2InAirPpm);

                //zapis ppm zawatrtosci CO2 w gazie
                case Parts.GasMixer.CO2InAirPpCWrite: {
                    UInt16 v = (UInt16)message.Data[0];
                    // Values above 5000 are refused: 6000 leaves the stored ppm unchanged and
                    // replies BadGasMixerConfing, while 400 is stored.
                    if (v > 5000 || v < 0)
                    {
                        return new Command(GasMixer.BadGasMixerConfing, message.SeqID);
                    }
                    CO2InAirPpm = v;
                    return new Command(GasMixer.Ok, message.SeqID);
                }

                default:
					return null;
			}
		}

        public void SaveTo(ValueConfig cfg) {
		}

		public void LoadFrom(ValueConfig cfg) {
		}

        //Calculating values   
        private float getTotalActFlow()
        {
            // Sums in dictionary order; if no valve flow has been set, the result is 0.
            Single total = 0.0f;
            foreach (Valve v in valves.Values)
            {
                total = total + v.ActualFlow;
            }
            return total;
        }

        private float getTotalTargetFlow()
        {
            Single total = 0.0f;
            foreach (Valve v in valves.Values)
            {
                total = total + v.TargetFlow;
            }
            return total;

        } 

	}

}
