/*
 * Drives a synchroscope on module 9063 with the same pattern as the other instrument controllers.
 * OpenSynchroscope registers this controller with the data receiver and queues a one-byte open
 * code, and CloseSynchroscope queues the close code. The type and power setters each re-send a
 * short SET_INIT_CONTROL frame built in the shared initCtrl buffer. RefreshSynchroscope queues a
 * data request, and ConvertData reads five raw 16-bit words from the reply.
 */
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVSynchroscopeController : LVEmsInstrumentController
    {
        private LVEmsSynchroscope.FunctionType synchroscopeType =
            LVEmsSynchroscope.FunctionType.SYNCHRONIZATION;
        private bool synchroscopeOpened = false;
        private bool synchroscopePower = false;        
        
        public LVSynchroscopeController(LVAcqEmsDaiDataReceiver dr)
        {
            this.instrument = LVEmsGlobal.Instrument.SYNCHROSCOPE;
            this.dataReceiver = dr;
        }
        /// <summary>
        /// The controller must be registered with the receiver before the open code is queued.
        /// </summary>
        public bool OpenSynchroscope()
        {
            this.dataReceiver.SetSynchroscopeController(this);
            synchroscopeOpened = true;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            command.command = new byte[1];
            command.command[0] = 0x10;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }
        public bool CloseSynchroscope()
        {
            this.synchroscopeOpened = false;
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            command.command = new byte[1];
            command.command[0] = 0x11;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Both setters rebuild and queue the frame at once and discard the queuing result.
        /// </summary>
        public void SetSynchroscopeType(LVEmsSynchroscope.FunctionType type)
        {
            synchroscopeType = type;
            this.SetInitControl();
        }
        public LVEmsSynchroscope.FunctionType GetSynchroscopeType()
        {
            return this.synchroscopeType;
        }
        public void SetSynchroscopePower(bool power)
        {
            synchroscopePower = power;
            this.SetInitControl();
        }
        public bool GetSynchroscopePower()
        {
            return synchroscopePower;
        }
        public bool SynchroscopeOpened { get { return synchroscopeOpened; } }
        public void RefreshSynchroscope()
        {
            this.AskSynchroscopeData();
        }
        /// <summary>
        /// The request is queued with PoolAdding.ADD_PERSISTANT, settings with addNoChk.
        /// </summary>
        private bool AskSynchroscopeData()
        {
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.CMD_9063_SYNCHROSCOPE;
            command.command = new byte[0];
            command.length = 13;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);

        }
        /// <summary>
        /// Reads five big-endian unsigned words, so data needs at least 10 bytes and realData at
        /// least 5 slots; bytes 0x00,0x64 give 100.
        /// </summary>
        public void ConvertData(byte[] data, float[] realData)
        {
            realData[0] = (float)(data[0] * 256 + data[1]);
            realData[1] = (float)(data[2] * 256 + data[3]);
            realData[2] = (float)(data[4] * 256 + data[5]);
            realData[3] = (float)(data[6] * 256 + data[7]);
            realData[4] = (float)(data[8] * 256 + data[9]);
        }
        /// <summary>
        /// Only bytes 0 and 3 are written; the other bytes of initCtrl keep their earlier contents.
        /// Byte 0 is the type enum value, and byte 3 holds the network in its upper bits with power
        /// in bit 0, so network 1 with power on gives 0x41.
        /// </summary>
        public bool SetInitControl()
        {
            initCtrl[0] = (byte)this.synchroscopeType;
            initCtrl[3] = (byte)((int)this.dataReceiver.ACNetwork * 0x40);
            initCtrl[3] += (byte)(this.synchroscopePower ? 0x01 : 0x00);
            
            LVEmsCommand command = new LVEmsCommand();
            command.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            command.command = this.initCtrl;
            command.length = 0;
            command.module = LVEmsGlobal.Module.MODULE_9063;
            return (dataReceiver.AddCommand9063(command, LVEmsGlobal.PoolAdding.addNoChk));
        }
    }
}
