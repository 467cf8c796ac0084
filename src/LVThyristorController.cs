/*
 * Drives a thyristor function on module 9063 by keeping every control setting in fields and
 * packing them all into one control frame. OpenThyristors registers this controller with the data
 * receiver and queues an open command, and CloseThyristors queues a close command. Each setter
 * stores one value and then calls SetInitControl, which rebuilds bytes 0 to 28 of initCtrl from
 * all the current fields and queues a SET_INIT_CONTROL command, so a single change resends the
 * whole configuration. RefreshThyristor queues a data request, and ConvertData turns the raw reply
 * bytes into numbers.
 */
using System;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// The settings below are only sent as part of the frame that SetInitControl builds; none of
    /// them is sent alone.
    /// </summary>
    public class LVThyristorController : LVEmsInstrumentController
    {
        #region members

        private LVEmsThyristor.FunctionType thyristorType;
        private LVEmsThyristor.LoadConfiguration thyristorLoadConfig;
        private LVEmsThyristor.CtrlModeSinglePhase ctrlModeSinglePhase = LVEmsThyristor.CtrlModeSinglePhase.NORMAL;
        private LVEmsThyristor.CtrlModeThreePhase ctrlModeThreePhase = LVEmsThyristor.CtrlModeThreePhase.NORMAL;
        /// <summary>
        /// Set by OpenThyristors and cleared by CloseThyristors; the setters and SetInitControl do
        /// not check it, so frames are queued whether or not the module was opened.
        /// </summary>
        private bool thyristorOpened = false;
        private bool thyristorPower = false;
        private float thyristorFiringAngle;
        private int thyristorOnTime;
        /// <summary>
        /// Start and stop times are sent as value × 10000 in four bytes; for SPEED_CONTROL they are
        /// first divided by thyristorFeedbackMax.
        /// </summary>
        private float thyristorStartTime = 0;
        private float thyristorStopTime;
        /// <summary>
        /// SetThyristorPeriodInCycles stores the value as given, while SetThyristorPeriodInS stores
        /// milliseconds, so the unit in this field depends on which setter ran last.
        /// </summary>
        private int thyristorPeriod = 15; // in cycles
        /// <summary>
        /// Sent as degrees scaled to 0..4095 over 0..180; the default 150 becomes 3412.5 before
        /// conversion.
        /// </summary>
        private int thyristorInverterLimit = 150;
        private LVEmsThyristor.RelayControlState thyristorRelayControl = LVEmsThyristor.RelayControlState.OFF;
        private LVEmsThyristor.QState thyristorCh1P = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.QState thyristorCh1N = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.QState thyristorCh2P = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.QState thyristorCh2N = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.QState thyristorCh3P = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.QState thyristorCh3N = LVEmsThyristor.QState.OFF;
        private LVEmsThyristor.ControlInputEnum thyristorControlInput = LVEmsThyristor.ControlInputEnum.INTERNAL_CONTROL;
        private LVEmsThyristor.OnTimeControlEnum thyristorOnTimeControl = LVEmsThyristor.OnTimeControlEnum.INTERNAL;    
        private LVEmsThyristor.ArcCosineState thyristorArcCosine = LVEmsThyristor.ArcCosineState.OFF;
        private LVEmsThyristor.ZeroCrossingState thyristorZeroCrossing = LVEmsThyristor.ZeroCrossingState.OFF;
        private LVEmsThyristor.CommandInputEnum thyristorCommandInput = LVEmsThyristor.CommandInputEnum.INTERNAL;
        private LVEmsThyristor.StarterModeEnum thyristorStarterMode = LVEmsThyristor.StarterModeEnum.CLASSIC;
        private float thyristorMotorFullLoadAmps = 1.2f;
        private LVEmsThyristor.InitialTorqueEnum thyristorInitialTorque = LVEmsThyristor.InitialTorqueEnum.MEDIUM;
        private LVEmsThyristor.CurrentLimitEnum thyristorCurrentLimit = LVEmsThyristor.CurrentLimitEnum.MEDIUM;
        private int thyristorTStart = 2;
        private LVEmsThyristor.KickStartTimeEnum thyristorKickStartTime = LVEmsThyristor.KickStartTimeEnum.NONE;
        private LVEmsThyristor.SoftStopEnum thyristorSoftStop = LVEmsThyristor.SoftStopEnum.NONE;
        private LVEmsThyristor.OverloadState thyristorOverload = LVEmsThyristor.OverloadState.ON;
        private LVEmsThyristor.ClassEnum thyristorOverloadClass = LVEmsThyristor.ClassEnum.CLASS_10;
        private LVEmsThyristor.FeedbackEnum thyristorFeedback;
        /// <summary>
        /// Reset, start and stop are one-shot flags: each is true only while its setter runs one
        /// SetInitControl call, so only that one frame carries the bit.
        /// </summary>
        private bool thyristorReset = false;
        private bool thyristorStart = false;
        private bool thyristorStop = false;
        /// <summary>
        /// With internal command input, 100 times a thyristorFeedbackMax of 1 gives 100 × 1 × 40.95
        /// = 4095 in bytes 19-20.
        /// </summary>
        private float thyristorCommand = 100;
        /// <summary>
        /// Cut-off frequency used in SetInitControl to derive the filter coefficient in bytes
        /// 25-26.
        /// </summary>
        private int thyristorCutOffFreq = 20;
        private float thyristorKp = 1;
        private float thyristorKi = 1;
        private float thyristorFeedbackMax = 1;
        #endregion

        /// <summary>
        /// Sets only the instrument kind and the receiver; nothing is sent to the module until
        /// OpenThyristors or a setter runs.
        /// </summary>
        public LVThyristorController(LVAcqEmsDaiDataReceiver dr)
        {
            instrument = LVEmsGlobal.Instrument.THYRISTOR;
            dataReceiver = dr;
        }

        #region members control
        /// <summary>
        /// Registers this controller with the data receiver before queuing, then returns whether
        /// the receiver accepted the command.
        /// </summary>
        public bool OpenThyristors()
        {
            dataReceiver.SetThyristorController(this);
            thyristorOpened = true;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            // Payload byte 2 for open; CloseThyristors sends 3 with the same command layout.
            command.command[0] = 2;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            // addNoChk appends the open command after the commands already waiting.
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }    

        /// <summary>
        /// Clears the opened flag but does not undo the registration made by OpenThyristors.
        /// </summary>
        public bool CloseThyristors()
        {
            thyristorOpened = false;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 3;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Like every setter in this region, stores the value and then calls SetInitControl,
        /// discarding its bool result, so a failed queue is not reported to the caller.
        /// </summary>
        public void SetThyristorType(LVEmsThyristor.FunctionType type)
        {
            this.thyristorType = type;
            this.SetInitControl();
        }

        public void SetThyristorLoadConfig(LVEmsThyristor.LoadConfiguration loadConfig)
        {
            thyristorLoadConfig = loadConfig;
            this.SetInitControl();
        }

        public void SetCtrlModeSinglePhase(LVEmsThyristor.CtrlModeSinglePhase mode)
        {
            ctrlModeSinglePhase = mode;
            this.SetInitControl();
        }

        public void SetCtrlModeThreePhase(LVEmsThyristor.CtrlModeThreePhase mode)
        {
            ctrlModeThreePhase = mode;
            this.SetInitControl();
        }

        public LVEmsThyristor.FunctionType GetThyristorType()
        {
            return this.thyristorType;
        }

        public void SetThyristorFiringAngle(float firingAngle)
        {
            this.thyristorFiringAngle = firingAngle;
            this.SetInitControl();
        }

        public void SetThyristorPeriodInCycles(int period)
        {
            this.thyristorPeriod = period;
            this.SetInitControl();
        }

        public void SetThyristorPeriodInS(float period)
        {
            // Seconds become milliseconds rounded to nearest for non-negative input: 0.25 s gives
            // 250.5, truncated to 250.
            this.thyristorPeriod = (int)(period * 1000 + 0.5f);
            this.SetInitControl();
        }

        public void SetThyristorOnTimeInCycles(int onTime)
        {
            this.thyristorOnTime = onTime;
            this.SetInitControl();
        }

        public void SetThyristorOnTimeInS(float onTime)
        {
            // Same conversion as the period: 0.0333 s gives 33.8, truncated to 33.
            this.thyristorOnTime = (int)(onTime * 1000 + 0.5f);
            this.SetInitControl();
        }

        public void SetThyristorStartTime(float startTime)
        {
            this.thyristorStartTime = startTime;
            this.SetInitControl();
        }

        public void SetThyristorStopTime(float stopTime)
        {
            this.thyristorStopTime = stopTime;
            this.SetInitControl();
        }

        public void SetThyristorOutput1P(LVEmsThyristor.QState ch1P)
        {
            this.thyristorCh1P = ch1P;
            this.SetInitControl();
        }

        public void SetThyristorOutput1N(LVEmsThyristor.QState ch1N)
        {
            this.thyristorCh1N = ch1N;
            this.SetInitControl();
        }

        public void SetThyristorOutput2P(LVEmsThyristor.QState ch2P)
        {
            this.thyristorCh2P = ch2P;
            this.SetInitControl();
        }

        public void SetThyristorOutput2N(LVEmsThyristor.QState ch2N)
        {
            this.thyristorCh2N = ch2N;
            this.SetInitControl();
        }

        public void SetThyristorOutput3P(LVEmsThyristor.QState ch3P)
        {
            this.thyristorCh3P = ch3P;
            this.SetInitControl();
        }

        public void SetThyristorOutput3N(LVEmsThyristor.QState ch3N)
        {
            this.thyristorCh3N = ch3N;
            this.SetInitControl();
        }

        public void SetThyristorPower(bool power)
        {
            this.thyristorPower = power;
            this.SetInitControl();
        }

        public void SetThyristorRelayControl(LVEmsThyristor.RelayControlState state)
        {
            this.thyristorRelayControl = state;
            this.SetInitControl();
        }

        public bool ThyristorOpened
        {
            get { return this.thyristorOpened; }
        }

        public bool GetThyristorPower()
        {
            return this.thyristorPower;
        }

        public void SetThyristorControlInput(LVEmsThyristor.ControlInputEnum controlInput)
        {
            this.thyristorControlInput = controlInput;
            this.SetInitControl();
        }

        public void SetThyristorOnTimeControl(LVEmsThyristor.OnTimeControlEnum onTimeCtrl)
        {
            this.thyristorOnTimeControl = onTimeCtrl;
            this.SetInitControl();
        }

        public LVEmsThyristor.ControlInputEnum GetThyristorControlInput()
        {
            return this.thyristorControlInput;
        }

        public void SetThyristorArcCosine(LVEmsThyristor.ArcCosineState arcCosine)
        {
            this.thyristorArcCosine = arcCosine;
            this.SetInitControl();
        }

        public void SetThyristorZeroCrossing(LVEmsThyristor.ZeroCrossingState zeroCrossing)
        {
            this.thyristorZeroCrossing = zeroCrossing;
            this.SetInitControl();
        }

        public void SetThyristorCommandInput(LVEmsThyristor.CommandInputEnum commandInput)
        {
            this.thyristorCommandInput = commandInput;
            this.SetInitControl();
        }

        public void SetThyristorInverterLimit(int inverterLimit)
        {
            this.thyristorInverterLimit = inverterLimit;
            this.SetInitControl();
        }

        public void SetThyristorStarterMode(LVEmsThyristor.StarterModeEnum value)
        {
            this.thyristorStarterMode = value;
            this.SetInitControl();
        }

        public void SetThyristorMotorFullLoadAmps(float value)
        {
            this.thyristorMotorFullLoadAmps = value;
            this.SetInitControl();
        }

        public void SetThyristorInitialTorque(LVEmsThyristor.InitialTorqueEnum value)
        {
            this.thyristorInitialTorque = value;
            this.SetInitControl();
        }

        public void SetThyristorCurrentLimit(LVEmsThyristor.CurrentLimitEnum value)
        {
            this.thyristorCurrentLimit = value;
            this.SetInitControl();
        }

        public void SetThyristorTStart(int value)
        {
            this.thyristorTStart = value;
            this.SetInitControl();
        }

        public void SetThyristorKickStartTime(LVEmsThyristor.KickStartTimeEnum value)
        {
            this.thyristorKickStartTime = value;
            this.SetInitControl();
        }

        public void SetThyristorSoftStop(LVEmsThyristor.SoftStopEnum value)
        {
            this.thyristorSoftStop = value;
            this.SetInitControl();
        }

        public void SetThyristorOverload(LVEmsThyristor.OverloadState value)
        {
            this.thyristorOverload = value;
            this.SetInitControl();
        }

        public void SetThyristorOverloadClass(LVEmsThyristor.ClassEnum value)
        {
            this.thyristorOverloadClass = value;
            this.SetInitControl();
        }

        /// <summary>
        /// The flag is raised, one frame is built and queued with bit 64 of byte 4 set, then the
        /// flag is cleared so later frames do not repeat the reset.
        /// </summary>
        public void SetThyristorReset()
        {
            this.thyristorReset = true;
            this.SetInitControl();
            this.thyristorReset = false;
        }

        public void SetThyristorStart()
        {
            this.thyristorStart = true;
            this.SetInitControl();
            this.thyristorStart = false;
        }

        public void SetThyristorStop()
        {
            this.thyristorStop = true;
            this.SetInitControl();
            this.thyristorStop = false;
        }

        public void SetThyristorCommand(float command)
        {
            this.thyristorCommand = command;
            this.SetInitControl();
        }

        public void SetThyristorFC(int cutOffFreq)
        {
            this.thyristorCutOffFreq = cutOffFreq;
            this.SetInitControl();
        }

        public void SetThyristorKp(float kp)
        {
            this.thyristorKp = kp;
            this.SetInitControl();
        }

        public void SetThyristorKi(float ki)
        {
            this.thyristorKi = ki;
            this.SetInitControl();
        }

        public void SetThyristorFeedback(LVEmsThyristor.FeedbackEnum feedback)
        {
            this.thyristorFeedback = feedback;
            this.SetInitControl();
        }

        public LVEmsThyristor.FeedbackEnum GetThyristorFeedback()
        {
            return thyristorFeedback;
        }

        public void SetThyristorFeedbackMax(float feedbackMax)
        {
            this.thyristorFeedbackMax=feedbackMax;
            this.SetInitControl();
        }

        /// <summary>
        /// Drops the bool from AskThyristorData, so the caller cannot tell if the request was
        /// queued.
        /// </summary>
        public void RefreshThyristor()
        {
            this.AskThyristorData();            
        }

        private bool AskThyristorData()
        {
              LVEmsCommand command = new LVEmsCommand();
              command.name = LVEmsGlobal.Commands.CMD_9063_THYRISTOR;
              command.command = new byte[0];
              // Asks for a 13-byte reply. ADD_PERSISTANT, unlike addNoChk, is the pool mode used for
              // this repeated poll.
              command.length = 13;
              command.module = LVEmsGlobal.Module.MODULE_9063;

              return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        /// <summary>
        /// Reads bytes 0 to 6 of the reply; realData must hold at least six entries.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            // Bytes 0-1, 3-4 and 5-6 are big-endian 16-bit values: bytes 0x01, 0x2C give 300.
            realData[0] = data[0] * 256 + data[1];
            realData[1] = data[2] & 1;
            // The bits of byte 2 are masked but not shifted, so realData[2] is 0 or 2 and
            // realData[3] is 0 or 4, not 0 or 1.
            realData[2] = data[2] & 2;
            realData[3] = data[2] & 4;
            realData[4] = data[3] * 256 + data[4];
            realData[5] = data[5] * 256 + data[6];
        }

        //Sets SET_INIT_CONTROL in both 9063 and the Thyristor object.
        public bool SetInitControl()
        {
            float temp;
            // With the default cut-off of 20, tanVar = 2π × 20 / 10000 ≈ 0.012566, and K = 1 /
            // tan(0.006283) ≈ 159.15.
            float tanVar = 2.0f * (float)Math.PI * this.thyristorCutOffFreq / 10000;
            float K = 1.0f / (float)Math.Tan(0.5f * tanVar);

                // Byte 0 selects the function: the type value plus 64, then adjusted below by mode
                // and load configuration.
                this.initCtrl[0] = (byte)((int)this.thyristorType + 64);

            // AC_CHOPPER adds 1 for TRANSFORMER_BY_PASS and 2 for REDUCED; NORMAL leaves type +
            // 64.
            if (this.thyristorType == LVEmsThyristor.FunctionType.AC_CHOPPER) {
                if (ctrlModeSinglePhase == LVEmsThyristor.CtrlModeSinglePhase.TRANSFORMER_BY_PASS)
                {
                    this.initCtrl[0] += 1;
                }
                if (ctrlModeSinglePhase == LVEmsThyristor.CtrlModeSinglePhase.REDUCED)
                {
                    this.initCtrl[0] += 2;
                }            
            }
            else if(this.thyristorType == LVEmsThyristor.FunctionType.AVR)
            {
                // AVR adds the load configuration value plus 2; Y_DELTA then adds 1 if
                // premagnetized, DELTA_Y adds 1 always and 1 more if premagnetized.
                this.initCtrl[0] += (byte)((int)thyristorLoadConfig + 2);
                if (this.thyristorLoadConfig == LVEmsThyristor.LoadConfiguration.THREE_PHASE_Y_DELTA)
                {
                    if (this.ctrlModeThreePhase == LVEmsThyristor.CtrlModeThreePhase.PREMAGNETIZED)
                    {
                        this.initCtrl[0] += 1;
                    }
                }
                else if (this.thyristorLoadConfig == LVEmsThyristor.LoadConfiguration.THREE_PHASE_DELTA_Y)
                {
                    this.initCtrl[0]++;
                    if (this.ctrlModeThreePhase == LVEmsThyristor.CtrlModeThreePhase.PREMAGNETIZED)
                    {
                        this.initCtrl[0] += 1;
                    }
                }
            }
              else if(this.thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_CONTROLLER){
                    // The DC motor types replace the computed byte with fixed codes: 80 for the
                    // controller, 81 or 82 for the starter depending on starter mode.
                    this.initCtrl[0] = 80;
              }
              else if(this.thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_STARTER){
                  if (this.thyristorStarterMode == LVEmsThyristor.StarterModeEnum.CLASSIC)
                  {
                      this.initCtrl[0] = 81;
                  }
                  else
                  {
                      this.initCtrl[0] = 82;
                  }                
              }

            byte usedRelayP;
            byte usedRelayN;
            // Each channel uses a 2-bit code from GetQState; for VOLTAGE_STAB the PWM/PULSE code 2
            // on channel 1 is turned into 0 with relay control OFF and 1 otherwise.
            if (this.thyristorType == LVEmsThyristor.FunctionType.VOLTAGE_STAB)
            {
                usedRelayP = GetQState(this.thyristorCh1P);
                usedRelayN = GetQState(this.thyristorCh1N);
                if (this.thyristorRelayControl == LVEmsThyristor.RelayControlState.OFF)
                {
                    if (usedRelayP == 2) usedRelayP = 0;
                    if (usedRelayN == 2) usedRelayN = 0;
                }
                else
                {
                    if (usedRelayP == 2) usedRelayP = 1;
                    if (usedRelayN == 2) usedRelayN = 1;
                }
                // Channel 1 P goes in bits 2-3 and N in bits 0-1: P = PWM, N = ON with relay
                // control on gives 1 × 4 | 1 = 0x05.
                this.initCtrl[1] = (byte)(usedRelayP * 4);
                this.initCtrl[1] |= usedRelayN;
            }
            else
            {
                // Outside VOLTAGE_STAB the raw codes are packed, so PWM or PULSE send code 2.
                this.initCtrl[1] = (byte)(GetQState(this.thyristorCh1P) * 4);
                this.initCtrl[1] |= GetQState(this.thyristorCh1N);
            }

            // Byte 2 packs four channels, two bits each: 2P in bits 6-7, 2N in 4-5, 3P in 2-3, 3N
            // in 0-1.
            this.initCtrl[2] = (byte)(GetQState(this.thyristorCh2P) * 64);
            this.initCtrl[2] |= (byte)(GetQState(this.thyristorCh2N) * 16);
            this.initCtrl[2] |= (byte)(GetQState(this.thyristorCh3P) * 4);
            this.initCtrl[2] |= GetQState(this.thyristorCh3N);

            // Byte 3 holds the AC network value in bits 6-7 and the feedback value from bit 3
            // upward; bits 1-2 select the input source below and bit 0 is power.
            this.initCtrl[3] = (byte)((int)this.dataReceiver.ACNetwork * 64);
            this.initCtrl[3] |= (byte)((int)thyristorFeedback * 8);

            // Only one source selector is encoded: command input for SPEED_CONTROL, on-time
            // control for AC_CHOPPER or AVR in a non-NORMAL mode, otherwise control input.
            if (this.thyristorType == LVEmsThyristor.FunctionType.SPEED_CONTROL)
            {
                switch (thyristorCommandInput)
                {
                    case LVEmsThyristor.CommandInputEnum.EXTERNAL:
                        this.initCtrl[3] += 2;
                        break;
                    case LVEmsThyristor.CommandInputEnum.SCOPE:
                        this.initCtrl[3] += 4;
                        break;
                }
            }
            else if( ((this.thyristorType == LVEmsThyristor.FunctionType.AC_CHOPPER) && (this.ctrlModeSinglePhase != LVEmsThyristor.CtrlModeSinglePhase.NORMAL)) ||
                (( this.thyristorType == LVEmsThyristor.FunctionType.AVR) && (this.ctrlModeThreePhase != LVEmsThyristor.CtrlModeThreePhase.NORMAL))
                )
            {
                // Only EXTERNAL changes the byte here; INTERNAL leaves bits 1-2 at zero.
                switch (thyristorOnTimeControl)
                {
                    case LVEmsThyristor.OnTimeControlEnum.EXTERNAL:
                        this.initCtrl[3] += 2;
                        break;
                }
            }
            else
            {
                // INTERNAL_CONTROL matches no case and leaves bits 1-2 at zero.
                switch (thyristorControlInput)
                {
                    case LVEmsThyristor.ControlInputEnum.VOLTAGE_CONTROL:
                        this.initCtrl[3] += 2;
                        break;
                    case LVEmsThyristor.ControlInputEnum.CURRENT_CONTROL:
                        this.initCtrl[3] += 4;
                        break;                                    
                }
            }
            // Bit 0 carries the power flag; set last so the source additions above cannot carry
            // into it.
            this.initCtrl[3] |= (byte)(thyristorPower ? 1 : 0);

            // Byte 4 is rebuilt from zero each call: arc cosine 1, zero crossing 2, start 16, stop
            // 32, reset 64, overload 128.
            this.initCtrl[4] = 0;
            if (thyristorArcCosine == LVEmsThyristor.ArcCosineState.ON)
            {
                this.initCtrl[4]++;
            }
            if (thyristorZeroCrossing == LVEmsThyristor.ZeroCrossingState.ON)
            {
                this.initCtrl[4] += 2;
            }
            if (this.thyristorStart)
            {
                this.initCtrl[4] += 16;
            }
            if (this.thyristorStop)
            {
                this.initCtrl[4] += 32;
            }
            if (this.thyristorReset)
            {
                this.initCtrl[4] += 64;
            }
            if (this.thyristorOverload == LVEmsThyristor.OverloadState.ON)
            {
                this.initCtrl[4] += 128;
            }

            // Bytes 5-6 hold full-load amps × 100 for the DC motor types (1.2 gives 120),
            // otherwise the firing angle scaled from 0..180 to 0..4095 (90 gives 2047.5).
            if( (thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_CONTROLLER) || (thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_STARTER))
            {
                temp = thyristorMotorFullLoadAmps * 100;
            }
            else
            {
                temp = this.thyristorFiringAngle * 4095 / 180;
            }
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[5], ref this.initCtrl[6]);

                        
            // Bytes 7-8 hold the overload class enum value for the DC motor types, otherwise the
            // on-time.
            if( (thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_CONTROLLER) || (thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_STARTER))
            {
                temp = (float)((int)thyristorOverloadClass);
            }
            else { 
                temp = (float)this.thyristorOnTime;
            }
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[7], ref this.initCtrl[8]);
            // The starter packs soft stop into bits 6-7 and kick start into bits 4-5 of byte 9,
            // with initial torque for CLASSIC or current limit otherwise in the low bits, and puts
            // tStart in byte 10; all other types put the period in bytes 9-10.
            if (thyristorType == LVEmsThyristor.FunctionType.DC_MOTOR_STARTER)
            {
                this.initCtrl[9] = (byte)((int)thyristorSoftStop * 64);
                this.initCtrl[9] |= (byte)((int)thyristorKickStartTime * 16);
                if (thyristorStarterMode == LVEmsThyristor.StarterModeEnum.CLASSIC)
                {
                    this.initCtrl[9] |= (byte)thyristorInitialTorque;
                }
                else
                {
                    this.initCtrl[9] |= (byte)thyristorCurrentLimit;
                }
                this.initCtrl[10] = (byte)thyristorTStart;
            }
            else
            {
                temp = (float)this.thyristorPeriod;
                Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[9], ref this.initCtrl[10]);
            }

            // Start time × 10000 is sent as a 32-bit big-endian integer: 0.5 gives 5000, sent as
            // 00 00 13 88.
            if (this.thyristorType  == LVEmsThyristor.FunctionType.SPEED_CONTROL)
            {
                temp = this.thyristorStartTime / (this.thyristorFeedbackMax) * 10000;
            }
            else
            {
                temp = this.thyristorStartTime * 10000;
            }
            this.initCtrl[11] = (byte)((uint)temp >> 24);
            this.initCtrl[12] = (byte)((uint)temp >> 16);
            this.initCtrl[13] = (byte)((uint)temp >> 8);
            this.initCtrl[14] = (byte)((uint)temp & 0xFF);

            // Stop time uses the same scaling and byte order as the start time, in bytes 15-18.
            if (this.thyristorType == LVEmsThyristor.FunctionType.SPEED_CONTROL)
            {
                temp = this.thyristorStopTime / (this.thyristorFeedbackMax) * 10000;
            }
            else
            {
                temp = this.thyristorStopTime * 10000;
            }
            this.initCtrl[15] = (byte)((uint)temp >> 24);
            this.initCtrl[16] = (byte)((uint)temp >> 16);
            this.initCtrl[17] = (byte)((uint)temp >> 8);
            this.initCtrl[18] = (byte)((uint)temp & 0xFF);

            // External or scope command input sends the full scale feedbackMax × 4095; internal
            // input scales the command magnitude, so its sign is not sent.
            if (thyristorCommandInput != LVEmsThyristor.CommandInputEnum.INTERNAL)
            {
                temp = this.thyristorFeedbackMax * 4095;   
            }
            else
            {
                temp = Math.Abs(this.thyristorCommand) * this.thyristorFeedbackMax * 40.95f;
            }
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[19], ref this.initCtrl[20]);

            // Gains are fixed-point: Kp 1 gives 512, and Ki 1 gives 1 / 200 × 32767 ≈ 163.8.
            temp = this.thyristorKp * 512;
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[21], ref this.initCtrl[22]);

            temp = this.thyristorKi / 200 * 32767;
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[23], ref this.initCtrl[24]);

            // For the default cut-off, (1 − 159.15) / (1 + 159.15) × 10000 ≈ −9875; this has the
            // form of a first-order filter pole from the bilinear transform at 10000 samples per
            // second.
            temp = (1 - K) / (1 + K) * 10000;
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[25], ref this.initCtrl[26]);

            temp = this.thyristorInverterLimit * 4095.0f/180.0f;
            Utils.ConvertFloatInTwoBytes(temp, ref this.initCtrl[27], ref this.initCtrl[28]);

              LVEmsCommand iCmd = new LVEmsCommand();
              iCmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
              // The command refers to the initCtrl array itself rather than a copy of it.
              iCmd.command = this.initCtrl;
              iCmd.length = 0;
              iCmd.module = LVEmsGlobal.Module.MODULE_9063;

              return dataReceiver.AddCommand9063(iCmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
        /// <summary>
        /// Maps a channel state to its 2-bit code: OFF 0, ON 1, PWM and PULSE both 2, any other
        /// value 0.
        /// </summary>
        private byte GetQState(LVEmsThyristor.QState qState)
        {
            switch (qState)
            {
                case LVEmsThyristor.QState.OFF:
                    return 0;
                case LVEmsThyristor.QState.ON:
                    return 1;
                case LVEmsThyristor.QState.PWM:
                    return 2;
                case LVEmsThyristor.QState.PULSE:
                    return 2;
                default:
                    return 0;
            }
        }
        #endregion     
    }
}
