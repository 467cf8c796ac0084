/*
 * Builds and queues control frames for an SVC on module 9063 and decodes its status reply. OpenSvc
 * registers this controller with the data receiver and queues a one-byte open code, and CloseSvc
 * queues the close code. Every setter stores its value and calls SetInitControl, which rebuilds
 * the shared initCtrl frame from all current settings and queues it as SET_INIT_CONTROL.
 * RefreshSvc queues a data request, and ConvertData splits the reply into a 16-bit value and two
 * flag bits.
 */
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVSvcController : LVEmsInstrumentController
    {
        private LVEmsSvc.FunctionType svcType;
        private bool svcOpened = false;
        private bool svcPower = false;
        private float svcFiringAngle;
        /// <summary>
        /// Defaults to firing-angle control with both TSCs blocked, so the first frame sets both
        /// block bits in byte 4.
        /// </summary>
        private LVEmsSvc.CtrlModeSVC svcModeSVC = LVEmsSvc.CtrlModeSVC.firingAngle;
        private LVEmsSvc.TscState svcTsc1 = LVEmsSvc.TscState.Block;
        private LVEmsSvc.TscState svcTsc2 = LVEmsSvc.TscState.Block;
        private float svcReference = 120f;
        private float svcPhaseAdjuster;
        private float svcKp = 1f;
        private float svcKi = 4f;
        
        public LVSvcController(LVAcqEmsDaiDataReceiver dr)
        {
            this.instrument = LVEmsGlobal.Instrument.SVC;
            this.dataReceiver = dr;
        }
        /// <summary>
        /// Registers with the receiver before queuing the open code; the return value is the result
        /// of AddCommand9063.
        /// </summary>
        public bool OpenSvc()
        {
            this.dataReceiver.SetSvcController(this);
            svcOpened = true;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            command.command[0] = 0x0A;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }
        public bool CloseSvc()
        {
            this.svcOpened = false;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 0x0B;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Each setter re-sends the whole frame at once and ignores whether queuing succeeded.
        /// </summary>
        public void SetSvcType(LVEmsSvc.FunctionType type)
        {
            this.svcType = type;
            this.SetInitControl();
        }
        public LVEmsSvc.FunctionType GetSvcType()
        {
            return this.svcType;
        }
        public void SetSvcFiringAngle(float firingAngle)
        {
            this.svcFiringAngle = firingAngle;
            this.SetInitControl();
        }
        public void SetSvcPower(bool power)
        {
            this.svcPower = power;
            this.SetInitControl();
        }
        public bool SvcOpened { get { return svcOpened; } }
        public bool GetSvcPower()
        {
            return this.svcPower;
        }
        public void SetSvcModeSVC(LVEmsSvc.CtrlModeSVC modeSVC)
        {
            this.svcModeSVC = modeSVC;
            this.SetInitControl();
        }
        public LVEmsSvc.CtrlModeSVC GetSvcModeSVC()
        {
            return this.svcModeSVC;
        }
        public void SetSvcTsc1(LVEmsSvc.TscState tsc1)
        {
            this.svcTsc1 = tsc1;
            this.SetInitControl();
        }
        public void SetSvcTsc2(LVEmsSvc.TscState tsc2)
        {
            this.svcTsc2 = tsc2;
            this.SetInitControl();
        }
        public void SetSvcReference(float reference)
        {
            this.svcReference = reference;
            this.SetInitControl();
        }
        public void SetSvcKp(float kp)
        {
            this.svcKp = kp;
            this.SetInitControl();
        }
        public void SetSvcKi(float ki)
        {
            this.svcKi = ki;
            this.SetInitControl();
        }
        public void SetSvcPhaseAdjuster(float phaseAdjuster)
        {
            this.svcPhaseAdjuster = phaseAdjuster;
            this.SetInitControl();
        }

        public void RefreshSvc(LVEmsGlobal.PoolAdding poolAdding)
        {
            this.AskSvcData(poolAdding);
        }
        /// <summary>
        /// The request is always queued with PoolAdding.ADD_PERSISTANT.
        /// </summary>
        private bool AskSvcData(LVEmsGlobal.PoolAdding poolAdding)
        {
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.CMD_9063_SVC;
            command.command = new byte[0];
            command.length = 13;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);

        }
        /// <summary>
        /// realData[0] is the big-endian word from bytes 0 and 1; realData[1] is bit 0 of byte 2 (0
        /// or 1), while realData[2] keeps bit 1 in place, so it reads 0 or 2.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            realData[0] = (float)(data[0] * 256 + data[1]);
            realData[1] = (float)(data[2] & 0x01);
            realData[2] = (float)(data[2] & 0x02);
        }
        public bool SetInitControl()
        {
            // Byte 0 is 0 unless the type is TSC_TCR, where it is 0x4E under firing-angle control
            // and 0x4F under any other mode.
            initCtrl[0] = 0;
            if (this.svcType == LVEmsSvc.FunctionType.TSC_TCR)
            {
                if (this.svcModeSVC == LVEmsSvc.CtrlModeSVC.firingAngle)
                    initCtrl[0] += 0x4E;
                else
                    initCtrl[0] += 0x4F;
            }
            // Network value in the upper bits; under TSC_TCR, SVC mode adds 0x30 and delta_v adds
            // 0x28, and other modes add nothing.
            initCtrl[3] = (byte)((int)this.dataReceiver.ACNetwork * 0x40);
            if (this.svcType == LVEmsSvc.FunctionType.TSC_TCR)
            {
                switch (this.svcModeSVC)
                {
                    case LVEmsSvc.CtrlModeSVC.SVC:
                        initCtrl[3] += 0x30;
                        break;
                    case LVEmsSvc.CtrlModeSVC.delta_v:
                        initCtrl[3] += 0x28;
                        break;
                    default:
                        break;
                }
            }
            // Power is OR-ed into bit 0; network 1 in SVC mode with power on gives 0x40+0x30+0x01
            // = 0x71.
            initCtrl[3] |= (byte)(this.svcPower ? 0x01 : 0x00);
            // Byte 4 starts at zero: 0x04 marks TSC1 blocked and 0x08 marks TSC2 blocked, so both
            // blocked gives 0x0C.
            initCtrl[4] = 0x00;
            if (this.svcTsc1 == LVEmsSvc.TscState.Block)
                initCtrl[4] += 0x04;
            if (this.svcTsc2 == LVEmsSvc.TscState.Block)
                initCtrl[4] += 0x08;

            float to2bytes;
            // Bytes 5 and 6 hold the reference unscaled in closed-loop TSC_TCR modes, and
            // otherwise hold the firing angle mapped from 0..180 onto 0..4095, so 90 gives 2047.5.
            if ((this.svcType == LVEmsSvc.FunctionType.TSC_TCR) && (this.svcModeSVC != LVEmsSvc.CtrlModeSVC.firingAngle))
            {
                to2bytes = this.svcReference;
                Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[5], ref initCtrl[6]);
            }
            else
            {
                to2bytes = (this.svcFiringAngle * 4095f) / 180f;
                Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[5], ref initCtrl[6]);
            }

            // A phase of -90 encodes as 0.
            to2bytes = this.svcPhaseAdjuster + 90f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[7], ref initCtrl[8]);

            // Gains use the same scaling as the STATCOM but sit in bytes 21 to 24; Kp 1 gives 512
            // and Ki 4 gives about 655.3.
            to2bytes = this.svcKp * 512f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[21], ref initCtrl[22]);

            to2bytes = (this.svcKi / 200f) * 32767f;
            Utils.ConvertFloatInTwoBytes(to2bytes, ref initCtrl[23], ref initCtrl[24]);

            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            command.command = initCtrl;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return (dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk));
        }
    }
}
