/*
 * Gathers the inputs used by 18 meters into one input set, queues the relay table, acquisition
 * table and data request on the receiver, and splits the interleaved samples it gets back into one
 * block per input. SetNbCycles and BaseFreq have to be set before SetStartMeteringAcq, which
 * derives the sample rate from them.
 */
using System.Collections;

using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
	/// <summary>
	/// Class used to manage the metering acquisition
	/// </summary>
	public class LVMeteringController : LVEmsInstrumentController 
	{
		private bool[] inputEnabled = new bool[16];
		private ArrayList[] meteringMeter;
		private float baseFreq;
		private int nbCycles;

		public LVMeteringController(LVAcqEmsDaiDataReceiver dr) : base()
		{
			this.instrument = LVEmsGlobal.Instrument.METERING;
			this.dataReceiver = dr;
			// Fixed at 2048, so ConvertData's 16 blocks fill indices 0 to 32767.
			this.NbSamplePerInput = 2048;

			this.meteringMeter = new ArrayList[18];
			for (int i = 0 ; i < 18 ; i++)
				this.meteringMeter[i] = new ArrayList();
		}

		public void SetNbCycles(int cycles)
		{
			this.nbCycles = cycles;
		}

		public void SetStartMeteringAcq(bool value)
		{
			if(value)
			{
				this.dataReceiver.SetMeteringController(this);
                lock (lockCmd)
                {
                    // nbCycles periods of BaseFreq fit in the window; for example, 60 Hz with 2048
                    // samples and 4 cycles gives 30720. nbCycles starts at 0, so call SetNbCycles
                    // first.
                    this.SampleFreq = (this.BaseFreq * this.NbSamplePerInput) / this.nbCycles;

                    LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
                    this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                    if ((this.Encoder == true) || ((this.NbInput != 0) && (this.NbSampleTotal != 0)))
                    {
                        cmd = BuildAcqTable();
                        if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
                        {
                            AskMeteringData();
                        }
                    }
                }
			}
		}

		public void SetMeteringInputs(int meter, ArrayList input)
		{
			// meter ranges from 0 to 17. Each list holds boxed ints in org numbering, where 16
			// marks the encoder.
			this.meteringMeter[meter] = input;

			// on obtient l'etat des entrees apres avoir fait le changement
			this.inputEnabled = this.GetInputState();

			this.SetInputList(inputEnabled);
		}

		public bool[] GetInputEnabled()
		{
			return this.inputEnabled;
		}

		public int GetNbSamplePerInput()
		{
			return NbSamplePerInput;
		}

		public void ConvertData(float[] data, float[] meteringData)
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
							// inputIndexTable gives the input's position in each frame of NbInput
							// values; with NbInput 3 and position 1, the samples come from 1, 4
							// and 7.
							meteringData[i * this.NbSamplePerInput + j] = data[index + j * this.NbInput];
						}
					}
					else
					{
						for(int j = 0; j < this.NbSamplePerInput; j++)
						{
							meteringData[i * this.NbSamplePerInput + j] = 0;
						}
					}
				}
				catch
				{
					// A failure on one input zeroes only its own block.
					for(int j = 0; j < this.NbSamplePerInput; j++)
					{
						meteringData[i * this.NbSamplePerInput + j] = 0;
					}
				}
			}

			if(this.Encoder)
			{
				// This slot follows the 16 blocks and receives the last value of data.
				meteringData[32768] = data[data.Length - 1];
			}
		}

		public float BaseFreq
		{
			get { return baseFreq; }
			set { baseFreq = value; }
		}

		private bool AskMeteringData()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = LVEmsGlobal.Commands.CMD_9063_METERING;
			cmd.command = new byte[1];
			cmd.command[0] = 0x01;
			
			if(Encoder)
			{
				// Encoder reads ask for 256 extra samples.
				cmd.length = (this.NbSampleTotal + 256) * 2;
			}
			else
			{
				cmd.length = this.NbSampleTotal * 2;
			}

			cmd.module = LVEmsGlobal.Module.MODULE_9063;
			return this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
		}

		private bool[] GetInputState()
		{
			bool[] temp = new bool[16];

			for(int i = 0; i < 16; i++)
			{
				temp[i] = false;
			}

			// Recomputed from the lists each time, so removing every 16 turns the encoder off.
			this.Encoder = false;
			for(int j = 0; j < 18; j++)
			{
				for(int i = 0; i < meteringMeter[j].Count; i++)
				{
					// Uses the same mapping as LVEmsGlobal.FromOrgToAcq; values outside 0-16 are
					// ignored.
					if (((int)this.meteringMeter[j][i] >= 0) && ((int)this.meteringMeter[j][i] <= 3))
					{
						temp[(int)this.meteringMeter[j][i] * 2] = true;
					}
					else if (((int)this.meteringMeter[j][i] >= 4) && ((int)this.meteringMeter[j][i] <= 7))
					{
						temp[((int)this.meteringMeter[j][i] - 4) * 2 + 1] = true;
					}
					else if (((int)this.meteringMeter[j][i] >= 8) && ((int)this.meteringMeter[j][i] <= 15))
					{
						temp[(int)this.meteringMeter[j][i]] = true;
					}
					else if ((int)this.meteringMeter[j][i] == 16)
					{
						this.Encoder = true;
					}
				}
			}

			return temp;
		}
	}

}
