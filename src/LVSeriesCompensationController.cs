using System.Collections;

using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
	/// <summary>
	/// Class used to manage the series compensation acquisition: raw V/I/AI sample blocks, as the
	/// metering takes them, without the encoder.
	/// </summary>
	public class LVSeriesCompensationController : LVEmsInstrumentController
	{
		private bool[] inputEnabled = new bool[16];
		private ArrayList[] scMeter;
		private float baseFreq;
		private int nbCycles;

		public LVSeriesCompensationController(LVAcqEmsDaiDataReceiver dr) : base()
		{
			this.instrument = LVEmsGlobal.Instrument.SERIES_COMPENSATION;
			this.dataReceiver = dr;
			// The output frame holds 16 blocks of 2048 samples and one value.
			this.NbSamplePerInput = 2048;

			this.scMeter = new ArrayList[18];
			for (int i = 0 ; i < 18 ; i++)
				this.scMeter[i] = new ArrayList();
		}

		public int NbCycles
		{
			get { return nbCycles; }
			set { nbCycles = value; }
		}

		public float BaseFreq
		{
			get { return baseFreq; }
			set { baseFreq = value; }
		}

		public void SetStartSCAcq(bool value)
		{
			if(value)
			{
				this.dataReceiver.SetSeriesCompensationController(this);
				lock (lockCmd)
				{
					// N samples over nbCycles periods. BaseFreq and NbCycles must be set before
					// the start.
					this.SampleFreq = (this.BaseFreq * this.NbSamplePerInput) / this.nbCycles;

					LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
					this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

					if ((this.NbInput != 0) && (this.NbSampleTotal != 0))
					{
						cmd = BuildAcqTable();
						if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
						{
							AskSCData();
						}
					}
				}
			}
		}

		/// <summary>
		/// meter must be 0-17. The flags are recomputed from all meters, not only this one.
		/// </summary>
		public void SetSCInputs(int meter, ArrayList input)
		{
			this.scMeter[meter] = input;

			this.inputEnabled = this.GetInputState();

			this.SetInputList(inputEnabled);
		}

		/// <summary>
		/// The output holds 16 blocks of NbSamplePerInput values in slot order (E1, I1, E2, I2,
		/// ..., AI1-AI8), zeros for a disabled input. The source data is interleaved, with NbInput
		/// samples per time step starting at the input's table index.
		/// </summary>
		public void ConvertData(float[] data, float[] outputData)
		{
			int index = 0;

			for(int i = 0; i < 16 ; i++)
			{
				try
				{
					if(this.inputEnabled[i])
					{
						index = this.inputIndexTable[i];

						for(int j = 0; j < this.NbSamplePerInput; j++)
						{
							outputData[i * this.NbSamplePerInput + j] = data[index + j * this.NbInput];
						}
					}
					else
					{
						for(int j = 0; j < this.NbSamplePerInput; j++)
						{
							outputData[i * this.NbSamplePerInput + j] = 0;
						}
					}
				}
				catch
				{
					for(int j = 0; j < this.NbSamplePerInput; j++)
					{
						outputData[i * this.NbSamplePerInput + j] = 0;
					}
				}
			}
		}

		private bool AskSCData()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = LVEmsGlobal.Commands.CMD_9063_SERIES_COMPENSATION;
			cmd.command = new byte[1];
			cmd.command[0] = 0x01;
			// Two bytes per sample are requested for the whole acquisition.
			cmd.length = this.NbSampleTotal * 2;
			cmd.module = LVEmsGlobal.Module.MODULE_9063;
			return this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
		}

		private bool[] GetInputState()
		{
			bool[] temp = new bool[16];

			for(int j = 0; j < 18; j++)
			{
				for(int i = 0; i < scMeter[j].Count; i++)
				{
					// Codes must be boxed ints. Codes 0-3 (E1-E4) set the even slots and codes 4-7
					// (I1-I4) the odd slots. Codes 8-15 (AI) map directly to their slot. Other
					// codes are ignored.
					int code = (int)this.scMeter[j][i];
					if ((code >= 0) && (code <= 15))
					{
						temp[LVEmsGlobal.FromOrgToAcq(code)] = true;
					}
				}
			}

			return temp;
		}
	}
}
