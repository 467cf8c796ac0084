/*
 * Holds the settings of a chopper instrument on module 9063 and turns them into commands for the
 * data receiver passed to the constructor. Almost every setter stores one value and then calls
 * SetInitControl, which packs the whole current configuration into the initCtrl byte array and
 * queues it again as a SET_INIT_CONTROL command. The same snapshot is sent after each change.
 * OpenChoppers and CloseChoppers queue one-byte module commands. RefreshChopper queues a
 * persistent 13-byte data request, and ConvertData turns the returned big-endian byte pairs into
 * numbers. SetChopperVoltage reads chopperType, so the function type should be set before the
 * voltage.
 */
using System;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVChopperController : LVEmsInstrumentController
    {
        private LVEmsCommon.LVEmsChopper.FunctionType chopperType;
        /// <summary>
        /// The default of 1000 gives a switching period of 7.2e7 / 1000 = 72000 cycles in
        /// SetInitControl.
        /// </summary>
        private float chopperSwitchingFrequency = 1000;
        private bool chopperOpened;
        private bool chopperPower;
        private float chopperFreq;
        private float chopperDutyCycle;
        private float chopperVoltage;
        private float chopperKneeVoltage;
        private float chopperKneeFrequency;
        private LVEmsCommon.LVEmsChopper.ModulationTypeEnum chopperModulationType;
        private LVEmsCommon.LVEmsChopper.QState chopperCh1P;
        private LVEmsCommon.LVEmsChopper.QState chopperCh1N;
        private LVEmsCommon.LVEmsChopper.QState chopperCh2P;
        private LVEmsCommon.LVEmsChopper.QState chopperCh2N;
        private LVEmsCommon.LVEmsChopper.QState chopperCh3P;
        private LVEmsCommon.LVEmsChopper.QState chopperCh3N;
        private LVEmsCommon.LVEmsChopper.ReferenceInputEnum chopperRefInput;
        private float chopperSpeedCommand;
        private LVEmsCommon.LVEmsChopper.PulleyRatio chopperPulleyRatio;
        /// <summary>
        /// Stored by its setter but not read by SetInitControl, so it does not reach the packed
        /// bytes.
        /// </summary>
        private int chopperPeakOutputVoltage = 85;
        /// <summary>
        /// Read as a percentage when the reference input is FIXED_VALUE: 100 with a feedback
        /// maximum of 1.0 packs to 100 * 1.0 * 327.67 = 32767.
        /// </summary>
        private float chopperRef = 100.0f;
        private int chopperCutOffFreq = 1000;
        private float chopperCurrentLimit = 15.0f;
        private float chopperKp = 2.0f;
        private float chopperKi = 100.0f;
        private float chopperFbMax = 1.0f;
        private float chopperAccelerationRamp = 3.0f;
        private float chopperDecelerationRamp = 3.0f;
        private int chopperDCBusCutOffFreq = 1000;
        private LVEmsCommon.LVEmsChopper.FeedbackEnum chopperFeedback;
        /// <summary>
        /// Selects the current full scale in current-loop mode: 4 A for R4A, 40 A otherwise.
        /// </summary>
        private LVEmsCommon.LVEmsChopper.FeedbackRange chopperFeedbackRange = LVEmsCommon.LVEmsChopper.FeedbackRange.R40A;
        private float chopperCurrentControlKp = 1.0f;
        private float chopperCurrentControlKi = 250.0f;
        private LVEmsCommon.LVEmsChopper.RotationEnum chopperRotation;
        private float chopperCurrentCmd;

        /// <summary>
        /// The receiver is stored in the inherited dataReceiver field, which every command method
        /// below uses, so it must not be null.
        /// </summary>
        public LVChopperController(LVAcqEmsDaiDataReceiver dr)
        {
            this.instrument = LVEmsCommon.LVEmsGlobal.Instrument.INSTRUMENT_LVEMSCHOPPER;

            dataReceiver = dr;
        }

        /// <summary>
        /// Registers this controller with the receiver before queuing the module-control command.
        /// The opened flag is set whatever AddCommand9063 returns.
        /// </summary>
        public bool OpenChoppers()
        {
            dataReceiver.SetChopperController(this);

            chopperOpened = true;

            LVEmsCommand command = new LVEmsCommand();

            command.name = LVEmsCommon.LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            // A payload byte of 0 goes with the control command. CloseChoppers sends 1 with the
            // close command.
            command.command[0] = 0;
            command.length = 0;
            command.module = LVEmsCommon.LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(command, LVEmsCommon.LVEmsGlobal.PoolAdding.addNoChk);
        }

        public bool CloseChoppers()
        {
            chopperOpened = false;

            LVEmsCommand command = new LVEmsCommand();

            command.name = LVEmsCommon.LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 1;
            command.length = 0;
            command.module = LVEmsCommon.LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(command, LVEmsCommon.LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Changing the type does not rescale a voltage stored earlier. That conversion only
        /// happens inside SetChopperVoltage.
        /// </summary>
        public void SetChopperType(LVEmsCommon.LVEmsChopper.FunctionType type)
        {
            chopperType = type;

            //chopper control
            SetInitControl();
        }

        public LVEmsCommon.LVEmsChopper.FunctionType GetChopperType()
        {
            return chopperType;
        }

        /// <summary>
        /// Sets the PWM rate that SetInitControl turns into cycle counts. For example, 20000 gives
        /// 7.2e7 / 20000 = 3600 cycles.
        /// </summary>
        public void SetChopperSwitchingFrequency(float frequency)
        {
            chopperSwitchingFrequency = frequency;

            //chopper control
            SetInitControl();
        }

        public void SetChopperDutyCycle(float dutyCycle)
        {
            chopperDutyCycle = dutyCycle;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// The sign and the magnitude are used separately. A negative value flips the direction bit
        /// in byte 4, and only the absolute value times 10 goes into bytes 11 and 12.
        /// </summary>
        public void SetChopperFrequency(float frequency)
        {
            chopperFreq = frequency;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// For AC_SINE, values above 100 are first truncated to an int and passed through
        /// SaturateSine. Values up to 100, and every value for other types, are stored as given.
        /// </summary>
        public void SetChopperVoltage(float voltage)
        {
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.AC_SINE)
            {
                if (voltage > 100)
                {
                    chopperVoltage = SaturateSine((int)voltage);
                }
                else
                {
                    chopperVoltage = voltage;
                }
            }
            else
            {
                chopperVoltage = voltage;
            }

            //chopper control
            SetInitControl();
        }

        public void SetChopperKneeVoltage(float voltage)
        {
            chopperKneeVoltage = voltage;

            //chopper control
            SetInitControl();
        }

        public void SetChopperKneeFrequency(float frequency)
        {
            chopperKneeFrequency = frequency;

            //chopper control
            SetInitControl();
        }

        public void SetChopperModulationType(LVEmsCommon.LVEmsChopper.ModulationTypeEnum modulationType)
        {
            chopperModulationType = modulationType;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput1P(LVEmsCommon.LVEmsChopper.QState ch1P)
        {
            chopperCh1P = ch1P;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput1N(LVEmsCommon.LVEmsChopper.QState ch1N)
        {
            chopperCh1N = ch1N;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput2P(LVEmsCommon.LVEmsChopper.QState ch2P)
        {
            chopperCh2P = ch2P;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput2N(LVEmsCommon.LVEmsChopper.QState ch2N)
        {
            chopperCh2N = ch2N;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput3P(LVEmsCommon.LVEmsChopper.QState ch3P)
        {
            chopperCh3P = ch3P;

            //chopper control
            SetInitControl();
        }

        public void SetChopperOutput3N(LVEmsCommon.LVEmsChopper.QState ch3N)
        {
            chopperCh3N = ch3N;

            //chopper control
            SetInitControl();
        }

        public void SetChopperPower(bool power)
        {
            chopperPower = power;

            //chopper control
            SetInitControl();
        }

        public bool GetChopperPower()
        {
            return chopperPower;
        }

        public bool ChopperOpened
        {
            get
            {
                return chopperOpened;
            }
        }

        /// <summary>
        /// ANALOG_INPUT and POTENTIOMETER_VALUE set bit 1 of byte 3. FIXED_VALUE makes bytes 19 and
        /// 20 carry the fixed reference instead of the full feedback scale.
        /// </summary>
        public void SetChopperRefInput(LVEmsCommon.LVEmsChopper.ReferenceInputEnum refInput)
        {
            chopperRefInput = refInput;

            //chopper control
            SetInitControl();
        }

        public LVEmsCommon.LVEmsChopper.ReferenceInputEnum GetChopperRefInput()
        {
            return chopperRefInput;
        }

        public void SetChopperReference(float reference)
        {
            chopperRef = reference;

            //chopper control
            SetInitControl();
        }

        public void SetChopperSpeedCommand(float speedCommand)
        {
            chopperSpeedCommand = speedCommand;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// In speed-loop and current-loop modes, LOW_PULLEY_RATIO sets bit 1 of byte 4, and
        /// HIGH_PULLEY_RATIO halves the speed command in bytes 9 and 10.
        /// </summary>
        public void SetChopperPulleyRatio(LVEmsCommon.LVEmsChopper.PulleyRatio value)
        {
            chopperPulleyRatio = value;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// Feeds the low-pass filter coefficient computed in SetInitControl, not a value sent as
        /// is.
        /// </summary>
        public void SetChopperFC(int fc)
        {
            chopperCutOffFreq = fc;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// Only read in CURRENT_LOOP_MODE. In other modes bytes 19 and 20 carry the reference scale
        /// instead.
        /// </summary>
        public void SetChopperCurrentLimit(float value)
        {
            chopperCurrentLimit = value;

            //chopper control
            SetInitControl();
        }

        public void SetChopperKp(float kp)
        {
            chopperKp = kp;

            //chopper control
            SetInitControl();
        }

        public void SetChopperKi(float ki)
        {
            chopperKi = ki;

            //chopper control
            SetInitControl();
        }

        public void SetChopperCurrentControlKp(float value)
        {
            chopperCurrentControlKp = value;

            //chopper control
            SetInitControl();
        }

        public void SetChopperCurrentControlKi(float value)
        {
            chopperCurrentControlKi = value;

            //chopper control
            SetInitControl();
        }

        public void SetChopperFeedbackRange(LVEmsCommon.LVEmsChopper.FeedbackRange value)
        {
            chopperFeedbackRange = value;

            //chopper control
            SetInitControl();
        }

        public void SetChopperFeedback(LVEmsCommon.LVEmsChopper.FeedbackEnum feedback)
        {
            chopperFeedback = feedback;

            //chopper control
            SetInitControl();
        }

        public LVEmsCommon.LVEmsChopper.FeedbackEnum GetChopperFeedback()
        {
            return chopperFeedback;
        }

        /// <summary>
        /// Scales three values: the ramps in the two original loop modes, and the fixed or
        /// full-scale reference in bytes 19 and 20.
        /// </summary>
        public void SetChopperFeedbackMax(float fbMax)
        {
            chopperFbMax = fbMax;

            //chopper control
            SetInitControl();
        }

        public void SetChopperAccelerationRamp(float ramp)
        {
            chopperAccelerationRamp = ramp;

            //chopper control
            SetInitControl();
        }

        public void SetChopperDecelerationRamp(float ramp)
        {
            chopperDecelerationRamp = ramp;

            //chopper control
            SetInitControl();
        }

        public void SetChopperRotation(LVEmsCommon.LVEmsChopper.RotationEnum rotation)
        {
            chopperRotation = rotation;

            //chopper control
            SetInitControl();
        }

        /// <summary>
        /// Only packed in CURRENT_LOOP_MODE, as an offset value centred on mid-scale in bytes 27
        /// and 28.
        /// </summary>
        public void SetChopperCurrentCmd(float value)
        {
            chopperCurrentCmd = value;

            //chopper control
            SetInitControl();
        }

        public void SetChopperPeakOutputVoltage(int voltage)
        {
            chopperPeakOutputVoltage = voltage;

            //chopper control
            SetInitControl();
        }

        public void SetChopperDCBusCutOffFreq(int value)
        {
            chopperDCBusCutOffFreq = value;

            //chopper control
            SetInitControl();
        }

        public void RefreshChopper()
        {
            AskChopperData();
        }

        /// <summary>
        /// Queued with ADD_PERSISTANT rather than addNoChk, which the other commands use. It
        /// carries an empty payload and an expected length of 13.
        /// </summary>
        private bool AskChopperData()
        {
            LVEmsCommand command = new LVEmsCommand();

            command.name = LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_CHOPPER;
            command.command = new byte[0];
            command.length = 13;
            command.module = LVEmsCommon.LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(command, LVEmsCommon.LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        /// <summary>
        /// Reads byte pairs as big-endian unsigned 16-bit values, for example 0x01, 0x2C gives 1 *
        /// 256 + 44 = 300. data must hold at least twice as many bytes as realData has entries.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            for (int i = 0; i < realData.GetLength(0); i++)
            {
                realData[i] = data[i * 2] * 256 + data[i * 2 + 1];
            }
        }

        /// <summary>
        /// Rebuilds bytes 0 to 28 of the inherited initCtrl array from every stored setting.
        /// Multi-byte values go through Utils.ConvertFloatInTwoBytes. The array is assigned to the
        /// command by reference.
        /// </summary>
        public bool SetInitControl()
        {
            float tmp;

            byte discardedHighByte = 0;

            // Chopper type
            initCtrl[0] = (byte)chopperType;

            // Quadrant controls
            initCtrl[1] = (byte)(GetQState(chopperCh1P) * 4);
            // Byte 1 holds two 2-bit quadrant codes from GetQState: Ch1P in bits 2 and 3, Ch1N in
            // bits 0 and 1. Ch1P = PWM (2) and Ch1N = ON (1) give 8 | 1 = 9.
            initCtrl[1] |= GetQState(chopperCh1N);

            // Multiplying by 64, 16 and 4 places Ch2P, Ch2N and Ch3P in bits 6-7, 4-5 and 2-3,
            // with Ch3N in bits 0-1.
            initCtrl[2] = (byte)(GetQState(chopperCh2P) * 64);
            initCtrl[2] |= (byte)(GetQState(chopperCh2N) * 16);
            initCtrl[2] |= (byte)(GetQState(chopperCh3P) * 4);
            initCtrl[2] |= GetQState(chopperCh3N);

            // Module configuration
            initCtrl[3] = (byte)((uint)dataReceiver.ACNetwork * 64);
            // Byte 3 starts with the network value in bits 6 and up and the feedback value from
            // bit 3 up. The additions below only touch bits 1 and 0, which are still zero, so +=
            // acts as a bitwise OR here.
            initCtrl[3] |= (byte)((byte)chopperFeedback * 8);
            if (chopperRefInput == LVEmsCommon.LVEmsChopper.ReferenceInputEnum.ANALOG_INPUT ||
                chopperRefInput == LVEmsCommon.LVEmsChopper.ReferenceInputEnum.POTENTIOMETER_VALUE)
                initCtrl[3] += 2;
            initCtrl[3] += chopperPower ? (byte)1 : (byte)0;

            // Sign configuration
            initCtrl[4] = 0;
            // Bit 0 of byte 4 is the direction sign. In the original current-loop mode it follows
            // the sign of the reference; otherwise it comes from the rotation setting, and a
            // negative frequency reverses it: clockwise sets it only when the frequency is not
            // negative, counter-clockwise only when it is.
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE_ORIGINAL)
            {                
                // A negative reference sets the direction bit in this mode. Its magnitude is
                // packed later through Math.Abs.
                if (chopperRef < 0)
                    initCtrl[4] += 1;
            }
            else if ((chopperRotation == LVEmsCommon.LVEmsChopper.RotationEnum.CLOCK_WISE && chopperFreq >= 0) ||
                (chopperRotation == LVEmsCommon.LVEmsChopper.RotationEnum.COUNTER_CLOCKWISE && chopperFreq < 0))
                initCtrl[4] += 1;
            // Bit 1 of byte 4 means the low pulley ratio in the two non-original loop modes, and
            // unipolar modulation for every other type.
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.SPEED_LOOP_MODE ||
                chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE)
            {
                if (chopperPulleyRatio == LVEmsCommon.LVEmsChopper.PulleyRatio.LOW_PULLEY_RATIO)
                    initCtrl[4] += 2;
            }
            else if (chopperModulationType == LVEmsCommon.LVEmsChopper.ModulationTypeEnum.UNIPOLAR)
                initCtrl[4] += 2;

            int n1, n2, temp;
            n1 = 0;     // N1 is the starting frequency cycle.
            n2 = 0;     // N2 is the ending frequency cycle.

            // Converts the switching frequency into a period count at 7.2e7 cycles per second,
            // rounded by adding 0.5 before truncation. 1000 Hz gives 72000.
            int switchingPeriode = (int)(7.2e7f / chopperSwitchingFrequency + 0.5);    //calculate the switching cycles.
            Factorize(switchingPeriode, ref n1, ref n2);

            // Orders the two values filled by Factorize so that n1 is the smaller one.
            if (n2 < n1)            //swap
            {
                temp = n1;
                n1 = n2;
                n2 = temp;
            }

            // n1 is sent minus one while n2 is sent unchanged. Each is split big-endian into bytes
            // 5-6 and 7-8, and only their low 16 bits are kept.
            n1 = n1 - 1;

            initCtrl[5] = (byte)(n1 >> 8);
            initCtrl[6] = (byte)(n1 & 0xFF);
            initCtrl[7] = (byte)(n2 >> 8);
            initCtrl[8] = (byte)(n2 & 0xFF);

            switch (chopperType)
            {
                case LVEmsCommon.LVEmsChopper.FunctionType.DC_SINE:
                case LVEmsCommon.LVEmsChopper.FunctionType.AC_SINE:
                    // The voltage is a percentage of half of n2. With a voltage of 50 and n2 = 400
                    // this gives 50 / 100 * 400 / 2 = 100.
                    tmp = chopperVoltage / 100.0f * n2 / 2;
                    break;
                case LVEmsCommon.LVEmsChopper.FunctionType.SPEED_LOOP_MODE:
                case LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE:
                    // The speed command is offset by 2500, and halved first for the high ratio:
                    // 1000 gives 3000 with the high ratio and 3500 with the low one.
                    if (chopperPulleyRatio == LVEmsCommon.LVEmsChopper.PulleyRatio.HIGH_PULLEY_RATIO)
                        tmp = chopperSpeedCommand / 2 + 2500;
                    else
                        tmp = chopperSpeedCommand + 2500;
                    break;
                default:
                    tmp = chopperDutyCycle;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[9], ref initCtrl[10]);

            // Frequency is sent in tenths as a magnitude: -50.5 becomes 505, and the sign only
            // appears in the direction bit.
            tmp = Math.Abs(chopperFreq) * 10f;
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[11], ref initCtrl[12]);

            // A zero ramp is sent as 0 directly, because Math.Log(0) would give negative infinity.
            if (chopperAccelerationRamp == 0)
            {
                initCtrl[13] = 0;
            }
            else
            {
                if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.SPEED_LOOP_MODE_ORIGINAL ||
                    chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE_ORIGINAL)
                {
                    // Encodes the ramp as a logarithm base 1.0274595 plus 85. A ramp of 3 gives
                    // about 40.6 + 85 = 125.6. Only the second output byte is kept in
                    // initCtrl[13].
                    tmp = (float)(Math.Log(chopperAccelerationRamp / chopperFbMax) / Math.Log(1.0274595) + 85);
                }
                else
                {
                    tmp = (float)(Math.Log(chopperAccelerationRamp) / Math.Log(1.0274595) + 85);
                }

                Utils.ConvertFloatInTwoBytes(tmp, ref discardedHighByte, ref initCtrl[13]);
            }

            if (chopperDecelerationRamp == 0)
            {
                initCtrl[14] = 0;
            }
            else
            {
                if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.SPEED_LOOP_MODE_ORIGINAL ||
                    chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE_ORIGINAL)
                {
                    // Same logarithmic encoding as the acceleration ramp, including the division
                    // by the feedback maximum in the original loop modes. Only one byte is kept.
                    tmp = (float)(Math.Log(chopperDecelerationRamp / chopperFbMax) / Math.Log(1.0274595) + 85);
                }
                else
                {
                    tmp = (float)(Math.Log(chopperDecelerationRamp) / Math.Log(1.0274595) + 85);
                }

                Utils.ConvertFloatInTwoBytes(tmp, ref discardedHighByte, ref initCtrl[14]);
            }

            // Bytes 15 and 16 are shared: the current-control Kp scaled by 512 in
            // CURRENT_LOOP_MODE, and the knee voltage in all other modes.
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE)
            {
                tmp = chopperCurrentControlKp * 512;
            }
            else 
            {
                tmp = chopperKneeVoltage;
            }
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[15], ref initCtrl[16]);
            
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE)
            {
                // Bytes 17 and 18 hold the current-control Ki scaled as Ki / 10000 * 32767 in
                // CURRENT_LOOP_MODE, or the knee frequency in tenths otherwise.
                tmp = chopperCurrentControlKi / 10000 * 32767;
            }
            else
            {
                tmp = chopperKneeFrequency * 10;
            }
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[17], ref initCtrl[18]);
            
            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE)
            {
                if (chopperFeedbackRange == LVEmsCommon.LVEmsChopper.FeedbackRange.R4A)
                {
                    // The current limit is a fraction of the selected full scale times 32767. 15 A
                    // on the 40 A range gives 15 / 40 * 32767 ≈ 12288.
                    tmp = chopperCurrentLimit / 4 * 32767;
                }
                else
                {
                    tmp = chopperCurrentLimit / 40 * 32767;
                }
            }
            else
            {
                // With a fixed reference, the reference is a percentage times the feedback
                // maximum. With any other input the full feedback maximum is sent.
                if (chopperRefInput == LVEmsCommon.LVEmsChopper.ReferenceInputEnum.FIXED_VALUE)
                    tmp = Math.Abs(chopperRef) * chopperFbMax * 327.67f;
                else
                    tmp = chopperFbMax * 32767;
            }
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[19], ref initCtrl[20]);
            
            //compute the low-pass filter parameters.
            float omegaT;
            float a1;
            // Bilinear-style coefficient with 10000 as the sample rate. For a cut-off of 1000:
            // omegaT ≈ 0.628, a1 = 1 / tan(0.314) ≈ 3.078, and (1 - a1) / (1 + a1) * 10000 + 10000
            // ≈ 4905.
            omegaT = 6.2831855f * chopperCutOffFreq / 10000;
            a1 = 1 / (float)Math.Tan(0.5f * omegaT);
            tmp = (1 - a1) / (1 + a1) * 10000 + 10000;
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[21], ref initCtrl[22]);

            //adapt the Kp and Ki gains to Q9 and Q15 format
            tmp = chopperKp * 512;
            // Kp times 512 is a Q9 value, so 2.0 becomes 1024.
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[23], ref initCtrl[24]);
            // Ki is divided by the 10000 rate and scaled to Q15, so 100 becomes 327.67.
            tmp = chopperKi / 10000 * 32767;
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[25], ref initCtrl[26]);

            if (chopperType == LVEmsCommon.LVEmsChopper.FunctionType.CURRENT_LOOP_MODE)
            {
                if (chopperFeedbackRange == LVEmsCommon.LVEmsChopper.FeedbackRange.R4A)
                {
                    // Offset-binary current command centred at half of 65535 over plus or minus
                    // half the range: 10 A on the 40 A range gives (10 / 80 + 0.5) * 65535 ≈
                    // 40959.
                    tmp = (chopperCurrentCmd / 8 + 0.5f) * 65535;
                }
                else
                {
                    tmp = (chopperCurrentCmd / 80 + 0.5f) * 65535;
                }
            }
            Utils.ConvertFloatInTwoBytes(tmp, ref initCtrl[27], ref initCtrl[28]);

            LVEmsCommand command = new LVEmsCommand();

            command.command = initCtrl;
            command.name = LVEmsCommon.LVEmsGlobal.Commands.SET_INIT_CONTROL;
            command.length = 0;
            command.module = LVEmsCommon.LVEmsGlobal.Module.MODULE_9063;

            // Queued with addNoChk, like the open and close commands.
            return dataReceiver.AddCommand9063(command, LVEmsCommon.LVEmsGlobal.PoolAdding.addNoChk);
        }

        private int SaturateSine(int x)
        {
            // Cubic curve applied to AC_SINE voltages above 100. For 110: 8222.1 - 22671.8 +
            // 20994.6 - 6426.8 ≈ 118.1, which truncates to 118.
            return (int)(0.0061774 * Math.Pow(x, 3) - 1.8737 * Math.Pow(x, 2) + 190.86 * x - 6426.8);
        }

        public void GetFeedForwardData(float[] realData)
        {
        }

        /// <summary>
        /// Maps a quadrant state to the 2-bit code packed into bytes 1 and 2.
        /// </summary>
        private byte GetQState(LVEmsCommon.LVEmsChopper.QState qState)
        {
            switch (qState)
            {
                case LVEmsCommon.LVEmsChopper.QState.OFF:
                    return 0;
                case LVEmsCommon.LVEmsChopper.QState.ON:
                    return 1;
                case LVEmsCommon.LVEmsChopper.QState.PWM:
                    // All three PWM variants share code 2, so the packed bytes do not tell them
                    // apart. Any unlisted state falls back to 0, the same code as OFF.
                    return 2;
                case LVEmsCommon.LVEmsChopper.QState.PWM2:
                    return 2;
                case LVEmsCommon.LVEmsChopper.QState.PWM_COMPLEMENTED:
                    return 2;
                default:
                    return 0;
            }
        }

    }
}
