using System;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Class to control the data acquisition card. Load teh rotor of a machine
    /// </summary>
    public class LVDfigController : LVEmsInstrumentController
    {
        // DFIG configurations
        LVEmsDfig.FunctionType dfigType;
        bool dfigOpened;
        
        bool dfigPower;
        LVEmsDfig.QState dfigCh1P = LVEmsDfig.QState.Z;
        LVEmsDfig.QState dfigCh1N = LVEmsDfig.QState.Z;
        LVEmsDfig.QState dfigCh2P = LVEmsDfig.QState.Z;
        LVEmsDfig.QState dfigCh2N = LVEmsDfig.QState.Z;
        LVEmsDfig.QState dfigCh3P = LVEmsDfig.QState.Z;
        LVEmsDfig.QState dfigCh3N = LVEmsDfig.QState.Z;
        float dfigId = 0f;

        // For regulations
        int dfigSpeedCommand = 1000;
        float dfigSpeedKp = 25;
        float dfigSpeedKi = 25;
        float dfigIq = 3f;

        float dfigFluxKp = 1;
        float dfigFluxKi = 2;
        float dfigTorqueKp = 1;
        float dfigTorqueKi = 2;

        float dfigReactiveKp = 5;
        float dfigReactiveKi = 15;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dr"></param>
        public LVDfigController(LVAcqEmsDaiDataReceiver dr) : base()
        {
            instrument = LVEmsGlobal.Instrument.DFIG;
            dataReceiver = dr;
        }

        #region Public Methods

        /// <summary>
        /// Open the DFIG function
        /// </summary>
        /// <returns></returns>
        public bool OpenDfig(){
            // Registers this controller with the receiver before the open command is queued, so
            // replies can be routed back to it.
            dataReceiver.SetDfigController(this);

            dfigOpened = true;

            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL;
            cmd.command = new byte[1];
            // The first command byte repeats the command code the module expects for opening;
            // closing uses 0x13 in the same way.
            cmd.command[0] = 0x12;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Close the DFIG function
        /// </summary>
        /// <returns></returns>
        public bool CloseDfig(){
            dfigOpened = false;

            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE;
            cmd.command = new byte[1];
            cmd.command[0] = 0x13;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Sets the type of the DFIG: vector speed / Flux linkage / Active reactive
        /// </summary>
        /// <param name="type"></param>
        public void SetDfigType(LVEmsDfig.FunctionType type){
            // Every setter sends the whole configuration again through SetInitControl, so a single
            // change always reaches the module with all other parameters.
            dfigType = type;
            SetInitControl();
        }

        /// <summary>
        /// Gets the current DFIG type
        /// </summary>
        /// <returns></returns>
        public LVEmsDfig.FunctionType GetDfigType(){
            return dfigType;
        }

        /// <summary>
        /// Sets the output 1 P of the DFIG
        /// </summary>
        /// <param name="ch1P"></param>
        public void SetDfigOutput1P(LVEmsDfig.QState ch1P){
            dfigCh1P = ch1P;
            SetInitControl();
        }

        /// <summary>
        /// Sets the output 1 N of the DFIG
        /// </summary>
        /// <param name="ch1N"></param>
        public void SetDfigOutput1N(LVEmsDfig.QState ch1N){
            dfigCh1N = ch1N;
            SetInitControl();
        }

        /// <summary>
        /// Sets the output 2 P of the DFIG
        /// </summary>
        /// <param name="ch2P"></param>
        public void SetDfigOutput2P(LVEmsDfig.QState ch2P){
            dfigCh2P = ch2P;
            SetInitControl();
        }

        /// <summary>
        /// Sets the output 2 N of the DFIG
        /// </summary>
        /// <param name="ch2N"></param>
        public void SetDfigOutput2N(LVEmsDfig.QState ch2N){
            dfigCh2N = ch2N;
            SetInitControl();
        }

        /// <summary>
        /// Sets the output 3 P of the DFIG
        /// </summary>
        /// <param name="ch3P"></param>
        public void SetDfigOutput3P(LVEmsDfig.QState ch3P){
            dfigCh3P = ch3P;
            SetInitControl();
        }

        /// <summary>
        /// Sets the output 3 N of the DFIG
        /// </summary>
        /// <param name="ch3N"></param>
        public void SetDfigOutput3N(LVEmsDfig.QState ch3N){
            dfigCh3N = ch3N;
            SetInitControl();
        }

        /// <summary>
        /// Sets the power boolean of the DFIG
        /// </summary>
        /// <param name="power"></param>
        public void SetDfigPower(bool power){
            dfigPower = power;
            SetInitControl();
        }

        /// <summary>
        /// Gets the DFIG power boolean
        /// </summary>
        /// <returns></returns>
        public bool GetDfigPower(){
            return dfigPower;
        }

        /// <summary>
        /// if true DFIG function is opened
        /// </summary>
        public bool DfigOpened
        {
            get { return dfigOpened; }
        }

        /// <summary>
        /// Sets the speed command of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigSpeedCommand(int value) {
            dfigSpeedCommand = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the Kp of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigSpeedKp(float value) {
            dfigSpeedKp = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the Ki of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigSpeedKi(float value) {
            dfigSpeedKi = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets iq of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigIq(float value) {
            dfigIq = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets id of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigId(float value) {
            dfigId = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the flux Kp of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigFluxKp(float value) {
            dfigFluxKp = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the flux Ki of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigFluxKi(float value) {
            dfigFluxKi = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the torque Kp of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigTorqueKp(float value) {
            dfigTorqueKp = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the torque Ki of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigTorqueKi(float value) {
            dfigTorqueKi = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the reactive Kp of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigReactiveKp(float value) {
            dfigReactiveKp = value;
            SetInitControl();
        }

        /// <summary>
        /// Sets the reactive Ki of the DFIG
        /// </summary>
        /// <param name="value"></param>
        public void SetDfigReactiveKi(float value) {
            dfigReactiveKi = value;
            SetInitControl();
        }
        /// <summary>
        /// Refresh
        /// </summary>
        public void RefreshDfig(){
            AskDfigData();
        }

        #endregion

        #region Private Methods

        private bool AskDfigData(){
            LVEmsCommand cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.CMD_9063_DFIG;
            cmd.command = new byte[0];
            // The refresh request carries no payload and expects a 13-byte reply; it is appended
            // to the queue rather than pushed ahead of it.
            cmd.length = 13;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
        }

        /// <summary>
        /// Converts sampled data from DFIG refresh command from Quansers engineering units.
        /// Also converts \ data into unsigned integer.
        /// </summary>
        public void ConvertData ( byte[] data, float[] realData){
            // The first byte is kept as is; each later value i is a big-endian 16-bit word from
            // bytes 2i-1 and 2i, so the data must hold at least 2 * (realData length - 1) + 1
            // bytes.
            realData[0] = data[0];

		    for ( int i = 1; i < realData.GetLength(0); i++ )
			    realData[i] = data[(i*2)-1] * 256 + data[(i*2)];
	
        }

        /// <summary>
        /// Initialize control loop boolean.
        /// Send proper packets depending on the configuration type.
        /// </summary>
        public bool SetInitControl(){
            float tempFloat = 0;

            LVEmsCommand cmd;
            // DFIG type
            switch (dfigType)
            {
                case LVEmsDfig.FunctionType.VectorSpeed:
                    // The mode byte at the head of each packet selects the control function: 0x22
                    // vector speed, 0x23 flux linkage, 0x24 active/reactive.
                    initCtrl[0] = 0x22;
                    break;
                case LVEmsDfig.FunctionType.FluxLinkage:
                    initCtrl[0] = 0x23;
                    break;
                case LVEmsDfig.FunctionType.ActiveReactive:
                    initCtrl[0] = 0x24;
                    break;
            }
           
            //
            // Ch 1 connected to Rotor
            //
            initCtrl[1] =  (byte)(GetQState(dfigCh1P) * 4);
            initCtrl[1] |= GetQState(dfigCh1N);

            //
            // Ch 1 connected to DSP stator
            //
            initCtrl[2] =  (byte)(GetQState(dfigCh2P) * 64);
            initCtrl[2] |= (byte)(GetQState(dfigCh2N) * 16);
            //
            // Ch 1 connected to DSP grid
            //
            initCtrl[2] |= (byte)(GetQState(dfigCh3P) * 4);
            initCtrl[2] |= GetQState(dfigCh3N);

            //
            // Function selection
            //
            initCtrl[3] = (byte)((byte)dataReceiver.ACNetwork * 64);
            initCtrl[3] += (byte)(dfigPower ? 1 : 0);

            //
            // Reference speed
            //
            switch (dfigType)
            {
                case LVEmsDfig.FunctionType.VectorSpeed:
                    // Speed and flux modes send only the magnitude of the speed command;
                    // active/reactive mode keeps its sign.
                    tempFloat = Math.Abs(dfigSpeedCommand);                 
                    break;
                case LVEmsDfig.FunctionType.FluxLinkage:
                    tempFloat = Math.Abs(dfigSpeedCommand);                  
                    break;
                case LVEmsDfig.FunctionType.ActiveReactive:
                    tempFloat = dfigSpeedCommand;                  
                    break;
            }
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[9],ref initCtrl[10]);
           
            switch (dfigType)
            {
                case LVEmsDfig.FunctionType.VectorSpeed:
                case LVEmsDfig.FunctionType.FluxLinkage:
                case LVEmsDfig.FunctionType.ActiveReactive:
                    // Current set points are sent in tenths, so 3 A is sent as 30; Id is sent only
                    // in flux and active/reactive modes, otherwise bytes 13 and 14 keep their
                    // previous contents.
                    tempFloat = dfigIq * 10;
                    break;
            }
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[11],ref initCtrl[12]);
          
            switch (dfigType)
            {
                case LVEmsDfig.FunctionType.FluxLinkage:
                case LVEmsDfig.FunctionType.ActiveReactive:
                    tempFloat = dfigId * 10;
                    Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[13], ref initCtrl[14]);
                    break;
            }

            // Proportional gains are scaled by 512; integral gains are sent as a fraction of 200
            // scaled to 32767, so Ki = 25 is sent as about 4095.
            tempFloat = dfigSpeedKp * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[17],ref initCtrl[18]);
            tempFloat = (dfigSpeedKi / 200) * 32767;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[19],ref initCtrl[20]);
            
            tempFloat = dfigFluxKp  * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[21],ref initCtrl[22]);
            tempFloat = (dfigFluxKi / 200) * 32767;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[23], ref initCtrl[24]);
            
            tempFloat = dfigTorqueKp * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat, ref initCtrl[25], ref initCtrl[26]);
            tempFloat = (dfigTorqueKi / 200) * 32767;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[27],ref initCtrl[28]);
            
            tempFloat = dfigReactiveKp * 512;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrl[29],ref initCtrl[30]);
           
            cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            cmd.command = initCtrl;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);

            ///
            /// Initialize data acquisition
            ///
            switch (dfigType)
            {
                case LVEmsDfig.FunctionType.VectorSpeed:
                    initCtrlPkt2[0] = 0x22;
                    break;
                case LVEmsDfig.FunctionType.FluxLinkage:
                    initCtrlPkt2[0] = 0x23;
                    break;
                case LVEmsDfig.FunctionType.ActiveReactive:
                    initCtrlPkt2[0] = 0x24;
                    break;
            }
           
            //
            // Function select
            //
            initCtrlPkt2[1] = 0x10;
            initCtrlPkt2[1] |= (byte)(GetQState(dfigCh1P) * 4);
            initCtrlPkt2[1] |= GetQState(dfigCh1N);

            initCtrlPkt2[2] =  (byte)(GetQState(dfigCh2P) * 64);
            initCtrlPkt2[2] |= (byte)(GetQState(dfigCh2N) * 16);
            initCtrlPkt2[2] |= (byte)(GetQState(dfigCh3P) * 4);
            initCtrlPkt2[2] |= GetQState(dfigCh3N);

            //
            // Power
            //
            initCtrlPkt2[3] = (byte)(dfigPower ? 1 : 0);

            tempFloat = (dfigReactiveKi / 200) * 32767;
            Utils.ConvertFloatInTwoBytes(tempFloat,ref initCtrlPkt2[4],ref initCtrlPkt2[5]);
            
            cmd = new LVEmsCommand();
            cmd.name = LVEmsGlobal.Commands.SET_INIT_CONTROL;
            cmd.command = initCtrlPkt2;
            cmd.length = 0;
            cmd.module = LVEmsGlobal.Module.MODULE_9063;
            // Two packets are queued, but only the result of queuing the second is returned.
            return dataReceiver.AddCommand9063(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }

        private byte GetQState(LVEmsDfig.QState qState)
        {
            switch (qState)
            {
                case LVEmsDfig.QState.Z:
                    return 0;
                case LVEmsDfig.QState.OFF:
                    return 1;
                case LVEmsDfig.QState.ON:
                    return 2;
                default:
                    return 0;
            }
        }
    }

    #endregion
}
