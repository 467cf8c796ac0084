using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.Instruments;
using RaltaLia.Settings;
using Xunit;
using static RaltaLia.GarmeTec.LVEmsCommon.LVEms8960;
using static RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    // The 8960 jobs as the host runs them through the facade. The simulator answers 8960 frames
    // with zeros, so most tests put a Recorder in its place and check the set-point frames as the
    // module receives them, the records made from given replies and the job's logic on them.
    public class Dynamometer8960Tests
    {
        // The module: keeps each command written to it and answers the 15-byte reads (endpoint
        // 129) with Reply and the 6-byte reads (endpoint 130) with Instant.
        private class Recorder : GarmeTecPtsSimulator
        {
            private readonly List<LVEmsCommand> written = new List<LVEmsCommand>();
            public volatile byte[] Reply = new byte[15], Instant = new byte[6];

            public Recorder() : base(0) { }

            public override bool WriteAcq(LVEmsCommand cmd)
            {
                lock (written)
                    written.Add(new LVEmsCommand() { name = cmd.name, command = (byte[])cmd.command.Clone(), length = cmd.length });
                return true;
            }

            public override bool ReadAcq(int length, byte[] data, byte endPoint)
            {
                Array.Copy(endPoint == 130 ? Instant : Reply, data, length);
                return true;
            }

            public LVEmsCommand[] Sent(Commands name) { lock (written) return written.Where(c => c.name == name).ToArray(); }
            public Commands[] Names() { lock (written) return written.Select(c => c.name).ToArray(); }
        }

        private class Rows : IDataTableProxy
        {
            public int Count;
            public void RecordData() { Count++; }
        }

        private const Commands Heartbeat = Commands.CMD_ENABLE_8960_DATA, Speed = Commands.CMD_ENABLE_8960_SPEED;

        // The host's bring-up of the 8960 (Simulated mode, index 0, a record buffer) for each module;
        // a module takes the place of the 8960 receiver's simulator (private fields, by reflection).
        private static void With(Recorder[] modules, LVAcqDataBuffer[] buffers, Action<LVEmsDaiController[]> body)
        {
            LVEmsDaiController[] dais = new LVEmsDaiController[modules.Length];
            try
            {
                for (int i = 0; i < dais.Length; i++)
                {
                    dais[i] = new LVEmsDaiController();
                    dais[i].SetConnectionMode(ModuleConnectionMode.Simulated);
                    dais[i].SetModule8960Index(0);
                    Assert.True(dais[i].InitModules());
                    dais[i].AddBuffer(buffers[i]);
                    if (modules[i] == null)
                        continue;
                    const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
                    object receiver = typeof(LVEmsDaiController).GetField("data8960Receiver", hidden).GetValue(dais[i]);
                    typeof(LV8960Receiver).GetField("acq8960", hidden).SetValue(receiver, modules[i]);
                }
                body(dais);
            }
            finally
            {
                foreach (LVEmsDaiController dai in dais)
                    dai?.Dispose();
            }
        }

        private static void With(Recorder module, LVAcqDataBuffer buffer, Action<LVEmsDaiController> body)
        {
            With(new[] { module }, new[] { buffer }, dais => body(dais[0]));
        }

        private static LVAcqDataBuffer Records() { return new LVAcqDataBuffer(LVAcqDataType.Synchronous); }

        private static Action RefreshAll(LVEmsDaiController[] dais) { return () => { foreach (LVEmsDaiController dai in dais) dai.Refresh8960(); }; }

        // Waits for a condition, making the host's periodic call meanwhile.
        private static void Until(Func<bool> done, Action periodic = null, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                periodic?.Invoke();
                Thread.Sleep(5);
            }
        }

        // Makes a host call and returns the payload of the next command of that name the module gets.
        private static byte[] Next(Recorder module, Commands name, Action call)
        {
            int before = module.Sent(name).Length;
            call();
            Until(() => module.Sent(name).Length > before);
            return module.Sent(name).Last().command;
        }

        private static float[] Await(LVAcqDataBuffer buffer, Func<float[], bool> match, Action periodic = null)
        {
            float[] record = null;
            Until(() => buffer.LastRecord != null && match(record = AcquisitionCoreTests.NextRecord(buffer)), periodic);
            return record;
        }

        private static int Word(byte[] frame, int at) { return (short)(frame[at] << 8 | frame[at + 1]); }

        // The set-point frame: control mode, type, parameter type, then the words at 4, 6, 8 and 10.
        private static int[] Fields(byte[] f) { return new[] { f[0], f[1], f[2], Word(f, 4), Word(f, 6), Word(f, 8), Word(f, 10) }; }

        // A 15-byte reply: float32 big-endian at 1-4 and 5-8, the thermistor reading at 9-10.
        private static byte[] Reply(float first, float second, int raw = 0)
        {
            byte[] reply = new byte[15];
            BitConverter.GetBytes(first).Reverse().ToArray().CopyTo(reply, 1);
            BitConverter.GetBytes(second).Reverse().ToArray().CopyTo(reply, 5);
            reply[9] = (byte)(raw >> 8);
            reply[10] = (byte)raw;
            return reply;
        }

        // A thermistor reading that the NTC 10 kOhm table makes this many degrees (lutT1[raw / 16] / 16).
        private static int Raw(int celsius)
        {
            int index = Array.FindIndex(lutT1, t => t / 16 == celsius);
            Assert.True(index >= 0);
            return index * 16;
        }

        [Fact]
        public void SimulatedModulePollsAndHeartbeatsGiveRecords()
        {
            LVAcqDataBuffer buffer = Records();
            With(null, buffer, dai =>
            {
                dai.StartThread8960();
                // The simulator answers with its source/load switch in byte 0; a polled record adds 2.
                dai.SetSourceLoadSwitch(1);
                dai.Poll8960();
                Assert.Equal(new float[] { 3, 0, 0, 0, 0, 0, 0 }, Await(buffer, r => true));
                Assert.Equal(new float[] { 1, 0, 0, 0, 0, 0, 0 }, Await(buffer, r => r[0] == 1, dai.Refresh8960));
                Assert.Equal(0, dai.Get8960NbDeconnection());
                Assert.Equal(ErrorType.NoError, dai.GetErrorType8960());
            });
        }

        [Fact]
        public void PowerSupplyFramesCarryTheClampedSetPointsAndRepliesBecomeRecords()
        {
            LVAcqDataBuffer buffer = Records();
            Recorder module = new Recorder() { Reply = Reply(12.5f, -0.75f, 2000) };
            module.Reply[0] = 1;
            module.Reply[11] = 9;
            module.Reply[13] = 2;
            module.Reply[14] = 5;
            With(module, buffer, dai =>
            {
                dai.Set8960LoadSwitch(false);
                dai.StartThread8960();
                Func<int, Action, int[]> frame = (type, set) => { dai.Set8960PowerSupplyType(type); set(); return Fields(Next(module, Heartbeat, dai.Refresh8960)); };

                // 200 V is held at 150 V: round((150 + 154.70592) * 4096 / 309.3363) = 4035; the 5 A
                // limit: round((5 + 8.6021) * 4096 / 17.2) = 3239.
                Assert.Equal(new[] { 0, 0, 0, 4035, 3239, 0, 0 }, frame(LoadType.PowerSupply_DCVoltage_Positive_Negative, () => dai.Set8960Voltage(200)));
                // -2 A: round((-2 + 8.6021) * 4096 / 17.2) = 1572, with the 150 V limit.
                Assert.Equal(new[] { 0, 8, 1, 4035, 1572, 0, 0 }, frame(LoadType.PowerSupply_DCCurrent_Negative, () => dai.Set8960CurrentNeg(-2)));
                // AC 100 V: (int)(100 / 140 * 2596 + 2048) = 3902, at 45 Hz with an offset of -20.
                Assert.Equal(new[] { 0, 3, 2, 3902, 3239, 45, -20 }, frame(LoadType.PowerSupply_AC,
                    () => { dai.Set8960ACSourceVoltage(100); dai.Set8960ACSourceFrequency(45); dai.Set8960ACSourceOffset(-20); }));
                // Fixed AC 70 V: (int)(70 / 140 * 2596 + 2048) = 3346, at 50 Hz, then 60 Hz.
                Assert.Equal(new[] { 0, 4, 2, 3346, 3239, 50, 0 }, frame(LoadType.PowerSupply_120, () => dai.Set8960AC50Voltage(70)));
                Assert.Equal(new[] { 0, 5, 2, 3346, 3239, 60, 0 }, frame(LoadType.PowerSupply_240, () => dai.Set8960AC60Voltage(70)));

                // A source reply gives voltage and current, then the thermistor, byte 11, bytes 12-13
                // and whether byte 14 is set.
                Assert.Equal(new float[] { 1, 12.5f, -0.75f, 2000, 9, 2, 1 }, Await(buffer, r => true));
            });
        }

        [Fact]
        public void ChargerProgramsStepOnTheirReadingsToTheirStopReasons()
        {
            // One module per program: its setter, its reading (V, A, °C), the word of its first frame
            // (offset, code) and the step, stop reason and error it ends on. The charge currents of
            // 0.5 A go out as round((0.5 + 8.6021) * 4096 / 17.2) = 2168.
            var programs = new (int type, Action<LVEmsDaiController> set, float volts, float amps, int celsius, int at, int code, ChargeStep step, StopParameter? stop, ErrorType error)[]
            {
                // 13.5 V: round((13.5 + 154.70592) * 4096 / 309.3363) = 2227, floating after three windows.
                (LoadType.PowerSupply_FloatLeadAcid, d => d.Set8960FloFloatVoltage(13.5f), 13.5f, 0.5f, 25, 4, 2227, ChargeStep.Float, null, ErrorType.NoError),
                // 14.5 V >= gassing 14.4 V, then 0.1 A <= 0.23 A: bulk, constant voltage, float.
                (LoadType.PowerSupply_FastLeadAcid, d => d.Set8960FlaMaxCurrent(0.5f), 14.5f, 0.1f, 25, 6, 2168, ChargeStep.Float, StopParameter.TransitionToFloat, ErrorType.NoError),
                // 14.6 V > cut-off 14.5 V; 15 °C <= 19.13 °C with the output on is an error.
                (LoadType.PowerSupply_WithVoltageCutoff, d => d.Set8960CvCurrent(0.5f), 14.6f, 0.5f, 15, 6, 2168, ChargeStep.OutputOff, StopParameter.VoltageCuttofReachedOrLimitExceeded, ErrorType.ERR_8960_TMP_LOW),
                // 60 °C > TCO 50 °C.
                (LoadType.PowerSupply_TimedCharge, d => d.Set8960TcCurrent(0.5f), 13f, 0.5f, 60, 6, 2168, ChargeStep.OutputOff, StopParameter.TimedChargeTCOReachedOrLimitExceeded, ErrorType.NoError),
                (LoadType.PowerSupply_WithdVdt, d => d.Set8960DVCurrent(0.5f), 13f, 0.5f, 60, 6, 2168, ChargeStep.OutputOff, StopParameter.DVdtTCOReachedOrLimitExceeded, ErrorType.NoError),
                (LoadType.PowerSupply_WithdTdt, d => d.Set8960DTCurrent(0.5f), 13f, 0.5f, 60, 6, 2168, ChargeStep.OutputOff, StopParameter.DTdtTCOReachedOrLimitExceeded, ErrorType.NoError),
                (LoadType.PowerSupply_ThreeStepCharge, d => d.Set8960TscCurrent1(0.5f), 13f, 0.5f, 60, 6, 2168, ChargeStep.OutputOff, StopParameter.ThreeStepTCOReachedOrLimitExceeded, ErrorType.NoError),
            };
            Recorder[] modules = programs.Select(p => new Recorder() { Reply = Reply(p.volts, p.amps, Raw(p.celsius)) }).ToArray();
            LVAcqDataBuffer[] buffers = programs.Select(p => Records()).ToArray();
            With(modules, buffers, dais =>
            {
                for (int i = 0; i < programs.Length; i++)
                {
                    LVEmsDaiController dai = dais[i];
                    dai.Set8960LoadSwitch(false);
                    dai.Set8960PowerSupplyType(programs[i].type);
                    dai.SetThermistorType(ThermistorType.NTC10KOhms);
                    programs[i].set(dai);
                    dai.Set8960OpStatus(1);
                    dai.StartThread8960();
                    // The host polls while idle; before a first reading the temperature is 0 °C.
                    dai.Poll8960();
                    Await(buffers[i], r => true);
                    Assert.Equal(programs[i].code, Word(Next(modules[i], Heartbeat, () => dai.StartInFirmware(Power.started)), programs[i].at));
                }
                // Three windows of 180 frames (36 while the fast charger detects its type) come first.
                Until(() => programs.Select((p, i) => dais[i].Get8960ChargerStep() == p.step).All(b => b), RefreshAll(dais), 40000);
                for (int i = 0; i < programs.Length; i++)
                {
                    if (programs[i].stop != null)
                        Assert.Equal(programs[i].stop, dais[i].Get8960StopParameter());
                    Assert.Equal(programs[i].error, dais[i].GetErrorType8960());
                }
            });
        }

        [Fact]
        public void DischargerStopsOnTheCutOffVoltageOrOnItsDuration()
        {
            // 9.5 V < cut-off 9.8 V ends a 2 min discharge; 12 V runs its 0.01 min (0.6 s). Either stop
            // reports the whole duration in seconds.
            var cases = new (float volts, float minutes, StopParameter stop)[]
            {
                (9.5f, 2, StopParameter.DischargeVoltageCutoffReachedOrLimitExceeded),
                (12, 0.01f, StopParameter.DischargeTimeElapsedOrLimitExceeded),
            };
            Recorder[] modules = cases.Select(c => new Recorder() { Reply = Reply(c.volts, -1.5f) }).ToArray();
            With(modules, cases.Select(c => Records()).ToArray(), dais =>
            {
                for (int i = 0; i < cases.Length; i++)
                {
                    LVEmsDaiController dai = dais[i];
                    dai.Set8960LoadSwitch(false);
                    dai.Set8960PowerSupplyType(LoadType.PowerSupply_Discharger);
                    dai.Set8960DisCurrent(1.5f);
                    dai.Set8960DisDuration(cases[i].minutes);
                    dai.StartThread8960();
                    // -1.5 A: round((-1.5 + 8.6021) * 4096 / 17.2) = 1691.
                    Assert.Equal(new[] { 0, 16, 1, 4035, 1691, 0, 0 }, Fields(Next(modules[i], Heartbeat, () => dai.StartInFirmware(Power.started))));
                }
                Until(() => dais.All(d => d.Get8960DischargerStep() == DischargeStep.DischargeFinished), RefreshAll(dais));
                for (int i = 0; i < cases.Length; i++)
                {
                    Assert.Equal(cases[i].stop, dais[i].Get8960StopParameter());
                    Assert.Equal(cases[i].minutes * 60, dais[i].Get8960DischargerDuration(), 3);
                }
            });
        }

        [Fact]
        public void SolarPanelTableReachesTheModuleWithTheIrradianceInForce()
        {
            Recorder module = new Recorder();
            With(module, Records(), dai =>
            {
                dai.Set8960LoadSwitch(false);
                dai.StartThread8960();
                // Point 0 of the current curve, at bytes 1024-1025, is the short-circuit current
                // 0.106 A x 30 in parallel x G, sent as (int)((I + 8.6021) / 17.2 * 4095 + 0.5) - 2048.
                // By default G = 1 (1000 W/m²): 3.18 A gives 757.
                byte[] table = Next(module, Commands.COM_8960_TRANSFER_LOOKUP, () => dai.Set8960SpeNbrInParallel(30));
                Assert.Equal(2048, table.Length);
                Assert.Equal(757, Word(table, 1024));
                // 500 W/m²: 1.59 A gives 379; choosing the panel as source sends the table again.
                Assert.Equal(379, Word(Next(module, Commands.COM_8960_TRANSFER_LOOKUP, () => dai.Set8960SpeIrradiance(500)), 1024));
                Assert.Equal(379, Word(Next(module, Commands.COM_8960_TRANSFER_LOOKUP, () => dai.Set8960PowerSupplyType(LoadType.PowerSupply_AM21X)), 1024));
                // The heartbeat names the panel: type 17, parameter SolarPanel (5).
                byte[] frame = Next(module, Heartbeat, dai.Refresh8960);
                Assert.Equal(new[] { 17, 5 }, new int[] { frame[1], frame[2] });
            });
        }

        [Fact]
        public void ManualModesSendSetPointsThroughThePulleyAndRecordTheLoadSide()
        {
            LVAcqDataBuffer buffer = Records();
            // The motor side turns at -1000 r/min (0xFC18 at bytes 3-4) with 1 N·m.
            Recorder module = new Recorder() { Reply = Reply(0, 1) };
            module.Reply[3] = 0xFC;
            module.Reply[4] = 0x18;
            With(module, buffer, dai =>
            {
                dai.StartThread8960();
                dai.Set8960PulleyRatio(0);
                dai.Set8960ControlMode(1);
                dai.Set8960LoadType(LoadType.ManualMode_2Quad);
                dai.Set8960TqTorque2Quad(2);
                // Ratio 2: 2 N·m is held at 3 / 2 = 1.5 N·m, sent in hundredths on the motor side,
                // 1.5 * 2 * 100 = 300; with no inertia the reciprocal is 10000.
                Assert.Equal(new[] { 1, 0, 3, 0, 300, 10000, 0 }, Fields(Next(module, Heartbeat, dai.Refresh8960)));
                dai.Set8960LoadType(LoadType.ManualMode_4QuadSpeed);
                dai.Set8960SpSpeed4Quad(-3000);
                // -3000 r/min is within 2500 * 2, sent on the motor side as -3000 / 2 = -1500.
                Assert.Equal(new[] { 1, 5, 4, -1500, 0, 10000, 0 }, Fields(Next(module, Heartbeat, dai.Refresh8960)));
                // The load side: -1000 * 2 = -2000 r/min and 1 / 2 = 0.5 N·m.
                Assert.Equal(0.5f, Await(buffer, r => r[1] == -2000)[2]);
            });
        }

        [Fact]
        public void SweepsStepTheirSetPointsRecordRowsAndMarkTheirEnd()
        {
            // Speed sweeps 300 -> 900 r/min in 2 steps of 0.2 s after the fixed 15 s (rows at 15, 15.2
            // and 15.4 s); a torque sweep 0.5 -> 1.5 N·m (hundredths in the frame) in 2 steps of 0.2 s
            // (rows at 0.2, 0.4 and 0.6 s). The last two modules do not ask for rows.
            var sweeps = new (int type, YesNo record, int at, int[] points, int rows)[]
            {
                (LoadType.Sweep_Speed, YesNo.Yes, 4, new[] { 300, 600, 900 }, 3),
                (LoadType.Sweep_Torque, YesNo.Yes, 6, new[] { 50, 100, 150 }, 3),
                (LoadType.Sweep_Speed, YesNo.No, 4, new[] { 300, 600, 900 }, 0),
                (LoadType.Sweep_Torque, YesNo.No, 6, new[] { 50, 100, 150 }, 0),
            };
            Recorder[] modules = sweeps.Select(s => new Recorder()).ToArray();
            LVAcqDataBuffer[] buffers = sweeps.Select(s => Records()).ToArray();
            Rows[] rows = sweeps.Select(s => new Rows()).ToArray();
            With(modules, buffers, dais =>
            {
                for (int i = 0; i < sweeps.Length; i++)
                {
                    LVEmsDaiController dai = dais[i];
                    dai.SetIDataTableProxy(rows[i]);
                    dai.Set8960RecordData(sweeps[i].record);
                    dai.Set8960LoadType(sweeps[i].type);
                    dai.Set8960SsStartSpeed(300);
                    dai.Set8960SsFinishSpeed(900);
                    dai.Set8960SsStepNumber(2);
                    dai.Set8960SsStepTime(0.2f);
                    dai.Set8960TsStartTorque(0.5f);
                    dai.Set8960TsFinishTorque(1.5f);
                    dai.Set8960TsStepNumber(2);
                    dai.Set8960TsStepTime(0.2f);
                    dai.Set8960OpStatus(1);
                    dai.StartThread8960();
                    dai.StartInFirmware(Power.started);
                }
                // Once a sweep has stopped its records are marked with 4 and its frames say power off.
                Until(() => buffers.All(b => b.LastRecord != null && AcquisitionCoreTests.NextRecord(b)[0] == 4), RefreshAll(dais), 30000);
                for (int i = 0; i < sweeps.Length; i++)
                {
                    int[] points = modules[i].Sent(Heartbeat).Select(c => Word(c.command, sweeps[i].at)).ToArray();
                    Assert.Equal(sweeps[i].points, points.Where((p, j) => j == 0 || p != points[j - 1]));
                    Assert.Equal(sweeps[i].rows, rows[i].Count);
                    Until(() => modules[i].Sent(Heartbeat).Last().command[3] == 0);
                }
            });
        }

        [Fact]
        public void EmulatedLoadsIntegrateTheirModelTorqueEvery50MsUntilStopped()
        {
            // Each load gets a fixed reply (speed, raw generator torque: raw / 4095 * 6 - 3 N·m) under
            // its model torque, so the integrated speed it sends rises. The heartbeat carries
            // round(1 / inertia): 1 / 0.002 = 500.
            var loads = new (int type, Action<LVEmsDaiController> set, int speed, int raw, int reciprocal)[]
            {
                // Curve (0 %, 50 %), (100 %, 80 %): 3300 r/min (110 % of 3000) is past the last point
                // and keeps the first point's 50 % of 3 N·m = 1.5 N·m; raw 2866 is 1.199 N·m.
                (LoadType.MachineLoad, d => { d.Set8960MlTNCurve(new float[,] { { 0, 50 }, { 100, 80 } }); d.Set8960MlInertia(0.002f); }, 3300, 2866, 500),
                // 12.5 m/s: the polynomial gives 1.141 N·m at 2000 r/min (under sLimit, 2476 r/min);
                // raw 2662 is 0.900 N·m.
                (LoadType.Windturbine, d => { d.Set8960WtWindSpeed(12.5f); d.Set8960WtInertia(0.002f); }, 2000, 2662, 500),
                // Passive drag through a 2:1 gear: 4000 r/min is 2000 r/min at the rotor, a tip-speed
                // ratio of 6.03 in 12.5 m/s, Cq 0.0714: 1.002 N·m at the rotor, 0.501 N·m at the
                // shaft; raw 2252 is 0.300 N·m.
                (LoadType.Windturbine, d => { d.Set8960WtType(WindTurbineType.PassiveDrag); d.Set8960WtGearRatio(2); d.Set8960WtWindSpeed(12.5f); d.Set8960WtInertia(0.002f); }, 4000, 2252, 500),
                // Vanes open in 0.5 s at 200 %/s; at 1000 r/min the 60 Hz curve gives 2.576 N·m (the
                // 50 Hz one 2.199 N·m); raw 3617 is 2.300 N·m.
                (LoadType.Hydraulicturbine, d => { d.SetACNetwork(ACNetwork.Volt120Hz60); d.Set8960HtVaneSpeed(200); d.Set8960HtInertia(0.002f); }, 1000, 3617, 500),
                // At rest the rider's torque is taken as 1000 N·m; the inertia is mass * wheel² / 1000
                // / gear²: 1 * 700² / 1000 / 150² = 0.0218, whose reciprocal rounds to 46.
                (LoadType.Bicycle, d => { d.Set8960BiMass(1); d.Set8960BiGearRatio(150); }, 0, 2048, 46),
                // 1500 r/min through a 7:1 gear on the 700 mm wheel is 7.85 m/s on the road, whose
                // drag takes 0.831 N·m at the shaft from the 300 W rider's 1.910 N·m; raw 2048 is
                // 0.001 N·m. The inertia is 0.001 * 700² / 1000 / 7² = 0.01.
                (LoadType.Bicycle, d => { d.Set8960BiMass(0.001f); d.Set8960BiGearRatio(7); d.Set8960BiPowerRider(300); }, 1500, 2048, 100),
            };
            Recorder[] modules = loads.Select(l => new Recorder() { Instant = new byte[] { (byte)(l.speed >> 8), (byte)l.speed, (byte)(l.raw >> 8), (byte)l.raw, 0, 0 } }).ToArray();
            With(modules, loads.Select(l => Records()).ToArray(), dais =>
            {
                for (int i = 0; i < loads.Length; i++)
                {
                    dais[i].Set8960LoadType(loads[i].type);
                    loads[i].set(dais[i]);
                    dais[i].StartThread8960();
                    Assert.Equal(loads[i].reciprocal, Word(Next(modules[i], Heartbeat, () => dais[i].StartInFirmware(Power.started)), 8));
                }
                Until(() => modules.All(m => m.Sent(Speed).Length > 0 && Word(m.Sent(Speed).Last().command, 0) >= 1000));
                // The vane position is held at 100 %.
                Assert.Equal(100, dais[3].Get8960VanePosition());

                // Stopping sends power off once and stops the loop.
                for (int i = 0; i < loads.Length; i++)
                    Assert.Equal(0, Next(modules[i], Heartbeat, () => dais[i].StartInFirmware(Power.stopped))[3]);
                Thread.Sleep(200);
                int[] sent = modules.Select(m => m.Sent(Speed).Length).ToArray();
                Thread.Sleep(300);
                Assert.Equal(sent, modules.Select(m => m.Sent(Speed).Length));
            });
        }

        [Fact]
        public void FrictionAndFrontPanelCommandsReachTheModuleInOrderWithTheLatestTableOnly()
        {
            Recorder module = new Recorder();
            With(module, Records(), dai =>
            {
                Assert.Throws<Exception>(() => dai.Set8960FrictionLookup(new int[1023]));
                // Queued before the thread runs: the second table replaces the first in its place.
                dai.Set8960FrictionLookup(new int[1024]);
                dai.Set8960FrictionCalibrationMode();
                dai.Set8960FrictionLookup(Enumerable.Range(0, 1024).Select(i => 0x10000 + 3 * i).ToArray());
                dai.Set8960CancelFrictionCalibrationMode();
                dai.Set8960CopyDefaultFriction();
                dai.Set8960OverwriteFrictionLUT();
                dai.Set8960LanguageAndUnits(2, 1, 3);
                dai.StartThread8960();
                Until(() => module.Names().Length == 6);
                Assert.Equal(new[] { Commands.COM_8960_TRANSFER_LUT, Commands.COM_CAL_MB, Commands.COM_8960_CCAL, Commands.COM_CAL_CD, Commands.COM_OVERWRITE_LUT, Commands.COM_8960_LU },
                    module.Names());
                // Each entry goes out big-endian, its low 16 bits only: 0x10000 + 3i as 3i.
                byte[] table = module.Sent(Commands.COM_8960_TRANSFER_LUT)[0].command;
                Assert.Equal(Enumerable.Range(0, 1024).Select(i => 3 * i), Enumerable.Range(0, 1024).Select(i => Word(table, 2 * i)));
                Assert.Equal(new byte[] { 0x05, 0x0E, 0x66, 0x08 }, module.Names().Skip(1).Take(4).Select(n => module.Sent(n)[0].command.Single()));
                // Language, units and analog-output scale in one frame.
                Assert.Equal(new byte[] { 1, 2, 1, 3 }, module.Sent(Commands.COM_8960_LU)[0].command);
            });
        }

        [Fact]
        public void StopGoesOutOnceAndCloseCommandsAreSentBeforeTheThreadEnds()
        {
            Recorder module = new Recorder();
            With(module, Records(), dai =>
            {
                dai.StartThread8960();
                dai.Set8960OpStatus(0);
                // The stored power state (byte 3) goes out in one frame; the next ones say started.
                Assert.Equal(0, Next(module, Commands.COM_INIT, dai.Init8960)[3]);
                Assert.Equal(1, Next(module, Heartbeat, dai.Refresh8960)[3]);
                Assert.Equal(0, Next(module, Heartbeat, () => dai.StartInFirmware(Power.stopped))[3]);

                // Start, reset and close are all sent before StopThread8960 returns; after the close
                // the receiver takes no more commands.
                Assert.True(dai.Start8960());
                Assert.True(dai.Close8960());
                Assert.True(dai.CloseLVDAM());
                dai.Refresh8960();
                dai.StopThread8960();
                LVEmsCommand[] last = module.Names().Skip(3).Select(n => module.Sent(n).Last()).ToArray();
                Assert.Equal(new[] { Commands.COM_START, Commands.COM_RESET, Commands.EMS_GBL_CLOSE_LVDAM }, last.Select(c => c.name).ToArray());
                Assert.Equal(new byte[] { 0x06, 0x07, 0x00 }, last.Select(c => c.command.Single()));
            });
        }
    }
}
