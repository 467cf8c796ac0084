using System;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Oscilloscope instrument: acquires the inputs shown on its eight channels and hands each
    /// capture back as one block of NbSamplePerInput values per channel.
    /// </summary>
    public class LVScopeController : LVEmsInstrumentController
    {
        /// <summary>
        /// The time base is the time of one division; a capture spans this many divisions.
        /// </summary>
        private const int NB_DIVISIONS = 10;
        /// <summary>
        /// Highest sampling rate of the module, summed over all interleaved inputs (the phasor
        /// uses the same limit).
        /// </summary>
        private const float MAX_AGGREGATE_FREQ = 512000f;

        private int[] chInput = new int[(int)LVEmsScope.ChannelEnum.Count];
        private int trigSource;
        private int trigSourceExt;
        private float trigLevel;
        private bool triggered;

        public LVScopeController(LVAcqEmsDaiDataReceiver dr)
            : base()
        {
            this.instrument = LVEmsGlobal.Instrument.SCOPE;
            this.dataReceiver = dr;
            // The receiver sends 9 blocks of NbSamplePerInput values plus one value, in a frame of
            // 9217 floats, so 1024 is the most one input can hold. It is also a multiple of 256,
            // as the acquisition table sends only the high byte of the total sample count.
            this.NbSamplePerInput = 1024;
        }

        #region "Communication"

        /// <summary>
        /// Start the acquisition. units is not used: every channel shows a voltage or a current.
        /// </summary>
        /// <param name="value">start acquisition</param>
        /// <returns>NoError</returns>
        public LVEmsGlobal.ErrorType SetStartScopeAcq(bool value, int units)
        {
            if (value == true)
            {
                // The receiver must know this controller before any reply to the commands below
                // arrives.
                this.dataReceiver.SetScopeController(this);

                // The level is converted again, because an auto-range switch since
                // SetScopeTrigLevel changes the span of the trigger input.
                this.TrigLevel = (int)Math.Round(this.dataReceiver.GetConvertedValue(this.trigLevel, this.trigSource));

                lock (lockCmd)
                {
                    LVEmsCommand cmd = BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
                    this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

                    if ((this.NbInput != 0) && (this.NbSampleTotal != 0))
                    {
                        // The rate per input is kept so that all the inputs together stay within
                        // the module limit.
                        if (this.SampleFreq * this.NbInput > MAX_AGGREGATE_FREQ)
                            this.SampleFreq = MAX_AGGREGATE_FREQ / this.NbInput;

                        cmd = BuildAcqTable();
                        if (this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT))
                        {
                            // The data request must directly follow the acquisition table: while a
                            // capture waits for its trigger, the receiver holds back the pair.
                            AskScopeData();
                        }
                    }
                }
            }

            return LVEmsGlobal.ErrorType.NoError;
        }

        /// <summary>
        /// Removes the pending scope data requests and, when a capture is waiting for its
        /// trigger, makes the module end it at once (the receiver writes this command directly).
        /// </summary>
        public void InterruptScopeAcq()
        {
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_SWITCH_TO_AUTOMATIC;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
        #endregion

        /// <summary>
        /// Set what a channel shows
        /// </summary>
        /// <param name="channelNo">the channel (0-7)</param>
        /// <param name="input">a LVEmsScope.ChannelInput code, 0 for nothing</param>
        public void SetScopeChInput(int channelNo, int input)
        {
            // The hardware input list is rebuilt on every change.
            this.chInput[channelNo] = input;
            this.SetInputList(this.GetInputState());
        }

        public int[] GetScopeChInput()
        {
            return this.chInput;
        }

        /// <summary>
        /// Set the time of one division; the capture lasts NB_DIVISIONS divisions.
        /// </summary>
        public void SetTimeBase(float timeBase)
        {
            // The base class keeps the rate at NbSamplePerInput over this time when the inputs
            // change.
            this.SetTotalTime(timeBase * NB_DIVISIONS);
        }

        public void SetScopePeakDetect(bool peakDetect)
        {
            this.PeakDetect = peakDetect;
        }

        /// <summary>
        /// 0 runs free: each capture starts at once. Any other type waits for the trigger.
        /// </summary>
        public void SetScopeTrigType(int type)
        {
            this.triggered = (type != 0);
            this.TrigHardware = this.triggered;
        }

        /// <summary>
        /// Set the input the trigger watches
        /// </summary>
        /// <param name="source">the input (E1-E4 0-3, I1-I4 4-7, AI 8-15)</param>
        public void SetScopeTrigSource(int source)
        {
            // Kept as given for the level conversion; the table takes the acquisition number.
            this.trigSource = source;
            this.TrigSource = LVEmsGlobal.FromOrgToAcq(source);
        }

        public int GetTrigSource()
        {
            return this.trigSource;
        }

        public void SetScopeTrigSourceExt(int sourceExt)
        {
            this.trigSourceExt = sourceExt;
        }

        public int GetTrigSourceExt()
        {
            return this.trigSourceExt;
        }

        /// <summary>
        /// level is in volts or amperes; convertedLevel is the same level in sample counts of the
        /// trigger input.
        /// </summary>
        public void SetScopeTrigLevel(float level, float convertedLevel)
        {
            this.trigLevel = level;
            this.TrigLevel = (int)Math.Round(convertedLevel);
        }

        /// <summary>
        /// 0 triggers on a rising edge, any other value on a falling edge.
        /// </summary>
        public void SetScopeTrigSlope(int slope)
        {
            this.TrigSlopePos = (slope == 0);
        }

        public void SetScopeTrigDelay(int delay)
        {
            // A negative delay is ignored by the base class.
            this.TrigDelay = delay;
        }

        /// <summary>
        /// With filtration, each input is sampled twice as often (while the list fits) and
        /// ConvertDataForScope averages the copies.
        /// </summary>
        public void SetScopeFiltration(bool filtration)
        {
            this.filtration = filtration;
            this.SetInputList(this.GetInputState());
        }

        /// <summary>
        /// Convert data for the scope
        /// </summary>
        /// <param name="scopeData">the converted samples, interleaved by input</param>
        /// <param name="outputData">9 blocks of NbSamplePerInput values and one value: channels
        /// 1 to 8, a ninth block left at 0, then the 9063 module index</param>
        public void ConvertDataForScope(float[] scopeData, float[] outputData)
        {
            int nbSamples = this.NbSamplePerInput;
            int copies = this.filtration ? this.filtrationFactor : 1;
            // Number of distinct inputs: the copies of the list follow them in each time step.
            int count = this.NbInput / copies;

            for (int i = 0; i < this.chInput.Length; i++)
            {
                int input = GetInputOfCode(this.chInput[i]);
                try
                {
                    if (input >= 0)
                    {
                        int index = this.inputIndexTable[LVEmsGlobal.FromOrgToAcq(input)];
                        for (int j = 0; j < nbSamples; j++)
                        {
                            float sum = 0;
                            for (int c = 0; c < copies; c++)
                            {
                                sum += scopeData[index + c * count + j * this.NbInput];
                            }
                            outputData[i * nbSamples + j] = sum / copies;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < nbSamples; j++)
                        {
                            outputData[i * nbSamples + j] = 0;
                        }
                    }
                }
                catch
                {
                    // A short reply leaves the channel at zero instead of stopping the others.
                    for (int j = 0; j < nbSamples; j++)
                    {
                        outputData[i * nbSamples + j] = 0;
                    }
                }
            }

            for (int j = 0; j < nbSamples; j++)
            {
                outputData[8 * nbSamples + j] = 0;
            }
            outputData[9 * nbSamples] = this.dataReceiver.Module9063Index;
        }

        #region "Private"

        /// <summary>
        /// The input a channel code shows, numbered E1-E4 0-3, I1-I4 4-7, AI 8-15, or -1 when
        /// the code names no acquired input. Phasor_InputN is EN, Current_InputN is IN and
        /// Phasor_Output0-3 are AI1-AI4. The computed and function signals (powers,
        /// IndexChEnum) are not acquired here, so their channels stay at zero.
        /// </summary>
        private static int GetInputOfCode(int code)
        {
            switch (code)
            {
                case LVEmsScope.ChannelInput.Phasor_Input1:
                    return 0;
                case LVEmsScope.ChannelInput.Phasor_Input2:
                    return 1;
                case LVEmsScope.ChannelInput.Phasor_Input3:
                    return 2;
                case LVEmsScope.ChannelInput.Phasor_Input4:
                    return 3;
                case LVEmsScope.ChannelInput.Current_Input1:
                    return 4;
                case LVEmsScope.ChannelInput.Current_Input2:
                    return 5;
                case LVEmsScope.ChannelInput.Current_Input3:
                    return 6;
                case LVEmsScope.ChannelInput.Current_Input4:
                    return 7;
                case LVEmsScope.ChannelInput.Phasor_Output0:
                    return 8;
                case LVEmsScope.ChannelInput.Phasor_Output1:
                    return 9;
                case LVEmsScope.ChannelInput.Phasor_Output2:
                    return 10;
                case LVEmsScope.ChannelInput.Phasor_Output3:
                    return 11;
                default:
                    return -1;
            }
        }

        private bool[] GetInputState()
        {
            // Sixteen entries in acquisition order (E1, I1, E2, I2, ..., AI1-AI8).
            bool[] list = new bool[16];
            for (int i = 0; i < this.chInput.Length; i++)
            {
                int input = GetInputOfCode(this.chInput[i]);
                if (input >= 0)
                    list[LVEmsGlobal.FromOrgToAcq(input)] = true;
            }
            return list;
        }

        private bool AskScopeData()
        {
            LVEmsCommand cmd = new LVEmsCommand();
            // A triggered capture uses the request that waits for the trigger.
            if (this.triggered)
                cmd.name = LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ;
            else
                cmd.name = LVEmsGlobal.Commands.CMD_9063_SCOPE;
            cmd.command = new byte[1];
            cmd.command[0] = 0x01;
            // Two bytes per sample are requested for the whole acquisition.
            cmd.length = this.NbSampleTotal * 2;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return this.dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }
        #endregion
    }
}
