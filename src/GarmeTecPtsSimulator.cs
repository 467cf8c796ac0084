/*
 * Simulates an acquisition module: WriteAcq takes command frames, stores their settings in fields,
 * and for acquisition commands rebuilds the shared signals byte list; ReadAcq then copies that
 * list, a trigger flag or phase-meter values into the caller's buffer, depending on the endpoint.
 * Two generators fill the list: one gives interleaved 12-bit waveform samples built from the param
 * table and the selected inputs, the other a 15-byte frame from the simulated source or load
 * state. A settings command must come before an acquisition command, because nbPoints,
 * samplingFreq, inputs and range come from it. InitParameters, InitSourceLoadSwitch and
 * SetEncoderValue set the values the generators and ReadAcq use.
 */
using System;
using System.Collections;
using System.Threading;
using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq.Resources.Translation;

namespace RaltaLia.GarmeTec.Acq
{
	public class GarmeTecPtsSimulator : GarmeTecPtsServer
	{
		/// <summary>
		/// Byte list shared by the generators and ReadAcq; each generator clears it and refills it,
		/// and ReadAcq only reads it.
		/// </summary>
		private ArrayList signals;

		private string			serialNumber = "";
		private long			firstInitTime;

		/// <summary>
		/// One signal description per channel; Generate9063Inputs sets max and min on each call,
		/// and InitParameters sets the waveform fields.
		/// </summary>
		private LVEmsSignal[]	param = new LVEmsSignal[16];
		private int				nbPoints;
		private byte			nbInputs;
		private byte[]			inputs;
		private double			samplingFreq;
		private byte			range;
		private bool			encoder;

		/// <summary>
		/// sourceLoadType is compared with lastSourceLoadType so that a repeated command of the
		/// same type can measure the time since the previous one.
		/// </summary>
		private int				sourceLoadType;
		private int				lastSourceLoadType;
		private int				parameterType;
		private float			voltage;
		private float			current;
		private float			temperature;
		private float			speed;
		private float			torque;

		private long			lastTime;
		/// <summary>
		/// Seconds between two successive commands of the same source or load type, used as the
		/// time step of the power-supply state updates.
		/// </summary>
		private double			delay;

		private Random			rnd = new Random();

		private int				sourceLoadState;

		/// <summary>
		/// Stays -1 until SET_INIT_CONTROL, and chooses what ReadAcq returns for endpoints other
		/// than Main and Trig; 29 is the phase meter.
		/// </summary>
		private int				functionNo = -1;
		private float			encoderValue;

		/// <summary>
		/// trigHard is set by a triggered acquisition, and trigDetected is set by GenerateWaveForm
		/// when any sample exceeds trigLevel.
		/// </summary>
		private bool			trigHard;
		private float			trigLevel;
		private bool			trigDetected;

		private bool			started;
		/// <summary>
		/// Phase accumulators in degrees, plus the tick count of the last phase-meter read.
		/// </summary>
		private double			phaseE3;
		private double			phaseE4;
		private long			tInit;
		
		/// <summary>
		/// Raw limits are 0..0x0FFE for the 8 inputs and 0..0x0FFF for the 2 outputs, and the
		/// analog ranges are ±10, which channels 8 to 15 take over later; firstInitTime is time
		/// zero for the waveforms, so successive captures stay continuous in time.
		/// </summary>
		public GarmeTecPtsSimulator(int sn) 
		{
			serialNumber		= sn.ToString();

			signals				= new ArrayList();
			firstInitTime		= DateTime.Now.Ticks;

			inputs				= new byte[16];

			for(int i=0;i<8;i++)
			{
				inputHighMax[i] = 0x0FFE;
				inputHighMin[i] = 0x0000;

				inputLowMax[i]	= 0x0FFE;
				inputLowMin[i]	= 0x0000;

				inputAIMax[i]	= 0x0FFE;
				inputAIMin[i]	= 0x0000;

				inputAIMaxRange[i] = 10;
				inputAIMinRange[i] = -10;
			}

			for(int i=0;i<2;i++)
			{
				outputAOMax[i] = 0x0FFF;
				outputAOMin[i] = 0x0000;
			}

			for(int i=0;i<16;i++)
			{
				param[i] = new LVEmsSignal();
			}
		}

		/// <summary>
		/// The reported number is the serial plus one, with a suffix chosen for serials 0, 1 and 2
		/// and a common one otherwise; for example, serial 1 gives "2" followed by Strings.Module1.
		/// </summary>
		public override void GetModuleSerialNumber(ref string sn)
		{
			switch(serialNumber)
			{
				case("0"):
					sn = (Convert.ToInt16(serialNumber) + 1).ToString() + Strings.Module0;
					break;
				case("1"):
					sn = (Convert.ToInt16(serialNumber) + 1).ToString() + Strings.Module1;
					break;
				case("2"):
					sn = (Convert.ToInt16(serialNumber) + 1).ToString() + Strings.Module2;
					break;
				default:
					sn = (Convert.ToInt16(serialNumber) + 1).ToString() + Strings.ModuleN;
					break;
			}
		}

		/// <summary>
		/// Main, and Trig with more than one byte, receive the sample bytes; Trig with one byte or
		/// less receives the trigger flag; any other endpoint is answered by functionNo.
		/// </summary>
		public override bool ReadAcq(int length, byte[] data, byte endPoint)
		{
			if(endPoint == (byte)LVEmsGlobal.EndPoints.Main || (endPoint == (byte)LVEmsGlobal.EndPoints.Trig && length > 1))
			{
				if(encoder)
				{
					// Only length-2 signal bytes are copied. Bytes past the generated count are
					// left unchanged.
					for(int i=0;i<length-2;i++)
					{
						if(i < signals.Count)
							data[i] = (byte)signals[i];
					}
					// The encoder is offset by 32768 so that the range -32768..32767 fits in two
					// unsigned bytes, the low byte at length-512 and the high byte at length-511,
					// where the receiver reads it. Example: -1 gives 32767, 0xFF then 0x7F.
					data[length-511] = (byte)((encoderValue + 32768)/256);	// ENCODER_MSB (9063)
					data[length-512] = (byte)((encoderValue + 32768)%256);	// ENCODER_LSB (9063)
				}
				else
				{
					// Without the encoder the whole buffer length is available; if the list is
					// shorter, the rest of data is left as it was.
					for(int i=0;i<length;i++)
					{
						if(i < signals.Count)
							data[i] = (byte)signals[i];
					}
				}
			}
			else if(endPoint == (byte)LVEmsGlobal.EndPoints.Trig)
			{
				// A pending triggered acquisition reports whether its samples crossed trigLevel,
				// and only once; after that, and when no triggered acquisition is pending, the
				// read returns 1.
				if(trigHard)
				{
					data[0] = trigDetected ? (byte)1 : (byte)0;
					trigHard = false;
				}
				else
					data[0] = 1;
			}
			else
			switch(functionNo)
			{
				// While started, each read advances both phases by the time since the previous
				// read.
				case(29):	// Phase meter
					if(started)
					{
						double		deltaPhase, tDelta;
						long		tNow;

						tNow = DateTime.Now.Ticks;
						// Ticks are 100 ns, so dividing by 1e7 gives seconds.
						tDelta = (tNow - tInit)/10000000.0;
						tInit = tNow;

						// With different frequencies the phases drift, so they are integrated over
						// time; with equal frequencies the static phase difference, in radians, is
						// converted to degrees. Example: phases 0 and π/2 give 90.
						if(param[3].frequency != param[2].frequency)
						{
							phaseE3 += tDelta*param[2].frequency*360;
							phaseE3 %= 360;

							phaseE4 += tDelta*param[3].frequency*360;
							phaseE4 %= 360;
							
							// Adding 360 before % keeps the result in 0..360, because C# % keeps
							// the sign of the dividend.
							deltaPhase = (phaseE3-phaseE4+360)%360;
						}
						else
						{
							deltaPhase = (param[3].phase-param[2].phase)*180/Math.PI;
							deltaPhase = (deltaPhase+360)%360;
						}

                        // Each field is a big-endian 16-bit value; the fraction is dropped by the
                        // byte cast. Example: 300.5° gives 1 and 44.
                        data[0] = (byte)(deltaPhase / 256);        // START DELTA_PHASE_MSB; DATA_0
                        data[1] = (byte)(deltaPhase % 256);        // DATA_1 DELTA_PHASE_LSB

                        // Amplitude is scaled so that 800 maps to 2048; for example, 400 gives
                        // 1024, sent as 4 and 0.
                        data[2] = (byte)((param[3].amplitude * 2048 / 800) / 256);        // E3rms_msb
                        data[3] = (byte)((param[3].amplitude * 2048 / 800) % 256);        // DATA_3 E3rms_lsb

                        data[4] = (byte)((param[2].amplitude * 2048 / 800) / 256); // DATA_4 E2rms_msb
                        data[5] = (byte)((param[2].amplitude * 2048 / 800) % 256); // DATA_5 E2rms_lsb
                        
                        // Frequency is sent in hundredths; for example, 60 Hz gives 6000, sent as
                        // 23 and 112.
                        data[6] = (byte)((param[3].frequency * 100) / 256);
                        data[7] = (byte)((param[3].frequency * 100) % 256);
    
                        data[8] = (byte)((param[2].frequency * 100) / 256);
                        data[9] = (byte)((param[2].frequency * 100) % 256);
					}
					else
					{
						// Resetting the time here means the first started read advances the phases
						// only by the time since the last read before the start.
						tInit = DateTime.Now.Ticks;

						data[0] = 0;
						data[1] = 0;
						data[2] = 0;
						data[3] = 0;
						data[4] = 0;
						data[5] = 0;
						data[6] = 0;
						data[7] = 0;
						data[8] = 0;
						data[9] = 0;
					}
					break;
				// Clears up to four bytes, skipping those the buffer does not have.
				default:
					data[0] = 0;
					data[1] = 0;
					if(data.GetLength(0) > 2)
						data[2] = 0;
					if(data.GetLength(0) > 3)
						data[3] = 0;
					break;
			}

			return true;
		}
		
		/// <summary>
		/// Settings commands only store fields, acquisition commands regenerate signals, and
		/// unknown commands are ignored; the result is true on every path.
		/// </summary>
		public override bool WriteAcq(LVEmsCommand cmd)
		{
            int prescaler, divider;

			switch((uint)cmd.name)
			{
				case((uint)LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS):
					prescaler = cmd.command[0]*256+cmd.command[1]+1;
					divider = (cmd.command[2]*256+cmd.command[3]);
					// Sampling rate comes from the prescaler and the divider. Example: prescaler
					// bytes 0,99 give 100; divider bytes 0,1 give 1; 72e6 / 99.5 is about 723.6 kHz.
					samplingFreq = 72000000.0/
									(prescaler*divider-0.5);				
					nbInputs  = cmd.command[5];
					// Byte 4 times 256 is the total sample count, split across the inputs.
					// Example: byte 4 = 8 and 4 inputs give 512 points per input; zero inputs give
					// zero points rather than a division by zero.
					nbPoints  = (nbInputs == 0) ? 0
									: (cmd.command[4]*256)/nbInputs;
					for(int i=0;i<nbInputs;i++)
					{
						inputs[i] = cmd.command[6+i];
					}
                    // Bit 1 of byte 23 adds the encoder bytes in ReadAcq, and trigLevel is
                    // compared with the raw 0..4094 samples in GenerateWaveForm.
                    encoder = ((cmd.command[23] & 0x02) != 0);
                    trigLevel = cmd.command[24] * 256 + cmd.command[25];
					break;
				case((uint)LVEmsGlobal.Commands.CmdInputRange):
					range = cmd.command[1];
					break;
				// Decoded like basic settings, except that range comes from byte 22 and trigLevel
				// keeps its previous value.
				case((uint)LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL):
					prescaler = cmd.command[0]*256+cmd.command[1]+1;
					divider = (cmd.command[2]*256+cmd.command[3]);
					samplingFreq = 72000000.0/
						(prescaler*divider-0.5);				
					nbInputs  = cmd.command[5];
					nbPoints  = (nbInputs == 0) ? 0
						: (cmd.command[4]*256)/nbInputs;
					for(int i=0;i<nbInputs;i++)
					{
						inputs[i] = cmd.command[6+i];
					}
					range = cmd.command[22];
					encoder = ((cmd.command[23] & 0x02) != 0);
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_SCOPE):
					// Waits for the capture time in ms. Example: 1000 points at 2000 Hz gives 500.
					Thread.Sleep((int)(nbPoints/samplingFreq*1000));
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ):
					// Set before generating, so that the next short Trig read reports this
					// capture's trigDetected.
					trigHard = true;
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_HARMONICS):
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS):
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_PHASOR_REF):
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA):
					Generate9063Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_9063_METERING):
					Generate9063Inputs();
					break;

				case((uint)LVEmsGlobal.Commands.CMD_9063_SERIES_COMPENSATION):
					Generate9063Inputs();
					break;

				case((uint)LVEmsGlobal.Commands.SET_INIT_CONTROL):
					// Byte 0 selects the ReadAcq function, and bit 0 of byte 3 starts or stops the
					// phase meter.
					functionNo = cmd.command[0];
					started	= ((cmd.command[3]&0x01) != 0);
					break;
				case((uint)LVEmsGlobal.Commands.COM_INIT):
				case((uint)LVEmsGlobal.Commands.CMD_ENABLE_8960_DATA):
					// Byte 1 selects the source or load type; parameter types 0 and 1 set
					// electrical values, and any other type sets mechanical ones.
					sourceLoadType = cmd.command[1];
					// Second parameter is variable
					parameterType = cmd.command[2];
					if(parameterType == 0 ||
						parameterType == 1)
					{
						switch(sourceLoadType)
						{
							case(10):
							case(11):
							case(12):
							case(13):
							case(14):
							case(15):
							case(16):

								long		newTime;

								newTime = DateTime.Now.Ticks;
								// A repeated type measures the delay since the previous command; a
								// new type resets delay to 0, current to 0 and temperature to 20.
								if(sourceLoadType == lastSourceLoadType)
								{
									delay = newTime - lastTime;
									delay /= 10000000.0;
								}
								else
								{
									delay = 0;
									if(sourceLoadType == 8)
										voltage = -50;
									else
										voltage = 0;
									current = 0;
									temperature = 20;
								}
								lastTime = newTime;

								// A nonzero byte 3 carries a setpoint: a 0..4095 raw value maps
								// linearly onto about -154.7..154.6 V, or -8.6..8.6 A. Example: a
								// raw value of 2048 gives about 0 V, or about 0 A.
								if(cmd.command[3] != 0)
								{
									if(parameterType == 0)
									{
										voltage = cmd.command[4]*256+cmd.command[5];
										voltage = voltage/4095.0F*(300+9.3363F)+(-154.70592F);
									}
									else
									{
										current = cmd.command[6]*256+cmd.command[7];
										current = current/4095.0F*17.2F+(-8.6021F);
									}
								}
								break;
							default:
								break;
						}
					}
					else
					{
						// For the other parameter types, type 9 takes a raw speed and type 10 a
						// raw torque from the 16-bit fields.
						switch(sourceLoadType)
						{
							case(9):
								if(cmd.command[3] != 0)
									speed = cmd.command[4]*256+cmd.command[5];
								break;
							case(10):
								if(cmd.command[3] != 0)
									torque = cmd.command[6]*256+cmd.command[7];
								break;
							default:
								break;
						}
					}

					// Recorded for every command in this case, so a type change is detected even
					// when no timing was done.
					lastSourceLoadType = sourceLoadType;

					Generate8960Inputs();
					break;
				case((uint)LVEmsGlobal.Commands.CMD_ENABLE_8960_SWITCH):
					Generate8960Inputs();
					break;
			}

			return true;
		}

		/// <summary>
		/// Copies the fields so that later clones in Generate9063Inputs see them; i must be within
		/// 0..15.
		/// </summary>
		public void InitParameters(int i, LVEmsSignal signal)
		{
			param[i].waveForm	= signal.waveForm;
			param[i].amplitude	= signal.amplitude;
			param[i].frequency	= signal.frequency;
			param[i].phase		= signal.phase;
			param[i].DC			= signal.DC;
		}
		
		/// <summary>
		/// 0 selects the load path in Generate8960Inputs, and any other value the power-supply
		/// path; the value is also sent as the first frame byte.
		/// </summary>
		public void InitSourceLoadSwitch(int state)
		{
			sourceLoadState = state;
		}

		public void SetEncoderValue(float value)
		{
			encoderValue = value;
		}
		
		private void Generate9063Inputs()
		{
			int[]			sig;
			double			now, waveFormScale;
			double			duration = nbPoints/samplingFreq;
			LVEmsSignal		p_i;
			ArrayList		p = new ArrayList();

			// A set bit i in range selects the low range for channel i. Example: range 0x01 gives
			// channel 0 ±80 and channels 1 to 3 ±800.
			for(int i=0;i<4;i++)
			{
				param[i].max	= ((range & (1<<i)) == 0) ? 800 : 80;
				param[i].min	= ((range & (1<<i)) == 0) ? -800 : -80;
			}
			for(int i=4;i<8;i++)
			{
				param[i].max	= ((range & (1<<i)) == 0) ? 40 : 4;
				param[i].min	= ((range & (1<<i)) == 0) ? -40 : -4;
			}
			for(int i=8;i<16;i++)
			{
				param[i].max	= inputAIMaxRange[i-8];
				param[i].min	= inputAIMinRange[i-8];
			}

			// Seconds since construction, so each capture starts where real time has moved the
			// waveform.
			now = (DateTime.Now.Ticks - firstInitTime)/10000000.0;

			p.Clear();
			// Even codes 0 to 6 map to param 0 to 3 and odd codes 1 to 7 to param 4 to 7 (for
			// example, 3 goes to 5); codes 8 and above index param directly, with DC rescaled from
			// a 20-unit span. Clones keep these changes out of param.
			for(int i=0;i<nbInputs;i++)
			{
				if(inputs[i] == 0 ||
					inputs[i] == 2 ||
					inputs[i] == 4 ||
					inputs[i] == 6)
					p_i = param[inputs[i]/2].Clone();
				else if(inputs[i] == 1 ||
						inputs[i] == 3 ||
						inputs[i] == 5 ||
						inputs[i] == 7)
					p_i = param[(inputs[i]-1)/2+4].Clone();
				else
				{
					p_i = param[inputs[i]].Clone();
					p_i.DC = p_i.DC*(p_i.max-p_i.min)/20;
				}

				waveFormScale = 4094;
				sig = GenerateWaveForm(nbPoints, duration, now, p_i, waveFormScale);
				p.Add(sig);
			}

			signals.Clear();
			// Samples are interleaved point by point across the inputs, inverted from 4095 and
			// stored low byte first. Example: 1000 becomes 3095, sent as 23 and 12; the list holds
			// 2·nbPoints·nbInputs bytes.
			for(int i=0;i<nbPoints;i++)
			{
				for(int j=0;j<p.Count;j++)
				{
					int sample;
					sample = 4095 - ((int[])p[j])[i];
					signals.Add((byte)(sample%256));
					signals.Add((byte)(sample/256));
				}
			}
		}

		/// <summary>
		/// Builds a 15-byte frame: the state, big-endian 32-bit torque and speed, a 16-bit encoder
		/// value and four zero bytes.
		/// </summary>
		public void Generate8960Inputs()
		{
			byte[]	buffer = new byte[15];
			int[]	data = new int[7];

			signals.Clear();

			if(sourceLoadState == 0)
				GenerateLoadInputs(ref data);
			else
				GeneratePowerSupplyInputs(ref data);

			buffer[0] = (byte)sourceLoadState;

			// Example: 0x123456 is sent as 0x00, 0x12, 0x34, 0x56.
			buffer[1] = (byte)(data[0]/0x1000000);	// TorqMsb (8654B)
			buffer[2] = (byte)(data[0]/0x10000 & 0xFF);	// TorqLS (8654B)
			buffer[3] = (byte)(data[0]/0x0100 & 0xFF);	// TorqMS (8654B)
			buffer[4] = (byte)(data[0]%0x100);	// TorqLsb (8654B)
			buffer[5] = (byte)(data[1]/0x1000000);	// SpeedMsb (8654B)
			buffer[6] = (byte)(data[1]/0x10000 & 0xFF);	// SpeedLS (8654B)
			buffer[7] = (byte)(data[1]/0x0100 & 0xFF);	// SpeedMS (8654B)
			buffer[8] = (byte)(data[1]%0x100);	// SpeedLsb (8654B)
			buffer[9] = (byte)(data[2]/0x100);	// EncoderMsb (8654B)
			buffer[10] = (byte)(data[2]%0x100);	// EncoderLsb (ENCODER_LSB) (8654B)

			for(int i=0;i<buffer.GetLength(0);i++)
				signals.Add(buffer[i]);
		}

		private void GeneratePowerSupplyInputs(ref int[] data)
		{
			Random			r = new Random();

			switch(sourceLoadType)
			{
				case(0):
				case(3):
					data[0] = r.Next(0x7FF800);
					data[1] = r.Next(0x7FF800);
					data[2] = r.Next(0xFFF);
					break;
				case(10):
					if(parameterType == 0)
					{
						// Current decays by a factor of 0.9 per second of delay; for example, 5 A
						// after 1 s becomes 4.5 A.
						current -= (float)((1-Math.Pow(0.9,delay))*current);
					}
					else
					{
						voltage += (float)delay/5;
					}

					// These fields persist across commands, so temperature keeps rising for as
					// long as current flows.
					temperature += current/50;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(11):
					voltage += (float)delay/5*current/3.21F;

					temperature += current/50;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(12):
					voltage += (float)delay/5*current/3.21F;

					temperature += current/50;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(13):
					// Type 13 moves the voltage toward 15 from either side.
					if(voltage < 15)
						voltage += (float)delay/5*current/3.21F;
					else
						voltage -= (float)delay/5*current/3.21F;

					temperature += current/50;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(14):
					voltage += (float)delay/5*current/3.21F;

					temperature += current*voltage/150;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(15):
					voltage += (float)delay/5*current/3.21F;

					temperature += current*voltage/150;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
				case(16):
					voltage -= (float)delay/5*current/3.21F;

					temperature += current*voltage/150;

					data[0] = (int)((voltage-(-154.70592F))/309.3363F*0x7FF800);
					data[1] = (int)((current-(-8.6021F))/17.2F*0x7FF800);
					data[2] = (int)((temperature-(-100))/200*0xFFF);
					break;
			}
			data[0] = 0x0;
			data[1] = 0x0;
			data[2] = 0x0;
		}

		private void GenerateLoadInputs(ref int[] data)
		{
			Random			r = new Random();

			switch(sourceLoadType)
			{
				case(0):
				case(1):
				case(2):
				case(3):
				case(4):
				case(5):
				case(6):
				case(7):
					data[0] = r.Next(0x7FF800);
					data[1] = r.Next(0x7FF800);
					data[2] = r.Next(0xFFF);
					break;
				case(9):
					data[0] = (int)speed;
					break;
				case(10):
					data[1] = (int)(torque*100);
					break;
				case(11):
				case(12):
				case(13):
					break;
			}
			data[0] = 0x0;
			data[1] = 0x0;
			data[2] = 0x0;
		}

		/// <summary>
		/// Returns nbrPts samples from initTime in steps of duration/nbrPts, and sets trigDetected
		/// if any sample exceeds trigLevel.
		/// </summary>
		private int[] GenerateWaveForm(int nbrPts, double duration, double initTime,
			LVEmsSignal s, double scale)
		{
			double			t=initTime,							// Time
							tStep=duration/nbrPts,				// Time step
							w = 2*Math.PI*s.frequency, q,
							max;
			int[]			vInt = new int[nbrPts];

			switch(s.waveForm)
			{
				case(LVEmsSignal.WaveForm.PerSinusoidal):
					// amplitude is an RMS value, so the peak is the crest factor times it: √2 for
					// a sine, 1 for a square, √3 for a triangle; an unlisted waveform leaves its
					// samples at 0.
					max = s.amplitude*Math.Sqrt(2);
					break;
				case(LVEmsSignal.WaveForm.Square):
					max = s.amplitude;
					break;
				case(LVEmsSignal.WaveForm.Triangular):
					max = s.amplitude*Math.Sqrt(3);
					break;
				case(LVEmsSignal.WaveForm.sawToothUp):
					max = s.amplitude*2*Math.Sqrt(3);
					break;
				default:
					max = s.amplitude*Math.Sqrt(2);
					break;
			}

			t = initTime;

			trigDetected = false;
			for(int i=0;i<nbrPts;i++)
			{
				switch(s.waveForm)
				{
					case(LVEmsSignal.WaveForm.PerSinusoidal):
						// A sample is (value + DC)/(max - min) + 0.5, times scale, so 0 sits
						// mid-scale. Example: 100 RMS on ±800 at its peak gives 2409.
						vInt[i] = (int)Math.Round(((max*Math.Cos(w*t+s.phase)+s.DC)/
							(s.max-s.min)+.5)*scale);
						break;
					case(LVEmsSignal.WaveForm.Square):
						// IEEERemainder returns a value in -π..π, so the positive half-cycle gives
						// +max.
						if(Math.IEEERemainder(w*t+s.phase,2*Math.PI) > 0 &&
							Math.IEEERemainder(w*t+s.phase,2*Math.PI) < Math.PI)
							vInt[i] = (int)Math.Round(((max+s.DC)/(s.max-s.min)+.5)*scale);
						else
							vInt[i] = (int)Math.Round(((-max+s.DC)/(s.max-s.min)+.5)*scale);
						break;
					case(LVEmsSignal.WaveForm.Triangular):
						// Within a cycle the sample rises linearly from -max at q = 0 to max at π,
						// and falls back symmetrically for negative q.
						q = Math.IEEERemainder(w*t+s.phase,2*Math.PI);
						if((q > 0)&&(q < Math.PI))
							vInt[i] = (int)Math.Round(((max*q/Math.PI*2-max+s.DC)/(s.max-s.min)+.5)*scale);
						else
							vInt[i] = (int)Math.Round(((-max*q/Math.PI*2-max+s.DC)/(s.max-s.min)+.5)*scale);
						break;
					case(LVEmsSignal.WaveForm.sawToothUp):
						// The remainder by max ramps from -max/2 to max/2 each cycle, so a peak of
						// 2√3·A gives √3·A, matching RMS A.
						vInt[i] = (int)Math.Round(((Math.IEEERemainder(max*(w*t+s.phase)/Math.PI/2,max)+s.DC)/(s.max-s.min)+.5)*scale);
						break;
					default:
						break;
				}
				// Clamping keeps every sample within 0..scale, so the 4095 - v inversion stays
				// non-negative.
				if(vInt[i] > scale)
					vInt[i] = (int)scale;
				if(vInt[i] < 0)
					vInt[i] = 0;
				if(vInt[i] > trigLevel)
					trigDetected = true;
				t += tStep;
			}

			return vInt;
		}
		
	}
}
