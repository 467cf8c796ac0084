/*
 * Holds a signal factory and a check of the module-functionality lookup; Sine is also used by
 * other test classes to build signals for the virtual lab.
 */
using System;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class ModuleServerTests
    {
        internal static LVEmsSignal Sine(double rms, double frequency, double phase = 0)
        {
            // amplitude takes the rms value as given, and min and max are always -800 and 800.
            return new LVEmsSignal() { waveForm = LVEmsSignal.WaveForm.PerSinusoidal, amplitude = rms, frequency = frequency, phase = phase, min = -800, max = 800 };
        }

        [Fact]
        public void ModuleFunctionalityFindsTheModuleAndItsKeysUnlockNothing()
        {
            var found = ModuleFunctionality.GetModuleFunctionality(LVEmsGlobal.Module.MODULE_9063);
            Assert.Single(found);
            Assert.All(found[0].functionality, f => Assert.Equal(-1, f));
        }
    }
}
