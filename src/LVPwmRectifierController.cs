using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVPwmRectifierController : LVEmsInstrumentController
    {
        /// <summary>
        /// Every setter below stores its value and then resends the whole control frame through
        /// SetInitControl, so one change always sends every setting again.
        /// </summary>
        private LVEmsPwmRectifier.FunctionType pwmRectifierType;
        private bool pwmRectifierOpened = false;
        private bool pwmRectifierPower = false;
        private float pwmRectifierActiveCurrentCommand;
        private float pwmRectifierReactiveCurrentCommand;
        private int pwmRectifierPhaseAjuster;
        private float pwmRectifierActiveCurrentKp;
        private float pwmRectifierActiveCurrentKi;
        private float pwmRectifierReactiveCurrentKp;
        private float pwmRectifierReactiveCurrentKi;
        private float pwmRectifierDCBusVoltage;
        private float pwmRectifierControllerKp;
        private float pwmRectifierControllerKi;
        private float pwmRectifierDutyCycle;

        public LVPwmRectifierController(LVAcqEmsDaiDataReceiver dr)
        {
            instrument = LVEmsGlobal.Instrument.PWM_RECTIFIER;
            this.dataReceiver = dr;
        }
        /// <summary>
        /// Registers this controller with the receiver before the open command is queued.
        /// ClosePwmRectifier does not undo this registration.
        /// </summary>
        public bool OpenPwmRectifier()
        {
            this.dataReceiver.SetPwmRectifierController(this);
            pwmRectifierOpened = true;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            // 0x04 and 0x05 are the open and close codes no other panel uses (chopper 0/1,
            // thyristor 2/3, home energy 6/7, PMSM 8/9, SVC 0A/0B, STATCOM 0C/0D, ...).
            command.command[0] = 0x04;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }
        public bool ClosePwmRectifier()
        {
            this.pwmRectifierOpened = false;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 0x05;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }

        public void SetPwmRectifierType(LVEmsPwmRectifier.FunctionType type)
        {
            pwmRectifierType = type;
            this.SetInitControl();
        }
        public LVEmsPwmRectifier.FunctionType GetPwmRectifierType()
        {
            return this.pwmRectifierType;
        }
        public void SetPwmRectifierPower(bool power)
        {
            pwmRectifierPower = power;
            this.SetInitControl();
        }
        public bool PwmRectifierOpened { get { return pwmRectifierOpened; } }
        public bool GetPwmRectifierPower()
        {
            return pwmRectifierPower;
        }
        public void SetPwmRectifierActiveCurrentCommand(float value)
        {
            this.pwmRectifierActiveCurrentCommand = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierReactiveCurrentCommand(float value)
        {
            this.pwmRectifierReactiveCurrentCommand = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierPhaseAjuster(int value)
        {
            this.pwmRectifierPhaseAjuster = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierActiveCurrentKp(float value)
        {
            this.pwmRectifierActiveCurrentKp = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierActiveCurrentKi(float value)
        {
            this.pwmRectifierActiveCurrentKi = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierReactiveCurrentKp(float value)
        {
            this.pwmRectifierReactiveCurrentKp = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierReactiveCurrentKi(float value)
        {
            this.pwmRectifierReactiveCurrentKi = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierDCBusVoltage(float value)
        {
            this.pwmRectifierDCBusVoltage = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierControllerKp(float value)
        {
            this.pwmRectifierControllerKp = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierControllerKi(float value)
        {
            this.pwmRectifierControllerKi = value;
            this.SetInitControl();
        }
        public void SetPwmRectifierDutyCycle(float value)
        {
            this.pwmRectifierDutyCycle = value;
            this.SetInitControl();
        }
        public void RefreshPwmRectifier()
        {
            this.AskPwmRectifierData();
        }
        /// <summary>
        /// Data requests are queued with PoolAdding.ADD_PERSISTANT, while all settings commands use addNoChk.
        /// </summary>
        private bool AskPwmRectifierData()
        {
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.CMD_9063_PWM_RECTIFIER;
            command.command = new byte[0];
            command.length = 13;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);

        }
        /// <summary>
        /// Each reading is a big-endian unsigned 16-bit count with no scaling applied. Every slot
        /// of realData is filled, as the receiver adds nothing to this frame; data needs at least
        /// twice as many bytes as realData has slots.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            for (int i = 0; i < realData.GetLength(0); i++)
            {
                realData[i] = data[i * 2] * 256 + data[i * 2 + 1];
            }
        }
        /// <summary>
        /// Builds the frame in the inherited initCtrl buffer, with the STATCOM frame's positions
        /// and scales for the values the two share. Bytes 1, 2 and 4 to 8 are not written here,
        /// so they keep whatever they last held.
        /// </summary>
        public bool SetInitControl()
        {
            initCtrl[0] = (byte)this.pwmRectifierType;
            // The AC network value is multiplied by 0x40, which places it from bit 6 upward, and
            // bit 0 carries power.
            initCtrl[3] = (byte)((int)this.dataReceiver.ACNetwork * 0x40);
            initCtrl[3] += (byte)(this.pwmRectifierPower ? 0x01 : 0x00);
            float to2bytes;

            // The DC bus voltage is scaled so that 800 maps to 32767.
            to2bytes = (this.pwmRectifierDCBusVoltage * 32767f / 800f);
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[9], ref initCtrl[10]);

            // The duty cycle is sent unscaled, as the chopper and PMSM frames do.
            to2bytes = this.pwmRectifierDutyCycle;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[11], ref initCtrl[12]);

            // A 90 offset is added so that an adjuster of -90 is sent as 0.
            to2bytes = this.pwmRectifierPhaseAjuster + 90;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[13], ref initCtrl[14]);

            // Each proportional gain is sent as value × 512, and each integral gain is scaled so
            // that 200 maps to 32767.
            to2bytes = this.pwmRectifierActiveCurrentKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[15], ref initCtrl[16]);

            to2bytes = (pwmRectifierActiveCurrentKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[17], ref initCtrl[18]);

            to2bytes = this.pwmRectifierReactiveCurrentKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[19], ref initCtrl[20]);

            to2bytes = (pwmRectifierReactiveCurrentKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[21], ref initCtrl[22]);

            // The DC bus voltage controller takes the place of the STATCOM's DC bus loop.
            to2bytes = this.pwmRectifierControllerKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[23], ref initCtrl[24]);

            to2bytes = (pwmRectifierControllerKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[25], ref initCtrl[26]);

            // Current commands get an offset so negative values stay positive, as in the home
            // energy inverter frame. For example, 1 A gives 300.
            to2bytes = this.pwmRectifierActiveCurrentCommand * 100 + 200;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[27], ref initCtrl[28]);

            to2bytes = this.pwmRectifierReactiveCurrentCommand * 100 + 200;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[29], ref initCtrl[30]);

            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            // The command refers to the initCtrl array itself rather than a snapshot of it.
            command.command = this.initCtrl;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return (dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk));
        }
    }
}
