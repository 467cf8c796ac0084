/*
 * Simulates a data acquisition board whose input signals come from shared memory rather than
 * hardware. WriteAcq keeps the sampling settings from configuration commands, and on capture
 * commands it calls GetVirtual9063Inputs. That method reads each selected channel's signal
 * parameters through SimBridge, synthesizes samples with GenerateWaveForm and packs them into the
 * shared signals list. ReadAcq later copies that list into the caller's buffer. A settings command
 * must come before any capture; until then nbInputs and nbPoints are zero and a capture yields no
 * data. Trigger state flows from GenerateWaveForm (trigDetected) and the triggered-acquisition
 * command (trigHard) to the next trigger read in ReadAcq.
 */
using System;
using System.Collections;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq {
    /// <summary>
    /// Class derived from GarmeTecPtsServer
    /// </summary>
    internal class GarmeTecPtsVirtual : GarmeTecPtsServer {
        /// <summary>
        /// Bytes of the last capture, ordered point by point and input by input within each point,
        /// with two bytes per sample, low byte first; GetVirtual9063Inputs rebuilds it and ReadAcq
        /// copies it out.
        /// </summary>
        ArrayList signals;
        /// <summary>
        /// Tick count at construction; each capture starts at the time elapsed since then, so
        /// successive captures follow one continuous wall-clock waveform instead of restarting at
        /// phase zero.
        /// </summary>
        long firstInitTime;
        /// <summary>
        /// Points per input in one capture, derived in WriteAcq from the total point count divided
        /// by nbInputs.
        /// </summary>
        int nbPoints;
        byte nbInputs;
        /// <summary>
        /// Channel codes chosen by the last settings command; only the first nbInputs entries are
        /// read.
        /// </summary>
        byte[] inputs;
        /// <summary>
        /// Sampling rate in Hz computed in WriteAcq; it stays 0 until a settings or
        /// automatic-control command arrives.
        /// </summary>
        double samplingFreq;
        byte range;
        /// <summary>
        /// Set from bit 1 of command byte 23; selects the encoder branch in ReadAcq.
        /// </summary>
        bool encoder = false;
        string serialNumber = "";
        int sourceLoadType;
        int lastSourceLoadType;
        int parameterType;
        float voltage, current, temperature, speed, torque;
        Random rnd = new Random();
        long lastTime = 0;
        double delay;
        int sourceLoadState = 0;
        float encoderValue = 0.0F;

        /// <summary>
        /// Armed by CMD_9063_AUTOMATIC_TRIGGERED_ACQ and cleared by the first one-byte trigger read
        /// that follows.
        /// </summary>
        bool trigHard = false;
        /// <summary>
        /// Raw count compared with each generated sample on the 0..4094 scale; set from big-endian
        /// bytes 24 and 25 of the basic settings command.
        /// </summary>
        float trigLevel;

        /// <summary>
        /// Current channels get this gain, and low range multiplies by the next constant as well:
        /// an amplitude of 0.5 on low range becomes 0.5 * 20 * 10 = 100.
        /// </summary>
        static int DEFAULT_I_VIRTUAL_AMP_MULTIPLIER = 20;
        static int VIRTUAL_LOW_RANGE_AMP_MULTIPLIER = 10;

        /// <summary>
        /// GenerateWaveForm resets this at the start of every call, so only the last input
        /// generated in a capture decides its value.
        /// </summary>
        bool trigDetected = false;

        // Used for getting the signal values
        LVBridge.LVBridge SimBridge = new LVBridge.LVBridge();

        /// <summary>
        /// DacEms Noise and Point Server Base Class.
        /// This is the Bottom of the Hierarchy of the DacEms Noise and Points Server Base Classes
        /// There can be multiple of these in one component.
        /// </summary>
        /// <param name="sn"></param>
        public GarmeTecPtsVirtual(int sn) : base() {
            // The string is only used by the switch in GetModuleSerialNumber.
            serialNumber = sn.ToString();

            signals = new ArrayList();
            firstInitTime = DateTime.Now.Ticks;
            // The shared memory must be connected before any SimBridge Read or Write in this
            // class; Dispose disconnects it.
            SimBridge.ConnectSharedMemory();

            // Sixteen slots for the channel codes copied from command bytes 6 onward; the copy
            // loops in WriteAcq index it up to the count given in byte 5.
            inputs = new byte[16];
            // The eight input channels get a raw span of 0..4094 and an analog range of -10 to
            // +10; channel codes 14 and 15 later read the analog range at indexes 6 and 7.
            for (int i = 0; i < 8; i++) {
                inputHighMax[i] = 4094;
                inputHighMin[i] = 0;
                inputLowMax[i] = 4094;
                inputLowMin[i] = 0;
                inputAIMax[i] = 4094;
                inputAIMin[i] = 0;

                inputAIMaxRange[i] = 10.0f;
                inputAIMinRange[i] = -10.0f;
            }
            // The two analog outputs get a raw span of 0..4095.
            for (int i = 0; i < 2; i++) {
                outputAOMax[i] = 4095;
                outputAOMin[i] = 0;
            }
        }

        /// <summary>
        /// Dispose of the server
        /// </summary>
        public override void Dispose() {
            // Releases the shared-memory connection opened in the constructor.
            SimBridge.Disconnect();
        }

        /// <summary>
        /// Get the serial number of the board.
        /// There is no serial number in the 9063.
        /// This method is provided to offer a unified interface for data aquisition programing.
        /// </summary>
        /// <param name="sn"></param>
        public override void GetModuleSerialNumber(ref string sn) {
            // set some serial number for 9506
            switch (serialNumber) {
                case "0": sn = ""; break;
                case "1": sn = ""; break;
                case "2": sn = ""; break;
                default: sn = ""; break;
            }
        }

        /// <summary>
        /// Read data from data acquisition
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public override bool ReadAcq(int length, byte[] data, byte endPoint) {
            // main data

            if (endPoint == (byte)LVEmsGlobal.EndPoints.Main || (endPoint == (byte)LVEmsGlobal.EndPoints.Trig && length > 1)) {
                // Main-endpoint reads, and trigger reads longer than one byte, both receive sample
                // bytes; a one-byte trigger read gets the trigger flag instead.
                if (encoder) {
                    for (int i = 0; i < length - 2; i++) {
                        if (i < signals.Count)
                            data[i] = (byte)signals[i];
                    }
                    data[length - 511] = (byte)((encoderValue + 32768F) / 256F);
                    data[length - 512] = (byte)((encoderValue + 32768F) % 256F);
                }
                else {
                    // Buffer bytes past signals.Count keep their previous contents; for example 2
                    // inputs of 500 points fill 2000 bytes, and a 4096-byte read leaves the
                    // remainder as it was.
                    for (int i = 0; i < length; i++) {
                        if (i < signals.Count)
                            data[i] = (byte)signals[i];
                    }
                }
            }
            else {
                if (endPoint == (byte)LVEmsGlobal.EndPoints.Trig) {
                    // A hardware trigger reports whether the last capture crossed the trigger
                    // level, and is reported only once; later reads answer 1 until CMD_9063_AUTOMATIC_TRIGGERED_ACQ
                    // arms it again.
                    if (trigHard) {
                        data[0] = trigDetected ? (byte)(1) : (byte)(0);
                        trigHard = false;
                    }
                    else {
                        data[0] = 1;
                    }
                }
                else {

                    // Any other endpoint gets zeros in its first two bytes, and in bytes 2 and 3
                    // when the buffer is long enough; the buffer must hold at least two bytes.
                    data[0] = 0x00;
                    data[1] = 0x00;
                    if (data.GetLength(0) > 2)
                        data[2] = 0x00;
                    if (data.GetLength(0) > 3)
                        data[3] = 0x00;
                }
            }

            // Every read reports success, whatever the endpoint.
            return true;
        }

        /// <summary>
        /// write command to the data acqunision device
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public override bool WriteAcq(LVEmsCommand cmd) {
            int prescaler;
            int divider;
            // Settings commands only store state, capture commands rebuild signals,
            // AnalogOutputSet writes to the bridge, and unknown commands are ignored; every path
            // returns true.
            switch (cmd.name) {
                case LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS:
                    // Counts are big-endian 16-bit values; the prescaler is stored minus one.
                    // Example: bytes 0, 99, 0, 72 give 100 * 72 - 0.5 = 7199.5, so about 10001 Hz
                    // from the 72 MHz clock.
                    prescaler = cmd.command[0] * 256 + cmd.command[1] + 1;
                    divider = cmd.command[2] * 256 + cmd.command[3];

                    samplingFreq = 72000000.0 / (prescaler * divider - 0.5);
                    // Byte 4 is the total point count in units of 256, shared across inputs: byte
                    // 4 = 8 with 2 inputs gives 8 * 256 / 2 = 1024 points per input, and zero
                    // inputs give zero points.
                    nbInputs = cmd.command[5];
                    if (nbInputs != 0)
                        nbPoints = cmd.command[4] * 256 / nbInputs;
                    else nbPoints = 0;
                    // Channel codes start at command byte 6, one byte per input.
                    for (int i = 0; i < nbInputs; i++) {
                        inputs[i] = cmd.command[6 + i];
                    }

                    encoder = ((cmd.command[23] & 0x02) != 0);

                    // Because generated samples are clamped to at most 4094, a level of 4094 or
                    // more can never be exceeded, so the trigger never fires.
                    trigLevel = cmd.command[24] * 256 + cmd.command[25];
                    break;

                case LVEmsGlobal.Commands.CmdInputRange:
                    // The range value is only stored here.
                    range = cmd.command[1];
                    break;

                case LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL:
                    // Uses the same layout as the basic settings command, except that the range
                    // comes from byte 22 and the trigger level is left unchanged.
                    prescaler = cmd.command[0] * 256 + cmd.command[1] + 1;
                    divider = cmd.command[2] * 256 + cmd.command[3];

                    samplingFreq = 72000000.0 / (prescaler * divider - 0.5);
                    nbInputs = cmd.command[5];
                    if (nbInputs != 0)
                        nbPoints = cmd.command[4] * 256 / nbInputs;
                    else nbPoints = 0;
                    for (int i = 0; i < nbInputs; i++) {
                        inputs[i] = cmd.command[6 + i];
                    }

                    range = cmd.command[22];
                    encoder = ((cmd.command[23] & 0x02) != 0);
                    break;

                case LVEmsGlobal.Commands.CMD_9063_SCOPE:
                    // Waits for the capture time in ms: a 0.8 s capture waits 800 ms.
                    Thread.Sleep((int)(nbPoints / samplingFreq * 1000));
                    // The scope capture regenerates samples only after the simulated capture time
                    // has passed.
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ:
                    // Armed before the data is generated, so the next trigger read reports whether
                    // this capture crossed trigLevel.
                    trigHard = true;
                    GetVirtual9063Inputs();
                    break;

                // The remaining capture commands regenerate the samples at once, with no simulated
                // capture delay.
                case LVEmsGlobal.Commands.CMD_9063_HARMONICS:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_PHASOR_REF:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_METERING:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.CMD_9063_SERIES_COMPENSATION:
                    GetVirtual9063Inputs();
                    break;

                case LVEmsGlobal.Commands.AnalogOutputSet:
                    // set AO value
                    LVEmsSignal s = new LVEmsSignal();
                    // The first command byte pair is read big-endian with 16 taken off the high
                    // byte, so bytes 17 and 0 give 256; the value goes to bridge channel 16.
                    s.DC = (cmd.command[0] - 16) * 256 + cmd.command[1];
                    SimBridge.Write(s, 16);

                    // The second pair has 80 taken off its high byte before being written to
                    // bridge channel 17.
                    s.DC = (cmd.command[2] - 40 - 40) * 256 + cmd.command[3];
                    SimBridge.Write(s, 17);

                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Initialises the ' Source / Load' virtual signal switch
        /// </summary>
        /// <param name="state">0, the 'Source / Load' is initialise as a Source, else as a Load </param>
        public void InitSourceLoadSwitch(int state) {
            sourceLoadState = state;
        }

        /// <summary>
        /// Set encoder value.
        /// </summary>
        /// <param name="value"></param>
        public void SetEncoderValue(float value) {
            encoderValue = value;
        }

        /// <summary>
        /// For each selected channel code, gets signal parameters from the bridge, applies range
        /// gains, generates nbPoints samples and then interleaves every input into signals; nothing
        /// is produced when nbInputs or nbPoints is zero.
        /// </summary>
        private void GetVirtual9063Inputs() {
            double initTime;
            double duration;
            // Capture length in seconds: 1024 points at 10001 Hz is about 0.1024 s.
            duration = (double)nbPoints / samplingFreq;

            int[] tmpData;

            LVEmsSignal tmpSignal;
            ArrayList arrayOfRawData = new ArrayList();

            // DateTime ticks are 100 ns each, so dividing by 10,000,000 gives seconds since
            // construction.
            initTime = (DateTime.Now.Ticks - firstInitTime);
            double scale;

            initTime /= 10000000.0;

            arrayOfRawData.Clear();

            for (int j = 0; j < nbInputs; j++) {
                // Even codes 0, 2 and 4 read bridge channels 0, 1 and 2; on the MAX_150_V range
                // the amplitude and DC are multiplied by 10.
                if (inputs[j] == 0 || inputs[j] == 2 || inputs[j] == 4) {
                    tmpSignal = SimBridge.Read(inputs[j] / 2);
                    if (inputRangeE[inputs[j] / 2] == LVEmsGlobal.InputRangeE.MAX_150_V) {
                        tmpSignal.amplitude *= VIRTUAL_LOW_RANGE_AMP_MULTIPLIER;
                        tmpSignal.DC *= VIRTUAL_LOW_RANGE_AMP_MULTIPLIER;
                    }
                }
                else if (inputs[j] == 1 || inputs[j] == 3 || inputs[j] == 5) {
                    // Odd codes 1, 3 and 5 read bridge channels 3, 4 and 5: code 3 gives (3 - 1) /
                    // 2 + 3 = 4.
                    tmpSignal = SimBridge.Read(((inputs[j] - 1) / 2) + 3);
                    tmpSignal.amplitude *= DEFAULT_I_VIRTUAL_AMP_MULTIPLIER;
                    tmpSignal.DC *= DEFAULT_I_VIRTUAL_AMP_MULTIPLIER;
                    if (inputRangeI[(inputs[j] - 1) / 2] == LVEmsGlobal.InputRangeI.INPUT_I_LOW) {
                        tmpSignal.amplitude *= VIRTUAL_LOW_RANGE_AMP_MULTIPLIER;
                        tmpSignal.DC *= VIRTUAL_LOW_RANGE_AMP_MULTIPLIER;
                    }
                }
                else if (inputs[j] == 14 || inputs[j] == 15) {
                    // Codes 14 and 15 read bridge channels 6 and 7 and keep only the DC level,
                    // scaled against the -10 to +10 analog range.
                    tmpSignal = SimBridge.Read(inputs[j] - 8);
                    tmpSignal.amplitude = 0;
                    tmpSignal.frequency = 0;
                    tmpSignal.phase = 0;
                    tmpSignal.max = inputAIMaxRange[inputs[j] - 8];
                    tmpSignal.min = inputAIMinRange[inputs[j] - 8];
                }
                else {
                    // Any other code yields a flat zero signal over -800..800, which maps to
                    // mid-scale 0.5 * 4094 = 2047.
                    tmpSignal = new LVEmsSignal();
                    tmpSignal.amplitude = 0;
                    tmpSignal.frequency = 0;
                    tmpSignal.phase = 0;
                    tmpSignal.DC = 0;
                    tmpSignal.min = -800;
                    tmpSignal.max = 800;


                }
                // A null signal from the bridge adds no data, so the later inputs move up one
                // position in the packed output.
                if (tmpSignal != null) {
                    // Matches the 4094 upper limit set for the inputs in the constructor.
                    scale = 4094;
                    tmpData = GenerateWaveForm(nbPoints, duration, initTime, tmpSignal, scale);

                    try {
                        arrayOfRawData.Add(tmpData);
                    }
                    catch (Exception ex) {
                        Console.WriteLine(ex.Message);
                    }

                }
            }

            // Drops the previous capture before it is refilled, so a read always sees only the
            // latest capture.
            signals.Clear();



            for (int i = 0; i < nbPoints; i++) {
                for (int j = 0; j < arrayOfRawData.Count; j++) {
                    // Samples are inverted against 4095 and split low byte first: a sample of 2047
                    // becomes 2048, giving bytes 0 and 8.
                    int val = 4095 - ((int[])arrayOfRawData[j])[i];

                    signals.Add((byte)(val % 256));
                    signals.Add((byte)(val / 256));
                }
            }
        }

        /// <summary>
        /// Generates data for voltage source / third phase load inputs
        /// </summary>
        /// <param name="data"></param>
        private void GeneratePowerSupplyInputs(ref int[] data) {
            Random r = new Random();

            switch (sourceLoadType) {
                case 0:
                case 3:
                    data[0] = r.Next(8386560);
                    data[1] = r.Next(8386560);
                    data[2] = r.Next(4095);
                    break;
                case 10:
                    if (parameterType == 0) {
                        current -= (float)((1 - Math.Pow(0.9, delay)) * current);
                    }
                    else {
                        voltage += (float)delay / 5;
                    }
                    temperature += (current) / 50;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
                case 11:
                    voltage += (float)delay / 5 * current / 3.21F;
                    temperature += (current) / 50;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
                case 12:
                    voltage += (float)delay / 5 * current / 3.21F;
                    temperature += (current) / 50;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;

                case 13:
                    if (voltage < 15) {
                        voltage += (float)delay / 5 * current / 3.21F;
                    }
                    else {

                        voltage -= (float)delay / 5 * current / 3.21F;
                    }
                    temperature += (current) / 50;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
                case 14:
                    voltage += (float)delay / 5 * current / 3.21F;
                    temperature += (current) * voltage / 150F;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
                case 15:
                    voltage += (float)delay / 5 * current / 3.21F;
                    temperature += (current) * voltage / 150F;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
                case 16:
                    voltage -= (float)delay / 5 * current / 3.21F;
                    temperature += (current) * voltage / 150F;
                    data[0] = (int)((voltage - (-154.70592F)) / 309.3363F * 8386560F);
                    data[1] = (int)((current - (-8.6021F)) / 17.2F * 8386560F);
                    data[2] = (int)((temperature - (-100F)) / 200F * 4095F);
                    break;
            }

            data[0] = 0;
            data[1] = 0;
            data[2] = 0;
        }

        /// <summary>
        /// Generates data for motor load inputs
        /// </summary>
        /// <param name="data"></param>
        private void GenerateLoadInputs(ref int[] data) {
            Random r = new Random();

            switch (sourceLoadType) {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    data[0] = r.Next(8386560);
                    data[1] = r.Next(8386560);
                    data[2] = r.Next(4095);
                    break;
                case 9:
                    data[0] = (int)speed;
                    break;
                case 10:
                    data[1] = (int)(torque * 100);
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    break;

            }

            data[0] = 0;
            data[1] = 0;
            data[2] = 0;
        }

        /// <summary>
        /// Returns waveform generated based on waveform type.
        /// </summary>
        /// <param name="nbrPts"></param>
        /// <param name="initTime"></param>
        /// <param name="s"></param>
        private int[] GenerateWaveForm(int nbrPts, double duration, double initTime, LVEmsSignal s, double scale) {
            double time;
            // Angular frequency in rad/s, used for every waveform type.
            double w = 2 * Math.PI * s.frequency;
            double maxVal;
            int[] data;

            data = new int[nbrPts];

            int i;
            double val;

            // Amplitude is treated as an RMS value: peak is amplitude * sqrt(2) for a sine,
            // amplitude for a square and amplitude * sqrt(3) for a triangle; the sawtooth modulus
            // of amplitude * 2 * sqrt(3) also gives a peak of amplitude * sqrt(3).
            switch (s.waveForm) {
                case LVEmsSignal.WaveForm.PerSinusoidal:
                    maxVal = s.amplitude * Math.Sqrt(2);
                    break;
                case LVEmsSignal.WaveForm.Square:
                    maxVal = s.amplitude;
                    break;
                case LVEmsSignal.WaveForm.Triangular:
                    maxVal = s.amplitude * Math.Sqrt(3);
                    break;
                case LVEmsSignal.WaveForm.sawToothUp:
                    maxVal = s.amplitude * 2 * Math.Sqrt(3);
                    break;
                default:
                    maxVal = s.amplitude * Math.Sqrt(2);
                    break;
            }

            // Starting at the elapsed wall-clock time keeps the phase continuous between captures.
            time = initTime;
            trigDetected = false;
            for (i = 0; i < nbrPts; i++) {
                switch (s.waveForm) {
                    case LVEmsSignal.WaveForm.PerSinusoidal:
                        // The value is normalized by the span and offset to mid-scale: peak 400,
                        // DC 0 and range -800..800 give (400 / 1600 + 0.5) * 4094 = 3070.5, which
                        // Math.Round takes to the even value 3070.
                        data[i] = (int)Math.Round((((maxVal * Math.Cos(w * time + s.phase) + s.DC) / (s.max - s.min)) + 0.5) * scale);
                        break;
                    case LVEmsSignal.WaveForm.Square:
                        // IEEERemainder folds the angle into -pi..pi, so the positive half-cycle
                        // produces the high level and the rest produces the low level.
                        if ((Math.IEEERemainder(w * time + s.phase, 2 * Math.PI) > 0) && ((Math.IEEERemainder(w * time + s.phase, 2 * Math.PI)) < Math.PI)) {
                            data[i] = (int)Math.Round((((maxVal + s.DC) / (s.max - s.min)) + 0.5) * scale);
                        }
                        else {
                            data[i] = (int)Math.Round((((-1 * maxVal + s.DC) / (s.max - s.min)) + 0.5) * scale);
                        }
                        break;
                    case LVEmsSignal.WaveForm.Triangular:
                        // The rising half runs from -maxVal at angle 0 to +maxVal at pi; the else
                        // branch runs from +maxVal at -pi back down to -maxVal at 0.
                        val = Math.IEEERemainder(w * time + s.phase, 2 * Math.PI);
                        if ((val > 0) && (val < Math.PI)) {
                            data[i] = (int)Math.Round((((((maxVal * val) / (Math.PI)) * 2 - maxVal) + s.DC) / (s.max - s.min) + 0.5 ) * scale);
                        }
                        else {
                            data[i] = (int)Math.Round(((((-1 * maxVal * val) / (Math.PI)) * 2 - maxVal + s.DC) / (s.max - s.min) + 0.5) * scale);
                        }
                        break;
                    case LVEmsSignal.WaveForm.sawToothUp:
                        // The remainder by maxVal wraps the growing ramp into -maxVal/2..maxVal/2,
                        // which gives a rising sawtooth.
                        data[i] = (int)Math.Round((((Math.IEEERemainder(maxVal * (w * time + s.phase) / Math.PI / 2, maxVal) + s.DC) / (s.max - s.min)) + 0.5) * scale);
                        break;
                }

                //limit
                if (data[i] > scale)
                    data[i] = (int)scale;
                // Together with the previous check, this keeps every sample within 0..scale before
                // the trigger test.
                if (data[i] < 0)
                    data[i] = 0;

                // Any single sample above the level marks the whole waveform as triggered.
                if (data[i] > trigLevel)
                    trigDetected = true;

                // The step duration / nbrPts equals 1 / samplingFreq, one sampling period per
                // point.
                time += duration / nbrPts;
            }
            // The array has exactly nbrPts entries, which GetVirtual9063Inputs relies on when it
            // indexes by point.
            return data;
        }

    }
}
