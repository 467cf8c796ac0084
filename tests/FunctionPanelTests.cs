/*
 * Checks that each function panel of the controller facade, driven through its open, set, refresh
 * and close calls, makes the 9063 command frames the module expects, and that a data reply reaches
 * the acquisition buffer converted as the panel converts it. Up brings the controller up in
 * Simulated mode and puts a PanelModule into the private data receiver. From then on every command
 * the receiver writes is copied into the module's list, and the tests poll that list through Until
 * or Frames until the commands they expect have arrived. The Panels table holds each panel's
 * delegates, command codes and frame counts, and its Check delegates decode the last one or two
 * init frames with W. Every test disposes its controller in a finally block, so it is released
 * even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.Settings;
using Xunit;
using Cmd = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.Commands;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    /// <summary>
    /// Every test builds its own controller and module. The only thing tests share is the static
    /// Panels table, which holds delegates and constants and is never changed.
    /// </summary>
    public class FunctionPanelTests
    {
        // Plays the 9063 module: keeps a copy of every command as it is written (frames share the
        // controllers' live arrays) and answers a panel's data request on endpoint 131 with Reply.
        private sealed class PanelModule : GarmeTecPtsServer
        {
            // Words from byte 0: 258, 1284, 1286, 1800, 2314; from byte 1: 517, 1029, 1543, 2057,
            // 2571, 3085. Byte 2 (5) has bits 0 and 2 set.
            private static readonly byte[] Reply = { 1, 2, 5, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
            /// <summary>
            /// WriteAcq can append to this list while Until reads it from the test thread, so both
            /// of them lock on the list itself.
            /// </summary>
            private readonly List<LVEmsCommand> received = new List<LVEmsCommand>();

            /// <summary>
            /// Reports every write as successful and keeps a copy in arrival order, so the order in
            /// received is the order the receiver sent.
            /// </summary>
            public override bool WriteAcq(LVEmsCommand cmd)
            {
                // Only the byte array is cloned. Name, length and module are copied as values, so
                // a request sent with an empty array still records its length, and the theory
                // checks that length.
                lock (received)
                    received.Add(new LVEmsCommand() { name = cmd.name, command = (byte[])cmd.command.Clone(), length = cmd.length, module = cmd.module });
                return true;
            }

            /// <summary>
            /// For endpoint 131, copies the first length bytes of Reply into data. Other endpoints
            /// leave data as it was and still report success. Array.Copy throws if length is more
            /// than Reply's 13 bytes or more than the size of data.
            /// </summary>
            public override bool ReadAcq(int length, byte[] data, byte endPoint)
            {
                if (endPoint == 131)
                    Array.Copy(Reply, data, length);
                return true;
            }

            // Waits until the commands received so far that match keep satisfy done, then
            // returns them in order.
            internal List<LVEmsCommand> Until(Func<LVEmsCommand, bool> keep, Func<List<LVEmsCommand>, bool> done)
            {
                // Puts a 10 s bound on the whole wait, however many polls it takes.
                Stopwatch watch = Stopwatch.StartNew();
                while (true)
                {
                    // Filters a snapshot taken under the lock, so keep and done run on a list that
                    // WriteAcq cannot grow in the middle of a check.
                    List<LVEmsCommand> kept;
                    lock (received)
                        kept = received.Where(keep).ToList();
                    // done sees every matching command received so far, not only the new ones. A
                    // test like Count >= n passes as soon as n have arrived, and the list returned
                    // can hold more than n.
                    if (done(kept))
                        return kept;
                    // After 10 s this fails the test with a message, so a stalled receiver cannot
                    // hang the run.
                    Assert.True(watch.ElapsedMilliseconds < 10000, "the receiver stalled");
                    Thread.Sleep(20);
                }
            }

            /// <summary>
            /// The received list only grows, so a later call with a larger count returns the
            /// earlier frames too. After three init frames, Frames(SET_INIT_CONTROL, 4) waits for a
            /// fourth and returns all four in order, and the thyristor test relies on this.
            /// </summary>
            internal List<byte[]> Frames(Cmd name, int count)
            {
                return Until(c => c.name == name, kept => kept.Count >= count).Select(c => c.command).ToList();
            }
        }

        // The host's bring-up in Simulated mode (9063 at index 2), with PanelModule in the
        // simulator's place before the receiver thread starts. The receiver is private to the
        // facade, so it is read by reflection here only.
        private static LVEmsDaiController Up(out PanelModule module, params LVAcqDataBuffer[] buffers)
        {
            LVEmsDaiController dai = new LVEmsDaiController();
            dai.SetConnectionMode(ModuleConnectionMode.Simulated);
            // The 9063 sits at index 2. The thyristor record ends with this index as its last
            // value, 2.
            dai.SetModule9063Index(2);
            // InitModules must succeed before the receiver field is read, because the swap
            // replaces Acq9063 on the receiver it built.
            Assert.True(dai.InitModules());
            // GetField returns null if no private instance field has this name, and the cast on
            // the next line would then throw.
            FieldInfo field = typeof(LVEmsDaiController).GetField("dataReceiver", BindingFlags.NonPublic | BindingFlags.Instance);
            module = new PanelModule();
            ((LVAcqEmsDaiDataReceiver)field.GetValue(dai)).Acq9063 = module;
            // The theory passes one buffer of the panel's data type, and the other tests that use
            // Up pass none.
            foreach (LVAcqDataBuffer buffer in buffers)
                dai.AddBuffer(buffer);
            // Started last, after the swap and the buffers, so the thread begins with PanelModule
            // and every buffer already in place.
            dai.StartThread9063();
            return dai;
        }

        // Big-endian 16-bit word of a frame.
        private static int W(byte[] f, int i)
        {
            // A sketch of the arithmetic with assumed bytes: 0x0E then 0x10 give 14 × 256 + 16 =
            // 3600. The call reads f[i + 1], so i must be at most two less than the frame length.
            return f[i] * 256 + f[i + 1];
        }

        /// <summary>
        /// Bundles what one theory case needs. Set, Check and Record are assigned by object
        /// initializers, not by the constructor, so every entry in Panels supplies all three.
        /// </summary>
        private sealed class Panel
        {
            internal Func<LVEmsDaiController, bool> Open, Close;
            internal Action<LVEmsDaiController> Refresh, Set;
            /// <summary>
            /// The single byte the module receives in the all-module control command when the panel
            /// opens, and in the close command when it closes.
            /// </summary>
            internal byte OpenCode, CloseCode;
            /// <summary>
            /// The command name of the panel's data request. It is sent with an empty array and a
            /// length of 13, which ReadAcq fills from Reply.
            /// </summary>
            internal Cmd Request;
            internal LVAcqDataType Data;
            /// <summary>
            /// Frames equals the number of setter calls in Set, and twice that for GeneratorCtrl
            /// and Dfig, which send two packets per setter. Adding or removing a setter means
            /// changing Frames, or the expected sequence shifts.
            /// </summary>
            internal int Frames;                    // init frames the setters send
            internal Action<byte[], byte[]> Check;  // last frame, and the one before it
            internal float[] Record;                // Reply as the panel converts it

            internal Panel(Func<LVEmsDaiController, bool> open, Func<LVEmsDaiController, bool> close, byte openCode, byte closeCode,
                Action<LVEmsDaiController> refresh, Cmd request, LVAcqDataType data, int frames)
            {
                Open = open; Close = close; OpenCode = openCode; CloseCode = closeCode;
                Refresh = refresh; Request = request; Data = data; Frames = frames;
            }
        }

        // Every panel runs with the network Volt120Hz60_BusSide (3): 0xC0 in byte 3, power in bit 0.
        // Q states are 2-bit codes: 1P in bits 2-3 and 1N in bits 0-1 of byte 1; 2P, 2N, 3P, 3N
        // from the top of byte 2. Gains: Kp × 512, Ki / 200 × 32767 unless stated. Ramps are
        // ln(r) / ln(1.0274595) + 85: 1 s gives 85, 2 s gives 110.6.
        private static readonly Dictionary<string, Panel> Panels = new Dictionary<string, Panel>()
        {
            ["Chopper"] = new Panel(d => d.OpenChoppers(), d => d.CloseChoppers(), 0, 1,
                d => d.RefreshChopper(), Cmd.CMD_9063_CHOPPER, LVAcqDataType.DATA_CHOPPER, 25)
            {
                Set = d => {
                    // Frames worked out from the codes: 1P PWM 2 and 1N ON 1 give byte 1 = 2 × 4 +
                    // 1 = 9. 2P ON 1, 2N OFF 0, 3P PWM2 2 and 3N ON 1 give byte 2 = 64 + 8 + 1.
                    d.SetChopperType(LVEmsChopper.FunctionType.CURRENT_LOOP_MODE);
                    d.SetChopperOutput1P(LVEmsChopper.QState.PWM); d.SetChopperOutput1N(LVEmsChopper.QState.ON);
                    d.SetChopperOutput2P(LVEmsChopper.QState.ON); d.SetChopperOutput2N(LVEmsChopper.QState.OFF);
                    d.SetChopperOutput3P(LVEmsChopper.QState.PWM2); d.SetChopperOutput3N(LVEmsChopper.QState.ON);
                    d.SetChopperFeedback(LVEmsChopper.FeedbackEnum.Vdc1); d.SetChopperRefInput(LVEmsChopper.ReferenceInputEnum.ANALOG_INPUT);
                    d.SetChopperPower(true); d.SetChopperRotation(LVEmsChopper.RotationEnum.COUNTER_CLOCKWISE); d.SetChopperFrequency(-30);
                    d.SetChopperPulleyRatio(LVEmsChopper.PulleyRatio.LOW_PULLEY_RATIO); d.SetChopperSwitchingFrequency(20000);
                    d.SetChopperSpeedCommand(1500); d.SetChopperAccelerationRamp(1); d.SetChopperDecelerationRamp(2);
                    d.SetChopperCurrentControlKp(2); d.SetChopperCurrentControlKi(10000);
                    d.SetChopperFeedbackRange(LVEmsChopper.FeedbackRange.R4A); d.SetChopperCurrentLimit(3); d.SetChopperFC(2500);
                    d.SetChopperKp(3); d.SetChopperKi(2500); d.SetChopperCurrentCmd(2);
                },
                Check = (f, p) => {
                    // Byte 3: feedback Vdc1 in bits 3-5, analog reference bit 1. Byte 4: counter-clockwise
                    // with a negative frequency sets bit 0, the low pulley ratio bit 1. 72 MHz / 20 kHz
                    // = 3600 cycles, sent as prescaler 1 - 1 and period 3600. Speed + 2500 (low
                    // pulley); |f| × 10. Current Kp × 512, Ki / 10000 × 32767; limit 3 A / 4 A ×
                    // 32767 = 24575.25; a 2500 Hz cut-off at 10 kHz gives tan(π/4) = 1, coefficient 0 +
                    // 10000; Ki 2500 / 10000 × 32767 = 8191.75; command (2 / 8 + 0.5) × 65535 = 49151.25.
                    Assert.Equal(new byte[] { (byte)LVEmsChopper.FunctionType.CURRENT_LOOP_MODE, 2 * 4 + 1, 1 * 64 + 2 * 4 + 1,
                        0xC0 + (int)LVEmsChopper.FeedbackEnum.Vdc1 * 8 + 2 + 1, 1 + 2, 0, 0, 3600 / 256, 3600 % 256 }, f.Take(9));
                    // Words start at byte 9, two bytes apart. Speed 1500 + 2500 = 4000. The ramps
                    // pack as 85 in the high byte and 110.6 rounded to 111 in the low byte. 1024
                    // is current Kp 2 × 512, 32767 is Ki 10000 / 10000 × 32767, and 1536 is Kp 3 ×
                    // 512. The expected 24575, 8192 and 49151 show that fractions are rounded to
                    // the nearest whole number.
                    Assert.Equal(new[] { 4000, 300, 85 * 256 + 111, 1024, 32767, 24575, 10000, 1536, 8192, 49151 },
                        new[] { 9, 11, 13, 15, 17, 19, 21, 23, 25, 27 }.Select(i => W(f, i)));
                },
                Record = new float[] { 258, 1284, 1286, 1800, 2314 }
            },
            ["Pmsm"] = new Panel(d => d.OpenPmsm(), d => d.ClosePmsm(), 8, 9,
                d => d.RefreshPmsm(), Cmd.CMD_9063_PMSM, LVAcqDataType.DATA_PMSM, 23)
            {
                Set = d => {
                    // The Q codes give the same bytes 1 and 2 as the chopper: Q1PWM and Q2Q1PWM 2,
                    // Q2 1, Q1 0. The speed -1200 is sent as 1200 with its sign in bit 0 of byte
                    // 4.
                    d.SetPmsmType(LVEmsPmsm.FunctionType.ACMotorDrive); d.SetPmsmControlMode(LVEmsPmsm.ControlModeEnum.PmsmRI);
                    d.SetPmsmCommandInput(LVEmsPmsm.CommandInputEnum.None); d.SetPmsmPhaseSequence(LVEmsPmsm.PhaseSequenceEnum.Auto);
                    d.SetPmsmOutput1P(LVEmsPmsm.QState.Q1PWM); d.SetPmsmOutput1N(LVEmsPmsm.QState.Q2);
                    d.SetPmsmOutput2P(LVEmsPmsm.QState.Q2); d.SetPmsmOutput2N(LVEmsPmsm.QState.Q1);
                    d.SetPmsmOutput3P(LVEmsPmsm.QState.Q2Q1PWM); d.SetPmsmOutput3N(LVEmsPmsm.QState.Q2);
                    d.SetPmsmPower(true); d.SetPmsmSwitchingFrequency(20000); d.SetPmsmSpeedCommand(-1200);
                    d.SetPmsmIq(2.5f); d.SetPmsmId(1.5f); d.SetPmsmAccelerationRamp(1); d.SetPmsmDecelerationRamp(2);
                    d.SetPmsmFluxKp(0.5f); d.SetPmsmFluxKi(20); d.SetPmsmTorqueKp(1); d.SetPmsmTorqueKi(40);
                    d.SetPmsmSpeedKp(2); d.SetPmsmSpeedKi(10);
                },
                Check = (f, p) => {
                    // 0x15: motor drive outside V/f-encoder. Byte 3 + 6: a command input other than
                    // the keypad. Byte 4: Auto sequence (4) with a negative speed (1). |speed|, Iq ×
                    // 10, Id × 10; ramps in bytes 15 and 16; 20/200 × 32767 = 3276.7,
                    // 40/200 × 32767 = 6553.4, 10/200 × 32767 = 1638.35.
                    Assert.Equal(new byte[] { 0x15, 2 * 4 + 1, 1 * 64 + 2 * 4 + 1, 0xC0 + 1 + 6, 4 + 1, 0, 0, 3600 / 256, 3600 % 256 }, f.Take(9));
                    // From byte 9: Iq 2.5 × 10 = 25 and Id 1.5 × 10 = 15, then the ramps packed as
                    // in the chopper. The gain pairs follow: flux Kp 0.5 × 512 = 256 with Ki 3277,
                    // torque Kp 1 × 512 = 512 with Ki 6553, speed Kp 2 × 512 = 1024 with Ki 1638.
                    Assert.Equal(new[] { 1200, 25, 15, 85 * 256 + 111, 256, 3277, 512, 6553, 1024, 1638 },
                        new[] { 9, 11, 13, 15, 17, 19, 21, 23, 25, 27 }.Select(i => W(f, i)));
                },
                Record = new float[] { 258, 1284, 1286, 1800 }
            },
            ["HomeEnergy"] = new Panel(d => d.OpenHomeEnergy(), d => d.CloseHomeEnergy(), 6, 7,
                d => d.RefreshHomeEnergy(), Cmd.CMD_9063_HOME_ENERGY, LVAcqDataType.DATA_HOME_ENERGY, 14)
            {
                Set = d => {
                    d.SetHomeEnergyType(LVEmsHomeEnergy.FunctionType.GridConnectedInverter);
                    d.SetHomeEnergyMPPTracker(LVEmsHomeEnergy.MPPTrackerEnum.analog10V);
                    // Byte 1: 1P Conn1 (1) × 4 + 1N Conn2 (2) = 6. Byte 2: 2P Conn123 (2) × 64 +
                    // 2N Conn1 (1) × 16 + 3P Ruptured (0) × 4 + 3N Conn23 (2) = 146.
                    d.SetHomeEnergyOutput1P(LVEmsHomeEnergy.QState.Conn1); d.SetHomeEnergyOutput1N(LVEmsHomeEnergy.QState.Conn2);
                    d.SetHomeEnergyOutput2P(LVEmsHomeEnergy.QState.Conn123); d.SetHomeEnergyOutput2N(LVEmsHomeEnergy.QState.Conn1);
                    d.SetHomeEnergyOutput3P(LVEmsHomeEnergy.QState.Ruptured); d.SetHomeEnergyOutput3N(LVEmsHomeEnergy.QState.Conn23);
                    d.SetHomeEnergyPower(true); d.SetHomeEnergyActiveCurrentCommand(2); d.SetHomeEnergyReactiveCurrentCommand(-1);
                    d.SetHomeEnergyOutputPowerLimit(300); d.SetHomeEnergyKp(4); d.SetHomeEnergyKi(2500);
                },
                Check = (f, p) => {
                    // Type + 13; no wait, 3600 s time-out. Grid-connected current commands × 100 +
                    // 1000; the power limit as is; Kp × 512, Ki × 32767 / 10000 = 8191.75; byte 31
                    // the 10 V tracker (1).
                    Assert.Equal(new byte[] { (int)LVEmsHomeEnergy.FunctionType.GridConnectedInverter + 13, 1 * 4 + 2, 2 * 64 + 1 * 16 + 2,
                        0xC0 + 1, 0, 0, 0, 3600 / 256, 3600 % 256 }, f.Take(9));
                    // Active 2 × 100 + 1000 = 1200 and reactive -1 × 100 + 1000 = 900. The limit
                    // 300 is in word 15, and Kp 4 × 512 = 2048 in word 23.
                    Assert.Equal(new[] { 1200, 900, 300, 0, 2048, 8192 }, new[] { 9, 11, 15, 17, 23, 25 }.Select(i => W(f, i)));
                    Assert.Equal(1, f[31]);
                },
                // Byte 0 less the type offset 13, then six words from byte 1.
                Record = new float[] { 1 - 13, 517, 1029, 1543, 2057, 2571, 3085 }
            },
            ["Thyristor"] = new Panel(d => d.OpenThyristors(), d => d.CloseThyristors(), 2, 3,
                d => d.RefreshThyristor(), Cmd.CMD_9063_THYRISTOR, LVAcqDataType.DATA_THYRISTOR, 24)
            {
                Set = d => {
                    // Speed control is the type for which the start and stop times are divided by
                    // the feedback maximum set below.
                    d.SetThyristorType(LVEmsThyristor.FunctionType.SPEED_CONTROL); d.SetThyristorFeedback(LVEmsThyristor.FeedbackEnum.Vdc1);
                    d.SetThyristorCommandInput(LVEmsThyristor.CommandInputEnum.INTERNAL);
                    d.SetThyristorOutput1P(LVEmsThyristor.QState.PWM); d.SetThyristorOutput1N(LVEmsThyristor.QState.ON);
                    d.SetThyristorOutput2P(LVEmsThyristor.QState.ON); d.SetThyristorOutput2N(LVEmsThyristor.QState.OFF);
                    d.SetThyristorOutput3P(LVEmsThyristor.QState.PULSE); d.SetThyristorOutput3N(LVEmsThyristor.QState.ON);
                    d.SetThyristorPower(true); d.SetThyristorArcCosine(LVEmsThyristor.ArcCosineState.ON);
                    d.SetThyristorZeroCrossing(LVEmsThyristor.ZeroCrossingState.ON); d.SetThyristorOverload(LVEmsThyristor.OverloadState.ON);
                    d.SetThyristorFiringAngle(45); d.SetThyristorOnTimeInCycles(7); d.SetThyristorPeriodInS(0.25f);
                    d.SetThyristorFeedbackMax(2); d.SetThyristorStartTime(0.5f); d.SetThyristorStopTime(1.5f); d.SetThyristorCommand(-50);
                    d.SetThyristorKp(2); d.SetThyristorKi(10); d.SetThyristorFC(2500); d.SetThyristorInverterLimit(60);
                },
                Check = (f, p) => {
                    // Type + 64. Byte 3: feedback in bits 3-5. Byte 4: arc cosine 1, zero crossing 2,
                    // overload 128. Angles × 4095 / 180 (45° → 1023.75, 60° → 1365); on time in
                    // cycles; period 0.25 s in ms. Speed control divides the start and stop times by
                    // the feedback maximum before × 10000 (32-bit): 0.5 / 2 → 2500, 1.5 / 2 → 7500.
                    // The internal command |-50| × 2 × 40.95 = 4095. 2500 Hz at 10 kHz: coefficient 0.
                    Assert.Equal(new byte[] { (int)LVEmsThyristor.FunctionType.SPEED_CONTROL + 64, 2 * 4 + 1, 1 * 64 + 2 * 4 + 1,
                        0xC0 + (int)LVEmsThyristor.FeedbackEnum.Vdc1 * 8 + 1, 1 + 2 + 128 }, f.Take(5));
                    // Start and stop are 32-bit values in words 11-13 and 15-17, so 2500 shows as
                    // 0 then 2500, and 7500 as 0 then 7500. Kp 2 × 512 = 1024 and Ki 10 / 200 ×
                    // 32767 = 1638 come after the command.
                    Assert.Equal(new[] { 1024, 7, 250, 0, 2500, 0, 7500, 4095, 1024, 1638, 0, 1365 },
                        new[] { 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25, 27 }.Select(i => W(f, i)));
                },
                // Bits 0, 1, 2 of byte 2 kept as masked values; the module index (2) last.
                Record = new float[] { 258, 1, 0, 4, 1029, 1543, 2 }
            },
            ["Svc"] = new Panel(d => d.OpenSvc(), d => d.CloseSvc(), 0x0A, 0x0B,
                d => d.RefreshSvc(LVEmsGlobal.PoolAdding.addNoChk), Cmd.CMD_9063_SVC, LVAcqDataType.DATA_SVC, 9)
            {
                Set = d => {
                    // TSC1 blocked and TSC2 unblocked, so only bit 2 is set in byte 4.
                    d.SetSvcType(LVEmsSvc.FunctionType.TSC_TCR); d.SetSvcModeSVC(LVEmsSvc.CtrlModeSVC.SVC); d.SetSvcPower(true);
                    d.SetSvcTsc1(LVEmsSvc.TscState.Block); d.SetSvcTsc2(LVEmsSvc.TscState.Unblock);
                    d.SetSvcReference(110); d.SetSvcPhaseAdjuster(-30); d.SetSvcKp(2); d.SetSvcKi(50);
                },
                Check = (f, p) => {
                    // TSC-TCR outside firing-angle mode: 0x4F, SVC mode 0x30 in byte 3, the reference
                    // unscaled. Byte 4 bit 2: TSC1 blocked. Phase + 90; 50/200 × 32767 = 8191.75.
                    Assert.Equal(new byte[] { 0x4F, 0xC0 + 0x30 + 1, 4 }, new[] { f[0], f[3], f[4] });
                    // Reference 110 in word 5, phase -30 + 90 = 60 in word 7, Kp 2 × 512 = 1024 in
                    // word 21 and Ki in word 23.
                    Assert.Equal(new[] { 110, 60, 1024, 8192 }, new[] { 5, 7, 21, 23 }.Select(i => W(f, i)));
                },
                Record = new float[] { 258, 1, 0, 2 }
            },
            ["PwmRectifier"] = new Panel(d => d.OpenPwmRectifier(), d => d.ClosePwmRectifier(), 4, 5,
                d => d.RefreshPwmRectifier(), Cmd.CMD_9063_PWM_RECTIFIER, LVAcqDataType.DATA_PWM_RECTIFIER, 13)
            {
                Set = d => {
                    d.SetPwmRectifierType(LVEmsPwmRectifier.FunctionType.InductivePWMRectifier);
                    // Only this panel checks that switching power on returns NoError.
                    Assert.Equal(LVEmsGlobal.ErrorType.NoError, d.SetPwmRectifierPower(true));
                    d.SetPwmRectifierDCBusVoltage(200); d.SetPwmRectifierDutyCycle(75); d.SetPwmRectifierPhaseAjuster(-30);
                    d.SetPwmRectifierActiveCurrentKp(0.5f); d.SetPwmRectifierActiveCurrentKi(20);
                    d.SetPwmRectifierReactiveCurrentKp(1); d.SetPwmRectifierReactiveCurrentKi(40);
                    d.SetPwmRectifierControllerKp(2); d.SetPwmRectifierControllerKi(10);
                    d.SetPwmRectifierActiveCurrentCommand(1.5f); d.SetPwmRectifierReactiveCurrentCommand(-0.5f);
                },
                Check = (f, p) => {
                    // DC bus 200 × 32767 / 800 = 8191.75; duty cycle as is; phase + 90; current
                    // commands × 100 + 200.
                    Assert.Equal(new byte[] { (byte)LVEmsPwmRectifier.FunctionType.InductivePWMRectifier, 0xC0 + 1 }, new[] { f[0], f[3] });
                    // The current commands: active 1.5 × 100 + 200 = 350 and reactive -0.5 × 100 +
                    // 200 = 150. The three gain pairs in between use the same numbers as the PMSM:
                    // 256/3277, 512/6553 and 1024/1638.
                    Assert.Equal(new[] { 8192, 75, 60, 256, 3277, 512, 6553, 1024, 1638, 350, 150 },
                        new[] { 9, 11, 13, 15, 17, 19, 21, 23, 25, 27, 29 }.Select(i => W(f, i)));
                },
                Record = new float[] { 258, 1284, 1286, 1800 }
            },
            ["StatCom"] = new Panel(d => d.OpenStatCom(), d => d.CloseStatCom(), 0x0C, 0x0D,
                d => d.RefreshStatCom(), Cmd.CMD_9063_STAT_COM, LVAcqDataType.DATA_STAT_COM, 14)
            {
                Set = d => {
                    d.SetStatComType(LVEmsStatCom.FunctionType.STATCOM); d.SetStatComPower(true);
                    // Byte 4 carries the control mode as its enum value, and the Vac reference
                    // goes to word 11 after the conversion from line RMS to peak.
                    d.SetStatComControlMode(LVEmsStatCom.CtrlMode.VDC); d.SetStatComVdcRefCommand(200); d.SetStatComVacRefCommand(208);
                    d.SetStatComPhaseAjuster(-30); d.SetStatComActiveCurrentKp(0.5f); d.SetStatComActiveCurrentKi(20);
                    d.SetStatComReactiveCurrentKp(1); d.SetStatComReactiveCurrentKi(40); d.SetStatComDCBusVoltageKp(2);
                    d.SetStatComDCBusVoltageKi(10); d.SetStatComACBusVoltageKp(3); d.SetStatComACBusVoltageKi(60);
                },
                Check = (f, p) => {
                    // Vdc 200 × 32767 / 800 = 8191.75; Vac 208 V line RMS × √2 / √3 = 169.83 V peak,
                    // × 32767 / 800 = 6956.08; 60/200 × 32767 = 9830.1.
                    Assert.Equal(new byte[] { (byte)LVEmsStatCom.FunctionType.STATCOM, 0xC0 + 1, (byte)LVEmsStatCom.CtrlMode.VDC }, new[] { f[0], f[3], f[4] });
                    // Word 13 is the phase -30 + 90 = 60. The last two words are the AC bus gains:
                    // Kp 3 × 512 = 1536 and Ki 60 → 9830.
                    Assert.Equal(new[] { 8192, 6956, 60, 256, 3277, 512, 6553, 1024, 1638, 1536, 9830 },
                        new[] { 9, 11, 13, 15, 17, 19, 21, 23, 25, 27, 29 }.Select(i => W(f, i)));
                },
                Record = new float[] { 258, 1284, 1286, 2 }
            },
            ["GeneratorCtrl"] = new Panel(d => d.OpenGeneratorCtrl(), d => d.CloseGeneratorCtrl(), 14, 15,
                d => d.RefreshGeneratorCtrl(LVEmsGlobal.PoolAdding.ADD_PERSISTANT), Cmd.CMD_9063_GENERATOR_CNTRL, LVAcqDataType.DATA_GENERATOR_CNTRL, 2 * 24)
            {
                Set = d => {
                    // There are 24 setter calls here, and each one sends two packets, which gives
                    // the 2 × 24 frames.
                    d.SetGeneratorCtrlType(LVEmsGeneratorCtrl.FunctionType.Variable); d.SetGeneratorCtrlPower(true);
                    d.SetGeneratorCtrlRelayOutput(LVEmsGeneratorCtrl.RelayOutputEnum.Contactor);
                    d.SetGeneratorCtrlControlMode(LVEmsGeneratorCtrl.ControlModeEnum.AutoSync);
                    d.SetGeneratorCtrlNominalVoltage(200); d.SetGeneratorCtrlLiveBusVoltageThreshold(80); d.SetGeneratorCtrlVoltageDifference(5);
                    d.SetGeneratorCtrlFrequencyDifference(0.3f); d.SetGeneratorCtrlPhaseDifference(15); d.SetGeneratorCtrlCBOperateTime(0.08f);
                    d.SetGeneratorCtrlDeadBusVoltageThreshold(10); d.SetGeneratorCtrlDeadTime(1.5f); d.SetGeneratorCtrlSpeedCommand(1500);
                    d.SetGeneratorCtrlSpeedDroop(4); d.SetGeneratorCtrlAcceleration(20); d.SetGeneratorCtrlKp(10); d.SetGeneratorCtrlKd(30);
                    d.SetGeneratorCtrlGeneratorVoltageCommand(120); d.SetGeneratorCtrlVoltageDroop(3); d.SetGeneratorCtrlFiringAngle(60);
                    d.SetGeneratorCtrlMinFiringAngleLimit(20); d.SetGeneratorCtrlMaxFiringAngleLimit(120);
                    d.SetGeneratorCtrlVoltageKp(4); d.SetGeneratorCtrlVoltageKi(50);
                },
                Check = (f, p) => {
                    // Two packets per setter: p (byte 1 = 0) then f (byte 1 = 0x10). Type + 30.
                    // Byte 4: contactor 0x80 + auto-sync 0x20. Voltages in % of the nominal 200 V
                    // (80 % → 160, 5 % → 10, 10 % → 20); Δf × 100, CB time × 100, dead time × 10,
                    // voltage command × 10; angles × 4095 / 180 (60° → 1365, 20° → 455, 120° → 2730).
                    byte code = (int)LVEmsGeneratorCtrl.FunctionType.Variable + 30;
                    // Bytes of the first packet: 10 is the 5 % difference of 200 V, 30 is 0.3 Hz ×
                    // 100, 15 the phase difference, 8 is 0.08 s × 100, 15 is the 1.5 s dead time ×
                    // 10, then droop 4 and acceleration 20.
                    Assert.Equal(new byte[] { code, 0, 0xC0 + 1, 0x80 + 0x20, 10, 30, 15, 8, 15, 4, 20 },
                        new[] { 0, 1, 3, 4, 7, 8, 9, 10, 13, 16, 17 }.Select(i => p[i]));
                    // Live bus 80 % of 200 = 160 and dead bus 10 % = 20. Then speed 1500, Kp 10 ×
                    // 512 = 5120, Kd 30 × 512 = 15360, voltage 120 × 10 = 1200, droop 3, and the
                    // three angles.
                    Assert.Equal(new[] { 160, 20, 1500, 5120, 15360, 1200, 3, 1365, 455, 2730 },
                        new[] { 5, 11, 14, 18, 20, 22, 24, 26, 28, 30 }.Select(i => W(p, i)));
                    // The second packet carries the voltage gains: Kp 4 × 512 = 2048 and Ki 50 /
                    // 200 × 32767 = 8191.75, rounded to 8192.
                    Assert.Equal(new[] { code, 0x10, 0xC0 + 1, 2048, 8192 }, new[] { f[0], f[1], f[3], W(f, 4), W(f, 6) });
                },
                // Byte 0 as is, then six words from byte 1.
                Record = new float[] { 1, 517, 1029, 1543, 2057, 2571, 3085 }
            },
            ["Dfig"] = new Panel(d => d.OpenDfig(), d => d.CloseDfig(), 0x12, 0x13,
                d => d.RefreshDfig(), Cmd.CMD_9063_DFIG, LVAcqDataType.DATA_DFIG, 2 * 19)
            {
                Set = d => {
                    // There are 19 setter calls here, and each one sends two packets, which gives
                    // the 2 × 19 frames.
                    d.SetDfigType(LVEmsDfig.FunctionType.FluxLinkage);
                    d.SetDfigOutput1P(LVEmsDfig.QState.ON); d.SetDfigOutput1N(LVEmsDfig.QState.OFF);
                    d.SetDfigOutput2P(LVEmsDfig.QState.OFF); d.SetDfigOutput2N(LVEmsDfig.QState.Z);
                    d.SetDfigOutput3P(LVEmsDfig.QState.ON); d.SetDfigOutput3N(LVEmsDfig.QState.OFF);
                    d.SetDfigPower(true); d.SetDfigSpeedCommand(-1200); d.SetDfigIq(2.5f); d.SetDfigId(1.5f);
                    d.SetDfigSpeedKp(2); d.SetDfigSpeedKi(10); d.SetDfigFluxKp(0.5f); d.SetDfigFluxKi(20);
                    d.SetDfigTorqueKp(1); d.SetDfigTorqueKi(40); d.SetDfigReactiveKp(3); d.SetDfigReactiveKi(60);
                },
                Check = (f, p) => {
                    // 0x23: flux linkage. Q codes Z 0, OFF 1, ON 2. |speed|, Iq × 10, Id × 10. The
                    // second packet repeats the Q codes under 0x10 and carries power alone and the
                    // reactive Ki (60/200 × 32767 = 9830.1).
                    Assert.Equal(new byte[] { 0x23, 2 * 4 + 1, 1 * 64 + 2 * 4 + 1, 0xC0 + 1 }, p.Take(4));
                    // Words from byte 9: speed, Iq and Id, then from byte 17 the gain pairs speed
                    // 1024/1638, flux 256/3277, torque 512/6553, and the reactive Kp 3 × 512 =
                    // 1536.
                    Assert.Equal(new[] { 1200, 25, 15, 1024, 1638, 256, 3277, 512, 6553, 1536 },
                        new[] { 9, 11, 13, 17, 19, 21, 23, 25, 27, 29 }.Select(i => W(p, i)));
                    // In the second packet, byte 1 is 0x10 + 9 = 25, and byte 3 is 1: the power
                    // bit with no network bits.
                    Assert.Equal(new[] { 0x23, 0x10 + 2 * 4 + 1, 1 * 64 + 2 * 4 + 1, 1, 9830 }, new[] { f[0], f[1], f[2], f[3], W(f, 4) });
                },
                Record = new float[] { 1, 517, 1029, 1543 }
            },
        };

        /// <summary>
        /// Each case opens one panel, runs its setters, refreshes and closes it. It then compares
        /// the whole command sequence the module saw and the record that Reply produced in the
        /// buffer.
        /// </summary>
        [Theory]
        [InlineData("Chopper")]
        [InlineData("Pmsm")]
        [InlineData("HomeEnergy")]
        [InlineData("Thyristor")]
        [InlineData("Svc")]
        [InlineData("PwmRectifier")]
        [InlineData("StatCom")]
        [InlineData("GeneratorCtrl")]
        [InlineData("Dfig")]
        public void PanelFramesReachTheModuleAndItsReplyReachesTheBuffer(string name)
        {
            Panel panel = Panels[name];
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(panel.Data);
            PanelModule module;
            LVEmsDaiController dai = Up(out module, buffer);
            try
            {
                // Set before the panel opens, to match the 0xC0 that every Check expects in byte
                // 3.
                dai.SetACNetwork(LVEmsGlobal.ACNetwork.Volt120Hz60_BusSide);
                Assert.True(panel.Open(dai));
                panel.Set(dai);
                panel.Refresh(dai);
                Assert.True(panel.Close(dai));

                // Only the panel's own kinds of command are kept, so other traffic is left out of
                // the comparison. The wait ends once the close command has arrived.
                List<LVEmsCommand> got = module.Until(c => c.name == Cmd.COMMAND_ALL_MODULE_CONTROL || c.name == Cmd.COMMAND_ALL_MODULE_CLOSE ||
                    c.name == Cmd.SET_INIT_CONTROL || c.name == panel.Request, kept => kept.Any(c => c.name == Cmd.COMMAND_ALL_MODULE_CLOSE));

                // Every queued command reaches the module, in order, none held or dropped.
                Assert.Equal(new[] { Cmd.COMMAND_ALL_MODULE_CONTROL }.Concat(Enumerable.Repeat(Cmd.SET_INIT_CONTROL, panel.Frames))
                    .Concat(new[] { panel.Request, Cmd.COMMAND_ALL_MODULE_CLOSE }), got.Select(c => c.name));
                // Indices for the chopper, with 25 frames: 0 is the open command, 1-25 the init
                // frames, 26 the data request and 27 the close command.
                Assert.Equal(new[] { panel.OpenCode }, got[0].command);
                Assert.Equal(new[] { panel.CloseCode }, got.Last().command);
                // The request goes out with no payload bytes and a length of 13, the size of Reply
                // that ReadAcq copies back.
                Assert.Empty(got[panel.Frames + 1].command);
                Assert.Equal(13, got[panel.Frames + 1].length);
                // For panels that send one packet per setter, the earlier frame comes from the
                // second-to-last setter, and their Check ignores it.
                panel.Check(got[panel.Frames].command, got[panel.Frames - 1].command);
                // Reply's 13 bytes must come out as Record after the panel's conversion, for
                // example 258 from bytes 0 and 1.
                Assert.Equal(panel.Record, AcquisitionCoreTests.NextRecord(buffer));
            }
            finally
            {
                dai.Dispose();
            }
        }

        [Fact]
        public void ModesMoveTheSetPointsTheFrameCarries()
        {
            PanelModule module;
            LVEmsDaiController dai = Up(out module);
            try
            {
                // All three panels stay open, so their setters feed a single stream of init
                // frames.
                Assert.True(dai.OpenSvc() && dai.OpenChoppers() && dai.OpenPmsm());
                dai.SetSvcType(LVEmsSvc.FunctionType.TSC_TCR);
                dai.SetSvcModeSVC(LVEmsSvc.CtrlModeSVC.firingAngle);
                dai.SetSvcFiringAngle(60);
                dai.SetChopperType(LVEmsChopper.FunctionType.DC_SINE);
                dai.SetChopperSwitchingFrequency(20000);
                dai.SetChopperVoltage(50);
                dai.SetChopperKneeVoltage(100);
                dai.SetChopperKneeFrequency(30);
                dai.SetChopperRefInput(LVEmsChopper.ReferenceInputEnum.FIXED_VALUE);
                dai.SetChopperFeedbackMax(0.5f);
                dai.SetChopperReference(-40);
                dai.SetChopperRotation(LVEmsChopper.RotationEnum.CLOCK_WISE);
                dai.SetChopperFrequency(-30);
                dai.SetPmsmType(LVEmsPmsm.FunctionType.ACInverter);
                dai.SetPmsmSwitchingFrequency(10000);
                dai.SetPmsmDutyCycle(40);

                // There are 3 SVC setters, then 10 chopper setters, then 3 PMSM setters, one frame
                // each. So frames[2], frames[12] and frames[15] are the last frame of each group,
                // and adding a setter above shifts these indices.
                List<byte[]> frames = module.Frames(Cmd.SET_INIT_CONTROL, 16);
                byte[] svc = frames[2], chopper = frames[12], pmsm = frames[15];
                // SVC firing-angle mode: 0x4E, no mode bits, the angle in bytes 5-6 (60° × 4095 / 180).
                Assert.Equal(new[] { 0x4E, 0, 1365 }, new[] { svc[0], svc[3], W(svc, 5) });
                // Sine mode: the voltage is a percentage of half the period (50 % of 3600 / 2); the
                // knee voltage, knee frequency × 10; a fixed reference |-40| × 0.5 × 327.67 = 6553.4.
                Assert.Equal(new[] { 900, 100, 300, 6553 }, new[] { 9, 15, 17, 19 }.Select(i => W(chopper, i)));
                // Clockwise with a negative frequency turns the other way: bit 0 of byte 4 clear.
                Assert.Equal(0, chopper[4] & 1);
                // AC inverter in V/f: fixed period 3600 whatever the switching frequency; the duty
                // cycle as is.
                Assert.Equal(new[] { 0x12, 0, 3600, 40 }, new[] { pmsm[0], W(pmsm, 5), W(pmsm, 7), W(pmsm, 9) });
            }
            finally
            {
                dai.Dispose();
            }
        }

        /// <summary>
        /// Reset, start and stop each set a bit that the next frame clears again.
        /// </summary>
        [Fact]
        public void ThyristorResetStartAndStopGoOutInOneFrameEach()
        {
            PanelModule module;
            LVEmsDaiController dai = Up(out module);
            try
            {
                Assert.True(dai.OpenThyristors());
                // Each call waits for its own frame before the next one, so the four frames match
                // reset, start, stop and power one to one.
                dai.SetThyristorReset();
                module.Frames(Cmd.SET_INIT_CONTROL, 1);
                dai.SetThyristorStart();
                module.Frames(Cmd.SET_INIT_CONTROL, 2);
                dai.SetThyristorStop();
                module.Frames(Cmd.SET_INIT_CONTROL, 3);
                dai.SetThyristorPower(true);

                // Byte 4: overload 128 (on by default), reset 64, start 16, stop 32, each in its own
                // frame only.
                Assert.Equal(new byte[] { 128 + 64, 128 + 16, 128 + 32, 128 }, module.Frames(Cmd.SET_INIT_CONTROL, 4).Select(f => f[4]));
            }
            finally
            {
                dai.Dispose();
            }
        }

        /// <summary>
        /// Uses the real simulator through FacadeTests.Simulated instead of PanelModule, so the
        /// record comes from simulated phase-meter values.
        /// </summary>
        [Fact]
        public void SynchroscopeRecordsTheSimulatorPhaseMeterOnceStarted()
        {
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(LVAcqDataType.DATA_SYNCHROSCOPE);
            LVEmsDaiController dai = FacadeTests.Simulated(buffer);
            try
            {
                dai.SetSimulationParameter(2, ModuleServerTests.Sine(100, 60, Math.PI / 4));    // E3
                dai.SetSimulationParameter(3, ModuleServerTests.Sine(120, 60, Math.PI / 2));    // E4
                Assert.True(dai.OpenSynchroscope());
                dai.SetSynchroscopeType(LVEmsSynchroscope.FunctionType.SYNCHRONIZATION);
                dai.RefreshSynchroscope();
                // Taken with power still off: the record comes in with all five values zero.
                float[] stopped = AcquisitionCoreTests.NextRecord(buffer);
                byte[] first = buffer.LastRecord;

                Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.SetSynchroscopePower(true));
                dai.RefreshSynchroscope();
                // The record read before power was switched on is passed to this second read.
                float[] started = AcquisitionCoreTests.NextRecord(buffer, first);
                Assert.True(dai.CloseSynchroscope());

                Assert.Equal(new float[5], stopped);
                // Equal frequencies: E4 - E3 = 90° - 45°. RMS × 2048 / 800: E4 120 → 307.2, E3
                // 100 → 256. Frequencies × 100.
                Assert.Equal(new float[] { 45, 307, 256, 6000, 6000 }, started);
            }
            finally
            {
                dai.Dispose();
            }
        }

        /// <summary>
        /// The function setter adds no frame of its own, so eight setters give eight frames, and
        /// the last one carries every setting made so far.
        /// </summary>
        [Fact]
        public void AnalogOutputSettingsReachTheModuleInTheOutputFrame()
        {
            PanelModule module;
            LVEmsDaiController dai = Up(out module);
            try
            {
                dai.SetAnalogOutputFunction(1, LVEmsAnalogOutput.FunctionType.Generator);   // kept for the next frame
                dai.SetAnalogOutputValue(0, 0x123);
                dai.SetAnalogOutputValue(1, 0x2AB);
                dai.SetAnalogOuputFrequency(0, 50.7f);
                dai.SetAnalogOuputFrequency(1, 150);
                dai.SetAnalogOuputAmplitude(0, 2.5f);
                dai.SetAnalogOuputAmplitude(1, -12);
                // Waveform 2 goes out as is, in the low bits of byte 10.
                dai.SetAnalogOutputWaveform(1, (LVEmsAnalogOutput.Waveform)2);      // a code the enum does not name
                dai.SetAnalogOutputStartStop(0, StartStopStatus.Active);

                List<byte[]> frames = module.Frames(Cmd.AnalogOutputSet, 8);
                // One frame per setter but the function's. [0-3] values, markers 0x10 and 0x50 on
                // the high bytes; [4] DC flags (output 0 only); [5, 8] whole hertz (150 clamped to
                // 100); [6, 9] amplitude × 10, low byte (-12 clamped to -10: -100 is 0x9C); [7, 10]
                // run bit 4 + waveform.
                Assert.Equal(new byte[] { 0x11, 0x23, 0x52, 0xAB, 0x01, 50, 25, 4, 100, 0x9C, 2 }, frames.Last());
            }
            finally
            {
                dai.Dispose();
            }
        }

        /// <summary>
        /// The network and fundamental frequency are read when a frame is built, so changing them
        /// between setters changes only the later frames.
        /// </summary>
        [Fact]
        public void GlobalSettingsReachTheFramesThatUseThem()
        {
            PanelModule module;
            LVEmsDaiController dai = Up(out module);
            try
            {
                dai.SetEncoderPPR(LVEmsGlobal.EncoderEnum.PPR1000);
                dai.SetACNetwork(LVEmsGlobal.ACNetwork.Volt120Hz60);
                // Zero makes the fundamental follow the network: 60 Hz here, and 50 Hz after the
                // 240 V 50 Hz network below.
                dai.SetFundamentalFreq(0);              // unknown fundamental: the network's
                Assert.Equal(60f, dai.GetFundamentalFreq());
                Assert.True(dai.OpenHomeEnergy());
                dai.SetHomeEnergyActiveCurrentCommand(0);
                dai.SetHomeEnergyType(LVEmsHomeEnergy.FunctionType.Inverter);
                dai.SetACNetwork(LVEmsGlobal.ACNetwork.Volt240Hz50);
                dai.SetFundamentalFreq(0);
                Assert.Equal(50f, dai.GetFundamentalFreq());
                dai.SetHomeEnergyPower(true);

                // Frames 0-2 come from the active current command, the Inverter type and power.
                // Only the last two are checked, one under each network.
                List<byte[]> frames = module.Frames(Cmd.SET_INIT_CONTROL, 3);
                Assert.Equal(new byte[] { 1, 2 }, module.Frames(Cmd.CmdInputRange, 1).Single());   // encoder table, PPR1000 code 2
                // Inverter feed-forward with no current command: cos coefficient = network peak
                // Vg / DC bus 200 V, sent × 100 + 200; sin coefficient 0 → 200. 120 V 60 Hz: Vg
                // 170 V → 285; 240 V 50 Hz: Vg 312 V → 356.
                Assert.Equal(new[] { 0x80, 200, 285 }, new[] { frames[1][3], W(frames[1], 27), W(frames[1], 29) });
                // Under 240 V 50 Hz, byte 3 is the power bit alone, 0x01. The cos term is 312 /
                // 200 × 100 + 200 = 356.
                Assert.Equal(new[] { 0x01, 200, 356 }, new[] { frames[2][3], W(frames[2], 27), W(frames[2], 29) });
            }
            finally
            {
                dai.Dispose();
            }
        }
    }
}
