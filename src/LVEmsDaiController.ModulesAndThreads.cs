/*
 * Exposes the hardware side of LVEmsDaiController as methods that mostly forward to the function
 * controllers (generator, synchroscope, DFIG, chopper, PMSM, thyristor, SVC and others) and to
 * three acquisition receivers. dataReceiver serves module 9063, data8960Receiver serves module
 * 8960 and data8540Receiver serves module 8540. Lifecycle calls such as Connect, Disconnect,
 * AddBuffer, RemoveBuffer, SetConnectionMode and Dispose reach all three receivers, always in the
 * order 9063, 8960, 8540. InitModules initialises the receivers and combines their connection
 * modes into the single connectionMode field that GetConnectionMode reports. The private
 * validators at the end read the metering controller's input-enabled flags and reduce the active
 * function's configuration to one error code.
 */
using System;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public partial class LVEmsDaiController : MarshalByRefObject, IEmsDaiController, IController, IBufferController
    {

        #region About LV_EMS_GENERATOR_CTRL

        /// <summary>
        /// Each generator setter in this region passes its value to generatorController unchanged.
        /// Nothing in this class checks ranges, clamps limits or converts units before forwarding.
        /// </summary>
        public void SetGeneratorCtrlControlMode(LVEmsGeneratorCtrl.ControlModeEnum controlMode)
        {
            generatorController.SetGeneratorCtrlControlMode(controlMode);
        }

        public void SetGeneratorCtrlFiringAngle(Single firingAngle)
        {
            generatorController.SetGeneratorCtrlFiringAngle(firingAngle);
        }

        /// <summary>
        /// The minimum and maximum firing angle limits are set by separate calls. This class does
        /// not check that the minimum stays below the maximum.
        /// </summary>
        public void SetGeneratorCtrlMinFiringAngleLimit(Single minFiringAngleLimit)
        {
            generatorController.SetGeneratorCtrlMinFiringAngleLimit(minFiringAngleLimit);
        }

        public void SetGeneratorCtrlMaxFiringAngleLimit(Single maxFiringAngleLimit)
        {
            generatorController.SetGeneratorCtrlMaxFiringAngleLimit(maxFiringAngleLimit);
        }

        public void SetGeneratorCtrlVoltageKp(Single voltageKp)
        {
            generatorController.SetGeneratorCtrlVoltageKp(voltageKp);
        }

        public void SetGeneratorCtrlVoltageKi(Single voltageKi)
        {
            generatorController.SetGeneratorCtrlVoltageKi(voltageKi);
        }

        public void SetGeneratorCtrlSpeedCommand(Single speedCommand)
        {
            generatorController.SetGeneratorCtrlSpeedCommand(speedCommand);
        }

        public void SetGeneratorCtrlSpeedDroop(Single speedDroop)
        {
            generatorController.SetGeneratorCtrlSpeedDroop(speedDroop);
        }

        public void SetGeneratorCtrlAcceleration(Single acceleration)
        {
            generatorController.SetGeneratorCtrlAcceleration(acceleration);
        }

        public void SetGeneratorCtrlKp(Single kp)
        {
            generatorController.SetGeneratorCtrlKp(kp);
        }

        public void SetGeneratorCtrlKd(Single kd)
        {
            generatorController.SetGeneratorCtrlKd(kd);
        }

        /// <summary>
        /// The poolAdding mode is passed through as given, so the caller chooses how the refresh
        /// request is added. CloseLVDAM makes the same kind of choice with addNoChk.
        /// </summary>
        public void RefreshGeneratorCtrl(LVEmsGlobal.PoolAdding poolAdding)
        {
            generatorController.RefreshGeneratorCtrl(poolAdding);
        }

        #endregion
        
        #region About LV_EMS_SYNCHROSCOPE
        /// <summary>
        /// The synchroscope calls forward to synchroscopeController unchanged.
        /// </summary>
        public void SetSynchroscopeType(LVEmsSynchroscope.FunctionType synchroscopeType)
        {
            synchroscopeController.SetSynchroscopeType(synchroscopeType);
        }

        /// <summary>
        /// The returned value is always NoError, whatever the synchroscope controller does with
        /// the request.
        /// </summary>
        public LVEmsGlobal.ErrorType SetSynchroscopePower(bool power)
        {
            synchroscopeController.SetSynchroscopePower(power);
            return LVEmsGlobal.ErrorType.NoError;
        }

        /// <summary>
        /// Unlike RefreshGeneratorCtrl, this refresh takes no PoolAdding argument, so the caller
        /// has no say in how the request is added.
        /// </summary>
        public void RefreshSynchroscope()
        {
            synchroscopeController.RefreshSynchroscope();
        }
        #endregion

        #region About LV_EMS_DFIG
        /// <summary>
        /// The DFIG calls in this region forward to dfigController unchanged.
        /// </summary>
        public void SetDfigType(LVEmsDfig.FunctionType dfigType)
        {
            dfigController.SetDfigType(dfigType);
        }

        /// <summary>
        /// Each of the six output setters names one channel and polarity, from 1P/1N to 3P/3N. A
        /// call sets only the output its name refers to, and this class has no single call that
        /// sets all six.
        /// </summary>
        public void SetDfigOutput1P(LVEmsDfig.QState ch1P)
        {
            dfigController.SetDfigOutput1P(ch1P);
        }

        public void SetDfigOutput1N(LVEmsDfig.QState ch1N)
        {
            dfigController.SetDfigOutput1N(ch1N);
        }

        public void SetDfigOutput2P(LVEmsDfig.QState ch2P)
        {
            dfigController.SetDfigOutput2P(ch2P);
        }

        public void SetDfigOutput2N(LVEmsDfig.QState ch2N)
        {
            dfigController.SetDfigOutput2N(ch2N);
        }

        public void SetDfigOutput3P(LVEmsDfig.QState ch3P)
        {
            dfigController.SetDfigOutput3P(ch3P);
        }

        public void SetDfigOutput3N(LVEmsDfig.QState ch3N)
        {
            dfigController.SetDfigOutput3N(ch3N);
        }

        public void SetDfigPower(bool power)
        {
            dfigController.SetDfigPower(power);
        }

        /// <summary>
        /// The speed command is an int, while the gains and current settings below are float. A
        /// caller with a fractional speed must round it before calling.
        /// </summary>
        public void SetDfigSpeedCommand(int value)
        {
            dfigController.SetDfigSpeedCommand(value);
        }

        public void SetDfigSpeedKp(float value)
        {
            dfigController.SetDfigSpeedKp(value);
        }

        public void SetDfigSpeedKi(float value)
        {
            dfigController.SetDfigSpeedKi(value);
        }

        public void SetDfigIq(float value)
        {
            dfigController.SetDfigIq(value);
        }

        public void SetDfigId(float value)
        {
            dfigController.SetDfigId(value);
        }

        public void SetDfigFluxKp(float value)
        {
            dfigController.SetDfigFluxKp(value);
        }

        public void SetDfigFluxKi(float value)
        {
            dfigController.SetDfigFluxKi(value);
        }

        public void SetDfigTorqueKp(float value)
        {
            dfigController.SetDfigTorqueKp(value);
        }

        public void SetDfigTorqueKi(float value)
        {
            dfigController.SetDfigTorqueKi(value);
        }

        public void SetDfigReactiveKp(float value)
        {
            dfigController.SetDfigReactiveKp(value);
        }

        public void SetDfigReactiveKi(float value)
        {
            dfigController.SetDfigReactiveKi(value);
        }

        public void RefreshDfig()
        {
            dfigController.RefreshDfig();
        }
        #endregion

        #region LV_EMS_GLOBAL

        #region LaunchPause/Stop acquisition and control

        /// <summary>
        /// Starts the acquisition threads of all three receivers, which Disconnect stops.
        /// </summary>
        public void Connect()
        {
            // Connect does the same as calling StartThread9063, StartThread8960 and
            // StartThread8540 in turn.
            this.dataReceiver.Start();
            this.data8960Receiver.Start();
            this.data8540Receiver.Start();
        }

        public void Disconnect()
        {
            // The receivers stop in the same order they were started. Each StopThread method stops
            // a single receiver instead.
            this.dataReceiver.Stop();
            this.data8960Receiver.Stop();
            this.data8540Receiver.Stop();
        }

        /// <summary>
        /// Reports whether the acquisition threads of all three receivers run.
        /// </summary>
        public bool IsConnected()
        {
            // Because of the short-circuit &&, one stopped receiver makes the result false, and
            // any receivers after it are not queried.
            return this.dataReceiver.AcqOn && this.data8960Receiver.AcqOn && this.data8540Receiver.AcqOn;
        }

        public bool CloseLVDAM()
        {
            bool success;
            // Close commands are built and queued only for the 9063 and 8960 receivers.
            // data8540Receiver receives none, and its Ended flag is left as it was.
            LVEmsCommand closeLVMCommand = new LVEmsCommand();
            closeLVMCommand.name = LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM;
            closeLVMCommand.command = new byte[1];
            closeLVMCommand.command[0] = 0;
            closeLVMCommand.length = 0;

            closeLVMCommand.module = LVEmsGlobal.Module.MODULE_9063;
            // The close command is queued on the 9063 receiver before Ended is set on the next
            // statement. As a result, the command is already in the queue when the receiver is
            // marked ended.
            success = dataReceiver.AddCommand9063(closeLVMCommand, LVEmsGlobal.PoolAdding.addNoChk);
            // We flush the command queue
            dataReceiver.Ended = true;

            // A separate LVEmsCommand is built for the 8960 module. Its fields match the first
            // command except for module.
            closeLVMCommand = new LVEmsCommand();
            closeLVMCommand.name = LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM;
            closeLVMCommand.command = new byte[1];
            closeLVMCommand.command[0] = 0;
            closeLVMCommand.length = 0;

            closeLVMCommand.module = LVEmsGlobal.Module.LVDAC_8960;
            // With the short-circuit &&, AddCommand8960 is never called if the 9063 receiver
            // rejected its command. data8960Receiver.Ended is still set to true on the next
            // statement in that case. The method returns true only when both receivers accepted
            // their command.
            success = success && data8960Receiver.AddCommand8960(closeLVMCommand, LVEmsGlobal.PoolAdding.addNoChk);
            // We flush the command queue
            data8960Receiver.Ended = true;

            return success;
        }

        #endregion

        #region About LV_EMS_8960
        public bool Start8960()
        {
            // Reset the disconnection timer before starting.
            _8960Controller.Reset8960DeconnectionTimer();
            return _8960Controller.Start8960();
        }

        public bool Close8960()
        {
            return _8960Controller.Close8960();
        }
        #endregion

        #region About LV_EMS_8540

        public bool Start8540()
        {
            return _8540Controller.Start8540();
        }

        public bool Close8540()
        {
            return _8540Controller.Close8540();
        }

        #endregion

        #region About LV_EMS_Chopper
        /// <summary>
        /// This Open/Close pair, and each pair after it, returns the function controller's result
        /// unchanged. None of them calls the validators defined at the end of this class.
        /// </summary>
        public bool OpenChoppers()
        {
            return chopperController.OpenChoppers();
        }

        public bool CloseChoppers()
        {
            return chopperController.CloseChoppers();
        }
        #endregion

        #region About LV_EMS_PMSM
        public bool OpenPmsm()
        {
            return pmsmController.OpenPmsm();
        }

        public bool ClosePmsm()
        {
            return pmsmController.ClosePmsm();
        }
        #endregion

        #region About LV_EMS_HOME_ENERGY
        public bool OpenHomeEnergy()
        {
            return homeEnergyController.OpenHomeEnergy();
        }

        public bool CloseHomeEnergy()
        {
            return homeEnergyController.CloseHomeEnergy();
        }

        #endregion

        #region About LV_EMS_Thyristors
        public bool OpenThyristors()
        {
            return thyristorController.OpenThyristors();
        }

        public bool CloseThyristors()
        {
            return thyristorController.CloseThyristors();
        }
        #endregion

        #region About LV_EMS_SVC
        public bool OpenSvc()
        {
            return svcController.OpenSvc();
        }

        public bool CloseSvc()
        {
            return svcController.CloseSvc();
        }

        #endregion

        #region About LV_EMS_DFIG
        public bool OpenDfig()
        {
            return dfigController.OpenDfig();
        }

        public bool CloseDfig()
        {
            return dfigController.CloseDfig();
        }
        #endregion

        #region About LV_EMS_PWM_RECTIFIER
        public bool OpenPwmRectifier()
        {
            return pwmRectifierController.OpenPwmRectifier();
        }

        public bool ClosePwmRectifier()
        {
            return pwmRectifierController.ClosePwmRectifier();
        }
        #endregion

        #region About LV_EMS_STATCOM
        public bool OpenStatCom()
        {
            return statComController.OpenStatCom();
        }

        public bool CloseStatCom()
        {
            return statComController.CloseStatCom();
        }
        #endregion

        #region About LV_EMS_GENERATOR_CTRL
        public bool OpenGeneratorCtrl()
        {
            return generatorController.OpenGeneratorCtrl();
        }

        public bool CloseGeneratorCtrl()
        {
            return generatorController.CloseGeneratorCtrl();
        }
        #endregion
        
        #region About LV_EMS_SYNCHROSCOPE
        public bool OpenSynchroscope()
        {
            return synchroscopeController.OpenSynchroscope();
        }

        public bool CloseSynchroscope()
        {
            return synchroscopeController.CloseSynchroscope();
        }
        #endregion

        #endregion


        #region Status (module information)


        #region GARMETEC module controller

        /// <summary>
        /// Only models 9063 and 8960 are handled. Any other model, 8540 included, leaves version
        /// holding whatever value the caller passed in.
        /// </summary>
        public void GetFirmwareVersion(int model, ref int version)
        {
            switch (model)
            {
                case 9063:
                    dataReceiver.GetFirmwareVersion(model, ref version);
                    break;
                case 8960:
                    data8960Receiver.GetFirmwareVersion(model, ref version);
                    break;
            }            
        }

        /// <summary>
        /// The serial number comes from the 9063 receiver. GetModule8960SerialNumber reads the 8960
        /// one, and this class has no matching call for 8540.
        /// </summary>
        public string GetModuleSerialNumber()
        {
            return dataReceiver.GetModuleSerialNumber();
        }

        public string GetModule8960SerialNumber()
        {
            return data8960Receiver.GetModuleSerialNumber();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// The same buffer instance is registered with all three receivers, so it collects data
        /// from every module. RemoveBuffer undoes the registration on the same three receivers.
        /// </summary>
        public void AddBuffer(LVAcqDataBuffer acqBuffer)
        {
            this.dataReceiver.AddBuffer(acqBuffer);

            this.data8960Receiver.AddBuffer(acqBuffer);

            this.data8540Receiver.AddBuffer(acqBuffer);
        }

        /// <summary>
        /// The mode is pushed to every receiver before it is stored here. A later InitModules
        /// overwrites connectionMode with a value it derives, so GetConnectionMode reports
        /// whichever of the two calls ran last.
        /// </summary>
        public void SetConnectionMode(ModuleConnectionMode mode)
        {
            this.dataReceiver.SetConnectionMode(mode);

            this.data8960Receiver.SetConnectionMode(mode);

            this.data8540Receiver.SetConnectionMode(mode);

            this.connectionMode = mode;
        }

        /// <summary>
        /// Only the 9063 receiver is affected; the 8960 and 8540 receivers keep their modules.
        /// </summary>
        public void DeleteModule9063()
        {
            this.dataReceiver.DeleteModule9063();
        }

        public bool InitModules()
        {
            // If 9063 initialisation fails, the method returns false at once. The 8960 and 8540
            // receivers are left untouched, and connectionMode keeps its previous value.
            if (!dataReceiver.InitModule9063())
                return false;
            ModuleConnectionMode Module9063Connection = this.dataReceiver.GetConnectionMode();

            // An 8960 failure also returns false before connectionMode is recomputed. In that case
            // the 9063 receiver stays initialised.
            if (!this.data8960Receiver.InitModule8960())
                return false;
            ModuleConnectionMode Module8960Connection = this.data8960Receiver.GetConnectionMode();

            // No result from InitModule8540 is tested, so the method continues regardless. The
            // 8540 receiver affects the outcome only through its connection mode below.
            this.data8540Receiver.InitModule8540();
            ModuleConnectionMode Module8540Connection = this.data8540Receiver.GetConnectionMode();

            // A None mode from any of the three modules makes the combined mode None. Otherwise
            // TCP on 9063 or 8960 gives TCP, and anything else gives USB. For example, 9063 TCP,
            // 8960 USB and 8540 USB give TCP. However, 9063 USB, 8960 USB and 8540 TCP give USB,
            // because the 8540 mode counts only in the None test.
            if ((Module9063Connection == ModuleConnectionMode.ModuleConnectionNone) ||
                (Module8960Connection == ModuleConnectionMode.ModuleConnectionNone) ||
                (Module8540Connection == ModuleConnectionMode.ModuleConnectionNone))
                this.connectionMode = ModuleConnectionMode.ModuleConnectionNone;
            else if ((Module9063Connection == ModuleConnectionMode.ModuleConnectionTCP) ||
                (Module8960Connection == ModuleConnectionMode.ModuleConnectionTCP))
                this.connectionMode = ModuleConnectionMode.ModuleConnectionTCP;
            else
                this.connectionMode = ModuleConnectionMode.ModuleConnectionUSB;
            // When all three module indexes are -1, the mode is forced to None even if the step
            // above chose TCP or USB. The method still returns true in that case. So true means
            // the init calls passed, not that a module was found.
            if (this.dataReceiver.Module9063Index == -1 && this.data8960Receiver.Module8960Index == -1 && this.data8540Receiver.Module8540Index == -1)
                this.connectionMode = ModuleConnectionMode.ModuleConnectionNone;

            return true;
        }

        /// <summary>
        /// The index setters write straight to the receivers. The index values current at the time
        /// InitModules runs decide the -1 override there.
        /// </summary>
        public void SetModule9063Index(int index)
        {
            this.dataReceiver.Module9063Index = index;
        }

        public void SetModule8960Index(int index)
        {
            this.data8960Receiver.Module8960Index = index;
        }

        public void SetModule8540Index(int index)
        {
            this.data8540Receiver.Module8540Index = index;
        }

        public ModuleConnectionMode GetConnectionMode()
        {
            return this.connectionMode;
        }
        #endregion

        #region LV_EMS_Metering
        public bool IsModuleValid(int module, int index)
        {
            // A new wrapper is created for every query and disposed right after reading, so
            // nothing is kept open between calls.
            RaltaLia.LVEmsDaiComm.AcqWrapped wrapped = new RaltaLia.LVEmsDaiComm.AcqWrapped(module, index, 1000);
            bool val = wrapped.GetModuleValid();
            wrapped.Dispose();
            return val;

        }
        public void SetInputRangeE(int index, LVEmsGlobal.InputRangeE range)
        {
            // UpdateRange on outputController runs only after the receiver has been given the new
            // voltage range. SetInputRangeI repeats the same two steps for current ranges.
            this.dataReceiver.SetInputRangeE(index, range);
            this.outputController.UpdateRange();
        }

        /// <summary>
        /// The range getters here and below query dataReceiver only, so they describe 9063 inputs.
        /// </summary>
        public LVEmsGlobal.InputRangeE GetInputRangeE(int index)
        {
            return this.dataReceiver.GetInputRangeE(index);
        }

        public LVEmsGlobal.InputRangeE GetInputRangeSettingE(int index)
        {
            return this.dataReceiver.GetInputRangeSettingE(index);
        }

        public void SetInputRangeI(int index, LVEmsGlobal.InputRangeI range)
        {
            this.dataReceiver.SetInputRangeI(index, range);
            this.outputController.UpdateRange();
        }

        public LVEmsGlobal.InputRangeI GetInputRangeI(int index)
        {
            return this.dataReceiver.GetInputRangeI(index);
        }

        public LVEmsGlobal.InputRangeI GetInputRangeSettingI(int index)
        {
            return this.dataReceiver.GetInputRangeSettingI(index);
        }


        /// <summary>
        /// Only instrumentID 0 is mapped, to the metering controller. Any other ID returns 0 rather
        /// than raising an error.
        /// </summary>
        public Single GetSampleFrequency(int instrumentID)
        {
            switch (instrumentID)
            {
                case 0:
                    return this.meteringController.SampleFreq;
            }
            return 0;
        }

        /// <summary>
        /// ID 0 sets the metering base frequency and ID 8 sets the series compensation base
        /// frequency. Any other ID is ignored without notice. GetSampleFrequency has no case for 8.
        /// </summary>
        public void SetBaseFrequency(int instrumentID, Single baseFrequency)
        {
            switch (instrumentID)
            {
                case 0:
                    this.meteringController.BaseFreq = baseFrequency;
                    break;
                case 8:
                    this.seriesCompensationController.BaseFreq = baseFrequency;
                    break;
            }
        }

        #endregion

        #region About Data Acquisition Systeme modules

        /// <summary>
        /// Clipping is reported for inputs of the 9063 receiver only.
        /// </summary>
        public bool Clipping(int input)
        {
            return this.dataReceiver.Clipping(input);
        }

        /// <summary>
        /// The StartThread and StopThread methods act on one receiver each, so a caller can restart
        /// a single module without touching the other two.
        /// </summary>
        public void StartThread9063()
        {
            this.dataReceiver.Start();
        }

        public void StartThread8960()
        {
            this.data8960Receiver.Start();
        }

        public void StartThread8540()
        {
            this.data8540Receiver.Start();
        }

        public void StopThread9063()
        {
            this.dataReceiver.Stop();
        }

        public void StopThread8960()
        {
            this.data8960Receiver.Stop();
        }

        public void StopThread8540()
        {
            this.data8540Receiver.Stop();
        }
        #endregion
        #endregion
        #region IDisposable Members

        /// <summary>
        /// All three receivers are stopped before the first Dispose call. Each receiver's thread is
        /// therefore halted before any receiver releases its resources.
        /// </summary>
        public void Dispose()
        {
            this.dataReceiver.Stop();
            this.data8960Receiver.Stop();
            this.data8540Receiver.Stop();

            this.dataReceiver.Dispose();
            this.data8960Receiver.Dispose();
            this.data8540Receiver.Dispose();
        }

        #endregion

        #region IBufferController Members        

        /// <summary>
        /// Unregisters the buffer from the three receivers that AddBuffer registered it with.
        /// </summary>
        public void RemoveBuffer(LVAcqDataBuffer buffer)
        {
            this.dataReceiver.RemoveBuffer(buffer);

            this.data8960Receiver.RemoveBuffer(buffer);

            this.data8540Receiver.RemoveBuffer(buffer);
        }

        #endregion

        #region About 8960

        /// <summary>
        /// The 8960 charge and discharge getters read from _8960Controller. The error and
        /// disconnection calls below read from the receivers instead.
        /// </summary>
        public LVEms8960.DischargeStep Get8960DischargerStep()
        {
            return this._8960Controller.Get8960DischargerStep();
        }

        public LVEms8960.ChargeStep Get8960ChargerStep()
        {
            return this._8960Controller.Get8960ChargerStep();
        }

        public Double Get8960DischargerDuration()
        {
            return this._8960Controller.Get8960DischargerDuration();
        }

        public LVEms8960.StopParameter Get8960StopParameter()
        {
            return this._8960Controller.Get8960StopParameter();
        }

        /// <summary>
        /// The error getters return the error code stored in each receiver. The matching setters
        /// let a caller overwrite it, for example with NoError after an error has been reported.
        /// </summary>
        public LVEmsGlobal.ErrorType GetErrorType9063()
        {
            return dataReceiver.GetErrorType9063();
        }

        public LVEmsGlobal.ErrorType GetErrorType8960()
        {
            return data8960Receiver.GetErrorType8960();
        }

        public void SetErrorType9063(LVEmsGlobal.ErrorType errorType)
        {
            dataReceiver.SetErrorType9063(errorType);
        }

        public void SetErrorType8960(LVEmsGlobal.ErrorType errorType)
        {
            data8960Receiver.SetErrorType8960(errorType);
        }

        /// <summary>
        /// Each count is held by its own receiver, and this class keeps no count of its own.
        /// </summary>
        public int Get8960NbDeconnection()
        {
            return data8960Receiver.Get8960NbDeconnection();
        }

        public int Get9063NbDeconnection()
        {
            return dataReceiver.Get9063NbDeconnection();
        }
        #endregion

        #region Validation of input connections

        /// <summary>
        /// Every validator in this region follows the same pattern. Checks run in sequence and each
        /// match overwrites ret, so when several inputs conflict, the last matching check in
        /// source order decides the error that is reported. NoError is returned only when
        /// nothing matched. Reordering the checks changes which error the user sees.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForChopper()
        {
            // ins is replaced by the array that GetInputEnabled returns, and the indexes below
            // address that array directly. It must therefore hold at least ten entries, because
            // index 9 is the highest one read here.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] ins = new bool[16];
            ins = this.meteringController.GetInputEnabled();

            // The reference and feedback checks run only for the PhaseShifted and VoltageFred
            // types. Example: with PhaseShifted, reference Vdc1, feedback Vdc1, and ins[8] and
            // ins[6] both true, ret first becomes ErrNoConnectionVdc and is then replaced by
            // ErrNoConnectionVdc1Feedback.
            if (chopperController.GetChopperType() == LVEmsChopper.FunctionType.PhaseShifted ||
                this.chopperController.GetChopperType() == LVEmsChopper.FunctionType.VoltageFred)
            {
                if (this.chopperController.GetChopperRefInput() == LVEmsChopper.ReferenceInputEnum.Vdc1 ||
                    this.chopperController.GetChopperRefInput() == LVEmsChopper.ReferenceInputEnum.Vdc2)
                {
                    if (ins[8])
                        ret = LVEmsGlobal.ErrorType.ErrNoConnectionVdc;
                }
                switch (this.chopperController.GetChopperFeedback())
                {
                    case LVEmsChopper.FeedbackEnum.Vdc1:
                        if (ins[6])
                            ret = LVEmsGlobal.ErrorType.ErrNoConnectionVdc1Feedback;
                        break;
                    case LVEmsChopper.FeedbackEnum.Vdc2:
                        if (ins[7])
                            ret = LVEmsGlobal.ErrorType.ErrNoConnectionVdc2Feedback;
                        break;
                    case LVEmsChopper.FeedbackEnum.Vac:
                        if (ins[9])
                            ret = LVEmsGlobal.ErrorType.ErrNoConnectionVacFeedback;
                        break;
                    // Battery feedback raises its error if either ins[6] or ins[7] is true.
                    case LVEmsChopper.FeedbackEnum.Battery:
                        if (ins[6] || ins[7])
                        ret = LVEmsGlobal.ErrorType.ErrNoConnectionBatteryFeedback;                    
                        break;
                }
            }
            // This check sits outside the block above, but a chopper type cannot be both
            // HomeEnergy and PhaseShifted or VoltageFred. It therefore never overwrites an error
            // set there.
            if (this.chopperController.GetChopperType() == LVEmsChopper.FunctionType.HomeEnergy &&
                ins[6])
                ret = LVEmsGlobal.ErrorType.ChpNoVdcBatteryConnection;
            return ret;
        }

        /// <summary>
        /// Each function type checks its own set of metering inputs. For Generic, the checks apply
        /// only in PmsmRI control mode; other Generic modes and other types return NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForPmsm()
        {
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] ins = new bool[16];
            // Index 11 is the highest one read in this validator, so the array must hold at least
            // twelve entries.
            ins = this.meteringController.GetInputEnabled();

            if (this.pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Alternator)
            {
                if (ins[8])
                    ret = LVEmsGlobal.ErrorType.PmsmNoVoltageAlterInput;
                if (ins[9])
                    ret = LVEmsGlobal.ErrorType.PmsmNoCurrentAlterInput;
                if (ins[10])
                    ret = LVEmsGlobal.ErrorType.PmsmNoFrequencyAlterInput;
            }
            else if (this.pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Generic)
            {
                // In PmsmRI mode, inputs are checked in the order 8, 9, 10, 5, 6, 7 and then 11.
                // Phase flags override alternator flags, and the command check has the last word.
                // Example: with ins[8] and ins[11] true and a command input other than None, the
                // result is PmsmNoCommandInput. With the command input at None, the result stays
                // PmsmNoVoltageAlterInput.
                if (this.pmsmController.GetPmsmControlMode() == LVEmsPmsm.ControlModeEnum.PmsmRI)
                {
                    if (ins[8])
                        ret = LVEmsGlobal.ErrorType.PmsmNoVoltageAlterInput;
                    if (ins[9])
                        ret = LVEmsGlobal.ErrorType.PmsmNoCurrentAlterInput;
                    if (ins[10])
                        ret = LVEmsGlobal.ErrorType.PmsmNoFrequencyAlterInput;

                    if (ins[5])
                        ret = LVEmsGlobal.ErrorType.PmsmNoVoltagePhaseCInput;
                    if (ins[6])
                        ret = LVEmsGlobal.ErrorType.PmsmNoVoltagePhase2Input;
                    if (ins[7])
                        ret = LVEmsGlobal.ErrorType.PmsmNoCurrentPhaseCInput;

                    if (this.pmsmController.GetPmsmCommandInput() != LVEmsPmsm.CommandInputEnum.None &&
                        ins[11])
                        ret = LVEmsGlobal.ErrorType.PmsmNoCommandInput;
                }
            }
            else if (this.pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.PtiAlternator)
            {
                if (ins[8])
                    ret = LVEmsGlobal.ErrorType.PmsmNoVoltageAlterInput;
                if (ins[9])
                    ret = LVEmsGlobal.ErrorType.PmsmNoCurrentAlterInput;
                if (ins[10])
                    ret = LVEmsGlobal.ErrorType.PmsmNoFrequencyAlterInput;

                if (ins[5])
                    ret = LVEmsGlobal.ErrorType.PmsmNoVoltagePhaseCInput;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.PmsmNoVoltagePhase2Input;
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.PmsmNoCurrentPhaseCInput;

                // PtiAlternator repeats the PmsmRI list, except that its final ins[11] check
                // depends on the MPP tracker being set to Track rather than on the command input.
                if (this.pmsmController.GetPmsmMPPTracker() == LVEmsPmsm.MPPTrackerEnum.Track &&
                    ins[11])
                    ret = LVEmsGlobal.ErrorType.PmsmNoCommandInput;
            }

            return ret;
        }

        private LVEmsGlobal.ErrorType ValidateMeteringInputForThyristor()
        {
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] ins = new bool[16];
            ins = this.meteringController.GetInputEnabled();

            // The first stage depends on type. RectifierOutput checks ins[7], FcPwm checks ins[7]
            // and then ins[6], and every other type checks ins[6]. For FcPwm with both flags true,
            // the result is ThyNoVdcConnection.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.RectifierOutput)
            {
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVdc2Connection;
            }
            else if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.FcPwm)
            {
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVdc2Connection;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ThyNoVdcConnection;
            }
            else
            {
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ThyNoVdcConnection;
            }
            #region reference input
            // The reference stage runs after the first stage and can overwrite it. Example:
            // MagnCtrl with control input Vdc2 and ins[6] and ins[8] true ends as
            // ThyNoControlVdcConnection, unless the feedback stage below replaces it.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.MagnCtrl ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.NoLoadCompen ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.RectifierCtrl ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.SeriesCompen ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.ResistiveLoad ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.Capacitive) 
            {
                if (thyristorController.GetThyristorControlInput() == LVEmsThyristor.ControlInputEnum.Vdc1 ||
                    thyristorController.GetThyristorControlInput() == LVEmsThyristor.ControlInputEnum.Vdc2)
                {
                    if (ins[8])
                        ret = LVEmsGlobal.ErrorType.ThyNoControlVdcConnection;
                }
            }
            #endregion
            #region feedback
            // Feedback is checked only for MagnCtrl, and because it runs last its result wins.
            // Voltage and Vdc1 feedback both test ins[4] and report the same error. BatteryVoltage
            // reports its error if either ins[4] or ins[7] is true.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.MagnCtrl)
            {
                switch (thyristorController.GetThyristorFeedback())
                {
                    case LVEmsThyristor.FeedbackEnum.Vdc1:
                        if (ins[4])
                            ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVdc1Connection;
                        break;
                    case LVEmsThyristor.FeedbackEnum.Vdc2:
                        if (ins[7])
                            ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVdc2Connection;
                        break;
                    case LVEmsThyristor.FeedbackEnum.Vac:
                        if (ins[9])
                            ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVacConnection;
                        break;
                    case LVEmsThyristor.FeedbackEnum.BatteryVoltage:
                        if (ins[4] || ins[7])
                            ret = LVEmsGlobal.ErrorType.ThyNoFeedbackBatteryVdcConnection;
                        break;
                    case LVEmsThyristor.FeedbackEnum.Voltage:
                        if (ins[4])
                            ret = LVEmsGlobal.ErrorType.ThyNoFeedbackVdc1Connection;
                        break;
                }
            }
            #endregion
            return ret;
        }

        private LVEmsGlobal.ErrorType ValidateMeteringInputForSvc()
        {
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] ins = new bool[16];
            ins = this.meteringController.GetInputEnabled();

            // Only the Svc function type is checked, and every other type returns NoError. ins[6]
            // is tested first. The FixedCap and VLT checks exclude each other because they test
            // one mode, and in VLT a true ins[7] replaces the ins[5] error.
            if (svcController.GetSvcType() == LVEmsSvc.FunctionType.Svc)
            {
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.SvcBatteryVdcInputNoConnect;
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.FixedCap && ins[4])
                    ret = LVEmsGlobal.ErrorType.SvcCompReferenceNoConnect;
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.VLT)
                {
                    if (ins[5])
                        ret = LVEmsGlobal.ErrorType.SvcVlimtReferenceNoConnect;
                    if (ins[7])
                        ret = LVEmsGlobal.ErrorType.SvcMeasureNoConnect;
                }
            }
            return ret;
        }

        /// <summary>
        /// Magnetic pole and permanent magnet types also check input 2. Variable and Droop check
        /// only inputs 4 to 7. Any other type returns NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForGenerator()
        {
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] ins = new bool[16];
            ins = this.meteringController.GetInputEnabled();

            // Every branch tests its inputs in the order 2, 4, 6, 5, 7. The frequency error
            // therefore wins over all others, and ins[5] replaces an ins[6] error. Example:
            // MagneticPole with ins[2] and ins[5] true returns ErrChannelVLbNotValid.
            if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.MagneticPole)
            {
                if (ins[2])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILaNotValid;
                if (ins[4])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILbNotValid;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILcNotValid;
                if (ins[5])
                    ret = LVEmsGlobal.ErrorType.ErrChannelVLbNotValid;
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ErrChannelFrequencyGeneratorNotValid;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Variable)
            {
                if (ins[4])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILbNotValid;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILcNotValid;
                if (ins[5])
                    ret = LVEmsGlobal.ErrorType.ErrChannelVLbNotValid;
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ErrChannelFrequencyGeneratorNotValid;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Droop)
            {
                if (ins[4])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILbNotValid;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILcNotValid;
                if (ins[5])
                    ret = LVEmsGlobal.ErrorType.ErrChannelVLbNotValid;
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ErrChannelFrequencyGeneratorNotValid;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.PermanentMagnetGenerator)
            {
                if (ins[2])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILaNotValid;
                if (ins[4])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILbNotValid;
                if (ins[6])
                    ret = LVEmsGlobal.ErrorType.ErrChannelILcNotValid;
                if (ins[5])
                    ret = LVEmsGlobal.ErrorType.ErrChannelVLbNotValid;
                if (ins[7])
                    ret = LVEmsGlobal.ErrorType.ErrChannelFrequencyGeneratorNotValid;
            }
            return ret;
        }
        #endregion
    }
}
