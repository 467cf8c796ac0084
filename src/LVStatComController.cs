/*
 * Builds and queues control frames for a STATCOM on module 9063 and decodes its returned data
 * words. OpenStatCom registers this controller with the data receiver and queues a one-byte
 * module-open code, and CloseStatCom queues the matching close code. Each setter stores one
 * setting and then calls SetInitControl, which re-encodes every setting into the shared initCtrl
 * buffer and queues it as a SET_INIT_CONTROL command. RefreshStatCom queues a data request, and
 * ConvertData turns the reply bytes into raw 16-bit values.
 */
using System;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVStatComController : LVEmsInstrumentController
    {
        /// <summary>
        /// Default settings are sent only when some setter first triggers SetInitControl; until
        /// then nothing is queued for them.
        /// </summary>
        private LVEmsStatCom.FunctionType statComType = LVEmsStatCom.FunctionType.SERIES_COMPENSATION;
        /// <summary>
        /// Changed only by OpenStatCom and CloseStatCom, and only records that those calls ran.
        /// </summary>
        private bool statComOpened = false;
        private bool statComPower = false;
        private LVEmsStatCom.CtrlMode statComCtrlMode = LVEmsStatCom.CtrlMode.VDC;
        private float statComVdcRefCommand;
        private float statComVacRefCommand;
        private int statComPhaseAjuster;
        /// <summary>
        /// Default PI gains; SetInitControl scales each Kp by 512 and each Ki by 32767/200 before
        /// splitting it into two bytes.
        /// </summary>
        private float statComActiveCurrentKp = 0.1f;
        private float statComActiveCurrentKi = 4;
        private float statComReactiveCurrentKp = 0.3f;
        private float statComReactiveCurrentKi = 10;
        private float statComDCBusVoltageKp = 5f;
        private float statComDCBusVoltageKi = 10;
        private float statComACBusVoltageKp = 2.5f;
        private float statComACBusVoltageKi = 10;


        /// <summary>
        /// Sets only the instrument kind and receiver, so no command reaches the module until Open
        /// or a setter is called.
        /// </summary>
        public LVStatComController(LVAcqEmsDaiDataReceiver dr)
        {
            instrument = LVEmsGlobal.Instrument.STATCOM;
            this.dataReceiver = dr;
        }
        /// <summary>
        /// Registers this controller with the receiver before queuing the open code; the result is
        /// whatever AddCommand9063 returns for that command.
        /// </summary>
        public bool OpenStatCom()
        {
            this.dataReceiver.SetStatComController(this);
            statComOpened = true;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            command.command[0] = 0x0C;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }
        /// <summary>
        /// Clears the opened flag before the close code is queued, whatever the queuing result.
        /// </summary>
        public bool CloseStatCom()
        {
            this.statComOpened = false;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 0x0D;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Every setter stores its value and then re-sends the whole init-control frame, so a
        /// single change costs one queued command, and the bool result of SetInitControl is
        /// dropped.
        /// </summary>
        public void SetStatComType(LVEmsStatCom.FunctionType type)
        {
            statComType = type;
            this.SetInitControl();
        }
        public LVEmsStatCom.FunctionType GetStatComType()
        {
            return this.statComType;
        }
        public void SetStatComPower(bool power)
        {
            statComPower = power;
            this.SetInitControl();
        }
        public bool StatComOpened { get { return statComOpened; } }
        public bool GetStatComPower()
        {
            return statComPower;
        }
        public void SetStatComControlMode(LVEmsStatCom.CtrlMode ctrlMode)
        {
            this.statComCtrlMode = ctrlMode;
            this.SetInitControl();
        }
        public LVEmsStatCom.CtrlMode GetStatComControlMode()
        {
            return this.statComCtrlMode;
        }
        public void SetStatComVdcRefCommand(float vdcRefCommand)
        {
            this.statComVdcRefCommand = vdcRefCommand;
            this.SetInitControl();
        }
        public void SetStatComVacRefCommand(float vacRefCommand)
        {
            this.statComVacRefCommand = vacRefCommand;
            SetInitControl();
        }
        public void SetStatComPhaseAjuster(int phaseAjuster)
        {
            this.statComPhaseAjuster = phaseAjuster;
            this.SetInitControl();
        }
        public void SetStatComActiveCurrentKp(float value)
        {
            this.statComActiveCurrentKp = value;
            this.SetInitControl();
        }
        public void SetStatComActiveCurrentKi(float value)
        {
            this.statComActiveCurrentKi = value;
            this.SetInitControl();
        }
        public void SetStatComReactiveCurrentKp(float value)
        {
            this.statComReactiveCurrentKp = value;
            this.SetInitControl();
        }
        public void SetStatComReactiveCurrentKi(float value)
        {
            this.statComReactiveCurrentKi = value;
            this.SetInitControl();
        }
        public void SetStatComDCBusVoltageKp(float value)
        {
            this.statComDCBusVoltageKp = value;
            this.SetInitControl();
        }
        public void SetStatComDCBusVoltageKi(float value)
        {
            this.statComDCBusVoltageKi = value;
            this.SetInitControl();
        }
        public void SetStatComACBusVoltageKp(float value)
        {
            this.statComACBusVoltageKp = value;
            this.SetInitControl();
        }
        public void SetStatComACBusVoltageKi(float value)
        {
            this.statComACBusVoltageKi = value;
            this.SetInitControl();
        }
        /// <summary>
        /// Only queues the request; the reply is decoded separately through ConvertData.
        /// </summary>
        public void RefreshStatCom()
        {
            this.AskStatComData();
        }
        /// <summary>
        /// Data requests are queued with PoolAdding.ADD_PERSISTANT, while all settings commands use addNoChk.
        /// </summary>
        private bool AskStatComData()
        {
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.CMD_9063_STAT_COM;
            command.command = new byte[0];
            command.length = 13;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);

        }
        /// <summary>
        /// Reads three big-endian unsigned 16-bit words, so data needs at least 6 bytes and
        /// realData at least 3 slots; bytes 0x01,0x2C give 300. Values stay raw counts with no
        /// scaling.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            realData[0] = (float)(data[0] * 256 + data[1]);
            realData[1] = (float)(data[2] * 256 + data[3]);
            realData[2] = (float)(data[4] * 256 + data[5]);
        }
        /// <summary>
        /// Writes the type, network, power, mode, references, phase and eight gains into fixed
        /// positions of initCtrl; bytes this method does not write keep whatever the buffer already
        /// held.
        /// </summary>
        public bool SetInitControl()
        {
            // Byte 0 is the numeric value of the function-type enum.
            initCtrl[0] = (byte)this.statComType;
            // The AC network value sits in the upper bits (1 gives 0x40, 2 gives 0x80), and bit 0
            // carries the power flag.
            initCtrl[3] = (byte)((int)this.dataReceiver.ACNetwork * 0x40);
            initCtrl[3] += (byte)(this.statComPower ? 0x01 : 0x00);
            // Byte 4 is the numeric value of the control-mode enum.
            initCtrl[4] = (byte)this.statComCtrlMode;
            float to2bytes;
            switch (this.statComType)
            {
                case LVEmsStatCom.FunctionType.SERIES_COMPENSATION:
                    // Maps the DC reference onto a 0..32767 scale over 800; 400 gives 16383.5
                    // before splitting into bytes 9 and 10.
                    to2bytes = (this.statComVdcRefCommand * 32767f / 800f);
                    break;
                default:
                    to2bytes = (this.statComVdcRefCommand * 32767f / 800f);
                    break;
            }
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[9], ref initCtrl[10]);

            switch (this.statComType)
            {
                case LVEmsStatCom.FunctionType.SERIES_COMPENSATION:
                    // Converts the AC reference from line-to-line RMS to phase peak (divide by √3,
                    // multiply by √2) and then scales it like the DC value; 208 gives about 169.8,
                    // then about 6956.
                    to2bytes = (float)((this.statComVacRefCommand / Math.Sqrt(3) * Math.Sqrt(2)) * 32767d / 800d);
                    break;
                default:
                    to2bytes = (float)((this.statComVacRefCommand / Math.Sqrt(3) * Math.Sqrt(2)) * 32767d / 800d);
                    break;
            }
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[11], ref initCtrl[12]);

            // Offsets the phase by 90, so -90 encodes as 0 and 0 as 90.
            to2bytes = this.statComPhaseAjuster + 90;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[13], ref initCtrl[14]);

            // Kp 0.1 encodes as 51.2.
            to2bytes = this.statComActiveCurrentKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[15], ref initCtrl[16]);

            // Ki 4 encodes as 4/200·32767 ≈ 655.3.
            to2bytes = (statComActiveCurrentKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[17], ref initCtrl[18]);

            to2bytes = this.statComReactiveCurrentKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[19], ref initCtrl[20]);

            to2bytes = (statComReactiveCurrentKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[21], ref initCtrl[22]);

            to2bytes = this.statComDCBusVoltageKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[23], ref initCtrl[24]);

            to2bytes = (statComDCBusVoltageKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[25], ref initCtrl[26]);

            to2bytes = this.statComACBusVoltageKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[27], ref initCtrl[28]);

            to2bytes = (statComACBusVoltageKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[29], ref initCtrl[30]);

            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            // The command carries the controller's own initCtrl array, so the next setter rewrites
            // the same buffer.
            command.command = this.initCtrl;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return (dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk));
        }
    }
}
