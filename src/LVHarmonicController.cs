/*
 * Analyses one selected input for harmonics. It picks a sample rate and sample count that hold a
 * whole number of fundamental cycles, queues the relay table, acquisition table and data request
 * on the receiver, and turns the returned samples into 41 harmonic values plus two distortion
 * ratios. SetFundamentalFreq reruns FindEchFreq, which rewrites nbCycles, NbSamplePerInput and
 * SampleFreq under lockCmd, and GetHarmonics relies on nbCycles to find each harmonic's bin. With
 * fundamental type 2, an automatic acquisition with fixed settings runs first, then
 * FinishAutomaticAcq restarts the normal acquisition at the frequency it receives; harmonicReady
 * blocks new starts in between.
 */
using System;

using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
	/// <summary>
	/// Class used to do harmonic calculations using FFT
	/// </summary>
	public class LVHarmonicController : LVEmsInstrumentController
	{
		/// <summary>
		/// A 1-based input number: 1-4 are E1-E4, 5-8 are I1-I4 and 9-16 are the analog inputs. 0
		/// selects none, and GetHarmonicData then returns zeros.
		/// </summary>
		private int harmonicInput;
        private float fundamentalFreq;
        private int fundamentalFreqType;
		private int nbCycles;
        /// <summary>
        /// Cleared once an automatic request is queued and set again only by FinishAutomaticAcq, so
        /// SetStartHarmonicAcq does nothing in between.
        /// </summary>
        private bool harmonicReady = true;

		public LVHarmonicController(LVAcqEmsDaiDataReceiver dr) : base()
		{
			this.instrument = LVEmsGlobal.Instrument.HARMONIC;
			this.dataReceiver = dr;
			// fundamentalFreq is still 0 here, so FindEchFreq finds no candidate and keeps its
			// defaults: 1 cycle, 512 samples, 512000 Hz.
			this.FindEchFreq();
		}

        public int FundamentalFrequencyType
        {
            get { return this.fundamentalFreqType; }
        }

		public void SetStartHarmonicAcq(bool value)
		{
            if (value && harmonicReady)
            {
                this.dataReceiver.SetHarmonicController(this);
                lock (lockCmd)
                {
                    // The relay table is always appended. The acquisition table needs the encoder,
                    // or some input and sample count, and the data request is queued only when
                    // AddCommand9063 accepts that table.
                    if (FundamentalFrequencyType != 2)
                    {
                        LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
                        this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                        if ((this.Encoder == true) || ((this.NbInput != 0) && (this.NbSampleTotal != 0)))
                        {
                            cmd = BuildAcqTable();
                            if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
                            {
                                AskHarmonicData();
                            }
                        }
                    }
                    else
                    {
                        // The automatic path overrides FindEchFreq with 8192 samples at 8192 Hz, a
                        // one-second window. FinishAutomaticAcq brings back computed settings
                        // through SetFundamentalFreq.
                        NbSamplePerInput = 8192;
                        SampleFreq = 8192;

                        LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
                        this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                        if ((this.Encoder == true) || ((this.NbInput != 0) && (this.NbSampleTotal != 0)))
                        {
                            cmd = BuildAcqTable();
                            if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
                            {
                                AskHarmonicDataAutomatic();
                                // Set only after the request is queued, so if the acquisition
                                // table is refused, harmonicReady stays true and the start can be
                                // retried.
                                harmonicReady = false;
                            }
                        }
                    }
                }
            }
		}

        public void FinishAutomaticAcq(float fundFreq)
        {
            // Runs before the tables are built so that the sample count, rate and cycle count
            // already match the new fundamental.
            SetFundamentalFreq(fundFreq);
            lock (lockCmd)
            {

                LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
                this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                if ((this.Encoder == true) || ((this.NbInput != 0) && (this.NbSampleTotal != 0)))
                {
                    cmd = BuildAcqTable();
                    if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
                    {
                        AskHarmonicData();
                    }
                }
                // Reopened whether or not the tables were accepted.
                harmonicReady = true;
            }
        }

		public void SetHarmonicInput(int input)
		{
			this.harmonicInput = input;

			// Nouvel etat des entrees
			this.SetInputList(this.GetInputState());
		}

		public int GetHarmonicInput()
		{
			return this.harmonicInput;
		}

        public int NbCycles
        {
            get { return nbCycles; }
        }

        public void SetFundamentalFreq(float freq)
        {
            // Zero means unknown and takes the nominal frequency: 60 Hz for both 120 V networks,
            // 50 Hz otherwise. Any other value is stored as given, a negative one too.
            if (freq != 0)
            {
                this.fundamentalFreq = freq;
            }
            else if ((this.dataReceiver.ACNetwork == LVEmsGlobal.ACNetwork.Volt120Hz60) ||
                (this.dataReceiver.ACNetwork == LVEmsGlobal.ACNetwork.Volt120Hz60_BusSide))
            {
                this.fundamentalFreq = 60;
            }
            else
            {
                this.fundamentalFreq = 50;
            }
            this.FindEchFreq();
        }

        public void SetFundamentalFreqType(int type)
        {
            this.fundamentalFreqType = type;
        }

		public float GetFundamentalFreq()
		{
			return this.fundamentalFreq;
		}

        public float FindFundamentalFreq(float[] data, float freqEch)
        {
            LVInstrumentsCalcul harmonicCalcul = new LVInstrumentsCalcul(data);
            // The calculation takes the sample period, 1 / freqEch. A zero rate returns 0 instead,
            // which SetFundamentalFreq treats as unknown.
            if (freqEch != 0)
            {
                return (float)harmonicCalcul.CalculFrequency(1.0 / freqEch);
            }
            else
            {
                return 0;
            }
        }

		public void ConvertDataForHarmonic(float[] data, float[] harmonicData)
		{
			float[] samples;
			float[] harmonicDataConvert;
			LVInstrumentsCalcul harmonicCalcul;

            lock (lockCmd)
            {
                // Holding lockCmd keeps FindEchFreq from changing NbSamplePerInput or nbCycles
                // midway through the copy and transform.
                samples = this.GetHarmonicData(data);

                harmonicCalcul = new LVInstrumentsCalcul(samples);

                harmonicDataConvert = this.GetHarmonics(samples);
            }

			// harmonicData must hold at least 43 values: 0-40 come from GetHarmonics, and 41 and
			// 42 are set below.
			for(int i = 0; i < harmonicDataConvert.Length; i++)
			{
				harmonicData[i] = harmonicDataConvert[i];
			}

			double rmsTotal = harmonicCalcul.CalculRMSTotal();
			double dc = harmonicCalcul.CalculDC();
            double rmsFondamental = harmonicData[1];
			// The first value is the RMS without DC, and the second is the part of it outside the
			// fundamental (index 1). For example, a total of 10, DC 0 and fundamental 8 give 10
			// and 6, so index 41 becomes 60 and index 42 becomes 75.
			double rmsHautesFrequences = Math.Sqrt(rmsTotal * rmsTotal - dc * dc);
			double rmsHarmoniques = Math.Sqrt(rmsTotal * rmsTotal - dc * dc - rmsFondamental * rmsFondamental);

			// With no AC content, both ratios get 1000000 instead of a division by zero.
			if (rmsHautesFrequences == 0)
			{
				harmonicData[41] = 1000000.0f;
				harmonicData[42] = 1000000.0f;
			}
			else
			{
				harmonicData[41] = (float)((rmsHarmoniques / rmsHautesFrequences) * 100.0);
				harmonicData[42] = (float)((rmsHarmoniques / rmsFondamental) * 100.0);
			}
		}

		private void FindEchFreq()
		{
            // error starts at 1, above any error a candidate in range can reach, so the first
            // candidate always replaces the defaults below.
            float error = 1;

            float errorTemp;
            float freqEch = 512000;

			float freqTemp;
            float periodeTemp;

            int nbSamples = 512;
            int cycles = 1;

			// Trouve la meilleur frequence d'echantillonnage pour le nombre de cycles demande
			for (int i = 1; i <= 15; i++)
			{
				for (int j = 512; j <= 16384; j <<= 1)
				{
                    // This is the rate that puts i whole cycles into j samples. Example at 50 Hz
                    // with i = 1 and j = 2048: the rate is 102400, the period rounds to 117, the
                    // achievable rate is 102564.1, and the error is about 0.0016. Because the test
                    // is <=, the later candidate in loop order wins a tie.
                    freqTemp = j / (float)i * this.fundamentalFreq;

                    // Fundamentals of 7 Hz and above need a rate over 100000, and lower ones over
                    // 16000; both ranges stay below 512000.
                    if (this.fundamentalFreq >= 7)
                    {
                        if ((freqTemp < 512000) && (freqTemp > 100000))
                        {
                            // Conversion de freqTemp en periode entiere
                            periodeTemp = (int)((1.2e7f / freqTemp) + 0.5f);
                            errorTemp = Math.Abs(freqTemp - (1.2e7f / periodeTemp)) / freqTemp;
                            if (errorTemp <= error)
                            {
                                error = errorTemp;
                                cycles = i;
                                nbSamples = j;
                                freqEch = freqTemp;
                            }
                        }
                    }
                    else
                    {
                        if ((freqTemp < 512000) && (freqTemp > 16000))
                        {
                            // Conversion de freqTemp en periode entiere
                            periodeTemp = (int)((1.2e7f / freqTemp) + 0.5f);
                            errorTemp = Math.Abs(freqTemp - (1.2e7f / periodeTemp)) / freqTemp;
                            if (errorTemp <= error)
                            {
                                error = errorTemp;
                                cycles = i;
                                nbSamples = j;
                                freqEch = freqTemp;
                            }
                        }
                    }
				}
			}
            lock (lockCmd)
            {
                // Written together so a conversion never pairs a window from one fundamental with
                // a cycle count from another.
                this.nbCycles = cycles;
                this.NbSamplePerInput = nbSamples;
                this.SampleFreq = freqEch;
            }
		}

		private bool[] GetInputState()
		{
			bool[] temp = new bool[16];

			for(int i = 0; i < 16; i++)
			{
				temp[i] = false;
			}

			if (this.harmonicInput > 0)
			{
				// Slots: 1-4 map to 0, 2, 4, 6; 5-8 map to 1, 3, 5, 7 (5 * 2 - 9 = 1); 9-16 map to
				// 8-15. At most one entry is true.
				if((this.harmonicInput >= 1) && (this.harmonicInput <= 4))
				{
					temp[(this.harmonicInput * 2) - 2] = true;
				}
				else if((this.harmonicInput >= 5) && (this.harmonicInput <= 8))
				{
					temp[this.harmonicInput * 2 - 9] = true;
				}
				else
				{
					temp[this.harmonicInput - 1] = true;
				}
			}
				

			return temp;
		}

		private bool AskHarmonicData()
		{
            LVEmsCommand cmd = new LVEmsCommand();

            cmd.name = LVEmsGlobal.Commands.CMD_9063_HARMONICS;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;

            // The length is in bytes, two per sample. The request is appended, so it follows the
            // tables queued just before, unless an identical request is still pending.
            cmd.length = this.NbSampleTotal * 2;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
		}

        private bool AskHarmonicDataAutomatic()
        {
            LVEmsCommand cmd = new LVEmsCommand();

            cmd.name = LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;

            // Follows the same length rule as AskHarmonicData; only the command name differs.
            cmd.length = this.NbSampleTotal * 2;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

		private float[] GetHarmonics(float[] harmonicBuffer)
		{
			float[] harmonicDataConvert = new float[43];

			try
			{
				// This is the 1-based layout passed to CalculFFT: index 0 is unused, real parts
				// sit at 1..N and imaginary parts at N+1..2N are zero.
				float[] harmonicInFFT = new float[2 * this.NbSamplePerInput + 1];

				for(int j = 0; j < this.NbSamplePerInput; j++) 
				{
					harmonicInFFT[j+1] = harmonicBuffer[j];
					harmonicInFFT[j + 1 + this.NbSamplePerInput] = 0;	//Imaginary Part
				}

                LVInstrumentsCalcul.CalculFFT(ref harmonicInFFT, (ulong)this.NbSamplePerInput, 1);

				// Shifts everything down one place so that bin k sits at index k.
				for (int i = 0; i < harmonicInFFT.Length - 1; i++)
					harmonicInFFT[i] = harmonicInFFT[i + 1];

				for(int i=1; i <= this.NbSamplePerInput / 2; i++)
					harmonicInFFT[i] = (float)(Math.Abs(Math.Sqrt(2) / this.NbSamplePerInput * harmonicInFFT[i]));

				harmonicInFFT[0] = (float)(Math.Abs(harmonicInFFT[0] / this.NbSamplePerInput));

				// With nbCycles periods in the window, harmonic h lies in bin h * nbCycles; for
				// example, with 3 cycles harmonic 2 is bin 6. Indices 41 and 42 stay 0.
				for (int i = 0; i <= 40; i++)
					harmonicDataConvert[i] = harmonicInFFT[i * this.nbCycles];
			}
			catch
			{
				// Any exception, such as from a buffer shorter than NbSamplePerInput, leaves all
				// 43 values at 0.
				for(int i = 0; i < 43; i++)
				{
					harmonicDataConvert[i] = 0;
				}
			}

			return harmonicDataConvert;
		}

		private float[] GetHarmonicData(float[] data)
		{
			int i;

			float[] samples = new float[this.NbSamplePerInput];

			try
			{
				// Reads from the start of data because GetInputState enables at most one input. A
				// short array throws, and the catch zeroes the samples.
				if(this.harmonicInput != 0)
				{
					for(i = 0 ; i < this.NbSamplePerInput; i++)
					{
						samples[i] = data[i];
					}
				}
				else
				{
					for(i = 0; i < this.NbSamplePerInput; i++)
					{
						samples[i] = 0;
					}
				}
			}
			catch
			{
				for(i = 0; i < this.NbSamplePerInput; i++)
				{
					samples[i] = 0;
				}
			}

			return samples;
		}
	}
}
