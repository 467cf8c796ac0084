/*
 * Exposes device settings and acquisition starts as thin pass-throughs: nearly every public method
 * hands its arguments straight to one of the class's per-device controller fields and adds no
 * checks of its own. The devices are the PWM rectifier, 8960, 8540, metering, harmonic, series
 * compensation, STATCOM, PMSM and generator. The three start-acquisition methods do more. Metering
 * and harmonic start ask each device controller whether it is powered (the generator through
 * GeneratorCtrlOpened), validate each powered device in a fixed order, and return the first error
 * found. Metering and series compensation then bound the requested sample count against a
 * 16384-entry buffer before forwarding the start. Because the class derives from
 * MarshalByRefObject, these methods can also be called through a proxy from another application
 * domain.
 */
using System;
using System.Collections;

using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.Settings;
using IDataTableProxy = RaltaLia.Instruments.IDataTableProxy;


namespace RaltaLia.GarmeTec.Acq
{
    public partial class LVEmsDaiController : MarshalByRefObject, IEmsDaiController, IController, IBufferController
    {
        #region Pwm Rectifier

        /// <summary>
        /// Each PWM rectifier setter in this region passes its float to the pwmRectifierController
        /// method of the same name. No range check, clamping or unit conversion happens at this
        /// layer. Any failure can reach the caller only as an exception, because the methods return
        /// nothing.
        /// </summary>
        public void SetPwmRectifierActiveCurrentKi(float activeCurrentKi)
        {
            pwmRectifierController.SetPwmRectifierActiveCurrentKi(activeCurrentKi);
        }

        /// <summary>
        /// The reactive-current values go through as two separate calls, Kp and Ki. This method
        /// does not tie their order to each other.
        /// </summary>
        public void SetPwmRectifierReactiveCurrentKp(float reactiveCurrentKp)
        {
            pwmRectifierController.SetPwmRectifierReactiveCurrentKp(reactiveCurrentKp);
        }

        public void SetPwmRectifierReactiveCurrentKi(float reactiveCurrentKi)
        {
            pwmRectifierController.SetPwmRectifierReactiveCurrentKi(reactiveCurrentKi);
        }

        /// <summary>
        /// The DC bus voltage value is forwarded exactly as received.
        /// </summary>
        public void SetPwmRectifierDCBusVoltage(float value)
        {
            pwmRectifierController.SetPwmRectifierDCBusVoltage(value);
        }

        /// <summary>
        /// Controller Kp and Ki are separate from the active and reactive current values above.
        /// Each one goes to its own pwmRectifierController method.
        /// </summary>
        public void SetPwmRectifierControllerKp(float value)
        {
            pwmRectifierController.SetPwmRectifierControllerKp(value);
        }

        public void SetPwmRectifierControllerKi(float value)
        {
            pwmRectifierController.SetPwmRectifierControllerKi(value);
        }

        /// <summary>
        /// The duty cycle is not clamped here, so whatever float the caller supplies reaches
        /// pwmRectifierController.
        /// </summary>
        public void SetPwmRectifierDutyCycle(float value)
        {
            pwmRectifierController.SetPwmRectifierDutyCycle(value);
        }

        /// <summary>
        /// Takes no arguments and returns nothing. It only triggers pwmRectifierController's
        /// refresh, so callers get no success or failure value from it.
        /// </summary>
        public void RefreshPwmRectifier()
        {
            pwmRectifierController.RefreshPwmRectifier();
        }
        #endregion

        #region 8960
        /// <summary>
        /// Passes the data table proxy to the 8960 controller.
        /// </summary>
        /// <param name="iDataTableProxy"></param>
        public void SetIDataTableProxy(IDataTableProxy iDataTableProxy)
        {
            // The proxy reference itself is handed on. This method does not reject a null proxy.
            _8960Controller.SetIDataTableProxy(iDataTableProxy);
        }

        /// <summary>
        /// independent.
        /// used when LVEmsCtrl Opening DAQ to represent the initial status
        /// </summary>
        /// <param name="controlMode"></param>
        public void Set8960ControlMode(int controlMode)
        {
            // The control mode travels as a plain int, not an enum. Its meaning is therefore
            // defined by _8960Controller, not by this signature.
            _8960Controller.Set8960ControlMode(controlMode);
        }

        /// <summary>
        /// independent.
        /// used when LVEmsCtrl Opening DAQ to represent the initial status
        /// </summary>
        /// <param name="pRatioMode"></param>
        public void Set8960PulleyRatio(int pRatioMode)
        {
            // The pulley ratio mode is also a plain int, forwarded without mapping.
            _8960Controller.Set8960PulleyRatio(pRatioMode);
        }

        /// <summary>
        /// independent
        /// </summary>
        /// <param name="powerSupplyType"></param>
        public void Set8960PowerSupplyType(int powerSupplyType)
        {
            // Writes the PowerSupplyType property rather than calling a setter method. The
            // property's own setter is the only place that can react to the change.
            _8960Controller.PowerSupplyType = powerSupplyType;
        }

        /// <summary>
        /// independent
        /// </summary>
        /// <param name="loadType"></param>
        public void Set8960LoadType(int loadType)
        {
            // Like the power supply type, the load type is assigned directly to a property of
            // _8960Controller.
            _8960Controller.LoadType = loadType;
        }

        /// <summary>
        /// Indepenant
        /// </summary>
        /// <param name="recordData"></param>
        public void Set8960RecordData(YesNo recordData)
        {
            // The YesNo value is passed on unchanged to the controller's record-data setter.
            _8960Controller.Set8960RecordData(recordData);
        }

        /// <summary>
        /// Indepenant
        /// </summary>
        /// <param name="thermistorType"></param>
        public void SetThermistorType(LVEms8960.ThermistorType thermistorType)
        {
            // The thermistor type is the third 8960 setting in this region stored by property
            // assignment instead of a method call.
            _8960Controller.ThermistorType = thermistorType;
        }

        public void Set8960OpStatus(int operationStatus)
        {
            // The controller receives the new operation status first. If this call throws, the
            // receiver reset on the next line never runs.
            _8960Controller.Set8960OpStatus(operationStatus);
            // Runs after every operation-status change, whatever value was passed. The
            // disconnection state on data8960Receiver is therefore reset on both start and stop
            // requests.
            data8960Receiver.Reset8960NbDeconnection();
        }

        public LVEms8960.Power Get8960OpStatus()
        {
            // Reads the status from _8960Controller on each call. Nothing is cached in this class.
            return _8960Controller.Get8960OpStatus();
        }

        public void Set8960Voltage(float value)
        {
            // The plain, Plus and Neg voltage setters, and the current setters after them, each
            // send one float to the matching _8960Controller method. This layer does no validation
            // and no sign check.
            _8960Controller.Set8960Voltage(value);
        }

        public void Set8960VoltagePlus(float value)
        {
            _8960Controller.Set8960VoltagePlus(value);
        }

        public void Set8960VoltageNeg(float value)
        {
            _8960Controller.Set8960VoltageNeg(value);
        }

        /// <summary>
        /// The current values follow the same pattern: plain, Plus and Neg are three independent
        /// calls.
        /// </summary>
        public void Set8960Current(float value)
        {
            _8960Controller.Set8960Current(value);
        }

        public void Set8960CurrentPlus(float value)
        {
            _8960Controller.Set8960CurrentPlus(value);
        }

        public void Set8960CurrentNeg(float value)
        {
            _8960Controller.Set8960CurrentNeg(value);
        }

        /// <summary>
        /// The AC source voltage is a float, but the offset and frequency below take int. A
        /// fractional frequency therefore cannot be passed through this interface.
        /// </summary>
        public void Set8960ACSourceVoltage(float value)
        {
            _8960Controller.Set8960ACSourceVoltage(value);
        }

        public void Set8960ACSourceOffset(int value)
        {
            _8960Controller.Set8960ACSourceOffset(value);
        }

        /// <summary>
        /// The int frequency goes to the controller without a range check.
        /// </summary>
        public void Set8960ACSourceFrequency(int value)
        {
            _8960Controller.Set8960ACSourceFrequency(value);
        }

        /// <summary>
        /// The 50 and 60 variants are two separate voltage values, each with its own controller
        /// call.
        /// </summary>
        public void Set8960AC50Voltage(float value)
        {
            _8960Controller.Set8960AC50Voltage(value);
        }

        public void Set8960AC60Voltage(float value)
        {
            _8960Controller.Set8960AC60Voltage(value);
        }

        /// <summary>
        /// The Flo and Fla setters return nothing and call the _8960Controller method of the same
        /// name, so errors can only surface as exceptions from that call.
        /// </summary>
        public void Set8960FloFloatVoltage(float value)
        {
            _8960Controller.Set8960FloFloatVoltage(value);
        }

        /// <summary>
        /// The Fla maximum current is forwarded as received. No cross-check against the Fla C
        /// current set further down happens here.
        /// </summary>
        public void Set8960FlaMaxCurrent(float value)
        {
            _8960Controller.Set8960FlaMaxCurrent(value);
        }

        public void Set8960FlaGassingVoltage(float value)
        {
            _8960Controller.Set8960FlaGassingVoltage(value);
        }

        public void Set8960FlaCCurrent(float value)
        {
            _8960Controller.Set8960FlaCCurrent(value);
        }

        public void Set8960FlaFloatVoltage(float value)
        {
            _8960Controller.Set8960FlaFloatVoltage(value);
        }

        /// <summary>
        /// The Cv current, cutoff voltage and TCO values are stored through three independent
        /// calls. The order in which a caller sends them is not enforced here.
        /// </summary>
        public void Set8960CvCurrent(float value)
        {
            _8960Controller.Set8960CvCurrent(value);
        }

        public void Set8960CvCutoffVoltage(float value)
        {
            _8960Controller.Set8960CvCutoffVoltage(value);
        }

        public void Set8960CvTCO(float value)
        {
            _8960Controller.Set8960CvTCO(value);
        }

        /// <summary>
        /// The Tc time limit arrives as a float, like the other Tc values.
        /// </summary>
        public void Set8960TcCurrent(float value)
        {
            _8960Controller.Set8960TcCurrent(value);
        }

        public void Set8960TcTimeLimit(float value)
        {
           _8960Controller.Set8960TcTimeLimit(value);
        }

        public void Set8960TcTCO(float value)
        {
            _8960Controller.Set8960TcTCO(value);
        }

        /// <summary>
        /// The DV group has three setters (current, dV, TCO). Each is forwarded on its own.
        /// </summary>
        public void Set8960DVCurrent(float value)
        {
            _8960Controller.Set8960DVCurrent(value);
        }

        public void Set8960DVdV(float value)
        {
            _8960Controller.Set8960DVdV(value);
        }

        public void Set8960DVTCO(float value)
        {
            _8960Controller.Set8960DVTCO(value);
        }

        /// <summary>
        /// The DT group mirrors the DV group with current, dT and TCO setters.
        /// </summary>
        public void Set8960DTCurrent(float value)
        {
            _8960Controller.Set8960DTCurrent(value);
        }

        public void Set8960DTdT(float value)
        {
            _8960Controller.Set8960DTdT(value);
        }

        public void Set8960DTTCO(float value)
        {
            _8960Controller.Set8960DTTCO(value);
        }

        /// <summary>
        /// The Tsc values come as separate stage setters: current 1 with dT1, current 2 with
        /// duration 2, and current 3. Each stage value is forwarded independently.
        /// </summary>
        public void Set8960TscTCO(float value)
        {
            _8960Controller.Set8960TscTCO(value);
        }

        public void Set8960TscCurrent1(float value)
        {
            _8960Controller.Set8960TscCurrent1(value);
        }

        public void Set8960TscdT1(float value)
        {
            _8960Controller.Set8960TscdT1(value);
        }

        public void Set8960TscCurrent2(float value)
        {
            _8960Controller.Set8960TscCurrent2(value);
        }

        public void Set8960TscDuration2(float value)
        {
            _8960Controller.Set8960TscDuration2(value);
        }

        public void Set8960TscCurrent3(float value)
        {
            _8960Controller.Set8960TscCurrent3(value);
        }

        /// <summary>
        /// The three Dis values (current, duration, cutoff voltage) are plain float forwards.
        /// </summary>
        public void Set8960DisCurrent(float value)
        {
            _8960Controller.Set8960DisCurrent(value);
        }

        public void Set8960DisDuration(float value)
        {
            _8960Controller.Set8960DisDuration(value);
        }

        public void Set8960DisCutoffVoltage(float value)
        {
            _8960Controller.Set8960DisCutoffVoltage(value);
        }

        /// <summary>
        /// The torque value for two-quadrant operation goes through unchanged.
        /// </summary>
        public void Set8960TqTorque2Quad(float value)
        {
            _8960Controller.Set8960TqTorque2Quad(value);
        }

        /// <summary>
        /// Clockwise and counter-clockwise values are set by separate calls here and in the CS and
        /// CT variants below. Setting one direction does not touch the other in this method.
        /// </summary>
        public void Set8960SpPrimeMoverCW(float value)
        {
            _8960Controller.Set8960SpPrimeMoverCW(value);
        }

        public void Set8960SpPrimeMoverCCW(float value)
        {
            _8960Controller.Set8960SpPrimeMoverCCW(value);
        }

        public void Set8960SpCSPrimeMoverCW(float value)
        {
            _8960Controller.Set8960SpCSPrimeMoverCW(value);
        }

        public void Set8960SpCSPrimeMoverCCW(float value)
        {
            _8960Controller.Set8960SpCSPrimeMoverCCW(value);
        }

        /// <summary>
        /// The four-quadrant speed value is forwarded as a single float.
        /// </summary>
        public void Set8960SpSpeed4Quad(float value)
        {
            _8960Controller.Set8960SpSpeed4Quad(value);
        }

        public void Set8960TqCTPrimeMoverCW(float value)
        {
            _8960Controller.Set8960TqCTPrimeMoverCW(value);
        }

        public void Set8960TqCTPrimeMoverCCW(float value)
        {
            _8960Controller.Set8960TqCTPrimeMoverCCW(value);
        }

        /// <summary>
        /// The inertia value for the Ml setting is forwarded unchanged.
        /// </summary>
        public void Set8960MlInertia(float value)
        {
            _8960Controller.Set8960MlInertia(value);
        }

        /// <summary>
        /// Hands on the float[,] reference itself. This method checks neither null nor the array's
        /// dimensions.
        /// </summary>
        public void Set8960MlTNCurve(float[,] value)
        {
            _8960Controller.Set8960MlTNCurve(value);
        }

        public void Set8960SsStartSpeed(float value)
        {
            _8960Controller.Set8960SsStartSpeed(value);
        }

        public void Set8960SsFinishSpeed(float value)
        {
            _8960Controller.Set8960SsFinishSpeed(value);
        }

        /// <summary>
        /// The step number is typed float, not int, and is forwarded without rounding here. The
        /// same holds for the Ts step number below.
        /// </summary>
        public void Set8960SsStepNumber(float value)
        {
            _8960Controller.Set8960SsStepNumber(value);
        }

        public void Set8960SsStepTime(float value)
        {
            _8960Controller.Set8960SsStepTime(value);
        }

        /// <summary>
        /// The Ts setters repeat the Ss pattern for torque: start, finish, step number and step
        /// time.
        /// </summary>
        public void Set8960TsStartTorque(float value)
        {
            _8960Controller.Set8960TsStartTorque(value);
        }

        public void Set8960TsFinishTorque(float value)
        {
            _8960Controller.Set8960TsFinishTorque(value);
        }

        public void Set8960TsStepNumber(float value)
        {
            _8960Controller.Set8960TsStepNumber(value);
        }

        public void Set8960TsStepTime(float value)
        {
            _8960Controller.Set8960TsStepTime(value);
        }

        /// <summary>
        /// The wind turbine type is an LVEms8960 enum, passed through without mapping.
        /// </summary>
        public void Set8960WtType(LVEms8960.WindTurbineType value)
        {
            _8960Controller.Set8960WtType(value);
        }

        public void Set8960WtWindSpeed(float value)
        {
            _8960Controller.Set8960WtWindSpeed(value);
        }

        public void Set8960WtAirDensity(float value)
        {
            _8960Controller.Set8960WtAirDensity(value);
        }

        /// <summary>
        /// The Wt inertia is a separate value from the Ml and Ht inertias, each with its own
        /// controller method.
        /// </summary>
        public void Set8960WtInertia(float value)
        {
            _8960Controller.Set8960WtInertia(value);
        }

        public void Set8960WtGearRatio(float value)
        {
            _8960Controller.Set8960WtGearRatio(value);
        }

        /// <summary>
        /// The Spe series and parallel counts and the irradiance take int. None of them is checked
        /// for zero or negative values at this layer.
        /// </summary>
        public void Set8960SpeNbrInSeries(int value)
        {
            _8960Controller.Set8960SpeNbrInSeries(value);
        }

        public void Set8960SpeNbrInParallel(int value)
        {
            _8960Controller.Set8960SpeNbrInParallel(value);
        }

        public void Set8960SpeIrradiance(int value)
        {
            _8960Controller.Set8960SpeIrradiance(value);
        }

        public void StartInFirmware(LVEms8960.Power powerState)
        {
            // The requested power state goes straight to the controller's StartInFirmware method.
            _8960Controller.StartInFirmware(powerState);
        }

        /// <summary>
        /// Refreshes the 8960 device status.
        /// </summary>
        public void Refresh8960()
        {
            _8960Controller.Refresh8960();
        }

        /// <summary>
        /// Initializes the 8960 device.
        /// </summary>
        public void Init8960()
        {
            _8960Controller.Init8960();
        }

        /// <summary>
        /// Polls the 8960 device.
        /// </summary>
        public void Poll8960()
        {
            _8960Controller.Poll8960();
        }

        /// <summary>
        /// Sets the 8960 load switch.
        /// </summary>
        /// <param name="value"></param>
        public void Set8960LoadSwitch(bool value)
        {
            // Unlike the other 8960 forwarders that call a method, this one calls SetLoadSwitch,
            // without the 8960 prefix in the target name.
            _8960Controller.SetLoadSwitch(value);
        }

        public void Set8960FrictionLookup(int[]table)
        {
            // The int[] table reference is passed as is. Length and null are not checked here.
            _8960Controller.Set8960FrictionLookup(table);
        }

        public void Set8960FrictionCalibrationMode()
        {
            // The four friction commands here take no arguments. This class imposes no order among
            // entering calibration mode, cancelling it, copying defaults and overwriting the
            // table, so any required order is left to the caller and _8960Controller.
            _8960Controller.Set8960FrictionCalibrationMode();
        }

        public void Set8960CancelFrictionCalibrationMode()
        {
            _8960Controller.Set8960CancelFrictionCalibrationMode();
        }

        public void Set8960CopyDefaultFriction()
        {
            _8960Controller.Set8960CopyDefaultFriction();
        }

        public void Set8960OverwriteFrictionLUT()
        {
            _8960Controller.Set8960OverwriteFrictionLUT();
        }

        /// <summary>
        /// The hydraulic turbine type is an LVEms8960 enum, forwarded unchanged.
        /// </summary>
        public void Set8960HtType(LVEms8960.HydraulicTurbineType value)
        {
            _8960Controller.Set8960HtType(value);
        }

        /// <summary>
        /// The maximum vane speed and the vane speed are separate calls. This method does not
        /// compare them.
        /// </summary>
        public void Set8960HtVaneSpeedMax(float value)
        {
            _8960Controller.Set8960HtVaneSpeedMax(value);
        }

        public void Set8960HtVaneSpeed(float value)
        {
            _8960Controller.Set8960HtVaneSpeed(value);
        }

        public void Set8960HtInertia(float value)
        {
            _8960Controller.Set8960HtInertia(value);
        }

        /// <summary>
        /// Each Bi value, from mass through rider power, is a separate float forward. A full Bi
        /// setup therefore takes one call per value.
        /// </summary>
        public void Set8960BiMass(float value)
        {
            _8960Controller.Set8960BiMass(value);
        }

        public void Set8960BiWheelDiam(float value)
        {
            _8960Controller.Set8960BiWheelDiam(value);
        }

        public void Set8960BiCoeffRoll(float value)
        {
            _8960Controller.Set8960BiCoeffRoll(value);
        }

        public void Set8960BiGearRatio(float value)
        {
            _8960Controller.Set8960BiGearRatio(value);
        }

        public void Set8960BiArea(float value)
        {
            _8960Controller.Set8960BiArea(value);
        }

        public void Set8960BiDrag(float value)
        {
            _8960Controller.Set8960BiDrag(value);
        }

        public void Set8960BiAirDensity(float value)
        {
            _8960Controller.Set8960BiAirDensity(value);
        }

        public void Set8960BiWindSpeed(float value)
        {
            _8960Controller.Set8960BiWindSpeed(value);
        }

        public void Set8960BiRoadGrade(float value)
        {
            _8960Controller.Set8960BiRoadGrade(value);
        }

        public void Set8960BiPowerRider(float value)
        {
            _8960Controller.Set8960BiPowerRider(value);
        }

        public float Get8960VanePosition()
        {
            // Reads the VanePosition property on every call, so the value is whatever
            // _8960Controller holds at that moment.
            return _8960Controller.VanePosition;
        }

        public void Set8960LanguageAndUnits(byte language, byte units, byte analogOutputN)
        {
            // The language, units and analog output values are bytes whose meaning belongs to
            // _8960Controller. They are forwarded without checks.
            _8960Controller.Set8960LanguageAndUnits(language, units, analogOutputN);
        }

        public void Get8960LangAndUnits(ref byte language, ref byte units, ref byte nScale)
        {
            // The three arguments are passed on by ref, so the controller sees the caller's
            // incoming values, and whatever it writes ends up in the caller's variables.
            _8960Controller.Get8960LangAndUnits(ref language, ref units, ref nScale);
        }
        #endregion

        #region 8540

        /// <summary>
        /// LV8540Controller.
        /// independent
        /// </summary>
        /// <param name="value"></param>
        public void Set8540Function(LVEms8540.Function value)
        {
            // The LVEms8540.Function value goes through to _8540Controller unchanged.
            _8540Controller.Set8540Function(value);
        }

        /// <summary>
        /// LV8540Controller.
        /// Starts or stops the dc machine.
        /// </summary>
        /// <param name="value"></param>
        public void Set8540StartStop(LVEms8540.Power value)
        {
            // Takes an LVEms8540.Power value rather than a bool, and forwards it as is.
            _8540Controller.Set8540StartStop(value);
        }

        /// <summary>
        /// LV8540Controller.
        /// </summary>
        /// <param name="value"></param>
        public void Set8540Speed(float value)
        {
            // The speed value is not range-checked here. The same holds for the torque value
            // below.
            _8540Controller.Set8540Speed(value);
        }

        /// <summary>
        /// LV8540Controller.
        /// independent
        /// </summary>
        /// <param name="value"></param>
        public void Set8540Torque(float value)
        {
            _8540Controller.Set8540Torque(value);
        }

        /// <summary>
        /// LV8540Controller.
        /// refresh the device status.independent
        /// </summary>
        public void Refresh8540()
        {
            // Takes no arguments and returns nothing; it only triggers the 8540 controller's
            // refresh.
            _8540Controller.Refresh8540();
        }
       
        #endregion 

        #region Metering Methods

        /// <summary>
        /// LVEmsCtrl.
        /// Get the metering parameter and validation. independent
        /// </summary>
        /// <returns></returns>
        public LVEmsGlobal.ErrorType SetStartMeteringAcq(bool validation)
        {

            // Every device check below returns as soon as it gets anything other than NoError. So
            // error is still NoError whenever execution reaches the sample-count test.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;

            // Powered devices are validated in a fixed order: chopper, PMSM, thyristor, PWM
            // rectifier, synchroscope, home energy, STATCOM, SVC, generator. The first failing
            // device ends the call and later devices go unchecked. The power query runs even when
            // validation is false.
            if (chopperController.GetChopperPower())
            {
                // With validation false, none of the per-device checks run, and only the
                // sample-count test can refuse the start.
                if (validation)
                {

                    error = ValidateMeteringInputForChopper();
                    if (error != LVEmsGlobal.ErrorType.NoError)

                        return error;
                }
            }
            // The PMSM inputs are validated only while pmsmController reports power on.
            if (pmsmController.GetPmsmPower())
            {
                if (validation)
                {

                    error = ValidateMeteringInputForPmsm();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }
            }
            // The thyristor inputs are validated under the same power condition.
            if (thyristorController.GetThyristorPower())
            {
                if (validation)
                {

                    error = ValidateMeteringInputForThyristor();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }

            }

            // The PWM rectifier check is reached only if every earlier powered device passed.
            if (pwmRectifierController.GetPwmRectifierPower())
            {
                if (validation)
                {

                    error = ValidateMeteringInputForPwmRectifier();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }

            }

            // The synchroscope validation follows the same power-then-flag gating.
            if (synchroscopeController.GetSynchroscopePower())
            {
                if (validation)
                {
                    error = ValidateMeteringInputForSynchroscope();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }
                
            }

            // The home energy validation runs only when both the power query and the validation
            // flag are true.
            if (homeEnergyController.GetHomeEnergyPower())
            {
                if (validation)
                {

                    error = ValidateMeteringInputForHomeEnergy();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
                }

            }
            // The STATCOM inputs are validated only while statComController reports power on.
            if (statComController.GetStatComPower())
            {
                if (validation)
                {

                    error = ValidateMeteringInputForStatCom();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }

            }

            // The SVC check is the last one gated by a power query.
            if (svcController.GetSvcPower())
            {
                if(validation)
                {
                    error = ValidateMeteringInputForSvc();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }
                

            }
            
            // The generator is tested through its GeneratorCtrlOpened property rather than a power
            // query like the other devices.
            if (generatorController.GeneratorCtrlOpened)
            {
                if(validation)
                {
                    error = ValidateMeteringInputForGenerator();
                    if (error != LVEmsGlobal.ErrorType.NoError)
                        return error;
                }

            }

            //The number of value pairs(V and I) requested by the user is not allowed to
            //exceed the buffer size (currently 16384).
            int nbrOfSamples = meteringController.GetNbSamplePerInput();
            // The total is samples per input times the input count. For example, 4 inputs at 5000
            // samples each gives 20000, which exceeds 16384, so the start is refused.
            int totalNbrOfSamples = nbrOfSamples * meteringController.NbInput;

            if (totalNbrOfSamples > 16384)
            {
                // The exceeds-max error takes priority: when it is set, the too-low test in the
                // else branch is not evaluated.
                error = LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_EXCEEDS_MAX;
            }

            else if ( (totalNbrOfSamples * 2 <= 16384)
                    && (nbrOfSamples < 2048))
            {
                // A request is too low only when both conditions hold: doubling the total still
                // fits (total at most 8192), and each input asks for fewer than 2048 samples. 4 ×
                // 1000 = 4000 is refused. 4 × 3000 = 12000 doubles past 16384 and passes. 2 × 2048
                // passes because 2048 is not below 2048. 1 × 9000 passes.
                error = LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_TOO_LOW;
            }
            // Only a clean result starts acquisition. A refused request never reaches
            // meteringController's start method.
            if (error == LVEmsGlobal.ErrorType.NoError)
            {
                 // Always passes true, whatever the validation flag was.
                 meteringController.SetStartMeteringAcq(true);
            }

           


            // Returns NoError after a successful start, otherwise the first device or sample-count
            // error found.
            return error;
        }

        /// <summary>
        /// LVEmsCtrl/LVMeater.
        /// SetMaterInputs independent
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="inputs"></param>
        public void SetMeteringInputs(int meter, ArrayList inputs)
        {
            //The unit voltage is Volt
            meteringController.SetMeteringInputs(meter, inputs);
        }

        /// <summary>
        /// LVEmsCtrl/LVMeater .
        /// SetAIInputRange independent
        /// </summary>
        /// <param name="index"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetAIInputRange(int index, float min, float max)
        {
            // Input ranges go to dataReceiver, not meteringController, although this method sits
            // with the metering methods. min and max are forwarded without checking that min is
            // below max.
            dataReceiver.SetAIInputRange(index, min, max);
        }
        
        public void SetNbSamplePerInput(int nb)
        {
            // Writes the NbSamplePerInput property. The getter below and SetStartMeteringAcq read
            // the count back through GetNbSamplePerInput().
            meteringController.NbSamplePerInput = nb;
        }

        public int GetNbSamplePerInput()
        {
            // This is the same value that SetStartMeteringAcq multiplies by NbInput for its 16384
            // buffer check.
            return meteringController.GetNbSamplePerInput();
        }

        /// <summary>
        /// LVEmsCtrl/LVMeater.
        /// -SetSampleFrequency  independent
        /// </summary>
        /// <param name="freq"></param>
        public void SetSampleFrequency(float freq)
        {
            // The sample frequency is stored and read back through the same SampleFreq property on
            // meteringController.
            meteringController.SampleFreq = freq;
        }

        /// <summary>
        /// LVEmsCtrl/LVMeater.
        /// independent
        /// GetSampleFrequency
        /// </summary>
        /// <returns></returns>
        public float GetSampleFrequency()
        {
            // Reads the current SampleFreq on each call. Nothing is cached here.
            return meteringController.SampleFreq;
        }

        /// <summary>
        /// LVEmsCtrl/LVMeater.
        /// independent.
        /// SetNbCycles
        /// </summary>
        /// <param name="cycles"></param>
        public void SetNbCycles(int cycles)
        {
            // Unlike the series compensation version, the metering cycle count is set through a
            // method call, not a property.
            meteringController.SetNbCycles(cycles);
        }
        #endregion

        #region Harmonic  Methods

        public float GetFundamentalFreq()
        {
            // Returns whatever harmonicController currently reports as the fundamental frequency.
            return harmonicController.GetFundamentalFreq();
        }

        public void SetHarmonicInput(int input)
        {
            // The harmonic input is chosen by an int index, forwarded without range checking.
            harmonicController.SetHarmonicInput(input);
        }

        public void SetFundamentalFreq(float freq)
        {
            // The fundamental frequency value is forwarded unchanged.
            harmonicController.SetFundamentalFreq(freq);
        }

        /// <summary>
        /// LVEmsCtrl/LVHarmonic.
        /// Validates the harmonic inputs and starts the harmonic acquisition.
        /// </summary>
        /// <returns></returns>
        public LVEmsGlobal.ErrorType SetStartHarmonicAcq(bool value)
        {
            // As in metering, error can only still be NoError when the final start call is
            // reached, because every failed check returns early.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;

            // The device order matches SetStartMeteringAcq. Here, though, each powered device is
            // always validated: the bool parameter does not gate the checks. It only goes to
            // harmonicController after all checks pass, so a call with false faces the same
            // checks.
            if (chopperController.GetChopperPower())
            {
                error = ValidateHarmonicInputForChopper();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }
            // The PMSM harmonic validation runs whenever pmsmController reports power on.
            if (pmsmController.GetPmsmPower())
            {
                error = ValidateHarmonicInputForPmsm();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // The thyristor harmonic check follows the same pattern.
            if (thyristorController.GetThyristorPower())
            {
                error = ValidateHarmonicInputForThyristor();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

			// The PWM rectifier is validated next, still before any start reaches
			// harmonicController.
			if (pwmRectifierController.GetPwmRectifierPower())
			{
                error = ValidateHarmonicInputForPwmRectifier();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // The synchroscope check uses its own harmonic-specific validation.
            if (synchroscopeController.GetSynchroscopePower())
            {
                error = ValidateHarmonicInputForSynchroscope();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // The home energy check runs next when powered.
            if (homeEnergyController.GetHomeEnergyPower())
            {
                error = ValidateHarmonicInputForHomeEnergy();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // The STATCOM harmonic check runs when statComController reports power on.
            if (statComController.GetStatComPower())
            {
                error = ValidateHarmonicInputForStatCom();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // The SVC check is the last one gated by a power query.
            if (svcController.GetSvcPower())
            {
                error = ValidateHarmonicInputForSvc();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;
            }

            // As in metering, the generator check depends on GeneratorCtrlOpened rather than a
            // power query.
            if (generatorController.GeneratorCtrlOpened)
            {
                error = ValidateHarmonicInputForGenerator();
                if (error != LVEmsGlobal.ErrorType.NoError)
                    return error;   
            }
            // No sample-count limit applies to harmonic acquisition. Reaching this line means
            // every powered device passed.
            harmonicController.SetStartHarmonicAcq(value);
            // Always NoError at this point, since each failure already returned.
            return error;
        }

        public void SetFundamentalFreqType(int type)
        {
            // The fundamental frequency type is a plain int, so its meaning is defined by
            // harmonicController.
            harmonicController.SetFundamentalFreqType(type);
        }
        #endregion

        #region Series Compensation  Methods

        /// <summary>
        /// LVEmsCtrl/LVSeriesCompensation. 
        /// -SetSCAcq method   independent
        /// </summary>
        /// <returns></returns>
        public LVEmsGlobal.ErrorType SetStartSCAcq(bool value)
        {
            // Unlike metering and harmonic start, series compensation runs no per-device
            // validation. Only the sample-count test can refuse it.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;

            //The number of value pairs(V and I) requested by the user is not allowed to
            //exceed the buffer size (currently 16384).
            int nbrOfSamples = seriesCompensationController.NbSamplePerInput;
            // The counts come from seriesCompensationController's properties, with the same
            // thresholds as metering. For example, 3 inputs × 6000 = 18000 exceeds 16384.
            int totalNbrOfSamples = nbrOfSamples * seriesCompensationController.NbInput;

            if (totalNbrOfSamples > 16384)
            {
                // The same error codes as metering are reused here, so a caller cannot tell from
                // the code alone which acquisition produced it.
                error = LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_EXCEEDS_MAX;
            }

            else if ((totalNbrOfSamples * 2 <= 16384)
                    && (nbrOfSamples < 2048))
            {
                // Example: 2 inputs × 1500 = 3000 doubles to 6000, which is at most 16384, and
                // 1500 < 2048, so the request is too low.
                error = LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_TOO_LOW;
            }
            if (error == LVEmsGlobal.ErrorType.NoError)
            {
                // The caller's value is forwarded only when the counts pass. With a failing
                // configuration, neither true nor false reaches seriesCompensationController.
                seriesCompensationController.SetStartSCAcq(value);
            }




            // Returns NoError after forwarding, otherwise the sample-count error.
            return error;
        }

        /// <summary>
        /// Inputs arrive as a non-generic ArrayList, so element types are not checked at compile
        /// time. The list goes on for the given meter index.
        /// </summary>
        public void SetSCInputs(int meter, ArrayList inputs)
        {   
            //The unit voltage is Volt
            seriesCompensationController.SetSCInputs(meter, inputs);
        }
        
        /// <summary>
        /// LVEmsCtrl / LVSeriesCompensation
        /// -SetSCNbSamplePerInput  independant
        /// </summary>
        /// <param name="nb"></param>
        public void SetSCNbSamplePerInput(int nb)
        {
            // This count is the NbSamplePerInput read by SetStartSCAcq for its buffer check.
            seriesCompensationController.NbSamplePerInput = nb;
        }

        /// <summary>
        /// LVEmsCtrl/LVSeriesCompensation.
        /// -GetSCNbSamplePerInput  independent
        /// </summary>
        /// <returns></returns>
        public int GetSCNbSamplePerInput()
        {
            // Reads the property directly; there is no Get method counterpart here as in metering.
            return seriesCompensationController.NbSamplePerInput;
        }
        
        /// <summary>
        /// LVEmsCtrl/LVSeriesCompensation.
        /// -SetSCSampleFrequency independent
        /// </summary>
        /// <param name="freq"></param>
        public void SetSCSampleFrequency(float freq)
        {
            // The SC sample frequency is kept separate from the metering SampleFreq, on
            // seriesCompensationController.
            seriesCompensationController.SampleFreq = freq;
        }
        
        /// <summary>
        /// LVEmsCtrl/LVSeriesCompensation.
        /// -GetSCSampleFrequency independent
        /// </summary>
        /// <returns></returns>
        public float GetSCSampleFrequency()
        {  
            // Reads the stored SampleFreq from seriesCompensationController.
            return seriesCompensationController.SampleFreq;
        }
        
        /// <summary>
        /// LVEmsCtrl/LVSeriesCompensation.
        ///  -SetSCNbCycles independent
        /// </summary>
        /// <param name="cycles"></param>
        public void SetSCNbCycles(int cycles)
        {
            // Written to the NbCycles property, whereas metering's SetNbCycles calls a method.
            seriesCompensationController.NbCycles = cycles;
        }



        #endregion
        #region Stat Com Methods

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="statComType"></param>
        public void SetStatComType(LVEmsStatCom.FunctionType statComType)
        {
            // The STATCOM function type is an LVEmsStatCom enum, passed on unchanged.
            statComController.SetStatComType(statComType);
        }

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        ///  power on /off the static VAR controller.
        /// </summary>
        /// <param name="power"></param>
        public void SetStatComPower(bool power)
        {
            // SetStartMeteringAcq and SetStartHarmonicAcq decide whether to run the STATCOM
            // validations from statComController.GetStatComPower. The power state therefore
            // affects acquisition start.
            statComController.SetStatComPower(power);
        }

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="ctrlMode"></param>
        public void SetStatComControlMode(LVEmsStatCom.CtrlMode ctrlMode)
        {
            // The control mode is an LVEmsStatCom enum, forwarded as given.
            statComController.SetStatComControlMode(ctrlMode);
        }

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="vdcRefCommand"></param>
        public void SetStatComVdcRefCommand(float vdcRefCommand)
        {
            // The DC and AC reference commands are separate floats, each with its own controller
            // call.
            statComController.SetStatComVdcRefCommand(vdcRefCommand);
        }
        

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="vacRefCommand"></param>
        public void SetStatComVacRefCommand(float vacRefCommand)
        {
            statComController.SetStatComVacRefCommand(vacRefCommand);
        }
        

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="phaseAjuster"></param>
        public void SetStatComPhaseAjuster(int phaseAjuster)
        {
            // The phase value is an int, unlike the float gains and references around it.
            statComController.SetStatComPhaseAjuster(phaseAjuster);
        }
        

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="activeCurrentKp"></param>
        public void SetStatComActiveCurrentKp(float activeCurrentKp)
        {
            // The active-current Kp and Ki are forwarded separately, like the reactive-current
            // pair below.
            statComController.SetStatComActiveCurrentKp(activeCurrentKp);
        }

        

        /// <summary>
        /// sent to LVStatComController.
        /// independent.
        /// </summary>
        /// <param name="activeCurrentKi"></param>
        public void SetStatComActiveCurrentKi(float activeCurrentKi)
        {
            statComController.SetStatComActiveCurrentKi(activeCurrentKi);
        }
        

        /// <summary>
        /// The reactive-current values are forwarded unchanged.
        /// </summary>
        public void SetStatComReactiveCurrentKp(float reactiveCurrentKp)
        {
            statComController.SetStatComReactiveCurrentKp(reactiveCurrentKp);
        }
        

        public void SetStatComReactiveCurrentKi(float reactiveCurrentKi)
        {
            statComController.SetStatComReactiveCurrentKi(reactiveCurrentKi);
        }

        /// <summary>
        /// The DC bus voltage gains are distinct from the AC bus voltage gains below.
        /// </summary>
        public void SetStatComDCBusVoltageKp(float value)
        {
            statComController.SetStatComDCBusVoltageKp(value);
        }
        
        public void SetStatComDCBusVoltageKi(float value)
        {
            statComController.SetStatComDCBusVoltageKi(value);
        }
        
        /// <summary>
        /// The AC bus voltage gain pair completes the eight STATCOM tuning values.
        /// </summary>
        public void SetStatComACBusVoltageKp(float value)
        {
            statComController.SetStatComACBusVoltageKp(value);
        }
        
        public void SetStatComACBusVoltageKi(float value)
        {
            statComController.SetStatComACBusVoltageKi(value);
        }

        /// <summary>
        /// sent to LVStatComController.
        /// </summary>
        public void RefreshStatCom()
        {
            // Takes no arguments and returns nothing; it only triggers statComController's
            // refresh.
            statComController.RefreshStatCom();
        }
        #endregion

        #region Pmsm methods

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="pmsmType"></param>
        public void SetPmsmType(LVEmsPmsm.FunctionType pmsmType)
        {
            // The PMSM function type is an LVEmsPmsm enum, passed through.
            pmsmController.SetPmsmType(pmsmType);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="frequency"></param>
        public void SetPmsmSwitchingFrequency(float frequency)
        {
            // The switching frequency and the output frequency below are separate floats with
            // separate calls.
            pmsmController.SetPmsmSwitchingFrequency(frequency);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="dutyCycle"></param>
        public void SetPmsmDutyCycle(float dutyCycle)
        {
            pmsmController.SetPmsmDutyCycle(dutyCycle);
        }
        
        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="frequency"></param>
        public void SetPmsmFrequency(float frequency)
        {
            pmsmController.SetPmsmFrequency(frequency);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="voltage"></param>
        public void SetPmsmKneeVoltage(float voltage)
        {
            // The knee voltage and knee frequency are set independently. Nothing here keeps them
            // consistent with each other.
            pmsmController.SetPmsmKneeVoltage(voltage);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="frequency"></param>
        public void SetPmsmKneeFrequency(float frequency)
        {
            pmsmController.SetPmsmKneeFrequency(frequency);
        }
        
        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="voltage"></param>
        public void SetPmsmBoostVoltage(float voltage)
        {
            pmsmController.SetPmsmBoostVoltage(voltage);
        }

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="modulationType"></param>
        public void SetPmsmModulationType(LVEmsPmsm.ModulationTypeEnum modulationType)
        {
            // The modulation type is an LVEmsPmsm enum, forwarded as given.
            pmsmController.SetPmsmModulationType(modulationType);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch1P"></param>
        public void SetPmsmOutput1P(LVEmsPmsm.QState ch1P)
        {
            // Each of the six outputs (1P, 1N, 2P, 2N, 3P, 3N) gets its own QState call. This
            // class does not check P and N states of a channel against each other.
            pmsmController.SetPmsmOutput1P(ch1P);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch1N"></param>
        public void SetPmsmOutput1N(LVEmsPmsm.QState ch1N)
        {
            pmsmController.SetPmsmOutput1N(ch1N);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch2P"></param>
        public void SetPmsmOutput2P(LVEmsPmsm.QState ch2P)
        {
            pmsmController.SetPmsmOutput2P(ch2P);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch2N"></param>
        public void SetPmsmOutput2N(LVEmsPmsm.QState ch2N)
        {
            pmsmController.SetPmsmOutput2N(ch2N);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch3P"></param>
        public void SetPmsmOutput3P(LVEmsPmsm.QState ch3P)
        {
            pmsmController.SetPmsmOutput3P(ch3P);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ch3N"></param>
        public void SetPmsmOutput3N(LVEmsPmsm.QState ch3N)
        {
            pmsmController.SetPmsmOutput3N(ch3N);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="power"></param>
        public void SetPmsmPower(bool power)
        {
            // The acquisition start methods call pmsmController.GetPmsmPower to decide whether to
            // validate PMSM inputs, so this setting affects acquisition start.
            pmsmController.SetPmsmPower(power);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ramp"></param>
        public void SetPmsmAccelerationRamp(float ramp)
        {
            // The acceleration and deceleration ramps are independent floats.
            pmsmController.SetPmsmAccelerationRamp(ramp);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="ramp"></param>
        public void SetPmsmDecelerationRamp(float ramp)
        {
            pmsmController.SetPmsmDecelerationRamp(ramp);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmControlMode(LVEmsPmsm.ControlModeEnum value)
        {
            // The control mode, phase sequence, MPP tracker and command input each take their own
            // LVEmsPmsm enum.
            pmsmController.SetPmsmControlMode(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmPhaseSequence(LVEmsPmsm.PhaseSequenceEnum value)
        {
            pmsmController.SetPmsmPhaseSequence(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmMPPTracker(LVEmsPmsm.MPPTrackerEnum value)
        {
            pmsmController.SetPmsmMPPTracker(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmCommandInput(LVEmsPmsm.CommandInputEnum value)
        {
            pmsmController.SetPmsmCommandInput(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmSpeedCommand(int value)
        {
            // The speed command is an int, while the related speed values below are floats.
            pmsmController.SetPmsmSpeedCommand(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmSpeedKp(float value)
        {
            pmsmController.SetPmsmSpeedKp(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmSpeedKi(float value)
        {
            pmsmController.SetPmsmSpeedKi(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmIq(float value)
        {
            // The Iq and Id values are set by separate calls.
            pmsmController.SetPmsmIq(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmId(float value)
        {
            pmsmController.SetPmsmId(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmFluxKp(float value)
        {
            // The Flux and Torque Kp and Ki values finish the PMSM tuning set, each forwarded on
            // its own.
            pmsmController.SetPmsmFluxKp(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmFluxKi(float value)
        {
            pmsmController.SetPmsmFluxKi(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmTorqueKp(float value)
        {
            pmsmController.SetPmsmTorqueKp(value);
        }
        

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        /// <param name="value"></param>
        public void SetPmsmTorqueKi(float value)
        {
            pmsmController.SetPmsmTorqueKi(value);
        }

        /// <summary>
        /// sent to LVPmsmController.
        /// </summary>
        public void RefreshPmsm()
        {
            // Takes no arguments and returns nothing; it only triggers pmsmController's refresh.
            pmsmController.RefreshPmsm();
        }
	#endregion

	#region Generator Control Methods

        public void SetGeneratorCtrlType(LVEmsGeneratorCtrl.FunctionType generatorCtrlType)
        {
            // The generator control type is an LVEmsGeneratorCtrl enum, passed on unchanged.
            generatorController.SetGeneratorCtrlType(generatorCtrlType);
        }

        public void SetGeneratorCtrlPower(bool power)
        {
            // The acquisition start methods test generatorController.GeneratorCtrlOpened, not a
            // generator power query, so they do not read this power value directly.
            generatorController.SetGeneratorCtrlPower(power);
        }

        public void SetGeneratorCtrlNominalVoltage(float nominalVoltage)
        {
            generatorController.SetGeneratorCtrlNominalVoltage(nominalVoltage);
        }

        /// <summary>
        /// The live bus and dead bus thresholds are separate floats. This class does not compare
        /// them.
        /// </summary>
        public void SetGeneratorCtrlLiveBusVoltageThreshold(float liveBusVoltageThreshold)
        {
            generatorController.SetGeneratorCtrlLiveBusVoltageThreshold(liveBusVoltageThreshold);
        }

        /// <summary>
        /// The voltage, frequency and phase differences each get their own call, with no range
        /// check here.
        /// </summary>
        public void SetGeneratorCtrlVoltageDifference(float voltageDifference)
        {
            generatorController.SetGeneratorCtrlVoltageDifference(voltageDifference);
        }

        public void SetGeneratorCtrlFrequencyDifference(float frequencyDifference)
        {
            generatorController.SetGeneratorCtrlFrequencyDifference(frequencyDifference);
        }
        
        public void SetGeneratorCtrlPhaseDifference(float phaseDifference)
        {
            generatorController.SetGeneratorCtrlPhaseDifference(phaseDifference);
        }

        /// <summary>
        /// The breaker operate time is forwarded as a float in whatever unit the controller uses.
        /// </summary>
        public void SetGeneratorCtrlCBOperateTime(float cbOperateTime)
        {
            generatorController.SetGeneratorCtrlCBOperateTime(cbOperateTime);
        }

        public void SetGeneratorCtrlRelayOutput(LVEmsGeneratorCtrl.RelayOutputEnum relayOutput)
        {
            // The relay output is an LVEmsGeneratorCtrl enum, forwarded as given.
            generatorController.SetGeneratorCtrlRelayOutput(relayOutput);
        }

        public void SetGeneratorCtrlDeadBusVoltageThreshold(float deadBusVoltageThreshold)
        {
            generatorController.SetGeneratorCtrlDeadBusVoltageThreshold(deadBusVoltageThreshold);
        }

        public void SetGeneratorCtrlDeadTime(float deadTime)
        {
            // The dead time is forwarded without a range check.
            generatorController.SetGeneratorCtrlDeadTime(deadTime);
        }

        public void SetGeneratorCtrlGeneratorVoltageCommand(float generatorVoltageCommand)
        {
            // The voltage command and the voltage droop below are separate values, each with its
            // own controller method.
            generatorController.SetGeneratorCtrlGeneratorVoltageCommand(generatorVoltageCommand);
        }

        public void SetGeneratorCtrlVoltageDroop(float voltageDroop)
        {
            // The last generator setter, like the others, returns nothing and adds no check before
            // forwarding.
            generatorController.SetGeneratorCtrlVoltageDroop(voltageDroop);
        }

	#endregion
    }
}
