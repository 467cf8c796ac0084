/*
 * Drives a home-energy board through module 9063 of the data receiver. Opening and closing queue
 * one-shot commands, a persistent read request brings back 13-byte answers, and ConvertData
 * unpacks those answers. Every setter stores one setting and at once calls SetInitControl, which
 * rebuilds and queues the whole 32-byte control frame from all fields, so the board is always sent
 * a complete frame rather than a single value. The function type decides which fields fill which
 * byte pairs. For the Inverter type, CalculateFeedforward first derives cosine and sine
 * coefficients from the current commands and the receiver's AC network.
 */
using System;

//custom using directives
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Holds every board setting locally, because each control frame is rebuilt in full from these
    /// fields.
    /// </summary>
    public class LVHomeEnergyController : LVEmsInstrumentController
    {
        /// <summary>
        /// Grid peak voltage and total inductance are picked per AC network by CalculateFeedforward
        /// and stay 0 until it runs.
        /// </summary>
        private double tensionVg = 0;
        private double inductanceTotal = 0;
        /// <summary>
        /// Both coefficients are the feedforward voltage vector divided by batteryVoltage.
        /// SetInitControl then scales each by 100 and offsets it by 200 for bytes 27 to 30.
        /// </summary>
        private double coeffCos = 0; //Coefficient of the cosinus wave with the grid voltage amplitude
        private double coeffSin = 0; //Coefficient of the sinus wave with the grid voltage amplitude

        private LVEmsHomeEnergy.FunctionType homeEnergyType = 0;
        private bool homeEnergyOpened = false;
        private bool homeEnergyPower = false;
        /// <summary>
        /// Copied from the DC bus voltage command inside CalculateFeedforward; it is the divisor
        /// for both coefficients.
        /// </summary>
        private float batteryVoltage = 0;

        private LVEmsHomeEnergy.MPPTrackerEnum homeEnergyMPPT;

        private LVEmsHomeEnergy.QState homeEnergyCh1P;
        private LVEmsHomeEnergy.QState homeEnergyCh1N;
        private LVEmsHomeEnergy.QState homeEnergyCh2P;
        private LVEmsHomeEnergy.QState homeEnergyCh2N;
        private LVEmsHomeEnergy.QState homeEnergyCh3P;
        private LVEmsHomeEnergy.QState homeEnergyCh3N;

        /// <summary>
        /// These defaults go into every frame until the matching setter changes them.
        /// </summary>
        private float homeEnergyDCBusVoltageCmd = 200f;
        private float homeEnergyDCVoltageKp = 2f;
        private float homeEnergyDCVoltageKi = 20f;
        private int homeEnergyPeakOutputVoltage = 85;
        private float homeEnergyOutputPowerLimit = 250f;    //Not needed in inverter mode
        private float homeEnergyOutputFrequency = 60f;
        private float homeEnergyBatteryMinimumVoltage = 44f;//Not needed in inverter mode
        private float homeEnergyActiveCurrentCommand = 1f;
        private float homeEnergyReactiveCurrentCommand = 0f;
        private float homeEnergyKp = 6f;
        private float homeEnergyKi = 250f;
        private float homeEnergyFfCoeffCosCommand = 0f;
        private float homeEnergyFfCoeffSinCommand = 0f;
        private int homeEnergyDCBusCutOffFreq = 1000;
        #region contructors

        /// <summary>
        /// Sends nothing; OpenHomeEnergy must be called to register with the receiver and start
        /// communication.
        /// </summary>
        public LVHomeEnergyController(LVAcqEmsDaiDataReceiver dr)
        {
            instrument = LVEmsGlobal.Instrument.HomeEnergy;
            dataReceiver = dr;
        }

        #endregion

        #region members

        /// <summary>
        /// Open the communication with the HÈ
        /// </summary>
        public bool OpenHomeEnergy()
        {
            // Registers this controller with the receiver before the open command is queued.
            dataReceiver.SetHomeEnergyController(this);
            homeEnergyOpened = true;
            LVEmsCommand emsCommand = new LVEmsCommand();
            emsCommand.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            emsCommand.command = new byte[] { 0x06 };
            emsCommand.length = 0;
            emsCommand.module = LVEmsGlobal.Module.MODULE_9063;

            // Open uses addNoChk pooling, while periodic reads use ADD_PERSISTANT.
            return dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Close the communication with the HÈ
        /// </summary>
        public bool CloseHomeEnergy()
        {
            // Only clears the flag; the receiver registration made by OpenHomeEnergy is left in
            // place.
            homeEnergyOpened = false;
            LVEmsCommand emsCommand = new LVEmsCommand();
            emsCommand.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            emsCommand.command = new byte[] { 0x07 };
            emsCommand.length = 0;
            emsCommand.module = LVEmsGlobal.Module.MODULE_9063;

            return dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Like every setter below, this stores the value and immediately queues a full control
        /// frame. A change of type therefore also re-maps every type-dependent byte pair in that
        /// frame.
        /// </summary>
        public void SetHomeEnergyType(LVEmsHomeEnergy.FunctionType type)
        {
            homeEnergyType = type;
            this.SetInitControl();
        }

        /// <summary>
        /// Get the current mode of the HÈ
        /// </summary>
        public LVEmsHomeEnergy.FunctionType GetHomeEnergyType()
        {
            return homeEnergyType;
        }

        public void SetHomeEnergyMPPTracker(LVEmsHomeEnergy.MPPTrackerEnum source)
        {
            homeEnergyMPPT = source;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput1P(LVEmsHomeEnergy.QState ch1P)
        {
            homeEnergyCh1P = ch1P;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput1N(LVEmsHomeEnergy.QState ch1N)
        {
            homeEnergyCh1N = ch1N;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput2P(LVEmsHomeEnergy.QState ch2P)
        {
            homeEnergyCh2P = ch2P;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput2N(LVEmsHomeEnergy.QState ch2N)
        {
            homeEnergyCh2N = ch2N;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput3P(LVEmsHomeEnergy.QState ch3P)
        {
            homeEnergyCh3P = ch3P;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutput3N(LVEmsHomeEnergy.QState ch3N)
        {
            homeEnergyCh3N = ch3N;
            this.SetInitControl();
        }

        public void SetHomeEnergyPower(bool power)
        {
            homeEnergyPower = power;
            this.SetInitControl();
        }

        public bool GetHomeEnergyPower()
        {
            return homeEnergyPower;
        }

        /// <summary>
        /// Set by OpenHomeEnergy and cleared by CloseHomeEnergy; SetInitControl sends frames
        /// whatever this flag holds.
        /// </summary>
        public bool HomeEnergyOpened
        {
            get { return homeEnergyOpened; }
        }

        public void SetHomeEnergyActiveCurrentCommand(float activeCurrentCommand)
        {
            homeEnergyActiveCurrentCommand = activeCurrentCommand;
            this.SetInitControl();
        }

        public void SetHomeEnergyReactiveCurrentCommand(float reactiveCurrentCommand)
        {
            homeEnergyReactiveCurrentCommand = reactiveCurrentCommand;
            this.SetInitControl();
        }

        public void SetHomeEnergyKp(float kp)
        {
            homeEnergyKp = kp;
            this.SetInitControl();
        }

        public void SetHomeEnergyKi(float ki)
        {
            homeEnergyKi = ki;
            this.SetInitControl();
        }

        public void SetHomeEnergyFFCoeffCosCommand(float ffCoeffCosCommand)
        {
            homeEnergyFfCoeffCosCommand = ffCoeffCosCommand;
            this.SetInitControl();
        }

        public void SetHomeEnergyFFCoeffSinCommand(float ffCoeffSinCommand)
        {
            homeEnergyFfCoeffSinCommand = ffCoeffSinCommand;
            this.SetInitControl();
        }

        public void SetHomeEnergyDCBusVoltageCmd(float voltage)
        {
            homeEnergyDCBusVoltageCmd = voltage;
            this.SetInitControl();
        }

        public void SetHomeEnergyDCVoltageKp(float value)
        {
            homeEnergyDCVoltageKp = value;
            this.SetInitControl();
        }

        public void SetHomeEnergyDCVoltageKi(float value)
        {
            homeEnergyDCVoltageKi = value;
            this.SetInitControl();
        }

        public void SetHomeEnergyPeakOutputVoltage(int voltage)
        {
            homeEnergyPeakOutputVoltage = voltage;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutputPowerLimit(float power)
        {
            homeEnergyOutputPowerLimit = power;
            this.SetInitControl();
        }

        public void SetHomeEnergyOutputFrequency(float frequency)
        {
            homeEnergyOutputFrequency = frequency;
            this.SetInitControl();
        }

        public void SetHomeEnergyBatteryMinimumVoltage(float voltage)
        {
            homeEnergyBatteryMinimumVoltage = voltage;
            this.SetInitControl();
        }

        public void SetHomeEnergyDCBusCutOffFreq(int value)
        {
            homeEnergyDCBusCutOffFreq = value;
            this.SetInitControl();
        }

        /// <summary>
        /// Each call queues another read request through AskHomeEnergyData and discards its boolean
        /// result.
        /// </summary>
        public void RefreshHomeEnergy()
        {
            AskHomeEnergyData();
        }

        /// <summary>
        /// Ask for a new read operation
        /// </summary>
        private bool AskHomeEnergyData()
        {
            LVEmsCommand emsCommand = new LVEmsCommand();
            emsCommand.name = LVEmsGlobal.Commands.CMD_9063_HOME_ENERGY;
            emsCommand.command = new byte[0];
            // Expected answer length of 13 bytes, which matches the data[0] to data[12] that
            // ConvertData reads.
            emsCommand.length = 13;
            emsCommand.module = LVEmsGlobal.Module.MODULE_9063;

            // Persistent pooling, unlike the one-shot open, close and control commands.
            return dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        /// <summary>
        /// Convert raw data in human readable data.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            // Byte 0 is shifted back by 13, undoing the offset SetInitControl adds to the function
            // type. The remaining six values are unsigned big-endian pairs; for example, 0x01
            // followed by 0x2C gives 300. realData needs at least 7 slots.
            realData[0] = (float)(data[0] - 13);
            realData[1] = data[1] * 256 + data[2];
            realData[2] = data[3] * 256 + data[4];
            realData[3] = data[5] * 256 + data[6];
            realData[4] = data[7] * 256 + data[8];
            realData[5] = data[9] * 256 + data[10];
            realData[6] = data[11] * 256 + data[12];
        }

        /// <summary>
        /// Creat the command with all values to set the board
        /// and send the commands.
        /// </summary>
        public bool SetInitControl()
        {
            // Template for the 32-byte frame (indices 0 to 31). Bytes 13 and 14 are never
            // overwritten, so they always keep their template values. Bytes 31 and 4 to 8 are
            // either set below or left at their template values.
            byte[] initCtrl = { 0x03, 0x00, 0x00, 0x00, 0x00, 0x34, 0xBC, 0x0E, 0x10, 0x12, 0xC0, 0x14, 0x00, 0x01, 0x00, 0x02, 0x00, 0x11, 0x00,
                                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            float value;

            // The type is stored with an offset of 13, which ConvertData removes on the answer's
            // first byte.
            initCtrl[0] = (byte)((int)homeEnergyType + 13);
            // Each switch state is a 2-bit field from GetQState. For example, Ch1P at Conn1 (1)
            // and Ch1N at Conn2 (2) give 1*4 | 2 = 0x06.
            initCtrl[1] = (byte)((this.GetQState(homeEnergyCh1P) * 4));
            initCtrl[1] |= this.GetQState(homeEnergyCh1N);

            // Ch2P takes bits 7-6, Ch2N bits 5-4, Ch3P bits 3-2 and Ch3N bits 1-0 of one byte.
            initCtrl[2] = (byte)(this.GetQState(homeEnergyCh2P) * 64);
            initCtrl[2] |= (byte)(this.GetQState(homeEnergyCh2N) * 16);
            initCtrl[2] |= (byte)(this.GetQState(homeEnergyCh3P) * 4);
            initCtrl[2] |= (this.GetQState(homeEnergyCh3N));

            // The network enum value goes in the top two bits, and the power flag goes in bit 0.
            initCtrl[3] = (byte)((int)dataReceiver.ACNetwork * 64);
            initCtrl[3] += (byte)(homeEnergyPower ? 1 : 0);

            initCtrl[4] = 0;
            // 3600 splits high then low into bytes 7 and 8 as 0x0E, 0x10.
            int waitingTime = 0;
            int timeOut = 3600;
            initCtrl[5] = (byte)(waitingTime >> 8);
            initCtrl[6] = (byte)(waitingTime & 0xFF);

            initCtrl[7] = (byte)(timeOut >> 8);
            initCtrl[8] = (byte)(timeOut & 0xFF);

            //Feedforward or not
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Inverter)
                this.CalculateFeedforward();

            // Bytes 9 and 10 depend on the type. With the defaults, Rectifier gives 85/100*3600 =
            // 3060, Inverter gives 1*100+200 = 300, and GridConnectedInverter gives 1*100+1000 =
            // 1100.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Rectifier:
                    value = (((float)homeEnergyPeakOutputVoltage) / 100) * 3600;
                    break;
                case LVEmsHomeEnergy.FunctionType.Inverter:
                    value = homeEnergyActiveCurrentCommand * 100 + 200;
                    break;
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                    value = homeEnergyActiveCurrentCommand * 100 + 1000;
                    break;
                default:
                    value = 0;
                    break;
            }
            // Each computed float is packed into its byte pair by Utils.ConvertFloatInTwoBytes.
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[9], ref initCtrl[10]);
            // Bytes 11 and 12 hold the output frequency for Rectifier and the offset reactive
            // current command for the inverter types. With the default reactive command 0,
            // Inverter gives 200.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Rectifier:
                    value = Math.Abs(homeEnergyOutputFrequency);
                    break;
                case LVEmsHomeEnergy.FunctionType.Inverter:
                    value = homeEnergyReactiveCurrentCommand * 100 + 200;
                    break;
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                    value = homeEnergyReactiveCurrentCommand * 100 + 1000;
                    break;
                default:
                    value = 0;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[11], ref initCtrl[12]);
            // The default DC bus command of 200 V becomes 2000, while grid-connected and MPPT
            // modes send the power limit, 250 by default.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Rectifier:
                case LVEmsHomeEnergy.FunctionType.Inverter:
                    value = homeEnergyDCBusVoltageCmd * 10;
                    break;
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                case LVEmsHomeEnergy.FunctionType.MPPTracker:                                
                    value = homeEnergyOutputPowerLimit;
                    break;
                default:
                    value = homeEnergyDCBusVoltageCmd * 10;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[15], ref initCtrl[16]);

            // Only the Rectifier sends a minimum battery voltage; 44 V becomes 440.
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Rectifier)
                value = homeEnergyBatteryMinimumVoltage * 10;
            else
                value = 0;
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[17], ref initCtrl[18]);

            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Rectifier:
                    // With the defaults, 200*85/100/√2 ≈ 120.2, then 250/120.2 ≈ 2.08 after the
                    // power-limit division. A zero result is set to 40 instead of dividing by
                    // zero.
                    value = homeEnergyDCBusVoltageCmd * homeEnergyPeakOutputVoltage / 100 / (float)Math.Sqrt(2);
                    if (value == 0)
                        value = 40;
                    else
                    {
                        value = homeEnergyOutputPowerLimit / value;
                        if (value > 40) value = 40;
                    }
                    // The ratio is capped at 40 and mapped so that 40 reaches 32767. For example,
                    // 2.08 becomes about 1704.
                    value = value / 40 * 32767;
                    break;
                case LVEmsHomeEnergy.FunctionType.Inverter:
                    // A DC voltage Kp of 2 becomes 1024, which is 512 counts per unit.
                    value = homeEnergyDCVoltageKp * 512;
                    break;
                default:
                    value = 0;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[19], ref initCtrl[20]);

            // For types other than Inverter, value keeps whatever was written to bytes 19 and 20.
            // The default Ki of 20 becomes about 65.5.
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Inverter)
                value = homeEnergyDCVoltageKi * 32767 / 10000;
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[21], ref initCtrl[22]);

            // With Kp = 6, the result is 3072. For the other types, value carries over from the
            // previous step.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Inverter:
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                    value = homeEnergyKp * 512;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[23], ref initCtrl[24]);

            // With Ki = 250, the result is about 819.2. For the other types, value carries over
            // from the previous step.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.Inverter:
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                    value = homeEnergyKi * 32767f / 10000;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[25], ref initCtrl[26]);


            // Uses the coefficients that CalculateFeedforward refreshed earlier in this call for
            // Inverter; sine goes in bytes 27 and 28, cosine in bytes 29 and 30.
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Inverter)
                value = (float)(coeffSin * 100 + 200);
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[27], ref initCtrl[28]);

            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Inverter)
                value = (float)(coeffCos * 100 + 200);
            Utils.ConvertFloatInTwoBytes(value, ref initCtrl[29], ref initCtrl[30]);

            // For the other types, byte 31 stays 0 from the template.
            switch (homeEnergyType)
            {
                case LVEmsHomeEnergy.FunctionType.GridConnectedInverter:
                case LVEmsHomeEnergy.FunctionType.MPPTracker:
                    initCtrl[31] = this.GetMPPTState(homeEnergyMPPT);
                    break;
            }

            LVEmsCommand emsCommand = new LVEmsCommand();
            emsCommand.name = LVEmsGlobal.Commands.SET_INIT_CONTROL; // name
            emsCommand.command = initCtrl; // the ef command received
            emsCommand.length = 0; // answer fragment length to verify
            emsCommand.module = LVEmsGlobal.Module.MODULE_9063;

            // The frame is queued without an answer check, so the result only reports whether the
            // receiver accepted it.
            return dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        private int SaturateSine(int x)
        {
            return (int)(0.0061774 * Math.Pow(x, 3) - 1.8737 * Math.Pow(x, 2) + 190.86 * x - 6426.8);
        }

        public void GetFeedForwardData(float[] realData)
        {

        }
        private void CalculateFeedforward()
        {
            double poffset = 0.0, gammaTmp = 0.0, currentAmpl = 0.0, theta = 0.0, omega = 0.0, voltageAngle = 0.0, voltageAmpl = 0.0, xmin = 5.5;
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.Inverter)
            {
                // Networks not listed keep the inductance and voltage from any earlier call, and
                // xmin keeps its initial 5.5.
                switch (dataReceiver.ACNetwork)
                {
                    case LVEmsGlobal.ACNetwork.Volt240Hz50:
                    case LVEmsGlobal.ACNetwork.Volt120Hz60_BusSide:
                        inductanceTotal = 16e-3f;
                        tensionVg = 312; //V
                        xmin = 20; //A
                        break;
                    case LVEmsGlobal.ACNetwork.Volt240Hz50_BusSide:
                        inductanceTotal = 16e-3f;
                        tensionVg = 340; //V
                        xmin = 20;
                        break;
                    case LVEmsGlobal.ACNetwork.Volt120Hz60:
                        inductanceTotal = 8e-3f;
                        tensionVg = 170; //V
                        xmin = 5.5;
                        break;
                }

                batteryVoltage = homeEnergyDCBusVoltageCmd;
            }

            // Only the Volt120Hz60 networks, module or bus side, use 60 Hz. Every other network
            // uses 50 Hz.
            if (dataReceiver.ACNetwork == LVEmsGlobal.ACNetwork.Volt120Hz60 || dataReceiver.ACNetwork == LVEmsGlobal.ACNetwork.Volt120Hz60_BusSide)
            {
                omega = 60.0 * 2 * Math.PI;
            }
            else
            {
                omega = 50 * 2 * Math.PI;
            }

            // The current magnitude is turned into a peak value by √2. For example, an active
            // command of 1 A and a reactive command of 0 A give about 1.414 A.
            currentAmpl = Math.Sqrt(Math.Pow(homeEnergyReactiveCurrentCommand, 2) + Math.Pow(homeEnergyActiveCurrentCommand, 2)) * Math.Sqrt(2);
            // Wrapping a negative angle into 0 to 2π leaves its sine and cosine unchanged.
            theta = Math.Atan2(homeEnergyReactiveCurrentCommand, homeEnergyActiveCurrentCommand);
            if (theta < 0.0)
            {
                theta = theta + (2 * Math.PI);
            }
            // For Volt120Hz60 with 1 A active and 0 A reactive: ωLI = 376.99*0.008*1.414 ≈ 4.27.
            // poffset = 170 + 0 + 5.5*1.414 ≈ 177.8, and gammaTmp ≈ 4.27.
            poffset = (tensionVg + ((((omega * inductanceTotal) * currentAmpl) * Math.Cos((Math.PI / 2.0) + theta))) + ((xmin * currentAmpl) * Math.Cos(theta)));
            gammaTmp = ((((omega * inductanceTotal) * currentAmpl) * Math.Sin((Math.PI / 2.0) + theta)) + ((xmin * currentAmpl) * Math.Sin(theta)));
            // Magnitude and angle of the voltage vector (poffset, gammaTmp).
            voltageAmpl = Math.Sqrt(Math.Pow(poffset, 2) + Math.Pow(gammaTmp, 2));
            voltageAngle = Math.Atan2(gammaTmp, poffset);
            if (voltageAngle < 0.0)
            {
                voltageAngle = voltageAngle + (2 * Math.PI);
            }
            //Battery voltage
            coeffCos = voltageAmpl * Math.Cos(voltageAngle) / batteryVoltage;
            // Amplitude times cos and sin of the angle gives poffset and gammaTmp back, divided by
            // the DC bus command. With 200 V this gives coeffCos ≈ 0.889 and coeffSin ≈ 0.021,
            // which are sent as about 288.9 and 202.1.
            coeffSin = voltageAmpl * Math.Sin(voltageAngle) / batteryVoltage;
        }

        /// <summary>
        /// Reduces a switch state to a 2-bit code. Conn2, Conn23 and Conn123 all share code 2, and
        /// unknown states fall back to 0, the same as Ruptured.
        /// </summary>
        private byte GetQState(LVEmsHomeEnergy.QState qState)
        {
            switch (qState)
            {
                case LVEmsHomeEnergy.QState.Ruptured:
                    return 0x00;
                case LVEmsHomeEnergy.QState.Conn1:
                    return 0x01;
                case LVEmsHomeEnergy.QState.Conn2:
                case LVEmsHomeEnergy.QState.Conn23:
                case LVEmsHomeEnergy.QState.Conn123:
                    return 0x02;
                default:
                    return 0x00;
            }
        }

        /// <summary>
        /// Maps the tracker source to byte 31. Off, binaryCommand and unknown values share 0.
        /// </summary>
        private byte GetMPPTState(LVEmsHomeEnergy.MPPTrackerEnum mpptType)
        {
            switch (mpptType)
            {
                case LVEmsHomeEnergy.MPPTrackerEnum.off:
                case LVEmsHomeEnergy.MPPTrackerEnum.binaryCommand:
                    return 0x00;
                case LVEmsHomeEnergy.MPPTrackerEnum.analog10V:
                    return 0x01;
                case LVEmsHomeEnergy.MPPTrackerEnum.analog5V:
                    return 0x02;
                default:
                    return 0x00;
            }
        }
        #endregion
    }
}
