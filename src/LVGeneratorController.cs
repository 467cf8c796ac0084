/*
 * Keeps the generator-control settings for module 9063 in fields, packs them into two init-control
 * packets and queues those packets on the data receiver. Every setter, including the one for the
 * function type, stores its value and then calls SetInitControl, so each single change queues both
 * packets again. OpenGeneratorCtrl registers this controller with the receiver and queues a
 * control command; CloseGeneratorCtrl clears the open flag and queues a close command.
 * RefreshGeneratorCtrl queues a 13-byte data request, and ConvertData turns a 13-byte reply into
 * seven floats. The fields initCtrl, initCtrlPkt2, instrument and dataReceiver are inherited from
 * LVEmsInstrumentController.
 */
using System;
using System.IO.Ports;
using RaltaLia.LVEmsDaiComm;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVGeneratorController : LVEmsInstrumentController
    {
        /// <summary>
        /// Until SetGeneratorCtrlType is called this holds the enum's zero value. It is offset by
        /// 30 to form byte 0 of both packets.
        /// </summary>
        private LVEmsGeneratorCtrl.FunctionType generatorCtrlType;
        /// <summary>
        /// Open sets this flag and Close clears it. The setters never read it, so they queue
        /// packets even while the control is closed.
        /// </summary>
        private bool generatorCtrlOpened = false;

        /// <summary>
        /// constructor of LVGeneratorController
        /// </summary>
        public LVGeneratorController(LVAcqEmsDaiDataReceiver dr)
            : base()
        {
            instrument = LVEmsGlobal.Instrument.Generator;
            dataReceiver = dr;
        }

        public bool OpenGeneratorCtrl()
        {
            // The receiver is given this controller before the open command is queued.
            dataReceiver.SetGeneratorCtrlController(this);
            generatorCtrlOpened = true;
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            cmd.command = new byte[1];
            // The whole command is this one byte with length 0. CloseGeneratorCtrl sends 15 in the
            // same layout.
            cmd.command[0] = 14;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            // The result is whatever AddCommand9063 reports for the addNoChk pool mode.
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        public bool CloseGeneratorCtrl()
        {
            // The flag is cleared before queuing, so it reads false even if the close command is
            // not queued.
            generatorCtrlOpened = false;
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            cmd.command = new byte[1];
            cmd.command[0] = 15;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        public void SetGeneratorCtrlType(LVEmsGeneratorCtrl.FunctionType type)
        {
            generatorCtrlType = type;
            SetInitControl();
        }

        public LVEmsGeneratorCtrl.FunctionType GetGeneratorCtrlType()
        {
            return generatorCtrlType;
        }

        private bool generatorCtrlPower = false;
        /// <summary>
        /// The live-bus, voltage-difference and dead-bus settings are percentages of this value.
        /// For example, 90 percent of 208 V is 187.2.
        /// </summary>
        private float generatorCtrlNominalVoltage = 208.0f;
        private float generatorCtrlLiveBusVoltageThreshold = 90.0f;
        private float generatorCtrlVoltageDifference = 5.0f;
        private float generatorCtrlFrequencyDifference = 0.2f;
        private float generatorCtrlPhaseDifference = 20.0f;
        private float generatorCtrlCBOperateTime = 0.05f;
        private LVEmsGeneratorCtrl.RelayOutputEnum generatorCtrlRelayOutput;

        private float generatorCtrlDeadBusVoltageThreshold = 10.0f;
        private float generatorCtrlDeadTime = 1.0f;
        private float generatorCtrlGeneratorVoltageCommand = 208.0f;
        private float generatorCtrlVoltageDroop = 5.0f;
        private LVEmsGeneratorCtrl.ControlModeEnum generatorCtrlControlMode = LVEmsGeneratorCtrl.ControlModeEnum.AutoSync;
        private float generatorCtrlFiringAngle = 120.0f;
        private float generatorCtrlMinFiringAngleLimit = 40.0f;
        private float generatorCtrlMaxFiringAngleLimit = 120.0f;
        private float generatorCtrlVoltageKp = 5.0f;
        private float generatorCtrlVoltageKi = 20.0f;
        private float generatorCtrlSpeedCommand = 1800.0f;
        private float generatorCtrlSpeedDroop = 5.0f;
        private float generatorCtrlAcceleration = 30.0f;
        private float generatorCtrlKp = 20.0f;
        private float generatorCtrlKd = 40.0f;

        /// <summary>
        /// None of the setters checks ranges, so any value reaches the scaling in SetInitControl
        /// unchanged.
        /// </summary>
        public void SetGeneratorCtrlPower(bool power) { generatorCtrlPower = power; SetInitControl(); }
        public bool GetGeneratorCtrlPower() { return generatorCtrlPower; }
        public void SetGeneratorCtrlNominalVoltage(float nominalVoltage) { generatorCtrlNominalVoltage = nominalVoltage; SetInitControl(); }
        public void SetGeneratorCtrlLiveBusVoltageThreshold(float liveBusVoltageThreshold) { generatorCtrlLiveBusVoltageThreshold = liveBusVoltageThreshold; SetInitControl(); }
        public void SetGeneratorCtrlVoltageDifference(float voltageDifference) { generatorCtrlVoltageDifference = voltageDifference; SetInitControl(); }
        public void SetGeneratorCtrlFrequencyDifference(float frequencyDifference) { generatorCtrlFrequencyDifference = frequencyDifference; SetInitControl(); }
        public void SetGeneratorCtrlPhaseDifference(float phaseDifference) { generatorCtrlPhaseDifference = phaseDifference; SetInitControl(); }
        public void SetGeneratorCtrlCBOperateTime(float cbOperateTime) { generatorCtrlCBOperateTime = cbOperateTime; SetInitControl(); }
        public void SetGeneratorCtrlRelayOutput(LVEmsGeneratorCtrl.RelayOutputEnum relayOutput) { generatorCtrlRelayOutput = relayOutput; SetInitControl(); }

        public void SetGeneratorCtrlDeadBusVoltageThreshold(float deadBusVoltageThreshold) { generatorCtrlDeadBusVoltageThreshold = deadBusVoltageThreshold; SetInitControl(); }
        public void SetGeneratorCtrlDeadTime(float deadTime) { generatorCtrlDeadTime = deadTime; SetInitControl(); }
        public void SetGeneratorCtrlGeneratorVoltageCommand(float generatorVoltageCommand) { generatorCtrlGeneratorVoltageCommand = generatorVoltageCommand; SetInitControl(); }
        public void SetGeneratorCtrlVoltageDroop(float voltageDroop) { generatorCtrlVoltageDroop = voltageDroop; SetInitControl(); }
        public void SetGeneratorCtrlControlMode(LVEmsGeneratorCtrl.ControlModeEnum controlMode) { generatorCtrlControlMode = controlMode; SetInitControl(); }
        public void SetGeneratorCtrlFiringAngle(float firingAngle) { generatorCtrlFiringAngle = firingAngle; SetInitControl(); }
        public void SetGeneratorCtrlMinFiringAngleLimit(float minFiringAngleLimit) { generatorCtrlMinFiringAngleLimit = minFiringAngleLimit; SetInitControl(); }
        public void SetGeneratorCtrlMaxFiringAngleLimit(float maxFiringAngleLimit) { generatorCtrlMaxFiringAngleLimit = maxFiringAngleLimit; SetInitControl(); }
        public void SetGeneratorCtrlVoltageKp(float voltageKp) { generatorCtrlVoltageKp = voltageKp; SetInitControl(); }
        public void SetGeneratorCtrlVoltageKi(float voltageKi) { generatorCtrlVoltageKi = voltageKi; SetInitControl(); }
        public void SetGeneratorCtrlSpeedCommand(float speedCommand) { generatorCtrlSpeedCommand = speedCommand; SetInitControl(); }
        public void SetGeneratorCtrlSpeedDroop(float speedDroop) { generatorCtrlSpeedDroop = speedDroop; SetInitControl(); }
        public void SetGeneratorCtrlAcceleration(float acceleration) { generatorCtrlAcceleration = acceleration; SetInitControl(); }
        public void SetGeneratorCtrlKp(float kp) { generatorCtrlKp = kp; SetInitControl(); }
        public void SetGeneratorCtrlKd(float kd) { generatorCtrlKd = kd; SetInitControl(); }

        public bool GeneratorCtrlOpened { get { return generatorCtrlOpened; } }

        /// <summary>
        /// Refresh the generator user control
        /// </summary>
        public void RefreshGeneratorCtrl(LVEmsGlobal.PoolAdding poolAdding)
        {
            // The bool from AskGeneratorCtrlData is discarded here.
            AskGeneratorCtrlData(poolAdding);
        }

        /// <summary>
        /// Ask generator parameters
        /// </summary>
        private bool AskGeneratorCtrlData(LVEmsGlobal.PoolAdding poolAdding)
        {
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_GENERATOR_CNTRL;
            // The request has an empty payload and a length of 13, which matches the 13 bytes
            // ConvertData reads.
            cmd.command = new byte[0];
            cmd.length = 13;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, poolAdding);
        }

        /// <summary>
        /// Convert the unsigned char data into float type
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            // The input needs at least 13 bytes and realData at least 7 slots. Byte 0 stands
            // alone; every later pair is high byte then low byte. For example, 0x01 followed by
            // 0x2C gives 256 + 44 = 300.
            realData[0] = (float)(data[0]);
            realData[1] = (float)(data[1] * 256 + data[2]);
            realData[2] = (float)(data[3] * 256 + data[4]);
            realData[3] = (float)(data[5] * 256 + data[6]);
            realData[4] = (float)(data[7] * 256 + data[8]);
            realData[5] = (float)(data[9] * 256 + data[10]);
            realData[6] = (float)(data[11] * 256 + data[12]);
        }

        public bool SetInitControl()
        {
            float tempFloat;
            byte dummy = 0x00;

            // Byte 1 marks which packet this is: 0x00 here and 0x10 in initCtrlPkt2. Byte 2 of
            // either packet is never written in this method.
            initCtrl[0] = (byte)((int)generatorCtrlType + 30);
            initCtrl[1] = 0x00;
            // The AC network number goes into the high bits (times 64) and power goes into bit 0.
            // For example, network 2 with power on gives 0x80 | 0x01 = 0x81.
            initCtrl[3] = (byte)((int)dataReceiver.ACNetwork * 64);
            initCtrl[3] |= (byte)(generatorCtrlPower ? 0x01 : 0x00);
            initCtrl[4] = 0x00;
            // CircuitBreaker sets 0x40, Contactor sets 0x80, and any other relay value leaves 0.
            // AutoSync then adds 0x20, so Contactor with AutoSync gives 0xA0.
            if (generatorCtrlRelayOutput == LVEmsGeneratorCtrl.RelayOutputEnum.CircuitBreaker) initCtrl[4] = 0x40;
            if (generatorCtrlRelayOutput == LVEmsGeneratorCtrl.RelayOutputEnum.Contactor) initCtrl[4] = 0x80;
            if (generatorCtrlControlMode == LVEmsGeneratorCtrl.ControlModeEnum.AutoSync) initCtrl[4] += 0x20;
            // The percentage becomes volts and fills two bytes. With the defaults, 90 * 208 / 100
            // = 187.2.
            tempFloat = generatorCtrlLiveBusVoltageThreshold * generatorCtrlNominalVoltage / 100;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[5], ref initCtrl[6]);
            tempFloat = generatorCtrlVoltageDifference * generatorCtrlNominalVoltage / 100;
            // For single-byte fields the first output lands in the throwaway dummy, so only the
            // second byte is kept. With the defaults, 5 * 208 / 100 = 10.4.
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[7]);
            // Frequency difference is scaled by 100, so 0.2 gives 20. Breaker operate time is also
            // scaled by 100, so 0.05 gives 5.
            tempFloat = generatorCtrlFrequencyDifference * 100;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[8]);
            tempFloat = generatorCtrlPhaseDifference;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[9]);
            tempFloat = generatorCtrlCBOperateTime * 100;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[10]);
            tempFloat = generatorCtrlDeadBusVoltageThreshold * generatorCtrlNominalVoltage / 100;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[11], ref initCtrl[12]);
            // Dead time is scaled by 10, so the default 1.0 becomes 10.
            tempFloat = generatorCtrlDeadTime * 10;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[13]);
            tempFloat = generatorCtrlSpeedCommand;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[14], ref initCtrl[15]);
            tempFloat = generatorCtrlSpeedDroop;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[16]);
            tempFloat = generatorCtrlAcceleration;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref dummy, ref initCtrl[17]);
            // Gains are scaled by 512. The defaults give 20 * 512 = 10240 for Kp and 40 * 512 =
            // 20480 for Kd.
            tempFloat = generatorCtrlKp * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[18], ref initCtrl[19]);
            tempFloat = generatorCtrlKd * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[20], ref initCtrl[21]);
            // The voltage command is scaled by 10, so 208 V becomes 2080.
            tempFloat = generatorCtrlGeneratorVoltageCommand * 10;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[22], ref initCtrl[23]);
            tempFloat = generatorCtrlVoltageDroop;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[24], ref initCtrl[25]);
            // Angles map 0 to 180 degrees onto 0 to 4095. The defaults give 120 / 180 * 4095 =
            // 2730, and the 40-degree minimum gives 910.
            tempFloat = generatorCtrlFiringAngle / 180 * 4095;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[26], ref initCtrl[27]);
            tempFloat = generatorCtrlMinFiringAngleLimit / 180 * 4095;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[28], ref initCtrl[29]);
            tempFloat = generatorCtrlMaxFiringAngleLimit / 180 * 4095;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[30], ref initCtrl[31]);

            // The first packet is queued before the second is filled; both go out with the same
            // SET_INIT_CONTROL name.
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            // The array reference itself is assigned here; it is not copied.
            cmd.command = initCtrl;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            // The result of queuing the first packet is ignored, so the method's return value
            // reflects only the second packet.
            dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

            // The second packet repeats the first packet's type and network/power header, but byte
            // 1 is 0x10.
            initCtrlPkt2[0] = (byte)((int)generatorCtrlType + 30);
            initCtrlPkt2[1] = 0x10;
            initCtrlPkt2[3] = (byte)((int)dataReceiver.ACNetwork * 64);
            initCtrlPkt2[3] |= (byte)(generatorCtrlPower ? 0x01 : 0x00);
            // With the defaults, voltage Kp is 5 * 512 = 2560 and voltage Ki is 20 / 200 * 32767 =
            // 3276.7.
            tempFloat = generatorCtrlVoltageKp * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrlPkt2[4], ref initCtrlPkt2[5]);
            tempFloat = generatorCtrlVoltageKi / 200 * 32767;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrlPkt2[6], ref initCtrlPkt2[7]);

            cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            cmd.command = initCtrlPkt2;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
    }
}
