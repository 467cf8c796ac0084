/*
 * Drives the 9063 module in one of four function types: rectifier-inverter, AC inverter, AC motor
 * drive or photovoltaic. Each public setter stores one setting and then calls SetInitControl,
 * which rebuilds the whole control frame from every current field and queues it to the data
 * receiver. As a result, the frame sent always combines all settings, and changing any one of them
 * resends everything. OpenPmsm registers the controller with the receiver and queues a
 * module-control command, ClosePmsm queues the close command, and RefreshPmsm queues a data
 * request. ConvertData turns reply byte pairs into values.
 */
using System;
using RaltaLia.GarmeTec.LVEmsCommon;
using System.Windows.Forms;
using System.Security;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVPmsmController : LVEmsInstrumentController
    {
        #region "Private variables"

        private double tensionVg;
        private double inductanceTotal;

        private LVEmsPmsm.FunctionType pmsmType;

        /// <summary>
        /// The coefficient for the cosine
        /// </summary>
        private double coeffCos;
        /// <summary>
        /// The coefficient for the sine
        /// </summary>
        private double coeffSin;
        /// <summary>
        /// Set by OpenPmsm, cleared by ClosePmsm and exposed through PmsmOpened.
        /// </summary>
        private bool pmsmOpened = false;
        /// <summary>
        /// Sent as bit 0 of control byte 3.
        /// </summary>
        private bool pmsmPower = false;
        private float pmsmDutyCycle = 0;
        private float pmsmKneeVoltage = 0;
        private float pmsmKneeFrequency = 0;
        private float pmsmBoostVoltage = 0;
        /// <summary>
        /// Its sign picks bit 0 of byte 4 for RectifierInverter in Auto sequence, and its magnitude
        /// × 10 fills bytes 11–12.
        /// </summary>
        private float pmsmFrequency = 60f;

        /// <summary>
        /// The default 20000 gives a period count of 3600 in SetInitControl.
        /// </summary>
        private float pmsmSwitchingFrequency = 20000;

        private LVEmsPmsm.ModulationTypeEnum pmsmModulationType = LVEmsPmsm.ModulationTypeEnum.SPWM;

        private LVEmsPmsm.QState pmsmCh1P = LVEmsPmsm.QState.Q1;

        /// <summary>
        /// The N-side states have no initializer, so they start at the enum's default value.
        /// </summary>
        private LVEmsPmsm.QState pmsmCh1N;

        private LVEmsPmsm.QState pmsmCh2P = LVEmsPmsm.QState.Q1;

        private LVEmsPmsm.QState pmsmCh2N;

        private LVEmsPmsm.QState pmsmCh3P = LVEmsPmsm.QState.Q1;

        private LVEmsPmsm.QState pmsmCh3N;

        private LVEmsPmsm.PhaseSequenceEnum pmsmPhaseSequence = LVEmsPmsm.PhaseSequenceEnum.Normal;

        /// <summary>
        /// A ramp of 0 is sent as 0; any other value goes through a logarithmic encoding in
        /// SetInitControl.
        /// </summary>
        private float pmsmAccelerationRamp;
        private float pmsmDecelerationRamp;

        private LVEmsPmsm.MPPTrackerEnum pmsmMPPTracker = LVEmsPmsm.MPPTrackerEnum.P1;

        /// <summary>
        /// Signed value: in non-encoder motor drive with Auto sequence, a negative value sets bit 0
        /// of byte 4, while bytes 9–10 carry the magnitude.
        /// </summary>
        private int pmsmSpeedCommand = 1000;

        private LVEmsPmsm.ControlModeEnum pmsmControlMode = LVEmsPmsm.ControlModeEnum.Vf;

        private LVEmsPmsm.CommandInputEnum pmsmCommandInput = LVEmsPmsm.CommandInputEnum.Keypad;

        /// <summary>
        /// Gains are scaled when packed: each Kp is multiplied by 512, and each Ki is divided by
        /// 200 and then multiplied by 32767.
        /// </summary>
        private float pmsmSpeedKp = 25;
        private float pmsmSpeedKi = 2;

        private float pmsmIq = 3;
        private float pmsmId = 0;

        private float pmsmFluxKp = 0.1f;
        private float pmsmFluxKi = 0.05f;

        private float pmsmTorqueKp = 0.2f;
        private float pmsmTorqueKi = 0.05f;
        #endregion

        #region "Constructor"
        public LVPmsmController(LVAcqEmsDaiDataReceiver dr)
            : base()
        {
            this.instrument = LVEmsGlobal.Instrument.Pmsm;
            this.dataReceiver = dr;
        } 
        #endregion

        /// <summary>
        /// The controller registers with the receiver and sets the opened flag before the command
        /// is queued, so the flag is true whatever AddCommand9063 returns.
        /// </summary>
        public bool OpenPmsm()
        {
            dataReceiver.SetPmsmController(this);
            pmsmOpened = true;
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            cmd.command = new byte[1];
            cmd.command[0] = 0x08;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        public bool ClosePmsm()
        {
            // The flag is cleared before the close command is queued, whatever the receiver
            // returns.
            pmsmOpened = false;
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            cmd.command = new byte[1];
            cmd.command[0] = 0x09;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        #region "Public functions"
        /// <summary>
        /// Changing the type changes the meaning of most bytes in the frame, and the whole frame is
        /// resent.
        /// </summary>
        public void SetPmsmType(LVEmsPmsm.FunctionType type)
        {
            this.pmsmType = type;
            SetInitControl();
        }

        public LVEmsPmsm.FunctionType GetPmsmType()
        {
            return this.pmsmType;
        }

        public void SetPmsmSwitchingFrequency(float frequency)
        {
            this.pmsmSwitchingFrequency = frequency;
            SetInitControl();
        }

        public void SetPmsmDutyCycle(float dutyCycle)
        {
            this.pmsmDutyCycle = dutyCycle;
            SetInitControl();
        }

        public void SetPmsmFrequency(float frequency)
        {
            this.pmsmFrequency = frequency;
            SetInitControl();
        }

        public void SetPmsmKneeVoltage(float voltage)
        {
            this.pmsmKneeVoltage = voltage;
            SetInitControl();
        }

        public void SetPmsmKneeFrequency(float frequency)
        {
            this.pmsmKneeFrequency = frequency;
            SetInitControl();
        }

        public void SetPmsmBoostVoltage(float voltage)
        {
            this.pmsmBoostVoltage = voltage;
            SetInitControl();
        }

        public void SetPmsmModulationType(LVEmsPmsm.ModulationTypeEnum modulationType)
        {
            this.pmsmModulationType = modulationType;
            SetInitControl();
        }

        public void SetPmsmOutput1P(LVEmsPmsm.QState ch1P)
        {
            this.pmsmCh1P = ch1P;
            SetInitControl();
        }

        public void SetPmsmOutput1N(LVEmsPmsm.QState ch1N)
        {
            this.pmsmCh1N = ch1N;
            SetInitControl();
       }

        public void SetPmsmOutput2P(LVEmsPmsm.QState ch2P)
        {
            this.pmsmCh2P = ch2P;
            SetInitControl();
        }

        public void SetPmsmOutput2N(LVEmsPmsm.QState ch2N)
        {
            this.pmsmCh2N = ch2N;
            SetInitControl();
        }

        public void SetPmsmOutput3P(LVEmsPmsm.QState ch3P)
        {
            this.pmsmCh3P = ch3P;
            SetInitControl();
        }

        public void SetPmsmOutput3N(LVEmsPmsm.QState ch3N)
        {
            this.pmsmCh3N = ch3N;
            SetInitControl(); 
        }

        public void SetPmsmPower(bool power)
        {
            this.pmsmPower = power;
            SetInitControl();
        }

        public bool GetPmsmPower()
        {
            return this.pmsmPower;
        }

        public bool PmsmOpened
        {
            get { return pmsmOpened; }
         }

        public void SetPmsmAccelerationRamp(float ramp)
        {
            this.pmsmAccelerationRamp = ramp;
            SetInitControl();
        }

        public void SetPmsmDecelerationRamp(float ramp)
        {
            this.pmsmDecelerationRamp = ramp;
            SetInitControl();
        }

        public void SetPmsmControlMode(LVEmsPmsm.ControlModeEnum value)
        {
            this.pmsmControlMode = value;
            SetInitControl();
        }

        public LVEmsPmsm.ControlModeEnum GetPmsmControlMode()
        {
            return this.pmsmControlMode;
        }

        public void SetPmsmPhaseSequence(LVEmsPmsm.PhaseSequenceEnum value)
        {
            this.pmsmPhaseSequence = value;
            SetInitControl();
        }

        public void SetPmsmMPPTracker(LVEmsPmsm.MPPTrackerEnum value)
        {
            this.pmsmMPPTracker = value;
            SetInitControl();
        }

        public void SetPmsmCommandInput(LVEmsPmsm.CommandInputEnum value)
        {
            this.pmsmCommandInput = value;
            SetInitControl();
        }

        public LVEmsPmsm.MPPTrackerEnum GetPmsmMPPTracker()
        {
            return this.pmsmMPPTracker;
        }

        public LVEmsPmsm.CommandInputEnum GetPmsmCommandInput()
        {
            return this.pmsmCommandInput;
        }

        public void SetPmsmSpeedCommand(Int32 value)
        {
            this.pmsmSpeedCommand = value;
            SetInitControl();
        }

        public void SetPmsmSpeedKp(float value)
        {
            this.pmsmSpeedKp = value;
            SetInitControl();
        }

        public void SetPmsmSpeedKi(float value)
        {
            this.pmsmSpeedKi = value;
            SetInitControl();
        }

        public void SetPmsmIq(float value)
        {
            this.pmsmIq = value;
            SetInitControl();
        }

        public void SetPmsmId(float value)
        {
            this.pmsmId = value;
            SetInitControl();
        }

        public void SetPmsmFluxKp(float value)
        {
            this.pmsmFluxKp = value;
            SetInitControl();
        }

        public void SetPmsmFluxKi(float value)
        {
            this.pmsmFluxKi = value;
            SetInitControl();
        }

        public void SetPmsmTorqueKp(float value)
        {
            this.pmsmTorqueKp = value;
            SetInitControl();
        }

        public void SetPmsmTorqueKi(float value)
        {
            this.pmsmTorqueKi = value;
            SetInitControl();
        }

        public void RefreshPmsm()
        {
            // Queues only the data request; the control frame is not resent.
            this.AskPmsmData();
        }
        #endregion

        #region "Private"
        private bool AskPmsmData()
        {
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_PMSM;
            cmd.command = new byte[0];
            cmd.length = 13;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;

            // Sent with ADD_PERSISTANT, while the open, close and control frames use addNoChk.
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        /// <summary>
        /// Reads big-endian unsigned 16-bit values: realData[i] comes from bytes 2i and 2i+1, so
        /// 0x01, 0x02 gives 258. data needs at least twice as many bytes as realData has entries,
        /// or indexing throws.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            for (int i = 0; i < realData.GetLength(0); i++)
            {
				realData[i] = data[i * 2] * 256 + data[i * 2 + 1];
            }
        }

        public bool SetInitControl()
        {
            // ttmp carries each value into ConvertFloatInTwoBytes, and a type with no case in a
            // switch keeps the previous ttmp. btmp takes the discarded first byte where only the
            // second byte of a result is stored.
            float ttmp = 0;
            byte btmp = 0;

            // Byte 0 selects the mode from the type and, for ACInverter and ACMotorDrive, the
            // control mode. A type matching no case leaves byte 0 as it was.
            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.RectifierInverter:
                    initCtrl[0] = 0x11;
                    break;
                case LVEmsPmsm.FunctionType.ACInverter:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.Vf)
                    {
                        initCtrl[0] = 0x12;
                    }
                    else
                    {
                        initCtrl[0] = 0x13;
                    }
                    break;
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.VfEncoder)
                    {
                        initCtrl[0] = 0x14;
                    }
                    else
                    {
                        initCtrl[0] = 0x15;
                    }
                    break;
                case LVEmsPmsm.FunctionType.photovoltaic:
                    initCtrl[0] = 0x16;
                    break;
            }

            // GetQState yields 0–2, so each channel takes two bits: byte 1 holds channel 1 P in
            // bits 2–3 and channel 1 N in bits 0–1.
            initCtrl[1] = (byte)(GetQState(this.pmsmCh1P) * 0x04);

            initCtrl[1] |= GetQState(this.pmsmCh1N);

            // Byte 2 packs four 2-bit fields, from the top: 2P, 2N, 3P, 3N. For example, Q2,
            // Q1PWM, Q1 and Q2 give 0x40 + 0x20 + 0 + 1 = 0x61.
            initCtrl[2] = (byte)(GetQState(this.pmsmCh2P) * 0x40);

            initCtrl[2] |= (byte)(GetQState(this.pmsmCh2N) * 0x10);

            initCtrl[2] |= (byte)(GetQState(this.pmsmCh3P) * 0x04);

            initCtrl[2] |= GetQState(this.pmsmCh3N);

            // ACNetwork goes in bits 6–7, and the byte cast keeps only the low 8 bits, so only
            // values 0–3 stay distinct. Power on adds bit 0.
            initCtrl[3] = (byte)((int)(this.dataReceiver.ACNetwork) * 64);
            initCtrl[3] += (byte)(pmsmPower ? 0x01 : 0x00);

            // Adding 6 sets bits 1 and 2, which are still clear here because only bits 0, 6 and 7
            // have been written.
            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    if (pmsmCommandInput != LVEmsPmsm.CommandInputEnum.Keypad)
                    {
                        initCtrl[3] += 6;
                    }
                    break;
                case LVEmsPmsm.FunctionType.photovoltaic:
                    if (pmsmMPPTracker == LVEmsPmsm.MPPTrackerEnum.P1)
                    {
                        initCtrl[3] += 6;
                    }
                    break;
            }

            // Byte 4 is rebuilt from zero: bit 0 comes from the per-type phase-sequence rules, bit
            // 1 marks APWM in encoder motor drive, and bit 2 marks Auto sequence.
            initCtrl[4] = 0x00;

            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.RectifierInverter:
                    // In Auto, the frequency's sign sets bit 0 while only its magnitude is sent.
                    // For example, −50 gives 0x05 in byte 4 and 500 in bytes 11–12.
                    if (((pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.One) ||
                         ((pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Auto) && (pmsmFrequency < 0))))
                    {
                        initCtrl[4] += 0x01;
                    }
                    break;
                case LVEmsPmsm.FunctionType.ACInverter:
                    if (pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Scope)
                    {
                        initCtrl[4] += 0x01;
                    }
                    break;
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.VfEncoder)
                    {
                        if (pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Scope)
                        {
                            initCtrl[4] += 0x01;
                        }
                        if (pmsmModulationType == LVEmsPmsm.ModulationTypeEnum.APWM)
                        {
                            initCtrl[4] += 0x02;
                        }
                    }
                    else
                    {
                        if ((pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Scope) ||
                            ((pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Auto) && (pmsmSpeedCommand < 0)))
                        {
                            initCtrl[4] += 0x01;
                        }
                    }
                    break;
                case LVEmsPmsm.FunctionType.photovoltaic:
                    if (pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Scope)
                    {
                        initCtrl[4] += 0x01;
                    }
                    break;
            }

            if (pmsmPhaseSequence == LVEmsPmsm.PhaseSequenceEnum.Auto)
            {
                initCtrl[4] += 0x04;
            }

            int k = 0;
            int k2 = 0;

            // Rounded period count: the default 20000 gives 72000000 / 20000 + 0.5 = 3600.5, which
            // truncates to 3600.
            int switchingPeriod = (int)(72000000 / pmsmSwitchingFrequency + 0.5);
            // Factorize fills k and k2 from the period. The swap below puts the smaller value in
            // k, and k is then decremented before both are sent.
            Factorize(switchingPeriod, ref k, ref k2);
            
            if (k2 < k)
            {
                int tmp = k;
                k = k2;
                k2 = tmp;
            }
            
            k--;

            // ACInverter in Vf mode ignores the switching frequency and always sends 0 and 3600.
            if ((pmsmType == LVEmsPmsm.FunctionType.ACInverter) &&
                (pmsmControlMode == LVEmsPmsm.ControlModeEnum.Vf))
            {
                k = 0;
                k2 = 3600;
            }
            // k and k2 are written high byte first, into bytes 5–6 and 7–8.
            initCtrl[5] = (byte)(k >> 8);
            initCtrl[6] = (byte)(k & 0xff);

            initCtrl[7] = (byte)(k2 >> 8);
            initCtrl[8] = (byte)(k2 & 0xff);

            // Bytes 9–10 carry the duty cycle for ACInverter, the absolute speed command for
            // ACMotorDrive and the signed speed command for photovoltaic; RectifierInverter sends
            // the initial 0.
            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.ACInverter:
                    ttmp = this.pmsmDutyCycle;
                    break;
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    ttmp = Math.Abs(this.pmsmSpeedCommand);
                    break;
                case LVEmsPmsm.FunctionType.photovoltaic:
                    ttmp = this.pmsmSpeedCommand;
                    break;
            }

            Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[9], ref initCtrl[10]);

            // Bytes 11–12 are in tenths, so Iq 3 sends 30. ACInverter has no case here, so ttmp
            // still holds the duty cycle from bytes 9–10.
            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.RectifierInverter:
                    ttmp = Math.Abs(pmsmFrequency * 10);
                    break;
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.VfEncoder)
                    {
                        ttmp = Math.Abs(pmsmFrequency * 10);
                    }
                    else
                    {
                        ttmp = this.pmsmIq * 10;
                    }
                    break;
                case LVEmsPmsm.FunctionType.photovoltaic:
                    ttmp = this.pmsmIq * 10;
                    break;
            }

            Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[11], ref initCtrl[12]);

            switch (pmsmType)
            {
                case LVEmsPmsm.FunctionType.ACInverter:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.Ramp)
                    {
                        // A zero ramp is written as 0 directly because its logarithm is negative
                        // infinity.
                        if (this.pmsmAccelerationRamp == 0)
                        {
                            initCtrl[13] = 0;
                        }
                        else
                        {
                            // The ramp is encoded as its logarithm to base 1.0274595 plus 85: a
                            // ramp of 1 gives 85 and a ramp of 2 gives about 110.6. Only the
                            // second output byte lands in the frame.
                            ttmp = (float)((Math.Log((double)this.pmsmAccelerationRamp) / Math.Log(1.0274595) + 85));
                            Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[13]);
                        }

                        if (this.pmsmDecelerationRamp == 0)
                        {
                            initCtrl[14] = 0;
                        }
                        else
                        {
                            ttmp = (float)(Math.Log((double)this.pmsmDecelerationRamp) / Math.Log(1.0274595) + 85);
                            Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[14]);
                        }
                    }
                    else
                    {
                        ttmp = pmsmId * 10;
                        Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[13], ref initCtrl[14]);
                    }
                    break;
                case LVEmsPmsm.FunctionType.ACMotorDrive:
                    if (pmsmControlMode == LVEmsPmsm.ControlModeEnum.VfEncoder)
                    {
                        // A zero ramp is sent as 0, as in the inverter branch.
                        ttmp = pmsmAccelerationRamp == 0 ? 0 : (float)(Math.Log((double)pmsmAccelerationRamp) / Math.Log(1.0274595) + 85);
                        Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[13]);
                        ttmp = this.pmsmDecelerationRamp == 0 ? 0 : (float)(Math.Log((double)this.pmsmDecelerationRamp) / Math.Log(1.0274595) + 85);
                        Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[14]);
                    }
                    else
                    {
                        ttmp = pmsmId * 10;
                        Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[13], ref initCtrl[14]);
                    }
                    break;
                // RectifierInverter has no case here, so bytes 13 and 14 keep what the previous
                // frame left in initCtrl.
                case LVEmsPmsm.FunctionType.photovoltaic:
                    ttmp = pmsmId * 10;
                    Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[13], ref initCtrl[14]);
                    break;
            }

            // Encoder motor drive sends knee voltage, knee frequency × 10 and boost voltage in
            // bytes 15–20 and leaves bytes 21–22 untouched. Every other type sends ramps, flux
            // gains and torque Kp there.
            if (pmsmType == LVEmsPmsm.FunctionType.ACMotorDrive && 
                    pmsmControlMode == LVEmsPmsm.ControlModeEnum.VfEncoder)
            {
                ttmp = pmsmKneeVoltage;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[15], ref initCtrl[16]);

                ttmp = pmsmKneeFrequency * 10;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[17], ref initCtrl[18]);

                ttmp = this.pmsmBoostVoltage;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[19], ref initCtrl[20]);
            }
            else
            {
                // A zero ramp is sent as 0 here too, since its logarithm is undefined.
                ttmp = this.pmsmAccelerationRamp == 0 ? 0 : (float)((Math.Log(this.pmsmAccelerationRamp) / Math.Log(1.0274595) + 85));
                Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[15]);

                ttmp = this.pmsmDecelerationRamp == 0 ? 0 : (float)((Math.Log((double)this.pmsmDecelerationRamp) / Math.Log(1.0274595) + 85));
                Utils.ConvertFloatInTwoBytes(ttmp, ref btmp, ref initCtrl[16]);

                // With the default 0.1, Kp × 512 gives 51.2.
                ttmp = pmsmFluxKp * 512;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[17], ref initCtrl[18]);

                // With the default 0.05, Ki / 200 × 32767 gives about 8.19.
                ttmp = pmsmFluxKi / 200 * 32767;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[19], ref initCtrl[20]);

                ttmp = this.pmsmTorqueKp * 512;
                Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[21], ref initCtrl[22]);
            }

            // Bytes 23–28 are written for every type. The defaults for torque Ki, speed Kp and
            // speed Ki give about 8.19, 12800 and 327.67.
            ttmp = pmsmTorqueKi / 200 * 32767;
            Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[23], ref initCtrl[24]);

            ttmp = pmsmSpeedKp * 512;
            Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[25], ref initCtrl[26]);

            ttmp = pmsmSpeedKi / 200 * 32767;
            Utils.ConvertFloatInTwoBytes(ttmp, ref initCtrl[27], ref initCtrl[28]);

            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            // cmd.command refers to the shared initCtrl array itself rather than a copy of it.
            cmd.command = initCtrl;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        private int SaturateSine(int x)
        {
            return (int)(0.0061774 * Math.Pow(x, 3) - 1.8737 * Math.Pow(x, 2) + 190.86 * x - 6426.8);
        }

        /// <summary>
        /// Returns a 2-bit code: 0 for Q1, 1 for Q2 and 2 for each of the four PWM states; any
        /// other value falls back to 0.
        /// </summary>
        private byte GetQState(LVEmsPmsm.QState qState)
        {
            switch (qState)
            {
                case LVEmsPmsm.QState.Q1:
                    return 0;
                case LVEmsPmsm.QState.Q2:
                    return 1;
                case LVEmsPmsm.QState.Q1PWM:
                    return 2;
                case LVEmsPmsm.QState.Q2PWM:
                    return 2;
                case LVEmsPmsm.QState.Q1Q2PWM:
                    return 2;
                case LVEmsPmsm.QState.Q2Q1PWM:
                    return 2;
                default:
                    return 0;
            }
        }
#endregion
    }
}
