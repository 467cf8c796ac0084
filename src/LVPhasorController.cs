/*
 * Runs phasor measurement on the 9063 module. It queues commands through the shared data receiver
 * and turns interleaved sample blocks into a magnitude, phase and frequency for each of eight
 * analog inputs. Callers first enable inputs with SetPhasorInput and choose the reference with
 * SetPhasorRef. FinishPhasorAcq then queues the relay table, the acquisition table and the data
 * request, and SetStartPhasorAcq afterwards queues the reference setup and the reference request.
 * Both sequences run under lockCmd, so neither can interleave with the other.
 */
using System;
using System.Text;
using RaltaLia.GarmeTec.LVEmsCommon;
using System.Security;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVPhasorController : LVEmsInstrumentController
    {
        /// <summary>
        /// Reference channel as already converted by LVEmsGlobal.FromOrgToAcq; only its low byte
        /// goes into byte 6 of the setup table.
        /// </summary>
        private int phasorRef;
        /// <summary>
        /// On/off state of the eight analog inputs in caller order 0 to 7; GetInputState and
        /// ConvertDataForPhasor both read it, and an index outside 0–7 throws.
        /// </summary>
        private OnOffEnumFullText[] phasorInput = new OnOffEnumFullText[8];

        public LVPhasorController(LVAcqEmsDaiDataReceiver dr)
            : base()
        {
            this.instrument = LVEmsGlobal.Instrument.Phasor;
            this.dataReceiver = dr;
            // FinishPhasorAcq and ConvertDataForPhasor size their windows and buffers from this
            // sample count.
            NbSamplePerInput = 1024;
        }

        #region "Communication"

        /// <summary>
        /// Start the acquisition
        /// Always call FinishPhasorAcq before this call
        /// </summary>
        /// <param name="value">start/stop acquisition</param>
        public void SetStartPhasorAcq(bool value)
        {
            // A false value queues nothing; there is no stop command here.
            if (value == true)
            {
                // The receiver learns of this controller before any command is queued.
                dataReceiver.SetPhasorController(this);

                lock (lockCmd)
                {
                    // The reference request is queued only when the receiver accepted the setup
                    // table.
                    if (SetInitTableForPhasorRef() == true)
                    {
                        AskPhasorRef();
                    }
                }
            }
        }

        /// <summary>
        /// Finish to build the acquisition command
        /// Always call this before SetStartPhasorAcq
        /// </summary>
        /// <param name="freq">frequency</param>
        public void FinishPhasorAcq(float freq)
        {
            // The sample rate is chosen so that NbSamplePerInput samples span two periods of freq
            // on each input. For example, freq 60 with NbInput 2 gives 60 × 512 × 2 = 61440, which
            // is inside the limits.
            float newFreq = (float)(freq * NbSamplePerInput / 2.0 * NbInput);

            // The rate is clamped to 10000–512000, and once clamped the window no longer spans
            // exactly two periods. For example, freq 5 with one input gives 2560, which is raised
            // to 10000.
            if (newFreq < 10000)
                newFreq = 10000;
            else if (newFreq > 512000)
                newFreq = 512000;

            // Window length in seconds: with the example above, 2 × 1024 / 61440 ≈ 0.0333 s, which
            // is two periods at 60 Hz.
            SetTotalTime(NbInput * NbSamplePerInput / newFreq);

            lock (lockCmd)
            {
                // The relay table is queued on every call, ahead of the acquisition table.
                LVEmsCommand cmd = BuildRelayTable(InputRangeELow(), InputRangeILow());
                dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                // The acquisition table and data request are sent only when the encoder is on, or
                // when both the input count and the total sample count are nonzero.
                if (Encoder || (NbInput != 0 && NbSampleTotal != 0))
                {
                    cmd = BuildAcqTable();
                    // The data request follows only if the receiver accepted the acquisition
                    // table.
                    if (dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT) == true)
                    {
                        AskPhasorData();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Set an analog channel of the phasor
        /// </summary>
        /// <param name="input">the analog channel (0-7)</param>
        /// <param name="state">the state</param>
        public void SetPhasorInput(int input, OnOffEnumFullText state)
        {
            phasorInput[input] = state;
            // Each change rebuilds the full 16-entry input list from all eight states.
            SetInputList(GetInputState());
        }

        /// <summary>
        /// Get the state of the phasor channel
        /// </summary>
        /// <param name="input">the analog channel (0-7)</param>
        /// <returns>the state</returns>
        public OnOffEnumFullText GetPhasorInput(int input)
        {
            return phasorInput[input];
        }

        /// <summary>
        /// Set the reference channel for all the phasors
        /// </summary>
        /// <param name="input">the reference channel</param>
        public void SetPhasorRef(int input)
        {
            // The converted channel number is stored, so GetPhasorRef returns the converted value
            // rather than the argument.
            phasorRef = LVEmsGlobal.FromOrgToAcq(input);
        }

        public int GetPhasorRef()
        {
            return phasorRef;
        }

        /// <summary>
        /// Convert data for the phasors
        /// </summary>
        /// <param name="data">the data to convert</param>
        public void ConvertDataForPhasor(float[] data, float[] phasorData)
        {
            // Fills phasorData with three values per input: RMS at i×3, phase in degrees at i×3+1
            // and frequency at i×3+2, so it needs at least 24 entries.
            float[][] dataTmp = new float[8][];
            int index;
            for (int i = 0; i < phasorInput.GetLength(0); i++)
            {
				dataTmp[i] = new float[NbSamplePerInput];
                try
                {
                    // Inputs 0–3 read even positions of inputIndexTable and inputs 4–7 read odd
                    // positions, the same interleaving GetInputState uses; for example, input 5
                    // reads inputIndexTable[3].
                    if (phasorInput[i] == OnOffEnumFullText.On)
                    {
						int inputPort = i;
	                    if (inputPort >= 0 && inputPort < 4)
	                    {
	                        index = inputIndexTable[inputPort * 2];
	                    }
	                    else if (inputPort >= 4 && inputPort < 8)
	                    {
	                        index = inputIndexTable[(inputPort - 4) * 2 + 1];
	                    }
	                    else
	                    {
	                        index = inputIndexTable[inputPort];
	                    }
	
	                    for (int k = 0; k < NbSamplePerInput; k++)
	                    {
	                        // Samples of one input lie NbInput apart: with NbInput 2 and index 1,
	                        // they come from data[1], data[3], data[5] and so on.
	                        dataTmp[i][k] = data[index + k * NbInput];
	                    }
                    }
                    else
                    {
                        for (int k = 0; k < NbSamplePerInput; k++)
                        {
                            dataTmp[i][k] = 0;
                        }
                    }
                }
                catch
                {
                    // Any failure while picking samples, such as data being too short, leaves this
                    // input as zeros so the other inputs are still processed.
                    for (int k = 0; k < NbSamplePerInput; k++)
                    {
                        dataTmp[i][k] = 0;
                    }
                }

                LVInstrumentsCalcul calcul = new LVInstrumentsCalcul(dataTmp[i]);
                phasorData[i * 3] = (float)calcul.CalculRMS();

                // The FFT buffer is one-based, real parts in 1..N and imaginary parts in N+1..2N,
                // hence the unused slot 0 and length 2N+1.
                float[] dataFFT = new float[2 * NbSamplePerInput + 1];
                for (int j = 0; j < NbSamplePerInput; j++)
                {
                    dataFFT[j + 1] = dataTmp[i][j];
                    dataFFT[j + 1 + NbSamplePerInput] = 0;
                }

                LVInstrumentsCalcul.CalculFFT(ref dataFFT, (ulong)NbSamplePerInput, 1);

                // The window holds two periods, so the phase is that of bin 2, at index N+3. It is
                // converted from radians to degrees with the sign inverted.
                phasorData[i * 3 + 1] = (float)(-(dataFFT[NbSamplePerInput + 3] * 180 / Math.PI));
                // The frequency calculation is given the sample period, which is the inverse of
                // SampleFreq.
                phasorData[i * 3 + 2] = (float)calcul.CalculFrequency(1F / SampleFreq);
            }
        }

        #region "Private"

        private bool[] GetInputState()
        {
            // Entries 8 to 15 stay false; only the first eight follow the phasor inputs.
            bool[] list = new bool[16];
            for (int i = 0; i < 16; i++)
            {
                list[i] = false;
            }
            // Inputs 0–3 go to even slots and inputs 4–7 to odd slots; for example, input 1 goes
            // to slot 2 and input 5 to slot 3.
            list[0] = (phasorInput[0] == OnOffEnumFullText.On);
            list[1] = (phasorInput[4] == OnOffEnumFullText.On);
            list[2] = (phasorInput[1] == OnOffEnumFullText.On);
            list[3] = (phasorInput[5] == OnOffEnumFullText.On);
            list[4] = (phasorInput[2] == OnOffEnumFullText.On);
            list[5] = (phasorInput[6] == OnOffEnumFullText.On);
            list[6] = (phasorInput[3] == OnOffEnumFullText.On);
            list[7] = (phasorInput[7] == OnOffEnumFullText.On);
            return list;
        }

        private bool SetInitTableForPhasorRef()
        {
            byte[] cmdData = new byte[31];
            // Bytes 4, 5, 6 and 23 are written after SetTimer, so they take precedence over
            // anything it wrote there.
            SetTimer(12800, ref cmdData);
            cmdData[4] = 0x08;
            cmdData[5] = 0x01;
            cmdData[6] = (byte)phasorRef;
            cmdData[23] = 0x00;

            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL;
            cmd.command = cmdData;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        private bool AskPhasorRef()
        {
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_PHASOR_REF;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;
            cmd.length = 4096;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            // The reference and data requests use ADD_PERSISTANT, while the setup tables use
            // addNoChk.
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        private bool AskPhasorData()
        {
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;
            // NbSampleTotal is read when the request is built, so the request reflects the
            // settings current in FinishPhasorAcq.
            cmd.length = NbSampleTotal * 2;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }
        #endregion
    }
}
