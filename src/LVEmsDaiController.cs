/*
 * Acts as a single front end for the acquisition hardware: the constructor builds one shared data
 * receiver plus separate receivers for the 8960 and 8540 devices, then creates the panel
 * controllers and hands every one of them that shared receiver. Almost every public method
 * forwards its argument unchanged to one controller or receiver. A few methods write the same
 * setting to two places so both stay in step, as with the AC network and the encoder PPR. Starting
 * scope or phasor acquisition first runs an input check for each converter that is currently
 * powered, in a fixed order, and stops at the first error. Deriving from MarshalByRefObject lets
 * callers in another application domain use an instance by reference through .NET remoting.
 */
using System;

using RaltaLia.GarmeTec.LVEmsCommon;

using RaltaLia.Settings;
using RaltaLia.Acq;
using LV8540;

namespace RaltaLia.GarmeTec.Acq
{
  //***************************************************************
  //***************************************************************
    
  public partial class LVEmsDaiController : System.MarshalByRefObject,
                                    IEmsDaiController,
                                    IController, IBufferController
  {

    #region Constructors
    /// <summary>
    /// Order matters here: the three receivers are created first because every controller's
    /// constructor takes dataReceiver. The 8960 and 8540 controllers also take their own device
    /// receiver. The output controller is registered back into dataReceiver only after it exists.
    /// </summary>
    public LVEmsDaiController()
    {
      data8960Receiver = new LV8960Receiver();
      data8540Receiver = new LV8540Receiver();
      dataReceiver = new LVAcqEmsDaiDataReceiver();

      // Each controller gets the same dataReceiver instance, so they all read and write one shared
      // receiver object rather than private copies.
      scopeController = new LVScopeController(dataReceiver);
      phasorController = new LVPhasorController(dataReceiver);
      outputController = new LVOutputController(dataReceiver);
      chopperController = new LVChopperController(dataReceiver);
      homeEnergyController = new LVHomeEnergyController(this.dataReceiver);
      thyristorController = new LVThyristorController(this.dataReceiver);
      svcController = new LVSvcController(this.dataReceiver);
      // These two device controllers are the only ones that get a second receiver, which pairs the
      // shared data path with their own device receiver.
      _8960Controller = new LV8960Controller(dataReceiver, data8960Receiver);
      _8540Controller = new LV8540Controller(dataReceiver, data8540Receiver);
      meteringController = new LVMeteringController(dataReceiver);
      harmonicController = new LVHarmonicController(dataReceiver);
      pwmRectifierController = new LVPwmRectifierController(this.dataReceiver);
      seriesCompensationController = new LVSeriesCompensationController(this.dataReceiver);
      statComController = new LVStatComController(this.dataReceiver);
      pmsmController = new LVPmsmController(this.dataReceiver);
      generatorController = new LVGeneratorController(this.dataReceiver);
      synchroscopeController = new LVSynchroscopeController(this.dataReceiver);
      dfigController = new LVDfigController(this.dataReceiver);

      dataReceiver.SetOutputController(outputController);
    }
    #endregion

    #region LVEmsDaiController public methods

    #region 1. The General Panel

    #region 1.1. RealtimeData collection

    /// <summary>
    /// Passes the parameter index and signal straight to the shared receiver. The controller itself
    /// keeps no copy.
    /// </summary>
    public void SetSimulationParameter(int parameter, LVEmsSignal signal)
    {
      dataReceiver.SetSimulationParameter(parameter, signal);
    }

    #endregion 1.1

    #region 1.2. Control Relay

    /// <summary>
    /// The relay state goes to the 8960 device receiver, not to the shared dataReceiver.
    /// </summary>
    public void SetSourceLoadSwitch(int state)
    {
      data8960Receiver.SetSourceLoadSwitch(state);
    }

    public void SetEncoderValue(float value)
    {
      dataReceiver.SetEncoderValue(value);
    }

    /// <summary>
    /// The network is written to both the shared receiver and the 8960 receiver so they agree.
    /// GetACNetwork reads back only from dataReceiver, so a value set on the 8960 receiver by
    /// another path would not be reported.
    /// </summary>
    public void SetACNetwork(LVEmsGlobal.ACNetwork network)
    {
      this.dataReceiver.ACNetwork = network;
      this.data8960Receiver.ACNetwork = network;
    }

    /// <summary>
    /// Returns the value held by the shared receiver, which is the one written first by
    /// SetACNetwork.
    /// </summary>
    public LVEmsGlobal.ACNetwork GetACNetwork()
    {
      return this.dataReceiver.ACNetwork;
    }

    /// <summary>
    /// The 8540 COM port number is stored only on its device receiver, and is not checked here.
    /// </summary>
    public void SetPortCom8540(int value)
    {
      data8540Receiver.PortCom8540 = value;
    }

    /// <summary>
    /// The unit setting lives on the shared receiver. SetStartScopeAcq takes its own units argument
    /// and passes that to the scope controller instead of reading this property.
    /// </summary>
    public void SetUnits(int units)
    {
        dataReceiver.Units = units;
    }

    public int GetUnits()
    {
        return dataReceiver.Units;
    }
    #endregion 1.2

    #region 1.3. Global

    /// <summary>
    /// The PPR is stored in the receiver and also pushed to the output controller, so both work
    /// with the same encoder resolution. Setting it directly on only one of them would let them
    /// drift apart.
    /// </summary>
    public void SetEncoderPPR(LVEmsGlobal.EncoderEnum value)
    {
      dataReceiver.SetEncoderPPR(value);
      outputController.UpdateEncoderPPR(value);
    }

    /// <summary>
    /// Reads the PPR from the receiver, not from the output controller.
    /// </summary>
    public LVEmsGlobal.EncoderEnum GetEncoderPPR()
    {
      return dataReceiver.GetEncoderPPR();
    }

    #endregion 1.3

    #endregion 1

    #region 2. The Metering Panel
    #region 2.1. Amps Panel

    /// <summary>
    /// Before the scope starts, each converter that is powered is checked with its
    /// ValidateScopeInputFor method, in this order: chopper, PMSM, thyristor, PWM rectifier,
    /// synchroscope, home energy, StatCom, SVC, generator. For example, if the chopper and the SVC
    /// are both on, the chopper check passes and the SVC check fails, then the SVC error is
    /// returned and the scope controller is never called. If no converter is on, the call goes
    /// straight to the scope controller.
    /// </summary>
    public LVEmsGlobal.ErrorType SetStartScopeAcq(bool value, int units)
    {
      // This starts as NoError, so if every gate is false, only the scope controller's own result
      // decides the return value.
      LVEmsGlobal.ErrorType result = LVEmsGlobal.ErrorType.NoError;
      //Check the signal for the Chopper
      if (chopperController.GetChopperPower() == true)
      {
        result = ValidateScopeInputForChopper();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Pmsm
      if (pmsmController.GetPmsmPower() == true)
      {
        result = ValidateScopeInputForPmsm();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Thyristor
      if (thyristorController.GetThyristorPower() == true)
      {
        result = ValidateScopeInputForThyristor();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the PwmRectifier
      if (pwmRectifierController.GetPwmRectifierPower() == true)
      {
        result = ValidateScopeInputForPwmRectifier();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Synchroscope
      if (synchroscopeController.GetSynchroscopePower() == true)
      {
        result = ValidateScopeInputForSynchroscope();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the HomeEnergy
      if (homeEnergyController.GetHomeEnergyPower() == true)
      {
        result = ValidateScopeInputForHomeEnergy();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the StatCom
      if (statComController.GetStatComPower() == true)
      {
        result = ValidateScopeInputForStatCom();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Svc
      if (svcController.GetSvcPower() == true)
      {
        result = ValidateScopeInputForSvc();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Generator
      if (generatorController.GeneratorCtrlOpened == true)
      {
        result = ValidateScopeInputForGenerator();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
  
      // This is reached only when every applicable check returned NoError. The scope controller's
      // error code is handed back to the caller unchanged.
      result = scopeController.SetStartScopeAcq(value, units);

      return result;
    }

    /// <summary>
    /// Stops an acquisition in progress by delegating to the scope controller. It does not run any
    /// converter checks.
    /// </summary>
    public void InterruptScopeAcq()
    {
      scopeController.InterruptScopeAcq();
    }

    /// <summary>
    /// Selects which input feeds a scope channel. The channel and input numbers are passed through
    /// without range checks here.
    /// </summary>
    public void SetScopeChInput(int channelNo, int input)
    {
      scopeController.SetScopeChInput(channelNo, input);
    }

    /// <summary>
    /// The time base goes straight to the scope controller as a float.
    /// </summary>
    public void SetTimeBase(float timeBase)
    {
      scopeController.SetTimeBase(timeBase);
    }

    /// <summary>
    /// Turns scope peak detection on or off, with no side effects in this class.
    /// </summary>
    public void SetScopePeakDetect(bool peakDetect)
    {
      scopeController.SetScopePeakDetect(peakDetect);
    }

    /// <summary>
    /// The trigger type, source, external source, slope and delay setters below each forward a
    /// single value to the scope controller.
    /// </summary>
    public void SetScopeTrigType(int type)
    {
      scopeController.SetScopeTrigType(type);
    }

    public void SetScopeTrigSource(int source)
    {
      scopeController.SetScopeTrigSource(source);

    }

    public void SetScopeTrigSourceExt(int sourceExt)
    {
      scopeController.SetScopeTrigSourceExt(sourceExt);
    }

    /// <summary>
    /// The trigger level is converted with the receiver's conversion for the trigger source that is
    /// current at the time of this call. Both the raw and converted levels go to the scope
    /// controller. Set the trigger source before the level, because changing the source afterwards
    /// does not reconvert the stored level here.
    /// </summary>
    public void SetScopeTrigLevel(float level)
    {
      float convertedLevel = dataReceiver.GetConvertedValue(level, scopeController.GetTrigSource());

      scopeController.SetScopeTrigLevel(level, convertedLevel);
    }

    public void SetScopeTrigSlope(int slope)
    {
      scopeController.SetScopeTrigSlope(slope);

    }

    public void SetScopeTrigDelay(int delay)
    {
      scopeController.SetScopeTrigDelay(delay);

    }

    /// <summary>
    /// Scope filtration is forwarded as a flag.
    /// </summary>
    public void SetScopeFiltration(bool filtration)
    {
      scopeController.SetScopeFiltration(filtration);
    }

    #endregion 2.1

    #region 2.2. Phasor Panel

    /// <summary>
    /// This runs the same powered-converter gate and order as SetStartScopeAcq, using the
    /// ValidatePhasorInputFor methods, and returns the first error found.
    /// </summary>
    public LVEmsGlobal.ErrorType SetStartPhasorAcq(bool value)
    {
      LVEmsGlobal.ErrorType result = LVEmsGlobal.ErrorType.NoError;

      //Check the signal for the Chopper
      if (chopperController.GetChopperPower() == true)
      {
        result = ValidatePhasorInputForChopper();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Pmsm
      if (pmsmController.GetPmsmPower() == true)
      {
        result = ValidatePhasorInputForPmsm();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Thyristor
      if (thyristorController.GetThyristorPower() == true)
      {
        result = ValidatePhasorInputForThyristor();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the PwmRectifier
      if (pwmRectifierController.GetPwmRectifierPower() == true)
      {
        result = ValidatePhasorInputForPwmRectifier();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Synchroscope
      if (synchroscopeController.GetSynchroscopePower() == true)
      {
        result = ValidatePhasorInputForSynchroscope();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the HomeEnergy
      if (homeEnergyController.GetHomeEnergyPower() == true)
      {
        result = ValidatePhasorInputForHomeEnergy();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the StatCom
      if (statComController.GetStatComPower() == true)
      {
        result = ValidatePhasorInputForStatCom();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Svc
      if (svcController.GetSvcPower() == true)
      {
        result = ValidatePhasorInputForSvc();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }
      //Check the signal for the Generator
      if (generatorController.GeneratorCtrlOpened == true)
      {
        result = ValidatePhasorInputForGenerator();
        if (result != LVEmsGlobal.ErrorType.NoError)
          return result;
      }

      // Only reached after every check passed, so result is still NoError. Nothing from
      // SetStartPhasorAcq is passed back, which means the method returns NoError whenever the
      // checks pass.
      phasorController.SetStartPhasorAcq(value);

      return result;

    }

    /// <summary>
    /// Enables or disables one phasor input using the on/off state given.
    /// </summary>
    public void SetPhasorInput(int input, OnOffEnumFullText state)
    {
      phasorController.SetPhasorInput(input, state);
    }

    /// <summary>
    /// Sets which input the phasor display uses as its reference. The value is forwarded unchanged.
    /// </summary>
    public void SetPhasorRef(int input)
    {
      phasorController.SetPhasorRef(input);
    }
    #endregion 2.2

    #endregion 2        

    #region 3. Output Panel

    /// <summary>
    /// The new value is stored first and then UpdateAnalogOutputs is called, so the change is
    /// applied at once. The waveform, frequency, amplitude and start/stop setters follow the same
    /// two-step pattern.
    /// </summary>
    public void SetAnalogOutputValue(int index, int value)
    {
      outputController.SetAnalogOutputValue(index, value);
      
      outputController.UpdateAnalogOutputs();
    }

    /// <summary>
    /// Unlike the neighboring setters, this one does not call UpdateAnalogOutputs. A new function
    /// is applied the next time one of the other analog output setters triggers an update.
    /// </summary>
    public void SetAnalogOutputFunction(int index, LVEmsAnalogOutput.FunctionType value)
    {
      outputController.SetAnalogOutputFunction(index, value);
    }

    public void SetAnalogOutputWaveform(int index, LVEmsAnalogOutput.Waveform value)
    {
      outputController.SetAnalogOutputWaveform(index, value);
      
      outputController.UpdateAnalogOutputs();
    }

    public void SetAnalogOuputFrequency(int index, float value)
    {
      outputController.SetAnalogOuputFrequency(index, value);
      
      outputController.UpdateAnalogOutputs();
    }

    public void SetAnalogOuputAmplitude(int index, float value)
    {
      outputController.SetAnalogOuputAmplitude(index, value);
      
      outputController.UpdateAnalogOutputs();
    }

    public void SetAnalogOutputStartStop(int index, StartStopStatus value)
    {
      outputController.SetAnalogOutputStartStop(index, value);
      
      outputController.UpdateAnalogOutputs();
    }

    /// <summary>
    /// The analog output limits are read from the shared receiver, not from the output controller,
    /// using the same index as the setters.
    /// </summary>
    public int GetOutputAOMin(int index)
    {
      return dataReceiver.GetOutputAOMin(index);
    }

    public int GetOutputAOMax(int index)
    {
      return dataReceiver.GetOutputAOMax(index);

    }

    #endregion 3

    #region 4. The Chopper Panel
    /// <summary>
    /// The chopper section forwards each chopper setting to chopperController one value at a time.
    /// No setting here is checked against any other.
    /// </summary>
    public void SetChopperType(LVEmsChopper.FunctionType chopperType)
    {
      chopperController.SetChopperType(chopperType);
    }

    public void SetChopperSwitchingFrequency(float frequency)
    {
      chopperController.SetChopperSwitchingFrequency(frequency);
    }

    public void SetChopperDutyCycle(float dutyCycle)
    {
      chopperController.SetChopperDutyCycle(dutyCycle);
    }

    public void SetChopperFrequency(float frequency)
    {
      chopperController.SetChopperFrequency(frequency);
    }

    public void SetChopperVoltage(float voltage)
    {
      chopperController.SetChopperVoltage(voltage);
    }

    public void SetChopperKneeVoltage(float voltage)
    {
      chopperController.SetChopperKneeVoltage(voltage);
    }

    public void SetChopperKneeFrequency(float frequency)
    {
      chopperController.SetChopperKneeFrequency(frequency);
    }

    public void SetChopperModulationType(LVEmsChopper.ModulationTypeEnum modulationType)
    {
      chopperController.SetChopperModulationType(modulationType);
    }

    /// <summary>
    /// The six output setters, 1P through 3N, set the state of one switch each. They are
    /// independent calls, so a caller sets each one it needs.
    /// </summary>
    public void SetChopperOutput1P(LVEmsChopper.QState ch1P)
    {
      chopperController.SetChopperOutput1P(ch1P);
    }

    public void SetChopperOutput1N(LVEmsChopper.QState ch1N)
    {
      chopperController.SetChopperOutput1N(ch1N);
    }

    public void SetChopperOutput2P(LVEmsChopper.QState ch2P)
    {
      chopperController.SetChopperOutput2P(ch2P);
    }

    public void SetChopperOutput2N(LVEmsChopper.QState ch2N)
    {
      chopperController.SetChopperOutput2N(ch2N);
    }

    public void SetChopperOutput3P(LVEmsChopper.QState ch3P)
    {
      chopperController.SetChopperOutput3P(ch3P);
    }

    public void SetChopperOutput3N(LVEmsChopper.QState ch3N)
    {
      chopperController.SetChopperOutput3N(ch3N);
    }

    /// <summary>
    /// The power flag stored here is what GetChopperPower reports. That decides whether scope and
    /// phasor starts run the chopper input checks.
    /// </summary>
    public void SetChopperPower(bool power)
    {
      chopperController.SetChopperPower(power);
    }

    public void SetChopperRefInput(LVEmsChopper.ReferenceInputEnum refInput)
    {
      chopperController.SetChopperRefInput(refInput);
    }

    public void SetChopperReference(float reference)
    {
      chopperController.SetChopperReference(reference);
    }

    public void SetChopperSpeedCommand(float speedCommand)
    {
      chopperController.SetChopperSpeedCommand(speedCommand);
    }

    public void SetChopperPulleyRatio(LVEmsChopper.PulleyRatio value)
    {
      chopperController.SetChopperPulleyRatio(value);
    }

    public void SetChopperFC(int fc)
    {
      chopperController.SetChopperFC(fc);
    }

    public void SetChopperCurrentLimit(float value)
    {
      chopperController.SetChopperCurrentLimit(value);
    }

    /// <summary>
    /// The first Kp/Ki pair and the current control Kp/Ki pair are separate setters that go to
    /// separate controller methods.
    /// </summary>
    public void SetChopperKp(float kp)
    {
      chopperController.SetChopperKp(kp);
    }

    public void SetChopperKi(float ki)
    {
      chopperController.SetChopperKi(ki);
    }

    public void SetChopperCurrentControlKp(float value)
    {
      chopperController.SetChopperCurrentControlKp(value);
    }

    public void SetChopperCurrentControlKi(float value)
    {
      chopperController.SetChopperCurrentControlKi(value);
    }

    public void SetChopperFeedbackRange(LVEmsChopper.FeedbackRange value)
    {
      chopperController.SetChopperFeedbackRange(value);
    }

    public void SetChopperFeedback(LVEmsChopper.FeedbackEnum feedback)
    {
      chopperController.SetChopperFeedback(feedback);
    }

    public void SetChopperFeedbackMax(float fbMax)
    {
      chopperController.SetChopperFeedbackMax(fbMax);
    }

    public void SetChopperAccelerationRamp(float ramp)
    {
      chopperController.SetChopperAccelerationRamp(ramp);
    }

    public void SetChopperDecelerationRamp(float ramp)
    {
      chopperController.SetChopperDecelerationRamp(ramp);
    }

    public void SetChopperRotation(LVEmsChopper.RotationEnum rotation)
    {
      chopperController.SetChopperRotation(rotation);
    }

    public void SetChopperCurrentCmd(float value)
    {
      chopperController.SetChopperCurrentCmd(value);
    }

    public void SetChopperDCBusCutOffFreq(int value)
    {
      chopperController.SetChopperDCBusCutOffFreq(value);
    }

    /// <summary>
    /// Asks the chopper controller to refresh. This class keeps no chopper state of its own.
    /// </summary>
    public void RefreshChopper()
    {
      chopperController.RefreshChopper();
    }
    #endregion 4

    #region 5. The HomeEnergy Panel
    /// <summary>
    /// The home energy section forwards each setting to homeEnergyController in the same
    /// one-call-per-value way as the chopper section.
    /// </summary>
    public void SetHomeEnergyType(LVEmsHomeEnergy.FunctionType homeEnergyType)
    {
      homeEnergyController.SetHomeEnergyType(homeEnergyType);
    }

    public void SetHomeEnergyOutput1P(LVEmsHomeEnergy.QState ch1P)
    {
      homeEnergyController.SetHomeEnergyOutput1P(ch1P);
    }

    public void SetHomeEnergyOutput1N(LVEmsHomeEnergy.QState ch1N)
    {
      homeEnergyController.SetHomeEnergyOutput1N(ch1N);
    }

    public void SetHomeEnergyOutput2P(LVEmsHomeEnergy.QState ch2P)
    {
      homeEnergyController.SetHomeEnergyOutput2P(ch2P);
    }

    public void SetHomeEnergyOutput2N(LVEmsHomeEnergy.QState ch2N)
    {
      homeEnergyController.SetHomeEnergyOutput2N(ch2N);
    }

    public void SetHomeEnergyOutput3P(LVEmsHomeEnergy.QState ch3P)
    {
      homeEnergyController.SetHomeEnergyOutput3P(ch3P);
    }

    public void SetHomeEnergyOutput3N(LVEmsHomeEnergy.QState ch3N)
    {
      homeEnergyController.SetHomeEnergyOutput3N(ch3N);
    }

    /// <summary>
    /// This power state is what GetHomeEnergyPower reports, and it gates the home energy checks
    /// when scope or phasor acquisition starts.
    /// </summary>
    public void SetHomeEnergyPower(bool power)
    {
      homeEnergyController.SetHomeEnergyPower(power);
    }

    public void SetHomeEnergyActiveCurrentCommand(float activeCurrentCommand)
    {
      homeEnergyController.SetHomeEnergyActiveCurrentCommand(activeCurrentCommand);
    }

    public void SetHomeEnergyReactiveCurrentCommand(float reactiveCurrentCommand)
    {
      homeEnergyController.SetHomeEnergyReactiveCurrentCommand(reactiveCurrentCommand);
    }

    public void SetHomeEnergyKp(float kp)
    {
      homeEnergyController.SetHomeEnergyKp(kp);
    }

    public void SetHomeEnergyKi(float ki)
    {
      homeEnergyController.SetHomeEnergyKi(ki);
    }

    public void SetHomeEnergyFFCoeffCosCommand(float ffCoeffCosCommand)
    {
      homeEnergyController.SetHomeEnergyFFCoeffCosCommand(ffCoeffCosCommand);
    }

    public void SetHomeEnergyFFCoeffSinCommand(float ffCoeffSinCommand)
    {
      homeEnergyController.SetHomeEnergyFFCoeffSinCommand(ffCoeffSinCommand);
    }

    /// <summary>
    /// The DC bus voltage command and its Kp/Ki gains are set separately from the current loop
    /// gains above.
    /// </summary>
    public void SetHomeEnergyDCBusVoltageCmd(float voltage)
    {
      homeEnergyController.SetHomeEnergyDCBusVoltageCmd(voltage);
    }

    public void SetHomeEnergyDCVoltageKp(float value)
    {
      homeEnergyController.SetHomeEnergyDCVoltageKp(value);
    }

    public void SetHomeEnergyDCVoltageKi(float value)
    {
      homeEnergyController.SetHomeEnergyDCVoltageKi(value);
    }

    public void SetHomeEnergyPeakOutputVoltage(int voltage)
    {
      homeEnergyController.SetHomeEnergyPeakOutputVoltage(voltage);
    }

    public void SetHomeEnergyOutputPowerLimit(float power)
    {
      homeEnergyController.SetHomeEnergyOutputPowerLimit(power);
    }

    public void SetHomeEnergyMPPTracker(LVEmsHomeEnergy.MPPTrackerEnum source)
    {
      homeEnergyController.SetHomeEnergyMPPTracker(source);
    }

    public void SetHomeEnergyOutputFrequency(float frequency)
    {
      homeEnergyController.SetHomeEnergyOutputFrequency(frequency);

    }

    public void SetHomeEnergyBatteryMinimumVoltage(float voltage)
    {
      homeEnergyController.SetHomeEnergyBatteryMinimumVoltage(voltage);
    }

    public void SetHomeEnergyDCBusCutOffFreq(int value)
    {
      homeEnergyController.SetHomeEnergyDCBusCutOffFreq(value);
    }

    /// <summary>
    /// Triggers a refresh on the home energy controller.
    /// </summary>
    public void RefreshHomeEnergy()
    {
      homeEnergyController.RefreshHomeEnergy();
    }
    #endregion 5

    #region 6. The Thyristor Panel
    /// <summary>
    /// The thyristor section is the largest group. Each method forwards one thyristor setting to
    /// thyristorController.
    /// </summary>
    public void SetThyristorType(LVEmsThyristor.FunctionType thyristorType)
    {
      thyristorController.SetThyristorType(thyristorType);
    }

    public void SetThyristorLoadConfig(LVEmsThyristor.LoadConfiguration thyristorLoadConfig)
    {
      thyristorController.SetThyristorLoadConfig(thyristorLoadConfig);
    }


    /// <summary>
    /// The single-phase and three-phase control modes have separate setters and separate enum
    /// types.
    /// </summary>
    public void SetCtrlModeSinglePhase(LVEmsThyristor.CtrlModeSinglePhase ctrlModeSinglePhase)
    {
      thyristorController.SetCtrlModeSinglePhase(ctrlModeSinglePhase);
    }

    public void SetCtrlModeThreePhase(LVEmsThyristor.CtrlModeThreePhase ctrlModeThreePhase)
    {
      thyristorController.SetCtrlModeThreePhase(ctrlModeThreePhase);
    }

    public void SetThyristorFiringAngle(float firingAngle)
    {
      thyristorController.SetThyristorFiringAngle(firingAngle);
    }

    /// <summary>
    /// The period and on-time each have a cycles version taking int and a seconds version taking
    /// float. Both are forwarded without conversion between them.
    /// </summary>
    public void SetThyristorPeriodInCycles(int period)
    {
      thyristorController.SetThyristorPeriodInCycles(period);
    }

    public void SetThyristorPeriodInS(float period)
    {
      thyristorController.SetThyristorPeriodInS(period);

    }

    public void SetThyristorOnTimeInCycles(int onTime)
    {
      thyristorController.SetThyristorOnTimeInCycles(onTime);

    }

    public void SetThyristorOnTimeInS(float onTime)
    {
      thyristorController.SetThyristorOnTimeInS(onTime);

    }

    public void SetThyristorStartTime(float startTime)
    {
      thyristorController.SetThyristorStartTime(startTime);

    }

    public void SetThyristorStopTime(float stopTime)
    {
      thyristorController.SetThyristorStopTime(stopTime);

    }

    public void SetThyristorOutput1P(LVEmsThyristor.QState ch1P)
    {
      thyristorController.SetThyristorOutput1P(ch1P);
    }

    public void SetThyristorOutput1N(LVEmsThyristor.QState ch1N)
    {
      thyristorController.SetThyristorOutput1N(ch1N);
    }

    public void SetThyristorOutput2P(LVEmsThyristor.QState ch2P)
    {
      thyristorController.SetThyristorOutput2P(ch2P);
    }

    public void SetThyristorOutput2N(LVEmsThyristor.QState ch2N)
    {
      thyristorController.SetThyristorOutput2N(ch2N);
    }

    public void SetThyristorOutput3P(LVEmsThyristor.QState ch3P)
    {
      thyristorController.SetThyristorOutput3P(ch3P);
    }

    public void SetThyristorOutput3N(LVEmsThyristor.QState ch3N)
    {
      thyristorController.SetThyristorOutput3N(ch3N);
    }

    /// <summary>
    /// This power state is what GetThyristorPower reports, and it gates the thyristor input checks
    /// on scope and phasor start.
    /// </summary>
    public void SetThyristorPower(bool power)
    {
      thyristorController.SetThyristorPower(power);
    }

    public void SetThyristorRelayControl(LVEmsThyristor.RelayControlState state)
    {
      thyristorController.SetThyristorRelayControl(state);
    }

    public void SetThyristorControlInput(LVEmsThyristor.ControlInputEnum controlInput)
    {
      thyristorController.SetThyristorControlInput(controlInput);
    }

    public void SetThyristorOnTimeControl(LVEmsThyristor.OnTimeControlEnum onTimeCtrl)
    {
      thyristorController.SetThyristorOnTimeControl(onTimeCtrl);
    }

    public void SetThyristorArcCosine(LVEmsThyristor.ArcCosineState arcCosine)
    {
      thyristorController.SetThyristorArcCosine(arcCosine);
    }

    public void SetThyristorZeroCrossing(LVEmsThyristor.ZeroCrossingState zeroCrossing)
    {
      thyristorController.SetThyristorZeroCrossing(zeroCrossing);
    }

    public void SetThyristorCommandInput(LVEmsThyristor.CommandInputEnum commandInput)
    {
      thyristorController.SetThyristorCommandInput(commandInput);
    }

    public void SetThyristorInverterLimit(int inverterLimit)
    {
      thyristorController.SetThyristorInverterLimit(inverterLimit);
    }

    public void SetThyristorStarterMode(LVEmsThyristor.StarterModeEnum value)
    {
      thyristorController.SetThyristorStarterMode(value);
    }

    public void SetThyristorMotorFullLoadAmps(float value)
    {
      thyristorController.SetThyristorMotorFullLoadAmps(value);
    }

    public void SetThyristorInitialTorque(LVEmsThyristor.InitialTorqueEnum value)
    {
      thyristorController.SetThyristorInitialTorque(value);
    }

    public void SetThyristorCurrentLimit(LVEmsThyristor.CurrentLimitEnum value)
    {
      thyristorController.SetThyristorCurrentLimit(value);
    }

    public void SetThyristorTStart(int value)
    {
      thyristorController.SetThyristorTStart(value);
    }

    public void SetThyristorKickStartTime(LVEmsThyristor.KickStartTimeEnum value)
    {
      thyristorController.SetThyristorKickStartTime(value);
    }

    public void SetThyristorSoftStop(LVEmsThyristor.SoftStopEnum value)
    {
      thyristorController.SetThyristorSoftStop(value);
    }

    public void SetThyristorOverload(LVEmsThyristor.OverloadState value)
    {
      thyristorController.SetThyristorOverload(value);
    }

    public void SetThyristorOverloadClass(LVEmsThyristor.ClassEnum value)
    {
      thyristorController.SetThyristorOverloadClass(value);
    }

    /// <summary>
    /// Reset, start and stop take no arguments and are passed on as commands to the thyristor
    /// controller.
    /// </summary>
    public void SetThyristorReset()
    {
      thyristorController.SetThyristorReset();
    }

    public void SetThyristorStart()
    {
      thyristorController.SetThyristorStart();
    }

    public void SetThyristorStop()
    {
      thyristorController.SetThyristorStop();
    }

    public void SetThyristorCommand(float command)
    {
      thyristorController.SetThyristorCommand(command);
    }

    public void SetThyristorFC(int cutOffFreq)
    {
      thyristorController.SetThyristorFC(cutOffFreq);
    }

    public void SetThyristorKp(float kp)
    {
      thyristorController.SetThyristorKp(kp);
    }

    public void SetThyristorKi(float ki)
    {
      thyristorController.SetThyristorKi(ki);
    }

    public void SetThyristorFeedback(LVEmsThyristor.FeedbackEnum feedback)
    {
      thyristorController.SetThyristorFeedback(feedback);
    }

    public void SetThyristorFeedbackMax(float feedbackMax)
    {
      thyristorController.SetThyristorFeedbackMax(feedbackMax);
    }

    /// <summary>
    /// Triggers a refresh on the thyristor controller.
    /// </summary>
    public void RefreshThyristor()
    {
      thyristorController.RefreshThyristor();
    }
    #endregion 6

    #region 7. The Svc Panel
    /// <summary>
    /// The SVC section forwards each value to svcController.
    /// </summary>
    public void SetSvcType(LVEmsSvc.FunctionType svcType)
    {
      svcController.SetSvcType(svcType);
    }

    public void SetSvcFiringAngle(float firingAngle)
    {
      svcController.SetSvcFiringAngle(firingAngle);
    }

    /// <summary>
    /// This power state is what GetSvcPower reports, and it gates the SVC input checks before
    /// acquisition starts.
    /// </summary>
    public void SetSvcPower(bool power)
    {
      svcController.SetSvcPower(power);
    }

    public void SetSvcModeSVC(LVEmsSvc.CtrlModeSVC ctrlModeSVC)
    {
      svcController.SetSvcModeSVC(ctrlModeSVC);
    }

    /// <summary>
    /// The two TSC setters each set the state of one switched capacitor stage.
    /// </summary>
    public void SetSvcTsc1(LVEmsSvc.TscState tsc1)
    {
      svcController.SetSvcTsc1(tsc1);
    }

    public void SetSvcTsc2(LVEmsSvc.TscState tsc2)
    {
      svcController.SetSvcTsc2(tsc2);
    }

    public void SetSvcReference(float svcReference)
    {
      svcController.SetSvcReference(svcReference);
    }

    public void SetSvcKp(float svcKp)
    {
      svcController.SetSvcKp(svcKp);
    }

    public void SetSvcKi(float svcKi)
    {
      svcController.SetSvcKi(svcKi);
    }

    public void SetSvcPhaseAdjuster(float svcPhaseAdjuster)
    {
      svcController.SetSvcPhaseAdjuster(svcPhaseAdjuster);
    }


    /// <summary>
    /// Unlike the other refresh methods, this one takes a pool-adding argument and passes it
    /// through to the SVC controller.
    /// </summary>
    public void RefreshSvc(LVEmsGlobal.PoolAdding poolAdding)
    {
      svcController.RefreshSvc(poolAdding);
    }
    #endregion 7

    #region PwmRectifier Panel
    /// <summary>
    /// The PWM rectifier section also forwards to its controller.
    /// </summary>
    public void SetPwmRectifierType(LVEmsPwmRectifier.FunctionType pwmRectifierType)
    {
        pwmRectifierController.SetPwmRectifierType(pwmRectifierType);
    }

    /// <summary>
    /// Returns NoError after forwarding in every case, so the caller learns nothing about whether
    /// the power change succeeded. Its power state is what GetPwmRectifierPower reports during the
    /// acquisition checks.
    /// </summary>
    public LVEmsGlobal.ErrorType SetPwmRectifierPower(bool power)
    {
        pwmRectifierController.SetPwmRectifierPower(power);
        return LVEmsGlobal.ErrorType.NoError;
    }

    public void SetPwmRectifierActiveCurrentCommand(float activeCurrentCommand)
    {
        pwmRectifierController.SetPwmRectifierActiveCurrentCommand(activeCurrentCommand);
    }

    public void SetPwmRectifierReactiveCurrentCommand(float reactiveCurrentCommand)
    {
        pwmRectifierController.SetPwmRectifierReactiveCurrentCommand(reactiveCurrentCommand);
    }

    /// <summary>
    /// The phase adjuster is passed as an int and forwarded unchanged.
    /// </summary>
    public void SetPwmRectifierPhaseAjuster(int phaseAjuster)
    {
        pwmRectifierController.SetPwmRectifierPhaseAjuster(phaseAjuster);
    }

    public void SetPwmRectifierActiveCurrentKp(float activeCurrentKp)
    {
        pwmRectifierController.SetPwmRectifierActiveCurrentKp(activeCurrentKp);
    }
    #endregion PwmRectifier Panel--9
    #endregion LVEmsDaiController public methods

    #region LVEmsDaiController private / protected members
    /// <summary>
    /// This public factory field is not set by the constructor. It holds whatever another class
    /// stores in it.
    /// </summary>
    public LVEmsDaiAcqFactory emsDaiAcqFactory;
    /// <summary>
    /// The one shared receiver that every controller is given at construction. It also holds the
    /// units, AC network and encoder PPR settings.
    /// </summary>
    private LVAcqEmsDaiDataReceiver dataReceiver;
    // Receive IO with LV8960
    private LV8960Receiver data8960Receiver;
    // Receive IO with LV8540
    private LV8540Receiver data8540Receiver;

    // Controllers received
    private LVScopeController scopeController;
    /// <summary>
    /// Every controller field below is assigned once in the constructor and is not replaced by any
    /// method in this class.
    /// </summary>
    private LVPhasorController phasorController;
    private LVOutputController outputController;
    private LVChopperController chopperController;
    private LVHomeEnergyController homeEnergyController;
    private LVThyristorController thyristorController;
    private LVSvcController svcController;
    /// <summary>
    /// The two device controllers, each created with both the shared receiver and its own device
    /// receiver.
    /// </summary>
    private LV8960Controller _8960Controller;
    private LV8540Controller _8540Controller;
    private LVMeteringController meteringController;
    private LVSeriesCompensationController seriesCompensationController;
    private LVHarmonicController harmonicController;
    private LVPwmRectifierController pwmRectifierController;
    private LVStatComController statComController;
    /// <summary>
    /// The PMSM and generator controllers, together with the other converter controllers, are
    /// consulted before scope and phasor acquisition start, so they decide which input checks run.
    /// </summary>
    private LVPmsmController pmsmController;
    private LVGeneratorController generatorController;
    private LVSynchroscopeController synchroscopeController;
    private LVDfigController dfigController;

    /// <summary>
    /// Not assigned by the constructor, so it keeps the default value of its type.
    /// </summary>
    private ModuleConnectionMode connectionMode;
    #endregion

  }
}
