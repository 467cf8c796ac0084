/*
 * Drives one instrument module either as a programmable power supply or as a mechanical load. It
 * turns stored settings into command packets queued on data8960Receiver, and turns the module's
 * reply bytes back into live readings. Setters clamp and store values; Refresh8960 then runs
 * CalculSourceParameter or CalculLoadParameter, chosen by loadSwitch, and Build8960Cmd encodes the
 * resulting working fields into a 12-byte packet. ConvertData averages replies in blocks, and the
 * closing of those blocks drives the battery charge and discharge state machines, so each refresh
 * can move a profile on by one step. For the simulated loads, a 50 ms timer computes torque from
 * the measured speed, integrates a new speed and sends it.
 */
using System;
using System.Diagnostics;
using System.Timers;
using RaltaLia.Settings;
using RaltaLia.GarmeTec.LVEmsCommon;
using static RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal;
using static RaltaLia.GarmeTec.LVEmsCommon.LVEms8960;
using RaltaLia.GarmeTec.LVEmsCommon.LVEmsCalibration;
using RaltaLia.Instruments;

namespace RaltaLia.GarmeTec.Acq
{
	/// <summary>
	/// Every major path branches on loadSwitch: true selects the load side (speed, torque, inertia,
	/// pulley scaling) and false the supply side (voltage, current, frequency, offset).
	/// SetLoadSwitch must therefore be called before StartInFirmware or Refresh8960, or they
	/// compute and send the other side's parameters. System.Timers.Timer raises Elapsed on a
	/// thread-pool thread when no SynchronizingObject is set, so the firmware loop reads and writes
	/// these fields alongside the callers of the public methods.
	/// </summary>
	public class LV8960Controller : LVEmsInstrumentController
	{

			/// <summary>
			/// Build8960Cmd sends the member's ordinal as byte 2 of the packet (Voltage 0 through
			/// SolarPanel 5), so inserting or reordering members changes what the module is told to
			/// regulate.
			/// </summary>
			public enum ParameterType
			{
				Voltage,
				Current,
				ACVoltage,
				Torque,
				Speed,
				SolarPanel,
			}

			/// <summary>
			/// Steps of the speed sweep run by CalculLoadParameter. Init holds the start speed and
			/// restarts the clock until powerBtnState is started. Process steps the speed with
			/// time. Stop keeps reporting the end until StartInFirmware sets Init again.
			/// </summary>
			public enum SpeedSweep
			{
				Init,
				Process,
				Stop,
			}

			/// <summary>
			/// Same three steps for the torque sweep; here Process derives the step from elapsed
			/// time rather than from dataTableStep.
			/// </summary>
			public enum TorqueSweep
			{
				Init,
				Process,
				Stop,
			}
			
		/// <summary>
		/// Besides clamping setpoints, VOLTAGE_LIMIT and CURRENT_LIMIT are sent as the unregulated
		/// quantity: a voltage mode sends CURRENT_LIMIT as the current, and a current mode sends
		/// VOLTAGE_LIMIT as the voltage.
		/// </summary>
		private const float VOLTAGE_LIMIT = 150;
		private const float CURRENT_LIMIT = 5;
		/// <summary>
		/// Bound for Set8960ACSourceOffset, applied symmetrically as -1000 to 1000.
		/// </summary>
		private const int OFFSET_LIMIT = 1000;
		/// <summary>
		/// Frequency bounds apply only to the custom AC source; the 50 and 60 values chosen in
		/// CalculSourceParameter do not pass through the setter.
		/// </summary>
		private const int FREQUENCY_LIMIT_MIN = 10;
		private const int FREQUENCY_LIMIT_MAX = 100;
		/// <summary>
		/// These limits are scaled by pulleyRatio at the moment a setter runs: speed limits are
		/// multiplied and torque limits divided. With pulleyRatio 2 the speed range is ±5000 and
		/// the torque limit 1.5; with 0.75 they are ±1875 and 4. TORQUE_LIMIT is an int but
		/// pulleyRatio is a float, so the division is done in float.
		/// </summary>
		private const int SPEED_LIMIT = 2500;
		private const int TORQUE_LIMIT = 3;
		
		/// <summary>
		/// At or below this temperature, a started charge profile raises ERR_8960_TMP_LOW on every
		/// refresh. After 120 s in a timed step, it also finishes the charge with
		/// MinTempProtection.
		/// </summary>
		private const float TEMP_MIN = 19.13f;
		
		/// <summary>
		/// Points per solar curve; the solar lookup sent to the module carries this many voltage
		/// codes followed by as many current codes.
		/// </summary>
		private const int NB_SOLAR_PANEL_POINTS = 512;
		
		/// <summary>
		/// Cell model used by CreateSolarPanelVoltage and CreateSolarPanelCurrent. The diode
		/// voltage v is swept from 0 to SP_ECC1. The current is SP_ISC minus SP_I0·(exp(v/SP_VT)−1)
		/// minus v/SP_RP, and the terminal voltage drops by SP_RS times that current. The value 100
		/// of SP_RP is also reused as the torque scale in Build8960Cmd and as the upper bound of
		/// the vane position.
		/// </summary>
		private const float SP_ECC1 = 0.539f;
        private const float SP_ISC = 0.106f;
        private const float SP_VT = 0.0257f;
		private const float SP_I0 = 8.295e-011f;
		private const float SP_RP = 100;
        private const float SP_RS = 0.35f;
		
		/// <summary>
		/// The friction table holds 1024 ints sent as 2048 bytes. SetLookupSolarPanel allocates the
		/// same 2048 bytes and fills the first 1024 with voltage codes and the second 1024 with
		/// current codes.
		/// </summary>
		private const int LOOKUP_8960_SIZE = 512;
		private const int LOOKUP_FRICTION_8960_SIZE = 2 * LOOKUP_8960_SIZE;
		
		/// <summary>
		/// ConvertData sums this many samples before it updates meanVoltage, meanCurrent and
		/// meanTemperature. Each closed block decrements nbIteration, so the nbIteration of 3 set
		/// by StartInFirmware keeps a profile in its first step until three blocks have closed. A
		/// full block is 180 summed replies plus the one that closes it, or 36 plus one while fast
		/// lead-acid detection weights samples by 5. The running sum is not reset on start, so the
		/// first block may already be partly filled.
		/// </summary>
		private const int NB_ITERATION_FOR_MEAN = 180;
		
		/// <summary>
		/// Rotor radii for the wind turbine model. The passive-drag type uses WT_RAY_PASSIVE and
		/// the other types use WT_RAY; WT_RAY also sets sLimit in CalculWindturbineParameter.
		/// </summary>
		private const float WT_RAY = 0.6f;
		private const float WT_RAY_PASSIVE = 0.36f;
		
        /// <summary>
        /// Optional recorder; the sweeps call RecordData only when it is non-null and
        /// _8960RecordData is Yes.
        /// </summary>
        private IDataTableProxy iDataTableProxy;
		
		/// <summary>
		/// Sent as byte 0 of every parameter packet. When it equals ControlMode.Remote_2,
		/// ConvertInstantData takes the wind speed or vane speed from the module instead of from
		/// the setters.
		/// </summary>
		private int _8960ControlMode = 0;
		/// <summary>
		/// Supply type and load type are sent as byte 1 of the packet, whichever loadSwitch
		/// selects. Both hold the int constants of LVEms8960.LoadType, which name supply modes as
		/// well as load modes.
		/// </summary>
		private int _8960PowerSupplyType = 0;
		private int _8960LoadType = 0;
			
		private RaltaLia.Settings.YesNo _8960RecordData;
		/// <summary>
		/// Run state sent as byte 3 of the next packet. Build8960Cmd sets it back to started right
		/// after encoding, so a stopped value goes out in one packet unless something sets it
		/// again. The sweeps' Stop steps set it on each refresh, and StartInFirmware sets it from
		/// its argument.
		/// </summary>
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.Power _8960Power = Power.stopped;
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.ThermistorType _8960ThermistorType = ThermistorType.NTC10KOhms;
		
		/* Power Supply variables */
		private ParameterType parameterType = ParameterType.Current;
		/// <summary>
		/// The user's run state, kept apart from _8960Power because Build8960Cmd overwrites that
		/// field. Sweeps leave Init only while this is started, and charge profiles raise the
		/// low-temperature error only while it is started. Update8960OpStatus copies it back into
		/// _8960Power.
		/// </summary>
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.Power powerBtnState = Power.stopped;
		/// <summary>
		/// Supply setpoints, each stored already clamped by its setter; CalculSourceParameter picks
		/// one of them according to _8960PowerSupplyType.
		/// </summary>
		private float voltageValue = 0.0f;
		private float voltagePlusValue = 0.0f;
		private float voltageNegValue = 0.0f;
		private float currentValue = 0.0f;
		private float currentPlusValue = 0.0f;
		private float currentNegValue = 0.0f;
		
		/// <summary>
		/// Custom AC source settings, read only under PowerSupply_AC.
		/// </summary>
		private float acSourceVoltageValue = 0.0f;
		private int acSourceOffsetValue = 0;
		private int acSourceFrequencyValue = 0;
        /// <summary>
        /// Used unclamped: ac50VoltageValue goes out at 50 Hz under PowerSupply_120, and
        /// ac60VoltageValue at 60 Hz under PowerSupply_240.
        /// </summary>
        private float ac50VoltageValue = 0.0f;
        private float ac60VoltageValue = 0.0f;
		
		/// <summary>
		/// Speed and torque readings are converted with it in ConvertData and ConvertInstantData:
		/// speed multiplied, torque divided. Build8960Cmd converts commands the opposite way, and
		/// the setters scale their limits with it. Changing it does not re-clamp setpoints stored
		/// earlier.
		/// </summary>
		private float pulleyRatio = 1.0f;
		
		/* Prime mover variables */
		private float tqTorque2Quad = 0.0f;
		/// <summary>
		/// Prime mover setpoints for the manual load modes; their setters keep CW values at or
		/// above 0 and CCW values at or below 0.
		/// </summary>
		private float spPrimeMoverCW = 0.0f;
		private float spPrimeMoverCCW = 0.0f;
		private float spCSPrimeMoverCW = 0.0f;
		private float spCSPrimeMoverCCW = 0.0f;
		private float spSpeed4Quad = 0.0f;
		private float tqCTPrimeMoverCW = 0.0f;
		private float tqCTPrimeMoverCCW = 0.0f;
		
		/* Charging and Discharging processes variables */
		private float floFloatVoltage = 13.8f;
		/// <summary>
		/// Charge and discharge profile parameters, stored by their setters without range checks.
		/// Time values are compared in seconds after scaling: tcTimeLimit × 3600, tscDuration2 × 60
		/// and disDuration × 60. The Tco values are compared with meanTemperature.
		/// </summary>
		private float flaMaxCurrent = 0.92f;
        private float flaGassingVoltage = 14.4f;
        private float flaCCurrent = 0.23f;
        private float flaFloatVoltage = 13.8f;
		private float cvCurrent = 0.1f;
		private float cvVoltageCutoff = 14.5f;
        private float cvTco = 50.0f;
		private float tcCurrent = 0.2f;
        private float tcTimeLimit = 15.0f;
        private float tcTco = 50.0f;
		private float dVCurrent = 1.0f;
		private float dVdV = 0.065f;
        private float dVTco = 50.0f;
		private float dTCurrent = 1.0f;
		private float dTdT = 0.85f;
        private float dTTco = 50.0f;
        private float tscTco = 50.0f;
		private float tscCurrent1 = 1.0f;
        private float tscdT1 = 0.85f;
		private float tscCurrent2 = 0.2f;
        private float tscDuration2 = 30.0f;
		private float tscCurrent3 = 0.06f;
		private float disCurrent = 1.0f;
		private float disDuration = 60.0f;
        private float disVoltageCutoff = 9.8f;
		
		/* AM2XX variables */
		private float speIrradiance = 1;	// 1000 W/m², kept as a fraction of 1000 like the setter
		/// <summary>
		/// Scale the solar curves: speNbrInSeries multiplies the voltage curve and speNbrInParallel
		/// the current curve.
		/// </summary>
		private float speNbrInSeries = 6;
		private float speNbrInParallel = 30;
		
		/* MachineLoad variables */
		private float mlInertia = 0.01f;
		/// <summary>
		/// Null until Set8960MlTNCurve. CalculMLTorqueFromSpeed reads it on every firmware tick in
		/// MachineLoad mode, so it must be set before that mode starts. Each row is [speed in
		/// percent, torque in percent], with the first column ascending.
		/// </summary>
		private float[,] mlTNCurve = null;
		
		/* Sweep Speed variables */
		private float ssStartSpeed = 0.0f;
		private float ssFinishSpeed = 1000;
		/// <summary>
		/// After the initial dwell, the speed sweep has ssStepNumber steps of ssStepTime seconds
		/// each, so with these defaults it lasts 15 + 25 × 5 = 140 s.
		/// </summary>
		private float ssStepNumber = 25;
		private float ssStepTime = 5;
		/// <summary>
		/// Seconds the speed sweep dwells at the start speed before the first step; no setter
		/// changes it.
		/// </summary>
		private float ssInitTime = 15;
		
		/* Sweep Torque variables */
		private float tsStartTorque = 0.0f;
		/// <summary>
		/// Torque sweep bounds; tsStepNumber sets the size of each increment and tsStepTime its
		/// duration in seconds.
		/// </summary>
		private float tsFinishTorque = 3;
		private float tsStepNumber = 25;
		private float tsStepTime = 5;
		
		/* WindTurbine variables */
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.WindTurbineType wtType = WindTurbineType.PropellerAngle;
		/// <summary>
		/// Wind speed, air density and type feed CalculWindturbineParameter through their setters.
		/// Inertia and gear ratio are read directly on each tick and trigger no recalculation.
		/// </summary>
		private float wtWindSpeed = 12.5f;
		private float wtAirDensity = 1.225f;
		private float wtInertia = 0.02831f;
		private float wtGearRatio = 1.0f;
		/// <summary>
		/// Speed above which CalculWTTorqueFromSpeed replaces the polynomial with the line m·s + b.
		/// m is the polynomial's slope at sLimit and b = −m·sLimit, so the line crosses zero torque
		/// at sLimit.
		/// </summary>
		private float sLimit;
		private float m;
		private float b;
		
		/// <summary>
		/// Coefficients of the wind torque polynomial in CalculWTTorqueFromSpeed.
		/// CalculWTSlopeFromSpeed uses the same set in its derivative form, so the two methods must
		/// change together.
		/// </summary>
		private double A0 = 6.78617252 * Math.Pow(10, -13);
		private double A1 = 3.37466353 * Math.Pow(10, -10);
		private double A2 = 6.231902399 * Math.Pow(10, -8);
		private double A3 = 5.094927083 * Math.Pow(10, -6);
		private double A4 = 1.497639313 * Math.Pow(10, -4);
		private double A5 = 4.904742461 * Math.Pow(10, -4);
		private double A6 = 3.53303356 * Math.Pow(10, -2);
		
		/// <summary>
		/// 82 rows of [tip-speed ratio, coefficient], spaced 0.2 apart from 0 to 16.2.
		/// CalculWTTorqueFromSpeed indexes it directly with (int)(tsr × 5) instead of searching, so
		/// the first column must stay uniform at 0.2, starting from 0.
		/// </summary>
		private float[,] Cq = new float[,]
		{
			{0f, 0.006f}, {0.2f, 0.006f}, {0.4f, 0.006f}, {0.6f, 0.006f}, {0.8f, 0.006f},
			{1f, 0.006f}, {1.2f, 0.006f}, {1.4f, 0.006f}, {1.6f, 0.006f}, {1.8f, 0.0062f},
			{2f, 0.0064f}, {2.2f, 0.0068f}, {2.4f, 0.008f}, {2.6f, 0.0095f}, {2.8f, 0.0114f},
			{3f, 0.0137f}, {3.2f, 0.0166f}, {3.4f, 0.0197f}, {3.6f, 0.0228f}, {3.8f, 0.0268f},
			{4f, 0.0313f}, {4.2f, 0.0371f}, {4.4f, 0.045f}, {4.6f, 0.0543f}, {4.8f, 0.0625f},
			{5f, 0.0674f}, {5.2f, 0.0708f}, {5.4f, 0.0716f}, {5.6f, 0.0723f}, {5.8f, 0.0721f},
			{6f, 0.0715f}, {6.2f, 0.071f}, {6.4f, 0.07f}, {6.6f, 0.0689f}, {6.8f, 0.0678f},
			{7f, 0.0666f}, {7.2f, 0.0653f}, {7.4f, 0.0638f}, {7.6f, 0.0622f}, {7.8f, 0.0608f},
			{8f, 0.0594f}, {8.2f, 0.0577f}, {8.4f, 0.0562f}, {8.6f, 0.0547f}, {8.8f, 0.0531f},
			{9f, 0.0514f}, {9.2f, 0.0499f}, {9.4f, 0.0482f}, {9.6f, 0.0466f}, {9.8f, 0.045f},
			{10f, 0.0434f}, {10.2f, 0.0418f}, {10.4f, 0.0403f}, {10.6f, 0.0387f}, {10.8f, 0.0372f},
			{11f, 0.0355f}, {11.2f, 0.0341f}, {11.4f, 0.0327f}, {11.6f, 0.0311f}, {11.8f, 0.0297f},
			{12f, 0.0283f}, {12.2f, 0.0269f}, {12.4f, 0.0254f}, {12.6f, 0.024f}, {12.8f, 0.0224f},
			{13f, 0.0214f}, {13.2f, 0.0198f}, {13.4f, 0.0184f}, {13.6f, 0.0172f}, {13.8f, 0.0158f},
			{14f, 0.0143f}, {14.2f, 0.013f}, {14.4f, 0.0117f}, {14.6f, 0.0105f}, {14.8f, 0.0093f},
			{15f, 0.0081f}, {15.2f, 0.0069f}, {15.4f, 0.0057f}, {15.6f, 0.0044f}, {15.8f, 0.0031f},
			{16f, 0.0018f}, {16.2f, 0f}
		};
		
		/* HydraulicTurbine variables */
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.HydraulicTurbineType htType = HydraulicTurbineType.Propeller;
		/// <summary>
		/// Bound for the vane speed decoded in remote mode: raw 0 maps to −htVaneSpeedMax and raw
		/// 4095 to +htVaneSpeedMax.
		/// </summary>
		private float htVaneSpeedMax = 10;
		/// <summary>
		/// Vane speed in position units per second; CalculVanePosition integrates it on each tick.
		/// </summary>
		private float htVaneSpeed = 0.0f;
		private float htInertia = 0.3f;
		/// <summary>
		/// Vane position, kept between 0 and 100 by CalculVanePosition and exposed through
		/// VanePosition.
		/// </summary>
		private float instantVanePosition;
		/// <summary>
		/// Value that CalculHTTorqueFromSpeed divides by the angular speed to get torque.
		/// </summary>
		private double turbineP;
		
		
		/* Bicycle variables */
        private float biMass = 90;
        /// <summary>
        /// Wheel diameter is in millimetres, biRoadGrade is a percentage and biPowerRider is a
        /// constant rider power; CalculBiTorqueFromSpeed reads all of them. Mass, diameter and gear
        /// ratio also set the inertia in CalculLoadParameter.
        /// </summary>
        private float biWheelDiam = 700;
        private float biCoeffRoll = 0.01f;
		private float biGearRatio = 18;
		private float biArea = 0.5f;
		private float biDrag = 0.88f;
        private float biAirDensity = 1.225f;
        private float biWindSpeed = 0.0f;
        private float biRoadGrade = 0.0f;
		private float biPowerRider = 150;
		
		/* Firmware Variables */
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.FastLeadAcidState flaStep = FastLeadAcidState.BulkCharging;
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.FloatLeadAcidState floatStep = FloatLeadAcidState.Charging;
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.WithVoltageCutoff cutOffStep = WithVoltageCutoff.RestOfTheProcess;
        private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.TimedCharge timedChargeStep = TimedCharge.ConstantCurrent;
        private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.WithdVdt dVdtStep = WithdVdt.ConstantCurrent;
        private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.WithdTdt dTdtStep = WithdTdt.ConstantCurrent;
        private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.ThreeStepCharge threeStepChargeStep = ThreeStepCharge.ConstantCurrent;
		/// <summary>
		/// Reported step of whichever charge profile ran last, and of the discharger; read through
		/// Get8960ChargerStep and Get8960DischargerStep.
		/// </summary>
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.ChargeStep chargeStep;
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.DischargeStep dischargeStep;
		private SpeedSweep speedSweepStep = SpeedSweep.Init;
		private TorqueSweep torqueSweepStep = TorqueSweep.Init;
		/// <summary>
		/// 512-point solar curve. CreateSolarPanelVoltage writes both arrays, but
		/// CreateSolarPanelCurrent rewrites ipv with irradiance and parallel scaling, so the
		/// current pass must follow any voltage pass. The constructor runs only the voltage pass,
		/// so ipv holds unscaled single-cell currents until a solar setter runs.
		/// </summary>
		private float[] ipv = new float[NB_SOLAR_PANEL_POINTS];
		private float[] vpv = new float[NB_SOLAR_PANEL_POINTS];
		private float[] lookup = new float[NB_SOLAR_PANEL_POINTS];
		/// <summary>
		/// Latest decoded readings. ConvertData fills liveSpeed and liveTorque on the load side,
		/// liveVoltage and liveCurrent on the supply side, and liveTemperature on both.
		/// </summary>
		private float liveVoltage = 0.0f;
		private float liveCurrent = 0.0f;
		private float liveTemperature = 0.0f;
		private float liveTorque = 0.0f;
		private float liveSpeed = 0.0f;
		/// <summary>
		/// Torque decoded by ConvertInstantData, mapped from raw 0..4095 to −3..+3; Ask8960Speed
		/// subtracts it from the simulated torque.
		/// </summary>
		private float tGen = 0.0f;
		/// <summary>
		/// instantSpeed comes from ConvertInstantData, instantTorque from CalculTorqueFromSpeed and
		/// integratedSpeed from Ask8960Speed. Set8960OpStatus zeroes them, so each start begins at
		/// rest.
		/// </summary>
		private float instantSpeed = 0.0f;
		private float instantTorque = 0.0f;
		private float integratedSpeed = 0.0f;
		private Timer timerFirmwareLoop = null;
		/// <summary>
		/// Ticks of 100 ns between two firmware loop ticks, and 0 on the first tick after initTime
		/// is cleared. Vane integration and speed integration both divide it by 10,000,000 to get
		/// seconds.
		/// </summary>
		private long deltaT;
		/// <summary>
		/// True at construction, so the controller starts on the load side.
		/// </summary>
		private bool loadSwitch = true;
		private float lastTemperature = 0.0f;
		/// <summary>
		/// Block averages from ConvertData. lastMeanTemperature keeps the previous block's value,
		/// so the dT/dt checks can compute a rate between consecutive blocks.
		/// </summary>
		private float meanTemperature = 0.0f;
		private float sumTemperature = 0.0f;
		private float lastMeanTemperature = 0.0f;
		private float meanVoltage = 0.0f;
		private float sumVoltage = 0.0f;
		private float meanCurrent = 0.0f;
		private float sumCurrent = 0.0f;
		/// <summary>
		/// Samples summed in the current block; the fast lead-acid detection step adds 5 per
		/// sample.
		/// </summary>
		private int iterationForMean = 0;
		/// <summary>
		/// Tick stamps of the last two block closings. meanDelay is their difference in seconds and
		/// divides the temperature rise in the dT/dt checks.
		/// </summary>
		private long meanInitTime = 0;
		private long meanNewTime = 0;
		private double meanDelay = 0;
		/// <summary>
		/// Gates every charge transition and the low-temperature error. SetReconnectedState(false)
		/// clears it at once; SetReconnectedState(true) restores it only when the 20 s
		/// timerDeconnection fires.
		/// </summary>
		private bool reconnected = true;
		/// <summary>
		/// Working values computed by CalculSourceParameter or CalculLoadParameter and encoded by
		/// Build8960Cmd. Modes that do not assign some of them send whatever the previous mode
		/// left.
		/// </summary>
		private float voltage = 0.0f;
		private float current = 0.0f;
		private float frequency = 0.0f;
		private int offset = 0;
		private float torque = 0.0f;
		private float speed = 0.0f;
		private float inertia = 0.0f;
		/// <summary>
		/// Reason the last profile finished, read through Get8960StopParameter.
		/// </summary>
		private RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.StopParameter stopParameter = StopParameter.ThreeStepTCOReachedOrLimitExceeded;
		/// <summary>
		/// Shared clock: charge profiles, sweeps and the firmware loop all use initTime and
		/// newTime, each in its own mode. The LoadType setter clears initTime, so the next firmware
		/// tick starts with deltaT 0.
		/// </summary>
		private long initTime = 0, newTime = 0;
		/// <summary>
		/// Highest meanVoltage seen since the dV/dt profile left its constant-current step.
		/// </summary>
		private float maxVoltage = 0.0f;
		/// <summary>
		/// nbIteration counts down closed mean blocks. nbIterationForDischarger counts down every
		/// ConvertData call, so the discharger leaves its first step after three replies, and the
		/// counter keeps going negative afterwards.
		/// </summary>
		private int nbIteration = 0, nbIterationForDischarger = 0;
		/// <summary>
		/// Seconds the discharger has run; set to disDuration × 60 once the discharge finishes for
		/// either reason.
		/// </summary>
		private double dischargerActivatedDuration = 0.0;
		private Timer timerDeconnection = null;
		
		/// <summary>
		/// Stored by Set8960LanguageAndUnits(byte, byte, byte) and sent by the parameterless
		/// overload.
		/// </summary>
		private byte language8960;
		private byte units8960;
		private byte analogOutputN8960;
		/// <summary>
		/// 1-based index of the next sweep step to record.
		/// </summary>
		private int dataTableStep = 0;
		
		/// <summary>
		/// Receives every queued command and the error codes. It is told which controller to call
		/// back before each init, poll and refresh.
		/// </summary>
		private LV8960Receiver data8960Receiver = null;

		public LV8960Controller(LVAcqEmsDaiDataReceiver dr, LV8960Receiver dr2)
		{
			instrument = Instrument.LVDAC_8960;
			dataReceiver = dr;
			data8960Receiver = dr2;
			// Builds the voltage curve and the unscaled currents, so the solar lookup has data
			// before any solar setter runs.
			CreateSolarPanelVoltage();
			timerFirmwareLoop = new Timer();
			// Once started, Elapsed fires every 50 ms. StartInFirmware starts the timer only for
			// the simulated load types and sets the interval back to 50 each time.
			timerFirmwareLoop.Interval = 50;
            timerFirmwareLoop.Elapsed += new ElapsedEventHandler(OnFirmwareLoopTick);
			timerDeconnection = new Timer();
			// Reconnection delay: 20 s after SetReconnectedState(true), OnDeconnexionTick stops
			// this timer and sets reconnected.
			timerDeconnection.Interval = 20000;
			timerDeconnection.Elapsed += new ElapsedEventHandler(OnDeconnexionTick);
		}
		
		/*
		 * IDataTableProxy
		 */
		public void SetIDataTableProxy(IDataTableProxy proxy)
		{
			iDataTableProxy = proxy;
		}
		
		public void Set8960ControlMode(int controlMode)
		{
			_8960ControlMode = controlMode;
		}
		
		/// <summary>
		/// 0 gives 2.0, 1 gives 1.0 and 2 gives 0.75; any other value leaves pulleyRatio unchanged.
		/// With 2.0, a speed setpoint of 3000 is sent as 1500, and a raw speed of 1500 is reported
		/// as 3000.
		/// </summary>
		public void Set8960PulleyRatio(int pRatioMode)
		{
			switch(pRatioMode)
			{
				case 0:
					pulleyRatio = 2.0f;
				break;
				
				case 1:
					pulleyRatio = 1.0f;
				break;
				
				case 2:
					pulleyRatio = 0.75f;
				break;
				
				default:
				break;
			}
		}
		
		public int PowerSupplyType
		{
			get { return _8960PowerSupplyType; }
			set
			{
				_8960PowerSupplyType = value;
				// Choosing PowerSupply_AM21X queues the solar lookup at once from the current ipv
				// and vpv, whatever loadSwitch holds.
				if (value == LVEms8960.LoadType.PowerSupply_AM21X)
				{
					SetLookupSolarPanel();
				}
			}
		}
		
		public int LoadType
		{
			get { return _8960LoadType; }
			set
			{
				_8960LoadType = value;
				// Clearing initTime makes the next firmware tick take deltaT as 0, rather than the
				// time since the previous mode's clock started.
				initTime = 0;
			}
		}
			
		public void Set8960RecordData(RaltaLia.Settings.YesNo recordData)
		{
			_8960RecordData = recordData;
		}
		
		public RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.ThermistorType ThermistorType
		{
			get { return _8960ThermistorType; }
			set { _8960ThermistorType = value; }
		}
		
		public void Set8960OpStatus(int operationStatus)
		{
			// 0 means stopped and any other value means started.
			_8960Power = operationStatus == 0 ? RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.Power.stopped : RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.Power.started;
			powerBtnState = _8960Power;
			// Both states zero the simulated speed, torque and generator torque, so every change
			// of run state restarts the mechanical simulation from rest.
			if (powerBtnState == Power.stopped || powerBtnState == Power.started)
			{
				integratedSpeed = 0.0f;
				instantSpeed = 0.0f;
				instantTorque = 0.0f;
				tGen = 0.0f;
			}
		}

        public RaltaLia.GarmeTec.LVEmsCommon.LVEms8960.Power Get8960OpStatus()
        {
            return powerBtnState;
        }
		
		/// <summary>
		/// Copies the button state back into _8960Power after Build8960Cmd or a finished sweep has
		/// overwritten it.
		/// </summary>
		public void Update8960OpStatus()
		{
			_8960Power = powerBtnState;
		}
		
		public void Set8960Voltage(float value)
		{
			// Clamps to ±150: 200 stores 150 and −151 stores −150. NaN fails both comparisons and
			// is stored unchanged.
			if (value > VOLTAGE_LIMIT)
			{
				voltageValue = VOLTAGE_LIMIT;
				return;
			}
			
			if (value < -VOLTAGE_LIMIT)
			{
				voltageValue = -VOLTAGE_LIMIT;
				return;
			}
			
			voltageValue = value;
		}
		
		public void Set8960VoltagePlus(float value)
		{
			if (value > VOLTAGE_LIMIT)
			{
				voltagePlusValue = VOLTAGE_LIMIT;
				return;
			}
			
			// Positive-only variant: negative values store 0 and values over 150 store 150.
			if (value < 0)
			{
				voltagePlusValue = 0;
				return;
			}
			
			voltagePlusValue = value;
		}
		
		public void Set8960VoltageNeg(float value)
		{
			if (value < -VOLTAGE_LIMIT)
			{
				voltageNegValue = -VOLTAGE_LIMIT;
				return;
			}
			
			// Negative-only variant: positive values store 0 and values below −150 store −150.
			if (value > 0)
			{
				voltageNegValue = 0;
				return;
			}
			
			voltageNegValue = value;
		}
		
		public void Set8960Current(float value)
		{
			// Clamps to ±5 with the same pattern as Set8960Voltage.
			if (value > CURRENT_LIMIT)
			{
				currentValue = CURRENT_LIMIT;
				return;
			}
			
			if (value < -CURRENT_LIMIT)
			{
				currentValue = -CURRENT_LIMIT;
				return;
			}
			
			currentValue = value;
		}
		
		public void Set8960CurrentPlus(float value)
		{
			if (value > CURRENT_LIMIT)
			{
				currentPlusValue = CURRENT_LIMIT;
				return;
			}
			
			// Negative requests store 0 rather than the negative limit.
			if (value < 0)
			{
				currentPlusValue = 0;
				return;
			}
			
			currentPlusValue = value;
		}
		
		public void Set8960CurrentNeg(float value)
		{
			if (value < -CURRENT_LIMIT)
			{
				currentNegValue = -CURRENT_LIMIT;
				return;
			}
			
			// Positive requests store 0 rather than the positive limit.
			if (value > 0)
			{
				currentNegValue = 0;
				return;
			}
			
			currentNegValue = value;
		}
		
		public void Set8960ACSourceVoltage(float value)
		{
			// Same ±150 clamp as the DC voltage setter.
			if (value > VOLTAGE_LIMIT)
			{
				acSourceVoltageValue = VOLTAGE_LIMIT;
				return;
			}
			
			if (value < -VOLTAGE_LIMIT)
			{
				acSourceVoltageValue = -VOLTAGE_LIMIT;
				return;
			}
			
			acSourceVoltageValue = value;
		}
		
		public void Set8960ACSourceOffset(int value)
		{
			if (value > OFFSET_LIMIT)
			{
				acSourceOffsetValue = OFFSET_LIMIT;
				return;
			}
			
			if (value < -OFFSET_LIMIT)
			{
				acSourceOffsetValue = -OFFSET_LIMIT;
				return;
			}
			
			acSourceOffsetValue = value;
		}
		
		public void Set8960ACSourceFrequency(int value)
		{
			// Clamps to 10..100: 5 stores 10 and 120 stores 100.
			if (value > FREQUENCY_LIMIT_MAX)
			{
                acSourceFrequencyValue = FREQUENCY_LIMIT_MAX;
                return;
			}
			
			if (value < FREQUENCY_LIMIT_MIN)
			{
                acSourceFrequencyValue = FREQUENCY_LIMIT_MIN;
                return;
			}
			
			acSourceFrequencyValue = value;
		}

        public void Set8960AC50Voltage(float value)
        {
            // Stored unclamped, unlike the custom AC voltage.
            ac50VoltageValue = value;
        }

        public void Set8960AC60Voltage(float value)
        {
            ac60VoltageValue = value;
        }

        public void Set8960FloFloatVoltage(float value)
        {
            // Charge profile setters store their argument unchanged; CalculSourceParameter reads
            // the value on the next refresh.
            floFloatVoltage = value;
        }

        public void Set8960FlaMaxCurrent(float value)
        {
            flaMaxCurrent = value;
        }

		public void Set8960FlaGassingVoltage(float value)
        {
            flaGassingVoltage = value;
        }

		public void Set8960FlaCCurrent(float value)
        {
            flaCCurrent = value;
        }

		public void Set8960FlaFloatVoltage(float value)
        {
            flaFloatVoltage = value;
        }

		public void Set8960CvCurrent(float value)
        {
            cvCurrent = value;
        }

        public void Set8960CvCutoffVoltage(float value)
        {
            cvVoltageCutoff = value;
        }

        public void Set8960CvTCO(float value)
        {
            cvTco = value;
        }

        public void Set8960TcCurrent(float value)
        {
            tcCurrent = value;
        }

        public void Set8960TcTimeLimit(float value)
        {
            tcTimeLimit = value;
        }

		public void Set8960TcTCO(float value)
        {
            tcTco = value;
        }

        public void Set8960DVCurrent(float value)
        {
            dVCurrent = value;
        }

        public void Set8960DVdV(float value)
        {
            dVdV = value;
        }

		public void Set8960DVTCO(float value)
        {
            dVTco = value;
        }

        public void Set8960DTCurrent(float value)
        {
            dTCurrent = value;
        }

        public void Set8960DTdT(float value)
        {
            dTdT = value;
        }

		public void Set8960DTTCO(float value)
        {
            dTTco = value;
        }

		public void Set8960TscTCO(float value)
        {
            tscTco = value;
        }

		public void Set8960TscCurrent1(float value)
        {
            tscCurrent1 = value;
        }

		public void Set8960TscdT1(float value)
        {
            tscdT1 = value;
        }

        public void Set8960TscCurrent2(float value)
        {
            tscCurrent2 = value;
        }

        public void Set8960TscDuration2(float value)
        {
            tscDuration2 = value;
        }

        public void Set8960TscCurrent3(float value)
        {
            tscCurrent3 = value;
        }

        public void Set8960DisCurrent(float value)
        {
            disCurrent = value;
        }

        public void Set8960DisDuration(float value)
        {
            disDuration = value;
        }

		public void Set8960DisCutoffVoltage(float value)
        {
            disVoltageCutoff = value;
        }
		
		public void Set8960TqTorque2Quad(float value)
		{
			// Clamps to 0..TORQUE_LIMIT / pulleyRatio, using the ratio in force at this moment;
			// with ratio 0.75, a request of 5 stores 4.
			if (value < 0)
			{
				tqTorque2Quad = 0;
				return;
			}
			
			if (value > TORQUE_LIMIT / pulleyRatio)
			{
				tqTorque2Quad = TORQUE_LIMIT / pulleyRatio;
				return;
			}
			
			tqTorque2Quad = value;
		}
		
		public void Set8960SpPrimeMoverCW(float value)
		{
			// Clamps to 0..SPEED_LIMIT × pulleyRatio; with ratio 2, 6000 stores 5000 and −10
			// stores 0.
			if (value < 0)
			{
				spPrimeMoverCW = 0;
				return;
			}
			
			if (value > SPEED_LIMIT * pulleyRatio)
			{
				spPrimeMoverCW = SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			spPrimeMoverCW = value;
		}
		
		public void Set8960SpPrimeMoverCCW(float value)
		{
			// Mirror of the CW setter: positive values store 0, and values below −SPEED_LIMIT ×
			// pulleyRatio store that bound.
			if (value > 0)
			{
				spPrimeMoverCCW = 0;
				return;
			}
			
			if (value < -SPEED_LIMIT * pulleyRatio)
			{
				spPrimeMoverCCW = -SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			spPrimeMoverCCW = value;
		}
		
		public void Set8960SpCSPrimeMoverCW(float value)
		{
			if (value < 0)
			{
				spCSPrimeMoverCW = 0;
				return;
			}
			
			if (value > SPEED_LIMIT * pulleyRatio)
			{
				spCSPrimeMoverCW = SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			spCSPrimeMoverCW = value;
		}
		
		public void Set8960SpCSPrimeMoverCCW(float value)
		{
			if (value > 0)
			{
				spCSPrimeMoverCCW = 0;
				return;
			}
			
			if (value < -SPEED_LIMIT * pulleyRatio)
			{
				spCSPrimeMoverCCW = -SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			spCSPrimeMoverCCW = value;
		}
		
		public void Set8960SpSpeed4Quad(float value)
		{
			// The four-quadrant speed keeps its sign, clamped to ±SPEED_LIMIT × pulleyRatio.
			if (value > SPEED_LIMIT * pulleyRatio)
			{
				spSpeed4Quad = SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			if (value < -SPEED_LIMIT * pulleyRatio)
			{
				spSpeed4Quad = -SPEED_LIMIT * pulleyRatio;
				return;
			}
			
			spSpeed4Quad = value;
		}
		
		public void Set8960TqCTPrimeMoverCW(float value)
		{
			// Constant-torque CW setpoint, clamped to 0..TORQUE_LIMIT / pulleyRatio.
			if (value < 0)
			{
				tqCTPrimeMoverCW = 0;
				return;
			}
			
			if (value > TORQUE_LIMIT / pulleyRatio)
			{
				tqCTPrimeMoverCW = TORQUE_LIMIT  / pulleyRatio;
				return;
			}
			
			tqCTPrimeMoverCW = value;
		}
		
		public void Set8960TqCTPrimeMoverCCW(float value)
		{
			// CCW mirror, clamped to −TORQUE_LIMIT / pulleyRatio..0.
			if (value > 0)
			{
				tqCTPrimeMoverCCW = 0;
				return;
			}
			
			if (value < -TORQUE_LIMIT / pulleyRatio)
			{
				tqCTPrimeMoverCCW = -TORQUE_LIMIT  / pulleyRatio;
				return;
			}
			
			tqCTPrimeMoverCCW = value;
		}

		public void Set8960MlInertia(float value)
		{
			mlInertia = value;
		}
		
		public void Set8960MlTNCurve(float[,] value)
		{
			// Keeps the caller's array reference, so later changes to that array reach
			// CalculMLTorqueFromSpeed.
			mlTNCurve = value;
		}

		public void Set8960SsStartSpeed(float value)
		{
			ssStartSpeed = value;
		}
		
		public void Set8960SsFinishSpeed(float value)
		{
			ssFinishSpeed = value;
		}
		
		public void Set8960SsStepNumber(float value)
		{
			ssStepNumber = value;
		}
		
		public void Set8960SsStepTime(float value)
		{
			ssStepTime = value;
		}
		
		public void Set8960TsStartTorque(float value)
		{
			tsStartTorque = value;
		}
		
		public void Set8960TsFinishTorque(float value)
		{
			tsFinishTorque = value;
		}
		
		public void Set8960TsStepNumber(float value)
		{
			tsStepNumber = value;
		}
		
		public void Set8960TsStepTime(float value)
		{
			tsStepTime = value;
		}

		public void Set8960WtType(LVEms8960.WindTurbineType value)
		{
			// Each of the three wind setters recomputes sLimit, m and b immediately.
			wtType = value;
			CalculWindturbineParameter();
		}
		
		public void Set8960WtWindSpeed(float value)
		{
			wtWindSpeed = value;
			CalculWindturbineParameter();
		}
		
		public void Set8960WtAirDensity(float value)
		{
			wtAirDensity = value;
			CalculWindturbineParameter();
		}
		
		public void Set8960WtInertia(float value)
		{
			// Read on each tick, so there are no derived values to update.
			wtInertia = value;
		}
		
		public void Set8960WtGearRatio(float value)
		{
			wtGearRatio = value;
		}
		
		public void Set8960SpeNbrInSeries(int value)
		{
			// Rebuilds the voltage curve and then the current curve, in that order because the
			// voltage pass overwrites ipv. The lookup is sent to the module only on the supply
			// side.
			speNbrInSeries = value;
			CreateSolarPanelVoltage();
			CreateSolarPanelCurrent();
			if (!loadSwitch)
			{
				SetLookupSolarPanel();
			}
		}
		
		public void Set8960SpeNbrInParallel(int value)
		{
			// Only the current curve depends on the parallel count.
			speNbrInParallel = value;
			CreateSolarPanelCurrent();
			if (!loadSwitch)
			{
				SetLookupSolarPanel();
			}
		}
		
		public void Set8960SpeIrradiance(int value)
		{
			// Takes W/m² and stores a fraction of 1000: 800 stores 0.8. The float divisor keeps
			// the division from truncating to 0.
			speIrradiance = value/1000.0f;
			CreateSolarPanelCurrent();
			if (!loadSwitch)
			{
				SetLookupSolarPanel();
			}
		}
		
		public void Set8960HtType(LVEms8960.HydraulicTurbineType value)
		{
			htType = value;
		}
		
		public void Set8960HtVaneSpeedMax(float value)
		{
			htVaneSpeedMax = value;
		}
		
		public void Set8960HtVaneSpeed(float value)
		{
			htVaneSpeed = value;
		}
		
		public void Set8960HtInertia(float value)
		{
			htInertia = value;
		}
		
		
		public void Set8960BiMass(float value)
		{
			biMass = value;
		}

		public void Set8960BiWheelDiam(float value)
		{
			biWheelDiam = value;
		}
		
		public void Set8960BiCoeffRoll(float value)
		{
			biCoeffRoll = value;
		}

		public void Set8960BiGearRatio(float value)
		{
			biGearRatio = value;
		}
		
		public void Set8960BiArea(float value)
		{
			biArea = value;
		}
		
		public void Set8960BiDrag(float value)
		{
			biDrag = value;
		}

		public void Set8960BiAirDensity(float value)
		{
			biAirDensity = value;
		}

		public void Set8960BiWindSpeed(float value)
		{
			biWindSpeed = value;
		}

		public void Set8960BiRoadGrade(float value)
		{
			biRoadGrade = value;
		}

		public void Set8960BiPowerRider(float value)
		{
			biPowerRider = value;
		}
		
		public void Set8960LanguageAndUnits(byte language, byte units, byte analogOutputN)
		{
			language8960 = language;
			units8960 = units;
			analogOutputN8960 = analogOutputN;
			// Queues the language packet right after storing the three bytes.
			Set8960LanguageAndUnits();
		}

		public void Get8960LangAndUnits(ref byte language, ref byte units, ref byte nScale)
		{
			// Delegates to the receiver, which fills the three ref arguments.
			data8960Receiver.Get8960LangAndUnits(ref language, ref units, ref nScale);
		}
		
		public void ResetValues()
		{
			// Resets only the dV/dt profile step; the other profiles keep theirs until
			// StartInFirmware.
			dVdtStep = WithdVdt.ConstantCurrent;
            // Re-sends the solar lookup when the supply side runs the AM21X model.
            if (!loadSwitch && _8960PowerSupplyType == LVEms8960.LoadType.PowerSupply_AM21X)
			{
				SetLookupSolarPanel();
			}
		}

		/// <summary>
		/// Prepares the selected mode for a run, then queues a parameter packet through
		/// Refresh8960. On the supply side it rewinds the active charge profile to its first step
		/// and arms its counter, leaving the timer as it is. On the load side it starts or stops
		/// the 50 ms loop for the simulated loads and rewinds the sweeps.
		/// </summary>
		public void StartInFirmware(Power powerState)
		{
			_8960Power = powerState;
			if (!loadSwitch)
			{
                switch (_8960PowerSupplyType)
				{
                    case LVEms8960.LoadType.PowerSupply_AM21X:
					break;
					
                    case LVEms8960.LoadType.PowerSupply_FloatLeadAcid:
                        // Three mean blocks in the first step before the profile moves on;
                        // CalculSourceParameter checks for nbIteration <= 0.
                        nbIteration = 3;
                        floatStep = FloatLeadAcidState.Charging;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_FastLeadAcid:
						nbIteration = 3;
						// Starts at detection, not at BulkCharging, so the 5-weighted sampling in
						// ConvertData applies first.
						flaStep = FastLeadAcidState.DetectChargerType;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_WithVoltageCutoff:
						nbIteration = 3;
						cutOffStep = WithVoltageCutoff.ConstantCurrent;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_TimedCharge:
						nbIteration = 3;
						timedChargeStep = TimedCharge.ConstantCurrent;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_WithdVdt:
						nbIteration = 3;
						dVdtStep = WithdVdt.ConstantCurrent;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_WithdTdt:
						nbIteration = 3;
						dTdtStep = WithdTdt.ConstantCurrent;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_ThreeStepCharge:
						nbIteration = 3;
						threeStepChargeStep = ThreeStepCharge.ConstantCurrent;
					break;
					
                    case LVEms8960.LoadType.PowerSupply_Discharger:
						// The discharger counts raw replies, not blocks: three ConvertData calls
						// end its first step.
						nbIterationForDischarger = 3;
						dischargeStep = DischargeStep.ConstantCurrent;
					break;
					
					default:
					break;
				}
			}
			else
			{
                switch (_8960LoadType)
				{
					case LVEms8960.LoadType.MachineLoad:
                        if (powerState == Power.started)
                        {
                            timerFirmwareLoop.Interval = 50;
                            timerFirmwareLoop.Start();
                        }
                        else
                        {
                            timerFirmwareLoop.Stop();
                        }
					break;
					
					case LVEms8960.LoadType.Sweep_Speed:
						speedSweepStep = SpeedSweep.Init;
					break;
					
					case LVEms8960.LoadType.Sweep_Torque:
						torqueSweepStep = TorqueSweep.Init;
					break;
					
					case LVEms8960.LoadType.Windturbine:
                        if (powerState == Power.started)
                        {
                            timerFirmwareLoop.Interval = 50;
                            timerFirmwareLoop.Start();
                        }
                        else
                        {
                            timerFirmwareLoop.Stop();
                        }
					break;
					
					case LVEms8960.LoadType.Hydraulicturbine:
						if (powerState == Power.started)
                        {
                            timerFirmwareLoop.Interval = 50;
                            timerFirmwareLoop.Start();
                        }
                        else
                        {
                            timerFirmwareLoop.Stop();
                        }
					break;
					
					case LVEms8960.LoadType.Bicycle:
						if (powerState == Power.started)
                        {
                            timerFirmwareLoop.Interval = 50;
                            timerFirmwareLoop.Start();
                        }
                        else
                        {
                            timerFirmwareLoop.Stop();
                        }
					break;
					
					default:
						// Non-simulated load types stop the loop, so CalculTorqueFromSpeed and
						// Ask8960Speed no longer run.
						timerFirmwareLoop.Stop();
					break;
				}
			}

			Refresh8960();
		}
		
		/// <summary>
		/// Registers this controller with the receiver, computes the current side's parameters and
		/// queues the data request. The computation must come first, because Get8960CmdAskData
		/// encodes parameterType, voltage, current, speed and the other working fields as they
		/// stand. Each call can also advance a charge profile or a sweep by one step.
		/// </summary>
		public void Refresh8960()
		{
			data8960Receiver.Set8960Controller(this);
			if (!loadSwitch)
			{
				CalculSourceParameter();
				Ask8960data();
			}
			else
			{
				CalculLoadParameter();
				Ask8960data();
			}
		}
		
		public void Init8960()
		{
			// Sends COM_INIT with the working fields as they stand, without recomputing them.
			data8960Receiver.Set8960Controller(this);
			SetInit8960();
		}
		
		public void Poll8960()
		{
			data8960Receiver.Set8960Controller(this);
			Ask8960Switch();
		}

		public void SetLoadSwitch(bool value)
		{
			// Only stores the flag; the next refresh or start uses it.
			loadSwitch = value;
		}

		/// <summary>
		/// Decodes one reply into seven values and updates the live readings and the block
		/// averages. data must hold at least 15 bytes and realData at least 7. Four-byte fields are
		/// big-endian IEEE floats: the bytes are placed in an int and its bits are read as a float
		/// through a pointer, so bytes 3F 80 00 00 give 1.0.
		/// </summary>
		public unsafe void ConvertData(byte[] data, float[] realData)
		{
			int x;
			realData[0] = data[0];
			if (loadSwitch)
			{
				// Bytes 3..4 hold a signed 16-bit speed (FF FE gives −2), which is then multiplied
				// by pulleyRatio; bytes 5..8 hold torque, divided by pulleyRatio. Bytes 1..2 are
				// not read on this side.
				realData[1] = ((short) (data[3] * 256 + data[4])) * pulleyRatio;
				x = data[5] * 16777216 + data[6] * 65536 + data[7] * 256 + data[8];
				realData[2] = *(float*)(&x) / pulleyRatio;
			}
			else
			{
				// Supply side: bytes 1..4 hold the voltage and bytes 5..8 the current, both as
				// floats.
				x = data[1] * 16777216 + data[2] * 65536 + data[3] * 256 + data[4];
				realData[1] = *(float*)(&x);
				x = data[5] * 16777216 + data[6] * 65536 + data[7] * 256 + data[8];
				realData[2] = *(float*)(&x);
			}
			
			// Bytes 9..10 are the raw thermistor value, indexed into the temperature tables below;
			// byte 14 becomes a 0/1 flag.
			realData[3] = data[9] * 256 + data[10];
			realData[4] = data[11];
			realData[5] = data[12] * 256 + data[13];
			realData[6] = (data[14] == 0x00) ? 0.0f : 1.0f;
			
			// Keeps the previous temperature before liveTemperature is refreshed below.
			lastTemperature = liveTemperature;
			if (loadSwitch)
			{
				liveSpeed = realData[1];
				liveTorque = realData[2];
			}
			else
			{
				liveVoltage = realData[1];
				liveCurrent = realData[2];
			}
			// The cast binds before the division, so this is integer division of the raw value by
			// 16. The index is capped at 255; raw 4095 gives 255.
			x = (int)realData[3]/16;
			if (x > 255)
			{
				x = 255;
			}
			// NTC10KOhms uses lutT1 and every other thermistor uses lutT2; the table entry is
			// divided by 16.
			switch (_8960ThermistorType)
			{
				case LVEms8960.ThermistorType.NTC10KOhms:
					liveTemperature = LVEms8960.lutT1[x] / 16;
				break;
				default:
					liveTemperature = LVEms8960.lutT2[x] / 16;
				break;
			}
				
			// Closes a block; the reply that finds the count at 180 or more is not summed itself.
			// The averages divide by the actual count, and each closing decrements nbIteration.
			if (iterationForMean >= NB_ITERATION_FOR_MEAN)
			{
				lastMeanTemperature = meanTemperature;
				meanVoltage = sumVoltage/iterationForMean;
				meanCurrent = sumCurrent/iterationForMean;
				meanTemperature = sumTemperature/iterationForMean;
				iterationForMean = 0;
				sumVoltage = 0;
				sumCurrent = 0;
				sumTemperature = 0;
				
				nbIteration--;
				
				// meanDelay is the time between the last two closings: ticks / 10,000 gives whole
				// milliseconds (long division), then / 1000 gives seconds, so 300,000,000 ticks
				// give 30. At the first closing meanInitTime is 0, so meanDelay spans the whole
				// DateTime tick count.
				meanInitTime = meanNewTime;
				meanNewTime = DateTime.Now.Ticks;
				meanDelay = (meanNewTime - meanInitTime) / 10000; 
				meanDelay /=1000; 
			}
			else
			{
				// During fast lead-acid detection each reply counts five times, so a block closes
				// after 36 summed replies instead of 180, while the averages stay the same.
				if (!loadSwitch && _8960PowerSupplyType == LVEms8960.LoadType.PowerSupply_FastLeadAcid && flaStep == FastLeadAcidState.DetectChargerType)
				{
					sumVoltage += (liveVoltage*5);
					sumCurrent += (liveCurrent*5);
					sumTemperature += (liveTemperature*5);
					iterationForMean += 5;
				}
				else
				{
					sumVoltage += liveVoltage;
					sumCurrent += liveCurrent;
					sumTemperature += liveTemperature;
					iterationForMean++;
				}
			}
			
			// Decremented on every reply, whatever the mode; only StartInFirmware sets it back to
			// 3.
			nbIterationForDischarger--;
		}
		
		/// <summary>
		/// Decodes the fast instant packet, on the load side only. Bytes 0..1 hold the speed and
		/// bytes 2..3 the generator torque; in Remote_2 mode, bytes 4..5 hold the wind speed or the
		/// vane speed.
		/// </summary>
		public void ConvertInstantData(byte [] data)
		{
			if (loadSwitch)
			{
				instantSpeed = ((short) (data[0] * 256 + data[1]))* pulleyRatio;
				// Maps raw 0..4095 to −3..+3: 0 gives −3 and 4095 gives 3. Unlike the speed, this
				// value is not scaled by pulleyRatio.
				tGen = ((short) (data[2] * 256 + data[3])) / 4095.0f  * 6 + -3;
				if (_8960ControlMode == LVEms8960.ControlMode.Remote_2)
				{
					switch (_8960LoadType)
					{
						case LVEms8960.LoadType.Windturbine:
							// Maps raw 0..2047 to 0..12 and recomputes sLimit, m and b from the
							// new wind speed on every packet.
							wtWindSpeed = ((short) (data[4] * 256 + data[5])) / 2047.0f * 12 + 0;
							CalculWindturbineParameter();
						break;
						case LVEms8960.LoadType.Hydraulicturbine:
							// Maps raw 0..4095 to −htVaneSpeedMax..+htVaneSpeedMax: with max 10,
							// raw 0 gives −10 and 4095 gives 10.
							htVaneSpeed = ((short) (data[4] * 256 + data[5])) / 4095.0f * (2 * htVaneSpeedMax) - htVaneSpeedMax;
						break;
					}
				}
			}
		}
		
		public LVEms8960.DischargeStep Get8960DischargerStep()
		{
			return dischargeStep;
		}
		
		public LVEms8960.ChargeStep Get8960ChargerStep()
		{
			return chargeStep;
		}
		
		public double Get8960DischargerDuration()
		{
			return dischargerActivatedDuration;
		}
		
		public LVEms8960.StopParameter Get8960StopParameter()
		{
			return stopParameter;
		}
		
		public void SetReconnectedState(bool stateReconnected)
		{
			// true starts the 20 s timer and leaves reconnected as it is until that timer fires;
			// false clears reconnected at once.
			if (stateReconnected == true)
			{
				timerDeconnection.Start();
			}
			else
			{
				reconnected = false;
			}
		}
		
		public bool SetInit8960()
		{
			LVEmsCommand cmd = Get8960CmdInit();

			// Added with addNoChk, unlike the KeepLatestOnly used by most one-off commands here.
			return data8960Receiver.AddCommand8960(cmd, PoolAdding.addNoChk);
		}
		
		public bool Set8960LanguageAndUnits()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_8960_LU;
			// Four bytes: 0x01 followed by the language, units and analog output scale.
			cmd.command = new byte [4];
			cmd.command[0] = 0x01;
			cmd.command[1] = language8960;
			cmd.command[2] = units8960;
			cmd.command[3] = analogOutputN8960;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}
		
		public bool Set8960FrictionLookup(int [] table)
		{
			int x;
			byte[] buffer = new byte[2 * LOOKUP_FRICTION_8960_SIZE];
			// Checks the length before packing; any table other than 1024 entries throws.
			if (table.Length != LOOKUP_FRICTION_8960_SIZE)
			{
				throw new Exception("Friction table sizes differ!");
			}
			
			for (int i = 0; i < LOOKUP_FRICTION_8960_SIZE; i++)
			{
				// Each entry is packed big-endian from its low 16 bits, so 300 gives 01 2C; higher
				// bits are dropped.
				x = table[i];
				buffer[i * 2] = (byte)(x >> 8);
				buffer[i * 2 + 1] = (byte)(x & 0xFF);
			}
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_8960_TRANSFER_LUT;
			cmd.command = buffer;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}

		public bool Set8960FrictionCalibrationMode()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_CAL_MB;
			cmd.command = new byte [1];
			cmd.command[0] = (byte)Mode_05.FRICTION_CURVE_CALIBRATION;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}

		public bool Set8960CancelFrictionCalibrationMode()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_8960_CCAL;
			cmd.command = new byte [1];
			cmd.command[0] = 0x0E;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}
		
		public bool Set8960CopyDefaultFriction()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_CAL_CD;
			cmd.command = new byte [1];
			cmd.command[0] = (byte)Mode_66.COPYING_DEFAULT_TABLE;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}

		public bool Start8960()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_START;
			cmd.command = new byte [1];
			cmd.command[0] = 0x06;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}
		
		public bool Close8960()
		{
			LVEmsCommand cmd = Get8960CmdClose();

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}
		
		public void Reset8960DeconnectionTimer()
		{
			data8960Receiver.Reset8960DeconnectionTimer();
		}
		
		public bool Set8960OverwriteFrictionLUT()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_OVERWRITE_LUT;
			cmd.command = new byte [1];
			cmd.command[0] = 0x08;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;
			
			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}

		public float VanePosition
		{
			get { return instantVanePosition; }
		}

		public LVEmsCommand Get8960CmdInit()
		{
			// Building the packet has a side effect: Build8960Cmd sets _8960Power to started after
			// encoding it.
			byte[] buffer = Build8960Cmd();
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_INIT;
			cmd.command = buffer;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;
			
			return cmd;
		}

		public LVEmsCommand Get8960CmdSwitch()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.CMD_ENABLE_8960_SWITCH;
			cmd.command = new byte[1];
			cmd.command[0] = 0x0D;
			cmd.length = 15;
			cmd.module = Module.LVDAC_8960;
			
			return cmd;
		}
		
		public LVEmsCommand Get8960CmdClose()
		{
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_RESET;
			cmd.command = new byte[1];
			cmd.command[0] = 0x07;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;
			
			return cmd;
		}
		
		public LVEmsCommand Get8960CmdAskData()
		{
			byte[] buffer = Build8960Cmd();
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.CMD_ENABLE_8960_DATA;
			cmd.command = buffer;
			cmd.length = 15;
			cmd.module = Module.LVDAC_8960;
			
			return cmd;
		}

		/// <summary>
		/// Sets the working fields for the supply side. Each mode regulates one quantity and sends
		/// the limit of the other. Charge profiles are state machines that move at most one step
		/// per call. Their transitions require reconnected, except the countdowns out of their
		/// first steps; frequency and offset are zeroed for every DC mode.
		/// </summary>
		public void CalculSourceParameter()
		{
			switch (_8960PowerSupplyType)
			{
                case LVEms8960.LoadType.PowerSupply_DCVoltage_Positive_Negative:
					parameterType = ParameterType.Voltage;
					voltage = voltageValue;
					current = CURRENT_LIMIT;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_DCVoltage_Positive:
					parameterType = ParameterType.Voltage;
					voltage = voltagePlusValue;
					current = CURRENT_LIMIT;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_DCVoltage_Negative:
					parameterType = ParameterType.Voltage;
					voltage = voltageNegValue;
					current = CURRENT_LIMIT;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_AC:
					parameterType = ParameterType.ACVoltage;
					voltage = acSourceVoltageValue;
                    current = CURRENT_LIMIT;
					frequency = acSourceFrequencyValue;
					offset = acSourceOffsetValue;
				break;

                case LVEms8960.LoadType.PowerSupply_120:
                    parameterType = ParameterType.ACVoltage;
                    voltage = ac50VoltageValue;
                    current = CURRENT_LIMIT;
                    frequency = 50f;
                    offset = 0;
                break;

                case LVEms8960.LoadType.PowerSupply_240:
                    parameterType = ParameterType.ACVoltage;
                    voltage = ac60VoltageValue;
                    current = CURRENT_LIMIT;
                    frequency = 60f;
                    offset = 0;
                break;
				
                case LVEms8960.LoadType.PowerSupply_DCCurrent_Positive_Negative:
					parameterType = ParameterType.Current;
					voltage = VOLTAGE_LIMIT;
					current = currentValue;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_DCCurrent_Positive:
					parameterType = ParameterType.Current;
					voltage = VOLTAGE_LIMIT;
					current = currentPlusValue;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_DCCurrent_Negative:
					parameterType = ParameterType.Current;
					voltage = VOLTAGE_LIMIT;
					current = currentNegValue;
					frequency = 0;
					offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_FloatLeadAcid:
                    // Float charging regulates the same voltage in both steps; after three blocks
                    // only the reported chargeStep changes, to Float.
                    switch (floatStep)
                    {
                        case FloatLeadAcidState.Charging:
                            parameterType = ParameterType.Voltage;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            voltage = floFloatVoltage;
                            current = CURRENT_LIMIT;
                            if (nbIteration <= 0)
                            {
                                floatStep = FloatLeadAcidState.Floating;
                            }
                        break;

                        case FloatLeadAcidState.Floating:
                            parameterType = ParameterType.Voltage;
                            chargeStep = LVEms8960.ChargeStep.Float;
                            voltage = floFloatVoltage;
                            current = CURRENT_LIMIT;
                        break;

                        default:
                        break;
                    }
                    
                    frequency = 0;
                    offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_FastLeadAcid:
                    // Fast lead-acid charging: detection and bulk push flaMaxCurrent, the
                    // constant-voltage step holds flaGassingVoltage, and float holds
                    // flaFloatVoltage. With the defaults it sends 0.92 until the mean voltage
                    // reaches 14.4, then 14.4 until the mean current falls to 0.23 or less, then
                    // 13.8.
                    switch (flaStep)
                    {
                        case FastLeadAcidState.DetectChargerType:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = flaMaxCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                flaStep = FastLeadAcidState.BulkCharging;
                            }
                        break;

                        case FastLeadAcidState.BulkCharging:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.Bulk;
                            current = flaMaxCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (meanVoltage >= flaGassingVoltage && reconnected)
                            {
                                flaStep = FastLeadAcidState.ConstantVoltage;
                            }
                        break;

                        case FastLeadAcidState.ConstantVoltage:
                            parameterType = ParameterType.Voltage;
                            chargeStep = LVEms8960.ChargeStep.ConstantVoltage;
                            voltage = flaGassingVoltage;
                            current = CURRENT_LIMIT;
                            if (meanCurrent <= flaCCurrent && reconnected)
                            {
                                stopParameter = StopParameter.TransitionToFloat;
                                flaStep = FastLeadAcidState.Floating;
                            }
                        break;

                        case FastLeadAcidState.Floating:
                            parameterType = ParameterType.Voltage;
                            chargeStep = LVEms8960.ChargeStep.Float;
                            voltage = flaFloatVoltage;
                            current = CURRENT_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_WithVoltageCutoff:
                    // Voltage-cutoff charging holds cvCurrent until the mean temperature passes
                    // cvTco or the mean voltage passes cvVoltageCutoff. Temperature is tested
                    // first, so its reason is recorded when both hold. Finishing sends current 0.
                    switch (cutOffStep)
                    {
                        case WithVoltageCutoff.ConstantCurrent:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = cvCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                cutOffStep = WithVoltageCutoff.RestOfTheProcess;
                            }
                        break;

                        case WithVoltageCutoff.RestOfTheProcess:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.RestOfTheProcess;
                            current = cvCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (meanTemperature > cvTco && reconnected)
                            {
                                stopParameter = StopParameter.TCOReachedOrLimitExceeded;
                                cutOffStep = WithVoltageCutoff.ChargeFinished;
                            }
                            else if (meanVoltage > cvVoltageCutoff && reconnected)
                            {
                                stopParameter = StopParameter.VoltageCuttofReachedOrLimitExceeded;
                                cutOffStep = WithVoltageCutoff.ChargeFinished;
                            }
                        break;

                        case WithVoltageCutoff.ChargeFinished:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.OutputOff;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
                    
                    // Raised on every refresh while the live temperature stays at or below
                    // TEMP_MIN and the run is started, in every step including ChargeFinished.
                    if (liveTemperature <= TEMP_MIN && reconnected && powerBtnState == Power.started)
                    {
                        data8960Receiver.SetErrorType8960(ErrorType.ERR_8960_TMP_LOW);
                    }
				break;
				
                case LVEms8960.LoadType.PowerSupply_TimedCharge:
                    switch (timedChargeStep)
                    {
                        case TimedCharge.ConstantCurrent:
                            // Restamped on each call during the first step, so the time limit
                            // counts from the last refresh before RestOfTheProcess.
                            initTime = DateTime.Now.Ticks;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = tcCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                timedChargeStep = TimedCharge.RestOfTheProcess;
                            }
                        break;

                        case TimedCharge.RestOfTheProcess:
                            newTime = DateTime.Now.Ticks;
                            // This local deltaT, in seconds, hides the long field of the same name
                            // used by the firmware loop. tcTimeLimit is in hours: 15 gives 54,000
                            // s.
                            double deltaT = newTime - initTime;
                            deltaT /=  10000000;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.RestOfTheProcess;
                            current = tcCurrent;
                            voltage = VOLTAGE_LIMIT;
                            // The first test covers both the temperature and the time limit, so a
                            // run that times out records TimedChargeTCOReachedOrLimitExceeded.
                            // Low-temperature protection applies only after 120 s.
                            if (meanTemperature > tcTco || deltaT > tcTimeLimit * 3600)
                            {
                                if (reconnected)
                                {
                                    stopParameter = StopParameter.TimedChargeTCOReachedOrLimitExceeded;
                                    timedChargeStep = TimedCharge.ChargeFinished;
                                }
                            }
                            else if (deltaT > tcTimeLimit * 3600 && reconnected)
                            {
                                stopParameter = StopParameter.TimeElapsedOrLimitExceeded;
                                timedChargeStep = TimedCharge.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                timedChargeStep = TimedCharge.ChargeFinished;
                            }
                        break;

                        case TimedCharge.ChargeFinished:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.OutputOff;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
                    
                    if (liveTemperature <= TEMP_MIN && reconnected && powerBtnState == Power.started)
                    {
                        data8960Receiver.SetErrorType8960(ErrorType.ERR_8960_TMP_LOW);
                    }
				break;
				
                case LVEms8960.LoadType.PowerSupply_WithdVdt:
                    switch (dVdtStep)
                    {
                        case WithdVdt.ConstantCurrent:
                            initTime = DateTime.Now.Ticks;
                            // The peak is cleared while still in the first step, so only the means
                            // from RestOfTheProcess count toward it.
                            maxVoltage = 0;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = dVCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                dVdtStep = WithdVdt.RestOfTheProcess;
                            }
                        break;

                        case WithdVdt.RestOfTheProcess:
                            newTime = DateTime.Now.Ticks;
                            double deltaT = newTime - initTime;
                            deltaT /=  10000000;
                            // Tracks the peak mean voltage; the charge ends once the mean falls
                            // more than dVdV below it. With a peak of 14.6 and dVdV 0.065, a mean
                            // under 14.535 ends the charge, recorded by the first test as
                            // DVdtTCOReachedOrLimitExceeded.
                            if (meanVoltage > maxVoltage)
                            {
                                maxVoltage = meanVoltage;
                            }
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.RestOfTheProcess;
                            current = dVCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (meanTemperature > dVTco || (meanVoltage - maxVoltage) < -dVdV)
                            {
                                if (reconnected)
                                {
                                    stopParameter = StopParameter.DVdtTCOReachedOrLimitExceeded;
                                    dVdtStep = WithdVdt.ChargeFinished;
                                }
                            }
                            else if ((meanVoltage - maxVoltage) < -dVdV && reconnected)
                            {
                                stopParameter = StopParameter.TerminationVoltageReachedOrLimitExceeded;
                                dVdtStep = WithdVdt.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                dVdtStep = WithdVdt.ChargeFinished;
                            }
                        break;

                        case WithdVdt.ChargeFinished:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.OutputOff;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
                    
                    if (liveTemperature <= TEMP_MIN && reconnected && powerBtnState == Power.started)
                    {
                        data8960Receiver.SetErrorType8960(ErrorType.ERR_8960_TMP_LOW);
                    }
				break;
				
                case LVEms8960.LoadType.PowerSupply_WithdTdt:
                    switch (dTdtStep)
                    {
                        case WithdTdt.ConstantCurrent:
                            initTime = DateTime.Now.Ticks;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = dTCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                dTdtStep = WithdTdt.RestOfTheProcess;
                            }
                        break;

                        case WithdTdt.RestOfTheProcess:
                            newTime = DateTime.Now.Ticks;
                            double deltaT = newTime - initTime;
                            deltaT /=  10000000;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.RestOfTheProcess;
                            current = dTCurrent;
                            voltage = VOLTAGE_LIMIT;
                            // Rate of mean temperature rise per minute between consecutive blocks.
                            // A rise of 0.5 over a meanDelay of 30 s gives 1.0, which exceeds the
                            // default 0.85 and ends the charge. The rate changes only when a block
                            // closes.
                            if (meanTemperature > dTTco || (meanTemperature - lastMeanTemperature) / meanDelay * 60 > dTdT)
                            {
                                if (reconnected)
                                {
                                    stopParameter = StopParameter.DTdtTCOReachedOrLimitExceeded;
                                    dTdtStep = WithdTdt.ChargeFinished;
                                }
                            }
                            else if ((meanTemperature - lastMeanTemperature) / meanDelay * 60 > dTdT && reconnected)
                            {
                                stopParameter = StopParameter.TerminationTemperatureReachedOrLimitExceeded;
                                dTdtStep = WithdTdt.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                dTdtStep = WithdTdt.ChargeFinished;
                            }
                        break;

                        case WithdTdt.ChargeFinished:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.OutputOff;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
                    
                    if (liveTemperature <= TEMP_MIN && reconnected && powerBtnState == Power.started)
                    {
                        data8960Receiver.SetErrorType8960(ErrorType.ERR_8960_TMP_LOW);
                    }
				break;

				case LVEms8960.LoadType.PowerSupply_ThreeStepCharge:
                    switch (threeStepChargeStep)
                    {
                        case ThreeStepCharge.ConstantCurrent:
                            initTime = DateTime.Now.Ticks;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.ConstantCurrent;
                            current = tscCurrent1;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIteration <= 0)
                            {
                                threeStepChargeStep = ThreeStepCharge.Step1;
                            }
                        break;

                        // Step1 holds tscCurrent1 until the temperature rate exceeds tscdT1, then
                        // restarts the clock for Step2. Step2 holds tscCurrent2 for tscDuration2
                        // minutes, then Step3 holds tscCurrent3 with no time limit. TCO and
                        // low-temperature protection can end every step and are tested before the
                        // step changes.
                        case ThreeStepCharge.Step1:
                            newTime = DateTime.Now.Ticks;
                            double deltaT = newTime - initTime;
                            deltaT /= 10000000;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.Step1;
                            current = tscCurrent1;
                            voltage = VOLTAGE_LIMIT;
                            if (meanTemperature > tscTco && reconnected)
                            {
                                stopParameter = StopParameter.ThreeStepTCOReachedOrLimitExceeded;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                            else if ((meanTemperature - lastMeanTemperature) / meanDelay * 60 > tscdT1 && reconnected)
                            {
                                initTime = DateTime.Now.Ticks;
                                threeStepChargeStep = ThreeStepCharge.Step2;
                            }
                        break;
                        
                        case ThreeStepCharge.Step2:
                            newTime = DateTime.Now.Ticks;
                            deltaT = newTime - initTime;
                            deltaT /= 10000000;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.Step2;
                            current = tscCurrent2;
                            voltage = VOLTAGE_LIMIT;
                            if (meanTemperature > tscTco && reconnected)
                            {
                                stopParameter = StopParameter.ThreeStepTCOReachedOrLimitExceeded;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                            else if (deltaT > tscDuration2 * 60 && reconnected)
                            {
                                threeStepChargeStep = ThreeStepCharge.Step3;
                            }
                        break;
                        
                        case ThreeStepCharge.Step3:
                            newTime = DateTime.Now.Ticks;
                            deltaT = newTime - initTime;
                            deltaT /= 10000000;
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.Step3;
                            current = tscCurrent3;
                            voltage = VOLTAGE_LIMIT;
                            if (meanTemperature > tscTco && reconnected)
                            {
                                stopParameter = StopParameter.ThreeStepTCOReachedOrLimitExceeded;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                            else if (liveTemperature <= TEMP_MIN && deltaT > 120 && reconnected)
                            {
                                stopParameter = StopParameter.MinTempProtection;
                                threeStepChargeStep = ThreeStepCharge.ChargeFinished;
                            }
                        break;
                        
                        case ThreeStepCharge.ChargeFinished:
                            parameterType = ParameterType.Current;
                            chargeStep = LVEms8960.ChargeStep.OutputOff;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
                    if (liveTemperature <= TEMP_MIN && reconnected && powerBtnState == Power.started)
                    {
                        data8960Receiver.SetErrorType8960(ErrorType.ERR_8960_TMP_LOW);
                    }
				break;
				
                case LVEms8960.LoadType.PowerSupply_Discharger:
                    switch (dischargeStep)
                    {
                        case DischargeStep.ConstantCurrent:
                            // The discharger sinks current by sending the negated disCurrent, so 1
                            // goes out as −1. The reported duration is reset while in this step.
                            initTime = DateTime.Now.Ticks;
                            dischargerActivatedDuration = 0.0;
                            parameterType = ParameterType.Current;
                            current = -disCurrent;
                            voltage = VOLTAGE_LIMIT;
                            if (nbIterationForDischarger <= 0)
                            {
                                dischargeStep = DischargeStep.RestOfTheProcess;
                            }
                        break;

                        case DischargeStep.RestOfTheProcess:
                            newTime = DateTime.Now.Ticks;
                            double deltaT = newTime - initTime;
                            deltaT /= 10000000;
                            dischargerActivatedDuration = deltaT;
                            parameterType = ParameterType.Current;
                            current = -disCurrent;
                            voltage = VOLTAGE_LIMIT;
                            // The cutoff compares the live voltage, not the block mean, so a
                            // single low reply ends the discharge. Both endings report the full
                            // disDuration × 60 as the duration.
                            if (liveVoltage < disVoltageCutoff && reconnected)
                            {
                                stopParameter = StopParameter.DischargeVoltageCutoffReachedOrLimitExceeded;
                                dischargeStep = DischargeStep.DischargeFinished;
                                dischargerActivatedDuration = disDuration * 60;
                            }
                            else if (deltaT > disDuration * 60 && reconnected)
                            {
                                stopParameter = StopParameter.DischargeTimeElapsedOrLimitExceeded;
                                dischargeStep = DischargeStep.DischargeFinished;
                                dischargerActivatedDuration = disDuration * 60;
                            }
                        break;

                        case DischargeStep.DischargeFinished:
                            parameterType = ParameterType.Current;
                            current = 0;
                            voltage = VOLTAGE_LIMIT;
                        break;

                        default:
                        break;
                    }

                    frequency = 0;
                    offset = 0;
				break;
				
                case LVEms8960.LoadType.PowerSupply_AM21X:
					// Only the parameter type is set. The curve itself reaches the module through
					// SetLookupSolarPanel, and the other working fields keep the previous mode's
					// values.
					parameterType = ParameterType.SolarPanel;
				break;
				
				default:
				break;
			}
		}
		
		/// <summary>
		/// Sets the working fields for the load side. Manual modes send a speed or a torque and
		/// zero the other. Simulated loads set only the inertia, because Ask8960Speed sends their
		/// speed. Sweeps step the speed or the torque over time.
		/// </summary>
		public void CalculLoadParameter()
		{
			switch (_8960LoadType)
			{
				case LVEms8960.LoadType.ManualMode_2Quad:
					parameterType = ParameterType.Torque;
					torque = tqTorque2Quad;
					speed = 0;
				break;
				
				case LVEms8960.LoadType.ManualMode_1QuadCW:
					parameterType = ParameterType.Speed;
					speed = spPrimeMoverCW;
					torque = 0;
				break;
				
				case LVEms8960.LoadType.ManualMode_1QuadCCW:
					parameterType = ParameterType.Speed;
					speed = spPrimeMoverCCW;
					torque = 0;
				break;

				case LVEms8960.LoadType.ManualMode_1QuadCW_ConstantSpeed:
					parameterType = ParameterType.Speed;
					speed = spCSPrimeMoverCW;
					torque = 0;
				break;
				
				case LVEms8960.LoadType.ManualMode_1QuadCCW_ConstantSpeed:
					parameterType = ParameterType.Speed;
					speed = spCSPrimeMoverCCW;
					torque = 0;
				break;

				case LVEms8960.LoadType.ManualMode_4QuadSpeed:
					parameterType = ParameterType.Speed;
					speed = spSpeed4Quad;
					torque = 0;
				break;

				case LVEms8960.LoadType.ManualMode_1QuadCW_ConstantTorque:
					parameterType = ParameterType.Torque;
					torque = tqCTPrimeMoverCW;
					speed = 0;
				break;

				case LVEms8960.LoadType.ManualMode_1QuadCCW_ConstantTorque:
					parameterType = ParameterType.Torque;
					torque = tqCTPrimeMoverCCW;
					speed = 0;
				break;

				// Only the inertia changes; the speed and torque in the packet keep their previous
				// values.
				case LVEms8960.LoadType.MachineLoad:
					inertia = mlInertia;
				break;

                case LVEms8960.LoadType.Sweep_Speed: 
		            switch(speedSweepStep)
                    {
						// Init restamps initTime on every refresh, so the sweep clock starts at
						// the refresh where powerBtnState is first seen as started.
						case SpeedSweep.Init:
							initTime = System.DateTime.Now.Ticks;
							dataTableStep = 1;
							parameterType = ParameterType.Speed;
							speed = ssStartSpeed;
							torque = 0;
							if (powerBtnState == Power.started)
							{
                                speedSweepStep = SpeedSweep.Process;
							}
							data8960Receiver.SetEndSweep(false);
						break;

						case SpeedSweep.Process:
						
							newTime = System.DateTime.Now.Ticks;
							double deltaT = newTime - initTime;
							deltaT /= 10000000;
							parameterType = ParameterType.Speed;
							// Speed for the current step, clamped at the finish speed in either
							// direction. Sweeping 0 to 1000 in 25 steps, step 1 sends 0, step 2
							// sends 40 and step 26 sends 1000. dataTableStep advances only after
							// the 15 s dwell, then every ssStepTime seconds.
							speed = ( dataTableStep - 1 )*(ssFinishSpeed-ssStartSpeed)/ssStepNumber + ssStartSpeed ;
							if(ssFinishSpeed > ssStartSpeed)
							{
								if(speed> ssFinishSpeed)
								{
									speed = ssFinishSpeed;
								}
							}
							else
							{
								if(speed< ssFinishSpeed)
								{
									speed = ssFinishSpeed;
								}
							}
							torque = 0;
							
							// Records before advancing, so each record captures the speed held
							// during the step that is ending. With a 15 s dwell and 5 s steps,
							// records fall just after 15, 20, 25 s and so on, at most one per
							// refresh.
							if(deltaT > ( ssInitTime + ssStepTime*(dataTableStep-1)))
							{
								if(iDataTableProxy != null && _8960RecordData == YesNo.Yes)
								{
									iDataTableProxy.RecordData();
								}
								dataTableStep++;
							}
							
							// The sweep ends at ssInitTime + ssStepTime × ssStepNumber, which is
							// 15 + 5 × 25 = 140 s with the defaults.
							if(deltaT >= ( ssInitTime + ssStepTime * (ssStepNumber)))
							{
                                speedSweepStep = SpeedSweep.Stop;
							}
							
						break;
						
						case SpeedSweep.Stop:
							
							// Stop sets _8960Power to stopped and signals the end on every refresh
							// until StartInFirmware rewinds the sweep.
							newTime = System.DateTime.Now.Ticks;
							deltaT = newTime - initTime;
							deltaT /= 10000000;
							_8960Power = Power.stopped;
							data8960Receiver.SetEndSweep(true);
						break;
					}
				break;

				case LVEms8960.LoadType.Sweep_Torque: 
					switch(torqueSweepStep)
					{
						case TorqueSweep.Init:
							initTime = System.DateTime.Now.Ticks;
							dataTableStep = 1;
							parameterType = ParameterType.Torque;
							torque = tsStartTorque;
							speed = 0;
							if (powerBtnState == Power.started)
							{
                                torqueSweepStep = TorqueSweep.Process;
							}
							data8960Receiver.SetEndSweep(false);
						break;

						case TorqueSweep.Process:
							
							newTime = System.DateTime.Now.Ticks;
							double deltaT = newTime - initTime;
							deltaT /=  10000000;
							parameterType = ParameterType.Torque;
							// The step index comes straight from elapsed time: at 12 s with 5 s
							// steps it is 2, so a sweep from 0 to 3 over 25 steps gives 0.24. The
							// result is clamped at the finish torque in either direction.
							torque = ((int) (deltaT/tsStepTime))*(tsFinishTorque-tsStartTorque)/tsStepNumber + tsStartTorque ;
							if(tsFinishTorque > tsStartTorque)
							{
								if(torque> tsFinishTorque)
								{
									torque = tsFinishTorque;
								}
							}
							else
							{
								if(torque< tsFinishTorque)
								{
									torque = tsFinishTorque;
								}
							}
							speed =0;

							// Records at the end of each step period, after tsStepTime ×
							// dataTableStep seconds.
							if(deltaT > ( tsStepTime * (dataTableStep)))
							{
								if(iDataTableProxy != null && _8960RecordData == YesNo.Yes)
								{
									iDataTableProxy.RecordData();
								}
								dataTableStep++;
							}
							
							// The torque sweep runs for tsStepNumber + 1 periods. Example: 26 × 5
							// = 130 s.
							if(deltaT >= ( tsStepTime * ( tsStepNumber + 1)))
							{
                                torqueSweepStep = TorqueSweep.Stop;
							}

						break;
						
						// Same ending as the speed sweep: stopped is forced on every refresh until
						// StartInFirmware rewinds the sweep.
						case TorqueSweep.Stop:
							_8960Power = Power.stopped;
							data8960Receiver.SetEndSweep(true);
						break;
					}
				break;

				case LVEms8960.LoadType.Windturbine:
					inertia = wtInertia;
				break;

				case LVEms8960.LoadType.Hydraulicturbine:
					inertia = htInertia;
				break;
				
				case LVEms8960.LoadType.Bicycle:
					// Inertia from mass and wheel diameter, reflected through the gear ratio: 90 ×
					// 700 × 700 / 1000 / 18 / 18 ≈ 136.1 with the defaults.
					inertia = biMass * biWheelDiam * biWheelDiam / 1000 / biGearRatio / biGearRatio;
				break;
				
				default:
				break;
			}
		}
		
		/// <summary>
		/// Runs every 50 ms on the load side. It measures the ticks since the previous tick,
		/// computes torque from the latest speed and sends the integrated speed. The first tick
		/// after initTime is cleared uses deltaT 0, which gives no speed change.
		/// </summary>
		private void OnFirmwareLoopTick(object sender, EventArgs e)
        {
			if (loadSwitch)
			{
				if (initTime == 0)
				{
					newTime = DateTime.Now.Ticks;
					deltaT = 0;
					initTime = newTime;
				}
				else
				{
					newTime = DateTime.Now.Ticks;
					deltaT = newTime - initTime;
					initTime = newTime;
				}
				CalculTorqueFromSpeed();
				Ask8960Speed();
			}
        }
		
		private void OnDeconnexionTick(object sender, EventArgs e)
        {
			// Stopping the timer here makes it fire once per SetReconnectedState(true).
			timerDeconnection.Stop();
			reconnected = true;
		}

		/// <summary>
		/// Computes instantTorque for the simulated load type and scales it by pulleyRatio. For
		/// vertical-axis and passive-drag turbines, the shaft speed is divided by the gear ratio
		/// before the model and the torque afterwards. instantSpeed itself keeps the divided value
		/// until the next instant packet.
		/// </summary>
		private void CalculTorqueFromSpeed()
		{
			switch (_8960LoadType)
			{
				case LVEms8960.LoadType.MachineLoad:
					instantTorque = CalculMLTorqueFromSpeed(instantSpeed);
				break;

				case LVEms8960.LoadType.Windturbine:
					switch(wtType)
					{
						case LVEms8960.WindTurbineType.VerticalAxis:
							instantSpeed /= wtGearRatio;
						break;
						
						case LVEms8960.WindTurbineType.PassiveDrag:
							instantSpeed /= wtGearRatio;
						break;
					}
					instantTorque = CalculWTTorqueFromSpeed(instantSpeed);

					switch(wtType)
					{
						case LVEms8960.WindTurbineType.VerticalAxis:
							instantTorque /= wtGearRatio;
						break;
						
						case LVEms8960.WindTurbineType.PassiveDrag:
							instantTorque /= wtGearRatio;
						break;
					}
				break;
				
				case LVEms8960.LoadType.Hydraulicturbine:
					// The vane position is updated first, so the torque uses this tick's opening.
					CalculVanePosition();
					instantTorque = CalculHTTorqueFromSpeed(instantSpeed);
				break;
				
				case LVEms8960.LoadType.Bicycle:
					instantTorque = CalculBiTorqueFromSpeed(instantSpeed);
				break;
			}
			
			instantTorque *= pulleyRatio;
		}
		
		private void CalculWindturbineParameter()
		{
			// With wind speed 12.5, sLimit is 118.85491 × 12.5 / 0.6 ≈ 2476. A zero wind speed
			// gives sLimit 0 and a zero slope, so for the polynomial types every speed at or above
			// 0 gets torque 0.
			sLimit = 118.85491f * wtWindSpeed / WT_RAY;
			m = CalculWTSlopeFromSpeed(sLimit);
			b = -(m * sLimit);
		}
		
		private void CalculVanePosition()
		{
			// deltaT ticks / 10,000,000 give seconds, so a vane speed of 10 over a 0.05 s tick
			// adds 0.5. The position is then clamped to 0..100.
			instantVanePosition += deltaT / 10000000.0f * htVaneSpeed;
			if (instantVanePosition < 0)
			{
				instantVanePosition = 0;
			}
			if (instantVanePosition > SP_RP)
			{
				instantVanePosition = SP_RP;
			}
		}
		
		/// <summary>
		/// The vane factor is quadratic in the opening and normalised to 1 at full opening (x =
		/// 25). It is multiplied by 3.6 and by a cubic in speed, and a term linear in speed is
		/// subtracted, giving turbineP. turbineP is then divided by the angular speed to get
		/// torque.
		/// </summary>
		private float CalculHTTorqueFromSpeed(float s)
		{
			double p0 = 0.0001728;
			double p1 = 0.01993;
			double p2 = 1.007198499707e-008;
			double p3 = 6.523102120667e-006;
			double p4 = 0.075793553088;
			double p5 = 0.4465280090267;
			double x = instantVanePosition * 25 / 100;
			double x2 = x * x;
			double xM = 25;
			double x2M = xM * xM;
			double scale = 360;
			double y = s;
			double y2 = y * y;
			double y3 = y * y * y;
			// The coefficients follow the receiver's AC network; any other network keeps the
			// initial set, which matches the Volt240Hz50 set.
			switch (data8960Receiver.ACNetwork)
			{
				case ACNetwork.Volt240Hz50:
				case ACNetwork.Volt240Hz50_BusSide:
					p0 = 0.0001728;
					p1 = 0.01993;
					p2 = 1.007198499707e-008;
					p3 = 6.523102120667e-006;
					p4 = 0.075793553088;
					p5 = 0.4465280090267;
				break;
				
				case ACNetwork.Volt120Hz60:
				case ACNetwork.Volt120Hz60_BusSide:
					p0 = 0.0001728;
					p1 = 0.01993;
					p2 = 1.7822e-008;
					p3 = 1.06427e-005;
					p4 = 0.089898989;
					p5 = 0.935841238;
				break;
			}
			turbineP = (-p0 * x2 + p1 * x) / (-p0 * x2M + p1 * xM) * scale / 100 * (-p2 * y3 + p3 * y2 + p4 * y + p5) + -1.8849556670552816 * y / 60;
			// Below 20, the divisor uses 20 instead of s, so zero and negative speeds neither
			// divide by zero nor flip the torque's sign. At s = 10 the torque is turbineP × 60 /
			// (2π × 20).
			if (s < 20)
			{
				return (float) (turbineP * 60 / (2 * Math.PI * 20));
			}
			return (float) (turbineP * 60 / (2 * Math.PI * s));
		}

		/// <summary>
		/// PropellerAngle and VerticalAxis share the polynomial in |s| below sLimit and the line
		/// above it. The comparison with sLimit uses the signed s, so negative speeds take the
		/// polynomial. PassiveDrag interpolates Cq instead.
		/// </summary>
		private float CalculWTTorqueFromSpeed(float s)
		{
			float sAbs = Math.Abs(s);
			float torque = 0.0f;
			float R = WT_RAY;
			
			switch(wtType)
			{
				case LVEms8960.WindTurbineType.PropellerAngle:
				case LVEms8960.WindTurbineType.VerticalAxis:
					R = WT_RAY;
					if (s < sLimit)
					{
						// A zero wind speed would divide by zero in the polynomial, so the torque
						// is 0 below sLimit.
						if (wtWindSpeed == 0)
						{
							torque = 0;
						}
						else
						{
							torque = (float)(wtAirDensity * (A0 * Math.Pow((double)R, 9) * Math.Pow((double)sAbs, 6) / Math.Pow((double)wtWindSpeed, 4) - 
									A1 * Math.Pow((double)R, 8) * Math.Pow((double)sAbs, 5) / Math.Pow((double)wtWindSpeed, 3) + 
									A2 * Math.Pow((double)R, 7) * Math.Pow((double)sAbs, 4) / Math.Pow((double)wtWindSpeed, 2) - 
									A3 * Math.Pow((double)R, 6) * Math.Pow((double)sAbs, 3) / wtWindSpeed + A4 * Math.Pow((double)R, 5) * Math.Pow((double)sAbs, 2) + 
									A5 * Math.Pow((double)R, 4) * sAbs * wtWindSpeed + A6 * Math.Pow((double)R, 3) * Math.Pow((double)wtWindSpeed, 2)));
						}
					}
					else
					{
						torque = m * s + b;
					}
				break;
				
				case LVEms8960.WindTurbineType.PassiveDrag:
					R = WT_RAY_PASSIVE;
					// The tip-speed ratio uses the passive-drag radius; the caller has already taken
					// the speed through the gear ratio. Wind speed must be non-zero here, since it
					// is a divisor.
					float tsr = (float)(2*Math.PI*R*sAbs/(60*wtWindSpeed));
					float coeffCq;
					// tsr is negative only with a negative wind speed, which takes the first table
					// value.
					if(tsr < 0)
					{
						coeffCq = 0.006f;
					}
					else if(tsr > 16.2)
					{
						coeffCq = 0.000f;
					}
					else
					{
						// Linear interpolation between row (int)(tsr × 5) and the next row. tsr
						// 2.3 falls halfway between rows 11 and 12 (0.0068 and 0.008), giving
						// 0.0074.
						coeffCq = (Cq[(int)(tsr*5)+1, 1]-Cq[(int)(tsr*5), 1])*(tsr*5-(int)(tsr*5)) + Cq[(int)(tsr*5), 1];
					}
					
					// Torque = Cq × ρ × V² × R × πR² / 2, with R the passive-drag radius.
					torque = coeffCq * wtAirDensity * (float)Math.Pow((double)wtWindSpeed, 2) * R * (float)Math.PI * R * R / 2;
				break;
			}
			return torque;
		}
		
		/// <summary>
		/// Derivative of the torque polynomial with respect to speed. Each power of s drops by one
		/// and appears as a factor, and the constant A6 term vanishes. It uses the signed s, which
		/// CalculWindturbineParameter passes as sLimit.
		/// </summary>
		private float CalculWTSlopeFromSpeed(float s)
		{
			float m;
			float R = WT_RAY;
			if (wtWindSpeed == 0)
			{
				m = 0;
			}
			else
			{
				m = (float)(wtAirDensity *(A0 * Math.Pow((double)R, 9) * 6 * Math.Pow((double)s, 5) / Math.Pow((double)wtWindSpeed, 4) - 
						A1 * Math.Pow((double)R, 8) * 5 * Math.Pow((double)s, 4) / Math.Pow((double)wtWindSpeed, 3) + 
						A2 * Math.Pow((double)R, 7) * 4 * Math.Pow((double)s, 3) / Math.Pow((double)wtWindSpeed, 2) - 
						A3 * Math.Pow((double)R, 6) * 3 * Math.Pow((double)s, 2) / wtWindSpeed + A4 * Math.Pow((double)R, 5) * 2 * s + 
						A5 * Math.Pow((double)R, 4) * wtWindSpeed));
			}
			return m;
		}
		
		private float CalculBiTorqueFromSpeed(float s)
		{
            float rollingResistance, drag, gradeForce;
            // Converts shaft r/min to road speed in m/s through the wheel radius (diameter in
            // millimetres / 2000 m) and the gear ratio.
            float speedMps = (float)(Math.PI * s * biWheelDiam / 1000 / 60 / biGearRatio);
            
            // Rolling resistance and drag oppose positive road speed; at zero or negative speed
            // their signs flip and they push forward. A positive grade always gives a backward
            // force.
            if (speedMps > 0)
            {
                rollingResistance = -biCoeffRoll * biMass * 9.81f;
            }
            else
            {
                rollingResistance = biCoeffRoll * biMass * 9.81f;
            }
            
            if (speedMps > 0)
            {
                drag = -biDrag * biAirDensity * biArea * (speedMps + biWindSpeed) * (speedMps + biWindSpeed) / 2.0f;
            }
            else
            {
                drag = biDrag * biAirDensity * biArea * (speedMps + biWindSpeed) * (speedMps + biWindSpeed) / 2.0f;
            }
            
            gradeForce = -biMass * 9.81f * biRoadGrade / 100;
            // Force times the wheel radius in metres, divided by the gear ratio. At 1000 r/min
            // with the defaults: road speed 2.04 m/s, rolling −8.83 N and drag −1.12 N, so road
            // torque ≈ −9.95 × 0.7 / 36 ≈ −0.19. Rider torque is 150 × 60 / (2π × 1000) ≈ 1.43, so
            // the total is ≈ 1.24.
            float roadTorque = (rollingResistance + drag + gradeForce) * biWheelDiam / 1000 / (2 * biGearRatio);
            float riderTorque;
            // A constant rider power gives a torque inversely proportional to speed; at exactly 0,
            // a fixed 1000 is used instead of dividing.
            if(s == 0)
            {
                riderTorque = 1000;
            }
            else
            {
                riderTorque = biPowerRider * 60 / (2.0f * (float)Math.PI * Math.Abs(s));
            }
			return roadTorque + riderTorque;
		}
		
		/// <summary>
		/// Converts the speed to a percentage of 3000 × pulleyRatio. It interpolates the torque
		/// percentage between the first row whose speed exceeds that percentage and the row before,
		/// then turns percent into torque as % / 100 × 3 / pulleyRatio. With rows [0,0], [50,40],
		/// [100,100], ratio 1 and s = 1200: 40 % of speed gives 32 % of torque, which is 0.96.
		/// </summary>
		private float CalculMLTorqueFromSpeed(float s)
		{
			float torque = mlTNCurve[0,1];
			for (int i = 1; i < mlTNCurve.GetLength(0); i++)
			{
				if (((s / (3000 * pulleyRatio) * 100) < mlTNCurve[i, 0]))
				{
					torque = (((s / (3000 * pulleyRatio) * 100) - mlTNCurve[i, 0]) * (mlTNCurve[i, 1] - mlTNCurve[i - 1, 1]) / (mlTNCurve[i, 0] - mlTNCurve[i - 1, 0])) + mlTNCurve[i, 1];
					break;
				}
			}
			torque = torque / 100 * TORQUE_LIMIT / pulleyRatio;
			return torque;
		}
		
		/// <summary>
		/// Sweeps 512 diode voltages from 0 to 0.539 and computes the cell current at each. The
		/// terminal voltage is 18 × (v − 0.35 × i) × speNbrInSeries, floored at 0. At the first
		/// point i = 0.106 and the voltage works out to about −4.0, so 0 is stored.
		/// </summary>
		private void CreateSolarPanelVoltage()
		{
			for (int i=0; i < NB_SOLAR_PANEL_POINTS; i++)
			{
				float diodeVoltage = SP_ECC1 * i / (NB_SOLAR_PANEL_POINTS - 1);
				ipv[i] = SP_ISC - SP_I0 * ((float)Math.Exp(diodeVoltage / SP_VT) - 1) - diodeVoltage / SP_RP;
				vpv[i] = 18 * (diodeVoltage - SP_RS * ipv[i]) * speNbrInSeries;
				if (vpv[i] < 0)
				{
					vpv[i] = 0;
				}
			}
		}
		
		/// <summary>
		/// Recomputes the current at the same diode voltages, shifted by 0.02 × (1 − irradiance),
		/// then scales it by speNbrInParallel and irradiance and floors it at 0. A zero irradiance
		/// is replaced by 0.001 before the formula. At full irradiance the first point gives 0.106
		/// × 30 = 3.18.
		/// </summary>
		private void CreateSolarPanelCurrent()
		{
			float diodeVoltage, diodeTerm;
			float irradiance = speIrradiance;
			if (irradiance == 0)
			{
				irradiance = 0.001f;
			}

			for (int i=0; i < NB_SOLAR_PANEL_POINTS; i++)
			{
				diodeVoltage = SP_ECC1 * i / (NB_SOLAR_PANEL_POINTS - 1);
				diodeTerm = (diodeVoltage + 0.02f*(1-irradiance))/ SP_VT;
				diodeTerm = (float)Math.Exp(diodeTerm) - 1;
				ipv[i] = SP_ISC - SP_I0 * diodeTerm - diodeVoltage / SP_RP;
				ipv[i] = ipv[i] * speNbrInParallel * irradiance;
				if (ipv[i] < 0)
				{
					ipv[i] = 0;
				}
			}
		}

		/// <summary>
		/// Encodes the working fields into 12 big-endian bytes: control mode, load or supply type,
		/// parameter type and run state, then side-specific words. On the load side these are speed
		/// / pulleyRatio, torque × pulleyRatio × 100 and 1 / inertia, each through Math.Round,
		/// which rounds halves to even; bytes 10..11 stay 0. On the supply side they are the
		/// voltage code, current code, frequency and offset.
		/// </summary>
		private byte[] Build8960Cmd()
		{
			int x;
			byte[] cmd = new byte[12];
			cmd[0] = (byte)_8960ControlMode;
			if (loadSwitch)
			{
				cmd[1] = (byte)_8960LoadType;
			}
			else
			{
				cmd[1] = (byte)_8960PowerSupplyType;
			}
			cmd[2] = (byte)parameterType;
			
			cmd[3] = (byte)_8960Power;
			// The run state goes out as it is and is then forced to started.
			_8960Power = Power.started;	
				
			if (loadSwitch)
			{
				x = (int)Math.Round((double)(speed / pulleyRatio));
				cmd[4] = (byte)(x >> 8);
				cmd[5] = (byte)(x & 0xFF);
				x = (int)Math.Round((double)(torque * pulleyRatio * SP_RP));
				cmd[6] = (byte)(x >> 8);
				cmd[7] = (byte)(x & 0xFF);
				// An inertia below 1e-4, including 0, sends 10000 instead of dividing. A torque of
				// 1.5 at ratio 1 goes out as 150, bytes 00 96.
				if (inertia < 1e-4)
				{
					x = 10000;
				}
				else
				{
					x = (int)Math.Round(1/inertia);
				}
				cmd[8] = (byte)(x >> 8);
				cmd[9] = (byte)(x & 0xFF);
			}
			else
			{
				float code;
				if (parameterType == ParameterType.ACVoltage)
				{
					// AC amplitude code: 2048 plus 2596 per 140, truncated, so 70 gives 3346.
					code = voltage / 140 * 2596 + 2048;
					x = (int)code;
				}
				else
				{
					code = voltage;
					// DC voltage code, rounded half away from zero: 0 gives 2048 and 150 gives
					// 4035.
					code = (code - -154.70592f) * 4096 / 309.3363f;
					code = code >= 0f ? code + 0.5f : code - 0.5f;
					x = (int)code;
				}
				cmd[4] = (byte)(x >> 8);
				cmd[5] = (byte)(x & 0xFF);
				
				// Current code with the same rounding: 5 gives 3239.
				code = (current - -8.6021f) * 4096 / 17.2f;
				code = code >= 0f ? code + 0.5f : code - 0.5f;
				x = (int)code;
				cmd[6] = (byte)(x >> 8);
				cmd[7] = (byte)(x & 0xFF);
				
				// The frequency rounds half up. The offset is sent unchanged, so negative offsets
				// go out as 16-bit two's complement.
				x = (int)(frequency + 0.5f);
				cmd[8] = (byte)(x >> 8);
				cmd[9] = (byte)(x & 0xFF);
				
				x = offset;
				cmd[10] = (byte)(x >> 8);
				cmd[11] = (byte)(x & 0xFF);
			}
			
			return cmd;
		}

		/// <summary>
		/// Builds the solar lookup: 512 voltage codes in the first 1024 bytes and 512 current codes
		/// in the second. Each is a 12-bit code minus 2048, so mid-scale is 0. vpv 0 gives 0 and
		/// ipv 3.18 gives 757.
		/// </summary>
		private bool SetLookupSolarPanel()
		{
			int x;
			byte[] buffer = new byte[2 * LOOKUP_FRICTION_8960_SIZE];
			
			for (int i = 0; i < NB_SOLAR_PANEL_POINTS; i++)
			{
				x = (int)((vpv[i] - -154.70592f) / 309.3363f * 4095 + 0.5f) - 2048;
				buffer[i * 2] = (byte)(x >> 8);
				buffer[i * 2 + 1] = (byte)(x & 0xFF);
			}
			
			for (int i = 0; i < NB_SOLAR_PANEL_POINTS; i++)
			{
				x = (int)((ipv[i] - -8.6021f) / 17.2f * 4095 + 0.5f) - 2048;
				buffer[LOOKUP_FRICTION_8960_SIZE + i * 2] = (byte)(x >> 8);
				buffer[LOOKUP_FRICTION_8960_SIZE + i * 2 + 1] = (byte)(x & 0xFF);
			}
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_8960_TRANSFER_LOOKUP;
			cmd.command = buffer;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;
			
			// The lookup is appended to the pool, after the commands already waiting.
			return data8960Receiver.AddCommand8960(cmd, PoolAdding.addNoChk);
		}
		
		/// <summary>
		/// Packs the lookup values as fixed point at 8192 per unit, two bytes each: 0.5 gives 4096,
		/// bytes 10 00.
		/// </summary>
		private bool SetLookup8960()
		{
			int x;
			byte[] buffer = new byte[LOOKUP_FRICTION_8960_SIZE];
			
			for (int i = 0; i < NB_SOLAR_PANEL_POINTS; i++)
			{
				x = (int)(lookup[i]*8192);
				buffer[i * 2] = (byte)(x >> 8);
				buffer[i * 2 + 1] = (byte)(x & 0xFF);
			}
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.COM_8960_TRANSFER_LOOKUP;
			cmd.command = buffer;
			cmd.length = 0;
			cmd.module = Module.LVDAC_8960;
			
			return data8960Receiver.AddCommand8960(cmd, PoolAdding.KeepLatestOnly);
		}

		private bool Ask8960data()
		{
			// Persistent request carrying the parameter packet; each Refresh8960 builds a new one
			// from the current fields.
			LVEmsCommand cmd = Get8960CmdAskData();

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.ADD_PERSISTANT);
		}

		private bool Ask8960Switch()
		{
			LVEmsCommand cmd = Get8960CmdSwitch();

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.ADD_PERSISTANT);
		}
		
		/// <summary>
		/// Integrates the simulated speed. (instantTorque − tGen) / inertia × seconds gives a
		/// change in rad/s, and × 60 / 2π converts it to r/min. With a net torque of 0.5, inertia
		/// 0.01 and a 0.05 s tick, that is 2.5 rad/s, about 23.9 r/min. Machine load is clamped to
		/// ±3000, and the turbines and bicycle to 0..3000.
		/// </summary>
		private bool Ask8960Speed()
		{
			int x;
			byte[] buffer = new byte[2];
			float newSpeed = (float) ((instantTorque - tGen) / inertia * deltaT / 10000000.0f * 60 / 2 / Math.PI);
			switch (_8960LoadType)
			{
				case LVEms8960.LoadType.MachineLoad:
					integratedSpeed = integratedSpeed + newSpeed;
					if (integratedSpeed > 3000)
					{
						integratedSpeed = 3000;
					}
					else if (integratedSpeed < -3000)
					{
						integratedSpeed = -3000;
					}
				break;
				
				case LVEms8960.LoadType.Windturbine:
				case LVEms8960.LoadType.Hydraulicturbine:
					integratedSpeed = integratedSpeed + newSpeed;
					if (integratedSpeed > 3000)
					{
						integratedSpeed = 3000;
					}
					else if (integratedSpeed < 0)
					{
						integratedSpeed = 0;
					}
				break;
				
				case LVEms8960.LoadType.Bicycle:
					// Only the bicycle caps the per-tick increment, at 500 r/min. This keeps the
					// large riderTorque used near zero speed from throwing the wheel straight to the
					// clamp.
					if (newSpeed > 500)
					{
						newSpeed = 500;
					}
					integratedSpeed = integratedSpeed + newSpeed;
					if (integratedSpeed > 3000)
					{
						integratedSpeed = 3000;
					}
					else if (integratedSpeed < 0)
					{
						integratedSpeed = 0;
					}
				break;
			}

			// Rounds half up before sending. A negative integratedSpeed still fits the two bytes as a
			// 16-bit two's-complement value, because >> keeps the sign.
			x = (int)(integratedSpeed + 0.5f);
			buffer[0] = (byte)(x >> 8);
			buffer[1] = (byte)(x & 0xFF);

			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = Commands.CMD_ENABLE_8960_SPEED;
			cmd.command = buffer;
			cmd.length = 2;
			cmd.module = Module.LVDAC_8960;

			return data8960Receiver.AddCommand8960(cmd, PoolAdding.ADD_PERSISTANT);
		}

	}
}
